/*
 * Wraps the chart-of-accounts, journal, activity, report, auto-transfer and financial-year
 * database calls behind one class. Most work goes through the stored procedures AC_PS_COA and
 * AC_PS_TRANS, picked by a call-type number, and through a few others named per feature; a few
 * methods build inline SQL, quoting values with EscapeSql or SqlLiteral. The "populate" and
 * similar methods fill an ASP.NET DropDownList or ListBox from the result and then, in most cases,
 * insert a placeholder row at index 0. Methods that return a SqlDataReader give it back open, so
 * the caller must read and close it. Single-value methods return a fixed default ("0", 0 or "")
 * when the procedure gives no row.
 */
using System;
using System.Linq;
using DataAccess;
using System.Data.OleDb;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.Web;


namespace BUSINESSLAYER
{
    /// <summary>
    /// Each Coa instance owns one DBAccess object, created in the constructor. Every method uses
    /// it, so a Coa must be constructed before any call and holds no other per-call state.
    /// </summary>
    public class Coa
    {
        /// <summary>
        /// Every query and stored-procedure call in the class goes through this helper. Connection
        /// handling and reader lifetime rules come from DBAccess.
        /// </summary>
        DBAccess objAccess;
        DataValidation objDataValidation;
        public Coa()
        {
            objAccess = new DBAccess();
            objDataValidation = new DataValidation();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a T-SQL single-quoted literal. For
        /// example, O'Neil becomes O''Neil. A null value becomes an empty string, so null input
        /// never throws here.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Wraps the escaped value in quotes, so "12" becomes '12' and null becomes ''. Id columns
        /// are then compared against a quoted string, and SQL Server converts that string when it
        /// compares.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return "'" + EscapeSql(value) + "'";
        }

        #region "ALL COMMON DROP DOWWN SELECTION"

        /// <summary>
        /// Call type 7 returns the company list. The reader is bound directly, so DataBind consumes
        /// it in one forward pass.
        /// </summary>
        public void populate_company(DropDownList genericDropDown)
        {
            SqlDataReader objDR = null;
            
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] {new SqlParameter("@CALL_TYPE", 7) });
            
            // These names must match the columns returned by call type 7, or DataBind throws when
            // it reads a row.
            genericDropDown.DataTextField = "cmp_name";
            genericDropDown.DataValueField = "cmp_id_pk";
            genericDropDown.DataSource = objDR;
            genericDropDown.DataBind();
            // The placeholder is inserted after DataBind, because binding refills Items and would
            // drop a row added earlier. The value "-1" marks "nothing chosen" for callers.
            genericDropDown.Items.Insert(0, new ListItem("-- Select Company  --", "-1"));

