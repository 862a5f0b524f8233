/*
 * Fills ASP.NET list controls (mostly DropDownLists, plus two ListBoxes) with lookup rows from SQL
 * Server, and returns a few lookup results as a DataTable or DataSet. Most methods follow one
 * path: run inline SQL or a stored procedure through the shared DBAccess instance, name the value
 * and text columns, bind the rows, then insert a placeholder item at index 0. Text ids are quoted
 * with SqlText before being put into SQL, while int ids are appended as numbers. The
 * financial-year methods first map the caller's company id to an accounting company key with one
 * query, then use that key in a stored-procedure call. Apart from construction, no method depends
 * on another having been called first.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace BUSINESSLAYER
{
    /// <summary>
    /// Summary description for MasterPopulate
    /// </summary>
    public class MasterPopulate
    {
        /// <summary>
        /// Every query in the class runs through this one DBAccess instance, which the constructor
        /// creates.
        /// </summary>
        private DataAccess.DBAccess objDBAccess;
        private DataValidation objValidation;
        public MasterPopulate()
        {
            // Each MasterPopulate gets its own DBAccess, so separate instances share no
            // data-access object.
            objDBAccess = new DataAccess.DBAccess();
            objValidation = new DataValidation();
        }

        /// <summary>
        /// Turns text into a quoted SQL string literal by doubling each embedded single quote, so
        /// O'Brien becomes 'O''Brien'. A null value is treated as empty and gives ''. The callers
        /// below use it for string ids placed in WHERE clauses.
        /// </summary>
        private static string SqlText(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        #region PaymentLine

        /// <summary>
        /// Populate Country Drop-Down list
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_CountryList(DropDownList genericDropDown)
        {
            // Loads active countries that are not deleted, sorted by name, and then preselects the
            // country named in the DefaultCountry app setting.
            DataTable dtCountry = new DataTable();
            string strCountryName;
            // ConfigurationSettings.AppSettings.Get returns null if the key is missing.
            strCountryName = ConfigurationSettings.AppSettings.Get("DefaultCountry");
            dtCountry = objDBAccess.RunSQLReturnDataTable("SELECT COUNTRY_ID, ISNULL(NAME, '') AS CountryName FROM MST_COUNTRY WHERE ISDELETED = 0 AND STATUS = 1 ORDER BY CountryName ASC");
            genericDropDown.DataValueField = "COUNTRY_ID";
            genericDropDown.DataTextField = "CountryName";
            genericDropDown.DataSource = dtCountry;
            genericDropDown.DataBind();
            // DataBind replaces the control's items, so the placeholder is inserted after binding,
            // or it would be lost; the value "0" marks that nothing was chosen.
            genericDropDown.Items.Insert(0, new ListItem("-- Select Country --", "0"));
            // The setting is matched against item values, which are COUNTRY_ID values, so it must
            // hold an id rather than a country name. A null value clears the selection, while a
            // value that matches no item can make the control throw ArgumentOutOfRangeException.
            genericDropDown.SelectedValue = strCountryName;
            // DataBind has already copied the rows into ListItems, so disposing the table here
            // leaves the list unaffected.
            dtCountry.Dispose();
            dtCountry = null;
        }

        /// <summary>
        /// Populate expenseType Dropdownlist
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_ExpenseType(DropDownList genericDropDown)
        {
            DataTable dtExpense = new DataTable();
            // Only STATUS is filtered here, with no deleted flag, and a NULL NAME is shown as an
            // empty entry instead of being dropped.
            dtExpense = objDBAccess.RunSQLReturnDataTable("SELECT EXPENSE_TYPES_ID, ISNULL(NAME, '') AS Expense FROM MST_EXPENSE_TYPES WHERE STATUS = 1 ORDER BY Expense ASC");
            genericDropDown.DataValueField = "EXPENSE_TYPES_ID";
            genericDropDown.DataTextField = "Expense";
            genericDropDown.DataSource = dtExpense;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Expense Type --", "0"));
            dtExpense.Dispose();
            dtExpense = null;
        }
        /// <summary>
        /// Populate Payment Type
        /// </summary>
        /// <param name="genericDropDown"></param>

        public void Populate_PaymentType(DropDownList genericDropDown)
        {
            DataTable dtPaymentType = new DataTable();
            // STATUS and ISDELETED are compared to the quoted literals '1' and '0', so SQL Server
            // converts them to the column types; the result rows match those of 1 and 0 for
            // numeric columns.
            dtPaymentType = objDBAccess.RunSQLReturnDataTable("SELECT PAYMENT_TYPES_ID, SHORT_NAME FROM MST_PAYMENT_TYPES " +
                                                                           "WHERE STATUS = '1' AND ISDELETED = '0' ORDER BY SHORT_NAME ASC");
            genericDropDown.DataValueField = "PAYMENT_TYPES_ID";
            genericDropDown.DataTextField = "SHORT_NAME";
            genericDropDown.DataSource = dtPaymentType;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Payment Type --", "0"));
        }

        /// <summary>
        /// Populate Category
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_Category(DropDownList genericDropDown)
        {
            DataTable dtCategory = new DataTable();
            // Categories have no status filter, so every row in MST_CATEGORY is listed.
            dtCategory = objDBAccess.RunSQLReturnDataTable("SELECT Category_Id_Pk, CATEGORY FROM MST_CATEGORY ORDER BY CATEGORY");
            genericDropDown.DataValueField = "Category_Id_Pk";
            genericDropDown.DataTextField = "CATEGORY";
            genericDropDown.DataSource = dtCategory;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Category --", "0"));
        }

        /// <summary>
        /// Populate Bank
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_Bank_Id(DropDownList genericDropDown, int master_Id)
        {
            DataTable dtBank = new DataTable();
            // Shows each active bank of the given master as name, dash, account number, e.g. name
            // 'Bank', account '123' gives 'Bank-123'. Under SQL Server's default null handling, a
            // NULL name or account makes the whole text NULL.
            dtBank = objDBAccess.RunSQLReturnDataTable("SELECT  BANK_ID, BANK_NAME + '-' + ACC_NUMBER AS BANK_VAL \t"
                                                               + "from MST_BANK WHERE MASTER_ID =" + master_Id + " AND ISACTIVE = 1 ORDER BY BANK_VAL ASC");
            genericDropDown.DataValueField = "BANK_ID";
            genericDropDown.DataTextField = "BANK_VAL";
            genericDropDown.DataSource = dtBank;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Bank --", "0"));
        }

        /// <summary>
        /// Unlike the DropDownList overload, this one has no ISACTIVE filter, adds no placeholder,
        /// and returns the table so the caller can bind it itself.
        /// </summary>
        public DataTable Populate_Bank_Id(  int master_Id)
        {
            DataTable dtBank = new DataTable();
            string strSql;
            strSql = "SELECT  BANK_ID,";
            // An empty or NULL bank name falls back to the bare account number, so name '' with
            // account '123' gives '123', while name 'Bank' gives 'Bank-123'.
            strSql = strSql + " case when isnull(BANK_NAME,'') = '' then ACC_NUMBER ";
            strSql = strSql + " else BANK_NAME + '-' + ACC_NUMBER end AS BANK_VAL ";
            strSql = strSql + "\tfrom MST_BANK WHERE MASTER_ID =" + master_Id + "  ORDER BY BANK_VAL ASC";
            dtBank = objDBAccess.RunSQLReturnDataTable(strSql);
            return dtBank;
        }
        /// <summary>
        /// Populate Contractor
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_Contractor(DropDownList genericDropDown)
        {
            DataTable dtContractor = new DataTable();
            // The text joins the contractor name and its registration number with a space, e.g.
            // 'Agency' and 'R1' give 'Agency R1'; a NULL registration leaves 'Agency ' with a
            // trailing space.
            dtContractor = objDBAccess.RunSQLReturnDataTable("select contractor_Id , (name + ' '+  isnull (REGISTRATION_NUMBER,'')) AS name from contractor WHERE STATUS=1 order by name ASC");
            genericDropDown.DataValueField = "contractor_Id";
            genericDropDown.DataTextField = "name";
            genericDropDown.DataSource = dtContractor;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Agency Name --", "0"));
        }


        /// <summary>
        /// Populate Contractor
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_Template_Contractor(DropDownList genericDropDown)
        {
            DataTable dtContractor = new DataTable();
            // Lists only active contractors that have no row yet in CONTRACTOR_IMPORT_TEMPLATE, so
            // a contractor disappears from this list once a template is saved for it.
            dtContractor = objDBAccess.RunSQLReturnDataTable("SELECT CONTRACTOR_ID ,NAME FROM CONTRACTOR WHERE CONTRACTOR_ID NOT IN (SELECT  CONTRACTOR_ID FROM CONTRACTOR_IMPORT_TEMPLATE) and status = 1 ORDER BY NAME ASC");
            // The field names differ in case from the selected columns (CONTRACTOR_ID, NAME); data
            // binding finds the columns anyway because its property lookup ignores case.
            genericDropDown.DataValueField = "contractor_Id";
            genericDropDown.DataTextField = "name";
            genericDropDown.DataSource = dtContractor;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Contractor Name --", "0"));
        }

        /// <summary>
        /// Populate Contract Rule 
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void populate_Contract_Rule(DropDownList genericDropDown)
        {
            DataTable dtContractRule = new DataTable();
            // Active contract rules, sorted by name, with the value set to contract_Rules_id.
            dtContractRule = objDBAccess.RunSQLReturnDataTable("SELECT contract_Rules_id , name  FROM mst_contract_rules WHERE STATUS=1 ORDER BY name ASC");
            genericDropDown.DataValueField = "contract_Rules_id";
            genericDropDown.DataTextField = "name";
            genericDropDown.DataSource = dtContractRule;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Contract Rule --", "0"));
        }
        /// <summary>
        /// Populate Contract Rule  Unit
        /// </summary>
        /// <param name="genericdropdown"></param>
        public void Populate_Contract_Rule_Unit(DropDownList genericdropdown)
        {
            DataTable dtUnit = new DataTable();
            dtUnit = objDBAccess.RunSQLReturnDataTable("SELECT contract_rule_unit_id,name FROM mst_contract_rule_unit WHERE STATUS=1 ORDER BY NAME ASC");
            genericdropdown.DataValueField = "contract_rule_unit_id";
            genericdropdown.DataTextField = "name";
            genericdropdown.DataSource = dtUnit;
            genericdropdown.DataBind();
            // This placeholder's value is "00", not "0" as in the other lists, so a check for
            // "nothing selected" on this control must compare against "00".
            genericdropdown.Items.Insert(0, new ListItem("-- Select Contract Rule Unit --", "00"));
        }
        /// <summary>
        /// Populate Deducation Name
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_DeductionName(DropDownList genericDropDown)
        {
            DataSet dsDeduction = new DataSet();
            // The stored procedure's result comes back as a DataSet; with no DataMember set, the
            // control binds the first table, which must have DEDUCTIONS_ID and NAME columns.
            dsDeduction = objDBAccess.RunSPReturnDataSet("icml_spDeductions_Subcontractor", new SqlParameter("@CallType", "1"));
            genericDropDown.DataValueField = "DEDUCTIONS_ID";
            genericDropDown.DataTextField = "NAME";
            genericDropDown.DataSource = dsDeduction;
            genericDropDown.DataBind();
            // The placeholder here uses "-1", leaving "0" free to be a real deduction id or
            // another meaning in the caller.
            genericDropDown.Items.Insert(0, new ListItem("-- Select Deduction --", "-1"));

        }
        /// <summary>
        /// Populate Occupation
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_Occupation(DropDownList genericDropDown)
        {
            DataTable dtOccupation = new DataTable();
            // Occupations come from a stored procedure called with CallType 1; its result must
            // supply OCCUPATION_ID and NAME columns.
            dtOccupation = objDBAccess.RunSPReturnDataTable("teltatix_spOccupation", new SqlParameter("@CallType", "1"));
            genericDropDown.DataValueField = "OCCUPATION_ID";
            genericDropDown.DataTextField = "NAME";
            genericDropDown.DataSource = dtOccupation;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Occupation --", "0"));
            dtOccupation.Dispose();
            dtOccupation = null;
        }
        /// <summary>
        /// Populate Nationality
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_Nationality(DropDownList genericDropDown)
        {
            DataTable dtCountry = new DataTable();
            string strCountryName;
            // Uses the same country table and DefaultCountry setting as Populate_CountryList, but
            // shows the NATIONALITY text, so the same country id is preselected.
            strCountryName = ConfigurationSettings.AppSettings.Get("DefaultCountry");
            dtCountry = objDBAccess.RunSQLReturnDataTable("SELECT COUNTRY_ID, ISNULL(NATIONALITY, '') AS NATIONALITY FROM MST_COUNTRY WHERE ISDELETED = 0 AND STATUS=1 ORDER BY NATIONALITY ASC");
            genericDropDown.DataValueField = "COUNTRY_ID";
            genericDropDown.DataTextField = "NATIONALITY";
            genericDropDown.DataSource = dtCountry;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Nationality --", "0"));
            // Same selection rule as in the country list: the setting must equal a COUNTRY_ID
            // value, a null clears the selection, and a value matching no item can throw.
            genericDropDown.SelectedValue = strCountryName;
            dtCountry.Dispose();
            dtCountry = null;
        }

        /// <summary>
        /// Populate SubContractor Payment Line
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_SubContractor_PaymentLine(DropDownList genericDropDown)
        {
            DataTable dtSubContractor = new DataTable();
            // Calls the payment-line procedure in mode 7 with every other filter passed as an
            // empty string or "0". The two BigInt parameters get a type but no value. The rows
            // must provide SUB_CONTRACTOR_ID and Name.
            dtSubContractor = objDBAccess.RunSPReturnDataTable("teltatix_spPaymentLine", new SqlParameter("@CallType", 7),  new SqlParameter("@Contractor_SubContractor_Id",SqlDbType.BigInt),   new SqlParameter("@INVOICE_AUTHORIZATION_DETAIL_ID", SqlDbType.BigInt),  new SqlParameter("@SESSION_ID", ""), new SqlParameter("@PaymentType", ""),  new SqlParameter("@strPaging", ""),  new SqlParameter("@CompanyId", "0"), new SqlParameter("@InvoiceNo", ""), new SqlParameter("@IsEnabled", "0"));
            genericDropDown.DataValueField = "SUB_CONTRACTOR_ID";
            genericDropDown.DataTextField = "Name";
            genericDropDown.DataSource = dtSubContractor;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Sub Contractor --", "0"));
             dtSubContractor.Dispose();
            dtSubContractor = null;
        }

        /// <summary>
        /// Populate SubContractor 
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_SubContractor(DropDownList genericDropDown)
        {
            DataTable dtSubContractor = new DataTable();
            // The name is built as "Last, First Middle Registration", with a trimmed last name and
            // its comma skipped when empty. For example, last ' L ', first 'F', middle NULL and
            // registration 'R1' give 'L, F  R1', with two spaces for the empty middle name. A NULL
            // REGISTRATION_NUMBER makes the whole name NULL under default settings.
            dtSubContractor = objDBAccess.RunSQLReturnDataTable("select SUB_CONTRACTOR_ID,(CASE(LTRIM(RTRIM(ISNULL(LAST_NAME,'')))) WHEN '' THEN '' ELSE LTRIM(RTRIM(ISNULL(LAST_NAME,''))) + ', ' END + LTRIM(RTRIM(ISNULL(FIRST_NAME,'')))+' '+ LTRIM(RTRIM(ISNULL(MIDDLE_NAME,'')))+' '+ REGISTRATION_NUMBER)AS Name from sub_contractor where  IS_DELETED = 0  ORDER BY Name ASC");
            genericDropDown.DataValueField = "SUB_CONTRACTOR_ID";
            genericDropDown.DataTextField = "Name";
            genericDropDown.DataSource = dtSubContractor;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Contractor --", "0"));
            dtSubContractor.Dispose();
            dtSubContractor = null;
        }
        /// <summary>
        /// Populate Supplier 
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_Supplier(DropDownList genericDropDown)
        {
            DataTable dtSupplier = new DataTable();
            // The Name <> '' test also drops rows whose Name is NULL, since a comparison with NULL
            // is not true.
            dtSupplier = objDBAccess.RunSQLReturnDataTable("SELECT SUPPLIERS_ID,Name FROM MST_SUPPLIERS where Name <> '' AND  STATUS=1 order by NAME ASC");
            genericDropDown.DataValueField = "SUPPLIERS_ID";
            genericDropDown.DataTextField = "Name";
            genericDropDown.DataSource = dtSupplier;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Supplier --", "0"));
            dtSupplier.Dispose();
            dtSupplier = null;
        }
        public void Populate_Supplier(DropDownList genericDropDown,int compId)
        {
            DataTable dtSupplier = new DataTable();
            // Runs the same supplier query as the one-argument overload; the company id does not
            // appear in it.
            dtSupplier = objDBAccess.RunSQLReturnDataTable("SELECT SUPPLIERS_ID,Name FROM MST_SUPPLIERS where Name <> '' and STATUS=1   ORDER BY NAME ASC ");
            genericDropDown.DataValueField = "SUPPLIERS_ID";
            genericDropDown.DataTextField = "Name";
            genericDropDown.DataSource = dtSupplier;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Supplier --", "0"));
            dtSupplier.Dispose();
            dtSupplier = null;
        }
        /// <summary>
        /// Populate Company 
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_Company(DropDownList genericDropDown)
        {
            DataTable dtcompany = new DataTable();
            // Active, non-deleted companies sorted by name; the value is COMPANY_ID.
            dtcompany = objDBAccess.RunSQLReturnDataTable("SELECT COMPANY_ID, NAME FROM MST_COMPANY WHERE STATUS = 1 AND ISDELETED = 0 ORDER BY NAME");
            genericDropDown.DataValueField = "COMPANY_ID";
            genericDropDown.DataTextField = "NAME";
            genericDropDown.DataSource = dtcompany;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Company --", "0"));
            dtcompany.Dispose();
            dtcompany = null;
        }
        public void Populate_InvoiceExpenseType(DropDownList genericDropDown)
        {
            DataTable dtExpenseType = new DataTable();
            // Same rows as Populate_ExpenseType, but the text column is aliased Expense_Name, so
            // the two are not interchangeable where a caller reads the column by name.
            dtExpenseType = objDBAccess.RunSQLReturnDataTable("SELECT EXPENSE_TYPES_ID, ISNULL(NAME, '') AS Expense_Name FROM MST_EXPENSE_TYPES WHERE STATUS = 1 ORDER BY Expense_Name ASC ");
            genericDropDown.DataValueField = "EXPENSE_TYPES_ID";
            genericDropDown.DataTextField = "Expense_Name";
            genericDropDown.DataSource = dtExpenseType;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Expense Type --", "0"));
            dtExpenseType.Dispose();
            dtExpenseType = null;
        }
        /// <summary>
        /// Populate Column Name
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void PopulateRunTimeColumns(DropDownList genericDropDown)
        {

            DataTable dtColumnName = new DataTable();
            // Lists every import column definition with no filter; the text is the column name and
            // the value is its key.
            dtColumnName = objDBAccess.RunSQLReturnDataTable("SELECT COLUMN_NAME,COLUMN_ID_PK FROM MST_IMPORT_COLUMNS ORDER BY COLUMN_NAME ASC");
            genericDropDown.DataTextField = "COLUMN_NAME";
            genericDropDown.DataValueField = "COLUMN_ID_PK";
            genericDropDown.DataSource = dtColumnName;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Column Name --", "0"));
        }
        /// <summary>
        /// Populate Subject
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_Subject(DropDownList genericDropDown)
        {
            DataTable dtSubject = new DataTable();
            // Rows with NULL in NOTES_SUBJECT_STATUS or NOTES_SUBJECT_ISDELETED are excluded,
            // because the <> comparisons are not true for NULL.
            dtSubject = objDBAccess.RunSQLReturnDataTable("SELECT NOTES_SUBJECT_ID, ISNULL(NOTES_SUBJECT_NAME,'') NOTES_SUBJECT_NAME FROM MST_NOTES_SUBJECT " +
                                                                       "WHERE NOTES_SUBJECT_STATUS <> 0 AND NOTES_SUBJECT_ISDELETED <> 1 " +
                                                                       "ORDER BY NOTES_SUBJECT_NAME ASC");
            genericDropDown.DataTextField = "NOTES_SUBJECT_NAME";
            genericDropDown.DataValueField = "NOTES_SUBJECT_ID";
            genericDropDown.DataSource = dtSubject;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Subject --", "0"));

        }
        public void Populate_Bank(DropDownList genericDropDown, int master_Id)
        {
            DataTable dtBank = new DataTable();
            // Only the bank name is shown, so two active accounts at the same bank give identical
            // texts that differ only in their BANK_ID value.
            dtBank = objDBAccess.RunSQLReturnDataTable("SELECT  BANK_ID, BANK_NAME from MST_BANK WHERE MASTER_ID =" + master_Id + " AND ISACTIVE = 1 ORDER BY BANK_NAME ASC ");
            genericDropDown.DataValueField = "BANK_ID";
            genericDropDown.DataTextField = "BANK_NAME";
            genericDropDown.DataSource = dtBank;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Bank --", "0"));
        }


        #endregion PaymentLine

        public void Populate_Company_SubContractor(DropDownList genericDropDown)
        {
            DataTable dtSubContractor = new DataTable();
            // Each value packs four parts into one string as
            // subId^code#contractorId~contractorName. For example, sub-contractor 5 with code 'AB'
            // under contractor 9 named 'Agency' gives '5^AB#9~Agency'. With no template row it
            // becomes '5^#0~N/A'. Callers must split on '^', '#' and '~' in that order.
            dtSubContractor = objDBAccess.RunSQLReturnDataTable("SELECT CONVERT(VARCHAR,SUB_CONTRACTOR.SUB_CONTRACTOR_ID) + '^' + LTRIM(RTRIM(ISNULL(SUB_CONTRACTOR_AGENCY_TEMPLATE.SUB_CONTRACTOR_CODE,''))) +  '#'"+
                                                                      " + CONVERT(VARCHAR,ISNULL(CONTRACTOR.CONTRACTOR_ID,'0')) "+
                                                                      "+ '~' + LTRIM(RTRIM(ISNULL(CONTRACTOR.NAME,'N/A'))) AS SUB_CONTRACTOR_ID, "+
                                                                      "(CASE(LTRIM(RTRIM(ISNULL(LAST_NAME,'')))) WHEN '' THEN ''  ELSE LTRIM(RTRIM(ISNULL(LAST_NAME,''))) + ', ' END + LTRIM(RTRIM(ISNULL(FIRST_NAME,'')))+' '+ LTRIM(RTRIM(ISNULL(MIDDLE_NAME,''))))AS NAME " +
                                                                      "FROM SUB_CONTRACTOR " +
                                                                      "LEFT JOIN SUB_CONTRACTOR_AGENCY_TEMPLATE ON SUB_CONTRACTOR_AGENCY_TEMPLATE.SUB_CONTRACTOR_ID = SUB_CONTRACTOR.SUB_CONTRACTOR_ID  " +
                                                                      "LEFT JOIN CONTRACTOR ON CONTRACTOR.CONTRACTOR_ID = SUB_CONTRACTOR_AGENCY_TEMPLATE.CONTRACTOR_ID  " +
                                                                      "WHERE IS_DELETED = 0  ORDER BY NAME ASC");
            genericDropDown.DataValueField = "SUB_CONTRACTOR_ID";
            genericDropDown.DataTextField = "NAME";
            genericDropDown.DataSource = dtSubContractor;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Sub-contractor --", "0"));
        }

        public void Populate_Users(DropDownList genericDropDown)
        {
            DataTable dtUsers = new DataTable();
            // Builds "Last Middle First" from trimmed parts; the outer LTRIM drops the leading
            // spaces left by empty parts, so last '', middle '' and first 'F' give 'F'. Only
            // CATEGORY_FK 1 users with STATUS 1 are listed.
            dtUsers = objDBAccess.RunSQLReturnDataTable("SELECT USER_INFO_ID,  LTRIM(LTRIM(RTRIM(ISNULL(USER_INFO.USER_INFO_LAST_NAME,''))) + ' ' +   LTRIM(RTRIM(ISNULL(USER_INFO.USER_INFO_MIDDLE_NAME,''))) + ' ' +  LTRIM(RTRIM(ISNULL(USER_INFO.USER_INFO_FIRST_NAME,'')))) AS NAME FROM USER_INFO WHERE USER_INFO.CATEGORY_FK = 1 AND STATUS=1 ORDER BY NAME");
            genericDropDown.DataValueField = "USER_INFO_ID";
            genericDropDown.DataTextField = "NAME";
            genericDropDown.DataSource = dtUsers;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select User --", "0"));
        }

        public void Populate_IR35_SubContractor(DropDownList genericDropDown)
        {
            DataTable dtSubContractor = new DataTable();
            // The list comes from a stored procedure called with @CALLTYPE 1; its rows must have
            // SUB_CONTRACTOR_ID and SUB_CONTRACTOR_NAME.
            dtSubContractor = objDBAccess.RunSPReturnDataTable("icml_getHighlyPaidContSubContList",
                                                        new SqlParameter("@CALLTYPE", "1"));
            genericDropDown.DataValueField = "SUB_CONTRACTOR_ID";
            genericDropDown.DataTextField = "SUB_CONTRACTOR_NAME";
            genericDropDown.DataSource = dtSubContractor;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Contractor --", "0"));
        }

        public void Populate_VatRate(DropDownList genericDropDown)
        {
            DataTable dtVatRate = new DataTable();
            // The query has no ORDER BY, so the rates appear in whatever order SQL Server returns
            // them.
            dtVatRate = objDBAccess.RunSQLReturnDataTable("SELECT VAT_RATE_ID,VAT_AMOUNT FROM MST_VAT_RATE WHERE STATUS = 1");
            genericDropDown.DataValueField = "VAT_RATE_ID";
            genericDropDown.DataTextField = "VAT_AMOUNT";
            genericDropDown.DataSource = dtVatRate;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Vat Rate --", "0"));
        }
        /// <summary>
        /// Populate Company ListBox
        /// </summary>
        /// <param name="genericlistBox"></param>
        public void Populate_PaymentCompanyList(ListBox genericlistBox)
        {
            DataTable dtCompany = new DataTable();
            // Fills a ListBox instead of a DropDownList, with the same company filter as
            // Populate_Company but the name aliased as CompanyName and NULL names shown as empty.
            dtCompany = objDBAccess.RunSQLReturnDataTable("SELECT COMPANY_ID, ISNULL(NAME, '') AS CompanyName FROM MST_COMPANY WHERE ISDELETED = 0 AND STATUS = 1 ORDER BY CompanyName ASC");
            genericlistBox.DataValueField = "COMPANY_ID";
            genericlistBox.DataTextField = "CompanyName";
            genericlistBox.DataMember = "CompanyName";
            genericlistBox.DataSource = dtCompany;
            genericlistBox.DataBind();
            genericlistBox.Items.Insert(0, new ListItem("-- Select Company --", "0"));
            dtCompany.Dispose();
            dtCompany = null;

        }
        /// <summary>
        /// Populate Currtency DropDownlist
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_CurtrencyList(DropDownList genericDropDown)
        {
            DataTable dtCurrency = new DataTable();
            // Currencies have no status or deleted filter, so every row in MST_CURRENCY is listed.
            dtCurrency = objDBAccess.RunSQLReturnDataTable("SELECT CURRENCY_ID,ISNULL(NAME,'') NAME FROM MST_CURRENCY ORDER BY NAME ASC");
            genericDropDown.DataValueField = "CURRENCY_ID";
            genericDropDown.DataTextField = "NAME";
            genericDropDown.DataSource = dtCurrency;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Currency --", "0"));
            dtCurrency.Dispose();
            dtCurrency = null;

        }

        /// <summary>
        /// Populate COA Group
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_COA_Group(DropDownList genericDropDown)
        {
            DataTable dtCOA = new DataTable();
            // Only chart-of-accounts rows flagged as groups are listed, which lets the user pick a
            // parent group.
            dtCOA = objDBAccess.RunSQLReturnDataTable("SELECT COA_ID_PK,ISNULL(COA_NAME,'') NAME FROM AC_COA WHERE COA_IS_GROUP = 1 ORDER BY NAME ASC");
            genericDropDown.DataValueField = "COA_ID_PK";
            genericDropDown.DataTextField = "NAME";
            genericDropDown.DataSource = dtCOA;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Group --", "0"));
            dtCOA.Dispose();
            dtCOA = null;
        }

        /// <summary>
        /// Populate Activity
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_Activity_List(DropDownList genericDropDown)
        {
            DataTable dtActivity = new DataTable();
            // Lists every action right flagged as an account activity, whether or not it is
            // already used in ac_master.
            dtActivity = objDBAccess.RunSQLReturnDataTable("SELECT  USER_ACTION_ID,ISNULL(ACTIVITY_DESC,'') DESCRIPTION FROM USER_ACTION_RIGHTS WHERE IS_ACCOUNT_ACTIVITY = 1  ORDER BY DESCRIPTION ASC");
            genericDropDown.DataValueField = "USER_ACTION_ID";
            genericDropDown.DataTextField = "DESCRIPTION";
            genericDropDown.DataSource = dtActivity;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Activity --", "0"));
            dtActivity.Dispose();
            dtActivity = null;

        }

        /// <summary>
        /// Populate Add Activity
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_Add_Activity_List(DropDownList genericDropDown)
        {
            DataTable dtActivity = new DataTable();
            // Leaves out activities whose id already appears in ac_master.am_activity_id_fk, so
            // each activity can be added once. Populate_Activity_List shows the full set.
            dtActivity = objDBAccess.RunSQLReturnDataTable("SELECT  USER_ACTION_ID,ISNULL(ACTIVITY_DESC,'') DESCRIPTION FROM USER_ACTION_RIGHTS WHERE IS_ACCOUNT_ACTIVITY = 1 and USER_ACTION_ID not in(select am_activity_id_fk from ac_master) ORDER BY DESCRIPTION ASC");
            genericDropDown.DataValueField = "USER_ACTION_ID";
            genericDropDown.DataTextField = "DESCRIPTION";
            genericDropDown.DataSource = dtActivity;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Activity --", "0"));
            dtActivity.Dispose();
            dtActivity = null;

        }
        /// <summary>
        /// Populate Contractor for SubContractor
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_Contractor_forSubContractor(DropDownList genericDropDown,string strSubcontId)
        {
            DataTable dtContractor = new DataTable();
            // The value is contractorId~code^, e.g. contractor 9 with code 'AB' gives '9~AB^'.
            // This order differs from Populate_Company_SubContractor. A NULL SUB_CONTRACTOR_CODE
            // makes the whole value NULL, and the LEFT JOIN can leave NAME NULL when the
            // contractor row is missing.
            dtContractor = objDBAccess.RunSQLReturnDataTable("SELECT CONVERT(VARCHAR,CON.CONTRACTOR_ID) + '~' + SCAT.SUB_CONTRACTOR_CODE + '^' AS CONTRACTOR_ID,CON.NAME AS NAME FROM SUB_CONTRACTOR_AGENCY_TEMPLATE SCAT LEFT JOIN CONTRACTOR CON on CON.CONTRACTOR_ID = SCAT.CONTRACTOR_ID WHERE SUB_CONTRACTOR_ID =" + SqlText(strSubcontId) + " ORDER BY NAME ASC ");
            genericDropDown.DataValueField = "CONTRACTOR_ID";
            genericDropDown.DataTextField = "NAME";
            genericDropDown.DataSource = dtContractor;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Contractor --", "0"));
        }

        /// <summary>
        /// Populate StarterPack DropDownlist
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_StarterPack(DropDownList genericDropDown)
        {
            DataTable dtStarterpack = new DataTable();
            // Active starter packs in the order SQL Server returns them; the placeholder text
            // reads "Select Mode".
            dtStarterpack = objDBAccess.RunSQLReturnDataTable("SELECT STARTER_PACK_ID, DESCRIPTION FROM MST_STARTERPACK WHERE STATUS = 1");
            genericDropDown.DataValueField = "STARTER_PACK_ID";
            genericDropDown.DataTextField = "DESCRIPTION";
            genericDropDown.DataSource = dtStarterpack;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Mode --", "0"));

        }
        /// <summary>
        /// Populate Deduction ListBox
        /// </summary>
        /// <param name="genericListBox"></param>
        public void Populate_Deduction(ListBox genericListBox)
        {
            DataTable dtDeduction = new DataTable();
            // Every deduction is bound into the ListBox with no filter and no placeholder, so
            // every item is a real deduction.
            dtDeduction = objDBAccess.RunSQLReturnDataTable("SELECT DEDUCTIONS_ID,[NAME] FROM MST_DEDUCTIONS");
            genericListBox.DataValueField = "DEDUCTIONS_ID";
            genericListBox.DataTextField = "NAME";
            genericListBox.DataSource = dtDeduction;
            genericListBox.DataBind();
        }

        //Populate payment type while creating and editing payment line while choosing sub-contractor
        public void Populate_PaymentType_For_CreatePaymetLine(DropDownList genericDropDown, int ischequepayment, string strBankId)
        {
            DataTable dtPaymentType = new DataTable();
            // The payment types offered depend on whether the payment is by cheque and on the
            // chosen bank id, both passed straight to the stored procedure.
            dtPaymentType = objDBAccess.RunSPReturnDataTable("icml_spPaymentType_For_SubContractor",
                                                    new SqlParameter("@Is_ChequePayment", ischequepayment),
                                                    new SqlParameter("@BankId", strBankId));
            genericDropDown.DataValueField = "PAYMENT_TYPES_ID";
            genericDropDown.DataTextField = "SHORT_NAME";
            // No placeholder is added, and an empty result skips binding, so the control then
            // keeps whatever items it held before this call.
            if (dtPaymentType.Rows.Count > 0)
            {
                genericDropDown.DataSource = dtPaymentType;
                genericDropDown.DataBind();
            }
        }

        public void Populate_VatRate_Invoice(DropDownList genericDropDown)
        {
            DataTable dtVatRate = new DataTable();
            dtVatRate = objDBAccess.RunSQLReturnDataTable("SELECT VAT_RATE_ID,VAT_AMOUNT FROM MST_VAT_RATE WHERE STATUS = 1");
            // Value and text are both VAT_AMOUNT, so the selected value is the rate itself and not
            // VAT_RATE_ID. Two rows with the same amount give the same value.
            genericDropDown.DataValueField = "VAT_AMOUNT";
            genericDropDown.DataTextField = "VAT_AMOUNT";
            genericDropDown.DataSource = dtVatRate;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Vat Rate --", "0"));
        }

        /// <summary>
        /// Populate Company Account
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_Payee_Account(DropDownList genericDropDown, string COMPANY_ID)
        {
            DataTable dtCompAccount = new DataTable();
            // Lists the company's active paying accounts; an empty or NULL bank name shows only
            // the account number, otherwise 'name - number', e.g. 'Bank - 123'. The text company
            // id is quoted by SqlText.
            dtCompAccount = objDBAccess.RunSQLReturnDataTable("SELECT  BANK_ID,CASE WHEN ISNULL(BANK_NAME,'') ='' THEN ISNULL(ACC_NUMBER,'')" +
                                                                "ELSE (ISNULL(BANK_NAME,'') + ' - ' + (ISNULL(ACC_NUMBER,''))) END AS ACCOUNT_NAME " +
                                                                "FROM MST_INTERNAL_BANK WHERE COMPANY_ID = " + SqlText(COMPANY_ID) + " AND ISACTIVE = 1 AND PAYING = 1 ORDER BY BANK_NAME ASC ");
            genericDropDown.DataValueField = "BANK_ID";
            genericDropDown.DataTextField = "ACCOUNT_NAME";
            genericDropDown.DataSource = dtCompAccount;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Account --", "0"));
        }

        /// <summary>
        /// Populatet User
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_User(DropDownList genericDropDown)
        {
            DataTable dtUser = new DataTable();
            // The name joins the non-empty last and first names, each followed by a comma, and
            // then the middle name, so last 'L', first 'F' and middle NULL give 'L,F,'. Categories
            // 1 and 4 are included, and rows are sorted by last name rather than by the built
            // text.
            dtUser = objDBAccess.RunSQLReturnDataTable("SELECT USER_INFO_ID, ((CASE WHEN ISNULL(UI.USER_INFO_LAST_NAME,'') <> '' THEN ISNULL(UI.USER_INFO_LAST_NAME,'') + ',' ELSE '' END ) + (CASE WHEN ISNULL(UI.USER_INFO_FIRST_NAME,'') <> '' THEN ISNULL(UI.USER_INFO_FIRST_NAME,'') +',' ELSE '' END ) +  isnull(UI.USER_INFO_MIDDLE_NAME,'') ) " +
                                                                 "AS [NAME]  FROM USER_INFO UI WHERE (UI.CATEGORY_FK = 1 OR UI.CATEGORY_FK = 4) and UI.STATUS =1 ORDER BY UI.USER_INFO_LAST_NAME ASC ");
            genericDropDown.DataValueField = "USER_INFO_ID";
            genericDropDown.DataTextField = "NAME";
            genericDropDown.DataSource = dtUser;
            genericDropDown.DataBind();
            // Two fixed items lead the list: "-1" means no choice was made and "0" stands for all
            // users, so callers must tell these apart from real USER_INFO_ID values.
            genericDropDown.Items.Insert(0, new ListItem("-- Select User --", "-1"));
            genericDropDown.Items.Insert(1, new ListItem("-- All --", "0"));
        }

        /// <summary>
        /// Populate Financial Year based on company id
        /// </summary>
        /// <param name="cmpId"></param>
        /// <param name="genericDropdown"></param>
        public void populate_FinanacialYear(string cmpId, DropDownList genericDropdown)
        {
            // The reader is declared outside the try so that the finally block can close it if a
            // step fails while it is still open.
            SqlDataReader Dr = null;
            // "-1" is passed to the procedure when no AC_COMPANY row matches the given company id.
            string strCmpId = "-1";
            try
            {
                // Maps the caller's company id (ICM_CMP_ID) to the accounting key CMP_ID_PK; only
                // the first row is read.
                Dr = objDBAccess.RunSQLReturnDR("SELECT CMP_ID_PK FROM AC_COMPANY WHERE ICM_CMP_ID = " + SqlText(cmpId));
                if (Dr.Read())
                {
                    // GetSqlValue returns the SQL type value, which Convert.ToString turns into
                    // text for the next parameter.
                    strCmpId = Convert.ToString(Dr.GetSqlValue(0));
                }
                // The first reader is closed before the second command runs, since the connection
                // handling inside DBAccess is not visible here and a second open reader may not be
                // allowed on the same connection.
                Dr.Close();
                Dr = null;
                // Mode 8 of ac_ps_coa returns the financial years for the accounting company key.
                Dr = objDBAccess.RunSPReturnDR("ac_ps_coa",
                                                new SqlParameter("@CALL_TYPE", 8),
                                                new SqlParameter("@cmp_id_pk", strCmpId));
                genericDropdown.DataTextField = "cmp_Financial_Year";
                genericDropdown.DataValueField = "cmp_fyear_id_pk";
                // The list binds straight from the open reader, so it must stay open until
                // DataBind has read every row, and is closed only afterwards.
                genericDropdown.DataSource = Dr;
                genericDropdown.DataBind();
                genericDropdown.Items.Insert(0, new ListItem("-- Select Financial Year --", "-1"));
                Dr.Close();
                Dr = null;
            }
            catch (Exception ex)
            {
                // The exception is thrown again unchanged, so the finally block runs its cleanup
                // and the caller still sees the failure.
                throw ex;
            }
            finally
            {
                // Dr is non-null here only if an exception left a reader open; on success it was
                // already closed and set to null.
                if (Dr != null)
                {
                    Dr.Close();
                    Dr = null;
                }
            }
        }

        public DataTable getSelectedFinanacialYear(string cmpId)
        {
            // Does the same company-key lookup as populate_FinanacialYear, with "-1" when nothing
            // matches, but returns the mode 24 result as a DataTable instead of binding it.
            SqlDataReader Dr = null;
            string strCmpId = "-1";
            DataTable Dt;
            try
            {
                Dr = objDBAccess.RunSQLReturnDR("SELECT CMP_ID_PK FROM AC_COMPANY WHERE ICM_CMP_ID = " + SqlText(cmpId));
                if (Dr.Read())
                {
                    strCmpId = Convert.ToString(Dr.GetSqlValue(0));
                }
                Dr.Close();
                Dr = null;
                // This procedure call returns a DataTable, so no reader is left open after the
                // lookup reader has been closed.
                Dt = objDBAccess.RunSPReturnDataTable("ac_ps_coa",
                                                new SqlParameter("@CALL_TYPE", 24),
                                                new SqlParameter("@cmp_id_pk", strCmpId));
                return Dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (Dr != null)
                {
                    Dr.Close();
                    Dr = null;
                }
            }
        }

        public DataSet FinanacialYearDetails(string cmpid, string FyearID)
        {
            SqlDataReader Dr = null;
            // Uses the same company-key lookup, but here without a try/finally block.
            Dr = objDBAccess.RunSQLReturnDR("SELECT CMP_ID_PK FROM AC_COMPANY WHERE ICM_CMP_ID = " + SqlText(cmpid));
            // This method falls back to "0", unlike the "-1" used by the two methods above, when
            // no accounting company matches.
            string cmpIdpk = "0";
            if (Dr.Read())
            {
                cmpIdpk = Convert.ToString(Dr.GetSqlValue(0));
            }
            // The IsClosed check closes the reader only if it is still open.
            if (!Dr.IsClosed)
            {
                Dr.Close();
            }
            Dr = null;
            DataSet ds = null;
            // Mode 22 of ac_ps_coa takes both the company key and the financial-year id and
            // returns a DataSet, which may hold several result tables.
            ds = objDBAccess.RunSPReturnDataSet("ac_ps_coa",
                           new SqlParameter("@CALL_TYPE", 22),
                           new SqlParameter("@cmp_id_pk", cmpIdpk),
                           new SqlParameter("@COA_CMP_CMP_FYEAR_FK", FyearID));

            return ds;
        }
        /// <summary>
        /// Populate Paymenty Type
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_PaymentTypes(DropDownList genericDropDown)
        {
            DataTable dtPayTypes = new DataTable();
            // Reads MST_PAYMENTTYPE, a different table with different column names from the
            // MST_PAYMENT_TYPES table used by Populate_PaymentType; the query has no ORDER BY.
            dtPayTypes = objDBAccess.RunSQLReturnDataTable("SELECT PAYMENT_TYPE_ID,ISNULL(SHORT_NAME,'')SHORT_NAME FROM MST_PAYMENTTYPE WHERE STATUS = 1");
            genericDropDown.DataValueField = "PAYMENT_TYPE_ID";
            genericDropDown.DataTextField = "SHORT_NAME";
            genericDropDown.DataSource = dtPayTypes;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Payment Type --", "0"));

        }
        /// <summary>
        /// Populate Invoicing Companies
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void Populate_Invoicing_Company(DropDownList genericDropDown)
        {
            DataTable dtInvoicingCmp = new DataTable();
            // Active invoicing companies, with NULL names shown as empty; the value is
            // INVOICING_COMPANY_ID_PK.
            dtInvoicingCmp = objDBAccess.RunSQLReturnDataTable("SELECT INVOICING_COMPANY_ID_PK,ISNULL(NAME,'') [NAME] FROM MST_INVOICING_COMPANY WHERE STATUS = 1");
            genericDropDown.DataValueField = "INVOICING_COMPANY_ID_PK";
            genericDropDown.DataTextField = "NAME";
            genericDropDown.DataSource = dtInvoicingCmp;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Company --", "0"));
        }

        public void Populate_Users_Advance_Right(DropDownList genericDropDown)
        {
            DataTable dtUser = new DataTable();
            // Lists users that hold either of the two listed action ids. DISTINCT stops a user
            // with both rights from appearing twice, and the name is built the same way as in
            // Populate_Users. There is no status filter and no ORDER BY.
            dtUser = objDBAccess.RunSQLReturnDataTable("SELECT DISTINCT USER_INFO.USER_INFO_ID,  LTRIM(LTRIM(RTRIM(ISNULL(USER_INFO.USER_INFO_LAST_NAME,''))) + ' ' +   "+
                                                       "LTRIM(RTRIM(ISNULL(USER_INFO.USER_INFO_MIDDLE_NAME,''))) + ' ' +  LTRIM(RTRIM(ISNULL(USER_INFO.USER_INFO_FIRST_NAME,'')))) "+
                                                       "AS NAME FROM USER_INFO  INNER JOIN  "+
                                                       "USER_RIGHTS_ASSIGNED ON USER_RIGHTS_ASSIGNED.USER_INFO_ID = USER_INFO.USER_INFO_ID AND USER_RIGHTS_ASSIGNED.USER_ACTION_ID_FK in (127,128)");
            genericDropDown.DataValueField = "USER_INFO_ID";
            genericDropDown.DataTextField = "NAME";
            genericDropDown.DataSource = dtUser;
            genericDropDown.DataBind();
            // The placeholder value "0" marks that no user was chosen; the list has no "all"
            // entry, unlike Populate_User.
            genericDropDown.Items.Insert(0, new ListItem("-- Select User --", "0"));
        } 
    }
}
