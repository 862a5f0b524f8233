/*
 * Reads and writes company and invoicing company records through the stored procedures
 * icml_CompanyFormation, icml_Invoicing_CompanyFormation and teltatix_spBankDetails. Each method
 * builds its own SqlParameter array, including a @CallType value, and hands it to the DBAccess
 * instance created in the constructor. AddCompanyInformation, UpdateCompanyInformation and
 * AddInvoicingCompanyInformation read one integer from the first returned row and fall back to 1
 * when there is no row. The two grid methods load rows into a DataView and then sort and filter
 * them in memory. They then bind a DataGrid and set a message row and a label to match the
 * outcome.
 */
using System;
using System.Web; 
using System.Data;
using System.Data.SqlClient;
using DataAccess;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace BUSINESSLAYER
{
/// <summary>
/// Keeps only the two helper objects as state, so each method call stands on its own and needs
/// nothing from an earlier call.
/// </summary>
public class CompanyInformation
{
    DBAccess objDBAccess;
    DataValidation objDataValidation;

    #region Company Information fields, methods & functions
    /// <summary>
    /// This constructor initialises the member objDBAccess
    /// </summary>
    public CompanyInformation()
    {
        // Both helpers are created once per instance and shared by every method below.
        objDBAccess = new DBAccess();
        objDataValidation = new DataValidation();
    }

    /// <summary>
    /// This method takes no parameters and fetches all records from
    /// ICML_Company table
    /// </summary>
    /// <returns>DataSet</returns>
    public DataSet getCompany()
    {
        DataSet objDataSet;
        // This overload sends only @CallType, while the grid overload below also sends @inc_date.
        SqlParameter[] sqlPrm = new SqlParameter[1];
        sqlPrm[0] = new SqlParameter("@CallType", "1");
        objDataSet = objDBAccess.RunSPReturnDataSet("icml_CompanyFormation", sqlPrm);
        return objDataSet;
    }

    /// <summary>
    /// Fetches company rows for an incorporation date, narrows them in memory, and drives three
    /// page controls: the grid, a message row shown only when nothing is bound, and a label.
    /// strIncDate and searchCondition must not be null, and strStatus must not be null when
    /// searchCondition is empty. An empty string means that sort or filter is skipped.
    /// </summary>
    public void getCompany(DataGrid objGenericGridView, string OrderBy, string searchCondition, HtmlTableRow objRow, Label objlblMessage, string strStatus, string strIncDate)
    {
        DataSet objDataSet;
        DataView objDataView;

        SqlParameter[] sqlPrm = new SqlParameter[2];
        sqlPrm[0] = new SqlParameter("@CallType", "1");
        sqlPrm[1] = new SqlParameter("@inc_date", strIncDate.Trim());

        objDataSet = objDBAccess.RunSPReturnDataSet("icml_CompanyFormation", sqlPrm);

        // A result with no table, or with an empty first table, ends in "No record found". Only a
        // non-empty first table reaches the filter step.
        if (objDataSet.Tables.Count > 0)
        {
            if (objDataSet.Tables[0].Rows.Count > 0)
            {
                objGenericGridView.Visible = true;

                // Sort and RowFilter on the table's DefaultView hide and reorder rows without
                // another database call. The view's Count then covers only the matching rows.
                objDataView = objDataSet.Tables[0].DefaultView;

                //Filters & sorts

                if (OrderBy != "") { objDataView.Sort = OrderBy; }
                // With both a search text and a status, one combined expression is used. Otherwise
                // at most one inner assignment runs, because the else branch is reached only when
                // at least one of the two is empty. Doubling single quotes keeps the search text
                // inside the quoted LIKE literal before it goes through FilterInput.
                if (searchCondition != "" && strStatus != "")
                { objDataView.RowFilter = "Name LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'", "''")) + "%' AND RDSTATUS = " + strStatus; }
                else
                {
                    if (searchCondition != "")
                    { objDataView.RowFilter = "Name LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'", "''")) + "%'"; }
                    if (!strStatus.Equals(""))
                    { objDataView.RowFilter = " RDSTATUS = " + strStatus; }
                }

                // A filter can leave zero rows even though the table had some, and that case takes
                // the "No record found" branch below.
                if (objDataView.Count > 0)
                {
                    // With PageSize 10 and CurrentPageIndex 3, the page starts at row 30. If only
                    // 25 rows now match, then 25 <= 30 and the grid goes back to page 0 rather
                    // than binding a page past the last row.
                    if (objDataView.Count <= (objGenericGridView.CurrentPageIndex * objGenericGridView.PageSize))
                    {
                        objGenericGridView.CurrentPageIndex = 0; //Go to first page & sort incase the new condition satisfies less no of records than the current page index is pointing to.
                    }
                    objGenericGridView.DataSource = objDataView;
                    objGenericGridView.DataBind();
                    // The message row is hidden when rows are bound and shown in each empty case.
                    objRow.Visible = false;
                    objlblMessage.Text = objDataView.Count.ToString() + " Records found";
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
            objRow.Visible = true;
            objlblMessage.Text = "No record found";
        }
    }

    /// <summary>
    /// This function is used to update the status of record in
    /// ICML_Company table
    /// </summary>
    /// <param name="objGenericGridView"></param>
    /// <param name="ID"></param>
    public void UpdateCompanyStatus(DataGrid objGenericGridView, string ID)
    {
        try
        {
            // Identifies the row by @EditId and sends @CallType "4". No result is read back.
            SqlParameter[] sqlPrm = new SqlParameter[2];
            sqlPrm[0] = new SqlParameter("@EditId", ID);
            sqlPrm[1] = new SqlParameter("@CallType", "4");
            objDBAccess.RunSP("icml_CompanyFormation", sqlPrm);
        }
        catch (Exception)
        {
        }
    }

    public int AddCompanyInformation(string strViewid, string strCompanyName, string strINCdate, string strINCnum, string strVATnum, string strTAXnum, string strAdd1, string strAdd2, string City, string Country_id, string PostCode, string Phone, string Fax, string Email, string Logo, string strChecked, string UserId , string Currency_Id, string StrFY_Start_Date, string Str_FY_EndDate, string StrTY_Start_Date,string Str_TY_End_Date)
    {
        int result = 1;
        SqlDataReader drResult;

        // 23 slots hold the 22 arguments plus @CallType.
        SqlParameter[] sqlPrm = new SqlParameter[23];
        sqlPrm[0] = new SqlParameter("@ViewId", strViewid);
        sqlPrm[1] = new SqlParameter("@Name", strCompanyName);
        sqlPrm[2] = new SqlParameter("@inc_date", strINCdate);
        sqlPrm[3] = new SqlParameter("@inc_number", strINCnum);
        sqlPrm[4] = new SqlParameter("@VAT_number", strVATnum);
        sqlPrm[5] = new SqlParameter("@TAX_number", strTAXnum);
        sqlPrm[6] = new SqlParameter("@Address1", strAdd1);
        sqlPrm[7] = new SqlParameter("@Address2", strAdd2);
        sqlPrm[8] = new SqlParameter("@city", City);
        sqlPrm[9] = new SqlParameter("@country_id", Country_id);
        sqlPrm[10] = new SqlParameter("@postcode", PostCode);
        sqlPrm[11] = new SqlParameter("@phone", Phone);
        sqlPrm[12] = new SqlParameter("@fax", Fax);
        sqlPrm[13] = new SqlParameter("@Email", Email);
        sqlPrm[14] = new SqlParameter("@Logo", Logo);
        sqlPrm[15] = new SqlParameter("@is_display_bank_detail", strChecked);
        sqlPrm[16] = new SqlParameter("@UserId", UserId);
        sqlPrm[17] = new SqlParameter("@Currency_id", Currency_Id);
        sqlPrm[18] = new SqlParameter("@FY_Start_date", StrFY_Start_Date);
        sqlPrm[19] = new SqlParameter("@FY_End_date", Str_FY_EndDate);
        sqlPrm[20] = new SqlParameter("@TY_Start_date", StrTY_Start_Date);
        sqlPrm[21] = new SqlParameter("@TY_End_date",Str_TY_End_Date);
        sqlPrm[22] = new SqlParameter("@CallType", "2");
        drResult = objDBAccess.RunSPReturnDR("icml_CompanyFormation", sqlPrm);

        // GetInt32 throws if that column is null or not an int. The reader is closed before the
        // value is returned.
        if (drResult.Read())
            result = drResult.GetInt32(0);
        drResult.Close();

        return result;
    }

    public DataTable Bind_Banks(int Company_Id)
    {
        DataTable objDataTable;
        SqlParameter[] sqlPrm = new SqlParameter[2];
        sqlPrm[0] = new SqlParameter("@Company_Id", Company_Id);
        sqlPrm[1] = new SqlParameter("@CallType", "2");
        objDataTable = objDBAccess.RunSPReturnDataTable("icml_Invoicing_CompanyFormation", sqlPrm);
        return objDataTable;
    }

    public DataSet viewCompanyInformation(string strViewid)
    {
        DataSet objDataSet;
        SqlParameter[] sqlPrm = new SqlParameter[2];
        sqlPrm[0] = new SqlParameter("@CallType", "5");
        sqlPrm[1] = new SqlParameter("@ViewId", strViewid);
        objDataSet = objDBAccess.RunSPReturnDataSet("icml_CompanyFormation", sqlPrm);
        return objDataSet;
    }

    //function added for checking if any trnsactions for fyears are entered
    public int count_Trancsaction_for_Fyear(string compId)
    {
        // Stays 0 when the reader returns no row.
        int result = 0;
        SqlDataReader dr;

        SqlParameter[] sqlPrm = new SqlParameter[2];
        sqlPrm[0] = new SqlParameter("@ViewId", compId);
        sqlPrm[1] = new SqlParameter("@CallType", "7");
        dr = objDBAccess.RunSPReturnDR("icml_CompanyFormation", sqlPrm);

        if (dr.Read())
            result = dr.GetInt32(0);
        dr.Close();
        // Reduces the count to a flag: 5 gives 1, while 0, a negative value or no row gives 0.
        if (result > 0)
            return 1;
        else
            return 0;
    }

    public int UpdateCompanyInformation(string strViewid, string strCompanyName, string strINCdate, string strINCnum, string strVATnum, string strTAXnum, string strAdd1, string strAdd2, string City, string Country_id, string PostCode, string Phone, string Fax, string Email, string Logo, string strChecked, string UserId , string Currency_id, string StrFY_Start_Date, string Str_FY_EndDate, string StrTY_Start_Date,string Str_TY_End_Date,int flag)
    {
        int result = 1;
        SqlDataReader drResult;

        // 24 slots hold the 22 arguments plus @CallType and @flag.
        SqlParameter[] sqlPrm = new SqlParameter[24];
        sqlPrm[0] = new SqlParameter("@ViewId", strViewid);
        sqlPrm[1] = new SqlParameter("@Name", strCompanyName);
        sqlPrm[2] = new SqlParameter("@inc_date", strINCdate);
        sqlPrm[3] = new SqlParameter("@inc_number", strINCnum);
        sqlPrm[4] = new SqlParameter("@VAT_number", strVATnum);
        sqlPrm[5] = new SqlParameter("@TAX_number", strTAXnum);
        sqlPrm[6] = new SqlParameter("@Address1", strAdd1);
        sqlPrm[7] = new SqlParameter("@Address2", strAdd2);
        sqlPrm[8] = new SqlParameter("@city", City);
        sqlPrm[9] = new SqlParameter("@country_id", Country_id);
        sqlPrm[10] = new SqlParameter("@postcode", PostCode);
        sqlPrm[11] = new SqlParameter("@phone", Phone);
        sqlPrm[12] = new SqlParameter("@fax", Fax);
        sqlPrm[13] = new SqlParameter("@Email", Email);
        sqlPrm[14] = new SqlParameter("@Logo", Logo);
        sqlPrm[15] = new SqlParameter("@is_display_bank_detail", strChecked);
        sqlPrm[16] = new SqlParameter("@UserId", UserId);
        sqlPrm[17] = new SqlParameter("@Currency_id", Currency_id);
        sqlPrm[18] = new SqlParameter("@FY_Start_date", StrFY_Start_Date);
        sqlPrm[19] = new SqlParameter("@FY_End_date", Str_FY_EndDate);
        sqlPrm[20] = new SqlParameter("@TY_Start_date", StrTY_Start_Date);
        sqlPrm[21] = new SqlParameter("@TY_End_date",Str_TY_End_Date);
        sqlPrm[22] = new SqlParameter("@CallType", "6");
        sqlPrm[23] = new SqlParameter("@flag", flag);
        drResult = objDBAccess.RunSPReturnDR("icml_CompanyFormation", sqlPrm);

        if (drResult.Read())
            result = drResult.GetInt32(0);        
        drResult.Close();

        return result;
    }

    #endregion

    #region Banks Added For Company
    /// <summary>
    /// This method is called to Insert/Update/Delete
    /// the Banks for company multiple banks for one company
    /// </summary>
    /// <param name="MASTER_ID"></param>
    /// <param name="FINANCIAL_ID"></param>
    /// <param name="BANK_ID"></param>
    /// <param name="RECEVING"></param>
    /// <param name="PAYING"></param>
    /// <param name="CALLTYPE"></param>
    /// <returns></returns>
    public int SaveBankDetails(string MASTER_ID, string FINANCIAL_ID, string BANK_ID, string RECEVING, string PAYING, string CALLTYPE)
    {
        // Stays 0 when the procedure returns no rows.
        int Success = 0;
        DataTable objDataTable;
        SqlParameter[] sqlPrm = new SqlParameter[6];

        sqlPrm[0] = new SqlParameter("@MASTER_ID", MASTER_ID);
        sqlPrm[1] = new SqlParameter("@FINANCIAL_INFO_ID", FINANCIAL_ID);
        sqlPrm[2] = new SqlParameter("@BANK_ID", BANK_ID);
        sqlPrm[3] = new SqlParameter("@RECEIVING", RECEVING);
        sqlPrm[4] = new SqlParameter("@PAYING", PAYING);
        sqlPrm[5] = new SqlParameter("@CallType", CALLTYPE);

        // Unlike the other methods, the call type comes from the caller, so one method serves
        // several operations on the same procedure.
        objDataTable = objDBAccess.RunSPReturnDataTable("[teltatix_spBankDetails]", sqlPrm);

        // SUCCESS is turned into text and parsed with Int16.Parse. A DBNull becomes empty text,
        // and that throws, as does non-numeric text or a value outside -32768 to 32767.
        if (objDataTable.Rows.Count > 0)
            Success = Int16.Parse(objDataTable.Rows[0]["SUCCESS"].ToString());

        return Success;

    }
    #endregion

    #region INVOICING COMPANY INFORMATION
    public int AddInvoicingCompanyInformation(int Company_Id, string strCompanyName, string strINCdate, string strINCnum, string strAdd1, string strAdd2, string City, string Country_id, string PostCode, string Phone, string Fax, string Email,string UserId,string strBanks,string Logo,string strVATnum,string strTAXnum,string Currency_Id, string strISEDIT,int INVCompany_ID, string revenewGID, string revenewLID, string revenewMapNo, string vatGID, string vatLID, string vatMapNo)
    {
        int result = 1;
        SqlDataReader drResult;

        // 27 slots hold the 26 arguments plus @CallType.
        SqlParameter[] sqlPrm = new SqlParameter[27];
        sqlPrm[0] = new SqlParameter("@Company_Id", Company_Id); 
        sqlPrm[1] = new SqlParameter("@Name", strCompanyName);
        sqlPrm[2] = new SqlParameter("@inc_date", strINCdate);
        sqlPrm[3] = new SqlParameter("@inc_number", strINCnum);
        sqlPrm[4] = new SqlParameter("@Address1", strAdd1);
        sqlPrm[5] = new SqlParameter("@Address2", strAdd2);
        sqlPrm[6] = new SqlParameter("@city", City);
        sqlPrm[7] = new SqlParameter("@country_id", Country_id);
        sqlPrm[8] = new SqlParameter("@postcode", PostCode);
        sqlPrm[9] = new SqlParameter("@phone", Phone);
        sqlPrm[10] = new SqlParameter("@fax", Fax);
        sqlPrm[11] = new SqlParameter("@Email", Email);
        sqlPrm[12] = new SqlParameter("@UserId", UserId);
        sqlPrm[13] = new SqlParameter("@BankId", strBanks);
        sqlPrm[14] = new SqlParameter("@Logo", Logo);
        sqlPrm[15] = new SqlParameter("@VAT_number", strVATnum);
        sqlPrm[16] = new SqlParameter("@TAX_number", strTAXnum);
        sqlPrm[17] = new SqlParameter("@Currency_id", Currency_Id);
        sqlPrm[18] = new SqlParameter("@ISEDIT", strISEDIT);
        sqlPrm[19] = new SqlParameter("@INVCompany_Id", INVCompany_ID);
        sqlPrm[20] = new SqlParameter("@CallType", "1");
        sqlPrm[21] = new SqlParameter("@REVENEWGID", revenewGID);
        sqlPrm[22] = new SqlParameter("@REVENEWLID", revenewLID);
        sqlPrm[23] = new SqlParameter("@REVENEWMAPNO", revenewMapNo);
        sqlPrm[24] = new SqlParameter("@VATGID", vatGID);
        sqlPrm[25] = new SqlParameter("@VATLID", vatLID);
        sqlPrm[26] = new SqlParameter("@VATMAPNO", vatMapNo);

        drResult = objDBAccess.RunSPReturnDR("icml_Invoicing_CompanyFormation", sqlPrm);

        if (drResult.Read())
            result = drResult.GetInt32(0);
        // The reader is closed before returning, as in the other save methods.
        drResult.Close();

        return result;
    }

    /// <summary>
    /// This function is used to update the status of record in
    /// the invoicing company table
    /// </summary>
    /// <param name="objGenericGridView"></param>
    /// <param name="ID"></param>
    public void UpdateCompanyStatus_INV(DataGrid objGenericGridView, string ID)
    {
        try
        {
            // Targets the invoicing procedure by @InvCompID with @CallType "4". Nothing is
            // returned.
            SqlParameter[] sqlPrm = new SqlParameter[2];
            sqlPrm[0] = new SqlParameter("@InvCompID", ID);
            sqlPrm[1] = new SqlParameter("@CallType", "4");
            objDBAccess.RunSP("icml_Invoicing_CompanyFormation", sqlPrm);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// This method is called to check whether the invoicing company contains transactions or not
    /// </summary>
    /// <param name="id">int</param>
    /// <returns></returns>
    public DataTable Select_Invoicing_Company(int id)
    {
        DataTable objDataTable;
        SqlParameter[] sqlPrm = new SqlParameter[2];
        // Sends @CallType "3" with a real id, while getInvoicingCompany sends the same call type
        // with the id left unset to list rows.
        sqlPrm[0] = new SqlParameter("@CallType", "3");
        sqlPrm[1] = new SqlParameter("@InvCompID", id);
        objDataTable = objDBAccess.RunSPReturnDataTable("[icml_Invoicing_CompanyFormation]", sqlPrm);
        return objDataTable;
    }

    /// <summary>
    /// Mirrors getCompany step for step against the invoicing procedure, with the same null rules
    /// for its string arguments. A change to filtering or paging in one usually needs the same
    /// change in the other.
    /// </summary>
    public void getInvoicingCompany(DataGrid objGenericGridView, string OrderBy, string searchCondition, HtmlTableRow objRow, Label objlblMessage, string strStatus, string strIncDate)
    {
        DataSet objDataSet;
        DataView objDataView;

        SqlParameter[] sqlPrm = new SqlParameter[3];
        sqlPrm[0] = new SqlParameter("@CallType", "3");
        // This SqlParameter constructor sets only the type, so the parameter carries no value.
        sqlPrm[1] = new SqlParameter("@InvCompID", SqlDbType.BigInt);
        sqlPrm[2] = new SqlParameter("@inc_date", strIncDate.Trim());

        objDataSet = objDBAccess.RunSPReturnDataSet("icml_Invoicing_CompanyFormation", sqlPrm);

        if (objDataSet.Tables.Count > 0)
        {
            if (objDataSet.Tables[0].Rows.Count > 0)
            {
                objGenericGridView.Visible = true;

                objDataView = objDataSet.Tables[0].DefaultView;

                //Filters & sorts

                if (OrderBy != "") { objDataView.Sort = OrderBy; }
                // Builds the same filter expressions as getCompany, and at most one inner
                // assignment runs in the else branch.
                if (searchCondition != "" && strStatus != "")
                { objDataView.RowFilter = "Name LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'", "''")) + "%' AND RDSTATUS = " + strStatus; }
                else
                {
                    if (searchCondition != "")
                    { objDataView.RowFilter = "Name LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'", "''")) + "%'"; }
                    if (!strStatus.Equals(""))
                    { objDataView.RowFilter = " RDSTATUS = " + strStatus; }
                }

                if (objDataView.Count > 0)
                {
                    // Returns the grid to page 0 when the filtered count no longer reaches the
                    // current page, as in getCompany.
                    if (objDataView.Count <= (objGenericGridView.CurrentPageIndex * objGenericGridView.PageSize))
                    {
                        objGenericGridView.CurrentPageIndex = 0; //Go to first page & sort incase the new condition satisfies less no of records than the current page index is pointing to.
                    }
                    objGenericGridView.DataSource = objDataView;
                    objGenericGridView.DataBind();
                    objRow.Visible = false;
                    objlblMessage.Text = objDataView.Count.ToString() + " Records found";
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
            objRow.Visible = true;
            objlblMessage.Text = "No record found";
        }
    }

    #endregion
}
}
