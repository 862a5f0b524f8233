/*
 * Wraps calls to two SQL Server stored procedures behind methods that each build a fixed set of
 * named SqlParameters, run them through one DBAccess instance and return a DataTable, a status
 * read from a SUCCESS column, or an integer from DBAccess. Every database call passes @CALLTYPE.
 * All of them except Get_Partly_Matched_Invoices and ExplicitlyAdjustInvoice go to the same
 * payment procedure, so from this side the parameter set and the CALLTYPE value are what tell
 * operations apart. The write methods share one reader field: each assigns it, reads at most the
 * first row and closes it. LoadDropDown touches no database and only fills a web dropdown from
 * fixed lists chosen by another dropdown's value.
 */
using System;
using DataAccess;
using System.Data.SqlClient;
using System.Data;

namespace BUSINESSLAYER
{
    public class ExplicitPayment
    {
        /// <summary>
        /// Created once in the constructor and shared by every database method of the instance, so
        /// one ExplicitPayment reuses a single DBAccess for all its calls.
        /// </summary>
        DBAccess objDBAccess;
        /// <summary>
        /// Shared by RefundAmount, ContractorRefund, SubContractorRefund, SupplierRefund and
        /// ExplicitlyAdjustInvoice. Each one overwrites it with a fresh reader, reads at most one
        /// row and closes it, so on the normal path no reader stays open between calls.
        /// </summary>
        private SqlDataReader DR;

        public ExplicitPayment()
        {
            objDBAccess = new DBAccess();
        }

        public DataTable Get_Partially_Reciept(int ContractorID, string StartDate, string EndDate, string PriceFrom, string PriceTo, string CompanyId, string CallType, string strNarration, string strSelected)
        {
            DataTable dt = new DataTable();
            string sptext = "teltatix_spExplicitPayment";

            SqlParameter[] OptParms = new SqlParameter[9];
            // ContractorID is an int variable, so this resolves to the SqlParameter(string,
            // object) constructor; writing the literal 0 here instead would bind to the SqlDbType
            // overload and set no value.
            OptParms[0] = new SqlParameter("@CONTRACTOR_ID", ContractorID);
            OptParms[1] = new SqlParameter("@START_DATE", StartDate);
            OptParms[2] = new SqlParameter("@END_DATE", EndDate);
            OptParms[3] = new SqlParameter("@PRICE_FROM", PriceFrom);
            OptParms[4] = new SqlParameter("@PRICE_TO", PriceTo);
            OptParms[5] = new SqlParameter("@COMPANY_ID", CompanyId);
            OptParms[6] = new SqlParameter("@CALLTYPE", CallType);
            OptParms[7] = new SqlParameter("@NARRATION", strNarration);
            OptParms[8] = new SqlParameter("@SelectedReceipts", strSelected);
            

            dt = objDBAccess.RunSPReturnDataTable(sptext, OptParms);
            return dt;
        }

        /// <summary>
        /// Sends one refund to the payment procedure and returns the integer in the SUCCESS column
        /// of the first result row. It returns 0 both when no row comes back and when that value is
        /// not a whole number, so callers cannot tell those cases from a stored 0.
        /// </summary>
        public int RefundAmount(string RECEIPT_ID, string CONTRACTOR_ID, string PAYMENT_AMOUNT, string ACTUAL_PAID, string PAYMENT_TYPE, string CALLTYPE)
        {
            int intResult = 0;
            string sptext = "teltatix_spExplicitPayment";

            SqlParameter[] OptParms = new SqlParameter[6];

            OptParms[0] = new SqlParameter("@RECEIPT_ID", RECEIPT_ID);
            OptParms[1] = new SqlParameter("@CONTRACTOR_ID", CONTRACTOR_ID);
            OptParms[2] = new SqlParameter("@PAYMENT_AMOUNT", PAYMENT_AMOUNT);
            OptParms[3] = new SqlParameter("@ACTUAL_PAID", ACTUAL_PAID);
            OptParms[4] = new SqlParameter("@PAYMENT_TYPE", PAYMENT_TYPE);
            OptParms[5] = new SqlParameter("@CALLTYPE", CALLTYPE);

            DR = objDBAccess.RunSPReturnDR(sptext, OptParms);

            // With no row, intResult keeps its initial 0.
            if (DR.Read())
            {
                // A SUCCESS of "1" yields 1 and "-1" yields -1. For "1.0", "yes" or "" (DBNull
                // also prints as ""), TryParse fails and sets 0. A result set without a SUCCESS
                // column throws instead.
                int.TryParse(DR["SUCCESS"].ToString(), out intResult);
            }
            // Closing before returning matters because DR is reused by the next write call, and
            // later methods overwrite it without checking whether it is still open.
            DR.Close();

            return intResult;
        }

