-- Chart of accounts: the accounting companies and their financial years, the accounts (groups and
-- ledgers), the vouchers that post to them with the ledger statements drawn from them, and the
-- activities that post to them. Ids that the pages send arrive as text; dates as dd/mm/yyyy.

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

-- An account of the chart: a head (COA_DEPTH_LEVEL 0, no parent), or a group (COA_IS_GROUP 1) or
-- a ledger (0) under group COA_PARENT_ID_FK, one level deeper. COA_MAPPING_NO, when given, names one
-- account of the whole chart. A ledger has an account type (AC_ACC_TYPE_FK). The four heads are
-- the chart's roots; every other account is made by the pages.
CREATE TABLE AC_COA (
    COA_ID_PK INT IDENTITY(1,1) PRIMARY KEY,
    COA_NAME NVARCHAR(200) NOT NULL,
    COA_MAPPING_NO NVARCHAR(50) NULL,
    COA_IS_GROUP BIT NOT NULL DEFAULT 0,
    COA_DEPTH_LEVEL INT NULL,
    COA_PARENT_ID_FK INT NULL,
    COA_PRINT_NAME NVARCHAR(200) NULL,
    COA_DESC NVARCHAR(500) NULL,
    AC_ACC_TYPE_FK INT NULL
)
GO

INSERT INTO AC_COA (COA_NAME, COA_PRINT_NAME, COA_MAPPING_NO, COA_IS_GROUP, COA_DEPTH_LEVEL) VALUES ('Assets', 'Assets', '1', 1, 0)
INSERT INTO AC_COA (COA_NAME, COA_PRINT_NAME, COA_MAPPING_NO, COA_IS_GROUP, COA_DEPTH_LEVEL) VALUES ('Liabilities', 'Liabilities', '2', 1, 0)
INSERT INTO AC_COA (COA_NAME, COA_PRINT_NAME, COA_MAPPING_NO, COA_IS_GROUP, COA_DEPTH_LEVEL) VALUES ('Income', 'Income', '3', 1, 0)
INSERT INTO AC_COA (COA_NAME, COA_PRINT_NAME, COA_MAPPING_NO, COA_IS_GROUP, COA_DEPTH_LEVEL) VALUES ('Expenses', 'Expenses', '4', 1, 0)
GO

-- The accounts accounting company COA_CMP_CMP_FK keeps in its financial year COA_CMP_CMP_FYEAR_FK,
-- one row (link) an account, with a ledger's opening balance COA_CMP_BAL_OPENING on side
-- COA_CMP_DR_CR ('Dr' or 'Cr'). Vouchers post to a ledger through its link of the year.
CREATE TABLE AC_CMP_COA (
    COA_CMP_ID_PK INT IDENTITY(1,1) PRIMARY KEY,
    COA_CMP_COA_FK INT NOT NULL,
    COA_CMP_CMP_FK INT NOT NULL,
    COA_CMP_CMP_FYEAR_FK INT NOT NULL,
    COA_CMP_DR_CR NVARCHAR(2) NULL,
    COA_CMP_BAL_OPENING DECIMAL(18,2) NULL
)
GO

-- Account types of ledgers; ACC_TYPE_GROUP_MAP lists the mapping numbers of the heads a type is
-- kept under. The journal pages offer types 2 and 4 (bank and cash) apart from the others.
CREATE TABLE AC_ACCOUNT_TYPE_MASTER (
    ACC_TYPE_ID_PK INT PRIMARY KEY,
    ACC_TYPE_DESC NVARCHAR(100) NOT NULL,
    ACC_TYPE_GROUP_MAP NVARCHAR(50) NULL
)
GO

INSERT INTO AC_ACCOUNT_TYPE_MASTER (ACC_TYPE_ID_PK, ACC_TYPE_DESC, ACC_TYPE_GROUP_MAP) VALUES
    (1, 'General', '1,2,3,4'), (2, 'Bank', '1'), (3, 'Stock', '1'), (4, 'Cash', '1'), (5, 'Debtors', '1'),
    (6, 'Creditors', '2'), (7, 'Sales', '3'), (8, 'Purchases', '4'), (9, 'Direct expenses', '4'),
    (10, 'Indirect expenses', '4'), (11, 'Duties and taxes', '2'), (12, 'Capital', '2')
GO

-- Categories of activities' accounting.
CREATE TABLE AC_MST_CATEGORY (
    AC_MST_CATEGORY_ID_PK INT IDENTITY(1,1) PRIMARY KEY,
    DESCRIPTION NVARCHAR(100) NOT NULL
)
GO

-- The accounting of an activity (USER_ACTION_RIGHTS with IS_ACCOUNT_ACTIVITY 1), one row an
-- activity: the account AM_COA_GROUP_ID (a group when AM_IS_GROUP is 1, else a ledger) it posts to
-- with action AM_ACTION, its account type and category.
CREATE TABLE AC_MASTER (
    AM_ID_PK INT IDENTITY(1,1) PRIMARY KEY,
    AM_ACTIVITY_ID_FK INT NOT NULL,
    AM_ACTION NVARCHAR(50) NULL,
    AM_COA_GROUP_ID INT NULL,
    AM_IS_GROUP BIT NOT NULL DEFAULT 0,
    ACC_TYPE_ID_FK INT NULL,
    AC_MST_CATEGORY_ID_FK INT NULL
)
GO

-- The accounts the transactions of an activity's accounting (AC_MASTER) post to.
CREATE TABLE AC_MASTER_TRANS (
    AMT_ID_PK INT IDENTITY(1,1) PRIMARY KEY,
    AMT_AM_FK INT NOT NULL,
    AMT_COA_FK INT NOT NULL
)
GO

-- Voucher types; a voucher's number (DOC_NO) is its type's prefix and its place among the
-- company's vouchers of that type in the year.
CREATE TABLE AC_TRANS_TYPE (
    TTYPE_ID_PK INT PRIMARY KEY,
    TTYPE_DESC NVARCHAR(50) NOT NULL,
    TTYPE_PREFIX NVARCHAR(10) NOT NULL
)
GO

INSERT INTO AC_TRANS_TYPE (TTYPE_ID_PK, TTYPE_DESC, TTYPE_PREFIX) VALUES
    (1, 'Journal', 'JV'), (2, 'Payment', 'PV'), (3, 'Receipt', 'RV'), (4, 'Contra', 'CV')
GO

