-- Chart of accounts: the accounting companies and their financial years, the accounts (groups and
-- ledgers) and the activities that post to them.

-- An accounting company, keeping the accounts of company ICM_CMP_ID (MST_COMPANY).
CREATE TABLE AC_COMPANY (
    CMP_ID_PK INT IDENTITY(1,1) PRIMARY KEY,
    CMP_NAME NVARCHAR(200) NOT NULL,
    ICM_CMP_ID INT NULL
)
GO

-- A financial year of accounting company CMP_FYEAR_CMP_FK; CMP_FYEAR_IS_BOOKS_CLOSED 1 once its
-- books are closed.
CREATE TABLE AC_CMP_FINANCIAL_YEAR (
    CMP_FYEAR_ID_PK INT IDENTITY(1,1) PRIMARY KEY,
    CMP_FYEAR_CMP_FK INT NOT NULL,
    CMP_FYEAR_DATE_START DATETIME NOT NULL,
    CMP_FYEAR_DATE_END DATETIME NOT NULL,
    CMP_FYEAR_IS_BOOKS_CLOSED BIT NOT NULL DEFAULT 0
)
GO

-- An account: a group (COA_IS_GROUP 1) or a ledger (0), at depth COA_DEPTH_LEVEL of the tree.
CREATE TABLE AC_COA (
    COA_ID_PK INT IDENTITY(1,1) PRIMARY KEY,
    COA_NAME NVARCHAR(200) NOT NULL,
    COA_MAPPING_NO NVARCHAR(50) NULL,
    COA_IS_GROUP BIT NOT NULL DEFAULT 0,
    COA_DEPTH_LEVEL INT NULL
)
GO

-- The accounting of an activity (USER_ACTION_RIGHTS with IS_ACCOUNT_ACTIVITY 1), one row an
-- activity.
CREATE TABLE AC_MASTER (
    AM_ID_PK INT IDENTITY(1,1) PRIMARY KEY,
    AM_ACTIVITY_ID_FK INT NOT NULL
)
GO

-- @CALL_TYPE: 8 lists the financial years of accounting company @cmp_id_pk; 22 returns its year
-- @COA_CMP_CMP_FYEAR_FK; 24 returns its year that today falls in. Each year comes with its dates
-- (dd/mm/yyyy) as cmp_Financial_Year ('start - end'), Start_Date and End_Date, and status OPEN or
-- CLOSED; years are in date order.
CREATE PROCEDURE AC_PS_COA
    @CALL_TYPE INT = NULL,
    @cmp_id_pk NVARCHAR(20) = NULL,
    @COA_CMP_CMP_FYEAR_FK NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @CALL_TYPE = 8 OR @CALL_TYPE = 22 OR @CALL_TYPE = 24
        SELECT CMP_FYEAR_ID_PK AS cmp_fyear_id_pk, CMP_FYEAR_CMP_FK,
               CONVERT(VARCHAR(10), CMP_FYEAR_DATE_START, 103) + ' - ' + CONVERT(VARCHAR(10), CMP_FYEAR_DATE_END, 103) AS cmp_Financial_Year,
               CONVERT(VARCHAR(10), CMP_FYEAR_DATE_START, 103) AS Start_Date, CONVERT(VARCHAR(10), CMP_FYEAR_DATE_END, 103) AS End_Date,
               CASE WHEN CMP_FYEAR_IS_BOOKS_CLOSED = 1 THEN 'CLOSED' ELSE 'OPEN' END AS status
        FROM AC_CMP_FINANCIAL_YEAR
        WHERE CAST(CMP_FYEAR_CMP_FK AS NVARCHAR(20)) = @cmp_id_pk
          AND (@CALL_TYPE = 8
               OR (@CALL_TYPE = 22 AND CAST(CMP_FYEAR_ID_PK AS NVARCHAR(20)) = @COA_CMP_CMP_FYEAR_FK)
               OR (@CALL_TYPE = 24 AND CMP_FYEAR_DATE_START <= GETDATE() AND GETDATE() < DATEADD(DAY, 1, CMP_FYEAR_DATE_END)))
        ORDER BY CMP_FYEAR_DATE_START
END
GO