        /// <summary>
        /// Passes a contractor payment with group, ledger, narration and company to the payment
        /// procedure, then reads SUCCESS exactly as RefundAmount does, so the same
        /// 0-for-failure-or-missing rule applies.
        /// </summary>
        public int ContractorRefund(string CONTRACTOR_ID, string GROUP_ID, string LEDGER_ID, string PAYMENT_AMOUNT, string ACTUAL_PAID, string PAYMENT_TYPE, string Narration, string CompanyID, string CALLTYPE)
        {
            int intResult = 0;
            string sptext = "teltatix_spExplicitPayment";

            SqlParameter[] OptParms = new SqlParameter[9];

            OptParms[0] = new SqlParameter("@CONTRACTOR_ID", CONTRACTOR_ID);
            OptParms[1] = new SqlParameter("@GROUP_ID", GROUP_ID);
            OptParms[2] = new SqlParameter("@LEDGER_ID", LEDGER_ID);
            OptParms[3] = new SqlParameter("@PAYMENT_AMOUNT", PAYMENT_AMOUNT);
            OptParms[4] = new SqlParameter("@ACTUAL_PAID", ACTUAL_PAID);
            OptParms[5] = new SqlParameter("@NARRATION", Narration);
            OptParms[6] = new SqlParameter("@PAYMENT_TYPE", PAYMENT_TYPE);
            OptParms[7] = new SqlParameter("@COMPANY_ID", CompanyID);
            OptParms[8] = new SqlParameter("@CALLTYPE", CALLTYPE);

            DR = objDBAccess.RunSPReturnDR(sptext, OptParms);

            if (DR.Read())
            {
                int.TryParse(DR["SUCCESS"].ToString(), out intResult);
            }
            DR.Close();

            return intResult;
        }

