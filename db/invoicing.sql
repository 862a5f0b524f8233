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
-- RAISED_BY is who raised it: 0 the staff, 1 the contractor through its sign-in, 2 a
-- sub-contractor through its sign-in. Those two are posted (IS_POSTED) by whoever raised them, then
-- approved (IS_APPROVED) by the staff (user APPROVED_BY), who give them their company.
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
    RAISED_BY INT NOT NULL DEFAULT 0,
    IS_POSTED BIT NOT NULL DEFAULT 0,
    IS_APPROVED BIT NOT NULL DEFAULT 0,
    APPROVED_BY INT NULL,
    APPROVED_DATE DATETIME NULL,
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

-- The ids a user has ticked on a search page (Invoicing.Insert_Temp_Selected_Ids), kept between
-- requests: RECORD_TYPE is the page's own number for the list the ticks belong to.
CREATE TABLE TEMP_SELECTED_ID (
    SELECTED_ID INT NOT NULL,
    USER_ID_FK INT NOT NULL,
    RECORD_TYPE INT NOT NULL
)
GO

-- An invoice a user is building on the invoice pages (the staged invoice), one row a user and
-- session (SESSION_ID); teltatix_spCreateInvoiceForContractor makes the invoice of it.
CREATE TABLE TEMP_INVOICE (
    TEMP_INVOICE_ID INT IDENTITY(1,1) PRIMARY KEY,
    CREATION_USER INT NOT NULL,
    SESSION_ID NVARCHAR(100) NOT NULL,
    CONTRACTOR_ID INT NULL,
    INVOICE_NUMBER NVARCHAR(50) NULL,
    INVOICE_DATE DATETIME NULL,
    INVOICE_TYPE INT NULL,
    INVOICE_INFO NVARCHAR(1000) NULL,
    NARRATION_LINE NVARCHAR(500) NULL,
    IS_SUBCONTRACTOR_NAME_DISPLAY INT NOT NULL DEFAULT 0,
    IS_SUB_CONTRACTOR_CODE_DISPLAY INT NOT NULL DEFAULT 0,
    NOTES NVARCHAR(2000) NULL,
    VAT_RATE DECIMAL(18,2) NULL,
    NET_AMOUNT DECIMAL(18,2) NULL,
    VAT_AMOUNT DECIMAL(18,2) NULL,
    GROSS_AMOUNT DECIMAL(18,2) NULL
)
GO

-- The staged invoice's rows, one a sub-contractor, as INVOICE_DETAIL; INVOICE_DETAIL_ID is the row
-- of the invoice being changed that it stands for (0 for a new row).
CREATE TABLE TEMP_INVOICE_DETAIL (
    TEMP_INVOICE_DETAIL_ID INT IDENTITY(1,1) PRIMARY KEY,
    CREATION_USER INT NOT NULL,
    SESSION_ID NVARCHAR(100) NOT NULL,
    INVOICE_DETAIL_ID INT NOT NULL DEFAULT 0,
    SUB_CONTRACTOR_ID INT NOT NULL,
    SUB_CONTRACTOR_CODE NVARCHAR(50) NULL,
    SUB_CONTRACTOR_INVOICE_AMOUNT DECIMAL(18,2) NULL,
    COMMISSION DECIMAL(18,2) NULL,
    INPUT_VAT DECIMAL(18,2) NULL,
    AMOUNT_PAYABLE DECIMAL(18,2) NULL
)
GO

