/*
 * Wraps the supplier stored procedures for listing, status changes, editing, contact details and
 * invoices. Several methods bind their results directly onto Web Forms controls passed in by the
 * page. Every procedure call picks its operation with a call-type parameter, and the supplier and
 * contact save methods trim text through DataValidation.mySPTrim first. The grid-binding listing
 * loads all suppliers, then filters and sorts in memory, and PageReset pulls the grid's page index
 * back into range before binding. getMoneyFormat is a standalone string helper, and
 * Supplier_Info_Session holds paging, search, status and selected-supplier values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;
using DataAccess;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;

namespace BUSINESSLAYER
{
    public class Supplier
    {
        /// <summary>
        /// One DBAccess per Supplier instance, shared by every database method in this class.
        /// </summary>
        private DBAccess objDBAccess;
        /// <summary>
        /// Supplies mySPTrim for parameter values and FilterInput for the listing's search text.
        /// </summary>
        private DataValidation objDataValidation;
        public Supplier()
        {
            objDBAccess = new DBAccess();
            objDataValidation = new DataValidation();
        }
        /// <summary>
        /// get list of supplier
        /// </summary>
        public DataSet getsupplier()
        {
            DataSet objDataset;
            // Call type 1 returns the full supplier list, and the DataSet is returned as-is
            // without any filtering.
            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@CallType", "1");
            objDataset = objDBAccess.RunSPReturnDataSet("teltatix_Suppliers", param);
            return objDataset;
        }
        /// <summary>
        /// get list of supplier and bind to the generic grid
        /// </summary>
        public void getsupplier(DataGrid objGenericGridView, string OrderBy, string searchCondition, HtmlTableRow objRow, Label objlblMessage, string strStatus)
        {
            // Loads the same full list as the parameterless overload, then sorts and filters it
            // through the first table's DefaultView before binding. The grid, the no-record row
            // and the message label are set so the page shows either the bound grid with a count
            // or the no-record row.
            DataSet objDataset;
            DataView objDataview;
            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@CallType", "1");
            objDataset = objDBAccess.RunSPReturnDataSet("teltatix_Suppliers", param);
            if (objDataset.Tables.Count > 0)
            {
                if (objDataset.Tables[0].Rows.Count > 0)
                {
                    objGenericGridView.Visible = true;
                    objDataview = objDataset.Tables[0].DefaultView;
                    // OrderBy is a DataView sort expression such as "Name DESC"; an empty string
                    // keeps the table's own row order.
                    if (OrderBy != "")
                    {
                        objDataview.Sort = OrderBy;
                    }
                    // With both a search text and a status, the two conditions are joined with
                    // AND. Single quotes in the search text are doubled so they survive inside the
                    // filter's string literal, and the result then goes through FilterInput.
                    if ((searchCondition != "") && (strStatus != ""))
                    {
                        objDataview.RowFilter = "Name LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'", "''")) + "%' AND RDSTATUS = " + strStatus;
                    }
                    else 
                    {
                        // Only one of the two can be non-empty here, since the case with both went
                        // to the branch above, so these two assignments never overwrite each
                        // other. strStatus must not be null, because Equals is called on it.
                        if (searchCondition != "")
                        {
                            objDataview.RowFilter = "Name LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'", "''")) + "%'";
                        }
                        if (!strStatus.Equals(""))
                        {
                            // The status is inserted without quotes, so it is compared with
                            // RDSTATUS as written, for example "1" gives the filter " RDSTATUS =
                            // 1".
                            objDataview.RowFilter = " RDSTATUS = " + strStatus;
                        }
                    }

                    // This count is taken after filtering, so a filter that matches nothing leads
                    // to the no-record branch even though the table had rows.
                    if (objDataview.Count > 0)
                    {
                        // Runs before binding so that a page index left over from a larger result
                        // does not point past the last page of the filtered rows.
                        PageReset(objGenericGridView, objDataview.Count);
                        objGenericGridView.DataSource = objDataview;
                        objGenericGridView.DataBind();
                        objRow.Visible = false;
                        // The message shows the filtered count, for example "3  record found".
                        objlblMessage.Text = objDataview.Count + "  record found";
                    }
                    else
                    {
                        objGenericGridView.Visible = false;
                        objRow.Visible = true;
                        objlblMessage.Text = "No record found";                        
                    }

     
                }
                else
                {
                    objGenericGridView.Visible = false;
                    objRow.Visible = true;
                    objlblMessage.Text = "No record found";

                }
            }
            else
            {
                // With no table at all, only the message row and label change, and the grid's
                // visibility stays as it was.
                objRow.Visible = true;
                objlblMessage.Text = "No record found";
                
            }
        }
        /// <summary>
        /// Delete the perticular Supplier
        /// </summary>
        public void UpdateSupplierStatus(DataGrid objGenericGridView, string ID)
        {
            // Sets the supplier's status through CallType 4. A database error reaches the caller.
            try
            {            
                SqlParameter[] param = new SqlParameter[2];
                param[0] = new SqlParameter("@EditId", ID);
                param[1] = new SqlParameter("@CallType", "4");
                objDBAccess.RunSP("teltatix_Suppliers", param);
            }
            catch 
            {
                throw;
            }
        }
        /// <summary>
        /// Insert and Update Supplier
        /// </summary>
        public int InsertUpdateSupplier(string MasterID, string NAME, string ADDRESS_1, string ADDRESS_2, string ADDRESS_3, string CITY, string POSTCODE, string COUNTRY_ID, string PHONE_1, string PHONE_2, string FAX, string EMAIL_ADDRESS, string INV_EMAIL, string PAYMENT_EMAIL, string EXPENSE_TYPE_ID, string UserID, string ContactDetails, string StopPaymentId)
        {
            SqlDataReader SDR;
            int returnVal = 0;
           
            // Nineteen parameters for call type 5, with the id passed through in @EditId exactly
            // as given.
            SqlParameter[] param = new SqlParameter[19];
            param[0] = new SqlParameter("@EditId", objDataValidation.mySPTrim(MasterID));
            param[1] = new SqlParameter("@NAME", objDataValidation.mySPTrim(NAME));
            param[2] = new SqlParameter("@ADDRESS_1", objDataValidation.mySPTrim(ADDRESS_1));
            param[3] = new SqlParameter("@ADDRESS_2", objDataValidation.mySPTrim(ADDRESS_2));
            param[4] = new SqlParameter("@ADDRESS_3", objDataValidation.mySPTrim(ADDRESS_3));
            param[5] = new SqlParameter("@CITY", objDataValidation.mySPTrim(CITY));
            param[6] = new SqlParameter("@POSTCODE", objDataValidation.mySPTrim(POSTCODE));
            param[7] = new SqlParameter("@COUNTRY_ID", objDataValidation.mySPTrim(COUNTRY_ID));
            param[8] = new SqlParameter("@PHONE_1", objDataValidation.mySPTrim(PHONE_1));
            param[9] = new SqlParameter("@PHONE_2", objDataValidation.mySPTrim(PHONE_2));
            param[10] = new SqlParameter("@FAX", objDataValidation.mySPTrim(FAX));
            param[11] = new SqlParameter("@EMAIL_ADDRESS", objDataValidation.mySPTrim(EMAIL_ADDRESS));
            param[12] = new SqlParameter("@INV_EMAIL", objDataValidation.mySPTrim(INV_EMAIL));
            param[13] = new SqlParameter("@PAYMENT_EMAIL", objDataValidation.mySPTrim(PAYMENT_EMAIL));
            param[14] = new SqlParameter("@EXPENSE_TYPE_ID", objDataValidation.mySPTrim(EXPENSE_TYPE_ID));
            // ContactDetails is the only text value here that is not passed through mySPTrim.
            param[15] = new SqlParameter("@CONTACT_DETAILS", ContactDetails);
            param[16] = new SqlParameter("@USER_ID", objDataValidation.mySPTrim(UserID));
            param[17] = new SqlParameter("@CallType", "5");
            // The trimmed StopPaymentId is converted with Convert.ToInt32, so non-numeric text
            // throws FormatException before any database call.
            param[18] = new SqlParameter("@StopPayments", Convert.ToInt32(objDataValidation.mySPTrim(  StopPaymentId)));

            SDR = objDBAccess.RunSPReturnDR("teltatix_Suppliers", param);
            // Only the first row's SUCCESS value is read; if the procedure returns no row, the
            // method returns 0.
            if (SDR.Read())
            {
                returnVal = Convert.ToInt32(SDR["SUCCESS"].ToString());
            }
            SDR.Close();
            return returnVal;
        }
        /// <summary>
        /// get supplier details
        /// </summary>
        public string getSupplierDetails(string strSupplierID)
        {
            // Builds one '~'-delimited string from call type 6. It holds nineteen fields in a
            // fixed order, each followed by '~', so the string ends with '~' and splitting it on
            // '~' leaves an empty last element. When no supplier matches, the result is an empty
            // string.
            System.Text.StringBuilder sbrSupplierDetails = new System.Text.StringBuilder();
            SqlDataReader SDR;
            SqlParameter[] param = new SqlParameter[2];
            param[0] = new SqlParameter("@CallType", "6");
            param[1] = new SqlParameter("@EditID", strSupplierID);
            SDR = objDBAccess.RunSPReturnDR("[teltatix_Suppliers]", param);
            if (SDR.Read())
            {
                // The field order below is what any code splitting this string relies on;
                // inserting or moving a field shifts the index of every later field.
                sbrSupplierDetails.Append(SDR["SUPPLIERS_ID"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["NAME"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["ADDRESS_1"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["ADDRESS_2"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["ADDRESS_3"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["CITY"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["POSTCODE"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["COUNTRY_ID"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["PHONE_1"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["PHONE_2"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["FAX"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["EMAIL_ADDRESS"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["INV_EMAIL"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["PAYMENT_EMAIL"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["EXPENSE_TYPE_ID"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["COUTNRY_NAME"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["EXPENSE_TYPE_NAME"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["PAYMENTS_STATUS"].ToString() + "~");
                sbrSupplierDetails.Append(SDR["REGISTRATION_NUMBER"].ToString() + "~");

            }
            SDR.Close();
            return sbrSupplierDetails.ToString();
        }
        /// <summary>
        /// get all contact details of the supplier
        /// </summary>
        public int BindContactDetails(Repeater objGenericRepeater, string strSupplierID)
        {
            // Call type 7 returns the supplier's contact rows. If there are any, they are bound to
            // the repeater and their count is returned; if not, the repeater is hidden and 0 is
            // returned.
            int intRowCount = 0;
            DataTable datatblValues;
            SqlParameter[] param = new SqlParameter[2];
            param[0] = new SqlParameter("@CallType", "7");
            param[1] = new SqlParameter("@EditID", strSupplierID);
            datatblValues = objDBAccess.RunSPReturnDataTable("teltatix_Suppliers", param);
            if (datatblValues.Rows.Count > 0)
            {
                intRowCount = datatblValues.Rows.Count;
                objGenericRepeater.Visible = true;
                objGenericRepeater.DataSource = datatblValues;
                objGenericRepeater.DataBind();
            }
            else
            {
                objGenericRepeater.Visible = false;
            }
            datatblValues = null;
            return intRowCount;
        }
        /// <summary>
        /// Insert and update the contact details of the supplier
        /// </summary>
        public int InsertUpdateContactDetails(string ID, string CONTACT_TYPE, string NAME, string DESIGNATION, string PHONE, string EMAIL, string CallType)
        {
            // CallType comes from the caller and is sent to the contact procedure unchanged. The
            // method returns SUCCESS from the first result row, or 0 when no row comes back.
            int returnVal = 0;
            DataTable datatable = null;
            SqlParameter[] param = new SqlParameter[7];
            param[0] = new SqlParameter("@EditID", ID);
            param[1] = new SqlParameter("@CONTACT_TYPE", objDataValidation.mySPTrim(CONTACT_TYPE));
            param[2] = new SqlParameter("@NAME", objDataValidation.mySPTrim(NAME));
            param[3] = new SqlParameter("@DESIGNATION", objDataValidation.mySPTrim(DESIGNATION));
            param[4] = new SqlParameter("@PHONE", objDataValidation.mySPTrim(PHONE));
            param[5] = new SqlParameter("@EMAIL", objDataValidation.mySPTrim(EMAIL));
            param[6] = new SqlParameter("@CallType", CallType);
            datatable = objDBAccess.RunSPReturnDataTable("teltatix_spInsertUpdateContact", param);
            if (datatable.Rows.Count > 0)
            {
                returnVal = int.Parse(datatable.Rows[0]["SUCCESS"].ToString());
            }
            return returnVal;
        }
        /// <summary>
        /// Moves the grid back onto a valid page after the row count has shrunk. It only acts when
        /// the current page is not the first and that page's first row index (page × size) is at or
        /// beyond RowCount. With PageSize 10, on page 5 with 23 rows, 50 ≥ 23 and 23 % 10 = 3, so
        /// the index becomes 23 / 10 = 2, which is the last page. With 20 rows, 20 % 10 = 0, so the
        /// index goes to 0 instead.
        /// </summary>
        public void PageReset(DataGrid genericGrid, int RowCount)
        {
            if (genericGrid.CurrentPageIndex != 0)
            {
                if ((genericGrid.CurrentPageIndex * genericGrid.PageSize) >= RowCount)
                {
                    if (RowCount % genericGrid.PageSize == 0)
                    {
                        genericGrid.CurrentPageIndex = 0;
                    }
                    else
                    {
                        genericGrid.CurrentPageIndex = (RowCount / genericGrid.PageSize);
                    }
                }
            }
        }

        /// <summary>
        /// save the supplier invoice details
        /// </summary>
        public int save_Supplier_Invoice_Detail(int supplierInvId, int supplierId, int compId, string invoiceNum, string invoiceDate, float vatRate, string note, float grossAmt, float vatAmt, float netAmt, string reason, int userID, string Desc, string invAmt, string supDetailId, string vatRateList, string vatAmtList, string strFinYearId)
        {
            // Call type 1 of the invoice procedure, sent with the header values, a description and
            // the line items. The line items travel as four strings: amounts, VAT rates, VAT
            // amounts and detail ids. The procedure's integer result is returned unchanged.
            int returnID = 0;
            SqlParameter[] param = new SqlParameter[19];
            param[0] = new SqlParameter("@Call_Type", 1);
            param[1] = new SqlParameter("@SUPPLIER_INVOICE_ID", supplierInvId);
            param[2] = new SqlParameter("@Supplier_ID", supplierId);
            param[3] = new SqlParameter("@Company_ID", compId);
            param[4] = new SqlParameter("@INVOICE_NUMBER", invoiceNum);
            param[5] = new SqlParameter("@INVOICE_DATE_From", invoiceDate);
            // The float arguments make these SqlParameters single-precision (SqlDbType.Real).
            param[6] = new SqlParameter("@VAT_RATE", vatRate);
            param[7] = new SqlParameter("@NOTE", note);
            param[8] = new SqlParameter("@GROSS_AMOUNT", grossAmt);
            param[9] = new SqlParameter("@VAT_AMOUNT", vatAmt);
            param[10] = new SqlParameter("@NET_AMOUNT", netAmt);
            param[11] = new SqlParameter("@Reason", reason);
            param[12] = new SqlParameter("@userID", userID);
            param[13] = new SqlParameter("@DESCRIPTION", Desc);
            param[14] = new SqlParameter("@InvAmountList", invAmt);
            param[15] = new SqlParameter("@vatRateList", vatRateList);
            param[16] = new SqlParameter("@vatAmtList", vatAmtList);
            param[17] = new SqlParameter("@SuppDetailIDList", supDetailId);
            param[18] = new SqlParameter("@FinYearId", strFinYearId);




            returnID = objDBAccess.RunSPReturnInteger("teltatix_spSupplierInvoice", param);
            return returnID;

        }
        /// <summary>
        /// insert the supplier invoice details
        /// </summary>
        public DataTable InsertSupplierInvoice_Detail(int supplierId, int compId, string invoiceNum, string invoiceDate, float vatRate, string note, float grossAmt, float vatAmt, float netAmt, int supInvId, string reason, int userID,string strFinYearId)
        {
            // Same call type 1 as save_Supplier_Invoice_Detail, but without the description or the
            // line-item lists, and it returns the procedure's result table instead of an integer.
            DataTable dtable;
            SqlParameter[] param = new SqlParameter[14];
            param[0] = new SqlParameter("@Call_Type", 1);
            param[1] = new SqlParameter("@Supplier_ID", supplierId);
            param[2] = new SqlParameter("@Company_ID", compId);
            param[3] = new SqlParameter("@INVOICE_NUMBER", invoiceNum);
            param[4] = new SqlParameter("@INVOICE_DATE_From", invoiceDate);
            param[5] = new SqlParameter("@VAT_RATE", vatRate);
            param[6] = new SqlParameter("@NOTE", note);
            param[7] = new SqlParameter("@GROSS_AMOUNT", grossAmt);
            param[8] = new SqlParameter("@VAT_AMOUNT", vatAmt);
            param[9] = new SqlParameter("@NET_AMOUNT", netAmt);
            param[10] = new SqlParameter("@SUPPLIER_INVOICE_ID", supInvId);
            param[11] = new SqlParameter("@Reason", reason);
            param[12] = new SqlParameter("@userID", userID);
            param[13] = new SqlParameter("@FinYearId", strFinYearId);


            dtable = objDBAccess.RunSPReturnDataTable("teltatix_spSupplierInvoice", param);
            return dtable;

        }
        /// <summary>
        /// insert the supplier invoice details history
        /// </summary>
        public int InsertSupplier_Detail(int supplierInvId, string Desc, double invAmt, int supDetailId, int hsitoryId)
        {
            // Call type 13 sends one line item for an invoice together with its detail id and
            // history id, and returns the procedure's integer result.
            int returnID = 0;
            SqlParameter[] param = new SqlParameter[6];
            param[0] = new SqlParameter("@Call_Type", 13);
            param[1] = new SqlParameter("@SUPPLIER_INVOICE_ID", supplierInvId);
            param[2] = new SqlParameter("@DESCRIPTION", Desc);
            param[3] = new SqlParameter("@InvAmount", invAmt);
            param[4] = new SqlParameter("@SuppDetailID", supDetailId);
            param[5] = new SqlParameter("@SuppHistID", hsitoryId);
            returnID = objDBAccess.RunSPReturnInteger("teltatix_spSupplierInvoice", param);
            return returnID;
        }
      
        /// <summary>
        /// Searches invoices with call type 4 by supplier, amount range, date range, invoice id and
        /// three payment-status flags, then binds the first table to the grid, sorted by OrderBy.
        /// With rows, the warning label is hidden and the grid shown; with none, the label reads
        /// "No Record Found" and the grid is hidden. The DataSet is returned in both cases, and the
        /// sort set on DefaultView stays on the returned table.
        /// </summary>
        public DataSet SelectSupplierInvoice_Detail(DataGrid objGenricDataGrid, int supplierId, string PriceRangeFrom, string pricerangeTO,string dateFrom, string DateTo, int invoiceid, Label objlblwarning, int FullyPaid, int partialPaid, int unpaid, string OrderBy)
        {
            DataSet dsetInvDetail = new DataSet();
            DataView objDataView;
            SqlParameter[] param = new SqlParameter[10];
            param[0] = new SqlParameter("@Call_Type", 4);
            param[1] = new SqlParameter("@Supplier_ID", supplierId);
            param[2] = new SqlParameter("@Invoice_Range_from", PriceRangeFrom);
            param[3] = new SqlParameter("@Invoice_Range_To", pricerangeTO);
            param[4] = new SqlParameter("@INVOICE_DATE_From", dateFrom);
            param[5] = new SqlParameter("@INVOICE_DATE_To", DateTo);
            param[6] = new SqlParameter("@SUPPLIER_INVOICE_ID", invoiceid);
            param[7] = new SqlParameter("@Fully", FullyPaid);
            param[8] = new SqlParameter("@Partially", partialPaid);
            param[9] = new SqlParameter("@Unpaid", unpaid);


            // The result must contain at least one table, since Tables[0] is read without a check.
            dsetInvDetail = objDBAccess.RunSPReturnDataSet("teltatix_spSupplierInvoice", param);
            if (dsetInvDetail.Tables[0].Rows.Count > 0)
            {
                 objDataView = dsetInvDetail.Tables[0].DefaultView;
                 if (OrderBy != "")
                 {
                     objDataView.Sort = OrderBy;
                 }
                if (objDataView.Count > 0)
                {
                    objGenricDataGrid.DataSource = objDataView;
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
            return dsetInvDetail;
                     


        }

        /// <summary>
        /// Call type 3 fetches the data for one invoice id and returns it without binding to any
        /// control.
        /// </summary>
        public DataSet SelectSupplierInvoice_Details(int invId)
        {
            DataSet dsetInvDetail = new DataSet();
            SqlParameter[] param = new SqlParameter[2];
           
            param[0] = new SqlParameter("@Call_Type", 3);
            param[1] = new SqlParameter("@SUPPLIER_INVOICE_ID", invId);
            dsetInvDetail = objDBAccess.RunSPReturnDataSet("teltatix_spSupplierInvoice", param);
            return dsetInvDetail;
        }
        /// <summary>
        /// Adds thousands separators to the integer part of a number string, so "1234567.89"
        /// becomes "1,234,567.89". The input must contain a '.', because number[1] is always read.
        /// Integer parts of three characters or fewer are returned unchanged.
        /// </summary>
        public string getMoneyFormat(string myNumber)
        {
            String[] number = myNumber.Split('.');
            String integerPart = number[0];
            String decimalPart = number[1];
            string formattedPart = "";
            string sFormattedPart = "";
            if (integerPart.Length > 3)
            {
                int count = 0;
                int i=0;
                // Walks the integer part from right to left and builds the result reversed, adding
                // a comma before every third character counted from the right unless that
                // character is a minus sign. Tracing "-1234": 4, 3 and 2 are added plainly, '1' at
                // count 3 becomes ",1", and '-' at count 4 is added plainly, giving "432,1-". For
                // "-123", the '-' lands at count 3 and the check keeps it from getting a comma.
                for (i = integerPart.Length - 1; i >= 0; i--)
                {
                    if (count % 3 == 0 && count > 0 && integerPart.Substring(i, 1) != "-")
                    {
                        formattedPart = formattedPart + ",";
                        formattedPart = formattedPart + integerPart.Substring(i, 1);
                    }
                    else
                    {
                        formattedPart = formattedPart + integerPart.Substring(i, 1);
                    }
                    count++;
                }
                int j =0;
                // Reverses the built string back into reading order, so "432,1-" becomes "-1,234".
                for (j = formattedPart.Length - 1; j >= 0; j--)
                {
                    sFormattedPart = sFormattedPart + formattedPart.Substring(j, 1);
                }


                // Appends the original decimal part after a '.', giving "-1,234.56" for an input
                // of "-1234.56".
                sFormattedPart = sFormattedPart + '.' + decimalPart;

            }
            else
            {
                sFormattedPart = myNumber;
            }
            return sFormattedPart;
        }

    }
    /// <summary>
    /// Plain property bag with page number, search text, status filter and the selected supplier's
    /// id, registration number and name. The three supplier fields start at "-1", and search and
    /// status start empty, which is the value getsupplier treats as no filter.
    /// </summary>
    public class Supplier_Info_Session
    {
        private int _page_no;
        private string _search_value = string.Empty;
        private string _status = string.Empty;
        private string _supplier_id = "-1";
        private string _supplier_reg_no = "-1";
        private string _supplier_name = "-1";

        /// <summary>
        /// Starts at 0 because it is an int field with no initializer.
        /// </summary>
        public int PAGE_NO
        {
            get { return _page_no; }
            set { _page_no = value; }
        }
        public string SEARCH_VALUE
        {
            get { return _search_value; }
            set { _search_value = value; }
        }
        public string STATUS
        {
            get { return _status; }
            set { _status = value; }
        }
        public string SUPPLIER_ID
        {
            get { return _supplier_id; }
            set { _supplier_id = value; }
        }
        public string SUPPLIER_REG_NUMBER
        {
            get { return _supplier_reg_no; }
            set { _supplier_reg_no = value; }
        }
        public string SUPPLIER_NAME
        {
            get { return _supplier_name; }
            set { _supplier_name = value; }
        }

    }
}
