-- Reports, and the batches in which the deductions taken from sub-contractors are paid over
-- (DEDUCTION_BATCH, db/bank.sql).

-- @callType, as the CIS deduction pages choose it (CIS_Deduction.cs; Reports.cs uses 1 to 8 and 24
-- to 30). Dates are dd/mm/yyyy; a blank date leaves that end of the period open. Deduction 1 is
-- CIS: 9, 11, 12 are about it, 10, 15, 18 about the other deductions; 13, 14, 16 take the kind of
-- batch @Batch_Id.
--  9, 10 list the deductions not yet in a batch nor refunded (EXPLICIT_PAYMENT), taken from @sDate
--    to @eDate in company @Company_ID (0 any) from sub-contractor @subContractorID ('' or '0' any):
--    one row a sub-contractor and deduction, with the sub-contractor's NAME, REGISTRATION_NUMBER,
--    UTR_NUMBER, VERIFICATION_NO, DEDUCTION_NAME, GROSS_AMOUNT (what it was taken on) and
--    DEDUCTION_AMOUNT, by name.
--  11, 15 save a batch: @Batch_Id '' or '0' starts one named @BATCH_NAME for @sDate to @eDate,
--    another id adds to that unpaid batch. Sub-contractor @subContractorID's deductions of the
--    period not yet in a batch go into it, to be paid over as @PAID_AMOUNT ('' their total). The
--    batch's id comes back, or 0 when the name is blank or taken, the period or the amount is not
--    valid, the batch is paid or of the other kind, or the sub-contractor has no such deductions.
--  12, 18 list the batches whose period meets @sDate to @eDate, by start: BATCH_ID, BATCH_NAME,
--    START_DATE, END_DATE, SUB_CONTRACTORS, AMOUNT (to pay over), PAID_AMOUNT, IS_PAID, PAID_DATE.
--  13 returns batch @Batch_Id as 12 lists it, then its sub-contractors' lines, then (as 9 and 10
--    list them) the deductions of its kind from @sDate to @eDate (blank: the batch's period) in
--    company @Company_ID that are not yet in a batch.
--  14 deletes unpaid batch @Batch_Id, its deductions going back to those not yet in a batch: 1, or
--    0 when there is no such batch or a line of it is paid.
--  16 records that sub-contractor @subContractorID's line of batch @Batch_Id was paid @PAID_AMOUNT
--    ('' the line's amount); the batch is paid once all its lines are. The batch's id, or 0 when
--    there is no such unpaid line or the amount is not a number.
-- Reports.cs's call types (invoices not cancelled; @subContID, @masterID, @Company_ID, @supplierID 0
-- mean any; a page @START_RECORD is 20 rows, 0 all, and comes with TOTAL_RECORDS):
--  1 the invoice rows (INVOICE_DETAIL) of sub-contractor @subContID on invoices dated @sDate to @eDate
--    of company @Company_ID, by date, page @START_RECORD: the invoice, contractor, INVOICE_AMOUNT,
--    COMMISSION, AMOUNT_PAYABLE, AUTHORIZED (pay authorised), PAID (settled by payment lines) and
--    BALANCE (payable less paid); then TOTAL_RECORDS with the totals of those columns and the
--    DEDUCTIONS taken from the sub-contractor on payment lines in the period.
--  24 sub-contractor @subContID (NAME, REGISTRATION_NUMBER, UTR_NUMBER), then the totals as 1 gives
--    them over all its invoices and deductions.
--  2 the lines of invoice @invID for sub-contractor @subContID, with their expense type.
--  25, 28 what payment lines paid sub-contractor @subContID of items of kind @strRefType ('' or 1:
--    pay authorised on invoices, INVOICE_AUTHORIZED_DETAIL; 2 advances to it, SUB_CONTRACTOR_ADVANCE):
--    25 of the pay authorised on invoice @invID, 28 of the items whose ids @referenceId lists
--    (comma-separated, as getReferenceIds gives them). One row a payment line and item, by line.
--  3 the reverse commission recorded for contractor @masterID (CONTRACTOR_REVERSE_COMMISSION) over
--    periods that meet @sDate to @eDate (of contractors invoiced by company @Company_ID in the
--    period), with what is PAID and left (BALANCE_AMOUNT); 4 the invoices reverse commission
--    @masterID (REVERSE_PAID_ID) is worked from, each with its commission and REVERSE_COMMISSION part.
--  5 a row a contractor: its invoices dated @sDate to @eDate of company @Company_ID (contractor
--    @masterID only, unless 0): INVOICES, NET_AMOUNT, VAT_AMOUNT, GROSS_AMOUNT, COMMISSION; 6 those
--    invoices, by date.
--  7, 8 (Show_ServiceCharges; the page picks which) the service charges of those invoices: the
--    service fee (SER_MGT_FEE) and expense fee (EXP_MGT_FEE), each a percentage of the net amount
--    when its type is 1, else an amount, and SERVICE_CHARGES their sum: 7 a row a contractor, 8 a
--    row an invoice; invoices without charges are left out.
--  26 supplier @supplierID, then its invoices (not cancelled), by date, with AMOUNT_PAID and
--    BALANCE; 27 the payments (SUPPLIER_PAYMENT) made on its invoice @invID, with what payment lines
--    paid of each (PAID_AMOUNT) and LEFT_TO_PAY.
--  29 a row a user: the sub-contractors user @User_Info_Id ('' or 0 any) registered from @sDate to
--    @eDate (REGISTRATIONS); 30 those the user registered whose name holds @SubContractor_Name, by
--    name, page @START_RECORD, with REGISTERED (date) and the user's LOGIN_ID.
CREATE PROCEDURE reports
    @callType NVARCHAR(10) = NULL,
    @Batch_Id NVARCHAR(20) = NULL,
    @BATCH_NAME NVARCHAR(100) = NULL,
    @PAID_AMOUNT NVARCHAR(30) = NULL,
    @subContractorID NVARCHAR(20) = NULL,
    @subContID INT = 0,
    @sDate NVARCHAR(20) = NULL,
    @eDate NVARCHAR(20) = NULL,
    @Company_ID INT = 0,
    @masterID NVARCHAR(20) = NULL,
    @invID INT = 0,
    @supplierID INT = 0,
    @referenceId NVARCHAR(4000) = NULL,
    @strRefType NVARCHAR(20) = NULL,
    @START_RECORD INT = 0,
    @User_Info_Id NVARCHAR(20) = NULL,
    @SubContractor_Name NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Start DATETIME, @End DATETIME, @Kind INT, @Id INT, @Sub INT, @Amount DECIMAL(18,2), @Name NVARCHAR(100)
    DECLARE @Due TABLE (SUB_CONTRACTOR_ID INT, DEDUCTIONS_ID INT, GROSS_AMOUNT DECIMAL(18,2), DEDUCTION_AMOUNT DECIMAL(18,2))
    IF ISDATE(@sDate) = 1 SET @Start = CONVERT(DATETIME, @sDate, 103)
    IF ISDATE(@eDate) = 1 SET @End = CONVERT(DATETIME, @eDate, 103)
    SET @Id = CASE WHEN ISNUMERIC(@Batch_Id) = 1 THEN CAST(@Batch_Id AS INT) ELSE 0 END
    SET @Sub = CASE WHEN ISNUMERIC(@subContractorID) = 1 THEN CAST(@subContractorID AS INT) ELSE 0 END
    SET @Name = LTRIM(RTRIM(ISNULL(@BATCH_NAME, '')))
    SET @Kind = CASE WHEN @callType IN ('9', '11', '12') THEN 1 ELSE 0 END
    IF @callType IN ('1', '2', '3', '4', '5', '6', '7', '8', '24', '25', '26', '27', '28', '29', '30')
    BEGIN
        EXEC rpt_Reports @callType = @callType, @subContID = @subContID, @Start = @Start, @End = @End, @Company_ID = @Company_ID,
             @masterID = @masterID, @invID = @invID, @supplierID = @supplierID, @referenceId = @referenceId, @strRefType = @strRefType,
             @START_RECORD = @START_RECORD, @User_Info_Id = @User_Info_Id, @SubContractor_Name = @SubContractor_Name
        RETURN
    END
    IF @callType IN ('13', '14', '16') OR (@callType IN ('11', '15') AND @Id <> 0)
    BEGIN
        IF NOT EXISTS (SELECT 1 FROM DEDUCTION_BATCH WHERE BATCH_ID = @Id)
           OR EXISTS (SELECT 1 FROM DEDUCTION_BATCH WHERE BATCH_ID = @Id AND (IS_PAID = 1 OR IS_CIS <> @Kind) AND @callType IN ('11', '15'))
        BEGIN
            IF @callType <> '13' SELECT 0 AS SUCCESS
            RETURN
        END
        IF @callType IN ('13', '14', '16') SELECT @Kind = CAST(IS_CIS AS INT) FROM DEDUCTION_BATCH WHERE BATCH_ID = @Id
        IF @callType <> '13' OR (@Start IS NULL AND @End IS NULL)
            SELECT @Start = START_DATE, @End = END_DATE FROM DEDUCTION_BATCH WHERE BATCH_ID = @Id
    END
    IF @callType IN ('9', '10', '11', '13', '15')
        INSERT INTO @Due (SUB_CONTRACTOR_ID, DEDUCTIONS_ID, GROSS_AMOUNT, DEDUCTION_AMOUNT)
        SELECT D.SUBCONTRACTOR_ID, D.DEDUCTIONS_ID, SUM(ISNULL(D.PAYABLE_AMOUNT, 0)), SUM(D.DEDUCTION_AMOUNT)
        FROM SUB_CONTRACTOR_PAYMENT_LINE_DEDUCTION D LEFT OUTER JOIN PAYMENT_LINE L ON L.PAYMENT_LINE_ID = D.PAYMENT_LINE_ID
        WHERE D.BATCH_ID IS NULL AND D.REFUND_ID IS NULL AND (CASE WHEN D.DEDUCTIONS_ID = 1 THEN 1 ELSE 0 END) = @Kind
          AND (@Start IS NULL OR D.CREATION_DATE >= @Start) AND (@End IS NULL OR D.CREATION_DATE < DATEADD(DAY, 1, @End))
          AND (ISNULL(@Company_ID, 0) = 0 OR L.COMPANY_ID = @Company_ID) AND (@Sub = 0 OR D.SUBCONTRACTOR_ID = @Sub)
        GROUP BY D.SUBCONTRACTOR_ID, D.DEDUCTIONS_ID

    IF @callType IN ('11', '15')
    BEGIN
        SELECT @Amount = SUM(DEDUCTION_AMOUNT) FROM @Due
        IF @Sub = 0 OR @Amount IS NULL OR (ISNULL(@PAID_AMOUNT, '') <> '' AND ISNUMERIC(@PAID_AMOUNT) = 0)
           OR (@Id = 0 AND (@Name = '' OR @Start IS NULL OR @End IS NULL OR @End < @Start
                            OR EXISTS (SELECT 1 FROM DEDUCTION_BATCH WHERE BATCH_NAME = @Name)))
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        IF @Id = 0
        BEGIN
            INSERT INTO DEDUCTION_BATCH (BATCH_NAME, IS_CIS, START_DATE, END_DATE) VALUES (@Name, @Kind, @Start, @End)
            SET @Id = SCOPE_IDENTITY()
        END
        UPDATE SUB_CONTRACTOR_PAYMENT_LINE_DEDUCTION SET BATCH_ID = @Id
        WHERE BATCH_ID IS NULL AND REFUND_ID IS NULL AND SUBCONTRACTOR_ID = @Sub AND DEDUCTIONS_ID IN (SELECT DEDUCTIONS_ID FROM @Due)
          AND CREATION_DATE >= @Start AND CREATION_DATE < DATEADD(DAY, 1, @End)
        INSERT INTO DEDUCTION_BATCH_DETAIL (BATCH_ID, SUB_CONTRACTOR_ID, DEDUCTION_AMOUNT, AMOUNT)
        VALUES (@Id, @Sub, @Amount, ISNULL(NULLIF(@PAID_AMOUNT, ''), @Amount))
        SELECT @Id AS SUCCESS
    END
    ELSE IF @callType = '14'
    BEGIN
        IF EXISTS (SELECT 1 FROM DEDUCTION_BATCH_DETAIL WHERE BATCH_ID = @Id AND IS_PAID = 1)
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        UPDATE SUB_CONTRACTOR_PAYMENT_LINE_DEDUCTION SET BATCH_ID = NULL WHERE BATCH_ID = @Id
        DELETE FROM DEDUCTION_BATCH_DETAIL WHERE BATCH_ID = @Id
        DELETE FROM DEDUCTION_BATCH WHERE BATCH_ID = @Id
        SELECT 1 AS SUCCESS
    END
    ELSE IF @callType = '16'
    BEGIN
        IF NOT EXISTS (SELECT 1 FROM DEDUCTION_BATCH_DETAIL WHERE BATCH_ID = @Id AND SUB_CONTRACTOR_ID = @Sub AND IS_PAID = 0)
           OR (ISNULL(@PAID_AMOUNT, '') <> '' AND ISNUMERIC(@PAID_AMOUNT) = 0)
        BEGIN
            SELECT 0 AS SUCCESS
            RETURN
        END
        UPDATE DEDUCTION_BATCH_DETAIL SET IS_PAID = 1, PAID_AMOUNT = ISNULL(NULLIF(@PAID_AMOUNT, ''), AMOUNT)
        WHERE BATCH_ID = @Id AND SUB_CONTRACTOR_ID = @Sub
        IF NOT EXISTS (SELECT 1 FROM DEDUCTION_BATCH_DETAIL WHERE BATCH_ID = @Id AND IS_PAID = 0)
            UPDATE DEDUCTION_BATCH SET IS_PAID = 1, PAID_DATE = GETDATE() WHERE BATCH_ID = @Id
        SELECT @Id AS SUCCESS
    END
    ELSE IF @callType IN ('12', '13', '18')
    BEGIN
        SELECT B.BATCH_ID, B.BATCH_NAME, CAST(B.IS_CIS AS INT) AS IS_CIS, CONVERT(VARCHAR(10), B.START_DATE, 103) AS START_DATE,
               CONVERT(VARCHAR(10), B.END_DATE, 103) AS END_DATE,
               CAST((SELECT COUNT(*) FROM DEDUCTION_BATCH_DETAIL X WHERE X.BATCH_ID = B.BATCH_ID) AS INT) AS SUB_CONTRACTORS,
               CAST((SELECT SUM(X.AMOUNT) FROM DEDUCTION_BATCH_DETAIL X WHERE X.BATCH_ID = B.BATCH_ID) AS DECIMAL(18,2)) AS AMOUNT,
               CAST((SELECT SUM(X.PAID_AMOUNT) FROM DEDUCTION_BATCH_DETAIL X WHERE X.BATCH_ID = B.BATCH_ID) AS DECIMAL(18,2)) AS PAID_AMOUNT,
               CAST(B.IS_PAID AS INT) AS IS_PAID, CONVERT(VARCHAR(10), B.PAID_DATE, 103) AS PAID_DATE
        FROM DEDUCTION_BATCH B
        WHERE (@callType = '13' AND B.BATCH_ID = @Id)
           OR (@callType <> '13' AND B.IS_CIS = @Kind AND (@Start IS NULL OR B.END_DATE >= @Start) AND (@End IS NULL OR B.START_DATE <= @End))
        ORDER BY B.START_DATE, B.BATCH_ID
        IF @callType = '13'
            SELECT X.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS NAME,
                   S.REGISTRATION_NUMBER, S.UTR_NUMBER, X.DEDUCTION_AMOUNT, X.AMOUNT, X.PAID_AMOUNT, CAST(X.IS_PAID AS INT) AS IS_PAID
            FROM DEDUCTION_BATCH_DETAIL X INNER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = X.SUB_CONTRACTOR_ID
            WHERE X.BATCH_ID = @Id
            ORDER BY S.LAST_NAME, S.FIRST_NAME
    END
    IF @callType IN ('9', '10', '13')
        SELECT U.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS NAME,
               S.REGISTRATION_NUMBER, S.UTR_NUMBER, S.VERIFICATION_NO, U.DEDUCTIONS_ID, M.NAME AS DEDUCTION_NAME, U.GROSS_AMOUNT,
               U.DEDUCTION_AMOUNT
        FROM @Due U
        INNER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = U.SUB_CONTRACTOR_ID
        LEFT OUTER JOIN MST_DEDUCTIONS M ON M.DEDUCTIONS_ID = U.DEDUCTIONS_ID
        ORDER BY S.LAST_NAME, S.FIRST_NAME, M.NAME
END
GO

-- The report call types of reports that Reports.cs uses (described there); @Start and @End are the
-- period reports read from @sDate and @eDate.
CREATE PROCEDURE rpt_Reports
    @callType NVARCHAR(10) = NULL,
    @subContID INT = 0,
    @Start DATETIME = NULL,
    @End DATETIME = NULL,
    @Company_ID INT = 0,
    @masterID NVARCHAR(20) = NULL,
    @invID INT = 0,
    @supplierID INT = 0,
    @referenceId NVARCHAR(4000) = NULL,
    @strRefType NVARCHAR(20) = NULL,
    @START_RECORD INT = 0,
    @User_Info_Id NVARCHAR(20) = NULL,
    @SubContractor_Name NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Master INT, @Sub INT, @Cmp INT, @RefType INT, @User INT, @From INT, @To INT
    DECLARE @Detail TABLE (ROW_NO INT IDENTITY(1,1), INVOICE_DETAIL_ID INT, INVOICE_ID INT, SUB_CONTRACTOR_ID INT, INVOICE_AMOUNT DECIMAL(18,2),
        COMMISSION DECIMAL(18,2), AMOUNT_PAYABLE DECIMAL(18,2), AUTHORIZED DECIMAL(18,2), PAID DECIMAL(18,2))
    DECLARE @Inv TABLE (INVOICE_ID INT, CONTRACTOR_ID INT, INVOICE_DATE DATETIME, SERVICE_FEE DECIMAL(18,2), EXPENSE_FEE DECIMAL(18,2))
    DECLARE @Items TABLE (REFERENCE_ID INT)
    DECLARE @Subs TABLE (ROW_NO INT IDENTITY(1,1), SUB_CONTRACTOR_ID INT)
    SET @Master = CASE WHEN ISNUMERIC(@masterID) = 1 THEN CAST(@masterID AS INT) ELSE 0 END
    SET @User = CASE WHEN ISNUMERIC(@User_Info_Id) = 1 THEN CAST(@User_Info_Id AS INT) ELSE 0 END
    SET @Sub = ISNULL(@subContID, 0)
    SET @Cmp = ISNULL(@Company_ID, 0)
    SET @RefType = CASE WHEN ISNUMERIC(@strRefType) = 1 THEN CAST(@strRefType AS INT) ELSE 1 END
    SET @From = CASE WHEN ISNULL(@START_RECORD, 0) > 0 THEN (@START_RECORD - 1) * 20 ELSE 0 END
    SET @To = CASE WHEN ISNULL(@START_RECORD, 0) > 0 THEN @START_RECORD * 20 ELSE 2147483647 END

    IF @callType IN ('1', '24')
    BEGIN
        INSERT INTO @Detail (INVOICE_DETAIL_ID, INVOICE_ID, SUB_CONTRACTOR_ID, INVOICE_AMOUNT, COMMISSION, AMOUNT_PAYABLE, AUTHORIZED, PAID)
        SELECT D.INVOICE_DETAIL_ID, D.INVOICE_ID, D.SUB_CONTRACTOR_ID, ISNULL(D.SUB_CONTRACTOR_INVOICE_AMOUNT, 0), ISNULL(D.COMMISSION, 0),
               ISNULL(D.AMOUNT_PAYABLE, 0), dbo.teltatix_fnAuthorizedAmount(D.INVOICE_ID, D.INVOICE_DETAIL_ID, 1),
               ISNULL((SELECT SUM(A.PAID_AMOUNT) FROM INVOICE_AUTHORIZED_DETAIL A WHERE A.INVOICE_DETAIL_ID = D.INVOICE_DETAIL_ID), 0)
        FROM INVOICE_DETAIL D INNER JOIN INVOICE I ON I.INVOICE_ID = D.INVOICE_ID
        WHERE I.CANCELLED = 0 AND (@Sub = 0 OR D.SUB_CONTRACTOR_ID = @Sub)
          AND (@callType = '24' OR ((@Start IS NULL OR I.INVOICE_DATE >= @Start) AND (@End IS NULL OR I.INVOICE_DATE < DATEADD(DAY, 1, @End))
                                    AND (@Cmp = 0 OR I.COMPANY_ID = @Cmp)))
        ORDER BY I.INVOICE_DATE, I.INVOICE_NUMBER, D.INVOICE_DETAIL_ID
        IF @callType = '1'
            SELECT X.INVOICE_DETAIL_ID, X.INVOICE_ID, I.INVOICE_NUMBER, CONVERT(VARCHAR(10), I.INVOICE_DATE, 103) AS INVOICE_DATE, I.CONTRACTOR_ID,
                   C.NAME AS CONTRACTOR_NAME, X.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS SUB_CONTRACTOR_NAME,
                   X.INVOICE_AMOUNT, X.COMMISSION, X.AMOUNT_PAYABLE, X.AUTHORIZED, X.PAID, CAST(X.AMOUNT_PAYABLE - X.PAID AS DECIMAL(18,2)) AS BALANCE
            FROM @Detail X INNER JOIN INVOICE I ON I.INVOICE_ID = X.INVOICE_ID LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = I.CONTRACTOR_ID
                 LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = X.SUB_CONTRACTOR_ID
            WHERE X.ROW_NO > @From AND X.ROW_NO <= @To
            ORDER BY X.ROW_NO
        ELSE
            SELECT S.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS NAME, S.REGISTRATION_NUMBER,
                   S.UTR_NUMBER, S.EMAIL
            FROM SUB_CONTRACTOR S WHERE S.SUB_CONTRACTOR_ID = @Sub
        SELECT CAST(COUNT(*) AS INT) AS TOTAL_RECORDS, CAST(ISNULL(SUM(X.INVOICE_AMOUNT), 0) AS DECIMAL(18,2)) AS INVOICE_AMOUNT,
               CAST(ISNULL(SUM(X.COMMISSION), 0) AS DECIMAL(18,2)) AS COMMISSION, CAST(ISNULL(SUM(X.AMOUNT_PAYABLE), 0) AS DECIMAL(18,2)) AS AMOUNT_PAYABLE,
               CAST(ISNULL(SUM(X.AUTHORIZED), 0) AS DECIMAL(18,2)) AS AUTHORIZED, CAST(ISNULL(SUM(X.PAID), 0) AS DECIMAL(18,2)) AS PAID,
               CAST(ISNULL(SUM(X.AMOUNT_PAYABLE - X.PAID), 0) AS DECIMAL(18,2)) AS BALANCE,
               CAST(ISNULL((SELECT SUM(Y.DEDUCTION_AMOUNT) FROM SUB_CONTRACTOR_PAYMENT_LINE_DEDUCTION Y WHERE Y.SUBCONTRACTOR_ID = @Sub
                                AND (@callType = '24' OR ((@Start IS NULL OR Y.CREATION_DATE >= @Start) AND (@End IS NULL OR Y.CREATION_DATE < DATEADD(DAY, 1, @End))))), 0)
                    AS DECIMAL(18,2)) AS DEDUCTIONS
        FROM @Detail X
    END
    ELSE IF @callType = '2'
        SELECT L.INVOICE_LINE_ID, L.DESCRIPTION, E.NAME AS EXPENSE_TYPE, L.RATE, L.UNIT, L.AMOUNT
        FROM INVOICE_LINE L LEFT OUTER JOIN MST_EXPENSE_TYPES E ON E.EXPENSE_TYPES_ID = L.EXPENSE_TYPES_ID
        WHERE L.INVOICE_ID = @invID AND (@Sub = 0 OR L.SUB_CONTRACTOR_ID = @Sub)
        ORDER BY L.INVOICE_LINE_ID
    ELSE IF @callType IN ('25', '28')
    BEGIN
        IF @callType = '25'
            INSERT INTO @Items (REFERENCE_ID)
            SELECT A.INVOICE_AUTHORIZATION_DETAIL_ID FROM INVOICE_AUTHORIZED_DETAIL A
            WHERE A.INVOICE_ID = @invID AND @RefType = 1 AND (@Sub = 0 OR A.SUB_CONTRACTOR_ID = @Sub)
        ELSE
            INSERT INTO @Items (REFERENCE_ID)
            SELECT CAST(P.STR_VALUE AS INT) FROM FN_PARSE_ARRAY_ACCOUNTING(@referenceId, ',') P WHERE ISNUMERIC(P.STR_VALUE) = 1
        SELECT P.PAYMENT_LINE_ID, CONVERT(VARCHAR(10), ISNULL(P.VALUE_DATE, P.CREATION_DATE), 103) AS PAYMENT_DATE, X.REFERENCE_TYPE, X.REFERENCE_ID,
               X.AMOUNT, P.AMOUNT_TO_PAY, P.BANK_CHARGES, P.NET_AMOUNT_TO_PAY, P.DEDUCTION, P.ADVANCE_SETELED, P.TO_BANK_NAME, P.TO_ACC_NUMBER,
               P.STATUS, P.INV_NO
        FROM PAYMENT_LINE_DETAIL X INNER JOIN PAYMENT_LINE P ON P.PAYMENT_LINE_ID = X.PAYMENT_LINE_ID
        WHERE X.REFERENCE_TYPE = @RefType AND X.REFERENCE_ID IN (SELECT I.REFERENCE_ID FROM @Items I) AND P.PAYEE_TYPE = 1
          AND (@Sub = 0 OR P.MASTER_ID = @Sub)
        ORDER BY P.PAYMENT_LINE_ID, X.REFERENCE_ID
    END
    ELSE IF @callType = '3'
        SELECT R.REVERSE_PAID_ID, R.CONTRACTOR_ID, C.NAME, CONVERT(VARCHAR(10), R.FROM_DATE, 103) AS FROM_DATE, CONVERT(VARCHAR(10), R.TO_DATE, 103) AS TO_DATE,
               R.COMM_AMOUNT, CAST(R.COMM_AMOUNT - R.BALANCE_AMOUNT AS DECIMAL(18,2)) AS PAID, R.BALANCE_AMOUNT
        FROM CONTRACTOR_REVERSE_COMMISSION R INNER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = R.CONTRACTOR_ID
        WHERE (@Master = 0 OR R.CONTRACTOR_ID = @Master) AND (@Start IS NULL OR R.TO_DATE >= @Start) AND (@End IS NULL OR R.FROM_DATE <= @End)
          AND (@Cmp = 0 OR EXISTS (SELECT 1 FROM INVOICE I WHERE I.CONTRACTOR_ID = R.CONTRACTOR_ID AND I.COMPANY_ID = @Cmp AND I.CANCELLED = 0
                                   AND I.INVOICE_DATE >= R.FROM_DATE AND I.INVOICE_DATE < DATEADD(DAY, 1, R.TO_DATE)))
        ORDER BY C.NAME, R.FROM_DATE
    ELSE IF @callType = '4'
        SELECT I.INVOICE_ID, I.INVOICE_NUMBER, CONVERT(VARCHAR(10), I.INVOICE_DATE, 103) AS INVOICE_DATE, I.NET_AMOUNT, I.COMMISSION,
               U.REVERSE_COMMISSION AS RATE, CAST(ROUND(ISNULL(I.COMMISSION, 0) * ISNULL(U.REVERSE_COMMISSION, 0) / 100, 2) AS DECIMAL(18,2)) AS REVERSE_COMMISSION
        FROM CONTRACTOR_REVERSE_COMMISSION R INNER JOIN INVOICE I ON I.CONTRACTOR_ID = R.CONTRACTOR_ID
             LEFT OUTER JOIN CONTRACTOR_RULES U ON U.CONTRACTOR_ID = R.CONTRACTOR_ID
        WHERE R.REVERSE_PAID_ID = @Master AND I.CANCELLED = 0 AND I.INVOICE_DATE >= R.FROM_DATE AND I.INVOICE_DATE < DATEADD(DAY, 1, R.TO_DATE)
        ORDER BY I.INVOICE_DATE, I.INVOICE_NUMBER
    ELSE IF @callType IN ('5', '6', '7', '8')
    BEGIN
        INSERT INTO @Inv (INVOICE_ID, CONTRACTOR_ID, INVOICE_DATE, SERVICE_FEE, EXPENSE_FEE)
        SELECT I.INVOICE_ID, I.CONTRACTOR_ID, I.INVOICE_DATE,
               CASE WHEN I.SER_MGT_FEE_TYPE = 1 THEN ROUND(ISNULL(I.NET_AMOUNT, 0) * ISNULL(I.SER_MGT_FEE, 0) / 100, 2) ELSE ISNULL(I.SER_MGT_FEE, 0) END,
               CASE WHEN I.EXP_MGT_FEE_TYPE = 1 THEN ROUND(ISNULL(I.NET_AMOUNT, 0) * ISNULL(I.EXP_MGT_FEE, 0) / 100, 2) ELSE ISNULL(I.EXP_MGT_FEE, 0) END
        FROM INVOICE I
        WHERE I.CANCELLED = 0 AND (@Master = 0 OR I.CONTRACTOR_ID = @Master) AND (@Cmp = 0 OR I.COMPANY_ID = @Cmp)
          AND (@Start IS NULL OR I.INVOICE_DATE >= @Start) AND (@End IS NULL OR I.INVOICE_DATE < DATEADD(DAY, 1, @End))
        IF @callType IN ('7', '8') DELETE FROM @Inv WHERE SERVICE_FEE + EXPENSE_FEE = 0
        IF @callType IN ('5', '7')
            SELECT X.CONTRACTOR_ID, C.NAME, CAST(COUNT(*) AS INT) AS INVOICES, CAST(SUM(ISNULL(I.NET_AMOUNT, 0)) AS DECIMAL(18,2)) AS NET_AMOUNT,
                   CAST(SUM(ISNULL(I.VAT_AMOUNT, 0)) AS DECIMAL(18,2)) AS VAT_AMOUNT, CAST(SUM(ISNULL(I.GROSS_AMOUNT, 0)) AS DECIMAL(18,2)) AS GROSS_AMOUNT,
                   CAST(SUM(ISNULL(I.COMMISSION, 0)) AS DECIMAL(18,2)) AS COMMISSION, CAST(SUM(X.SERVICE_FEE) AS DECIMAL(18,2)) AS SERVICE_FEE,
                   CAST(SUM(X.EXPENSE_FEE) AS DECIMAL(18,2)) AS EXPENSE_FEE, CAST(SUM(X.SERVICE_FEE + X.EXPENSE_FEE) AS DECIMAL(18,2)) AS SERVICE_CHARGES
            FROM @Inv X INNER JOIN INVOICE I ON I.INVOICE_ID = X.INVOICE_ID LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = X.CONTRACTOR_ID
            GROUP BY X.CONTRACTOR_ID, C.NAME
            ORDER BY C.NAME
        ELSE
            SELECT X.INVOICE_ID, I.INVOICE_NUMBER, CONVERT(VARCHAR(10), I.INVOICE_DATE, 103) AS INVOICE_DATE, X.CONTRACTOR_ID, C.NAME,
                   I.NET_AMOUNT, I.VAT_AMOUNT, I.GROSS_AMOUNT, I.COMMISSION, X.SERVICE_FEE, X.EXPENSE_FEE,
                   CAST(X.SERVICE_FEE + X.EXPENSE_FEE AS DECIMAL(18,2)) AS SERVICE_CHARGES
            FROM @Inv X INNER JOIN INVOICE I ON I.INVOICE_ID = X.INVOICE_ID LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = X.CONTRACTOR_ID
            ORDER BY X.INVOICE_DATE, I.INVOICE_NUMBER
    END
    ELSE IF @callType = '26'
    BEGIN
        SELECT SUPPLIERS_ID, NAME, REGISTRATION_NUMBER, EMAIL_ADDRESS FROM MST_SUPPLIERS WHERE SUPPLIERS_ID = @supplierID
        SELECT V.SUPPLIER_INVOICE_ID, V.INVOICE_NUMBER, CONVERT(VARCHAR(10), V.INVOICE_DATE, 103) AS INVOICE_DATE, V.COMPANY_ID, V.NET_AMOUNT,
               V.VAT_AMOUNT, V.GROSS_AMOUNT, V.AMOUNT_PAID, CAST(ISNULL(V.GROSS_AMOUNT, 0) - V.AMOUNT_PAID AS DECIMAL(18,2)) AS BALANCE
        FROM SUPPLIER_INVOICE V WHERE V.SUPPLIER_ID = @supplierID AND V.CANCELLED = 0
        ORDER BY V.INVOICE_DATE, V.SUPPLIER_INVOICE_ID
    END
    ELSE IF @callType = '27'
        SELECT P.SUPPLIER_PAYMENT_ID, CONVERT(VARCHAR(10), P.CREATION_DATE, 103) AS PAYMENT_DATE, P.AMOUNT, P.PAID_AMOUNT,
               CAST(P.AMOUNT - P.PAID_AMOUNT AS DECIMAL(18,2)) AS LEFT_TO_PAY, P.BALANCE
        FROM SUPPLIER_PAYMENT P WHERE P.SUPPLIER_ID = @supplierID AND P.SUPPLIER_INVOICE_ID = @invID
        ORDER BY P.SUPPLIER_PAYMENT_ID
    ELSE IF @callType = '29'
        SELECT U.USER_INFO_ID, U.LOGIN_ID, CAST(LTRIM(ISNULL(U.USER_INFO_FIRST_NAME, '') + ' ' + ISNULL(U.USER_INFO_LAST_NAME, '')) AS NVARCHAR(210)) AS USER_NAME,
               CAST(COUNT(*) AS INT) AS REGISTRATIONS
        FROM SUB_CONTRACTOR S INNER JOIN USER_INFO U ON U.USER_INFO_ID = S.CREATION_USER
        WHERE S.IS_DELETED = 0 AND (@User = 0 OR S.CREATION_USER = @User)
          AND (@Start IS NULL OR S.CREATION_DATE >= @Start) AND (@End IS NULL OR S.CREATION_DATE < DATEADD(DAY, 1, @End))
        GROUP BY U.USER_INFO_ID, U.LOGIN_ID, U.USER_INFO_FIRST_NAME, U.USER_INFO_LAST_NAME
        ORDER BY U.LOGIN_ID
    ELSE IF @callType = '30'
    BEGIN
        INSERT INTO @Subs (SUB_CONTRACTOR_ID)
        SELECT S.SUB_CONTRACTOR_ID FROM SUB_CONTRACTOR S
        WHERE S.IS_DELETED = 0 AND S.CREATION_USER IS NOT NULL AND (@User = 0 OR S.CREATION_USER = @User)
          AND dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) LIKE '%' + ISNULL(@SubContractor_Name, '') + '%'
        ORDER BY S.FIRST_NAME, S.LAST_NAME, S.SUB_CONTRACTOR_ID
        SELECT S.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS NAME, S.REGISTRATION_NUMBER,
               CONVERT(VARCHAR(10), S.CREATION_DATE, 103) AS REGISTERED, U.LOGIN_ID
        FROM @Subs X INNER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = X.SUB_CONTRACTOR_ID LEFT OUTER JOIN USER_INFO U ON U.USER_INFO_ID = S.CREATION_USER
        WHERE X.ROW_NO > @From AND X.ROW_NO <= @To
        ORDER BY X.ROW_NO
        SELECT CAST(COUNT(*) AS INT) AS TOTAL_RECORDS FROM @Subs
    END