-- The rows of a contractor's sheet imported for automatic invoices (the columns of
-- MST_IMPORT_COLUMNS), by user USER_ID: AMOUNT for the sub-contractor the contractor knows by
-- SUB_CONTRACTOR_CODE, or UNITS at RATE.
CREATE TABLE AUTOMATIC_INVOICE (
    AUTOMATIC_INVOICE_ID INT IDENTITY(1,1) PRIMARY KEY,
    CONTRACTOR_ID INT NOT NULL,
    USER_ID INT NULL,
    SUB_CONTRACTOR_CODE NVARCHAR(50) NULL,
    SUB_CONTRACTOR_NAME NVARCHAR(300) NULL,
    UNITS DECIMAL(18,2) NULL,
    RATE DECIMAL(18,2) NULL,
    AMOUNT DECIMAL(18,2) NULL,
    PERIOD_END_DATE DATETIME NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- The next invoice number of contractor @ContractorId: its rules' prefix (INV_PREFIX) and the
-- number after the highest one its invoices with that prefix carry, at least INV_NUM_SETUP (1
-- when blank), as wide as INV_NUM_SETUP is written (leading zeros kept).
CREATE FUNCTION teltatix_fnNextInvoiceNumber (@ContractorId INT)
RETURNS NVARCHAR(50)
AS
BEGIN
    DECLARE @Prefix NVARCHAR(20), @Start NVARCHAR(20), @Next INT, @Text NVARCHAR(20)
    SELECT @Prefix = LTRIM(RTRIM(ISNULL(INV_PREFIX, ''))), @Start = LTRIM(RTRIM(ISNULL(INV_NUM_SETUP, '')))
    FROM CONTRACTOR_RULES WHERE CONTRACTOR_ID = @ContractorId
    SET @Prefix = ISNULL(@Prefix, '')
    IF ISNULL(@Start, '') = '' OR @Start LIKE '%[^0-9]%' OR LEN(@Start) > 9 SET @Start = '1'
    SELECT @Next = MAX(CASE WHEN SUBSTRING(INVOICE_NUMBER, LEN(@Prefix) + 1, 50) NOT LIKE '%[^0-9]%'
                             AND LEN(INVOICE_NUMBER) BETWEEN LEN(@Prefix) + 1 AND LEN(@Prefix) + 9
                            THEN CAST(SUBSTRING(INVOICE_NUMBER, LEN(@Prefix) + 1, 50) AS INT) END) + 1
    FROM INVOICE WHERE CONTRACTOR_ID = @ContractorId AND LEFT(INVOICE_NUMBER, LEN(@Prefix)) = @Prefix
    IF @Next IS NULL OR @Next < CAST(@Start AS INT) SET @Next = CAST(@Start AS INT)
    SET @Text = CAST(@Next AS NVARCHAR(20))
    IF LEN(@Text) < LEN(@Start) SET @Text = RIGHT(REPLICATE('0', LEN(@Start)) + @Text, LEN(@Start))
    RETURN @Prefix + @Text
END
GO

-- The next invoice number (INVOICE_NUMBER) of contractor @MASTER_ID (teltatix_fnNextInvoiceNumber).
CREATE PROCEDURE teltatix_GetInvoiceNumber
    @MASTER_ID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    SELECT dbo.teltatix_fnNextInvoiceNumber(CAST(NULLIF(@MASTER_ID, '') AS INT)) AS INVOICE_NUMBER
END
GO

-- The e-mail addresses of contractor @CONTRACTOR_ID that invoices are sent to: its accounts
-- contact's first, then its own and its main contact's (blank and repeated ones left out).
-- @CALLTYPE 1 (the default) returns them in one row, separated by commas (no row when the
-- contractor does not exist); 2 returns them one a row (EMAIL).
CREATE PROCEDURE teltatix_spGetEmailId
    @CALLTYPE NVARCHAR(10) = '1',
    @CONTRACTOR_ID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Mails TABLE (POS INT, EMAIL NVARCHAR(200))
    DECLARE @List NVARCHAR(1000), @Pos INT, @Mail NVARCHAR(200)
    SET @Pos = 1
    WHILE @Pos <= 3
    BEGIN
        SELECT @Mail = LTRIM(RTRIM(CASE @Pos WHEN 1 THEN ACCOUNTS_EMAIL WHEN 2 THEN EMAIL ELSE CONTACT_EMAIL END))
        FROM CONTRACTOR WHERE CONTRACTOR_ID = @CONTRACTOR_ID
        IF ISNULL(@Mail, '') <> '' AND NOT EXISTS (SELECT 1 FROM @Mails WHERE EMAIL = @Mail)
            INSERT INTO @Mails (POS, EMAIL) VALUES (@Pos, @Mail)
        SET @Pos = @Pos + 1
    END
    IF @CALLTYPE = '2'
        SELECT EMAIL FROM @Mails ORDER BY POS
    ELSE IF EXISTS (SELECT 1 FROM CONTRACTOR WHERE CONTRACTOR_ID = @CONTRACTOR_ID)
    BEGIN
        SET @List = ''
        SET @Pos = 0
        WHILE EXISTS (SELECT 1 FROM @Mails WHERE POS > @Pos)
        BEGIN
            SELECT TOP 1 @Pos = POS, @Mail = EMAIL FROM @Mails WHERE POS > @Pos ORDER BY POS
            SET @List = @List + CASE WHEN @List = '' THEN '' ELSE ',' END + @Mail
        END
        SELECT @List AS EMAIL_IDS
    END
END
GO

-- The sub-contractors a bulk invoice of contractor @MASTER_ID is raised for. A row holds the
-- sub-contractor (SUB_CONTRACTOR_ID, SUB_CONTRACTOR_NAME, REGISTRATION_NUMBER, IS_VAT and its
-- VAT_RATE), its terms with the contractor (SUB_CONTRACTOR_CODE, SUB_CONTRACTOR_RATE,
-- MANAGEMENT_FEE_TYPE, MANAGEMENT_FEE_VALUE; blank and 0 without terms; HAS_TERMS 1 with active
-- terms), its row on the invoice (INVOICE_DETAIL_ID, INVOICE_AMOUNT, COMMISSION, SUB_VAT_AMOUNT,
-- SUB_GROSS_PAYABLE_AMOUNT; 0 when not on it) and IS_SELECTED, 1 when user @USER_ID_FK has ticked
-- it for record type @RECORD_TYPE (TEMP_SELECTED_ID). MANAGEMENT_FEE_TYPE and IS_VAT are bits.
-- Rows come by name; deleted sub-contractors are left out. @CallType:
-- 1 those with active terms with the contractor, the ones listed in @NEW_SUB_CONTRACTOR_IDS (ids
--   separated by commas) first, the first @no_Of_Invoices of them (all when blank or 0);
-- 2 those whose first and last names hold @FIRST_NAME and @LAST_NAME (blank matches any): first
--   those with active terms with the contractor, then, as a second result, the others;
-- 3 those on invoice @INVOICE_ID with their amounts, then, as a second result, the other
--   sub-contractors with active terms with its contractor;
-- 4 those user @USER_ID_FK has ticked for record type @RECORD_TYPE that have active terms;
-- 5 those listed in @NEW_SUB_CONTRACTOR_IDS that have active terms;
-- 6 all those with active terms;
-- 7 those named as for 2, in one result: with @STATUS '1' only those with active terms, with '0'
--   only those without, with a blank @STATUS both;
-- 11 every one the user has ticked for the record type, with or without terms.
CREATE PROCEDURE teltatix_spSubContractorInvoices
    @CallType NVARCHAR(10) = NULL,
    @MASTER_ID NVARCHAR(20) = NULL,
    @no_Of_Invoices NVARCHAR(20) = NULL,
    @NEW_SUB_CONTRACTOR_IDS NVARCHAR(MAX) = NULL,
    @FIRST_NAME NVARCHAR(100) = NULL,
    @LAST_NAME NVARCHAR(100) = NULL,
    @RECORD_TYPE NVARCHAR(20) = NULL,
    @USER_ID_FK NVARCHAR(20) = NULL,
    @STATUS NVARCHAR(10) = NULL,
    @INVOICE_ID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Contractor INT, @Invoice INT, @User INT, @Type INT, @Top INT, @New NVARCHAR(MAX)
    DECLARE @Rows TABLE (POS INT IDENTITY(1,1), PART INT NOT NULL DEFAULT 1, IS_NEW INT, HAS_TERMS INT, IS_SELECTED INT,
        SUB_CONTRACTOR_ID INT, SUB_CONTRACTOR_NAME NVARCHAR(310), REGISTRATION_NUMBER NVARCHAR(20), SUB_CONTRACTOR_CODE NVARCHAR(50),
        SUB_CONTRACTOR_RATE DECIMAL(18,2), MANAGEMENT_FEE_TYPE BIT, MANAGEMENT_FEE_VALUE DECIMAL(18,2), IS_VAT BIT,
        VAT_RATE DECIMAL(18,2), INVOICE_DETAIL_ID INT, INVOICE_AMOUNT DECIMAL(18,2), COMMISSION DECIMAL(18,2),
        SUB_VAT_AMOUNT DECIMAL(18,2), SUB_GROSS_PAYABLE_AMOUNT DECIMAL(18,2))
    SET @CallType = ISNULL(@CallType, '')
    SET @Contractor = CAST(ISNULL(NULLIF(@MASTER_ID, ''), '0') AS INT)
    SET @Invoice = CAST(ISNULL(NULLIF(@INVOICE_ID, ''), '0') AS INT)
    SET @User = CAST(NULLIF(@USER_ID_FK, '') AS INT)
    SET @Type = CAST(NULLIF(@RECORD_TYPE, '') AS INT)
    SET @Top = CAST(ISNULL(NULLIF(@no_Of_Invoices, ''), '0') AS INT)
    SET @New = ',' + REPLACE(ISNULL(@NEW_SUB_CONTRACTOR_IDS, ''), ' ', '') + ','
    IF @CallType = '3' SELECT @Contractor = CONTRACTOR_ID FROM INVOICE WHERE INVOICE_ID = @Invoice
    INSERT INTO @Rows (IS_NEW, HAS_TERMS, IS_SELECTED, SUB_CONTRACTOR_ID, SUB_CONTRACTOR_NAME, REGISTRATION_NUMBER, SUB_CONTRACTOR_CODE,
        SUB_CONTRACTOR_RATE, MANAGEMENT_FEE_TYPE, MANAGEMENT_FEE_VALUE, IS_VAT, VAT_RATE, INVOICE_DETAIL_ID, INVOICE_AMOUNT, COMMISSION,
        SUB_VAT_AMOUNT, SUB_GROSS_PAYABLE_AMOUNT)
    SELECT CASE WHEN @New LIKE '%,' + CAST(S.SUB_CONTRACTOR_ID AS VARCHAR(10)) + ',%' THEN 1 ELSE 0 END,
           CASE WHEN T.STATUS = 1 THEN 1 ELSE 0 END,
           CASE WHEN EXISTS (SELECT 1 FROM TEMP_SELECTED_ID X WHERE X.SELECTED_ID = S.SUB_CONTRACTOR_ID AND X.USER_ID_FK = @User
                             AND X.RECORD_TYPE = @Type) THEN 1 ELSE 0 END,
           S.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME), S.REGISTRATION_NUMBER,
           ISNULL(T.SUB_CONTRACTOR_CODE, ''), ISNULL(T.SUB_CONTRACTOR_RATE, 0), ISNULL(T.MANAGEMENT_FEE_TYPE, 0),
           ISNULL(T.MANAGEMENT_FEE_VALUE, 0), S.IS_VAT, ISNULL(V.VAT_AMOUNT, 0), ISNULL(D.INVOICE_DETAIL_ID, 0),
           ISNULL(D.SUB_CONTRACTOR_INVOICE_AMOUNT, 0), ISNULL(D.COMMISSION, 0), ISNULL(D.INPUT_VAT, 0), ISNULL(D.AMOUNT_PAYABLE, 0)
    FROM SUB_CONTRACTOR S
    LEFT OUTER JOIN SUB_CONTRACTOR_AGENCY_TEMPLATE T ON T.SUB_CONTRACTOR_ID = S.SUB_CONTRACTOR_ID AND T.CONTRACTOR_ID = @Contractor
    LEFT OUTER JOIN MST_VAT_RATE V ON V.VAT_RATE_ID = S.VAT_RATE_ID
    LEFT OUTER JOIN INVOICE_DETAIL D ON D.INVOICE_ID = @Invoice AND D.SUB_CONTRACTOR_ID = S.SUB_CONTRACTOR_ID
    WHERE S.IS_DELETED = 0
      AND (@CallType NOT IN ('2', '7') OR (ISNULL(S.FIRST_NAME, '') LIKE '%' + ISNULL(@FIRST_NAME, '') + '%'
                                           AND ISNULL(S.LAST_NAME, '') LIKE '%' + ISNULL(@LAST_NAME, '') + '%'))
    ORDER BY CASE WHEN @New LIKE '%,' + CAST(S.SUB_CONTRACTOR_ID AS VARCHAR(10)) + ',%' THEN 0 ELSE 1 END,
             dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME), S.SUB_CONTRACTOR_ID
    DELETE FROM @Rows WHERE NOT ((@CallType IN ('1', '6') AND HAS_TERMS = 1)
                                 OR (@CallType = '4' AND HAS_TERMS = 1 AND IS_SELECTED = 1)
                                 OR (@CallType = '5' AND HAS_TERMS = 1 AND IS_NEW = 1)
                                 OR @CallType = '2'
                                 OR (@CallType = '7' AND (ISNULL(@STATUS, '') = '' OR HAS_TERMS = @STATUS))
                                 OR (@CallType = '3' AND (INVOICE_DETAIL_ID > 0 OR HAS_TERMS = 1))
                                 OR (@CallType = '11' AND IS_SELECTED = 1))
    IF @CallType = '1' AND @Top > 0
        WHILE (SELECT COUNT(*) FROM @Rows) > @Top
            DELETE FROM @Rows WHERE POS = (SELECT MAX(POS) FROM @Rows)
    UPDATE @Rows SET PART = 2 WHERE (@CallType = '2' AND HAS_TERMS = 0) OR (@CallType = '3' AND INVOICE_DETAIL_ID = 0)
    SELECT SUB_CONTRACTOR_ID, SUB_CONTRACTOR_NAME, REGISTRATION_NUMBER, SUB_CONTRACTOR_CODE, SUB_CONTRACTOR_RATE, MANAGEMENT_FEE_TYPE,
           MANAGEMENT_FEE_VALUE, IS_VAT, VAT_RATE, HAS_TERMS, INVOICE_DETAIL_ID, INVOICE_AMOUNT, COMMISSION, SUB_VAT_AMOUNT,
           SUB_GROSS_PAYABLE_AMOUNT, IS_SELECTED
    FROM @Rows WHERE PART = 1 ORDER BY POS
    IF @CallType IN ('2', '3')
        SELECT SUB_CONTRACTOR_ID, SUB_CONTRACTOR_NAME, REGISTRATION_NUMBER, SUB_CONTRACTOR_CODE, SUB_CONTRACTOR_RATE, MANAGEMENT_FEE_TYPE,
               MANAGEMENT_FEE_VALUE, IS_VAT, VAT_RATE, HAS_TERMS, INVOICE_DETAIL_ID, INVOICE_AMOUNT, COMMISSION, SUB_VAT_AMOUNT,
               SUB_GROSS_PAYABLE_AMOUNT, IS_SELECTED
        FROM @Rows WHERE PART = 2 ORDER BY POS
