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
-- The other parameters are those Reports.cs sends.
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
    @referenceId NVARCHAR(50) = NULL,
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