END
GO

-- A sub-contractor's name as the deduction report (Reports.Show_Deduction) shows it, from its last,
-- first and middle names: as icml_fnSubContractorName gives it.
CREATE FUNCTION udf_Name (@Last NVARCHAR(100), @First NVARCHAR(100), @Middle NVARCHAR(100))
RETURNS NVARCHAR(310)
AS
BEGIN
    RETURN dbo.icml_fnSubContractorName(@First, @Middle, @Last)
END
GO

-- The ids of the pay authorised on invoice row @InvDetailId (INVOICE_AUTHORIZED_DETAIL), in order,
-- comma-separated: REFERENCE_IDS, '' when there is none.
CREATE PROCEDURE getReferenceIds
    @InvDetailId INT = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id INT, @List NVARCHAR(4000)
    SET @Id = 0
    WHILE 1 = 1
    BEGIN
        SET @Id = (SELECT MIN(INVOICE_AUTHORIZATION_DETAIL_ID) FROM INVOICE_AUTHORIZED_DETAIL
                   WHERE INVOICE_DETAIL_ID = @InvDetailId AND INVOICE_AUTHORIZATION_DETAIL_ID > @Id)
        IF @Id IS NULL BREAK
        SET @List = ISNULL(@List + ',', '') + CAST(@Id AS NVARCHAR(20))
    END
    SELECT CAST(ISNULL(@List, '') AS NVARCHAR(4000)) AS REFERENCE_IDS
