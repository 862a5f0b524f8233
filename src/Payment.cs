/*
 * Runs the data access behind payments, bank statements, receipt and invoice matching, advance
 * authorisation, payment lines, supplier payments and reverse commission. Almost every method
 * passes a procedure name or an SQL string to one shared objDBAccess helper and hands back its
 * result unchanged: a DataSet, a DataTable, an integer, a string or a reader. Many procedures are
 * reached through several methods, and each method picks a branch by sending a different call-type
 * value. Create_Payment_Line and temp_save instead open their own connection from the
 * Connection_String app setting and batch-insert DataTable rows through a SqlDataAdapter. Where
 * literal SQL is built, values go through EscapeSql and table or column names go through
 * QuoteIdentifier.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.Configuration;
using DataAccess;

namespace BUSINESSLAYER
{	
	/// <summary>
	/// Has no shared static state, so callers create an instance and can call its methods in any
	/// order. The instance state is the helper created in the constructor plus the last date parsed
	/// by CheckFinancialYear.
	/// </summary>
	public class Payment
	{	
		/// <summary>
		/// Helper that is reused for every procedure call and string-built query on this instance.
		/// Create_Payment_Line and temp_save bypass it and use their own connection.
		/// </summary>
		private DBAccess	objDBAccess;
		/// <summary>
		/// Holds the date most recently parsed by CheckFinancialYear. No other method reads it, and
		/// each call overwrites it.
		/// </summary>
		private DateTime	objdateTimeToCheck;

		public Payment()
		{
			// Built once per Payment, so two Payment objects each hold their own helper.
			objDBAccess = new DBAccess();
		}

		/// <summary>
		/// Registers an uploaded file and returns the id that the procedure reports in the first
		/// column of its first row. If the procedure returns no row, the result is 0.
		/// </summary>
		public int SaveFile(string strFileName, string strDateCreated , string strUser , string strFileType, string strBankType)
		{
			int intFileId = 0;
			SqlDataReader objSQLDataReader = objDBAccess.RunSPReturnDR("spUploadedFileInfoInsert", new SqlParameter("@FileName", strFileName), new SqlParameter("@DateCreated", strDateCreated), new SqlParameter("@tmp_USER", strUser), new SqlParameter("@File_Type", strFileType), new SqlParameter("@Bank_Type", strBankType) );
			// Only the first row is read, and any further rows are ignored.
			if( objSQLDataReader.Read() )
			{
				// Convert.ToInt32 accepts any numeric column type, so a bigint or decimal id also
				// works as long as it fits in an int.
				intFileId = Convert.ToInt32(objSQLDataReader.GetValue(0));
			}
			// Closes the reader before returning, so the method does not leave a reader open with
			// the helper.
			objSQLDataReader.Close();
			return intFileId;
		}

		/// <summary>
		/// Lists uploaded files. The same procedure also serves DeleteUploadedFile when the call
		/// type is "3", so the value of strCallType picks which branch of that procedure runs.
		/// </summary>
		public DataSet Upload_File(string strCallType, string strFileType)
		{
			DataSet dsUploads = objDBAccess.RunSPReturnDataSet("spUploadedFilesSelect" , new SqlParameter("@CallType",strCallType), new SqlParameter("@File_Type",strFileType) );
			return dsUploads;			
		}

		//+++++++++++++++++++++ For Authorize Invoice +++++++++++++++++++++++++++++
		public int Count(string strPayId , string strTableName , string strField)
		{
			// Builds a literal count query. For example, Count("P1", "dbo.PAYMENTS", "PAY_ID")
			// sends SELECT COUNT(0) FROM [dbo].[PAYMENTS] WHERE [PAY_ID] ='P1'. The value is
			// always compared as a quoted string literal, so SQL Server converts it when the
			// column is numeric.
			return	objDBAccess.RunSQLReturnRecordCount("SELECT COUNT(0) FROM "+QuoteIdentifier(strTableName)+" WHERE "+QuoteIdentifier(strField)+" ='"+EscapeSql(strPayId)+"'");
		}		

		public DataTable CountIsStatementExists(string strPostingDate, string strBankRefNo, string strTranType, string strDescription, string strAccNum, string strBankType, string strCallType, string crAmount, string drAmount )
		{
			DataTable dtTable = new DataTable();
			// Sends one statement line with separate credit and debit amounts. The name suggests a
			// count, but the method returns whatever table the statement procedure produces for
			// the given call type. The empty DataTable created first is replaced by the helper's
			// result.
			dtTable = objDBAccess.RunSPReturnDataTable("spStatementDetailsInsert", new SqlParameter("@Acc_Num", strAccNum) , new SqlParameter("@Posting_Date", strPostingDate),new SqlParameter("@Bank_Ref_Num", strBankRefNo), new SqlParameter("@TRAN_TYPE", strTranType), new SqlParameter("@Description", strDescription), new SqlParameter("@BANK_TYPE", strBankType), new SqlParameter("@CALL_TYPE", strCallType),
				new SqlParameter("@Cr_Amt", crAmount),new SqlParameter("@Dr_Amt",drAmount));
			return dtTable;
		}

		public DataTable CountIsStatementExists_Barklay(string strPostingDate, string strBankRefNo, string trans_type, string strDescription, string strAccNum, string strBankType, string strCallType, string amount )
		{
			DataTable dtTable = new DataTable();
			// Uses the same procedure as CountIsStatementExists, but sends a single signed amount
			// as @Amount_new instead of @Cr_Amt and @Dr_Amt. It is used for statement formats that
			// carry one amount column.
			dtTable = objDBAccess.RunSPReturnDataTable("spStatementDetailsInsert", new SqlParameter("@Acc_Num", strAccNum) , new SqlParameter("@Posting_Date", strPostingDate),new SqlParameter("@Bank_Ref_Num", strBankRefNo), new SqlParameter("@TRAN_TYPE", trans_type), new SqlParameter("@Description", strDescription), new SqlParameter("@BANK_TYPE", strBankType), new SqlParameter("@CALL_TYPE", strCallType), new SqlParameter("@Amount_new", amount ));
			return dtTable;
		}

		public int DeleteUploadedFile(string strFileId)
		{
			int intResult = 0;
			// Reuses the file-list procedure with the call type fixed at "3" and passes the file
			// id. The integer the procedure returns is handed straight back.
			intResult = objDBAccess.RunSPReturnInteger("spUploadedFilesSelect" , new SqlParameter("@File_Id",strFileId), new SqlParameter("@CallType","3")  );
			return intResult;			
		}

		public void Insert_Payment_Header(string strDateFrom, string strDateTo , string strMinAmt , string strMaxAmt , string strCurrency , string strPayId , string strMatchPayType , string strMacthPayStatus, string strMatchPayBatch)
		{
			// Inserts one header row through a literal SQL string. Every value, including amounts
			// and dates, is escaped and sent as a quoted string, so SQL Server converts it to the
			// column type. An unparsable date or amount therefore fails on the server rather than
			// here.
			objDBAccess.RunSQL("INSERT INTO TBL_PAYMENT_HEADER(DATEFROM,DATETO,MINIMUNAMOUNT,MAXIMUMAMOUNT,CURRENCY,PAYMENT_ID,MATCHING_PAYMENT_TYPE,MATCHING_PAYMANT_STATUS,MATCHING_PAYMENT_BATCH) VALUES ('" + EscapeSql(strDateFrom) + "','" + EscapeSql(strDateTo) + "','" + EscapeSql(strMinAmt) +"','" + EscapeSql(strMaxAmt) + "','" + EscapeSql(strCurrency) + "','" + EscapeSql(strPayId) + "','" + EscapeSql(strMatchPayType) + "','" + EscapeSql(strMacthPayStatus) + "','" + EscapeSql(strMatchPayBatch) +"')");
		}

		public void Insert_Payment_Record(string strPaymentId , string strTransDate , string strValueDate , string strPayerAccName , string strPayerCurrency , string strPayerAmt , string strPayeeAccName , string strPayeeCurrency , string strPayeeAmt , string strPaymentMethod , string strPaymentStatus , string strPaymentInputMethod , string strBatchNumber)
		{
			// Note that strPaymentInputMethod is written into the PAYMENT_STATUS_METHOD column.
			// All thirteen values are quoted strings, and a null argument becomes '' because C#
			// concatenation treats null as empty.
			objDBAccess.RunSQL("INSERT INTO TBL_PAYMENT_RECORD(PAYMENT_ID,TRANSACTION_DATE,VALUE_DATE,PAYER_ACC_NAME,PAYER_CURRENCY,PAYER_AMOUNT,PAYEE_ACCOUNT_NAME,PAYEE_CURRENCY,PAYEE_AMOUNT,PAYMENT_METHOD,PAYMENT_STATUS,PAYMENT_STATUS_METHOD,BATCH_NUMBER) VALUES ('" + EscapeSql(strPaymentId) + "','" + EscapeSql(strTransDate) + "','" + EscapeSql(strValueDate) + "','" + EscapeSql(strPayerAccName) + "','" + EscapeSql(strPayerCurrency) + "','" + EscapeSql(strPayerAmt) + "','" + EscapeSql(strPayeeAccName) + "','" + EscapeSql(strPayeeCurrency) + "','" + EscapeSql(strPayeeAmt) + "','" + EscapeSql(strPaymentMethod) + "','" + EscapeSql(strPaymentStatus) + "','" + EscapeSql(strPaymentInputMethod) +"','" + EscapeSql(strBatchNumber) + "')");
		}

		/// <summary>
		/// Saves one transaction line in one of two ways, chosen by strCallType. With "1", a
		/// literal insert runs and the result is always 1 regardless of how many rows were
		/// affected. With "2", a stored procedure runs and its integer is returned. With any other
		/// value, nothing runs and the result is 0.
		/// </summary>
		public int Insert_Transaction_Detail(string strMaterId ,string strFileId , string strAccShortName , string strAccNumber , string strPostInDate , string strValueDate , string strTransType , string strBankRefNo , string strDebitAmt , string strCreditAmt , string strDescription , string strTransCurrency , string strNarrative , string strDetails1 , string strDetails2 , string strDetails3 , string strDetails4 , string strDetails5 , string strHeld1 , string strHeld2 , string strPaid1 , string strPaid2,string strUser, string strCallType) 
		{
			int intResult = 0;
			// The comparison is an exact string match, so " 1" or 1 converted elsewhere with
			// padding would fall through to the 0 result.
			if( strCallType == "1")
			{
				// This branch ignores strMaterId, strFileId and strUser. Those three values are
				// only sent on the procedure path.
				objDBAccess.RunSQL("INSERT INTO TBL_TRANSACTION_DETAIL(ACCOUNT_SHORT_NAME,ACCOUNT_NUMBER,POSTING_DATE,VALUE_DATE,TRANSACTION_TYPE,BANK_REFERENCE_NUMBER,DEBIT_AMOUNT,CREDIT_AMOUNT,DESCRIPTION,TRANSACTION_CURRENCY,NARRATIVE,DETAILS_S1,DETAILS_S2,DETAILS_S3,DETAILS_S4,DETAILS_S5,HELD_AT_1,HELD_AT_2,PAID_VIA_1,PAID_VIA_2) VALUES ('" + EscapeSql(strAccShortName) +  "','" + EscapeSql(strAccNumber) +  "','" + EscapeSql(strPostInDate) +  "','" + EscapeSql(strValueDate) +  "','" + EscapeSql(strTransType) +  "','" + EscapeSql(strBankRefNo) +  "','" + EscapeSql(strDebitAmt) +  "','" + EscapeSql(strCreditAmt) +  "','" + EscapeSql(strDescription) +  "','" + EscapeSql(strTransCurrency) +  "','" + EscapeSql(strNarrative) +  "','" + EscapeSql(strDetails1) +  "','" + EscapeSql(strDetails2) +  "','" + EscapeSql(strDetails3) +  "','" + EscapeSql(strDetails4) +  "','" + EscapeSql(strDetails5) +  "','" + EscapeSql(strHeld1) +  "','" + EscapeSql(strHeld2) +  "','" + EscapeSql(strPaid1) +  "','" + EscapeSql(strPaid2) +  "')");
				// Set without inspecting the outcome, because the helper's RunSQL returns nothing
				// here. A failure surfaces only as an exception.
				intResult = 1;
			}
			else if( strCallType == "2")
			{
				// Unlike the literal path, this passes the master id, file id and user as well,
				// and returns the procedure's own integer.
				intResult = objDBAccess.RunSPReturnInteger("spTransDetailsInsert", new SqlParameter("@MasterId",strMaterId) , new SqlParameter("@File_Id",strFileId),new SqlParameter("@Acc_Short_Name" ,strAccShortName ),new SqlParameter("@Acc_Num" ,strAccNumber ),new SqlParameter("@Posting_Date" ,strPostInDate ),new SqlParameter("@Value_Date" ,strValueDate ),new SqlParameter("@Tran_Type" ,strTransType ),new SqlParameter("@Bank_Ref_Num" ,strBankRefNo ),new SqlParameter("@Dr_Amt" ,strDebitAmt ),new SqlParameter("@Cr_Amt" ,strCreditAmt ),new SqlParameter("@Description" ,strDescription ),new SqlParameter("@Tran_Curr" ,strTransCurrency ),new SqlParameter("@Narrative" ,strNarrative ),new SqlParameter("@Details1" ,strDetails1 ),new SqlParameter("@Details2" ,strDetails2 ),new SqlParameter("@Details3" ,strDetails3 ),new SqlParameter("@Details4" ,strDetails4 ),new SqlParameter("@Details5" ,strDetails5 ),new SqlParameter("@Held_At1" ,strHeld1 ),new SqlParameter("@Held_At2" ,strHeld2 ),new SqlParameter("@Paid_Via1" ,strPaid1 ),new SqlParameter("@Paid_Via2" ,strPaid2 ),new SqlParameter("@User" ,strUser ) );
			}
			return intResult;
		}

		//+++++++++++++++++++ it Insert in Account_Deatil table++++++++
		public void Insert_Account_Detail(string strAccName , string strAccShortName , string strSortCode , string strAccType,string strAccNumber)
		{
			// Upserts an account row keyed by account number. It first counts the rows with that
			// number, and then either updates them all or inserts a new row.
			int RecordCount	= objDBAccess.RunSQLReturnRecordCount("SELECT COUNT(0) FROM TBL_ACCOUNT_DETAIL WHERE Account_Number='"+EscapeSql(strAccNumber)+"'");
			// If more than one row shares the account number, the UPDATE rewrites every one of
			// them, because the WHERE clause matches on the number alone.
			if(RecordCount > 0)
				objDBAccess.RunSQL("UPDATE TBL_ACCOUNT_DETAIL SET  Account_Name='"+EscapeSql(strAccName)+"',Account_Short_Name='"+EscapeSql(strAccShortName)+"',Sort_Code='"+EscapeSql(strSortCode)+"',Account_Type='"+EscapeSql(strAccType)+"' WHERE Account_Number='"+EscapeSql(strAccNumber)+"'");
			else		
				objDBAccess.RunSQL("INSERT INTO TBL_ACCOUNT_DETAIL(Account_Name,Account_Short_Name,Sort_Code,Account_Number,Account_Type)VALUES ('" + EscapeSql(strAccName) +  "','" + EscapeSql(strAccShortName) +  "','" + EscapeSql(strSortCode) +  "','" + EscapeSql(strAccNumber) +  "','" + EscapeSql(strAccType) +"')");
		}


		//++++++++++++++++++++++++++++++++it Insert in Statement_Deatil table+++++++++++++++++++++++++++++++++++++++++++
		public void Insert_Statement_Detail(string strAccName , string strAccShortName , string strBalCurrency , string strAccNumber , string strSortCode , string strRepCurrency , string strAccType ,string strPostingDate,string strValueDate,string strBankRefNo,string strDescription,string strDebitAmt,string strCreditAmt,string strBalance,string strIBAN, string strBIC, string strPaymentType, string strStatus,string matchType)
		{
			// Appends one statement row with nineteen quoted values. The column order here matches
			// the insert command used by temp_save, which saves many rows of the same table in one
			// batch.
			objDBAccess.RunSQL("INSERT INTO TBL_STATEMENT_DETAIL(Account_Name,Account_Short_Name,Balance_Currency,Account_Number,Sort_Code,Reporting_Currency,Account_Type,Posting_Date,Value_Date,Bank_Ref_Num,Description,Dr_Amt,Cr_Amt,Balance,IBAN,BIC, TransactionType, Status, TYPE_MATCH) VALUES ('" + EscapeSql(strAccName) + "','" + EscapeSql(strAccShortName) + "','" + EscapeSql(strBalCurrency) + "','" + EscapeSql(strAccNumber) + "','" + EscapeSql(strSortCode) + "','" + EscapeSql(strRepCurrency) + "','" + EscapeSql(strAccType) + "','" + EscapeSql(strPostingDate) + "','" + EscapeSql(strValueDate) + "','" + EscapeSql(strBankRefNo) + "','" + EscapeSql(strDescription) + "','" + EscapeSql(strDebitAmt) + "','" + EscapeSql(strCreditAmt) + "','" + EscapeSql(strBalance) + "','" + EscapeSql(strIBAN) + "','" + EscapeSql(strBIC) + "','"+ EscapeSql(strPaymentType) + "','" + EscapeSql(strStatus) + "','"+ EscapeSql(matchType) + "')");
		}

		
		public void Insert_Balance_Detail(string strBalanceDate,string strAccShortName ,string strAccNumber ,string strAccType,string strCurrency,string strAccFullName ,string strLNUnclearBal , string strLNAvailBal ,string strTodayUnclearBal,string strTodayAvailBal,string strCreditorInterest ,string strDebtorInterest ,string strMaturityDate,string strFixtureAmt)
		{
			// Inserts one balance snapshot row. Nothing checks for an existing row with the same
			// account and date, so repeated calls add duplicate snapshots.
			objDBAccess.RunSQL("INSERT INTO TBL_BALANCE_DETAIL(BALANCE_DATE,ACCOUNT_SHORT_NAME,ACCOUNT_NUMBER,ACCOUNT_TYPE,CURRENCY,ACCOUNT_FULL_NAME,LAST_NIGHT_UNCLEARED_BALANCE,LAST_NIGHT_AVAILABLE_BALANCE1,TODAY_UNCLEARED_BALANCE,TODAY_AVAILABALE_BALANCE,CREADITOR_INTEREST,DEBTOR_INTEREST,MATURITY_DATE,FIXTURE_AMOUNT) VALUES ('" + EscapeSql(strBalanceDate) + "','" + EscapeSql(strAccShortName) + "','" + EscapeSql(strAccNumber) + "','" + EscapeSql(strAccType) + "','" + EscapeSql(strCurrency) + "','" + EscapeSql(strAccFullName) + "','" + EscapeSql(strLNUnclearBal) + "','" + EscapeSql(strLNAvailBal) + "','" + EscapeSql(strTodayUnclearBal) + "','" + EscapeSql(strTodayAvailBal) + "','" + EscapeSql(strCreditorInterest) + "','" + EscapeSql(strDebtorInterest) + "','" + EscapeSql(strMaturityDate) + "','" + EscapeSql(strFixtureAmt) + "')");
		}

		public SqlDataReader Check_Acc_Num_In_CompanyBank(string Acc_Num)
		{
			// Returns the reader without reading or closing it. The caller owns the reader and
			// must close it, or the underlying connection stays in use.
			SqlDataReader objSQLDataReader = objDBAccess.RunSPReturnDR("spCheck_Acc_Num_In_Com_Bank" , new SqlParameter("@Acc_Num",Acc_Num) );
			return objSQLDataReader;
		}

		public DataSet GetPaymentList(string strCompanyId, string strCallType)
		{
			// Fetches the payment list for one company, with the call type choosing the
			// procedure's branch.
			DataSet dsPaymentList = objDBAccess.RunSPReturnDataSet("spPaymentList" , new SqlParameter("@cmpid",strCompanyId), new SqlParameter("@CallType",strCallType));
			return dsPaymentList;
		}		

		public void Update_Receipt_Status(string strIds, string strCallType)
		{
			// Any call type other than "1" makes this method a no-op.
			if(strCallType == "1")
			{
				// Expects ids each followed by '#'. For example, "12#34#" splits into
				// {"12","34",""}.
				string[]arrReceiptIds	= strIds.Split('#');
				int i;
				
				// Stops one short of the array length, so for "12#34#" it sends 12 and 34 and
				// skips the trailing empty piece. Each id is a separate procedure call, and the
				// returned integers are discarded.
				for(i = 0; i < arrReceiptIds.Length-1; i++)
				{
					objDBAccess.RunSPReturnInteger("spReceiptsForInvoice" , new SqlParameter("@AMT_ID_PK",arrReceiptIds[i]), new SqlParameter("@CallType",strCallType) );
				}
			}
		}

		public DataSet Select_Receipt_Detail(string strcontsearch, string strInvNo, string strGrossINVAmnt, string strCompanyId, string strCallType, string strSelectedRec, string strIsEdit, string strFrmDate, string strToDate)
		{
			// Searches receipts for invoice matching using contractor, invoice number, gross
			// amount, date range and the selected receipt. strIsEdit is passed through so the
			// procedure can treat an edit differently from a new selection.
			DataSet dsReceiptDetails = objDBAccess.RunSPReturnDataSet("spReceiptsForInvoice" , new SqlParameter("@COMPANY_ID",strCompanyId), new SqlParameter("@ContractorSearch",strcontsearch), new SqlParameter("@InvNo",strInvNo), new SqlParameter("@GrossINVAmnt",strGrossINVAmnt), new SqlParameter("@CallType",strCallType), new SqlParameter("@RECEIPT_ID",strSelectedRec), new SqlParameter("@IsEdit",strIsEdit), new SqlParameter("@FromDate",strFrmDate), new SqlParameter("@ToDate",strToDate));
			return dsReceiptDetails;
		}

		public DataSet Select_Payment_Detail(string txtName , string txtNo , string txtVDate ,string txtAmount, string strCompanyId , string strCallType)
		{
			// Runs the manual-match search for payments by name, number, value date and amount
			// within one company.
			DataSet dsReceiptDetails = objDBAccess.RunSPReturnDataSet("teltatix_sp_PaymentManualMatch" , new SqlParameter("@txtName",txtName), new SqlParameter("@txtNo",txtNo), new SqlParameter("@txtVDate",txtVDate), new SqlParameter("@txtAmount",txtAmount), new SqlParameter("@CmpId",strCompanyId), new SqlParameter("@CallType",strCallType));
			return dsReceiptDetails;
		}

		public DataSet Select_Payment_Detail(string txtName , string txtNo , string txtVDate ,string txtAmount, string strCompanyId,string BankID, string MatchType,string strCallType)
		{
			// This overload adds bank id and match type to the same search. Callers choose it when
			// they need to filter by bank.
			DataSet dsReceiptDetails = objDBAccess.RunSPReturnDataSet("teltatix_sp_PaymentManualMatch" , new SqlParameter("@txtName",txtName), new SqlParameter("@txtNo",txtNo), new SqlParameter("@txtVDate",txtVDate), new SqlParameter("@txtAmount",txtAmount), new SqlParameter("@BANK_ID ",BankID),new SqlParameter("@TYPE_MATCH",MatchType),new SqlParameter("@CmpId",strCompanyId),new SqlParameter("@CallType",strCallType));
			return dsReceiptDetails;
		}

		public int savePayment( int detail_Id, int line_Id, string strCompanyId, string strFinYearId)
		{
			int intMissedId = 0;
			// Records a manual match between a statement amount and a line, with the call type
			// fixed at the integer 3. The procedure's integer is returned as is.
			intMissedId = objDBAccess.RunSPReturnInteger("teltatix_sp_PaymentManualMatch", new SqlParameter("@AMT_ID_PK",detail_Id), new SqlParameter("@LINE_ID",line_Id), new SqlParameter("@CallType",3), new SqlParameter("@CmpId",strCompanyId), new SqlParameter("@FinYearId",strFinYearId));
			return intMissedId;
		}

		public DataTable Select_Alphabets()
		{
			DataTable dt;
			string strSql	= " SELECT ALPHABET FROM ALPHABETS";
			// Reads every row of ALPHABETS with no filter or ordering, so rows come back in
			// whatever order the server chooses.
			dt				= objDBAccess.RunSQLReturnDataTable(strSql);
			return dt;
		}

		/// <summary>
		/// Removes a receipt through the receipt procedure and returns the first column of the
		/// first row it produces, or 0 when it produces no row.
		/// </summary>
		public int Delete_Recipt(string strAmntID, string strCallType)
		{
			int intMissedId = 0;
			SqlDataReader objSQLDataReader = objDBAccess.RunSPReturnDR("spReceiptsForInvoice" , new SqlParameter("@AMT_ID_PK",strAmntID), new SqlParameter("@CallType",strCallType) );
			if( objSQLDataReader.Read() )
			{
				// GetInt32 requires that column to be an int. A bigint or decimal result would
				// throw InvalidCastException, unlike the Convert.ToInt32 used in SaveFile.
				intMissedId = objSQLDataReader.GetInt32(0);
			}
			objSQLDataReader.Close();
			return intMissedId;
		}

		public DataTable GetReceiptId_InvoiceId(string strCompanyId, string strCallType)
		{
			DataTable dt = new DataTable();
			// Returns the receipt-to-invoice id pairs for a company. The empty table created first
			// is replaced by the helper's result.
			dt = objDBAccess.RunSPReturnDataTable("spGetReceiptIdInvoiceId" , new SqlParameter("@COMPANY_ID",strCompanyId), new SqlParameter("@CallType",strCallType));
			return dt;
		}
		
		/// <summary>
		/// Allocates receipts to invoices from two delimited id strings and returns the procedure's
		/// integer as a string. strPenny is passed as a penny-adjustment value.
		/// </summary>
		public string Payment_Allocation_Insert(string strInvoiceString, string strReceiptString , string strCallType , string strSelectionType, string strIdEdit, string strCompanyId, string strFinYearId, string strCreationUser, string strPenny)
		{
			string strFlag = "0";
			// The initial "0" is always overwritten, so the method returns "0" only if the
			// procedure itself returns 0.
			strFlag = objDBAccess.RunSPReturnInteger("spPaymentAllocationInsert" , new SqlParameter("@INVOICE_STRING",strInvoiceString), new SqlParameter("@RECEIPT_STRING",strReceiptString), new SqlParameter("@CallType",strCallType), new SqlParameter("@IsEdit",strIdEdit), new SqlParameter("@SelectionType",strSelectionType), new SqlParameter("@CompanyId",strCompanyId), new SqlParameter("@FinYearId",strFinYearId), new SqlParameter("@CreationUser",strCreationUser), new SqlParameter("@PennyAdjustment",strPenny)).ToString();
			return strFlag;
		}

		// for Payment Authorize 
		public DataTable GetInvoice_for_AdvancePayment(string strContractorId , string companyid)
		{
			DataTable dt = new DataTable();
			// Fixes the call type at "2" and the invoice id at "0", so only the contractor search
			// and the company filter vary between calls.
			dt = objDBAccess.RunSPReturnDataTable("teltatix_spInvoiceDetail_Authorization", new SqlParameter("@Call_Type","2"), new SqlParameter("@INVOICE_ID","0"), new SqlParameter("@ContractorSearch",strContractorId), new SqlParameter("@COMPANY_ID",companyid));
			return dt;
		}

		public DataSet GetRejected_Payment(string strCallType,string viewType,string strInvoice,int contID,string strSubcont,string amount,string startDate,string endDate,string strCompanyId, int StartRecord, int EndRecord)
		{
			DataSet ds = new DataSet();
			// Supports paging: StartRecord and EndRecord bound the slice the procedure returns.
			// contID is sent as @CONTRACTOR_ID next to the subcontractor search string.
			ds = objDBAccess.RunSPReturnDataSet("teltatix_spInvoiceDetail_AdvancePayment", new SqlParameter("@CallType",strCallType), new SqlParameter("@ViewType",viewType), new SqlParameter("@InvNo",strInvoice),new SqlParameter("@SubContractor",strSubcont), new SqlParameter("@ADVANCE_AMOUNT",amount), new SqlParameter("@StartDate",startDate), new SqlParameter("@EndDate",endDate), new SqlParameter("@COMPANY_ID",strCompanyId), new SqlParameter("@START_RECORD",StartRecord), new SqlParameter("@END_RECORD",EndRecord),new SqlParameter("@CONTRACTOR_ID",contID));
			return ds;
		}

		public DataSet GetInvoiceDetail_SubContractorWise(string strCallType, string strInvoiceId)
		{
			// Fetches invoice detail per subcontractor from the advance-payment procedure, with
			// the call type choosing the branch.
			DataSet dsInvoiceDetail = objDBAccess.RunSPReturnDataSet("teltatix_spInvoiceDetail_AdvancePayment" , new SqlParameter("@CallType",strCallType), new SqlParameter("@INVOICE_ID",strInvoiceId) );
			return dsInvoiceDetail;
		}

		public DataTable GetInvoiceDetailId(string strInvoiceId)
		{
			DataTable dt = new DataTable();
			// Lists the detail ids for one invoice. The id is compared as a quoted string, so a
			// numeric INVOICE_ID column relies on server-side conversion.
			dt = objDBAccess.RunSQLReturnDataTable ("SELECT INVOICE_DETAIL.INVOICE_DETAIL_ID	FROM INVOICE_DETAIL WHERE INVOICE_DETAIL.INVOICE_ID = '" + EscapeSql(strInvoiceId) +"'");
			return dt;
		}

		public int Insert_AdvancePayment(string strCallType, string strInvoiceId,string strStatus, decimal dAdvanceAmt, string strUser, string strInvoiceDetail, string strApprovalSource, string strApprovalUser, string strNarration)
		{
			int intMissedId = 0;
			// Saves one invoice-level advance. Among these calls, only dAdvanceAmt is typed
			// decimal, so it reaches the procedure without string conversion. strInvoiceDetail
			// travels as @TEMP_STRINVOICE_DETAIL.
			intMissedId = objDBAccess.RunSPReturnInteger("teltatix_spInvoiceDetail_AdvancePayment",new SqlParameter("@CallType",strCallType),new SqlParameter("@INVOICE_ID ",strInvoiceId),new SqlParameter("@STATUS" ,strStatus ),new SqlParameter("@ADVANCE_AMOUNT" ,dAdvanceAmt ),new SqlParameter("@CREATION_USER" , strUser),new SqlParameter("@APPROVAL_SOURCE" ,strApprovalSource),new SqlParameter("@APPROVAL_USER" ,strApprovalUser ),new SqlParameter("@NARRATION" , strNarration),new SqlParameter("@TEMP_STRINVOICE_DETAIL", strInvoiceDetail));
			return intMissedId;
		}

		public int Insert_AdvancePaymentSubContractor(string strCallType, string strSubContractorId,string strSubContractorCode, string strApprovalSource, string strApprovaluser, string strNarration, string strBankAmount, string strUser,string strCompany_Id)
		{
			int intMissedId = 0;
			// Saves a subcontractor advance through the same procedure. The amount here is a
			// string, unlike the decimal used by Insert_AdvancePayment.
			intMissedId = objDBAccess.RunSPReturnInteger("teltatix_spInvoiceDetail_AdvancePayment",new SqlParameter("@CallType",strCallType),new SqlParameter("@SUB_CONTRACTOR_ID ",strSubContractorId),new SqlParameter("@SUB_CONTRACTOR_CODE" ,strSubContractorCode ),new SqlParameter("@APPROVAL_SOURCE" ,strApprovalSource ),new SqlParameter("@APPROVAL_USER" ,strApprovaluser ),new SqlParameter("@NARRATION" , strNarration),new SqlParameter("@ADVANCE_AMOUNT" , strBankAmount),new SqlParameter("@CREATION_USER" , strUser),new SqlParameter("@COMPANY_ID" , strCompany_Id));
			return intMissedId; 
		}

		public DataTable Get_AuthorizeDetails(string strCallType,int strCompanyId)
		{
			DataTable dt = new DataTable();
			// Takes the company id as an int, whereas the sibling methods pass it as a string.
			dt = objDBAccess.RunSPReturnDataTable("teltatix_spInvoiceDetail_AdvancePayment" , new SqlParameter("@CallType",strCallType) , new SqlParameter("@COMPANY_ID",strCompanyId));
			return dt;
		}

		public DataTable Get_Sub_AuthorizeDetails(string strCallType, string inv_id, string viewType, string strCompanyId)
		{
			DataTable dt = new DataTable();
			// Returns the authorisation lines for one invoice, narrowed by viewType.
			dt = objDBAccess.RunSPReturnDataTable("teltatix_spInvoiceDetail_AdvancePayment" , new SqlParameter("@CallType",strCallType) , new SqlParameter("@INVOICE_ID",inv_id), new SqlParameter("@ViewType",viewType), new SqlParameter("@COMPANY_ID",strCompanyId) ); 
			return dt;
		}

		/// <summary>
		/// Picks one of two id lists by an exact, case-sensitive match on strOption. "Inv" reads
		/// invoice authorisation details, and any other value, including null, reads subcontractor
		/// advances.
		/// </summary>
		public DataTable GetInvoiceAuthorizeDetailId(string strOption)
		{
			DataTable dt = new DataTable();
			// Both queries alias the id column as ID, so callers can read the same column name
			// whichever branch ran.
			if (strOption == "Inv")
			{
				dt = objDBAccess.RunSQLReturnDataTable ("SELECT INVOICE_AUTHORIZED_DETAIL.INVOICE_AUTHORIZATION_DETAIL_ID ID	FROM INVOICE_AUTHORIZED_DETAIL WHERE INVOICE_AUTHORIZED_DETAIL.IS_ADVANCE_AUTHORIZED <> '1' AND INVOICE_AUTHORIZED_DETAIL.IS_ADVANCE_AUTHORIZED <> '3' ");
			}
			else
			{
				// Both branches keep only rows whose flag is neither '1' nor '3'. A NULL flag
				// fails both comparisons, so such rows are also left out.
				dt = objDBAccess.RunSQLReturnDataTable("SELECT SUB_CONTRACTOR_ADVANCE_ID ID	FROM SUB_CONTRACTOR_ADVANCE WHERE SUB_CONTRACTOR_ADVANCE.IS_AUTHORIZED <> '1' AND SUB_CONTRACTOR_ADVANCE.IS_AUTHORIZED <> '3' ");
			}
			return dt;
		}

		public int Insert_AuthorizeDetails(string strCallType, string strInvoice_Detail, string strComapnyId, string strFinYearId)
		{
			int intMissedId = 0;
			// Authorises the advance details named in strInvoice_Detail for one company and
			// financial year.
			intMissedId = objDBAccess.RunSPReturnInteger("teltatix_spInvoiceDetail_AdvancePayment",new SqlParameter("@CallType" , strCallType),new SqlParameter("@TEMP_STRINVOICE_DETAIL" , strInvoice_Detail),new SqlParameter("@COMPANY_ID" , strComapnyId), new SqlParameter("@FinYearId",strFinYearId));
			return intMissedId;
		}
		
		public DataSet GetPaymentLine_SubContractor(string strCallType, string strMasterId , string strPaging , string strInvoiceNo, string strIsEnabled)
		{
			// Pages payment lines for one contractor or subcontractor id. strPaging is passed
			// through as the page selector.
			DataSet dsData = objDBAccess.RunSPReturnDataSet("teltatix_spPaymentLine" , new SqlParameter("@CallType",strCallType),new SqlParameter("@Contractor_SubContractor_Id" , strMasterId),new SqlParameter("@strPaging" , strPaging),new SqlParameter("@InvoiceNo" , strInvoiceNo),new SqlParameter("@IsEnabled" , strIsEnabled));
			return dsData;
		}

		public DataSet GetDeduction_Detail(string strCallType, string strAuthorization_Detail_Id)
		{
			// Reads deductions for one authorisation detail from the same payment-line procedure,
			// using a different call type.
			DataSet dsDeductDetail = objDBAccess.RunSPReturnDataSet("teltatix_spPaymentLine" , new SqlParameter("@CallType",strCallType),new SqlParameter("@INVOICE_AUTHORIZATION_DETAIL_ID" , strAuthorization_Detail_Id));
			return dsDeductDetail;
		}
		
		//+++++++++++++++++++ For Split Table +++++++++++++++++++++++++++++++
		public DataTable GetSplit_Payment_Detail(string strCallType , string strSubContractorId , string strPaymentAmount,int type,int ischequepayment)
		{
			DataTable dt = new DataTable();
			// type and ischequepayment are sent as ints, so the split procedure receives typed
			// flags rather than strings.
			dt = objDBAccess.RunSPReturnDataTable("teltatix_spPaymentSplitDetails" , new SqlParameter("@CallType",strCallType), new SqlParameter("@PAGE_SUB_CONTRACTOR_ID",strSubContractorId), new SqlParameter("@PAYMENT_AMOUNT",strPaymentAmount),new SqlParameter("@PaymentType",type),new SqlParameter("@IsChequePayment",ischequepayment));
			return dt;
		}

		/// <summary>
		/// Returns every row and column of the named table.
		/// </summary>
		public DataTable Get_Table_For_Create_PaymentLine(string strTableName)
		{
			DataTable dt = new DataTable();
			// Because the name is bracket-quoted, "TEMP_PAYMENT_LINE_DATA" and
			// "[TEMP_PAYMENT_LINE_DATA]" read the same table.
			dt = objDBAccess.RunSQLReturnDataTable("SELECT * FROM " + QuoteIdentifier(strTableName)); 
			return dt;
		}

		/// <summary>
		/// Stages payment lines for one user session and then asks the payment-line procedure to
		/// turn them into lines. It clears the session's earlier staging rows, batch-inserts
		/// dtableTempPaymentLineData, batch-inserts the deduction rows, and then runs call type 4.
		/// If there are no payment-line rows, nothing runs and the result is 0.
		/// </summary>
		public int Create_Payment_Line(DataTable dtableTempPaymentLineData, DataTable dtablePaymentDeductionDetail, string strSessionId, string strCompanyId, string strUserId)
		{
			// Opens a separate connection rather than using objDBAccess, because SqlDataAdapter
			// needs a SqlConnection for its commands.
			SqlConnection	conn		= new SqlConnection(ConfigurationSettings.AppSettings["Connection_String"]);
			conn.Open();
			SqlCommand		objCmd;
			SqlDataAdapter	objada		= new SqlDataAdapter();
			int				returnFlag	= 0;

			// Guards the whole sequence: an empty payment-line table means the earlier staging
			// rows are also left untouched.
			if(dtableTempPaymentLineData.Rows.Count > 0)
			{
				// Deleting by user and session first means that re-running the method for the same
				// session replaces its staged lines instead of adding to them.
				objCmd = new SqlCommand("DELETE FROM TEMP_PAYMENT_LINE_DATA WHERE CREATION_USER = @CREATION_USER AND SESSION_ID = @SESSION_ID", conn);
				// Null ids become empty strings so the parameters are always set. A null session
				// therefore deletes rows whose SESSION_ID is ''.
				objCmd.Parameters.AddWithValue("@CREATION_USER", strUserId ?? string.Empty);
				objCmd.Parameters.AddWithValue("@SESSION_ID", strSessionId ?? string.Empty);
				objCmd.ExecuteNonQuery();

				// The adapter is given only an InsertCommand, so Update sends rows in the Added
				// state. Unchanged rows are skipped, so the rows must not have had AcceptChanges
				// called on them first.
				objCmd = new SqlCommand("INSERT INTO TEMP_PAYMENT_LINE_DATA (SESSION_ID, MASTER_ID, PAYMENT_LINES_TOTAL_AMOUNT, REFERENCE_ID, TO_BANK_NAME, TO_ACC_NUMBER, TO_ACC_NAME, SORT_CODE, SWIFT_CODE, PAYMENT_TYPES_ID,AMOUNT_TO_PAY, BANK_CHARGES, NET_AMOUNT_TO_PAY, CREATION_USER, DEDUCTION, PENALTY, RECORD_TYPE, REFERENCE_TYPE, ADVANCE_SETELED) VALUES(@SESSION_ID, @MASTER_ID, @PAYMENT_LINES_TOTAL_AMOUNT, @REFERENCE_ID, @TO_BANK_NAME, @TO_ACC_NUMBER, @TO_ACC_NAME, @SORT_CODE, @SWIFT_CODE, @PAYMENT_TYPES_ID,@AMOUNT_TO_PAY, @BANK_CHARGES, @NET_AMOUNT_TO_PAY, @CREATION_USER, @DEDUCTION, @PENALTY, @RECORD_TYPE, @REFERENCE_TYPE, @ADVANCE_SETELED)",conn);
				objada.InsertCommand = objCmd;
				// Each Add binds a parameter to a source column of the same name. For every row,
				// the adapter copies that row's column value into the parameter before it executes
				// the insert.
				objada.InsertCommand.Parameters.Add("@SESSION_ID",SqlDbType.VarChar,50,"SESSION_ID");
				objada.InsertCommand.Parameters.Add("@MASTER_ID",SqlDbType.Int,4,"MASTER_ID");
				objada.InsertCommand.Parameters.Add("@PAYMENT_LINES_TOTAL_AMOUNT",SqlDbType.Decimal,9,"PAYMENT_LINES_TOTAL_AMOUNT");
				objada.InsertCommand.Parameters.Add("@REFERENCE_ID",SqlDbType.Int,4,"REFERENCE_ID");
				objada.InsertCommand.Parameters.Add("@TO_BANK_NAME",SqlDbType.VarChar,100,"TO_BANK_NAME");
				objada.InsertCommand.Parameters.Add("@TO_ACC_NUMBER",SqlDbType.VarChar,50,"TO_ACC_NUMBER");
				objada.InsertCommand.Parameters.Add("@TO_ACC_NAME",SqlDbType.VarChar,100,"TO_ACC_NAME");
				objada.InsertCommand.Parameters.Add("@SORT_CODE",SqlDbType.VarChar,50,"SORT_CODE");
				objada.InsertCommand.Parameters.Add("@SWIFT_CODE",SqlDbType.VarChar,50,"SWIFT_CODE");
				objada.InsertCommand.Parameters.Add("@PAYMENT_TYPES_ID",SqlDbType.Int,4,"PAYMENT_TYPES_ID");
				objada.InsertCommand.Parameters.Add("@AMOUNT_TO_PAY",SqlDbType.Decimal,9,"AMOUNT_TO_PAY");
				objada.InsertCommand.Parameters.Add("@BANK_CHARGES",SqlDbType.Decimal,9,"BANK_CHARGES");
				objada.InsertCommand.Parameters.Add("@NET_AMOUNT_TO_PAY",SqlDbType.Decimal,9,"NET_AMOUNT_TO_PAY");
				objada.InsertCommand.Parameters.Add("@CREATION_USER",SqlDbType.Int,4,"CREATION_USER");
				objada.InsertCommand.Parameters.Add("@DEDUCTION",SqlDbType.Decimal,9,"DEDUCTION");
				objada.InsertCommand.Parameters.Add("@PENALTY",SqlDbType.Decimal,9,"PENALTY");
				objada.InsertCommand.Parameters.Add("@RECORD_TYPE",SqlDbType.Int,4,"RECORD_TYPE");
				objada.InsertCommand.Parameters.Add("@REFERENCE_TYPE",SqlDbType.Int,4,"REFERENCE_TYPE");
				objada.InsertCommand.Parameters.Add("@ADVANCE_SETELED",SqlDbType.Decimal,9,"ADVANCE_SETELED");

				// Update returns the number of rows written. For example, three Added rows give 3,
				// which then gates the deduction insert and the procedure call.
				returnFlag = objada.Update(dtableTempPaymentLineData);
				objada.AcceptChangesDuringUpdate = true;
				
				// If no rows were written, the deduction rows and the final procedure call are
				// both skipped, and the method returns 0.
				if(returnFlag > 0)
				{
					if(dtablePaymentDeductionDetail.Rows.Count > 0)
					{
						if(returnFlag > 0)
						{
							// Reuses the same adapter with a new insert command, so the second
							// Update writes the deduction table through this statement.
							objCmd = new SqlCommand("INSERT INTO TEMP_SUB_CONTRACTOR_PAYMENT_LINE_DEDUCTION (INVOICE_AUTHORIZATION_DETAIL_ID, DEDUCTIONS_ID, DEDUCTION_AMOUNT, SUBCONTRACTOR_ID, CREATION_DATE, CREATION_USER, PAYABLE_AMOUNT, SESSION_ID) VALUES(@INVOICE_AUTHORIZATION_DETAIL_ID, @DEDUCTIONS_ID, @DEDUCTION_AMOUNT, @SUBCONTRACTOR_ID, @CREATION_DATE, @CREATION_USER, @PAYABLE_AMOUNT, @SESSION_ID)",conn);
							// This parameter has a value but no source column, so every deduction
							// row gets the same session id. That session id links the deduction
							// rows to the staged lines.
							SqlParameter objSessionId=new SqlParameter("@SESSION_ID",strSessionId);
							objSessionId.SqlDbType= SqlDbType.VarChar;

							objada.InsertCommand = objCmd;
							objada.InsertCommand.Parameters.Add("@INVOICE_AUTHORIZATION_DETAIL_ID",SqlDbType.Int,4,"INVOICE_AUTHORIZATION_DETAIL_ID");
							objada.InsertCommand.Parameters.Add("@DEDUCTIONS_ID",SqlDbType.Int,4,"DEDUCTIONS_ID");
							objada.InsertCommand.Parameters.Add("@DEDUCTION_AMOUNT",SqlDbType.Decimal,9,"DEDUCTION_AMOUNT");
							objada.InsertCommand.Parameters.Add("@SUBCONTRACTOR_ID",SqlDbType.Int,4,"SUBCONTRACTOR_ID");
							objada.InsertCommand.Parameters.Add("@CREATION_DATE",SqlDbType.DateTime,8,"CREATION_DATE");
							objada.InsertCommand.Parameters.Add("@CREATION_USER",SqlDbType.Int,4,"CREATION_USER");
							objada.InsertCommand.Parameters.Add("@PAYABLE_AMOUNT",SqlDbType.Decimal,9,"PAYABLE_AMOUNT");
							objada.InsertCommand.Parameters.Add(objSessionId);

							// The number of deduction rows written is not kept, so returnFlag
							// still holds the count of line rows.
							objada.Update(dtablePaymentDeductionDetail);
							objada.AcceptChangesDuringUpdate = true;
							objada = null;
						}
					}

					// Only a non-empty session reaches the procedure. Otherwise the result stays
					// the number of staged rows.
					if(strSessionId != "")
					{
						// Replaces the row count with the procedure's integer. For example, 3
						// staged rows followed by a procedure returning 1 give a result of 1.
						returnFlag = objDBAccess.RunSPReturnInteger("teltatix_spPaymentLine", new SqlParameter("@CallType","4"), new SqlParameter("@SESSION_ID",strSessionId), new SqlParameter("@CompanyId",strCompanyId));
					}
				}
				objada = null;
			}

			conn.Close();
			objCmd		= null;
			objada		= null;
			conn		= null;
			// Without a try/finally, the connection is closed here only when every earlier step
			// has succeeded.
			return returnFlag;
		}

		public string GetBankChargeForPaymentType(string strPaymentType)
		{
			string strBankCharge;
			// Reads the first cell of the first row as text. If the procedure returns no rows,
			// Rows[0] throws IndexOutOfRangeException instead of yielding a default. A NULL cell
			// gives "".
			strBankCharge = objDBAccess.RunSPReturnDataTable("teltatix_spPaymentSplitDetails", new SqlParameter("@CallType","2"), new SqlParameter("@PaymentType",strPaymentType)).Rows[0][0].ToString();
			return strBankCharge;
		}
		//++++++++++++++ For Statement Details ++++++++++++++++++

		public int temp_save(DataTable dtable)
		{
			// Uses its own connection because the adapter below both fills a schema and inserts
			// through it.
			SqlConnection conn = new SqlConnection(ConfigurationSettings.AppSettings["Connection_String"]);
 			conn.Open();

 			SqlDataAdapter objada;
 			
			int returnFlag = 0;

			DataSet ds = new DataSet();
 			// The "where 1 = 0" filter returns no rows, so Fill creates an empty table with just
 			// these twenty columns in this order. TLA_Code is an empty-string placeholder at
 			// position 18 and is not written back.
 			objada = new SqlDataAdapter("Select Account_Name,Account_Short_Name,Balance_Currency,Account_Number,Sort_Code,Reporting_Currency,Account_Type,Posting_Date,Value_Date,Bank_Ref_Num,Description,Dr_Amt,Cr_Amt,Balance,IBAN,BIC, TransactionType, Status,'' TLA_Code, TYPE_MATCH from TBL_STATEMENT_DETAIL where 1 = 0",conn);
 			
 			// Inserts nineteen columns and leaves out TLA_Code, which exists only to keep
 			// positions aligned with the source table.
 			SqlCommand objCmd= new SqlCommand("INSERT INTO TBL_STATEMENT_DETAIL (Account_Name, Account_Short_Name, Balance_Currency, Account_Number,  Sort_Code, Reporting_Currency, Account_Type, Posting_Date, Value_Date, Bank_Ref_Num, Description, Dr_Amt,  Cr_Amt, Balance, IBAN, BIC, TransactionType,Status, TYPE_MATCH)  VALUES (@Account_Name, @Account_Short_Name, @Balance_Currency, @Account_Number, @Sort_Code, @Reporting_Currency,  @Account_Type, @Posting_Date, @Value_Date, @Bank_Ref_Num, @Description, @Dr_Amt, @Cr_Amt, @Balance, @IBAN, @BIC,  @TransactionType,@Status, @TYPE_MATCH)",conn);

 			objada.InsertCommand = objCmd;
 			objada.InsertCommand.Parameters.Add("@Account_Name",SqlDbType.VarChar,500,"Account_Name");
 			objada.InsertCommand.Parameters.Add("@Account_Short_Name",SqlDbType.VarChar,500,"Account_Short_Name");
 			objada.InsertCommand.Parameters.Add("@Balance_Currency",SqlDbType.VarChar,500,"Balance_Currency");
 			objada.InsertCommand.Parameters.Add("@Account_Number",SqlDbType.VarChar,500,"Account_Number");
 			objada.InsertCommand.Parameters.Add("@Sort_Code",SqlDbType.VarChar,500,"Sort_Code");
 			objada.InsertCommand.Parameters.Add("@Reporting_Currency",SqlDbType.VarChar,50,"Reporting_Currency");
 			objada.InsertCommand.Parameters.Add("@Account_Type",SqlDbType.VarChar,50,"Account_Type");
 			objada.InsertCommand.Parameters.Add("@Posting_Date",SqlDbType.VarChar,50,"Posting_Date");
 			objada.InsertCommand.Parameters.Add("@Value_Date",SqlDbType.VarChar,50,"Value_Date");
 			objada.InsertCommand.Parameters.Add("@Bank_Ref_Num",SqlDbType.VarChar,100,"Bank_Ref_Num");
 			objada.InsertCommand.Parameters.Add("@Description",SqlDbType.VarChar,500,"Description");
 			objada.InsertCommand.Parameters.Add("@Dr_Amt",SqlDbType.VarChar,50,"Dr_Amt");
 			objada.InsertCommand.Parameters.Add("@Cr_Amt",SqlDbType.VarChar,50,"Cr_Amt");
 			objada.InsertCommand.Parameters.Add("@Balance",SqlDbType.VarChar,50,"Balance");
 			objada.InsertCommand.Parameters.Add("@IBAN",SqlDbType.VarChar,50,"IBAN");
 			objada.InsertCommand.Parameters.Add("@BIC",SqlDbType.VarChar,50,"BIC");
 			objada.InsertCommand.Parameters.Add("@TransactionType",SqlDbType.VarChar,50,"TransactionType");
 			objada.InsertCommand.Parameters.Add("@Status",SqlDbType.VarChar,50,"Status");
 			objada.InsertCommand.Parameters.Add("@TYPE_MATCH",SqlDbType.Int,4,"TYPE_MATCH");
 			
 			// After Fill, ds holds an empty TBL_STATEMENT_DETAIL table whose schema the new rows
 			// below follow.
 			objada.Fill(ds,"TBL_STATEMENT_DETAIL");

			// The source table must use the same column order as this schema, which is the shape
			// Get_StatementDataTable_Structure("2") produces. Values are copied by position, not
			// by name.
			int row_count = dtable.Rows.Count;

			for(int j = 0 ; j < row_count ; j++ )
			{
				DataRow newRow = ds.Tables["TBL_STATEMENT_DETAIL"].NewRow();

				// Copies positions 0 to 17 straight across. For example, source column 3 lands in
				// Account_Number.
				newRow["Account_Name"] = dtable.Rows[j][0];
				newRow["Account_Short_Name"] = dtable.Rows[j][1];
				newRow["Balance_Currency"] = dtable.Rows[j][2];
				newRow["Account_Number"] = dtable.Rows[j][3];
				newRow["Sort_Code"] = dtable.Rows[j][4];
				newRow["Reporting_Currency"] = dtable.Rows[j][5];
				newRow["Account_Type"] = dtable.Rows[j][6];
				newRow["Posting_Date"] = dtable.Rows[j][7];
				newRow["Value_Date"] = dtable.Rows[j][8];
				newRow["Bank_Ref_Num"] = dtable.Rows[j][9];
				newRow["Description"] = dtable.Rows[j][10];
				newRow["Dr_Amt"] = dtable.Rows[j][11];
				newRow["Cr_Amt"] = dtable.Rows[j][12];
				newRow["Balance"] = dtable.Rows[j][13];
				newRow["IBAN"] = dtable.Rows[j][14];
				newRow["BIC"] = dtable.Rows[j][15];
				newRow["TransactionType"] = dtable.Rows[j][16];
				newRow["Status"] = dtable.Rows[j][17];
				// Takes TYPE_MATCH from position 19 and skips position 18, the TLA_Code
				// placeholder. A source table with fewer than twenty columns throws
				// IndexOutOfRangeException here.
				newRow["TYPE_MATCH"] = dtable.Rows[j][19];
				
				ds.Tables["TBL_STATEMENT_DETAIL"].Rows.Add(newRow);
				
			}
 			// Each added row is in the Added state, so Update inserts every one and returns the
 			// count. An empty source table inserts nothing and returns 0.
 			returnFlag = objada.Update(ds, "TBL_STATEMENT_DETAIL"); 
 			objada.AcceptChangesDuringUpdate = true;
			conn.Close();
			return returnFlag;
		}

		/// <summary>
		/// Sends each statement row to the statement procedure with call type 1. It returns only
		/// the last row's result, or 0 for an empty table. The table must carry the statement
		/// columns by name, plus TLA_Code, matchType and matchId; a missing column throws
		/// ArgumentException at the first row.
		/// </summary>
		public int SaveStatementDetails(DataTable dtable, string strUserId , string strFileId , string strCmpId , string bank_Type, string strFinYearId)
		{
			int result = 0;
			int r_count = dtable.Rows.Count;
			// Each row is a separate procedure call with no shared transaction, so a failure
			// partway through leaves the earlier rows saved.
			for(int k = 0 ; k < r_count ; k++ )
			{
				string  strAccountNumber = dtable.Rows[k]["Account_Number"].ToString();
				string strType = "0";
				// Classifies the row as "1" when the debit is above zero, and as "0" otherwise.
				// For example, Dr_Amt " 12.50 " gives "1", and "0" gives "0". An empty or
				// non-numeric Dr_Amt throws FormatException.
				if(Convert.ToDecimal(dtable.Rows[k]["Dr_Amt"].ToString().Trim()) > 0)
					strType = "1";
				
				// The account number is sent twice, as @Acc_Num and @Account_Number. TLA_Code is
				// the only value sent untrimmed.
				result = objDBAccess.RunSPReturnInteger("spStatementDetailsInsert", new SqlParameter("@MasterId",strCmpId) , new SqlParameter("@File_Id",strFileId) , new SqlParameter("@Account_Name",dtable.Rows[k]["Account_Name"].ToString().Trim()) , new SqlParameter("@Acc_Short_Name",dtable.Rows[k]["Account_Short_Name"].ToString().Trim()) ,new SqlParameter("@Acc_Num",dtable.Rows[k]["Account_Number"].ToString().Trim()) , new SqlParameter("@Posting_Date",dtable.Rows[k]["Posting_Date"].ToString().Trim()) ,new SqlParameter("@Value_Date",dtable.Rows[k]["Value_Date"].ToString().Trim()) , new SqlParameter("@Bank_Ref_Num",dtable.Rows[k]["Bank_Ref_Num"].ToString().Trim()) , new SqlParameter("@Cr_Amt",dtable.Rows[k]["Cr_Amt"].ToString().Trim()) , new SqlParameter("@Dr_Amt",dtable.Rows[k]["Dr_Amt"].ToString().Trim()) , new SqlParameter("@Description",dtable.Rows[k]["Description"].ToString().Trim()) , new SqlParameter("@Sort_Code",dtable.Rows[k]["Sort_Code"].ToString().Trim()) , new SqlParameter("@Account_Type",dtable.Rows[k]["Account_Type"].ToString().Trim()) , new SqlParameter("@Balance",dtable.Rows[k]["Balance"].ToString().Trim()) , new SqlParameter("@IBAN",dtable.Rows[k]["IBAN"].ToString().Trim()) , new SqlParameter("@BIC",dtable.Rows[k]["BIC"].ToString().Trim()) , new SqlParameter("@Tran_Curr",dtable.Rows[k]["Balance_Currency"].ToString().Trim()) , new SqlParameter("@status",dtable.Rows[k]["Status"].ToString().Trim()) , new SqlParameter("@User" , strUserId) , new SqlParameter("@Type" , strType) , new SqlParameter("@TRAN_TYPE" , dtable.Rows[k]["TLA_Code"].ToString()) , new SqlParameter("@BANK_TYPE" ,bank_Type) , new SqlParameter("@TYPE_MATCH" ,dtable.Rows[k]["matchType"].ToString().Trim()) , new SqlParameter("@MATCH_ID" ,dtable.Rows[k]["matchId"].ToString().Trim()) , new SqlParameter("@Account_Number" ,strAccountNumber.Trim()) ,new SqlParameter("@CALL_TYPE" ,1), new SqlParameter("@FinYearId",strFinYearId));
			}
			// Intermediate results are overwritten, so callers cannot tell which row produced the
			// value.
			return result;
		}


		// function for match expression
		public DataTable match_Expression(string bank_Type)
		{
			DataTable dt = new DataTable();
			// Reads the match expressions for one bank type from call type 2 of the statement
			// procedure.
			dt = objDBAccess.RunSPReturnDataTable("spStatementDetailsInsert" , new SqlParameter("BANK_TYPE",bank_Type), new SqlParameter("@CALL_TYPE",2) );
			return dt;
		}

		// get list of accounts for search operation
		public DataTable load_Account(string strCompanyId)
		{
			DataTable dt = new DataTable();
			// Lists the accounts for a company through call type 3 of the statement procedure.
			dt = objDBAccess.RunSPReturnDataTable("spStatementDetailsInsert" , new SqlParameter("@CALL_TYPE",3), new SqlParameter("@MasterId",strCompanyId) );
			return dt;
		}

		public DataSet load_Account_Grid(string acc_Number, string strPageNumber, string strFromDate, string strToDate, string strSearchedAmt, string strIsReceiptChecked, string strIsPaymentChecked, string strIsUnMatchedChecked, string strIsMatchedChecked, string strNarration)
		{
			DataSet ds = new DataSet();
			// Pages statement lines for one account through call type 4, filtered by dates,
			// amount, receipt/payment flags, matched/unmatched flags and narration. The flags are
			// passed through as strings.
			ds = objDBAccess.RunSPReturnDataSet("spStatementDetailsInsert" , new SqlParameter("@CALL_TYPE",4),new SqlParameter("@Account_Number",acc_Number), new SqlParameter("@PageIndex",strPageNumber), new SqlParameter("@FromDate",strFromDate), new SqlParameter("@ToDate",strToDate), new SqlParameter("@SearchAmt",strSearchedAmt), new SqlParameter("@IsReceiptCheck",strIsReceiptChecked), new SqlParameter("@IsPayment",strIsPaymentChecked), new SqlParameter("@IsUnMatched",strIsUnMatchedChecked), new SqlParameter("@IsMatched",strIsMatchedChecked), new SqlParameter("@Description",strNarration));
			return ds;
		}

		// function for login
		public string check_Login(string login , string password , int userId)
		{
			int returnflag = 0;
			// Returns the procedure's integer as text, for example 1 becomes "1". Its meaning is
			// set entirely by the procedure.
			returnflag = objDBAccess.RunSPReturnInteger("teltatix_sp_checkLogin" , new SqlParameter("@login",login), new SqlParameter("@password" ,password), new SqlParameter("@UserId" ,userId) );
			return returnflag.ToString();
		}

		public void SaveInvoiceForAutoMatch(string strCallType, string strAMT_ID_PK, string strReceiptString, string strAmount, string value_Date , string bank_Type)
		{
			// Saves one automatic match between a statement amount id and a receipt string for a
			// bank type. Nothing is returned.
			objDBAccess.RunSP("teltatix_spMatchReceiptString", new SqlParameter("@CallType" , strCallType), new SqlParameter("@strAMT_ID_PK" , strAMT_ID_PK), new SqlParameter("@strReceiptString" , strReceiptString) , new SqlParameter("@strAmount" , strAmount), new SqlParameter("@value_Date" ,value_Date ), new SqlParameter("@bank_Type" , bank_Type) );
		}

		
		public void Payment_UnAuthorize(string strCallType, string strAuthDetailId, string strPaymentType)
		{
			// Reverses the authorisation of a payment-line detail through the payment-line
			// procedure, for the given payment type.
			objDBAccess.RunSP("teltatix_spPaymentLine", new SqlParameter("@CallType" , strCallType), new SqlParameter("@INVOICE_AUTHORIZATION_DETAIL_ID" , strAuthDetailId), new SqlParameter("@PaymentType" , strPaymentType) );
		}

		public DataTable GetPaidDescriptionForPaymentLine(string strCallType, string strAuthorizationId ,string strType)
		{
			DataTable dtPaid = new DataTable();
			// Fetches the paid description for one authorisation detail and payment type from the
			// same payment-line procedure.
			dtPaid = objDBAccess.RunSPReturnDataTable("teltatix_spPaymentLine" , new SqlParameter("@CallType",strCallType), new SqlParameter("@INVOICE_AUTHORIZATION_DETAIL_ID",strAuthorizationId),new SqlParameter("@PaymentType" , strType));
			return dtPaid;
		}

		// Get the Bank Charges list in the same way and return as Dataset
		public DataSet Get_Statement_BankCharge(string strCallType, string strSelectedId, string strType, string strBankId)
		{
			DataSet ds = new DataSet();
			// Fetches the bank charges for the selected statement item, filtered by match type and
			// account.
			ds = objDBAccess.RunSPReturnDataSet("spStatementDetailsInsert" , new SqlParameter("@CALL_TYPE",strCallType) , new SqlParameter("@Slected_Id",strSelectedId), new SqlParameter("@TYPE_MATCH",strType),new SqlParameter("@Account_Number",strBankId) );
			return ds;
		}

		public DataSet Get_Statement_BankCharge(string strCallType, string strSelectedId, string strType, string strBankId , string CurrentBankId)
		{
			DataSet ds = new DataSet();
			// This overload also passes the current account as @CurrentAccNo, in addition to the
			// selected account.
			ds = objDBAccess.RunSPReturnDataSet("spStatementDetailsInsert" , new SqlParameter("@CALL_TYPE",strCallType) , new SqlParameter("@Slected_Id",strSelectedId), new SqlParameter("@TYPE_MATCH",strType),new SqlParameter("@CurrentAccNo",CurrentBankId),new SqlParameter("@Account_Number",strBankId) );
			return ds;
		}


		// function to get the structure of the statement data table
		public DataTable Get_StatementDataTable_Structure(string strCallType)
		{
			DataTable objDt = new DataTable();
			// Each branch returns a table with no rows but with the column schema, because "where
			// 1 = 0" matches nothing. Callers then fill that schema with rows.
			if(strCallType == "1")
			{
				objDt = objDBAccess.RunSQLReturnDataTable("Select AMT_CMP_FK, AMT_BNK_FK, AMT_CURR_FK, AMT_AMT_VALUE, AMT_BALANCE, USER_CREATED, ACCOUNT_NAME, ACC_SHORT_NAME, ACC_NUM,	POSTING_DATE, VALUE_DATE, BANK_REF_NUM,	AMT_DESC, SORT_CODE,	ACCOUNT_TYPE, BALANCE, IBAN, BIC, FILE_ID_FK, DT_CREATED, TYPE, NARRATIVE, TRAN_TYPE, BANK_TYPE from PAYMENT_DTA_DETAILS where 1 = 0");
			}
			else if(strCallType == "2")
			{
				// Produces the twenty-column layout, with an empty TLA_Code at position 18, that
				// temp_save copies by position.
				objDt = objDBAccess.RunSQLReturnDataTable("Select Account_Name,Account_Short_Name,Balance_Currency,Account_Number,Sort_Code,Reporting_Currency,Account_Type,Posting_Date,Value_Date,Bank_Ref_Num,Description,Dr_Amt,Cr_Amt,Balance,IBAN,BIC, TransactionType, Status,'' TLA_Code, TYPE_MATCH from TBL_STATEMENT_DETAIL where 1 = 0");
			}
			else
			{
				// Any call type other than "1" or "2", including null, returns every column of the
				// statement table.
				objDt = objDBAccess.RunSQLReturnDataTable("Select * from TBL_STATEMENT_DETAIL where 1 = 0");
			}
			return objDt;
		}

		// function for Map Charges
		public int Map_Bank_Charges(string strCallType, string strAllCheckBoxes, string strIsReceipt ,string strMatchId, string strMatchType, string strCompanyId,string strFinYearId)
		{
			int return_flag = 0;
			// Splits the comma list of selected ids. For example, "5,9" yields two calls. An empty
			// string still yields one element, so one call is made with an empty id.
			string[] arrSelectedIds = strAllCheckBoxes.Split(',');
			int arrLength = arrSelectedIds.Length;
			// Each id is mapped in its own procedure call with the same match id, match type,
			// company and financial year.
			for(int j = 0 ; j < arrLength ; j++ )
			{
				string strSelectedId = arrSelectedIds[j];
				// Each call overwrites return_flag, so only the last id's result survives.
				return_flag = objDBAccess.RunSPReturnInteger("spStatementDetailsInsert" , new SqlParameter("@CALL_TYPE",strCallType), new SqlParameter("@Slected_Id",strSelectedId), new SqlParameter("@MATCH_ID",strMatchId), new SqlParameter("@TYPE_MATCH",strMatchType) , new SqlParameter("@MasterId",strCompanyId), new SqlParameter("@IsReceipt",strIsReceipt), new SqlParameter("@FinYearId",strFinYearId));
			}
			// The method returns the result for the last id in the list, not a combined status.
			return return_flag;
		}

		// Function for Map ( Receipt/Payment ) 
		public int Map_Receipt_Payment(string strAllCheckBoxes, string strIsReceipt, string strMatchId, string strMatchType)
		{
			int return_flag = 0;
			// Each comma-separated element carries an id and a receipt flag joined by '_'.
			string[]arrSelectedIds = strAllCheckBoxes.Split(',');
			int arrLength = arrSelectedIds.Length;
			for(int j = 0 ; j <   arrLength ; j++ )
			{
				//retreive selctedIds
				string strSelectedId = arrSelectedIds[j];
				// For example, "42_1" splits into id "42" and flag "1". An element without '_' has
				// no second part, and the next line throws IndexOutOfRangeException.
				string[] strArrIdAndCompairStmntType = strSelectedId.Split('_');
				// Uses call type 1 of the transfer procedure. Only the last element's result is
				// kept.
				return_flag	= objDBAccess.RunSPReturnInteger("teltatix_spTransfer_Payment_Receipt", new SqlParameter("@CALL_TYPE",1),new SqlParameter("@Slected_Id",strArrIdAndCompairStmntType[0]),new SqlParameter("@MATCH_ID",strMatchId),new SqlParameter("@TYPE_MATCH",strMatchType), new SqlParameter("@IsReceipt",strArrIdAndCompairStmntType[1]));
			}
			return return_flag;
		}

		public DataTable selectBank(string list)
		{
			DataTable dtBankDetail=new DataTable();
			// Reads bank details for a list of ids through call type 16 of the supplier-invoice
			// procedure.
			dtBankDetail = objDBAccess.RunSPReturnDataTable("teltatix_spSupplierInvoice", new SqlParameter("@Call_Type",16),new SqlParameter("@Id_List",list));
			return dtBankDetail;
		}
		//***
		public double select_PaidAmountSupplier(int Id)
		{
			DataTable dtPaid;
			double amt = 0;
			// Reads the paid total for one supplier master id through call type 11.
			dtPaid = objDBAccess.RunSPReturnDataTable("teltatix_spSupplierInvoice", new SqlParameter("@Call_Type",11),new SqlParameter("@MasterId",Id));
			if(dtPaid.Rows.Count > 0)
			{
				amt = Convert.ToDouble(dtPaid.Rows[0]["AMOUNT_PAID"].ToString());
			}
			return amt;
		}
		//***
		public int InsertSupplierPayment_Line(int headerId,string ToBank,string ToAccName, string ToAccNo,string Sort, string Swift, int paymentID, double AmtToPay, double BankCharges, double FinalAmt, int userId, string BankId, string cmpId, int masterId, string strIsReverseCommission)
		{
			int returnFlag	= 0;
			// Creates one supplier payment line through call type 10. The amounts are doubles, so
			// they reach the procedure as floating-point values, and the procedure's integer is
			// returned.
			returnFlag		= objDBAccess.RunSPReturnInteger("teltatix_spSupplierInvoice", new SqlParameter("@Call_Type",10),
				new SqlParameter("@ToBank",ToBank),
				new SqlParameter("@To_AccName",ToAccName),
				new SqlParameter("@To_AccNo",ToAccNo), 
				new SqlParameter("@SortCode",Sort),
				new SqlParameter("@SwiftCode",Swift),
				new SqlParameter("@PaymentType",paymentID),
				new SqlParameter("@AmountToPay",AmtToPay),
				new SqlParameter("@BankCharges",BankCharges),
				new SqlParameter("@NET_AMOUNT",FinalAmt),
				new SqlParameter("@UserId",userId),
				new SqlParameter("@HeaderId",headerId),
				new SqlParameter("@BankId",BankId),
				new SqlParameter("@Company_ID",cmpId),
				new SqlParameter("@Supplier_ID",masterId),
				new SqlParameter("@Is_ReverseCommission",strIsReverseCommission));
			return returnFlag;
		}
		//***
		public DataSet SelectSupplierInvoice_Detail(DataGrid objGenricDataGrid, int supplierId, string PriceRangeFrom, string pricerangeTO,string dateFrom,string DateTo,string invoiceno,Label objlblwarning,int partialPaid,int unpaid,string OrderBy, int compId)
		{
			DataSet ds=new DataSet();
			// Searches supplier invoices through call type 6 by price range, date range, invoice
			// number, and partial or unpaid flags. The results are also bound to the grid passed
			// in.
			ds=objDBAccess.RunSPReturnDataSet("teltatix_spSupplierInvoice",new SqlParameter("@Call_Type",6),
				new SqlParameter("@Supplier_ID",supplierId),
				new SqlParameter("@Invoice_Range_from",PriceRangeFrom),
				new SqlParameter("@Invoice_Range_To",pricerangeTO),
				new SqlParameter("@INVOICE_DATE_From",dateFrom),
				new SqlParameter("@INVOICE_DATE_To",DateTo),
				new SqlParameter("@INVOICE_NUMBER",invoiceno),
				new SqlParameter("@Partially",partialPaid),
				new SqlParameter("@Unpaid",unpaid),
				new SqlParameter("@Company_ID",compId));

			// Reads Tables[0] before anything else, so a procedure that returns no result set
			// throws here.
			if(ds.Tables[0].Rows.Count > 0)
			{
				DataView dv = ds.Tables[0].DefaultView;
				// OrderBy is applied as a DataView sort expression, for example "INVOICE_DATE
				// DESC". An empty string keeps the procedure's order.
				if(OrderBy != "")
				{
					dv.Sort = OrderBy;
				}
				// DefaultView has no row filter here, so this count equals the table's row count,
				// and whenever rows exist, the grid is shown and the warning hidden.
				if(dv.Count >0)
				{
					objGenricDataGrid.DataSource = dv;
					objGenricDataGrid.DataBind();
					objlblwarning.Visible = false;
					objGenricDataGrid.Visible = true;
				}
			}
			else
			{
				// With no rows, the grid is hidden and the warning label shows the fixed text. The
				// empty DataSet is still returned.
				objlblwarning.Text = "No Record Found";
				objlblwarning.Visible = true;
				objGenricDataGrid.Visible = false;
			}
			// The DataSet is returned in both cases, so the caller can reuse the data that was
			// bound.
			return ds;
		}
		//***
		public void updateSupplier_Balance(int suppInvId, double Balance, double paidAmount, int suppID, string userID)
		{
			// Writes a supplier invoice's new balance and paid amount through call type 7.
			objDBAccess.RunSP("teltatix_spSupplierInvoice", new SqlParameter("@Call_Type",7),new SqlParameter("@SUPPLIER_INVOICE_ID",suppInvId), new SqlParameter("@Balance",Balance), new SqlParameter("@AmountPaid",paidAmount), new SqlParameter("@Supplier_ID",suppID), new SqlParameter("@userID",userID));
		}
		//***
		public DataSet selectSupplier_Payment(int supId, int compId)
		{
			DataSet ds = new DataSet();
			// Lists the payments for one supplier and company through call type 8.
			ds = objDBAccess.RunSPReturnDataSet("teltatix_spSupplierInvoice", new SqlParameter("@Call_Type",8),new SqlParameter("@Company_ID",compId),new SqlParameter("@Supplier_ID",supId));
			return ds;
		}
		//==***
		public void insertRevereseCommission(int contID, string from_date, string to_date, double commAmt, double balAmt)
		{
			// Call type 3 inserts a reverse-commission amount and balance for a contractor over a
			// date range. select_CountFrom_ContractorPayment sends the same call type with only
			// @MasterId.
			objDBAccess.RunSP("teltatix_spContractor_Reverse_Commission_Payment", new SqlParameter("@Call_Type",3),
				new SqlParameter("@ContractorId",contID),new SqlParameter("@FROM_Date",from_date),new SqlParameter("@To_Date",to_date), new SqlParameter("@Comm_Amount",commAmt),new SqlParameter("@Balance_Amt",balAmt));
		}
		//***
		public DataSet selectRevereseCommission(string from_date, string to_date)
		{
			DataSet dsRevCommission;
			// Call type 2 lists reverse commission between the two dates.
			dsRevCommission = objDBAccess.RunSPReturnDataSet("teltatix_spContractor_Reverse_Commission_Payment", new SqlParameter("@Call_Type",2),new SqlParameter("@FROM_Date",from_date),new SqlParameter("@To_Date",to_date));
			return dsRevCommission;
		}
		//***
		public DataTable selectCommissionDetails(int contID)
		{
			DataTable dt = new DataTable();
			// Call type 4 reads commission details for one contractor, passed as @MasterId.
			dt = objDBAccess.RunSPReturnDataTable("teltatix_spContractor_Reverse_Commission_Payment", new SqlParameter("@Call_Type",4),new SqlParameter("@MasterId",contID));
			return dt;
		}
		//***
		public void insert_ContractorPayment(int revPayID, int contId, double paidAmt)
		{
			// Call type 5 records a paid amount against a reverse-commission payment.
			// select_ContractorPayment reuses call type 5 with only the contractor id.
			objDBAccess.RunSP("teltatix_spContractor_Reverse_Commission_Payment", new SqlParameter("@Call_Type",5),
				new SqlParameter("@Reverse_Paid_ID",revPayID),new SqlParameter("@ContractorId",contId),new SqlParameter("@PaidAmt",paidAmt));
		}
		//***
		public double select_PaidAmountReverseCommission(int masterId)
		{
			DataTable dtPaid;
			double amt = 0;
			// Call type 6 returns the paid total for one master id.
			dtPaid = objDBAccess.RunSPReturnDataTable("teltatix_spContractor_Reverse_Commission_Payment", new SqlParameter("@Call_Type",6),new SqlParameter("@MasterId",masterId));
			if(dtPaid.Rows.Count > 0)
			{
				// Same pattern as select_PaidAmountSupplier. It reads the first row's
				// PAYMENT_AMOUNT, returns 0 when there are no rows, and throws FormatException
				// when the value is NULL.
				amt = Convert.ToDouble(dtPaid.Rows[0]["PAYMENT_AMOUNT"].ToString());
			}
			return amt;
		}
		//***
		public void update_BalanceAmountReverseCommission(int revPayID, int contId, double paidAmt, double commAmt)
		{
			// Call type 7 updates the balance after a contractor payment, using both the paid
			// amount and the commission amount.
			objDBAccess.RunSP("teltatix_spContractor_Reverse_Commission_Payment", new SqlParameter("@Call_Type",7),
				new SqlParameter("@Reverse_Paid_ID",revPayID),new SqlParameter("@ContractorId",contId),new SqlParameter("@PaidAmt",paidAmt),new SqlParameter("@Comm_Amount",commAmt));
		}
		//***
		public void Populate_Week(DropDownList genericDropDown)
		{
			DataSet ds = new DataSet();
			// Call type 1 supplies the week list. Weeks is shown as the text and Week_Count is
			// stored as the value.
			ds	= objDBAccess.RunSPReturnDataSet("teltatix_spContractor_Reverse_Commission_Payment" , new SqlParameter("@Call_Type",1) );
			if(ds.Tables[0].Rows.Count > 0)
			{
				genericDropDown.DataSource = ds;
				genericDropDown.DataTextField = "Weeks";
				genericDropDown.DataValueField = "Week_Count";
				genericDropDown.DataBind();
			}
			// The placeholder is inserted at index 0 even when no weeks come back, so the list is
			// never empty. A ListItem built from text alone uses that text as its value too.
			genericDropDown.Items.Insert(0,new ListItem("----Select Week----"));
		}
		//***
		public void insert_Commission(string from_date, string to_date)
		{
			// Call type 8 generates commission for a date range. The second parameter name has no
			// '@' and a different case from the other date parameters.
			objDBAccess.RunSP("teltatix_spContractor_Reverse_Commission_Payment", new SqlParameter("@Call_Type",8),
				new SqlParameter("@From_Date",from_date), new SqlParameter("To_date",to_date));
		}
		//for subcontractor invoice allocation
		public DataSet allocateInvoice(string type,int call_type,int inv_Id ,string strContractor ,string strINV_No ,string copany_Id,int pageNo, int selection_type)
		{
			DataSet ds = new DataSet();
			// Pages invoice allocation by the start record, with selection_type sent as @Flag.
			ds = objDBAccess.RunSPReturnDataSet("teltatix_spInvoiceDetail_SubContractorWise",new SqlParameter("@RECPT_TYPE" , type),new SqlParameter("@CALL_TYPE" ,call_type ),new SqlParameter("@INVOICE_ID" , inv_Id), new SqlParameter("@ContractorSearch" , strContractor), new SqlParameter("@InvNo" , strINV_No), new SqlParameter("@COMPANY_ID" , copany_Id), new SqlParameter("@START_RECORD" , pageNo), new SqlParameter("@Flag",selection_type) );
			return ds;
		}
		//***
		public DataSet save_Invoice(string inv_Id, string str_Auth_Type,string str_Percent , string str_Invoice_Amount,int callType , string recpt_Amount, int user_id, string sub_Gross_Amount ,string strbalanceAmount,string strCompanyId, string strFinYearId)
		{
			DataSet ds = new DataSet();
			// Saves a temporary invoice authorisation and returns the procedure's result sets.
			// @primary_Id is declared as BigInt but has no value assigned, and @Amount carries
			// sub_Gross_Amount.
			ds = objDBAccess.RunSPReturnDataSet("teltatix_spInsertTempInvoice",new SqlParameter("@Call_Type" , callType),new SqlParameter("@str_Inv_Id" , inv_Id),new SqlParameter("@auth_Type" , str_Auth_Type), new SqlParameter("@percentage" , str_Percent), new SqlParameter("@Amount" , sub_Gross_Amount), new SqlParameter("@recpt_Amount" , recpt_Amount), new SqlParameter("@primary_Id" , SqlDbType.BigInt), new SqlParameter("@invGrossAmount" , str_Invoice_Amount),new SqlParameter("@balance_Amount" , strbalanceAmount),new SqlParameter("@USER_INFO_ID" , user_id),new SqlParameter("@CompanyId",strCompanyId),new SqlParameter("@FinYearId",strFinYearId));
			return ds;
		}

		public int save_Sub_Invoice( string inv_Id, string amount, string str_Auth_Type, string str_Percent, string str_Invoice_Amount, string sub_cont_id, string sub_cont_code, int callType, int recptStatus, string inv_detail_id, int user_id, string setAdvance)
		{
			int no;
			// Saves a temporary subcontractor invoice. Several parameter names here end in a
			// space, and they are sent exactly as written.
			no = objDBAccess.RunSPReturnInteger("[teltatix_spInsertTempSubInvoice]",new SqlParameter("@Call_Type"  , callType),new SqlParameter("@str_Inv_Id"  , inv_Id),new SqlParameter("@Amount"  , amount),new SqlParameter("@auth_Type_Main"  , str_Auth_Type), new SqlParameter("@percentage_Main" , str_Percent), new SqlParameter("@sub_cont_id" , sub_cont_id), new SqlParameter("@sub_cont_code " , sub_cont_code), new SqlParameter("@sub_Invoice_amount" , str_Invoice_Amount), new SqlParameter("@payment_Status " , recptStatus), new SqlParameter("@inv_detail_id " , inv_detail_id),new SqlParameter("@USER_INFO_ID" , user_id), new SqlParameter("@SETADVANCE" , setAdvance));
			return no;
		}
		//***
		public int save_Allocation(string INVOICE_ID, string AUTHORIZED_TYPE, string PERCENTAGE_AUTHORIZED, string CREATION_USER, double TOTAL_ALLOCATED, double TOTAL_ADVANCE, string SESSION_ID ,string CALLTYPE,string strCompanyId, string strFinYearId)
		{
			int no;
			// Commits an invoice allocation for one session. The totals are doubles and the other
			// values are strings.
			no = objDBAccess.RunSPReturnInteger("[teltatix_spUpdateInvoiceAllocation]", new SqlParameter("@CALL_TYPE", CALLTYPE), new SqlParameter("@INVOICE_ID", INVOICE_ID), new SqlParameter("@AUTHORIZED_TYPE", AUTHORIZED_TYPE), new SqlParameter("@PERCENTAGE_AUTHORIZED", PERCENTAGE_AUTHORIZED), new SqlParameter("@TOTAL_ALLOCATED", TOTAL_ALLOCATED), new SqlParameter("@TOTAL_ADV", TOTAL_ADVANCE), new SqlParameter("@CREATION_USER", CREATION_USER), new SqlParameter("@SESSION_ID", SESSION_ID),new SqlParameter("@CompanyId", strCompanyId),new SqlParameter("@FinYearId", strFinYearId));
			return no;
		}
		//***
		public DataSet load_Canel_Invoice(string inv_id)
		{
			DataSet ds = new DataSet();
			// Call type 1 loads the details of an invoice to be cancelled.
			ds = objDBAccess.RunSPReturnDataSet("[teltatix_spCancelInvoice]", new SqlParameter("@inv_Id" ,inv_id ),new SqlParameter("@call_type" ,1 ));
			return ds;
		}
		//***
		public int cancel_Invoice(string rec_Id, string inv_id , string inv_amount, int call_Type)
		{
			int no;
			// Cancels an invoice against a receipt detail, with call_Type choosing the procedure
			// branch. The integer result is returned as is.
			no = objDBAccess.RunSPReturnInteger("[teltatix_spCancelInvoice]",new SqlParameter("@inv_Amount" , inv_amount),  new SqlParameter("@recpt_Detal_Id" , rec_Id) ,new SqlParameter("@inv_Id" ,inv_id ), new SqlParameter("@call_type" ,call_Type ));
			return no;
		}
		//***
		public DataSet PaymentCompany(string User_Info_Id)
		{
			DataSet ds=new DataSet();
			// Lists the payment companies available to one user.
			ds=objDBAccess.RunSPReturnDataSet("teltatix_spGetPaymentCompanyDropdown" , new SqlParameter("@USER_INFO_ID" , User_Info_Id));
			return ds;
		}
		//***
		public void update_ReturnPaymentFlag(int amtID)
		{
			// Call type 1 of the return-payment procedure flags one statement amount id.
			objDBAccess.RunSP("teltatix_spReturnPayment", new SqlParameter("@Call_Type",1),new SqlParameter("@AmtIdPk",amtID));
		}
		//***
		public DataSet Update_PaymentLineStatus(int call_type, int PaymentId, int userID, int ret_rec_status, int recId, int falut, string resone, int recieptId, string idList, int compID, int fYearId)
		{
			DataSet ds;
			// One entry point for several payment-line status changes, chosen by call_type. It
			// passes the line, user, return/recall status, fault flag, reason text and a
			// selected-id list for a company and financial year.
			ds=objDBAccess.RunSPReturnDataSet("teltatix_spReturnPayment", new SqlParameter("@Call_Type",call_type) , new SqlParameter("@paymentID", PaymentId),
				new SqlParameter("@UserID", userID),new SqlParameter("@Ret_Recal_Status", ret_rec_status),new SqlParameter("@AmtIdPk", recieptId),new SqlParameter("@ID", recId),new SqlParameter("@Fault", falut),new SqlParameter("@Reasone", resone),new SqlParameter("@SelectedList", idList),new SqlParameter("@CmpId", compID),new SqlParameter("@FinYearId", fYearId));
			return ds;
		}
		//***
		public DataSet select_ReturnPayments(int callType, string strSelectedId, string strIsEdit)
		{
			DataSet ds;
			// Reads return payments for a selected id, with strIsEdit passed through.
			ds = objDBAccess.RunSPReturnDataSet("teltatix_spReturnPayment", new SqlParameter("@Call_Type",callType), new SqlParameter("@SelectedId",strSelectedId), new SqlParameter("@IsEdit",strIsEdit ));
			return ds;
		}
		//***
		public DataSet select_CountFrom_SupplierPayment(int compId, int supId)
		{
			DataSet ds = new DataSet();
			// Call type 15 counts supplier payments for one company and supplier.
			ds = objDBAccess.RunSPReturnDataSet("teltatix_spSupplierInvoice",new SqlParameter("@Call_Type",15),
				new SqlParameter("@Company_ID",compId),new SqlParameter("@Supplier_ID",supId));
			return ds;
		}
		//***
		public DataSet select_CountFrom_ContractorPayment(int contId)
		{
			DataSet ds;
			// Sends call type 3 with only @MasterId, unlike insertRevereseCommission, which sends
			// the same call type with amounts and dates.
			ds=objDBAccess.RunSPReturnDataSet("teltatix_spContractor_Reverse_Commission_Payment",new SqlParameter("@Call_Type",3),new SqlParameter("@MasterId",contId));
			return ds;
		}
		//***
		public DataSet select_ContractorPayment(int contId)
		{
			DataSet ds;
			// Sends call type 5 with only @ContractorId, unlike insert_ContractorPayment, which
			// also sends a payment id and a paid amount.
			ds=objDBAccess.RunSPReturnDataSet("teltatix_spContractor_Reverse_Commission_Payment",new SqlParameter("@Call_Type",5),new SqlParameter("@ContractorId",contId));
			return ds;
		}
		//***
		public string Insert_PaymentLineHeader(int heaerId, string amountList, string idList,int typeId)
		{
			SqlDataReader objSQLDataReader;
			string returnFlag = string.Empty;

			// Call type 14 links a header to a list of supplier payment ids with matching amounts.
			// typeId is sent as @Type.
			objSQLDataReader = objDBAccess.RunSPReturnDR("teltatix_spSupplierInvoice", new SqlParameter("@Call_Type",14),
				new SqlParameter("@HeaderId",heaerId),
				new SqlParameter("@Amount_List",amountList),
				new SqlParameter("@Supp_Payment_Id_List",idList),
				new SqlParameter("@Type",typeId));
			if(objSQLDataReader.Read())
			{
				// Returns the SUCCESS column of the first row as text, or an empty string when no
				// row comes back. This method differs from insert_PaymentLineHeader only in the
				// case of its first letter.
				returnFlag = objSQLDataReader["SUCCESS"].ToString();
			}
			objSQLDataReader.Close();
			return returnFlag;
		}
		//***
		public int insert_PaymentLineHeader(double headerAmount, int supId, string strIsReverseComission)
		{
			DataTable dt;
			int returnFlag = 0;

			// Call type 17 creates a payment-line header for a supplier amount and returns the new
			// id in the first cell.
			dt = objDBAccess.RunSPReturnDataTable("teltatix_spSupplierInvoice", new SqlParameter("@Call_Type",17),
				new SqlParameter("@Header_Amount",headerAmount),new SqlParameter("@Supplier_ID",supId),new SqlParameter("@Is_ReverseCommission",strIsReverseComission));
			if(dt.Rows.Count > 0)
			{
				// No rows gives 0. A NULL first cell becomes "", and Convert.ToInt32("") throws
				// FormatException.
				returnFlag = Convert.ToInt32(dt.Rows[0][0].ToString());
			}
			return returnFlag;
		}
		//***
		public void update_Status_DTATable(int callType, int id, int status)
		{
			// Sets a statement amount's status, with callType choosing the procedure branch.
			objDBAccess.RunSP("teltatix_spReturnPayment", new SqlParameter("@Call_Type",callType),new SqlParameter("@AmtIdPk",id), new SqlParameter("@Status",status));
		}
		//***
		public int getPayment_Status(int id, int type)
		{
			int returnFlag = -1;
			// The -1 start value is always replaced by the procedure's integer.
			returnFlag = objDBAccess.RunSPReturnInteger("teltatix_spSupplierInvoice", new SqlParameter("@Call_Type",18),
				new SqlParameter("@MasterId",id),new SqlParameter("@Type",type));
			return returnFlag;
		}
		//***
		public DataTable getPaymentFiles(string START_DATE, string VALUE_DATE, string AMOUNT, string IMPORTED, string ACCEPTED, string REJECTED, string UNMATCHED, string MATCHED, string CALLTYPE)
		{
			DataTable dt = new DataTable();
			// Searches payment files in the plural payment-lines procedure, which is separate from
			// the one used by Create_Payment_Line. All the filters are strings.
			dt= objDBAccess.RunSPReturnDataTable("teltatix_spPaymentLines" , new SqlParameter("@START_DATE",START_DATE),
				new SqlParameter("@VALUE_DATE",VALUE_DATE), new SqlParameter("@AMOUNT" ,AMOUNT), new SqlParameter("@IMPORTED" ,IMPORTED),
				new SqlParameter("@ACCEPTED" ,ACCEPTED),new SqlParameter("@REJECTED" ,REJECTED ),
				new SqlParameter("@UNMATCHED",UNMATCHED ),new SqlParameter("@MATCHED" ,MATCHED ), new SqlParameter("@CALLTYPE" ,CALLTYPE ));
			return dt;
		}

		public string UpdatePaymentFileDetails(string BBNINSNUM, string VALUE_DATE, string FILE_STATUS, string CALLTYPE)
		{
			string returnFlag = string.Empty;
			SqlDataReader objSQLDataReader;
			// Updates a payment file's value date and status, identified by the BBNINSNUM value.
			objSQLDataReader = objDBAccess.RunSPReturnDR("teltatix_spPaymentLines" , new SqlParameter("@BBNINSNUM",BBNINSNUM), new SqlParameter("@VALUE_DATE",VALUE_DATE), new SqlParameter("@FILE_STATUS" ,FILE_STATUS), new SqlParameter("@CALLTYPE" ,CALLTYPE ));
			if(objSQLDataReader.Read())
			{
				returnFlag = objSQLDataReader["SUCCESS"].ToString();
			}
			// Closes the reader only if it is still open, and returns SUCCESS as text or "" when
			// no row came back.
			if(!objSQLDataReader.IsClosed) objSQLDataReader.Close();
			return returnFlag;
		}

		public string DeletePaymentFile(string PAYMENT_LINE_ID, string CALLTYPE)
		{
			string returnFlag = string.Empty;
			SqlDataReader objSQLDataReader;
			// Deletes one payment line from the plural procedure and reports SUCCESS the same way
			// as UpdatePaymentFileDetails.
			objSQLDataReader = objDBAccess.RunSPReturnDR("teltatix_spPaymentLines" ,new SqlParameter("@PAYMENT_LINE_ID",PAYMENT_LINE_ID), new SqlParameter("@CALLTYPE" ,CALLTYPE ));
			if(objSQLDataReader.Read())
			{
				returnFlag = objSQLDataReader["SUCCESS"].ToString();
			}
			if(!objSQLDataReader.IsClosed) objSQLDataReader.Close();
			return returnFlag;
		}
		//***
		public DataSet select_PaymentLine_Recalled(string startDate, string endDate)
		{
			DataSet ds;
			// Call type 12 lists recalled payment lines between the two dates.
			ds = objDBAccess.RunSPReturnDataSet("teltatix_spReturnPayment", new SqlParameter("@Call_Type",12),
				new SqlParameter("@startDate",startDate),new SqlParameter("@endDate",endDate));
			return ds;
		}
		//***
		public void update_PaymentLine_Recalled(int payID, int receiptId, string strCompanyId, string strFinYearId)
		{
			// Call type 7 applies a recall to one payment line and receipt, within a company and
			// financial year.
			objDBAccess.RunSP("teltatix_spReturnPayment", new SqlParameter("@Call_Type",7),
				new SqlParameter("@paymentID",payID),new SqlParameter("@AmtIdPk",receiptId),new SqlParameter("@CmpId",strCompanyId),new SqlParameter("@FinYearId",strFinYearId));
		}
		//***
		public DataSet select_List(int Type, string name)
		{
			DataSet ds;
			// Call type 8 lists names of the given type that match name.
			ds=objDBAccess.RunSPReturnDataSet("teltatix_spReturnPayment", new SqlParameter("@Call_Type",8),
				new SqlParameter("@Type",Type),new SqlParameter("@USER_NAME",name));
			return ds;
		}
		//***
		public DataTable select_RecipentList_ID(int type, int ID)
		{
			DataTable dt;
			// Call type 9 reads recipients by type and id.
			dt=objDBAccess.RunSPReturnDataTable("teltatix_spReturnPayment", new SqlParameter("@Call_Type",9),new SqlParameter("@Type",type),new SqlParameter("@ID",ID));
			return dt;
		}
		//***
		public DataSet select_Recalled_PaymentLine(string sdate, string edate)
		{
			DataSet ds;
			// Call type 10 lists recalled payment lines in a date range. It differs from call type
			// 12 above only in the branch it selects.
			ds=objDBAccess.RunSPReturnDataSet("teltatix_spReturnPayment", new SqlParameter("@Call_Type",10),
				new SqlParameter("@startDate",sdate),new SqlParameter("@endDate",edate));
			return ds;
		}
		//***
		public DataSet select_PaymentLine_FileID(int fileID)
		{
			DataSet ds;
			// Call type 13 reads the payment lines for one file id, sent as @ID.
			ds=objDBAccess.RunSPReturnDataSet("teltatix_spReturnPayment", new SqlParameter("@Call_Type",13),
				new SqlParameter("@ID",fileID));
			return ds;
		}
		//***
		public DataSet  select_PaymentLine_LineID(int paymentID)
		{
			DataSet ds;
			// Call type 11 reads a single payment line by its id.
			ds=objDBAccess.RunSPReturnDataSet("teltatix_spReturnPayment", new SqlParameter("@Call_Type",11),
				new SqlParameter("@paymentID",paymentID));
			return ds;
		}
		//***
		public DataSet select_Address(int contID, int compId , int invid)
		{
			DataSet ds;
			// Call type 9 of the reverse-commission procedure reads the address data for a
			// contractor, company and invoice.
			ds=objDBAccess.RunSPReturnDataSet ("teltatix_spContractor_Reverse_Commission_Payment",new SqlParameter("@Call_Type",9),
				new SqlParameter("@ContractorId",contID),new SqlParameter("@CompId",compId) , new SqlParameter("@InvId" , invid));
			return ds;
		}

		public int getContractorID_UserInfo(int userInfoId)
		{
			int intContractorId;
			// Call type 10 maps a user-info id to a contractor id. The integer is returned
			// unchanged.
			intContractorId = objDBAccess.RunSPReturnInteger("teltatix_spContractor_Reverse_Commission_Payment", new SqlParameter("@Call_Type",10),
				new SqlParameter("@UserInfoId",userInfoId));
			return intContractorId;
		}

		public int update_Flag_UnAuth_Advance(string idList ,string viewType)
		{
			// Call type 8 clears the advance-authorisation flags for the listed ids, with the
			// procedure name given in brackets.
			int returnFlag = objDBAccess.RunSPReturnInteger("[teltatix_spInvoiceDetail_AdvancePayment]" , new SqlParameter("@CallType",8), new SqlParameter("@idList",idList),new SqlParameter("@ViewType",viewType) );
			return returnFlag;
		}
		//***
		public DataSet GetStatementsDetails(string CheckedStatementIDs, string Match_Type, string AccountNo, string StartDate, string EndDate, string PriceFrom, string PriceTo, string CallType)
		{
			DataSet dsStatement = new DataSet();
			// Searches statement lines for matching by the selected ids, match type, account,
			// dates and price range.
			dsStatement = objDBAccess.RunSPReturnDataSet("teltatix_spMatchStatement", new SqlParameter("@SELECTED_IDS",CheckedStatementIDs), new SqlParameter("@MATCH_TYPE",Match_Type), new SqlParameter("@ACCOUNT_NUMBER", AccountNo), new SqlParameter("@START_DATE",StartDate), new SqlParameter("@END_DATE",EndDate), new SqlParameter("@PRICE_FROM", PriceFrom), new SqlParameter("@PRICE_TO",PriceTo), new SqlParameter("@CALL_TYPE", CallType));
			return dsStatement;
		}
		//***
		public DataSet GetStatementsDetails(string AMT_ID_PK, string CallType)
		{
			DataSet dsStatement = new DataSet();
			// This overload reads one statement amount by its id.
			dsStatement = objDBAccess.RunSPReturnDataSet("teltatix_spMatchStatement", new SqlParameter("@AMT_ID_PK",AMT_ID_PK), new SqlParameter("@CALL_TYPE", CallType));
			return dsStatement;
		}
		//***
		public DataSet GetStatementsDetails(string AMT_ID_PK, string INVOICE_ID, string CallType)
		{
			DataSet dsStatement = new DataSet();
			// This overload reads one statement amount together with one invoice.
			dsStatement = objDBAccess.RunSPReturnDataSet("teltatix_spMatchStatement", new SqlParameter("@AMT_ID_PK",AMT_ID_PK), new SqlParameter("@INVOICE_ID", INVOICE_ID), new SqlParameter("@CALL_TYPE", CallType));
			return dsStatement;
		}
		//***
		public int UpdateStatementsDetails(string SelectedIds, string Amount, string Ledger_ID, string CallType, string strCmpId, string strFinYearId)
		{
			int returnFlag = 0;
			SqlDataReader objSQLDataReader;
			// Saves a statement match against a ledger for the selected ids and amount, within a
			// company and financial year.
			objSQLDataReader = objDBAccess.RunSPReturnDR("teltatix_spMatchStatement", new SqlParameter("@SELECTED_IDS",SelectedIds), new SqlParameter("@AMOUNT",Amount), new SqlParameter("@LEDGER_ID",Ledger_ID), new SqlParameter("@CALL_TYPE",CallType), new SqlParameter("@CompanyId",strCmpId), new SqlParameter("@FinYearId",strFinYearId));

			if(objSQLDataReader.Read())
			{
				// TryParse leaves 0 when SUCCESS is not an integer. For example, "1" gives 1,
				// while "" or "OK" give 0, so 0 also covers a missing row.
				int.TryParse(objSQLDataReader["SUCCESS"].ToString(),out returnFlag);
			}
			objSQLDataReader.Close();
			return returnFlag;
		}
		//***
		public int UpdateInvoiceMatch(string RECEIPT_ALLOCATION_DETAIL_ID, string Amount, string USER_ID, string CallType, string strCmpId, string strFinYearId)
		{
			int returnFlag = 0;
			SqlDataReader objSQLDataReader;
			// Matches an invoice allocation detail for an amount and user, and reads SUCCESS the
			// same way as UpdateStatementsDetails.
			objSQLDataReader = objDBAccess.RunSPReturnDR("teltatix_spMatchStatement", new SqlParameter("@RECEIPT_ALLOCATION_DETAIL_ID",RECEIPT_ALLOCATION_DETAIL_ID), new SqlParameter("@AMOUNT",Amount), new SqlParameter("@USER_ID",USER_ID), new SqlParameter("@CALL_TYPE",CallType), new SqlParameter("@CompanyId",strCmpId), new SqlParameter("@FinYearId",strFinYearId));
			if(objSQLDataReader.Read())
			{
				int.TryParse(objSQLDataReader["SUCCESS"].ToString(),out returnFlag);
			}
			objSQLDataReader.Close();
			return returnFlag;
		}
		//***
		public int CancelMatch(string RECEIPT_ALLOCATION_DETAIL_ID, string Match_Type, string CallType, string strCmpId, string strFinYearId)
		{
			int returnFlag = 0;
			SqlDataReader objSQLDataReader;
			// Cancels a match on an allocation detail for the given match type. A missing or
			// non-numeric SUCCESS value gives 0.
			objSQLDataReader = objDBAccess.RunSPReturnDR("teltatix_spMatchStatement", new SqlParameter("@RECEIPT_ALLOCATION_DETAIL_ID",RECEIPT_ALLOCATION_DETAIL_ID), new SqlParameter("@MATCH_TYPE",Match_Type), new SqlParameter("@CALL_TYPE",CallType), new SqlParameter("@CompanyId",strCmpId), new SqlParameter("@FinYearId",strFinYearId));
			if(objSQLDataReader.Read())
			{
				int.TryParse(objSQLDataReader["SUCCESS"].ToString(),out returnFlag);
			}
			objSQLDataReader.Close();
			return returnFlag;
		}

		public int CheckFinancialYear(string dateTimeToCheck, DateTime Financial_Year_Start_DateTime, DateTime Finacial_Year_End_DateTime,string strFinancial_Year_Status)
		{
			// Expects day/month/year separated by '/'. For example, "05/11/2023" splits into
			// {"05","11","2023"} and becomes new DateTime(2023, 11, 5) at midnight. Text with
			// fewer than three parts throws IndexOutOfRangeException, and an impossible date
			// throws ArgumentOutOfRangeException.
			objdateTimeToCheck = new DateTime(Convert.ToInt32(dateTimeToCheck.Split('/')[2]),Convert.ToInt32(dateTimeToCheck.Split('/')[1]),Convert.ToInt32(dateTimeToCheck.Split('/')[0]));

			// The result is 1 for a date from the start to the end of an OPEN year and -1 otherwise.
			if(strFinancial_Year_Status == "OPEN")
			{
				// CompareTo > -1 means on or after the start. Because the parsed date is at
				// midnight, a year running from 01/04/2023 00:00 to 31/03/2024 00:00 accepts
				// "31/03/2024" but rejects "01/04/2024". If the start carries a later time, the
				// start day itself fails.
				if(objdateTimeToCheck.CompareTo(Financial_Year_Start_DateTime) > -1 && objdateTimeToCheck.CompareTo(Finacial_Year_End_DateTime) <= 0)
				{
					return 1;
				}
				else
				{
					return -1;
				}
			}
			else if(strFinancial_Year_Status == "CLOSED")
			{
				// A closed year rejects every date without a range check. Any other status,
				// including null, also reaches -1 below.
				return -1;
			}
			return -1;
		}
		//***
		public string Return_Amt_id_pk(string strRefId, string strType)
		{
			DataTable dt = new DataTable();
			string return_string = "0";
			string strSql = "";
			// "0" looks up a receipt reference by RECEIPT_ID, and any other type looks up a
			// payment reference by PAYMENT_ID. Both queries read the same table.
			if(strType == "0")
				strSql = "SELECT RECEIPT_REF_NUMBER FROM RECEIPT WHERE RECEIPT_ID = '";
			else
				strSql = "SELECT PAYMENT_REF_NUMBER FROM RECEIPT WHERE PAYMENT_ID = '";

			// The id is escaped and closed with the quote that strSql leaves open.
			dt = objDBAccess.RunSQLReturnDataTable(strSql + EscapeSql(strRefId) + "'");
			if( dt.Rows.Count > 0)
			{
				// The first row's reference is returned. With no row, the result stays "0", which
				// callers cannot tell apart from a reference that is literally "0".
				return_string = dt.Rows[0][0].ToString(); 
			}
			return return_string;
		}
		//***
		public int TransferToLedger(string SelectedIds, string Amount, string Ledger_ID, string CallType, string strCmpId, string strFinYearId)
		{
			int returnFlag = 0;
			SqlDataReader objSQLDataReader;
			// Moves the selected statement amounts to a ledger. SUCCESS is parsed the same way as
			// in UpdateStatementsDetails, so any failure to parse yields 0.
			objSQLDataReader = objDBAccess.RunSPReturnDR("teltatix_spTransfer_To_Ledger", new SqlParameter("@SELECTED_IDS",SelectedIds), new SqlParameter("@AMOUNT",Amount), new SqlParameter("@LEDGER_ID",Ledger_ID), new SqlParameter("@CALL_TYPE",CallType), new SqlParameter("@CompanyId",strCmpId), new SqlParameter("@FinYearId",strFinYearId));
			if(objSQLDataReader.Read())
			{
				int.TryParse(objSQLDataReader["SUCCESS"].ToString(),out returnFlag);
			}
			objSQLDataReader.Close();
			return returnFlag;
		}
		//**********************
		public void Auto_Match(string strCallType, string strCompanyId, string strFinYearId, string strMaxId)
		{
			// Runs automatic matching for a company and financial year. strMaxId bounds the run as
			// @PDD_MAX_ID, and nothing is returned.
			objDBAccess.RunSP("teltatix_spMatchReceiptString", new SqlParameter("@CallType" , strCallType), new SqlParameter("@CompanyId" , strCompanyId), new SqlParameter("@FinYearId" , strFinYearId), new SqlParameter("@PDD_MAX_ID" , strMaxId) );
		}
		//***
		public DataSet Dummy_Suby(string strSearchName, string strSearchRegNo, string strSelectedDummy, string strSelectReal, string strCallType, string strIsDelete, string strIsReplace)
		{
			DataSet ds = new DataSet();
			// Passes the search text, registration number, the selected dummy and real ids, and
			// the delete and replace flags to one procedure. Call type picks the branch.
			ds = objDBAccess.RunSPReturnDataSet("teltatix_spDummySuby" , new SqlParameter("@SEARCH_SUBY", strSearchName), new SqlParameter("@SEARCH_REG_NO",strSearchRegNo), new SqlParameter("@REAL_SUBY_ID",strSelectReal), new SqlParameter("@DUMMY_SUBY_ID",strSelectedDummy), new SqlParameter("@CALL_TYPE",strCallType), new SqlParameter("@IS_DELETE",strIsDelete), new SqlParameter("@IS_REPLACE",strIsReplace));
			return ds;
		}
		//***
		public string GetContractorName(string ID)
		{
			string Con_Name = "";
			DataTable dt = new DataTable();
			// The contractor id is compared as a quoted, escaped string.
			dt = objDBAccess.RunSQLReturnDataTable("SELECT CONTRACTOR.NAME FROM CONTRACTOR WHERE CONTRACTOR_ID = '" + EscapeSql(ID) + "'");
			// Returns "" when the helper gives back null or an empty table, and otherwise returns
			// the first row's NAME.
			if(dt != null && dt.Rows.Count > 0)
			{
				Con_Name = dt.Rows[0][0].ToString();
			}
			return Con_Name;
		}

		// doubles single quotes so a value stays inside its SQL string literal
		private static string EscapeSql(string strValue)
		{
			// For example, O'Brien becomes O''Brien. A null input stays null, and concatenating
			// null into the query yields '', so null values are stored as empty strings.
			return strValue == null ? null : strValue.Replace("'", "''");
		}

		// wraps each part of a possibly dotted name in brackets so it is read as a single identifier
		private static string QuoteIdentifier(string strName)
		{
			// A null name throws NullReferenceException here. Callers must pass a non-null table
			// or column name.
			string[] arrParts = strName.Split('.');
			for(int i = 0; i < arrParts.Length; i++)
			{
				string strPart = arrParts[i].Trim();
				// Strips one existing pair of brackets, so "[dbo]" and "dbo" both end up as [dbo].
				// A lone "[" is left as it is and gets quoted.
				if(strPart.Length > 1 && strPart.StartsWith("[") && strPart.EndsWith("]"))
					strPart = strPart.Substring(1, strPart.Length - 2);
				// Doubles any ']' inside a part. For example, "My]Table" becomes [My]]Table],
				// which the server reads back as the single name My]Table.
				arrParts[i] = "[" + strPart.Replace("]", "]]") + "]";
			}
			// Rejoins the parts with dots. For example, " dbo . Payments" becomes [dbo].[Payments]
			// after each part is trimmed.
			return string.Join(".", arrParts);
		}
	}
}