            // The reader is closed only after DataBind has read every row. Closing it earlier
            // would leave nothing to bind.
            objDR.Close();
            objDR = null;
        }

        /// <summary>
        /// This uses the same call type 7 as populate_company but fills a ListBox. Here the "-1"
        /// row is labelled as choosing all companies rather than none.
        /// </summary>
        public void populate_company_for_reports(ListBox genericListBox)
        {
            SqlDataReader objDR = null;
            
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] { new SqlParameter("@CALL_TYPE", 7) });
            
            genericListBox.DataTextField = "cmp_name";
            genericListBox.DataValueField = "cmp_id_pk";
            genericListBox.DataSource = objDR;
            genericListBox.DataBind();
            genericListBox.Items.Insert(0, new ListItem("-- Select all company  --", "-1"));

            objDR.Close();
            objDR = null;
        }


        /// <summary>
        /// Call type 8 with the company id returns that company's financial years. The text is the
        /// year label and the value is the year's id.
        /// </summary>
        public void populate_FinanacialYear(string cmpId, DropDownList genericDropdown)
        {
            SqlDataReader objDR = null;
            
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] { new SqlParameter("@CALL_TYPE", 8), new SqlParameter("@cmp_id_pk",cmpId) });
            
            genericDropdown.DataTextField = "cmp_Financial_Year";
            genericDropdown.DataValueField = "cmp_fyear_id_pk";
            genericDropdown.DataSource = objDR;
            genericDropdown.DataBind();
            genericDropdown.Items.Insert(0, new ListItem("-- Select Financial Year --", "-1"));

            objDR.Close();
            objDR = null;
        }



        /// <summary>
        /// Call type 5 lists group heads. The value field is COA_MAPPING_NO, not an id, so callers
        /// receive a mapping number from SelectedValue.
        /// </summary>
        public void Populate_Group_Head(DropDownList genericDropDown)
        {
            SqlDataReader objDR = null;
            
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] {new SqlParameter("@CALL_TYPE", 5) });
            
            genericDropDown.DataTextField = "coa_name";
            genericDropDown.DataValueField = "COA_MAPPING_NO";
            genericDropDown.DataSource = objDR;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Group Head  --", "-1"));

            objDR.Close();
            objDR = null;

        }



        /// <summary>
        /// Lists non-group ledgers for several companies at once. CompanyIDs is a comma-separated
        /// list such as "3,5".
        /// </summary>
        public void populate_consolidated_ledgers(DropDownList genericDropDown, string CompanyIDs)
        {
            SqlDataReader objDR = null;
            String sqlList="";

            // FN_PARSE_ARRAY_ACCOUNTING splits CompanyIDs on ',' and each piece is compared with
            // the company key converted to varchar. For "3,5", ledgers mapped to company 3 or 5
            // are kept. DISTINCT leaves one row per ledger even when it is mapped to both
            // companies. The WHERE test on the joined company column drops ledgers that have no
            // company row.
            sqlList = "SELECT distinct\tCOA_ID_PK " +
                    " ,   ISNULL(COA_MAPPING_NO, '')  + ' ' + ISNULL(COA_NAME,'') AS COA_NAME " +
               " FROM AC_COA " +
                " left join ac_cmp_coa on COA_CMP_COA_FK = COA_ID_PK " +
               " WHERE COA_IS_GROUP = 0 and  (CONVERT(VARCHAR(2000), COA_CMP_CMP_FK )) IN " +
               " (SELECT  STR_VALUE  FROM FN_PARSE_ARRAY_ACCOUNTING( '" + EscapeSql(CompanyIDs) +
               "' , ','))" +
               "ORDER BY COA_NAME ";

            objDR = objAccess.RunSQLReturnDR(sqlList);

            genericDropDown.DataTextField = "COA_NAME";
            genericDropDown.DataValueField = "coa_id_pk";
            genericDropDown.DataSource = objDR;
            genericDropDown.DataBind();
            // The placeholder value is "0" here, while the company and year lists use "-1".
            genericDropDown.Items.Insert(0, new ListItem("-- Select Ledger  --", "0"));

            objDR.Close();
            objDR = null;
        }

        /// <summary>
        /// this function populates ledger selected on basis of their types from user, here in this 
        /// method we find the types of ledgers on basis of accounting type id
        /// </summary>
        /// <param name="genericDropDown">drop down list on which ledgers are loaded</param>
        /// <param name="i_Acc_Type_id">accounting type id</param>
        /// <param name="CompanyId">company id</param>
        public void populate_Ledger_JV(DropDownList genericDropDown, int i_Acc_Type_id, string CompanyId, string FyearId)
        {
            
            // The table stays empty if the query returns no rows, and the list then shows only the
            // placeholder.
            DataTable dtLedgers = new DataTable();
            string sqlString = "0";

            // Maps the caller's accounting type to a fixed list of account-type ids for the IN
            // clause. Type 1 gives "1,5,6,7,8,9,10,11,12" and type 2 gives " 2, 4 ". Any other
            // value keeps "0", so the query filters on ac_acc_type_fk in (0). Only these three
            // fixed strings ever reach the SQL, so this value needs no escaping.
            switch (i_Acc_Type_id)
            {
                case 1:
                    sqlString = "1,5,6,7,8,9,10,11,12";
                    break;

                case 2:
                    sqlString = " 2, 4 ";
                    break;
            }
         
            // The query is scoped by company and financial year, both quoted through SqlLiteral,
            // and lists ledgers only (COA_IS_GROUP = 0). For i_Acc_Type_id = 2, the filter reads
            // ac_acc_type_fk in ( 2, 4 ).
            string sql = " SELECT coa_id_pk, ISNULL(COA_MAPPING_NO, '') + ' ' + coa_name as coa_name ,  coa_cmp_id_pk from ac_coa  left join ac_cmp_coa on (coa_cmp_coa_fk = coa_id_pk) where COA_IS_GROUP = 0 and COA_CMP_CMP_FK = " + SqlLiteral(CompanyId) + " and COA_CMP_CMP_FYEAR_FK = " + SqlLiteral(FyearId) + " and ac_acc_type_fk in (" + sqlString + ") and coa_id_pk not in (161,162)  order by coa_name ";
              dtLedgers = objAccess.RunSQLReturnDataTable(sql);
            
            genericDropDown.DataTextField = "coa_name";
            // The value is coa_cmp_id_pk, the company-specific ledger row, not coa_id_pk. Code
            // that reads SelectedValue receives that key.
            genericDropDown.DataValueField = "coa_cmp_id_pk";
            genericDropDown.DataSource = dtLedgers;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- select Ledger --", "0"));

            dtLedgers.Dispose();
            dtLedgers = null;
        }

        
        

        /// <summary>
        /// Fills the parent-group list with call type 6 for one company and year. Convert.ToInt32
        /// throws a FormatException if either id string is not numeric. The mode string is compared
        /// case-sensitively.
        /// </summary>
        public void populate_Parent_Group(DropDownList genericDropDown, string str_Location_Id, string str_Fyear_Id, string for_ledger_or_group, string str_Head_Group)
        {
            DataTable objDr = new DataTable();

            if (for_ledger_or_group.Equals("Ledger"))
            {
                // In "Ledger" mode, @Group is sent as 1.
                objDr = objAccess.RunSPReturnDataTable("AC_PS_COA", new SqlParameter[] {
                                                        new SqlParameter("@CALL_TYPE", 6),
                                                        new SqlParameter("@COA_Cmp_Cmp_Fk", Convert.ToInt32(str_Location_Id)),
                                                        new SqlParameter("@COA_Cmp_Cmp_FYear_Fk", Convert.ToInt32(str_Fyear_Id)),
                                                        new SqlParameter("@Coa_Group_type",str_Head_Group),
                                                        new SqlParameter("@Group",1)  });
            }
            else if (for_ledger_or_group.Equals("Group"))
            {
                // In "Group" mode, this SqlParameter overload takes SqlDbType.BigInt as the
                // parameter type, so @Group gets its type set but no value.
                objDr = objAccess.RunSPReturnDataTable("AC_PS_COA", new SqlParameter[] {
                                                        new SqlParameter("@CALL_TYPE", 6),
                                                        new SqlParameter("@COA_Cmp_Cmp_Fk", Convert.ToInt32(str_Location_Id)),
                                                        new SqlParameter("@COA_Cmp_Cmp_FYear_Fk", Convert.ToInt32(str_Fyear_Id)),
                                                        new SqlParameter("@Coa_Group_type",str_Head_Group),
                                                        new SqlParameter("@Group",SqlDbType.BigInt)  });
            }


            // When for_ledger_or_group is neither "Ledger" nor "Group", objDr is still the empty
            // table created above, so the list ends up with only the placeholder.
            genericDropDown.DataTextField = "coa_name";
            genericDropDown.DataValueField = "coa_id_pk";
            genericDropDown.DataSource = objDr;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Parent Group --", "-1"));

            objDr.Dispose();
            objDr = null;

        }

        /// <summary>
        /// Lists account types whose ACC_TYPE_GROUP_MAP contains str_Group_Type anywhere, through
        /// LIKE '%...%'. For example, "A" matches maps "A" and "AB". An empty or null group type
        /// matches every row with a non-null map.
        /// </summary>
        public void populate_Account_Type(DropDownList genericDropDown, string str_Group_Type, string i_Sub_Acc_Id)
        {
            string strGetAccountType = "SELECT ACC_TYPE_ID_PK, ACC_TYPE_DESC FROM AC_ACCOUNT_TYPE_MASTER WHERE ACC_TYPE_GROUP_MAP LIKE '%" + EscapeSql(str_Group_Type) + "%'";

            DataTable objDr = new DataTable();

            objDr = objAccess.RunSQLReturnDataTable(strGetAccountType);

            
            // These field names differ in case from the SELECT columns. The binding relies on
            // DataTable column lookup ignoring case.
            genericDropDown.DataValueField = "Acc_Type_Id_Pk";
            genericDropDown.DataTextField = "Acc_Type_desc";
            genericDropDown.DataSource = objDr;
            genericDropDown.DataBind();
            // The placeholder value is "0", not "-1".
            genericDropDown.Items.Insert(0, new ListItem("-- Select A/c Type --", "0"));


        }


        #endregion "ALL COMMON DROP DOWNS"


        /// <summary>
        /// Call type 22 returns the details of one financial year of one company. The caller owns
        /// the returned DataSet.
        /// </summary>
        public DataSet FinanacialYearDetails(string cmpid, string FyearID)
        {
            DataSet objDR = null;
            objDR = objAccess.RunSPReturnDataSet("AC_PS_COA", new SqlParameter[] { new SqlParameter("@CALL_TYPE", 22), new SqlParameter("@cmp_id_pk", cmpid), new SqlParameter("@COA_CMP_CMP_FYEAR_FK", FyearID) });
            return objDR; 
        }



        
        /// <summary>
        /// this method calls stored procedure which returns the ledger tree nodes of the given
        /// depth level within a company and financial year
        /// </summary>
        /// <returns>SqlDataReader with the nodes of the level</returns>
        public SqlDataReader TreeView(int depthLevel,string COA_Cmp_Cmp_Fk, string COA_Cmp_Cmp_FYear_Fk)
        {
            // Call type 2 returns the nodes at one depth for a company and year. MaxDepthLevel
            // reports the deepest level for the same pair. The reader is returned open and the
            // caller must close it.
            SqlDataReader objDR = null;
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] { new SqlParameter("@CALL_TYPE", 2), new SqlParameter("@DEPTH_LEVEL ", depthLevel), new SqlParameter("@COA_Cmp_Cmp_Fk", COA_Cmp_Cmp_Fk), new SqlParameter("@COA_Cmp_Cmp_FYear_Fk", COA_Cmp_Cmp_FYear_Fk) });
            return objDR;
        }




        /// <summary>
        /// Returns 0 when the procedure gives no row or a NULL first column, so a tree with no
        /// nodes and a tree with only depth 0 look the same here.
        /// </summary>
        public int MaxDepthLevel(string COA_Cmp_Cmp_Fk, string COA_Cmp_Cmp_FYear_Fk)
        {

            int i_depth_level = 0;
            SqlDataReader objDR = null;

            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] { new SqlParameter("@Call_Type", 1), new SqlParameter("@COA_Cmp_Cmp_Fk",COA_Cmp_Cmp_Fk), new SqlParameter("@COA_Cmp_Cmp_FYear_Fk",COA_Cmp_Cmp_FYear_Fk) });
            // The && short-circuits, so the indexer is read only when a row exists. A NULL first
            // column also leaves the result at 0. A returned value of 3 gives 3.
            if (objDR.Read() && objDR[0] != DBNull.Value)
            {
                i_depth_level = Convert.ToInt32(objDR[0]);
            }

            objDR.Close();
            return i_depth_level;
        }



        /// <summary>
        /// Call type 4 returns one group's details for a company and year as an open reader. The
        /// caller must close it.
        /// </summary>
        public SqlDataReader getGroupDetails(int coa_id, string companyId, string FyearID)
        {
            SqlDataReader objDR = null;
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] { new SqlParameter("@CALL_TYPE", 4), new SqlParameter("@coa_id_pk", coa_id), new SqlParameter("@COA_Cmp_Cmp_Fk", companyId), new SqlParameter("@COA_Cmp_Cmp_FYear_Fk", FyearID) });
            return objDR;
        }


        /// <summary>
        /// Call type 12 updates a group and returns the procedure's first column of the first row
        /// as text. Arguments run year then company here, the reverse of addGroup.
        /// </summary>
        public string updateGroupDetails(string fyear, string companyId, string str_COA_Name, string str_COA_Print_Name, string str_COA_Desc,string str_Coa_id,string str_Coa_Mapping_No)
        {
            string returnValue = "0";
            SqlDataReader objDR = null;
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] { new SqlParameter("@Call_Type", 12)
            ,new SqlParameter("@COA_Cmp_cmp_fk", companyId)
            ,new SqlParameter("@COA_Cmp_Cmp_FYear_Fk", fyear)
            ,new SqlParameter("@COA_Name", str_COA_Name)
            ,new SqlParameter("@COA_Print_Name", str_COA_Print_Name)
            ,new SqlParameter("@COA_Desc", str_COA_Desc)
            ,new SqlParameter("@coa_id_pk", str_Coa_id)
            ,new SqlParameter("@COA_MAPPING_NO", str_Coa_Mapping_No) });

            // With no row, "0" is returned. A NULL first column becomes "" through
            // DBNull.ToString, so callers cannot treat only "0" as failure.
            if (objDR.Read())
            {
                returnValue = objDR.GetValue(0).ToString();
            }
            objDR.Close();
            return returnValue;
        }





        /// <summary>
        /// Call type 9 inserts a group under str_COA_Parent_Fk. The result follows the same
        /// first-column rule as updateGroupDetails: "0" with no row, "" for NULL.
        /// </summary>
        public string addGroup(string companyId, string fyear,string str_COA_Parent_Fk, string str_COA_Name, string str_COA_Print_Name, string str_COA_Desc, string str_Coa_Mapping_No)
        {
            string returnValue = "0";
            SqlDataReader objDR = null;
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] { new SqlParameter("@Call_Type", 9)
            ,new SqlParameter("@COA_Cmp_cmp_fk", companyId)
            ,new SqlParameter("@COA_Cmp_Cmp_FYear_Fk", fyear) 
            ,new SqlParameter("@coa_parent_id_fk", str_COA_Parent_Fk)
            ,new SqlParameter("@COA_Name", str_COA_Name)
            ,new SqlParameter("@COA_Print_Name", str_COA_Print_Name)
            ,new SqlParameter("@COA_Desc", str_COA_Desc)
            ,new SqlParameter("@COA_MAPPING_NO", str_Coa_Mapping_No) });

            if (objDR.Read())
            {
                returnValue = objDR.GetValue(0).ToString();

            }
            objDR.Close();
            return returnValue;
        }


        /// <summary>
        /// Call type 14 looks up the group of a ledger by id alone, with no company or year. It
        /// returns an open reader that the caller must close.
        /// </summary>
        public SqlDataReader getGroupFromLedgerDetails(int i_Ledger_Id)
        {
            SqlDataReader objDR = null;
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] { new SqlParameter("@Call_Type", 14)
            ,new SqlParameter("@COA_Id_Pk", i_Ledger_Id)});
            return objDR;
        }




        /// <summary>
        /// this function returns all ids to be deleted first and passes it to delete method 
        /// passing all coa ids in which one has mentioned is the ledger to be deleted
        /// in hierarcy
        /// </summary>
        /// <param name="coa_id_pk">coa_id</param>
        /// <returns>all child ids of parent and their parents</returns>
        public string getParentIds(string coa_id_pk, string companyId, string fyear)
        {
            string returnValue = "0";
            SqlDataReader objDR = null;
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] { new SqlParameter("@call_type", 16)
            ,new SqlParameter("@coa_id_pk", coa_id_pk)
            ,new SqlParameter("@COA_Cmp_Cmp_Fk", companyId)
            ,new SqlParameter("@COA_Cmp_Cmp_FYear_Fk", fyear)});

            // The id list is returned exactly as the procedure gives it in the first column. "0"
            // means no row came back.
            if (objDR.Read())
            {
                returnValue = objDR.GetValue(0).ToString();
            }
            objDR.Close();
            return returnValue;

        }


        /// <summary>
        /// methos deletes a group even if it has child and child of the childs as well
        /// </summary>
        public string deleteGroup(string coa_id_pk, string comapnyId, string fYear)
        {
            // Call type 17 removes the group for the given company and year. Its text result is
            // read like the other single-value calls, "0" when no row comes back.
            string returnValue = "0";
            SqlDataReader objDR = null;
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[]  { new SqlParameter("@call_type", 17)
            ,new SqlParameter("@coa_id_pk", coa_id_pk)
            ,new SqlParameter("@COA_Cmp_Cmp_Fk", comapnyId)
            ,new SqlParameter("@COA_Cmp_Cmp_FYear_Fk", fYear)} );

            if(objDR.Read())
            {
                returnValue = objDR.GetValue(0).ToString();
            }
            objDR.Close();
            return returnValue;

        }


        public string updateLedgerDetails(string str_COA_Name, string str_COA_Print_Name, string str_COA_Desc, string str_Dr_Cr, string str_Balance,
                                            string str_coa_id_pk, string str_ac_coa_cmp_id_pk,string str_coa_mapping_no)
        {
            string returnValue = "0";
            SqlDataReader objDR = null;
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] { new SqlParameter("@Call_Type", 13)
            ,new SqlParameter("@COA_Name", str_COA_Name)
            ,new SqlParameter("@COA_Print_Name", str_COA_Print_Name)
            ,new SqlParameter("@COA_Desc", str_COA_Desc)
            ,new SqlParameter("@Dr_Cr", str_Dr_Cr)
            ,new SqlParameter("@COA_CMP_BAL_OPENING", str_Balance)
            ,new SqlParameter("@coa_id_pk", str_coa_id_pk)
            ,new SqlParameter("@COA_Cmp_Cmp_Fk", str_ac_coa_cmp_id_pk)
            ,new SqlParameter("@COA_MAPPING_NO", str_coa_mapping_no  ) });

            if (objDR.Read())
            {
                returnValue = objDR.GetValue(0).ToString();

            }
            objDR.Close();
            return returnValue;
        }



        /// <summary>
        /// Call type 11 attaches an existing ledger (Coa_id) to a company and year with an opening
        /// balance and debit/credit side. It returns the first column as text, or "0" if there is
        /// no row.
        /// </summary>
        public string importLedger(string fyear, string cmp_id,string str_Dr_Cr,string str_Balance,string Coa_id)
        {
            string returnValue = "0";
            SqlDataReader objDR = null;
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] { new SqlParameter("@Call_Type", 11)
            ,new SqlParameter("@COA_Cmp_Cmp_FYear_Fk", fyear) 
            ,new SqlParameter("@coa_cmp_cmp_fk", cmp_id)
            , new SqlParameter("@Dr_Cr", str_Dr_Cr)
            , new SqlParameter("@COA_CMP_BAL_OPENING", str_Balance)
            , new SqlParameter("@COA_Id_Pk",Coa_id)});

            if (objDR.Read())
            {
                returnValue = objDR.GetValue(0).ToString();

            }
            objDR.Close();
            return returnValue;
        }

        /// <summary>
        /// this function adds a ledger to a group with selected information
        /// </summary>
        /// <param name="companyId">company id</param>
        /// <param name="fyear">finanacila year id</param>
        /// <param name="str_COA_Parent_Fk">parent for ledger</param>
        /// <param name="str_COA_Name">ledger name</param>
        /// <param name="str_COA_Print_Name">ledger print name</param>
        /// <param name="str_COA_Desc">description about ledger</param>
        /// <param name="str_Dr_Cr">dr or cr</param>
        /// <param name="str_Balance">balance</param>
        /// <param name="str_Account_type">account type</param>
        public string addLedger(string companyId, string fyear, string str_COA_Parent_Fk, string str_COA_Name, string str_COA_Print_Name, string str_COA_Desc,
                                                string str_Dr_Cr, string str_Balance, string str_Account_type, string str_coa_mapping_no)
        {
            // Call type 10 is the ledger counterpart of addGroup. It also sends the balance,
            // debit/credit flag and account type.
            string returnValue = "0";
            SqlDataReader objDR = null;
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] { new SqlParameter("@Call_Type", 10)
            ,new SqlParameter("@COA_Cmp_cmp_fk", companyId)
            ,new SqlParameter("@COA_Cmp_Cmp_FYear_Fk", fyear)
            ,new SqlParameter("@coa_parent_id_fk", str_COA_Parent_Fk)
            ,new SqlParameter("@COA_Name", str_COA_Name)
            ,new SqlParameter("@COA_Print_Name", str_COA_Print_Name)
            ,new SqlParameter("@COA_Desc", str_COA_Desc)
            ,new SqlParameter("@Dr_Cr", str_Dr_Cr)
            ,new SqlParameter("@COA_CMP_BAL_OPENING", str_Balance)
            ,new SqlParameter("@Account_Type", str_Account_type)
            ,new SqlParameter("@COA_MAPPING_NO", str_coa_mapping_no) });

            if(objDR.Read())
            {
                returnValue = objDR.GetValue(0).ToString();
            }
            objDR.Close();
            return returnValue;
           
        }


        /// <summary>
        /// Call type 15 removes a ledger for a company and year. Result is "0" when the procedure
        /// returns no row.
        /// </summary>
        public string deleteLedger(string CoaID, string CompanyId, string Fyear)
        {
            string Result="0";
            SqlDataReader objDR = null;
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] { new SqlParameter("@CALL_TYPE", 15), new SqlParameter("@coa_id_pk", CoaID),
                new SqlParameter("@coa_cmp_cmp_fk", CompanyId), new SqlParameter("@coa_cmp_cmp_fyear_fk", Fyear)});

            if (objDR.Read())
            {
                Result = objDR.GetValue(0).ToString();
            }

            objDR.Close();
            return Result;
        }


        /// <summary>
        /// Call type 23 returns how many transaction detail rows use the ledger. No row gives 0. A
        /// NULL count becomes "" after ToString, and Convert.ToInt32("") then throws a
        /// FormatException.
        /// </summary>
        public int countLedgerInTranDetails(string LedgerID)
        {
            int return_value = 0;
            SqlDataReader objDR = null;
            objDR = objAccess.RunSPReturnDR("AC_PS_COA", new SqlParameter[] { new SqlParameter("@CALL_TYPE", 23), new SqlParameter("@COA_Id_Pk", LedgerID) });
            if (objDR.Read())
            {
                return_value = Convert.ToInt32(objDR.GetValue(0).ToString());
            }
            objDR.Close();
            return return_value;
        }


        public DataSet mappingNoList(string Coa_Name, string MappingNo, string rbtn, string cmp_id, string fyear_id)
        {
            // rbtn is sent as @DR_CR, so the radio selection filters by debit or credit side
            // alongside the name, mapping number, company and year.
            DataSet objDS = null;

            // Call type 18 searches the ledgers; 23 is countLedgerInTranDetails' count.
            objDS = objAccess.RunSPReturnDataSet("AC_PS_COA", new SqlParameter[] { new SqlParameter("@CALL_TYPE", 18), 
                                                            new SqlParameter("@COA_NAME", Coa_Name), new SqlParameter("@DR_CR", rbtn), new SqlParameter("@MAPPING_NO",MappingNo),new SqlParameter("@COMPANYID", cmp_id),new SqlParameter("@COA_CMP_CMP_FYEAR_FK", fyear_id)});
            return objDS;
        }


    
        /// <summary>
        /// Reads the table-valued function udf_Hierarchy_str for one quoted id. The reader is
        /// returned open for the caller to close.
        /// </summary>
        public SqlDataReader getHierarchy(string id)
        {
            string sqlstr = "Select * from udf_Hierarchy_str(" + SqlLiteral(id) + ")";
            SqlDataReader objDR = objAccess.RunSQLReturnDR(sqlstr);
            return objDR;
        }

        /// <summary>
        /// Works like getHierarchy but reads udf_Hier_Mapping_No. The same open-reader rule
        /// applies.
        /// </summary>
        public SqlDataReader getHirMappingNo(string id)
        {
            string sqlstr = "Select * from udf_Hier_Mapping_No(" + SqlLiteral(id) + ")";
            SqlDataReader objDR = objAccess.RunSQLReturnDR(sqlstr);
            return objDR;
        }



        /// <summary>
        /// this method returns the header id of insert record ....
        /// </summary>
        public int addTransHeader(string companyId, string fyear, string type_desc_id, string amt, string narration, string date, string str_Dr,
            string str_Dr_amt, string str_Cr, string str_Cr_amt, string HeaderID)
        {
          // Call type 1 on AC_PS_TRANS inserts the header together with the debit and credit
          // strings and their amounts. The method returns whatever RunSPReturnValue reads back
          // through "@result". Every value is passed as a string, so any type conversion happens
          // on the server.
          int headerId= objAccess.RunSPReturnValue("AC_PS_TRANS", "@result",new SqlParameter[] {new SqlParameter("@CALL_TYPE", 1),
                                                                                new SqlParameter("@THDR_CMP_FK", companyId),
                                                                                new SqlParameter("@THDR_FYEAR_FK",fyear ),
                                                                                new SqlParameter("@TTYPE_DESC_FK", type_desc_id),
                                                                                new SqlParameter("@THDR_AMT", amt),
                                                                                new SqlParameter("@THDR_NARRATION", narration),
                                                                                new SqlParameter("@THDR_DATE", date),
                                                                                new SqlParameter("@STR_DR",str_Dr),
                                                                                new SqlParameter("@STR_DR_AMT",str_Dr_amt),
                                                                                new SqlParameter("@STR_CR",str_Cr),
                                                                                new SqlParameter("@STR_CR_AMT",str_Cr_amt),
                                                                                new SqlParameter("@THDR_ID_PK",HeaderID)});
          return headerId;
      }

        public int updateJV(string HeaderID, string companyId, string fyear, string type_desc_id, string amt, string narration, string date, string str_Dr,
            string str_Dr_amt, string str_Cr, string str_Cr_amt)
        {

            int result = -1;
            result = objAccess.RunSPReturnValue("AC_PS_TRANS", "@result", new SqlParameter[] {new SqlParameter("@CALL_TYPE", 5),
                                                                                                            new SqlParameter("@THDR_ID_PK",HeaderID),
                                                                                                            new SqlParameter("@THDR_CMP_FK", companyId),
                                                                                                            new SqlParameter("@THDR_FYEAR_FK",fyear ),
                                                                                                            new SqlParameter("@TTYPE_DESC_FK", type_desc_id),
                                                                                                            new SqlParameter("@THDR_AMT", amt),
                                                                                                            new SqlParameter("@THDR_NARRATION", narration),
                                                                                                            new SqlParameter("@STR_DR",str_Dr),
                                                                                                            new SqlParameter("@STR_DR_AMT",str_Dr_amt),
                                                                                                            new SqlParameter("@STR_CR",str_Cr),
                                                                                                            new SqlParameter("@STR_CR_AMT",str_Cr_amt),
                                                                                                            new SqlParameter("@THDR_DATE", date)});
            return result;
        }


        /// <summary>
        /// Call type 2 returns one header's detail lines. TDTL_DR_CR selects which side's lines
        /// come back. The reader is returned open.
        /// </summary>
        public SqlDataReader getTransDetails(string HeaderID,string TDTL_DR_CR )
        {
            SqlDataReader objDR = null;
            objDR = objAccess.RunSPReturnDR("AC_PS_TRANS", new SqlParameter[] { new SqlParameter("@CALL_TYPE", 2),
                                                                                                            new SqlParameter("@THDR_ID_PK",HeaderID)
                                                                                                            ,new SqlParameter("@TDTL_DR_CR",TDTL_DR_CR)});
            return objDR;
        }

        /// <summary>
        /// Call type 6 returns the bank or cash side of a header as a DataSet, filtered by
        /// TDTL_DR_CR.
        /// </summary>
        public DataSet getBankCashDetails(string HeaderID,string TDTL_DR_CR)
        {
            DataSet objDR = null;
            objDR = objAccess.RunSPReturnDataSet("AC_PS_TRANS", new SqlParameter[] { new SqlParameter("@CALL_TYPE", 6),
                                                                                                            new SqlParameter("@THDR_ID_PK",HeaderID)
                                                                                                            ,new SqlParameter("@TDTL_DR_CR",TDTL_DR_CR)});
            return objDR;
        }

        /// <summary>
        /// Call type 4 returns the detail amounts of one header for the side given by TDTL_DR_CR.
        /// </summary>
        public DataSet getTransDetailsAmt(string HeaderID, string TDTL_DR_CR)
        {
            DataSet objDR = null;
            objDR = objAccess.RunSPReturnDataSet("AC_PS_TRANS", new SqlParameter[] { new SqlParameter("@CALL_TYPE", 4),
                                                                                                            new SqlParameter("@THDR_ID_PK",HeaderID)
                                                                                                            ,new SqlParameter("@TDTL_DR_CR",TDTL_DR_CR)});
            return objDR;
        }

        /// <summary>
        /// Call type 7 lists journal headers of one company and year between StartDate and EndDate,
        /// filtered by transaction type. Dates travel as strings, so their format must suit the
        /// procedure.
        /// </summary>
        public DataSet Journal_List(string CompanyID, string FyearID, string StartDate, string EndDate, string TypeID)
        {
            DataSet objDR = null;
            objDR = objAccess.RunSPReturnDataSet("AC_PS_TRANS", new SqlParameter[] { new SqlParameter("@call_type", 7),
                                                                                                            new SqlParameter("@THDR_CMP_FK",CompanyID)
                                                                                                            ,new SqlParameter("@THDR_FYEAR_FK",FyearID)
                                                                                                            ,new SqlParameter("@START_THDR_DATE",StartDate)
                                                                                                            ,new SqlParameter("@END_THDR_DATE",EndDate)
                                                                                                            ,new SqlParameter("@THDR_TTYPE_FK",TypeID)});
            return objDR;
        }

        /// <summary>
        /// Call type 3 returns the document number data for one header.
        /// </summary>
        public DataSet getDocNo(string HeaderID)
        {
            DataSet objDS = null;
            objDS = objAccess.RunSPReturnDataSet("AC_PS_TRANS", new SqlParameter[] {new SqlParameter("@CALL_TYPE", 3),
                                                                                                            new SqlParameter("@THDR_ID_PK",HeaderID) });
            return objDS;
        }


        /// <summary>
        /// This method let ledger be populate on name and mapping no
        /// </summary>
        /// <param name="genericDropdown"></param>
        public void populate_Mapping_No_With_Name(DropDownList genericDropdown)
        {
            DataTable dt = new DataTable();
            // Lists every AC_COA row, groups and ledgers alike, for all companies. A missing
            // mapping number shows as "-", so mapping 1101 and name Cash give "1101 Cash", and no
            // mapping gives "- Cash".
            string sqlCmd = "select coa_mapping_no,  ISNULL(COA_MAPPING_NO  , '-' ) + ' ' + ISNULL(COA_NAME,'')  AS COA_NAME " +
                            " FROM AC_COA ORDER BY COA_MAPPING_NO ";
            dt = objAccess.RunSQLReturnDataTable(sqlCmd);
            genericDropdown.DataTextField = "coa_name";
            // The value is the mapping number, not the row id, so rows that share a mapping number
            // share a value.
            genericDropdown.DataValueField = "coa_mapping_no";
            genericDropdown.DataSource = dt;
            genericDropdown.DataBind();
            genericDropdown.Items.Insert(0, new ListItem("-- Select --", "-1"));

            dt.Dispose();
            dt = null;


        }


        #region Activity
        /// <summary>
        /// this method let ledger gets undler activity 
        /// activity is sales , equipment and like this ...
        /// and business in like supermarket,hospital etc..
        /// </summary>
        /// <param name="genericDropDown"></param>
        public void populate_Activity_Parent_Group(DropDownList genericDropDown, string for_ledger_or_group, string str_Head_Group)
        {
            DataTable objDr = new DataTable();

            // Only "Ledger" runs call type 20. Any other mode keeps the empty table, so the list
            // shows only the placeholder.
            if (for_ledger_or_group.Equals("Ledger"))
            {
                objDr = objAccess.RunSPReturnDataTable("AC_PS_COA", new SqlParameter[] {
                                                        new SqlParameter("@CALL_TYPE", 20),
                                                        new SqlParameter("@Coa_Group_type",str_Head_Group),
                                                        new SqlParameter("@Group",1)  });
            }

            genericDropDown.DataTextField = "coa_name";
            genericDropDown.DataValueField = "coa_id_pk";
            genericDropDown.DataSource = objDr;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Parent Group --", "-1"));

            objDr.Dispose();
            objDr = null;

        }

        public void populate_Activity_Category(DropDownList genericDropDown)
        {
            DataTable objDr = new DataTable();

            // Call type 21 returns the category rows, bound as DESCRIPTION text and
            // AC_MST_CATEGORY_ID_PK value.
            objDr = objAccess.RunSPReturnDataTable("AC_PS_COA", new SqlParameter[] {
                                                        new SqlParameter("@CALL_TYPE", 21)  });

            genericDropDown.DataTextField = "DESCRIPTION";
            genericDropDown.DataValueField = "AC_MST_CATEGORY_ID_PK";
            genericDropDown.DataSource = objDr;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Category --", "-1"));

            objDr.Dispose();
            objDr = null;

        }


        /// <summary>
        /// Uses teltatix_spCreateCOA with CallType 3 to list one activity master's data.
        /// </summary>
        public DataSet activity_List(string str_activity_ID)
        {
            DataSet objDR = null;
            objDR = objAccess.RunSPReturnDataSet("teltatix_spCreateCOA", new SqlParameter[] { new SqlParameter("@CallType", 3), 
                                                                                                            new SqlParameter("@AC_MASTER_ID",str_activity_ID)});
            return objDR;
        }

       public DataSet trans_activity_list()
        {

            DataSet objDR = null;
            // CallType 5 takes no filter and returns the full transaction-activity list.
            objDR = objAccess.RunSPReturnDataSet("teltatix_spCreateCOA", new SqlParameter[] { new SqlParameter("@CallType", 5) });
            return objDR;
        }

        public DataSet getTranAccMainIDS(string acc_id)
        {

            DataSet objDR = null;
            // CallType 10 returns the account ids related to one activity master.
            objDR = objAccess.RunSPReturnDataSet("teltatix_spCreateCOA", new SqlParameter[] { new SqlParameter("@CallType", 10), new SqlParameter("@AC_MASTER_ID", acc_id) });
            return objDR;
        }

        public DataSet getTranAccMstRel(string acc_id)
        {

            DataSet objDR = null;
            // CallType 6 returns the master relation rows for one activity master.
            objDR = objAccess.RunSPReturnDataSet("teltatix_spCreateCOA", new SqlParameter[] { new SqlParameter("@CallType", 6), new SqlParameter("@AC_MASTER_ID", acc_id) });
            return objDR;
        }

        /// <summary>
        /// CallType 7 lists rows by COA_IS_GROUP, passing coa_is_group straight through as the
        /// filter.
        /// </summary>
        public void accGroupDetails(DropDownList genericDropDown, int coa_is_group)
        {
            DataTable objDr = new DataTable();

            objDr = objAccess.RunSPReturnDataTable("teltatix_spCreateCOA", new SqlParameter[] {
                                                        new SqlParameter("@CALLTYPE", 7),
                                                        new SqlParameter("@COA_IS_GROUP",coa_is_group)});

            genericDropDown.DataTextField = "coa_name";
            genericDropDown.DataValueField = "coa_id_pk";
            genericDropDown.DataSource = objDr;
            genericDropDown.DataBind();

            // Only 1 gets the "Group" placeholder. 0 and any other value get "Ledger".
            if (!coa_is_group.Equals(1))
            {
                genericDropDown.Items.Insert(0, new ListItem("-- Select Ledger --", "-1"));
            }
            else
            {
                genericDropDown.Items.Insert(0, new ListItem("-- Select Group --", "-1"));
            }

            objDr.Dispose();
            objDr = null;
        }

        public void accTransactionLedgerDetails(DropDownList genericDropDown, string coa_is_group)
        {
            DataTable objDr = new DataTable();

            // The string coa_is_group is sent as @AM_COA_GROUP_ID, so it carries a group id for
            // CallType 9.
            objDr = objAccess.RunSPReturnDataTable("teltatix_spCreateCOA", new SqlParameter[] {
                                                        new SqlParameter("@CALLTYPE", 9),
                                                        new SqlParameter("@AM_COA_GROUP_ID",coa_is_group)});

            genericDropDown.DataTextField = "coa_name";
            genericDropDown.DataValueField = "coa_id_pk";
            genericDropDown.DataSource = objDr;
            genericDropDown.DataBind();

            genericDropDown.Items.Insert(0, new ListItem("-- Select Ledger --", "-1"));


            objDr.Dispose();
            objDr = null;
        }

        public string getActivityName(string id )
        {
            // Left join to USER_ACTION_RIGHTS, so a master row with no matching action still
            // returns a row, with a NULL description.
            string sql = "SELECT ACTIVITY_DESC FROM AC_MASTER LEFT JOIN USER_ACTION_RIGHTS ON USER_ACTION_ID = AM_ACTIVITY_ID_FK" +
    		"\t\tWHERE AM_ID_PK = " + SqlLiteral(id);
            SqlDataReader objDR = objAccess.RunSQLReturnDR(sql);
            string strname = "";
            // No row and a NULL description both give "".
            if (objDR.Read() )
            {
                strname =  objDR["ACTIVITY_DESC"].ToString();
            }
            objDR.Close();
            return strname;
        }

        public int updateTranActivity(string AccIDS,string IDS ) 
        {
            SqlDataReader objDR = null;
            int success = 0;
            // CallType 8 updates the activity links from the two id strings and reports a SUCCESS
            // column.
            objDR = objAccess.RunSPReturnDR("teltatix_spCreateCOA", new SqlParameter[] { new SqlParameter("@CALLTYPE", 8), new SqlParameter("@ACCIDS",AccIDS), new SqlParameter("@GROUP_LEDGER_IDS",IDS)});

            if (objDR.Read())
            {
                // A NULL SUCCESS becomes "" after ToString, which makes Convert.ToInt32 throw. No
                // row leaves 0.
                success = Convert.ToInt32(objDR["SUCCESS"].ToString());
            }

             objDR.Close();
             return success;

        }

        public int updateActivityMaster(string str_Activity_ID , string str_Parent_Group , string str_Account_Type , string str_Category )
        {
            int result = 0;
            SqlDataReader objDR =null;


            // Uses the same CallType 4 as the two add methods below. This variant sends
            // @AC_MASTER_ID and no @ACTIVITY_ID or @AM_ACTION, and it is the only difference
            // between them as sent.
            objDR = objAccess.RunSPReturnDR("teltatix_spCreateCOA", new SqlParameter[] { new SqlParameter("@CallType", 4),
                                                                                                        new SqlParameter("@AM_COA_GROUP_ID",str_Parent_Group),
                                                                                                        new SqlParameter("@ACC_TYPE_ID_FK" , str_Account_Type),
                                                                                                        new SqlParameter("@AC_MST_CATEGORY_ID_FK" , str_Category),
                                                                                                        new SqlParameter("@AC_MASTER_ID" , str_Activity_ID)});

            if (objDR.Read())
            {
                result = Convert.ToInt32(objDR["SUCCESS"].ToString());
            }

            // The IsClosed check avoids calling Close on a reader that is already closed.
            if (!objDR.IsClosed)
                objDR.Close();

            return result;
        }

        public int addActivityMaster(string str_Activity_Id, string str_Action, string str_Parent_Group, string str_Account_type, string str_Category)
        {
            int result = 0;
            SqlDataReader objDR = null;
            // CallType 4 with @ACTIVITY_ID and @AM_ACTION and without @AC_MASTER_ID. SUCCESS is
            // read the same way as in updateActivityMaster.
            objDR = objAccess.RunSPReturnDR("teltatix_spCreateCOA", new SqlParameter[] { new SqlParameter("@CallType", 4),
                                                                                                        new SqlParameter("@ACTIVITY_ID",str_Activity_Id),
                                                                                                        new SqlParameter("@AM_ACTION" , str_Action),
                                                                                                        new SqlParameter("@AM_COA_GROUP_ID" , str_Parent_Group),
                                                                                                        new SqlParameter("@ACC_TYPE_ID_FK" , str_Account_type),
                                                                                                        new SqlParameter("@AC_MST_CATEGORY_ID_FK" , str_Category)});

            if (objDR.Read())
            {
                result = Convert.ToInt32(objDR["SUCCESS"].ToString());
            }

            if (!objDR.IsClosed)
                objDR.Close();

            return result;

        }

        public int addActivityMasterAddEdit(string isGroup, string str_Action, string str_Activity_Id, string str_Parent_Group, string str_Account_type, string str_Category)
        {
            int result = 0;
            SqlDataReader objDR = null;
            // Sends the same fields as addActivityMaster plus @IS_GROUP, still under CallType 4.
            objDR = objAccess.RunSPReturnDR("teltatix_spCreateCOA", new SqlParameter[] { new SqlParameter("@CallType", 4),
                                                                                                        new SqlParameter("@IS_GROUP", isGroup),
                                                                                                        new SqlParameter("@ACTIVITY_ID",str_Activity_Id),
                                                                                                        new SqlParameter("@AM_ACTION" , str_Action),
                                                                                                        new SqlParameter("@AM_COA_GROUP_ID" , str_Parent_Group),
                                                                                                        new SqlParameter("@ACC_TYPE_ID_FK" , str_Account_type),
                                                                                                        new SqlParameter("@AC_MST_CATEGORY_ID_FK" , str_Category)});

            if (objDR.Read())
            {
                result = Convert.ToInt32(objDR["SUCCESS"].ToString());
            }

            if (!objDR.IsClosed)
                objDR.Close();

            return result;

        }

        #endregion Activity
        


        #region reports

        /// <summary>
        /// callType picks the procedure: "1" gives AC_REPORT_MONTHLY, "2" gives AC_REPORT_DATE with
        /// a start and end date, and "3" gives AC_REPORT_ONE_MONTH with a start date only. Any
        /// other value returns the empty DataSet created here rather than null.
        /// </summary>
        public DataSet acc_main_reports(string callType, string CompanyID, string LedgerId, string startdate, String endDate, string F_Start_Date
        ,string F_End_Date,string isZero, string FyearID, string netOff)
        {
            DataSet objDR = new DataSet();
             if (callType.Equals("1"))
            {
                // Convert.ToInt32 turns a null LedgerId into 0 and throws a FormatException on
                // non-numeric text.
                objDR = objAccess.RunSPReturnDataSet("AC_REPORT_MONTHLY", new SqlParameter[] {new SqlParameter("@LEDGER_ID", Convert.ToInt32(LedgerId)),
                                                                                              new SqlParameter("@FYEARID", FyearID), 
                                                                                              new SqlParameter("@COMPANY_ID", CompanyID),
                                                                                              new SqlParameter("@ISZERO", isZero),
                                                                                              new SqlParameter("@NETOFF", netOff)});
            }
           else if (callType.Equals("2"))
            {
                objDR = objAccess.RunSPReturnDataSet("AC_REPORT_DATE", new SqlParameter[]{
                                                    new SqlParameter("@LEDGER_ID", Convert.ToInt32(LedgerId)),
                                                    new SqlParameter("@FYEARID", FyearID),new SqlParameter("@COMPANY_ID", CompanyID),
                                                    new SqlParameter("@STARTDATE",startdate), new SqlParameter("@ENDDATE",endDate),new SqlParameter("@ISZERO", isZero),new SqlParameter("@NETOFF", netOff)});
            }
            else if (callType.Equals("3"))
            {
                objDR = objAccess.RunSPReturnDataSet("AC_REPORT_ONE_MONTH", new SqlParameter[]{
                                                    new SqlParameter("@LEDGER_ID", Convert.ToInt32(LedgerId)),
                                                    new SqlParameter("@FYEARID", FyearID),new SqlParameter("@COMPANY_ID", CompanyID), 
                                                    new SqlParameter("@STARTDATE",startdate), new SqlParameter("@ISZERO", isZero),new SqlParameter("@NETOFF", netOff)});
            }

           return objDR;
        }


        public DataSet acc_details_reports(string ComapnyID, string LedgerID, string startDate, string enddate, string F_Start_Date, string F_End_Date,
                                            string isZero, string FyearId, string netOff)
        {
            DataSet objDR = null;
               // AC_REPORT_DETAIL takes LedgerID as a string, unlike acc_main_reports. A null
               // result from RunSPReturnDataSet would be returned as is.
               objDR = objAccess.RunSPReturnDataSet("AC_REPORT_DETAIL", new SqlParameter[]{
                                                    new SqlParameter("@LEDGER_ID", LedgerID),
                                                    new SqlParameter("@FYEARID", FyearId),
                                                    new SqlParameter("@COMPANY_ID", ComapnyID), 
                                                    new SqlParameter("@STARTDATE",startDate),
                                                    new SqlParameter("@ENDDATE",enddate),
                                                     new SqlParameter("@ISZERO", isZero),
                                                    new SqlParameter("@NETOFF", netOff)});
            return objDR;
        }

        public string getLedgerName(string LedgerID)
        {
            // Uses the same "mapping name" label as the ledger lists, with NULL parts made empty.
            // It returns "" if the id matches no row.
            string sql = "SELECT ISNULL(COA_MAPPING_NO , '') + ' ' + ISNULL(COA_NAME , '') as COA_NAME FROM AC_COA WHERE COA_ID_PK = " + SqlLiteral(LedgerID);
            SqlDataReader objDR = objAccess.RunSQLReturnDR(sql);
            string strname = "";
            if (objDR.Read())
            {
                strname = objDR["COA_NAME"].ToString();
            }
            objDR.Close();
            return strname;
        }

        #endregion reports
        #region autotransfer

        public DataTable GetAutoTransferDetails(string CompanyId,string CallType)
        {
            DataTable objDR = null;
            // The caller's CallType decides what teltatix_spGetAutoTransferDetails returns for the
            // company.
            objDR = objAccess.RunSPReturnDataTable("teltatix_spGetAutoTransferDetails",new SqlParameter[] {new SqlParameter("@COMPANY_ID",CompanyId),
                                                                                                       new SqlParameter("@CALLTYPE",CallType) });
            return objDR;
        }
        public DataTable DeleteTransferDetail(string TYPE_ID,string CallType)
        {
            DataTable objDR = null;
            // Uses the same procedure keyed by TYPE_ID. The returned table is whatever that
            // CallType produces.
            objDR = objAccess.RunSPReturnDataTable("teltatix_spGetAutoTransferDetails", new SqlParameter[] {new SqlParameter("@TYPE_ID",TYPE_ID),
                                                                                                        new SqlParameter("@CALLTYPE",CallType) });
            return objDR;
        }
        public int UpdateAutoTransferDetails(string TYPE_ID, string LABEL, string TYPE_MATCH, string DESCRIPTION, string COA_ID_FK, string COMPANY_ID,
            string CallType)
        {
            int SUCCESS = 0;
            SqlDataReader objDR = null;
            // Sends every auto-transfer field plus the caller's CallType, so this one method
            // covers whichever write that call type selects.
            objDR = objAccess.RunSPReturnDR("teltatix_spGetAutoTransferDetails", new SqlParameter[] { new SqlParameter("@TYPE_ID",TYPE_ID),
                                                                                                    new SqlParameter("@LABEL",LABEL),
                                                                                                    new SqlParameter("@TYPE_MATCH",TYPE_MATCH),
                                                                                                    new SqlParameter("@DESCRIPTION",DESCRIPTION),
                                                                                                    new SqlParameter("@COA_ID_FK",COA_ID_FK),
                                                                                                    new SqlParameter("@COMPANY_ID",COMPANY_ID),
                                                                                                    new SqlParameter("@CALLTYPE",CallType)});

            if (objDR.Read()) 
            {
                // Convert.ToInt32 on a DBNull SUCCESS throws an InvalidCastException. No row
                // leaves 0.
                SUCCESS = Convert.ToInt32(objDR["SUCCESS"]);
            }
            if (!objDR.IsClosed)
                objDR.Close();

            return SUCCESS;
        }

        #endregion autotransfer
        #region financialmanagement

        public DataTable getMulti_Financial_Year(String companyID)
        {
            
            // Dates use style 103, which is dd/mm/yyyy, and NULL dates become "". A NULL or 0
            // closed flag shows "OPEN". img is 1 only for the row with the highest CMP_FYEAR_ID_PK
            // of the company, so for ids 4, 7 and 9 only 9 gets 1.
            String strSQL = "SELECT CMP_FYEAR_ID_PK\tas F_Year_ID\t,CMP_FYEAR_CMP_FK  " +
                                             " , ISNULL(CONVERT(CHAR(10),CMP_FYEAR_DATE_START ,103),'')  as Start_Date " +
                                             " , ISNULL(CONVERT(CHAR(10),CMP_FYEAR_DATE_END,103),'')\t as End_Date " +
                                             " , CASE ISNULL(CMP_FYEAR_IS_BOOKS_CLOSED,0) WHEN 0 THEN 'OPEN' ELSE 'CLOSED' END as status\t " +
                                             " , case when CMP_FYEAR_ID_PK = (select max(CMP_FYEAR_ID_PK) from AC_CMP_FINANCIAL_YEAR " +
                                             "where cmp_fyear_cmp_fk = " + SqlLiteral(companyID) + " ) then 1 else 0 end as img FROM \t\tAC_CMP_FINANCIAL_YEAR " +
                                             "\tWHERE  cmp_fyear_cmp_fk = " + SqlLiteral(companyID);
            
            DataTable dtFinancialYears = objAccess.RunSQLReturnDataTable(strSQL);
            
            return dtFinancialYears;
        }

        public void AddNewFinancialYear( String CompanyID )
        {
            // Runs AC_NEW_FINANCIAL_YEAR for the company and returns nothing, so the caller must
            // read the year list again to see the result.
            objAccess.RunSP("AC_NEW_FINANCIAL_YEAR", new SqlParameter[] { new SqlParameter("@CMP_ID", CompanyID) });


        }

        public int UpadteFinancialYear(string comapnyID, string F_Year_ID , string EndDate)
        {
            int result;
            // Passes the new end date as a string and returns the procedure's integer result
            // unchanged.
            result = objAccess.RunSPReturnInteger("AC_CHANGE_END_DATE_FIN_YEAR", new SqlParameter[] { new SqlParameter("@CMP_ID", comapnyID), new SqlParameter("@NEW_END_DATE", EndDate ),
                new SqlParameter("@FIN_YEAR_ID", F_Year_ID ) });
            return result;
        }

        public int closeFinancialYear(string ComapnyID, string FID)
        {
            int result;
            // Closes the year FID of the company. The integer result comes straight from
            // AC_CLOSE_FIN_YEAR.
            result = objAccess.RunSPReturnInteger("AC_CLOSE_FIN_YEAR", new SqlParameter[] { new SqlParameter("@CMP_ID", ComapnyID), new SqlParameter("@CURRENT_FIN_YR_ID", FID) });
            return result;

        }
        #endregion

        #region ExpenceParameters
        public void ExpenceGroups(DropDownList genericDropDown)
        {
            DataTable objDr = new DataTable();

            // CALLTYPE 6 of teltatix_spExpenseTypes returns the expense groups.
            objDr = objAccess.RunSPReturnDataTable("teltatix_spExpenseTypes", new SqlParameter[] {
                                                        new SqlParameter("@CALLTYPE", 6)});

            genericDropDown.DataTextField = "coa_name";
            genericDropDown.DataValueField = "coa_id_pk";
            genericDropDown.DataSource = objDr;
            genericDropDown.DataBind();


            genericDropDown.Items.Insert(0, new ListItem("-- Select Group --", "-1"));


            objDr.Dispose();
            objDr = null;

        }
        public void ExpenceLedgers(DropDownList genericDropDown, string GroupID, string LedgerID)
        {
            DataTable objDr = new DataTable();

            // CALLTYPE 7 lists the ledgers of GroupID. LedgerID is sent as @ledgerid alongside it.
            objDr = objAccess.RunSPReturnDataTable("teltatix_spExpenseTypes", new SqlParameter[] {
                                                        new SqlParameter("@CALLTYPE", 7),
                                                        new SqlParameter("@GroupID", GroupID),
                                                        new SqlParameter("@ledgerid",LedgerID)});

            genericDropDown.DataTextField = "coa_name";
            genericDropDown.DataValueField = "coa_id_pk";
            genericDropDown.DataSource = objDr;
            genericDropDown.DataBind();


            genericDropDown.Items.Insert(0, new ListItem("-- Select Ledger --", "-1"));


            objDr.Dispose();
            objDr = null;

        }