END
GO

-- The invoice payment report. @callType:
--  1 invoice @INVOICE_ID: its amounts with what receipts matched (MATCHED_AMOUNT), what is left to
--    receive (BALANCE, as teltatix_fnInvoiceBalance) and what is PAID of its pay (AMOUNT_PAYABLE);
--    then its sub-contractor rows with their pay AUTHORIZED and PAID; then the receipts allocated to
--    it.
--  2 the items whose ids @referenceId lists (comma-separated) of kind @strRefType ('' or 1 pay
--    authorised on invoices, 2 advances to sub-contractors) of sub-contractor @subContID (0 any): the
--    amount, whether it is an advance, its status (IS_ADVANCE_AUTHORIZED / IS_AUTHORIZED), when it was
--    authorised, what payment lines PAID of it and what is LEFT.
CREATE PROCEDURE rpt_getInvoicePayment
    @callType INT = NULL,
    @INVOICE_ID INT = NULL,
    @referenceId NVARCHAR(4000) = NULL,
    @subContID INT = 0,
    @strRefType NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Kind INT
    DECLARE @Items TABLE (REFERENCE_ID INT)
    SET @Kind = CASE WHEN ISNUMERIC(@strRefType) = 1 THEN CAST(@strRefType AS INT) ELSE 1 END
    IF @callType = 1
    BEGIN
        SELECT I.INVOICE_ID, I.INVOICE_NUMBER, CONVERT(VARCHAR(10), I.INVOICE_DATE, 103) AS INVOICE_DATE, I.CONTRACTOR_ID, C.NAME AS CONTRACTOR_NAME,
               I.NET_AMOUNT, I.VAT_AMOUNT, I.GROSS_AMOUNT, I.MATCHED_AMOUNT, dbo.teltatix_fnInvoiceBalance(I.INVOICE_ID) AS BALANCE, I.AMOUNT_PAYABLE,
               dbo.teltatix_fnInvoicePaid(I.INVOICE_ID) AS PAID, CAST(I.CANCELLED AS INT) AS CANCELLED
        FROM INVOICE I LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = I.CONTRACTOR_ID
        WHERE I.INVOICE_ID = @INVOICE_ID
        SELECT D.INVOICE_DETAIL_ID, D.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS SUB_CONTRACTOR_NAME,
               D.AMOUNT_PAYABLE, dbo.teltatix_fnAuthorizedAmount(D.INVOICE_ID, D.INVOICE_DETAIL_ID, 1) AS AUTHORIZED,
               CAST(ISNULL((SELECT SUM(A.PAID_AMOUNT) FROM INVOICE_AUTHORIZED_DETAIL A WHERE A.INVOICE_DETAIL_ID = D.INVOICE_DETAIL_ID), 0) AS DECIMAL(18,2)) AS PAID
        FROM INVOICE_DETAIL D LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = D.SUB_CONTRACTOR_ID
        WHERE D.INVOICE_ID = @INVOICE_ID
        ORDER BY D.INVOICE_DETAIL_ID
        SELECT A.RECEIPT_ID, R.RECEIPT_REF_NUMBER, CONVERT(VARCHAR(10), R.RECEIPT_DATE, 103) AS RECEIPT_DATE, A.AMOUNT
        FROM RECEIPT_ALLOCATION_DETAIL A INNER JOIN RECEIPT R ON R.RECEIPT_ID = A.RECEIPT_ID
        WHERE A.INVOICE_ID = @INVOICE_ID
        ORDER BY A.RECEIPT_ALLOCATION_DETAIL_ID
    END
    ELSE IF @callType = 2
    BEGIN
        INSERT INTO @Items (REFERENCE_ID)
        SELECT CAST(P.STR_VALUE AS INT) FROM FN_PARSE_ARRAY_ACCOUNTING(@referenceId, ',') P WHERE ISNUMERIC(P.STR_VALUE) = 1
        SELECT 1 AS REFERENCE_TYPE, A.INVOICE_AUTHORIZATION_DETAIL_ID AS REFERENCE_ID, A.SUB_CONTRACTOR_ID, I.INVOICE_NUMBER, A.AMOUNT,
               CAST(A.IS_ADVANCE AS INT) AS IS_ADVANCE, A.IS_ADVANCE_AUTHORIZED AS STATUS, CONVERT(VARCHAR(10), A.AUTHORIZED_DATE, 103) AS AUTHORIZED_DATE,
               A.PAID_AMOUNT AS PAID, CAST(A.AMOUNT - A.PAID_AMOUNT AS DECIMAL(18,2)) AS LEFT_TO_PAY
        FROM INVOICE_AUTHORIZED_DETAIL A LEFT OUTER JOIN INVOICE I ON I.INVOICE_ID = A.INVOICE_ID
        WHERE @Kind = 1 AND A.INVOICE_AUTHORIZATION_DETAIL_ID IN (SELECT X.REFERENCE_ID FROM @Items X)
          AND (ISNULL(@subContID, 0) = 0 OR A.SUB_CONTRACTOR_ID = @subContID)
        UNION ALL
        SELECT 2, V.SUB_CONTRACTOR_ADVANCE_ID, V.SUB_CONTRACTOR_ID, CAST(NULL AS NVARCHAR(50)), ISNULL(V.ADVANCE_AMOUNT, 0), 1, V.IS_AUTHORIZED,
               CONVERT(VARCHAR(10), V.AUTHORIZED_DATE, 103), V.PAID_AMOUNT, CAST(ISNULL(V.ADVANCE_AMOUNT, 0) - V.PAID_AMOUNT AS DECIMAL(18,2))
        FROM SUB_CONTRACTOR_ADVANCE V
        WHERE @Kind = 2 AND V.SUB_CONTRACTOR_ADVANCE_ID IN (SELECT X.REFERENCE_ID FROM @Items X)
          AND (ISNULL(@subContID, 0) = 0 OR V.SUB_CONTRACTOR_ID = @subContID)
        ORDER BY REFERENCE_ID
    END