        /// <summary>
        /// Rebuilds drpsubType from fixed lists picked by drpUsertype.SelectedValue and shows or
        /// hides tbl_Sub; it reads nothing from the database. The sub-values are not shared codes:
        /// "Others" is "3" under types "1" and "2" but "1" under type "3", so a handler must read
        /// both lists to interpret a choice.
        /// </summary>
        public void LoadDropDown(System.Web.UI.WebControls.DropDownList drpUsertype, System.Web.UI.WebControls.DropDownList drpsubType, System.Web.UI.HtmlControls.HtmlControl tbl_Sub)
        {
            // Clearing first means the list never keeps items from a previous type, and the Count
            // checks below always see an empty list.
            drpsubType.Items.Clear();

            // For "0" the sub-panel is hidden and drpsubType is left empty.
            if (drpUsertype.SelectedValue == "0")
            {
                tbl_Sub.Visible = false;
                return;
            }

            // Any other value shows the panel, including values outside "1" to "3", which leave it
            // visible with an empty list.
            tbl_Sub.Visible = true;

            if (drpUsertype.SelectedValue == "1")
            {
                if (drpsubType.Items.Count == 0)
                {
                    // Insert positions 0 to 3 equal the item order, so this behaves like
                    // appending.
                    drpsubType.Items.Insert(0, new System.Web.UI.WebControls.ListItem("-- Select Payment Type ", "0"));
                    drpsubType.Items.Insert(1, new System.Web.UI.WebControls.ListItem("Refund CHAPS Carges", "1"));
                    drpsubType.Items.Insert(2, new System.Web.UI.WebControls.ListItem("Refund Deduction", "2"));
                    drpsubType.Items.Insert(3, new System.Web.UI.WebControls.ListItem("Others", "3"));
                }
            }
            else if (drpUsertype.SelectedValue == "2")
            {
                if (drpsubType.Items.Count == 0)
                {
                    drpsubType.Items.Insert(0, new System.Web.UI.WebControls.ListItem("-- Select Payment Type ", "0"));
                    drpsubType.Items.Insert(1, new System.Web.UI.WebControls.ListItem("Recipt Refund", "1"));
                    drpsubType.Items.Insert(2, new System.Web.UI.WebControls.ListItem("Reverse Commission", "2"));
                    drpsubType.Items.Insert(3, new System.Web.UI.WebControls.ListItem("Others", "3"));
                }
            }
            else
            {
                if (drpUsertype.SelectedValue == "3")
                {
                    if (drpsubType.Items.Count == 0)
                    {
                        drpsubType.Items.Insert(0, new System.Web.UI.WebControls.ListItem("-- Select Payment Type ", "0"));
                        drpsubType.Items.Insert(1, new System.Web.UI.WebControls.ListItem("Others", "1"));
                    }
                }
            }
        }

        /// <summary>
        /// Returns rows from the payment procedure filtered by payment category and type, date and
        /// price ranges, and company, all passed as strings without parsing.
        /// </summary>
        public DataTable GetRefundList(string PaymentCategory, string PaymentType, string Start_Date, string End_Date, string PriceFrom, string PriceTo, string COMPANY_ID, string CallType)
        {
            DataTable dt = new DataTable();
            string sptext = "teltatix_spExplicitPayment";

            SqlParameter[] OptParms = new SqlParameter[8];
            OptParms[0] = new SqlParameter("@PAYMENT_CATEGORY", PaymentCategory);
            OptParms[1] = new SqlParameter("@PAYMENT_TYPE", PaymentType);
            OptParms[2] = new SqlParameter("@START_DATE", Start_Date);
            OptParms[3] = new SqlParameter("@END_DATE", End_Date);
            OptParms[4] = new SqlParameter("@PRICE_FROM", PriceFrom);
            OptParms[5] = new SqlParameter("@PRICE_TO", PriceTo);
            OptParms[6] = new SqlParameter("@COMPANY_ID", COMPANY_ID);
            OptParms[7] = new SqlParameter("@CALLTYPE", CallType);

            dt = objDBAccess.RunSPReturnDataTable(sptext, OptParms);
            return dt;
        }

        /// <summary>
        /// Same single-row SUCCESS handling as RefundAmount, here for a sub-contractor with an
        /// approving user, group, ledger and narration.
        /// </summary>
        public int SubContractorRefund(string SUB_CONTRACTOR_ID, string APPROVAL_USER, string NARRATION, string PAYMENT_AMOUNT, string COMPANY_ID, string GROUP_ID, string LEDGER_ID, string PAYMENT_TYPE, string CALLTYPE)
        {
            int intResult = 0;
            string sptext = "teltatix_spExplicitPayment";

            SqlParameter[] OptParms = new SqlParameter[9];

            OptParms[0] = new SqlParameter("@SUB_CONTRACTOR_ID", SUB_CONTRACTOR_ID);
            OptParms[1] = new SqlParameter("@APPROVAL_USER", APPROVAL_USER);
            OptParms[2] = new SqlParameter("@NARRATION", NARRATION);
            OptParms[3] = new SqlParameter("@PAYMENT_AMOUNT", PAYMENT_AMOUNT);
            OptParms[4] = new SqlParameter("@COMPANY_ID", COMPANY_ID);
            OptParms[5] = new SqlParameter("@GROUP_ID", GROUP_ID);
            OptParms[6] = new SqlParameter("@LEDGER_ID", LEDGER_ID);
            OptParms[7] = new SqlParameter("@PAYMENT_TYPE", PAYMENT_TYPE);
            OptParms[8] = new SqlParameter("@CALLTYPE", CALLTYPE);

            DR = objDBAccess.RunSPReturnDR(sptext, OptParms);

            if (DR.Read())
            {
                int.TryParse(DR["SUCCESS"].ToString(), out intResult);
            }
            DR.Close();

            return intResult;
        }