#endregion
        #region expensesfinance
        public void cmpFinancialBankGroup(DropDownList genericDropDown)
        {
            // Lists only groups whose mapping number begins with 69, ordered by mapping number.
            // Each label is "[ " plus DBO.ALLPAD's output for the depth, the mapping number, "] "
            // and the name, and depth-0 rows get " (HEAD GROUP)".
            string sql = " select coa_id_pk ,  ('[ ' + DBO.ALLPAD ('','-',COA_DEPTH_LEVEL,'L') + ISNULL(COA_MAPPING_NO , '')+ ' ] ' + ISNULL(COA_NAME,'')  + CASE WHEN COA_DEPTH_LEVEL = 0 THEN ' (HEAD GROUP)' ELSE '' END)AS COA_NAME " +
                          " FROM AC_COA WHERE COA_IS_GROUP = 1 and COA_MAPPING_NO LIKE ('69%') ORDER BY COA_MAPPING_NO ";

            DataTable objDT = new DataTable();
            objDT = objAccess.RunSQLReturnDataTable(sql);

            genericDropDown.DataTextField = "coa_name";
            genericDropDown.DataValueField = "coa_id_pk";
            genericDropDown.DataSource = objDT;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Group --", "-1"));

            objDT.Dispose();
            objDT = null;
        }
        public void CmpBankFinancialLedgers(DropDownList genericDropDown, string GroupID, string LedgerID)
        {
            DataTable objDr = new DataTable();

            // CALLTYPE 9 lists the ledgers for GroupID and LedgerID.
            objDr = objAccess.RunSPReturnDataTable("teltatix_spExpenseTypes", new SqlParameter[] {
                                                        new SqlParameter("@CALLTYPE", 9),
                                                        new SqlParameter("@GroupID", GroupID),
                                                        new SqlParameter("@ledgerid",LedgerID)});

            // No placeholder is inserted here. The first bound ledger is therefore selected by
            // default, and an empty result leaves the list with no items.
            genericDropDown.DataTextField = "coa_name";
            genericDropDown.DataValueField = "coa_id_pk";
            genericDropDown.DataSource = objDr;
            genericDropDown.DataBind();

            objDr.Dispose();
            objDr = null;

        }
        #endregion

        #region CompanyRevenew
        public void CompanyRevenewLedger(DropDownList genericDropDown, string LID)
        {
            DataTable objDr = new DataTable();

            // CALLTYPE 11 returns the revenue ledgers for the given ledger id.
            objDr = objAccess.RunSPReturnDataTable("teltatix_spExpenseTypes", new SqlParameter[] {
                                                        new SqlParameter("@CALLTYPE", 11),
                                                        new SqlParameter("@ledgerid",LID)});

            genericDropDown.DataTextField = "coa_name";
            genericDropDown.DataValueField = "coa_id_pk";
            genericDropDown.DataSource = objDr;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Ledger --", "-1"));

            objDr.Dispose();
            objDr = null;

        }

        public void CompanyVatLedger(DropDownList genericDropDown, string LID)
        {
            DataTable objDr = new DataTable();

            // CALLTYPE 12 returns the VAT ledgers for the given ledger id.
            objDr = objAccess.RunSPReturnDataTable("teltatix_spExpenseTypes", new SqlParameter[] {
                                                        new SqlParameter("@CALLTYPE", 12),
                                                        new SqlParameter("@ledgerid",LID)});

            genericDropDown.DataTextField = "coa_name";
            genericDropDown.DataValueField = "coa_id_pk";
            genericDropDown.DataSource = objDr;
            genericDropDown.DataBind();
            genericDropDown.Items.Insert(0, new ListItem("-- Select Ledger --", "-1"));

            objDr.Dispose();
            objDr = null;

        }
        #endregion

        public int compareDate(string date1, string date2, string condtion)
        {
            // The comparison itself happens in the procedure "comapreDate": both dates and the
            // condition go as strings, and its integer result is returned unchanged.
            return objAccess.RunSPReturnInteger("comapreDate", new SqlParameter[] { new SqlParameter("@firstDate", date1), new SqlParameter("@secondDate", date2), new SqlParameter("@condition", condtion) });
        }


    }// end  class coa

} //end namespace businesslayer