END
GO

-- Sub-contractors and their terms added from the bulk invoice pages, for contractor
-- @CONTRACTOR_ID. Each call returns SUCCESS, 0 when nothing is saved: the contractor or the
-- sub-contractor does not exist, or the code @SUB_CONTRACTOR_CODE is blank or another
-- sub-contractor of the contractor has it. Terms a pair did not have take the management fee of
-- the contractor's rules. @CallType:
-- 1 adds a sub-contractor named @FIRST_NAME @LAST_NAME with registration code @TPIN, saved by user
--   @User_Id, with terms with the contractor: code @SUB_CONTRACTOR_CODE, rate @SUB_CONTRACTOR_RATE;
--   SUCCESS is the new SUB_CONTRACTOR_ID;
-- 2 saves the terms of sub-contractor @MASTER_ID with the contractor: code and rate (a blank rate
--   keeps the rate they have); 3 saves the code alone; SUCCESS is the AGENCY_TEMPLATE_ID.
CREATE PROCEDURE teltatix_spGetInvoiceInfo
    @CallType NVARCHAR(10) = NULL,
    @FIRST_NAME NVARCHAR(100) = NULL,
    @LAST_NAME NVARCHAR(100) = NULL,
    @CONTRACTOR_ID NVARCHAR(20) = NULL,
    @MASTER_ID NVARCHAR(20) = NULL,
    @SUB_CONTRACTOR_CODE NVARCHAR(50) = NULL,
    @SUB_CONTRACTOR_RATE NVARCHAR(30) = NULL,
    @TPIN NVARCHAR(50) = NULL,
    @COMPANY_ID INT = NULL,
    @User_Id INT = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Contractor INT, @Sub INT, @Code NVARCHAR(50), @Rate DECIMAL(18,2), @Id INT
    SET @Contractor = CAST(ISNULL(NULLIF(@CONTRACTOR_ID, ''), '0') AS INT)
    SET @Sub = CASE WHEN @CallType = '1' THEN 0 ELSE CAST(ISNULL(NULLIF(@MASTER_ID, ''), '0') AS INT) END
    SET @Code = LTRIM(RTRIM(ISNULL(@SUB_CONTRACTOR_CODE, '')))
    SET @Rate = CAST(NULLIF(LTRIM(RTRIM(ISNULL(@SUB_CONTRACTOR_RATE, ''))), '') AS DECIMAL(18,2))
    IF ISNULL(@CallType, '') NOT IN ('1', '2', '3') RETURN
    IF @Code = '' OR NOT EXISTS (SELECT 1 FROM CONTRACTOR WHERE CONTRACTOR_ID = @Contractor)
       OR (@CallType <> '1' AND NOT EXISTS (SELECT 1 FROM SUB_CONTRACTOR WHERE SUB_CONTRACTOR_ID = @Sub AND IS_DELETED = 0))
       OR EXISTS (SELECT 1 FROM SUB_CONTRACTOR_AGENCY_TEMPLATE WHERE CONTRACTOR_ID = @Contractor AND SUB_CONTRACTOR_CODE = @Code
                  AND SUB_CONTRACTOR_ID <> @Sub)
    BEGIN
        SELECT 0 AS SUCCESS
        RETURN
    END
    IF @CallType = '1'
    BEGIN
        INSERT INTO SUB_CONTRACTOR (FIRST_NAME, LAST_NAME, TPIN, CONTRACTOR_ID, CREATION_USER)
        VALUES (LTRIM(RTRIM(@FIRST_NAME)), LTRIM(RTRIM(@LAST_NAME)), @TPIN, @Contractor, @User_Id)
        SET @Sub = CAST(SCOPE_IDENTITY() AS INT)
        UPDATE SUB_CONTRACTOR SET REGISTRATION_NUMBER = 'SUB' + RIGHT('00000' + CAST(@Sub AS VARCHAR(10)), 5)
        WHERE SUB_CONTRACTOR_ID = @Sub
    END
    SELECT @Id = AGENCY_TEMPLATE_ID FROM SUB_CONTRACTOR_AGENCY_TEMPLATE WHERE SUB_CONTRACTOR_ID = @Sub AND CONTRACTOR_ID = @Contractor
    IF @Id IS NULL
    BEGIN
        INSERT INTO SUB_CONTRACTOR_AGENCY_TEMPLATE (SUB_CONTRACTOR_ID, CONTRACTOR_ID, MANAGEMENT_FEE_TYPE, MANAGEMENT_FEE_VALUE)
        SELECT @Sub, @Contractor, R.MGMT_FEE_TYPE, R.MGMT_FEE
        FROM CONTRACTOR C LEFT OUTER JOIN CONTRACTOR_RULES R ON R.CONTRACTOR_ID = C.CONTRACTOR_ID
        WHERE C.CONTRACTOR_ID = @Contractor
        SET @Id = CAST(SCOPE_IDENTITY() AS INT)
        UPDATE SUB_CONTRACTOR SET CONTRACTOR_ID = @Contractor WHERE SUB_CONTRACTOR_ID = @Sub AND CONTRACTOR_ID IS NULL
    END
    UPDATE SUB_CONTRACTOR_AGENCY_TEMPLATE SET SUB_CONTRACTOR_CODE = @Code,
        SUB_CONTRACTOR_RATE = CASE WHEN @CallType = '3' OR @Rate IS NULL THEN SUB_CONTRACTOR_RATE ELSE @Rate END
    WHERE AGENCY_TEMPLATE_ID = @Id
    SELECT CASE WHEN @CallType = '1' THEN @Sub ELSE @Id END AS SUCCESS
END
GO

