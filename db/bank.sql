-- Bank accounts: the accounts of sub-contractors, contractors and companies (MST_BANK, MASTER_ID
-- being the owner's id and MASTER_TYPE telling which kind of owner it is), and the accounts a
-- company receives and pays through (COMPANY_FINANCIAL_INFO); the accounts of the business itself
-- (MST_INTERNAL_BANK). Bank holidays; the bank payment files written from the payment lines
-- (PAYMENT_LINE, db/payment.sql); the batches in which deductions are paid over (DEDUCTION_BATCH,
-- procedure [reports] in db/reports.sql). Yes/no values arrive as '1' or 'True' for yes.

-- An account of owner MASTER_ID: MASTER_TYPE 1 a sub-contractor, 2 a contractor, 3 a company
-- (MST_COMPANY). CHAPS, BACS and INTERNATIONAL are the ways it can be paid into.
CREATE TABLE MST_BANK (
    BANK_ID INT IDENTITY(1,1) PRIMARY KEY,
    MASTER_ID INT NULL,
    MASTER_TYPE INT NULL,
    ACC_TYPE INT NULL,
    ACC_NAME NVARCHAR(100) NULL,
    BANK_NAME NVARCHAR(100) NULL,
    ACC_NUMBER NVARCHAR(50) NULL,
    SORT_CODE NVARCHAR(20) NULL,
    SWIFT_CODE NVARCHAR(20) NULL,
    BIC NVARCHAR(50) NULL,
    ROLL_NUMBER NVARCHAR(50) NULL,
    CHAPS BIT NOT NULL DEFAULT 0,
    BACS BIT NOT NULL DEFAULT 0,
    INTERNATIONAL BIT NOT NULL DEFAULT 0,
    ADDRESS_1 NVARCHAR(200) NULL,
    ADDRESS_2 NVARCHAR(200) NULL,
    ADDRESS_3 NVARCHAR(200) NULL,
    CITY NVARCHAR(100) NULL,
    POSTCODE NVARCHAR(20) NULL,
    COUNTRY_ID INT NULL,
    ISACTIVE BIT NOT NULL DEFAULT 1
)
GO

-- An account of the business's own, held for company COMPANY_ID (MST_COMPANY); PAYING 1 for the
-- accounts payments are made from, RECEIVING 1 for those money is received into, IS_DEFAULT 1 for
-- the company's default account. ACC_TYPE is the bank whose payment files it pays through (the
-- BankType of PaymentFiles.CreatePaymentFiles: 1 BBM, 2 RBSI, 3 cheques), which GetBankList hands
-- on with the id as 'BANK_ID,ACC_TYPE'. GROUP_ID and MAP_NO are its chart-of-accounts group and
-- mapping number.
CREATE TABLE MST_INTERNAL_BANK (
    BANK_ID INT IDENTITY(1,1) PRIMARY KEY,
    COMPANY_ID INT NULL,
    ACC_NAME NVARCHAR(100) NULL,
    ACC_TYPE INT NULL,
    BANK_NAME NVARCHAR(100) NULL,
    ACC_NUMBER NVARCHAR(50) NULL,
    ISACTIVE BIT NOT NULL DEFAULT 1,
    PAYING BIT NOT NULL DEFAULT 0,
    RECEIVING BIT NOT NULL DEFAULT 0,
    IS_DEFAULT BIT NOT NULL DEFAULT 0,
    SORT_CODE NVARCHAR(20) NULL,
    SWIFT_CODE NVARCHAR(20) NULL,
    BIC NVARCHAR(50) NULL,
    ROLL_NUMBER NVARCHAR(50) NULL,
    CHAPS BIT NOT NULL DEFAULT 0,
    BACS BIT NOT NULL DEFAULT 0,
    ADDRESS_1 NVARCHAR(200) NULL,
    ADDRESS_2 NVARCHAR(200) NULL,
    ADDRESS_3 NVARCHAR(200) NULL,
    CITY NVARCHAR(100) NULL,
    POSTCODE NVARCHAR(20) NULL,
    COUNTRY_ID INT NULL,
    GROUP_ID INT NULL,
    MAP_NO NVARCHAR(50) NULL,
    CONTACT_PERSON NVARCHAR(100) NULL,
    PHONE NVARCHAR(50) NULL,
    FAX NVARCHAR(50) NULL,
    EMAIL NVARCHAR(200) NULL,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_USER INT NULL
)
GO

-- A bank account (MST_BANK) that company COMPANY_ID receives money into (RECEIVING 1) and/or pays
-- from (PAYING 1).
CREATE TABLE COMPANY_FINANCIAL_INFO (
    FINANCIAL_INFO_ID INT IDENTITY(1,1) PRIMARY KEY,
    COMPANY_ID INT NOT NULL,
    BANK_ID INT NOT NULL,
    RECEIVING BIT NOT NULL DEFAULT 0,
    PAYING BIT NOT NULL DEFAULT 0
)
GO

-- 1 for '1' or 'True' (whatever the case), else 0.
CREATE FUNCTION teltatix_fnYes (@Value NVARCHAR(10))
RETURNS BIT
AS
BEGIN
    RETURN CASE WHEN LTRIM(RTRIM(ISNULL(@Value, ''))) IN ('1', 'True') THEN 1 ELSE 0 END
END
GO