END
GO

-- What contractors owe on their invoices (not cancelled) dated @StartDate to @EndDate of company
-- @Company_ID (0 any): an invoice's BALANCE is what is left to receive (teltatix_fnInvoiceBalance).
-- @CallType, as the page picks it:
--  1 a row a contractor owing something (contractor @Contractor_Id only, unless it is '' or 0), by
--    name: INVOICES owing, GROSS_AMOUNT, RECEIVED (the rest of it) and OUTSTANDING.
--  2 the invoices of contractor @Contractor_Id (any when '' or 0) with a balance, oldest first, with
--    the DAYS since their date.
CREATE PROCEDURE teltatix_spContractor_outstandings
    @Contractor_Id NVARCHAR(20) = NULL,
    @StartDate NVARCHAR(30) = NULL,
    @EndDate NVARCHAR(30) = NULL,
    @CallType NVARCHAR(10) = NULL,
    @Company_ID INT = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Start DATETIME, @End DATETIME, @Contractor INT
    DECLARE @Owing TABLE (INVOICE_ID INT, CONTRACTOR_ID INT, GROSS_AMOUNT DECIMAL(18,2), BALANCE DECIMAL(18,2))
    IF ISDATE(@StartDate) = 1 SET @Start = CONVERT(DATETIME, @StartDate, 103)
    IF ISDATE(@EndDate) = 1 SET @End = CONVERT(DATETIME, @EndDate, 103)
    SET @Contractor = CASE WHEN ISNUMERIC(@Contractor_Id) = 1 THEN CAST(@Contractor_Id AS INT) ELSE 0 END
    INSERT INTO @Owing (INVOICE_ID, CONTRACTOR_ID, GROSS_AMOUNT, BALANCE)
    SELECT I.INVOICE_ID, I.CONTRACTOR_ID, ISNULL(I.GROSS_AMOUNT, 0), dbo.teltatix_fnInvoiceBalance(I.INVOICE_ID)
    FROM INVOICE I
    WHERE I.CANCELLED = 0 AND (@Contractor = 0 OR I.CONTRACTOR_ID = @Contractor) AND (ISNULL(@Company_ID, 0) = 0 OR I.COMPANY_ID = @Company_ID)
      AND (@Start IS NULL OR I.INVOICE_DATE >= @Start) AND (@End IS NULL OR I.INVOICE_DATE < DATEADD(DAY, 1, @End))
    DELETE FROM @Owing WHERE BALANCE = 0
    IF @CallType = '1'
        SELECT O.CONTRACTOR_ID, C.NAME, CAST(COUNT(*) AS INT) AS INVOICES, CAST(SUM(O.GROSS_AMOUNT) AS DECIMAL(18,2)) AS GROSS_AMOUNT,
               CAST(SUM(O.GROSS_AMOUNT - O.BALANCE) AS DECIMAL(18,2)) AS RECEIVED, CAST(SUM(O.BALANCE) AS DECIMAL(18,2)) AS OUTSTANDING
        FROM @Owing O INNER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = O.CONTRACTOR_ID
        GROUP BY O.CONTRACTOR_ID, C.NAME
        ORDER BY C.NAME
    ELSE IF @CallType = '2'
        SELECT I.INVOICE_ID, I.INVOICE_NUMBER, CONVERT(VARCHAR(10), I.INVOICE_DATE, 103) AS INVOICE_DATE, I.CONTRACTOR_ID, C.NAME, O.GROSS_AMOUNT,
               CAST(O.GROSS_AMOUNT - O.BALANCE AS DECIMAL(18,2)) AS RECEIVED, O.BALANCE, DATEDIFF(DAY, I.INVOICE_DATE, GETDATE()) AS DAYS
        FROM @Owing O INNER JOIN INVOICE I ON I.INVOICE_ID = O.INVOICE_ID INNER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = O.CONTRACTOR_ID
        ORDER BY I.INVOICE_DATE, I.INVOICE_NUMBER