-- Saves a bulk invoice: adds one (@INVOICE_ID 0) or changes invoice @INVOICE_ID of contractor
-- @MASTER_ID, header from @COMPANY_ID to @CREATION_USER, @INVOICE_TYPE and @INVOICE_INFO; its
-- totals COMMISSION and INPUT_VAT are @TOTAL_COMMISSION and @TOTAL_INPUT_VAT, and AMOUNT_PAYABLE
-- is @TOTAL_INVOICE_AMOUNT less the commission plus the input VAT. Its sub-contractor rows become
-- those listed, one item of each list a row (@SUB_CONTRACTOR_ID, @SUB_CONTRACTOR_CODE,
-- @SUB_CONTRACTOR_INVOICE_AMOUNT, @COMMISSION, @INPUT_VAT, @AMOUNT_PAYABLE; @INVOICE_DETAIL_ID is
-- the row's INVOICE_DETAIL_ID, 0 or blank adds it): rows not listed are removed. Each save is
-- recorded as call type 1 of teltatix_spCreateSubContractorInvoice records it, with
-- @UPDATE_REASON. SUCCESS is the INVOICE_ID, or 0 when another invoice of the contractor has the
-- number @INVOICE_NUMBER or invoice @INVOICE_ID does not exist or is cancelled.
CREATE PROCEDURE teltatix_spCreateInvoice
    @INVOICE_ID INT = 0,
    @MASTER_ID INT = NULL,
    @COMPANY_ID INT = NULL,
    @INVOICE_NUMBER NVARCHAR(50) = NULL,
    @INVOICE_DATE NVARCHAR(30) = NULL,
    @NARRATION_LINE NVARCHAR(500) = NULL,
    @VAT_RATE FLOAT = NULL,
    @IS_SUBCONTRACTOR_NAME_DISPLAY SMALLINT = 0,
    @IS_SUB_CONTRACTOR_CODE_DISPLAY SMALLINT = 0,
    @NOTES NVARCHAR(2000) = NULL,
    @NET_AMOUNT FLOAT = NULL,
    @VAT_AMOUNT FLOAT = NULL,
    @GROSS_AMOUNT FLOAT = NULL,
    @CREATION_USER SMALLINT = NULL,
    @INVOICE_DETAIL_ID NVARCHAR(MAX) = NULL,
    @SUB_CONTRACTOR_ID NVARCHAR(MAX) = NULL,
    @SUB_CONTRACTOR_CODE NVARCHAR(MAX) = NULL,
    @SUB_CONTRACTOR_INVOICE_AMOUNT NVARCHAR(MAX) = NULL,
    @UPDATE_REASON NVARCHAR(500) = NULL,
    @INVOICE_TYPE NVARCHAR(10) = NULL,
    @COMMISSION NVARCHAR(MAX) = NULL,
    @INPUT_VAT NVARCHAR(MAX) = NULL,
    @AMOUNT_PAYABLE NVARCHAR(MAX) = NULL,
    @TOTAL_INVOICE_AMOUNT NVARCHAR(30) = NULL,
    @TOTAL_COMMISSION NVARCHAR(30) = NULL,
    @TOTAL_INPUT_VAT NVARCHAR(30) = NULL,
    @INVOICE_INFO NVARCHAR(1000) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @HistId INT, @i INT, @Row INT, @TotalCommission DECIMAL(18,2), @TotalInputVat DECIMAL(18,2)
    DECLARE @Kept TABLE (INVOICE_DETAIL_ID INT)
    SET @Id = ISNULL(@INVOICE_ID, 0)
    IF (@Id <> 0 AND NOT EXISTS (SELECT 1 FROM INVOICE WHERE INVOICE_ID = @Id AND CANCELLED = 0))
       OR EXISTS (SELECT 1 FROM INVOICE WHERE CONTRACTOR_ID = @MASTER_ID AND INVOICE_NUMBER = @INVOICE_NUMBER AND INVOICE_ID <> @Id)
    BEGIN
        SELECT 0 AS SUCCESS
        RETURN
    END
    IF @Id = 0
    BEGIN
        INSERT INTO INVOICE (CONTRACTOR_ID, CREATION_USER) VALUES (@MASTER_ID, @CREATION_USER)
        SET @Id = CAST(SCOPE_IDENTITY() AS INT)
    END
    SET @TotalCommission = CAST(ISNULL(NULLIF(@TOTAL_COMMISSION, ''), '0') AS DECIMAL(18,2))
    SET @TotalInputVat = CAST(ISNULL(NULLIF(@TOTAL_INPUT_VAT, ''), '0') AS DECIMAL(18,2))
    UPDATE INVOICE SET CONTRACTOR_ID = @MASTER_ID, COMPANY_ID = ISNULL(NULLIF(@COMPANY_ID, 0), COMPANY_ID),
        INVOICE_NUMBER = @INVOICE_NUMBER, INVOICE_DATE = CONVERT(DATETIME, NULLIF(@INVOICE_DATE, ''), 103),
        NARRATION_LINE = @NARRATION_LINE, INVOICE_INFO = @INVOICE_INFO, VAT_RATE = @VAT_RATE,
        IS_SUBCONTRACTOR_NAME_DISPLAY = ISNULL(@IS_SUBCONTRACTOR_NAME_DISPLAY, 0),
        IS_SUB_CONTRACTOR_CODE_DISPLAY = ISNULL(@IS_SUB_CONTRACTOR_CODE_DISPLAY, 0), NOTES = @NOTES, NET_AMOUNT = @NET_AMOUNT,
        VAT_AMOUNT = @VAT_AMOUNT, GROSS_AMOUNT = @GROSS_AMOUNT, COMMISSION = @TotalCommission, INPUT_VAT = @TotalInputVat,
        AMOUNT_PAYABLE = CAST(ISNULL(NULLIF(@TOTAL_INVOICE_AMOUNT, ''), '0') AS DECIMAL(18,2)) - @TotalCommission + @TotalInputVat,
        INVOICE_TYPE = ISNULL(CAST(NULLIF(@INVOICE_TYPE, '') AS INT), INVOICE_TYPE), UPDATION_USER = @CREATION_USER,
        UPDATION_DATE = GETDATE()
    WHERE INVOICE_ID = @Id
    INSERT INTO INVOICE_HISTORY (INVOICE_ID, INVOICE_NUMBER, INVOICE_DATE, NOTES, VAT_RATE, NET_AMOUNT, VAT_AMOUNT, GROSS_AMOUNT,
        COMMISSION, INPUT_VAT, AMOUNT_PAYABLE, REASON, CREATION_USER)
    SELECT INVOICE_ID, INVOICE_NUMBER, INVOICE_DATE, NOTES, VAT_RATE, NET_AMOUNT, VAT_AMOUNT, GROSS_AMOUNT, COMMISSION, INPUT_VAT,
           AMOUNT_PAYABLE, @UPDATE_REASON, @CREATION_USER
    FROM INVOICE WHERE INVOICE_ID = @Id
    SET @HistId = CAST(SCOPE_IDENTITY() AS INT)
    SET @i = 1
    WHILE ISNULL(dbo.teltatix_fnListItem(@SUB_CONTRACTOR_ID, '~', @i), '') <> ''
    BEGIN
        SET @Row = CAST(ISNULL(NULLIF(dbo.teltatix_fnListItem(@INVOICE_DETAIL_ID, '~', @i), ''), '0') AS INT)
        IF NOT EXISTS (SELECT 1 FROM INVOICE_DETAIL WHERE INVOICE_DETAIL_ID = @Row AND INVOICE_ID = @Id)
        BEGIN
            INSERT INTO INVOICE_DETAIL (INVOICE_ID, SUB_CONTRACTOR_ID) VALUES (@Id, CAST(dbo.teltatix_fnListItem(@SUB_CONTRACTOR_ID, '~', @i) AS INT))
            SET @Row = CAST(SCOPE_IDENTITY() AS INT)
        END
        UPDATE INVOICE_DETAIL SET SUB_CONTRACTOR_ID = CAST(dbo.teltatix_fnListItem(@SUB_CONTRACTOR_ID, '~', @i) AS INT),
            SUB_CONTRACTOR_CODE = dbo.teltatix_fnListItem(@SUB_CONTRACTOR_CODE, '~', @i),
            SUB_CONTRACTOR_INVOICE_AMOUNT = CAST(ISNULL(NULLIF(dbo.teltatix_fnListItem(@SUB_CONTRACTOR_INVOICE_AMOUNT, '~', @i), ''), '0') AS DECIMAL(18,2)),
            COMMISSION = CAST(ISNULL(NULLIF(dbo.teltatix_fnListItem(@COMMISSION, '~', @i), ''), '0') AS DECIMAL(18,2)),
            INPUT_VAT = CAST(ISNULL(NULLIF(dbo.teltatix_fnListItem(@INPUT_VAT, '~', @i), ''), '0') AS DECIMAL(18,2)),
            AMOUNT_PAYABLE = CAST(ISNULL(NULLIF(dbo.teltatix_fnListItem(@AMOUNT_PAYABLE, '~', @i), ''), '0') AS DECIMAL(18,2)),
            INVOICE_HISTORY_ID = @HistId
        WHERE INVOICE_DETAIL_ID = @Row
        INSERT INTO @Kept (INVOICE_DETAIL_ID) VALUES (@Row)
        SET @i = @i + 1
    END
    DELETE FROM INVOICE_DETAIL WHERE INVOICE_ID = @Id AND INVOICE_DETAIL_ID NOT IN (SELECT INVOICE_DETAIL_ID FROM @Kept)
    SELECT @Id AS SUCCESS
END
GO

-- Saves an invoice a contractor raises through its sign-in (INVOICE.RAISED_BY 1), with the same
-- parameters and SUCCESS as teltatix_spCreateInvoice; SUCCESS is also 0 when invoice @INVOICE_ID
-- was not raised so or is approved.
CREATE PROCEDURE teltatix_spCreateInvoice_ContractorLogin
    @INVOICE_ID INT = 0,
    @MASTER_ID INT = NULL,
    @COMPANY_ID INT = NULL,
    @INVOICE_NUMBER NVARCHAR(50) = NULL,
    @INVOICE_DATE NVARCHAR(30) = NULL,
    @NARRATION_LINE NVARCHAR(500) = NULL,
    @VAT_RATE FLOAT = NULL,
    @IS_SUBCONTRACTOR_NAME_DISPLAY SMALLINT = 0,
    @IS_SUB_CONTRACTOR_CODE_DISPLAY SMALLINT = 0,
    @NOTES NVARCHAR(2000) = NULL,
    @NET_AMOUNT FLOAT = NULL,
    @VAT_AMOUNT FLOAT = NULL,
    @GROSS_AMOUNT FLOAT = NULL,
    @CREATION_USER SMALLINT = NULL,
    @INVOICE_DETAIL_ID NVARCHAR(MAX) = NULL,
    @SUB_CONTRACTOR_ID NVARCHAR(MAX) = NULL,
    @SUB_CONTRACTOR_CODE NVARCHAR(MAX) = NULL,
    @SUB_CONTRACTOR_INVOICE_AMOUNT NVARCHAR(MAX) = NULL,
    @UPDATE_REASON NVARCHAR(500) = NULL,
    @INVOICE_TYPE NVARCHAR(10) = NULL,
    @COMMISSION NVARCHAR(MAX) = NULL,
    @INPUT_VAT NVARCHAR(MAX) = NULL,
    @AMOUNT_PAYABLE NVARCHAR(MAX) = NULL,
    @TOTAL_INVOICE_AMOUNT NVARCHAR(30) = NULL,
    @TOTAL_COMMISSION NVARCHAR(30) = NULL,
    @TOTAL_INPUT_VAT NVARCHAR(30) = NULL,
    @INVOICE_INFO NVARCHAR(1000) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Saved TABLE (SUCCESS INT)
    IF ISNULL(@INVOICE_ID, 0) <> 0 AND NOT EXISTS (SELECT 1 FROM INVOICE WHERE INVOICE_ID = @INVOICE_ID AND RAISED_BY = 1 AND IS_APPROVED = 0)
    BEGIN
        SELECT 0 AS SUCCESS
        RETURN
    END
    INSERT INTO @Saved (SUCCESS)
    EXEC teltatix_spCreateInvoice @INVOICE_ID = @INVOICE_ID, @MASTER_ID = @MASTER_ID, @COMPANY_ID = @COMPANY_ID,
        @INVOICE_NUMBER = @INVOICE_NUMBER, @INVOICE_DATE = @INVOICE_DATE, @NARRATION_LINE = @NARRATION_LINE, @VAT_RATE = @VAT_RATE,
        @IS_SUBCONTRACTOR_NAME_DISPLAY = @IS_SUBCONTRACTOR_NAME_DISPLAY, @IS_SUB_CONTRACTOR_CODE_DISPLAY = @IS_SUB_CONTRACTOR_CODE_DISPLAY,
        @NOTES = @NOTES, @NET_AMOUNT = @NET_AMOUNT, @VAT_AMOUNT = @VAT_AMOUNT, @GROSS_AMOUNT = @GROSS_AMOUNT,
        @CREATION_USER = @CREATION_USER, @INVOICE_DETAIL_ID = @INVOICE_DETAIL_ID, @SUB_CONTRACTOR_ID = @SUB_CONTRACTOR_ID,
        @SUB_CONTRACTOR_CODE = @SUB_CONTRACTOR_CODE, @SUB_CONTRACTOR_INVOICE_AMOUNT = @SUB_CONTRACTOR_INVOICE_AMOUNT,
        @UPDATE_REASON = @UPDATE_REASON, @INVOICE_TYPE = @INVOICE_TYPE, @COMMISSION = @COMMISSION, @INPUT_VAT = @INPUT_VAT,
        @AMOUNT_PAYABLE = @AMOUNT_PAYABLE, @TOTAL_INVOICE_AMOUNT = @TOTAL_INVOICE_AMOUNT, @TOTAL_COMMISSION = @TOTAL_COMMISSION,
        @TOTAL_INPUT_VAT = @TOTAL_INPUT_VAT, @INVOICE_INFO = @INVOICE_INFO
    UPDATE INVOICE SET RAISED_BY = 1 WHERE INVOICE_ID = (SELECT SUCCESS FROM @Saved)
    SELECT SUCCESS FROM @Saved
END
GO

-- Invoice @INVOICE_ID: its header (with the contractor's and company's names, who raised it and
-- whether it is posted and approved), then its sub-contractor rows and the other sub-contractors
-- with active terms with its contractor, as call type 3 of teltatix_spSubContractorInvoices gives
-- them.
CREATE PROCEDURE teltatix_spGetInovoiceDetails
    @INVOICE_ID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    SELECT I.INVOICE_ID, I.INVOICE_NUMBER, CONVERT(VARCHAR(10), I.INVOICE_DATE, 103) AS INVOICE_DATE, I.CONTRACTOR_ID,
           C.NAME AS CONTRACTOR_NAME, I.COMPANY_ID, M.NAME AS COMPANY_NAME, I.INV_COMPANY_ID, I.INVOICE_TYPE, I.INVOICE_INFO,
           I.NARRATION_LINE, I.IS_SUBCONTRACTOR_NAME_DISPLAY, I.IS_SUB_CONTRACTOR_CODE_DISPLAY, I.NOTES, I.VAT_RATE, I.NET_AMOUNT,
           I.VAT_AMOUNT, I.GROSS_AMOUNT, I.COMMISSION, I.INPUT_VAT, I.AMOUNT_PAYABLE, CAST(I.CANCELLED AS INT) AS CANCELLED,
           I.RAISED_BY, CAST(I.IS_POSTED AS INT) AS IS_POSTED, CAST(I.IS_APPROVED AS INT) AS IS_APPROVED, I.APPROVED_BY
    FROM INVOICE I
    LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = I.CONTRACTOR_ID
    LEFT OUTER JOIN MST_COMPANY M ON M.COMPANY_ID = I.COMPANY_ID
    WHERE I.INVOICE_ID = NULLIF(@INVOICE_ID, '')
    EXEC teltatix_spSubContractorInvoices @CallType = '3', @INVOICE_ID = @INVOICE_ID
END
GO

-- The saves of an invoice. @CALL_TYPE 1 lists the saves of invoice @INVOICE_HISTORY_ID (an
-- invoice id here), latest first; 2 returns save @INVOICE_HISTORY_ID: the header as saved, then
-- the rows and lines that save wrote (call types 9 and 11 of teltatix_spCreateSubContractorInvoice).
CREATE PROCEDURE teltatix_spGetInoiveUpdateHistory
    @INVOICE_HISTORY_ID NVARCHAR(20) = NULL,
    @CALL_TYPE NVARCHAR(10) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT
    SET @Id = CAST(ISNULL(NULLIF(@INVOICE_HISTORY_ID, ''), '0') AS INT)
    IF @CALL_TYPE = '1'
        EXEC teltatix_spCreateSubContractorInvoice @Call_Type = 9, @InvoiceID = @Id
    ELSE IF @CALL_TYPE = '2'
        EXEC teltatix_spCreateSubContractorInvoice @Call_Type = 11, @InvoiceHistoryID = @Id
END
GO

-- Makes the invoice user @CREATION_USER has staged in session @SESSION_ID (TEMP_INVOICE and
-- TEMP_INVOICE_DETAIL): adds it (@INVOICE_ID 0) or changes invoice @INVOICE_ID, its rows becoming
-- the staged ones, as teltatix_spCreateInvoice saves one (with @UPDATE_REASON), for company
-- @COMPANY_ID and financial year @FINYEARID (both kept when blank); the staged rows are then
-- cleared. SUCCESS is the INVOICE_ID, 0 when nothing is staged or teltatix_spCreateInvoice
-- refuses the save (the staged rows then stay).
CREATE PROCEDURE teltatix_spCreateInvoiceForContractor
    @INVOICE_ID INT = 0,
    @CREATION_USER SMALLINT = NULL,
    @SESSION_ID NVARCHAR(100) = NULL,
    @UPDATE_REASON NVARCHAR(500) = NULL,
    @COMPANY_ID NVARCHAR(20) = NULL,
    @FINYEARID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Saved TABLE (SUCCESS INT)
    DECLARE @Head INT, @Last INT, @Id INT, @Rows NVARCHAR(MAX), @Subs NVARCHAR(MAX), @Codes NVARCHAR(MAX), @Amounts NVARCHAR(MAX),
            @Commissions NVARCHAR(MAX), @InputVats NVARCHAR(MAX), @Payables NVARCHAR(MAX), @Total DECIMAL(18,2),
            @TotalCommission DECIMAL(18,2), @TotalInputVat DECIMAL(18,2), @Master INT, @Company INT, @Number NVARCHAR(50),
            @Date NVARCHAR(10), @Narration NVARCHAR(500), @Rate FLOAT, @NameShown SMALLINT, @CodeShown SMALLINT, @Notes NVARCHAR(2000),
            @Net FLOAT, @Vat FLOAT, @Gross FLOAT, @Type NVARCHAR(10), @Info NVARCHAR(1000)
    SELECT TOP 1 @Head = TEMP_INVOICE_ID, @Master = CONTRACTOR_ID, @Number = INVOICE_NUMBER,
           @Date = CONVERT(VARCHAR(10), INVOICE_DATE, 103), @Narration = NARRATION_LINE, @Rate = VAT_RATE,
           @NameShown = IS_SUBCONTRACTOR_NAME_DISPLAY, @CodeShown = IS_SUB_CONTRACTOR_CODE_DISPLAY, @Notes = NOTES, @Net = NET_AMOUNT,
           @Vat = VAT_AMOUNT, @Gross = GROSS_AMOUNT, @Type = CAST(INVOICE_TYPE AS NVARCHAR(10)), @Info = INVOICE_INFO
    FROM TEMP_INVOICE WHERE CREATION_USER = @CREATION_USER AND SESSION_ID = @SESSION_ID ORDER BY TEMP_INVOICE_ID DESC
    IF @Head IS NULL
    BEGIN
        SELECT 0 AS SUCCESS
        RETURN
    END
    SELECT @Rows = '', @Subs = '', @Codes = '', @Amounts = '', @Commissions = '', @InputVats = '', @Payables = '', @Last = 0
    WHILE EXISTS (SELECT 1 FROM TEMP_INVOICE_DETAIL WHERE CREATION_USER = @CREATION_USER AND SESSION_ID = @SESSION_ID
                  AND TEMP_INVOICE_DETAIL_ID > @Last)
    BEGIN
        SELECT TOP 1 @Last = TEMP_INVOICE_DETAIL_ID, @Rows = @Rows + CAST(INVOICE_DETAIL_ID AS NVARCHAR(20)) + '~',
               @Subs = @Subs + CAST(SUB_CONTRACTOR_ID AS NVARCHAR(20)) + '~', @Codes = @Codes + ISNULL(SUB_CONTRACTOR_CODE, '') + '~',
               @Amounts = @Amounts + CAST(ISNULL(SUB_CONTRACTOR_INVOICE_AMOUNT, 0) AS NVARCHAR(30)) + '~',
               @Commissions = @Commissions + CAST(ISNULL(COMMISSION, 0) AS NVARCHAR(30)) + '~',
               @InputVats = @InputVats + CAST(ISNULL(INPUT_VAT, 0) AS NVARCHAR(30)) + '~',
               @Payables = @Payables + CAST(ISNULL(AMOUNT_PAYABLE, 0) AS NVARCHAR(30)) + '~'
        FROM TEMP_INVOICE_DETAIL WHERE CREATION_USER = @CREATION_USER AND SESSION_ID = @SESSION_ID AND TEMP_INVOICE_DETAIL_ID > @Last
        ORDER BY TEMP_INVOICE_DETAIL_ID
    END
    SELECT @Total = SUM(SUB_CONTRACTOR_INVOICE_AMOUNT), @TotalCommission = SUM(COMMISSION), @TotalInputVat = SUM(INPUT_VAT)
    FROM TEMP_INVOICE_DETAIL WHERE CREATION_USER = @CREATION_USER AND SESSION_ID = @SESSION_ID
    SET @Company = CAST(NULLIF(@COMPANY_ID, '') AS INT)
    INSERT INTO @Saved (SUCCESS)
    EXEC teltatix_spCreateInvoice @INVOICE_ID = @INVOICE_ID, @MASTER_ID = @Master, @COMPANY_ID = @Company, @INVOICE_NUMBER = @Number,
        @INVOICE_DATE = @Date, @NARRATION_LINE = @Narration, @VAT_RATE = @Rate, @IS_SUBCONTRACTOR_NAME_DISPLAY = @NameShown,
        @IS_SUB_CONTRACTOR_CODE_DISPLAY = @CodeShown, @NOTES = @Notes, @NET_AMOUNT = @Net, @VAT_AMOUNT = @Vat, @GROSS_AMOUNT = @Gross,
        @CREATION_USER = @CREATION_USER, @INVOICE_DETAIL_ID = @Rows, @SUB_CONTRACTOR_ID = @Subs, @SUB_CONTRACTOR_CODE = @Codes,
        @SUB_CONTRACTOR_INVOICE_AMOUNT = @Amounts, @UPDATE_REASON = @UPDATE_REASON, @INVOICE_TYPE = @Type, @COMMISSION = @Commissions,
        @INPUT_VAT = @InputVats, @AMOUNT_PAYABLE = @Payables, @TOTAL_INVOICE_AMOUNT = @Total, @TOTAL_COMMISSION = @TotalCommission,
        @TOTAL_INPUT_VAT = @TotalInputVat, @INVOICE_INFO = @Info
    SELECT @Id = SUCCESS FROM @Saved
    IF @Id > 0
    BEGIN
        UPDATE INVOICE SET FIN_YEAR_ID = ISNULL(CAST(NULLIF(@FINYEARID, '') AS INT), FIN_YEAR_ID) WHERE INVOICE_ID = @Id
        DELETE FROM TEMP_INVOICE WHERE CREATION_USER = @CREATION_USER AND SESSION_ID = @SESSION_ID
        DELETE FROM TEMP_INVOICE_DETAIL WHERE CREATION_USER = @CREATION_USER AND SESSION_ID = @SESSION_ID
    END
    SELECT @Id AS SUCCESS
END
GO

-- The rows imported for automatic invoices of contractor @CONTRACTOR_ID (AUTOMATIC_INVOICE; with
-- @USEr_ID, only those that user imported), each with the sub-contractor of the contractor whose
-- code it carries (SUB_CONTRACTOR_ID NULL when none has it) and what it is invoiced:
-- INVOICE_AMOUNT is AMOUNT, or UNITS at RATE when there is no amount; COMMISSION the management fee
-- of the sub-contractor's terms (a percentage of the amount with MANAGEMENT_FEE_TYPE 1);
-- SUB_VAT_AMOUNT the VAT at the sub-contractor's rate on what is left when it is VAT registered;
-- SUB_GROSS_PAYABLE_AMOUNT the amount less the commission plus that VAT. With @VAT_RATE (per cent)
-- VAT_AMOUNT and GROSS_AMOUNT are what the contractor is charged. Rows come as imported.
CREATE PROCEDURE teltatix_spGetSubContractorListByExcel
    @CONTRACTOR_ID NVARCHAR(20) = NULL,
    @VAT_RATE NVARCHAR(20) = NULL,
    @USEr_ID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Rate DECIMAL(18,2)
    DECLARE @Rows TABLE (AUTOMATIC_INVOICE_ID INT, SUB_CONTRACTOR_ID INT, SUB_CONTRACTOR_CODE NVARCHAR(50),
        SUB_CONTRACTOR_NAME NVARCHAR(310), REGISTRATION_NUMBER NVARCHAR(20), MANAGEMENT_FEE_TYPE BIT, MANAGEMENT_FEE_VALUE DECIMAL(18,2),
        IS_VAT BIT, SUB_VAT_RATE DECIMAL(18,2), UNITS DECIMAL(18,2), RATE DECIMAL(18,2), PERIOD_END_DATE NVARCHAR(10),
        INVOICE_AMOUNT DECIMAL(18,2), COMMISSION DECIMAL(18,2), SUB_VAT_AMOUNT DECIMAL(18,2))
    SET @Rate = CAST(ISNULL(NULLIF(@VAT_RATE, ''), '0') AS DECIMAL(18,2))
    INSERT INTO @Rows (AUTOMATIC_INVOICE_ID, SUB_CONTRACTOR_ID, SUB_CONTRACTOR_CODE, SUB_CONTRACTOR_NAME, REGISTRATION_NUMBER,
        MANAGEMENT_FEE_TYPE, MANAGEMENT_FEE_VALUE, IS_VAT, SUB_VAT_RATE, UNITS, RATE, PERIOD_END_DATE, INVOICE_AMOUNT)
    SELECT A.AUTOMATIC_INVOICE_ID, S.SUB_CONTRACTOR_ID, A.SUB_CONTRACTOR_CODE,
           CASE WHEN S.SUB_CONTRACTOR_ID IS NULL THEN A.SUB_CONTRACTOR_NAME
                ELSE dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) END, S.REGISTRATION_NUMBER,
           ISNULL(T.MANAGEMENT_FEE_TYPE, 0), ISNULL(T.MANAGEMENT_FEE_VALUE, 0), ISNULL(S.IS_VAT, 0), ISNULL(V.VAT_AMOUNT, 0), A.UNITS,
           A.RATE, CONVERT(VARCHAR(10), A.PERIOD_END_DATE, 103), ISNULL(A.AMOUNT, ISNULL(A.UNITS, 0) * ISNULL(A.RATE, 0))
    FROM AUTOMATIC_INVOICE A
    LEFT OUTER JOIN SUB_CONTRACTOR_AGENCY_TEMPLATE T ON T.CONTRACTOR_ID = A.CONTRACTOR_ID AND T.SUB_CONTRACTOR_CODE = A.SUB_CONTRACTOR_CODE
    LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = T.SUB_CONTRACTOR_ID AND S.IS_DELETED = 0
    LEFT OUTER JOIN MST_VAT_RATE V ON V.VAT_RATE_ID = S.VAT_RATE_ID
    WHERE A.CONTRACTOR_ID = NULLIF(@CONTRACTOR_ID, '') AND (ISNULL(@USEr_ID, '') = '' OR A.USER_ID = @USEr_ID)
    ORDER BY A.AUTOMATIC_INVOICE_ID
    UPDATE @Rows SET COMMISSION = CASE WHEN MANAGEMENT_FEE_TYPE = 1 THEN ROUND(INVOICE_AMOUNT * MANAGEMENT_FEE_VALUE / 100, 2)
                                       ELSE MANAGEMENT_FEE_VALUE END
    UPDATE @Rows SET SUB_VAT_AMOUNT = CASE WHEN IS_VAT = 1 THEN ROUND((INVOICE_AMOUNT - COMMISSION) * SUB_VAT_RATE / 100, 2) ELSE 0 END
    SELECT AUTOMATIC_INVOICE_ID, SUB_CONTRACTOR_ID, SUB_CONTRACTOR_CODE, SUB_CONTRACTOR_NAME, REGISTRATION_NUMBER, MANAGEMENT_FEE_TYPE,
           MANAGEMENT_FEE_VALUE, IS_VAT, SUB_VAT_RATE, UNITS, RATE, PERIOD_END_DATE, INVOICE_AMOUNT, COMMISSION, SUB_VAT_AMOUNT,
           CAST(INVOICE_AMOUNT - COMMISSION + SUB_VAT_AMOUNT AS DECIMAL(18,2)) AS SUB_GROSS_PAYABLE_AMOUNT,
           CAST(ROUND(INVOICE_AMOUNT * @Rate / 100, 2) AS DECIMAL(18,2)) AS VAT_AMOUNT,
           CAST(INVOICE_AMOUNT + ROUND(INVOICE_AMOUNT * @Rate / 100, 2) AS DECIMAL(18,2)) AS GROSS_AMOUNT
    FROM @Rows ORDER BY AUTOMATIC_INVOICE_ID