        public int SupplierRefund(string SUPPLIER_ID, string PAYMENT_AMOUNT, string GROUP_ID, string LEDGER_ID, string PAYMENT_TYPE, string Narration, string CompanyID, string CALLTYPE, string UserID)
        {
            int intResult = 0;
            string sptext = "teltatix_spExplicitPayment";

            SqlParameter[] OptParms = new SqlParameter[9];

            OptParms[0] = new SqlParameter("@PAYMENT_AMOUNT", PAYMENT_AMOUNT);
            OptParms[1] = new SqlParameter("@SUPPLIER_ID", SUPPLIER_ID);
            OptParms[2] = new SqlParameter("@GROUP_ID", GROUP_ID);
            OptParms[3] = new SqlParameter("@LEDGER_ID", LEDGER_ID);
            OptParms[4] = new SqlParameter("@PAYMENT_TYPE", PAYMENT_TYPE);
            OptParms[5] = new SqlParameter("@NARRATION", Narration);
            OptParms[6] = new SqlParameter("@COMPANY_ID", CompanyID);
            OptParms[7] = new SqlParameter("@CALLTYPE", CALLTYPE);
            OptParms[8] = new SqlParameter("@UserID", UserID);

            DR = objDBAccess.RunSPReturnDR(sptext, OptParms);

            if (DR.Read())
            {
                int.TryParse(DR["SUCCESS"].ToString(), out intResult);
            }
            DR.Close();

            return intResult;
        }

        public DataTable Get_Partly_Matched_Invoices(string Contractor_ID, string Invoice_No, string Start_Date, string End_Date, string PriceFrom, string PriceTo, string COMPANY_ID, string OrderBy, string FYearStartDate, string FYearEndDate, string CallType)
        {
            DataTable dt = new DataTable();
            // In T-SQL the square brackets only quote the name, so this is the same procedure
            // ExplicitlyAdjustInvoice calls without them.
            string sptext = "[teltatix_spExplicitAdjustment]";

            SqlParameter[] OptParms = new SqlParameter[11];
            OptParms[0] = new SqlParameter("@CONTRACTOR_ID", Contractor_ID);
            OptParms[1] = new SqlParameter("@INVOICE_NO", Invoice_No);
            OptParms[2] = new SqlParameter("@START_DATE", Start_Date);
            OptParms[3] = new SqlParameter("@END_DATE", End_Date);
            OptParms[4] = new SqlParameter("@PRICE_FROM", PriceFrom);
            OptParms[5] = new SqlParameter("@PRICE_TO", PriceTo);
            OptParms[6] = new SqlParameter("@COMPANY_ID", COMPANY_ID);
            OptParms[7] = new SqlParameter("@ORDER_BY", OrderBy);
            OptParms[8] = new SqlParameter("@FYearStartDate", FYearStartDate);
            OptParms[9] = new SqlParameter("@FYearEndDate", FYearEndDate);
            OptParms[10] = new SqlParameter("@CALLTYPE", CallType);
            dt = objDBAccess.RunSPReturnDataTable(sptext, OptParms);

            return dt;
        }