END
GO

-- Contractors (@CallType 1) or sub-contractors (2) invoiced (invoices not cancelled, of company
-- @Company_ID, 0 any) before @FromDate but not from @FromDate to @ToDate (dd/mm/yyyy), by name,
-- with the date of their last invoice (LAST_INVOICE_DATE).
CREATE PROCEDURE teltatix_spDorment_Report
    @FromDate NVARCHAR(30) = NULL,
    @ToDate NVARCHAR(30) = NULL,
    @CallType INT = NULL,
    @Company_ID INT = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Start DATETIME, @End DATETIME
    DECLARE @Last TABLE (ID INT, LAST_DATE DATETIME)
    DECLARE @Active TABLE (ID INT)
    IF ISDATE(@FromDate) = 1 SET @Start = CONVERT(DATETIME, @FromDate, 103)
    IF ISDATE(@ToDate) = 1 SET @End = CONVERT(DATETIME, @ToDate, 103)
    IF @Start IS NULL RETURN
    INSERT INTO @Last (ID, LAST_DATE)
    SELECT CASE WHEN @CallType = 2 THEN D.SUB_CONTRACTOR_ID ELSE I.CONTRACTOR_ID END, MAX(I.INVOICE_DATE)
    FROM INVOICE I INNER JOIN INVOICE_DETAIL D ON D.INVOICE_ID = I.INVOICE_ID
    WHERE I.CANCELLED = 0 AND (ISNULL(@Company_ID, 0) = 0 OR I.COMPANY_ID = @Company_ID) AND I.INVOICE_DATE < @Start
    GROUP BY CASE WHEN @CallType = 2 THEN D.SUB_CONTRACTOR_ID ELSE I.CONTRACTOR_ID END
    INSERT INTO @Active (ID)
    SELECT CASE WHEN @CallType = 2 THEN D.SUB_CONTRACTOR_ID ELSE I.CONTRACTOR_ID END
    FROM INVOICE I INNER JOIN INVOICE_DETAIL D ON D.INVOICE_ID = I.INVOICE_ID
    WHERE I.CANCELLED = 0 AND (ISNULL(@Company_ID, 0) = 0 OR I.COMPANY_ID = @Company_ID) AND I.INVOICE_DATE >= @Start
      AND (@End IS NULL OR I.INVOICE_DATE < DATEADD(DAY, 1, @End))
    IF @CallType = 1
        SELECT C.CONTRACTOR_ID AS ID, C.NAME, C.REGISTRATION_NUMBER, CONVERT(VARCHAR(10), L.LAST_DATE, 103) AS LAST_INVOICE_DATE
        FROM @Last L INNER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = L.ID
        WHERE L.ID NOT IN (SELECT A.ID FROM @Active A)
        ORDER BY C.NAME
    ELSE IF @CallType = 2
        SELECT S.SUB_CONTRACTOR_ID AS ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS NAME, S.REGISTRATION_NUMBER,
               CONVERT(VARCHAR(10), L.LAST_DATE, 103) AS LAST_INVOICE_DATE
        FROM @Last L INNER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = L.ID
        WHERE L.ID NOT IN (SELECT A.ID FROM @Active A)
        ORDER BY S.FIRST_NAME, S.LAST_NAME
END
GO

-- Contractors (@CallType 1) or sub-contractors (2) whose first invoice (not cancelled, of company
-- @Company_ID, 0 any) is dated @FromDate to @ToDate (dd/mm/yyyy; blank leaves that end open), by
-- that date (FIRST_INVOICE_DATE), page @PageNo of 20 rows (0 all); then TOTAL_RECORDS.
CREATE PROCEDURE teltatix_spNewJoining_Report
    @FromDate NVARCHAR(30) = NULL,
    @ToDate NVARCHAR(30) = NULL,
    @CallType INT = NULL,
    @Company_ID INT = 0,
    @PageNo INT = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Start DATETIME, @End DATETIME
    DECLARE @First TABLE (ID INT, FIRST_DATE DATETIME)
    DECLARE @Rows TABLE (ROW_NO INT IDENTITY(1,1), ID INT, FIRST_DATE DATETIME)
    IF ISDATE(@FromDate) = 1 SET @Start = CONVERT(DATETIME, @FromDate, 103)
    IF ISDATE(@ToDate) = 1 SET @End = CONVERT(DATETIME, @ToDate, 103)
    INSERT INTO @First (ID, FIRST_DATE)
    SELECT CASE WHEN @CallType = 2 THEN D.SUB_CONTRACTOR_ID ELSE I.CONTRACTOR_ID END, MIN(I.INVOICE_DATE)
    FROM INVOICE I INNER JOIN INVOICE_DETAIL D ON D.INVOICE_ID = I.INVOICE_ID
    WHERE I.CANCELLED = 0 AND (ISNULL(@Company_ID, 0) = 0 OR I.COMPANY_ID = @Company_ID) AND @CallType IN (1, 2)
    GROUP BY CASE WHEN @CallType = 2 THEN D.SUB_CONTRACTOR_ID ELSE I.CONTRACTOR_ID END
    INSERT INTO @Rows (ID, FIRST_DATE)
    SELECT F.ID, F.FIRST_DATE FROM @First F
    WHERE (@Start IS NULL OR F.FIRST_DATE >= @Start) AND (@End IS NULL OR F.FIRST_DATE < DATEADD(DAY, 1, @End))
    ORDER BY F.FIRST_DATE, F.ID
    SELECT R.ID, CAST(CASE WHEN @CallType = 2 THEN dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) ELSE C.NAME END AS NVARCHAR(310)) AS NAME,
           CAST(CASE WHEN @CallType = 2 THEN S.REGISTRATION_NUMBER ELSE C.REGISTRATION_NUMBER END AS NVARCHAR(20)) AS REGISTRATION_NUMBER,
           CONVERT(VARCHAR(10), R.FIRST_DATE, 103) AS FIRST_INVOICE_DATE
    FROM @Rows R LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = R.ID AND @CallType = 1
         LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = R.ID AND @CallType = 2
    WHERE ISNULL(@PageNo, 0) <= 0 OR (R.ROW_NO > (@PageNo - 1) * 20 AND R.ROW_NO <= @PageNo * 20)
    ORDER BY R.ROW_NO
    SELECT CAST(COUNT(*) AS INT) AS TOTAL_RECORDS FROM @Rows