-- A voucher of accounting company THDR_CMP_FK in its financial year THDR_FYEAR_FK; THDR_AMT the
-- total of its debits.
CREATE TABLE AC_TRANS_HEADER (
    THDR_ID_PK INT IDENTITY(1,1) PRIMARY KEY,
    THDR_CMP_FK INT NOT NULL,
    THDR_FYEAR_FK INT NOT NULL,
    THDR_TTYPE_FK INT NOT NULL,
    THDR_DOC_NO INT NOT NULL,
    THDR_DATE DATETIME NOT NULL,
    THDR_AMT DECIMAL(18,2) NULL,
    THDR_NARRATION NVARCHAR(1000) NULL,
    THDR_CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- A line of voucher TDTL_THDR_FK: TDTL_AMT to the debit ('Dr') or credit ('Cr') of the ledger link
-- TDTL_COA_CMP_FK (AC_CMP_COA) of the voucher's company and year.
CREATE TABLE AC_TRANS_DETAIL (
    TDTL_ID_PK INT IDENTITY(1,1) PRIMARY KEY,
    TDTL_THDR_FK INT NOT NULL,
    TDTL_COA_CMP_FK INT NOT NULL,
    TDTL_DR_CR NVARCHAR(2) NOT NULL,
    TDTL_AMT DECIMAL(18,2) NOT NULL
)
GO

-- Auto-transfer rules of accounting company COMPANY_ID: what matches TYPE_MATCH goes to ledger
-- COA_ID_FK, shown as LABEL.
CREATE TABLE AC_AUTO_TRANSFER (
    TYPE_ID INT IDENTITY(1,1) PRIMARY KEY,
    COMPANY_ID INT NOT NULL,
    LABEL NVARCHAR(100) NOT NULL,
    TYPE_MATCH NVARCHAR(200) NULL,
    DESCRIPTION NVARCHAR(500) NULL,
    COA_ID_FK INT NULL
)
GO

-- The items of @List separated by @Delim, trimmed, with their place in the list (from 1).
CREATE FUNCTION FN_PARSE_ARRAY_ACCOUNTING (@List NVARCHAR(MAX), @Delim NVARCHAR(10))
RETURNS @Items TABLE (STR_POS INT, STR_VALUE NVARCHAR(4000))
AS
BEGIN
    DECLARE @Pos INT, @At INT
    SET @Pos = 1
    SET @List = ISNULL(@List, '')
    WHILE LEN(@List) > 0
    BEGIN
        SET @At = CHARINDEX(@Delim, @List)
        IF @At = 0
        BEGIN
            INSERT INTO @Items (STR_POS, STR_VALUE) VALUES (@Pos, LTRIM(RTRIM(@List)))
            SET @List = ''
        END
        ELSE
        BEGIN
            INSERT INTO @Items (STR_POS, STR_VALUE) VALUES (@Pos, LTRIM(RTRIM(LEFT(@List, @At - 1))))
            SET @List = SUBSTRING(@List, @At + LEN(@Delim), LEN(@List))
        END
        SET @Pos = @Pos + 1
    END
    RETURN
END
GO

-- @Text padded with @Pad to @Length characters, on the left for @Side 'L', else on the right.
CREATE FUNCTION ALLPAD (@Text NVARCHAR(4000), @Pad NVARCHAR(1), @Length INT, @Side NVARCHAR(1))
RETURNS NVARCHAR(4000)
AS
BEGIN
    SET @Text = ISNULL(@Text, '')
    IF LEN(@Text) >= ISNULL(@Length, 0) RETURN @Text
    IF @Side = 'L' RETURN REPLICATE(@Pad, @Length - LEN(@Text)) + @Text
    RETURN @Text + REPLICATE(@Pad, @Length - LEN(@Text))
END
GO

-- Account @Id and the groups above it up to its head (order them by COA_DEPTH_LEVEL).
CREATE FUNCTION udf_Hierarchy_str (@Id INT)
RETURNS @Chain TABLE (COA_ID_PK INT, COA_NAME NVARCHAR(200), COA_MAPPING_NO NVARCHAR(50), COA_DEPTH_LEVEL INT)
AS
BEGIN
    WHILE @Id IS NOT NULL
    BEGIN
        INSERT INTO @Chain (COA_ID_PK, COA_NAME, COA_MAPPING_NO, COA_DEPTH_LEVEL)
        SELECT COA_ID_PK, COA_NAME, COA_MAPPING_NO, COA_DEPTH_LEVEL FROM AC_COA WHERE COA_ID_PK = @Id
        IF @@ROWCOUNT = 0 BREAK
        SET @Id = (SELECT COA_PARENT_ID_FK FROM AC_COA WHERE COA_ID_PK = @Id)
    END
    RETURN
END
GO

-- Account @Id and every account below it, with their mapping numbers.
CREATE FUNCTION udf_Hier_Mapping_No (@Id INT)
RETURNS @Tree TABLE (COA_ID_PK INT, COA_MAPPING_NO NVARCHAR(50), COA_NAME NVARCHAR(200), COA_IS_GROUP BIT, COA_DEPTH_LEVEL INT, COA_PARENT_ID_FK INT)
AS
BEGIN
    INSERT INTO @Tree (COA_ID_PK, COA_MAPPING_NO, COA_NAME, COA_IS_GROUP, COA_DEPTH_LEVEL, COA_PARENT_ID_FK)
    SELECT COA_ID_PK, COA_MAPPING_NO, COA_NAME, COA_IS_GROUP, COA_DEPTH_LEVEL, COA_PARENT_ID_FK FROM AC_COA WHERE COA_ID_PK = @Id
    WHILE @@ROWCOUNT > 0
        INSERT INTO @Tree (COA_ID_PK, COA_MAPPING_NO, COA_NAME, COA_IS_GROUP, COA_DEPTH_LEVEL, COA_PARENT_ID_FK)
        SELECT C.COA_ID_PK, C.COA_MAPPING_NO, C.COA_NAME, C.COA_IS_GROUP, C.COA_DEPTH_LEVEL, C.COA_PARENT_ID_FK FROM AC_COA C
        WHERE EXISTS (SELECT 1 FROM @Tree P WHERE P.COA_ID_PK = C.COA_PARENT_ID_FK)
          AND NOT EXISTS (SELECT 1 FROM @Tree T WHERE T.COA_ID_PK = C.COA_ID_PK)
    RETURN
END
GO

-- The chart of accounts. @COA_Cmp_Cmp_Fk and @COA_Cmp_Cmp_FYear_Fk name an accounting company and
-- its financial year: the accounts the company keeps that year are those it has links of
-- (AC_CMP_COA). @CALL_TYPE, as each method of Coa passes it:
--  1 the deepest level of the company's accounts in the year; 2 its accounts at level @DEPTH_LEVEL
--    (the heads are level 0), by name; 3 the path of account @coa_id_pk: its name and its groups'
--    up to the head, joined by '-'; 4 account @coa_id_pk as the company keeps it in the year;
--  5 the heads; 6 the groups of the company's year under the head whose mapping number is
--    @Coa_Group_type, with the head itself unless @Group is 1 (the parent of a ledger, which is
--    kept in a group, not on a head); 20 the same from the whole chart; 7 the accounting companies;
--  8 the financial years of accounting company @cmp_id_pk; 22 its year @COA_CMP_CMP_FYEAR_FK; 24
--    its year that today falls in. A year comes with its dates (dd/mm/yyyy) as cmp_Financial_Year
--    ('start - end'), Start_Date and End_Date, and status OPEN or CLOSED; years are in date order.
--  9 adds group @COA_Name (print name, description, mapping number) under group @coa_parent_id_fk
--    of the company's year; 10 adds ledger @COA_Name there, of account type @Account_Type, with
--    opening balance @COA_CMP_BAL_OPENING on side @Dr_Cr ('Dr' or 'Cr'). Both give the new
--    account's id, or 0 when the parent is no group of the year, another account of the year has
--    the name or another account of the chart the mapping number.
--  11 the company keeps ledger @COA_Id_Pk in the year too (with the groups above it that the year
--    lacks), with opening balance @COA_CMP_BAL_OPENING on side @Dr_Cr: the new link's id, or 0 when
--    it is no ledger or the year keeps it already.
--  12 renames group @coa_id_pk (name, print name, description, mapping number): 1, or 0 when the
--    year does not keep it or the name or mapping number is taken as for 9. 13 the same for ledger
--    @coa_id_pk, with the side and opening balance of its link @COA_Cmp_Cmp_Fk (COA_CMP_ID_PK).
--  14 the group ledger @COA_Id_Pk is in.
--  15 the company no longer keeps ledger @coa_id_pk in the year: 1, or 0 when the year does not
--    keep it or vouchers post to it. 16 the ids of group @coa_id_pk and the accounts under it that
--    the year keeps, comma-separated. 17 the year no longer keeps group @coa_id_pk nor the accounts
--    under it: 1, or 0 when it is a head, the year does not keep it or vouchers post to a ledger
--    among them. An account that no year keeps any more leaves the chart.
--  18 the ledgers of company @COMPANYID's year @COA_CMP_CMP_FYEAR_FK whose name holds @COA_NAME,
--    whose mapping number starts with @MAPPING_NO and whose side is @DR_CR (each when given).
--  21 the categories of activities. 23 the number of voucher lines that post to ledger @COA_Id_Pk.
CREATE PROCEDURE AC_PS_COA
    @CALL_TYPE INT = NULL,
    @cmp_id_pk NVARCHAR(20) = NULL,
    @COA_CMP_CMP_FYEAR_FK NVARCHAR(20) = NULL,
    @COA_Cmp_Cmp_Fk NVARCHAR(20) = NULL,
    @DEPTH_LEVEL INT = NULL,
    @coa_id_pk NVARCHAR(20) = NULL,
    @coa_parent_id_fk NVARCHAR(20) = NULL,
    @COA_Name NVARCHAR(200) = NULL,
    @COA_Print_Name NVARCHAR(200) = NULL,
    @COA_Desc NVARCHAR(500) = NULL,
    @COA_MAPPING_NO NVARCHAR(50) = NULL,
    @Dr_Cr NVARCHAR(10) = NULL,
    @COA_CMP_BAL_OPENING NVARCHAR(30) = NULL,
    @Account_Type NVARCHAR(20) = NULL,
    @Coa_Group_type NVARCHAR(50) = NULL,
    @Group BIGINT = NULL,
    @MAPPING_NO NVARCHAR(50) = NULL,
    @COMPANYID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Cmp INT, @Year INT, @Id INT, @Parent INT, @Level INT, @Link INT, @Next INT, @Text NVARCHAR(MAX)
    DECLARE @Tree TABLE (COA_ID_PK INT, COA_NAME NVARCHAR(200), COA_IS_GROUP BIT, COA_DEPTH_LEVEL INT)
    SET @Cmp = CAST(NULLIF(@COA_Cmp_Cmp_Fk, '') AS INT)
    SET @Year = CAST(NULLIF(@COA_CMP_CMP_FYEAR_FK, '') AS INT)
    SET @Id = CAST(NULLIF(@coa_id_pk, '') AS INT)
    SET @COA_MAPPING_NO = NULLIF(LTRIM(RTRIM(@COA_MAPPING_NO)), '')
    IF @CALL_TYPE = 13
        SELECT @Link = COA_CMP_ID_PK, @Cmp = COA_CMP_CMP_FK, @Year = COA_CMP_CMP_FYEAR_FK
        FROM AC_CMP_COA WHERE COA_CMP_ID_PK = @Cmp AND COA_CMP_COA_FK = @Id

    IF @CALL_TYPE = 1
        SELECT MAX(A.COA_DEPTH_LEVEL) AS DEPTH_LEVEL FROM AC_COA A INNER JOIN AC_CMP_COA L ON L.COA_CMP_COA_FK = A.COA_ID_PK
        WHERE L.COA_CMP_CMP_FK = @Cmp AND L.COA_CMP_CMP_FYEAR_FK = @Year
    ELSE IF @CALL_TYPE = 2
        SELECT A.COA_ID_PK AS coa_id_pk, A.COA_NAME AS coa_name, A.COA_MAPPING_NO, A.COA_PARENT_ID_FK, CAST(A.COA_IS_GROUP AS INT) AS COA_IS_GROUP,
               A.COA_DEPTH_LEVEL, L.COA_CMP_ID_PK
        FROM AC_COA A INNER JOIN AC_CMP_COA L ON L.COA_CMP_COA_FK = A.COA_ID_PK
        WHERE L.COA_CMP_CMP_FK = @Cmp AND L.COA_CMP_CMP_FYEAR_FK = @Year AND A.COA_DEPTH_LEVEL = @DEPTH_LEVEL
        ORDER BY A.COA_NAME
    ELSE IF @CALL_TYPE = 3
    BEGIN
        INSERT INTO @Tree (COA_ID_PK, COA_NAME, COA_DEPTH_LEVEL) SELECT COA_ID_PK, COA_NAME, COA_DEPTH_LEVEL FROM udf_Hierarchy_str(@Id)
        SET @Level = (SELECT MAX(COA_DEPTH_LEVEL) FROM @Tree)
        WHILE @Level >= 0
        BEGIN
            SELECT @Text = ISNULL(@Text + '-', '') + COA_NAME FROM @Tree WHERE COA_DEPTH_LEVEL = @Level
            SET @Level = @Level - 1
        END
        SELECT ISNULL(@Text, '') AS COA_PATH
    END
    ELSE IF @CALL_TYPE = 4
        SELECT A.COA_ID_PK, A.COA_NAME, A.COA_PRINT_NAME, A.COA_DESC, A.COA_MAPPING_NO, CAST(A.COA_IS_GROUP AS INT) AS COA_IS_GROUP,
               A.COA_DEPTH_LEVEL, A.COA_PARENT_ID_FK, P.COA_NAME AS PARENT_NAME, A.AC_ACC_TYPE_FK, T.ACC_TYPE_DESC,
               L.COA_CMP_ID_PK, L.COA_CMP_DR_CR, L.COA_CMP_BAL_OPENING
        FROM AC_COA A INNER JOIN AC_CMP_COA L ON L.COA_CMP_COA_FK = A.COA_ID_PK
             LEFT OUTER JOIN AC_COA P ON P.COA_ID_PK = A.COA_PARENT_ID_FK
             LEFT OUTER JOIN AC_ACCOUNT_TYPE_MASTER T ON T.ACC_TYPE_ID_PK = A.AC_ACC_TYPE_FK
        WHERE A.COA_ID_PK = @Id AND L.COA_CMP_CMP_FK = @Cmp AND L.COA_CMP_CMP_FYEAR_FK = @Year
    ELSE IF @CALL_TYPE = 5
        SELECT COA_NAME AS coa_name, COA_MAPPING_NO, COA_ID_PK FROM AC_COA
        WHERE COA_DEPTH_LEVEL = 0 AND COA_PARENT_ID_FK IS NULL AND COA_IS_GROUP = 1 ORDER BY COA_MAPPING_NO
    ELSE IF @CALL_TYPE = 6 OR @CALL_TYPE = 20
    BEGIN
        SET @Parent = (SELECT MIN(COA_ID_PK) FROM AC_COA WHERE COA_DEPTH_LEVEL = 0 AND COA_MAPPING_NO = @Coa_Group_type)
        INSERT INTO @Tree (COA_ID_PK, COA_NAME, COA_IS_GROUP) SELECT COA_ID_PK, COA_NAME, COA_IS_GROUP FROM udf_Hier_Mapping_No(@Parent)
        SELECT T.COA_NAME AS coa_name, T.COA_ID_PK AS coa_id_pk FROM @Tree T
        WHERE T.COA_IS_GROUP = 1 AND (ISNULL(@Group, 0) <> 1 OR T.COA_ID_PK <> @Parent)
          AND (@CALL_TYPE = 20 OR EXISTS (SELECT 1 FROM AC_CMP_COA L WHERE L.COA_CMP_COA_FK = T.COA_ID_PK
                                          AND L.COA_CMP_CMP_FK = @Cmp AND L.COA_CMP_CMP_FYEAR_FK = @Year))
        ORDER BY T.COA_NAME
    END
    ELSE IF @CALL_TYPE = 7
        SELECT CMP_NAME AS cmp_name, CMP_ID_PK AS cmp_id_pk FROM AC_COMPANY ORDER BY CMP_NAME
    ELSE IF @CALL_TYPE = 8 OR @CALL_TYPE = 22 OR @CALL_TYPE = 24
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
    ELSE IF @CALL_TYPE = 9 OR @CALL_TYPE = 10 OR @CALL_TYPE = 12 OR @CALL_TYPE = 13
    BEGIN
        IF @CALL_TYPE = 9 OR @CALL_TYPE = 10
            SELECT @Parent = A.COA_ID_PK, @Level = A.COA_DEPTH_LEVEL + 1 FROM AC_COA A INNER JOIN AC_CMP_COA L ON L.COA_CMP_COA_FK = A.COA_ID_PK
            WHERE A.COA_ID_PK = CAST(NULLIF(@coa_parent_id_fk, '') AS INT) AND A.COA_IS_GROUP = 1
              AND L.COA_CMP_CMP_FK = @Cmp AND L.COA_CMP_CMP_FYEAR_FK = @Year
        ELSE
            SELECT @Parent = ISNULL(A.COA_PARENT_ID_FK, 0) FROM AC_COA A INNER JOIN AC_CMP_COA L ON L.COA_CMP_COA_FK = A.COA_ID_PK
            WHERE A.COA_ID_PK = @Id AND A.COA_IS_GROUP = CASE WHEN @CALL_TYPE = 12 THEN 1 ELSE 0 END
              AND L.COA_CMP_CMP_FK = @Cmp AND L.COA_CMP_CMP_FYEAR_FK = @Year
        IF @Parent IS NULL
           OR EXISTS (SELECT 1 FROM AC_COA A INNER JOIN AC_CMP_COA L ON L.COA_CMP_COA_FK = A.COA_ID_PK
                      WHERE A.COA_NAME = @COA_Name AND A.COA_ID_PK <> ISNULL(@Id, 0) AND L.COA_CMP_CMP_FK = @Cmp AND L.COA_CMP_CMP_FYEAR_FK = @Year)
           OR EXISTS (SELECT 1 FROM AC_COA WHERE COA_MAPPING_NO = @COA_MAPPING_NO AND COA_ID_PK <> ISNULL(@Id, 0))
            SELECT 0 AS RESULT
        ELSE IF @CALL_TYPE = 9 OR @CALL_TYPE = 10
        BEGIN
            INSERT INTO AC_COA (COA_NAME, COA_PRINT_NAME, COA_DESC, COA_MAPPING_NO, COA_IS_GROUP, COA_DEPTH_LEVEL, COA_PARENT_ID_FK, AC_ACC_TYPE_FK)
            VALUES (@COA_Name, @COA_Print_Name, @COA_Desc, @COA_MAPPING_NO, CASE WHEN @CALL_TYPE = 9 THEN 1 ELSE 0 END, @Level, @Parent,
                    CASE WHEN @CALL_TYPE = 10 THEN CAST(NULLIF(@Account_Type, '') AS INT) END)
            SET @Id = CAST(SCOPE_IDENTITY() AS INT)
            INSERT INTO AC_CMP_COA (COA_CMP_COA_FK, COA_CMP_CMP_FK, COA_CMP_CMP_FYEAR_FK, COA_CMP_DR_CR, COA_CMP_BAL_OPENING)
            VALUES (@Id, @Cmp, @Year, CASE WHEN @CALL_TYPE = 10 THEN @Dr_Cr END,
                    CASE WHEN @CALL_TYPE = 10 THEN CAST(ISNULL(NULLIF(@COA_CMP_BAL_OPENING, ''), '0') AS DECIMAL(18,2)) END)
            SELECT @Id AS RESULT
        END
        ELSE
        BEGIN
            UPDATE AC_COA SET COA_NAME = @COA_Name, COA_PRINT_NAME = @COA_Print_Name, COA_DESC = @COA_Desc, COA_MAPPING_NO = @COA_MAPPING_NO
            WHERE COA_ID_PK = @Id
            IF @CALL_TYPE = 13
                UPDATE AC_CMP_COA SET COA_CMP_DR_CR = @Dr_Cr, COA_CMP_BAL_OPENING = CAST(ISNULL(NULLIF(@COA_CMP_BAL_OPENING, ''), '0') AS DECIMAL(18,2))
                WHERE COA_CMP_ID_PK = @Link
            SELECT 1 AS RESULT
        END
    END
    ELSE IF @CALL_TYPE = 11
    BEGIN
        IF NOT EXISTS (SELECT 1 FROM AC_COA WHERE COA_ID_PK = @Id AND COA_IS_GROUP = 0)
           OR EXISTS (SELECT 1 FROM AC_CMP_COA WHERE COA_CMP_COA_FK = @Id AND COA_CMP_CMP_FK = @Cmp AND COA_CMP_CMP_FYEAR_FK = @Year)
            SELECT 0 AS RESULT
        ELSE
        BEGIN
            INSERT INTO @Tree (COA_ID_PK) SELECT COA_ID_PK FROM udf_Hierarchy_str(@Id)
            INSERT INTO AC_CMP_COA (COA_CMP_COA_FK, COA_CMP_CMP_FK, COA_CMP_CMP_FYEAR_FK)
            SELECT T.COA_ID_PK, @Cmp, @Year FROM @Tree T
            WHERE T.COA_ID_PK <> @Id AND NOT EXISTS (SELECT 1 FROM AC_CMP_COA L WHERE L.COA_CMP_COA_FK = T.COA_ID_PK
                                                      AND L.COA_CMP_CMP_FK = @Cmp AND L.COA_CMP_CMP_FYEAR_FK = @Year)
            INSERT INTO AC_CMP_COA (COA_CMP_COA_FK, COA_CMP_CMP_FK, COA_CMP_CMP_FYEAR_FK, COA_CMP_DR_CR, COA_CMP_BAL_OPENING)
            VALUES (@Id, @Cmp, @Year, @Dr_Cr, CAST(ISNULL(NULLIF(@COA_CMP_BAL_OPENING, ''), '0') AS DECIMAL(18,2)))
            SELECT CAST(SCOPE_IDENTITY() AS INT) AS RESULT
        END
    END
    ELSE IF @CALL_TYPE = 14
        SELECT P.COA_ID_PK AS coa_id_pk, P.COA_NAME AS coa_name, P.COA_MAPPING_NO, P.COA_DEPTH_LEVEL
        FROM AC_COA A INNER JOIN AC_COA P ON P.COA_ID_PK = A.COA_PARENT_ID_FK WHERE A.COA_ID_PK = @Id
    ELSE IF @CALL_TYPE = 15 OR @CALL_TYPE = 16 OR @CALL_TYPE = 17
    BEGIN
        INSERT INTO @Tree (COA_ID_PK, COA_IS_GROUP, COA_DEPTH_LEVEL)
        SELECT T.COA_ID_PK, T.COA_IS_GROUP, T.COA_DEPTH_LEVEL FROM udf_Hier_Mapping_No(@Id) T
        WHERE EXISTS (SELECT 1 FROM AC_CMP_COA L WHERE L.COA_CMP_COA_FK = T.COA_ID_PK AND L.COA_CMP_CMP_FK = @Cmp AND L.COA_CMP_CMP_FYEAR_FK = @Year)
        IF @CALL_TYPE = 16
        BEGIN
            SET @Next = 0
            WHILE 1 = 1
            BEGIN
                SET @Next = (SELECT MIN(COA_ID_PK) FROM @Tree WHERE COA_ID_PK > @Next)
                IF @Next IS NULL BREAK
                SET @Text = ISNULL(@Text + ',', '') + CAST(@Next AS NVARCHAR(20))
            END
            SELECT ISNULL(@Text, '') AS COA_IDS
        END
        ELSE IF NOT EXISTS (SELECT 1 FROM @Tree WHERE COA_ID_PK = @Id AND COA_IS_GROUP = CASE WHEN @CALL_TYPE = 17 THEN 1 ELSE 0 END AND COA_DEPTH_LEVEL > 0)
             OR EXISTS (SELECT 1 FROM AC_TRANS_DETAIL D INNER JOIN AC_CMP_COA L ON L.COA_CMP_ID_PK = D.TDTL_COA_CMP_FK
                        WHERE L.COA_CMP_CMP_FK = @Cmp AND L.COA_CMP_CMP_FYEAR_FK = @Year
                          AND EXISTS (SELECT 1 FROM @Tree T WHERE T.COA_ID_PK = L.COA_CMP_COA_FK))
            SELECT 0 AS RESULT
        ELSE
        BEGIN
            DELETE FROM AC_CMP_COA WHERE COA_CMP_CMP_FK = @Cmp AND COA_CMP_CMP_FYEAR_FK = @Year
              AND COA_CMP_COA_FK IN (SELECT COA_ID_PK FROM @Tree)
            DELETE FROM AC_COA WHERE COA_ID_PK IN (SELECT COA_ID_PK FROM @Tree)
              AND COA_ID_PK NOT IN (SELECT COA_CMP_COA_FK FROM AC_CMP_COA)
            SELECT 1 AS RESULT
        END
    END
    ELSE IF @CALL_TYPE = 18
        SELECT A.COA_ID_PK, A.COA_NAME, A.COA_MAPPING_NO, L.COA_CMP_ID_PK, L.COA_CMP_DR_CR, L.COA_CMP_BAL_OPENING
        FROM AC_COA A INNER JOIN AC_CMP_COA L ON L.COA_CMP_COA_FK = A.COA_ID_PK
        WHERE A.COA_IS_GROUP = 0 AND CAST(L.COA_CMP_CMP_FK AS NVARCHAR(20)) = @COMPANYID AND L.COA_CMP_CMP_FYEAR_FK = @Year
          AND (ISNULL(@COA_Name, '') = '' OR A.COA_NAME LIKE '%' + @COA_Name + '%')
          AND (ISNULL(@MAPPING_NO, '') = '' OR A.COA_MAPPING_NO LIKE @MAPPING_NO + '%')
          AND (ISNULL(@Dr_Cr, '') = '' OR L.COA_CMP_DR_CR = @Dr_Cr)
        ORDER BY A.COA_NAME
    ELSE IF @CALL_TYPE = 21
        SELECT DESCRIPTION, AC_MST_CATEGORY_ID_PK FROM AC_MST_CATEGORY ORDER BY DESCRIPTION
    ELSE IF @CALL_TYPE = 23
        SELECT CAST(COUNT(*) AS INT) AS LINES FROM AC_TRANS_DETAIL D INNER JOIN AC_CMP_COA L ON L.COA_CMP_ID_PK = D.TDTL_COA_CMP_FK
        WHERE L.COA_CMP_COA_FK = @Id
END
GO

-- @CALL_TYPE 6: the names of account @ID and of the groups above it, the head first.
CREATE PROCEDURE ps_ledger_reports
    @CALL_TYPE INT = NULL,
    @ID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @CALL_TYPE = 6
        SELECT COA_NAME, COA_ID_PK FROM udf_Hierarchy_str(CAST(NULLIF(@ID, '') AS INT)) ORDER BY COA_DEPTH_LEVEL
END
GO

-- Adds the next financial year of accounting company @CMP_ID: the twelve months from the day after
-- its latest year ends, keeping the accounts of that year (ledgers with no opening balance: a
-- year's opening balances are entered on its ledgers). A company's first year runs from the 1st of
-- April that today falls on or after, and keeps the heads.
CREATE PROCEDURE AC_NEW_FINANCIAL_YEAR
    @CMP_ID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Cmp INT, @Last INT, @Start DATETIME, @New INT
    SET @Cmp = (SELECT CMP_ID_PK FROM AC_COMPANY WHERE CAST(CMP_ID_PK AS NVARCHAR(20)) = @CMP_ID)
    IF @Cmp IS NULL RETURN
    SELECT TOP 1 @Last = CMP_FYEAR_ID_PK, @Start = DATEADD(DAY, 1, CMP_FYEAR_DATE_END)
    FROM AC_CMP_FINANCIAL_YEAR WHERE CMP_FYEAR_CMP_FK = @Cmp ORDER BY CMP_FYEAR_DATE_END DESC
    IF @Last IS NULL
        SET @Start = CONVERT(DATETIME, '01/04/' + CAST(YEAR(GETDATE()) - CASE WHEN MONTH(GETDATE()) < 4 THEN 1 ELSE 0 END AS VARCHAR(4)), 103)
    INSERT INTO AC_CMP_FINANCIAL_YEAR (CMP_FYEAR_CMP_FK, CMP_FYEAR_DATE_START, CMP_FYEAR_DATE_END, CMP_FYEAR_IS_BOOKS_CLOSED)
    VALUES (@Cmp, @Start, DATEADD(DAY, -1, DATEADD(YEAR, 1, @Start)), 0)
    SET @New = CAST(SCOPE_IDENTITY() AS INT)
    IF @Last IS NULL
        INSERT INTO AC_CMP_COA (COA_CMP_COA_FK, COA_CMP_CMP_FK, COA_CMP_CMP_FYEAR_FK)
        SELECT COA_ID_PK, @Cmp, @New FROM AC_COA WHERE COA_DEPTH_LEVEL = 0 AND COA_PARENT_ID_FK IS NULL
    ELSE
        INSERT INTO AC_CMP_COA (COA_CMP_COA_FK, COA_CMP_CMP_FK, COA_CMP_CMP_FYEAR_FK, COA_CMP_DR_CR, COA_CMP_BAL_OPENING)
        SELECT COA_CMP_COA_FK, @Cmp, @New, COA_CMP_DR_CR, CASE WHEN COA_CMP_DR_CR IS NULL THEN NULL ELSE 0 END
        FROM AC_CMP_COA WHERE COA_CMP_CMP_FK = @Cmp AND COA_CMP_CMP_FYEAR_FK = @Last
END
GO

-- Moves the end of financial year @FIN_YEAR_ID of accounting company @CMP_ID to @NEW_END_DATE
-- (dd/mm/yyyy): 1, or 0 when it is not the company's latest year, its books are closed, or the new
-- end is not after its start or comes before a voucher of the year.
CREATE PROCEDURE AC_CHANGE_END_DATE_FIN_YEAR
    @CMP_ID NVARCHAR(20) = NULL,
    @NEW_END_DATE NVARCHAR(30) = NULL,
    @FIN_YEAR_ID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @End DATETIME, @Year INT
    SET @End = CONVERT(DATETIME, NULLIF(@NEW_END_DATE, ''), 103)
    SET @Year = (SELECT Y.CMP_FYEAR_ID_PK FROM AC_CMP_FINANCIAL_YEAR Y
                 WHERE CAST(Y.CMP_FYEAR_ID_PK AS NVARCHAR(20)) = @FIN_YEAR_ID AND CAST(Y.CMP_FYEAR_CMP_FK AS NVARCHAR(20)) = @CMP_ID
                   AND Y.CMP_FYEAR_IS_BOOKS_CLOSED = 0 AND Y.CMP_FYEAR_DATE_START < @End
                   AND NOT EXISTS (SELECT 1 FROM AC_CMP_FINANCIAL_YEAR N WHERE N.CMP_FYEAR_CMP_FK = Y.CMP_FYEAR_CMP_FK AND N.CMP_FYEAR_DATE_START > Y.CMP_FYEAR_DATE_START))
    IF @Year IS NULL OR EXISTS (SELECT 1 FROM AC_TRANS_HEADER WHERE THDR_FYEAR_FK = @Year AND THDR_DATE > @End)
        SELECT 0 AS RESULT
    ELSE
    BEGIN
        UPDATE AC_CMP_FINANCIAL_YEAR SET CMP_FYEAR_DATE_END = @End WHERE CMP_FYEAR_ID_PK = @Year
        SELECT 1 AS RESULT
    END
END
GO

-- Closes the books of financial year @CURRENT_FIN_YR_ID of accounting company @CMP_ID: 1, 0 when it
-- is not an open year of the company, -1 when an earlier year of the company is still open (books
-- close in date order).
CREATE PROCEDURE AC_CLOSE_FIN_YEAR
    @CMP_ID NVARCHAR(20) = NULL,
    @CURRENT_FIN_YR_ID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Year INT, @Cmp INT, @Start DATETIME
    SELECT @Year = CMP_FYEAR_ID_PK, @Cmp = CMP_FYEAR_CMP_FK, @Start = CMP_FYEAR_DATE_START FROM AC_CMP_FINANCIAL_YEAR
    WHERE CAST(CMP_FYEAR_ID_PK AS NVARCHAR(20)) = @CURRENT_FIN_YR_ID AND CAST(CMP_FYEAR_CMP_FK AS NVARCHAR(20)) = @CMP_ID
      AND CMP_FYEAR_IS_BOOKS_CLOSED = 0
    IF @Year IS NULL
        SELECT 0 AS RESULT
    ELSE IF EXISTS (SELECT 1 FROM AC_CMP_FINANCIAL_YEAR WHERE CMP_FYEAR_CMP_FK = @Cmp AND CMP_FYEAR_DATE_START < @Start AND CMP_FYEAR_IS_BOOKS_CLOSED = 0)
        SELECT -1 AS RESULT
    ELSE
    BEGIN
        UPDATE AC_CMP_FINANCIAL_YEAR SET CMP_FYEAR_IS_BOOKS_CLOSED = 1 WHERE CMP_FYEAR_ID_PK = @Year
        SELECT 1 AS RESULT
    END
END
GO

-- Compares date @firstDate with date @secondDate (dd/mm/yyyy) as @condition, the page's choice,
-- says: '<', '<=', '=', '>=', '>' or '<>'. 1 when that holds, else 0 (also when a date is missing).
CREATE PROCEDURE comapreDate
    @firstDate NVARCHAR(30) = NULL,
    @secondDate NVARCHAR(30) = NULL,
    @condition NVARCHAR(2) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Days INT
    SET @Days = DATEDIFF(DAY, CONVERT(DATETIME, NULLIF(@secondDate, ''), 103), CONVERT(DATETIME, NULLIF(@firstDate, ''), 103))
    SELECT CAST(CASE WHEN @Days < 0 AND @condition IN ('<', '<=', '<>') THEN 1
                     WHEN @Days = 0 AND @condition IN ('<=', '=', '>=') THEN 1
                     WHEN @Days > 0 AND @condition IN ('>', '>=', '<>') THEN 1 ELSE 0 END AS INT) AS RESULT
END
GO

-- Vouchers of accounting company @THDR_CMP_FK in its financial year @THDR_FYEAR_FK: a header of type
-- @TTYPE_DESC_FK (AC_TRANS_TYPE) and lines, each an amount to the debit ('Dr') or credit ('Cr') of a
-- ledger as the year keeps it (its link COA_CMP_ID_PK, the value populate_Ledger_JV offers).
-- @CALL_TYPE, as each method of Coa passes it:
--  1 adds a voucher dated @THDR_DATE (dd/mm/yyyy) with narration @THDR_NARRATION: @STR_DR and @STR_CR
--    are comma-separated lists of the links debited and credited, @STR_DR_AMT and @STR_CR_AMT their
--    amounts in the same order; @THDR_AMT the voucher's amount (the debits' total when empty).
--    @result is the new voucher's id, or 0 when it is refused: the debits come to nothing or differ
--    from the credits, a list and its amounts differ in length, a link is no ledger of the company's
--    year, the type is unknown, the date is outside the year or the year's books are closed.
--  5 changes voucher @THDR_ID_PK of the company's year the same way (its type and number stay):
--    @result its id, or 0 when refused as for 1.
--  2 the lines of voucher @THDR_ID_PK on side @TDTL_DR_CR (both when it is empty), with their
--    ledgers; 6 those of them that post to bank or cash ledgers (account types 2 and 4).
--  3 the voucher, with its number DOC_NO. 4 the total and count of its lines on side @TDTL_DR_CR.
--  7 the vouchers of the company's year dated from @START_THDR_DATE to @END_THDR_DATE (each when
--    given) of type @THDR_TTYPE_FK (every type when it is empty or 0), by date.
CREATE PROCEDURE AC_PS_TRANS
    @CALL_TYPE INT = NULL,
    @THDR_ID_PK NVARCHAR(20) = NULL,
    @THDR_CMP_FK NVARCHAR(20) = NULL,
    @THDR_FYEAR_FK NVARCHAR(20) = NULL,
    @TTYPE_DESC_FK NVARCHAR(20) = NULL,
    @THDR_AMT NVARCHAR(30) = NULL,
    @THDR_NARRATION NVARCHAR(1000) = NULL,
    @THDR_DATE NVARCHAR(30) = NULL,
    @STR_DR NVARCHAR(MAX) = NULL,
    @STR_DR_AMT NVARCHAR(MAX) = NULL,
    @STR_CR NVARCHAR(MAX) = NULL,
    @STR_CR_AMT NVARCHAR(MAX) = NULL,
    @TDTL_DR_CR NVARCHAR(10) = NULL,
    @START_THDR_DATE NVARCHAR(30) = NULL,
    @END_THDR_DATE NVARCHAR(30) = NULL,
    @THDR_TTYPE_FK NVARCHAR(20) = NULL,
    @result INT = NULL OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Header INT, @Cmp INT, @Year INT, @Type INT, @Date DATETIME, @Dr DECIMAL(18,2), @Cr DECIMAL(18,2), @Items INT, @Amounts INT, @No INT
    DECLARE @Lines TABLE (DR_CR NVARCHAR(2), POS INT, LINK_ID INT, AMT DECIMAL(18,2))
    SET @Header = CAST(NULLIF(@THDR_ID_PK, '') AS INT)
    SET @Cmp = CAST(NULLIF(@THDR_CMP_FK, '') AS INT)
    SET @Year = CAST(NULLIF(@THDR_FYEAR_FK, '') AS INT)
    IF @CALL_TYPE = 1 OR @CALL_TYPE = 5
    BEGIN
        SET @result = 0
        SET @Type = CAST(NULLIF(@TTYPE_DESC_FK, '') AS INT)
        SET @Date = CONVERT(DATETIME, NULLIF(@THDR_DATE, ''), 103)
        INSERT INTO @Lines (DR_CR, POS, LINK_ID, AMT)
        SELECT 'Dr', I.STR_POS, CAST(I.STR_VALUE AS INT), CAST(A.STR_VALUE AS DECIMAL(18,2))
        FROM FN_PARSE_ARRAY_ACCOUNTING(@STR_DR, ',') I INNER JOIN FN_PARSE_ARRAY_ACCOUNTING(@STR_DR_AMT, ',') A ON A.STR_POS = I.STR_POS
        INSERT INTO @Lines (DR_CR, POS, LINK_ID, AMT)
        SELECT 'Cr', I.STR_POS, CAST(I.STR_VALUE AS INT), CAST(A.STR_VALUE AS DECIMAL(18,2))
        FROM FN_PARSE_ARRAY_ACCOUNTING(@STR_CR, ',') I INNER JOIN FN_PARSE_ARRAY_ACCOUNTING(@STR_CR_AMT, ',') A ON A.STR_POS = I.STR_POS
        SET @Items = (SELECT COUNT(*) FROM FN_PARSE_ARRAY_ACCOUNTING(@STR_DR, ',')) + (SELECT COUNT(*) FROM FN_PARSE_ARRAY_ACCOUNTING(@STR_CR, ','))
        SET @Amounts = (SELECT COUNT(*) FROM FN_PARSE_ARRAY_ACCOUNTING(@STR_DR_AMT, ',')) + (SELECT COUNT(*) FROM FN_PARSE_ARRAY_ACCOUNTING(@STR_CR_AMT, ','))
        SET @Dr = (SELECT SUM(AMT) FROM @Lines WHERE DR_CR = 'Dr')
        SET @Cr = (SELECT SUM(AMT) FROM @Lines WHERE DR_CR = 'Cr')
        IF @CALL_TYPE = 5
            SELECT @Header = MAX(THDR_ID_PK), @Type = MAX(THDR_TTYPE_FK) FROM AC_TRANS_HEADER
            WHERE THDR_ID_PK = @Header AND THDR_CMP_FK = @Cmp AND THDR_FYEAR_FK = @Year
        ELSE
            SET @Header = NULL
        IF ISNULL(@Dr, 0) <= 0 OR @Dr <> ISNULL(@Cr, 0)
           OR @Items <> (SELECT COUNT(*) FROM @Lines) OR @Amounts <> @Items
           OR EXISTS (SELECT 1 FROM @Lines N WHERE NOT EXISTS (
                  SELECT 1 FROM AC_CMP_COA L INNER JOIN AC_COA A ON A.COA_ID_PK = L.COA_CMP_COA_FK
                  WHERE L.COA_CMP_ID_PK = N.LINK_ID AND L.COA_CMP_CMP_FK = @Cmp AND L.COA_CMP_CMP_FYEAR_FK = @Year AND A.COA_IS_GROUP = 0))
           OR NOT EXISTS (SELECT 1 FROM AC_TRANS_TYPE WHERE TTYPE_ID_PK = @Type)
           OR NOT EXISTS (SELECT 1 FROM AC_CMP_FINANCIAL_YEAR Y WHERE Y.CMP_FYEAR_ID_PK = @Year AND Y.CMP_FYEAR_CMP_FK = @Cmp
                          AND Y.CMP_FYEAR_IS_BOOKS_CLOSED = 0 AND Y.CMP_FYEAR_DATE_START <= @Date AND @Date <= Y.CMP_FYEAR_DATE_END)
           OR (@CALL_TYPE = 5 AND @Header IS NULL)
            RETURN
        IF @CALL_TYPE = 1
        BEGIN
            SET @No = (SELECT ISNULL(MAX(THDR_DOC_NO), 0) + 1 FROM AC_TRANS_HEADER WHERE THDR_CMP_FK = @Cmp AND THDR_FYEAR_FK = @Year AND THDR_TTYPE_FK = @Type)
            INSERT INTO AC_TRANS_HEADER (THDR_CMP_FK, THDR_FYEAR_FK, THDR_TTYPE_FK, THDR_DOC_NO, THDR_DATE, THDR_AMT, THDR_NARRATION)
            VALUES (@Cmp, @Year, @Type, @No, @Date, ISNULL(CAST(NULLIF(@THDR_AMT, '') AS DECIMAL(18,2)), @Dr), @THDR_NARRATION)
            SET @Header = CAST(SCOPE_IDENTITY() AS INT)
        END
        ELSE
        BEGIN
            UPDATE AC_TRANS_HEADER SET THDR_DATE = @Date, THDR_AMT = ISNULL(CAST(NULLIF(@THDR_AMT, '') AS DECIMAL(18,2)), @Dr),
                THDR_NARRATION = @THDR_NARRATION
            WHERE THDR_ID_PK = @Header
            DELETE FROM AC_TRANS_DETAIL WHERE TDTL_THDR_FK = @Header
        END
        INSERT INTO AC_TRANS_DETAIL (TDTL_THDR_FK, TDTL_COA_CMP_FK, TDTL_DR_CR, TDTL_AMT)
        SELECT @Header, LINK_ID, DR_CR, AMT FROM @Lines ORDER BY DR_CR DESC, POS
        SET @result = @Header
    END
    ELSE IF @CALL_TYPE = 2 OR @CALL_TYPE = 6
        SELECT D.TDTL_ID_PK, D.TDTL_COA_CMP_FK AS COA_CMP_ID_PK, A.COA_ID_PK, ISNULL(A.COA_MAPPING_NO, '') + ' ' + A.COA_NAME AS COA_NAME,
               D.TDTL_DR_CR, D.TDTL_AMT
        FROM AC_TRANS_DETAIL D INNER JOIN AC_CMP_COA L ON L.COA_CMP_ID_PK = D.TDTL_COA_CMP_FK INNER JOIN AC_COA A ON A.COA_ID_PK = L.COA_CMP_COA_FK
        WHERE D.TDTL_THDR_FK = @Header AND (ISNULL(@TDTL_DR_CR, '') = '' OR D.TDTL_DR_CR = @TDTL_DR_CR)
          AND (@CALL_TYPE = 2 OR A.AC_ACC_TYPE_FK IN (2, 4))
        ORDER BY D.TDTL_ID_PK
    ELSE IF @CALL_TYPE = 3 OR @CALL_TYPE = 7
        SELECT H.THDR_ID_PK, T.TTYPE_PREFIX + '/' + dbo.ALLPAD(CAST(H.THDR_DOC_NO AS NVARCHAR(10)), '0', 4, 'L') AS DOC_NO,
               H.THDR_TTYPE_FK, T.TTYPE_DESC, CONVERT(VARCHAR(10), H.THDR_DATE, 103) AS THDR_DATE, H.THDR_AMT, H.THDR_NARRATION,
               H.THDR_CMP_FK, H.THDR_FYEAR_FK
        FROM AC_TRANS_HEADER H INNER JOIN AC_TRANS_TYPE T ON T.TTYPE_ID_PK = H.THDR_TTYPE_FK
        WHERE (@CALL_TYPE = 3 AND H.THDR_ID_PK = @Header)
           OR (@CALL_TYPE = 7 AND H.THDR_CMP_FK = @Cmp AND H.THDR_FYEAR_FK = @Year
               AND (ISNULL(@THDR_TTYPE_FK, '') IN ('', '0') OR CAST(H.THDR_TTYPE_FK AS NVARCHAR(20)) = @THDR_TTYPE_FK)
               AND (ISNULL(@START_THDR_DATE, '') = '' OR H.THDR_DATE >= CONVERT(DATETIME, @START_THDR_DATE, 103))
               AND (ISNULL(@END_THDR_DATE, '') = '' OR H.THDR_DATE <= CONVERT(DATETIME, @END_THDR_DATE, 103)))
        ORDER BY H.THDR_DATE, H.THDR_ID_PK
    ELSE IF @CALL_TYPE = 4
        SELECT @TDTL_DR_CR AS TDTL_DR_CR, ISNULL(SUM(TDTL_AMT), 0) AS TOTAL_AMT, CAST(COUNT(*) AS INT) AS LINES
        FROM AC_TRANS_DETAIL WHERE TDTL_THDR_FK = @Header AND TDTL_DR_CR = @TDTL_DR_CR
