-- Receipts and payments: the bank files uploaded and the statement lines read from them
-- (PAYMENT_DTA_DETAILS), their mapping and matching to receipts, payment lines and ledgers; the
-- receipts of contractors and their allocation to invoices; advances to sub-contractors and their
-- authorisation; payment lines. Dates arrive as dd/mm/yyyy text; id lists that a page packs into
-- one parameter are comma-separated unless a procedure says otherwise; yes/no values arrive as '1'
-- or 'True' for yes (teltatix_fnYes). Amounts are plain DECIMAL(18,2) columns.

-- Money received from contractor CONTRACTOR_ID for company COMPANY_ID in financial year
-- FIN_YEAR_ID (AC_CMP_FINANCIAL_YEAR); ALLOCATED_AMOUNT is the part of it allocated so far, to
-- invoices or ledgers (RECEIPT_ALLOCATION_DETAIL). A receipt read from a bank statement keeps its
-- statement line (AMT_ID_PK) and the bank's reference of it (RECEIPT_REF_NUMBER). PAYMENT_ID is the
-- payment line (PAYMENT_LINE) whose money came back in the receipt, PAYMENT_REF_NUMBER its reference.
CREATE TABLE RECEIPT (
    RECEIPT_ID INT IDENTITY(1,1) PRIMARY KEY,
    CONTRACTOR_ID INT NULL,
    COMPANY_ID INT NULL,
    RECEIPT_REF_NUMBER NVARCHAR(50) NULL,
    RECEIPT_DATE DATETIME NULL,
    AMOUNT DECIMAL(18,2) NOT NULL DEFAULT 0,
    ALLOCATED_AMOUNT DECIMAL(18,2) NOT NULL DEFAULT 0,
    AMT_ID_PK INT NULL,
    FIN_YEAR_ID INT NULL,
    PAYMENT_ID INT NULL,
    PAYMENT_REF_NUMBER NVARCHAR(50) NULL,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- AMOUNT of receipt RECEIPT_ID allocated to invoice INVOICE_ID (whose MATCHED_AMOUNT it counts in)
-- or, for what is not owed on an invoice, transferred to ledger LEDGER_ID (AC_COA), for company
-- COMPANY_ID in financial year FIN_YEAR_ID.
CREATE TABLE RECEIPT_ALLOCATION_DETAIL (
    RECEIPT_ALLOCATION_DETAIL_ID INT IDENTITY(1,1) PRIMARY KEY,
    RECEIPT_ID INT NOT NULL,
    INVOICE_ID INT NULL,
    LEDGER_ID INT NULL,
    AMOUNT DECIMAL(18,2) NOT NULL DEFAULT 0,
    COMPANY_ID INT NULL,
    FIN_YEAR_ID INT NULL,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- Money advanced to sub-contractor SUB_CONTRACTOR_ID (code SUB_CONTRACTOR_CODE) by company
-- COMPANY_ID, to be recovered from later payments. IS_AUTHORIZED: 0 waiting for authorisation,
-- 1 authorised (on AUTHORIZED_DATE), 2 its authorisation taken back (waiting again), 3 rejected.
-- APPROVAL_SOURCE and APPROVAL_USER say who asked for it, NARRATION why.
CREATE TABLE SUB_CONTRACTOR_ADVANCE (
    SUB_CONTRACTOR_ADVANCE_ID INT IDENTITY(1,1) PRIMARY KEY,
    SUB_CONTRACTOR_ID INT NOT NULL,
    ADVANCE_AMOUNT DECIMAL(18,2) NULL,
    IS_AUTHORIZED INT NOT NULL DEFAULT 0,
    SUB_CONTRACTOR_CODE NVARCHAR(50) NULL,
    COMPANY_ID INT NULL,
    APPROVAL_SOURCE NVARCHAR(100) NULL,
    APPROVAL_USER NVARCHAR(100) NULL,
    NARRATION NVARCHAR(500) NULL,
    AUTHORIZED_DATE DATETIME NULL,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- AMOUNT of the pay of sub-contractor SUB_CONTRACTOR_ID on invoice INVOICE_ID (its row
-- INVOICE_DETAIL_ID) authorised to be paid. IS_ADVANCE 1 for an advance: paid before the
-- contractor's money for the invoice has come. IS_ADVANCE_AUTHORIZED: 0 waiting for authorisation,
-- 1 authorised (on AUTHORIZED_DATE, in financial year FIN_YEAR_ID), 2 its authorisation taken back
-- (waiting again), 3 rejected. APPROVAL_SOURCE and APPROVAL_USER say who asked for it, NARRATION why.
CREATE TABLE INVOICE_AUTHORIZED_DETAIL (
    INVOICE_AUTHORIZATION_DETAIL_ID INT IDENTITY(1,1) PRIMARY KEY,
    INVOICE_ID INT NOT NULL,
    INVOICE_DETAIL_ID INT NULL,
    SUB_CONTRACTOR_ID INT NULL,
    AMOUNT DECIMAL(18,2) NOT NULL DEFAULT 0,
    IS_ADVANCE BIT NOT NULL DEFAULT 0,
    IS_ADVANCE_AUTHORIZED INT NOT NULL DEFAULT 0,
    APPROVAL_SOURCE NVARCHAR(100) NULL,
    APPROVAL_USER NVARCHAR(100) NULL,
    NARRATION NVARCHAR(500) NULL,
    COMPANY_ID INT NULL,
    FIN_YEAR_ID INT NULL,
    AUTHORIZED_DATE DATETIME NULL,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- A bank file uploaded (FILE_TYPE as the upload page names it) in the format of bank BANK_TYPE.
CREATE TABLE UPLOADED_FILE (
    FILE_ID INT IDENTITY(1,1) PRIMARY KEY,
    FILE_NAME NVARCHAR(260) NOT NULL,
    FILE_TYPE NVARCHAR(20) NULL,
    BANK_TYPE NVARCHAR(20) NULL,
    DATE_CREATED DATETIME NULL,
    CREATION_USER INT NULL
)
GO

-- A line of a bank statement of the company AMT_CMP_FK's own account AMT_BNK_FK (MST_INTERNAL_BANK,
-- number ACC_NUM), read from file FILE_ID_FK (UPLOADED_FILE) in the format of bank BANK_TYPE: money in
-- (TYPE 0, CR_AMT) or out (TYPE 1, DR_AMT) of AMT_AMT_VALUE in currency CURRENCY (AMT_CURR_FK in
-- MST_CURRENCY), the bank's transaction code TRAN_TYPE, its reference BANK_REF_NUM and description
-- AMT_DESC; BALANCE is the account's balance the bank gave with it. TYPE_MATCH says what it is:
-- 0 not mapped, 1 a receipt from contractor MATCH_ID, 2 a payment (MATCH_ID the payment line,
-- PAYMENT_LINE, once matched with one), 3 a bank charge or another item of ledger MATCH_ID (AC_COA),
-- 4 a transfer with the company's own account MATCH_ID. MATCHED_AMOUNT is the part matched, in
-- financial year FIN_YEAR_ID; AMT_BALANCE the part not matched yet. NARRATIVE is further text of the
-- line, STATUS the bank's status of it.
CREATE TABLE PAYMENT_DTA_DETAILS (
    AMT_ID_PK INT IDENTITY(1,1) PRIMARY KEY,
    AMT_CMP_FK INT NULL,
    AMT_BNK_FK INT NULL,
    AMT_CURR_FK INT NULL,
    CURRENCY NVARCHAR(10) NULL,
    AMT_AMT_VALUE DECIMAL(18,2) NOT NULL DEFAULT 0,
    CR_AMT DECIMAL(18,2) NOT NULL DEFAULT 0,
    DR_AMT DECIMAL(18,2) NOT NULL DEFAULT 0,
    MATCHED_AMOUNT DECIMAL(18,2) NOT NULL DEFAULT 0,
    AMT_BALANCE DECIMAL(18,2) NOT NULL DEFAULT 0,
    USER_CREATED INT NULL,
    ACCOUNT_NAME NVARCHAR(200) NULL,
    ACC_SHORT_NAME NVARCHAR(100) NULL,
    ACC_NUM NVARCHAR(50) NULL,
    POSTING_DATE DATETIME NULL,
    VALUE_DATE DATETIME NULL,
    BANK_REF_NUM NVARCHAR(100) NULL,
    AMT_DESC NVARCHAR(500) NULL,
    SORT_CODE NVARCHAR(50) NULL,
    ACCOUNT_TYPE NVARCHAR(50) NULL,
    BALANCE DECIMAL(18,2) NULL,
    IBAN NVARCHAR(50) NULL,
    BIC NVARCHAR(50) NULL,
    FILE_ID_FK INT NULL,
    DT_CREATED DATETIME NULL DEFAULT GETDATE(),
    TYPE INT NOT NULL DEFAULT 0,
    NARRATIVE NVARCHAR(500) NULL,
    TRAN_TYPE NVARCHAR(20) NULL,
    BANK_TYPE NVARCHAR(20) NULL,
    STATUS NVARCHAR(50) NULL,
    TYPE_MATCH INT NOT NULL DEFAULT 0,
    MATCH_ID INT NULL,
    FIN_YEAR_ID INT NULL
)
GO

-- How a statement line in the format of bank BANK_TYPE is read: a line whose description holds
-- EXPRESSION has the transaction code TLA_CODE and is mapped as TYPE_MATCH with MATCH_ID (as in
-- PAYMENT_DTA_DETAILS). No page writes them: they are added in the database with each bank format.
CREATE TABLE BANK_MATCH_EXPRESSION (
    MATCH_EXPRESSION_ID INT IDENTITY(1,1) PRIMARY KEY,
    BANK_TYPE NVARCHAR(20) NOT NULL,
    EXPRESSION NVARCHAR(200) NOT NULL,
    TLA_CODE NVARCHAR(20) NULL,
    TYPE_MATCH INT NOT NULL DEFAULT 0,
    MATCH_ID INT NULL
)
GO

-- A statement line of money in (AMT_ID_PK) waiting to be matched by teltatix_spMatchReceiptString:
-- RECEIPT_STRING the numbers of the invoices it pays, AMOUNT what it pays.
CREATE TABLE AUTO_MATCH_RECEIPT (
    AUTO_MATCH_ID INT IDENTITY(1,1) PRIMARY KEY,
    AMT_ID_PK INT NOT NULL,
    RECEIPT_STRING NVARCHAR(1000) NULL,
    AMOUNT DECIMAL(18,2) NULL,
    VALUE_DATE DATETIME NULL,
    BANK_TYPE NVARCHAR(20) NULL
)
GO

-- The statement files as the older import writes them, field by field as the bank gave them
-- (Payment.Insert_Payment_Header and the like): the payments searched for (TBL_PAYMENT_HEADER), the
-- payments found (TBL_PAYMENT_RECORD), the transactions (TBL_TRANSACTION_DETAIL; spTransDetailsInsert
-- also keeps the company MASTER_ID, the file FILE_ID and the user), the accounts, one row an account
-- number (TBL_ACCOUNT_DETAIL), the statement lines (TBL_STATEMENT_DETAIL, TYPE_MATCH as in
-- PAYMENT_DTA_DETAILS) and the balances (TBL_BALANCE_DETAIL).
CREATE TABLE TBL_PAYMENT_HEADER (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    DATEFROM NVARCHAR(50) NULL,
    DATETO NVARCHAR(50) NULL,
    MINIMUNAMOUNT NVARCHAR(50) NULL,
    MAXIMUMAMOUNT NVARCHAR(50) NULL,
    CURRENCY NVARCHAR(50) NULL,
    PAYMENT_ID NVARCHAR(50) NULL,
    MATCHING_PAYMENT_TYPE NVARCHAR(50) NULL,
    MATCHING_PAYMANT_STATUS NVARCHAR(50) NULL,
    MATCHING_PAYMENT_BATCH NVARCHAR(50) NULL
)
GO

CREATE TABLE TBL_PAYMENT_RECORD (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    PAYMENT_ID NVARCHAR(50) NULL,
    TRANSACTION_DATE NVARCHAR(50) NULL,
    VALUE_DATE NVARCHAR(50) NULL,
    PAYER_ACC_NAME NVARCHAR(200) NULL,
    PAYER_CURRENCY NVARCHAR(50) NULL,
    PAYER_AMOUNT NVARCHAR(50) NULL,
    PAYEE_ACCOUNT_NAME NVARCHAR(200) NULL,
    PAYEE_CURRENCY NVARCHAR(50) NULL,
    PAYEE_AMOUNT NVARCHAR(50) NULL,
    PAYMENT_METHOD NVARCHAR(50) NULL,
    PAYMENT_STATUS NVARCHAR(50) NULL,
    PAYMENT_STATUS_METHOD NVARCHAR(50) NULL,
    BATCH_NUMBER NVARCHAR(50) NULL
)
GO

CREATE TABLE TBL_TRANSACTION_DETAIL (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    MASTER_ID NVARCHAR(20) NULL,
    FILE_ID NVARCHAR(20) NULL,
    ACCOUNT_SHORT_NAME NVARCHAR(100) NULL,
    ACCOUNT_NUMBER NVARCHAR(50) NULL,
    POSTING_DATE NVARCHAR(50) NULL,
    VALUE_DATE NVARCHAR(50) NULL,
    TRANSACTION_TYPE NVARCHAR(50) NULL,
    BANK_REFERENCE_NUMBER NVARCHAR(100) NULL,
    DEBIT_AMOUNT NVARCHAR(50) NULL,
    CREDIT_AMOUNT NVARCHAR(50) NULL,
    DESCRIPTION NVARCHAR(500) NULL,
    TRANSACTION_CURRENCY NVARCHAR(50) NULL,
    NARRATIVE NVARCHAR(500) NULL,
    DETAILS_S1 NVARCHAR(200) NULL,
    DETAILS_S2 NVARCHAR(200) NULL,
    DETAILS_S3 NVARCHAR(200) NULL,
    DETAILS_S4 NVARCHAR(200) NULL,
    DETAILS_S5 NVARCHAR(200) NULL,
    HELD_AT_1 NVARCHAR(200) NULL,
    HELD_AT_2 NVARCHAR(200) NULL,
    PAID_VIA_1 NVARCHAR(200) NULL,
    PAID_VIA_2 NVARCHAR(200) NULL,
    CREATION_USER NVARCHAR(20) NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

CREATE TABLE TBL_ACCOUNT_DETAIL (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    Account_Name NVARCHAR(200) NULL,
    Account_Short_Name NVARCHAR(100) NULL,
    Sort_Code NVARCHAR(50) NULL,
    Account_Number NVARCHAR(50) NULL,
    Account_Type NVARCHAR(50) NULL
)
GO

CREATE TABLE TBL_STATEMENT_DETAIL (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    Account_Name NVARCHAR(500) NULL,
    Account_Short_Name NVARCHAR(500) NULL,
    Balance_Currency NVARCHAR(500) NULL,
    Account_Number NVARCHAR(500) NULL,
    Sort_Code NVARCHAR(500) NULL,
    Reporting_Currency NVARCHAR(50) NULL,
    Account_Type NVARCHAR(50) NULL,
    Posting_Date NVARCHAR(50) NULL,
    Value_Date NVARCHAR(50) NULL,
    Bank_Ref_Num NVARCHAR(100) NULL,
    Description NVARCHAR(500) NULL,
    Dr_Amt NVARCHAR(50) NULL,
    Cr_Amt NVARCHAR(50) NULL,
    Balance NVARCHAR(50) NULL,
    IBAN NVARCHAR(50) NULL,
    BIC NVARCHAR(50) NULL,
    TransactionType NVARCHAR(50) NULL,
    Status NVARCHAR(50) NULL,
    TYPE_MATCH INT NULL
)
GO

CREATE TABLE TBL_BALANCE_DETAIL (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    BALANCE_DATE NVARCHAR(50) NULL,
    ACCOUNT_SHORT_NAME NVARCHAR(100) NULL,
    ACCOUNT_NUMBER NVARCHAR(50) NULL,
    ACCOUNT_TYPE NVARCHAR(50) NULL,
    CURRENCY NVARCHAR(50) NULL,
    ACCOUNT_FULL_NAME NVARCHAR(200) NULL,
    LAST_NIGHT_UNCLEARED_BALANCE NVARCHAR(50) NULL,
    LAST_NIGHT_AVAILABLE_BALANCE1 NVARCHAR(50) NULL,
    TODAY_UNCLEARED_BALANCE NVARCHAR(50) NULL,
    TODAY_AVAILABALE_BALANCE NVARCHAR(50) NULL,
    CREADITOR_INTEREST NVARCHAR(50) NULL,
    DEBTOR_INTEREST NVARCHAR(50) NULL,
    MATURITY_DATE NVARCHAR(50) NULL,
    FIXTURE_AMOUNT NVARCHAR(50) NULL
)
GO

-- A payment line: NET_AMOUNT_TO_PAY (AMOUNT_TO_PAY less BANK_CHARGES) paid to sub-contractor
-- MASTER_ID of company COMPANY_ID by payment type PAYMENT_TYPES_ID (MST_PAYMENT_TYPES: 1 BACS,
-- 2 CHAPS, 3 international, 4 cheque) into the payee's account BANK_ID (MST_BANK), whose details
-- the TO_ and SORT_CODE/SWIFT_CODE columns hold, from the company's paying account PAYING_BANK_ID
-- (MST_INTERNAL_BANK), on VALUE_DATE. INV_NO names the invoices it pays, each followed by '#'.
-- FILE_ID is the bank payment file (PAYMENT_FILE) it was written to, NULL until then;
-- SDP_REFERENCE the bank's reference for it. AMT_ID_PK is the bank statement line (PAYMENT_DTA_DETAILS)
-- it was matched with, NULL until then.
CREATE TABLE PAYMENT_LINE (
    PAYMENT_LINE_ID INT IDENTITY(1,1) PRIMARY KEY,
    COMPANY_ID INT NULL,
    MASTER_ID INT NULL,
    PAYMENT_TYPES_ID INT NOT NULL,
    BANK_ID INT NULL,
    TO_BANK_NAME NVARCHAR(100) NULL,
    TO_ACC_NUMBER NVARCHAR(50) NULL,
    TO_ACC_NAME NVARCHAR(100) NULL,
    SORT_CODE NVARCHAR(50) NULL,
    SWIFT_CODE NVARCHAR(50) NULL,
    AMOUNT_TO_PAY DECIMAL(18,2) NOT NULL DEFAULT 0,
    BANK_CHARGES DECIMAL(18,2) NOT NULL DEFAULT 0,
    NET_AMOUNT_TO_PAY DECIMAL(18,2) NOT NULL DEFAULT 0,
    PAYING_BANK_ID INT NULL,
    VALUE_DATE DATETIME NULL,
    INV_NO NVARCHAR(1000) NULL,
    FILE_ID INT NULL,
    SDP_REFERENCE NVARCHAR(100) NULL,
    AMT_ID_PK INT NULL,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- A deduction (MST_DEDUCTIONS; 1 is CIS) of DEDUCTION_AMOUNT taken from sub-contractor
-- SUBCONTRACTOR_ID's payment line PAYMENT_LINE_ID, on PAYABLE_AMOUNT paid, on CREATION_DATE.
-- BATCH_ID is the deduction batch (DEDUCTION_BATCH) it is paid over in, NULL until then.
CREATE TABLE SUB_CONTRACTOR_PAYMENT_LINE_DEDUCTION (
    SUB_PAYMENT_LINE_DEDUCTION_ID INT IDENTITY(1,1) PRIMARY KEY,
    PAYMENT_LINE_ID INT NULL,
    INVOICE_AUTHORIZATION_DETAIL_ID INT NULL,
    SUBCONTRACTOR_ID INT NOT NULL,
    DEDUCTIONS_ID INT NOT NULL,
    DEDUCTION_AMOUNT DECIMAL(18,2) NOT NULL DEFAULT 0,
    PAYABLE_AMOUNT DECIMAL(18,2) NULL,
    BATCH_ID INT NULL,
    CREATION_USER INT NULL,
    CREATION_DATE DATETIME NULL DEFAULT GETDATE()
)
GO

-- @CallType 7 lists the sub-contractors (not deleted) a payment line can be made for, by name
-- (Name: the name followed by the registration number). The other parameters are those Payment.cs
-- sends with its own call types.
CREATE PROCEDURE teltatix_spPaymentLine
    @CallType NVARCHAR(10) = NULL,
    @Contractor_SubContractor_Id BIGINT = NULL,
    @INVOICE_AUTHORIZATION_DETAIL_ID BIGINT = NULL,
    @SESSION_ID NVARCHAR(100) = NULL,
    @PaymentType NVARCHAR(50) = NULL,
    @strPaging NVARCHAR(50) = NULL,
    @CompanyId NVARCHAR(20) = NULL,
    @InvoiceNo NVARCHAR(50) = NULL,
    @IsEnabled NVARCHAR(10) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @CallType = '7'
        SELECT SUB_CONTRACTOR_ID,
               dbo.icml_fnSubContractorName(FIRST_NAME, MIDDLE_NAME, LAST_NAME) + ' ' + ISNULL(REGISTRATION_NUMBER, '') AS Name
        FROM SUB_CONTRACTOR
        WHERE IS_DELETED = 0
        ORDER BY Name
END
GO

-- What is still owed on invoice @InvoiceId: its gross amount less what receipts have matched of it,
-- less its credit notes and plus its debit notes (those not cancelled).
CREATE FUNCTION teltatix_fnInvoiceBalance (@InvoiceId INT)
RETURNS DECIMAL(18,2)
AS
BEGIN
    DECLARE @Balance DECIMAL(18,2)
    SELECT @Balance = ISNULL(I.GROSS_AMOUNT, 0) - I.MATCHED_AMOUNT FROM INVOICE I WHERE I.INVOICE_ID = @InvoiceId
    SET @Balance = @Balance - ISNULL((SELECT SUM(N.GROSS_AMOUNT) FROM CREDIT_NOTE N WHERE N.INVOICE_ID = @InvoiceId AND N.CANCELLED = 0), 0)
        + ISNULL((SELECT SUM(B.GROSS_AMOUNT) FROM DEBIT_NOTE B WHERE B.INVOICE_ID = @InvoiceId AND B.CANCELLED = 0), 0)
    RETURN @Balance
END
GO

-- Registers uploaded bank file @FileName of type @File_Type in the format of bank @Bank_Type, made
-- on @DateCreated (dd/mm/yyyy, today when it is no date) by user @tmp_USER, and returns its FILE_ID;
-- no row when the name is blank.
CREATE PROCEDURE spUploadedFileInfoInsert
    @FileName NVARCHAR(260) = NULL,
    @DateCreated NVARCHAR(30) = NULL,
    @tmp_USER NVARCHAR(20) = NULL,
    @File_Type NVARCHAR(20) = NULL,
    @Bank_Type NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF LTRIM(RTRIM(ISNULL(@FileName, ''))) = '' RETURN
    INSERT INTO UPLOADED_FILE (FILE_NAME, FILE_TYPE, BANK_TYPE, DATE_CREATED, CREATION_USER)
    VALUES (LTRIM(RTRIM(@FileName)), @File_Type, @Bank_Type,
            CASE WHEN ISDATE(@DateCreated) = 1 THEN CONVERT(DATETIME, @DateCreated, 103) ELSE GETDATE() END, CAST(NULLIF(@tmp_USER, '') AS INT))
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS FILE_ID
END
GO

-- @CallType, as the upload pages pick it:
--  1 lists the uploaded files of type @File_Type ('' any), newest first, with the count of their
--    statement lines (LINES) and of those matched in part or whole (MATCHED_LINES).
--  3 deletes file @File_Id with its statement lines: 1, or 0 when there is no such file or one of
--    its lines is matched (cancel those matches first).
CREATE PROCEDURE spUploadedFilesSelect
    @CallType NVARCHAR(10) = NULL,
    @File_Type NVARCHAR(20) = NULL,
    @File_Id NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT
    IF @CallType = '1'
        SELECT F.FILE_ID, F.FILE_NAME, F.FILE_TYPE, F.BANK_TYPE, CONVERT(VARCHAR(10), F.DATE_CREATED, 103) AS DATE_CREATED, F.CREATION_USER,
               CAST((SELECT COUNT(*) FROM PAYMENT_DTA_DETAILS D WHERE D.FILE_ID_FK = F.FILE_ID) AS INT) AS LINES,
               CAST((SELECT COUNT(*) FROM PAYMENT_DTA_DETAILS D WHERE D.FILE_ID_FK = F.FILE_ID AND D.MATCHED_AMOUNT > 0) AS INT) AS MATCHED_LINES
        FROM UPLOADED_FILE F
        WHERE ISNULL(@File_Type, '') = '' OR F.FILE_TYPE = @File_Type
        ORDER BY F.DATE_CREATED DESC, F.FILE_ID DESC
    ELSE IF @CallType = '3'
    BEGIN
        SET @Id = (SELECT FILE_ID FROM UPLOADED_FILE WHERE CAST(FILE_ID AS NVARCHAR(20)) = @File_Id)
        IF @Id IS NULL OR EXISTS (SELECT 1 FROM PAYMENT_DTA_DETAILS WHERE FILE_ID_FK = @Id AND MATCHED_AMOUNT > 0)
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        DELETE FROM AUTO_MATCH_RECEIPT WHERE AMT_ID_PK IN (SELECT AMT_ID_PK FROM PAYMENT_DTA_DETAILS WHERE FILE_ID_FK = @Id)
        DELETE FROM PAYMENT_DTA_DETAILS WHERE FILE_ID_FK = @Id
        DELETE FROM UPLOADED_FILE WHERE FILE_ID = @Id
        SELECT 1 AS SUCCESS
    END
END
GO

-- Keeps a transaction of file @File_Id of company @MasterId as the bank gave it (TBL_TRANSACTION_DETAIL)
-- and returns its id.
CREATE PROCEDURE spTransDetailsInsert
    @MasterId NVARCHAR(20) = NULL,
    @File_Id NVARCHAR(20) = NULL,
    @Acc_Short_Name NVARCHAR(100) = NULL,
    @Acc_Num NVARCHAR(50) = NULL,
    @Posting_Date NVARCHAR(50) = NULL,
    @Value_Date NVARCHAR(50) = NULL,
    @Tran_Type NVARCHAR(50) = NULL,
    @Bank_Ref_Num NVARCHAR(100) = NULL,
    @Dr_Amt NVARCHAR(50) = NULL,
    @Cr_Amt NVARCHAR(50) = NULL,
    @Description NVARCHAR(500) = NULL,
    @Tran_Curr NVARCHAR(50) = NULL,
    @Narrative NVARCHAR(500) = NULL,
    @Details1 NVARCHAR(200) = NULL,
    @Details2 NVARCHAR(200) = NULL,
    @Details3 NVARCHAR(200) = NULL,
    @Details4 NVARCHAR(200) = NULL,
    @Details5 NVARCHAR(200) = NULL,
    @Held_At1 NVARCHAR(200) = NULL,
    @Held_At2 NVARCHAR(200) = NULL,
    @Paid_Via1 NVARCHAR(200) = NULL,
    @Paid_Via2 NVARCHAR(200) = NULL,
    @User NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO TBL_TRANSACTION_DETAIL (MASTER_ID, FILE_ID, ACCOUNT_SHORT_NAME, ACCOUNT_NUMBER, POSTING_DATE, VALUE_DATE, TRANSACTION_TYPE,
        BANK_REFERENCE_NUMBER, DEBIT_AMOUNT, CREDIT_AMOUNT, DESCRIPTION, TRANSACTION_CURRENCY, NARRATIVE, DETAILS_S1, DETAILS_S2, DETAILS_S3,
        DETAILS_S4, DETAILS_S5, HELD_AT_1, HELD_AT_2, PAID_VIA_1, PAID_VIA_2, CREATION_USER)
    VALUES (@MasterId, @File_Id, @Acc_Short_Name, @Acc_Num, @Posting_Date, @Value_Date, @Tran_Type, @Bank_Ref_Num, @Dr_Amt, @Cr_Amt,
        @Description, @Tran_Curr, @Narrative, @Details1, @Details2, @Details3, @Details4, @Details5, @Held_At1, @Held_At2, @Paid_Via1,
        @Paid_Via2, @User)
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS ID
END
GO

-- The company's own accounts (MST_INTERNAL_BANK) with account number @Acc_Num: no row when the
-- number is none of them.
CREATE PROCEDURE spCheck_Acc_Num_In_Com_Bank
    @Acc_Num NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON
    SELECT BANK_ID, COMPANY_ID, ACC_NAME, BANK_NAME, ACC_NUMBER, SORT_CODE FROM MST_INTERNAL_BANK
    WHERE ACC_NUMBER = @Acc_Num AND ISACTIVE = 1
END
GO

-- Bank statement lines (PAYMENT_DTA_DETAILS). Amounts arrive as text ('' for none). @CALL_TYPE, as
-- each page or method of Payment picks it:
--  1 saves a line of company @MasterId's own account @Acc_Num, read from file @File_Id by user @User
--    in financial year @FinYearId: money out (@Type 1) of @Dr_Amt or in (0) of @Cr_Amt, with the
--    statement's fields and its mapping @TYPE_MATCH with @MATCH_ID (as PAYMENT_DTA_DETAILS keeps
--    them). Returns the line's AMT_ID_PK, or 0 when the account is none of the company's, the posting
--    date is no date or the line is there already (as 5 finds it).
--  2 the match expressions of bank format @BANK_TYPE (BANK_MATCH_EXPRESSION).
--  3 the own accounts of company @MasterId, by bank name.
--  4 a page (@PageIndex, from 1, of 20 lines) of the lines of own account @Account_Number (its
--    BANK_ID, as 3 gives it), by value date: of value date from @FromDate to @ToDate, of amount
--    @SearchAmt, whose description holds @Description (each any when blank); money in
--    (@IsReceiptCheck yes) and/or out (@IsPayment yes), unmatched (@IsUnMatched yes: not matched in
--    whole) and/or matched (@IsMatched yes); both kinds when neither flag of a pair is yes. The
--    second result gives the count of lines found (TOTAL_RECORDS).
--  5 the lines already saved that are the same as the one given: account @Acc_Num, posting date,
--    @Bank_Ref_Num, @TRAN_TYPE, @Description, @BANK_TYPE and either @Amount_new (money in less money
--    out, for formats that give one signed amount) or @Cr_Amt and @Dr_Amt.
--  6 maps line @Slected_Id of company @MasterId, not matched yet, as @TYPE_MATCH with @MATCH_ID when
--    it is money in (@IsReceipt yes) or out (no; '' either): 1 only money in, 2 only money out,
--    3 for a ledger of the chart, 4 for another own account of the company, 0 clears the mapping.
--    Lines of 3 and 4 are matched in whole at once, in financial year @FinYearId. Returns 1, or 0
--    when it is refused.
--  7 the lines not matched in whole of own account @Account_Number mapped as @TYPE_MATCH ('' any),
--    other than line @Slected_Id; with @CurrentAccNo (the own account of line @Slected_Id) only
--    those that are its other side: the other way (in or out) and of the same amount.
CREATE PROCEDURE spStatementDetailsInsert
    @CALL_TYPE NVARCHAR(10) = NULL,
    @MasterId NVARCHAR(20) = NULL,
    @File_Id NVARCHAR(20) = NULL,
    @Account_Name NVARCHAR(200) = NULL,
    @Acc_Short_Name NVARCHAR(100) = NULL,
    @Acc_Num NVARCHAR(50) = NULL,
    @Posting_Date NVARCHAR(30) = NULL,
    @Value_Date NVARCHAR(30) = NULL,
    @Bank_Ref_Num NVARCHAR(100) = NULL,
    @Cr_Amt NVARCHAR(30) = NULL,
    @Dr_Amt NVARCHAR(30) = NULL,
    @Amount_new NVARCHAR(30) = NULL,
    @Description NVARCHAR(500) = NULL,
    @Sort_Code NVARCHAR(50) = NULL,
    @Account_Type NVARCHAR(50) = NULL,
    @Balance NVARCHAR(30) = NULL,
    @IBAN NVARCHAR(50) = NULL,
    @BIC NVARCHAR(50) = NULL,
    @Tran_Curr NVARCHAR(10) = NULL,
    @status NVARCHAR(50) = NULL,
    @User NVARCHAR(20) = NULL,
    @Type NVARCHAR(10) = NULL,
    @TRAN_TYPE NVARCHAR(20) = NULL,
    @BANK_TYPE NVARCHAR(20) = NULL,
    @TYPE_MATCH NVARCHAR(10) = NULL,
    @MATCH_ID NVARCHAR(20) = NULL,
    @Account_Number NVARCHAR(50) = NULL,
    @FinYearId NVARCHAR(20) = NULL,
    @PageIndex NVARCHAR(10) = NULL,
    @FromDate NVARCHAR(30) = NULL,
    @ToDate NVARCHAR(30) = NULL,
    @SearchAmt NVARCHAR(30) = NULL,
    @IsReceiptCheck NVARCHAR(10) = NULL,
    @IsPayment NVARCHAR(10) = NULL,
    @IsUnMatched NVARCHAR(10) = NULL,
    @IsMatched NVARCHAR(10) = NULL,
    @Slected_Id NVARCHAR(20) = NULL,
    @CurrentAccNo NVARCHAR(20) = NULL,
    @IsReceipt NVARCHAR(10) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Cmp INT, @Bank INT, @Id INT, @Cr DECIMAL(18,2), @Dr DECIMAL(18,2), @Signed DECIMAL(18,2), @Amount DECIMAL(18,2),
        @Posting DATETIME, @Value DATETIME, @From DATETIME, @To DATETIME, @Page INT, @Out INT, @Match INT, @MatchId INT, @Currency INT
    DECLARE @Rows TABLE (ROW_NO INT IDENTITY(1,1), AMT_ID_PK INT)
    SET @Cmp = CAST(NULLIF(@MasterId, '') AS INT)
    IF @CALL_TYPE = '1' OR @CALL_TYPE = '5'
    BEGIN
        SET @Cr = CASE WHEN ISNUMERIC(@Cr_Amt) = 1 THEN CAST(@Cr_Amt AS DECIMAL(18,2)) ELSE 0 END
        SET @Dr = CASE WHEN ISNUMERIC(@Dr_Amt) = 1 THEN CAST(@Dr_Amt AS DECIMAL(18,2)) ELSE 0 END
        IF ISNUMERIC(@Amount_new) = 1 SET @Signed = CAST(@Amount_new AS DECIMAL(18,2))
        IF ISDATE(@Posting_Date) = 1 SET @Posting = CONVERT(DATETIME, @Posting_Date, 103)
        INSERT INTO @Rows (AMT_ID_PK)
        SELECT D.AMT_ID_PK FROM PAYMENT_DTA_DETAILS D
        WHERE D.ACC_NUM = @Acc_Num AND D.POSTING_DATE = @Posting AND ISNULL(D.BANK_REF_NUM, '') = ISNULL(@Bank_Ref_Num, '')
          AND ISNULL(D.TRAN_TYPE, '') = ISNULL(@TRAN_TYPE, '') AND ISNULL(D.AMT_DESC, '') = ISNULL(@Description, '')
          AND ISNULL(D.BANK_TYPE, '') = ISNULL(@BANK_TYPE, '')
          AND ((@Signed IS NOT NULL AND D.CR_AMT - D.DR_AMT = @Signed) OR (@Signed IS NULL AND D.CR_AMT = @Cr AND D.DR_AMT = @Dr))
    END
    IF @CALL_TYPE = '1'
    BEGIN
        SET @Bank = (SELECT MIN(BANK_ID) FROM MST_INTERNAL_BANK WHERE ACC_NUMBER = @Acc_Num AND COMPANY_ID = @Cmp)
        IF @Bank IS NULL OR @Posting IS NULL OR EXISTS (SELECT 1 FROM @Rows)
        BEGIN
            SELECT 0 AS AMT_ID_PK
            RETURN
        END
        SET @Out = CASE WHEN @Type = '1' THEN 1 ELSE 0 END
        SET @Amount = CASE WHEN @Out = 1 THEN @Dr ELSE @Cr END
        SET @Value = CASE WHEN ISDATE(@Value_Date) = 1 THEN CONVERT(DATETIME, @Value_Date, 103) ELSE @Posting END
        SET @Currency = (SELECT MIN(CURRENCY_ID) FROM MST_CURRENCY WHERE CODE = @Tran_Curr)
        INSERT INTO PAYMENT_DTA_DETAILS (AMT_CMP_FK, AMT_BNK_FK, AMT_CURR_FK, CURRENCY, AMT_AMT_VALUE, CR_AMT, DR_AMT, MATCHED_AMOUNT, AMT_BALANCE,
            USER_CREATED, ACCOUNT_NAME, ACC_SHORT_NAME, ACC_NUM, POSTING_DATE, VALUE_DATE, BANK_REF_NUM, AMT_DESC, SORT_CODE, ACCOUNT_TYPE, BALANCE,
            IBAN, BIC, FILE_ID_FK, TYPE, TRAN_TYPE, BANK_TYPE, STATUS, TYPE_MATCH, MATCH_ID, FIN_YEAR_ID)
        VALUES (@Cmp, @Bank, @Currency, @Tran_Curr, @Amount, @Cr, @Dr, 0, @Amount, CAST(NULLIF(@User, '') AS INT), @Account_Name, @Acc_Short_Name,
            @Acc_Num, @Posting, @Value, @Bank_Ref_Num, @Description, @Sort_Code, @Account_Type,
            CASE WHEN ISNUMERIC(@Balance) = 1 THEN CAST(@Balance AS DECIMAL(18,2)) END, @IBAN, @BIC, CAST(NULLIF(@File_Id, '') AS INT), @Out,
            @TRAN_TYPE, @BANK_TYPE, @status, CAST(ISNULL(NULLIF(@TYPE_MATCH, ''), '0') AS INT), CAST(NULLIF(@MATCH_ID, '') AS INT),
            CAST(NULLIF(@FinYearId, '') AS INT))
        SELECT CAST(SCOPE_IDENTITY() AS INT) AS AMT_ID_PK
    END
    ELSE IF @CALL_TYPE = '2'
        SELECT MATCH_EXPRESSION_ID, BANK_TYPE, EXPRESSION, TLA_CODE, TYPE_MATCH, MATCH_ID FROM BANK_MATCH_EXPRESSION
        WHERE BANK_TYPE = @BANK_TYPE ORDER BY MATCH_EXPRESSION_ID
    ELSE IF @CALL_TYPE = '3'
        SELECT BANK_ID, ACC_NUMBER, ACC_NAME, BANK_NAME, SORT_CODE, ISNULL(BANK_NAME, '') + ' - ' + ISNULL(ACC_NUMBER, '') AS ACCOUNT
        FROM MST_INTERNAL_BANK WHERE COMPANY_ID = @Cmp AND ISACTIVE = 1 ORDER BY BANK_NAME, BANK_ID
    ELSE IF @CALL_TYPE = '4'
    BEGIN
        IF ISDATE(@FromDate) = 1 SET @From = CONVERT(DATETIME, @FromDate, 103)
        IF ISDATE(@ToDate) = 1 SET @To = CONVERT(DATETIME, @ToDate, 103)
        IF ISNUMERIC(@SearchAmt) = 1 SET @Amount = CAST(@SearchAmt AS DECIMAL(18,2))
        SET @Page = CASE WHEN ISNUMERIC(@PageIndex) = 1 AND CAST(@PageIndex AS INT) > 1 THEN CAST(@PageIndex AS INT) ELSE 1 END
        INSERT INTO @Rows (AMT_ID_PK)
        SELECT D.AMT_ID_PK FROM PAYMENT_DTA_DETAILS D
        WHERE CAST(D.AMT_BNK_FK AS NVARCHAR(20)) = @Account_Number
          AND (@From IS NULL OR D.VALUE_DATE >= @From) AND (@To IS NULL OR D.VALUE_DATE <= @To)
          AND (@Amount IS NULL OR D.AMT_AMT_VALUE = @Amount)
          AND (ISNULL(@Description, '') = '' OR D.AMT_DESC LIKE '%' + @Description + '%')
          AND ((dbo.teltatix_fnYes(@IsReceiptCheck) = 0 AND dbo.teltatix_fnYes(@IsPayment) = 0)
               OR (dbo.teltatix_fnYes(@IsReceiptCheck) = 1 AND D.TYPE = 0) OR (dbo.teltatix_fnYes(@IsPayment) = 1 AND D.TYPE = 1))
          AND ((dbo.teltatix_fnYes(@IsUnMatched) = 0 AND dbo.teltatix_fnYes(@IsMatched) = 0)
               OR (dbo.teltatix_fnYes(@IsUnMatched) = 1 AND D.AMT_BALANCE > 0) OR (dbo.teltatix_fnYes(@IsMatched) = 1 AND D.AMT_BALANCE = 0))
        ORDER BY D.VALUE_DATE, D.AMT_ID_PK
        SELECT R.ROW_NO, D.AMT_ID_PK, D.ACC_NUM, CONVERT(VARCHAR(10), D.POSTING_DATE, 103) AS POSTING_DATE,
               CONVERT(VARCHAR(10), D.VALUE_DATE, 103) AS VALUE_DATE, D.BANK_REF_NUM, D.AMT_DESC, D.TRAN_TYPE, D.TYPE, D.CR_AMT, D.DR_AMT,
               D.AMT_AMT_VALUE, D.MATCHED_AMOUNT, D.AMT_BALANCE, D.BALANCE, D.TYPE_MATCH, D.MATCH_ID
        FROM @Rows R INNER JOIN PAYMENT_DTA_DETAILS D ON D.AMT_ID_PK = R.AMT_ID_PK
        WHERE R.ROW_NO > (@Page - 1) * 20 AND R.ROW_NO <= @Page * 20
        ORDER BY R.ROW_NO
        SELECT CAST(COUNT(*) AS INT) AS TOTAL_RECORDS FROM @Rows
    END
    ELSE IF @CALL_TYPE = '5'
        SELECT D.AMT_ID_PK, D.ACC_NUM, CONVERT(VARCHAR(10), D.POSTING_DATE, 103) AS POSTING_DATE, D.BANK_REF_NUM, D.AMT_DESC, D.CR_AMT, D.DR_AMT
        FROM @Rows R INNER JOIN PAYMENT_DTA_DETAILS D ON D.AMT_ID_PK = R.AMT_ID_PK
    ELSE IF @CALL_TYPE = '6'
    BEGIN
        SET @Match = CAST(ISNULL(NULLIF(@TYPE_MATCH, ''), '0') AS INT)
        SET @MatchId = CAST(NULLIF(@MATCH_ID, '') AS INT)
        SELECT @Id = D.AMT_ID_PK, @Out = D.TYPE, @Bank = D.AMT_BNK_FK FROM PAYMENT_DTA_DETAILS D
        WHERE CAST(D.AMT_ID_PK AS NVARCHAR(20)) = @Slected_Id AND D.AMT_CMP_FK = @Cmp AND D.MATCHED_AMOUNT = 0
        IF @Id IS NULL OR @Match NOT IN (0, 1, 2, 3, 4)
           OR (ISNULL(@IsReceipt, '') <> '' AND dbo.teltatix_fnYes(@IsReceipt) = @Out)
           OR (@Match = 1 AND @Out = 1) OR (@Match = 2 AND @Out = 0)
           OR (@Match = 3 AND NOT EXISTS (SELECT 1 FROM AC_COA WHERE COA_ID_PK = @MatchId AND COA_IS_GROUP = 0))
           OR (@Match = 4 AND NOT EXISTS (SELECT 1 FROM MST_INTERNAL_BANK WHERE BANK_ID = @MatchId AND COMPANY_ID = @Cmp AND BANK_ID <> @Bank))
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        UPDATE PAYMENT_DTA_DETAILS SET TYPE_MATCH = @Match, MATCH_ID = CASE WHEN @Match = 0 THEN NULL ELSE @MatchId END,
            MATCHED_AMOUNT = CASE WHEN @Match IN (3, 4) THEN AMT_AMT_VALUE ELSE 0 END,
            AMT_BALANCE = CASE WHEN @Match IN (3, 4) THEN 0 ELSE AMT_AMT_VALUE END,
            FIN_YEAR_ID = CASE WHEN @Match IN (3, 4) THEN CAST(NULLIF(@FinYearId, '') AS INT) ELSE FIN_YEAR_ID END
        WHERE AMT_ID_PK = @Id
        SELECT 1 AS SUCCESS
    END
    ELSE IF @CALL_TYPE = '7'
        SELECT D.AMT_ID_PK, D.AMT_BNK_FK, D.ACC_NUM, CONVERT(VARCHAR(10), D.VALUE_DATE, 103) AS VALUE_DATE, D.BANK_REF_NUM, D.AMT_DESC, D.TRAN_TYPE,
               D.TYPE, D.AMT_AMT_VALUE, D.AMT_BALANCE, D.TYPE_MATCH, D.MATCH_ID
        FROM PAYMENT_DTA_DETAILS D
        WHERE CAST(D.AMT_BNK_FK AS NVARCHAR(20)) = @Account_Number AND D.AMT_BALANCE > 0
          AND CAST(D.AMT_ID_PK AS NVARCHAR(20)) <> ISNULL(@Slected_Id, '')
          AND (ISNULL(@TYPE_MATCH, '') = '' OR CAST(D.TYPE_MATCH AS NVARCHAR(10)) = @TYPE_MATCH)
          AND (ISNULL(@CurrentAccNo, '') = '' OR EXISTS (SELECT 1 FROM PAYMENT_DTA_DETAILS S
               WHERE CAST(S.AMT_ID_PK AS NVARCHAR(20)) = @Slected_Id AND CAST(S.AMT_BNK_FK AS NVARCHAR(20)) = @CurrentAccNo
                 AND S.TYPE <> D.TYPE AND S.AMT_AMT_VALUE = D.AMT_AMT_VALUE))
        ORDER BY D.VALUE_DATE, D.AMT_ID_PK
END
GO

-- Allocates receipts to invoices. @CallType (the receipt page picks it): 1 allocates receipts
-- @RECEIPT_STRING (RECEIPT_IDs), in that order, to invoices @INVOICE_STRING (INVOICE_IDs): in the
-- order given (@SelectionType 1) or oldest first (else), each invoice taking what is owed on it
-- (teltatix_fnInvoiceBalance) while the receipts last. With @IsEdit yes the receipts' allocations to
-- invoices are taken back first. An invoice is then fully matched (RECEIPT_STATUS 2) when nothing is
-- owed on it, or a penny at most with @PennyAdjustment yes (that penny is not allocated); partly (1)
-- when some of it is matched. The allocations are of company @CompanyId's financial year @FinYearId,
-- by user @CreationUser. Returns the count of allocations made: 0 when none, or when a receipt or an
-- invoice is not there, a receipt is of another company or contractor than the first, or an invoice
-- is cancelled or of another company or contractor.
CREATE PROCEDURE spPaymentAllocationInsert
    @INVOICE_STRING NVARCHAR(MAX) = NULL,
    @RECEIPT_STRING NVARCHAR(MAX) = NULL,
    @CallType NVARCHAR(10) = NULL,
    @IsEdit NVARCHAR(10) = NULL,
    @SelectionType NVARCHAR(10) = NULL,
    @CompanyId NVARCHAR(20) = NULL,
    @FinYearId NVARCHAR(20) = NULL,
    @CreationUser NVARCHAR(20) = NULL,
    @PennyAdjustment NVARCHAR(10) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Cmp INT, @Contractor INT, @Penny DECIMAL(18,2), @i INT, @r INT, @Inv INT, @Rec INT, @Owed DECIMAL(18,2), @Left DECIMAL(18,2),
        @Amt DECIMAL(18,2), @Made INT
    DECLARE @Invoices TABLE (POS INT IDENTITY(1,1), INVOICE_ID INT)
    DECLARE @Receipts TABLE (POS INT IDENTITY(1,1), RECEIPT_ID INT)
    DECLARE @Undone TABLE (INVOICE_ID INT)
    SET @Cmp = CAST(NULLIF(@CompanyId, '') AS INT)
    SET @Penny = CASE WHEN dbo.teltatix_fnYes(@PennyAdjustment) = 1 THEN 0.01 ELSE 0 END
    SET @Made = 0
    INSERT INTO @Receipts (RECEIPT_ID)
    SELECT R.RECEIPT_ID FROM FN_PARSE_ARRAY_ACCOUNTING(@RECEIPT_STRING, ',') L INNER JOIN RECEIPT R ON CAST(R.RECEIPT_ID AS NVARCHAR(20)) = L.STR_VALUE
    ORDER BY L.STR_POS
    IF @SelectionType = '1'
        INSERT INTO @Invoices (INVOICE_ID)
        SELECT I.INVOICE_ID FROM FN_PARSE_ARRAY_ACCOUNTING(@INVOICE_STRING, ',') L INNER JOIN INVOICE I ON CAST(I.INVOICE_ID AS NVARCHAR(20)) = L.STR_VALUE
        ORDER BY L.STR_POS
    ELSE
        INSERT INTO @Invoices (INVOICE_ID)
        SELECT I.INVOICE_ID FROM FN_PARSE_ARRAY_ACCOUNTING(@INVOICE_STRING, ',') L INNER JOIN INVOICE I ON CAST(I.INVOICE_ID AS NVARCHAR(20)) = L.STR_VALUE
        ORDER BY I.INVOICE_DATE, I.INVOICE_ID
    SELECT @Contractor = R.CONTRACTOR_ID FROM @Receipts X INNER JOIN RECEIPT R ON R.RECEIPT_ID = X.RECEIPT_ID WHERE X.POS = 1
    IF ISNULL(@CallType, '') <> '1' OR NOT EXISTS (SELECT 1 FROM @Invoices) OR NOT EXISTS (SELECT 1 FROM @Receipts)
       OR (SELECT COUNT(*) FROM @Receipts) <> (SELECT COUNT(*) FROM FN_PARSE_ARRAY_ACCOUNTING(@RECEIPT_STRING, ','))
       OR (SELECT COUNT(*) FROM @Invoices) <> (SELECT COUNT(*) FROM FN_PARSE_ARRAY_ACCOUNTING(@INVOICE_STRING, ','))
       OR EXISTS (SELECT 1 FROM @Receipts X INNER JOIN RECEIPT R ON R.RECEIPT_ID = X.RECEIPT_ID
                  WHERE ISNULL(R.COMPANY_ID, 0) <> ISNULL(@Cmp, 0) OR ISNULL(R.CONTRACTOR_ID, 0) <> ISNULL(@Contractor, 0))
       OR EXISTS (SELECT 1 FROM @Invoices X INNER JOIN INVOICE I ON I.INVOICE_ID = X.INVOICE_ID
                  WHERE I.CANCELLED = 1 OR ISNULL(I.COMPANY_ID, 0) <> ISNULL(@Cmp, 0) OR ISNULL(I.CONTRACTOR_ID, 0) <> ISNULL(@Contractor, 0))
    BEGIN
        SELECT 0 AS SUCCESS
        RETURN
    END
    IF dbo.teltatix_fnYes(@IsEdit) = 1
    BEGIN
        INSERT INTO @Undone (INVOICE_ID)
        SELECT DISTINCT A.INVOICE_ID FROM RECEIPT_ALLOCATION_DETAIL A
        WHERE A.INVOICE_ID IS NOT NULL AND A.RECEIPT_ID IN (SELECT RECEIPT_ID FROM @Receipts)
        UPDATE INVOICE SET MATCHED_AMOUNT = MATCHED_AMOUNT - (SELECT SUM(A.AMOUNT) FROM RECEIPT_ALLOCATION_DETAIL A
                                                              WHERE A.INVOICE_ID = INVOICE.INVOICE_ID AND A.RECEIPT_ID IN (SELECT RECEIPT_ID FROM @Receipts))
        WHERE INVOICE_ID IN (SELECT INVOICE_ID FROM @Undone)
        UPDATE RECEIPT SET ALLOCATED_AMOUNT = ALLOCATED_AMOUNT - ISNULL((SELECT SUM(A.AMOUNT) FROM RECEIPT_ALLOCATION_DETAIL A
                                                                         WHERE A.RECEIPT_ID = RECEIPT.RECEIPT_ID AND A.INVOICE_ID IS NOT NULL), 0)
        WHERE RECEIPT_ID IN (SELECT RECEIPT_ID FROM @Receipts)
        DELETE FROM RECEIPT_ALLOCATION_DETAIL WHERE INVOICE_ID IS NOT NULL AND RECEIPT_ID IN (SELECT RECEIPT_ID FROM @Receipts)
    END
    SET @i = 1
    SET @r = 1
    WHILE @i <= (SELECT COUNT(*) FROM @Invoices) AND @r <= (SELECT COUNT(*) FROM @Receipts)
    BEGIN
        SELECT @Inv = INVOICE_ID FROM @Invoices WHERE POS = @i
        SELECT @Rec = RECEIPT_ID FROM @Receipts WHERE POS = @r
        SET @Owed = dbo.teltatix_fnInvoiceBalance(@Inv)
        SELECT @Left = AMOUNT - ALLOCATED_AMOUNT FROM RECEIPT WHERE RECEIPT_ID = @Rec
        IF @Owed <= @Penny
            SET @i = @i + 1
        ELSE IF @Left <= 0
            SET @r = @r + 1
        ELSE
        BEGIN
            SET @Amt = CASE WHEN @Owed < @Left THEN @Owed ELSE @Left END
            INSERT INTO RECEIPT_ALLOCATION_DETAIL (RECEIPT_ID, INVOICE_ID, AMOUNT, COMPANY_ID, FIN_YEAR_ID, CREATION_USER)
            VALUES (@Rec, @Inv, @Amt, @Cmp, CAST(NULLIF(@FinYearId, '') AS INT), CAST(NULLIF(@CreationUser, '') AS INT))
            UPDATE RECEIPT SET ALLOCATED_AMOUNT = ALLOCATED_AMOUNT + @Amt WHERE RECEIPT_ID = @Rec
            UPDATE INVOICE SET MATCHED_AMOUNT = MATCHED_AMOUNT + @Amt WHERE INVOICE_ID = @Inv
            SET @Made = @Made + 1
        END
    END
    UPDATE INVOICE SET RECEIPT_STATUS = CASE WHEN MATCHED_AMOUNT <= 0 THEN 0 WHEN dbo.teltatix_fnInvoiceBalance(INVOICE_ID) <= @Penny THEN 2 ELSE 1 END
    WHERE INVOICE_ID IN (SELECT INVOICE_ID FROM @Invoices) OR INVOICE_ID IN (SELECT INVOICE_ID FROM @Undone)
    SELECT @Made AS SUCCESS
END
GO

-- @CallType (the receipt pages pick it): 1 the allocations of the receipts of company @COMPANY_ID,
-- to invoices and ledgers, by receipt.
CREATE PROCEDURE spGetReceiptIdInvoiceId
    @COMPANY_ID NVARCHAR(20) = NULL,
    @CallType NVARCHAR(10) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @CallType = '1'
        SELECT A.RECEIPT_ALLOCATION_DETAIL_ID, A.RECEIPT_ID, R.RECEIPT_REF_NUMBER, R.CONTRACTOR_ID, A.INVOICE_ID, I.INVOICE_NUMBER, A.LEDGER_ID,
               A.AMOUNT, A.FIN_YEAR_ID, CONVERT(VARCHAR(10), A.CREATION_DATE, 103) AS CREATION_DATE
        FROM RECEIPT_ALLOCATION_DETAIL A INNER JOIN RECEIPT R ON R.RECEIPT_ID = A.RECEIPT_ID
             LEFT OUTER JOIN INVOICE I ON I.INVOICE_ID = A.INVOICE_ID
        WHERE CAST(R.COMPANY_ID AS NVARCHAR(20)) = @COMPANY_ID
        ORDER BY A.RECEIPT_ID, A.RECEIPT_ALLOCATION_DETAIL_ID
END
GO

-- @CallType (the pages pick it), for company @cmpid: 1 its bank statement lines of money out not
-- matched in whole, by value date; 2 its payment lines (PAYMENT_LINE) not matched with a statement
-- line yet, by line.
CREATE PROCEDURE spPaymentList
    @cmpid NVARCHAR(20) = NULL,
    @CallType NVARCHAR(10) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @CallType = '1'
        SELECT D.AMT_ID_PK, D.AMT_BNK_FK, D.ACC_NUM, CONVERT(VARCHAR(10), D.VALUE_DATE, 103) AS VALUE_DATE, D.BANK_REF_NUM, D.AMT_DESC,
               D.AMT_AMT_VALUE, D.AMT_BALANCE, D.TYPE_MATCH, D.MATCH_ID
        FROM PAYMENT_DTA_DETAILS D
        WHERE CAST(D.AMT_CMP_FK AS NVARCHAR(20)) = @cmpid AND D.TYPE = 1 AND D.AMT_BALANCE > 0
        ORDER BY D.VALUE_DATE, D.AMT_ID_PK
    ELSE IF @CallType = '2'
        SELECT L.PAYMENT_LINE_ID, L.MASTER_ID, L.TO_ACC_NAME, L.PAYMENT_TYPES_ID, L.NET_AMOUNT_TO_PAY, CONVERT(VARCHAR(10), L.VALUE_DATE, 103) AS VALUE_DATE,
               L.INV_NO, L.FILE_ID
        FROM PAYMENT_LINE L
        WHERE CAST(L.COMPANY_ID AS NVARCHAR(20)) = @cmpid AND L.AMT_ID_PK IS NULL
        ORDER BY L.PAYMENT_LINE_ID
END
GO

-- Mapping a bank statement line of money in or out afresh. @CALL_TYPE (Payment passes 1): 1 makes
-- line @Slected_Id, not matched yet, money in (@IsReceipt yes) or out (no) of its amount, mapped as
-- @TYPE_MATCH with @MATCH_ID (as PAYMENT_DTA_DETAILS keeps them; 1 only for money in, 2 only for
-- money out). SUCCESS 1, or 0 when refused.
CREATE PROCEDURE teltatix_spTransfer_Payment_Receipt
    @CALL_TYPE NVARCHAR(10) = NULL,
    @Slected_Id NVARCHAR(20) = NULL,
    @MATCH_ID NVARCHAR(20) = NULL,
    @TYPE_MATCH NVARCHAR(10) = NULL,
    @IsReceipt NVARCHAR(10) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Out INT, @Match INT
    SET @Out = 1 - dbo.teltatix_fnYes(@IsReceipt)
    SET @Match = CAST(ISNULL(NULLIF(@TYPE_MATCH, ''), '0') AS INT)
    IF ISNULL(@CALL_TYPE, '') <> '1' OR @Match NOT IN (0, 1, 2, 3, 4) OR (@Match = 1 AND @Out = 1) OR (@Match = 2 AND @Out = 0)
    BEGIN
        SELECT 0 AS SUCCESS
        RETURN
    END
    UPDATE PAYMENT_DTA_DETAILS SET TYPE = @Out, CR_AMT = CASE WHEN @Out = 0 THEN AMT_AMT_VALUE ELSE 0 END,
        DR_AMT = CASE WHEN @Out = 1 THEN AMT_AMT_VALUE ELSE 0 END, TYPE_MATCH = @Match, MATCH_ID = CAST(NULLIF(@MATCH_ID, '') AS INT)
    WHERE CAST(AMT_ID_PK AS NVARCHAR(20)) = @Slected_Id AND MATCHED_AMOUNT = 0
    SELECT CAST(@@ROWCOUNT AS INT) AS SUCCESS
END
GO

-- Matching bank statement lines and receipts. @CALL_TYPE, as the matching pages pick it:
--  1 the lines to match: lines @SELECTED_IDS when given; else the lines not matched in whole of own
--    account @ACCOUNT_NUMBER (its BANK_ID) mapped as @MATCH_TYPE ('' any), of value date from
--    @START_DATE to @END_DATE and amount from @PRICE_FROM to @PRICE_TO (each any when blank), by value
--    date.
--  2 line @AMT_ID_PK with the receipt made of it (RECEIPT_ID, CONTRACTOR_ID, RECEIPT_AMOUNT,
--    ALLOCATED_AMOUNT; NULL when none), then that receipt's allocations.
--  3 line @AMT_ID_PK against invoice @INVOICE_ID: what is left of the line's receipt
--    (RECEIPT_BALANCE), what is owed on the invoice (INVOICE_BALANCE) and the allocation between
--    them (RECEIPT_ALLOCATION_DETAIL_ID and ALLOCATED, 0 when none).
--  4 matches lines @SELECTED_IDS of company @CompanyId, none matched yet, in whole to ledger
--    @LEDGER_ID (a ledger of the chart) in financial year @FinYearId; @AMOUNT, the total the page
--    shows, must be their total. SUCCESS the count of lines matched, 0 when refused.
--  5 makes @AMOUNT the amount of allocation @RECEIPT_ALLOCATION_DETAIL_ID of a receipt of company
--    @CompanyId to an invoice, set by user @USER_ID, within what is left of the receipt and owed on
--    the invoice. SUCCESS 1, or 0 when refused.
--  6 cancels a match of company @CompanyId: for @MATCH_TYPE 1 allocation
--    @RECEIPT_ALLOCATION_DETAIL_ID of a receipt (to an invoice or a ledger), given back to the
--    receipt and the invoice; for the others the match of statement line @RECEIPT_ALLOCATION_DETAIL_ID
--    with a payment line, a ledger or an own account (the line of a receipt is freed by deleting
--    the receipt, spReceiptsForInvoice 3). SUCCESS 1, or 0 when there is no such match.
CREATE PROCEDURE teltatix_spMatchStatement
    @CALL_TYPE NVARCHAR(10) = NULL,
    @SELECTED_IDS NVARCHAR(MAX) = NULL,
    @MATCH_TYPE NVARCHAR(10) = NULL,
    @ACCOUNT_NUMBER NVARCHAR(20) = NULL,
    @START_DATE NVARCHAR(30) = NULL,
    @END_DATE NVARCHAR(30) = NULL,
    @PRICE_FROM NVARCHAR(30) = NULL,
    @PRICE_TO NVARCHAR(30) = NULL,
    @AMT_ID_PK NVARCHAR(20) = NULL,
    @INVOICE_ID NVARCHAR(20) = NULL,
    @AMOUNT NVARCHAR(30) = NULL,
    @LEDGER_ID NVARCHAR(20) = NULL,
    @RECEIPT_ALLOCATION_DETAIL_ID NVARCHAR(20) = NULL,
    @USER_ID NVARCHAR(20) = NULL,
    @CompanyId NVARCHAR(20) = NULL,
    @FinYearId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @From DATETIME, @To DATETIME, @Low DECIMAL(18,2), @High DECIMAL(18,2), @Amt DECIMAL(18,2), @Old DECIMAL(18,2), @Id INT, @Rec INT,
        @Inv INT, @Line INT, @Match INT
    DECLARE @Lines TABLE (AMT_ID_PK INT)
    IF ISDATE(@START_DATE) = 1 SET @From = CONVERT(DATETIME, @START_DATE, 103)
    IF ISDATE(@END_DATE) = 1 SET @To = CONVERT(DATETIME, @END_DATE, 103)
    IF ISNUMERIC(@PRICE_FROM) = 1 SET @Low = CAST(@PRICE_FROM AS DECIMAL(18,2))
    IF ISNUMERIC(@PRICE_TO) = 1 SET @High = CAST(@PRICE_TO AS DECIMAL(18,2))
    IF ISNUMERIC(@AMOUNT) = 1 SET @Amt = CAST(@AMOUNT AS DECIMAL(18,2))
    IF @CALL_TYPE = '1'
        SELECT D.AMT_ID_PK, D.AMT_BNK_FK, D.ACC_NUM, CONVERT(VARCHAR(10), D.VALUE_DATE, 103) AS VALUE_DATE, D.BANK_REF_NUM, D.AMT_DESC, D.TRAN_TYPE,
               D.TYPE, D.AMT_AMT_VALUE, D.MATCHED_AMOUNT, D.AMT_BALANCE, D.TYPE_MATCH, D.MATCH_ID
        FROM PAYMENT_DTA_DETAILS D
        WHERE (ISNULL(@SELECTED_IDS, '') <> '' AND CAST(D.AMT_ID_PK AS NVARCHAR(20)) IN (SELECT STR_VALUE FROM FN_PARSE_ARRAY_ACCOUNTING(@SELECTED_IDS, ',')))
           OR (ISNULL(@SELECTED_IDS, '') = '' AND CAST(D.AMT_BNK_FK AS NVARCHAR(20)) = @ACCOUNT_NUMBER AND D.AMT_BALANCE > 0
               AND (ISNULL(@MATCH_TYPE, '') = '' OR CAST(D.TYPE_MATCH AS NVARCHAR(10)) = @MATCH_TYPE)
               AND (@From IS NULL OR D.VALUE_DATE >= @From) AND (@To IS NULL OR D.VALUE_DATE <= @To)
               AND (@Low IS NULL OR D.AMT_AMT_VALUE >= @Low) AND (@High IS NULL OR D.AMT_AMT_VALUE <= @High))
        ORDER BY D.VALUE_DATE, D.AMT_ID_PK
    ELSE IF @CALL_TYPE = '2'
    BEGIN
        SELECT D.AMT_ID_PK, D.AMT_CMP_FK, D.ACC_NUM, CONVERT(VARCHAR(10), D.VALUE_DATE, 103) AS VALUE_DATE, D.BANK_REF_NUM, D.AMT_DESC, D.TYPE,
               D.AMT_AMT_VALUE, D.MATCHED_AMOUNT, D.AMT_BALANCE, D.TYPE_MATCH, D.MATCH_ID, R.RECEIPT_ID, R.CONTRACTOR_ID, R.AMOUNT AS RECEIPT_AMOUNT,
               R.ALLOCATED_AMOUNT
        FROM PAYMENT_DTA_DETAILS D LEFT OUTER JOIN RECEIPT R ON R.AMT_ID_PK = D.AMT_ID_PK
        WHERE CAST(D.AMT_ID_PK AS NVARCHAR(20)) = @AMT_ID_PK
        SELECT A.RECEIPT_ALLOCATION_DETAIL_ID, A.RECEIPT_ID, A.INVOICE_ID, I.INVOICE_NUMBER, A.LEDGER_ID, A.AMOUNT
        FROM RECEIPT_ALLOCATION_DETAIL A INNER JOIN RECEIPT R ON R.RECEIPT_ID = A.RECEIPT_ID LEFT OUTER JOIN INVOICE I ON I.INVOICE_ID = A.INVOICE_ID
        WHERE CAST(R.AMT_ID_PK AS NVARCHAR(20)) = @AMT_ID_PK
        ORDER BY A.RECEIPT_ALLOCATION_DETAIL_ID
    END
    ELSE IF @CALL_TYPE = '3'
    BEGIN
        SELECT @Rec = RECEIPT_ID FROM RECEIPT WHERE CAST(AMT_ID_PK AS NVARCHAR(20)) = @AMT_ID_PK
        SET @Inv = CAST(NULLIF(@INVOICE_ID, '') AS INT)
        SELECT CAST(@AMT_ID_PK AS INT) AS AMT_ID_PK, @Rec AS RECEIPT_ID,
               ISNULL((SELECT R.AMOUNT - R.ALLOCATED_AMOUNT FROM RECEIPT R WHERE R.RECEIPT_ID = @Rec), 0) AS RECEIPT_BALANCE,
               I.INVOICE_ID, I.INVOICE_NUMBER, dbo.teltatix_fnInvoiceBalance(I.INVOICE_ID) AS INVOICE_BALANCE,
               ISNULL((SELECT MIN(A.RECEIPT_ALLOCATION_DETAIL_ID) FROM RECEIPT_ALLOCATION_DETAIL A WHERE A.RECEIPT_ID = @Rec AND A.INVOICE_ID = @Inv), 0)
                   AS RECEIPT_ALLOCATION_DETAIL_ID,
               ISNULL((SELECT SUM(A.AMOUNT) FROM RECEIPT_ALLOCATION_DETAIL A WHERE A.RECEIPT_ID = @Rec AND A.INVOICE_ID = @Inv), 0) AS ALLOCATED
        FROM INVOICE I WHERE I.INVOICE_ID = @Inv
    END
    ELSE IF @CALL_TYPE = '4'
    BEGIN
        INSERT INTO @Lines (AMT_ID_PK)
        SELECT D.AMT_ID_PK FROM PAYMENT_DTA_DETAILS D
        WHERE CAST(D.AMT_ID_PK AS NVARCHAR(20)) IN (SELECT STR_VALUE FROM FN_PARSE_ARRAY_ACCOUNTING(@SELECTED_IDS, ','))
          AND CAST(D.AMT_CMP_FK AS NVARCHAR(20)) = @CompanyId AND D.MATCHED_AMOUNT = 0
        IF NOT EXISTS (SELECT 1 FROM @Lines)
           OR (SELECT COUNT(*) FROM @Lines) <> (SELECT COUNT(*) FROM FN_PARSE_ARRAY_ACCOUNTING(@SELECTED_IDS, ','))
           OR ISNULL(@Amt, -1) <> (SELECT SUM(D.AMT_AMT_VALUE) FROM PAYMENT_DTA_DETAILS D WHERE D.AMT_ID_PK IN (SELECT AMT_ID_PK FROM @Lines))
           OR NOT EXISTS (SELECT 1 FROM AC_COA WHERE CAST(COA_ID_PK AS NVARCHAR(20)) = @LEDGER_ID AND COA_IS_GROUP = 0)
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        UPDATE PAYMENT_DTA_DETAILS SET TYPE_MATCH = 3, MATCH_ID = CAST(@LEDGER_ID AS INT), MATCHED_AMOUNT = AMT_AMT_VALUE, AMT_BALANCE = 0,
            FIN_YEAR_ID = CAST(NULLIF(@FinYearId, '') AS INT)
        WHERE AMT_ID_PK IN (SELECT AMT_ID_PK FROM @Lines)
        SELECT CAST(COUNT(*) AS INT) AS SUCCESS FROM @Lines
    END
    ELSE IF @CALL_TYPE = '5' OR (@CALL_TYPE = '6' AND @MATCH_TYPE = '1')
    BEGIN
        SELECT @Id = A.RECEIPT_ALLOCATION_DETAIL_ID, @Rec = A.RECEIPT_ID, @Inv = A.INVOICE_ID, @Old = A.AMOUNT
        FROM RECEIPT_ALLOCATION_DETAIL A INNER JOIN RECEIPT R ON R.RECEIPT_ID = A.RECEIPT_ID
        WHERE CAST(A.RECEIPT_ALLOCATION_DETAIL_ID AS NVARCHAR(20)) = @RECEIPT_ALLOCATION_DETAIL_ID AND CAST(R.COMPANY_ID AS NVARCHAR(20)) = @CompanyId
        IF @CALL_TYPE = '6' SET @Amt = 0
        IF @Id IS NULL OR @Amt IS NULL OR (@CALL_TYPE = '5' AND (@Inv IS NULL OR @Amt <= 0
               OR @Amt - @Old > (SELECT AMOUNT - ALLOCATED_AMOUNT FROM RECEIPT WHERE RECEIPT_ID = @Rec) OR @Amt - @Old > dbo.teltatix_fnInvoiceBalance(@Inv)))
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        IF @CALL_TYPE = '6'
            DELETE FROM RECEIPT_ALLOCATION_DETAIL WHERE RECEIPT_ALLOCATION_DETAIL_ID = @Id
        ELSE
            UPDATE RECEIPT_ALLOCATION_DETAIL SET AMOUNT = @Amt, CREATION_USER = CAST(NULLIF(@USER_ID, '') AS INT) WHERE RECEIPT_ALLOCATION_DETAIL_ID = @Id
        UPDATE RECEIPT SET ALLOCATED_AMOUNT = ALLOCATED_AMOUNT + @Amt - @Old WHERE RECEIPT_ID = @Rec
        UPDATE INVOICE SET MATCHED_AMOUNT = MATCHED_AMOUNT + @Amt - @Old WHERE INVOICE_ID = @Inv
        UPDATE INVOICE SET RECEIPT_STATUS = CASE WHEN MATCHED_AMOUNT <= 0 THEN 0 WHEN dbo.teltatix_fnInvoiceBalance(INVOICE_ID) <= 0 THEN 2 ELSE 1 END
        WHERE INVOICE_ID = @Inv
        SELECT 1 AS SUCCESS
    END
    ELSE IF @CALL_TYPE = '6'
    BEGIN
        SELECT @Line = AMT_ID_PK, @Match = TYPE_MATCH FROM PAYMENT_DTA_DETAILS
        WHERE CAST(AMT_ID_PK AS NVARCHAR(20)) = @RECEIPT_ALLOCATION_DETAIL_ID AND CAST(AMT_CMP_FK AS NVARCHAR(20)) = @CompanyId
          AND MATCHED_AMOUNT > 0 AND TYPE_MATCH IN (2, 3, 4)
        IF @Line IS NULL
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        UPDATE PAYMENT_LINE SET AMT_ID_PK = NULL WHERE AMT_ID_PK = @Line
        UPDATE PAYMENT_DTA_DETAILS SET MATCHED_AMOUNT = 0, AMT_BALANCE = AMT_AMT_VALUE, MATCH_ID = CASE WHEN @Match = 2 THEN NULL ELSE MATCH_ID END
        WHERE AMT_ID_PK = @Line
        SELECT 1 AS SUCCESS
    END
END
GO

-- Moves what is left of receipts to a ledger. @CALL_TYPE (the page picks it): 1 allocates what is
-- left of each receipt @SELECTED_IDS (RECEIPT_IDs) of company @CompanyId to ledger @LEDGER_ID (a
-- ledger of the chart) in financial year @FinYearId; @AMOUNT, the total the page shows, must be what
-- is left of them together. SUCCESS the count of receipts moved, 0 when refused.
CREATE PROCEDURE teltatix_spTransfer_To_Ledger
    @CALL_TYPE NVARCHAR(10) = NULL,
    @SELECTED_IDS NVARCHAR(MAX) = NULL,
    @AMOUNT NVARCHAR(30) = NULL,
    @LEDGER_ID NVARCHAR(20) = NULL,
    @CompanyId NVARCHAR(20) = NULL,
    @FinYearId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Receipts TABLE (RECEIPT_ID INT, LEFT_AMOUNT DECIMAL(18,2))
    INSERT INTO @Receipts (RECEIPT_ID, LEFT_AMOUNT)
    SELECT R.RECEIPT_ID, R.AMOUNT - R.ALLOCATED_AMOUNT FROM RECEIPT R
    WHERE CAST(R.RECEIPT_ID AS NVARCHAR(20)) IN (SELECT STR_VALUE FROM FN_PARSE_ARRAY_ACCOUNTING(@SELECTED_IDS, ','))
      AND CAST(R.COMPANY_ID AS NVARCHAR(20)) = @CompanyId AND R.AMOUNT > R.ALLOCATED_AMOUNT
    IF ISNULL(@CALL_TYPE, '') <> '1' OR NOT EXISTS (SELECT 1 FROM @Receipts)
       OR (SELECT COUNT(*) FROM @Receipts) <> (SELECT COUNT(*) FROM FN_PARSE_ARRAY_ACCOUNTING(@SELECTED_IDS, ','))
       OR ISNUMERIC(@AMOUNT) = 0 OR (SELECT SUM(LEFT_AMOUNT) FROM @Receipts) <> CASE WHEN ISNUMERIC(@AMOUNT) = 1 THEN CAST(@AMOUNT AS DECIMAL(18,2)) END
       OR NOT EXISTS (SELECT 1 FROM AC_COA WHERE CAST(COA_ID_PK AS NVARCHAR(20)) = @LEDGER_ID AND COA_IS_GROUP = 0)
    BEGIN
        SELECT 0 AS SUCCESS
        RETURN
    END
    INSERT INTO RECEIPT_ALLOCATION_DETAIL (RECEIPT_ID, LEDGER_ID, AMOUNT, COMPANY_ID, FIN_YEAR_ID)
    SELECT RECEIPT_ID, CAST(@LEDGER_ID AS INT), LEFT_AMOUNT, CAST(@CompanyId AS INT), CAST(NULLIF(@FinYearId, '') AS INT) FROM @Receipts
    UPDATE RECEIPT SET ALLOCATED_AMOUNT = AMOUNT WHERE RECEIPT_ID IN (SELECT RECEIPT_ID FROM @Receipts)
    SELECT CAST(COUNT(*) AS INT) AS SUCCESS FROM @Receipts
END
GO

-- Matching receipts to invoices by the invoice numbers that came with them. @CallType (the import
-- page picks it):
--  1 keeps, for bank statement line @strAMT_ID_PK (money in), the numbers of the invoices it pays
--    @strReceiptString (comma-separated) and the amount @strAmount, with value date @value_Date and
--    bank format @bank_Type, in place of what was kept for it before.
--  2 matches each line so kept of company @CompanyId (up to line @PDD_MAX_ID; all when '' or 0),
--    not matched yet, whose invoices are all there (not cancelled, of the company, each number
--    naming one invoice), of one contractor, and owe together what the line and the kept amount
--    are: the line becomes the receipt (spReceiptsForInvoice 1) of that contractor in financial
--    year @FinYearId, allocated to the invoices (spPaymentAllocationInsert 1). Lines matched are no
--    longer kept; the others stay for the pages to match.
CREATE PROCEDURE teltatix_spMatchReceiptString
    @CallType NVARCHAR(10) = NULL,
    @strAMT_ID_PK NVARCHAR(20) = NULL,
    @strReceiptString NVARCHAR(1000) = NULL,
    @strAmount NVARCHAR(30) = NULL,
    @value_Date NVARCHAR(30) = NULL,
    @bank_Type NVARCHAR(20) = NULL,
    @CompanyId NVARCHAR(20) = NULL,
    @FinYearId NVARCHAR(20) = NULL,
    @PDD_MAX_ID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Max INT, @i INT, @j INT, @Line INT, @Kept INT, @String NVARCHAR(1000), @Amount DECIMAL(18,2), @Owed DECIMAL(18,2),
        @Ids NVARCHAR(MAX), @Inv INT, @Contractor INT, @Rec INT, @Text NVARCHAR(20)
    DECLARE @Todo TABLE (POS INT IDENTITY(1,1), AUTO_MATCH_ID INT, AMT_ID_PK INT, RECEIPT_STRING NVARCHAR(1000), AMOUNT DECIMAL(18,2))
    DECLARE @Invoices TABLE (POS INT IDENTITY(1,1), INVOICE_ID INT, CONTRACTOR_ID INT)
    DECLARE @Got TABLE (ID INT)
    IF @CallType = '1'
    BEGIN
        DELETE FROM AUTO_MATCH_RECEIPT WHERE CAST(AMT_ID_PK AS NVARCHAR(20)) = @strAMT_ID_PK
        INSERT INTO AUTO_MATCH_RECEIPT (AMT_ID_PK, RECEIPT_STRING, AMOUNT, VALUE_DATE, BANK_TYPE)
        VALUES (CAST(@strAMT_ID_PK AS INT), @strReceiptString, CASE WHEN ISNUMERIC(@strAmount) = 1 THEN CAST(@strAmount AS DECIMAL(18,2)) END,
                CASE WHEN ISDATE(@value_Date) = 1 THEN CONVERT(DATETIME, @value_Date, 103) END, @bank_Type)
        RETURN
    END
    IF ISNULL(@CallType, '') <> '2' RETURN
    SET @Max = CASE WHEN ISNUMERIC(@PDD_MAX_ID) = 1 THEN CAST(@PDD_MAX_ID AS INT) ELSE 0 END
    INSERT INTO @Todo (AUTO_MATCH_ID, AMT_ID_PK, RECEIPT_STRING, AMOUNT)
    SELECT M.AUTO_MATCH_ID, M.AMT_ID_PK, M.RECEIPT_STRING, M.AMOUNT FROM AUTO_MATCH_RECEIPT M INNER JOIN PAYMENT_DTA_DETAILS D ON D.AMT_ID_PK = M.AMT_ID_PK
    WHERE CAST(D.AMT_CMP_FK AS NVARCHAR(20)) = @CompanyId AND (@Max = 0 OR D.AMT_ID_PK <= @Max) AND D.TYPE = 0 AND D.MATCHED_AMOUNT = 0
    ORDER BY M.AUTO_MATCH_ID
    SET @i = 1
    WHILE @i <= (SELECT COUNT(*) FROM @Todo)
    BEGIN
        SELECT @Kept = AUTO_MATCH_ID, @Line = AMT_ID_PK, @String = RECEIPT_STRING, @Amount = AMOUNT FROM @Todo WHERE POS = @i
        DELETE FROM @Invoices
        INSERT INTO @Invoices (INVOICE_ID, CONTRACTOR_ID)
        SELECT I.INVOICE_ID, I.CONTRACTOR_ID FROM FN_PARSE_ARRAY_ACCOUNTING(@String, ',') L INNER JOIN INVOICE I ON I.INVOICE_NUMBER = L.STR_VALUE
        WHERE CAST(I.COMPANY_ID AS NVARCHAR(20)) = @CompanyId AND I.CANCELLED = 0
        ORDER BY L.STR_POS
        SET @Contractor = (SELECT MIN(CONTRACTOR_ID) FROM @Invoices)
        SET @Ids = ''
        SET @Owed = 0
        SET @j = (SELECT MIN(POS) FROM @Invoices)
        WHILE @j <= (SELECT MAX(POS) FROM @Invoices)
        BEGIN
            SELECT @Inv = INVOICE_ID FROM @Invoices WHERE POS = @j
            SET @Ids = @Ids + CAST(@Inv AS NVARCHAR(20)) + ','
            SET @Owed = @Owed + dbo.teltatix_fnInvoiceBalance(@Inv)
            SET @j = @j + 1
        END
        IF EXISTS (SELECT 1 FROM @Invoices)
           AND (SELECT COUNT(*) FROM @Invoices) = (SELECT COUNT(*) FROM FN_PARSE_ARRAY_ACCOUNTING(@String, ','))
           AND @Contractor = (SELECT MAX(CONTRACTOR_ID) FROM @Invoices)
           AND @Owed = (SELECT AMT_AMT_VALUE FROM PAYMENT_DTA_DETAILS WHERE AMT_ID_PK = @Line) AND @Owed = ISNULL(@Amount, @Owed)
           AND NOT EXISTS (SELECT 1 FROM RECEIPT WHERE AMT_ID_PK = @Line)
        BEGIN
            UPDATE PAYMENT_DTA_DETAILS SET TYPE_MATCH = 1, MATCH_ID = @Contractor, FIN_YEAR_ID = ISNULL(CAST(NULLIF(@FinYearId, '') AS INT), FIN_YEAR_ID)
            WHERE AMT_ID_PK = @Line
            SET @Text = CAST(@Line AS NVARCHAR(20))
            DELETE FROM @Got
            INSERT INTO @Got (ID) EXEC spReceiptsForInvoice @CallType = '1', @AMT_ID_PK = @Text
            SET @Text = CAST((SELECT MAX(ID) FROM @Got) AS NVARCHAR(20))
            INSERT INTO @Got (ID) EXEC spPaymentAllocationInsert @INVOICE_STRING = @Ids, @RECEIPT_STRING = @Text, @CallType = '1', @SelectionType = '1',
                @CompanyId = @CompanyId, @FinYearId = @FinYearId
            DELETE FROM AUTO_MATCH_RECEIPT WHERE AUTO_MATCH_ID = @Kept
        END
        SET @i = @i + 1
    END
END
GO

-- Matching bank statement lines of money out with payment lines (PAYMENT_LINE) by hand. @CallType:
--  6 (the page picks it) the payment lines of company @CmpId not matched with a statement line yet,
--    paid to a payee whose name holds @txtName (the sub-contractor's name, SUB_NAME, or the account
--    name), whose line id is @txtNo or whose invoices' numbers hold it, of value date @txtVDate and
--    net amount @txtAmount (each any when blank), by line.
--  8 (the page picks it) the statement lines of money out, not matched in whole, of company @CmpId's
--    own account @BANK_ID, mapped as @TYPE_MATCH ('' any), whose description holds @txtName, whose
--    bank reference holds @txtNo, of value date @txtVDate and amount @txtAmount (each any when blank).
--  3 matches statement line @AMT_ID_PK (money out, not matched yet) of company @CmpId with payment line
--    @LINE_ID of the company, not matched yet, of the same amount, in financial year @FinYearId: the
--    line becomes a payment (TYPE_MATCH 2) of that payment line. 1, or 0 when refused.
CREATE PROCEDURE teltatix_sp_PaymentManualMatch
    @CallType NVARCHAR(10) = NULL,
    @txtName NVARCHAR(200) = NULL,
    @txtNo NVARCHAR(100) = NULL,
    @txtVDate NVARCHAR(30) = NULL,
    @txtAmount NVARCHAR(30) = NULL,
    @BANK_ID NVARCHAR(20) = NULL,
    @TYPE_MATCH NVARCHAR(10) = NULL,
    @AMT_ID_PK NVARCHAR(20) = NULL,
    @LINE_ID NVARCHAR(20) = NULL,
    @CmpId NVARCHAR(20) = NULL,
    @FinYearId NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Date DATETIME, @Amount DECIMAL(18,2), @Line INT, @Pay INT
    IF ISDATE(@txtVDate) = 1 SET @Date = CONVERT(DATETIME, @txtVDate, 103)
    IF ISNUMERIC(@txtAmount) = 1 SET @Amount = CAST(@txtAmount AS DECIMAL(18,2))
    IF @CallType = '6'
        SELECT L.PAYMENT_LINE_ID, L.MASTER_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS SUB_NAME, L.TO_ACC_NAME,
               L.TO_ACC_NUMBER, L.PAYMENT_TYPES_ID, L.NET_AMOUNT_TO_PAY, CONVERT(VARCHAR(10), L.VALUE_DATE, 103) AS VALUE_DATE, L.INV_NO
        FROM PAYMENT_LINE L LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = L.MASTER_ID
        WHERE CAST(L.COMPANY_ID AS NVARCHAR(20)) = @CmpId AND L.AMT_ID_PK IS NULL
          AND (ISNULL(@txtName, '') = '' OR dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) LIKE '%' + @txtName + '%'
               OR L.TO_ACC_NAME LIKE '%' + @txtName + '%')
          AND (ISNULL(@txtNo, '') = '' OR CAST(L.PAYMENT_LINE_ID AS NVARCHAR(20)) = @txtNo OR L.INV_NO LIKE '%' + @txtNo + '%')
          AND (@Date IS NULL OR L.VALUE_DATE = @Date) AND (@Amount IS NULL OR L.NET_AMOUNT_TO_PAY = @Amount)
        ORDER BY L.PAYMENT_LINE_ID
    ELSE IF @CallType = '8'
        SELECT D.AMT_ID_PK, D.ACC_NUM, CONVERT(VARCHAR(10), D.VALUE_DATE, 103) AS VALUE_DATE, D.BANK_REF_NUM, D.AMT_DESC, D.AMT_AMT_VALUE,
               D.AMT_BALANCE, D.TYPE_MATCH, D.MATCH_ID
        FROM PAYMENT_DTA_DETAILS D
        WHERE CAST(D.AMT_CMP_FK AS NVARCHAR(20)) = @CmpId AND CAST(D.AMT_BNK_FK AS NVARCHAR(20)) = @BANK_ID AND D.TYPE = 1 AND D.AMT_BALANCE > 0
          AND (ISNULL(@TYPE_MATCH, '') = '' OR CAST(D.TYPE_MATCH AS NVARCHAR(10)) = @TYPE_MATCH)
          AND (ISNULL(@txtName, '') = '' OR D.AMT_DESC LIKE '%' + @txtName + '%')
          AND (ISNULL(@txtNo, '') = '' OR D.BANK_REF_NUM LIKE '%' + @txtNo + '%')
          AND (@Date IS NULL OR D.VALUE_DATE = @Date) AND (@Amount IS NULL OR D.AMT_AMT_VALUE = @Amount)
        ORDER BY D.VALUE_DATE, D.AMT_ID_PK
    ELSE IF @CallType = '3'
    BEGIN
        SELECT @Line = D.AMT_ID_PK, @Amount = D.AMT_AMT_VALUE FROM PAYMENT_DTA_DETAILS D
        WHERE CAST(D.AMT_ID_PK AS NVARCHAR(20)) = @AMT_ID_PK AND CAST(D.AMT_CMP_FK AS NVARCHAR(20)) = @CmpId AND D.TYPE = 1 AND D.MATCHED_AMOUNT = 0
        SELECT @Pay = L.PAYMENT_LINE_ID FROM PAYMENT_LINE L
        WHERE CAST(L.PAYMENT_LINE_ID AS NVARCHAR(20)) = @LINE_ID AND CAST(L.COMPANY_ID AS NVARCHAR(20)) = @CmpId AND L.AMT_ID_PK IS NULL
          AND L.NET_AMOUNT_TO_PAY = @Amount
        IF @Line IS NULL OR @Pay IS NULL
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        UPDATE PAYMENT_LINE SET AMT_ID_PK = @Line WHERE PAYMENT_LINE_ID = @Pay
        UPDATE PAYMENT_DTA_DETAILS SET TYPE_MATCH = 2, MATCH_ID = @Pay, MATCHED_AMOUNT = AMT_AMT_VALUE, AMT_BALANCE = 0,
            FIN_YEAR_ID = CAST(NULLIF(@FinYearId, '') AS INT)
        WHERE AMT_ID_PK = @Line
        SELECT 1 AS SUCCESS
    END
END
GO

-- What of the pay on invoice @InvoiceId (of its sub-contractor row @DetailId, all rows when NULL) is
-- authorised (@Status 1) or asked for and not rejected (@Status NULL).
CREATE FUNCTION teltatix_fnAuthorizedAmount (@InvoiceId INT, @DetailId INT, @Status INT)
RETURNS DECIMAL(18,2)
AS
BEGIN
    RETURN ISNULL((SELECT SUM(A.AMOUNT) FROM INVOICE_AUTHORIZED_DETAIL A
                   WHERE A.INVOICE_ID = @InvoiceId AND (@DetailId IS NULL OR A.INVOICE_DETAIL_ID = @DetailId)
                     AND ((@Status IS NULL AND A.IS_ADVANCE_AUTHORIZED <> 3) OR A.IS_ADVANCE_AUTHORIZED = @Status)), 0)
END
GO

-- @Call_Type (Payment passes 2): 2 the invoices, not cancelled nor fully matched to receipts, of
-- contractor @ContractorSearch and company @COMPANY_ID (invoice @INVOICE_ID only, unless it is '' or
-- '0') with some of the pay of their sub-contractors (AMOUNT_PAYABLE) not asked for yet
-- (LEFT_TO_ADVANCE), oldest first.
CREATE PROCEDURE teltatix_spInvoiceDetail_Authorization
    @Call_Type NVARCHAR(10) = NULL,
    @INVOICE_ID NVARCHAR(20) = NULL,
    @ContractorSearch NVARCHAR(20) = NULL,
    @COMPANY_ID NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    IF @Call_Type = '2'
        SELECT I.INVOICE_ID, I.INVOICE_NUMBER, CONVERT(VARCHAR(10), I.INVOICE_DATE, 103) AS INVOICE_DATE, I.CONTRACTOR_ID, I.GROSS_AMOUNT,
               I.MATCHED_AMOUNT, I.AMOUNT_PAYABLE, dbo.teltatix_fnAuthorizedAmount(I.INVOICE_ID, NULL, NULL) AS ADVANCED,
               CAST(ISNULL(I.AMOUNT_PAYABLE, 0) - dbo.teltatix_fnAuthorizedAmount(I.INVOICE_ID, NULL, NULL) AS DECIMAL(18,2)) AS LEFT_TO_ADVANCE
        FROM INVOICE I
        WHERE CAST(I.CONTRACTOR_ID AS NVARCHAR(20)) = @ContractorSearch AND CAST(I.COMPANY_ID AS NVARCHAR(20)) = @COMPANY_ID
          AND (ISNULL(@INVOICE_ID, '') IN ('', '0') OR CAST(I.INVOICE_ID AS NVARCHAR(20)) = @INVOICE_ID)
          AND I.CANCELLED = 0 AND I.RECEIPT_STATUS < 2 AND ISNULL(I.AMOUNT_PAYABLE, 0) > dbo.teltatix_fnAuthorizedAmount(I.INVOICE_ID, NULL, NULL)
        ORDER BY I.INVOICE_DATE, I.INVOICE_ID
END
GO

-- Advances: the pay of sub-contractors on an invoice, paid before the contractor's money for it has
-- come (INVOICE_AUTHORIZED_DETAIL with IS_ADVANCE 1), and money advanced to a sub-contractor
-- (SUB_CONTRACTOR_ADVANCE); both are authorised before they are paid. @ViewType 'Inv' names the
-- advances on invoices, any other value those to sub-contractors. Lists of items are separated by
-- '~', the fields of an item by ','. @CallType, as the advance pages pick it (Payment passes 8):
--  1 the sub-contractor rows of invoice @INVOICE_ID with what of their pay is asked for and not
--    rejected (ADVANCED) and what is left (LEFT_TO_ADVANCE).
--  2 asks for advances on invoice @INVOICE_ID: @TEMP_STRINVOICE_DETAIL items INVOICE_DETAIL_ID,amount;
--    @ADVANCE_AMOUNT their total; waiting for authorisation, or authorised at once when @STATUS is 1;
--    from @APPROVAL_SOURCE and @APPROVAL_USER with @NARRATION, by user @CREATION_USER. Returns the
--    count of advances made: 0 when the invoice is not there, cancelled or fully matched to
--    receipts, a row is not of the invoice, an amount is not above 0 or above what is left of the
--    row, or the total differs.
--  3 advances @ADVANCE_AMOUNT (above 0) of company @COMPANY_ID to sub-contractor @SUB_CONTRACTOR_ID
--    (not deleted; code @SUB_CONTRACTOR_CODE), waiting for authorisation; returns its id, or 0.
--  4 the invoices of company @COMPANY_ID (any when 0) with advances waiting for authorisation, with
--    their total (ADVANCE_AMOUNT) and count (ADVANCES), oldest first.
--  5 the advances waiting for authorisation (ID, SUB_CONTRACTOR_ID, SUB_NAME, AMOUNT...): those on
--    invoice @INVOICE_ID (@ViewType 'Inv') or those to sub-contractors of company @COMPANY_ID ('' any).
--  6 and 7 decide the advances on invoices (6) or to sub-contractors (7) of company @COMPANY_ID that
--    wait for authorisation: @TEMP_STRINVOICE_DETAIL items ID,STATUS, 1 authorising it (in
--    financial year @FinYearId) and 3 rejecting it. Returns the count decided; other items are left.
--  8 takes back the authorisation of the authorised advances @idList (comma-separated ids), which
--    wait for authorisation again; returns their count.
--  9 the rejected advances, ROW_NO @START_RECORD to @END_RECORD (all when @END_RECORD is 0), of
--    company @COMPANY_ID ('' or 0 any), asked for from @StartDate to @EndDate, of amount
--    @ADVANCE_AMOUNT, to a sub-contractor whose name holds @SubContractor and, for those on invoices,
--    on an invoice whose number holds @InvNo of contractor @CONTRACTOR_ID (each any when blank or
--    0), newest first; then their count (TOTAL_RECORDS).
CREATE PROCEDURE teltatix_spInvoiceDetail_AdvancePayment
    @CallType NVARCHAR(10) = NULL,
    @ViewType NVARCHAR(10) = NULL,
    @INVOICE_ID NVARCHAR(20) = NULL,
    @InvNo NVARCHAR(50) = NULL,
    @SubContractor NVARCHAR(200) = NULL,
    @SUB_CONTRACTOR_ID NVARCHAR(20) = NULL,
    @SUB_CONTRACTOR_CODE NVARCHAR(50) = NULL,
    @CONTRACTOR_ID INT = 0,
    @ADVANCE_AMOUNT NVARCHAR(30) = NULL,
    @STATUS NVARCHAR(10) = NULL,
    @StartDate NVARCHAR(30) = NULL,
    @EndDate NVARCHAR(30) = NULL,
    @COMPANY_ID NVARCHAR(20) = NULL,
    @START_RECORD INT = 0,
    @END_RECORD INT = 0,
    @CREATION_USER NVARCHAR(20) = NULL,
    @APPROVAL_SOURCE NVARCHAR(100) = NULL,
    @APPROVAL_USER NVARCHAR(100) = NULL,
    @NARRATION NVARCHAR(500) = NULL,
    @TEMP_STRINVOICE_DETAIL NVARCHAR(MAX) = NULL,
    @FinYearId NVARCHAR(20) = NULL,
    @idList NVARCHAR(MAX) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Inv INT, @Cmp INT, @Amount DECIMAL(18,2), @State INT, @From DATETIME, @To DATETIME, @Count INT
    DECLARE @Items TABLE (ID INT, VALUE DECIMAL(18,2))
    DECLARE @Rows TABLE (ROW_NO INT IDENTITY(1,1), ID INT, INVOICE_ID INT, INVOICE_NUMBER NVARCHAR(50), SUB_CONTRACTOR_ID INT, AMOUNT DECIMAL(18,2),
        NARRATION NVARCHAR(500), CREATION_DATE DATETIME)
    DECLARE @Invoices TABLE (INVOICE_ID INT)
    SET @Inv = CAST(NULLIF(@INVOICE_ID, '') AS INT)
    SET @Cmp = CAST(NULLIF(@COMPANY_ID, '') AS INT)
    IF ISNUMERIC(@ADVANCE_AMOUNT) = 1 SET @Amount = CAST(@ADVANCE_AMOUNT AS DECIMAL(18,2))
    IF @CallType IN ('2', '6', '7')
        INSERT INTO @Items (ID, VALUE)
        SELECT CAST(dbo.teltatix_fnListItem(L.STR_VALUE, ',', 1) AS INT), CAST(dbo.teltatix_fnListItem(L.STR_VALUE, ',', 2) AS DECIMAL(18,2))
        FROM FN_PARSE_ARRAY_ACCOUNTING(@TEMP_STRINVOICE_DETAIL, '~') L WHERE L.STR_VALUE <> ''
    IF @CallType = '1'
        SELECT D.INVOICE_DETAIL_ID, D.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS SUB_NAME,
               D.SUB_CONTRACTOR_CODE, D.AMOUNT_PAYABLE, dbo.teltatix_fnAuthorizedAmount(D.INVOICE_ID, D.INVOICE_DETAIL_ID, NULL) AS ADVANCED,
               CAST(ISNULL(D.AMOUNT_PAYABLE, 0) - dbo.teltatix_fnAuthorizedAmount(D.INVOICE_ID, D.INVOICE_DETAIL_ID, NULL) AS DECIMAL(18,2)) AS LEFT_TO_ADVANCE
        FROM INVOICE_DETAIL D LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = D.SUB_CONTRACTOR_ID
        WHERE D.INVOICE_ID = @Inv ORDER BY D.INVOICE_DETAIL_ID
    ELSE IF @CallType = '2'
    BEGIN
        IF NOT EXISTS (SELECT 1 FROM INVOICE WHERE INVOICE_ID = @Inv AND CANCELLED = 0 AND RECEIPT_STATUS < 2) OR NOT EXISTS (SELECT 1 FROM @Items)
           OR EXISTS (SELECT 1 FROM @Items X LEFT OUTER JOIN INVOICE_DETAIL D ON D.INVOICE_DETAIL_ID = X.ID AND D.INVOICE_ID = @Inv
                      WHERE D.INVOICE_DETAIL_ID IS NULL OR X.VALUE <= 0
                         OR X.VALUE > ISNULL(D.AMOUNT_PAYABLE, 0) - dbo.teltatix_fnAuthorizedAmount(@Inv, D.INVOICE_DETAIL_ID, NULL))
           OR ISNULL(@Amount, -1) <> (SELECT SUM(VALUE) FROM @Items)
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        SET @State = CASE WHEN @STATUS = '1' THEN 1 ELSE 0 END
        INSERT INTO INVOICE_AUTHORIZED_DETAIL (INVOICE_ID, INVOICE_DETAIL_ID, SUB_CONTRACTOR_ID, AMOUNT, IS_ADVANCE, IS_ADVANCE_AUTHORIZED,
            APPROVAL_SOURCE, APPROVAL_USER, NARRATION, COMPANY_ID, AUTHORIZED_DATE, CREATION_USER)
        SELECT @Inv, D.INVOICE_DETAIL_ID, D.SUB_CONTRACTOR_ID, X.VALUE, 1, @State, @APPROVAL_SOURCE, @APPROVAL_USER, @NARRATION, I.COMPANY_ID,
               CASE WHEN @State = 1 THEN GETDATE() END, CAST(NULLIF(@CREATION_USER, '') AS INT)
        FROM @Items X INNER JOIN INVOICE_DETAIL D ON D.INVOICE_DETAIL_ID = X.ID INNER JOIN INVOICE I ON I.INVOICE_ID = D.INVOICE_ID
        SET @Count = @@ROWCOUNT
        INSERT INTO @Invoices (INVOICE_ID) VALUES (@Inv)
    END
    ELSE IF @CallType = '3'
    BEGIN
        IF NOT EXISTS (SELECT 1 FROM SUB_CONTRACTOR WHERE CAST(SUB_CONTRACTOR_ID AS NVARCHAR(20)) = @SUB_CONTRACTOR_ID AND IS_DELETED = 0)
           OR ISNULL(@Amount, 0) <= 0
        BEGIN
            SELECT 0 AS SUB_CONTRACTOR_ADVANCE_ID
            RETURN
        END
        INSERT INTO SUB_CONTRACTOR_ADVANCE (SUB_CONTRACTOR_ID, SUB_CONTRACTOR_CODE, ADVANCE_AMOUNT, COMPANY_ID, APPROVAL_SOURCE, APPROVAL_USER,
            NARRATION, CREATION_USER)
        VALUES (CAST(@SUB_CONTRACTOR_ID AS INT), @SUB_CONTRACTOR_CODE, @Amount, @Cmp, @APPROVAL_SOURCE, @APPROVAL_USER, @NARRATION,
            CAST(NULLIF(@CREATION_USER, '') AS INT))
        SELECT CAST(SCOPE_IDENTITY() AS INT) AS SUB_CONTRACTOR_ADVANCE_ID
    END
    ELSE IF @CallType = '4'
        SELECT I.INVOICE_ID, I.INVOICE_NUMBER, CONVERT(VARCHAR(10), I.INVOICE_DATE, 103) AS INVOICE_DATE, I.CONTRACTOR_ID, C.NAME AS CONTRACTOR_NAME,
               I.GROSS_AMOUNT, dbo.teltatix_fnAuthorizedAmount(I.INVOICE_ID, NULL, 0) + dbo.teltatix_fnAuthorizedAmount(I.INVOICE_ID, NULL, 2) AS ADVANCE_AMOUNT,
               CAST((SELECT COUNT(*) FROM INVOICE_AUTHORIZED_DETAIL A WHERE A.INVOICE_ID = I.INVOICE_ID AND A.IS_ADVANCE_AUTHORIZED IN (0, 2)) AS INT) AS ADVANCES
        FROM INVOICE I LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = I.CONTRACTOR_ID
        WHERE (ISNULL(@Cmp, 0) = 0 OR I.COMPANY_ID = @Cmp)
          AND EXISTS (SELECT 1 FROM INVOICE_AUTHORIZED_DETAIL A WHERE A.INVOICE_ID = I.INVOICE_ID AND A.IS_ADVANCE_AUTHORIZED IN (0, 2))
        ORDER BY I.INVOICE_DATE, I.INVOICE_ID
    ELSE IF @CallType = '5' AND @ViewType = 'Inv'
        SELECT A.INVOICE_AUTHORIZATION_DETAIL_ID AS ID, A.INVOICE_ID, A.SUB_CONTRACTOR_ID,
               dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS SUB_NAME, D.SUB_CONTRACTOR_CODE, A.AMOUNT, A.APPROVAL_SOURCE,
               A.APPROVAL_USER, A.NARRATION, A.IS_ADVANCE_AUTHORIZED AS STATUS
        FROM INVOICE_AUTHORIZED_DETAIL A LEFT OUTER JOIN INVOICE_DETAIL D ON D.INVOICE_DETAIL_ID = A.INVOICE_DETAIL_ID
             LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = A.SUB_CONTRACTOR_ID
        WHERE A.INVOICE_ID = @Inv AND A.IS_ADVANCE_AUTHORIZED IN (0, 2)
        ORDER BY A.INVOICE_AUTHORIZATION_DETAIL_ID
    ELSE IF @CallType = '5'
        SELECT A.SUB_CONTRACTOR_ADVANCE_ID AS ID, A.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS SUB_NAME,
               A.SUB_CONTRACTOR_CODE, A.ADVANCE_AMOUNT AS AMOUNT, A.APPROVAL_SOURCE, A.APPROVAL_USER, A.NARRATION, A.IS_AUTHORIZED AS STATUS
        FROM SUB_CONTRACTOR_ADVANCE A LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = A.SUB_CONTRACTOR_ID
        WHERE (@Cmp IS NULL OR A.COMPANY_ID = @Cmp) AND A.IS_AUTHORIZED IN (0, 2)
        ORDER BY A.SUB_CONTRACTOR_ADVANCE_ID
    ELSE IF @CallType = '6'
    BEGIN
        INSERT INTO @Invoices (INVOICE_ID)
        SELECT DISTINCT A.INVOICE_ID FROM INVOICE_AUTHORIZED_DETAIL A INNER JOIN @Items X ON X.ID = A.INVOICE_AUTHORIZATION_DETAIL_ID
        WHERE A.COMPANY_ID = @Cmp AND A.IS_ADVANCE_AUTHORIZED IN (0, 2) AND X.VALUE IN (1, 3)
        UPDATE INVOICE_AUTHORIZED_DETAIL SET IS_ADVANCE_AUTHORIZED = (SELECT MAX(X.VALUE) FROM @Items X WHERE X.ID = INVOICE_AUTHORIZED_DETAIL.INVOICE_AUTHORIZATION_DETAIL_ID),
            AUTHORIZED_DATE = GETDATE(), FIN_YEAR_ID = CAST(NULLIF(@FinYearId, '') AS INT)
        WHERE COMPANY_ID = @Cmp AND IS_ADVANCE_AUTHORIZED IN (0, 2)
          AND INVOICE_AUTHORIZATION_DETAIL_ID IN (SELECT ID FROM @Items WHERE VALUE IN (1, 3))
        SET @Count = @@ROWCOUNT
    END
    ELSE IF @CallType = '7'
    BEGIN
        UPDATE SUB_CONTRACTOR_ADVANCE SET IS_AUTHORIZED = (SELECT MAX(X.VALUE) FROM @Items X WHERE X.ID = SUB_CONTRACTOR_ADVANCE.SUB_CONTRACTOR_ADVANCE_ID),
            AUTHORIZED_DATE = GETDATE()
        WHERE COMPANY_ID = @Cmp AND IS_AUTHORIZED IN (0, 2) AND SUB_CONTRACTOR_ADVANCE_ID IN (SELECT ID FROM @Items WHERE VALUE IN (1, 3))
        SELECT CAST(@@ROWCOUNT AS INT) AS SUCCESS
    END
    ELSE IF @CallType = '8' AND @ViewType = 'Inv'
    BEGIN
        INSERT INTO @Invoices (INVOICE_ID)
        SELECT DISTINCT INVOICE_ID FROM INVOICE_AUTHORIZED_DETAIL
        WHERE IS_ADVANCE_AUTHORIZED = 1 AND CAST(INVOICE_AUTHORIZATION_DETAIL_ID AS NVARCHAR(20)) IN (SELECT STR_VALUE FROM FN_PARSE_ARRAY_ACCOUNTING(@idList, ','))
        UPDATE INVOICE_AUTHORIZED_DETAIL SET IS_ADVANCE_AUTHORIZED = 2, AUTHORIZED_DATE = NULL
        WHERE IS_ADVANCE_AUTHORIZED = 1 AND CAST(INVOICE_AUTHORIZATION_DETAIL_ID AS NVARCHAR(20)) IN (SELECT STR_VALUE FROM FN_PARSE_ARRAY_ACCOUNTING(@idList, ','))
        SET @Count = @@ROWCOUNT
    END
    ELSE IF @CallType = '8'
    BEGIN
        UPDATE SUB_CONTRACTOR_ADVANCE SET IS_AUTHORIZED = 2, AUTHORIZED_DATE = NULL
        WHERE IS_AUTHORIZED = 1 AND CAST(SUB_CONTRACTOR_ADVANCE_ID AS NVARCHAR(20)) IN (SELECT STR_VALUE FROM FN_PARSE_ARRAY_ACCOUNTING(@idList, ','))
        SELECT CAST(@@ROWCOUNT AS INT) AS SUCCESS
    END
    ELSE IF @CallType = '9'
    BEGIN
        IF ISDATE(@StartDate) = 1 SET @From = CONVERT(DATETIME, @StartDate, 103)
        IF ISDATE(@EndDate) = 1 SET @To = DATEADD(DAY, 1, CONVERT(DATETIME, @EndDate, 103))
        IF @ViewType = 'Inv'
            INSERT INTO @Rows (ID, INVOICE_ID, INVOICE_NUMBER, SUB_CONTRACTOR_ID, AMOUNT, NARRATION, CREATION_DATE)
            SELECT A.INVOICE_AUTHORIZATION_DETAIL_ID, A.INVOICE_ID, I.INVOICE_NUMBER, A.SUB_CONTRACTOR_ID, A.AMOUNT, A.NARRATION, A.CREATION_DATE
            FROM INVOICE_AUTHORIZED_DETAIL A INNER JOIN INVOICE I ON I.INVOICE_ID = A.INVOICE_ID
                 LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = A.SUB_CONTRACTOR_ID
            WHERE A.IS_ADVANCE_AUTHORIZED = 3 AND (ISNULL(@Cmp, 0) = 0 OR A.COMPANY_ID = @Cmp)
              AND (ISNULL(@InvNo, '') = '' OR I.INVOICE_NUMBER LIKE '%' + @InvNo + '%') AND (ISNULL(@CONTRACTOR_ID, 0) = 0 OR I.CONTRACTOR_ID = @CONTRACTOR_ID)
              AND (ISNULL(@SubContractor, '') = '' OR dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) LIKE '%' + @SubContractor + '%')
              AND (@Amount IS NULL OR A.AMOUNT = @Amount) AND (@From IS NULL OR A.CREATION_DATE >= @From) AND (@To IS NULL OR A.CREATION_DATE < @To)
            ORDER BY A.CREATION_DATE DESC, A.INVOICE_AUTHORIZATION_DETAIL_ID DESC
        ELSE
            INSERT INTO @Rows (ID, SUB_CONTRACTOR_ID, AMOUNT, NARRATION, CREATION_DATE)
            SELECT A.SUB_CONTRACTOR_ADVANCE_ID, A.SUB_CONTRACTOR_ID, A.ADVANCE_AMOUNT, A.NARRATION, A.CREATION_DATE
            FROM SUB_CONTRACTOR_ADVANCE A LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = A.SUB_CONTRACTOR_ID
            WHERE A.IS_AUTHORIZED = 3 AND (ISNULL(@Cmp, 0) = 0 OR A.COMPANY_ID = @Cmp)
              AND (ISNULL(@SubContractor, '') = '' OR dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) LIKE '%' + @SubContractor + '%')
              AND (@Amount IS NULL OR A.ADVANCE_AMOUNT = @Amount) AND (@From IS NULL OR A.CREATION_DATE >= @From) AND (@To IS NULL OR A.CREATION_DATE < @To)
            ORDER BY A.CREATION_DATE DESC, A.SUB_CONTRACTOR_ADVANCE_ID DESC
        SELECT R.ROW_NO, R.ID, R.INVOICE_ID, R.INVOICE_NUMBER, R.SUB_CONTRACTOR_ID,
               dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS SUB_NAME, R.AMOUNT, R.NARRATION,
               CONVERT(VARCHAR(10), R.CREATION_DATE, 103) AS CREATION_DATE
        FROM @Rows R LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = R.SUB_CONTRACTOR_ID
        WHERE ISNULL(@END_RECORD, 0) = 0 OR (R.ROW_NO >= @START_RECORD AND R.ROW_NO <= @END_RECORD)
        ORDER BY R.ROW_NO
        SELECT CAST(COUNT(*) AS INT) AS TOTAL_RECORDS FROM @Rows
    END
    IF @CallType IN ('2', '6') OR (@CallType = '8' AND @ViewType = 'Inv')
    BEGIN
        UPDATE INVOICE SET AUTHORIZATION_STATUS = CASE WHEN dbo.teltatix_fnAuthorizedAmount(INVOICE_ID, NULL, 1) <= 0 THEN 0
                                                       WHEN dbo.teltatix_fnAuthorizedAmount(INVOICE_ID, NULL, 1) >= ISNULL(AMOUNT_PAYABLE, 0) THEN 2 ELSE 1 END
        WHERE INVOICE_ID IN (SELECT INVOICE_ID FROM @Invoices)
        SELECT @Count AS SUCCESS
    END
END
GO