END
GO

-- Ageing of what is owed on invoices dated @StartDate to @EndDate (dd/mm/yyyy; blank leaves that end
-- open), as days from the invoice date to @EndDate (today when blank): 0-30 (DAYS_0_30), 31-60,
-- 61-90 and over 90. @call_Type, as the page picks it:
--  1 what contractors owe on their invoices (not cancelled, of company @Comany_Id, 0 any; as
--    teltatix_fnInvoiceBalance): a row a contractor (contractor @name only, unless 0), by name;
--  2 what is left to pay of suppliers' invoices (not cancelled, of company @Comany_Id): a row a
--    supplier (supplier @name only, unless 0), by name.
-- Then the invoices owing, with their BALANCE and AGE in days, oldest first.
CREATE PROCEDURE teltatix_spAgeingReport
    @call_Type INT = NULL,
    @name INT = 0,
    @Comany_Id INT = 0,
    @StartDate NVARCHAR(30) = NULL,
    @EndDate NVARCHAR(30) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Start DATETIME, @End DATETIME, @At DATETIME
    DECLARE @Owing TABLE (ID INT, NAME NVARCHAR(200), INVOICE_ID INT, INVOICE_NUMBER NVARCHAR(50), INVOICE_DATE DATETIME, BALANCE DECIMAL(18,2), AGE INT)
    IF ISDATE(@StartDate) = 1 SET @Start = CONVERT(DATETIME, @StartDate, 103)
    IF ISDATE(@EndDate) = 1 SET @End = CONVERT(DATETIME, @EndDate, 103)
    SET @At = ISNULL(@End, CONVERT(DATETIME, CONVERT(VARCHAR(10), GETDATE(), 103), 103))
    IF @call_Type = 1
        INSERT INTO @Owing (ID, NAME, INVOICE_ID, INVOICE_NUMBER, INVOICE_DATE, BALANCE)
        SELECT I.CONTRACTOR_ID, C.NAME, I.INVOICE_ID, I.INVOICE_NUMBER, I.INVOICE_DATE, dbo.teltatix_fnInvoiceBalance(I.INVOICE_ID)
        FROM INVOICE I INNER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = I.CONTRACTOR_ID
        WHERE I.CANCELLED = 0 AND (ISNULL(@name, 0) = 0 OR I.CONTRACTOR_ID = @name) AND (ISNULL(@Comany_Id, 0) = 0 OR I.COMPANY_ID = @Comany_Id)
          AND (@Start IS NULL OR I.INVOICE_DATE >= @Start) AND (@End IS NULL OR I.INVOICE_DATE < DATEADD(DAY, 1, @End))
    ELSE IF @call_Type = 2
        INSERT INTO @Owing (ID, NAME, INVOICE_ID, INVOICE_NUMBER, INVOICE_DATE, BALANCE)
        SELECT V.SUPPLIER_ID, M.NAME, V.SUPPLIER_INVOICE_ID, V.INVOICE_NUMBER, V.INVOICE_DATE, ISNULL(V.GROSS_AMOUNT, 0) - V.AMOUNT_PAID
        FROM SUPPLIER_INVOICE V INNER JOIN MST_SUPPLIERS M ON M.SUPPLIERS_ID = V.SUPPLIER_ID
        WHERE V.CANCELLED = 0 AND (ISNULL(@name, 0) = 0 OR V.SUPPLIER_ID = @name) AND (ISNULL(@Comany_Id, 0) = 0 OR V.COMPANY_ID = @Comany_Id)
          AND (@Start IS NULL OR V.INVOICE_DATE >= @Start) AND (@End IS NULL OR V.INVOICE_DATE < DATEADD(DAY, 1, @End))
    DELETE FROM @Owing WHERE BALANCE = 0
    UPDATE @Owing SET AGE = DATEDIFF(DAY, INVOICE_DATE, @At)
    SELECT O.ID, O.NAME, CAST(SUM(CASE WHEN O.AGE <= 30 THEN O.BALANCE ELSE 0 END) AS DECIMAL(18,2)) AS DAYS_0_30,
           CAST(SUM(CASE WHEN O.AGE > 30 AND O.AGE <= 60 THEN O.BALANCE ELSE 0 END) AS DECIMAL(18,2)) AS DAYS_31_60,
           CAST(SUM(CASE WHEN O.AGE > 60 AND O.AGE <= 90 THEN O.BALANCE ELSE 0 END) AS DECIMAL(18,2)) AS DAYS_61_90,
           CAST(SUM(CASE WHEN O.AGE > 90 THEN O.BALANCE ELSE 0 END) AS DECIMAL(18,2)) AS OVER_90,
           CAST(SUM(O.BALANCE) AS DECIMAL(18,2)) AS TOTAL
    FROM @Owing O
    GROUP BY O.ID, O.NAME
    ORDER BY O.NAME
    SELECT O.ID, O.NAME, O.INVOICE_ID, O.INVOICE_NUMBER, CONVERT(VARCHAR(10), O.INVOICE_DATE, 103) AS INVOICE_DATE, O.BALANCE, O.AGE
    FROM @Owing O
    ORDER BY O.INVOICE_DATE, O.INVOICE_ID
END
GO

-- VAT by rate on invoices dated @Date1 to @Date2 (dd/mm/yyyy; blank leaves that end open): @Flag 1
-- the invoices raised to contractors (not cancelled), 2 the invoices of suppliers (not cancelled).
-- First the invoices, oldest first, page @START_RECORD of 20 rows (0 all); then a row a VAT_RATE
-- with its INVOICES, NET_AMOUNT, VAT_AMOUNT and GROSS_AMOUNT.
CREATE PROCEDURE teltatix_spReport_Vat_Rate
    @Date1 NVARCHAR(30) = NULL,
    @Date2 NVARCHAR(30) = NULL,
    @Flag INT = NULL,
    @START_RECORD INT = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Start DATETIME, @End DATETIME
    DECLARE @Rows TABLE (ROW_NO INT IDENTITY(1,1), INVOICE_ID INT, INVOICE_NUMBER NVARCHAR(50), INVOICE_DATE DATETIME, NAME NVARCHAR(200),
        VAT_RATE DECIMAL(18,2), NET_AMOUNT DECIMAL(18,2), VAT_AMOUNT DECIMAL(18,2), GROSS_AMOUNT DECIMAL(18,2))
    IF ISDATE(@Date1) = 1 SET @Start = CONVERT(DATETIME, @Date1, 103)
    IF ISDATE(@Date2) = 1 SET @End = CONVERT(DATETIME, @Date2, 103)
    IF @Flag = 1
        INSERT INTO @Rows (INVOICE_ID, INVOICE_NUMBER, INVOICE_DATE, NAME, VAT_RATE, NET_AMOUNT, VAT_AMOUNT, GROSS_AMOUNT)
        SELECT I.INVOICE_ID, I.INVOICE_NUMBER, I.INVOICE_DATE, C.NAME, ISNULL(I.VAT_RATE, 0), ISNULL(I.NET_AMOUNT, 0), ISNULL(I.VAT_AMOUNT, 0),
               ISNULL(I.GROSS_AMOUNT, 0)
        FROM INVOICE I LEFT OUTER JOIN CONTRACTOR C ON C.CONTRACTOR_ID = I.CONTRACTOR_ID
        WHERE I.CANCELLED = 0 AND (@Start IS NULL OR I.INVOICE_DATE >= @Start) AND (@End IS NULL OR I.INVOICE_DATE < DATEADD(DAY, 1, @End))
        ORDER BY I.INVOICE_DATE, I.INVOICE_ID
    ELSE IF @Flag = 2
        INSERT INTO @Rows (INVOICE_ID, INVOICE_NUMBER, INVOICE_DATE, NAME, VAT_RATE, NET_AMOUNT, VAT_AMOUNT, GROSS_AMOUNT)
        SELECT V.SUPPLIER_INVOICE_ID, V.INVOICE_NUMBER, V.INVOICE_DATE, M.NAME, ISNULL(V.VAT_RATE, 0), ISNULL(V.NET_AMOUNT, 0), ISNULL(V.VAT_AMOUNT, 0),
               ISNULL(V.GROSS_AMOUNT, 0)
        FROM SUPPLIER_INVOICE V LEFT OUTER JOIN MST_SUPPLIERS M ON M.SUPPLIERS_ID = V.SUPPLIER_ID
        WHERE V.CANCELLED = 0 AND (@Start IS NULL OR V.INVOICE_DATE >= @Start) AND (@End IS NULL OR V.INVOICE_DATE < DATEADD(DAY, 1, @End))
        ORDER BY V.INVOICE_DATE, V.SUPPLIER_INVOICE_ID
    SELECT R.INVOICE_ID, R.INVOICE_NUMBER, CONVERT(VARCHAR(10), R.INVOICE_DATE, 103) AS INVOICE_DATE, R.NAME, R.VAT_RATE, R.NET_AMOUNT,
           R.VAT_AMOUNT, R.GROSS_AMOUNT
    FROM @Rows R
    WHERE ISNULL(@START_RECORD, 0) <= 0 OR (R.ROW_NO > (@START_RECORD - 1) * 20 AND R.ROW_NO <= @START_RECORD * 20)
    ORDER BY R.ROW_NO
    SELECT R.VAT_RATE, CAST(COUNT(*) AS INT) AS INVOICES, CAST(SUM(R.NET_AMOUNT) AS DECIMAL(18,2)) AS NET_AMOUNT,
           CAST(SUM(R.VAT_AMOUNT) AS DECIMAL(18,2)) AS VAT_AMOUNT, CAST(SUM(R.GROSS_AMOUNT) AS DECIMAL(18,2)) AS GROSS_AMOUNT
    FROM @Rows R
    GROUP BY R.VAT_RATE
    ORDER BY R.VAT_RATE
END
GO