END
GO

-- Invoices a contractor raises through its sign-in (INVOICE.RAISED_BY 1, saved by
-- teltatix_spCreateInvoice_ContractorLogin): the contractor posts them, the staff approve them.
-- @Call_Type (two pages send it as @CALLTYPE):
-- 1 searches them as call type 1 of teltatix_spContractorInvoice searches invoices (the same
--   filters; @Cancelled for its @CANCELLED), and by the ticks @Post_Status (posted) and @notPost
--   (not posted), @Approved_Status (approved) and @notApprove (not approved), a pair with neither
--   ticked not narrowing it; each row with IS_POSTED and IS_APPROVED;
-- 2 returns invoice @INVOICE_ID as teltatix_spGetInovoiceDetails does;
-- 3 and 14 cancel invoice @INVOICE_ID (one of these, not approved);
-- 11 posts it (one of these, not cancelled);
-- 12 approves it when it is posted and not cancelled: by user @UserID, for company @COMPANY_ID and
--   invoicing company @InvCompId.
CREATE PROCEDURE teltatix_spContractorInvoice_CONTRACTOR_LOGIN
    @Call_Type INT = NULL,
    @CALLTYPE NVARCHAR(10) = NULL,
    @INVOICE_ID NVARCHAR(20) = NULL,
    @cONTRACTORiD INT = 0,
    @Invoice_Range_from NVARCHAR(30) = NULL,
    @Invoice_Range_To NVARCHAR(30) = NULL,
    @INVOICE_DATE_From NVARCHAR(30) = NULL,
    @INVOICE_DATE_To NVARCHAR(30) = NULL,
    @Invoice_Number NVARCHAR(50) = NULL,
    @RS_Unmatched INT = 0,
    @RS_Partly_matched INT = 0,
    @RS_Fully_matched INT = 0,
    @PS_Unpaid INT = 0,
    @PS_Partly_paid INT = 0,
    @PS_Fully_paid INT = 0,
    @Cancelled INT = NULL,
    @Type NVARCHAR(20) = NULL,
    @COMPANY_ID INT = 0,
    @Post_Status INT = 0,
    @Approved_Status INT = 0,
    @notPost INT = 0,
    @notApprove INT = 0,
    @SUB_CONTRACTOR_ID NVARCHAR(20) = NULL,
    @UserID INT = NULL,
    @InvCompId INT = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT
    DECLARE @Found TABLE (INVOICE_ID INT, INVOICE_NUMBER NVARCHAR(50), INVOICE_DATE DATETIME, CONTRACTOR_ID INT,
            CONTRACTOR_NAME NVARCHAR(200), COMPANY_ID INT, INVOICE_TYPE INT, NET_AMOUNT DECIMAL(18,2), VAT_AMOUNT DECIMAL(18,2),
            GROSS_AMOUNT DECIMAL(18,2), RECEIPT_STATUS INT, PAYMENT_STATUS INT, AUTHORIZATION_STATUS INT, CANCELLED INT)
    SET @Call_Type = COALESCE(@Call_Type, CAST(NULLIF(@CALLTYPE, '') AS INT))
    SET @Id = CAST(ISNULL(NULLIF(@INVOICE_ID, ''), '0') AS INT)
    IF @Call_Type = 1
    BEGIN
        INSERT INTO @Found
        EXEC teltatix_spContractorInvoice @Call_Type = 1, @cONTRACTORiD = @cONTRACTORiD, @Invoice_Range_from = @Invoice_Range_from,
            @Invoice_Range_To = @Invoice_Range_To, @INVOICE_DATE_From = @INVOICE_DATE_From, @INVOICE_DATE_To = @INVOICE_DATE_To,
            @Invoice_Number = @Invoice_Number, @RS_Unmatched = @RS_Unmatched, @RS_Partly_matched = @RS_Partly_matched,
            @RS_Fully_matched = @RS_Fully_matched, @PS_Unpaid = @PS_Unpaid, @PS_Partly_paid = @PS_Partly_paid,
            @PS_Fully_paid = @PS_Fully_paid, @CANCELLED = @Cancelled, @Type = @Type, @COMPANY_ID = @COMPANY_ID,
            @SUB_CONTRACTOR_ID = @SUB_CONTRACTOR_ID
        SELECT F.INVOICE_ID, F.INVOICE_NUMBER, F.INVOICE_DATE, F.CONTRACTOR_ID, F.CONTRACTOR_NAME, F.COMPANY_ID, F.INVOICE_TYPE,
               F.NET_AMOUNT, F.VAT_AMOUNT, F.GROSS_AMOUNT, F.RECEIPT_STATUS, F.PAYMENT_STATUS, F.CANCELLED,
               CAST(I.IS_POSTED AS INT) AS IS_POSTED, CAST(I.IS_APPROVED AS INT) AS IS_APPROVED
        FROM @Found F JOIN INVOICE I ON I.INVOICE_ID = F.INVOICE_ID
        WHERE I.RAISED_BY = 1
          AND ((ISNULL(@Post_Status, 0) = 0 AND ISNULL(@notPost, 0) = 0)
               OR (@Post_Status = 1 AND I.IS_POSTED = 1) OR (@notPost = 1 AND I.IS_POSTED = 0))
          AND ((ISNULL(@Approved_Status, 0) = 0 AND ISNULL(@notApprove, 0) = 0)
               OR (@Approved_Status = 1 AND I.IS_APPROVED = 1) OR (@notApprove = 1 AND I.IS_APPROVED = 0))
        ORDER BY F.INVOICE_DATE DESC, F.INVOICE_ID DESC
    END
    ELSE IF @Call_Type = 2
        EXEC teltatix_spGetInovoiceDetails @INVOICE_ID = @INVOICE_ID
    ELSE IF @Call_Type IN (3, 14)
        UPDATE INVOICE SET CANCELLED = 1, UPDATION_DATE = GETDATE() WHERE INVOICE_ID = @Id AND RAISED_BY = 1 AND IS_APPROVED = 0
    ELSE IF @Call_Type = 11
        UPDATE INVOICE SET IS_POSTED = 1, UPDATION_DATE = GETDATE() WHERE INVOICE_ID = @Id AND RAISED_BY = 1 AND CANCELLED = 0
    ELSE IF @Call_Type = 12
        UPDATE INVOICE SET IS_APPROVED = 1, APPROVED_BY = @UserID, APPROVED_DATE = GETDATE(),
            COMPANY_ID = ISNULL(NULLIF(@COMPANY_ID, 0), COMPANY_ID), INV_COMPANY_ID = ISNULL(NULLIF(@InvCompId, 0), INV_COMPANY_ID)
        WHERE INVOICE_ID = @Id AND RAISED_BY = 1 AND IS_POSTED = 1 AND CANCELLED = 0
