-- Setup masters: payment types, contract rules and rule units, occupations, note subjects,
-- deductions, banking systems and their APIs, countries, currencies, VAT rules, narration lines,
-- starter packs, expense types, bank charges and uploaded contractor documents.
-- Every master has STATUS (1 active, 0 inactive); lists return it as RDSTATUS (INT), and a status
-- filter of '' or NULL lists both. An id of '', '0' or NULL in a save adds a row, any other id
-- updates that row. A save returns 0 when another row of the master already has the name.

CREATE TABLE MST_PAYMENT_TYPES (
    PAYMENT_TYPES_ID INT IDENTITY(1,1) PRIMARY KEY,
    NAME NVARCHAR(100) NOT NULL,
    SHORT_NAME NVARCHAR(50) NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    ISDELETED BIT NOT NULL DEFAULT 0,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

-- The bank payment files pick their lines by these ids (PaymentFiles.CreatePaymentFiles).
INSERT INTO MST_PAYMENT_TYPES (NAME, SHORT_NAME) VALUES ('BACS', 'BACS')
INSERT INTO MST_PAYMENT_TYPES (NAME, SHORT_NAME) VALUES ('CHAPS', 'CHAPS')
INSERT INTO MST_PAYMENT_TYPES (NAME, SHORT_NAME) VALUES ('International', 'INTL')
INSERT INTO MST_PAYMENT_TYPES (NAME, SHORT_NAME) VALUES ('Cheque', 'CHQ')
GO

-- Payment types with their bank details: UK_NONUK 1 for UK banks, VALUE_DATE the days to value.
CREATE TABLE MST_PAYMENTTYPE (
    PAYMENT_TYPE_ID INT IDENTITY(1,1) PRIMARY KEY,
    PAYMENT_TYPES NVARCHAR(100) NOT NULL,
    SHORT_NAME NVARCHAR(50) NULL,
    UK_NONUK INT NULL,
    VALUE_DATE INT NULL,
    DEFAULT_BANK_CHARGE DECIMAL(18,2) NULL,
    MAX_BANK_CHARGE DECIMAL(18,2) NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

CREATE TABLE MST_CONTRACT_RULE_UNIT (
    CONTRACT_RULE_UNIT_ID INT IDENTITY(1,1) PRIMARY KEY,
    NAME NVARCHAR(100) NOT NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

CREATE TABLE MST_CONTRACT_RULES (
    CONTRACT_RULES_ID INT IDENTITY(1,1) PRIMARY KEY,
    NAME NVARCHAR(100) NOT NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

CREATE TABLE MST_OCCUPATION (
    OCCUPATION_ID INT IDENTITY(1,1) PRIMARY KEY,
    NAME NVARCHAR(100) NOT NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

CREATE TABLE MST_NOTES_SUBJECT (
    NOTES_SUBJECT_ID INT IDENTITY(1,1) PRIMARY KEY,
    NOTES_SUBJECT_NAME NVARCHAR(100) NOT NULL,
    NOTES_SUBJECT_STATUS BIT NOT NULL DEFAULT 1,
    NOTES_SUBJECT_ISDELETED BIT NOT NULL DEFAULT 0,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

-- DEDUCTION_TYPE and DEDUCTIONS_ON are the codes the deduction page offers (amount or percentage,
-- and what the percentage is taken on).
CREATE TABLE MST_DEDUCTIONS (
    DEDUCTIONS_ID INT IDENTITY(1,1) PRIMARY KEY,
    NAME NVARCHAR(100) NOT NULL,
    DEDUCTION_TYPE INT NULL,
    DEDUCTION_VALUE DECIMAL(18,2) NULL,
    DEDUCTIONS_ON INT NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

-- Deduction 1 is CIS, the tax taken under the Construction Industry Scheme (CIS_Deduction).
INSERT INTO MST_DEDUCTIONS (NAME) VALUES ('CIS')
GO

CREATE TABLE MST_BANKING_MASTER (
    BANK_MASTER_ID INT IDENTITY(1,1) PRIMARY KEY,
    NAME NVARCHAR(100) NOT NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- The APIs of a banking system, each for one payment type (MST_PAYMENTTYPE).
CREATE TABLE MST_BANKING_API (
    API_ID INT IDENTITY(1,1) PRIMARY KEY,
    BANK_MASTER_ID INT NOT NULL,
    NAME NVARCHAR(100) NOT NULL,
    MST_PAYMENTTYPE_ID INT NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

CREATE TABLE MST_COUNTRY (
    COUNTRY_ID INT IDENTITY(1,1) PRIMARY KEY,
    NAME NVARCHAR(100) NOT NULL,
    NATIONALITY NVARCHAR(100) NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    ISDELETED BIT NOT NULL DEFAULT 0,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

CREATE TABLE MST_CURRENCY (
    CURRENCY_ID INT IDENTITY(1,1) PRIMARY KEY,
    COUNTRY_ID INT NULL,
    NAME NVARCHAR(100) NOT NULL,
    CODE NVARCHAR(10) NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

-- A VAT rule: VAT_AMOUNT is its rate in per cent.
CREATE TABLE MST_VAT_RATE (
    VAT_RATE_ID INT IDENTITY(1,1) PRIMARY KEY,
    NAME NVARCHAR(100) NOT NULL,
    VAT_AMOUNT DECIMAL(18,2) NULL,
    CODE NVARCHAR(10) NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

CREATE TABLE MST_NARRATION_LINE (
    NARRATION_ID INT IDENTITY(1,1) PRIMARY KEY,
    NARRATION NVARCHAR(200) NOT NULL,
    DESCRIPTION NVARCHAR(1000) NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- A starter-pack item: TYPE 1 a document, whose DOCUMENT_NAME is the address of its page; TYPE 2 an
-- e-mail. BODY may hold the tokens of MST_STARTERPACK_TOKEN.
CREATE TABLE MST_STARTERPACK (
    STARTER_PACK_ID INT IDENTITY(1,1) PRIMARY KEY,
    DOCUMENT_NAME NVARCHAR(200) NOT NULL,
    DESCRIPTION NVARCHAR(500) NULL,
    BODY NVARCHAR(MAX) NULL,
    TYPE INT NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- The tokens a starter-pack body may hold; teltatix_spStarter_Pack call type 6 fills them in.
CREATE TABLE MST_STARTERPACK_TOKEN (
    TOKEN_ID INT IDENTITY(1,1) PRIMARY KEY,
    TOKEN NVARCHAR(50) NOT NULL,
    DESCRIPTION NVARCHAR(200) NULL
)
GO

INSERT INTO MST_STARTERPACK_TOKEN (TOKEN, DESCRIPTION) VALUES ('[TITLE]', 'Title')
INSERT INTO MST_STARTERPACK_TOKEN (TOKEN, DESCRIPTION) VALUES ('[FIRST_NAME]', 'First name')
INSERT INTO MST_STARTERPACK_TOKEN (TOKEN, DESCRIPTION) VALUES ('[LAST_NAME]', 'Last name')
INSERT INTO MST_STARTERPACK_TOKEN (TOKEN, DESCRIPTION) VALUES ('[LOGIN_ID]', 'Login id')
INSERT INTO MST_STARTERPACK_TOKEN (TOKEN, DESCRIPTION) VALUES ('[EMAIL]', 'E-mail address')
INSERT INTO MST_STARTERPACK_TOKEN (TOKEN, DESCRIPTION) VALUES ('[DATE]', 'Today''s date')
GO

-- GROUP_ID and LEDGER_ID are the chart-of-accounts group and ledger (AC_COA) of the expense type.
CREATE TABLE MST_EXPENSE_TYPES (
    EXPENSE_TYPES_ID INT IDENTITY(1,1) PRIMARY KEY,
    NAME NVARCHAR(100) NOT NULL,
    SHORT_NAME NVARCHAR(50) NULL,
    GROUP_ID INT NULL,
    LEDGER_ID INT NULL,
    COA_MAPPING_NO NVARCHAR(50) NULL,
    STATUS BIT NOT NULL DEFAULT 1,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL,
    UPDATION_DATE DATETIME NULL
)
GO

-- A bank charge by payment type (TYPE): VALUE the bank's charge, MAX_VALUE its ceiling,
-- TO_BE_CHARGE what is passed on.
CREATE TABLE MST_BANK_CHARGES (
    BANK_CHARGES_ID INT IDENTITY(1,1) PRIMARY KEY,
    TYPE NVARCHAR(50) NOT NULL,
    DESCRIPTION NVARCHAR(200) NULL,
    VALUE DECIMAL(18,2) NULL,
    MAX_VALUE DECIMAL(18,2) NULL,
    TO_BE_CHARGE DECIMAL(18,2) NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- A file uploaded for a contractor: FILE_NAME as uploaded, FILE_NAME_WITH_ID as stored under
-- FILE_PATH; IS_MAS_DOC 1 for a master document.
CREATE TABLE CONTRACTOR_UPLOADED_DOCUMENT (
    DOCUMENT_ID INT IDENTITY(1,1) PRIMARY KEY,
    CONTRACTOR_ID INT NULL,
    FILE_NAME NVARCHAR(200) NOT NULL,
    DESCRIPTION NVARCHAR(500) NULL,
    FILE_NAME_WITH_ID NVARCHAR(250) NULL,
    FILE_PATH NVARCHAR(500) NULL,
    IS_MAS_DOC BIT NOT NULL DEFAULT 0,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- @CallType: 3 lists the payment types whose name or short name holds @SearchValue, of status
-- @Status; 2 saves payment type @EditId (Success 1, or 0 when the name is taken); 4 turns payment
-- type @EditId active or inactive.
CREATE PROCEDURE teltatix_spGetPaymentTypes
    @CallType NVARCHAR(10) = NULL,
    @SearchValue NVARCHAR(100) = NULL,
    @Status NVARCHAR(10) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @Name NVARCHAR(100) = NULL,
    @ShortName NVARCHAR(50) = NULL,
    @UserId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT
    SET @Id = CAST(ISNULL(NULLIF(@EditId, ''), '0') AS INT)
    IF @CallType = '3'
        SELECT PAYMENT_TYPES_ID, NAME, SHORT_NAME, CAST(STATUS AS INT) AS RDSTATUS
        FROM MST_PAYMENT_TYPES
        WHERE ISDELETED = 0
          AND (NAME LIKE '%' + ISNULL(@SearchValue, '') + '%' OR SHORT_NAME LIKE '%' + ISNULL(@SearchValue, '') + '%')
          AND (ISNULL(@Status, '') = '' OR STATUS = @Status)
        ORDER BY NAME
    ELSE IF @CallType = '2'
    BEGIN
        IF EXISTS (SELECT 1 FROM MST_PAYMENT_TYPES WHERE NAME = @Name AND PAYMENT_TYPES_ID <> @Id AND ISDELETED = 0)
            SELECT 0 AS Success
        ELSE IF @Id = 0
        BEGIN
            INSERT INTO MST_PAYMENT_TYPES (NAME, SHORT_NAME, CREATION_USER) VALUES (@Name, @ShortName, NULLIF(@UserId, ''))
            SELECT 1 AS Success
        END
        ELSE
        BEGIN
            UPDATE MST_PAYMENT_TYPES SET NAME = @Name, SHORT_NAME = @ShortName, UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
            WHERE PAYMENT_TYPES_ID = @Id
            SELECT CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS Success
        END
    END
    ELSE IF @CallType = '4'
        UPDATE MST_PAYMENT_TYPES SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END,
            UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
        WHERE PAYMENT_TYPES_ID = @Id
END
GO

-- @CallType: 1 returns payment type @EditId; 3 lists the payment types whose name or short name
-- holds @SearchValue, of status @Status; 2 saves payment type @EditId and returns its id, or 0
-- when the name is taken; 4 turns payment type @EditId active or inactive.
CREATE PROCEDURE teltatix_spPaymentTypes
    @CallType NVARCHAR(10) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @SearchValue NVARCHAR(100) = NULL,
    @Status NVARCHAR(10) = NULL,
    @Payment_Types NVARCHAR(100) = NULL,
    @ShortName NVARCHAR(50) = NULL,
    @uk_nonuk INT = NULL,
    @Value_Date INT = NULL,
    @Default_Bank_Charge DECIMAL(18,2) = NULL,
    @Max_Bank_Charge DECIMAL(18,2) = NULL,
    @UserId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT
    SET @Id = CAST(ISNULL(NULLIF(@EditId, ''), '0') AS INT)
    IF @CallType = '1' OR @CallType = '3'
        SELECT PAYMENT_TYPE_ID, PAYMENT_TYPES, SHORT_NAME, UK_NONUK, VALUE_DATE, DEFAULT_BANK_CHARGE, MAX_BANK_CHARGE,
               CAST(STATUS AS INT) AS RDSTATUS
        FROM MST_PAYMENTTYPE
        WHERE (@CallType = '3' OR PAYMENT_TYPE_ID = @Id)
          AND (PAYMENT_TYPES LIKE '%' + ISNULL(@SearchValue, '') + '%' OR SHORT_NAME LIKE '%' + ISNULL(@SearchValue, '') + '%')
          AND (ISNULL(@Status, '') = '' OR STATUS = @Status)
        ORDER BY PAYMENT_TYPES
    ELSE IF @CallType = '2'
    BEGIN
        IF EXISTS (SELECT 1 FROM MST_PAYMENTTYPE WHERE PAYMENT_TYPES = @Payment_Types AND PAYMENT_TYPE_ID <> @Id)
            SELECT 0 AS SUCCESS
        ELSE IF @Id = 0
        BEGIN
            INSERT INTO MST_PAYMENTTYPE (PAYMENT_TYPES, SHORT_NAME, UK_NONUK, VALUE_DATE, DEFAULT_BANK_CHARGE, MAX_BANK_CHARGE, CREATION_USER)
            VALUES (@Payment_Types, @ShortName, @uk_nonuk, @Value_Date, @Default_Bank_Charge, @Max_Bank_Charge, NULLIF(@UserId, ''))
            SELECT CAST(SCOPE_IDENTITY() AS INT) AS SUCCESS
        END
        ELSE
        BEGIN
            UPDATE MST_PAYMENTTYPE SET PAYMENT_TYPES = @Payment_Types, SHORT_NAME = @ShortName, UK_NONUK = @uk_nonuk,
                VALUE_DATE = @Value_Date, DEFAULT_BANK_CHARGE = @Default_Bank_Charge, MAX_BANK_CHARGE = @Max_Bank_Charge,
                UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
            WHERE PAYMENT_TYPE_ID = @Id
            SELECT CASE WHEN @@ROWCOUNT > 0 THEN @Id ELSE 0 END AS SUCCESS
        END
    END
    ELSE IF @CallType = '4'
        UPDATE MST_PAYMENTTYPE SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END,
            UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
        WHERE PAYMENT_TYPE_ID = @Id
END
GO

-- @CallType: 1 lists the contract rule units whose name holds @SearchValue, of status @Status;
-- 2 saves unit @EditId (SUCCESS 1, or 0 when the name is taken); 4 turns unit @EditId active or
-- inactive.
CREATE PROCEDURE teltatix_spContractorRulesUnit
    @CallType NVARCHAR(10) = NULL,
    @SearchValue NVARCHAR(100) = NULL,
    @Status NVARCHAR(10) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @Name NVARCHAR(100) = NULL,
    @UserId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT
    SET @Id = CAST(ISNULL(NULLIF(@EditId, ''), '0') AS INT)
    IF @CallType = '1'
        SELECT CONTRACT_RULE_UNIT_ID, NAME, CAST(STATUS AS INT) AS RDSTATUS
        FROM MST_CONTRACT_RULE_UNIT
        WHERE NAME LIKE '%' + ISNULL(@SearchValue, '') + '%' AND (ISNULL(@Status, '') = '' OR STATUS = @Status)
        ORDER BY NAME
    ELSE IF @CallType = '2'
    BEGIN
        IF EXISTS (SELECT 1 FROM MST_CONTRACT_RULE_UNIT WHERE NAME = @Name AND CONTRACT_RULE_UNIT_ID <> @Id)
            SELECT 0 AS SUCCESS
        ELSE IF @Id = 0
        BEGIN
            INSERT INTO MST_CONTRACT_RULE_UNIT (NAME, CREATION_USER) VALUES (@Name, NULLIF(@UserId, ''))
            SELECT 1 AS SUCCESS
        END
        ELSE
        BEGIN
            UPDATE MST_CONTRACT_RULE_UNIT SET NAME = @Name, UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
            WHERE CONTRACT_RULE_UNIT_ID = @Id
            SELECT CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS SUCCESS
        END
    END
    ELSE IF @CallType = '4'
        UPDATE MST_CONTRACT_RULE_UNIT SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END,
            UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
        WHERE CONTRACT_RULE_UNIT_ID = @Id
END
GO

-- @CallType: 1 lists the occupations whose name holds @SearchValue, of status @Status1 (the
-- occupation list of MasterPopulate sends neither and gets all); 2 saves occupation @EditId
-- (Success 1, or 0 when the name is taken); 3 turns occupation @EditId active or inactive.
CREATE PROCEDURE teltatix_spOccupation
    @CallType NVARCHAR(10) = NULL,
    @SearchValue NVARCHAR(100) = NULL,
    @Status1 NVARCHAR(10) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @Name NVARCHAR(100) = NULL,
    @UserId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT
    SET @Id = CAST(ISNULL(NULLIF(@EditId, ''), '0') AS INT)
    IF @CallType = '1'
        SELECT OCCUPATION_ID, NAME, CAST(STATUS AS INT) AS RDSTATUS
        FROM MST_OCCUPATION
        WHERE NAME LIKE '%' + ISNULL(@SearchValue, '') + '%' AND (ISNULL(@Status1, '') = '' OR STATUS = @Status1)
        ORDER BY NAME
    ELSE IF @CallType = '2'
    BEGIN
        IF EXISTS (SELECT 1 FROM MST_OCCUPATION WHERE NAME = @Name AND OCCUPATION_ID <> @Id)
            SELECT 0 AS Success
        ELSE IF @Id = 0
        BEGIN
            INSERT INTO MST_OCCUPATION (NAME, CREATION_USER) VALUES (@Name, NULLIF(@UserId, ''))
            SELECT 1 AS Success
        END
        ELSE
        BEGIN
            UPDATE MST_OCCUPATION SET NAME = @Name, UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
            WHERE OCCUPATION_ID = @Id
            SELECT CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS Success
        END
    END
    ELSE IF @CallType = '3'
        UPDATE MST_OCCUPATION SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END,
            UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
        WHERE OCCUPATION_ID = @Id
END
GO

-- @CallType: 1 lists the note subjects whose name holds @SearchValue, of status @Stauts1 (so
-- spelt by its caller); 2 saves subject @EditId (Success 1, or 0 when the name is taken); 3 turns
-- subject @EditId active or inactive.
CREATE PROCEDURE teltatix_spNotesSubject
    @CallType NVARCHAR(10) = NULL,
    @SearchValue NVARCHAR(100) = NULL,
    @Stauts1 NVARCHAR(10) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @Name NVARCHAR(100) = NULL,
    @UserId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT
    SET @Id = CAST(ISNULL(NULLIF(@EditId, ''), '0') AS INT)
    IF @CallType = '1'
        SELECT NOTES_SUBJECT_ID, NOTES_SUBJECT_NAME, CAST(NOTES_SUBJECT_STATUS AS INT) AS RDSTATUS
        FROM MST_NOTES_SUBJECT
        WHERE NOTES_SUBJECT_ISDELETED = 0 AND NOTES_SUBJECT_NAME LIKE '%' + ISNULL(@SearchValue, '') + '%'
          AND (ISNULL(@Stauts1, '') = '' OR NOTES_SUBJECT_STATUS = @Stauts1)
        ORDER BY NOTES_SUBJECT_NAME
    ELSE IF @CallType = '2'
    BEGIN
        IF EXISTS (SELECT 1 FROM MST_NOTES_SUBJECT WHERE NOTES_SUBJECT_NAME = @Name AND NOTES_SUBJECT_ID <> @Id AND NOTES_SUBJECT_ISDELETED = 0)
            SELECT 0 AS Success
        ELSE IF @Id = 0
        BEGIN
            INSERT INTO MST_NOTES_SUBJECT (NOTES_SUBJECT_NAME, CREATION_USER) VALUES (@Name, NULLIF(@UserId, ''))
            SELECT 1 AS Success
        END
        ELSE
        BEGIN
            UPDATE MST_NOTES_SUBJECT SET NOTES_SUBJECT_NAME = @Name, UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
            WHERE NOTES_SUBJECT_ID = @Id
            SELECT CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS Success
        END
    END
    ELSE IF @CallType = '3'
        UPDATE MST_NOTES_SUBJECT SET NOTES_SUBJECT_STATUS = CASE WHEN NOTES_SUBJECT_STATUS = 1 THEN 0 ELSE 1 END,
            UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
        WHERE NOTES_SUBJECT_ID = @Id
END
GO

-- @CallType: 1 lists the deductions whose name holds @SearchValue, of status @Status1; 2 saves
-- deduction @EditId (SUCCESS 1, or 0 when the name is taken; a type, value or basis that is not a
-- number raises an error); 3 turns deduction @EditId active or inactive; 4 returns deduction
-- @EditId.
CREATE PROCEDURE teltatix_spDeductionDetail
    @CallType NVARCHAR(10) = NULL,
    @SearchValue NVARCHAR(100) = NULL,
    @Status1 NVARCHAR(10) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @Name NVARCHAR(100) = NULL,
    @DeductionType NVARCHAR(20) = NULL,
    @DeductionValue NVARCHAR(30) = NULL,
    @DeductionOn NVARCHAR(20) = NULL,
    @UserId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @Type INT, @Value DECIMAL(18,2), @On INT
    SET @Id = CAST(ISNULL(NULLIF(@EditId, ''), '0') AS INT)
    IF @CallType = '1'
        SELECT DEDUCTIONS_ID, NAME, DEDUCTION_TYPE, DEDUCTION_VALUE, DEDUCTIONS_ON, CAST(STATUS AS INT) AS RDSTATUS
        FROM MST_DEDUCTIONS
        WHERE NAME LIKE '%' + ISNULL(@SearchValue, '') + '%' AND (ISNULL(@Status1, '') = '' OR STATUS = @Status1)
        ORDER BY NAME
    ELSE IF @CallType = '2'
    BEGIN
        SET @Type = CAST(NULLIF(@DeductionType, '') AS INT)
        SET @Value = CAST(NULLIF(@DeductionValue, '') AS DECIMAL(18,2))
        SET @On = CAST(NULLIF(@DeductionOn, '') AS INT)
        IF EXISTS (SELECT 1 FROM MST_DEDUCTIONS WHERE NAME = @Name AND DEDUCTIONS_ID <> @Id)
            SELECT 0 AS SUCCESS
        ELSE IF @Id = 0
        BEGIN
            INSERT INTO MST_DEDUCTIONS (NAME, DEDUCTION_TYPE, DEDUCTION_VALUE, DEDUCTIONS_ON, CREATION_USER)
            VALUES (@Name, @Type, @Value, @On, NULLIF(@UserId, ''))
            SELECT 1 AS SUCCESS
        END
        ELSE
        BEGIN
            UPDATE MST_DEDUCTIONS SET NAME = @Name, DEDUCTION_TYPE = @Type, DEDUCTION_VALUE = @Value, DEDUCTIONS_ON = @On,
                UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
            WHERE DEDUCTIONS_ID = @Id
            SELECT CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS SUCCESS
        END
    END
    ELSE IF @CallType = '3'
        UPDATE MST_DEDUCTIONS SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END,
            UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
        WHERE DEDUCTIONS_ID = @Id
    ELSE IF @CallType = '4'
        SELECT DEDUCTIONS_ID, NAME, DEDUCTION_TYPE, DEDUCTION_VALUE, DEDUCTIONS_ON, CAST(STATUS AS INT) AS RDSTATUS
        FROM MST_DEDUCTIONS WHERE DEDUCTIONS_ID = @Id
END
GO

-- @CALL_TYPE: 1 lists the banking systems whose name holds @NAME, of status @STATUS; 2 saves
-- banking system @BANK_MASTER_ID (SUCCESS 1, or 0 when the name is taken); 3 deletes banking
-- system @BANK_MASTER_ID with its APIs (SUCCESS 1, or 0 when there is none); 4 lists the APIs of
-- banking system @BANK_MASTER_ID whose name holds @NAME, of status @STATUS; 5 saves API @API_ID of
-- banking system @BANK_MASTER_ID for payment type @MST_PAYMENTTYPE_ID (SUCCESS 1, or 0 when the
-- system already has an API of that name). Lists are in the order @ORDER_BY names: NAME,
-- NAME DESC, RDSTATUS or RDSTATUS DESC (NAME when blank).
CREATE PROCEDURE teltatix_spBankingMaster
    @CALL_TYPE NVARCHAR(10) = NULL,
    @BANK_MASTER_ID NVARCHAR(20) = NULL,
    @API_ID NVARCHAR(20) = NULL,
    @NAME NVARCHAR(100) = NULL,
    @STATUS NVARCHAR(10) = NULL,
    @ORDER_BY NVARCHAR(50) = NULL,
    @MST_PAYMENTTYPE_ID NVARCHAR(20) = NULL,
    @CREATION_USER NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @MasterId INT, @ApiId INT, @Order NVARCHAR(50)
    SET @MasterId = CAST(ISNULL(NULLIF(@BANK_MASTER_ID, ''), '0') AS INT)
    SET @ApiId = CAST(ISNULL(NULLIF(@API_ID, ''), '0') AS INT)
    SET @Order = UPPER(LTRIM(RTRIM(ISNULL(@ORDER_BY, ''))))
    IF @CALL_TYPE = '1'
        SELECT BANK_MASTER_ID, NAME, CAST(STATUS AS INT) AS RDSTATUS,
               (SELECT COUNT(*) FROM MST_BANKING_API A WHERE A.BANK_MASTER_ID = M.BANK_MASTER_ID) AS API_COUNT
        FROM MST_BANKING_MASTER M
        WHERE NAME LIKE '%' + ISNULL(@NAME, '') + '%' AND (ISNULL(@STATUS, '') = '' OR STATUS = @STATUS)
        ORDER BY CASE WHEN @Order = 'RDSTATUS' THEN STATUS END, CASE WHEN @Order = 'RDSTATUS DESC' THEN STATUS END DESC,
                 CASE WHEN @Order = 'NAME DESC' THEN NAME END DESC, NAME
    ELSE IF @CALL_TYPE = '2'
    BEGIN
        IF EXISTS (SELECT 1 FROM MST_BANKING_MASTER WHERE NAME = @NAME AND BANK_MASTER_ID <> @MasterId)
            SELECT 0 AS SUCCESS
        ELSE IF @MasterId = 0
        BEGIN
            INSERT INTO MST_BANKING_MASTER (NAME, CREATION_USER) VALUES (@NAME, NULLIF(@CREATION_USER, ''))
            SELECT 1 AS SUCCESS
        END
        ELSE
        BEGIN
            UPDATE MST_BANKING_MASTER SET NAME = @NAME WHERE BANK_MASTER_ID = @MasterId
            SELECT CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS SUCCESS
        END
    END
    ELSE IF @CALL_TYPE = '3'
    BEGIN
        DELETE FROM MST_BANKING_API WHERE BANK_MASTER_ID = @MasterId
        DELETE FROM MST_BANKING_MASTER WHERE BANK_MASTER_ID = @MasterId
        SELECT CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS SUCCESS
    END
    ELSE IF @CALL_TYPE = '4'
        SELECT A.API_ID, A.BANK_MASTER_ID, A.NAME, A.MST_PAYMENTTYPE_ID, P.SHORT_NAME AS PAYMENT_TYPE,
               CAST(A.STATUS AS INT) AS RDSTATUS
        FROM MST_BANKING_API A LEFT OUTER JOIN MST_PAYMENTTYPE P ON P.PAYMENT_TYPE_ID = A.MST_PAYMENTTYPE_ID
        WHERE A.BANK_MASTER_ID = @MasterId AND A.NAME LIKE '%' + ISNULL(@NAME, '') + '%'
          AND (ISNULL(@STATUS, '') = '' OR A.STATUS = @STATUS)
        ORDER BY CASE WHEN @Order = 'RDSTATUS' THEN A.STATUS END, CASE WHEN @Order = 'RDSTATUS DESC' THEN A.STATUS END DESC,
                 CASE WHEN @Order = 'NAME DESC' THEN A.NAME END DESC, A.NAME
    ELSE IF @CALL_TYPE = '5'
    BEGIN
        IF EXISTS (SELECT 1 FROM MST_BANKING_API WHERE BANK_MASTER_ID = @MasterId AND NAME = @NAME AND API_ID <> @ApiId)
            SELECT 0 AS SUCCESS
        ELSE IF @ApiId = 0
        BEGIN
            INSERT INTO MST_BANKING_API (BANK_MASTER_ID, NAME, MST_PAYMENTTYPE_ID)
            VALUES (@MasterId, @NAME, NULLIF(@MST_PAYMENTTYPE_ID, ''))
            SELECT 1 AS SUCCESS
        END
        ELSE
        BEGIN
            UPDATE MST_BANKING_API SET NAME = @NAME, MST_PAYMENTTYPE_ID = NULLIF(@MST_PAYMENTTYPE_ID, '')
            WHERE API_ID = @ApiId AND BANK_MASTER_ID = @MasterId
            SELECT CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS SUCCESS
        END
    END
END
GO

-- @CallType: 1 lists every country; 2 with @EditId saves country @EditId and returns its
-- COUNTRY_ID and SUCCESS (1, or 0 when the name is taken); 2 without @EditId lists the countries
-- whose nationality holds @Nationality; 4 turns country @EditId active or inactive.
CREATE PROCEDURE teltatix_spGetCountry
    @CallType NVARCHAR(10) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @Name NVARCHAR(100) = NULL,
    @Nationality NVARCHAR(100) = NULL,
    @UserId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT
    SET @Id = CAST(ISNULL(NULLIF(@EditId, ''), '0') AS INT)
    IF @CallType = '1' OR (@CallType = '2' AND @EditId IS NULL)
        SELECT COUNTRY_ID, NAME, NATIONALITY, CAST(STATUS AS INT) AS RDSTATUS
        FROM MST_COUNTRY
        WHERE ISDELETED = 0 AND (@CallType = '1' OR NATIONALITY LIKE '%' + ISNULL(@Nationality, '') + '%')
        ORDER BY NAME
    ELSE IF @CallType = '2'
    BEGIN
        IF EXISTS (SELECT 1 FROM MST_COUNTRY WHERE NAME = @Name AND COUNTRY_ID <> @Id AND ISDELETED = 0)
            SELECT @Id AS COUNTRY_ID, 0 AS SUCCESS
        ELSE IF @Id = 0
        BEGIN
            INSERT INTO MST_COUNTRY (NAME, NATIONALITY, CREATION_USER) VALUES (@Name, @Nationality, NULLIF(@UserId, ''))
            SELECT CAST(SCOPE_IDENTITY() AS INT) AS COUNTRY_ID, 1 AS SUCCESS
        END
        ELSE
        BEGIN
            UPDATE MST_COUNTRY SET NAME = @Name, NATIONALITY = @Nationality, UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
            WHERE COUNTRY_ID = @Id
            SELECT @Id AS COUNTRY_ID, CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS SUCCESS
        END
    END
    ELSE IF @CallType = '4'
        UPDATE MST_COUNTRY SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END, UPDATION_DATE = GETDATE()
        WHERE COUNTRY_ID = @Id
END
GO

-- @CallType: 1 lists every contract rule; 2 saves rule @EditId (SUCCESS 1, or 0 when the name is
-- taken); 4 turns rule @EditId active or inactive.
CREATE PROCEDURE teltatix_spContractorRules
    @CallType NVARCHAR(10) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @Name NVARCHAR(100) = NULL,
    @UserId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT
    SET @Id = CAST(ISNULL(NULLIF(@EditId, ''), '0') AS INT)
    IF @CallType = '1'
        SELECT CONTRACT_RULES_ID, NAME, CAST(STATUS AS INT) AS RDSTATUS FROM MST_CONTRACT_RULES ORDER BY NAME
    ELSE IF @CallType = '2'
    BEGIN
        IF EXISTS (SELECT 1 FROM MST_CONTRACT_RULES WHERE NAME = @Name AND CONTRACT_RULES_ID <> @Id)
            SELECT 0 AS SUCCESS
        ELSE IF @Id = 0
        BEGIN
            INSERT INTO MST_CONTRACT_RULES (NAME, CREATION_USER) VALUES (@Name, NULLIF(@UserId, ''))
            SELECT 1 AS SUCCESS
        END
        ELSE
        BEGIN
            UPDATE MST_CONTRACT_RULES SET NAME = @Name, UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
            WHERE CONTRACT_RULES_ID = @Id
            SELECT CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS SUCCESS
        END
    END
    ELSE IF @CallType = '4'
        UPDATE MST_CONTRACT_RULES SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END,
            UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
        WHERE CONTRACT_RULES_ID = @Id
END
GO

-- @CallType: 1 lists every currency with its country; 2 saves currency @EditId of country
-- @country_id (a name that is taken, or a country id that is not a number, raises an error);
-- 4 turns currency @EditId active or inactive.
CREATE PROCEDURE teltatix_spCurrency
    @CallType NVARCHAR(10) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @country_id NVARCHAR(20) = NULL,
    @Name NVARCHAR(100) = NULL,
    @code NVARCHAR(10) = NULL,
    @UserId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @CountryId INT
    SET @Id = CAST(ISNULL(NULLIF(@EditId, ''), '0') AS INT)
    IF @CallType = '1'
        SELECT C.CURRENCY_ID, C.COUNTRY_ID, K.NAME AS COUNTRY, C.NAME, C.CODE, CAST(C.STATUS AS INT) AS RDSTATUS
        FROM MST_CURRENCY C LEFT OUTER JOIN MST_COUNTRY K ON K.COUNTRY_ID = C.COUNTRY_ID
        ORDER BY C.NAME
    ELSE IF @CallType = '2'
    BEGIN
        SET @CountryId = CAST(NULLIF(@country_id, '') AS INT)
        IF EXISTS (SELECT 1 FROM MST_CURRENCY WHERE NAME = @Name AND CURRENCY_ID <> @Id)
            RAISERROR('Currency %s already exists.', 16, 1, @Name)
        ELSE IF @Id = 0
            INSERT INTO MST_CURRENCY (COUNTRY_ID, NAME, CODE, CREATION_USER) VALUES (@CountryId, @Name, @code, NULLIF(@UserId, ''))
        ELSE
            UPDATE MST_CURRENCY SET COUNTRY_ID = @CountryId, NAME = @Name, CODE = @code,
                UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
            WHERE CURRENCY_ID = @Id
    END
    ELSE IF @CallType = '4'
        UPDATE MST_CURRENCY SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END, UPDATION_DATE = GETDATE()
        WHERE CURRENCY_ID = @Id
END
GO

-- @CallType: 1 lists every VAT rule, RATE being its rate in per cent; 2 saves rule @EditId with
-- rate @rate and returns its VAT_RATE_ID and SUCCESS (1, or 0 when the name is taken; a rate that
-- is not a number raises an error); 4 turns rule @EditId active or inactive.
CREATE PROCEDURE teltatix_spVATRules
    @CallType NVARCHAR(10) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @Name NVARCHAR(100) = NULL,
    @rate NVARCHAR(30) = NULL,
    @code NVARCHAR(10) = NULL,
    @UserId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @VatRate DECIMAL(18,2)
    SET @Id = CAST(ISNULL(NULLIF(@EditId, ''), '0') AS INT)
    IF @CallType = '1'
        SELECT VAT_RATE_ID, NAME, VAT_AMOUNT AS RATE, CODE, CAST(STATUS AS INT) AS RDSTATUS FROM MST_VAT_RATE ORDER BY NAME
    ELSE IF @CallType = '2'
    BEGIN
        SET @VatRate = CAST(NULLIF(@rate, '') AS DECIMAL(18,2))
        IF EXISTS (SELECT 1 FROM MST_VAT_RATE WHERE NAME = @Name AND VAT_RATE_ID <> @Id)
            SELECT @Id AS VAT_RATE_ID, 0 AS SUCCESS
        ELSE IF @Id = 0
        BEGIN
            INSERT INTO MST_VAT_RATE (NAME, VAT_AMOUNT, CODE, CREATION_USER) VALUES (@Name, @VatRate, @code, NULLIF(@UserId, ''))
            SELECT CAST(SCOPE_IDENTITY() AS INT) AS VAT_RATE_ID, 1 AS SUCCESS
        END
        ELSE
        BEGIN
            UPDATE MST_VAT_RATE SET NAME = @Name, VAT_AMOUNT = @VatRate, CODE = @code, UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
            WHERE VAT_RATE_ID = @Id
            SELECT @Id AS VAT_RATE_ID, CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS SUCCESS
        END
    END
    ELSE IF @CallType = '4'
        UPDATE MST_VAT_RATE SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END, UPDATION_DATE = GETDATE()
        WHERE VAT_RATE_ID = @Id
END
GO

-- @CallType: 1 lists narration line @Narrationline_id (every line when it is '0' or blank);
-- 2 saves line @Narration_Id and returns it, or no row when another line has the narration;
-- 3 turns line @Narration_Id active or inactive; 4 returns line @Narration_Id.
CREATE PROCEDURE teltatix_spNaration_Line
    @CallType INT = NULL,
    @Narrationline_id NVARCHAR(20) = NULL,
    @Narration_Id NVARCHAR(20) = NULL,
    @Narration NVARCHAR(200) = NULL,
    @Description NVARCHAR(1000) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT
    SET @Id = CAST(ISNULL(NULLIF(@Narration_Id, ''), '0') AS INT)
    IF @CallType = 1 OR @CallType = 4
    BEGIN
        IF @CallType = 1 SET @Id = CAST(ISNULL(NULLIF(@Narrationline_id, ''), '0') AS INT)
        SELECT NARRATION_ID, NARRATION, DESCRIPTION, CAST(STATUS AS INT) AS RDSTATUS
        FROM MST_NARRATION_LINE WHERE (@Id = 0 AND @CallType = 1) OR NARRATION_ID = @Id
        ORDER BY NARRATION
    END
    ELSE IF @CallType = 2
    BEGIN
        IF EXISTS (SELECT 1 FROM MST_NARRATION_LINE WHERE NARRATION = @Narration AND NARRATION_ID <> @Id) RETURN
        IF @Id = 0
        BEGIN
            INSERT INTO MST_NARRATION_LINE (NARRATION, DESCRIPTION) VALUES (@Narration, @Description)
            SET @Id = CAST(SCOPE_IDENTITY() AS INT)
        END
        ELSE
            UPDATE MST_NARRATION_LINE SET NARRATION = @Narration, DESCRIPTION = @Description WHERE NARRATION_ID = @Id
        SELECT NARRATION_ID, NARRATION, DESCRIPTION FROM MST_NARRATION_LINE WHERE NARRATION_ID = @Id
    END
    ELSE IF @CallType = 3
        UPDATE MST_NARRATION_LINE SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END WHERE NARRATION_ID = @Id
END
GO

-- @CallType: 1 lists starter-pack item @StarterPack_id (every item when it is '0' or blank);
-- 2 lists the tokens a body may hold; 3 saves item @StarterPack_id and returns it, or no row when
-- another item has the document name; 4 turns item @StarterPack_id active or inactive; 5 returns
-- item @StarterPack_id; 6 returns the BODY of item @StarterPack_id, when it is of type @TYPE, with
-- its tokens filled in from user @ID (USER_INFO) and today's date (dd/mm/yyyy); 8 returns the
-- address of item @StarterPack_id's page (PAGE_ADDRESS, its document name) with its TYPE; 7 returns
-- what a starter-pack document shows of sub-contractor @ID: its name, address, contact and tax
-- numbers, with today's date (dd/mm/yyyy).
CREATE PROCEDURE teltatix_spStarter_Pack
    @CallType INT = NULL,
    @StarterPack_id NVARCHAR(20) = NULL,
    @Document_name NVARCHAR(200) = NULL,
    @Description NVARCHAR(500) = NULL,
    @Body NVARCHAR(MAX) = NULL,
    @TYPE NVARCHAR(10) = NULL,
    @ID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @PackId INT
    SET @PackId = CAST(ISNULL(NULLIF(@StarterPack_id, ''), '0') AS INT)
    IF @CallType = 1 OR @CallType = 5
        SELECT STARTER_PACK_ID, DOCUMENT_NAME, DESCRIPTION, BODY, TYPE, CAST(STATUS AS INT) AS RDSTATUS
        FROM MST_STARTERPACK WHERE (@PackId = 0 AND @CallType = 1) OR STARTER_PACK_ID = @PackId
        ORDER BY DOCUMENT_NAME
    ELSE IF @CallType = 2
        SELECT TOKEN_ID, TOKEN, DESCRIPTION FROM MST_STARTERPACK_TOKEN ORDER BY TOKEN_ID
    ELSE IF @CallType = 3
    BEGIN
        IF EXISTS (SELECT 1 FROM MST_STARTERPACK WHERE DOCUMENT_NAME = @Document_name AND STARTER_PACK_ID <> @PackId) RETURN
        IF @PackId = 0
        BEGIN
            INSERT INTO MST_STARTERPACK (DOCUMENT_NAME, DESCRIPTION, BODY, TYPE) VALUES (@Document_name, @Description, @Body, NULLIF(@TYPE, ''))
            SET @PackId = CAST(SCOPE_IDENTITY() AS INT)
        END
        ELSE
            UPDATE MST_STARTERPACK SET DOCUMENT_NAME = @Document_name, DESCRIPTION = @Description, BODY = @Body, TYPE = NULLIF(@TYPE, '')
            WHERE STARTER_PACK_ID = @PackId
        SELECT STARTER_PACK_ID, DOCUMENT_NAME FROM MST_STARTERPACK WHERE STARTER_PACK_ID = @PackId
    END
    ELSE IF @CallType = 4
        UPDATE MST_STARTERPACK SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END WHERE STARTER_PACK_ID = @PackId
    ELSE IF @CallType = 6
        SELECT S.STARTER_PACK_ID, S.DOCUMENT_NAME, U.USER_INFO_EMAIL_ADDRESS AS EMAIL,
               REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(ISNULL(S.BODY, ''),
                   '[TITLE]', ISNULL(U.TITLE, '')), '[FIRST_NAME]', ISNULL(U.USER_INFO_FIRST_NAME, '')),
                   '[LAST_NAME]', ISNULL(U.USER_INFO_LAST_NAME, '')), '[LOGIN_ID]', U.LOGIN_ID),
                   '[EMAIL]', ISNULL(U.USER_INFO_EMAIL_ADDRESS, '')), '[DATE]', CONVERT(VARCHAR(10), GETDATE(), 103)) AS BODY
        FROM MST_STARTERPACK S, USER_INFO U
        WHERE S.STARTER_PACK_ID = @PackId AND S.TYPE = @TYPE AND U.USER_INFO_ID = @ID
    ELSE IF @CallType = 8
        SELECT STARTER_PACK_ID, DOCUMENT_NAME AS PAGE_ADDRESS, TYPE FROM MST_STARTERPACK WHERE STARTER_PACK_ID = @PackId
    ELSE IF @CallType = 7
        SELECT S.SUB_CONTRACTOR_ID, S.REGISTRATION_NUMBER, S.TITLE, S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME,
               dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS SUB_CONTRACTOR_NAME, S.ADDRESS1, S.ADDRESS2,
               S.ADDRESS3, S.CITY, S.POSTALCODE, K.NAME AS COUNTRY_NAME, S.EMAIL, S.HOMEPHONE, S.MOBILEPHONE,
               CONVERT(VARCHAR(10), S.DOB, 103) AS DOB, S.NI_NUMBER, S.UTR_NUMBER, S.VAT_NO, S.LOGIN_ID,
               CONVERT(VARCHAR(10), GETDATE(), 103) AS TODAY
        FROM SUB_CONTRACTOR S LEFT OUTER JOIN MST_COUNTRY K ON K.COUNTRY_ID = S.COUNTRY_ID
        WHERE S.SUB_CONTRACTOR_ID = @ID
END
GO

-- @CallType: 1 lists every expense type; 2 saves expense type @EditId and sets @RESULT to its id,
-- or 0 when the name is taken; 4 turns expense type @EditId active or inactive; 5 returns expense
-- type @EditId. The ledger pickers (coa_name, coa_id_pk, by name), where @LedgerID is the ledger the
-- record being edited has, always offered: 6 the groups of the chart; 7 the ledgers under group
-- @GroupID that no other expense type has; 9 the ledgers under group @GroupID; 11 the sales ledgers
-- (account type 7) and 12 the duties and taxes ledgers (account type 11), for revenue and VAT.
CREATE PROCEDURE teltatix_spExpenseTypes
    @CallType NVARCHAR(10) = NULL,
    @EditId NVARCHAR(20) = NULL,
    @Name NVARCHAR(100) = NULL,
    @ShortName NVARCHAR(50) = NULL,
    @UserId NVARCHAR(20) = NULL,
    @GroupID NVARCHAR(20) = NULL,
    @LedgerID NVARCHAR(20) = NULL,
    @COA_MAPPING_NO NVARCHAR(50) = NULL,
    @RESULT INT = NULL OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT
    DECLARE @Group TABLE (COA_ID_PK INT)
    SET @Id = CAST(ISNULL(NULLIF(@EditId, ''), '0') AS INT)
    IF @CallType = '7' OR @CallType = '9'
        INSERT INTO @Group (COA_ID_PK) SELECT COA_ID_PK FROM udf_Hier_Mapping_No(CAST(NULLIF(@GroupID, '') AS INT))
    IF @CallType = '1' OR @CallType = '5'
        SELECT EXPENSE_TYPES_ID, NAME, SHORT_NAME, GROUP_ID, LEDGER_ID, COA_MAPPING_NO, CAST(STATUS AS INT) AS RDSTATUS
        FROM MST_EXPENSE_TYPES WHERE @CallType = '1' OR EXPENSE_TYPES_ID = @Id
        ORDER BY NAME
    ELSE IF @CallType = '2'
    BEGIN
        SET @RESULT = 0
        IF EXISTS (SELECT 1 FROM MST_EXPENSE_TYPES WHERE NAME = @Name AND EXPENSE_TYPES_ID <> @Id) RETURN
        IF @Id = 0
        BEGIN
            INSERT INTO MST_EXPENSE_TYPES (NAME, SHORT_NAME, GROUP_ID, LEDGER_ID, COA_MAPPING_NO, CREATION_USER)
            VALUES (@Name, @ShortName, NULLIF(@GroupID, ''), NULLIF(@LedgerID, ''), @COA_MAPPING_NO, NULLIF(@UserId, ''))
            SET @RESULT = CAST(SCOPE_IDENTITY() AS INT)
        END
        ELSE
        BEGIN
            UPDATE MST_EXPENSE_TYPES SET NAME = @Name, SHORT_NAME = @ShortName, GROUP_ID = NULLIF(@GroupID, ''),
                LEDGER_ID = NULLIF(@LedgerID, ''), COA_MAPPING_NO = @COA_MAPPING_NO,
                UPDATION_USER = NULLIF(@UserId, ''), UPDATION_DATE = GETDATE()
            WHERE EXPENSE_TYPES_ID = @Id
            IF @@ROWCOUNT > 0 SET @RESULT = @Id
        END
    END
    ELSE IF @CallType = '4'
        UPDATE MST_EXPENSE_TYPES SET STATUS = CASE WHEN STATUS = 1 THEN 0 ELSE 1 END, UPDATION_DATE = GETDATE()
        WHERE EXPENSE_TYPES_ID = @Id
    ELSE IF @CallType = '6'
        SELECT COA_NAME AS coa_name, COA_ID_PK AS coa_id_pk FROM AC_COA WHERE COA_IS_GROUP = 1 ORDER BY COA_NAME
    ELSE IF @CallType IN ('7', '9', '11', '12')
        SELECT A.COA_NAME AS coa_name, A.COA_ID_PK AS coa_id_pk FROM AC_COA A
        WHERE A.COA_IS_GROUP = 0
          AND (CAST(A.COA_ID_PK AS NVARCHAR(20)) = @LedgerID
               OR (@CallType = '7' AND A.COA_ID_PK IN (SELECT COA_ID_PK FROM @Group)
                   AND NOT EXISTS (SELECT 1 FROM MST_EXPENSE_TYPES E WHERE E.LEDGER_ID = A.COA_ID_PK))
               OR (@CallType = '9' AND A.COA_ID_PK IN (SELECT COA_ID_PK FROM @Group))
               OR (@CallType = '11' AND A.AC_ACC_TYPE_FK = 7)
               OR (@CallType = '12' AND A.AC_ACC_TYPE_FK = 11))
        ORDER BY A.COA_NAME
END
GO

-- @Call_type: 1 saves bank charge @BANK_CHARGES_ID (0 adds one) and returns its id, or 0 when
-- another charge has the type @Type; 2 lists every bank charge.
CREATE PROCEDURE teltatix_spBankCharges
    @Call_type INT = NULL,
    @BANK_CHARGES_ID INT = 0,
    @Type NVARCHAR(50) = NULL,
    @Description NVARCHAR(200) = NULL,
    @value DECIMAL(18,2) = NULL,
    @Max_Value DECIMAL(18,2) = NULL,
    @To_Be_Charge DECIMAL(18,2) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @Call_type = 1
    BEGIN
        IF EXISTS (SELECT 1 FROM MST_BANK_CHARGES WHERE TYPE = @Type AND BANK_CHARGES_ID <> ISNULL(@BANK_CHARGES_ID, 0))
            SELECT 0 AS SUCCESS
        ELSE IF ISNULL(@BANK_CHARGES_ID, 0) = 0
        BEGIN
            INSERT INTO MST_BANK_CHARGES (TYPE, DESCRIPTION, VALUE, MAX_VALUE, TO_BE_CHARGE)
            VALUES (@Type, @Description, @value, @Max_Value, @To_Be_Charge)
            SELECT CAST(SCOPE_IDENTITY() AS INT) AS SUCCESS
        END
        ELSE
        BEGIN
            UPDATE MST_BANK_CHARGES SET TYPE = @Type, DESCRIPTION = @Description, VALUE = @value, MAX_VALUE = @Max_Value,
                TO_BE_CHARGE = @To_Be_Charge
            WHERE BANK_CHARGES_ID = @BANK_CHARGES_ID
            SELECT CASE WHEN @@ROWCOUNT > 0 THEN @BANK_CHARGES_ID ELSE 0 END AS SUCCESS
        END
    END
    ELSE IF @Call_type = 2
        SELECT BANK_CHARGES_ID, TYPE, DESCRIPTION, VALUE, MAX_VALUE, TO_BE_CHARGE FROM MST_BANK_CHARGES ORDER BY TYPE
END
GO

-- @CallType: 1 records file @FileName uploaded for contractor @contractor_id and returns its id as
-- SUCCESS (0, and nothing recorded, when the file name is blank); 2 returns the file name of the
-- contractor's latest upload (FILE_NAME first), or no row.
CREATE PROCEDURE teltatix_spSaveUploaded_Document
    @CallType NVARCHAR(10) = NULL,
    @FileName NVARCHAR(200) = NULL,
    @Discription NVARCHAR(500) = NULL,
    @FileName_withID NVARCHAR(250) = NULL,
    @Filepath NVARCHAR(500) = NULL,
    @IsMas_Doc NVARCHAR(10) = NULL,
    @contractor_id NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @CallType = '1'
    BEGIN
        IF LTRIM(RTRIM(ISNULL(@FileName, ''))) = ''
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        INSERT INTO CONTRACTOR_UPLOADED_DOCUMENT (CONTRACTOR_ID, FILE_NAME, DESCRIPTION, FILE_NAME_WITH_ID, FILE_PATH, IS_MAS_DOC)
        VALUES (NULLIF(@contractor_id, ''), @FileName, @Discription, @FileName_withID, @Filepath,
                CASE WHEN @IsMas_Doc IN ('1', 'true', 'True') THEN 1 ELSE 0 END)
        SELECT CAST(SCOPE_IDENTITY() AS INT) AS SUCCESS
    END
    ELSE IF @CallType = '2'
        SELECT TOP 1 FILE_NAME, FILE_NAME_WITH_ID, FILE_PATH, DESCRIPTION, DOCUMENT_ID
        FROM CONTRACTOR_UPLOADED_DOCUMENT WHERE CONTRACTOR_ID = @contractor_id
        ORDER BY DOCUMENT_ID DESC
END
GO
