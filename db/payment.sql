-- Receipts and payments.

-- Money received from contractor CONTRACTOR_ID; ALLOCATED_AMOUNT is the part of it matched to
-- invoices so far.
CREATE TABLE RECEIPT (
    RECEIPT_ID INT IDENTITY(1,1) PRIMARY KEY,
    CONTRACTOR_ID INT NULL,
    COMPANY_ID INT NULL,
    RECEIPT_REF_NUMBER NVARCHAR(50) NULL,
    RECEIPT_DATE DATETIME NULL,
    AMOUNT DECIMAL(18,2) NOT NULL DEFAULT 0,
    ALLOCATED_AMOUNT DECIMAL(18,2) NOT NULL DEFAULT 0
)
GO

-- Money advanced to sub-contractor SUB_CONTRACTOR_ID, to be recovered from later payments.
CREATE TABLE SUB_CONTRACTOR_ADVANCE (
    SUB_CONTRACTOR_ADVANCE_ID INT IDENTITY(1,1) PRIMARY KEY,
    SUB_CONTRACTOR_ID INT NOT NULL,
    ADVANCE_AMOUNT DECIMAL(18,2) NULL,
    IS_AUTHORIZED INT NOT NULL DEFAULT 0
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
