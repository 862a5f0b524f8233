-- Contractors (agencies) and their rules, suppliers with their contacts and invoices, companies
-- and invoicing companies. Masters have STATUS (1 active, 0 inactive), listed as RDSTATUS (INT).
-- An id of '', '0' or NULL in a save adds a row, any other id updates that row. Dates arrive as
-- dd/mm/yyyy text; a blank date is NULL, and text that is not a date raises the conversion error.

-- Item @Item (from 1) of the list @List whose items are separated by @Sep, trimmed; NULL past the
-- end of the list.
CREATE FUNCTION teltatix_fnListItem (@List NVARCHAR(MAX), @Sep NVARCHAR(5), @Item INT)
RETURNS NVARCHAR(4000)
AS
BEGIN
    DECLARE @i INT, @At INT
    SET @i = 1
    WHILE @i < @Item
    BEGIN
        SET @At = CHARINDEX(@Sep, @List)
        IF ISNULL(@At, 0) = 0 RETURN NULL
        SET @List = SUBSTRING(@List, @At + LEN(@Sep), LEN(@List))
        SET @i = @i + 1
    END
    SET @At = CHARINDEX(@Sep, @List)
    IF @At > 0 SET @List = LEFT(@List, @At - 1)
    RETURN LTRIM(RTRIM(@List))
END
GO

-- A contractor (agency). REGISTRATION_NUMBER is given on the first save (CON and five digits).
-- IS_CSV, IS_PDF, IS_PHONE and IS_FAX are the ways the agency sends its timesheets. PASSWORD holds
-- the contractor's sign-in password as the page sends it (encrypted).
CREATE TABLE CONTRACTOR (
    CONTRACTOR_ID INT IDENTITY(1,1) PRIMARY KEY,
    NAME NVARCHAR(200) NOT NULL,
    REGISTRATION_NUMBER NVARCHAR(20) NULL,
    ADDRESS_1 NVARCHAR(200) NULL,
    ADDRESS_2 NVARCHAR(200) NULL,
    ADDRESS_3 NVARCHAR(200) NULL,
    CITY NVARCHAR(100) NULL,
    POSTCODE NVARCHAR(20) NULL,
    COUNTRY_ID INT NULL,
    PHONE NVARCHAR(50) NULL,
    FAX NVARCHAR(50) NULL,
    EMAIL NVARCHAR(200) NULL,
    CONTACT_NAME NVARCHAR(100) NULL,
    CONTACT_PHONE NVARCHAR(50) NULL,
    CONTACT_EMAIL NVARCHAR(200) NULL,
    ACCOUNTS_NAME NVARCHAR(100) NULL,
    ACCOUNTS_PHONE NVARCHAR(50) NULL,
    ACCOUNTS_EMAIL NVARCHAR(200) NULL,
    IS_CSV BIT NOT NULL DEFAULT 0,
    IS_PDF BIT NOT NULL DEFAULT 0,
    IS_PHONE BIT NOT NULL DEFAULT 0,
    IS_FAX BIT NOT NULL DEFAULT 0,
    LOGIN_ID NVARCHAR(50) NULL,
    PASSWORD NVARCHAR(100) NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_DATE DATETIME NULL
)
GO

