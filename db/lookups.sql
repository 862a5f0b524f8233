-- Lookups and contractor import templates: the columns a contractor's sheet can be imported into,
-- each contractor's template (which of its sheet's columns holds which import column), and the
-- lists of MasterPopulate that read a procedure of their own.

-- The columns an imported sheet can hold; IS_MANDATORY 1 for those every sheet must have. The
-- template pages offer these, so they ship with the database.
CREATE TABLE MST_IMPORT_COLUMNS (
    COLUMN_ID_PK INT IDENTITY(1,1) PRIMARY KEY,
    COLUMN_NAME NVARCHAR(100) NOT NULL,
    IS_MANDATORY BIT NOT NULL DEFAULT 0
)
GO

INSERT INTO MST_IMPORT_COLUMNS (COLUMN_NAME, IS_MANDATORY) VALUES ('Sub-contractor code', 1)
INSERT INTO MST_IMPORT_COLUMNS (COLUMN_NAME, IS_MANDATORY) VALUES ('Sub-contractor name', 1)
INSERT INTO MST_IMPORT_COLUMNS (COLUMN_NAME, IS_MANDATORY) VALUES ('Amount', 1)
INSERT INTO MST_IMPORT_COLUMNS (COLUMN_NAME, IS_MANDATORY) VALUES ('Units', 0)
INSERT INTO MST_IMPORT_COLUMNS (COLUMN_NAME, IS_MANDATORY) VALUES ('Rate', 0)
INSERT INTO MST_IMPORT_COLUMNS (COLUMN_NAME, IS_MANDATORY) VALUES ('Period end date', 0)
GO

-- The contractors that have an import template, one row each.
CREATE TABLE CONTRACTOR_IMPORT_TEMPLATE (
    CONTRACTOR_ID INT NOT NULL PRIMARY KEY,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE(),
    UPDATION_DATE DATETIME NULL
)
GO

-- A contractor's import template, one row a column in the order saved: its sheet's column
-- MAPPING_COLUMN_NAME holds import column COLUMN_ID. EXCELPATH is the file name the template's
-- blank sheet is written to (UploadTemplate.WriteInExcelFile) and offered for download under.
CREATE TABLE MST_IMPORT_STANDARD_TEMPLATE (
    TEMPLATE_ID INT IDENTITY(1,1) PRIMARY KEY,
    CONTRACTOR_ID INT NOT NULL,
    COLUMN_ID INT NOT NULL,
    MAPPING_COLUMN_NAME NVARCHAR(200) NOT NULL,
    EXCELPATH NVARCHAR(500) NULL
)
GO

-- Saves the import template of contractor @CONT_ID in place of the one it has: @COL_ID lists
-- import column ids and @COLUMN_NAME the names its sheet gives them, in the same order, separated
-- by commas (a trailing comma is allowed). Returns 1 when saved, 0 when a column is chosen twice,
-- -1 when the lists do not pair up or name a column that is not an import column; nothing is
-- saved but on 1. The sheet's file name (EXCELPATH) is IMPORT_TEMPLATE_<contractor id>.xls.
CREATE PROCEDURE teltatix_spSaveTemplate
    @CONT_ID INT = NULL,
    @COL_ID NVARCHAR(4000) = NULL,
    @COLUMN_NAME NVARCHAR(4000) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Cols TABLE (POS INT, COLUMN_ID NVARCHAR(20), MAPPING_COLUMN_NAME NVARCHAR(200))
    DECLARE @i INT, @Id NVARCHAR(20), @Name NVARCHAR(200)
    SET @i = 1
    WHILE 1 = 1
    BEGIN
        SET @Id = dbo.teltatix_fnListItem(@COL_ID, ',', @i)
        SET @Name = dbo.teltatix_fnListItem(@COLUMN_NAME, ',', @i)
        IF @Id IS NULL AND @Name IS NULL BREAK
        IF ISNULL(@Id, '') <> '' OR ISNULL(@Name, '') <> ''
            INSERT INTO @Cols (POS, COLUMN_ID, MAPPING_COLUMN_NAME) VALUES (@i, @Id, @Name)
        SET @i = @i + 1
    END
    IF NOT EXISTS (SELECT 1 FROM @Cols)
       OR EXISTS (SELECT 1 FROM @Cols T WHERE ISNULL(T.MAPPING_COLUMN_NAME, '') = ''
                  OR NOT EXISTS (SELECT 1 FROM MST_IMPORT_COLUMNS C WHERE CAST(C.COLUMN_ID_PK AS NVARCHAR(20)) = T.COLUMN_ID))
    BEGIN
        SELECT -1 AS SUCCESS
        RETURN
    END
    IF EXISTS (SELECT COLUMN_ID FROM @Cols GROUP BY COLUMN_ID HAVING COUNT(*) > 1)
    BEGIN
        SELECT 0 AS SUCCESS
        RETURN
    END
    DELETE FROM MST_IMPORT_STANDARD_TEMPLATE WHERE CONTRACTOR_ID = @CONT_ID
    INSERT INTO MST_IMPORT_STANDARD_TEMPLATE (CONTRACTOR_ID, COLUMN_ID, MAPPING_COLUMN_NAME, EXCELPATH)
    SELECT @CONT_ID, CAST(COLUMN_ID AS INT), MAPPING_COLUMN_NAME, 'IMPORT_TEMPLATE_' + CAST(@CONT_ID AS VARCHAR(10)) + '.xls'
    FROM @Cols ORDER BY POS
    IF EXISTS (SELECT 1 FROM CONTRACTOR_IMPORT_TEMPLATE WHERE CONTRACTOR_ID = @CONT_ID)
        UPDATE CONTRACTOR_IMPORT_TEMPLATE SET UPDATION_DATE = GETDATE() WHERE CONTRACTOR_ID = @CONT_ID
    ELSE
        INSERT INTO CONTRACTOR_IMPORT_TEMPLATE (CONTRACTOR_ID) VALUES (@CONT_ID)
    SELECT 1 AS SUCCESS