END
GO

-- Invoices a sub-contractor raises through its sign-in (INVOICE.RAISED_BY 2) to contractor
-- @MasterId, numbered as the contractor's next invoice (teltatix_fnNextInvoiceNumber) and saved as
-- teltatix_spCreateSubContractorInvoice saves invoices: the sub-contractor posts them, the staff
-- approve them. 1, 2, 3 and 8 leave invoice @InvoiceID as it is (1 then returns 0) when it was not
-- raised so, or is approved or cancelled. @Call_Type (@CALL_TYPE in 10):
-- 1 with @subContId saves the invoice in one call (call type 1 there; the fee fields are @expVat,
--   @expMgt, @serMgt, @expMgtType, @serMgtType here) and returns its INVOICE_ID;
-- 1 without @subContId adds the header alone and returns its INVOICE_ID, which 2 and 3 take;
-- 2 saves the row of sub-contractor @subContId on invoice @InvoiceID (call type 2 there);
-- 3 saves its lines (call type 3 there: @invoiceDetailId 0 adds a line);
-- 4 returns invoice @InvoiceID, the row and lines of sub-contractor @subContId (call type 4 there);
-- 5 returns sub-contractor @subContId and its terms (call type 5 there);
-- 6 returns the contractor (CONTRACTOR_ID) of user @UserInfoId: the contractor whose sign-in id is
--   the user's, else the contractor of the sub-contractor whose sign-in id it is; no row for none;
-- 8 updates the header of invoice @InvoiceID (call type 8 there; contractor, company and number
--   kept);
-- 9 posts invoice @InvoiceID (not when cancelled); 10 approves it when posted and not cancelled:
--   by user @UserID, for company @CompanyId and invoicing company @invCompId.
CREATE PROCEDURE teltatix_spSubContractor_Login
    @Call_Type INT = NULL,
    @InvoiceID INT = 0,
    @MasterId INT = NULL,
    @CompanyId INT = NULL,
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
    @unitId NVARCHAR(MAX) = NULL,
    @rate NVARCHAR(MAX) = NULL,
    @unit NVARCHAR(MAX) = NULL,
    @amount NVARCHAR(MAX) = NULL,
    @ruleId NVARCHAR(MAX) = NULL,
    @Description NVARCHAR(MAX) = NULL,
    @invoiceDetailId NVARCHAR(MAX) = NULL,
    @Deduction_Factor FLOAT = NULL,
    @InvRemoveID NVARCHAR(MAX) = NULL,
    @expVat FLOAT = NULL,
    @expMgt FLOAT = NULL,
    @serMgt FLOAT = NULL,
    @expMgtType INT = NULL,
    @serMgtType INT = NULL,
    @UserInfoId INT = NULL,
    @invCompId INT = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Saved TABLE (ID INT)
    DECLARE @Id INT, @Number NVARCHAR(50), @Login NVARCHAR(50)
    SET @Id = ISNULL(@InvoiceID, 0)
    IF @Call_Type = 1 AND @subContId IS NULL SET @Id = 0
    IF @Call_Type IN (1, 2, 3, 8) AND @Id <> 0
       AND NOT EXISTS (SELECT 1 FROM INVOICE WHERE INVOICE_ID = @Id AND RAISED_BY = 2 AND IS_APPROVED = 0 AND CANCELLED = 0)
    BEGIN
        IF @Call_Type = 1 SELECT 0 AS INVOICE_ID
        RETURN
    END
    SELECT @Number = INVOICE_NUMBER, @MasterId = CASE WHEN @Call_Type = 8 THEN CONTRACTOR_ID ELSE @MasterId END
    FROM INVOICE WHERE INVOICE_ID = @Id
    IF @Call_Type = 1
    BEGIN
        IF @Id = 0 SET @Number = dbo.teltatix_fnNextInvoiceNumber(@MasterId)
        INSERT INTO @Saved (ID)
        EXEC teltatix_spCreateSubContractorInvoice @Call_Type = 1, @InvoiceID = @Id, @MasterId = @MasterId, @CompanyId = @CompanyId,
            @InvNum = @Number, @InvDate = @InvDate, @Invoice_Info = @Invoice_Info, @NarrationLine = @NarrationLine,
            @Is_NameDis = @Is_NameDis, @Is_CodeDis = @Is_CodeDis, @Notes = @Notes, @vatRate = @vatRate, @NetAmt = @NetAmt,
            @vatAmt = @vatAmt, @grossAmt = @grossAmt, @commissionAmount = @commissionAmount, @inputVat = @inputVat,
            @grossPayable = @grossPayable, @InvoiceType = @InvoiceType, @userID = @userID, @subContId = @subContId,
            @subContCode = @subContCode, @expType = @expType, @ruleId = @ruleId, @unitId = @unitId, @rate = @rate, @unit = @unit,
            @amount = @amount, @Description = @Description, @invoiceDetailId = @invoiceDetailId, @Deduction_Factor = @Deduction_Factor,
            @InvRemoveID = @InvRemoveID, @expMgtFee = @expMgt, @expVatRate = @expVat, @serMgtFee = @serMgt,
            @expMgtFeeType = @expMgtType, @serMgtFeeType = @serMgtType
        SELECT @Id = ID FROM @Saved
        IF @subContId IS NULL SELECT @Id = INVOICE_ID FROM INVOICE_HISTORY WHERE INVOICE_HISTORY_ID = @Id
        UPDATE INVOICE SET RAISED_BY = 2 WHERE INVOICE_ID = @Id
        SELECT @Id AS INVOICE_ID
    END
    ELSE IF @Call_Type IN (2, 3, 4, 5)
        EXEC teltatix_spCreateSubContractorInvoice @Call_Type = @Call_Type, @InvoiceID = @Id, @subContId = @subContId,
            @subContCode = @subContCode, @grossAmt = @grossAmt, @commissionAmount = @commissionAmount, @inputVat = @inputVat,
            @grossPayable = @grossPayable, @expType = @expType, @ruleId = @ruleId, @unitId = @unitId, @rate = @rate, @unit = @unit,
            @amount = @amount, @Description = @Description, @invoiceDetailId = @invoiceDetailId
    ELSE IF @Call_Type = 6
    BEGIN
        SELECT @Login = LOGIN_ID FROM USER_INFO WHERE USER_INFO_ID = @UserInfoId
        IF EXISTS (SELECT 1 FROM CONTRACTOR WHERE LOGIN_ID = @Login)
            SELECT CONTRACTOR_ID FROM CONTRACTOR WHERE LOGIN_ID = @Login
        ELSE
            SELECT CONTRACTOR_ID FROM SUB_CONTRACTOR WHERE LOGIN_ID = @Login AND CONTRACTOR_ID IS NOT NULL AND IS_DELETED = 0
    END
    ELSE IF @Call_Type = 8
        EXEC teltatix_spCreateSubContractorInvoice @Call_Type = 8, @InvoiceID = @Id, @MasterId = @MasterId, @InvNum = @Number,
            @InvDate = @InvDate, @Invoice_Info = @Invoice_Info, @NarrationLine = @NarrationLine, @Is_NameDis = @Is_NameDis,
            @Is_CodeDis = @Is_CodeDis, @Notes = @Notes, @vatRate = @vatRate, @NetAmt = @NetAmt, @vatAmt = @vatAmt,
            @grossAmt = @grossAmt, @commissionAmount = @commissionAmount, @inputVat = @inputVat, @grossPayable = @grossPayable,
            @userID = @userID
    ELSE IF @Call_Type = 9
        UPDATE INVOICE SET IS_POSTED = 1, UPDATION_DATE = GETDATE() WHERE INVOICE_ID = @Id AND RAISED_BY = 2 AND CANCELLED = 0
    ELSE IF @Call_Type = 10
        UPDATE INVOICE SET IS_APPROVED = 1, APPROVED_BY = @userID, APPROVED_DATE = GETDATE(),
            COMPANY_ID = ISNULL(NULLIF(@CompanyId, 0), COMPANY_ID), INV_COMPANY_ID = ISNULL(NULLIF(@invCompId, 0), INV_COMPANY_ID)
        WHERE INVOICE_ID = @Id AND RAISED_BY = 2 AND IS_POSTED = 1 AND CANCELLED = 0
END
GO