-- The rules a contractor is invoiced and paid by, one row a contractor. MGMT_FEE_TYPE 1 makes
-- MGMT_FEE a percentage, 0 an amount. MGMT_COMPANY_ID is the company (MST_COMPANY) that takes the
-- fee, BANK_ACC_ID the company's account (MST_BANK) the contractor pays into, REVERSE_COMM_BANK
-- the account a reverse commission goes to. The IS_ columns are yes/no choices of the rules page.
CREATE TABLE CONTRACTOR_RULES (
    CONTRACTOR_ID INT PRIMARY KEY,
    MGMT_FEE_TYPE BIT NULL,
    MGMT_FEE DECIMAL(18,2) NULL,
    RECEIPT_COMING_MODE BIT NULL,
    IS_EMAIL BIT NULL,
    IS_FAX BIT NULL,
    IS_POST BIT NULL,
    INV_PREFIX NVARCHAR(20) NULL,
    INV_NUM_SETUP NVARCHAR(50) NULL,
    IS_CONTRACTOR_NAME BIT NULL,
    IS_SUB_CONTRACTOR_REF_ID BIT NULL,
    IS_VAT_APPLY BIT NULL,
    VAT_NUMBER NVARCHAR(50) NULL,
    VAT_RATE DECIMAL(18,2) NULL,
    IS_VAT_APPLY_NO_STATUS BIT NULL,
    IS_REVERSE_COMMISSION BIT NULL,
    REVERSE_COMMISSION DECIMAL(18,2) NULL,
    REVERSE_COMM_BANK INT NULL,
    PAYMENT_TYPE NVARCHAR(50) NULL,
    RECEIPT_STRING NVARCHAR(500) NULL,
    MGMT_COMPANY_ID INT NULL,
    BANK_ACC_ID INT NULL,
    STOP_PAYMENT INT NULL,
    UPDATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- A supplier. REGISTRATION_NUMBER is given on the first save (SUP and five digits).
-- PAYMENTS_STATUS is the stop-payments choice of the supplier page; CONTACT_DETAILS free text.
CREATE TABLE MST_SUPPLIERS (
    SUPPLIERS_ID INT IDENTITY(1,1) PRIMARY KEY,
    NAME NVARCHAR(200) NOT NULL,
    REGISTRATION_NUMBER NVARCHAR(20) NULL,
    ADDRESS_1 NVARCHAR(200) NULL,
    ADDRESS_2 NVARCHAR(200) NULL,
    ADDRESS_3 NVARCHAR(200) NULL,
    CITY NVARCHAR(100) NULL,
    POSTCODE NVARCHAR(20) NULL,
    COUNTRY_ID INT NULL,
    PHONE_1 NVARCHAR(50) NULL,
    PHONE_2 NVARCHAR(50) NULL,
    FAX NVARCHAR(50) NULL,
    EMAIL_ADDRESS NVARCHAR(200) NULL,
    INV_EMAIL NVARCHAR(200) NULL,
    PAYMENT_EMAIL NVARCHAR(200) NULL,
    EXPENSE_TYPE_ID INT NULL,
    CONTACT_DETAILS NVARCHAR(2000) NULL,
    PAYMENTS_STATUS INT NOT NULL DEFAULT 0,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

CREATE TABLE SUPPLIER_CONTACT (
    CONTACT_ID INT IDENTITY(1,1) PRIMARY KEY,
    SUPPLIERS_ID INT NOT NULL,
    CONTACT_TYPE NVARCHAR(50) NULL,
    NAME NVARCHAR(100) NULL,
    DESIGNATION NVARCHAR(100) NULL,
    PHONE NVARCHAR(50) NULL,
    EMAIL NVARCHAR(200) NULL
)
GO

-- An invoice a supplier sent to a company. AMOUNT_PAID is what has been paid of GROSS_AMOUNT.
CREATE TABLE SUPPLIER_INVOICE (
    SUPPLIER_INVOICE_ID INT IDENTITY(1,1) PRIMARY KEY,
    SUPPLIER_ID INT NOT NULL,
    COMPANY_ID INT NULL,
    INVOICE_NUMBER NVARCHAR(50) NULL,
    INVOICE_DATE DATETIME NULL,
    VAT_RATE DECIMAL(18,2) NULL,
    NOTE NVARCHAR(1000) NULL,
    NET_AMOUNT DECIMAL(18,2) NULL,
    VAT_AMOUNT DECIMAL(18,2) NULL,
    GROSS_AMOUNT DECIMAL(18,2) NULL,
    AMOUNT_PAID DECIMAL(18,2) NOT NULL DEFAULT 0,
    CANCELLED BIT NOT NULL DEFAULT 0,
    FIN_YEAR_ID INT NULL,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

-- The lines of a supplier invoice.
CREATE TABLE SUPPLIER_INVOICE_DETAIL (
    SUPPLIER_INVOICE_DETAIL_ID INT IDENTITY(1,1) PRIMARY KEY,
    SUPPLIER_INVOICE_ID INT NOT NULL,
    DESCRIPTION NVARCHAR(500) NULL,
    AMOUNT DECIMAL(18,2) NULL,
    VAT_RATE DECIMAL(18,2) NULL,
    VAT_AMOUNT DECIMAL(18,2) NULL
)
GO

-- A supplier invoice as it was before a change, with the REASON given for the change; its lines
-- as they were are in SUPPLIER_INVOICE_HISTORY_DETAIL.
CREATE TABLE SUPPLIER_INVOICE_HISTORY (
    SUPPLIER_INVOICE_HISTORY_ID INT IDENTITY(1,1) PRIMARY KEY,
    SUPPLIER_INVOICE_ID INT NOT NULL,
    INVOICE_NUMBER NVARCHAR(50) NULL,
    INVOICE_DATE DATETIME NULL,
    VAT_RATE DECIMAL(18,2) NULL,
    NOTE NVARCHAR(1000) NULL,
    NET_AMOUNT DECIMAL(18,2) NULL,
    VAT_AMOUNT DECIMAL(18,2) NULL,
    GROSS_AMOUNT DECIMAL(18,2) NULL,
    REASON NVARCHAR(500) NULL,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

CREATE TABLE SUPPLIER_INVOICE_HISTORY_DETAIL (
    HISTORY_DETAIL_ID INT IDENTITY(1,1) PRIMARY KEY,
    SUPPLIER_INVOICE_HISTORY_ID INT NOT NULL,
    SUPPLIER_INVOICE_DETAIL_ID INT NULL,
    DESCRIPTION NVARCHAR(500) NULL,
    AMOUNT DECIMAL(18,2) NULL,
    VAT_RATE DECIMAL(18,2) NULL,
    VAT_AMOUNT DECIMAL(18,2) NULL
)
GO

-- A company (company formation). The financial year runs FY_START_DATE to FY_END_DATE, the tax
-- year TY_START_DATE to TY_END_DATE. IS_DISPLAY_BANK_DETAILS 1 lets its bank accounts be offered
-- to contractors.
CREATE TABLE MST_COMPANY (
    COMPANY_ID INT IDENTITY(1,1) PRIMARY KEY,
    NAME NVARCHAR(200) NOT NULL,
    INC_DATE DATETIME NULL,
    INC_NUMBER NVARCHAR(50) NULL,
    VAT_NUMBER NVARCHAR(50) NULL,
    TAX_NUMBER NVARCHAR(50) NULL,
    ADDRESS1 NVARCHAR(200) NULL,
    ADDRESS2 NVARCHAR(200) NULL,
    CITY NVARCHAR(100) NULL,
    COUNTRY_ID INT NULL,
    POSTCODE NVARCHAR(20) NULL,
    PHONE NVARCHAR(50) NULL,
    FAX NVARCHAR(50) NULL,
    EMAIL NVARCHAR(200) NULL,
    LOGO NVARCHAR(500) NULL,
    IS_DISPLAY_BANK_DETAILS BIT NOT NULL DEFAULT 0,
    CURRENCY_ID INT NULL,
    FY_START_DATE DATETIME NULL,
    FY_END_DATE DATETIME NULL,
    TY_START_DATE DATETIME NULL,
    TY_END_DATE DATETIME NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    ISDELETED BIT NOT NULL DEFAULT 0,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

-- A company that invoices are raised under, belonging to company COMPANY_ID. The REVENUE_ and
-- VAT_ columns are the chart-of-accounts group, ledger and mapping number its revenue and VAT are
-- posted to.
CREATE TABLE MST_INVOICING_COMPANY (
    INVOICING_COMPANY_ID_PK INT IDENTITY(1,1) PRIMARY KEY,
    COMPANY_ID INT NULL,
    NAME NVARCHAR(200) NOT NULL,
    INC_DATE DATETIME NULL,
    INC_NUMBER NVARCHAR(50) NULL,
    VAT_NUMBER NVARCHAR(50) NULL,
    TAX_NUMBER NVARCHAR(50) NULL,
    ADDRESS1 NVARCHAR(200) NULL,
    ADDRESS2 NVARCHAR(200) NULL,
    CITY NVARCHAR(100) NULL,
    COUNTRY_ID INT NULL,
    POSTCODE NVARCHAR(20) NULL,
    PHONE NVARCHAR(50) NULL,
    FAX NVARCHAR(50) NULL,
    EMAIL NVARCHAR(200) NULL,
    LOGO NVARCHAR(500) NULL,
    CURRENCY_ID INT NULL,
    REVENUE_GROUP_ID INT NULL,
    REVENUE_LEDGER_ID INT NULL,
    REVENUE_MAPPING_NO NVARCHAR(50) NULL,
    VAT_GROUP_ID INT NULL,
    VAT_LEDGER_ID INT NULL,
    VAT_MAPPING_NO NVARCHAR(50) NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

-- The bank accounts (MST_BANK) an invoicing company shows on its invoices.
CREATE TABLE MST_INVOICING_COMPANY_BANK (
    INVOICING_COMPANY_ID INT NOT NULL,
    BANK_ID INT NOT NULL
)
GO

-- @CallType 1 saves contractor @MasterId and returns its CONTRACTOR_ID, or no row when another
-- contractor has the name or the sign-in id @LoginId. The details come packed, fields separated by
-- '~': @strFinalString1 ADDRESS_1~ADDRESS_2~ADDRESS_3~CITY~POSTCODE~COUNTRY_ID, @strFinalString2
-- PHONE~FAX~EMAIL, @strFinalString3 (main contact) CONTACT_NAME~CONTACT_PHONE~CONTACT_EMAIL,
-- @strFinalString4 (accounts contact) ACCOUNTS_NAME~ACCOUNTS_PHONE~ACCOUNTS_EMAIL. A blank
-- @Password keeps the password the contractor has.
CREATE PROCEDURE teltatix_spContractorInsert
    @CallType NVARCHAR(10) = NULL,
    @MasterId INT = 0,
    @strContractorName NVARCHAR(200) = NULL,
    @strFinalString1 NVARCHAR(2000) = NULL,
    @strFinalString2 NVARCHAR(2000) = NULL,
    @strFinalString3 NVARCHAR(2000) = NULL,
    @strFinalString4 NVARCHAR(2000) = NULL,
    @strCSV BIT = 0,
    @strPDF BIT = 0,
    @strPHONE BIT = 0,
    @strFAX BIT = 0,
    @LoginId NVARCHAR(50) = NULL,
    @Password NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @Name NVARCHAR(200), @Login NVARCHAR(50)
    SET @Id = ISNULL(@MasterId, 0)
    SET @Name = LTRIM(RTRIM(ISNULL(@strContractorName, '')))
    SET @Login = NULLIF(LTRIM(RTRIM(ISNULL(@LoginId, ''))), '')
    IF @CallType = '1'
    BEGIN
        IF EXISTS (SELECT 1 FROM CONTRACTOR WHERE NAME = @Name AND CONTRACTOR_ID <> @Id)
           OR EXISTS (SELECT 1 FROM CONTRACTOR WHERE LOGIN_ID = @Login AND CONTRACTOR_ID <> @Id)
            RETURN
        IF @Id = 0
        BEGIN
            INSERT INTO CONTRACTOR (NAME, PASSWORD) VALUES (@Name, @Password)
            SET @Id = CAST(SCOPE_IDENTITY() AS INT)
            UPDATE CONTRACTOR SET REGISTRATION_NUMBER = 'CON' + RIGHT('00000' + CAST(@Id AS VARCHAR(10)), 5)
            WHERE CONTRACTOR_ID = @Id
        END
        UPDATE CONTRACTOR SET NAME = @Name,
            ADDRESS_1 = dbo.teltatix_fnListItem(@strFinalString1, '~', 1),
            ADDRESS_2 = dbo.teltatix_fnListItem(@strFinalString1, '~', 2),
            ADDRESS_3 = dbo.teltatix_fnListItem(@strFinalString1, '~', 3),
            CITY = dbo.teltatix_fnListItem(@strFinalString1, '~', 4),
            POSTCODE = dbo.teltatix_fnListItem(@strFinalString1, '~', 5),
            COUNTRY_ID = NULLIF(dbo.teltatix_fnListItem(@strFinalString1, '~', 6), ''),
            PHONE = dbo.teltatix_fnListItem(@strFinalString2, '~', 1),
            FAX = dbo.teltatix_fnListItem(@strFinalString2, '~', 2),
            EMAIL = dbo.teltatix_fnListItem(@strFinalString2, '~', 3),
            CONTACT_NAME = dbo.teltatix_fnListItem(@strFinalString3, '~', 1),
            CONTACT_PHONE = dbo.teltatix_fnListItem(@strFinalString3, '~', 2),
            CONTACT_EMAIL = dbo.teltatix_fnListItem(@strFinalString3, '~', 3),
            ACCOUNTS_NAME = dbo.teltatix_fnListItem(@strFinalString4, '~', 1),
            ACCOUNTS_PHONE = dbo.teltatix_fnListItem(@strFinalString4, '~', 2),
            ACCOUNTS_EMAIL = dbo.teltatix_fnListItem(@strFinalString4, '~', 3),
            IS_CSV = ISNULL(@strCSV, 0), IS_PDF = ISNULL(@strPDF, 0), IS_PHONE = ISNULL(@strPHONE, 0), IS_FAX = ISNULL(@strFAX, 0),
            LOGIN_ID = @Login,
            PASSWORD = CASE WHEN ISNULL(@Password, '') = '' THEN PASSWORD ELSE @Password END,
            UPDATION_DATE = GETDATE()
        WHERE CONTRACTOR_ID = @Id
        IF @@ROWCOUNT > 0 SELECT @Id AS CONTRACTOR_ID
    END
END
GO

-- @CallType 1 returns contractor @MasterId with its details, country name and sign-in id; 2
-- returns what the invoicing pages take of it: its name, address and e-mail, the invoicing choices
-- of its rules (NULL when none are saved) and its next invoice number (NEXT_INVOICE_NUMBER).
CREATE PROCEDURE teltatix_spContractorView
    @CallType NVARCHAR(10) = NULL,
    @MasterId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @CallType = '1'
        SELECT C.CONTRACTOR_ID, C.NAME, C.REGISTRATION_NUMBER, C.ADDRESS_1, C.ADDRESS_2, C.ADDRESS_3, C.CITY, C.POSTCODE,
               C.COUNTRY_ID, K.NAME AS COUNTRY_NAME, C.PHONE, C.FAX, C.EMAIL, C.CONTACT_NAME, C.CONTACT_PHONE, C.CONTACT_EMAIL,
               C.ACCOUNTS_NAME, C.ACCOUNTS_PHONE, C.ACCOUNTS_EMAIL, C.IS_CSV, C.IS_PDF, C.IS_PHONE, C.IS_FAX, C.LOGIN_ID,
               CAST(C.STATUS AS INT) AS RDSTATUS
        FROM CONTRACTOR C LEFT OUTER JOIN MST_COUNTRY K ON K.COUNTRY_ID = C.COUNTRY_ID
        WHERE C.CONTRACTOR_ID = @MasterId
    ELSE IF @CallType = '2'
        SELECT C.CONTRACTOR_ID, C.NAME, C.REGISTRATION_NUMBER, C.ADDRESS_1, C.ADDRESS_2, C.ADDRESS_3, C.CITY, C.POSTCODE, C.EMAIL,
               C.ACCOUNTS_EMAIL, CAST(C.STATUS AS INT) AS RDSTATUS, R.INV_PREFIX, R.INV_NUM_SETUP,
               CAST(R.IS_VAT_APPLY AS INT) AS IS_VAT_APPLY, R.VAT_NUMBER, R.VAT_RATE, CAST(R.MGMT_FEE_TYPE AS INT) AS MGMT_FEE_TYPE,
               R.MGMT_FEE, CAST(R.IS_CONTRACTOR_NAME AS INT) AS IS_CONTRACTOR_NAME,
               CAST(R.IS_SUB_CONTRACTOR_REF_ID AS INT) AS IS_SUB_CONTRACTOR_REF_ID,
               dbo.teltatix_fnNextInvoiceNumber(C.CONTRACTOR_ID) AS NEXT_INVOICE_NUMBER
        FROM CONTRACTOR C LEFT OUTER JOIN CONTRACTOR_RULES R ON R.CONTRACTOR_ID = C.CONTRACTOR_ID
        WHERE C.CONTRACTOR_ID = @MasterId
END
GO

-- Turns contractor @MasterId active or inactive.
CREATE PROCEDURE teltatix_spContractorStatusUpdate
    @MasterId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    UPDATE CONTRACTOR SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END, UPDATION_DATE = GETDATE()
    WHERE CONTRACTOR_ID = @MasterId
END
GO

-- @CallType: 1 lists the contractors whose name or registration number holds @strSearch, of
-- status @isActive (1 active, 0 inactive, -1 or NULL both), by name; 4 lists the same, in the
-- order @ORDER_BY names (NAME, NAME DESC, REGISTRATION_NUMBER, REGISTRATION_NUMBER DESC, RDSTATUS
-- or RDSTATUS DESC; NAME when blank), only rows @START_RECORD to @END_RECORD (counted from 1),
-- then their number in all as TOTAL_RECORDS; 5 sets the management fee of contractor
-- @contractor_id to type @MGMT_FEE_TYPE and value @MGMT_FEE_VALUE, in its rules and in every agency
-- template of its sub-contractors (SUCCESS 1, or 0 when the contractor has no rules); 2 (the
-- document upload page) lists every contractor whose name or registration number holds @strSearch,
-- taken as typed, by name, with the number of documents uploaded for it (DOCUMENTS); 3 lists the
-- documents uploaded for contractor @contractor_id, latest first. For 1 and 4 @strSearch comes
-- with its quotes doubled, as a page puts text into SQL; it is read back as typed.
CREATE PROCEDURE teltatix_spContractorList
    @CallType NVARCHAR(10) = NULL,
    @strSearch NVARCHAR(200) = NULL,
    @isActive INT = NULL,
    @START_RECORD INT = 1,
    @END_RECORD INT = 2147483647,
    @ORDER_BY NVARCHAR(50) = NULL,
    @contractor_id NVARCHAR(20) = NULL,
    @MGMT_FEE_TYPE NVARCHAR(10) = NULL,
    @MGMT_FEE_VALUE NVARCHAR(30) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Search NVARCHAR(200), @Order NVARCHAR(50), @Skip INT, @Take INT
    SET @Search = REPLACE(ISNULL(@strSearch, ''), '''''', '''')
    SET @Order = UPPER(LTRIM(RTRIM(ISNULL(@ORDER_BY, ''))))
    IF @CallType = '1'
        SELECT CONTRACTOR_ID, NAME, REGISTRATION_NUMBER, CITY, PHONE, EMAIL, CAST(STATUS AS INT) AS RDSTATUS
        FROM CONTRACTOR
        WHERE (NAME LIKE '%' + @Search + '%' OR REGISTRATION_NUMBER LIKE '%' + @Search + '%')
          AND (ISNULL(@isActive, -1) = -1 OR STATUS = @isActive)
        ORDER BY NAME
    ELSE IF @CallType = '4'
    BEGIN
        SET @Skip = ISNULL(@START_RECORD, 1) - 1
        IF @Skip < 0 SET @Skip = 0
        SET @Take = ISNULL(@END_RECORD, 2147483647) - @Skip
        IF @Take < 1 SET @Take = 1
        SELECT CONTRACTOR_ID, NAME, REGISTRATION_NUMBER, CITY, PHONE, EMAIL, CAST(STATUS AS INT) AS RDSTATUS
        FROM CONTRACTOR
        WHERE (NAME LIKE '%' + @Search + '%' OR REGISTRATION_NUMBER LIKE '%' + @Search + '%')
          AND (ISNULL(@isActive, -1) = -1 OR STATUS = @isActive)
        ORDER BY CASE WHEN @Order = 'REGISTRATION_NUMBER' THEN REGISTRATION_NUMBER END,
                 CASE WHEN @Order = 'REGISTRATION_NUMBER DESC' THEN REGISTRATION_NUMBER END DESC,
                 CASE WHEN @Order = 'RDSTATUS' THEN STATUS END, CASE WHEN @Order = 'RDSTATUS DESC' THEN STATUS END DESC,
                 CASE WHEN @Order = 'NAME DESC' THEN NAME END DESC, NAME
        OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY
        SELECT COUNT(*) AS TOTAL_RECORDS
        FROM CONTRACTOR
        WHERE (NAME LIKE '%' + @Search + '%' OR REGISTRATION_NUMBER LIKE '%' + @Search + '%')
          AND (ISNULL(@isActive, -1) = -1 OR STATUS = @isActive)
    END
    ELSE IF @CallType = '5'
    BEGIN
        UPDATE CONTRACTOR_RULES SET MGMT_FEE_TYPE = NULLIF(@MGMT_FEE_TYPE, ''),
            MGMT_FEE = CAST(NULLIF(@MGMT_FEE_VALUE, '') AS DECIMAL(18,2)), UPDATION_DATE = GETDATE()
        WHERE CONTRACTOR_ID = @contractor_id
        IF @@ROWCOUNT = 0
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        UPDATE SUB_CONTRACTOR_AGENCY_TEMPLATE SET MANAGEMENT_FEE_TYPE = NULLIF(@MGMT_FEE_TYPE, ''),
            MANAGEMENT_FEE_VALUE = CAST(NULLIF(@MGMT_FEE_VALUE, '') AS DECIMAL(18,2))
        WHERE CONTRACTOR_ID = @contractor_id
        SELECT 1 AS SUCCESS
    END
    ELSE IF @CallType = '2'
        SELECT C.CONTRACTOR_ID, C.NAME, C.REGISTRATION_NUMBER, CAST(C.STATUS AS INT) AS RDSTATUS,
               (SELECT COUNT(*) FROM CONTRACTOR_UPLOADED_DOCUMENT D WHERE D.CONTRACTOR_ID = C.CONTRACTOR_ID) AS DOCUMENTS
        FROM CONTRACTOR C
        WHERE C.NAME LIKE '%' + ISNULL(@strSearch, '') + '%' OR C.REGISTRATION_NUMBER LIKE '%' + ISNULL(@strSearch, '') + '%'
        ORDER BY C.NAME
    ELSE IF @CallType = '3'
        SELECT DOCUMENT_ID, FILE_NAME, DESCRIPTION, FILE_NAME_WITH_ID, FILE_PATH, CAST(IS_MAS_DOC AS INT) AS IS_MAS_DOC,
               CONVERT(VARCHAR(10), CREATION_DATE, 103) AS UPLOADED_ON
        FROM CONTRACTOR_UPLOADED_DOCUMENT WHERE CONTRACTOR_ID = @contractor_id
        ORDER BY DOCUMENT_ID DESC
END
GO

-- @CallType 1 saves the rules of contractor @MasterId and returns its CONTRACTOR_ID, or no row when
-- there is no such contractor. Yes/no values are '1'/'0' (or True/False); amounts and rates are
-- numbers as text, blank for none.
CREATE PROCEDURE teltatix_spContractorRulesInsert
    @CallType NVARCHAR(10) = NULL,
    @MasterId INT = 0,
    @strMgmtFeeType NVARCHAR(10) = NULL,
    @RECEIPT_COMING_MODE BIT = NULL,
    @strMgmtFee NVARCHAR(30) = NULL,
    @strIsEmail NVARCHAR(10) = NULL,
    @strIsFax NVARCHAR(10) = NULL,
    @strIsPost NVARCHAR(10) = NULL,
    @strInvPrefix NVARCHAR(20) = NULL,
    @strInvNumSetup NVARCHAR(50) = NULL,
    @strIsContractorName NVARCHAR(10) = NULL,
    @strIsSubContractorRefId NVARCHAR(10) = NULL,
    @strIsVatApply NVARCHAR(10) = NULL,
    @strVatNumber NVARCHAR(50) = NULL,
    @strVatRate NVARCHAR(30) = NULL,
    @strIsReverseCommission NVARCHAR(10) = NULL,
    @strReverseCommission NVARCHAR(30) = NULL,
    @strReverseCommBank NVARCHAR(20) = NULL,
    @strPaymentType NVARCHAR(50) = NULL,
    @strReceiptString NVARCHAR(500) = NULL,
    @strMgmtCompany NVARCHAR(20) = NULL,
    @strBankAccId NVARCHAR(20) = NULL,
    @strIsVatApply_No_Status NVARCHAR(10) = NULL,
    @StopPayment INT = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @CallType <> '1' OR NOT EXISTS (SELECT 1 FROM CONTRACTOR WHERE CONTRACTOR_ID = @MasterId) RETURN
    IF NOT EXISTS (SELECT 1 FROM CONTRACTOR_RULES WHERE CONTRACTOR_ID = @MasterId)
        INSERT INTO CONTRACTOR_RULES (CONTRACTOR_ID) VALUES (@MasterId)
    UPDATE CONTRACTOR_RULES SET MGMT_FEE_TYPE = NULLIF(@strMgmtFeeType, ''), RECEIPT_COMING_MODE = @RECEIPT_COMING_MODE,
        MGMT_FEE = CAST(NULLIF(@strMgmtFee, '') AS DECIMAL(18,2)),
        IS_EMAIL = NULLIF(@strIsEmail, ''), IS_FAX = NULLIF(@strIsFax, ''), IS_POST = NULLIF(@strIsPost, ''),
        INV_PREFIX = @strInvPrefix, INV_NUM_SETUP = @strInvNumSetup,
        IS_CONTRACTOR_NAME = NULLIF(@strIsContractorName, ''), IS_SUB_CONTRACTOR_REF_ID = NULLIF(@strIsSubContractorRefId, ''),
        IS_VAT_APPLY = NULLIF(@strIsVatApply, ''), VAT_NUMBER = @strVatNumber,
        VAT_RATE = CAST(NULLIF(@strVatRate, '') AS DECIMAL(18,2)),
        IS_VAT_APPLY_NO_STATUS = NULLIF(@strIsVatApply_No_Status, ''),
        IS_REVERSE_COMMISSION = NULLIF(@strIsReverseCommission, ''),
        REVERSE_COMMISSION = CAST(NULLIF(@strReverseCommission, '') AS DECIMAL(18,2)),
        REVERSE_COMM_BANK = CAST(NULLIF(@strReverseCommBank, '') AS INT),
        PAYMENT_TYPE = @strPaymentType, RECEIPT_STRING = @strReceiptString,
        MGMT_COMPANY_ID = CAST(NULLIF(@strMgmtCompany, '') AS INT), BANK_ACC_ID = CAST(NULLIF(@strBankAccId, '') AS INT),
        STOP_PAYMENT = @StopPayment, UPDATION_DATE = GETDATE()
    WHERE CONTRACTOR_ID = @MasterId
    SELECT @MasterId AS CONTRACTOR_ID
END
GO

-- @CallType 1 returns the rules of contractor @MasterId (no row when none are saved), with the
-- name of the company that takes the management fee.
CREATE PROCEDURE teltatix_spContractorRulesView
    @CallType NVARCHAR(10) = NULL,
    @MasterId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @CallType = '1'
        SELECT R.CONTRACTOR_ID, R.MGMT_FEE_TYPE, R.MGMT_FEE, R.RECEIPT_COMING_MODE, R.IS_EMAIL, R.IS_FAX, R.IS_POST,
               R.INV_PREFIX, R.INV_NUM_SETUP, R.IS_CONTRACTOR_NAME, R.IS_SUB_CONTRACTOR_REF_ID, R.IS_VAT_APPLY, R.VAT_NUMBER,
               R.VAT_RATE, R.IS_VAT_APPLY_NO_STATUS, R.IS_REVERSE_COMMISSION, R.REVERSE_COMMISSION, R.REVERSE_COMM_BANK,
               R.PAYMENT_TYPE, R.RECEIPT_STRING, R.MGMT_COMPANY_ID, M.NAME AS MGMT_COMPANY_NAME, R.BANK_ACC_ID, R.STOP_PAYMENT
        FROM CONTRACTOR_RULES R LEFT OUTER JOIN MST_COMPANY M ON M.COMPANY_ID = R.MGMT_COMPANY_ID
        WHERE R.CONTRACTOR_ID = @MasterId
END
GO

-- @CallType: 1 lists the agency templates of contractor @ContractorId (every contractor's when it
-- is 0 or NULL) for sub-contractor @SubId (any when blank) whose name holds @SubName; 2 turns
-- template @AGENCY_TEMPLATE_ID active or inactive.
CREATE PROCEDURE teltatix_spSubContractorTemplate
    @CallType INT = NULL,
    @SubId NVARCHAR(20) = NULL,
    @SubName NVARCHAR(200) = NULL,
    @ContractorId INT = NULL,
    @AGENCY_TEMPLATE_ID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @CallType = 1
        SELECT T.AGENCY_TEMPLATE_ID, T.SUB_CONTRACTOR_ID,
               LTRIM(ISNULL(S.FIRST_NAME, '') + ' ' + ISNULL(S.LAST_NAME, '')) AS SUB_CONTRACTOR_NAME,
               T.CONTRACTOR_ID, C.NAME AS CONTRACTOR_NAME, T.SUB_CONTRACTOR_CODE, T.SUB_CONTRACTOR_RATE,
               T.MANAGEMENT_FEE_TYPE, T.MANAGEMENT_FEE_VALUE, CAST(T.STATUS AS INT) AS RDSTATUS
        FROM SUB_CONTRACTOR_AGENCY_TEMPLATE T
        INNER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = T.SUB_CONTRACTOR_ID
        INNER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = T.CONTRACTOR_ID
        WHERE (ISNULL(@ContractorId, 0) = 0 OR T.CONTRACTOR_ID = @ContractorId)
          AND (ISNULL(@SubId, '') = '' OR T.SUB_CONTRACTOR_ID = @SubId)
          AND (ISNULL(S.FIRST_NAME, '') + ' ' + ISNULL(S.LAST_NAME, '')) LIKE '%' + ISNULL(@SubName, '') + '%'
        ORDER BY SUB_CONTRACTOR_NAME
    ELSE IF @CallType = 2
        UPDATE SUB_CONTRACTOR_AGENCY_TEMPLATE SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END
        WHERE AGENCY_TEMPLATE_ID = @AGENCY_TEMPLATE_ID
END
GO

-- The agency template of sub-contractor @Sub_Contractor_Id with the contractor named
-- @Contractor_Name under code @Sub_Contractor_Code (a blank name or code matches any), with the
-- contractor's address and the sub-contractor's name.
CREATE PROCEDURE teltatix_spContractorTemplate
    @Sub_Contractor_Id NVARCHAR(20) = NULL,
    @Sub_Contractor_Code NVARCHAR(50) = NULL,
    @Contractor_Name NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON
    SELECT T.AGENCY_TEMPLATE_ID, T.SUB_CONTRACTOR_ID,
           LTRIM(ISNULL(S.FIRST_NAME, '') + ' ' + ISNULL(S.LAST_NAME, '')) AS SUB_CONTRACTOR_NAME,
           T.CONTRACTOR_ID, C.NAME AS CONTRACTOR_NAME, C.REGISTRATION_NUMBER, C.ADDRESS_1, C.ADDRESS_2, C.CITY, C.POSTCODE,
           T.SUB_CONTRACTOR_CODE, T.SUB_CONTRACTOR_RATE, T.MANAGEMENT_FEE_TYPE, T.MANAGEMENT_FEE_VALUE,
           CAST(T.STATUS AS INT) AS RDSTATUS
    FROM SUB_CONTRACTOR_AGENCY_TEMPLATE T
    INNER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = T.SUB_CONTRACTOR_ID
    INNER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = T.CONTRACTOR_ID
    WHERE T.SUB_CONTRACTOR_ID = @Sub_Contractor_Id
      AND (ISNULL(@Sub_Contractor_Code, '') = '' OR T.SUB_CONTRACTOR_CODE = @Sub_Contractor_Code)
      AND (ISNULL(@Contractor_Name, '') = '' OR C.NAME = @Contractor_Name)
END
GO

-- @Call_Type 1 searches the invoices of contractor @cONTRACTORiD (every contractor's when 0):
-- gross amount from @Invoice_Range_from to @Invoice_Range_To, date from @INVOICE_DATE_From to
-- @INVOICE_DATE_To (a blank bound is open), invoice @INVOICE_ID (any when 0), number holding
-- @Invoice_Number, of company @COMPANY_ID (any when 0), cancelled or not as @CANCELLED says (any
-- when NULL), of invoice type @Type (INVOICE.INVOICE_TYPE; any when blank or 0), billing
-- sub-contractor @SUB_CONTRACTOR_ID (any when blank or 0). The receipt flags @RS_Unmatched,
-- @RS_Partly_matched, @RS_Fully_matched keep the invoices whose receipt status is ticked, the
-- payment flags @PS_Unpaid, @PS_Partly_paid, @PS_Fully_paid those whose payment status is ticked,
-- the flags @UNAUTHORIZED, @PARTLY_AUTHORIZED, @FULLY_AUTHORIZED those whose authorisation status
-- is ticked; with none of a group ticked, that status does not narrow the search. Latest first.
-- 2 searches as 1 and returns only rows @START_RECORD to @END_RECORD (counted from 1) in the order
--   @ORDER_BY names (INVOICE_NUMBER, INVOICE_DATE, CONTRACTOR_NAME or GROSS_AMOUNT, each may be
--   followed by DESC; latest first when blank or another), then their number in all as
--   TOTAL_RECORDS.
-- 3 cancels invoice @INVOICE_ID and returns 0, or, when credit notes not cancelled are raised
--   against it, leaves it and returns their number.
CREATE PROCEDURE teltatix_spContractorInvoice
    @Call_Type INT = NULL,
    @cONTRACTORiD INT = 0,
    @Invoice_Range_from NVARCHAR(30) = NULL,
    @Invoice_Range_To NVARCHAR(30) = NULL,
    @INVOICE_DATE_From NVARCHAR(30) = NULL,
    @INVOICE_DATE_To NVARCHAR(30) = NULL,
    @INVOICE_ID INT = 0,
    @Invoice_Number NVARCHAR(50) = NULL,
    @RS_Unmatched INT = 0,
    @RS_Partly_matched INT = 0,
    @RS_Fully_matched INT = 0,
    @PS_Unpaid INT = 0,
    @PS_Partly_paid INT = 0,
    @PS_Fully_paid INT = 0,
    @UNAUTHORIZED INT = 0,
    @PARTLY_AUTHORIZED INT = 0,
    @FULLY_AUTHORIZED INT = 0,
    @CANCELLED INT = NULL,
    @Type NVARCHAR(20) = NULL,
    @COMPANY_ID INT = 0,
    @SUB_CONTRACTOR_ID NVARCHAR(20) = NULL,
    @ORDER_BY NVARCHAR(100) = NULL,
    @START_RECORD INT = NULL,
    @END_RECORD INT = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @AmountFrom DECIMAL(18,2), @AmountTo DECIMAL(18,2), @DateFrom DATETIME, @DateTo DATETIME, @Order NVARCHAR(100),
            @Skip INT, @Take INT
    DECLARE @Found TABLE (INVOICE_ID INT, INVOICE_NUMBER NVARCHAR(50), INVOICE_DATE DATETIME, CONTRACTOR_ID INT,
            CONTRACTOR_NAME NVARCHAR(200), COMPANY_ID INT, INVOICE_TYPE INT, NET_AMOUNT DECIMAL(18,2), VAT_AMOUNT DECIMAL(18,2),
            GROSS_AMOUNT DECIMAL(18,2), RECEIPT_STATUS INT, PAYMENT_STATUS INT, AUTHORIZATION_STATUS INT, CANCELLED INT)
    IF @Call_Type IN (1, 2)
    BEGIN
        SET @AmountFrom = CAST(NULLIF(LTRIM(RTRIM(ISNULL(@Invoice_Range_from, ''))), '') AS DECIMAL(18,2))
        SET @AmountTo = CAST(NULLIF(LTRIM(RTRIM(ISNULL(@Invoice_Range_To, ''))), '') AS DECIMAL(18,2))
        SET @DateFrom = CONVERT(DATETIME, NULLIF(LTRIM(RTRIM(ISNULL(@INVOICE_DATE_From, ''))), ''), 103)
        SET @DateTo = CONVERT(DATETIME, NULLIF(LTRIM(RTRIM(ISNULL(@INVOICE_DATE_To, ''))), ''), 103)
        INSERT INTO @Found (INVOICE_ID, INVOICE_NUMBER, INVOICE_DATE, CONTRACTOR_ID, CONTRACTOR_NAME, COMPANY_ID, INVOICE_TYPE,
            NET_AMOUNT, VAT_AMOUNT, GROSS_AMOUNT, RECEIPT_STATUS, PAYMENT_STATUS, AUTHORIZATION_STATUS, CANCELLED)
        SELECT I.INVOICE_ID, I.INVOICE_NUMBER, I.INVOICE_DATE, I.CONTRACTOR_ID, C.NAME, I.COMPANY_ID, I.INVOICE_TYPE,
               I.NET_AMOUNT, I.VAT_AMOUNT, I.GROSS_AMOUNT, I.RECEIPT_STATUS, I.PAYMENT_STATUS, I.AUTHORIZATION_STATUS,
               CAST(I.CANCELLED AS INT)
        FROM INVOICE I LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = I.CONTRACTOR_ID
        WHERE (ISNULL(@cONTRACTORiD, 0) = 0 OR I.CONTRACTOR_ID = @cONTRACTORiD)
          AND (ISNULL(@INVOICE_ID, 0) = 0 OR I.INVOICE_ID = @INVOICE_ID)
          AND (ISNULL(@COMPANY_ID, 0) = 0 OR I.COMPANY_ID = @COMPANY_ID)
          AND (@CANCELLED IS NULL OR I.CANCELLED = @CANCELLED)
          AND (ISNULL(@Type, '') IN ('', '0') OR I.INVOICE_TYPE = @Type)
          AND (ISNULL(@SUB_CONTRACTOR_ID, '') IN ('', '0')
               OR EXISTS (SELECT 1 FROM INVOICE_DETAIL D WHERE D.INVOICE_ID = I.INVOICE_ID AND D.SUB_CONTRACTOR_ID = @SUB_CONTRACTOR_ID))
          AND (ISNULL(@Invoice_Number, '') = '' OR I.INVOICE_NUMBER LIKE '%' + @Invoice_Number + '%')
          AND (@AmountFrom IS NULL OR I.GROSS_AMOUNT >= @AmountFrom)
          AND (@AmountTo IS NULL OR I.GROSS_AMOUNT <= @AmountTo)
          AND (@DateFrom IS NULL OR I.INVOICE_DATE >= @DateFrom)
          AND (@DateTo IS NULL OR I.INVOICE_DATE <= @DateTo)
          AND ((ISNULL(@RS_Unmatched, 0) = 0 AND ISNULL(@RS_Partly_matched, 0) = 0 AND ISNULL(@RS_Fully_matched, 0) = 0)
               OR (@RS_Unmatched = 1 AND I.RECEIPT_STATUS = 0) OR (@RS_Partly_matched = 1 AND I.RECEIPT_STATUS = 1)
               OR (@RS_Fully_matched = 1 AND I.RECEIPT_STATUS = 2))
          AND ((ISNULL(@PS_Unpaid, 0) = 0 AND ISNULL(@PS_Partly_paid, 0) = 0 AND ISNULL(@PS_Fully_paid, 0) = 0)
               OR (@PS_Unpaid = 1 AND I.PAYMENT_STATUS = 0) OR (@PS_Partly_paid = 1 AND I.PAYMENT_STATUS = 1)
               OR (@PS_Fully_paid = 1 AND I.PAYMENT_STATUS = 2))
          AND ((ISNULL(@UNAUTHORIZED, 0) = 0 AND ISNULL(@PARTLY_AUTHORIZED, 0) = 0 AND ISNULL(@FULLY_AUTHORIZED, 0) = 0)
               OR (@UNAUTHORIZED = 1 AND I.AUTHORIZATION_STATUS = 0) OR (@PARTLY_AUTHORIZED = 1 AND I.AUTHORIZATION_STATUS = 1)
               OR (@FULLY_AUTHORIZED = 1 AND I.AUTHORIZATION_STATUS = 2))
    END
    IF @Call_Type = 1
        SELECT INVOICE_ID, INVOICE_NUMBER, INVOICE_DATE, CONTRACTOR_ID, CONTRACTOR_NAME, COMPANY_ID, INVOICE_TYPE, NET_AMOUNT,
               VAT_AMOUNT, GROSS_AMOUNT, RECEIPT_STATUS, PAYMENT_STATUS, AUTHORIZATION_STATUS, CANCELLED
        FROM @Found ORDER BY INVOICE_DATE DESC, INVOICE_ID DESC
    ELSE IF @Call_Type = 2
    BEGIN
        SET @Order = UPPER(LTRIM(RTRIM(ISNULL(@ORDER_BY, ''))))
        SET @Skip = ISNULL(@START_RECORD, 1) - 1
        IF @Skip < 0 SET @Skip = 0
        SET @Take = ISNULL(@END_RECORD, 2147483647) - @Skip
        IF @Take < 1 SET @Take = 1
        SELECT INVOICE_ID, INVOICE_NUMBER, INVOICE_DATE, CONTRACTOR_ID, CONTRACTOR_NAME, COMPANY_ID, INVOICE_TYPE, NET_AMOUNT,
               VAT_AMOUNT, GROSS_AMOUNT, RECEIPT_STATUS, PAYMENT_STATUS, AUTHORIZATION_STATUS, CANCELLED
        FROM @Found
        ORDER BY CASE WHEN @Order = 'INVOICE_NUMBER' THEN INVOICE_NUMBER END,
                 CASE WHEN @Order = 'INVOICE_NUMBER DESC' THEN INVOICE_NUMBER END DESC,
                 CASE WHEN @Order = 'CONTRACTOR_NAME' THEN CONTRACTOR_NAME END,
                 CASE WHEN @Order = 'CONTRACTOR_NAME DESC' THEN CONTRACTOR_NAME END DESC,
                 CASE WHEN @Order = 'GROSS_AMOUNT' THEN GROSS_AMOUNT END,
                 CASE WHEN @Order = 'GROSS_AMOUNT DESC' THEN GROSS_AMOUNT END DESC,
                 CASE WHEN @Order = 'INVOICE_DATE' THEN INVOICE_DATE END,
                 INVOICE_DATE DESC, INVOICE_ID DESC
        OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY
        SELECT COUNT(*) AS TOTAL_RECORDS FROM @Found
    END
    ELSE IF @Call_Type = 3
    BEGIN
        IF EXISTS (SELECT 1 FROM CREDIT_NOTE WHERE INVOICE_ID = @INVOICE_ID AND CANCELLED = 0)
        BEGIN
            SELECT CAST(COUNT(*) AS INT) AS ACTIVE_CREDIT_NOTES FROM CREDIT_NOTE WHERE INVOICE_ID = @INVOICE_ID AND CANCELLED = 0
            RETURN
        END
        UPDATE INVOICE SET CANCELLED = 1, UPDATION_DATE = GETDATE() WHERE INVOICE_ID = @INVOICE_ID
        SELECT 0 AS ACTIVE_CREDIT_NOTES
    END
END
GO

-- Receipts of contractors (RECEIPT, db/payment.sql). @CallType, as Contractor and the receipt pages
-- pick it:
--  1 makes the receipt of bank statement line @AMT_ID_PK: money in, mapped as a receipt from a
--    contractor (TYPE_MATCH 1) and not matched yet, for that contractor, of the line's amount, value
--    date, bank reference, company and financial year; the line is then matched. Returns the
--    receipt's RECEIPT_ID, or 0 when the line is no such line or has a receipt already.
--  2 Table 0: the receipts to allocate: receipts @RECEIPT_ID (RECEIPT_IDs) when given, else those of
--    company @COMPANY_ID ('' any) with something left to allocate (also those without, when @IsEdit
--    is yes) from contractors whose name holds @ContractorSearch, received from @FromDate to
--    @ToDate (each any when blank). Table 1: the invoices, not cancelled, of the company and of the
--    contractors of those receipts with something owed on them (also those allocated from the
--    receipts, when @IsEdit is yes) whose number holds @InvNo, of gross amount @GrossINVAmnt (each
--    any when blank), oldest first.
--  3 deletes the receipt of statement line @AMT_ID_PK when nothing of it is allocated, the line
--    being no longer matched: 1, or 0 when there is no such receipt or some of it is allocated.
--  6 lists the receipts of contractor @Contractor_Id that are partly matched: some of their amount,
--    not all, is allocated to invoices; BALANCE is what is left.
CREATE PROCEDURE spReceiptsForInvoice
    @CallType NVARCHAR(10) = NULL,
    @Contractor_Id INT = NULL,
    @AMT_ID_PK NVARCHAR(20) = NULL,
    @COMPANY_ID NVARCHAR(20) = NULL,
    @ContractorSearch NVARCHAR(200) = NULL,
    @InvNo NVARCHAR(50) = NULL,
    @GrossINVAmnt NVARCHAR(30) = NULL,
    @RECEIPT_ID NVARCHAR(2000) = NULL,
    @IsEdit NVARCHAR(10) = NULL,
    @FromDate NVARCHAR(30) = NULL,
    @ToDate NVARCHAR(30) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Line INT, @Id INT, @Cmp INT, @Edit INT, @From DATETIME, @To DATETIME, @Gross DECIMAL(18,2)
    DECLARE @Chosen TABLE (RECEIPT_ID INT)
    IF @CallType = '1'
    BEGIN
        SELECT @Line = D.AMT_ID_PK FROM PAYMENT_DTA_DETAILS D
        WHERE CAST(D.AMT_ID_PK AS NVARCHAR(20)) = @AMT_ID_PK AND D.TYPE = 0 AND D.TYPE_MATCH = 1 AND D.MATCH_ID IS NOT NULL AND D.MATCHED_AMOUNT = 0
        IF @Line IS NULL OR EXISTS (SELECT 1 FROM RECEIPT WHERE AMT_ID_PK = @Line)
        BEGIN
            SELECT 0 AS RECEIPT_ID
            RETURN
        END
        INSERT INTO RECEIPT (CONTRACTOR_ID, COMPANY_ID, RECEIPT_REF_NUMBER, RECEIPT_DATE, AMOUNT, AMT_ID_PK, FIN_YEAR_ID)
        SELECT D.MATCH_ID, D.AMT_CMP_FK, D.BANK_REF_NUM, D.VALUE_DATE, D.AMT_AMT_VALUE, D.AMT_ID_PK, D.FIN_YEAR_ID
        FROM PAYMENT_DTA_DETAILS D WHERE D.AMT_ID_PK = @Line
        SET @Id = CAST(SCOPE_IDENTITY() AS INT)
        UPDATE PAYMENT_DTA_DETAILS SET MATCHED_AMOUNT = AMT_AMT_VALUE, AMT_BALANCE = 0 WHERE AMT_ID_PK = @Line
        SELECT @Id AS RECEIPT_ID
    END
    ELSE IF @CallType = '2'
    BEGIN
        SET @Cmp = CAST(NULLIF(@COMPANY_ID, '') AS INT)
        SET @Edit = dbo.teltatix_fnYes(@IsEdit)
        IF ISDATE(@FromDate) = 1 SET @From = CONVERT(DATETIME, @FromDate, 103)
        IF ISDATE(@ToDate) = 1 SET @To = CONVERT(DATETIME, @ToDate, 103)
        IF ISNUMERIC(@GrossINVAmnt) = 1 SET @Gross = CAST(@GrossINVAmnt AS DECIMAL(18,2))
        IF ISNULL(@RECEIPT_ID, '') <> ''
            INSERT INTO @Chosen (RECEIPT_ID)
            SELECT R.RECEIPT_ID FROM RECEIPT R WHERE CAST(R.RECEIPT_ID AS NVARCHAR(20)) IN (SELECT STR_VALUE FROM FN_PARSE_ARRAY_ACCOUNTING(@RECEIPT_ID, ','))
        ELSE
            INSERT INTO @Chosen (RECEIPT_ID)
            SELECT R.RECEIPT_ID FROM RECEIPT R LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = R.CONTRACTOR_ID
            WHERE (@Cmp IS NULL OR R.COMPANY_ID = @Cmp) AND (R.ALLOCATED_AMOUNT < R.AMOUNT OR @Edit = 1)
              AND (ISNULL(@ContractorSearch, '') = '' OR C.NAME LIKE '%' + @ContractorSearch + '%')
              AND (@From IS NULL OR R.RECEIPT_DATE >= @From) AND (@To IS NULL OR R.RECEIPT_DATE <= @To)
        SELECT R.RECEIPT_ID, R.RECEIPT_REF_NUMBER, CONVERT(VARCHAR(10), R.RECEIPT_DATE, 103) AS RECEIPT_DATE, R.CONTRACTOR_ID,
               C.NAME AS CONTRACTOR_NAME, R.AMOUNT, R.ALLOCATED_AMOUNT, CAST(R.AMOUNT - R.ALLOCATED_AMOUNT AS DECIMAL(18,2)) AS BALANCE, R.AMT_ID_PK
        FROM @Chosen X INNER JOIN RECEIPT R ON R.RECEIPT_ID = X.RECEIPT_ID LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = R.CONTRACTOR_ID
        ORDER BY R.RECEIPT_DATE, R.RECEIPT_ID
        SELECT I.INVOICE_ID, I.INVOICE_NUMBER, CONVERT(VARCHAR(10), I.INVOICE_DATE, 103) AS INVOICE_DATE, I.CONTRACTOR_ID, C.NAME AS CONTRACTOR_NAME,
               I.GROSS_AMOUNT, I.MATCHED_AMOUNT, dbo.teltatix_fnInvoiceBalance(I.INVOICE_ID) AS BALANCE, I.RECEIPT_STATUS
        FROM INVOICE I LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = I.CONTRACTOR_ID
        WHERE I.CANCELLED = 0 AND (@Cmp IS NULL OR I.COMPANY_ID = @Cmp)
          AND I.CONTRACTOR_ID IN (SELECT R.CONTRACTOR_ID FROM RECEIPT R WHERE R.RECEIPT_ID IN (SELECT RECEIPT_ID FROM @Chosen))
          AND (dbo.teltatix_fnInvoiceBalance(I.INVOICE_ID) > 0
               OR (@Edit = 1 AND I.INVOICE_ID IN (SELECT A.INVOICE_ID FROM RECEIPT_ALLOCATION_DETAIL A WHERE A.RECEIPT_ID IN (SELECT RECEIPT_ID FROM @Chosen))))
          AND (ISNULL(@InvNo, '') = '' OR I.INVOICE_NUMBER LIKE '%' + @InvNo + '%') AND (@Gross IS NULL OR I.GROSS_AMOUNT = @Gross)
        ORDER BY I.INVOICE_DATE, I.INVOICE_ID
    END
    ELSE IF @CallType = '3'
    BEGIN
        SELECT @Id = RECEIPT_ID, @Line = AMT_ID_PK FROM RECEIPT
        WHERE CAST(AMT_ID_PK AS NVARCHAR(20)) = @AMT_ID_PK AND ALLOCATED_AMOUNT = 0
        IF @Id IS NULL
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        DELETE FROM RECEIPT WHERE RECEIPT_ID = @Id
        UPDATE PAYMENT_DTA_DETAILS SET MATCHED_AMOUNT = 0, AMT_BALANCE = AMT_AMT_VALUE WHERE AMT_ID_PK = @Line
        SELECT 1 AS SUCCESS
    END
    ELSE IF @CallType = '6'
        SELECT RECEIPT_ID, RECEIPT_REF_NUMBER, RECEIPT_DATE, AMOUNT, ALLOCATED_AMOUNT,
               CAST(AMOUNT - ALLOCATED_AMOUNT AS DECIMAL(18,2)) AS BALANCE
        FROM RECEIPT
        WHERE CONTRACTOR_ID = @Contractor_Id AND ALLOCATED_AMOUNT > 0 AND ALLOCATED_AMOUNT < AMOUNT
        ORDER BY RECEIPT_DATE, RECEIPT_ID
END
GO

-- @CallType: 1 lists every supplier with its expense type; 4 turns supplier @EditId active or
-- inactive; 5 saves supplier @EditId and returns its id as SUCCESS (0 when another supplier has the
-- name); 6 returns supplier @EditId with its country and expense type names; 7 lists the contacts
-- of supplier @EditId.
CREATE PROCEDURE teltatix_Suppliers
    @CallType NVARCHAR(10) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @NAME NVARCHAR(200) = NULL,
    @ADDRESS_1 NVARCHAR(200) = NULL,
    @ADDRESS_2 NVARCHAR(200) = NULL,
    @ADDRESS_3 NVARCHAR(200) = NULL,
    @CITY NVARCHAR(100) = NULL,
    @POSTCODE NVARCHAR(20) = NULL,
    @COUNTRY_ID NVARCHAR(20) = NULL,
    @PHONE_1 NVARCHAR(50) = NULL,
    @PHONE_2 NVARCHAR(50) = NULL,
    @FAX NVARCHAR(50) = NULL,
    @EMAIL_ADDRESS NVARCHAR(200) = NULL,
    @INV_EMAIL NVARCHAR(200) = NULL,
    @PAYMENT_EMAIL NVARCHAR(200) = NULL,
    @EXPENSE_TYPE_ID NVARCHAR(20) = NULL,
    @CONTACT_DETAILS NVARCHAR(2000) = NULL,
    @USER_ID NVARCHAR(20) = NULL,
    @StopPayments INT = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT
    SET @Id = CAST(ISNULL(NULLIF(@EditId, ''), '0') AS INT)
    IF @CallType = '1'
        SELECT S.SUPPLIERS_ID, S.NAME, S.REGISTRATION_NUMBER, S.CITY, S.PHONE_1, S.EMAIL_ADDRESS,
               E.NAME AS EXPENSE_TYPE_NAME, S.PAYMENTS_STATUS, CAST(S.STATUS AS INT) AS RDSTATUS
        FROM MST_SUPPLIERS S LEFT OUTER JOIN MST_EXPENSE_TYPES E ON E.EXPENSE_TYPES_ID = S.EXPENSE_TYPE_ID
        ORDER BY S.NAME
    ELSE IF @CallType = '4'
        UPDATE MST_SUPPLIERS SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END, UPDATION_DATE = GETDATE()
        WHERE SUPPLIERS_ID = @Id
    ELSE IF @CallType = '5'
    BEGIN
        IF EXISTS (SELECT 1 FROM MST_SUPPLIERS WHERE NAME = @NAME AND SUPPLIERS_ID <> @Id)
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        IF @Id = 0
        BEGIN
            INSERT INTO MST_SUPPLIERS (NAME, CREATION_USER) VALUES (@NAME, NULLIF(@USER_ID, ''))
            SET @Id = CAST(SCOPE_IDENTITY() AS INT)
            UPDATE MST_SUPPLIERS SET REGISTRATION_NUMBER = 'SUP' + RIGHT('00000' + CAST(@Id AS VARCHAR(10)), 5)
            WHERE SUPPLIERS_ID = @Id
        END
        ELSE
            UPDATE MST_SUPPLIERS SET UPDATION_USER = NULLIF(@USER_ID, ''), UPDATION_DATE = GETDATE() WHERE SUPPLIERS_ID = @Id
        UPDATE MST_SUPPLIERS SET NAME = @NAME, ADDRESS_1 = @ADDRESS_1, ADDRESS_2 = @ADDRESS_2, ADDRESS_3 = @ADDRESS_3,
            CITY = @CITY, POSTCODE = @POSTCODE, COUNTRY_ID = NULLIF(@COUNTRY_ID, ''), PHONE_1 = @PHONE_1, PHONE_2 = @PHONE_2,
            FAX = @FAX, EMAIL_ADDRESS = @EMAIL_ADDRESS, INV_EMAIL = @INV_EMAIL, PAYMENT_EMAIL = @PAYMENT_EMAIL,
            EXPENSE_TYPE_ID = NULLIF(@EXPENSE_TYPE_ID, ''), CONTACT_DETAILS = @CONTACT_DETAILS,
            PAYMENTS_STATUS = ISNULL(@StopPayments, 0)
        WHERE SUPPLIERS_ID = @Id
        SELECT CASE WHEN @@ROWCOUNT > 0 THEN @Id ELSE 0 END AS SUCCESS
    END
    ELSE IF @CallType = '6'
        SELECT S.SUPPLIERS_ID, S.NAME, S.ADDRESS_1, S.ADDRESS_2, S.ADDRESS_3, S.CITY, S.POSTCODE, S.COUNTRY_ID, S.PHONE_1,
               S.PHONE_2, S.FAX, S.EMAIL_ADDRESS, S.INV_EMAIL, S.PAYMENT_EMAIL, S.EXPENSE_TYPE_ID, K.NAME AS COUTNRY_NAME,
               E.NAME AS EXPENSE_TYPE_NAME, S.PAYMENTS_STATUS, S.REGISTRATION_NUMBER, S.CONTACT_DETAILS
        FROM MST_SUPPLIERS S
        LEFT OUTER JOIN MST_COUNTRY K ON K.COUNTRY_ID = S.COUNTRY_ID
        LEFT OUTER JOIN MST_EXPENSE_TYPES E ON E.EXPENSE_TYPES_ID = S.EXPENSE_TYPE_ID
        WHERE S.SUPPLIERS_ID = @Id
    ELSE IF @CallType = '7'
        SELECT CONTACT_ID, SUPPLIERS_ID, CONTACT_TYPE, NAME, DESIGNATION, PHONE, EMAIL
        FROM SUPPLIER_CONTACT WHERE SUPPLIERS_ID = @Id ORDER BY CONTACT_ID
END
GO

-- @CallType: 1 adds a contact to supplier @EditID; 2 updates contact @EditID. Either returns
-- SUCCESS 1, or 0 when there is no such supplier or contact.
CREATE PROCEDURE teltatix_spInsertUpdateContact
    @CallType NVARCHAR(10) = NULL,
    @EditID NVARCHAR(20) = NULL,
    @CONTACT_TYPE NVARCHAR(50) = NULL,
    @NAME NVARCHAR(100) = NULL,
    @DESIGNATION NVARCHAR(100) = NULL,
    @PHONE NVARCHAR(50) = NULL,
    @EMAIL NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @CallType = '1'
    BEGIN
        IF NOT EXISTS (SELECT 1 FROM MST_SUPPLIERS WHERE SUPPLIERS_ID = @EditID)
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        INSERT INTO SUPPLIER_CONTACT (SUPPLIERS_ID, CONTACT_TYPE, NAME, DESIGNATION, PHONE, EMAIL)
        VALUES (@EditID, @CONTACT_TYPE, @NAME, @DESIGNATION, @PHONE, @EMAIL)
        SELECT 1 AS SUCCESS
    END
    ELSE IF @CallType = '2'
    BEGIN
        UPDATE SUPPLIER_CONTACT SET CONTACT_TYPE = @CONTACT_TYPE, NAME = @NAME, DESIGNATION = @DESIGNATION, PHONE = @PHONE,
            EMAIL = @EMAIL
        WHERE CONTACT_ID = @EditID
        SELECT CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS SUCCESS
    END
END
GO

-- @Call_Type:
-- 1 saves supplier invoice @SUPPLIER_INVOICE_ID (0 adds one) of supplier @Supplier_ID to company
--   @Company_ID: number @INVOICE_NUMBER, date @INVOICE_DATE_From, @VAT_RATE, @NOTE and the amounts.
--   Before it changes an invoice it keeps the invoice as it was, with @Reason, as a history
--   version. With @InvAmountList it also saves the lines, one item of each '~'-separated list a
--   line: @DESCRIPTION, @InvAmountList, @vatRateList, @vatAmtList and @SuppDetailIDList (0 adds the
--   line, else updates it); the invoice's other lines are removed, and the lines as they were go
--   into the history version. Returns SUPPLIER_INVOICE_ID and SUPPLIER_INVOICE_HISTORY_ID (0 when
--   none was kept), or both 0 when the supplier already has another invoice of that number.
-- 13 with @SuppHistID 0 saves line @SuppDetailID (0 adds one) of invoice @SUPPLIER_INVOICE_ID
--   with @DESCRIPTION and amount @InvAmount and returns its id; with @SuppHistID it records that
--   line, as it was, in history version @SuppHistID and returns the id of that record.
-- 3 returns invoice @SUPPLIER_INVOICE_ID, then its lines.
-- 4 searches the invoices of supplier @Supplier_ID (any when 0): gross amount from
--   @Invoice_Range_from to @Invoice_Range_To, date from @INVOICE_DATE_From to @INVOICE_DATE_To (a
--   blank bound is open), invoice @SUPPLIER_INVOICE_ID (any when 0), number holding
--   @INVOICE_NUMBER, of company @Company_ID (any when blank or 0), cancelled or not as @Cancelled
--   says (any when NULL); the flags @Fully, @Partially, @Unpaid keep the invoices fully paid,
--   partly paid, unpaid (all when none is ticked). PAYMENT_STATUS reads Unpaid, Partly paid or
--   Fully paid.
-- 5 cancels supplier invoice @INVOICE_NUMBER (its SUPPLIER_INVOICE_ID, as the search lists it).
-- 12 returns history version @SuppHistID (the invoice as it was, with the reason for the change),
--   then its lines as they were.
-- The payment pages pay suppliers (supplier payments, SUPPLIER_PAYMENT) and the reverse commission
-- of contractors (CONTRACTOR_PAYMENT) by payment lines (PAYMENT_LINE) under a header
-- (PAYMENT_LINE_HEADER) of the payee:
-- 6 the invoices of supplier @Supplier_ID left to pay (not cancelled, not fully paid) of company
--   @Company_ID (any when 0), filtered as 4 filters them (@Partially, @Unpaid), oldest first.
-- 7 pays @AmountPaid of supplier invoice @SUPPLIER_INVOICE_ID of supplier @Supplier_ID: a supplier
--   payment, by user @userID, waiting to be put on payment lines; the invoice's AMOUNT_PAID grows.
--   SUCCESS is its id, or 0 when the amount is not above 0 or above what is left of the invoice, or
--   the invoice is not the supplier's or is cancelled. (@Balance, the page's figure, is not used.)
-- 8 the supplier payments of supplier @Supplier_ID and company @Company_ID (any when 0) not all on
--   payment lines yet (AMOUNT_LEFT); 15 their count (PAYMENTS) and what is left of them (AMOUNT_LEFT).
-- 16 the bank accounts (MST_BANK) @Id_List (ids separated by ',').
-- 17 starts a header paying @Header_Amount (above 0) to supplier @Supplier_ID, or to contractor
--   @Supplier_ID when @Is_ReverseCommission is yes; returns its HEADER_ID, 0 when refused.
-- 10 adds to header @HeaderId (of payee @Supplier_ID) a payment line of company @Company_ID by user
--   @UserId: @AmountToPay less @BankCharges (@NET_AMOUNT) by payment type @PaymentType into the
--   account @ToBank, @To_AccName, @To_AccNo, @SortCode, @SwiftCode, from the company's own account
--   @BankId ('' or 0: its paying account, the default first), of value date today. Returns the
--   line's id, or 0 when the amounts are wrong or the header's lines would pay more than it.
-- 14 puts on header @HeaderId the supplier payments (@Type 1, for a supplier's header) or the
--   payments of reverse commission (@Type 2, for a contractor's) @Supp_Payment_Id_List, paying of
--   each the amount in the same place of @Amount_List (lists separated by ','): each of the header's
--   payee, within what is left of it, the amounts coming to the header's amount. SUCCESS is the
--   count put on it, 0 (none) when refused.
-- 11 AMOUNT_PAID of supplier invoice @MasterId.
-- 18 how far supplier payment @MasterId (@Type 1) or payment of reverse commission @MasterId (@Type
--   2) is on payment lines: 0 not at all, 1 partly, 2 all of it; -1 when there is no such payment.
CREATE PROCEDURE teltatix_spSupplierInvoice
    @Call_Type INT = NULL,
    @SUPPLIER_INVOICE_ID INT = 0,
    @Supplier_ID INT = 0,
    @Company_ID NVARCHAR(20) = NULL,
    @INVOICE_NUMBER NVARCHAR(50) = NULL,
    @INVOICE_DATE_From NVARCHAR(30) = NULL,
    @INVOICE_DATE_To NVARCHAR(30) = NULL,
    @Invoice_Range_from NVARCHAR(30) = NULL,
    @Invoice_Range_To NVARCHAR(30) = NULL,
    @VAT_RATE FLOAT = NULL,
    @NOTE NVARCHAR(1000) = NULL,
    @GROSS_AMOUNT FLOAT = NULL,
    @VAT_AMOUNT FLOAT = NULL,
    @NET_AMOUNT FLOAT = NULL,
    @Reason NVARCHAR(500) = NULL,
    @userID NVARCHAR(20) = NULL,
    @DESCRIPTION NVARCHAR(MAX) = NULL,
    @InvAmountList NVARCHAR(MAX) = NULL,
    @vatRateList NVARCHAR(MAX) = NULL,
    @vatAmtList NVARCHAR(MAX) = NULL,
    @SuppDetailIDList NVARCHAR(MAX) = NULL,
    @FinYearId NVARCHAR(20) = NULL,
    @InvAmount FLOAT = NULL,
    @SuppDetailID INT = 0,
    @SuppHistID INT = 0,
    @Fully INT = 0,
    @Partially INT = 0,
    @Unpaid INT = 0,
    @Cancelled INT = NULL,
    @Id_List NVARCHAR(MAX) = NULL,
    @MasterId INT = NULL,
    @ToBank NVARCHAR(100) = NULL,
    @To_AccName NVARCHAR(100) = NULL,
    @To_AccNo NVARCHAR(50) = NULL,
    @SortCode NVARCHAR(20) = NULL,
    @SwiftCode NVARCHAR(20) = NULL,
    @PaymentType INT = NULL,
    @AmountToPay FLOAT = NULL,
    @BankCharges FLOAT = NULL,
    @HeaderId INT = NULL,
    @BankId NVARCHAR(20) = NULL,
    @Is_ReverseCommission NVARCHAR(10) = NULL,
    @Balance FLOAT = NULL,
    @AmountPaid FLOAT = NULL,
    @Amount_List NVARCHAR(MAX) = NULL,
    @Supp_Payment_Id_List NVARCHAR(MAX) = NULL,
    @Type INT = NULL,
    @Header_Amount FLOAT = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @HistId INT, @Line INT, @DetailId INT, @AmountFrom DECIMAL(18,2), @AmountTo DECIMAL(18,2),
            @DateFrom DATETIME, @DateTo DATETIME, @Paid DECIMAL(18,2), @Amt DECIMAL(18,2), @Charges DECIMAL(18,2), @PayeeType INT,
            @Payee INT, @Bank INT
    DECLARE @Kept TABLE (DETAIL_ID INT)
    DECLARE @Payments TABLE (SUPPLIER_PAYMENT_ID INT)
    DECLARE @Pairs TABLE (ID INT, AMOUNT DECIMAL(18,2))
    SET @Id = ISNULL(@SUPPLIER_INVOICE_ID, 0)
    IF @Call_Type = 1
    BEGIN
        SET @HistId = 0
        IF EXISTS (SELECT 1 FROM SUPPLIER_INVOICE WHERE SUPPLIER_ID = @Supplier_ID AND INVOICE_NUMBER = @INVOICE_NUMBER
                   AND SUPPLIER_INVOICE_ID <> @Id)
        BEGIN
            SELECT 0 AS SUPPLIER_INVOICE_ID, 0 AS SUPPLIER_INVOICE_HISTORY_ID
            RETURN
        END
        IF @Id = 0
        BEGIN
            INSERT INTO SUPPLIER_INVOICE (SUPPLIER_ID, CREATION_USER) VALUES (@Supplier_ID, NULLIF(@userID, ''))
            SET @Id = CAST(SCOPE_IDENTITY() AS INT)
        END
        ELSE
        BEGIN
            INSERT INTO SUPPLIER_INVOICE_HISTORY (SUPPLIER_INVOICE_ID, INVOICE_NUMBER, INVOICE_DATE, VAT_RATE, NOTE, NET_AMOUNT,
                VAT_AMOUNT, GROSS_AMOUNT, REASON, CREATION_USER)
            SELECT SUPPLIER_INVOICE_ID, INVOICE_NUMBER, INVOICE_DATE, VAT_RATE, NOTE, NET_AMOUNT, VAT_AMOUNT, GROSS_AMOUNT,
                   @Reason, NULLIF(@userID, '')
            FROM SUPPLIER_INVOICE WHERE SUPPLIER_INVOICE_ID = @Id
            IF @@ROWCOUNT = 0
            BEGIN
                SELECT 0 AS SUPPLIER_INVOICE_ID, 0 AS SUPPLIER_INVOICE_HISTORY_ID
                RETURN
            END
            SET @HistId = CAST(SCOPE_IDENTITY() AS INT)
        END
        UPDATE SUPPLIER_INVOICE SET SUPPLIER_ID = @Supplier_ID, COMPANY_ID = NULLIF(NULLIF(@Company_ID, ''), '0'),
            INVOICE_NUMBER = @INVOICE_NUMBER, INVOICE_DATE = CONVERT(DATETIME, NULLIF(@INVOICE_DATE_From, ''), 103),
            VAT_RATE = @VAT_RATE, NOTE = @NOTE, NET_AMOUNT = @NET_AMOUNT, VAT_AMOUNT = @VAT_AMOUNT, GROSS_AMOUNT = @GROSS_AMOUNT,
            FIN_YEAR_ID = NULLIF(@FinYearId, ''), UPDATION_USER = NULLIF(@userID, ''), UPDATION_DATE = GETDATE()
        WHERE SUPPLIER_INVOICE_ID = @Id
        IF ISNULL(@InvAmountList, '') <> ''
        BEGIN
            IF @HistId <> 0
                INSERT INTO SUPPLIER_INVOICE_HISTORY_DETAIL (SUPPLIER_INVOICE_HISTORY_ID, SUPPLIER_INVOICE_DETAIL_ID, DESCRIPTION,
                    AMOUNT, VAT_RATE, VAT_AMOUNT)
                SELECT @HistId, SUPPLIER_INVOICE_DETAIL_ID, DESCRIPTION, AMOUNT, VAT_RATE, VAT_AMOUNT
                FROM SUPPLIER_INVOICE_DETAIL WHERE SUPPLIER_INVOICE_ID = @Id
            SET @Line = 1
            WHILE ISNULL(dbo.teltatix_fnListItem(@InvAmountList, '~', @Line), '') <> ''
            BEGIN
                SET @DetailId = CAST(ISNULL(NULLIF(dbo.teltatix_fnListItem(@SuppDetailIDList, '~', @Line), ''), '0') AS INT)
                IF NOT EXISTS (SELECT 1 FROM SUPPLIER_INVOICE_DETAIL WHERE SUPPLIER_INVOICE_DETAIL_ID = @DetailId
                               AND SUPPLIER_INVOICE_ID = @Id)
                BEGIN
                    INSERT INTO SUPPLIER_INVOICE_DETAIL (SUPPLIER_INVOICE_ID) VALUES (@Id)
                    SET @DetailId = CAST(SCOPE_IDENTITY() AS INT)
                END
                UPDATE SUPPLIER_INVOICE_DETAIL SET DESCRIPTION = dbo.teltatix_fnListItem(@DESCRIPTION, '~', @Line),
                    AMOUNT = CAST(dbo.teltatix_fnListItem(@InvAmountList, '~', @Line) AS DECIMAL(18,2)),
                    VAT_RATE = CAST(NULLIF(dbo.teltatix_fnListItem(@vatRateList, '~', @Line), '') AS DECIMAL(18,2)),
                    VAT_AMOUNT = CAST(NULLIF(dbo.teltatix_fnListItem(@vatAmtList, '~', @Line), '') AS DECIMAL(18,2))
                WHERE SUPPLIER_INVOICE_DETAIL_ID = @DetailId
                INSERT INTO @Kept (DETAIL_ID) VALUES (@DetailId)
                SET @Line = @Line + 1
            END
            DELETE FROM SUPPLIER_INVOICE_DETAIL
            WHERE SUPPLIER_INVOICE_ID = @Id AND SUPPLIER_INVOICE_DETAIL_ID NOT IN (SELECT DETAIL_ID FROM @Kept)
        END
        SELECT @Id AS SUPPLIER_INVOICE_ID, @HistId AS SUPPLIER_INVOICE_HISTORY_ID
    END
    ELSE IF @Call_Type = 13
    BEGIN
        IF ISNULL(@SuppHistID, 0) <> 0
        BEGIN
            INSERT INTO SUPPLIER_INVOICE_HISTORY_DETAIL (SUPPLIER_INVOICE_HISTORY_ID, SUPPLIER_INVOICE_DETAIL_ID, DESCRIPTION, AMOUNT)
            VALUES (@SuppHistID, NULLIF(@SuppDetailID, 0), @DESCRIPTION, @InvAmount)
            SELECT CAST(SCOPE_IDENTITY() AS INT) AS HISTORY_DETAIL_ID
            RETURN
        END
        IF NOT EXISTS (SELECT 1 FROM SUPPLIER_INVOICE WHERE SUPPLIER_INVOICE_ID = @Id) RETURN
        SET @DetailId = ISNULL(@SuppDetailID, 0)
        IF @DetailId = 0
        BEGIN
            INSERT INTO SUPPLIER_INVOICE_DETAIL (SUPPLIER_INVOICE_ID, DESCRIPTION, AMOUNT) VALUES (@Id, @DESCRIPTION, @InvAmount)
            SET @DetailId = CAST(SCOPE_IDENTITY() AS INT)
        END
        ELSE
            UPDATE SUPPLIER_INVOICE_DETAIL SET DESCRIPTION = @DESCRIPTION, AMOUNT = @InvAmount
            WHERE SUPPLIER_INVOICE_DETAIL_ID = @DetailId AND SUPPLIER_INVOICE_ID = @Id
        SELECT @DetailId AS SUPPLIER_INVOICE_DETAIL_ID
    END
    ELSE IF @Call_Type = 3
    BEGIN
        SELECT I.SUPPLIER_INVOICE_ID, I.SUPPLIER_ID, S.NAME AS SUPPLIER_NAME, I.COMPANY_ID, M.NAME AS COMPANY_NAME,
               I.INVOICE_NUMBER, CONVERT(VARCHAR(10), I.INVOICE_DATE, 103) AS INVOICE_DATE, I.VAT_RATE, I.NOTE, I.NET_AMOUNT,
               I.VAT_AMOUNT, I.GROSS_AMOUNT, I.AMOUNT_PAID, CAST(I.CANCELLED AS INT) AS CANCELLED
        FROM SUPPLIER_INVOICE I
        LEFT OUTER JOIN MST_SUPPLIERS S ON S.SUPPLIERS_ID = I.SUPPLIER_ID
        LEFT OUTER JOIN MST_COMPANY M ON M.COMPANY_ID = I.COMPANY_ID
        WHERE I.SUPPLIER_INVOICE_ID = @Id
        SELECT SUPPLIER_INVOICE_DETAIL_ID, DESCRIPTION, AMOUNT, VAT_RATE, VAT_AMOUNT
        FROM SUPPLIER_INVOICE_DETAIL WHERE SUPPLIER_INVOICE_ID = @Id ORDER BY SUPPLIER_INVOICE_DETAIL_ID
    END
    ELSE IF @Call_Type = 4
    BEGIN
        SET @AmountFrom = CAST(NULLIF(LTRIM(RTRIM(ISNULL(@Invoice_Range_from, ''))), '') AS DECIMAL(18,2))
        SET @AmountTo = CAST(NULLIF(LTRIM(RTRIM(ISNULL(@Invoice_Range_To, ''))), '') AS DECIMAL(18,2))
        SET @DateFrom = CONVERT(DATETIME, NULLIF(LTRIM(RTRIM(ISNULL(@INVOICE_DATE_From, ''))), ''), 103)
        SET @DateTo = CONVERT(DATETIME, NULLIF(LTRIM(RTRIM(ISNULL(@INVOICE_DATE_To, ''))), ''), 103)
        SELECT I.SUPPLIER_INVOICE_ID, I.SUPPLIER_ID, S.NAME AS SUPPLIER_NAME, I.COMPANY_ID, I.INVOICE_NUMBER, I.INVOICE_DATE,
               I.NET_AMOUNT, I.VAT_AMOUNT, I.GROSS_AMOUNT, I.AMOUNT_PAID, CAST(I.GROSS_AMOUNT - I.AMOUNT_PAID AS DECIMAL(18,2)) AS BALANCE,
               CASE WHEN I.AMOUNT_PAID <= 0 THEN 'Unpaid' WHEN I.AMOUNT_PAID >= I.GROSS_AMOUNT THEN 'Fully paid'
                    ELSE 'Partly paid' END AS PAYMENT_STATUS,
               CAST(I.CANCELLED AS INT) AS CANCELLED
        FROM SUPPLIER_INVOICE I LEFT OUTER JOIN MST_SUPPLIERS S ON S.SUPPLIERS_ID = I.SUPPLIER_ID
        WHERE (ISNULL(@Supplier_ID, 0) = 0 OR I.SUPPLIER_ID = @Supplier_ID)
          AND (ISNULL(@SUPPLIER_INVOICE_ID, 0) = 0 OR I.SUPPLIER_INVOICE_ID = @SUPPLIER_INVOICE_ID)
          AND (ISNULL(@Company_ID, '') IN ('', '0') OR I.COMPANY_ID = @Company_ID)
          AND (@Cancelled IS NULL OR I.CANCELLED = @Cancelled)
          AND (ISNULL(@INVOICE_NUMBER, '') = '' OR I.INVOICE_NUMBER LIKE '%' + @INVOICE_NUMBER + '%')
          AND (@AmountFrom IS NULL OR I.GROSS_AMOUNT >= @AmountFrom)
          AND (@AmountTo IS NULL OR I.GROSS_AMOUNT <= @AmountTo)
          AND (@DateFrom IS NULL OR I.INVOICE_DATE >= @DateFrom)
          AND (@DateTo IS NULL OR I.INVOICE_DATE <= @DateTo)
          AND ((ISNULL(@Fully, 0) = 0 AND ISNULL(@Partially, 0) = 0 AND ISNULL(@Unpaid, 0) = 0)
               OR (@Unpaid = 1 AND I.AMOUNT_PAID <= 0)
               OR (@Fully = 1 AND I.AMOUNT_PAID > 0 AND I.AMOUNT_PAID >= I.GROSS_AMOUNT)
               OR (@Partially = 1 AND I.AMOUNT_PAID > 0 AND I.AMOUNT_PAID < I.GROSS_AMOUNT))
        ORDER BY I.INVOICE_DATE DESC, I.SUPPLIER_INVOICE_ID DESC
    END
    ELSE IF @Call_Type = 5
        UPDATE SUPPLIER_INVOICE SET CANCELLED = 1, UPDATION_DATE = GETDATE() WHERE SUPPLIER_INVOICE_ID = @INVOICE_NUMBER
    ELSE IF @Call_Type = 12
    BEGIN
        SELECT H.SUPPLIER_INVOICE_HISTORY_ID, H.SUPPLIER_INVOICE_ID, H.INVOICE_NUMBER, CONVERT(VARCHAR(10), H.INVOICE_DATE, 103)
               AS INVOICE_DATE, H.VAT_RATE, H.NOTE, H.NET_AMOUNT, H.VAT_AMOUNT, H.GROSS_AMOUNT, H.REASON, H.CREATION_USER,
               CONVERT(VARCHAR(10), H.CREATION_DATE, 103) AS CHANGED_ON
        FROM SUPPLIER_INVOICE_HISTORY H WHERE H.SUPPLIER_INVOICE_HISTORY_ID = @SuppHistID
        SELECT HISTORY_DETAIL_ID, SUPPLIER_INVOICE_DETAIL_ID, DESCRIPTION, AMOUNT, VAT_RATE, VAT_AMOUNT
        FROM SUPPLIER_INVOICE_HISTORY_DETAIL WHERE SUPPLIER_INVOICE_HISTORY_ID = @SuppHistID ORDER BY HISTORY_DETAIL_ID
    END
    ELSE IF @Call_Type = 6
    BEGIN
        SET @AmountFrom = CAST(NULLIF(LTRIM(RTRIM(ISNULL(@Invoice_Range_from, ''))), '') AS DECIMAL(18,2))
        SET @AmountTo = CAST(NULLIF(LTRIM(RTRIM(ISNULL(@Invoice_Range_To, ''))), '') AS DECIMAL(18,2))
        SET @DateFrom = CONVERT(DATETIME, NULLIF(LTRIM(RTRIM(ISNULL(@INVOICE_DATE_From, ''))), ''), 103)
        SET @DateTo = CONVERT(DATETIME, NULLIF(LTRIM(RTRIM(ISNULL(@INVOICE_DATE_To, ''))), ''), 103)
        SELECT I.SUPPLIER_INVOICE_ID, I.SUPPLIER_ID, I.COMPANY_ID, I.INVOICE_NUMBER, I.INVOICE_DATE, I.NET_AMOUNT, I.VAT_AMOUNT, I.GROSS_AMOUNT,
               I.AMOUNT_PAID, CAST(I.GROSS_AMOUNT - I.AMOUNT_PAID AS DECIMAL(18,2)) AS BALANCE,
               CASE WHEN I.AMOUNT_PAID <= 0 THEN 'Unpaid' ELSE 'Partly paid' END AS PAYMENT_STATUS
        FROM SUPPLIER_INVOICE I
        WHERE I.SUPPLIER_ID = @Supplier_ID AND I.CANCELLED = 0 AND I.AMOUNT_PAID < I.GROSS_AMOUNT
          AND (ISNULL(@Company_ID, '') IN ('', '0') OR I.COMPANY_ID = @Company_ID)
          AND (ISNULL(@INVOICE_NUMBER, '') = '' OR I.INVOICE_NUMBER LIKE '%' + @INVOICE_NUMBER + '%')
          AND (@AmountFrom IS NULL OR I.GROSS_AMOUNT >= @AmountFrom) AND (@AmountTo IS NULL OR I.GROSS_AMOUNT <= @AmountTo)
          AND (@DateFrom IS NULL OR I.INVOICE_DATE >= @DateFrom) AND (@DateTo IS NULL OR I.INVOICE_DATE <= @DateTo)
          AND ((ISNULL(@Partially, 0) = 0 AND ISNULL(@Unpaid, 0) = 0) OR (@Unpaid = 1 AND I.AMOUNT_PAID <= 0) OR (@Partially = 1 AND I.AMOUNT_PAID > 0))
        ORDER BY I.INVOICE_DATE, I.SUPPLIER_INVOICE_ID
    END
    ELSE IF @Call_Type = 7
    BEGIN
        SET @Paid = CAST(@AmountPaid AS DECIMAL(18,2))
        IF ISNULL(@Paid, 0) <= 0 OR NOT EXISTS (SELECT 1 FROM SUPPLIER_INVOICE WHERE SUPPLIER_INVOICE_ID = @Id AND SUPPLIER_ID = @Supplier_ID
                                                AND CANCELLED = 0 AND GROSS_AMOUNT - AMOUNT_PAID >= @Paid)
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        UPDATE SUPPLIER_INVOICE SET AMOUNT_PAID = AMOUNT_PAID + @Paid WHERE SUPPLIER_INVOICE_ID = @Id
        INSERT INTO SUPPLIER_PAYMENT (SUPPLIER_INVOICE_ID, SUPPLIER_ID, COMPANY_ID, AMOUNT, BALANCE, CREATION_USER)
        SELECT SUPPLIER_INVOICE_ID, SUPPLIER_ID, COMPANY_ID, @Paid, GROSS_AMOUNT - AMOUNT_PAID, CAST(NULLIF(@userID, '') AS INT)
        FROM SUPPLIER_INVOICE WHERE SUPPLIER_INVOICE_ID = @Id
        SELECT CAST(SCOPE_IDENTITY() AS INT) AS SUCCESS
    END
    ELSE IF @Call_Type IN (8, 15)
    BEGIN
        INSERT INTO @Payments (SUPPLIER_PAYMENT_ID)
        SELECT P.SUPPLIER_PAYMENT_ID FROM SUPPLIER_PAYMENT P
        WHERE P.SUPPLIER_ID = @Supplier_ID AND (ISNULL(@Company_ID, '') IN ('', '0') OR P.COMPANY_ID = @Company_ID) AND P.AMOUNT > P.PAID_AMOUNT
        IF @Call_Type = 8
            SELECT P.SUPPLIER_PAYMENT_ID, P.SUPPLIER_INVOICE_ID, I.INVOICE_NUMBER, P.COMPANY_ID, P.AMOUNT, P.PAID_AMOUNT,
                   CAST(P.AMOUNT - P.PAID_AMOUNT AS DECIMAL(18,2)) AS AMOUNT_LEFT, CONVERT(VARCHAR(10), P.CREATION_DATE, 103) AS PAYMENT_DATE
            FROM @Payments X INNER JOIN SUPPLIER_PAYMENT P ON P.SUPPLIER_PAYMENT_ID = X.SUPPLIER_PAYMENT_ID
                 LEFT OUTER JOIN SUPPLIER_INVOICE I ON I.SUPPLIER_INVOICE_ID = P.SUPPLIER_INVOICE_ID
            ORDER BY P.SUPPLIER_PAYMENT_ID
        ELSE
            SELECT CAST(COUNT(*) AS INT) AS PAYMENTS, CAST(ISNULL(SUM(P.AMOUNT - P.PAID_AMOUNT), 0) AS DECIMAL(18,2)) AS AMOUNT_LEFT
            FROM @Payments X INNER JOIN SUPPLIER_PAYMENT P ON P.SUPPLIER_PAYMENT_ID = X.SUPPLIER_PAYMENT_ID
    END
    ELSE IF @Call_Type = 16
        SELECT B.BANK_ID, B.MASTER_ID, B.MASTER_TYPE, B.BANK_NAME, B.ACC_NAME, B.ACC_NUMBER, B.SORT_CODE, B.SWIFT_CODE, B.BIC
        FROM MST_BANK B WHERE CAST(B.BANK_ID AS NVARCHAR(20)) IN (SELECT STR_VALUE FROM FN_PARSE_ARRAY_ACCOUNTING(@Id_List, ','))
        ORDER BY B.BANK_ID
    ELSE IF @Call_Type = 17
    BEGIN
        SET @PayeeType = CASE WHEN dbo.teltatix_fnYes(@Is_ReverseCommission) = 1 THEN 3 ELSE 2 END
        SET @Amt = CAST(@Header_Amount AS DECIMAL(18,2))
        IF ISNULL(@Amt, 0) <= 0 OR (@PayeeType = 2 AND NOT EXISTS (SELECT 1 FROM MST_SUPPLIERS WHERE SUPPLIERS_ID = @Supplier_ID))
           OR (@PayeeType = 3 AND NOT EXISTS (SELECT 1 FROM CONTRACTOR WHERE CONTRACTOR_ID = @Supplier_ID))
        BEGIN
            SELECT 0 AS HEADER_ID
            RETURN
        END
        INSERT INTO PAYMENT_LINE_HEADER (PAYEE_TYPE, MASTER_ID, HEADER_AMOUNT) VALUES (@PayeeType, @Supplier_ID, @Amt)
        SELECT CAST(SCOPE_IDENTITY() AS INT) AS HEADER_ID
    END
    ELSE IF @Call_Type = 10
    BEGIN
        SET @Amt = CAST(@AmountToPay AS DECIMAL(18,2))
        SET @Charges = CAST(ISNULL(@BankCharges, 0) AS DECIMAL(18,2))
        SELECT @PayeeType = PAYEE_TYPE, @Paid = HEADER_AMOUNT FROM PAYMENT_LINE_HEADER WHERE HEADER_ID = @HeaderId AND MASTER_ID = @Supplier_ID
        SET @Bank = CASE WHEN ISNUMERIC(@BankId) = 1 THEN CAST(@BankId AS INT) ELSE 0 END
        IF @Bank = 0
            SELECT TOP 1 @Bank = BANK_ID FROM MST_INTERNAL_BANK WHERE CAST(COMPANY_ID AS NVARCHAR(20)) = @Company_ID AND PAYING = 1 AND ISACTIVE = 1
            ORDER BY IS_DEFAULT DESC, BANK_ID
        IF @PayeeType = 3 SET @Payee = (SELECT MIN(B.BANK_ID) FROM MST_BANK B WHERE B.MASTER_TYPE = 2 AND B.MASTER_ID = @Supplier_ID AND B.ACC_NUMBER = @To_AccNo)
        IF @PayeeType IS NULL OR ISNULL(@Amt, 0) <= 0 OR @Charges < 0 OR CAST(ISNULL(@NET_AMOUNT, -1) AS DECIMAL(18,2)) <> @Amt - @Charges
           OR @Amt - @Charges <= 0 OR NOT EXISTS (SELECT 1 FROM MST_COMPANY WHERE CAST(COMPANY_ID AS NVARCHAR(20)) = @Company_ID)
           OR @Amt + ISNULL((SELECT SUM(L.AMOUNT_TO_PAY) FROM PAYMENT_LINE L WHERE L.HEADER_ID = @HeaderId AND L.STATUS = 0), 0) > @Paid
        BEGIN
            SELECT 0 AS PAYMENT_LINE_ID
            RETURN
        END
        INSERT INTO PAYMENT_LINE (COMPANY_ID, PAYEE_TYPE, MASTER_ID, HEADER_ID, PAYMENT_TYPES_ID, BANK_ID, TO_BANK_NAME, TO_ACC_NUMBER, TO_ACC_NAME, SORT_CODE,
            SWIFT_CODE, AMOUNT_TO_PAY, BANK_CHARGES, NET_AMOUNT_TO_PAY, PAYING_BANK_ID, VALUE_DATE, INV_NO, CREATION_USER)
        VALUES (CAST(@Company_ID AS INT), @PayeeType, @Supplier_ID, @HeaderId, @PaymentType,
            @Payee,
            @ToBank, @To_AccNo, @To_AccName, @SortCode, @SwiftCode, @Amt, @Charges, @Amt - @Charges, NULLIF(@Bank, 0),
            CONVERT(DATETIME, CONVERT(VARCHAR(10), GETDATE(), 103), 103), '', CAST(NULLIF(@userID, '') AS INT))
        SELECT CAST(SCOPE_IDENTITY() AS INT) AS PAYMENT_LINE_ID
    END
    ELSE IF @Call_Type = 14
    BEGIN
        SELECT @PayeeType = PAYEE_TYPE, @Payee = MASTER_ID, @Paid = HEADER_AMOUNT FROM PAYMENT_LINE_HEADER WHERE HEADER_ID = @HeaderId
        INSERT INTO @Pairs (ID, AMOUNT)
        SELECT CAST(I.STR_VALUE AS INT), CAST(A.STR_VALUE AS DECIMAL(18,2))
        FROM FN_PARSE_ARRAY_ACCOUNTING(@Supp_Payment_Id_List, ',') I INNER JOIN FN_PARSE_ARRAY_ACCOUNTING(@Amount_List, ',') A ON A.STR_POS = I.STR_POS
        WHERE ISNUMERIC(I.STR_VALUE) = 1 AND ISNUMERIC(A.STR_VALUE) = 1
        IF @PayeeType IS NULL OR @PayeeType <> @Type + 1 OR NOT EXISTS (SELECT 1 FROM @Pairs) OR EXISTS (SELECT 1 FROM PAYMENT_LINE_DETAIL WHERE HEADER_ID = @HeaderId)
           OR (SELECT COUNT(*) FROM @Pairs) <> (SELECT COUNT(*) FROM FN_PARSE_ARRAY_ACCOUNTING(@Supp_Payment_Id_List, ','))
           OR (SELECT COUNT(*) FROM @Pairs) <> (SELECT COUNT(*) FROM FN_PARSE_ARRAY_ACCOUNTING(@Amount_List, ','))
           OR (SELECT SUM(AMOUNT) FROM @Pairs) <> @Paid OR EXISTS (SELECT 1 FROM @Pairs WHERE AMOUNT <= 0)
           OR (@Type = 1 AND EXISTS (SELECT 1 FROM @Pairs X LEFT OUTER JOIN SUPPLIER_PAYMENT P ON P.SUPPLIER_PAYMENT_ID = X.ID AND P.SUPPLIER_ID = @Payee
                                     WHERE P.SUPPLIER_PAYMENT_ID IS NULL OR X.AMOUNT > P.AMOUNT - P.PAID_AMOUNT))
           OR (@Type = 2 AND EXISTS (SELECT 1 FROM @Pairs X LEFT OUTER JOIN CONTRACTOR_PAYMENT P ON P.CONTRACTOR_PAYMENT_ID = X.ID AND P.CONTRACTOR_ID = @Payee
                                     WHERE P.CONTRACTOR_PAYMENT_ID IS NULL OR X.AMOUNT > P.PAYMENT_AMOUNT - P.PAID_AMOUNT))
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        INSERT INTO PAYMENT_LINE_DETAIL (HEADER_ID, REFERENCE_TYPE, REFERENCE_ID, AMOUNT) SELECT @HeaderId, @Type + 3, X.ID, X.AMOUNT FROM @Pairs X
        IF @Type = 1
            UPDATE SUPPLIER_PAYMENT SET PAID_AMOUNT = PAID_AMOUNT + (SELECT X.AMOUNT FROM @Pairs X WHERE X.ID = SUPPLIER_PAYMENT.SUPPLIER_PAYMENT_ID)
            WHERE SUPPLIER_PAYMENT_ID IN (SELECT X.ID FROM @Pairs X)
        ELSE
            UPDATE CONTRACTOR_PAYMENT SET PAID_AMOUNT = PAID_AMOUNT + (SELECT X.AMOUNT FROM @Pairs X WHERE X.ID = CONTRACTOR_PAYMENT.CONTRACTOR_PAYMENT_ID)
            WHERE CONTRACTOR_PAYMENT_ID IN (SELECT X.ID FROM @Pairs X)
        SELECT CAST(COUNT(*) AS INT) AS SUCCESS FROM @Pairs
    END
    ELSE IF @Call_Type = 11
        SELECT AMOUNT_PAID FROM SUPPLIER_INVOICE WHERE SUPPLIER_INVOICE_ID = @MasterId
    ELSE IF @Call_Type = 18
    BEGIN
        IF @Type = 2
            SELECT @Amt = PAYMENT_AMOUNT, @Paid = PAID_AMOUNT FROM CONTRACTOR_PAYMENT WHERE CONTRACTOR_PAYMENT_ID = @MasterId
        ELSE
            SELECT @Amt = AMOUNT, @Paid = PAID_AMOUNT FROM SUPPLIER_PAYMENT WHERE SUPPLIER_PAYMENT_ID = @MasterId
        SELECT CASE WHEN @Amt IS NULL THEN -1 WHEN @Paid <= 0 THEN 0 WHEN @Paid < @Amt THEN 1 ELSE 2 END AS PAYMENT_STATUS
    END
END
GO

-- @CallType:
-- 1 lists the companies (not deleted), only those incorporated on @inc_date when it is given;
-- 2 adds a company and 6 updates company @ViewId (with @flag 1 its financial and tax year dates
--   too; with 0 they stay as they are): either returns the company's COMPANY_ID, or 0 when another
--   company has the name;
-- 4 turns company @EditId active or inactive;
-- 5 returns company @ViewId with its country and currency names, dates as dd/mm/yyyy;
-- 7 returns the number of transactions (invoices and supplier invoices) recorded in company
--   @ViewId's books.
CREATE PROCEDURE icml_CompanyFormation
    @CallType NVARCHAR(10) = NULL,
    @ViewId NVARCHAR(20) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @Name NVARCHAR(200) = NULL,
    @inc_date NVARCHAR(30) = NULL,
    @inc_number NVARCHAR(50) = NULL,
    @VAT_number NVARCHAR(50) = NULL,
    @TAX_number NVARCHAR(50) = NULL,
    @Address1 NVARCHAR(200) = NULL,
    @Address2 NVARCHAR(200) = NULL,
    @city NVARCHAR(100) = NULL,
    @country_id NVARCHAR(20) = NULL,
    @postcode NVARCHAR(20) = NULL,
    @phone NVARCHAR(50) = NULL,
    @fax NVARCHAR(50) = NULL,
    @Email NVARCHAR(200) = NULL,
    @Logo NVARCHAR(500) = NULL,
    @is_display_bank_detail NVARCHAR(10) = NULL,
    @UserId NVARCHAR(20) = NULL,
    @Currency_id NVARCHAR(20) = NULL,
    @FY_Start_date NVARCHAR(30) = NULL,
    @FY_End_date NVARCHAR(30) = NULL,
    @TY_Start_date NVARCHAR(30) = NULL,
    @TY_End_date NVARCHAR(30) = NULL,
    @flag INT = 1
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @IncDate DATETIME
    SET @Id = CASE WHEN @CallType = '6' THEN CAST(ISNULL(NULLIF(@ViewId, ''), '0') AS INT) ELSE 0 END
    SET @IncDate = CONVERT(DATETIME, NULLIF(LTRIM(RTRIM(ISNULL(@inc_date, ''))), ''), 103)
    IF @CallType = '1'
        SELECT M.COMPANY_ID, M.NAME, CONVERT(VARCHAR(10), M.INC_DATE, 103) AS INC_DATE, M.INC_NUMBER, M.VAT_NUMBER, M.CITY,
               M.PHONE, M.EMAIL, CAST(M.STATUS AS INT) AS RDSTATUS
        FROM MST_COMPANY M
        WHERE M.ISDELETED = 0 AND (@IncDate IS NULL OR M.INC_DATE = @IncDate)
        ORDER BY M.NAME
    ELSE IF @CallType = '2' OR @CallType = '6'
    BEGIN
        IF EXISTS (SELECT 1 FROM MST_COMPANY WHERE NAME = @Name AND COMPANY_ID <> @Id AND ISDELETED = 0)
        BEGIN
            SELECT 0 AS COMPANY_ID
            RETURN
        END
        IF @CallType = '2'
        BEGIN
            INSERT INTO MST_COMPANY (NAME, CREATION_USER) VALUES (@Name, NULLIF(@UserId, ''))
            SET @Id = CAST(SCOPE_IDENTITY() AS INT)
        END
        UPDATE MST_COMPANY SET NAME = @Name, INC_DATE = @IncDate, INC_NUMBER = @inc_number, VAT_NUMBER = @VAT_number,
            TAX_NUMBER = @TAX_number, ADDRESS1 = @Address1, ADDRESS2 = @Address2, CITY = @city,
            COUNTRY_ID = NULLIF(@country_id, ''), POSTCODE = @postcode, PHONE = @phone, FAX = @fax, EMAIL = @Email,
            LOGO = @Logo, IS_DISPLAY_BANK_DETAILS = ISNULL(NULLIF(@is_display_bank_detail, ''), '0'),
            CURRENCY_ID = NULLIF(@Currency_id, ''), UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
        WHERE COMPANY_ID = @Id
        IF @@ROWCOUNT = 0
        BEGIN
            SELECT 0 AS COMPANY_ID
            RETURN
        END
        IF @CallType = '2' OR @flag = 1
            UPDATE MST_COMPANY SET FY_START_DATE = CONVERT(DATETIME, NULLIF(@FY_Start_date, ''), 103),
                FY_END_DATE = CONVERT(DATETIME, NULLIF(@FY_End_date, ''), 103),
                TY_START_DATE = CONVERT(DATETIME, NULLIF(@TY_Start_date, ''), 103),
                TY_END_DATE = CONVERT(DATETIME, NULLIF(@TY_End_date, ''), 103)
            WHERE COMPANY_ID = @Id
        SELECT @Id AS COMPANY_ID
    END
    ELSE IF @CallType = '4'
        UPDATE MST_COMPANY SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END, UPDATION_DATE = GETDATE()
        WHERE COMPANY_ID = @EditId
    ELSE IF @CallType = '5'
        SELECT M.COMPANY_ID, M.NAME, CONVERT(VARCHAR(10), M.INC_DATE, 103) AS INC_DATE, M.INC_NUMBER, M.VAT_NUMBER,
               M.TAX_NUMBER, M.ADDRESS1, M.ADDRESS2, M.CITY, M.COUNTRY_ID, K.NAME AS COUNTRY_NAME, M.POSTCODE, M.PHONE, M.FAX,
               M.EMAIL, M.LOGO, CAST(M.IS_DISPLAY_BANK_DETAILS AS INT) AS IS_DISPLAY_BANK_DETAILS, M.CURRENCY_ID,
               U.NAME AS CURRENCY_NAME, CONVERT(VARCHAR(10), M.FY_START_DATE, 103) AS FY_START_DATE,
               CONVERT(VARCHAR(10), M.FY_END_DATE, 103) AS FY_END_DATE, CONVERT(VARCHAR(10), M.TY_START_DATE, 103) AS TY_START_DATE,
               CONVERT(VARCHAR(10), M.TY_END_DATE, 103) AS TY_END_DATE, CAST(M.STATUS AS INT) AS RDSTATUS
        FROM MST_COMPANY M
        LEFT OUTER JOIN MST_COUNTRY K ON K.COUNTRY_ID = M.COUNTRY_ID
        LEFT OUTER JOIN MST_CURRENCY U ON U.CURRENCY_ID = M.CURRENCY_ID
        WHERE M.COMPANY_ID = @ViewId
    ELSE IF @CallType = '7'
        SELECT CAST((SELECT COUNT(*) FROM INVOICE WHERE COMPANY_ID = @ViewId)
                  + (SELECT COUNT(*) FROM SUPPLIER_INVOICE WHERE COMPANY_ID = @ViewId) AS INT) AS TRANSACTIONS
END
GO

-- @CallType:
-- 1 saves invoicing company @INVCompany_Id (when @ISEDIT is '1'; otherwise adds one) of company
--   @Company_Id, showing the bank accounts listed in @BankId (ids separated by ','), and returns its
--   INVOICING_COMPANY_ID_PK, or 0 when another invoicing company has the name;
-- 2 lists the bank accounts company @Company_Id receives into or pays from;
-- 3 with @InvCompID returns invoicing company @InvCompID with the number of invoices raised under
--   it (TRANSACTIONS); without, lists the invoicing companies, only those incorporated on @inc_date
--   when it is given;
-- 4 turns invoicing company @InvCompID active or inactive.
CREATE PROCEDURE icml_Invoicing_CompanyFormation
    @CallType NVARCHAR(10) = NULL,
    @Company_Id INT = NULL,
    @INVCompany_Id INT = 0,
    @InvCompID NVARCHAR(20) = NULL,
    @ISEDIT NVARCHAR(10) = NULL,
    @Name NVARCHAR(200) = NULL,
    @inc_date NVARCHAR(30) = NULL,
    @inc_number NVARCHAR(50) = NULL,
    @Address1 NVARCHAR(200) = NULL,
    @Address2 NVARCHAR(200) = NULL,
    @city NVARCHAR(100) = NULL,
    @country_id NVARCHAR(20) = NULL,
    @postcode NVARCHAR(20) = NULL,
    @phone NVARCHAR(50) = NULL,
    @fax NVARCHAR(50) = NULL,
    @Email NVARCHAR(200) = NULL,
    @UserId NVARCHAR(20) = NULL,
    @BankId NVARCHAR(2000) = NULL,
    @Logo NVARCHAR(500) = NULL,
    @VAT_number NVARCHAR(50) = NULL,
    @TAX_number NVARCHAR(50) = NULL,
    @Currency_id NVARCHAR(20) = NULL,
    @REVENEWGID NVARCHAR(20) = NULL,
    @REVENEWLID NVARCHAR(20) = NULL,
    @REVENEWMAPNO NVARCHAR(50) = NULL,
    @VATGID NVARCHAR(20) = NULL,
    @VATLID NVARCHAR(20) = NULL,
    @VATMAPNO NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @IncDate DATETIME, @Item INT, @Bank NVARCHAR(20)
    SET @IncDate = CONVERT(DATETIME, NULLIF(LTRIM(RTRIM(ISNULL(@inc_date, ''))), ''), 103)
    IF @CallType = '1'
    BEGIN
        SET @Id = CASE WHEN @ISEDIT = '1' THEN ISNULL(@INVCompany_Id, 0) ELSE 0 END
        IF EXISTS (SELECT 1 FROM MST_INVOICING_COMPANY WHERE NAME = @Name AND INVOICING_COMPANY_ID_PK <> @Id)
        BEGIN
            SELECT 0 AS INVOICING_COMPANY_ID_PK
            RETURN
        END
        IF @Id = 0
        BEGIN
            INSERT INTO MST_INVOICING_COMPANY (NAME, CREATION_USER) VALUES (@Name, NULLIF(@UserId, ''))
            SET @Id = CAST(SCOPE_IDENTITY() AS INT)
        END
        UPDATE MST_INVOICING_COMPANY SET COMPANY_ID = @Company_Id, NAME = @Name, INC_DATE = @IncDate, INC_NUMBER = @inc_number,
            VAT_NUMBER = @VAT_number, TAX_NUMBER = @TAX_number, ADDRESS1 = @Address1, ADDRESS2 = @Address2, CITY = @city,
            COUNTRY_ID = NULLIF(@country_id, ''), POSTCODE = @postcode, PHONE = @phone, FAX = @fax, EMAIL = @Email,
            LOGO = @Logo, CURRENCY_ID = NULLIF(@Currency_id, ''), REVENUE_GROUP_ID = NULLIF(@REVENEWGID, ''),
            REVENUE_LEDGER_ID = NULLIF(@REVENEWLID, ''), REVENUE_MAPPING_NO = @REVENEWMAPNO, VAT_GROUP_ID = NULLIF(@VATGID, ''),
            VAT_LEDGER_ID = NULLIF(@VATLID, ''), VAT_MAPPING_NO = @VATMAPNO, UPDATION_USER = NULLIF(@UserId, ''),
            UPDATION_DATE = GETDATE()
        WHERE INVOICING_COMPANY_ID_PK = @Id
        IF @@ROWCOUNT = 0
        BEGIN
            SELECT 0 AS INVOICING_COMPANY_ID_PK
            RETURN
        END
        DELETE FROM MST_INVOICING_COMPANY_BANK WHERE INVOICING_COMPANY_ID = @Id
        SET @Item = 1
        SET @Bank = dbo.teltatix_fnListItem(@BankId, ',', @Item)
        WHILE @Bank IS NOT NULL
        BEGIN
            IF @Bank <> '' INSERT INTO MST_INVOICING_COMPANY_BANK (INVOICING_COMPANY_ID, BANK_ID) VALUES (@Id, @Bank)
            SET @Item = @Item + 1
            SET @Bank = dbo.teltatix_fnListItem(@BankId, ',', @Item)
        END
        SELECT @Id AS INVOICING_COMPANY_ID_PK
    END
    ELSE IF @CallType = '2'
        SELECT F.FINANCIAL_INFO_ID, F.BANK_ID, B.BANK_NAME, B.ACC_NUMBER, CAST(F.RECEIVING AS INT) AS RECEIVING,
               CAST(F.PAYING AS INT) AS PAYING
        FROM COMPANY_FINANCIAL_INFO F INNER JOIN MST_BANK B ON B.BANK_ID = F.BANK_ID
        WHERE F.COMPANY_ID = @Company_Id
        ORDER BY B.BANK_NAME
    ELSE IF @CallType = '3' AND ISNULL(@InvCompID, '') <> ''
        SELECT V.INVOICING_COMPANY_ID_PK, V.NAME,
               CAST((SELECT COUNT(*) FROM INVOICE I WHERE I.INV_COMPANY_ID = V.INVOICING_COMPANY_ID_PK) AS INT) AS TRANSACTIONS
        FROM MST_INVOICING_COMPANY V WHERE V.INVOICING_COMPANY_ID_PK = @InvCompID
    ELSE IF @CallType = '3'
        SELECT V.INVOICING_COMPANY_ID_PK, V.NAME, V.COMPANY_ID, M.NAME AS COMPANY_NAME,
               CONVERT(VARCHAR(10), V.INC_DATE, 103) AS INC_DATE, V.INC_NUMBER, V.VAT_NUMBER, V.CITY, V.PHONE, V.EMAIL,
               CAST(V.STATUS AS INT) AS RDSTATUS
        FROM MST_INVOICING_COMPANY V LEFT OUTER JOIN MST_COMPANY M ON M.COMPANY_ID = V.COMPANY_ID
        WHERE (@IncDate IS NULL OR V.INC_DATE = @IncDate)
        ORDER BY V.NAME
    ELSE IF @CallType = '4'
        UPDATE MST_INVOICING_COMPANY SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END, UPDATION_DATE = GETDATE()
        WHERE INVOICING_COMPANY_ID_PK = @InvCompID
END
GO