END
GO

-- @Call_Type: 1 lists the columns of contractor @cont_id's import template in the order saved,
-- each sheet column (MAPPING_COLUMN_NAME) with its import column; 2 returns its sheet's column
-- names in that order, separated by '$', as COLUMN_NAMES (no row when it has no template); 3
-- returns the import column its sheet's column @COLUMN_NAME holds (no row when none).
CREATE PROCEDURE teltatix_spGetColName
    @cont_id INT = NULL,
    @COLUMN_NAME NVARCHAR(200) = NULL,
    @Call_Type INT = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Names NVARCHAR(4000), @At INT
    IF @Call_Type = 1
        SELECT T.MAPPING_COLUMN_NAME, C.COLUMN_ID_PK, C.COLUMN_NAME, CAST(C.IS_MANDATORY AS INT) AS IS_MANDATORY
        FROM MST_IMPORT_STANDARD_TEMPLATE T INNER JOIN MST_IMPORT_COLUMNS C ON C.COLUMN_ID_PK = T.COLUMN_ID
        WHERE T.CONTRACTOR_ID = @cont_id
        ORDER BY T.TEMPLATE_ID
    ELSE IF @Call_Type = 2
    BEGIN
        SELECT @At = MIN(TEMPLATE_ID) FROM MST_IMPORT_STANDARD_TEMPLATE WHERE CONTRACTOR_ID = @cont_id
        WHILE @At IS NOT NULL
        BEGIN
            SELECT @Names = ISNULL(@Names + '$', '') + MAPPING_COLUMN_NAME FROM MST_IMPORT_STANDARD_TEMPLATE WHERE TEMPLATE_ID = @At
            SELECT @At = MIN(TEMPLATE_ID) FROM MST_IMPORT_STANDARD_TEMPLATE WHERE CONTRACTOR_ID = @cont_id AND TEMPLATE_ID > @At
        END
        IF @Names IS NOT NULL SELECT @Names AS COLUMN_NAMES
    END
    ELSE IF @Call_Type = 3
        SELECT C.COLUMN_ID_PK, C.COLUMN_NAME
        FROM MST_IMPORT_STANDARD_TEMPLATE T INNER JOIN MST_IMPORT_COLUMNS C ON C.COLUMN_ID_PK = T.COLUMN_ID
        WHERE T.CONTRACTOR_ID = @cont_id AND T.MAPPING_COLUMN_NAME = LTRIM(RTRIM(ISNULL(@COLUMN_NAME, '')))
END
GO

-- The payment types a payment line can use: with @Is_ChequePayment 1 the active payment types
-- (MST_PAYMENT_TYPES) whose name holds 'Cheque'; otherwise the other active payment types, when
-- @BankId is an active bank account (MST_BANK), and none when it is not.
CREATE PROCEDURE icml_spPaymentType_For_SubContractor
    @Is_ChequePayment INT = 0,
    @BankId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @Is_ChequePayment = 1
        SELECT PAYMENT_TYPES_ID, SHORT_NAME FROM MST_PAYMENT_TYPES
        WHERE STATUS = 1 AND ISDELETED = 0 AND NAME LIKE '%Cheque%'
        ORDER BY SHORT_NAME
    ELSE
        SELECT PAYMENT_TYPES_ID, SHORT_NAME FROM MST_PAYMENT_TYPES
        WHERE STATUS = 1 AND ISDELETED = 0 AND NAME NOT LIKE '%Cheque%'
          AND EXISTS (SELECT 1 FROM MST_BANK B WHERE CAST(B.BANK_ID AS NVARCHAR(20)) = @BankId AND B.ISACTIVE = 1)
        ORDER BY SHORT_NAME
END
GO

-- @CALLTYPE 1 lists the sub-contractors (not deleted) that IR35 applies to, by name.
CREATE PROCEDURE icml_getHighlyPaidContSubContList
    @CALLTYPE NVARCHAR(10) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @CALLTYPE = '1'
        SELECT SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(FIRST_NAME, MIDDLE_NAME, LAST_NAME) AS SUB_CONTRACTOR_NAME
        FROM SUB_CONTRACTOR
        WHERE IS_DELETED = 0 AND IS_IR35_APPLIED = 1
        ORDER BY SUB_CONTRACTOR_NAME
END
GO