-- Advances to sub-contractors: an advance on an invoice (ADVANCE_TYPE 1, INVOICE_AUTHORIZED_DETAIL with
-- IS_ADVANCE 1) or an advance to a sub-contractor (2, SUB_CONTRACTOR_ADVANCE), with its STATUS (0
-- waiting, 1 authorised, 2 taken back, 3 rejected), what payment lines PAID of it, RECOVERED (for 2
-- what later payment lines took back; for 1 all that was paid once the contractor has paid the
-- invoice in full) and OUTSTANDING (paid, not recovered). Dates are dd/mm/yyyy. @CallType:
--  1 (the page picks it for GetInvoiceReports) the authorised advances still outstanding, asked for
--    on or before @Advance (any date when blank), of sub-contractor @SUB_CONTRACTOR_ID, asked for by
--    user @createdBy and of type @AdvanceType (each any when 0), oldest first.
--  7 the advances (any status) asked for from @startDate to @endDate, narrowed as 1, oldest first.
--  8 advance to a sub-contractor @AdvanceId as 7 lists it.
--  2, 3 (the page picks it for SplitAdvanceAmount) how advance @Advance, to a sub-contractor (2) or on
--    an invoice (3), of sub-contractor @SUB_CONTRACTOR_ID (any when 0) went: a row a payment line that
--    PAID it or RECOVERED it (AMOUNT), by line.
--  6 the sub-contractors (not deleted), by name: SUB_CONTRACTOR_ID, SUB_CONTRACTOR_NAME.
CREATE PROCEDURE teltatix_sprptsubInvoiceAdvance
    @CallType NVARCHAR(10) = NULL,
    @SUB_CONTRACTOR_ID INT = 0,
    @Advance NVARCHAR(30) = NULL,
    @createdBy INT = 0,
    @AdvanceType INT = 0,
    @startDate NVARCHAR(30) = NULL,
    @endDate NVARCHAR(30) = NULL,
    @AdvanceId INT = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Start DATETIME, @End DATETIME, @Id INT
    DECLARE @Adv TABLE (ADVANCE_TYPE INT, ADVANCE_ID INT, SUB_CONTRACTOR_ID INT, INVOICE_NUMBER NVARCHAR(50), ADVANCE_DATE DATETIME,
        AMOUNT DECIMAL(18,2), STATUS INT, PAID DECIMAL(18,2), RECOVERED DECIMAL(18,2), NARRATION NVARCHAR(500), CREATION_USER INT)
    IF @CallType = '6'
    BEGIN
        SELECT SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(FIRST_NAME, MIDDLE_NAME, LAST_NAME) AS SUB_CONTRACTOR_NAME
        FROM SUB_CONTRACTOR WHERE IS_DELETED = 0
        ORDER BY FIRST_NAME, LAST_NAME, SUB_CONTRACTOR_ID
        RETURN
    END
    IF @CallType IN ('2', '3')
    BEGIN
        SET @Id = CASE WHEN ISNUMERIC(@Advance) = 1 THEN CAST(@Advance AS INT) ELSE 0 END
        SELECT P.PAYMENT_LINE_ID, CONVERT(VARCHAR(10), ISNULL(P.VALUE_DATE, P.CREATION_DATE), 103) AS PAYMENT_DATE,
               CAST(CASE WHEN X.REFERENCE_TYPE = 3 THEN 'RECOVERED' ELSE 'PAID' END AS NVARCHAR(10)) AS MOVEMENT, X.AMOUNT, P.AMOUNT_TO_PAY, P.NET_AMOUNT_TO_PAY, P.STATUS
        FROM PAYMENT_LINE_DETAIL X INNER JOIN PAYMENT_LINE P ON P.PAYMENT_LINE_ID = X.PAYMENT_LINE_ID
        WHERE X.REFERENCE_ID = @Id AND P.PAYEE_TYPE = 1 AND (ISNULL(@SUB_CONTRACTOR_ID, 0) = 0 OR P.MASTER_ID = @SUB_CONTRACTOR_ID)
          AND ((@CallType = '2' AND X.REFERENCE_TYPE IN (2, 3)) OR (@CallType = '3' AND X.REFERENCE_TYPE = 1))
        ORDER BY P.PAYMENT_LINE_ID
        RETURN
    END
    IF @CallType NOT IN ('1', '7', '8') RETURN
    SET @Start = CASE WHEN @CallType = '7' AND ISDATE(@startDate) = 1 THEN CONVERT(DATETIME, @startDate, 103) END
    SET @End = CASE WHEN @CallType = '7' AND ISDATE(@endDate) = 1 THEN CONVERT(DATETIME, @endDate, 103)
                    WHEN @CallType = '1' AND ISDATE(@Advance) = 1 THEN CONVERT(DATETIME, @Advance, 103) END
    INSERT INTO @Adv (ADVANCE_TYPE, ADVANCE_ID, SUB_CONTRACTOR_ID, INVOICE_NUMBER, ADVANCE_DATE, AMOUNT, STATUS, PAID, RECOVERED, NARRATION, CREATION_USER)
    SELECT 1, A.INVOICE_AUTHORIZATION_DETAIL_ID, A.SUB_CONTRACTOR_ID, I.INVOICE_NUMBER, A.CREATION_DATE, A.AMOUNT, A.IS_ADVANCE_AUTHORIZED, A.PAID_AMOUNT,
           CASE WHEN I.RECEIPT_STATUS = 2 THEN A.PAID_AMOUNT ELSE 0 END, A.NARRATION, A.CREATION_USER
    FROM INVOICE_AUTHORIZED_DETAIL A INNER JOIN INVOICE I ON I.INVOICE_ID = A.INVOICE_ID
    WHERE A.IS_ADVANCE = 1 AND @CallType <> '8'
    INSERT INTO @Adv (ADVANCE_TYPE, ADVANCE_ID, SUB_CONTRACTOR_ID, INVOICE_NUMBER, ADVANCE_DATE, AMOUNT, STATUS, PAID, RECOVERED, NARRATION, CREATION_USER)
    SELECT 2, V.SUB_CONTRACTOR_ADVANCE_ID, V.SUB_CONTRACTOR_ID, NULL, V.CREATION_DATE, ISNULL(V.ADVANCE_AMOUNT, 0), V.IS_AUTHORIZED, V.PAID_AMOUNT,
           V.RECOVERED_AMOUNT, V.NARRATION, V.CREATION_USER
    FROM SUB_CONTRACTOR_ADVANCE V
    WHERE @CallType <> '8' OR V.SUB_CONTRACTOR_ADVANCE_ID = @AdvanceId
    SELECT X.ADVANCE_TYPE, X.ADVANCE_ID, X.SUB_CONTRACTOR_ID, dbo.icml_fnSubContractorName(S.FIRST_NAME, S.MIDDLE_NAME, S.LAST_NAME) AS SUB_CONTRACTOR_NAME,
           X.INVOICE_NUMBER, CONVERT(VARCHAR(10), X.ADVANCE_DATE, 103) AS ADVANCE_DATE, X.AMOUNT, X.STATUS, X.PAID, X.RECOVERED,
           CAST(X.PAID - X.RECOVERED AS DECIMAL(18,2)) AS OUTSTANDING, X.NARRATION, X.CREATION_USER
    FROM @Adv X LEFT OUTER JOIN SUB_CONTRACTOR S ON S.SUB_CONTRACTOR_ID = X.SUB_CONTRACTOR_ID
    WHERE (@CallType = '8' OR ((ISNULL(@SUB_CONTRACTOR_ID, 0) = 0 OR X.SUB_CONTRACTOR_ID = @SUB_CONTRACTOR_ID)
                               AND (ISNULL(@createdBy, 0) = 0 OR X.CREATION_USER = @createdBy)
                               AND (ISNULL(@AdvanceType, 0) = 0 OR X.ADVANCE_TYPE = @AdvanceType)
                               AND (@Start IS NULL OR X.ADVANCE_DATE >= @Start) AND (@End IS NULL OR X.ADVANCE_DATE < DATEADD(DAY, 1, @End))))
      AND (@CallType <> '1' OR (X.STATUS = 1 AND X.PAID > X.RECOVERED))
    ORDER BY X.ADVANCE_DATE, X.ADVANCE_TYPE, X.ADVANCE_ID
END
GO