        /// <summary>
        /// Sends INVOICE_IDS as one string, with an amount, group, ledger, company and
        /// financial-year id, to the adjustment procedure. It returns SUCCESS as text rather than
        /// an int, so callers get "" when no row comes back or the value is DBNull, and must
        /// interpret any other text themselves.
        /// </summary>
        public string ExplicitlyAdjustInvoice(string INVOICE_IDS, string AMOUNT, string GROUP_ID, string LEDGER_ID, string CALLTYPE, string strCompanyId, string strFinYearId)
        {
            string strResult = "";
            string sptext = "teltatix_spExplicitAdjustment";

            SqlParameter[] OptParms = new SqlParameter[7];

            OptParms[0] = new SqlParameter("@INVOICE_IDS", INVOICE_IDS);
            OptParms[1] = new SqlParameter("@AMOUNT", AMOUNT);
            OptParms[2] = new SqlParameter("@GROUP_ID", GROUP_ID);
            OptParms[3] = new SqlParameter("@LEDGER_ID", LEDGER_ID);
            OptParms[4] = new SqlParameter("@CALLTYPE", CALLTYPE);
            OptParms[5] = new SqlParameter("@COMPANY_ID", strCompanyId);
            OptParms[6] = new SqlParameter("@FinYearId", strFinYearId);

            DR = objDBAccess.RunSPReturnDR(sptext, OptParms);

            if (DR.Read())
            {
                strResult = DR["SUCCESS"].ToString();
            }
            DR.Close();

            return strResult;
        }

        /// <summary>
        /// Returns deduction rows for a date range, a deduction id and a sub-contractor;
        /// iSubCont_Id goes as an int, the rest as strings.
        /// </summary>
        public DataTable Get_Deductions(string strCallType, string strFrom_Date, string strTo_Date, string strDeduction_id, int iSubCont_Id)
        {
            string sptext = "teltatix_spExplicitPayment";
            SqlParameter[] OptParms = new SqlParameter[5];
            OptParms[0] = new SqlParameter("@CALLTYPE", strCallType);
            OptParms[1] = new SqlParameter("@START_DATE", strFrom_Date);
            OptParms[2] = new SqlParameter("@END_DATE", strTo_Date);
            OptParms[3] = new SqlParameter("@DEDUCTION_ID", strDeduction_id);
            OptParms[4] = new SqlParameter("@SUB_CONTRACTOR_ID", iSubCont_Id);
            DataTable dt = objDBAccess.RunSPReturnDataTable(sptext, OptParms);
            return dt;
        }

        /// <summary>
        /// Sends a deduction payment with its user, narration, company, payment type and ids, and
        /// returns whatever integer DBAccess.RunSPReturnInteger produces. Unlike the refund methods
        /// it reads no SUCCESS column and does not touch the shared DR field.
        /// </summary>
        public int Pay_Deduction(string strCallType, string strDeduction_Id, string str_Detail_id, int iSubCont_Id, string strUser, string strNarration, string strCompanyId, string strPaymentType,string strDeduction)
        {
            string sptext = "teltatix_spExplicitPayment";
            SqlParameter[] OptParms = new SqlParameter[10];

            OptParms[0] = new SqlParameter("@CALLTYPE", strCallType);
            OptParms[1] = new SqlParameter("@APPROVAL_USER", strUser);
            OptParms[2] = new SqlParameter("@NARRATION", strNarration);
            OptParms[3] = new SqlParameter("@COMPANY_ID", strCompanyId);
            OptParms[4] = new SqlParameter("@PAYMENT_TYPE", strPaymentType);
            OptParms[5] = new SqlParameter("@DEDUCTION_ID", strDeduction_Id);
            OptParms[6] = new SqlParameter("@SUB_PAYMENT_LINE_DEDUCTION_ID", str_Detail_id);
            OptParms[7] = new SqlParameter("@SUB_CONTRACTOR_ID", iSubCont_Id);
            // The delimiter is fixed to "§" for every call, so callers have no way to pass another
            // one.
            OptParms[8] = new SqlParameter("@Delimiter", "§");
            OptParms[9] = new SqlParameter("@DEDUCTION_TYPE", strDeduction);

            return objDBAccess.RunSPReturnInteger(sptext, OptParms);
        }
    }
}