END
GO

-- The statement of ledger @LEDGER_ID (of all the ledgers under it, for a group) as accounting
-- company @COMPANY_ID keeps it in financial year @FYEARID, from @From to @To by months (@Step 'M')
-- or by days ('D'). First the opening balance on @From (OPENING, on side DR_CR), then a row a
-- period: its debits, credits and the balance at its end (BALANCE, on side DR_CR). @ISZERO 1 lists
-- the periods without movement too; @NETOFF 1 nets each period's debits and credits. It is what
-- AC_REPORT_MONTHLY, AC_REPORT_DATE and AC_REPORT_ONE_MONTH give.
CREATE PROCEDURE AC_REPORT_PERIODS
    @LEDGER_ID INT = NULL,
    @FYEARID NVARCHAR(20) = NULL,
    @COMPANY_ID NVARCHAR(20) = NULL,
    @From DATETIME = NULL,
    @To DATETIME = NULL,
    @Step NVARCHAR(1) = 'M',
    @ISZERO NVARCHAR(10) = NULL,
    @NETOFF NVARCHAR(10) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Cmp INT, @Year INT, @Start DATETIME, @End DATETIME, @Next DATETIME, @Bal DECIMAL(18,2), @Dr DECIMAL(18,2), @Cr DECIMAL(18,2), @No INT
    DECLARE @Links TABLE (LINK_ID INT)
    DECLARE @Moves TABLE (MOVE_DATE DATETIME, DR DECIMAL(18,2), CR DECIMAL(18,2))
    DECLARE @Rows TABLE (ROW_NO INT, PERIOD NVARCHAR(30), START_DATE DATETIME, END_DATE DATETIME, DEBIT DECIMAL(18,2), CREDIT DECIMAL(18,2), BALANCE DECIMAL(18,2))
    SET @Cmp = CAST(NULLIF(@COMPANY_ID, '') AS INT)
    SET @Year = CAST(NULLIF(@FYEARID, '') AS INT)
    INSERT INTO @Links (LINK_ID)
    SELECT L.COA_CMP_ID_PK FROM udf_Hier_Mapping_No(@LEDGER_ID) T INNER JOIN AC_CMP_COA L ON L.COA_CMP_COA_FK = T.COA_ID_PK
    WHERE L.COA_CMP_CMP_FK = @Cmp AND L.COA_CMP_CMP_FYEAR_FK = @Year AND T.COA_IS_GROUP = 0
    INSERT INTO @Moves (MOVE_DATE, DR, CR)
    SELECT H.THDR_DATE, CASE WHEN D.TDTL_DR_CR = 'Dr' THEN D.TDTL_AMT ELSE 0 END, CASE WHEN D.TDTL_DR_CR = 'Cr' THEN D.TDTL_AMT ELSE 0 END
    FROM AC_TRANS_DETAIL D INNER JOIN AC_TRANS_HEADER H ON H.THDR_ID_PK = D.TDTL_THDR_FK
    WHERE D.TDTL_COA_CMP_FK IN (SELECT LINK_ID FROM @Links)
    SET @Bal = ISNULL((SELECT SUM(CASE WHEN COA_CMP_DR_CR = 'Cr' THEN -1 ELSE 1 END * ISNULL(COA_CMP_BAL_OPENING, 0)) FROM AC_CMP_COA
                       WHERE COA_CMP_ID_PK IN (SELECT LINK_ID FROM @Links)), 0)
             + ISNULL((SELECT SUM(DR - CR) FROM @Moves WHERE MOVE_DATE < @From), 0)
    SELECT ABS(@Bal) AS OPENING, CASE WHEN @Bal < 0 THEN 'Cr' ELSE 'Dr' END AS DR_CR, CONVERT(VARCHAR(10), @From, 103) AS START_DATE
    SET @Start = @From
    SET @No = 0
    WHILE @Start <= @To
    BEGIN
        SET @Next = CASE WHEN @Step = 'M' THEN DATEADD(MONTH, 1, DATEADD(DAY, 1 - DAY(@Start), @Start)) ELSE DATEADD(DAY, 1, @Start) END
        SET @End = CASE WHEN @Next > @To THEN @To ELSE DATEADD(DAY, -1, @Next) END
        SET @Dr = ISNULL((SELECT SUM(DR) FROM @Moves WHERE MOVE_DATE >= @Start AND MOVE_DATE < DATEADD(DAY, 1, @End)), 0)
        SET @Cr = ISNULL((SELECT SUM(CR) FROM @Moves WHERE MOVE_DATE >= @Start AND MOVE_DATE < DATEADD(DAY, 1, @End)), 0)
        SET @Bal = @Bal + @Dr - @Cr
        IF dbo.teltatix_fnYes(@NETOFF) = 1
        BEGIN
            SET @Dr = @Dr - @Cr
            SET @Cr = CASE WHEN @Dr < 0 THEN -@Dr ELSE 0 END
            SET @Dr = CASE WHEN @Dr > 0 THEN @Dr ELSE 0 END
        END
        IF dbo.teltatix_fnYes(@ISZERO) = 1 OR @Dr <> 0 OR @Cr <> 0
        BEGIN
            SET @No = @No + 1
            INSERT INTO @Rows (ROW_NO, PERIOD, START_DATE, END_DATE, DEBIT, CREDIT, BALANCE)
            VALUES (@No, CASE WHEN @Step = 'M' THEN DATENAME(MONTH, @Start) + ' ' + CAST(YEAR(@Start) AS VARCHAR(4)) ELSE CONVERT(VARCHAR(10), @Start, 103) END,
                    @Start, @End, @Dr, @Cr, @Bal)
        END
        SET @Start = @Next
    END
    SELECT PERIOD, CONVERT(VARCHAR(10), START_DATE, 103) AS START_DATE, CONVERT(VARCHAR(10), END_DATE, 103) AS END_DATE, DEBIT, CREDIT,
           ABS(BALANCE) AS BALANCE, CASE WHEN BALANCE < 0 THEN 'Cr' ELSE 'Dr' END AS DR_CR
    FROM @Rows ORDER BY ROW_NO