-- @CallType, as the bank account pages choose it:
--  1, 2, 3 list the accounts (MST_BANK) of sub-contractor, contractor or company @MASTER_ID, by bank
--    name, with the name of their country (COUNTRY).
--  4, 5, 6 save an account of sub-contractor, contractor or company @MASTER_ID: @BANK_ID '', '0',
--    '-1' (no account chosen yet) or NULL adds one, another id updates that account of the owner.
--    SUCCESS is the account's id, or 0 when there is no such owner or account, or the owner has
--    another account with the same sort code and account number.
--  7 deletes account @BANK_ID of MST_BANK, with the company and invoicing company links to it.
--  8 saves account @BANK_ID of the business's own (MST_INTERNAL_BANK; added as by 4, belonging to
--    no company until 14 saves it for one), saved by user @USER_ID; 14 saves company
--    @MASTER_ID's own account @BANK_ID the same way, with its RECEIVING, PAYING and IS_DEFAULT flags
--    (@IS_DEFAULT yes takes the flag from the company's other accounts), chart-of-accounts @GROUPID
--    and @MAPNO and contact details. SUCCESS is the account's id, or 0 when there is no such account
--    or company, or another own account has the same sort code and account number.
--  9 searches the own accounts: @ACC_TYPE ('' or '0' any), @ACC_NAME, @BANK_NAME and @ACC_NUMBER
--    (each '' any, else contained), @ISACTIVE ('' any); 10 lists company @COMPANY_ID's own accounts;
--    13 returns own account @BANK_ID. Each with its company's name (COMPANY_NAME) and its country
--    (COUNTRY), by bank name.
--  11 saves the company bank link @FINANCIAL_INFO_ID ('', '0' or NULL adds one) of company
--    @MASTER_ID to bank account @BANK_ID with the flags @RECEIVING and @PAYING, and returns its id
--    as SUCCESS (0 when there is no such account, or the company already has another link to it);
--    12 removes link @FINANCIAL_INFO_ID (SUCCESS 1, or 0 when there is none).
--  15 deletes own account @BANK_ID.
CREATE PROCEDURE teltatix_spBankDetails
    @CallType NVARCHAR(10) = NULL,
    @MASTER_ID NVARCHAR(20) = NULL,
    @FINANCIAL_INFO_ID NVARCHAR(20) = NULL,
    @BANK_ID NVARCHAR(20) = NULL,
    @COMPANY_ID NVARCHAR(20) = NULL,
    @ACC_TYPE NVARCHAR(20) = NULL,
    @SORT_CODE NVARCHAR(20) = NULL,
    @SWIFT_CODE NVARCHAR(20) = NULL,
    @BIC NVARCHAR(50) = NULL,
    @CHAPS NVARCHAR(10) = NULL,
    @BACS NVARCHAR(10) = NULL,
    @INTERNATIONAL NVARCHAR(10) = NULL,
    @RECEIVING NVARCHAR(10) = NULL,
    @PAYING NVARCHAR(10) = NULL,
    @IS_DEFAULT NVARCHAR(10) = NULL,
    @ACC_NAME NVARCHAR(100) = NULL,
    @BANK_NAME NVARCHAR(100) = NULL,
    @ACC_NUMBER NVARCHAR(50) = NULL,
    @ROLL_NUMBER NVARCHAR(50) = NULL,
    @ADDRESS_1 NVARCHAR(200) = NULL,
    @ADDRESS_2 NVARCHAR(200) = NULL,
    @ADDRESS_3 NVARCHAR(200) = NULL,
    @CITY NVARCHAR(100) = NULL,
    @POSTCODE NVARCHAR(20) = NULL,
    @COUNTRY_ID NVARCHAR(20) = NULL,
    @ISACTIVE NVARCHAR(10) = NULL,
    @USER_ID NVARCHAR(20) = NULL,
    @GROUPID NVARCHAR(20) = NULL,
    @MAPNO NVARCHAR(50) = NULL,
    @CONTACT_PERSON NVARCHAR(100) = NULL,
    @PHONE NVARCHAR(50) = NULL,
    @FAX NVARCHAR(50) = NULL,
    @EMAIL NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @Kind INT, @Bank INT
    SET @Id = CAST(ISNULL(NULLIF(@FINANCIAL_INFO_ID, ''), '0') AS INT)
    SET @Bank = CAST(ISNULL(NULLIF(NULLIF(@BANK_ID, ''), '-1'), '0') AS INT)
    IF @CallType IN ('1', '2', '3')
        SELECT B.BANK_ID, B.MASTER_ID, B.ACC_TYPE, B.ACC_NAME, B.BANK_NAME, B.ACC_NUMBER, B.SORT_CODE, B.SWIFT_CODE, B.BIC,
               B.ROLL_NUMBER, CAST(B.CHAPS AS INT) AS CHAPS, CAST(B.BACS AS INT) AS BACS,
               CAST(B.INTERNATIONAL AS INT) AS INTERNATIONAL, B.ADDRESS_1, B.ADDRESS_2, B.ADDRESS_3, B.CITY, B.POSTCODE,
               B.COUNTRY_ID, C.NAME AS COUNTRY, CAST(B.ISACTIVE AS INT) AS ISACTIVE
        FROM MST_BANK B LEFT OUTER JOIN MST_COUNTRY C ON C.COUNTRY_ID = B.COUNTRY_ID
        WHERE B.MASTER_ID = @MASTER_ID AND B.MASTER_TYPE = CAST(@CallType AS INT)
        ORDER BY B.BANK_NAME, B.BANK_ID
    ELSE IF @CallType IN ('4', '5', '6')
    BEGIN
        SET @Kind = CAST(@CallType AS INT) - 3
        IF NOT ((@Kind = 1 AND EXISTS (SELECT 1 FROM SUB_CONTRACTOR WHERE SUB_CONTRACTOR_ID = @MASTER_ID))
                OR (@Kind = 2 AND EXISTS (SELECT 1 FROM CONTRACTOR WHERE CONTRACTOR_ID = @MASTER_ID))
                OR (@Kind = 3 AND EXISTS (SELECT 1 FROM MST_COMPANY WHERE COMPANY_ID = @MASTER_ID)))
           OR (@Bank <> 0 AND NOT EXISTS (SELECT 1 FROM MST_BANK WHERE BANK_ID = @Bank AND MASTER_ID = @MASTER_ID AND MASTER_TYPE = @Kind))
           OR EXISTS (SELECT 1 FROM MST_BANK WHERE MASTER_ID = @MASTER_ID AND MASTER_TYPE = @Kind AND BANK_ID <> @Bank
                      AND ISNULL(ACC_NUMBER, '') = ISNULL(@ACC_NUMBER, '') AND ISNULL(SORT_CODE, '') = ISNULL(@SORT_CODE, ''))
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        IF @Bank = 0
        BEGIN
            INSERT INTO MST_BANK (MASTER_ID, MASTER_TYPE) VALUES (@MASTER_ID, @Kind)
            SET @Bank = SCOPE_IDENTITY()
        END
        UPDATE MST_BANK SET ACC_TYPE = NULLIF(@ACC_TYPE, ''), ACC_NAME = @ACC_NAME, BANK_NAME = @BANK_NAME, ACC_NUMBER = @ACC_NUMBER,
            SORT_CODE = @SORT_CODE, SWIFT_CODE = @SWIFT_CODE, BIC = @BIC, ROLL_NUMBER = @ROLL_NUMBER,
            CHAPS = dbo.teltatix_fnYes(@CHAPS), BACS = dbo.teltatix_fnYes(@BACS), INTERNATIONAL = dbo.teltatix_fnYes(@INTERNATIONAL),
            ADDRESS_1 = @ADDRESS_1, ADDRESS_2 = @ADDRESS_2, ADDRESS_3 = @ADDRESS_3, CITY = @CITY, POSTCODE = @POSTCODE,
            COUNTRY_ID = NULLIF(NULLIF(@COUNTRY_ID, ''), '0'), ISACTIVE = dbo.teltatix_fnYes(@ISACTIVE)
        WHERE BANK_ID = @Bank
        SELECT @Bank AS SUCCESS
    END
    ELSE IF @CallType = '7'
    BEGIN
        DELETE FROM COMPANY_FINANCIAL_INFO WHERE BANK_ID = @Bank
        DELETE FROM MST_INVOICING_COMPANY_BANK WHERE BANK_ID = @Bank
        DELETE FROM MST_BANK WHERE BANK_ID = @Bank
    END
    ELSE IF @CallType IN ('8', '14')
    BEGIN
        IF (@Bank <> 0 AND NOT EXISTS (SELECT 1 FROM MST_INTERNAL_BANK WHERE BANK_ID = @Bank))
           OR (@CallType = '14' AND NOT EXISTS (SELECT 1 FROM MST_COMPANY WHERE COMPANY_ID = @MASTER_ID))
           OR EXISTS (SELECT 1 FROM MST_INTERNAL_BANK WHERE BANK_ID <> @Bank
                      AND ISNULL(ACC_NUMBER, '') = ISNULL(@ACC_NUMBER, '') AND ISNULL(SORT_CODE, '') = ISNULL(@SORT_CODE, ''))
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        IF @Bank = 0
        BEGIN
            INSERT INTO MST_INTERNAL_BANK (CREATION_USER) VALUES (NULLIF(@USER_ID, ''))
            SET @Bank = SCOPE_IDENTITY()
        END
        UPDATE MST_INTERNAL_BANK SET ACC_TYPE = NULLIF(@ACC_TYPE, ''), ACC_NAME = @ACC_NAME, BANK_NAME = @BANK_NAME,
            ACC_NUMBER = @ACC_NUMBER, SORT_CODE = @SORT_CODE, SWIFT_CODE = @SWIFT_CODE, BIC = @BIC, ROLL_NUMBER = @ROLL_NUMBER,
            CHAPS = dbo.teltatix_fnYes(@CHAPS), BACS = dbo.teltatix_fnYes(@BACS), ADDRESS_1 = @ADDRESS_1, ADDRESS_2 = @ADDRESS_2,
            ADDRESS_3 = @ADDRESS_3, CITY = @CITY, POSTCODE = @POSTCODE, COUNTRY_ID = NULLIF(NULLIF(@COUNTRY_ID, ''), '0'),
            ISACTIVE = dbo.teltatix_fnYes(@ISACTIVE), UPDATION_USER = NULLIF(@USER_ID, '')
        WHERE BANK_ID = @Bank
        IF @CallType = '14'
        BEGIN
            IF dbo.teltatix_fnYes(@IS_DEFAULT) = 1
                UPDATE MST_INTERNAL_BANK SET IS_DEFAULT = 0 WHERE COMPANY_ID = @MASTER_ID
            UPDATE MST_INTERNAL_BANK SET COMPANY_ID = @MASTER_ID, RECEIVING = dbo.teltatix_fnYes(@RECEIVING),
                PAYING = dbo.teltatix_fnYes(@PAYING), IS_DEFAULT = dbo.teltatix_fnYes(@IS_DEFAULT), GROUP_ID = NULLIF(@GROUPID, ''),
                MAP_NO = @MAPNO, CONTACT_PERSON = @CONTACT_PERSON, PHONE = @PHONE, FAX = @FAX, EMAIL = @EMAIL
            WHERE BANK_ID = @Bank
        END
        SELECT @Bank AS SUCCESS
    END
    ELSE IF @CallType IN ('9', '10', '13')
        SELECT B.BANK_ID, B.COMPANY_ID, M.NAME AS COMPANY_NAME, B.ACC_TYPE, B.ACC_NAME, B.BANK_NAME, B.ACC_NUMBER, B.SORT_CODE,
               B.SWIFT_CODE, B.BIC, B.ROLL_NUMBER, CAST(B.CHAPS AS INT) AS CHAPS, CAST(B.BACS AS INT) AS BACS, B.ADDRESS_1,
               B.ADDRESS_2, B.ADDRESS_3, B.CITY, B.POSTCODE, B.COUNTRY_ID, C.NAME AS COUNTRY, CAST(B.ISACTIVE AS INT) AS ISACTIVE,
               CAST(B.RECEIVING AS INT) AS RECEIVING, CAST(B.PAYING AS INT) AS PAYING, CAST(B.IS_DEFAULT AS INT) AS IS_DEFAULT,
               B.GROUP_ID, B.MAP_NO, B.CONTACT_PERSON, B.PHONE, B.FAX, B.EMAIL
        FROM MST_INTERNAL_BANK B
        LEFT OUTER JOIN MST_COMPANY M ON M.COMPANY_ID = B.COMPANY_ID
        LEFT OUTER JOIN MST_COUNTRY C ON C.COUNTRY_ID = B.COUNTRY_ID
        WHERE (@CallType <> '10' OR B.COMPANY_ID = @COMPANY_ID)
          AND (@CallType <> '13' OR B.BANK_ID = @Bank)
          AND (@CallType <> '9' OR ((ISNULL(@ACC_TYPE, '') IN ('', '0') OR B.ACC_TYPE = @ACC_TYPE)
               AND ISNULL(B.ACC_NAME, '') LIKE '%' + ISNULL(@ACC_NAME, '') + '%' AND ISNULL(B.BANK_NAME, '') LIKE '%' + ISNULL(@BANK_NAME, '') + '%'
               AND ISNULL(B.ACC_NUMBER, '') LIKE '%' + ISNULL(@ACC_NUMBER, '') + '%'
               AND (ISNULL(@ISACTIVE, '') = '' OR B.ISACTIVE = dbo.teltatix_fnYes(@ISACTIVE))))
        ORDER BY B.BANK_NAME, B.BANK_ID
    ELSE IF @CallType = '11'
    BEGIN
        IF NOT EXISTS (SELECT 1 FROM MST_BANK WHERE BANK_ID = @BANK_ID)
           OR EXISTS (SELECT 1 FROM COMPANY_FINANCIAL_INFO WHERE COMPANY_ID = @MASTER_ID AND BANK_ID = @BANK_ID AND FINANCIAL_INFO_ID <> @Id)
            SELECT 0 AS SUCCESS
        ELSE IF @Id = 0
        BEGIN
            INSERT INTO COMPANY_FINANCIAL_INFO (COMPANY_ID, BANK_ID, RECEIVING, PAYING)
            VALUES (@MASTER_ID, @BANK_ID, ISNULL(NULLIF(@RECEIVING, ''), '0'), ISNULL(NULLIF(@PAYING, ''), '0'))
            SELECT CAST(SCOPE_IDENTITY() AS INT) AS SUCCESS
        END
        ELSE
        BEGIN
            UPDATE COMPANY_FINANCIAL_INFO SET BANK_ID = @BANK_ID, RECEIVING = ISNULL(NULLIF(@RECEIVING, ''), '0'),
                PAYING = ISNULL(NULLIF(@PAYING, ''), '0')
            WHERE FINANCIAL_INFO_ID = @Id AND COMPANY_ID = @MASTER_ID
            SELECT CASE WHEN @@ROWCOUNT > 0 THEN @Id ELSE 0 END AS SUCCESS
        END
    END
    ELSE IF @CallType = '12'
    BEGIN
        DELETE FROM COMPANY_FINANCIAL_INFO WHERE FINANCIAL_INFO_ID = @Id
        SELECT CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS SUCCESS
    END
    ELSE IF @CallType = '15'
        DELETE FROM MST_INTERNAL_BANK WHERE BANK_ID = @Bank
END
GO

-- A bank holiday.
CREATE TABLE MST_HOLIDAYS (
    HOLIDAY_ID INT IDENTITY(1,1) PRIMARY KEY,
    HOLIDAY_DATE DATETIME NOT NULL
)
GO

-- @CALL_TYPE: 1 saves the holiday on @HolidayDate (dd/mm/yyyy) and returns its id, or 0 when that
-- day is already a holiday or the text is not a date; 2 deletes holiday @strHolidayId (when the id
-- is blank, the holiday on @strHolidayDate) and returns 1, or 0 when there is none; 3 lists every
-- holiday, 4 those in month @MONTH of year @YEAR: HOLIDAY_ID, HOLIDAY_DATE (dd/mm/yyyy),
-- HOLIDAY_DAY (the day of the month) and DAY_NAME, by date.
CREATE PROCEDURE teltatix_spHolidays
    @CALL_TYPE INT = NULL,
    @HolidayDate NVARCHAR(20) = NULL,
    @strHolidayId NVARCHAR(20) = NULL,
    @strHolidayDate NVARCHAR(20) = NULL,
    @YEAR INT = NULL,
    @MONTH INT = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Day DATETIME
    IF @CALL_TYPE = 1
    BEGIN
        IF ISDATE(@HolidayDate) = 0
        BEGIN
            SELECT 0 AS HOLIDAY_ID
            RETURN
        END
        SET @Day = CONVERT(DATETIME, @HolidayDate, 103)
        IF EXISTS (SELECT 1 FROM MST_HOLIDAYS WHERE HOLIDAY_DATE = @Day)
            SELECT 0 AS HOLIDAY_ID
        ELSE
        BEGIN
            INSERT INTO MST_HOLIDAYS (HOLIDAY_DATE) VALUES (@Day)
            SELECT CAST(SCOPE_IDENTITY() AS INT) AS HOLIDAY_ID
        END
    END
    ELSE IF @CALL_TYPE = 2
    BEGIN
        IF ISNULL(@strHolidayId, '') <> ''
            DELETE FROM MST_HOLIDAYS WHERE HOLIDAY_ID = @strHolidayId
        ELSE IF ISDATE(@strHolidayDate) = 1
            DELETE FROM MST_HOLIDAYS WHERE HOLIDAY_DATE = CONVERT(DATETIME, @strHolidayDate, 103)
        SELECT CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS SUCCESS
    END
    ELSE IF @CALL_TYPE IN (3, 4)
        SELECT HOLIDAY_ID, CONVERT(VARCHAR(10), HOLIDAY_DATE, 103) AS HOLIDAY_DATE, DAY(HOLIDAY_DATE) AS HOLIDAY_DAY,
               DATENAME(WEEKDAY, HOLIDAY_DATE) AS DAY_NAME
        FROM MST_HOLIDAYS
        WHERE @CALL_TYPE = 3 OR (YEAR(HOLIDAY_DATE) = @YEAR AND MONTH(HOLIDAY_DATE) = @MONTH)
        ORDER BY MST_HOLIDAYS.HOLIDAY_DATE
END
GO

-- A bank payment file, written by PaymentFiles as FILE_NAME with its extension into the year's
-- folder under PAYMENT_FILES_PATH, holding the payment lines (PAYMENT_LINE) whose FILE_ID it is.
-- BANK_TYPE is the bank (1 BBM, 2 RBSI, 3 cheques) and FILE_TYPE its format (BBM: 1 BACS, 2 CHAPS,
-- 3 international (SIF); RBSI: 2 bulk BACS, 4 CHAPS; 5 cheques). FILE_STATUS: 1 new, 2 downloaded,
-- 3 accepted by the bank, 4 rejected, 5 deleted, 8 cheques to print. BBNINSNUM is the bank's
-- instruction number for it; REPLACED_BY_FILE_ID the file its lines went to when their value date
-- changed.
CREATE TABLE PAYMENT_FILE (
    FILE_ID INT IDENTITY(1,1) PRIMARY KEY,
    FILE_NAME NVARCHAR(50) NULL,
    EXTENSION NVARCHAR(10) NULL,
    BANK_TYPE INT NULL,
    FILE_TYPE NVARCHAR(20) NULL,
    TOTAL_AMOUNT DECIMAL(18,2) NOT NULL DEFAULT 0,
    PAYING_BANK_ID INT NULL,
    FILE_STATUS INT NOT NULL DEFAULT 1,
    VALUE_DATE DATETIME NULL,
    BBNINSNUM NVARCHAR(50) NULL,
    REPLACED_BY_FILE_ID INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- @CALLTYPE: 1 registers a file that PaymentFiles writes: bank @BANK_TYPE, format @FileType, status
-- @FILE_STATUS, paid from @PAYING_BANK_ID, holding the payment lines @PAYMENT_LINE_IDS (ids separated
-- by ','; what is not the id of a line waiting for a file is passed over). It returns the new
-- FILE_ID as SUCCESS and FILE_NAME, @FileNamePrefix followed by the id in six digits; the total is
-- that of the lines, the value date their earliest. SUCCESS is 0 when none of the ids is a line
-- waiting for a file. 2 returns the payment lines of company @COMPANY_ID that are in a file, with
-- the file's name and status and the value date they were paid on, by file. 3 lists the new files to download, with the path of each
-- under PAYMENT_FILES_PATH (FILE_PATH).
CREATE PROCEDURE icml_spPaymentFiles
    @CALLTYPE NVARCHAR(10) = NULL,
    @FileType NVARCHAR(20) = NULL,
    @FileNamePrefix NVARCHAR(20) = NULL,
    @EXTENSION NVARCHAR(10) = NULL,
    @BANK_TYPE NVARCHAR(10) = NULL,
    @TOTAL_AMOUNT NVARCHAR(30) = NULL,
    @PAYMENT_LINE_IDS NVARCHAR(MAX) = NULL,
    @PAYING_BANK_ID NVARCHAR(20) = NULL,
    @FILE_STATUS NVARCHAR(10) = NULL,
    @COMPANY_ID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Lines TABLE (PAYMENT_LINE_ID INT)
    DECLARE @Item INT, @Line NVARCHAR(50), @Id INT, @Name NVARCHAR(50), @Total DECIMAL(18,2), @Value DATETIME
    IF @CALLTYPE = '1'
    BEGIN
        SET @Item = 1
        SET @Line = dbo.teltatix_fnListItem(@PAYMENT_LINE_IDS, ',', @Item)
        WHILE @Line IS NOT NULL
        BEGIN
            IF ISNUMERIC(@Line) = 1
                INSERT INTO @Lines (PAYMENT_LINE_ID)
                SELECT PAYMENT_LINE_ID FROM PAYMENT_LINE WHERE PAYMENT_LINE_ID = @Line AND FILE_ID IS NULL
            SET @Item = @Item + 1
            SET @Line = dbo.teltatix_fnListItem(@PAYMENT_LINE_IDS, ',', @Item)
        END
        IF NOT EXISTS (SELECT 1 FROM @Lines)
        BEGIN
            SELECT 0 AS SUCCESS, '' AS FILE_NAME
            RETURN
        END
        INSERT INTO PAYMENT_FILE (EXTENSION, BANK_TYPE, FILE_TYPE, PAYING_BANK_ID, FILE_STATUS)
        VALUES (@EXTENSION, @BANK_TYPE, @FileType, NULLIF(@PAYING_BANK_ID, ''), ISNULL(NULLIF(@FILE_STATUS, ''), '1'))
        SET @Id = SCOPE_IDENTITY()
        SET @Name = ISNULL(@FileNamePrefix, '') + CASE WHEN @Id < 1000000 THEN RIGHT('00000' + CAST(@Id AS NVARCHAR(10)), 6) ELSE CAST(@Id AS NVARCHAR(10)) END
        UPDATE PAYMENT_LINE SET FILE_ID = @Id WHERE PAYMENT_LINE_ID IN (SELECT PAYMENT_LINE_ID FROM @Lines)
        SELECT @Total = SUM(NET_AMOUNT_TO_PAY), @Value = MIN(ISNULL(VALUE_DATE, CONVERT(DATETIME, CONVERT(VARCHAR(10), GETDATE(), 103), 103)))
        FROM PAYMENT_LINE WHERE FILE_ID = @Id
        UPDATE PAYMENT_FILE SET FILE_NAME = @Name, TOTAL_AMOUNT = @Total, VALUE_DATE = @Value WHERE FILE_ID = @Id
        SELECT @Id AS SUCCESS, @Name AS FILE_NAME
    END
    ELSE IF @CALLTYPE = '2'
        SELECT F.FILE_ID, F.FILE_NAME, F.FILE_STATUS, L.PAYMENT_LINE_ID, L.MASTER_ID,
               dbo.teltatix_fnPayeeName(L.PAYEE_TYPE, L.MASTER_ID) AS sub_Name, L.TO_ACC_NAME, L.TO_ACC_NUMBER,
               L.SORT_CODE, L.NET_AMOUNT_TO_PAY, CONVERT(VARCHAR(10), ISNULL(L.VALUE_DATE, F.CREATION_DATE), 103) AS VALUE_DATE
        FROM PAYMENT_LINE L
        INNER JOIN PAYMENT_FILE F ON F.FILE_ID = L.FILE_ID
        LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = L.MASTER_ID AND L.PAYEE_TYPE = 1
        WHERE L.COMPANY_ID = @COMPANY_ID
        ORDER BY F.FILE_ID, L.PAYMENT_LINE_ID
    ELSE IF @CALLTYPE = '3'
        SELECT FILE_ID, FILE_NAME, EXTENSION, CAST(YEAR(CREATION_DATE) AS NVARCHAR(4)) + '\' + FILE_NAME + '.' + EXTENSION AS FILE_PATH,
               TOTAL_AMOUNT, CONVERT(VARCHAR(10), CREATION_DATE, 103) AS CREATION_DATE
        FROM PAYMENT_FILE WHERE FILE_STATUS = 1
        ORDER BY FILE_ID
END
GO

-- @CALLTYPE, as the payment file pages choose it (dates dd/mm/yyyy; a blank filter takes any):
--  1 lists the files with their STATUS (New, Downloaded, Accepted, Rejected, Deleted, Cheques),
--    the count of their LINES and the paying account: file @FILE_ID ('' or '0' any), created on or
--    after @START_DATE, of value date @VALUE_DATE, of total @AMOUNT, of status @STATUS or, where
--    any of them is '1' or 'True', of the statuses flagged: @DOWNLOADED (new and downloaded),
--    @ACCEPTED, @REJECTED, @DELETED. @ORDER_BY sorts them: FILE_NAME, TOTAL_AMOUNT, CREATION_DATE
--    or VALUE_DATE, each with or without DESC; newest first otherwise.
--  2 returns file @FILE_ID as 1 lists it, and its payment lines (those of value date @VALUE_DATE).
--  3 records the bank's instruction number @BBNINSNUM for file @FILE_ID and gives it status
--    @FILE_STATUS ('' keeps it), for company @CompanyId's year @FinYearId; 4 gives file @FILE_ID
--    status @STATUS (1, 2, 3, 4, 5 or 8). Deleting a file (status 5) gives its lines back to be
--    written again. SUCCESS 1, or 0 when there is no such file or status.
--  5 moves the lines of file @FILE_ID to value date @VALUE_DATE and back to the lines waiting for a
--    file, deletes file @FILE_ID and records @NEW_FILE_ID as the file that replaces it. SUCCESS is
--    the count of lines moved, 0 when there are none or @VALUE_DATE is not a date.
--  6 saves the bank's references @SDPREFDETAILS (items PAYMENT_LINE_ID~reference separated by ',')
--    on the lines of file @FILE_ID: SUCCESS the count saved, UNSUCCESS the count of items that name
--    no line of the file.
--  9 returns the payment lines waiting for a file: of payment type @PAYMENT_TYPE, paid from
--    @PAYING_BANK_ID ('0' any), of value date @VALUE_DATE, with the payee's bank account and
--    address and the paying account, the value date (SDP_Value_Date) and today (SDP_Creation_Date)
--    as yyyymmdd, by line. @BANK_TYPE and @FILE_ID are the file's own, not needed to pick them.
CREATE PROCEDURE icml_spSearchPaymentFiles
    @CALLTYPE NVARCHAR(10) = NULL,
    @FILE_ID NVARCHAR(20) = NULL,
    @NEW_FILE_ID NVARCHAR(20) = NULL,
    @BANK_TYPE NVARCHAR(10) = NULL,
    @PAYMENT_TYPE NVARCHAR(10) = NULL,
    @PAYING_BANK_ID NVARCHAR(20) = NULL,
    @START_DATE NVARCHAR(20) = NULL,
    @VALUE_DATE NVARCHAR(20) = NULL,
    @AMOUNT NVARCHAR(30) = NULL,
    @STATUS NVARCHAR(10) = NULL,
    @DELETED NVARCHAR(10) = NULL,
    @ACCEPTED NVARCHAR(10) = NULL,
    @REJECTED NVARCHAR(10) = NULL,
    @DOWNLOADED NVARCHAR(10) = NULL,
    @ORDER_BY NVARCHAR(50) = NULL,
    @BBNINSNUM NVARCHAR(50) = NULL,
    @FILE_STATUS NVARCHAR(10) = NULL,
    @CompanyId NVARCHAR(20) = NULL,
    @FinYearId NVARCHAR(20) = NULL,
    @SDPREFDETAILS NVARCHAR(MAX) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Flagged TABLE (FILE_STATUS INT)
    DECLARE @Id INT, @Start DATETIME, @Value DATETIME, @Count INT, @Saved INT, @Item INT, @Entry NVARCHAR(200),
        @Line NVARCHAR(50)
    SET @Id = CAST(ISNULL(NULLIF(@FILE_ID, ''), '0') AS INT)
    IF ISDATE(@START_DATE) = 1 SET @Start = CONVERT(DATETIME, @START_DATE, 103)
    IF ISDATE(@VALUE_DATE) = 1 SET @Value = CONVERT(DATETIME, @VALUE_DATE, 103)
    IF @CALLTYPE IN ('1', '2')
    BEGIN
        IF dbo.teltatix_fnYes(@DOWNLOADED) = 1 INSERT INTO @Flagged (FILE_STATUS) SELECT 1 UNION ALL SELECT 2
        IF dbo.teltatix_fnYes(@ACCEPTED) = 1 INSERT INTO @Flagged (FILE_STATUS) VALUES (3)
        IF dbo.teltatix_fnYes(@REJECTED) = 1 INSERT INTO @Flagged (FILE_STATUS) VALUES (4)
        IF dbo.teltatix_fnYes(@DELETED) = 1 INSERT INTO @Flagged (FILE_STATUS) VALUES (5)
        SELECT F.FILE_ID, F.FILE_NAME, F.EXTENSION, F.BANK_TYPE, F.FILE_TYPE, F.TOTAL_AMOUNT, F.FILE_STATUS,
               CASE F.FILE_STATUS WHEN 1 THEN 'New' WHEN 2 THEN 'Downloaded' WHEN 3 THEN 'Accepted' WHEN 4 THEN 'Rejected'
                    WHEN 5 THEN 'Deleted' WHEN 8 THEN 'Cheques' ELSE '' END AS STATUS,
               CAST((SELECT COUNT(*) FROM PAYMENT_LINE L WHERE L.FILE_ID = F.FILE_ID) AS INT) AS LINES,
               CONVERT(VARCHAR(10), F.CREATION_DATE, 103) AS CREATION_DATE, CONVERT(VARCHAR(10), F.VALUE_DATE, 103) AS VALUE_DATE,
               F.BBNINSNUM, F.PAYING_BANK_ID, B.BANK_NAME AS PAYING_BANK_NAME, B.ACC_NUMBER AS PAYING_ACC_NUMBER, F.REPLACED_BY_FILE_ID
        FROM PAYMENT_FILE F LEFT OUTER JOIN MST_INTERNAL_BANK B ON B.BANK_ID = F.PAYING_BANK_ID
        WHERE (@Id = 0 OR F.FILE_ID = @Id)
          AND (@CALLTYPE = '2' OR ((@Start IS NULL OR F.CREATION_DATE >= @Start)
               AND (@Value IS NULL OR F.VALUE_DATE = @Value)
               AND (ISNULL(@AMOUNT, '') = '' OR F.TOTAL_AMOUNT = @AMOUNT)
               AND (ISNULL(@STATUS, '') = '' OR F.FILE_STATUS = @STATUS)
               AND (NOT EXISTS (SELECT 1 FROM @Flagged) OR EXISTS (SELECT 1 FROM @Flagged X WHERE X.FILE_STATUS = F.FILE_STATUS))))
        ORDER BY CASE WHEN @ORDER_BY = 'FILE_NAME' THEN F.FILE_NAME END, CASE WHEN @ORDER_BY = 'FILE_NAME DESC' THEN F.FILE_NAME END DESC,
                 CASE WHEN @ORDER_BY = 'TOTAL_AMOUNT' THEN F.TOTAL_AMOUNT END, CASE WHEN @ORDER_BY = 'TOTAL_AMOUNT DESC' THEN F.TOTAL_AMOUNT END DESC,
                 CASE WHEN @ORDER_BY = 'CREATION_DATE' THEN F.CREATION_DATE END, CASE WHEN @ORDER_BY = 'CREATION_DATE DESC' THEN F.CREATION_DATE END DESC,
                 CASE WHEN @ORDER_BY = 'VALUE_DATE' THEN F.VALUE_DATE END, CASE WHEN @ORDER_BY = 'VALUE_DATE DESC' THEN F.VALUE_DATE END DESC,
                 F.FILE_ID DESC
        IF @CALLTYPE = '2'
            SELECT L.PAYMENT_LINE_ID, L.MASTER_ID, dbo.teltatix_fnPayeeName(L.PAYEE_TYPE, L.MASTER_ID) AS sub_Name,
                   L.TO_BANK_NAME, L.TO_ACC_NAME, L.TO_ACC_NUMBER, L.SORT_CODE, L.NET_AMOUNT_TO_PAY, L.INV_NO,
                   CONVERT(VARCHAR(10), L.VALUE_DATE, 103) AS VALUE_DATE, L.SDP_REFERENCE
            FROM PAYMENT_LINE L LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = L.MASTER_ID AND L.PAYEE_TYPE = 1
            WHERE L.FILE_ID = @Id AND (@Value IS NULL OR L.VALUE_DATE = @Value)
            ORDER BY L.PAYMENT_LINE_ID
    END
    ELSE IF @CALLTYPE IN ('3', '4')
    BEGIN
        SET @Count = CASE WHEN @CALLTYPE = '3' THEN ISNULL(NULLIF(@FILE_STATUS, ''), '0') ELSE @STATUS END
        IF NOT EXISTS (SELECT 1 FROM PAYMENT_FILE WHERE FILE_ID = @Id)
           OR (@Count NOT IN (1, 2, 3, 4, 5, 8) AND NOT (@CALLTYPE = '3' AND @Count = 0))
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        IF @CALLTYPE = '3' UPDATE PAYMENT_FILE SET BBNINSNUM = @BBNINSNUM WHERE FILE_ID = @Id
        IF @Count <> 0 UPDATE PAYMENT_FILE SET FILE_STATUS = @Count WHERE FILE_ID = @Id
        IF @Count = 5 UPDATE PAYMENT_LINE SET FILE_ID = NULL WHERE FILE_ID = @Id
        SELECT 1 AS SUCCESS
    END
    ELSE IF @CALLTYPE = '5'
    BEGIN
        SELECT @Count = COUNT(*) FROM PAYMENT_LINE WHERE FILE_ID = @Id
        IF @Value IS NULL OR @Count = 0
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        UPDATE PAYMENT_LINE SET VALUE_DATE = @Value, FILE_ID = NULL WHERE FILE_ID = @Id
        UPDATE PAYMENT_FILE SET FILE_STATUS = 5, REPLACED_BY_FILE_ID = NULLIF(NULLIF(@NEW_FILE_ID, ''), '0') WHERE FILE_ID = @Id
        SELECT @Count AS SUCCESS
    END
    ELSE IF @CALLTYPE = '6'
    BEGIN
        SET @Count = 0
        SET @Saved = 0
        SET @Item = 1
        SET @Entry = dbo.teltatix_fnListItem(@SDPREFDETAILS, ',', @Item)
        WHILE @Entry IS NOT NULL
        BEGIN
            SET @Line = dbo.teltatix_fnListItem(@Entry, '~', 1)
            IF ISNUMERIC(@Line) = 1 AND EXISTS (SELECT 1 FROM PAYMENT_LINE WHERE PAYMENT_LINE_ID = @Line AND FILE_ID = @Id)
            BEGIN
                UPDATE PAYMENT_LINE SET SDP_REFERENCE = dbo.teltatix_fnListItem(@Entry, '~', 2) WHERE PAYMENT_LINE_ID = @Line
                SET @Saved = @Saved + 1
            END
            ELSE IF LTRIM(RTRIM(@Entry)) <> ''
                SET @Count = @Count + 1
            SET @Item = @Item + 1
            SET @Entry = dbo.teltatix_fnListItem(@SDPREFDETAILS, ',', @Item)
        END
        SELECT @Saved AS SUCCESS, @Count AS UNSUCCESS
    END
    ELSE IF @CALLTYPE = '9'
        SELECT L.PAYMENT_TYPES_ID, L.PAYMENT_LINE_ID, L.NET_AMOUNT_TO_PAY, L.SORT_CODE, L.TO_ACC_NUMBER, L.TO_ACC_NAME, L.TO_BANK_NAME,
               A.ADDRESS_1 AS BANK_ADDRESS_LINE_1, A.ADDRESS_2 AS BANK_ADDRESS_LINE_2, A.ADDRESS_3 AS BANK_ADDRESS_LINE_3,
               S.ADDRESS1 AS ADD_1, S.ADDRESS2 AS ADD_2, S.ADDRESS3 AS ADD_3, A.ROLL_NUMBER,
               dbo.teltatix_fnPayeeName(L.PAYEE_TYPE, L.MASTER_ID) AS sub_Name, L.SWIFT_CODE, A.BIC,
               L.INV_NO AS inv_No, P.ACC_NUMBER AS FROM_ACC_NUMBER, P.SORT_CODE AS FROM_SORT_CODE,
               CONVERT(VARCHAR(8), ISNULL(L.VALUE_DATE, GETDATE()), 112) AS SDP_Value_Date,
               CONVERT(VARCHAR(8), GETDATE(), 112) AS SDP_Creation_Date
        FROM PAYMENT_LINE L
        LEFT OUTER JOIN MST_BANK A ON A.BANK_ID = L.BANK_ID
        LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = L.MASTER_ID AND L.PAYEE_TYPE = 1
        LEFT OUTER JOIN MST_INTERNAL_BANK P ON P.BANK_ID = L.PAYING_BANK_ID
        WHERE L.FILE_ID IS NULL AND L.PAYMENT_TYPES_ID = @PAYMENT_TYPE
          AND (ISNULL(@PAYING_BANK_ID, '0') IN ('', '0') OR L.PAYING_BANK_ID = @PAYING_BANK_ID)
          AND (@Value IS NULL OR L.VALUE_DATE = @Value)
        ORDER BY L.PAYMENT_LINE_ID
END
GO

-- A batch in which the deductions taken from sub-contractors between START_DATE and END_DATE are
-- paid over: those under CIS (IS_CIS 1) or the other deductions (IS_CIS 0). IS_PAID 1 once every
-- sub-contractor's line of it (DEDUCTION_BATCH_DETAIL) is paid.
CREATE TABLE DEDUCTION_BATCH (
    BATCH_ID INT IDENTITY(1,1) PRIMARY KEY,
    BATCH_NAME NVARCHAR(100) NOT NULL,
    IS_CIS BIT NOT NULL DEFAULT 1,
    START_DATE DATETIME NOT NULL,
    END_DATE DATETIME NOT NULL,
    IS_PAID BIT NOT NULL DEFAULT 0,
    PAID_DATE DATETIME NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- A sub-contractor's line of a deduction batch: DEDUCTION_AMOUNT the deductions it took in,
-- AMOUNT the amount to pay over, PAID_AMOUNT what was paid.
CREATE TABLE DEDUCTION_BATCH_DETAIL (
    BATCH_DETAIL_ID INT IDENTITY(1,1) PRIMARY KEY,
    BATCH_ID INT NOT NULL,
    SUB_CONTRACTOR_ID INT NOT NULL,
    DEDUCTION_AMOUNT DECIMAL(18,2) NOT NULL DEFAULT 0,
    AMOUNT DECIMAL(18,2) NOT NULL DEFAULT 0,
    PAID_AMOUNT DECIMAL(18,2) NULL,
    IS_PAID BIT NOT NULL DEFAULT 0
)
GO
