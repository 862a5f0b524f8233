/*
 * Stores and looks up invoices, credit notes and debit notes for contractors, sub-contractors and
 * suppliers, and binds some of the results straight into Web Forms controls. Most methods turn
 * their arguments into SqlParameter objects and pass them to one shared DBAccess instance. A call
 * type parameter picks the branch of a multi-purpose stored procedure, so one procedure name
 * serves saves, updates and selects. The grid helpers sort the first result table through a
 * DataView, bind it, and switch a warning label and a hidden record flag between "1" and "0".
 * Search results live in a session object that DistroySearchTable disposes before a new search
 * stores fresh tables. The bulk-upload helpers keep a caller-owned DataTable of selected
 * sub-contractors in step with the posted repeater checkboxes, matching rows on SUB_CONTRACTOR_ID
 * through FindRow.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DataAccess;

namespace BUSINESSLAYER
{
public class Invoicing
{
    /// <summary>
    /// The constructor creates this data-access helper once, and every query in the class goes
    /// through it, so all calls made on one Invoicing instance share it.
    /// </summary>
    DBAccess objDBAccess;
    /// <summary>
    /// Scratch table shared by several bulk-upload methods. getSubContractor, addNewSubContractor,
    /// getNewSubContractor, getSubContractorFromTemplate and the template-page lookups overwrite
    /// it. Those that return a table return this same object, so a later call replaces the field
    /// but not a table already handed to a caller.
    /// </summary>
    DataTable dt;
    /// <summary>
    /// Supplies mySPTrim and FilterInput for string arguments before they become procedure
    /// parameters, and frmCheck for checking e-mail addresses in MailToContractor.
    /// </summary>
    DataValidation objDataValidation;
    /// <summary>
    /// Used only for PageReset, which receives the grid and the row count just before a DataGrid is
    /// given its new DataSource and bound.
    /// </summary>
    Setup ObjSetUp;
    /// <summary>
    /// Written by CheckFinancialYear with the last date it parsed. The value stays on the instance
    /// after the call returns.
    /// </summary>
    System.DateTime objdateTimeToCheck;
	/// <summary>
	/// Builds all three helpers at once, so a new instance needs no further setup before any method
	/// is called.
	/// </summary>
	public Invoicing()
	{
        objDBAccess = new DBAccess();
        objDataValidation = new DataValidation();
        ObjSetUp = new Setup();
	}

    /// <summary>
    /// Returns an open reader over one row with two columns. newdate is the invoice's date as text
    /// in SQL Server CONVERT style 103 (day/month/year). Note_No is the next credit note number.
    /// The reader is returned unread and unclosed, so the caller must read it and close it to
    /// release its connection.
    /// </summary>
    public SqlDataReader getDate(string strInvoice_Id)
    {
        int invoiceId;
        // TryParse means only an integer reaches the SQL text. A non-numeric id leaves invoiceId
        // at 0, so the subquery matches no invoice and newdate comes back NULL while Note_No is
        // still computed.
        int.TryParse(strInvoice_Id, out invoiceId);
        // Note_No is the largest CREDIT_NOTE_NO converted to int, plus one. ISNULL turns an empty
        // table into 0, so the first note gets 1; a highest stored number of 41 gives 42. Every
        // stored number must convert to int, or the whole query fails.
        SqlDataReader myDatareader = objDBAccess.RunSQLReturnDR("select CONVERT(varchar(20),(SELECT INVOICE.INVOICE_DATE FROM INVOICE WHERE INVOICE_ID = " + invoiceId + "),103) newdate,ISNULL(max(CONVERT(int,CREDIT_NOTE_NO)),0)+ 1 Note_No FROM CREDIT_NOTE");
        return myDatareader;
    }
    /// <summary>
    /// Debit-note twin of getDate. It gives the invoice date in style 103 and the next debit note
    /// number, taken as the largest DEBIT_NOTE_NO plus one, with an empty table giving 1.
    /// </summary>
    public SqlDataReader getDebitDate(string strInvoice_Id)
    {
        SqlDataReader myDataread;
        int invoiceId;
        // A failed parse leaves invoiceId at 0, so newdate is NULL but Note_No is still returned.
        int.TryParse(strInvoice_Id, out invoiceId);
        // The caller gets this reader open and must close it. Every DEBIT_NOTE_NO must convert to
        // int for the MAX to succeed.
        myDataread = objDBAccess.RunSQLReturnDR("select CONVERT(varchar(20),(SELECT INVOICE.INVOICE_DATE FROM INVOICE WHERE INVOICE_ID = " + invoiceId + ") ,103) newdate,ISNULL(max(CONVERT(int,DEBIT_NOTE_NO)),0) + 1 Note_No FROM DEBIT_NOTE");
        return myDataread;
    }
    //Save Invoicd details for timesheet invoice
    public int save_Invoice_Details_timesheet(int invID, int contractorID, int companyId, string invNo, string invDate, string invoiceInfo, string narrLine, int isnameDis, int iscodeDis, string notes, double vatRate, double netAmt, 
        double vatAmt, double gAmt, double commAmt, double inputVat, double grossPayable, int invType, int userID, int subContID, string subContCode, string expType, string ruleId, 
        string unitId, string rate, string unit, string amount, string Description, string InvoiceDetailID, string InvRemoveID, string reason, double factor,double expVatRate, 
        double expMgtFee, double serMgtFee, int expFeeType, int serFeeType,string strFinYearId, int invCompId)
    {

        // Sends the whole timesheet invoice in one call type 1 request: header amounts, VAT and
        // fee settings, financial year and invoice company, plus the line fields. Line values such
        // as expType, ruleId, unitId, rate, unit, amount, InvoiceDetailID and InvRemoveID travel
        // as the strings given. The integer the procedure yields is returned unchanged.
        int result = objDBAccess.RunSPReturnInteger("teltatix_spCreateSubContractorInvoice", new SqlParameter("@Call_Type", 1), 
            new SqlParameter("@InvoiceID", invID), new SqlParameter("@MasterId", contractorID), new SqlParameter("@CompanyId", companyId), new SqlParameter("@InvNum", invNo),
            new SqlParameter("@InvDate", invDate), new SqlParameter("@Invoice_Info", invoiceInfo), new SqlParameter("@NarrationLine", narrLine), new SqlParameter("@Is_NameDis", isnameDis),
            new SqlParameter("@Is_CodeDis", iscodeDis), new SqlParameter("@Notes", notes), new SqlParameter("@vatRate", vatRate), new SqlParameter("@NetAmt", netAmt), new SqlParameter("@vatAmt", vatAmt),
            new SqlParameter("@grossAmt", gAmt), new SqlParameter("@commissionAmount", commAmt), new SqlParameter("@inputVat", inputVat), new SqlParameter("@grossPayable", grossPayable),
            new SqlParameter("@InvoiceType", invType), new SqlParameter("@userID", userID), new SqlParameter("@subContId", subContID), new SqlParameter("@subContCode", subContCode),
            new SqlParameter("@expType", expType), new SqlParameter("@ruleId", ruleId), new SqlParameter("@unitId", unitId),
            new SqlParameter("@rate", rate), new SqlParameter("@unit", unit), new SqlParameter("@amount", amount),
            new SqlParameter("@Description", Description), new SqlParameter("@invoiceDetailId", InvoiceDetailID),
            new SqlParameter("@Reason", reason),new SqlParameter("@Deduction_Factor", factor),
            new SqlParameter("@InvRemoveID", InvRemoveID), new SqlParameter("@expMgtFee", expMgtFee),new SqlParameter("@expVatRate",expVatRate),
            new SqlParameter("@serMgtFee", serMgtFee), new SqlParameter("@expMgtFeeType", expFeeType), new SqlParameter("@serMgtFeeType", serFeeType),
            new SqlParameter("@FinYearId", strFinYearId), new SqlParameter("@InvCompID", invCompId));
        return result;
    }
    public int saveInvoice(int contractorID, int companyId, string invNo, string invDate, string invoiceInfo, string narrLine, int isnameDis, int iscodeDis, string notes, double vatRate, double netAmt,
        double vatAmt, double gAmt, double commAmt, double inputVat, double grossPayable, int invType, int userID)
    {
        int invHistoryId;
        // The integer result is kept as invHistoryId. saveInvoiceDetails, saveInvoicesubContarctor
        // and saveManualInvoicesubContarctor each take a value of that kind as @InvoiceHistoryID.
        invHistoryId = objDBAccess.RunSPReturnInteger("teltatix_spCreateSubContractorInvoice", new SqlParameter("@Call_Type", 1),
            new SqlParameter("@MasterId", contractorID), new SqlParameter("@CompanyId", companyId), new SqlParameter("@InvNum", invNo),
            new SqlParameter("@InvDate", invDate), new SqlParameter("@Invoice_Info", invoiceInfo), new SqlParameter("@NarrationLine", narrLine), new SqlParameter("@Is_NameDis", isnameDis),
            new SqlParameter("@Is_CodeDis", iscodeDis), new SqlParameter("@Notes", notes), new SqlParameter("@vatRate", vatRate), new SqlParameter("@NetAmt", netAmt), new SqlParameter("@vatAmt", vatAmt),
            new SqlParameter("@grossAmt", gAmt), new SqlParameter("@commissionAmount", commAmt), new SqlParameter("@inputVat", inputVat), new SqlParameter("@grossPayable", grossPayable),
            new SqlParameter("@InvoiceType", invType), new SqlParameter("@userID", userID));
        return invHistoryId;
    }
    public void saveInvoiceDetails(int invID, int subContID, string subContCode, float invAmt, double commAmt, double inputVat, double grossPayable, int invHistoryId)
    {
        objDBAccess.RunSP("teltatix_spCreateSubContractorInvoice",  new SqlParameter("@Call_Type", 2),
            new SqlParameter("@InvoiceID", invID), new SqlParameter("@subContId", subContID), new SqlParameter("@subContCode", subContCode),
            new SqlParameter("@grossAmt", invAmt),new SqlParameter("@commissionAmount", commAmt), new SqlParameter("@inputVat", inputVat), new SqlParameter("@grossPayable", grossPayable),
            new SqlParameter("@InvoiceHistoryID", invHistoryId));
    }

    /// <summary>
    /// Call type 3 saves one timesheet-style line, including a rule id, against an invoice and its
    /// history id. All line values are passed as text.
    /// </summary>
    public void saveInvoicesubContarctor(int invID, string expType, string ruleId, string unitId, string rate, string unit, string amount, string InvoiceDetailID,int invoiceHistoryid)
    {
        objDBAccess.RunSP("teltatix_spCreateSubContractorInvoice", new SqlParameter("@Call_Type", 3), 
            new SqlParameter("@InvoiceID", invID), new SqlParameter("@expType", expType), new SqlParameter("@ruleId", ruleId),
            new SqlParameter("@unitId", unitId), new SqlParameter("@rate", rate), new SqlParameter("@unit", unit),
            new SqlParameter("@amount", amount), new SqlParameter("@invoiceDetailId", InvoiceDetailID),
            new SqlParameter("@InvoiceHistoryID", invoiceHistoryid));
    }
    /// <summary>
    /// Call type 5 reads contractor details for one sub-contractor id.
    /// </summary>
    public DataSet selectContractorDetail_SubCont(int subContId)
    {
        // The empty DataSet made here is replaced on the next line, so callers get whatever
        // RunSPReturnDataSet returns. The same pattern recurs in the select methods below.
        DataSet myDataSet = new DataSet();
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spCreateSubContractorInvoice", new SqlParameter("@Call_Type", 5), 
            new SqlParameter("@subContId", subContId));

        return myDataSet;
    }
    /// <summary>
    /// Call type 4 reads timesheet invoice details for an invoice and sub-contractor pair.
    /// </summary>
    public DataSet selectSubContTimeSheetInvoiceDetails(int invID, int subcontID)
    {
        DataSet mydataSet = new DataSet();
        mydataSet = objDBAccess.RunSPReturnDataSet("teltatix_spCreateSubContractorInvoice", new SqlParameter("@Call_Type", 4), new SqlParameter("@InvoiceID", invID), 
            new SqlParameter("@subContId", subcontID));
        return mydataSet;
    }
    /// <summary>
    /// Call type 6 reads manual invoice details for the same invoice and sub-contractor pair as
    /// call type 4.
    /// </summary>
    public DataSet selectSubContManualInvoiceDetails(int invID, int subcontID)
    {
        DataSet mydataSet = new DataSet();
        mydataSet = objDBAccess.RunSPReturnDataSet("teltatix_spCreateSubContractorInvoice", new SqlParameter("@Call_Type", 6), new SqlParameter("@InvoiceID", invID), new SqlParameter("@subContId", subcontID));
        return mydataSet;
    }
    /// <summary>
    /// Call type 7 saves a manual line. It carries a free-text Description where the timesheet line
    /// (call type 3) carries a rule id, and also links to the history id.
    /// </summary>
    public void saveManualInvoicesubContarctor(int invID, string expType,  string unitId, string rate, string unit, string amount, string Description, string InvoiceDetailID, int invHistoryId)
    {
        objDBAccess.RunSP("teltatix_spCreateSubContractorInvoice", new SqlParameter("@Call_Type", 7), 
            new SqlParameter("@InvoiceID", invID), new SqlParameter("@expType", expType), 
            new SqlParameter("@unitId", unitId), new SqlParameter("@rate", rate), new SqlParameter("@unit", unit),
            new SqlParameter("@amount", amount), new SqlParameter("@Description", Description),
            new SqlParameter("@invoiceDetailId", InvoiceDetailID), new SqlParameter("@InvoiceHistoryID", invHistoryId));
    }


    /// <summary>
    /// Call type 8 updates an invoice header with an update reason and returns the procedure's
    /// first result table. vatRate, netAmt, vatAmt and gAmt are floats here but doubles in the save
    /// methods, so they are sent as single-precision values.
    /// </summary>
    public DataTable updateInvoicesubContarctor(int invID, int contractorID, int companyId, string invNo, string invDate, string invoiceInfo, string narrLine, int isnameDis, int iscodeDis, string notes, 
        float vatRate, float netAmt, float vatAmt, float gAmt, double commAmt, double inputVat, double grossPayable, string reason, int userID)
    {
        DataTable dt;
        dt = objDBAccess.RunSPReturnDataTable("teltatix_spCreateSubContractorInvoice", new SqlParameter("@Call_Type", 8), new SqlParameter("@MasterId", contractorID), new SqlParameter("@CompanyId", companyId), new SqlParameter("@InvNum", invNo),
            new SqlParameter("@InvDate", invDate), new SqlParameter("@Invoice_Info", invoiceInfo), new SqlParameter("@NarrationLine", narrLine), new SqlParameter("@Is_NameDis", isnameDis),
            new SqlParameter("@Is_CodeDis", iscodeDis), new SqlParameter("@Notes", notes), new SqlParameter("@vatRate", vatRate), new SqlParameter("@NetAmt", netAmt), new SqlParameter("@vatAmt", vatAmt),
            new SqlParameter("@grossAmt", gAmt), new SqlParameter("@commissionAmount", commAmt), new SqlParameter("@inputVat", inputVat), new SqlParameter("@grossPayable", grossPayable),
            new SqlParameter("@InvoiceID", invID),  new SqlParameter("@Reason", reason),
            new SqlParameter("@userID", userID));
        return dt;
    }

    /// <summary>
    /// Call type 10 updates one timesheet-style line by invoice detail id. Unlike the save calls,
    /// no history id is passed.
    /// </summary>
    public void updateInvoicesubContarctor(int invID, string expType, string ruleId, string unitId, string rate, string unit, string amount, string InvoiceDetailID)
    {
        objDBAccess.RunSP("teltatix_spCreateSubContractorInvoice", new SqlParameter("@Call_Type", 10), new SqlParameter("@InvoiceID", invID), new SqlParameter("@expType", expType),
            new SqlParameter("@ruleId", ruleId), new SqlParameter("@unitId", unitId),
            new SqlParameter("@rate", rate), new SqlParameter("@unit", unit),
            new SqlParameter("@amount", amount), new SqlParameter("@invoiceDetailId", InvoiceDetailID));
    }

    /// <summary>
    /// Call type 9 updates one manual line by invoice detail id, with its description. No history
    /// id is passed.
    /// </summary>
    public void updateManualInvoicesubContarctor(int invID, string expType,  string unitId, string rate, string unit, string amount, string Description, string InvoiceDetailID)
    {
        objDBAccess.RunSP("teltatix_spCreateSubContractorInvoice", new SqlParameter("@Call_Type", 9), new SqlParameter("@InvoiceID", invID), new SqlParameter("@expType", expType),
           
            new SqlParameter("@unitId", unitId), new SqlParameter("@rate", rate), new SqlParameter("@unit", unit),
            new SqlParameter("@amount", amount), new SqlParameter("@Description", Description),
            new SqlParameter("@invoiceDetailId", InvoiceDetailID));
    }
    //End for timesheet invoice

    //Select Invoice Gridview
    public DataSet SelectContractorSubcontractorInvoiceDetail(DataGrid objGenricDataGrid, int calltype, Label objlblwarning, int contractorId, string PriceRangeFrom, string pricerangeTO, string dateFrom,
                                        string DateTo, string invoicenumber, int RS_Unmatched, int RS_Partly_matched, int RS_Fully_matched, int PS_Unpaid,
                                        int PS_Partly_paid, int PS_Fully_paid, string OrderBy, int Cancelled, string SelectType, string Sub_Cont_ID,
                                        int companyID, HtmlInputHidden objRec)
    {


        // Runs the contractor invoice search for the caller's call type and filters, then shows
        // the first result table in the grid. An empty first table instead shows "No Record
        // Found", hides the grid and sets the hidden flag to "0". The full DataSet is returned
        // either way.
        DataSet ds = new DataSet();
        DataView dv;
        // SelectType is trimmed before sending; a null SelectType throws here before any query
        // runs. The status filters are plain ints passed one per status.
        ds = objDBAccess.RunSPReturnDataSet("teltatix_spContractorInvoice", new SqlParameter("@Call_Type", calltype), new SqlParameter("@cONTRACTORiD", contractorId),
            new SqlParameter("@Invoice_Range_from", PriceRangeFrom), new SqlParameter("@Invoice_Range_To", pricerangeTO), new SqlParameter("@INVOICE_DATE_From", dateFrom),
            new SqlParameter("@INVOICE_DATE_To", DateTo), new SqlParameter("@Invoice_Number", invoicenumber), new SqlParameter("@RS_Unmatched", RS_Unmatched),
            new SqlParameter("@RS_Partly_matched", RS_Partly_matched), new SqlParameter("@RS_Fully_matched", RS_Fully_matched), new SqlParameter("@PS_Unpaid", PS_Unpaid),
            new SqlParameter("@PS_Partly_paid", PS_Partly_paid), new SqlParameter("@PS_Fully_paid", PS_Fully_paid), new SqlParameter("@CANCELLED", Cancelled),
            new SqlParameter("@Type", SelectType.Trim()), new SqlParameter("@COMPANY_ID", companyID), new SqlParameter("@SUB_CONTRACTOR_ID", Sub_Cont_ID));
        // Needs at least one result set from the procedure, since Tables[0] is read without
        // checking Tables.Count.
        if (ds.Tables[0].Rows.Count > 0)
        {
            dv = ds.Tables[0].DefaultView;
            // An empty OrderBy keeps the procedure's row order. Otherwise it must be a DataView
            // sort expression naming result columns, each optionally followed by ASC or DESC, or
            // setting Sort throws.
            if (OrderBy != "")
            {
                dv.Sort = OrderBy;
            }


            // Sorting drops no rows, so this count equals the row count checked above. PageReset
            // gets that count before DataSource and DataBind run.
            if (dv.Count > 0)
            {
                ObjSetUp.PageReset(objGenricDataGrid,dv.Count);
                objGenricDataGrid.DataSource = dv;
                objGenricDataGrid.DataBind();
                // "1" in the hidden field marks that the grid holds records, and the empty branch
                // writes "0", so the page can read the state after a postback.
                objRec.Value = "1";
                objlblwarning.Visible = false;
                objGenricDataGrid.Visible = true;
            }
        }
        else
        {
            objlblwarning.Text = "No Record Found";
            objlblwarning.Visible = true;
            objRec.Value = "0";
            objGenricDataGrid.Visible = false;
        }
        return ds;
    }

    //Select Invoice Detail (Paging)
    public DataSet SelectContractorSubcontractorInvoiceDetail(int calltype, int contractorId, string PriceRangeFrom, string pricerangeTO, string dateFrom,
                                        string DateTo, string invoicenumber, int RS_Unmatched, int RS_Partly_matched, int RS_Fully_matched, int UnAuthorized, int Partly_Authorized, int Fully_Authorized,
                                        int PS_Unpaid, int PS_Partly_paid, int PS_Fully_paid, string OrderBy, int Cancelled, string SelectType, string Sub_Cont_ID,
                                        int companyID, int StartIndex, int EndIndex)
    {
        // Paging form of the contractor search with no control binding. Sorting and the record
        // window go to the procedure as @ORDER_BY, @START_RECORD and @END_RECORD, so the rows come
        // back already ordered and sliced. Only this overload sends the three authorization
        // filters.
        DataSet ds = new DataSet();

        ds = objDBAccess.RunSPReturnDataSet("teltatix_spContractorInvoice",
            new SqlParameter("@Call_Type", calltype),
            new SqlParameter("@cONTRACTORiD", contractorId),
            new SqlParameter("@Invoice_Range_from", PriceRangeFrom),
            new SqlParameter("@Invoice_Range_To", pricerangeTO),
            new SqlParameter("@INVOICE_DATE_From", dateFrom),
            new SqlParameter("@INVOICE_DATE_To", DateTo),
            new SqlParameter("@Invoice_Number", invoicenumber),
            new SqlParameter("@RS_Unmatched", RS_Unmatched),
            new SqlParameter("@RS_Partly_matched", RS_Partly_matched),
            new SqlParameter("@RS_Fully_matched", RS_Fully_matched),
            new SqlParameter("@UNAUTHORIZED", UnAuthorized),
            new SqlParameter("@PARTLY_AUTHORIZED", Partly_Authorized),
            new SqlParameter("@FULLY_AUTHORIZED", Fully_Authorized),
            new SqlParameter("@PS_Unpaid", PS_Unpaid), new SqlParameter("@PS_Partly_paid", PS_Partly_paid),
            new SqlParameter("@PS_Fully_paid", PS_Fully_paid), new SqlParameter("@CANCELLED", Cancelled),
            new SqlParameter("@Type", SelectType.Trim()), new SqlParameter("@COMPANY_ID", companyID),
            new SqlParameter("@SUB_CONTRACTOR_ID", Sub_Cont_ID), new SqlParameter("@ORDER_BY", OrderBy),
            new SqlParameter("@START_RECORD", StartIndex), new SqlParameter("@END_RECORD", EndIndex));
        
        return ds;
    }

    //SelectSupplierInvoiceDetail
    public DataSet SelectSupplierInvoice_Detail(DataGrid objGenricDataGrid, int supplierId, string PriceRangeFrom, string pricerangeTO, string dateFrom, 
        string DateTo, string invoicenumber, Label objlblwarning, int FullyPaid, int partialPaid, int unpaid, string OrderBy, int Cancelled,int CompanyId, HtmlInputHidden objrec)
    {
        // Supplier invoice search, always call type 4, filtered by amount range, date range,
        // number, payment status, cancellation and company, then bound to the grid like the
        // contractor search.
        DataSet ds = new DataSet();
        DataView dv;
        ds = objDBAccess.RunSPReturnDataSet("teltatix_spSupplierInvoice", new SqlParameter("@Call_Type", 4), new SqlParameter("@Supplier_ID", supplierId),
            new SqlParameter("@Invoice_Range_from", PriceRangeFrom), new SqlParameter("@Invoice_Range_To", pricerangeTO), new SqlParameter("@INVOICE_DATE_From", dateFrom),
            new SqlParameter("@INVOICE_DATE_To", DateTo), new SqlParameter("@INVOICE_NUMBER", invoicenumber), new SqlParameter("@Fully", FullyPaid),
            new SqlParameter("@Partially", partialPaid), new SqlParameter("@Unpaid", unpaid), new SqlParameter("@Cancelled", Cancelled),new SqlParameter("@Company_ID", CompanyId));
        //Check if any error occured
        if (ds.Tables.Count>0)
        {
            // Reached only when at least one table came back. Here an empty first table gives the
            // "No Record Found" state.
            if (ds.Tables[0].Rows.Count > 0)
            {
                dv = ds.Tables[0].DefaultView;
                if (OrderBy != "")
                {
                    dv.Sort = OrderBy;
                }


                if (dv.Count > 0)
                {
                    // PageReset gets the row count before the grid is rebound, as in the
                    // contractor search.
                    ObjSetUp.PageReset(objGenricDataGrid, dv.Count);
                    objGenricDataGrid.DataSource = dv;
                    objrec.Value = "1";
                    objGenricDataGrid.DataBind();
                    objlblwarning.Visible = false;
                    objGenricDataGrid.Visible = true;
                }
            }
            else
            {
                objrec.Value = "0";
                objlblwarning.Text = "No Record Found";
                objlblwarning.Visible = true;
                objGenricDataGrid.Visible = false;
            }
        }
        else
        {
            // When the procedure returns no table at all, the page shows the same "No Record
            // Found" state as for an empty one, so callers need not tell the two apart.
            objrec.Value = "0";
            objlblwarning.Text = "No Record Found";
            objlblwarning.Visible = true;
            objGenricDataGrid.Visible = false;
        }

        return ds;
    }

    //Cancel Supplier Invoice
    public void UpdateCancellFlag(int invoice_number)
    {
        // Cancels a supplier invoice with call type 5. The int argument is sent under the name
        // @INVOICE_NUMBER.
        objDBAccess.RunSP("teltatix_spSupplierInvoice", new SqlParameter("@INVOICE_NUMBER", invoice_number), new SqlParameter("@Call_Type", 5));
    }

    //Cancel Contractor Invoice
    public int UpdateCancellFlagOfContractor(int invoiceId)
    {
        int activeCreditNote = 0;
        // Call type 3 on the contractor invoice procedure, keyed by invoice id. The integer it
        // yields is returned as is, held under the name activeCreditNote; its meaning is set by
        // the procedure.
        activeCreditNote = objDBAccess.RunSPReturnInteger("teltatix_spContractorInvoice", new SqlParameter("@INVOICE_ID", invoiceId), new SqlParameter("@Call_Type", 3));
        return activeCreditNote;
    }
    public DataSet SelectInvoice_Detail_For_Credit_Notes(DataGrid objGenricDataGrid, int calltype, Label objlblwarning, int contractorId, int Sub_Contractor_Id, string OrderBy,int Company_Id)
    {
        // Lists invoices for credit notes by call type, contractor, sub-contractor and company,
        // and binds them to the grid. Unlike the invoice searches, no hidden record flag is set.
        DataSet ds = new DataSet();
        DataView dv;

        ds = objDBAccess.RunSPReturnDataSet("teltatix_spCreditNotes", new SqlParameter("@Call_Type", calltype), new SqlParameter("@cONTRACTORiD", contractorId),
                                        new SqlParameter("@Sub_Contractor_Id", Sub_Contractor_Id), new SqlParameter("@COMPANY_ID", Company_Id));
        // Tables[0] is read without checking Tables.Count, so the procedure must return at least
        // one result set.
        if (ds.Tables[0].Rows.Count > 0)
        {
            dv = ds.Tables[0].DefaultView;
            // An empty OrderBy keeps the procedure's order; any other value must be a DataView
            // sort expression naming result columns.
            if (OrderBy != "")
            {
                dv.Sort = OrderBy;
            }


            if (dv.Count > 0)
            {
                // The count given to PageReset equals the unsorted row count, since Sort only
                // reorders rows.
                ObjSetUp.PageReset(objGenricDataGrid,dv.Count);
                objGenricDataGrid.DataSource = dv;
                objGenricDataGrid.DataBind();
                objlblwarning.Visible = false;
                objGenricDataGrid.Visible = true;
            }
        }
        else
        {
            objlblwarning.Text = "No Record Found";
            objlblwarning.Visible = true;
            objGenricDataGrid.Visible = false;
        }
        return ds;
    }

    public int InsertCreditNoteDetailForSubContractor(int invID, int ConId, int subContID, string Credit_Note_Date, string Credit_Note_NO, double Net_Amount
        , double Vat_Amount, double Gross_Amount, string Description, double Credit_Amount, bool Is_Vat)
    {
        int Credit_Note_Id;

        // Call type 2 records a credit note for one sub-contractor with its date, number, net, VAT
        // and gross amounts, description, credited amount and VAT flag. It returns the id the
        // procedure yields.
        Credit_Note_Id = objDBAccess.RunSPReturnInteger("teltatix_spCreditNotes", new SqlParameter("@Call_Type", 2), new SqlParameter("@Invoice_Id", invID), new SqlParameter("@cONTRACTORiD", ConId),
                                        new SqlParameter("@Sub_Contractor_Id", subContID), new SqlParameter("@Credit_Note_Date", Credit_Note_Date),
                                        new SqlParameter("@Credit_Note_No", Credit_Note_NO),
                                        new SqlParameter("@Net_Amount", Net_Amount), new SqlParameter("@Vat_Amount", Vat_Amount),
                                        new SqlParameter("@Gross_Amount", Gross_Amount), new SqlParameter("@Description", Description),
                                        new SqlParameter("@Sub_Contractor_Amount", Credit_Amount), new SqlParameter("@Is_Vat", Is_Vat)
                                        );
        return Credit_Note_Id;
    }
    public DataSet SelectHistoryData(int historyId)
    {
        DataSet myDataSet = new DataSet();
        // Call type 11 reads one invoice history entry by history id.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spCreateSubContractorInvoice", new SqlParameter("@Call_Type", 11), 
            new SqlParameter("@InvoiceHistoryID", historyId));
        return myDataSet;
    }
    //Business Logic for Cancellation Orderline
    public int ispaymentLine_Created(int Call_Type, string subContID, int inv_Id)
    {
        int ispaymentLine_Created;
        // The caller picks the call type. The sub-contractor id goes out as text while the invoice
        // id is an int, and the integer result is returned unchanged.
        ispaymentLine_Created = objDBAccess.RunSPReturnInteger("teltatix_spCreditNotes", new SqlParameter("@Call_Type", Call_Type), new SqlParameter("@Sub_Contractor_Id", subContID), new SqlParameter("@INVOICE_ID", inv_Id));
        return ispaymentLine_Created;
    }
    //Insert Credit Note Detail
    public int CreditNoteDetail(int Call_Type, int Cr_Note_Id, string subContID, string Description, string Credit_Amount, string ManagementFee, string Vat_Amount,
        string netAmount, int CND_ID, int inv_Id, string user_Id,string Approval_source,int comany_id, string strDate, string strFinYearId)
    {
        int IsCreditNoteDone;

        // Writes credit-note detail through a caller-chosen call type. The amounts, management fee
        // and user id are passed as strings. Company id, credit note date and financial year go
        // with them, and the integer result is returned as IsCreditNoteDone.
        IsCreditNoteDone = objDBAccess.RunSPReturnInteger("teltatix_spCreditNotes", new SqlParameter("@Call_Type", Call_Type), new SqlParameter("@CREDIT_NOTE_ID", Cr_Note_Id),
            new SqlParameter("@Sub_Contractor_Id", subContID), new SqlParameter("@Description", Description),
            new SqlParameter("@Sub_Contractor_Amount", Credit_Amount), new SqlParameter("@MANAGEMENT_FEE", ManagementFee), new SqlParameter("@Vat_Amount", Vat_Amount), 
            new SqlParameter("@NetAmount", netAmount), new SqlParameter("@Credit_Note_Detail_Id", CND_ID),
            new SqlParameter("@INVOICE_ID", inv_Id), new SqlParameter("@USER_ID", user_Id), new SqlParameter("@APPROVAL_SOURCE", Approval_source), 
            new SqlParameter("@COMPANY_ID", comany_id), new SqlParameter("@CREDIT_NOTE_DATE", strDate),
            new SqlParameter("@FinYearId", strFinYearId)
            );
        return IsCreditNoteDone;
    }

    public int New_Save_Credit_Note(int invID, int ConId, string Credit_Note_Date, string Credit_Note_NO, double Net_Amount
        , double grossVat_Amount, double Gross_Amount, decimal VAT_RATE, string subContID, string Description, string Credit_Amount, string ManagementFee, string Vat_Amount,
        string netAmount)
    {
        int Credit_Note_Id;

        // Call type 21 saves a credit-note header and one detail in a single request.
        // grossVat_Amount fills @Vat_Amount, the header VAT. The string Vat_Amount and netAmount
        // fill @Detail_Vat_Amount and @Detail_Net_Amount, so the two VAT arguments must not be
        // swapped.
        Credit_Note_Id = objDBAccess.RunSPReturnInteger("teltatix_spCreditNotes", new SqlParameter("@Call_Type", 21), new SqlParameter("@Invoice_Id", invID), 
            new SqlParameter("@cONTRACTORiD", ConId),
            new SqlParameter("@Credit_Note_Date", Credit_Note_Date),
            new SqlParameter("@Credit_Note_No", Credit_Note_NO),
            new SqlParameter("@Net_Amount", Net_Amount), new SqlParameter("@Vat_Amount", grossVat_Amount),
            new SqlParameter("@Gross_Amount", Gross_Amount), new SqlParameter("@VAT_RATE", VAT_RATE),
            new SqlParameter("@Sub_Contractor_Id", subContID), new SqlParameter("@Description", Description), new SqlParameter("@Sub_Contractor_Amount", Credit_Amount),
            new SqlParameter("@MANAGEMENT_FEE", ManagementFee), new SqlParameter("@Detail_Vat_Amount", Vat_Amount), new SqlParameter("@Detail_Net_Amount", netAmount)
            );
        return Credit_Note_Id;
    }
    public int InsertCreditNote(int invID,int ConId,string Credit_Note_Date,string Credit_Note_NO,double Net_Amount
        ,double Vat_Amount,double Gross_Amount, decimal VAT_RATE)
    {
        int Credit_Note_Id;

        // Call type 9 saves only the credit-note header with its VAT rate as a decimal. It returns
        // the integer the procedure yields, kept as Credit_Note_Id.
        Credit_Note_Id = objDBAccess.RunSPReturnInteger("teltatix_spCreditNotes", new SqlParameter("@Call_Type", 9), new SqlParameter("@Invoice_Id", invID), new SqlParameter("@cONTRACTORiD", ConId),
                                        new SqlParameter("@Credit_Note_Date", Credit_Note_Date),
                                        new SqlParameter("@Credit_Note_No", Credit_Note_NO),
                                        new SqlParameter("@Net_Amount", Net_Amount), new SqlParameter("@Vat_Amount", Vat_Amount),
                                        new SqlParameter("@Gross_Amount", Gross_Amount), new SqlParameter("@VAT_RATE", VAT_RATE)
                                        );
        return Credit_Note_Id;
    }
    public DataSet GetCreditNoteDetails(int invId, int CallType,int SubContId)
    {
        DataSet myDataSet = new DataSet();
        // Reads credit-note details for an invoice and sub-contractor under the caller's call
        // type.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spCreditNotes", 
            new SqlParameter("@Call_Type", CallType),
            new SqlParameter("@Invoice_Id", invId),
            new SqlParameter("@SUB_CONTRACTOR_ID", SubContId));
        return myDataSet;
    }

    public DataSet GetDebitNoteDetails(int invId, int CallType, int SubContId)
    {
        DataSet myDataSet = new DataSet();
        // Debit-note counterpart of GetCreditNoteDetails, with the same three parameters sent to
        // the debit-note procedure.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spDebitNotes",
            new SqlParameter("@Call_Type", CallType),
            new SqlParameter("@Invoice_Id", invId),
            new SqlParameter("@SUB_CONTRACTOR_ID", SubContId));
        return myDataSet;
    }
    public int DebitNoteDetail(int Call_Type, int Debit_Note_Id, int subContID, string Description, double Vat_Amount,
        double Credit_Amount, int CND_ID, int inv_Id, int user_Id)
    {
        int IsDebitNoteDone;

        // Writes debit-note detail through a caller-chosen call type. Credit_Amount is sent as
        // @Sub_Contractor_Amount and CND_ID as @DEBIT_NOTE_DETAIL_ID, and the integer result is
        // returned.
        IsDebitNoteDone = objDBAccess.RunSPReturnInteger("teltatix_spDebitNotes", new SqlParameter("@Call_Type", Call_Type), new SqlParameter("@DEBIT_NOTE_ID", Debit_Note_Id),
            new SqlParameter("@Sub_Contractor_Id", subContID), new SqlParameter("@Description", Description),
            new SqlParameter("@Vat_Amount", Vat_Amount), new SqlParameter("@Sub_Contractor_Amount", Credit_Amount), 
            new SqlParameter("@DEBIT_NOTE_DETAIL_ID", CND_ID),new SqlParameter("@INVOICE_ID", inv_Id),
            new SqlParameter("@USER_ID", user_Id));
        return IsDebitNoteDone;
    }

    public int InsertDebitNote(int invID, int ConId, string Debit_Note_Date, string Debit_Note_NO, double Net_Amount, double cont_Vat_Amount
        , double Gross_Amount,int subContID,string Description,double Vat_Amount, double Credit_Amount,int CND_ID,double NetAmount,string comany_id,string strFinYearId, double mgtFee, decimal VAT_RATE)
    {
        int Debit_Note_Id;

        // Call type 9 on the debit-note procedure saves header and detail in one request with
        // numeric amounts. cont_Vat_Amount is the contractor-level VAT and Vat_Amount the
        // sub-contractor line VAT, and the result is the id the procedure yields.
        Debit_Note_Id = objDBAccess.RunSPReturnInteger("teltatix_spDebitNotes", new SqlParameter("@Call_Type", 9), new SqlParameter("@Invoice_Id", invID), new SqlParameter("@cONTRACTORiD", ConId),
                                        new SqlParameter("@Debit_Note_Date", Debit_Note_Date),
                                        new SqlParameter("@Debit_Note_No", Debit_Note_NO),
                                        new SqlParameter("@Net_Amount", Net_Amount), new SqlParameter("@CON_VAT_AMOUNT ", cont_Vat_Amount),
                                        new SqlParameter("@Gross_Amount", Gross_Amount),
                                        new SqlParameter("@Sub_Contractor_Id", subContID), new SqlParameter("@Description", Description),
                                        new SqlParameter("@Vat_Amount", Vat_Amount), new SqlParameter("@MgtFee", mgtFee), 
                                        new SqlParameter("@Sub_Contractor_Amount", Credit_Amount), new SqlParameter("@DEBIT_NOTE_DETAIL_ID", CND_ID)
                                        ,new SqlParameter("@NetAmount", NetAmount),new SqlParameter("@COMPANY_ID",comany_id)
                                        ,new SqlParameter("@FinYearId",strFinYearId), new SqlParameter("@VAT_RATE", VAT_RATE)
                                        );
        return Debit_Note_Id;
    }

    public int New_Insert_Debit_Note(int invID, int ConId, string Debit_Note_Date, string Debit_Note_NO, double Net_Amount, double cont_Vat_Amount
        , double Gross_Amount, string subContID, string Description, string Vat_Amount, string Credit_Amount, string mgtFee, string NetAmount, int CND_ID, string comany_id, string strFinYearId, decimal VAT_RATE)
    {
        int Debit_Note_Id;

        // Call type 14 saves header and detail like InsertDebitNote, but the sub-contractor id,
        // line VAT, amount, fee and net amount are sent as strings, and the company id is text.
        Debit_Note_Id = objDBAccess.RunSPReturnInteger("teltatix_spDebitNotes", new SqlParameter("@Call_Type", 14), new SqlParameter("@Invoice_Id", invID), new SqlParameter("@cONTRACTORiD", ConId),
                                        new SqlParameter("@Debit_Note_Date", Debit_Note_Date),
                                        new SqlParameter("@Debit_Note_No", Debit_Note_NO),
                                        new SqlParameter("@Net_Amount", Net_Amount), new SqlParameter("@CON_VAT_AMOUNT ", cont_Vat_Amount),
                                        new SqlParameter("@Gross_Amount", Gross_Amount),
                                        new SqlParameter("@Sub_Contractor_Id", subContID), new SqlParameter("@Description", Description),
                                        new SqlParameter("@Vat_Amount", Vat_Amount), new SqlParameter("@MgtFee", mgtFee),
                                        new SqlParameter("@Sub_Contractor_Amount", Credit_Amount),
                                        new SqlParameter("@NetAmount", NetAmount), new SqlParameter("@DEBIT_NOTE_DETAIL_ID", CND_ID)
                                        , new SqlParameter("@COMPANY_ID", comany_id), new SqlParameter("@FinYearId", strFinYearId), new SqlParameter("@VAT_RATE", VAT_RATE)
                                        );
        return Debit_Note_Id;
    }
    //Credit_Note_Detail_Enquiry
    public DataSet GetDebit_Note_Details_Listing(int COntractor_Id, int CAll_Type, int SubContId,int Company_Id)
    {
        DataSet Debit_Note_Detail = new DataSet();
        // Lists debit notes for a contractor, sub-contractor and company under the caller's call
        // type.
        Debit_Note_Detail = objDBAccess.RunSPReturnDataSet("teltatix_spDebitNotes", new SqlParameter("@Call_Type", CAll_Type), new SqlParameter("@cONTRACTORiD", COntractor_Id),
                                        new SqlParameter("@COMPANY_ID", Company_Id), new SqlParameter("@SUB_CONTRACTOR_ID", SubContId));
        return Debit_Note_Detail;
    }

    public void UpDateCancel_Flag_Debit_Note(int Debit_Note_ID)
    {
        // Call type 6 on the debit-note procedure marks one debit note cancelled by its id.
        objDBAccess.RunSP("teltatix_spDebitNotes", new SqlParameter("@Debit_Note_ID", Debit_Note_ID), new SqlParameter("@Call_Type", 6));
    }

    //View Debit_Note_Details
    public DataSet SelectDebit_Note_Detail_Preview(int Debit_Note_Id)
    {
        DataSet Debit_Note_Detail = new DataSet();
        // Call type 7 reads one debit note for preview.
        Debit_Note_Detail = objDBAccess.RunSPReturnDataSet("teltatix_spDebitNotes",
            new SqlParameter("@Call_Type", 7), new SqlParameter("@Debit_Note_ID", Debit_Note_Id));
        return Debit_Note_Detail;
    }

    #region "Bulk Upload"

    public int getSubContractor(string str_No_Of_Invoices,string str_Contractor_ID,string str_Sub_Contrator_Ids,   Repeater objGenericRepeater)
    {
        // Fetches the session object first, because the stored search table is written back into
        // it after the query.
        Invoicing_Info_Session objInvoicing_Session = (Invoicing_Info_Session)User_Sessions.GetSession("Invoicing_Info_Session");
        int recordCount = 0;
        // Disposes and clears the previous search tables before the new query, so the last result
        // replaces them rather than sitting beside them.
        DistroySearchTable();
        DataSet myDataSetTemp;
        // Sends the invoice count, contractor id and comma-style id list through mySPTrim with
        // call type "1".
        myDataSetTemp = objDBAccess.RunSPReturnDataSet("teltatix_spSubContractorInvoices", new SqlParameter("@no_Of_Invoices", objDataValidation.mySPTrim(str_No_Of_Invoices)), new SqlParameter("@MASTER_ID", objDataValidation.mySPTrim(str_Contractor_ID)),
            new SqlParameter("@NEW_SUB_CONTRACTOR_IDS", objDataValidation.mySPTrim(str_Sub_Contrator_Ids)), new SqlParameter("@CallType", "1"));
        
        // Tables[0] is read directly, so at least one result set must come back. An empty first
        // table leaves the repeater's visibility as it was and returns 0.
        if (myDataSetTemp.Tables[0] != null)
        {
            if (myDataSetTemp.Tables[0].Rows.Count > 0)
            {
                dt = myDataSetTemp.Tables[0];
                
                int row_Count = dt.Rows.Count;
                if (row_Count > 0)
                {
                    recordCount = row_Count;
                    objGenericRepeater.Visible = true;
                    objGenericRepeater.DataSource = dt;
                    objGenericRepeater.DataBind();
                    // The session, the field dt and the repeater now hold the same table object.
                    // The next DistroySearchTable call disposes it through the session.
                    objInvoicing_Session.SEARCH_EXISTS = dt;


                }
                else
                {
                    objGenericRepeater.Visible = false;
                }
            }
        }
        return recordCount;

    }

    public int searchSubContractor(string str_Contractor_ID, string str_FirstName, string str_Last_Name, Repeater objGenericRepeaterExits, Repeater objGenericRepeaterNotExits, string strRecordType, string strUserId, string CallType)
    {
       // A local DataValidation is used here in place of the shared field; both trim the three
       // search strings the same way.
       DataValidation objValidate = new DataValidation();
        int recordCount = 0;
        DataSet myDataSetTemp;
        myDataSetTemp = objDBAccess.RunSPReturnDataSet("teltatix_spSubContractorInvoices",
            new SqlParameter("@MASTER_ID", objValidate.mySPTrim(str_Contractor_ID)),
            new SqlParameter("@FIRST_NAME", objValidate.mySPTrim(str_FirstName)),
            new SqlParameter("@LAST_NAME",objValidate.mySPTrim(str_Last_Name)),
            new SqlParameter("@RECORD_TYPE", strRecordType),
            new SqlParameter("@USER_ID_FK", strUserId),
            new SqlParameter("@CallType", CallType));
        // Clearing runs after the query but before anything is stored, so if the query throws, the
        // earlier session tables are left in place.
        DistroySearchTable();
        if (myDataSetTemp.Tables.Count > 0)
        {
            Invoicing_Info_Session objInvoicing_Session = (Invoicing_Info_Session)User_Sessions.GetSession("Invoicing_Info_Session");

            // The first table holds matches that exist and fills the first repeater. It is also
            // stored as SEARCH_EXISTS.
            if (myDataSetTemp.Tables[0].Rows.Count > 0)
            {
                objGenericRepeaterExits.Visible = true;
                objGenericRepeaterExits.DataSource = myDataSetTemp.Tables[0];
                objGenericRepeaterExits.DataBind();

                objInvoicing_Session.SEARCH_EXISTS = myDataSetTemp.Tables[0];
            }
            else
            {
                objGenericRepeaterExits.Visible = false;
            }

            // Tables[1] is read whenever any table came back, so the procedure must return both
            // result sets together. It fills the second repeater and SEARCH_NOT_EXISTS.
            if (myDataSetTemp.Tables[1].Rows.Count > 0)
            {
                objGenericRepeaterNotExits.Visible = true;
                objGenericRepeaterNotExits.DataSource = myDataSetTemp.Tables[1];
                objGenericRepeaterNotExits.DataBind();

                objInvoicing_Session.SEARCH_NOT_EXISTS = myDataSetTemp.Tables[1];
            }
            else
            {
                objGenericRepeaterNotExits.Visible = false;
            }
            // The returned count adds both tables: 3 existing plus 2 not-existing matches give 5.
            recordCount = myDataSetTemp.Tables[0].Rows.Count + myDataSetTemp.Tables[1].Rows.Count;
        }

        


        return recordCount;
    }

    /// <summary>
    /// Releases both session search tables, disposing each one that is set and nulling its slot, so
    /// later null checks treat the search as empty. It is safe to call twice in a row because the
    /// second call finds both slots null.
    /// </summary>
    private void DistroySearchTable()
    {
        Invoicing_Info_Session objInvoicing_Session = (Invoicing_Info_Session)User_Sessions.GetSession("Invoicing_Info_Session");
        if (objInvoicing_Session.SEARCH_EXISTS != null)
        {
            objInvoicing_Session.SEARCH_EXISTS.Dispose();
            objInvoicing_Session.SEARCH_EXISTS = null;
        }
        if (objInvoicing_Session.SEARCH_NOT_EXISTS != null)
        {
            objInvoicing_Session.SEARCH_NOT_EXISTS.Dispose();
            objInvoicing_Session.SEARCH_NOT_EXISTS = null;
        }
    }

    public string addNewSubContractor(string str_First_Name, string str_Last_Name, string str_Contractor_ID, string str_Contractor_Code, string str_Contractor_Rate,string TPIN,int CompanyID,string CallType, int userId)
    {
        string Result = string.Empty;
        // Adds a sub-contractor through the invoice-info procedure using the caller's call type.
        // Names, contractor id, code, rate and TPIN are trimmed by mySPTrim; company and user ids
        // go as ints.
        dt = objDBAccess.RunSPReturnDataTable("teltatix_spGetInvoiceInfo",
            new SqlParameter("@FIRST_NAME", objDataValidation.mySPTrim(str_First_Name))
            , new SqlParameter("@LAST_NAME", objDataValidation.mySPTrim(str_Last_Name))
            , new SqlParameter("@CONTRACTOR_ID", objDataValidation.mySPTrim(str_Contractor_ID))
            , new SqlParameter("@SUB_CONTRACTOR_CODE", objDataValidation.mySPTrim(str_Contractor_Code))
            , new SqlParameter("@SUB_CONTRACTOR_RATE", objDataValidation.mySPTrim(str_Contractor_Rate))
            , new SqlParameter("@TPIN", objDataValidation.mySPTrim(TPIN))
            , new SqlParameter("@COMPANY_ID", CompanyID)
            , new SqlParameter("@CallType", CallType)
            , new SqlParameter("@User_Id", userId)
            );
        // Result is the SUCCESS column of the first row as text, or an empty string when no row
        // comes back.
        if (dt.Rows.Count > 0)
        {
            Result = dt.Rows[0]["SUCCESS"].ToString();
        }
        // The shared dt field is disposed and nulled after use, so any table an earlier call
        // returned from the field is disposed too if it was still the same object.
        if (dt != null)
        {
            dt.Dispose();
        }
        dt = null;
        

        return Result;
    }
    public string insertNewTemplate(string str_Sub_Contractor_ID, string str_Contarctor_ID, string str_Code, string str_Rate,string CallType)
    {
        string Result = string.Empty;

        SqlDataReader sqlDr;

        // Reads a single SUCCESS value from the invoice-info procedure for a sub-contractor,
        // contractor, code and rate.
        sqlDr = objDBAccess.RunSPReturnDR("teltatix_spGetInvoiceInfo",
            new SqlParameter("@MASTER_ID", objDataValidation.mySPTrim(str_Sub_Contractor_ID))
            , new SqlParameter("@CONTRACTOR_ID", objDataValidation.mySPTrim(str_Contarctor_ID))
            , new SqlParameter("@SUB_CONTRACTOR_CODE", objDataValidation.mySPTrim(str_Code)) 
            , new SqlParameter("@SUB_CONTRACTOR_RATE", objDataValidation.mySPTrim(str_Rate))
            , new SqlParameter("@CallType", CallType)
            );
        if (sqlDr.Read())
        {
            Result =sqlDr["SUCCESS"].ToString();
        }
        // Closing the reader releases its connection. An empty result leaves Result as an empty
        // string.
        if (!sqlDr.IsClosed)
        {
            sqlDr.Close();

        }


        return Result;

    }

    public string insertIntoInvoice(string str_Sub_Contractor_ID, string str_Contarctor_ID, string SubyCode, string CallType)
    {
        string Result = string.Empty;

        SqlDataReader sqlDr;

        // Same shape as insertNewTemplate without the rate. The code SubyCode is sent as given,
        // without mySPTrim.
        sqlDr = objDBAccess.RunSPReturnDR("teltatix_spGetInvoiceInfo",
            new SqlParameter("@MASTER_ID", objDataValidation.mySPTrim(str_Sub_Contractor_ID))
            , new SqlParameter("@CONTRACTOR_ID", objDataValidation.mySPTrim(str_Contarctor_ID))
            , new SqlParameter("@SUB_CONTRACTOR_CODE", SubyCode)
            , new SqlParameter("@CallType", CallType)
            );
        // Only the first row's SUCCESS value is read; no row gives an empty string.
        if (sqlDr.Read())
        {
            Result = sqlDr["SUCCESS"].ToString();
        }
        if (!sqlDr.IsClosed)
        {
            sqlDr.Close();

        }


        return Result;

    }

    /// <summary>
    /// Builds an identifier from the first letter of each name and a random six-digit number drawn
    /// from the platform's cryptographic random generator.
    /// </summary>
    public string GenerateTPIN(string FirstName, string LastName)
    {
        byte[] randomBytes = new byte[4];
        using (System.Security.Cryptography.RandomNumberGenerator objRandomGenerator = System.Security.Cryptography.RandomNumberGenerator.Create())
        {
            objRandomGenerator.GetBytes(randomBytes);
        }
        // The unsigned value taken modulo 888888 lies in 0..888887, so the number lies in
        // 111111..999998 and always has six digits. A raw value of 1000000 gives 111112, plus
        // 111111, which is 222223.
        int randomNumber = 111111 + (int)(BitConverter.ToUInt32(randomBytes, 0) % 888888);
        // Both names must be non-empty, or Substring(0, 1) throws. "Ann" and "Lee" with 222223
        // give "AL222223".
        string TPIN = FirstName.Substring(0, 1) + LastName.Substring(0, 1) + Convert.ToString(randomNumber);
        return TPIN;
    }
		
    public DataTable getNewSubContractor(string str_IDs, string str_Contractor_ID)
    {
        // Call type "5" reads the sub-contractors listed in str_IDs for a contractor into the
        // shared dt field, which is also returned.
        dt = objDBAccess.RunSPReturnDataTable("teltatix_spSubContractorInvoices", new SqlParameter("@MASTER_ID", objDataValidation.mySPTrim(str_Contractor_ID)), new SqlParameter("@NEW_SUB_CONTRACTOR_IDS", objDataValidation.mySPTrim(str_IDs)), new SqlParameter("@CallType", "5"));
        return dt;
        
    }

    public DataSet getInvoiceDetails(string str_Invoice_ID,string CALLTYPE)
    {
        DataSet myDataSet;

        // This overload passes its call type as @CALLTYPE, trimmed, together with the invoice id.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spSubContractorInvoices", new SqlParameter("@INVOICE_ID", objDataValidation.mySPTrim(str_Invoice_ID)), new SqlParameter("@CALLTYPE", objDataValidation.mySPTrim(CALLTYPE)));
        return myDataSet;

    }

    public DataTable getInvoiceDetails(string RECORD_TYPE,string CONTRACTOR_ID,string USER_ID,string CALLTYPE )
    {
        DataTable Dt;

        // The four-argument overload returns only the first table and names its call type
        // parameter @CallType. It filters by record type, contractor and user.
        Dt = objDBAccess.RunSPReturnDataTable("teltatix_spSubContractorInvoices", new SqlParameter("@RECORD_TYPE", objDataValidation.mySPTrim(RECORD_TYPE)), new SqlParameter("@MASTER_ID", objDataValidation.mySPTrim(CONTRACTOR_ID)), new SqlParameter("@USER_ID_FK", objDataValidation.mySPTrim(USER_ID)),  new SqlParameter("@CallType", objDataValidation.mySPTrim(CALLTYPE)));
        return Dt;
    }

    public int getSubContractorFromTemplate(string str_Contractor_ID, Repeater objGenericRepeater, Label lbl_Message)
    {
        // The session object is fetched first because the new table is stored in it below.
        Invoicing_Info_Session objInvoicing_Session = (Invoicing_Info_Session)User_Sessions.GetSession("Invoicing_Info_Session");
        DistroySearchTable();
        int recordCount = 0;

        // Call type "6" lists the contractor's template sub-contractors into the shared dt field.
        dt = objDBAccess.RunSPReturnDataTable("teltatix_spSubContractorInvoices", 
            new SqlParameter("@MASTER_ID", objDataValidation.mySPTrim(str_Contractor_ID)), 
            new SqlParameter("@CallType", "6")
            );
        // This second clear runs after the query, so session tables are released even if the first
        // clear was followed by another store in between.
        DistroySearchTable(); 
        // An empty result hides the repeater, writes the not-found message and returns 0. Nothing
        // is then stored in the session.
        if (dt.Rows.Count > 0)
        {
            objInvoicing_Session.SEARCH_EXISTS  = dt;
            // The message shows the row count, for example "4 record(s) found.".
            lbl_Message.Text = dt.Rows.Count + " record(s) found.";
            objGenericRepeater.Visible = true;            
            objGenericRepeater.DataSource = dt;
            objGenericRepeater.DataBind(); 
            recordCount = dt.Rows.Count;
        }
        else
        {
            objGenericRepeater.Visible = false;
            // The label text carries inline HTML, so the red colour depends on the label rendering
            // its text unencoded.
            lbl_Message.Text = "<font color='red'>No record found.</font>";
        }
        return recordCount;
    }

    public string getInvoiceNumber(string str_Contractor_ID)
    {
        string Result = string.Empty;

        SqlDataReader sqlDr;

        // Reads the INVOICE_NUMBER column of the first row for the contractor; an empty result
        // gives an empty string. The reader is closed before returning.
        sqlDr = objDBAccess.RunSPReturnDR("teltatix_GetInvoiceNumber",
            new SqlParameter("@MASTER_ID", objDataValidation.mySPTrim(str_Contractor_ID)));
        if (sqlDr.Read())
        {
            Result = sqlDr["INVOICE_NUMBER"].ToString();
        }
        sqlDr.Close();

        return Result;
    }

    public int createInvoice(string INVOICE_ID,string MASTER_ID,string COMPANY_ID,string INVOICE_NUMBER,string INVOICE_DATE,string NARRATION_LINE,string VAT_RATE,
        string IS_SUBCONTRACTOR_NAME_DISPLAY, string IS_SUB_CONTRACTOR_CODE_DISPLAY, string NOTES, string NET_AMOUNT, string VAT_AMOUNT, string GROSS_AMOUNT, string CREATION_USER,
        string INVOICE_DETAIL_ID, string SUB_CONTRACTOR_ID,string SUB_CONTRACTOR_CODE, string SUB_CONTRACTOR_INVOICE_AMOUNT,string UPDATE_REASON,string INVOICE_TYPE
        , string str_Commission, string str_Input_Vat, string str_Amount_Payable, string str_Sub_Total_Invoice_Amount, string str_Total_Commission, string str_Total_Input_Vat, string INVOICE_INFO)
    {
        // Creates or updates an invoice through one call. The header ints and singles are
        // converted from text here, while the line and total values pass through as trimmed
        // strings. The returned SUCCESS value becomes the method result.
        int Result = 0;
        SqlDataReader sqlDr;

        // Convert.ToInt32, ToSingle and ToInt16 throw on text that does not parse. CREATION_USER
        // must fit a short (at most 32767), so bad input fails before the procedure runs.
        sqlDr = objDBAccess.RunSPReturnDR("teltatix_spCreateInvoice", new SqlParameter("@INVOICE_ID", Convert.ToInt32(INVOICE_ID))
            , new SqlParameter("@MASTER_ID", Convert.ToInt32(MASTER_ID))
            , new SqlParameter("@COMPANY_ID", Convert.ToInt32(COMPANY_ID))
            , new SqlParameter("@INVOICE_NUMBER", objDataValidation.mySPTrim(INVOICE_NUMBER))
            , new SqlParameter("@INVOICE_DATE", objDataValidation.mySPTrim(INVOICE_DATE))
            , new SqlParameter("@NARRATION_LINE", objDataValidation.mySPTrim(NARRATION_LINE))
            , new SqlParameter("@VAT_RATE", Convert.ToSingle(VAT_RATE))
            , new SqlParameter("@IS_SUBCONTRACTOR_NAME_DISPLAY", Convert.ToInt16(IS_SUBCONTRACTOR_NAME_DISPLAY))
            , new SqlParameter("@IS_SUB_CONTRACTOR_CODE_DISPLAY", Convert.ToInt16(IS_SUB_CONTRACTOR_CODE_DISPLAY))
            , new SqlParameter("@NOTES", objDataValidation.mySPTrim(NOTES))
            , new SqlParameter("@NET_AMOUNT", Convert.ToSingle(NET_AMOUNT))
            , new SqlParameter("@VAT_AMOUNT", Convert.ToSingle(VAT_AMOUNT))
            , new SqlParameter("@GROSS_AMOUNT", Convert.ToSingle(GROSS_AMOUNT))
            , new SqlParameter("@CREATION_USER", Convert.ToInt16(CREATION_USER))
            , new SqlParameter("@INVOICE_DETAIL_ID", objDataValidation.mySPTrim(INVOICE_DETAIL_ID))
            , new SqlParameter("@SUB_CONTRACTOR_ID", objDataValidation.mySPTrim(SUB_CONTRACTOR_ID))
            , new SqlParameter("@SUB_CONTRACTOR_CODE", objDataValidation.mySPTrim(SUB_CONTRACTOR_CODE))
            , new SqlParameter("@SUB_CONTRACTOR_INVOICE_AMOUNT", objDataValidation.mySPTrim(SUB_CONTRACTOR_INVOICE_AMOUNT))
            , new SqlParameter("@UPDATE_REASON", objDataValidation.mySPTrim(UPDATE_REASON))
            , new SqlParameter("@INVOICE_TYPE", objDataValidation.mySPTrim(INVOICE_TYPE))
            , new SqlParameter("@COMMISSION", objDataValidation.mySPTrim(str_Commission))
            , new SqlParameter("@INPUT_VAT", objDataValidation.mySPTrim(str_Input_Vat))
            , new SqlParameter("@AMOUNT_PAYABLE", objDataValidation.mySPTrim(str_Amount_Payable))
            , new SqlParameter("@TOTAL_INVOICE_AMOUNT", objDataValidation.mySPTrim(str_Sub_Total_Invoice_Amount))
            , new SqlParameter("@TOTAL_COMMISSION", objDataValidation.mySPTrim(str_Total_Commission))
            , new SqlParameter("@TOTAL_INPUT_VAT", objDataValidation.mySPTrim(str_Total_Input_Vat))
            , new SqlParameter("@INVOICE_INFO", objDataValidation.mySPTrim(INVOICE_INFO))
            );
        if (sqlDr.Read())
        {
            // int.Parse throws if SUCCESS is not an integer. No row leaves Result at 0.
            Result = int.Parse(sqlDr["SUCCESS"].ToString());
        }
        sqlDr.Close();

        return Result;
    }

    public DataSet getInvoiceDetails(string str_Invoice_ID)
    {
        DataSet myDataSet;

        // A different procedure from the other getInvoiceDetails overloads, keyed only by the
        // trimmed invoice id.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spGetInovoiceDetails", new SqlParameter("@INVOICE_ID", objDataValidation.mySPTrim(str_Invoice_ID)));
        return myDataSet;
    }

    public DataSet getInvoiceUpdateHistory(string str_InvoiceID, string CallType)
    {
        DataSet myDataSet;

        // The id argument is sent as @INVOICE_HISTORY_ID, so callers pass a history id even though
        // the parameter is named for an invoice.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spGetInoiveUpdateHistory",
            new SqlParameter("@INVOICE_HISTORY_ID", objDataValidation.mySPTrim(str_InvoiceID))
            , new SqlParameter("@CALL_TYPE", CallType));
        return myDataSet;
    }

    /// <summary>
    /// ///////////////BulkUpload/////////////////////////
    /// </summary>
    public DataTable getSubContractorDetailImportedByFile(string str_Contractor_ID)
    {
        
        // Reads the sub-contractor list imported for a contractor into the shared dt field and
        // returns it.
        dt = objDBAccess.RunSPReturnDataTable("teltatix_spGetSubContractorListByExcel", new SqlParameter("@CONTRACTOR_ID", objDataValidation.mySPTrim(str_Contractor_ID)));
        return dt;

    }

    public void DeleteAllInvoices()
    {
        // Deletes every row of AUTOMATIC_INVOICE, with no filter by user or contractor.
        objDBAccess.RunSQL("DELETE FROM AUTOMATIC_INVOICE");
    }


    public DataTable getSubContractorDetailImportedByFile(string str_Contractor_ID,string VatRate, string UserID)
    {

        // Same procedure as the one-argument overload, with a VAT rate and user id added, all
        // trimmed by mySPTrim.
        dt = objDBAccess.RunSPReturnDataTable("teltatix_spGetSubContractorListByExcel",
            new SqlParameter("@CONTRACTOR_ID", objDataValidation.mySPTrim(str_Contractor_ID)), 
            new SqlParameter("@VAT_RATE", objDataValidation.mySPTrim(VatRate)), 
            new SqlParameter("@USEr_ID", objDataValidation.mySPTrim(UserID))
            );
        return dt;

    }

    /// <summary>
    /// Defines the selection table that AssignValues, FindRow and the GetCurrent/RemoveUnChecked
    /// helpers work on. Its column names are the keys those methods write.
    /// </summary>
    public DataTable CreateTableStructure()
    {
        DataTable DTable = new DataTable();
        DTable.Columns.Add("INVOICE_DETAIL_ID", typeof(string));
        DTable.Columns.Add("SUB_CONTRACTOR_ID", typeof(int));
        DTable.Columns.Add("REGISTRATION_NUMBER", typeof(string));
        DTable.Columns.Add("SUB_CONTRACTOR_CODE", typeof(string));
        DTable.Columns.Add("SUB_CONTRACTOR_NAME", typeof(string));
        DTable.Columns.Add("INVOICE_AMOUNT", typeof(float));
        DTable.Columns.Add("MANAGEMENT_FEE_TYPE", typeof(bool));
        DTable.Columns.Add("MANAGEMENT_FEE_VALUE", typeof(float));
        DTable.Columns.Add("COMMISSION", typeof(float));
        DTable.Columns.Add("IS_VAT", typeof(bool));
        DTable.Columns.Add("VAT_RATE", typeof(float));
        DTable.Columns.Add("SUB_VAT_AMOUNT", typeof(float));
        DTable.Columns.Add("SUB_GROSS_PAYABLE_AMOUNT", typeof(float));
        DTable.Columns.Add("STATUS", typeof(bool));
        // Holds markup text rather than a flag. The extended AssignValues and the four-argument
        // GetCurrentSubContractorDetails write checked = "true" here for selected rows and an
        // empty string otherwise.
        DTable.Columns.Add("checked", typeof(string));



        return DTable;
    }


    /// <summary>
    /// Appends one selection row with STATUS set from the checkbox. The string values are converted
    /// to the typed columns when assigned, so fee value and VAT rate must parse as numbers and fee
    /// type and VAT flag as booleans.
    /// </summary>
    private void AssignValues(DataTable DTable, string INVOICE_DETAIL_ID, string SUB_CONTRACTOR_ID, string REGISTRATION_NUMBER, string SUB_CONTRACTOR_CODE, string SUB_CONTRACTOR_NAME, string MANAGEMENT_FEE_TYPE, string MANAGEMENT_FEE_VALUE
        , string IS_VAT, string VAT_RATE, bool STATUS)
    {
        DataRow DR_Seletected_Sub_Contractor = null;
        DR_Seletected_Sub_Contractor = DTable.NewRow();

        // Trim on the id, code, name and rate means none of those may be null.
        DR_Seletected_Sub_Contractor["INVOICE_DETAIL_ID"] = INVOICE_DETAIL_ID.Trim();
        DR_Seletected_Sub_Contractor["REGISTRATION_NUMBER"] = REGISTRATION_NUMBER;
        DR_Seletected_Sub_Contractor["SUB_CONTRACTOR_ID"] = SUB_CONTRACTOR_ID.Trim();
        DR_Seletected_Sub_Contractor["SUB_CONTRACTOR_CODE"] = SUB_CONTRACTOR_CODE.Trim();
        DR_Seletected_Sub_Contractor["SUB_CONTRACTOR_NAME"] = SUB_CONTRACTOR_NAME.Trim();
        DR_Seletected_Sub_Contractor["MANAGEMENT_FEE_TYPE"] = MANAGEMENT_FEE_TYPE;
        DR_Seletected_Sub_Contractor["MANAGEMENT_FEE_VALUE"] = MANAGEMENT_FEE_VALUE;
        DR_Seletected_Sub_Contractor["IS_VAT"] = IS_VAT;
        DR_Seletected_Sub_Contractor["VAT_RATE"] = VAT_RATE.Trim();
        DR_Seletected_Sub_Contractor["STATUS"] = STATUS;
        DTable.Rows.Add(DR_Seletected_Sub_Contractor);

    }

    /// <summary>
    /// Public form used by the four-argument GetCurrentSubContractorDetails. It also fills the four
    /// amount columns and writes the checked markup text, but leaves STATUS unset.
    /// </summary>
    public void AssignValues(DataTable DTable, string INVOICE_DETAIL_ID, string SUB_CONTRACTOR_ID, string REGISTRATION_NUMBER, string SUB_CONTRACTOR_CODE, string SUB_CONTRACTOR_NAME, string MANAGEMENT_FEE_TYPE, string MANAGEMENT_FEE_VALUE
        , string IS_VAT, string VAT_RATE, bool STATUS, string INVOICE_AMOUNT, string COMMISSION, string SUB_VAT_AMOUNT, string SUB_GROSS_PAYABLE_AMOUNT)
               
    {
        DataRow DR_Seletected_Sub_Contractor = null;
        DR_Seletected_Sub_Contractor = DTable.NewRow();

        DR_Seletected_Sub_Contractor["INVOICE_DETAIL_ID"] = INVOICE_DETAIL_ID.Trim();
        DR_Seletected_Sub_Contractor["REGISTRATION_NUMBER"] = REGISTRATION_NUMBER;
        DR_Seletected_Sub_Contractor["SUB_CONTRACTOR_ID"] = SUB_CONTRACTOR_ID.Trim();
        DR_Seletected_Sub_Contractor["SUB_CONTRACTOR_CODE"] = SUB_CONTRACTOR_CODE.Trim();
        DR_Seletected_Sub_Contractor["SUB_CONTRACTOR_NAME"] = SUB_CONTRACTOR_NAME.Trim();
        DR_Seletected_Sub_Contractor["MANAGEMENT_FEE_TYPE"] = MANAGEMENT_FEE_TYPE;
        DR_Seletected_Sub_Contractor["MANAGEMENT_FEE_VALUE"] = MANAGEMENT_FEE_VALUE;
        DR_Seletected_Sub_Contractor["IS_VAT"] = IS_VAT;
        DR_Seletected_Sub_Contractor["VAT_RATE"] = VAT_RATE.Trim();
        // A true STATUS writes checked = "true" (with the double quotes) into the row; false
        // writes an empty string.
        DR_Seletected_Sub_Contractor["checked"] = (STATUS == true ? "checked = " + '"' + "true" + '"' : "");
        DR_Seletected_Sub_Contractor["INVOICE_AMOUNT"] = INVOICE_AMOUNT;
        DR_Seletected_Sub_Contractor["COMMISSION"] = COMMISSION;
        DR_Seletected_Sub_Contractor["SUB_VAT_AMOUNT"] = SUB_VAT_AMOUNT;
        DR_Seletected_Sub_Contractor["SUB_GROSS_PAYABLE_AMOUNT"] = SUB_GROSS_PAYABLE_AMOUNT;
        DTable.Rows.Add(DR_Seletected_Sub_Contractor);

    }

    /// <summary>
    /// Adds repeater rows that are not yet in DTable. Rows already present are left unchanged here,
    /// even if their checkbox changed. Does nothing when the repeater is hidden, and returns the
    /// same table it received.
    /// </summary>
    public DataTable GetCurrentSubContractorDetails(DataTable DTable, Repeater rpt_Sub_Contractor_List, bool IsChecked)
    {
        if (rpt_Sub_Contractor_List.Visible)
        {
            for (int i = 0; i < rpt_Sub_Contractor_List.Items.Count; i++)
            {
                RepeaterItem RptrItm_Sub_Contractor = rpt_Sub_Contractor_List.Items[i];
                HtmlInputCheckBox inputcbx_SubContractorID = (HtmlInputCheckBox)RptrItm_Sub_Contractor.FindControl("inputcbx_SubContractor_ID");

                string current_Value = inputcbx_SubContractorID.Value;
                // The checkbox value packs seven fields joined by '_': [0] sub-contractor id, [1]
                // fee type, [2] fee value, [3] VAT flag, [4] VAT rate, [5] registration number,
                // [6] invoice detail id. A value with fewer than seven parts throws on the indexes
                // below.
                string[] current_Value_Splitted = current_Value.Split('_');
                Label lbl_Name = (Label)RptrItm_Sub_Contractor.FindControl("lbl_Name");
                Label lbl_Code = (Label)RptrItm_Sub_Contractor.FindControl("lbl_Code");
                // Matching is on the id text alone, so each sub-contractor appears in DTable at
                // most once through this method.
                int Index = FindRow(DTable, "SUB_CONTRACTOR_ID", current_Value_Splitted[0]);
                if (Index < 0)
                {
                    // With IsChecked true only ticked boxes are added. With false every new row is
                    // added and its STATUS records whether the box was ticked.
                    if (IsChecked)
                    {
                        if (inputcbx_SubContractorID.Checked)
                        {
                            AssignValues(DTable, current_Value_Splitted[6], current_Value_Splitted[0], current_Value_Splitted[5], lbl_Code.Text, lbl_Name.Text, current_Value_Splitted[1], current_Value_Splitted[2], current_Value_Splitted[3], current_Value_Splitted[4], inputcbx_SubContractorID.Checked);
                        }
                    }
                    else
                    {
                        AssignValues(DTable, current_Value_Splitted[6], current_Value_Splitted[0], current_Value_Splitted[5], lbl_Code.Text, lbl_Name.Text, current_Value_Splitted[1], current_Value_Splitted[2], current_Value_Splitted[3], current_Value_Splitted[4], inputcbx_SubContractorID.Checked);
                    }
                }
            }
            // AcceptChanges commits the added rows so they count as unchanged afterwards.
            DTable.AcceptChanges();
        }
        return DTable;
    }

    /// <summary>
    /// Brings DTable in line with the checkboxes: a present row whose box is clear is removed, and
    /// an absent row whose box is ticked is added. Does nothing while the repeater is hidden.
    /// </summary>
    public DataTable RemoveUnCheckedSubContractorDetails(DataTable DTable, Repeater rpt_Sub_Contractor_List)
    {
        if (rpt_Sub_Contractor_List.Visible)
        {
            for (int i = 0; i < rpt_Sub_Contractor_List.Items.Count; i++)
            {
                RepeaterItem RptrItm_Sub_Contractor = rpt_Sub_Contractor_List.Items[i];
                HtmlInputCheckBox inputcbx_SubContractorID = (HtmlInputCheckBox)RptrItm_Sub_Contractor.FindControl("inputcbx_SubContractor_ID");

                string current_Value = inputcbx_SubContractorID.Value;
                string[] current_Value_Splitted = current_Value.Split('_');
                Label lbl_Name = (Label)RptrItm_Sub_Contractor.FindControl("lbl_Name");
                Label lbl_Code = (Label)RptrItm_Sub_Contractor.FindControl("lbl_Code");
                int Index = FindRow(DTable, "SUB_CONTRACTOR_ID", current_Value_Splitted[0]);
                if (Index >= 0)
                {
                    
                    if (!inputcbx_SubContractorID.Checked)
                    {
                        // Delete followed by AcceptChanges removes the row at once. Later FindRow
                        // calls then search the shortened table, so the index shift does no harm.
                        DTable.Rows[Index].Delete();
                        DTable.AcceptChanges();
                    }
                }
                else if (Index < 0)
                {
                    if (inputcbx_SubContractorID.Checked)
                    {
                        AssignValues(DTable, current_Value_Splitted[6], current_Value_Splitted[0], current_Value_Splitted[5], lbl_Code.Text, lbl_Name.Text, current_Value_Splitted[1], current_Value_Splitted[2], current_Value_Splitted[3], current_Value_Splitted[4], inputcbx_SubContractorID.Checked);
                    }
                }
            }
            DTable.AcceptChanges();
        }
        return DTable;
        
    }

    /// <summary>
    /// Variant for repeaters whose items carry a hidden input with the packed '_' value and a
    /// checkbox whose id ends with the sub-contractor id. It also carries the typed invoice amount,
    /// commission, input VAT and amount payable into DTable.
    /// </summary>
    public DataTable GetCurrentSubContractorDetails(DataTable DTable, Repeater rpt_Sub_Contractor_List, bool IsChecked, bool Type)
    {
        if (rpt_Sub_Contractor_List.Visible)
        {
            for (int i = 0; i < rpt_Sub_Contractor_List.Items.Count; i++)
            {
                RepeaterItem RptrItm_Sub_Contractor = rpt_Sub_Contractor_List.Items[i];
                HtmlInputHidden inputHdn_SubContractorID = (HtmlInputHidden)RptrItm_Sub_Contractor.FindControl("inputhdn_SubContractor_ID");
                // The checkbox is looked up by "inputcbx_SubContractor_ID" plus field [0] of the
                // hidden value. A missing checkbox yields null rather than an exception.
                HtmlInputCheckBox  inputcbx_SubContractorID = (HtmlInputCheckBox)RptrItm_Sub_Contractor.FindControl("inputcbx_SubContractor_ID" + inputHdn_SubContractorID.Value.Split('_')[0]);
                // Here selection means the item rendered a checkbox at all, not whether it is
                // ticked.
                Boolean CheckBoxVisible = (inputcbx_SubContractorID != null ? true : false);
                Label lbl_Name = (Label)RptrItm_Sub_Contractor.FindControl("lbl_Name");
                Label lbl_Code = (Label)RptrItm_Sub_Contractor.FindControl("lbl_Code");
                Button btn_Search = (Button)RptrItm_Sub_Contractor.FindControl("btn_Search");

                HtmlInputText tbx_InvoiceAmount = (HtmlInputText)RptrItm_Sub_Contractor.FindControl("tbx_Invoice_Amount");    
                HtmlInputText txt_Commission = (HtmlInputText)RptrItm_Sub_Contractor.FindControl("txt_Commission");
                HtmlInputText txt_Input_Vat = (HtmlInputText)RptrItm_Sub_Contractor.FindControl("txt_Input_Vat");
                HtmlInputText txt_Amount_Payable = (HtmlInputText)RptrItm_Sub_Contractor.FindControl("txt_Amount_Payable");

                // A blank box becomes "0", so the float columns always receive a number. Non-blank
                // text is kept untrimmed and must parse.
                string tbx_InvoiceAmount_Value = tbx_InvoiceAmount.Value.Trim().Equals(string.Empty) ? "0" : tbx_InvoiceAmount.Value;
                string txt_Commission_Value = txt_Commission.Value.Trim().Equals(string.Empty) ? "0" : txt_Commission.Value;
                string txt_Input_Vat_Value = txt_Input_Vat.Value.Trim().Equals(string.Empty) ? "0" : txt_Input_Vat.Value;
                string txt_Amount_Payable_Value = txt_Amount_Payable.Value.Trim().Equals(string.Empty) ? "0" : txt_Amount_Payable.Value;


                string current_Value = inputHdn_SubContractorID.Value;
                string[] current_Value_Splitted = current_Value.Split('_');

                int Index = FindRow(DTable, "SUB_CONTRACTOR_ID", current_Value_Splitted[0]);
                // A row not yet present is added only if it has a checkbox when IsChecked is true;
                // with false it is always added.
                if (Index < 0)
                {
                    if (IsChecked)
                    {
                        if (CheckBoxVisible)
                        {
                            AssignValues(DTable, current_Value_Splitted[6], current_Value_Splitted[0], current_Value_Splitted[5], lbl_Code.Text, lbl_Name.Text, current_Value_Splitted[1], current_Value_Splitted[2], current_Value_Splitted[3], current_Value_Splitted[4], CheckBoxVisible, tbx_InvoiceAmount_Value, txt_Commission_Value, txt_Input_Vat_Value, txt_Amount_Payable_Value);
                        }
                    }
                    else
                    {
                        AssignValues(DTable, current_Value_Splitted[6], current_Value_Splitted[0], current_Value_Splitted[5], lbl_Code.Text, lbl_Name.Text, current_Value_Splitted[1], current_Value_Splitted[2], current_Value_Splitted[3], current_Value_Splitted[4], CheckBoxVisible, tbx_InvoiceAmount_Value, txt_Commission_Value, txt_Input_Vat_Value, txt_Amount_Payable_Value);
                    }
                }
                else if (!btn_Search.Visible)
                {

                    // An existing row is refreshed from the item only while that item's search
                    // button is hidden. Otherwise the row keeps its stored values.
                    DTable.Rows[Index]["INVOICE_DETAIL_ID"] = current_Value_Splitted[6];
                    DTable.Rows[Index]["SUB_CONTRACTOR_ID"] = current_Value_Splitted[0];
                    DTable.Rows[Index]["REGISTRATION_NUMBER"] = current_Value_Splitted[5];
                    DTable.Rows[Index]["SUB_CONTRACTOR_CODE"] = lbl_Code.Text;
                    DTable.Rows[Index]["SUB_CONTRACTOR_NAME"] = lbl_Name.Text;
                    DTable.Rows[Index]["INVOICE_AMOUNT"] = tbx_InvoiceAmount_Value;
                    DTable.Rows[Index]["COMMISSION"] = txt_Commission_Value;
                    DTable.Rows[Index]["SUB_VAT_AMOUNT"] = txt_Input_Vat_Value;
                    DTable.Rows[Index]["SUB_GROSS_PAYABLE_AMOUNT"] = txt_Amount_Payable_Value;
                    // Rewrites the checked markup from checkbox presence, so a row whose checkbox
                    // disappears gets an empty string.
                    DTable.Rows[Index]["checked"] = (CheckBoxVisible == true ? "checked = " + '"' + "true" + '"' : "");
                    DTable.AcceptChanges();
                    
                }
            }
            DTable.AcceptChanges();
        }
        return DTable;
    }

    /// <summary>
    /// Linear search returning the index of the first row whose column equals the value, or -1.
    /// Only "SUB_CONTRACTOR_ID" is searched; any other column name returns -1 without looking.
    /// </summary>
    public int FindRow(DataTable DTable, string ColumnName, string ValueToFind)
    {
        int result = -1;
        switch (ColumnName)
        {
            case "SUB_CONTRACTOR_ID":
                for (int i = 0; i < DTable.Rows.Count; i++)
                {
                    // The cell is compared as text, so int 12 matches "12" but not " 12" or "012".
                    if (DTable.Rows[i]["SUB_CONTRACTOR_ID"].ToString().Equals(ValueToFind))
                    {
                        result = i;
                        break;
                    }
                }
                break;
        }
        return result;
    }

    public string MailToContractor(string ContractorID, string InvoiceNumber,int Type)
    {
        // Returns "1" once the mail has been handed to Send_Mail, and "0" when the contractor has
        // no stored address or none passes validation.
        string result = "0";
        MailComponent objMail = new MailComponent();
        // The sender comes from the FromEmail app setting, read through the older
        // ConfigurationSettings API.
        objMail.MailFrom = System.Configuration.ConfigurationSettings.AppSettings.Get("FromEmail");
        StringBuilder sb = new StringBuilder();
        sb.Append("<htm><head><table width=90%><tr><td>Dear User,</td></tr>");
        sb.Append("<tr><td>&nbsp;</td></tr>");
        //Message Type 1 For New Invoice and 2 For Updation
        if (Type == 1)
        {
            // Type 1 gives the created wording and any other value the updated wording. The date
            // is today's server date formatted day/month/year.
            sb.Append("<tr><td>Invoice is created successfully on " + System.DateTime.Now.ToString("dd/MM/yyyy") + " for invoice number : " + InvoiceNumber + " .</td></tr>");
        }
        else
        {
            sb.Append("<tr><td>Invoice is updated successfully on " + System.DateTime.Now.ToString("dd/MM/yyyy") + " for invoice number : " + InvoiceNumber + " .</td></tr>");
        }
        sb.Append("<tr><td><b>Regards, <br>TELTATIX Administrator</b></td></tr>");
        sb.Append("<tr><td>&nbsp;</td></tr></table></head></html>");
        objMail.MailBody = sb.ToString();

        SqlDataReader sqlDr;
        sqlDr = objDBAccess.RunSPReturnDR("teltatix_spGetEmailId", new SqlParameter("@CONTRACTOR_ID", ContractorID));
        // Only the first column of the first row is used, as a comma-separated list of addresses.
        if (sqlDr.Read())
        {
            string strEmail = sqlDr[0].ToString();
            objMail.MailTo = string.Empty;
            objMail.MailCc = string.Empty;
            string[] spltEmail = strEmail.Split(',');
            if(spltEmail.Length > 0)
            {
                for (int i = 0; i < spltEmail.Length; i++)
                {
                    // frmCheck returns an empty string for a valid address, so only passing
                    // entries are used. Entries are not trimmed before the check.
                    if (objDataValidation.frmCheck("email", spltEmail[i], "Invalid email id...", "yes").Length == 0)
                    {
                        // The first valid entry becomes MailTo and each later one is appended to
                        // MailCc with a trailing ';'. For valid A, invalid B and valid C, To is A
                        // and Cc is "C;".
                        if (objMail.MailTo.Equals(string.Empty))
                        {
                            objMail.MailTo = spltEmail[i];
                        }
                        else 
                        { 
                            objMail.MailCc += spltEmail[i] + ";"; 
                        }
                    }
                }
            }

            // Mail is sent only when a To address was found. A fixed copy recipient from the code
            // is then appended to the Cc list.
            if (objMail.MailTo.Length > 0)
            {
                objMail.MailCc = objMail.MailCc + "invoice.copy@mailhost.example;";
                objMail.Send_Mail();
                result = "1";
            }
        }
        sqlDr.Close();
        return result;
    }

    #endregion

    #region Credit Note Business Logic



    public void DeletePreviousInvoiceDetails(string CREATION_USER, string SESSION_ID)
    {
        int creationUser;
        if (int.TryParse(CREATION_USER, out creationUser))
        {
            // Runs only when CREATION_USER parses as an int. It then clears that user's rows from
            // TEMP_INVOICE and TEMP_INVOICE_DETAIL in one batch, keyed on the user alone.
            objDBAccess.RunSQL(@"DELETE FROM TEMP_INVOICE WHERE CREATION_USER = " + creationUser +
                        "  DELETE FROM TEMP_INVOICE_DETAIL WHERE CREATION_USER = " + creationUser);
        }
    }
		
    public int createInvoice(string INVOICE_ID, string CREATION_USER, string SESSION_ID, string UPDATE_REASON, string COMPANY_ID, string strFinYearId)
    {
        int Result=0;
        SqlDataReader sqlDr;

        // Builds the contractor invoice from the rows staged for the session and user. The invoice
        // id and user are converted to int and short here, so bad text throws.
        sqlDr = objDBAccess.RunSPReturnDR("teltatix_spCreateInvoiceForContractor", new SqlParameter("@INVOICE_ID", Convert.ToInt32(INVOICE_ID))
            , new SqlParameter("@CREATION_USER", Convert.ToInt16(CREATION_USER))
            , new SqlParameter("@SESSION_ID", objDataValidation.mySPTrim(SESSION_ID))
            , new SqlParameter("@UPDATE_REASON", objDataValidation.mySPTrim(UPDATE_REASON))
            , new SqlParameter("@COMPANY_ID", objDataValidation.mySPTrim(COMPANY_ID))
            ,new SqlParameter("@FINYEARID",strFinYearId)
            );
        if (sqlDr.Read())
        {
            // TryParse turns a missing or non-numeric SUCCESS into 0 instead of throwing, unlike
            // the 27-argument createInvoice.
            int.TryParse(Convert.ToString(sqlDr["SUCCESS"]), out Result);
        }
        sqlDr.Close();

        return Result;
    }
    public DataSet GetSubConDetails(int inv_id, string CallType)
    {
        DataSet myDataSet = new DataSet();
        // Reads sub-contractor details for credit notes by invoice under the caller's string call
        // type.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spCreditNotes",
            new SqlParameter("@Call_Type", CallType),
            new SqlParameter("@Invoice_Id",inv_id));
        return myDataSet;
    }
    public DataSet GetSubConDetails(int INVOICE_ID,string USER_ID ,string SESSION_ID, string CALL_TYPE)
    {
        DataSet myDataSet = new DataSet();
        // Overload that adds user and session ids to the same credit-note procedure.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spCreditNotes", new SqlParameter("@Invoice_Id", INVOICE_ID),
            new SqlParameter("@USER_ID", USER_ID),
            new SqlParameter("@SESSION_ID", SESSION_ID),
            new SqlParameter("@Call_Type", CALL_TYPE));
        return myDataSet;
    }
    public DataSet GetDebitSubConDetails(int cont_id)
    {
        DataSet myDataSet = new DataSet();
        // Call type 4 on the debit-note procedure reads sub-contractor details for one contractor.
        myDataSet = objDBAccess.RunSPReturnDataSet("[teltatix_spDebitNotes]", new SqlParameter("@Call_Type", 4),
            new SqlParameter("@CONTRACTORID", cont_id));
        return myDataSet;
    }


    public DataSet GetCredit_Note_Details_Listing(int COntractor_Id, int CAll_Type, int SubContId, int company_Id)
    {
        DataSet Credit_Note_Detail = new DataSet();
        // Lists credit notes for a contractor, sub-contractor and company under the caller's call
        // type.
        Credit_Note_Detail = objDBAccess.RunSPReturnDataSet("teltatix_spCreditNotes", new SqlParameter("@Call_Type", CAll_Type), new SqlParameter("@cONTRACTORiD", COntractor_Id),
                                        new SqlParameter("@COMPANY_ID", company_Id), new SqlParameter("@SUB_CONTRACTOR_ID", SubContId));
        return Credit_Note_Detail;
    }
    public void UpDateCancel_Flag_Credit_Note(int Credit_Note_ID)
    {
        // Call type 6 on the credit-note procedure marks one credit note cancelled by its id.
        objDBAccess.RunSP("teltatix_spCreditNotes", new SqlParameter("@Credit_Note_ID", Credit_Note_ID), new SqlParameter("@Call_Type", 6));
    }

    //View Credit_Note_Details
    public DataSet SelectCredit_Note_Detail_Preview(int Credit_Note_Id)
    {
        DataSet Credit_Note_Detail = new DataSet();
        // Call type 7 reads one credit note for preview.
        Credit_Note_Detail = objDBAccess.RunSPReturnDataSet("teltatix_spCreditNotes",
            new SqlParameter("@Call_Type", 7), new SqlParameter("@Credit_Note_ID", Credit_Note_Id));
        return Credit_Note_Detail;
    }

    public DataSet SelectInvoice_Detail_For_Credit_Notes_Contractor(DataGrid objGenricDataGrid, int calltype, Label objlblwarning, int contractorId, string OrderBy, int Company_ID)
    {
        // Contractor-level list of invoices for credit notes. Unlike the other grid helpers it
        // writes the count into the label and calls neither PageReset nor a hidden flag.
        DataSet ds = new DataSet();
        DataView dv;

        ds = objDBAccess.RunSPReturnDataSet("teltatix_spCreditNotes", new SqlParameter("@Call_Type", calltype), new SqlParameter("@Company_ID", Company_ID), new SqlParameter("@CONTRACTORID", contractorId));
        if (ds.Tables[0].Rows.Count > 0)
        {
            dv = ds.Tables[0].DefaultView;
            if (OrderBy != "")
            {
                dv.Sort = OrderBy;
            }


            if (dv.Count > 0)
            {
                // Label text carries the count, for example 7 rows give "7 record(s) found.".
                objlblwarning.Text = dv.Count + " record(s) found.";
                objGenricDataGrid.DataSource = dv;
                objGenricDataGrid.DataBind();
                objGenricDataGrid.Visible = true;
            }
        }
        else
        {
            // On no rows the label keeps whatever visibility it had; only its text and the grid's
            // visibility change.
            objlblwarning.Text = "No record found.";
            objGenricDataGrid.Visible = false;
        }
        return ds;
    }
    public DataSet selectInvoiceHistoryForSubcontractor(int invId)
    {
        DataSet myDataSet = new DataSet();
        // Sends call type 9 with only @InvoiceID set, the same call type value that
        // updateManualInvoicesubContarctor uses with line fields.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spCreateSubContractorInvoice", new SqlParameter("@Call_Type", 9), new SqlParameter("@InvoiceID", invId));
        return myDataSet;
    }
    public DataSet selectInvoiceHistoryForSupplier(int invId)
    {
        DataSet myDataSet = new DataSet();
        // Sends call type 10 with only @InvoiceID set, the same call type value that the
        // line-level updateInvoicesubContarctor uses.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spCreateSubContractorInvoice", new SqlParameter("@Call_Type", 10), new SqlParameter("@InvoiceID", invId));
        return myDataSet;
    }

    public DataSet selectHistoryInvoiceSupplier(int invId)
    {
        DataSet myDataSet = new DataSet();
        // Call type 12 on the supplier procedure reads one supplier history entry; the argument
        // goes out as @SuppHistID.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spSupplierInvoice", new SqlParameter("@Call_Type", 12), new SqlParameter("@SuppHistID", invId));
        return myDataSet;
    }
    public string getMoneyFormat(string myNumber)
    {
        myNumber = myNumber.Trim().Equals(string.Empty) ? "0.00" : myNumber.Trim();
        // "N" uses the current culture's group separator with two decimals, so "1234.5" gives
        // "1,234.50" under an English culture.
        return Convert.ToDouble(myNumber).ToString("N");
    }
    public DataTable select_DefalutsForTimesheetInvoice(int subId)
    {
        DataTable myDataTable = new DataTable();
        // Call type 12 reads timesheet invoice defaults for one sub-contractor into a single
        // table.
        myDataTable = objDBAccess.RunSPReturnDataTable("teltatix_spCreateSubContractorInvoice", new SqlParameter("@Call_Type", 12), new SqlParameter("@subContId", subId));
        return myDataTable;
    }
    #endregion
    #region For AP Automation Project

    /// <summary>
    /// Function to create new invoice
    /// </summary>
    public int createInvoice_ContractorLogin(string INVOICE_ID, string MASTER_ID, string COMPANY_ID, string INVOICE_NUMBER, string INVOICE_DATE, string NARRATION_LINE, string VAT_RATE,
        string IS_SUBCONTRACTOR_NAME_DISPLAY, string IS_SUB_CONTRACTOR_CODE_DISPLAY, string NOTES, string NET_AMOUNT, string VAT_AMOUNT, string GROSS_AMOUNT, string CREATION_USER,
        string INVOICE_DETAIL_ID, string SUB_CONTRACTOR_ID, string SUB_CONTRACTOR_CODE, string SUB_CONTRACTOR_INVOICE_AMOUNT, string UPDATE_REASON, string INVOICE_TYPE
        , string str_Commission, string str_Input_Vat, string str_Amount_Payable, string str_Sub_Total_Invoice_Amount, string str_Total_Commission, string str_Total_Input_Vat, string INVOICE_INFO)
    {
        // Same argument handling as the 27-argument createInvoice, but sent to the
        // contractor-login invoice procedure. It returns the parsed SUCCESS value, or 0 when no
        // row comes back.
        int Result = 0;
        SqlDataReader sqlDr;

        // Ints and singles are converted from text here, so bad text or a CREATION_USER above
        // 32767 throws before the call is made.
        sqlDr = objDBAccess.RunSPReturnDR("teltatix_spCreateInvoice_ContractorLogin", new SqlParameter("@INVOICE_ID", Convert.ToInt32(INVOICE_ID))
            , new SqlParameter("@MASTER_ID", Convert.ToInt32(MASTER_ID))
            , new SqlParameter("@COMPANY_ID", Convert.ToInt32(COMPANY_ID))
            , new SqlParameter("@INVOICE_NUMBER", objDataValidation.mySPTrim(INVOICE_NUMBER))
            , new SqlParameter("@INVOICE_DATE", objDataValidation.mySPTrim(INVOICE_DATE))
            , new SqlParameter("@NARRATION_LINE", objDataValidation.mySPTrim(NARRATION_LINE))
            , new SqlParameter("@VAT_RATE", Convert.ToSingle(VAT_RATE))
            , new SqlParameter("@IS_SUBCONTRACTOR_NAME_DISPLAY", Convert.ToInt16(IS_SUBCONTRACTOR_NAME_DISPLAY))
            , new SqlParameter("@IS_SUB_CONTRACTOR_CODE_DISPLAY", Convert.ToInt16(IS_SUB_CONTRACTOR_CODE_DISPLAY))
            , new SqlParameter("@NOTES", objDataValidation.mySPTrim(NOTES))
            , new SqlParameter("@NET_AMOUNT", Convert.ToSingle(NET_AMOUNT))
            , new SqlParameter("@VAT_AMOUNT", Convert.ToSingle(VAT_AMOUNT))
            , new SqlParameter("@GROSS_AMOUNT", Convert.ToSingle(GROSS_AMOUNT))
            , new SqlParameter("@CREATION_USER", Convert.ToInt16(CREATION_USER))
            , new SqlParameter("@INVOICE_DETAIL_ID", objDataValidation.mySPTrim(INVOICE_DETAIL_ID))
            , new SqlParameter("@SUB_CONTRACTOR_ID", objDataValidation.mySPTrim(SUB_CONTRACTOR_ID))
            , new SqlParameter("@SUB_CONTRACTOR_CODE", objDataValidation.mySPTrim(SUB_CONTRACTOR_CODE))
            , new SqlParameter("@SUB_CONTRACTOR_INVOICE_AMOUNT", objDataValidation.mySPTrim(SUB_CONTRACTOR_INVOICE_AMOUNT))
            , new SqlParameter("@UPDATE_REASON", objDataValidation.mySPTrim(UPDATE_REASON))
            , new SqlParameter("@INVOICE_TYPE", objDataValidation.mySPTrim(INVOICE_TYPE))
            , new SqlParameter("@COMMISSION", objDataValidation.mySPTrim(str_Commission))
            , new SqlParameter("@INPUT_VAT", objDataValidation.mySPTrim(str_Input_Vat))
            , new SqlParameter("@AMOUNT_PAYABLE", objDataValidation.mySPTrim(str_Amount_Payable))
            , new SqlParameter("@TOTAL_INVOICE_AMOUNT", objDataValidation.mySPTrim(str_Sub_Total_Invoice_Amount))
            , new SqlParameter("@TOTAL_COMMISSION", objDataValidation.mySPTrim(str_Total_Commission))
            , new SqlParameter("@TOTAL_INPUT_VAT", objDataValidation.mySPTrim(str_Total_Input_Vat))
            , new SqlParameter("@INVOICE_INFO", objDataValidation.mySPTrim(INVOICE_INFO))
            );
        if (sqlDr.Read())
        {
            // int.Parse throws when SUCCESS is not an integer.
            Result = int.Parse(sqlDr["SUCCESS"].ToString());
        }
        sqlDr.Close();

        return Result;
    }

    public DataSet getContractor_InvoiceDetails_CONTRACTOR_LOGIN(string str_Invoice_ID, string CALLTYPE)
    {
        DataSet myDataSet;

        // Reads a contractor-login invoice by trimmed id and call type, sent as @CALLTYPE.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spContractorInvoice_CONTRACTOR_LOGIN"
            , new SqlParameter("@INVOICE_ID", objDataValidation.mySPTrim(str_Invoice_ID))
            ,new SqlParameter("@CALLTYPE",objDataValidation.mySPTrim(CALLTYPE)));
        return myDataSet;
    }

    public DataSet getInvoiceDetails_CONTRACTOR_LOGIN(string str_Invoice_ID, string CALLTYPE)
    {
        DataSet myDataSet;

        // Sends exactly the same procedure and parameters as
        // getContractor_InvoiceDetails_CONTRACTOR_LOGIN.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spContractorInvoice_CONTRACTOR_LOGIN"
            , new SqlParameter("@INVOICE_ID", objDataValidation.mySPTrim(str_Invoice_ID))
            , new SqlParameter("@CALLTYPE", objDataValidation.mySPTrim(CALLTYPE)));
        return myDataSet;
    }
    public void UpdateCancellFlagOfContractorLOGIN(int invoiceId)
    {
        // Call type 3 on the contractor-login procedure, keyed by invoice id. Its result is not
        // read.
        objDBAccess.RunSP("teltatix_spContractorInvoice_CONTRACTOR_LOGIN", new SqlParameter("@INVOICE_ID", invoiceId), new SqlParameter("@Call_Type", 3));
    }
    
    public DataSet select_invoices_contractorlogin(DataGrid objGenricDataGrid, int calltype, Label objlblwarning, int contractorId, string PriceRangeFrom, string pricerangeTO, string dateFrom,
                                        string DateTo, string invoicenumber, int RS_Unmatched, int RS_Partly_matched, int RS_Fully_matched, int PS_Unpaid,
                                        int PS_Partly_paid, int PS_Fully_paid, string OrderBy, int Cancelled, string SelectType, string Sub_Cont_ID,
                                        int companyID, int postStatus, int ApprovedStatus,int notPost, int notApprove,HtmlInputHidden objrec)
    {


        // Contractor-login invoice search, adding posted and approved filters and their negations
        // to the contractor search. It binds, pages and sets the hidden flag the same way.
        DataSet ds = new DataSet();
        DataView dv;
        ds = objDBAccess.RunSPReturnDataSet("teltatix_spContractorInvoice_CONTRACTOR_LOGIN", new SqlParameter("@Call_Type", calltype), new SqlParameter("@cONTRACTORiD", contractorId),
            new SqlParameter("@Invoice_Range_from", PriceRangeFrom), new SqlParameter("@Invoice_Range_To", pricerangeTO), new SqlParameter("@INVOICE_DATE_From", dateFrom),
            new SqlParameter("@INVOICE_DATE_To", DateTo), new SqlParameter("@Invoice_Number", invoicenumber), new SqlParameter("@RS_Unmatched", RS_Unmatched),
            new SqlParameter("@RS_Partly_matched", RS_Partly_matched), new SqlParameter("@RS_Fully_matched", RS_Fully_matched), new SqlParameter("@PS_Unpaid", PS_Unpaid),
            new SqlParameter("@PS_Partly_paid", PS_Partly_paid), new SqlParameter("@PS_Fully_paid", PS_Fully_paid), new SqlParameter("@Cancelled", Cancelled),
            new SqlParameter("@Type", SelectType.Trim()), new SqlParameter("@COMPANY_ID", companyID), new SqlParameter("@Post_Status", postStatus),
            new SqlParameter("@Approved_Status",ApprovedStatus),new SqlParameter("@notPost",notPost),new SqlParameter("@notApprove",notApprove),new SqlParameter("@SUB_CONTRACTOR_ID", Sub_Cont_ID));
        // Tables[0] is read directly, so the procedure must return at least one result set.
        if (ds.Tables[0].Rows.Count > 0)
        {
            dv = ds.Tables[0].DefaultView;
            // An empty OrderBy keeps the procedure's order; any other value must be a DataView
            // sort expression over the result's columns.
            if (OrderBy != "")
            {
                dv.Sort = OrderBy;
            }


            if (dv.Count > 0)
            {
                ObjSetUp.PageReset(objGenricDataGrid,dv.Count);
                objGenricDataGrid.DataSource = dv;
                // "1" marks a populated grid and the empty branch writes "0", matching the other
                // searches.
                objrec.Value = "1";
                objGenricDataGrid.DataBind();
                objlblwarning.Visible = false;
                objGenricDataGrid.Visible = true;
            }
        }
        else
        {
            objrec.Value = "0";
            objlblwarning.Text = "No Record Found";
            objlblwarning.Visible = true;
            objGenricDataGrid.Visible = false;
        }
        return ds;
    }
    //get ivoice contractor login
    public DataSet getInvoiceDetails_ContractorLogin(string str_Invoice_ID, string CALLTYPE)
    {
        DataSet myDataSet;

        // Same procedure as the two methods above, but the call type goes out as @CALL_TYPE rather
        // than @CALLTYPE.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spContractorInvoice_CONTRACTOR_LOGIN"
            , new SqlParameter("@INVOICE_ID", objDataValidation.mySPTrim(str_Invoice_ID))
            , new SqlParameter("@CALL_TYPE", objDataValidation.mySPTrim(CALLTYPE)));
        return myDataSet;
    }

    //update post flag
    public void update_Post_Flag(int invId)
    {
        // Call type 11 sets the posted flag of a contractor-login invoice.
        objDBAccess.RunSP("teltatix_spContractorInvoice_CONTRACTOR_LOGIN", new SqlParameter("@CALL_TYPE", 11),
                                                                        new SqlParameter("@INVOICE_ID", invId));
    }

    //update post flag SubContLogin
    public void update_Post_Flag_SubContLogin(int invId)
    {
        // Call type 9 on the sub-contractor login procedure sets the posted flag for that invoice.
        objDBAccess.RunSP("teltatix_spSubContractor_Login", new SqlParameter("@Call_Type", 9),
                                                                        new SqlParameter("@InvoiceID", invId));
    }
    //update approved flag
    public void update_Approved_Flag(int invId, int userId, int compId, int invCompId)
    {
        // Call type 12 marks a contractor-login invoice approved, recording the approving user,
        // company and invoice company.
        objDBAccess.RunSP("teltatix_spContractorInvoice_CONTRACTOR_LOGIN", new SqlParameter("@CALL_TYPE", 12),
                                                                        new SqlParameter("@INVOICE_ID", invId),
                                                                        new SqlParameter("@COMPANY_ID",compId),
                                                                        new SqlParameter("@UserID",userId),
                                                                        new SqlParameter("@InvCompId",invCompId));
    }
    //update approved flag SubContLogin
    public void update_Approved_Flag_SubContLogin(int invId, int userId, int invType, int compId,int invCompId)
    {
        // Call type 10 marks a sub-contractor login invoice approved, also passing its invoice
        // type.
        objDBAccess.RunSP("teltatix_spSubContractor_Login", new SqlParameter("@CALL_TYPE", 10),
                                                                        new SqlParameter("@InvoiceID", invId),
                                                                        new SqlParameter("@UserID", userId),
                                                                        new SqlParameter("@InvoiceType", invType),
                                                                        new SqlParameter("@CompanyId", compId),
                                                                        new SqlParameter("@invCompId", invCompId));
    }

    /// <summary>
    /// Same columns as CreateTableStructure except that the detail id column is
    /// CONTRACTOR_LOGIN_INVOICE_DETAIL_ID and there is no "checked" markup column. STATUS alone
    /// records selection, so only the ...1 helpers fit this table.
    /// </summary>
    public DataTable CreateTableStructure1()
    {
        DataTable DTable = new DataTable();
        DTable.Columns.Add("CONTRACTOR_LOGIN_INVOICE_DETAIL_ID", typeof(string));
        DTable.Columns.Add("SUB_CONTRACTOR_ID", typeof(int));
        DTable.Columns.Add("REGISTRATION_NUMBER", typeof(string));
        DTable.Columns.Add("SUB_CONTRACTOR_CODE", typeof(string));
        DTable.Columns.Add("SUB_CONTRACTOR_NAME", typeof(string));
        DTable.Columns.Add("INVOICE_AMOUNT", typeof(float));
        DTable.Columns.Add("MANAGEMENT_FEE_TYPE", typeof(bool));
        DTable.Columns.Add("MANAGEMENT_FEE_VALUE", typeof(float));
        DTable.Columns.Add("COMMISSION", typeof(float));
        DTable.Columns.Add("IS_VAT", typeof(bool));
        DTable.Columns.Add("VAT_RATE", typeof(float));
        DTable.Columns.Add("SUB_VAT_AMOUNT", typeof(float));
        DTable.Columns.Add("SUB_GROSS_PAYABLE_AMOUNT", typeof(float));
        DTable.Columns.Add("STATUS", typeof(bool));
        return DTable;
    }

    /// <summary>
    /// Appends one row to a CreateTableStructure1 table. The string fields are converted to the
    /// typed columns, and the id, code, name and rate are trimmed, so none may be null.
    /// </summary>
    private void AssignValues1(DataTable DTable, string INVOICE_DETAIL_ID, string SUB_CONTRACTOR_ID, string REGISTRATION_NUMBER, string SUB_CONTRACTOR_CODE, string SUB_CONTRACTOR_NAME, string MANAGEMENT_FEE_TYPE, string MANAGEMENT_FEE_VALUE
        , string IS_VAT, string VAT_RATE, bool STATUS)
    {
        DataRow DR_Seletected_Sub_Contractor = null;
        DR_Seletected_Sub_Contractor = DTable.NewRow();

        DR_Seletected_Sub_Contractor["CONTRACTOR_LOGIN_INVOICE_DETAIL_ID"] = INVOICE_DETAIL_ID.Trim();
        DR_Seletected_Sub_Contractor["REGISTRATION_NUMBER"] = REGISTRATION_NUMBER;
        DR_Seletected_Sub_Contractor["SUB_CONTRACTOR_ID"] = SUB_CONTRACTOR_ID.Trim();
        DR_Seletected_Sub_Contractor["SUB_CONTRACTOR_CODE"] = SUB_CONTRACTOR_CODE.Trim();
        DR_Seletected_Sub_Contractor["SUB_CONTRACTOR_NAME"] = SUB_CONTRACTOR_NAME.Trim();
        DR_Seletected_Sub_Contractor["MANAGEMENT_FEE_TYPE"] = MANAGEMENT_FEE_TYPE;
        DR_Seletected_Sub_Contractor["MANAGEMENT_FEE_VALUE"] = MANAGEMENT_FEE_VALUE;
        DR_Seletected_Sub_Contractor["IS_VAT"] = IS_VAT;
        DR_Seletected_Sub_Contractor["VAT_RATE"] = VAT_RATE.Trim();
        DR_Seletected_Sub_Contractor["STATUS"] = STATUS;
        DTable.Rows.Add(DR_Seletected_Sub_Contractor);

    }

    /// <summary>
    /// Extended form that also fills the four amount columns and, unlike the public AssignValues,
    /// keeps STATUS as a boolean.
    /// </summary>
    private void AssignValues1(DataTable DTable, string INVOICE_DETAIL_ID, string SUB_CONTRACTOR_ID, string REGISTRATION_NUMBER, string SUB_CONTRACTOR_CODE, string SUB_CONTRACTOR_NAME, string MANAGEMENT_FEE_TYPE, string MANAGEMENT_FEE_VALUE
        , string IS_VAT, string VAT_RATE, bool STATUS, string INVOICE_AMOUNT, string COMMISSION, string SUB_VAT_AMOUNT, string SUB_GROSS_PAYABLE_AMOUNT)
               
    {
        DataRow DR_Seletected_Sub_Contractor = null;
        DR_Seletected_Sub_Contractor = DTable.NewRow();

        DR_Seletected_Sub_Contractor["CONTRACTOR_LOGIN_INVOICE_DETAIL_ID"] = INVOICE_DETAIL_ID.Trim();
        DR_Seletected_Sub_Contractor["REGISTRATION_NUMBER"] = REGISTRATION_NUMBER;
        DR_Seletected_Sub_Contractor["SUB_CONTRACTOR_ID"] = SUB_CONTRACTOR_ID.Trim();
        DR_Seletected_Sub_Contractor["SUB_CONTRACTOR_CODE"] = SUB_CONTRACTOR_CODE.Trim();
        DR_Seletected_Sub_Contractor["SUB_CONTRACTOR_NAME"] = SUB_CONTRACTOR_NAME.Trim();
        DR_Seletected_Sub_Contractor["MANAGEMENT_FEE_TYPE"] = MANAGEMENT_FEE_TYPE;
        DR_Seletected_Sub_Contractor["MANAGEMENT_FEE_VALUE"] = MANAGEMENT_FEE_VALUE;
        DR_Seletected_Sub_Contractor["IS_VAT"] = IS_VAT;
        DR_Seletected_Sub_Contractor["VAT_RATE"] = VAT_RATE.Trim();
        DR_Seletected_Sub_Contractor["STATUS"] = STATUS;
        DR_Seletected_Sub_Contractor["INVOICE_AMOUNT"] = INVOICE_AMOUNT;
        DR_Seletected_Sub_Contractor["COMMISSION"] = COMMISSION;
        DR_Seletected_Sub_Contractor["SUB_VAT_AMOUNT"] = SUB_VAT_AMOUNT;
        DR_Seletected_Sub_Contractor["SUB_GROSS_PAYABLE_AMOUNT"] = SUB_GROSS_PAYABLE_AMOUNT;
        DTable.Rows.Add(DR_Seletected_Sub_Contractor);

    }

    /// <summary>
    /// Contractor-login twin of the three-argument GetCurrentSubContractorDetails. It reads the
    /// same seven-part '_' checkbox value and adds only rows not yet present.
    /// </summary>
    public DataTable GetCurrentSubContractorDetails1(DataTable DTable, Repeater rpt_Sub_Contractor_List, bool IsChecked)
    {
        if (rpt_Sub_Contractor_List.Visible)
        {
            for (int i = 0; i < rpt_Sub_Contractor_List.Items.Count; i++)
            {
                RepeaterItem RptrItm_Sub_Contractor = rpt_Sub_Contractor_List.Items[i];
                HtmlInputCheckBox inputcbx_SubContractorID = (HtmlInputCheckBox)RptrItm_Sub_Contractor.FindControl("inputcbx_SubContractor_ID");

                string current_Value = inputcbx_SubContractorID.Value;
                // Fewer than seven '_' parts in the checkbox value throws on the indexes used
                // below.
                string[] current_Value_Splitted = current_Value.Split('_');
                Label lbl_Name = (Label)RptrItm_Sub_Contractor.FindControl("lbl_Name");
                Label lbl_Code = (Label)RptrItm_Sub_Contractor.FindControl("lbl_Code");
                int Index = FindRow(DTable, "SUB_CONTRACTOR_ID", current_Value_Splitted[0]);
                if (Index < 0)
                {
                    // IsChecked true adds only ticked boxes; false adds all new rows with STATUS
                    // from the checkbox.
                    if (IsChecked)
                    {
                        if (inputcbx_SubContractorID.Checked)
                        {
                            AssignValues1(DTable, current_Value_Splitted[6], current_Value_Splitted[0], current_Value_Splitted[5], lbl_Code.Text, lbl_Name.Text, current_Value_Splitted[1], current_Value_Splitted[2], current_Value_Splitted[3], current_Value_Splitted[4], inputcbx_SubContractorID.Checked);
                        }
                    }
                    else
                    {
                        AssignValues1(DTable, current_Value_Splitted[6], current_Value_Splitted[0], current_Value_Splitted[5], lbl_Code.Text, lbl_Name.Text, current_Value_Splitted[1], current_Value_Splitted[2], current_Value_Splitted[3], current_Value_Splitted[4], inputcbx_SubContractorID.Checked);
                    }
                }
            }
            DTable.AcceptChanges();
        }
        return DTable;
    }

    /// <summary>
    /// Contractor-login twin of RemoveUnCheckedSubContractorDetails: it removes present rows whose
    /// box is clear and adds absent rows whose box is ticked.
    /// </summary>
    public DataTable RemoveUnCheckedSubContractorDetails1(DataTable DTable, Repeater rpt_Sub_Contractor_List)
    {
        if (rpt_Sub_Contractor_List.Visible)
        {
            for (int i = 0; i < rpt_Sub_Contractor_List.Items.Count; i++)
            {
                RepeaterItem RptrItm_Sub_Contractor = rpt_Sub_Contractor_List.Items[i];
                HtmlInputCheckBox inputcbx_SubContractorID = (HtmlInputCheckBox)RptrItm_Sub_Contractor.FindControl("inputcbx_SubContractor_ID");

                string current_Value = inputcbx_SubContractorID.Value;
                string[] current_Value_Splitted = current_Value.Split('_');
                Label lbl_Name = (Label)RptrItm_Sub_Contractor.FindControl("lbl_Name");
                Label lbl_Code = (Label)RptrItm_Sub_Contractor.FindControl("lbl_Code");
                int Index = FindRow(DTable, "SUB_CONTRACTOR_ID", current_Value_Splitted[0]);
                if (Index >= 0)
                {
                    
                    if (!inputcbx_SubContractorID.Checked)
                    {
                        // The row goes at once through Delete plus AcceptChanges, and the next
                        // FindRow searches the updated table.
                        DTable.Rows[Index].Delete();
                        DTable.AcceptChanges();
                    }
                }
                else if (Index < 0)
                {
                    if (inputcbx_SubContractorID.Checked)
                    {
                        AssignValues1(DTable, current_Value_Splitted[6], current_Value_Splitted[0], current_Value_Splitted[5], lbl_Code.Text, lbl_Name.Text, current_Value_Splitted[1], current_Value_Splitted[2], current_Value_Splitted[3], current_Value_Splitted[4], inputcbx_SubContractorID.Checked);
                    }
                }
            }
            DTable.AcceptChanges();
        }
        return DTable;
        
    }

    public DataTable GetCurrentSubContractorDetails1(DataTable DTable, Repeater rpt_Sub_Contractor_List, bool IsChecked, bool Type)
    {
        if (rpt_Sub_Contractor_List.Visible)
        {
            for (int i = 0; i < rpt_Sub_Contractor_List.Items.Count; i++)
            {
                RepeaterItem RptrItm_Sub_Contractor = rpt_Sub_Contractor_List.Items[i];
                // Unlike the non-login four-argument variant, this one reads the packed value and
                // selection from the plain "inputcbx_SubContractor_ID" checkbox, so the checkbox
                // must exist on every item.
                HtmlInputCheckBox inputcbx_SubContractorID = (HtmlInputCheckBox)RptrItm_Sub_Contractor.FindControl("inputcbx_SubContractor_ID");
                Label lbl_Name = (Label)RptrItm_Sub_Contractor.FindControl("lbl_Name");
                Label lbl_Code = (Label)RptrItm_Sub_Contractor.FindControl("lbl_Code");
                Button btn_Search = (Button)RptrItm_Sub_Contractor.FindControl("btn_Search");

                HtmlInputText tbx_InvoiceAmount = (HtmlInputText)RptrItm_Sub_Contractor.FindControl("tbx_Invoice_Amount");
                HtmlInputText txt_Commission = (HtmlInputText)RptrItm_Sub_Contractor.FindControl("txt_Commission");
                HtmlInputText txt_Input_Vat = (HtmlInputText)RptrItm_Sub_Contractor.FindControl("txt_Input_Vat");
                HtmlInputText txt_Amount_Payable = (HtmlInputText)RptrItm_Sub_Contractor.FindControl("txt_Amount_Payable");

                // Blank amount boxes become "0" so the float columns receive a number.
                string tbx_InvoiceAmount_Value = tbx_InvoiceAmount.Value.Trim().Equals(string.Empty) ? "0" : tbx_InvoiceAmount.Value;
                string txt_Commission_Value = txt_Commission.Value.Trim().Equals(string.Empty) ? "0" : txt_Commission.Value;
                string txt_Input_Vat_Value = txt_Input_Vat.Value.Trim().Equals(string.Empty) ? "0" : txt_Input_Vat.Value;
                string txt_Amount_Payable_Value = txt_Amount_Payable.Value.Trim().Equals(string.Empty) ? "0" : txt_Amount_Payable.Value;

                string current_Value = inputcbx_SubContractorID.Value;
                string[] current_Value_Splitted = current_Value.Split('_');

                // An existing row is refreshed only while the item's search button is hidden. New
                // rows follow the IsChecked rule.
                int Index = FindRow(DTable, "SUB_CONTRACTOR_ID", current_Value_Splitted[0]);
                if (Index < 0)
                {
                    if (IsChecked)
                    {
                        if (inputcbx_SubContractorID.Checked)
                        {
                            AssignValues1(DTable, current_Value_Splitted[6], current_Value_Splitted[0], current_Value_Splitted[5], lbl_Code.Text, lbl_Name.Text, current_Value_Splitted[1], current_Value_Splitted[2], current_Value_Splitted[3], current_Value_Splitted[4], inputcbx_SubContractorID.Checked, tbx_InvoiceAmount_Value, txt_Commission_Value, txt_Input_Vat_Value, txt_Amount_Payable_Value);
                        }
                    }
                    else
                    {
                        AssignValues1(DTable, current_Value_Splitted[6], current_Value_Splitted[0], current_Value_Splitted[5], lbl_Code.Text, lbl_Name.Text, current_Value_Splitted[1], current_Value_Splitted[2], current_Value_Splitted[3], current_Value_Splitted[4], inputcbx_SubContractorID.Checked, tbx_InvoiceAmount_Value, txt_Commission_Value, txt_Input_Vat_Value, txt_Amount_Payable_Value);
                    }
                }
                else if (!btn_Search.Visible)
                {

                    DTable.Rows[Index]["CONTRACTOR_LOGIN_INVOICE_DETAIL_ID"] = current_Value_Splitted[6];
                    DTable.Rows[Index]["SUB_CONTRACTOR_ID"] = current_Value_Splitted[0];
                    DTable.Rows[Index]["REGISTRATION_NUMBER"] = current_Value_Splitted[5];
                    DTable.Rows[Index]["SUB_CONTRACTOR_CODE"] = lbl_Code.Text;
                    DTable.Rows[Index]["SUB_CONTRACTOR_NAME"] = lbl_Name.Text;
                    DTable.Rows[Index]["INVOICE_AMOUNT"] = tbx_InvoiceAmount_Value;
                    DTable.Rows[Index]["COMMISSION"] = txt_Commission_Value;
                    DTable.Rows[Index]["SUB_VAT_AMOUNT"] = txt_Input_Vat_Value;
                    DTable.Rows[Index]["SUB_GROSS_PAYABLE_AMOUNT"] = txt_Amount_Payable_Value;
                    // STATUS is refreshed from the tick state, so clearing a box updates the row
                    // rather than removing it.
                    DTable.Rows[Index]["STATUS"] = inputcbx_SubContractorID.Checked;
                    DTable.AcceptChanges();
                    
                }
            }
            DTable.AcceptChanges();
        }
        return DTable;
    }

    public int select_contractorId_UserInfoid(int userInfoid)
    {
        int contractorId = 0;
        // Call type 6 maps a user-info id to a contractor id through the sub-contractor login
        // procedure.
        contractorId = objDBAccess.RunSPReturnInteger("teltatix_spSubContractor_Login", new SqlParameter("@Call_Type", 6), new SqlParameter("@UserInfoId", userInfoid)
);
        return contractorId;
    }

    //save invoice details in invoice detail table
    public int save_invoice_detail_SubCont_Login(int invID, int contractorID, int companyId, string invDate, string invoiceInfo, string narrLine, int isnameDis, int iscodeDis, 
        string notes, double vatRate, double netAmt, double vatAmt, double gAmt, double commAmt, double inputVat, double grossPayable,int invType,int userID,
        int subContID, string subContCode, string expType, string unitId,
        string rate, string unit, string amount, string ruleID, 
        string Description, string InvoiceDetailID, string InvRemoveID, double factor,double expVat,
        double expMgt, double serMgt, int expMgtType, int serMgtType)
    {
        // Sends a full sub-contractor login invoice, header plus line values and fee settings,
        // with call type 1, and returns the procedure's integer. No invoice number is sent.
        int result = objDBAccess.RunSPReturnInteger("teltatix_spSubContractor_Login"
            , new SqlParameter("@Call_Type", 1)
            , new SqlParameter("@InvoiceID", invID)
            , new SqlParameter("@MasterId", contractorID)
            , new SqlParameter("@CompanyId", companyId)
            , new SqlParameter("@InvDate", invDate)
            , new SqlParameter("@Invoice_Info", invoiceInfo)
            , new SqlParameter("@NarrationLine", narrLine)
            , new SqlParameter("@Is_NameDis", isnameDis)
            , new SqlParameter("@Is_CodeDis", iscodeDis)
            , new SqlParameter("@Notes", notes)
            , new SqlParameter("@vatRate", vatRate)
            , new SqlParameter("@NetAmt", netAmt)
            , new SqlParameter("@vatAmt", vatAmt)
            , new SqlParameter("@grossAmt", gAmt)
            , new SqlParameter("@commissionAmount", commAmt)
            , new SqlParameter("@inputVat", inputVat)
            , new SqlParameter("@grossPayable", grossPayable)
            , new SqlParameter("@InvoiceType", invType)
            , new SqlParameter("@userID", userID)
            , new SqlParameter("@subContId", subContID)
            , new SqlParameter("@subContCode", subContCode)
            , new SqlParameter("@expType", expType)
            , new SqlParameter("@unitId", unitId)
            , new SqlParameter("@rate", rate)
            , new SqlParameter("@unit", unit)
            , new SqlParameter("@amount", amount)
            , new SqlParameter("@ruleId", ruleID)
            , new SqlParameter("@Description", Description)
            , new SqlParameter("@invoiceDetailId", InvoiceDetailID)
            , new SqlParameter("@Deduction_Factor", factor)
            , new SqlParameter("@InvRemoveID", InvRemoveID)
            , new SqlParameter("@expVat", expVat)
            , new SqlParameter("@expMgt", expMgt)
            , new SqlParameter("@serMgt", serMgt)
            , new SqlParameter("@expMgtType", expMgtType)
            , new SqlParameter("@serMgtType", serMgtType)
            );
        return result;
    }

    public int saveInvoice_SubContractor_Login(int contractorID, int companyId, string invDate, string invoiceInfo, string narrLine, int isnameDis, int iscodeDis, 
        string notes, double vatRate,double netAmt, double vatAmt, double gAmt, double commAmt, double inputVat, double grossPayable,int invType,int userID)
    {
        // Header-only save with the same call type 1, leaving out the invoice id and every line
        // field.
        int result = objDBAccess.RunSPReturnInteger("teltatix_spSubContractor_Login", new SqlParameter("@Call_Type", 1), 
            new SqlParameter("@MasterId", contractorID), new SqlParameter("@CompanyId", companyId), 
            new SqlParameter("@InvDate", invDate), new SqlParameter("@Invoice_Info", invoiceInfo),
            new SqlParameter("@NarrationLine", narrLine), new SqlParameter("@Is_NameDis", isnameDis),
            new SqlParameter("@Is_CodeDis", iscodeDis), new SqlParameter("@Notes", notes), 
            new SqlParameter("@vatRate", vatRate), new SqlParameter("@NetAmt", netAmt),
            new SqlParameter("@vatAmt", vatAmt),
            new SqlParameter("@grossAmt", gAmt), new SqlParameter("@commissionAmount", commAmt), 
            new SqlParameter("@inputVat", inputVat), new SqlParameter("@grossPayable", grossPayable),
            new SqlParameter("@InvoiceType", invType),
            new SqlParameter("@userID", userID));
        return result;
    }
    //save invoice details for suncontarctor
    public void saveInvoiceDetails_SubContractor_Login(int invID, int subContID, string subContCode, float invAmt, double commAmt, double inputVat, double grossPayable)
    {
        // Call type 2 saves one sub-contractor's amounts for a login invoice. The float invAmt
        // goes out as a single-precision @grossAmt.
        objDBAccess.RunSP("teltatix_spSubContractor_Login", new SqlParameter("@Call_Type", 2),
            new SqlParameter("@InvoiceID", invID), new SqlParameter("@subContId", subContID), new SqlParameter("@subContCode", subContCode),
            new SqlParameter("@grossAmt", invAmt), new SqlParameter("@commissionAmount", commAmt), new SqlParameter("@inputVat", inputVat), new SqlParameter("@grossPayable", grossPayable)
            );
    }
    //save manual invoice details for subcintractors
    public void saveManualInvoice_SubContractor_Login(int invID, string expType, string unitId, string rate, string unit, string amount, string ruleID,
        string Description, string InvoiceDetailID, int invType)
    {
        // Call type 3 saves a manual line with rule id, description and invoice type.
        objDBAccess.RunSP("teltatix_spSubContractor_Login", new SqlParameter("@Call_Type", 3),
            new SqlParameter("@InvoiceID", invID), new SqlParameter("@expType", expType),
            new SqlParameter("@unitId", unitId), new SqlParameter("@rate", rate), new SqlParameter("@unit", unit),
            new SqlParameter("@amount", amount), new SqlParameter("@ruleId", ruleID),
            new SqlParameter("@Description", Description),
            new SqlParameter("@invoiceDetailId", InvoiceDetailID),
            new SqlParameter("@InvoiceType", invType));
    }

    //select sub contarctor_login_deatils
    public DataSet select_SubCont_Login_InvoiceDetails(int invID,int invType,int subContId)
    {
        DataSet mydataSet = new DataSet();
        // Call type 4 reads login invoice details for an invoice, invoice type and sub-contractor.
        mydataSet = objDBAccess.RunSPReturnDataSet("teltatix_spSubContractor_Login", new SqlParameter("@Call_Type", 4), 
            new SqlParameter("@InvoiceID", invID), new SqlParameter("@InvoiceType", invType),
            new SqlParameter("@subContId", subContId));
        return mydataSet;
    }
    public DataTable updateInvoice_subContarctor_Login(int invID, int contractorID, int companyId, string invDate, string invoiceInfo, 
        string narrLine, int isnameDis, int iscodeDis, string notes, float vatRate, float netAmt, float vatAmt, float gAmt, double commAmt, 
        double inputVat, double grossPayable,int userID)
    {
        DataTable dt;
        // Call type 8 updates the login invoice header and returns the first result table. The
        // contractor and company arguments are accepted but not sent.
        dt = objDBAccess.RunSPReturnDataTable("teltatix_spSubContractor_Login", new SqlParameter("@Call_Type", 8),
            new SqlParameter("@InvDate", invDate), new SqlParameter("@Invoice_Info", invoiceInfo),
            new SqlParameter("@NarrationLine", narrLine), new SqlParameter("@Is_NameDis", isnameDis),
            new SqlParameter("@Is_CodeDis", iscodeDis), new SqlParameter("@Notes", notes), 
            new SqlParameter("@vatRate", vatRate), new SqlParameter("@NetAmt", netAmt),
            new SqlParameter("@vatAmt", vatAmt),
            new SqlParameter("@grossAmt", gAmt), new SqlParameter("@commissionAmount", commAmt), 
            new SqlParameter("@inputVat", inputVat), new SqlParameter("@grossPayable", grossPayable),
            new SqlParameter("@InvoiceID", invID), new SqlParameter("@userID", userID));
        return dt;
    }
    //select subcont detail
    public DataSet selectContractorDetail_SubContLogin(int subContId)
    {
        DataSet myDataSet = new DataSet();
        // Call type 5 reads contractor details for one sub-contractor through the login procedure.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spSubContractor_Login", new SqlParameter("@Call_Type", 5), 
            new SqlParameter("@subContId", subContId));

        return myDataSet;
    }
    #region Call from search.aspx to process temptable
    public void Delete_Temp_Selected_Ids(string strUserId, string strRecordType)
    {
        int userId;
        int recordType;
        // The DELETE runs only when both the user id and the record type parse as ints, and then
        // clears just that user's rows of that type.
        if (int.TryParse(strUserId, out userId) && int.TryParse(strRecordType, out recordType))
        {
            objDBAccess.RunSQL("DELETE FROM TEMP_SELECTED_ID WHERE USER_ID_FK = '" + userId + "' AND RECORD_TYPE = '" + recordType + "'");
        }
    }
    public int Insert_Temp_Selected_Ids(string strSelectedIds, string strUserId, string strRecordType)
    {
            // Stores a comma-separated id list in TEMP_SELECTED_ID for one user and record type.
            // It returns the row count reported by DataAdapter.Update, or 0 when nothing is
            // inserted.
            int result = 0;
            string[] strSelectedIds_Splitted = strSelectedIds.Split(',');

            if (strSelectedIds_Splitted.Length > 0)
            {
                // A first entry of "0" means nothing was selected, so no connection is opened.
                // Every other entry must parse as an int.
                if (strSelectedIds_Splitted[0] != "0")
                {
                    // Opens a separate connection from the Connection_String app setting rather
                    // than going through DBAccess.
                    SqlConnection sqlCon = new SqlConnection(System.Configuration.ConfigurationSettings.AppSettings["Connection_String"]);
                    sqlCon.Open();
                    // The condition 1 <> 0 is always true, so Fill loads every existing row of the
                    // table, not only this user's.
                    SqlDataAdapter daSelectedIds = new SqlDataAdapter("SELECT SELECTED_ID, USER_ID_FK, RECORD_TYPE FROM TEMP_SELECTED_ID where 1 <> 0", sqlCon);

                    // The insert is guarded by IF NOT EXISTS, so an id already stored for the same
                    // user and record type is not inserted a second time.
                    SqlCommand insertCommand = new SqlCommand("IF NOT EXISTS ( SELECT * FROM TEMP_SELECTED_ID WHERE SELECTED_ID = @SELECTED_ID AND USER_ID_FK = @USER_ID_FK AND RECORD_TYPE = @RECORD_TYPE) " +
                        "BEGIN " +
                        "INSERT INTO TEMP_SELECTED_ID (SELECTED_ID, USER_ID_FK, RECORD_TYPE) " +
                        "VALUES(@SELECTED_ID, @USER_ID_FK, @RECORD_TYPE) " +
                        "END ", sqlCon);
                    daSelectedIds.InsertCommand = insertCommand;

                    // Each parameter is bound to the DataRow column of the same name, so Update
                    // copies the new row's values into it.
                    daSelectedIds.InsertCommand.Parameters.Add("@SELECTED_ID", SqlDbType.Int, 4, "SELECTED_ID");
                    daSelectedIds.InsertCommand.Parameters.Add("@USER_ID_FK", SqlDbType.Int, 4, "USER_ID_FK");
                    daSelectedIds.InsertCommand.Parameters.Add("@RECORD_TYPE", SqlDbType.Int, 4, "RECORD_TYPE");

                    DataSet dsSelectedIds = new DataSet();

                    daSelectedIds.Fill(dsSelectedIds, "TEMP_SELECTED_ID");

                    // Each list entry becomes one new row; for "5,8" two rows are added with the
                    // same user and record type.
                    for (int i = 0; i < strSelectedIds_Splitted.Length; i++)
                    {
                        DataRow newRow = dsSelectedIds.Tables["TEMP_SELECTED_ID"].NewRow();
                        newRow["SELECTED_ID"] = Convert.ToInt32(strSelectedIds_Splitted[i]);
                        newRow["USER_ID_FK"] = Convert.ToInt32(strUserId);
                        newRow["RECORD_TYPE"] = Convert.ToInt32(strRecordType);
                        dsSelectedIds.Tables["TEMP_SELECTED_ID"].Rows.Add(newRow);
                    }
                    // Update runs the insert command once per added row, and the fetched rows stay
                    // unchanged so they are not written back.
                    result = daSelectedIds.Update(dsSelectedIds, "TEMP_SELECTED_ID");
                    sqlCon.Close();
                }
            }
        return result;
    }

    public DataTable getSubContractorForTemplatePage(string str_Contractor_ID, string strRecordType, string strUserId,string Status,string FirstName, string LastName,string CallType)
    {
        Invoicing_Info_Session objInvoicing_Session = (Invoicing_Info_Session)User_Sessions.GetSession("Invoicing_Info_Session");
        DistroySearchTable();

        // Lists template sub-contractors for a contractor under the caller's call type. First and
        // last names go through FilterInput, not mySPTrim, and the result is also left in the
        // shared dt field.
        dt = objDBAccess.RunSPReturnDataTable("teltatix_spSubContractorInvoices", 
            new SqlParameter("@MASTER_ID", objDataValidation.mySPTrim(str_Contractor_ID)), 
            new SqlParameter("@RECORD_TYPE", strRecordType), 
            new SqlParameter("@USER_ID_FK", strUserId), 
            new SqlParameter("@STATUS", Status),
            new SqlParameter("@FIRST_NAME", objDataValidation.FilterInput(FirstName)), 
            new SqlParameter("@LAST_NAME", objDataValidation.FilterInput(LastName)), 
            new SqlParameter("@CallType", CallType)
            );       
        return dt;
    }

    public DataTable getSelectedSubContractor(string str_Contractor_ID, string strRecordType, string strUserId)
    {
        Invoicing_Info_Session objInvoicing_Session = (Invoicing_Info_Session)User_Sessions.GetSession("Invoicing_Info_Session");
        DistroySearchTable();

        // Call type "11" reads the sub-contractors selected for this user and record type,
        // matching the rows that Insert_Temp_Selected_Ids stores.
        dt = objDBAccess.RunSPReturnDataTable("teltatix_spSubContractorInvoices",
            new SqlParameter("@MASTER_ID", objDataValidation.mySPTrim(str_Contractor_ID)),
            new SqlParameter("@CallType", "11"),
            new SqlParameter("@RECORD_TYPE", strRecordType),
            new SqlParameter("@USER_ID_FK", strUserId)
             );
            
        return dt;
    }
    #endregion
    //update is cancel flag
    public void update_IS_Cancel(int invID)
    {
        // Call type 14 on the contractor-login procedure sets the cancel flag of one invoice.
        objDBAccess.RunSP("[teltatix_spContractorInvoice_CONTRACTOR_LOGIN]",
            new SqlParameter("@CALL_TYPE", 14),
            new SqlParameter("@INVOICE_ID", invID));
    }
    #endregion

    #region AutomaticInvoice
    public void Populate_ContractorEmail(DropDownList genericDropDown, int cid, HtmlTableRow objrow)
    {
        DataSet ds = new DataSet();
        // Call type "2" on the e-mail procedure lists the contractor's addresses for the
        // drop-down.
        ds =  objDBAccess.RunSPReturnDataSet("teltatix_spGetEmailId", new SqlParameter("@CALLTYPE","2")
            , new SqlParameter("@CONTRACTOR_ID",cid));       
        // Tables[0] is read directly, so the procedure must return a result set.
        if (ds.Tables[0].Rows.Count > 0)
        {
            // The EMAIL column serves as both value and text. The placeholder with an empty value
            // is inserted at the top after binding, so DataBind does not remove it.
            genericDropDown.DataValueField = "EMAIL";
            genericDropDown.DataTextField = "EMAIL";
            genericDropDown.DataSource = ds;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select--", ""));                       
       }
        else
       {                       
        // With no addresses the list is emptied and shows only a not-found placeholder with an
        // empty value.
        genericDropDown.Items.Clear();
        genericDropDown.Items.Insert(0, new ListItem("-- Email not found--", ""));
        }
    }

    public int CheckFinancialYear(string dateTimeToCheck, System.DateTime Financial_Year_Start_DateTime, System.DateTime Finacial_Year_End_DateTime, string strFinancial_Year_Status)
    {
        // The text must be day/month/year split by '/': part [2] is the year, [1] the month and
        // [0] the day. Fewer than three parts, non-numeric parts or an impossible date throw.
        objdateTimeToCheck = new DateTime(Convert.ToInt32(dateTimeToCheck.Split('/')[2]), Convert.ToInt32(dateTimeToCheck.Split('/')[1]), Convert.ToInt32(dateTimeToCheck.Split('/')[0]));

        if (strFinancial_Year_Status == "OPEN")
        {
            // A date counts as inside the year only when the status is exactly "OPEN" and the date
            // falls between start and end, both ends included, since CompareTo > -1 means on or
            // after the start.
            if (objdateTimeToCheck.CompareTo(Financial_Year_Start_DateTime) > -1 && objdateTimeToCheck.CompareTo(Finacial_Year_End_DateTime) <= 0)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
        else if (strFinancial_Year_Status == "CLOSED")
        {
            // A "CLOSED" status and any other status both give -1, so only an open year with a
            // date inside it returns 1.
            return -1;
        }
        else
        {
            return -1;
        }
        
    }

    public DataSet select_Matched_Amount_Detail(int invId)
    {
        DataSet myDataSet;
        // Call type 13 reads matched-amount details for one invoice.
        myDataSet = objDBAccess.RunSPReturnDataSet("[teltatix_spCreateSubContractorInvoice]",
            new SqlParameter("@CALL_TYPE", 13),                                                  
            new SqlParameter("@InvoiceID", invId)
        );
        return myDataSet;
    }

    #endregion

    #region Call to Find Contractor
    public DataSet Get_INV_Contractor(string strContractor_Id)
    {
        DataSet myDataSet;
        // Call type "2" on the contractor view procedure reads one contractor; its id is sent as
        // text under @MasterId.
        myDataSet = objDBAccess.RunSPReturnDataSet("teltatix_spContractorView", new SqlParameter("@MasterId", strContractor_Id), new SqlParameter("@CallType", "2")

        );
        return myDataSet;
    }
    #endregion

}
}