END
GO

-- The statement (AC_REPORT_PERIODS) of ledger @LEDGER_ID over financial year @FYEARID, by month.
CREATE PROCEDURE AC_REPORT_MONTHLY
    @LEDGER_ID INT = NULL,
    @FYEARID NVARCHAR(20) = NULL,
    @COMPANY_ID NVARCHAR(20) = NULL,
    @ISZERO NVARCHAR(10) = NULL,
    @NETOFF NVARCHAR(10) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @From DATETIME, @To DATETIME
    SELECT @From = CMP_FYEAR_DATE_START, @To = CMP_FYEAR_DATE_END FROM AC_CMP_FINANCIAL_YEAR WHERE CAST(CMP_FYEAR_ID_PK AS NVARCHAR(20)) = @FYEARID
    EXEC AC_REPORT_PERIODS @LEDGER_ID = @LEDGER_ID, @FYEARID = @FYEARID, @COMPANY_ID = @COMPANY_ID, @From = @From, @To = @To, @Step = 'M',
         @ISZERO = @ISZERO, @NETOFF = @NETOFF
END
GO

-- The statement (AC_REPORT_PERIODS) of ledger @LEDGER_ID from @STARTDATE to @ENDDATE (dd/mm/yyyy; the
-- year's start and end when empty), by day.
CREATE PROCEDURE AC_REPORT_DATE
    @LEDGER_ID INT = NULL,
    @FYEARID NVARCHAR(20) = NULL,
    @COMPANY_ID NVARCHAR(20) = NULL,
    @STARTDATE NVARCHAR(30) = NULL,
    @ENDDATE NVARCHAR(30) = NULL,
    @ISZERO NVARCHAR(10) = NULL,
    @NETOFF NVARCHAR(10) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @From DATETIME, @To DATETIME
    SELECT @From = ISNULL(CONVERT(DATETIME, NULLIF(@STARTDATE, ''), 103), CMP_FYEAR_DATE_START),
           @To = ISNULL(CONVERT(DATETIME, NULLIF(@ENDDATE, ''), 103), CMP_FYEAR_DATE_END)
    FROM AC_CMP_FINANCIAL_YEAR WHERE CAST(CMP_FYEAR_ID_PK AS NVARCHAR(20)) = @FYEARID
    EXEC AC_REPORT_PERIODS @LEDGER_ID = @LEDGER_ID, @FYEARID = @FYEARID, @COMPANY_ID = @COMPANY_ID, @From = @From, @To = @To, @Step = 'D',
         @ISZERO = @ISZERO, @NETOFF = @NETOFF
END
GO

-- The statement (AC_REPORT_PERIODS) of ledger @LEDGER_ID over the month @STARTDATE (dd/mm/yyyy) falls
-- in, by day.
CREATE PROCEDURE AC_REPORT_ONE_MONTH
    @LEDGER_ID INT = NULL,
    @FYEARID NVARCHAR(20) = NULL,
    @COMPANY_ID NVARCHAR(20) = NULL,
    @STARTDATE NVARCHAR(30) = NULL,
    @ISZERO NVARCHAR(10) = NULL,
    @NETOFF NVARCHAR(10) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @From DATETIME, @To DATETIME
    SET @From = CONVERT(DATETIME, NULLIF(@STARTDATE, ''), 103)
    SET @From = DATEADD(DAY, 1 - DAY(@From), @From)
    SET @To = DATEADD(DAY, -1, DATEADD(MONTH, 1, @From))
    EXEC AC_REPORT_PERIODS @LEDGER_ID = @LEDGER_ID, @FYEARID = @FYEARID, @COMPANY_ID = @COMPANY_ID, @From = @From, @To = @To, @Step = 'D',
         @ISZERO = @ISZERO, @NETOFF = @NETOFF
END
GO

-- The vouchers that post to ledger @LEDGER_ID (to any ledger under it, for a group) in accounting
-- company @COMPANY_ID's financial year @FYEARID, dated from @STARTDATE to @ENDDATE (dd/mm/yyyy; the
-- year's start and end when empty). First the opening balance on @STARTDATE as AC_REPORT_PERIODS
-- gives it, then a row a voucher, by date: its number, type, narration, the first ledger it posts
-- to on the other hand (PARTICULARS), what it debits and credits the ledger with and the balance
-- after it. @NETOFF 1 nets each voucher's debits and credits; @ISZERO 1 lists vouchers that come to
-- nothing then too.
CREATE PROCEDURE AC_REPORT_DETAIL
    @LEDGER_ID NVARCHAR(20) = NULL,
    @FYEARID NVARCHAR(20) = NULL,
    @COMPANY_ID NVARCHAR(20) = NULL,
    @STARTDATE NVARCHAR(30) = NULL,
    @ENDDATE NVARCHAR(30) = NULL,
    @ISZERO NVARCHAR(10) = NULL,
    @NETOFF NVARCHAR(10) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Cmp INT, @Year INT, @From DATETIME, @To DATETIME, @Bal DECIMAL(18,2), @Dr DECIMAL(18,2), @Cr DECIMAL(18,2), @No INT, @Id INT, @Particulars NVARCHAR(300)
    DECLARE @Links TABLE (LINK_ID INT)
    DECLARE @Rows TABLE (THDR_ID_PK INT, THDR_DATE DATETIME, ROW_NO INT, PARTICULARS NVARCHAR(300), DEBIT DECIMAL(18,2), CREDIT DECIMAL(18,2), BALANCE DECIMAL(18,2))
    SET @Cmp = CAST(NULLIF(@COMPANY_ID, '') AS INT)
    SET @Year = CAST(NULLIF(@FYEARID, '') AS INT)
    SELECT @From = ISNULL(CONVERT(DATETIME, NULLIF(@STARTDATE, ''), 103), CMP_FYEAR_DATE_START),
           @To = ISNULL(CONVERT(DATETIME, NULLIF(@ENDDATE, ''), 103), CMP_FYEAR_DATE_END)
    FROM AC_CMP_FINANCIAL_YEAR WHERE CMP_FYEAR_ID_PK = @Year
    INSERT INTO @Links (LINK_ID)
    SELECT L.COA_CMP_ID_PK FROM udf_Hier_Mapping_No(CAST(NULLIF(@LEDGER_ID, '') AS INT)) T INNER JOIN AC_CMP_COA L ON L.COA_CMP_COA_FK = T.COA_ID_PK
    WHERE L.COA_CMP_CMP_FK = @Cmp AND L.COA_CMP_CMP_FYEAR_FK = @Year AND T.COA_IS_GROUP = 0
    SET @Bal = ISNULL((SELECT SUM(CASE WHEN COA_CMP_DR_CR = 'Cr' THEN -1 ELSE 1 END * ISNULL(COA_CMP_BAL_OPENING, 0)) FROM AC_CMP_COA
                       WHERE COA_CMP_ID_PK IN (SELECT LINK_ID FROM @Links)), 0)
    INSERT INTO @Rows (THDR_ID_PK, THDR_DATE, DEBIT, CREDIT)
    SELECT H.THDR_ID_PK, H.THDR_DATE, SUM(CASE WHEN D.TDTL_DR_CR = 'Dr' THEN D.TDTL_AMT ELSE 0 END), SUM(CASE WHEN D.TDTL_DR_CR = 'Cr' THEN D.TDTL_AMT ELSE 0 END)
    FROM AC_TRANS_DETAIL D INNER JOIN AC_TRANS_HEADER H ON H.THDR_ID_PK = D.TDTL_THDR_FK
    WHERE D.TDTL_COA_CMP_FK IN (SELECT LINK_ID FROM @Links) AND H.THDR_DATE < DATEADD(DAY, 1, @To)
    GROUP BY H.THDR_ID_PK, H.THDR_DATE
    SET @Dr = @Bal + ISNULL((SELECT SUM(DEBIT - CREDIT) FROM @Rows WHERE THDR_DATE < @From), 0)
    SELECT ABS(@Dr) AS OPENING, CASE WHEN @Dr < 0 THEN 'Cr' ELSE 'Dr' END AS DR_CR, CONVERT(VARCHAR(10), @From, 103) AS START_DATE
    SET @No = 0
    WHILE 1 = 1
    BEGIN
        SET @Id = NULL
        SELECT TOP 1 @Id = THDR_ID_PK, @Dr = DEBIT, @Cr = CREDIT FROM @Rows WHERE ROW_NO IS NULL ORDER BY THDR_DATE, THDR_ID_PK
        IF @Id IS NULL BREAK
        SET @Bal = @Bal + @Dr - @Cr
        IF dbo.teltatix_fnYes(@NETOFF) = 1
        BEGIN
            SET @Dr = @Dr - @Cr
            SET @Cr = CASE WHEN @Dr < 0 THEN -@Dr ELSE 0 END
            SET @Dr = CASE WHEN @Dr > 0 THEN @Dr ELSE 0 END
        END
        SET @No = @No + 1
        SET @Particulars = (SELECT TOP 1 ISNULL(A.COA_MAPPING_NO, '') + ' ' + A.COA_NAME
                            FROM AC_TRANS_DETAIL X INNER JOIN AC_CMP_COA L ON L.COA_CMP_ID_PK = X.TDTL_COA_CMP_FK INNER JOIN AC_COA A ON A.COA_ID_PK = L.COA_CMP_COA_FK
                            WHERE X.TDTL_THDR_FK = @Id AND X.TDTL_COA_CMP_FK NOT IN (SELECT LINK_ID FROM @Links) ORDER BY X.TDTL_ID_PK)
        UPDATE @Rows SET ROW_NO = @No, DEBIT = @Dr, CREDIT = @Cr, BALANCE = @Bal, PARTICULARS = @Particulars WHERE THDR_ID_PK = @Id
    END
    SELECT R.THDR_ID_PK, CONVERT(VARCHAR(10), R.THDR_DATE, 103) AS THDR_DATE, T.TTYPE_PREFIX + '/' + dbo.ALLPAD(CAST(H.THDR_DOC_NO AS NVARCHAR(10)), '0', 4, 'L') AS DOC_NO,
           T.TTYPE_DESC, H.THDR_NARRATION, R.PARTICULARS, R.DEBIT, R.CREDIT, ABS(R.BALANCE) AS BALANCE, CASE WHEN R.BALANCE < 0 THEN 'Cr' ELSE 'Dr' END AS DR_CR
    FROM @Rows R INNER JOIN AC_TRANS_HEADER H ON H.THDR_ID_PK = R.THDR_ID_PK INNER JOIN AC_TRANS_TYPE T ON T.TTYPE_ID_PK = H.THDR_TTYPE_FK
    WHERE R.THDR_DATE >= @From AND (dbo.teltatix_fnYes(@ISZERO) = 1 OR R.DEBIT <> 0 OR R.CREDIT <> 0)
    ORDER BY R.ROW_NO
END
GO

-- The accounting of activities (AC_MASTER): for activity @ACTIVITY_ID (USER_ACTION_RIGHTS), the
-- account @AM_COA_GROUP_ID it posts to with action @AM_ACTION (such as 'Dr' or 'Cr'), its account
-- type and category, and the accounts its transactions post to (AC_MASTER_TRANS). @CallType (the
-- page picks it for Account.CreateAccountMaster; Coa's methods pass their own):
--  1 adds the accounting of @ACTIVITY_ID: SUCCESS the new id, or 0 when the activity has one.
--  2 changes the activity, action and account of accounting @AC_MASTER_ID: SUCCESS its id, or 0
--    when there is none or another accounting has the activity.
--  4 with @AC_MASTER_ID changes its account, account type @ACC_TYPE_ID_FK and category
--    @AC_MST_CATEGORY_ID_FK (SUCCESS its id, or 0 when there is none); without it adds one as 1
--    does, with those too.
--  Adding or changing the account sets @IS_GROUP (1 when the account is a group; when not given,
--  whether it is one).
--  3 accounting @AC_MASTER_ID, or every one when it is empty or 0, by activity. 5 every accounting
--    with each of its transaction accounts (one row each; once, with none, when it has none).
--  6 the transaction accounts of @AC_MASTER_ID; 10 their ids, comma-separated (GROUP_LEDGER_IDS).
--  7 the groups (@COA_IS_GROUP 1) or ledgers (0) of the chart. 9 the ledgers under group
--    @AM_COA_GROUP_ID.
--  8 @ACCIDS and @GROUP_LEDGER_IDS are comma-separated lists in pairs of accounting ids and account
--    ids: each accounting named gets the accounts paired with it as its transaction accounts, in
--    place of those it had. SUCCESS the number of pairs, or 0 when the lists differ in length or
--    name an accounting or account that does not exist.
CREATE PROCEDURE teltatix_spCreateCOA
    @CallType NVARCHAR(10) = NULL,
    @AC_MASTER_ID NVARCHAR(20) = NULL,
    @ACTIVITY_ID NVARCHAR(20) = NULL,
    @AM_ACTION NVARCHAR(50) = NULL,
    @AM_COA_GROUP_ID NVARCHAR(20) = NULL,
    @ACC_TYPE_ID_FK NVARCHAR(20) = NULL,
    @AC_MST_CATEGORY_ID_FK NVARCHAR(20) = NULL,
    @IS_GROUP NVARCHAR(10) = NULL,
    @COA_IS_GROUP NVARCHAR(10) = NULL,
    @ACCIDS NVARCHAR(MAX) = NULL,
    @GROUP_LEDGER_IDS NVARCHAR(MAX) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @Activity INT, @Account INT, @Next INT, @Text NVARCHAR(MAX)
    DECLARE @Pairs TABLE (AM_ID INT, COA_ID INT)
    SET @Id = CAST(ISNULL(NULLIF(@AC_MASTER_ID, ''), '0') AS INT)
    SET @Activity = CAST(NULLIF(@ACTIVITY_ID, '') AS INT)
    SET @Account = CAST(NULLIF(@AM_COA_GROUP_ID, '') AS INT)
    SET @Next = CASE WHEN ISNULL(@IS_GROUP, '') = '' THEN (SELECT COA_IS_GROUP FROM AC_COA WHERE COA_ID_PK = @Account)
                     ELSE dbo.teltatix_fnYes(@IS_GROUP) END
    IF @CallType = '4' AND @Id = 0 SET @CallType = '1'
    IF @CallType = '1'
    BEGIN
        IF @Activity IS NULL OR EXISTS (SELECT 1 FROM AC_MASTER WHERE AM_ACTIVITY_ID_FK = @Activity)
            SELECT 0 AS SUCCESS
        ELSE
        BEGIN
            INSERT INTO AC_MASTER (AM_ACTIVITY_ID_FK, AM_ACTION, AM_COA_GROUP_ID, AM_IS_GROUP, ACC_TYPE_ID_FK, AC_MST_CATEGORY_ID_FK)
            VALUES (@Activity, @AM_ACTION, @Account, ISNULL(@Next, 0),
                    CAST(NULLIF(@ACC_TYPE_ID_FK, '') AS INT), CAST(NULLIF(@AC_MST_CATEGORY_ID_FK, '') AS INT))
            SELECT CAST(SCOPE_IDENTITY() AS INT) AS SUCCESS
        END
    END
    ELSE IF @CallType = '2' OR @CallType = '4'
    BEGIN
        IF NOT EXISTS (SELECT 1 FROM AC_MASTER WHERE AM_ID_PK = @Id)
           OR (@CallType = '2' AND EXISTS (SELECT 1 FROM AC_MASTER WHERE AM_ACTIVITY_ID_FK = @Activity AND AM_ID_PK <> @Id))
            SELECT 0 AS SUCCESS
        ELSE
        BEGIN
            IF @CallType = '2'
                UPDATE AC_MASTER SET AM_ACTIVITY_ID_FK = ISNULL(@Activity, AM_ACTIVITY_ID_FK), AM_ACTION = @AM_ACTION, AM_COA_GROUP_ID = @Account,
                    AM_IS_GROUP = ISNULL(@Next, 0)
                WHERE AM_ID_PK = @Id
            ELSE
                UPDATE AC_MASTER SET AM_COA_GROUP_ID = @Account, AM_IS_GROUP = ISNULL(@Next, 0), ACC_TYPE_ID_FK = CAST(NULLIF(@ACC_TYPE_ID_FK, '') AS INT),
                    AC_MST_CATEGORY_ID_FK = CAST(NULLIF(@AC_MST_CATEGORY_ID_FK, '') AS INT)
                WHERE AM_ID_PK = @Id
            SELECT @Id AS SUCCESS
        END
    END
    ELSE IF @CallType = '3'
        SELECT M.AM_ID_PK, M.AM_ACTIVITY_ID_FK, R.ACTIVITY_DESC, M.AM_ACTION, M.AM_COA_GROUP_ID, A.COA_NAME, CAST(M.AM_IS_GROUP AS INT) AS AM_IS_GROUP,
               M.ACC_TYPE_ID_FK, T.ACC_TYPE_DESC, M.AC_MST_CATEGORY_ID_FK, C.DESCRIPTION AS CATEGORY
        FROM AC_MASTER M LEFT OUTER JOIN USER_ACTION_RIGHTS R ON R.USER_ACTION_ID = M.AM_ACTIVITY_ID_FK
             LEFT OUTER JOIN AC_COA A ON A.COA_ID_PK = M.AM_COA_GROUP_ID
             LEFT OUTER JOIN AC_ACCOUNT_TYPE_MASTER T ON T.ACC_TYPE_ID_PK = M.ACC_TYPE_ID_FK
             LEFT OUTER JOIN AC_MST_CATEGORY C ON C.AC_MST_CATEGORY_ID_PK = M.AC_MST_CATEGORY_ID_FK
        WHERE @Id = 0 OR M.AM_ID_PK = @Id
        ORDER BY R.ACTIVITY_DESC
    ELSE IF @CallType = '5'
        SELECT M.AM_ID_PK, R.ACTIVITY_DESC, M.AM_ACTION, M.AM_COA_GROUP_ID, A.COA_NAME, X.AMT_COA_FK AS TRANS_COA_ID, XA.COA_NAME AS TRANS_COA_NAME
        FROM AC_MASTER M LEFT OUTER JOIN USER_ACTION_RIGHTS R ON R.USER_ACTION_ID = M.AM_ACTIVITY_ID_FK
             LEFT OUTER JOIN AC_COA A ON A.COA_ID_PK = M.AM_COA_GROUP_ID
             LEFT OUTER JOIN AC_MASTER_TRANS X ON X.AMT_AM_FK = M.AM_ID_PK
             LEFT OUTER JOIN AC_COA XA ON XA.COA_ID_PK = X.AMT_COA_FK
        ORDER BY R.ACTIVITY_DESC, M.AM_ID_PK, XA.COA_NAME
    ELSE IF @CallType = '6'
        SELECT X.AMT_ID_PK, X.AMT_AM_FK AS AM_ID_PK, A.COA_ID_PK AS coa_id_pk, A.COA_NAME AS coa_name
        FROM AC_MASTER_TRANS X INNER JOIN AC_COA A ON A.COA_ID_PK = X.AMT_COA_FK
        WHERE X.AMT_AM_FK = @Id ORDER BY A.COA_NAME
    ELSE IF @CallType = '10'
    BEGIN
        SET @Next = 0
        WHILE 1 = 1
        BEGIN
            SET @Next = (SELECT MIN(AMT_COA_FK) FROM AC_MASTER_TRANS WHERE AMT_AM_FK = @Id AND AMT_COA_FK > @Next)
            IF @Next IS NULL BREAK
            SET @Text = ISNULL(@Text + ',', '') + CAST(@Next AS NVARCHAR(20))
        END
        SELECT @Id AS AM_ID_PK, ISNULL(@Text, '') AS GROUP_LEDGER_IDS
    END
    ELSE IF @CallType = '7'
        SELECT COA_NAME AS coa_name, COA_ID_PK AS coa_id_pk FROM AC_COA
        WHERE COA_IS_GROUP = dbo.teltatix_fnYes(@COA_IS_GROUP) ORDER BY COA_NAME
    ELSE IF @CallType = '9'
        SELECT COA_NAME AS coa_name, COA_ID_PK AS coa_id_pk FROM udf_Hier_Mapping_No(@Account) WHERE COA_IS_GROUP = 0 ORDER BY COA_NAME
    ELSE IF @CallType = '8'
    BEGIN
        INSERT INTO @Pairs (AM_ID, COA_ID)
        SELECT CAST(M.STR_VALUE AS INT), CAST(A.STR_VALUE AS INT)
        FROM FN_PARSE_ARRAY_ACCOUNTING(@ACCIDS, ',') M INNER JOIN FN_PARSE_ARRAY_ACCOUNTING(@GROUP_LEDGER_IDS, ',') A ON A.STR_POS = M.STR_POS
        IF (SELECT COUNT(*) FROM @Pairs) = 0
           OR (SELECT COUNT(*) FROM @Pairs) <> (SELECT COUNT(*) FROM FN_PARSE_ARRAY_ACCOUNTING(@ACCIDS, ','))
           OR (SELECT COUNT(*) FROM @Pairs) <> (SELECT COUNT(*) FROM FN_PARSE_ARRAY_ACCOUNTING(@GROUP_LEDGER_IDS, ','))
           OR EXISTS (SELECT 1 FROM @Pairs P WHERE NOT EXISTS (SELECT 1 FROM AC_MASTER M WHERE M.AM_ID_PK = P.AM_ID)
                                                OR NOT EXISTS (SELECT 1 FROM AC_COA A WHERE A.COA_ID_PK = P.COA_ID))
            SELECT 0 AS SUCCESS
        ELSE
        BEGIN
            DELETE FROM AC_MASTER_TRANS WHERE AMT_AM_FK IN (SELECT AM_ID FROM @Pairs)
            INSERT INTO AC_MASTER_TRANS (AMT_AM_FK, AMT_COA_FK) SELECT DISTINCT AM_ID, COA_ID FROM @Pairs
            SELECT CAST(COUNT(*) AS INT) AS SUCCESS FROM @Pairs
        END
    END
END
GO

-- Auto-transfer rules of accounting company @COMPANY_ID. @CALLTYPE, as the page picks it:
--  1 the company's rules by label, with their ledger's name;
--  2 saves rule @TYPE_ID ('', 0 or NULL adds one) with @LABEL, @TYPE_MATCH, @DESCRIPTION and ledger
--    @COA_ID_FK: SUCCESS its id, or 0 when another rule of the company has the label or @TYPE_ID is
--    no rule of the company;
--  3 deletes rule @TYPE_ID: SUCCESS 1, or 0 when there is no such rule.
CREATE PROCEDURE teltatix_spGetAutoTransferDetails
    @CALLTYPE NVARCHAR(10) = NULL,
    @COMPANY_ID NVARCHAR(20) = NULL,
    @TYPE_ID NVARCHAR(20) = NULL,
    @LABEL NVARCHAR(100) = NULL,
    @TYPE_MATCH NVARCHAR(200) = NULL,
    @DESCRIPTION NVARCHAR(500) = NULL,
    @COA_ID_FK NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @Cmp INT
    SET @Id = CAST(ISNULL(NULLIF(@TYPE_ID, ''), '0') AS INT)
    SET @Cmp = CAST(NULLIF(@COMPANY_ID, '') AS INT)
    IF @CALLTYPE = '1'
        SELECT R.TYPE_ID, R.LABEL, R.TYPE_MATCH, R.DESCRIPTION, R.COA_ID_FK, A.COA_NAME, R.COMPANY_ID
        FROM AC_AUTO_TRANSFER R LEFT OUTER JOIN AC_COA A ON A.COA_ID_PK = R.COA_ID_FK
        WHERE R.COMPANY_ID = @Cmp ORDER BY R.LABEL
    ELSE IF @CALLTYPE = '2'
    BEGIN
        IF @Cmp IS NULL OR EXISTS (SELECT 1 FROM AC_AUTO_TRANSFER WHERE COMPANY_ID = @Cmp AND LABEL = @LABEL AND TYPE_ID <> @Id)
           OR (@Id <> 0 AND NOT EXISTS (SELECT 1 FROM AC_AUTO_TRANSFER WHERE COMPANY_ID = @Cmp AND TYPE_ID = @Id))
            SELECT 0 AS SUCCESS
        ELSE IF @Id = 0
        BEGIN
            INSERT INTO AC_AUTO_TRANSFER (COMPANY_ID, LABEL, TYPE_MATCH, DESCRIPTION, COA_ID_FK)
            VALUES (@Cmp, @LABEL, @TYPE_MATCH, @DESCRIPTION, CAST(NULLIF(@COA_ID_FK, '') AS INT))
            SELECT CAST(SCOPE_IDENTITY() AS INT) AS SUCCESS
        END
        ELSE
        BEGIN
            UPDATE AC_AUTO_TRANSFER SET LABEL = @LABEL, TYPE_MATCH = @TYPE_MATCH, DESCRIPTION = @DESCRIPTION, COA_ID_FK = CAST(NULLIF(@COA_ID_FK, '') AS INT)
            WHERE TYPE_ID = @Id
            SELECT @Id AS SUCCESS
        END
    END
    ELSE IF @CALLTYPE = '3'
    BEGIN
        DELETE FROM AC_AUTO_TRANSFER WHERE TYPE_ID = @Id
        SELECT CAST(CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END AS INT) AS SUCCESS
    END
END
GO