-- The trial balance of accounting company @CMP_ID's financial year @FIN_YEAR_ID, from the vouchers
-- that post to its ledgers (AC_TRANS_HEADER, AC_TRANS_DETAIL) and their opening balances. Without
-- @FIN_YEAR_ID: the company's year that @START_DATE (today when blank) falls in; without @CMP_ID:
-- every company's such year together (select_Heads_Data). @START_DATE to @END_DATE (dd/mm/yyyy,
-- within the year; its start and end when blank, or always with @DEFAULT 1) is the period.
-- @COA_TYPE_1 to @COA_TYPE_4 are the mapping numbers of the heads to report ('1' Assets,
-- '2' Liabilities, '3' Income, '4' Expenses; '' or '0' for none). A row an account of those heads
-- the year keeps, a group with the sums of the accounts under it, in the chart's order (its groups'
-- mapping numbers and names; @SORT 1 by names alone): OPENING_DR or OPENING_CR, the balance before
-- the period; DEBIT and CREDIT, what the period's vouchers post (@NET_OFF_REPORT 1 nets them into
-- one); CLOSING_DR or CLOSING_CR, the balance at its end. @REPORT_TYPE '1' lists the groups only,
-- '2' the ledgers only (else both); @DELETE_0_BALANCE 1 leaves out the accounts that close at 0.
CREATE PROCEDURE AC_Trail_Balance
    @START_DATE NVARCHAR(30) = NULL,
    @END_DATE NVARCHAR(30) = NULL,
    @COA_TYPE_1 NVARCHAR(50) = NULL,
    @COA_TYPE_2 NVARCHAR(50) = NULL,
    @COA_TYPE_3 NVARCHAR(50) = NULL,
    @COA_TYPE_4 NVARCHAR(50) = NULL,
    @CMP_ID NVARCHAR(20) = NULL,
    @FIN_YEAR_ID NVARCHAR(20) = NULL,
    @REPORT_TYPE NVARCHAR(10) = NULL,
    @NET_OFF_REPORT INT = 0,
    @DEFAULT INT = 0,
    @SORT INT = 0,
    @DELETE_0_BALANCE INT = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Cmp INT, @Year INT, @From DATETIME, @To DATETIME, @On DATETIME, @Head NVARCHAR(50), @HeadId INT, @Level INT, @Max INT
    DECLARE @Years TABLE (CMP INT, FYEAR INT, FROM_DATE DATETIME, TO_DATE DATETIME)
    DECLARE @Heads TABLE (MAPPING_NO NVARCHAR(50))
    DECLARE @Acc TABLE (COA_ID_PK INT, COA_NAME NVARCHAR(200), COA_MAPPING_NO NVARCHAR(50), HEAD NVARCHAR(50), COA_IS_GROUP INT, COA_DEPTH_LEVEL INT,
        COA_PARENT_ID_FK INT)
    DECLARE @Fig TABLE (COA_ID_PK INT, OPENING DECIMAL(18,2), DEBIT DECIMAL(18,2), CREDIT DECIMAL(18,2))
    DECLARE @Keys TABLE (COA_ID_PK INT, SORT_KEY NVARCHAR(4000))
    DECLARE @Rows TABLE (COA_ID_PK INT, OPENING DECIMAL(18,2), DEBIT DECIMAL(18,2), CREDIT DECIMAL(18,2), SORT_KEY NVARCHAR(4000))
    DECLARE @Links TABLE (COA_ID_PK INT, LINK INT, FROM_DATE DATETIME, TO_DATE DATETIME, OPENING DECIMAL(18,2))
    DECLARE @Moves TABLE (COA_ID_PK INT, BEFORE_FROM DECIMAL(18,2), DEBIT DECIMAL(18,2), CREDIT DECIMAL(18,2))
    SET @Cmp = CASE WHEN ISNUMERIC(@CMP_ID) = 1 THEN CAST(@CMP_ID AS INT) END
    SET @Year = CASE WHEN ISNUMERIC(@FIN_YEAR_ID) = 1 THEN CAST(@FIN_YEAR_ID AS INT) END
    IF ISDATE(@START_DATE) = 1 SET @From = CONVERT(DATETIME, @START_DATE, 103)
    IF ISDATE(@END_DATE) = 1 SET @To = CONVERT(DATETIME, @END_DATE, 103)
    SET @On = ISNULL(@From, CONVERT(DATETIME, CONVERT(VARCHAR(10), GETDATE(), 103), 103))
    INSERT INTO @Years (CMP, FYEAR, FROM_DATE, TO_DATE)
    SELECT Y.CMP_FYEAR_CMP_FK, Y.CMP_FYEAR_ID_PK,
           CASE WHEN ISNULL(@DEFAULT, 0) = 1 OR @From IS NULL OR @From < Y.CMP_FYEAR_DATE_START THEN Y.CMP_FYEAR_DATE_START ELSE @From END,
           CASE WHEN ISNULL(@DEFAULT, 0) = 1 OR @To IS NULL OR @To > Y.CMP_FYEAR_DATE_END THEN Y.CMP_FYEAR_DATE_END ELSE @To END
    FROM AC_CMP_FINANCIAL_YEAR Y
    WHERE (@Cmp IS NULL OR Y.CMP_FYEAR_CMP_FK = @Cmp)
      AND ((@Year IS NOT NULL AND Y.CMP_FYEAR_ID_PK = @Year)
           OR (@Year IS NULL AND @On >= Y.CMP_FYEAR_DATE_START AND @On < DATEADD(DAY, 1, Y.CMP_FYEAR_DATE_END)))

    INSERT INTO @Heads (MAPPING_NO) SELECT STR_VALUE FROM FN_PARSE_ARRAY_ACCOUNTING(
        ISNULL(@COA_TYPE_1, '') + ',' + ISNULL(@COA_TYPE_2, '') + ',' + ISNULL(@COA_TYPE_3, '') + ',' + ISNULL(@COA_TYPE_4, ''), ',')
    WHERE STR_VALUE NOT IN ('', '0')
    SET @Head = (SELECT MIN(MAPPING_NO) FROM @Heads)
    WHILE @Head IS NOT NULL
    BEGIN
        SET @HeadId = (SELECT MIN(COA_ID_PK) FROM AC_COA WHERE COA_DEPTH_LEVEL = 0 AND COA_MAPPING_NO = @Head)
        INSERT INTO @Acc (COA_ID_PK, COA_NAME, COA_MAPPING_NO, HEAD, COA_IS_GROUP, COA_DEPTH_LEVEL, COA_PARENT_ID_FK)
        SELECT T.COA_ID_PK, T.COA_NAME, T.COA_MAPPING_NO, @Head, CAST(T.COA_IS_GROUP AS INT), T.COA_DEPTH_LEVEL, T.COA_PARENT_ID_FK
        FROM udf_Hier_Mapping_No(@HeadId) T
        SET @Head = (SELECT MIN(MAPPING_NO) FROM @Heads WHERE MAPPING_NO > @Head)
    END
    DELETE FROM @Acc WHERE COA_ID_PK NOT IN (SELECT L.COA_CMP_COA_FK FROM AC_CMP_COA L INNER JOIN @Years Y
                                             ON Y.CMP = L.COA_CMP_CMP_FK AND Y.FYEAR = L.COA_CMP_CMP_FYEAR_FK)

    INSERT INTO @Links (COA_ID_PK, LINK, FROM_DATE, TO_DATE, OPENING)
    SELECT L.COA_CMP_COA_FK, L.COA_CMP_ID_PK, Y.FROM_DATE, Y.TO_DATE,
           CASE WHEN L.COA_CMP_DR_CR = 'Cr' THEN -1 ELSE 1 END * ISNULL(L.COA_CMP_BAL_OPENING, 0)
    FROM AC_CMP_COA L INNER JOIN @Years Y ON Y.CMP = L.COA_CMP_CMP_FK AND Y.FYEAR = L.COA_CMP_CMP_FYEAR_FK
    WHERE L.COA_CMP_COA_FK IN (SELECT A.COA_ID_PK FROM @Acc A WHERE A.COA_IS_GROUP = 0)
    INSERT INTO @Moves (COA_ID_PK, BEFORE_FROM, DEBIT, CREDIT)
    SELECT K.COA_ID_PK,
           SUM(CASE WHEN H.THDR_DATE < K.FROM_DATE THEN CASE WHEN D.TDTL_DR_CR = 'Dr' THEN D.TDTL_AMT ELSE -D.TDTL_AMT END ELSE 0 END),
           SUM(CASE WHEN H.THDR_DATE >= K.FROM_DATE AND H.THDR_DATE < DATEADD(DAY, 1, K.TO_DATE) AND D.TDTL_DR_CR = 'Dr' THEN D.TDTL_AMT ELSE 0 END),
           SUM(CASE WHEN H.THDR_DATE >= K.FROM_DATE AND H.THDR_DATE < DATEADD(DAY, 1, K.TO_DATE) AND D.TDTL_DR_CR = 'Cr' THEN D.TDTL_AMT ELSE 0 END)
    FROM @Links K INNER JOIN AC_TRANS_DETAIL D ON D.TDTL_COA_CMP_FK = K.LINK INNER JOIN AC_TRANS_HEADER H ON H.THDR_ID_PK = D.TDTL_THDR_FK
    GROUP BY K.COA_ID_PK
    INSERT INTO @Fig (COA_ID_PK, OPENING, DEBIT, CREDIT)
    SELECT A.COA_ID_PK, ISNULL((SELECT SUM(K.OPENING) FROM @Links K WHERE K.COA_ID_PK = A.COA_ID_PK), 0) + ISNULL(M.BEFORE_FROM, 0),
           ISNULL(M.DEBIT, 0), ISNULL(M.CREDIT, 0)
    FROM @Acc A LEFT OUTER JOIN @Moves M ON M.COA_ID_PK = A.COA_ID_PK
    WHERE A.COA_IS_GROUP = 0
    SET @Max = (SELECT MAX(COA_DEPTH_LEVEL) FROM @Acc)
    SET @Level = @Max
    WHILE @Level > 0
    BEGIN
        INSERT INTO @Fig (COA_ID_PK, OPENING, DEBIT, CREDIT)
        SELECT A.COA_PARENT_ID_FK, SUM(F.OPENING), SUM(F.DEBIT), SUM(F.CREDIT)
        FROM @Fig F INNER JOIN @Acc A ON A.COA_ID_PK = F.COA_ID_PK
        WHERE A.COA_DEPTH_LEVEL = @Level
        GROUP BY A.COA_PARENT_ID_FK
        SET @Level = @Level - 1
    END
    INSERT INTO @Keys (COA_ID_PK, SORT_KEY) SELECT COA_ID_PK, HEAD FROM @Acc WHERE COA_DEPTH_LEVEL = 0
    SET @Level = 1
    WHILE @Level <= @Max
    BEGIN
        INSERT INTO @Keys (COA_ID_PK, SORT_KEY)
        SELECT C.COA_ID_PK, P.SORT_KEY + '  ' + CASE WHEN ISNULL(@SORT, 0) = 1 THEN '' ELSE ISNULL(C.COA_MAPPING_NO, '') + ' ' END + C.COA_NAME
        FROM @Acc C INNER JOIN @Keys P ON P.COA_ID_PK = C.COA_PARENT_ID_FK
        WHERE C.COA_DEPTH_LEVEL = @Level
        SET @Level = @Level + 1
    END
    INSERT INTO @Rows (COA_ID_PK, OPENING, DEBIT, CREDIT, SORT_KEY)
    SELECT A.COA_ID_PK, ISNULL(F.OPENING, 0), ISNULL(F.DEBIT, 0), ISNULL(F.CREDIT, 0), K.SORT_KEY
    FROM @Acc A LEFT OUTER JOIN @Fig F ON F.COA_ID_PK = A.COA_ID_PK LEFT OUTER JOIN @Keys K ON K.COA_ID_PK = A.COA_ID_PK

    SELECT A.COA_ID_PK, A.COA_NAME, A.COA_MAPPING_NO, A.HEAD, A.COA_IS_GROUP, A.COA_DEPTH_LEVEL, A.COA_PARENT_ID_FK,
           CAST(CASE WHEN R.OPENING > 0 THEN R.OPENING ELSE 0 END AS DECIMAL(18,2)) AS OPENING_DR,
           CAST(CASE WHEN R.OPENING < 0 THEN -R.OPENING ELSE 0 END AS DECIMAL(18,2)) AS OPENING_CR,
           CAST(CASE WHEN ISNULL(@NET_OFF_REPORT, 0) <> 1 THEN R.DEBIT WHEN R.DEBIT > R.CREDIT THEN R.DEBIT - R.CREDIT ELSE 0 END AS DECIMAL(18,2)) AS DEBIT,
           CAST(CASE WHEN ISNULL(@NET_OFF_REPORT, 0) <> 1 THEN R.CREDIT WHEN R.CREDIT > R.DEBIT THEN R.CREDIT - R.DEBIT ELSE 0 END AS DECIMAL(18,2)) AS CREDIT,
           CAST(CASE WHEN R.OPENING + R.DEBIT - R.CREDIT > 0 THEN R.OPENING + R.DEBIT - R.CREDIT ELSE 0 END AS DECIMAL(18,2)) AS CLOSING_DR,
           CAST(CASE WHEN R.OPENING + R.DEBIT - R.CREDIT < 0 THEN R.CREDIT - R.DEBIT - R.OPENING ELSE 0 END AS DECIMAL(18,2)) AS CLOSING_CR
    FROM @Acc A INNER JOIN @Rows R ON R.COA_ID_PK = A.COA_ID_PK
    WHERE (ISNULL(@REPORT_TYPE, '') NOT IN ('1', '2') OR (@REPORT_TYPE = '1' AND A.COA_IS_GROUP = 1) OR (@REPORT_TYPE = '2' AND A.COA_IS_GROUP = 0))
      AND (ISNULL(@DELETE_0_BALANCE, 0) <> 1 OR R.OPENING + R.DEBIT - R.CREDIT <> 0)
    ORDER BY R.SORT_KEY
END
GO
