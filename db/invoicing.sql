-- Invoices, credit notes and debit notes.
-- A list that a page packs into one parameter holds one item a line, items separated by '~' (a
-- trailing '~' is allowed). Dates arrive as dd/mm/yyyy text. Amounts are kept in plain
-- DECIMAL(18,2) columns; CANCELLED is 1 once a row is cancelled.

-- An invoice raised to a contractor (CONTRACTOR) by a company (MST_COMPANY) under an invoicing
-- company (MST_INVOICING_COMPANY). RECEIPT_STATUS tells how far the contractor's receipts match it
-- (MATCHED_AMOUNT of GROSS_AMOUNT), PAYMENT_STATUS how far its sub-contractors are paid and
-- AUTHORIZATION_STATUS how far their payment is authorised: 0 not at all, 1 partly, 2 fully.
-- INVOICE_TYPE is the kind of invoice the page raised (1 timesheet, 2 manual). COMMISSION,
-- INPUT_VAT and AMOUNT_PAYABLE are the totals of its sub-contractor rows (INVOICE_DETAIL).
CREATE TABLE INVOICE (
    INVOICE_ID INT IDENTITY(1,1) PRIMARY KEY,
    INVOICE_DATE DATETIME NULL,
    INVOICE_NUMBER NVARCHAR(50) NULL,
    CONTRACTOR_ID INT NULL,
    COMPANY_ID INT NULL,
    INV_COMPANY_ID INT NULL,
    INVOICE_TYPE INT NULL,
    INVOICE_INFO NVARCHAR(1000) NULL,
    NARRATION_LINE NVARCHAR(500) NULL,
    IS_SUBCONTRACTOR_NAME_DISPLAY INT NOT NULL DEFAULT 0,
    IS_SUB_CONTRACTOR_CODE_DISPLAY INT NOT NULL DEFAULT 0,
    NOTES NVARCHAR(2000) NULL,
    VAT_RATE DECIMAL(18,2) NULL,
    NET_AMOUNT DECIMAL(18,2) NULL,
    VAT_AMOUNT DECIMAL(18,2) NULL,
    GROSS_AMOUNT DECIMAL(18,2) NULL,
    COMMISSION DECIMAL(18,2) NULL,
    INPUT_VAT DECIMAL(18,2) NULL,
    AMOUNT_PAYABLE DECIMAL(18,2) NULL,
    DEDUCTION_FACTOR DECIMAL(18,4) NULL,
    EXP_MGT_FEE DECIMAL(18,2) NULL,
    EXP_MGT_FEE_TYPE INT NULL,
    EXP_VAT_RATE DECIMAL(18,2) NULL,
    SER_MGT_FEE DECIMAL(18,2) NULL,
    SER_MGT_FEE_TYPE INT NULL,
    FIN_YEAR_ID INT NULL,
    RECEIPT_STATUS INT NOT NULL DEFAULT 0,
    MATCHED_AMOUNT DECIMAL(18,2) NOT NULL DEFAULT 0,
    PAYMENT_STATUS INT NOT NULL DEFAULT 0,
    AUTHORIZATION_STATUS INT NOT NULL DEFAULT 0,
    CANCELLED BIT NOT NULL DEFAULT 0,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

-- What an invoice bills for one sub-contractor (one row a sub-contractor): the amount invoiced,
-- the commission, the input VAT and the amount payable to the sub-contractor.
-- INVOICE_HISTORY_ID is the save (INVOICE_HISTORY) that last wrote the row.
CREATE TABLE INVOICE_DETAIL (
    INVOICE_DETAIL_ID INT IDENTITY(1,1) PRIMARY KEY,
    INVOICE_ID INT NOT NULL,
    SUB_CONTRACTOR_ID INT NOT NULL,
    SUB_CONTRACTOR_CODE NVARCHAR(50) NULL,
    SUB_CONTRACTOR_INVOICE_AMOUNT DECIMAL(18,2) NULL,
    COMMISSION DECIMAL(18,2) NULL,
    INPUT_VAT DECIMAL(18,2) NULL,
    AMOUNT_PAYABLE DECIMAL(18,2) NULL,
    INVOICE_HISTORY_ID INT NULL
)
GO

-- A line of an invoice for sub-contractor SUB_CONTRACTOR_ID: UNIT units at RATE of unit
-- CONTRACT_RULE_UNIT_ID under contract rule CONTRACT_RULES_ID (a timesheet line), or a
-- DESCRIPTION (a manual line), of expense type EXPENSE_TYPES_ID, for AMOUNT.
CREATE TABLE INVOICE_LINE (
    INVOICE_LINE_ID INT IDENTITY(1,1) PRIMARY KEY,
    INVOICE_ID INT NOT NULL,
    SUB_CONTRACTOR_ID INT NULL,
    EXPENSE_TYPES_ID INT NULL,
    CONTRACT_RULES_ID INT NULL,
    CONTRACT_RULE_UNIT_ID INT NULL,
    RATE DECIMAL(18,2) NULL,
    UNIT DECIMAL(18,2) NULL,
    AMOUNT DECIMAL(18,2) NULL,
    DESCRIPTION NVARCHAR(1000) NULL,
    INVOICE_HISTORY_ID INT NULL
)
GO

-- Each save of an invoice's header: the header as it was saved, by whom, when and why (REASON).
CREATE TABLE INVOICE_HISTORY (
    INVOICE_HISTORY_ID INT IDENTITY(1,1) PRIMARY KEY,
    INVOICE_ID INT NOT NULL,
    INVOICE_NUMBER NVARCHAR(50) NULL,
    INVOICE_DATE DATETIME NULL,
    NOTES NVARCHAR(2000) NULL,
    VAT_RATE DECIMAL(18,2) NULL,
    NET_AMOUNT DECIMAL(18,2) NULL,
    VAT_AMOUNT DECIMAL(18,2) NULL,
    GROSS_AMOUNT DECIMAL(18,2) NULL,
    COMMISSION DECIMAL(18,2) NULL,
    INPUT_VAT DECIMAL(18,2) NULL,
    AMOUNT_PAYABLE DECIMAL(18,2) NULL,
    REASON NVARCHAR(500) NULL,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- A credit note against invoice INVOICE_ID. CREDIT_NOTE_NO is a whole number: the next note takes
-- the highest plus one (Invoicing.getDate). APPROVAL_SOURCE is what the page says approved it.
CREATE TABLE CREDIT_NOTE (
    CREDIT_NOTE_ID INT IDENTITY(1,1) PRIMARY KEY,
    CREDIT_NOTE_NO NVARCHAR(20) NULL,
    CREDIT_NOTE_DATE DATETIME NULL,
    INVOICE_ID INT NULL,
    CONTRACTOR_ID INT NULL,
    COMPANY_ID INT NULL,
    NET_AMOUNT DECIMAL(18,2) NULL,
    VAT_AMOUNT DECIMAL(18,2) NULL,
    GROSS_AMOUNT DECIMAL(18,2) NULL,
    VAT_RATE DECIMAL(18,2) NULL,
    FIN_YEAR_ID INT NULL,
    APPROVAL_SOURCE NVARCHAR(100) NULL,
    CANCELLED BIT NOT NULL DEFAULT 0,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

-- What a credit note credits one sub-contractor: SUB_CONTRACTOR_AMOUNT, of which MANAGEMENT_FEE,
-- VAT_AMOUNT and NET_AMOUNT; IS_VAT 1 when the sub-contractor's part bears VAT.
CREATE TABLE CREDIT_NOTE_DETAIL (
    CREDIT_NOTE_DETAIL_ID INT IDENTITY(1,1) PRIMARY KEY,
    CREDIT_NOTE_ID INT NOT NULL,
    SUB_CONTRACTOR_ID INT NULL,
    DESCRIPTION NVARCHAR(1000) NULL,
    SUB_CONTRACTOR_AMOUNT DECIMAL(18,2) NULL,
    MANAGEMENT_FEE DECIMAL(18,2) NULL,
    VAT_AMOUNT DECIMAL(18,2) NULL,
    NET_AMOUNT DECIMAL(18,2) NULL,
    IS_VAT BIT NOT NULL DEFAULT 0
)
GO

-- A debit note against invoice INVOICE_ID; DEBIT_NOTE_NO is a whole number, as CREDIT_NOTE_NO.
CREATE TABLE DEBIT_NOTE (
    DEBIT_NOTE_ID INT IDENTITY(1,1) PRIMARY KEY,
    DEBIT_NOTE_NO NVARCHAR(20) NULL,
    DEBIT_NOTE_DATE DATETIME NULL,
    INVOICE_ID INT NULL,
    CONTRACTOR_ID INT NULL,
    COMPANY_ID INT NULL,
    NET_AMOUNT DECIMAL(18,2) NULL,
    VAT_AMOUNT DECIMAL(18,2) NULL,
    GROSS_AMOUNT DECIMAL(18,2) NULL,
    VAT_RATE DECIMAL(18,2) NULL,
    FIN_YEAR_ID INT NULL,
    CANCELLED BIT NOT NULL DEFAULT 0,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

-- What a debit note charges for one sub-contractor, as CREDIT_NOTE_DETAIL.
CREATE TABLE DEBIT_NOTE_DETAIL (
    DEBIT_NOTE_DETAIL_ID INT IDENTITY(1,1) PRIMARY KEY,
    DEBIT_NOTE_ID INT NOT NULL,
    SUB_CONTRACTOR_ID INT NULL,
    DESCRIPTION NVARCHAR(1000) NULL,
    SUB_CONTRACTOR_AMOUNT DECIMAL(18,2) NULL,
    MANAGEMENT_FEE DECIMAL(18,2) NULL,
    VAT_AMOUNT DECIMAL(18,2) NULL,
    NET_AMOUNT DECIMAL(18,2) NULL
)
GO

-- Invoices raised to contractors for sub-contractors' work (@InvoiceID, contractor @MasterId).
-- @Call_Type:
-- 1 with @subContId saves a one-sub-contractor invoice in one call: adds one (@InvoiceID 0) or
--   updates invoice @InvoiceID, header from @MasterId to @userID and @FinYearId, @InvCompID and the
--   fee fields; the row of sub-contractor @subContId (@subContCode, amounts @grossAmt,
--   @commissionAmount, @inputVat, @grossPayable); its lines, one item of each list a line
--   (@expType, @ruleId, @unitId, @rate, @unit, @amount, @Description; @invoiceDetailId holds the
--   line's INVOICE_LINE_ID, 0 or blank adds it); and removes the lines listed in @InvRemoveID.
--   Returns INVOICE_ID, or 0 when another invoice of the contractor has the number @InvNum or
--   there is no invoice @InvoiceID.
-- 1 without @subContId adds the invoice header alone and returns the INVOICE_HISTORY_ID of that
--   first save (0 when the contractor has an invoice of that number); 2, 3 and 7 then take it as
--   @InvoiceHistoryID.
-- 8 updates the header of invoice @InvoiceID and returns INVOICE_ID and the INVOICE_HISTORY_ID of
--   the save (both 0 as for 1). Each save of 1 and 8 records the header as saved, with @Reason.
-- 2 saves the row of sub-contractor @subContId on invoice @InvoiceID (when 0, the invoice of save
--   @InvoiceHistoryID): adds it, or updates the one the invoice has.
-- 3 (timesheet) and 7 (manual) save a line of that invoice as 1 does (@invoiceDetailId 0 adds it,
--   for the sub-contractor whose row was saved last); 10 (timesheet) and 9 (manual) with
--   @invoiceDetailId update line @invoiceDetailId of invoice @InvoiceID. Rows and lines written
--   by 1, 2, 3 and 7 are marked with the save that wrote them.
-- 4 and 6 return invoice @InvoiceID, its row for sub-contractor @subContId (all rows when 0), then
--   that sub-contractor's lines, with the names of expense type, rule and unit.
-- 5 returns sub-contractor @subContId with its VAT rate, then its terms with each contractor.
-- 9 with @InvoiceID alone lists the saves of invoice @InvoiceID, latest first; 11 returns save
--   @InvoiceHistoryID (the header as saved), then the rows and the lines that save wrote.
-- 10 with @InvoiceID alone lists the history versions of supplier invoice @InvoiceID, latest first.
-- 12 returns the unit rates of sub-contractor @subContId under each contract rule (the timesheet's
--   defaults).
-- 13 returns invoice @InvoiceID's gross amount, the receipts matched to it, the credit and debit
--   notes not cancelled, and what is left to receive (BALANCE).
CREATE PROCEDURE teltatix_spCreateSubContractorInvoice
    @Call_Type INT = NULL,
    @InvoiceID INT = 0,
    @MasterId INT = NULL,
    @CompanyId INT = NULL,
    @InvNum NVARCHAR(50) = NULL,
    @InvDate NVARCHAR(30) = NULL,
    @Invoice_Info NVARCHAR(1000) = NULL,
    @NarrationLine NVARCHAR(500) = NULL,
    @Is_NameDis INT = NULL,
    @Is_CodeDis INT = NULL,
    @Notes NVARCHAR(2000) = NULL,
    @vatRate FLOAT = NULL,
    @NetAmt FLOAT = NULL,
    @vatAmt FLOAT = NULL,
    @grossAmt FLOAT = NULL,
    @commissionAmount FLOAT = NULL,
    @inputVat FLOAT = NULL,
    @grossPayable FLOAT = NULL,
    @InvoiceType INT = NULL,
    @userID INT = NULL,
    @subContId INT = NULL,
    @subContCode NVARCHAR(50) = NULL,
    @expType NVARCHAR(MAX) = NULL,
    @ruleId NVARCHAR(MAX) = NULL,
    @unitId NVARCHAR(MAX) = NULL,
    @rate NVARCHAR(MAX) = NULL,
    @unit NVARCHAR(MAX) = NULL,
    @amount NVARCHAR(MAX) = NULL,
    @Description NVARCHAR(MAX) = NULL,
    @invoiceDetailId NVARCHAR(MAX) = NULL,
    @Reason NVARCHAR(500) = NULL,
    @Deduction_Factor FLOAT = NULL,
    @InvRemoveID NVARCHAR(MAX) = NULL,
    @expMgtFee FLOAT = NULL,
    @expVatRate FLOAT = NULL,
    @serMgtFee FLOAT = NULL,
    @expMgtFeeType INT = NULL,
    @serMgtFeeType INT = NULL,
    @FinYearId NVARCHAR(20) = NULL,
    @InvCompID INT = NULL,
    @InvoiceHistoryID INT = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @HistId INT, @Sub INT, @Line INT, @LineId INT
    SET @Id = ISNULL(@InvoiceID, 0)
    IF @Call_Type = 1 AND @subContId IS NULL SET @Id = 0
    IF @Call_Type IN (1, 8)
    BEGIN
        IF @Call_Type = 8 AND NOT EXISTS (SELECT 1 FROM INVOICE WHERE INVOICE_ID = @Id) SET @Id = -1
        IF @Id <> 0 AND NOT EXISTS (SELECT 1 FROM INVOICE WHERE INVOICE_ID = @Id) SET @Id = -1
        IF @Id = -1 OR EXISTS (SELECT 1 FROM INVOICE WHERE CONTRACTOR_ID = @MasterId AND INVOICE_NUMBER = @InvNum
                               AND INVOICE_ID <> @Id)
        BEGIN
            SELECT 0 AS INVOICE_ID, 0 AS INVOICE_HISTORY_ID
            RETURN
        END
        IF @Id = 0
        BEGIN
            INSERT INTO INVOICE (CONTRACTOR_ID, CREATION_USER) VALUES (@MasterId, @userID)
            SET @Id = CAST(SCOPE_IDENTITY() AS INT)
        END
        UPDATE INVOICE SET CONTRACTOR_ID = ISNULL(@MasterId, CONTRACTOR_ID), COMPANY_ID = ISNULL(NULLIF(@CompanyId, 0), COMPANY_ID),
            INVOICE_NUMBER = @InvNum, INVOICE_DATE = CONVERT(DATETIME, NULLIF(@InvDate, ''), 103), INVOICE_INFO = @Invoice_Info,
            NARRATION_LINE = @NarrationLine, IS_SUBCONTRACTOR_NAME_DISPLAY = ISNULL(@Is_NameDis, 0),
            IS_SUB_CONTRACTOR_CODE_DISPLAY = ISNULL(@Is_CodeDis, 0), NOTES = @Notes, VAT_RATE = @vatRate, NET_AMOUNT = @NetAmt,
            VAT_AMOUNT = @vatAmt, GROSS_AMOUNT = @grossAmt, COMMISSION = @commissionAmount, INPUT_VAT = @inputVat,
            AMOUNT_PAYABLE = @grossPayable, INVOICE_TYPE = ISNULL(@InvoiceType, INVOICE_TYPE),
            DEDUCTION_FACTOR = ISNULL(@Deduction_Factor, DEDUCTION_FACTOR), EXP_MGT_FEE = ISNULL(@expMgtFee, EXP_MGT_FEE),
            EXP_MGT_FEE_TYPE = ISNULL(@expMgtFeeType, EXP_MGT_FEE_TYPE), EXP_VAT_RATE = ISNULL(@expVatRate, EXP_VAT_RATE),
            SER_MGT_FEE = ISNULL(@serMgtFee, SER_MGT_FEE), SER_MGT_FEE_TYPE = ISNULL(@serMgtFeeType, SER_MGT_FEE_TYPE),
            FIN_YEAR_ID = ISNULL(CAST(NULLIF(@FinYearId, '') AS INT), FIN_YEAR_ID), INV_COMPANY_ID = ISNULL(NULLIF(@InvCompID, 0), INV_COMPANY_ID),
            UPDATION_USER = @userID, UPDATION_DATE = GETDATE()
        WHERE INVOICE_ID = @Id
        INSERT INTO INVOICE_HISTORY (INVOICE_ID, INVOICE_NUMBER, INVOICE_DATE, NOTES, VAT_RATE, NET_AMOUNT, VAT_AMOUNT, GROSS_AMOUNT,
            COMMISSION, INPUT_VAT, AMOUNT_PAYABLE, REASON, CREATION_USER)
        SELECT INVOICE_ID, INVOICE_NUMBER, INVOICE_DATE, NOTES, VAT_RATE, NET_AMOUNT, VAT_AMOUNT, GROSS_AMOUNT, COMMISSION, INPUT_VAT,
               AMOUNT_PAYABLE, @Reason, @userID
        FROM INVOICE WHERE INVOICE_ID = @Id
        SET @HistId = CAST(SCOPE_IDENTITY() AS INT)
        IF @Call_Type = 8
        BEGIN
            SELECT @Id AS INVOICE_ID, @HistId AS INVOICE_HISTORY_ID
            RETURN
        END
        IF @subContId IS NULL
        BEGIN
            SELECT @HistId AS INVOICE_HISTORY_ID
            RETURN
        END
    END
    IF @Call_Type IN (2, 3, 7)
    BEGIN
        SET @HistId = NULLIF(@InvoiceHistoryID, 0)
        IF @Id = 0 SELECT @Id = INVOICE_ID FROM INVOICE_HISTORY WHERE INVOICE_HISTORY_ID = @HistId
        IF NOT EXISTS (SELECT 1 FROM INVOICE WHERE INVOICE_ID = @Id) RETURN
    END
    IF @Call_Type IN (1, 2)
    BEGIN
        IF EXISTS (SELECT 1 FROM INVOICE_DETAIL WHERE INVOICE_ID = @Id AND SUB_CONTRACTOR_ID = @subContId)
            UPDATE INVOICE_DETAIL SET SUB_CONTRACTOR_CODE = @subContCode, SUB_CONTRACTOR_INVOICE_AMOUNT = @grossAmt,
                COMMISSION = @commissionAmount, INPUT_VAT = @inputVat, AMOUNT_PAYABLE = @grossPayable, INVOICE_HISTORY_ID = @HistId
            WHERE INVOICE_ID = @Id AND SUB_CONTRACTOR_ID = @subContId
        ELSE
            INSERT INTO INVOICE_DETAIL (INVOICE_ID, SUB_CONTRACTOR_ID, SUB_CONTRACTOR_CODE, SUB_CONTRACTOR_INVOICE_AMOUNT, COMMISSION,
                INPUT_VAT, AMOUNT_PAYABLE, INVOICE_HISTORY_ID)
            VALUES (@Id, @subContId, @subContCode, @grossAmt, @commissionAmount, @inputVat, @grossPayable, @HistId)
        IF @Call_Type = 2 RETURN
        SET @Line = 1
        WHILE ISNULL(dbo.teltatix_fnListItem(@InvRemoveID, '~', @Line), '') <> ''
        BEGIN
            DELETE FROM INVOICE_LINE WHERE INVOICE_ID = @Id
                AND INVOICE_LINE_ID = CAST(dbo.teltatix_fnListItem(@InvRemoveID, '~', @Line) AS INT)
            SET @Line = @Line + 1
        END
    END
    IF @Call_Type IN (1, 3, 7, 9, 10)
    BEGIN
        IF @Call_Type IN (9, 10) AND @invoiceDetailId IS NULL
        BEGIN
            IF @Call_Type = 9
                SELECT H.INVOICE_HISTORY_ID, H.INVOICE_ID, H.INVOICE_NUMBER, CONVERT(VARCHAR(10), H.INVOICE_DATE, 103) AS INVOICE_DATE,
                       H.NET_AMOUNT, H.VAT_AMOUNT, H.GROSS_AMOUNT, H.REASON, H.CREATION_USER,
                       CONVERT(VARCHAR(10), H.CREATION_DATE, 103) AS SAVED_ON
                FROM INVOICE_HISTORY H WHERE H.INVOICE_ID = @Id ORDER BY H.INVOICE_HISTORY_ID DESC
            ELSE
                SELECT H.SUPPLIER_INVOICE_HISTORY_ID, H.SUPPLIER_INVOICE_ID, H.INVOICE_NUMBER,
                       CONVERT(VARCHAR(10), H.INVOICE_DATE, 103) AS INVOICE_DATE, H.NET_AMOUNT, H.VAT_AMOUNT, H.GROSS_AMOUNT,
                       H.REASON, H.CREATION_USER, CONVERT(VARCHAR(10), H.CREATION_DATE, 103) AS SAVED_ON
                FROM SUPPLIER_INVOICE_HISTORY H WHERE H.SUPPLIER_INVOICE_ID = @Id ORDER BY H.SUPPLIER_INVOICE_HISTORY_ID DESC
            RETURN
        END
        IF @Call_Type = 1 SET @Sub = @subContId
        ELSE SELECT TOP 1 @Sub = SUB_CONTRACTOR_ID FROM INVOICE_DETAIL WHERE INVOICE_ID = @Id ORDER BY INVOICE_DETAIL_ID DESC
        SET @Line = 1
        WHILE ISNULL(dbo.teltatix_fnListItem(@amount, '~', @Line), '') <> ''
        BEGIN
            SET @LineId = CAST(ISNULL(NULLIF(dbo.teltatix_fnListItem(@invoiceDetailId, '~', @Line), ''), '0') AS INT)
            IF NOT EXISTS (SELECT 1 FROM INVOICE_LINE WHERE INVOICE_LINE_ID = @LineId AND INVOICE_ID = @Id)
            BEGIN
                IF @Call_Type IN (9, 10) RETURN
                INSERT INTO INVOICE_LINE (INVOICE_ID, SUB_CONTRACTOR_ID) VALUES (@Id, @Sub)
                SET @LineId = CAST(SCOPE_IDENTITY() AS INT)
            END
            UPDATE INVOICE_LINE SET
                EXPENSE_TYPES_ID = CAST(NULLIF(dbo.teltatix_fnListItem(@expType, '~', @Line), '') AS INT),
                CONTRACT_RULES_ID = CASE WHEN @ruleId IS NULL THEN CONTRACT_RULES_ID
                                         ELSE CAST(NULLIF(dbo.teltatix_fnListItem(@ruleId, '~', @Line), '') AS INT) END,
                CONTRACT_RULE_UNIT_ID = CAST(NULLIF(dbo.teltatix_fnListItem(@unitId, '~', @Line), '') AS INT),
                RATE = CAST(NULLIF(dbo.teltatix_fnListItem(@rate, '~', @Line), '') AS DECIMAL(18,2)),
                UNIT = CAST(NULLIF(dbo.teltatix_fnListItem(@unit, '~', @Line), '') AS DECIMAL(18,2)),
                AMOUNT = CAST(dbo.teltatix_fnListItem(@amount, '~', @Line) AS DECIMAL(18,2)),
                DESCRIPTION = CASE WHEN @Description IS NULL THEN DESCRIPTION ELSE dbo.teltatix_fnListItem(@Description, '~', @Line) END,
                INVOICE_HISTORY_ID = ISNULL(@HistId, INVOICE_HISTORY_ID)
            WHERE INVOICE_LINE_ID = @LineId
            SET @Line = @Line + 1
        END
        IF @Call_Type = 1 SELECT @Id AS INVOICE_ID
    END
    ELSE IF @Call_Type IN (4, 6)
    BEGIN
        SELECT I.INVOICE_ID, I.INVOICE_NUMBER, CONVERT(VARCHAR(10), I.INVOICE_DATE, 103) AS INVOICE_DATE, I.CONTRACTOR_ID,
               C.NAME AS CONTRACTOR_NAME, I.COMPANY_ID, M.NAME AS COMPANY_NAME, I.INV_COMPANY_ID, I.INVOICE_TYPE, I.INVOICE_INFO,
               I.NARRATION_LINE, I.IS_SUBCONTRACTOR_NAME_DISPLAY, I.IS_SUB_CONTRACTOR_CODE_DISPLAY, I.NOTES, I.VAT_RATE,
               I.NET_AMOUNT, I.VAT_AMOUNT, I.GROSS_AMOUNT, I.COMMISSION, I.INPUT_VAT, I.AMOUNT_PAYABLE, I.DEDUCTION_FACTOR,
               I.EXP_MGT_FEE, I.EXP_MGT_FEE_TYPE, I.EXP_VAT_RATE, I.SER_MGT_FEE, I.SER_MGT_FEE_TYPE, I.FIN_YEAR_ID,
               CAST(I.CANCELLED AS INT) AS CANCELLED
        FROM INVOICE I
        LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = I.CONTRACTOR_ID
        LEFT OUTER JOIN MST_COMPANY M ON M.COMPANY_ID = I.COMPANY_ID
        WHERE I.INVOICE_ID = @Id
        SELECT D.INVOICE_DETAIL_ID, D.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS SUB_CONTRACTOR_NAME,
               S.REGISTRATION_NUMBER, D.SUB_CONTRACTOR_CODE, D.SUB_CONTRACTOR_INVOICE_AMOUNT, D.COMMISSION, D.INPUT_VAT, D.AMOUNT_PAYABLE
        FROM INVOICE_DETAIL D LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = D.SUB_CONTRACTOR_ID
        WHERE D.INVOICE_ID = @Id AND (ISNULL(@subContId, 0) = 0 OR D.SUB_CONTRACTOR_ID = @subContId)
        ORDER BY D.INVOICE_DETAIL_ID
        SELECT L.INVOICE_LINE_ID, L.SUB_CONTRACTOR_ID, L.EXPENSE_TYPES_ID, E.NAME AS EXPENSE_TYPE, L.CONTRACT_RULES_ID,
               R.NAME AS RULE_NAME, L.CONTRACT_RULE_UNIT_ID, U.NAME AS UNIT_NAME, L.RATE, L.UNIT, L.AMOUNT, L.DESCRIPTION
        FROM INVOICE_LINE L
        LEFT OUTER JOIN MST_EXPENSE_TYPES E ON E.EXPENSE_TYPES_ID = L.EXPENSE_TYPES_ID
        LEFT OUTER JOIN MST_CONTRACT_RULES R ON R.CONTRACT_RULES_ID = L.CONTRACT_RULES_ID
        LEFT OUTER JOIN MST_CONTRACT_RULE_UNIT U ON U.CONTRACT_RULE_UNIT_ID = L.CONTRACT_RULE_UNIT_ID
        WHERE L.INVOICE_ID = @Id AND (ISNULL(@subContId, 0) = 0 OR L.SUB_CONTRACTOR_ID = @subContId)
        ORDER BY L.INVOICE_LINE_ID
    END
    ELSE IF @Call_Type = 5
    BEGIN
        SELECT S.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS SUB_CONTRACTOR_NAME,
               S.REGISTRATION_NUMBER, CAST(S.IS_VAT AS INT) AS IS_VAT, S.VAT_NO, S.VAT_RATE_ID, V.VAT_AMOUNT AS VAT_RATE
        FROM SUB_CONTRACTOR S LEFT OUTER JOIN MST_VAT_RATE V ON V.VAT_RATE_ID = S.VAT_RATE_ID
        WHERE S.SUB_CONTRACTOR_ID = @subContId
        SELECT T.AGENCY_TEMPLATE_ID, T.CONTRACTOR_ID, C.NAME AS CONTRACTOR_NAME, T.SUB_CONTRACTOR_CODE, T.SUB_CONTRACTOR_RATE,
               CAST(T.MANAGEMENT_FEE_TYPE AS INT) AS MANAGEMENT_FEE_TYPE, T.MANAGEMENT_FEE_VALUE, CAST(T.STATUS AS INT) AS RDSTATUS
        FROM SUB_CONTRACTOR_AGENCY_TEMPLATE T JOIN CONTRACTOR C ON C.CONTRACTOR_ID = T.CONTRACTOR_ID
        WHERE T.SUB_CONTRACTOR_ID = @subContId
        ORDER BY C.NAME
    END
    ELSE IF @Call_Type = 11
    BEGIN
        SELECT H.INVOICE_HISTORY_ID, H.INVOICE_ID, H.INVOICE_NUMBER, CONVERT(VARCHAR(10), H.INVOICE_DATE, 103) AS INVOICE_DATE,
               H.NOTES, H.VAT_RATE, H.NET_AMOUNT, H.VAT_AMOUNT, H.GROSS_AMOUNT, H.COMMISSION, H.INPUT_VAT, H.AMOUNT_PAYABLE,
               H.REASON, H.CREATION_USER, CONVERT(VARCHAR(10), H.CREATION_DATE, 103) AS SAVED_ON
        FROM INVOICE_HISTORY H WHERE H.INVOICE_HISTORY_ID = @InvoiceHistoryID
        SELECT D.INVOICE_DETAIL_ID, D.SUB_CONTRACTOR_ID, D.SUB_CONTRACTOR_CODE, D.SUB_CONTRACTOR_INVOICE_AMOUNT, D.COMMISSION,
               D.INPUT_VAT, D.AMOUNT_PAYABLE
        FROM INVOICE_DETAIL D WHERE D.INVOICE_HISTORY_ID = @InvoiceHistoryID ORDER BY D.INVOICE_DETAIL_ID
        SELECT L.INVOICE_LINE_ID, L.SUB_CONTRACTOR_ID, L.EXPENSE_TYPES_ID, L.CONTRACT_RULES_ID, L.CONTRACT_RULE_UNIT_ID, L.RATE,
               L.UNIT, L.AMOUNT, L.DESCRIPTION
        FROM INVOICE_LINE L WHERE L.INVOICE_HISTORY_ID = @InvoiceHistoryID ORDER BY L.INVOICE_LINE_ID
    END
    ELSE IF @Call_Type = 12
        SELECT T.SUB_CONTRACT_TS_ID, T.CONTRACT_RULES_ID, R.NAME AS RULE_NAME, T.CONTRACT_RULE_UNIT_ID, U.NAME AS UNIT_NAME,
               T.RATE_UNIT
        FROM SUB_CONTRACT_TS T
        JOIN MST_CONTRACT_RULES R ON R.CONTRACT_RULES_ID = T.CONTRACT_RULES_ID
        JOIN MST_CONTRACT_RULE_UNIT U ON U.CONTRACT_RULE_UNIT_ID = T.CONTRACT_RULE_UNIT_ID
        WHERE T.SUB_CONTRACTOR_ID = @subContId
        ORDER BY T.SUB_CONTRACT_TS_ID
    ELSE IF @Call_Type = 13
        SELECT I.INVOICE_ID, I.INVOICE_NUMBER, I.GROSS_AMOUNT, I.MATCHED_AMOUNT,
               CAST(ISNULL((SELECT SUM(N.GROSS_AMOUNT) FROM CREDIT_NOTE N WHERE N.INVOICE_ID = I.INVOICE_ID AND N.CANCELLED = 0), 0)
                    AS DECIMAL(18,2)) AS CREDIT_AMOUNT,
               CAST(ISNULL((SELECT SUM(B.GROSS_AMOUNT) FROM DEBIT_NOTE B WHERE B.INVOICE_ID = I.INVOICE_ID AND B.CANCELLED = 0), 0)
                    AS DECIMAL(18,2)) AS DEBIT_AMOUNT,
               CAST(I.GROSS_AMOUNT - I.MATCHED_AMOUNT
                    - ISNULL((SELECT SUM(N.GROSS_AMOUNT) FROM CREDIT_NOTE N WHERE N.INVOICE_ID = I.INVOICE_ID AND N.CANCELLED = 0), 0)
                    + ISNULL((SELECT SUM(B.GROSS_AMOUNT) FROM DEBIT_NOTE B WHERE B.INVOICE_ID = I.INVOICE_ID AND B.CANCELLED = 0), 0)
                    AS DECIMAL(18,2)) AS BALANCE,
               I.RECEIPT_STATUS
        FROM INVOICE I WHERE I.INVOICE_ID = @Id
END
GO

-- Credit notes against the invoices of contractor @cONTRACTORiD. @Call_Type:
-- 1 lists the invoices, not cancelled, a credit note can be raised against: of contractor
--   @cONTRACTORiD, company @COMPANY_ID and with a row for sub-contractor @Sub_Contractor_Id (each
--   any when 0), with what is credited so far (CREDITED) and left (BALANCE), latest first.
-- 9 adds a credit note against invoice @Invoice_Id: number @Credit_Note_No, date
--   @Credit_Note_Date, @Net_Amount, @Vat_Amount, @Gross_Amount, @VAT_RATE; 21 adds one with one
--   line for sub-contractor @Sub_Contractor_Id (@Description, @Sub_Contractor_Amount,
--   @MANAGEMENT_FEE, @Detail_Vat_Amount, @Detail_Net_Amount); 2 adds one with one line
--   (@Description, @Sub_Contractor_Amount, @Is_Vat). Each returns CREDIT_NOTE_ID, or 0 when the
--   number is not a whole number or is taken, or the invoice is cancelled or does not exist.
-- 10 saves line @Credit_Note_Detail_Id (0 adds one) of credit note @CREDIT_NOTE_ID for
--   sub-contractor @Sub_Contractor_Id (@Description, @Sub_Contractor_Amount, @MANAGEMENT_FEE,
--   @Vat_Amount, @NetAmount) and puts @APPROVAL_SOURCE, @COMPANY_ID, @CREDIT_NOTE_DATE, @FinYearId
--   and @USER_ID on the note (those left blank stay as they are); returns 1, or 0 when the note is
--   cancelled or is not against invoice @INVOICE_ID (any when 0).
-- 8 returns 1 when a payment line pays sub-contractor @Sub_Contractor_Id for invoice @INVOICE_ID,
--   else 0.
-- 3 lists the credit-note lines against invoice @Invoice_Id for sub-contractor
--   @SUB_CONTRACTOR_ID (any when 0), with each note's number, date and cancel flag.
-- 4 lists the sub-contractor rows of invoice @Invoice_Id with what is credited of each (notes not
--   cancelled) and left (BALANCE). (@USER_ID and @SESSION_ID do not narrow it.)
-- 5 lists the credit notes of contractor @cONTRACTORiD, company @COMPANY_ID and with a line for
--   sub-contractor @SUB_CONTRACTOR_ID (each any when 0), latest first.
-- 6 cancels credit note @Credit_Note_ID.
-- 7 returns credit note @Credit_Note_ID with its invoice, contractor and company, then its lines.
-- (ct 1 and 5 carry the dates as dd/mm/yyyy text in *_DATE_TEXT beside the sortable *_DATE.)
CREATE PROCEDURE teltatix_spCreditNotes
    @Call_Type INT = NULL,
    @cONTRACTORiD INT = 0,
    @Sub_Contractor_Id INT = 0,
    @COMPANY_ID INT = 0,
    @Invoice_Id INT = 0,
    @CREDIT_NOTE_ID INT = 0,
    @Credit_Note_Date NVARCHAR(30) = NULL,
    @Credit_Note_No NVARCHAR(20) = NULL,
    @Net_Amount FLOAT = NULL,
    @Vat_Amount FLOAT = NULL,
    @Gross_Amount FLOAT = NULL,
    @VAT_RATE DECIMAL(18,2) = NULL,
    @Description NVARCHAR(1000) = NULL,
    @Sub_Contractor_Amount FLOAT = NULL,
    @MANAGEMENT_FEE FLOAT = NULL,
    @Detail_Vat_Amount FLOAT = NULL,
    @Detail_Net_Amount FLOAT = NULL,
    @NetAmount FLOAT = NULL,
    @Is_Vat BIT = 0,
    @Credit_Note_Detail_Id INT = 0,
    @USER_ID NVARCHAR(20) = NULL,
    @APPROVAL_SOURCE NVARCHAR(100) = NULL,
    @FinYearId NVARCHAR(20) = NULL,
    @SESSION_ID NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @LineId INT
    IF @Call_Type IN (2, 9, 21)
    BEGIN
        IF ISNULL(@Credit_Note_No, '') = '' OR @Credit_Note_No LIKE '%[^0-9]%'
           OR EXISTS (SELECT 1 FROM CREDIT_NOTE WHERE CREDIT_NOTE_NO = @Credit_Note_No)
           OR NOT EXISTS (SELECT 1 FROM INVOICE WHERE INVOICE_ID = @Invoice_Id AND CANCELLED = 0)
        BEGIN
            SELECT 0 AS CREDIT_NOTE_ID
            RETURN
        END
        INSERT INTO CREDIT_NOTE (CREDIT_NOTE_NO, CREDIT_NOTE_DATE, INVOICE_ID, CONTRACTOR_ID, COMPANY_ID, NET_AMOUNT, VAT_AMOUNT,
            GROSS_AMOUNT, VAT_RATE, FIN_YEAR_ID)
        SELECT @Credit_Note_No, CONVERT(DATETIME, NULLIF(@Credit_Note_Date, ''), 103), INVOICE_ID, ISNULL(NULLIF(@cONTRACTORiD, 0), CONTRACTOR_ID),
               COMPANY_ID, @Net_Amount, @Vat_Amount, @Gross_Amount, @VAT_RATE, FIN_YEAR_ID
        FROM INVOICE WHERE INVOICE_ID = @Invoice_Id
        SET @Id = CAST(SCOPE_IDENTITY() AS INT)
        IF @Call_Type IN (2, 21)
            INSERT INTO CREDIT_NOTE_DETAIL (CREDIT_NOTE_ID, SUB_CONTRACTOR_ID, DESCRIPTION, SUB_CONTRACTOR_AMOUNT, MANAGEMENT_FEE,
                VAT_AMOUNT, NET_AMOUNT, IS_VAT)
            VALUES (@Id, @Sub_Contractor_Id, @Description, @Sub_Contractor_Amount, @MANAGEMENT_FEE, @Detail_Vat_Amount,
                @Detail_Net_Amount, ISNULL(@Is_Vat, 0))
        SELECT @Id AS CREDIT_NOTE_ID
    END
    ELSE IF @Call_Type = 10
    BEGIN
        IF NOT EXISTS (SELECT 1 FROM CREDIT_NOTE WHERE CREDIT_NOTE_ID = @CREDIT_NOTE_ID AND CANCELLED = 0
                       AND (ISNULL(@Invoice_Id, 0) = 0 OR INVOICE_ID = @Invoice_Id))
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        SET @LineId = ISNULL(@Credit_Note_Detail_Id, 0)
        IF NOT EXISTS (SELECT 1 FROM CREDIT_NOTE_DETAIL WHERE CREDIT_NOTE_DETAIL_ID = @LineId AND CREDIT_NOTE_ID = @CREDIT_NOTE_ID)
        BEGIN
            INSERT INTO CREDIT_NOTE_DETAIL (CREDIT_NOTE_ID) VALUES (@CREDIT_NOTE_ID)
            SET @LineId = CAST(SCOPE_IDENTITY() AS INT)
        END
        UPDATE CREDIT_NOTE_DETAIL SET SUB_CONTRACTOR_ID = @Sub_Contractor_Id, DESCRIPTION = @Description,
            SUB_CONTRACTOR_AMOUNT = @Sub_Contractor_Amount, MANAGEMENT_FEE = @MANAGEMENT_FEE, VAT_AMOUNT = @Vat_Amount,
            NET_AMOUNT = @NetAmount
        WHERE CREDIT_NOTE_DETAIL_ID = @LineId
        UPDATE CREDIT_NOTE SET APPROVAL_SOURCE = ISNULL(NULLIF(@APPROVAL_SOURCE, ''), APPROVAL_SOURCE),
            COMPANY_ID = ISNULL(NULLIF(@COMPANY_ID, 0), COMPANY_ID),
            CREDIT_NOTE_DATE = ISNULL(CONVERT(DATETIME, NULLIF(@Credit_Note_Date, ''), 103), CREDIT_NOTE_DATE),
            FIN_YEAR_ID = ISNULL(CAST(NULLIF(@FinYearId, '') AS INT), FIN_YEAR_ID), UPDATION_USER = NULLIF(@USER_ID, ''),
            UPDATION_DATE = GETDATE()
        WHERE CREDIT_NOTE_ID = @CREDIT_NOTE_ID
        SELECT 1 AS SUCCESS
    END
    ELSE IF @Call_Type = 8
        SELECT CASE WHEN EXISTS (SELECT 1 FROM PAYMENT_LINE P, INVOICE I
                                 WHERE I.INVOICE_ID = @Invoice_Id AND P.MASTER_ID = @Sub_Contractor_Id
                                   AND '#' + P.INV_NO LIKE '%#' + I.INVOICE_NUMBER + '#%')
                    THEN 1 ELSE 0 END AS PAYMENT_LINE_CREATED
    ELSE IF @Call_Type = 1
        SELECT I.INVOICE_ID, I.INVOICE_NUMBER, I.INVOICE_DATE, CONVERT(VARCHAR(10), I.INVOICE_DATE, 103) AS INVOICE_DATE_TEXT,
               I.CONTRACTOR_ID, C.NAME AS CONTRACTOR_NAME, I.COMPANY_ID, I.VAT_RATE, I.NET_AMOUNT, I.VAT_AMOUNT, I.GROSS_AMOUNT,
               CAST(ISNULL((SELECT SUM(N.GROSS_AMOUNT) FROM CREDIT_NOTE N WHERE N.INVOICE_ID = I.INVOICE_ID AND N.CANCELLED = 0), 0)
                    AS DECIMAL(18,2)) AS CREDITED,
               CAST(I.GROSS_AMOUNT - ISNULL((SELECT SUM(N.GROSS_AMOUNT) FROM CREDIT_NOTE N
                                              WHERE N.INVOICE_ID = I.INVOICE_ID AND N.CANCELLED = 0), 0) AS DECIMAL(18,2)) AS BALANCE
        FROM INVOICE I LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = I.CONTRACTOR_ID
        WHERE I.CANCELLED = 0
          AND (ISNULL(@cONTRACTORiD, 0) = 0 OR I.CONTRACTOR_ID = @cONTRACTORiD)
          AND (ISNULL(@COMPANY_ID, 0) = 0 OR I.COMPANY_ID = @COMPANY_ID)
          AND (ISNULL(@Sub_Contractor_Id, 0) = 0
               OR EXISTS (SELECT 1 FROM INVOICE_DETAIL D WHERE D.INVOICE_ID = I.INVOICE_ID AND D.SUB_CONTRACTOR_ID = @Sub_Contractor_Id))
        ORDER BY I.INVOICE_DATE DESC, I.INVOICE_ID DESC
    ELSE IF @Call_Type = 3
        SELECT D.CREDIT_NOTE_DETAIL_ID, N.CREDIT_NOTE_ID, N.CREDIT_NOTE_NO, CONVERT(VARCHAR(10), N.CREDIT_NOTE_DATE, 103) AS CREDIT_NOTE_DATE,
               D.SUB_CONTRACTOR_ID, D.DESCRIPTION, D.SUB_CONTRACTOR_AMOUNT, D.MANAGEMENT_FEE, D.VAT_AMOUNT, D.NET_AMOUNT,
               CAST(D.IS_VAT AS INT) AS IS_VAT, CAST(N.CANCELLED AS INT) AS CANCELLED
        FROM CREDIT_NOTE_DETAIL D JOIN CREDIT_NOTE N ON N.CREDIT_NOTE_ID = D.CREDIT_NOTE_ID
        WHERE N.INVOICE_ID = @Invoice_Id AND (ISNULL(@Sub_Contractor_Id, 0) = 0 OR D.SUB_CONTRACTOR_ID = @Sub_Contractor_Id)
        ORDER BY N.CREDIT_NOTE_ID, D.CREDIT_NOTE_DETAIL_ID
    ELSE IF @Call_Type = 4
        SELECT D.INVOICE_DETAIL_ID, D.INVOICE_ID, D.SUB_CONTRACTOR_ID,
               dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS SUB_CONTRACTOR_NAME, D.SUB_CONTRACTOR_CODE,
               CAST(S.IS_VAT AS INT) AS IS_VAT, D.SUB_CONTRACTOR_INVOICE_AMOUNT, D.COMMISSION, D.INPUT_VAT, D.AMOUNT_PAYABLE,
               CAST(ISNULL((SELECT SUM(K.SUB_CONTRACTOR_AMOUNT) FROM CREDIT_NOTE_DETAIL K, CREDIT_NOTE N
                            WHERE N.CREDIT_NOTE_ID = K.CREDIT_NOTE_ID AND N.INVOICE_ID = D.INVOICE_ID AND N.CANCELLED = 0
                              AND K.SUB_CONTRACTOR_ID = D.SUB_CONTRACTOR_ID), 0) AS DECIMAL(18,2)) AS CREDITED,
               CAST(D.SUB_CONTRACTOR_INVOICE_AMOUNT
                    - ISNULL((SELECT SUM(K.SUB_CONTRACTOR_AMOUNT) FROM CREDIT_NOTE_DETAIL K, CREDIT_NOTE N
                              WHERE N.CREDIT_NOTE_ID = K.CREDIT_NOTE_ID AND N.INVOICE_ID = D.INVOICE_ID AND N.CANCELLED = 0
                                AND K.SUB_CONTRACTOR_ID = D.SUB_CONTRACTOR_ID), 0) AS DECIMAL(18,2)) AS BALANCE
        FROM INVOICE_DETAIL D LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = D.SUB_CONTRACTOR_ID
        WHERE D.INVOICE_ID = @Invoice_Id
        ORDER BY D.INVOICE_DETAIL_ID
    ELSE IF @Call_Type = 5
        SELECT N.CREDIT_NOTE_ID, N.CREDIT_NOTE_NO, N.CREDIT_NOTE_DATE, CONVERT(VARCHAR(10), N.CREDIT_NOTE_DATE, 103) AS CREDIT_NOTE_DATE_TEXT,
               N.INVOICE_ID, I.INVOICE_NUMBER, N.CONTRACTOR_ID, C.NAME AS CONTRACTOR_NAME, N.COMPANY_ID, N.NET_AMOUNT,
               N.VAT_AMOUNT, N.GROSS_AMOUNT, CAST(N.CANCELLED AS INT) AS CANCELLED
        FROM CREDIT_NOTE N
        LEFT OUTER JOIN INVOICE I ON I.INVOICE_ID = N.INVOICE_ID
        LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = N.CONTRACTOR_ID
        WHERE (ISNULL(@cONTRACTORiD, 0) = 0 OR N.CONTRACTOR_ID = @cONTRACTORiD)
          AND (ISNULL(@COMPANY_ID, 0) = 0 OR N.COMPANY_ID = @COMPANY_ID)
          AND (ISNULL(@Sub_Contractor_Id, 0) = 0
               OR EXISTS (SELECT 1 FROM CREDIT_NOTE_DETAIL K WHERE K.CREDIT_NOTE_ID = N.CREDIT_NOTE_ID
                          AND K.SUB_CONTRACTOR_ID = @Sub_Contractor_Id))
        ORDER BY N.CREDIT_NOTE_DATE DESC, N.CREDIT_NOTE_ID DESC
    ELSE IF @Call_Type = 6
        UPDATE CREDIT_NOTE SET CANCELLED = 1, UPDATION_DATE = GETDATE() WHERE CREDIT_NOTE_ID = @CREDIT_NOTE_ID
    ELSE IF @Call_Type = 7
    BEGIN
        SELECT N.CREDIT_NOTE_ID, N.CREDIT_NOTE_NO, CONVERT(VARCHAR(10), N.CREDIT_NOTE_DATE, 103) AS CREDIT_NOTE_DATE, N.INVOICE_ID,
               I.INVOICE_NUMBER, CONVERT(VARCHAR(10), I.INVOICE_DATE, 103) AS INVOICE_DATE, N.CONTRACTOR_ID,
               C.NAME AS CONTRACTOR_NAME, C.ADDRESS_1, C.ADDRESS_2, C.CITY, C.POSTCODE, N.COMPANY_ID, M.NAME AS COMPANY_NAME,
               N.VAT_RATE, N.NET_AMOUNT, N.VAT_AMOUNT, N.GROSS_AMOUNT, N.APPROVAL_SOURCE, CAST(N.CANCELLED AS INT) AS CANCELLED
        FROM CREDIT_NOTE N
        LEFT OUTER JOIN INVOICE I ON I.INVOICE_ID = N.INVOICE_ID
        LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = N.CONTRACTOR_ID
        LEFT OUTER JOIN MST_COMPANY M ON M.COMPANY_ID = N.COMPANY_ID
        WHERE N.CREDIT_NOTE_ID = @CREDIT_NOTE_ID
        SELECT D.CREDIT_NOTE_DETAIL_ID, D.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME)
               AS SUB_CONTRACTOR_NAME, D.DESCRIPTION, D.SUB_CONTRACTOR_AMOUNT, D.MANAGEMENT_FEE, D.VAT_AMOUNT, D.NET_AMOUNT,
               CAST(D.IS_VAT AS INT) AS IS_VAT
        FROM CREDIT_NOTE_DETAIL D LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = D.SUB_CONTRACTOR_ID
        WHERE D.CREDIT_NOTE_ID = @CREDIT_NOTE_ID
        ORDER BY D.CREDIT_NOTE_DETAIL_ID
    END
END
GO

-- Debit notes against the invoices of contractor @cONTRACTORiD. @Call_Type:
-- 9 adds a debit note against invoice @Invoice_Id: number @Debit_Note_No, date @Debit_Note_Date,
--   @Net_Amount, VAT @CON_VAT_AMOUNT, @Gross_Amount, @VAT_RATE, company @COMPANY_ID (the invoice's
--   when blank), financial year @FinYearId, with one line for sub-contractor @Sub_Contractor_Id
--   (@Description, @Sub_Contractor_Amount, @MgtFee, @Vat_Amount, @NetAmount); 14 does the same with
--   the line's values given as text. Either returns DEBIT_NOTE_ID, or 0 when the number is not a
--   whole number or is taken, or the invoice is cancelled or does not exist.
-- 10 saves line @DEBIT_NOTE_DETAIL_ID (0 adds one) of debit note @DEBIT_NOTE_ID for sub-contractor
--   @Sub_Contractor_Id (@Description, @Vat_Amount, @Sub_Contractor_Amount) by user @USER_ID;
--   returns 1, or 0 when the note is cancelled or is not against invoice @INVOICE_ID (any when 0).
-- 3 lists the debit-note lines against invoice @Invoice_Id for sub-contractor @SUB_CONTRACTOR_ID
--   (any when 0), with each note's number, date and cancel flag.
-- 4 lists the sub-contractors with terms (agency templates) with contractor @CONTRACTORID.
-- 5 lists the debit notes of contractor @cONTRACTORiD, company @COMPANY_ID and with a line for
--   sub-contractor @SUB_CONTRACTOR_ID (each any when 0), latest first.
-- 6 cancels debit note @Debit_Note_ID.
-- 7 returns debit note @Debit_Note_ID with its invoice, contractor and company, then its lines.
CREATE PROCEDURE teltatix_spDebitNotes
    @Call_Type INT = NULL,
    @cONTRACTORiD INT = 0,
    @Sub_Contractor_Id INT = 0,
    @COMPANY_ID NVARCHAR(20) = NULL,
    @Invoice_Id INT = 0,
    @DEBIT_NOTE_ID INT = 0,
    @Debit_Note_Date NVARCHAR(30) = NULL,
    @Debit_Note_No NVARCHAR(20) = NULL,
    @Net_Amount FLOAT = NULL,
    @CON_VAT_AMOUNT FLOAT = NULL,
    @Gross_Amount FLOAT = NULL,
    @VAT_RATE DECIMAL(18,2) = NULL,
    @Description NVARCHAR(1000) = NULL,
    @Vat_Amount FLOAT = NULL,
    @MgtFee FLOAT = NULL,
    @Sub_Contractor_Amount FLOAT = NULL,
    @NetAmount FLOAT = NULL,
    @DEBIT_NOTE_DETAIL_ID INT = 0,
    @USER_ID INT = NULL,
    @FinYearId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @LineId INT
    IF @Call_Type IN (9, 14)
    BEGIN
        IF ISNULL(@Debit_Note_No, '') = '' OR @Debit_Note_No LIKE '%[^0-9]%'
           OR EXISTS (SELECT 1 FROM DEBIT_NOTE WHERE DEBIT_NOTE_NO = @Debit_Note_No)
           OR NOT EXISTS (SELECT 1 FROM INVOICE WHERE INVOICE_ID = @Invoice_Id AND CANCELLED = 0)
        BEGIN
            SELECT 0 AS DEBIT_NOTE_ID
            RETURN
        END
        INSERT INTO DEBIT_NOTE (DEBIT_NOTE_NO, DEBIT_NOTE_DATE, INVOICE_ID, CONTRACTOR_ID, COMPANY_ID, NET_AMOUNT, VAT_AMOUNT,
            GROSS_AMOUNT, VAT_RATE, FIN_YEAR_ID)
        SELECT @Debit_Note_No, CONVERT(DATETIME, NULLIF(@Debit_Note_Date, ''), 103), INVOICE_ID, ISNULL(NULLIF(@cONTRACTORiD, 0), CONTRACTOR_ID),
               ISNULL(CAST(NULLIF(NULLIF(@COMPANY_ID, ''), '0') AS INT), COMPANY_ID), @Net_Amount, @CON_VAT_AMOUNT, @Gross_Amount,
               @VAT_RATE, ISNULL(CAST(NULLIF(@FinYearId, '') AS INT), FIN_YEAR_ID)
        FROM INVOICE WHERE INVOICE_ID = @Invoice_Id
        SET @Id = CAST(SCOPE_IDENTITY() AS INT)
        INSERT INTO DEBIT_NOTE_DETAIL (DEBIT_NOTE_ID, SUB_CONTRACTOR_ID, DESCRIPTION, SUB_CONTRACTOR_AMOUNT, MANAGEMENT_FEE, VAT_AMOUNT,
            NET_AMOUNT)
        VALUES (@Id, @Sub_Contractor_Id, @Description, @Sub_Contractor_Amount, @MgtFee, @Vat_Amount, @NetAmount)
        SELECT @Id AS DEBIT_NOTE_ID
    END
    ELSE IF @Call_Type = 10
    BEGIN
        IF NOT EXISTS (SELECT 1 FROM DEBIT_NOTE WHERE DEBIT_NOTE_ID = @DEBIT_NOTE_ID AND CANCELLED = 0
                       AND (ISNULL(@Invoice_Id, 0) = 0 OR INVOICE_ID = @Invoice_Id))
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        SET @LineId = ISNULL(@DEBIT_NOTE_DETAIL_ID, 0)
        IF NOT EXISTS (SELECT 1 FROM DEBIT_NOTE_DETAIL WHERE DEBIT_NOTE_DETAIL_ID = @LineId AND DEBIT_NOTE_ID = @DEBIT_NOTE_ID)
        BEGIN
            INSERT INTO DEBIT_NOTE_DETAIL (DEBIT_NOTE_ID) VALUES (@DEBIT_NOTE_ID)
            SET @LineId = CAST(SCOPE_IDENTITY() AS INT)
        END
        UPDATE DEBIT_NOTE_DETAIL SET SUB_CONTRACTOR_ID = @Sub_Contractor_Id, DESCRIPTION = @Description,
            SUB_CONTRACTOR_AMOUNT = @Sub_Contractor_Amount, VAT_AMOUNT = @Vat_Amount
        WHERE DEBIT_NOTE_DETAIL_ID = @LineId
        UPDATE DEBIT_NOTE SET UPDATION_USER = @USER_ID, UPDATION_DATE = GETDATE() WHERE DEBIT_NOTE_ID = @DEBIT_NOTE_ID
        SELECT 1 AS SUCCESS
    END
    ELSE IF @Call_Type = 3
        SELECT D.DEBIT_NOTE_DETAIL_ID, N.DEBIT_NOTE_ID, N.DEBIT_NOTE_NO, CONVERT(VARCHAR(10), N.DEBIT_NOTE_DATE, 103) AS DEBIT_NOTE_DATE,
               D.SUB_CONTRACTOR_ID, D.DESCRIPTION, D.SUB_CONTRACTOR_AMOUNT, D.MANAGEMENT_FEE, D.VAT_AMOUNT, D.NET_AMOUNT,
               CAST(N.CANCELLED AS INT) AS CANCELLED
        FROM DEBIT_NOTE_DETAIL D JOIN DEBIT_NOTE N ON N.DEBIT_NOTE_ID = D.DEBIT_NOTE_ID
        WHERE N.INVOICE_ID = @Invoice_Id AND (ISNULL(@Sub_Contractor_Id, 0) = 0 OR D.SUB_CONTRACTOR_ID = @Sub_Contractor_Id)
        ORDER BY N.DEBIT_NOTE_ID, D.DEBIT_NOTE_DETAIL_ID
    ELSE IF @Call_Type = 4
        SELECT T.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS SUB_CONTRACTOR_NAME,
               S.REGISTRATION_NUMBER, T.SUB_CONTRACTOR_CODE, CAST(S.IS_VAT AS INT) AS IS_VAT, V.VAT_AMOUNT AS VAT_RATE,
               CAST(T.MANAGEMENT_FEE_TYPE AS INT) AS MANAGEMENT_FEE_TYPE, T.MANAGEMENT_FEE_VALUE
        FROM SUB_CONTRACTOR_AGENCY_TEMPLATE T
        JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = T.SUB_CONTRACTOR_ID
        LEFT OUTER JOIN MST_VAT_RATE V ON V.VAT_RATE_ID = S.VAT_RATE_ID
        WHERE T.CONTRACTOR_ID = @cONTRACTORiD AND S.IS_DELETED = 0
        ORDER BY SUB_CONTRACTOR_NAME
    ELSE IF @Call_Type = 5
        SELECT N.DEBIT_NOTE_ID, N.DEBIT_NOTE_NO, N.DEBIT_NOTE_DATE, CONVERT(VARCHAR(10), N.DEBIT_NOTE_DATE, 103) AS DEBIT_NOTE_DATE_TEXT,
               N.INVOICE_ID, I.INVOICE_NUMBER, N.CONTRACTOR_ID, C.NAME AS CONTRACTOR_NAME, N.COMPANY_ID, N.NET_AMOUNT,
               N.VAT_AMOUNT, N.GROSS_AMOUNT, CAST(N.CANCELLED AS INT) AS CANCELLED
        FROM DEBIT_NOTE N
        LEFT OUTER JOIN INVOICE I ON I.INVOICE_ID = N.INVOICE_ID
        LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = N.CONTRACTOR_ID
        WHERE (ISNULL(@cONTRACTORiD, 0) = 0 OR N.CONTRACTOR_ID = @cONTRACTORiD)
          AND (ISNULL(@COMPANY_ID, '') IN ('', '0') OR N.COMPANY_ID = @COMPANY_ID)
          AND (ISNULL(@Sub_Contractor_Id, 0) = 0
               OR EXISTS (SELECT 1 FROM DEBIT_NOTE_DETAIL K WHERE K.DEBIT_NOTE_ID = N.DEBIT_NOTE_ID
                          AND K.SUB_CONTRACTOR_ID = @Sub_Contractor_Id))
        ORDER BY N.DEBIT_NOTE_DATE DESC, N.DEBIT_NOTE_ID DESC
    ELSE IF @Call_Type = 6
        UPDATE DEBIT_NOTE SET CANCELLED = 1, UPDATION_DATE = GETDATE() WHERE DEBIT_NOTE_ID = @DEBIT_NOTE_ID
    ELSE IF @Call_Type = 7
    BEGIN
        SELECT N.DEBIT_NOTE_ID, N.DEBIT_NOTE_NO, CONVERT(VARCHAR(10), N.DEBIT_NOTE_DATE, 103) AS DEBIT_NOTE_DATE, N.INVOICE_ID,
               I.INVOICE_NUMBER, CONVERT(VARCHAR(10), I.INVOICE_DATE, 103) AS INVOICE_DATE, N.CONTRACTOR_ID,
               C.NAME AS CONTRACTOR_NAME, C.ADDRESS_1, C.ADDRESS_2, C.CITY, C.POSTCODE, N.COMPANY_ID, M.NAME AS COMPANY_NAME,
               N.VAT_RATE, N.NET_AMOUNT, N.VAT_AMOUNT, N.GROSS_AMOUNT, CAST(N.CANCELLED AS INT) AS CANCELLED
        FROM DEBIT_NOTE N
        LEFT OUTER JOIN INVOICE I ON I.INVOICE_ID = N.INVOICE_ID
        LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = N.CONTRACTOR_ID
        LEFT OUTER JOIN MST_COMPANY M ON M.COMPANY_ID = N.COMPANY_ID
        WHERE N.DEBIT_NOTE_ID = @DEBIT_NOTE_ID
        SELECT D.DEBIT_NOTE_DETAIL_ID, D.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME)
               AS SUB_CONTRACTOR_NAME, D.DESCRIPTION, D.SUB_CONTRACTOR_AMOUNT, D.MANAGEMENT_FEE, D.VAT_AMOUNT, D.NET_AMOUNT
        FROM DEBIT_NOTE_DETAIL D LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = D.SUB_CONTRACTOR_ID
        WHERE D.DEBIT_NOTE_ID = @DEBIT_NOTE_ID
        ORDER BY D.DEBIT_NOTE_DETAIL_ID
    END
END
GO
