/*
 * Provides user login checks, side-link menu lookups and user-category listing on top of the
 * DBAccess data layer, and a plain holder for per-user values. Login goes through checkLogin,
 * which calls a stored procedure and packs the first returned row into one delimited string;
 * Check_User only tests whether that string is empty. Fetch_SideLinks builds its query from a
 * comma-separated id list that IsIdList must accept first. The grid overload of getCategory sorts,
 * filters and pages the category table, then shows either the grid or a message row.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using DataAccess;

namespace BUSINESSLAYER
{
    public class Users: DBAccess
    {
        /// <summary>
        /// Every query in this class runs through this instance, not through the inherited DBAccess
        /// members.
        /// </summary>
        DBAccess objDBAccess = new DBAccess();
        DataValidation ObjDataValidation = new DataValidation();
        /// <summary>
        /// Shared field that keeps the last side-link result; Fetch_SideLinks overwrites it on each
        /// call.
        /// </summary>
        DataTable DT ;

        public Users()
        {
            
        }
        /// <summary>
        /// True whenever the stored procedure returned at least one row for these credentials,
        /// because checkLogin returns "" only when no row is read.
        /// </summary>
        public bool Check_User(string login_id,string password)
        {
            return checkLogin(login_id, password) != "";
        }
        public DataTable Fetch_SideLinks(string strParentID)
        {
            // Any list that is empty, blank or not fully numeric is replaced by "-1", so the query
            // still runs and matches only rows whose parent id is -1.
            if(strParentID==null || strParentID.Trim().Equals(string.Empty) || !IsIdList(strParentID))
            {
                strParentID = "-1";
            }
            // The id list is placed directly inside IN (...), so only text that passed the check
            // above reaches it. For example, "3,7" yields PARENT_ID IN (3,7).
            DT = objDBAccess.RunSQLReturnDataTable("SELECT * FROM MST_SIDELINKS WHERE PARENT_ID IN (" + strParentID + ") ORDER BY ORDER_BY ASC ");
            return DT;
        }

        /// <summary>
        /// Accepts only comma-separated parts that each parse as a 64-bit integer. "3,,7" fails on
        /// the empty part, and "abc" or a value beyond the Int64 range also fails.
        /// </summary>
        private static bool IsIdList(string ids)
        {
            foreach (string id in ids.Split(','))
            {
                long value;
                if (!long.TryParse(id, out value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns "" when no row matches. Otherwise it returns 20 column values from the first row
        /// only, each followed by "!", so splitting on '!' gives 21 parts with an empty last part.
        /// </summary>
        public string checkLogin(string loginName,string loginPassword)
        {
            SqlDataReader dr;

            string retVal = "";

            dr = objDBAccess.RunSPReturnDR("icml_spGetUserLoginInfo", new SqlParameter[] { new SqlParameter("@loginName", loginName), new SqlParameter("@loginPassword", loginPassword) });

            if (dr.Read())
            {
                // The order here is the positional contract for callers. The first name comes
                // before the last name, and the middle name comes after both.
                retVal = retVal + dr["USER_INFO_ID"].ToString() + "!";
                retVal = retVal + dr["LOGIN_ID"].ToString() + "!";
                retVal = retVal + dr["PASSWORD"].ToString() + "!";
                retVal = retVal + dr["CATEGORY_FK"].ToString() + "!";
                retVal = retVal + dr["TITLE"].ToString() + "!";
                retVal = retVal + dr["USER_INFO_FIRST_NAME"].ToString() + "!";
                retVal = retVal + dr["USER_INFO_LAST_NAME"].ToString() + "!";
                retVal = retVal + dr["USER_INFO_MIDDLE_NAME"].ToString() + "!";
                retVal = retVal + dr["USER_INFO_ADDRESS_1"].ToString() + "!";
                retVal = retVal + dr["USER_INFO_ADDRESS_2"].ToString() + "!";
                retVal = retVal + dr["USER_INFO_ADDRESS_3"].ToString() + "!";
                retVal = retVal + dr["USER_INFO_CITY"].ToString() + "!";
                retVal = retVal + dr["USER_INFO_POSTCODE"].ToString() + "!";
                retVal = retVal + dr["USER_INFO_COUNTRY_ID"].ToString() + "!";
                retVal = retVal + dr["USER_INFO_PHONE_NUMBER"].ToString() + "!";
                retVal = retVal + dr["USER_INFO_MOBILE_NUMBER"].ToString() + "!";
                retVal = retVal + dr["USER_INFO_EMAIL_ADDRESS"].ToString() + "!";
                retVal = retVal + dr["DATE_OF_JOIN"].ToString() + "!";
                retVal = retVal + dr["LOGIN_DATE"].ToString() + "!";
                retVal = retVal + dr["LOGOUT_DATE"].ToString() + "!";
                
            }

            // The reader is closed only on this path, after the first row has been read.
            dr.Close();

            return retVal;

        }

        #region  User Category
        /// <summary>
        /// Returns the raw result of the category procedure called with CallType "1", without
        /// checking for tables or rows.
        /// </summary>
        public DataSet getCategory()
        {
            DataSet ds = objDBAccess.RunSPReturnDataSet("[icml_UserCategory]", new SqlParameter[] { new SqlParameter("@CallType","1") });

            return ds;
        }

        /// <summary>
        /// Fills the given grid with categories and toggles the grid and the message row. When the
        /// procedure returns no tables at all, the grid's visibility is left unchanged.
        /// </summary>
        public void getCategory(DataGrid objGenericGridView, string OrderBy, string searchCondition, HtmlTableRow objRow, Label objlblMessage)
        {
            DataSet ds = objDBAccess.RunSPReturnDataSet("[icml_UserCategory]", new SqlParameter[] { new SqlParameter("@CallType", "1") });
            if (ds.Tables.Count > 0)
            {
                if (ds.Tables[0].Rows.Count > 0)
                {
                    objGenericGridView.Visible = true;
                    DataView dvCategories = ds.Tables[0].DefaultView;
                    // An empty OrderBy keeps the view in the order the procedure returned it.
                    if (OrderBy != "")
                    {
                        dvCategories.Sort = OrderBy;
                    }
                    if (searchCondition != "")
                    {
                        // Single quotes are doubled first, and the result then goes through
                        // FilterInput before it is embedded in the LIKE pattern.
                        dvCategories.RowFilter = "CATEGORY LIKE '%" + ObjDataValidation.FilterInput(searchCondition.Replace("'", "''")) + "%'";
                    }

                    if (dvCategories.Count > 0)
                    {
                        // Resets paging when the filtered rows no longer reach the current page.
                        // With PageSize 10 and CurrentPageIndex 2, page 2 starts at row 20, so a
                        // count of 20 or fewer sends the grid back to page 0.
                        if (dvCategories.Count <= objGenericGridView.CurrentPageIndex * objGenericGridView.PageSize)
                        {
                            objGenericGridView.CurrentPageIndex = 0;
                        }

                        objGenericGridView.DataSource = dvCategories;
                        objGenericGridView.DataBind();
                        objRow.Visible = false;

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

namespace BUSINESSLAYER
{
    /// <summary>
    /// stored the session informaiton
    /// </summary>
    public class Users_Info_Session
    {
        /// <summary>
        /// Stays null until a caller assigns SIDE_LINKS_TABLE.
        /// </summary>
        DataTable _side_links_table;

        string _userId = "";	// user id 
        string _userFirstName = "";	// First name 
        string _userMiddleName = "";	// Middle name 
        string _userLastName = "";	// Last name 
        string _categoryId = "";	// category Id 
        string _loginId = "";
        string _parent_link_clicked = "";
        string _parent_link_Name = "";
        string _side_link_clicked = "";
        string _rightId = "";
        string USER_CATEGORY_ID = string.Empty;
        string _temp_categoryId = "";
        /// <summary>
        /// Every string field starts as "" except this one, which defaults to "ICM".
        /// </summary>
        string _alias_name = "ICM";

        public Users_Info_Session()
        {
        }

        /// <summary>
        /// User ID
        /// </summary>
        public string USER_ID
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
            }
        }

        /// <summary>
        /// User First Name
        /// </summary>
        public string USERFIRSTNAME
        {
            get { return _userFirstName; }
            set { _userFirstName = value; }
        }

        /// <summary>
        /// User Middle Name
        /// </summary>
        public string USERMIDDLENAME
        {
            get { return _userMiddleName; }
            set { _userMiddleName = value; }
        }
        /// <summary>
        /// USER LAST NAME
        /// </summary>
        public string USERLASTNAME
        {
            get { return _userLastName; }
            set { _userLastName = value; }
        }
        
        public string CATAGORYID
        {
            get { return _categoryId; }
            set { _categoryId = value; }
        }

        public string LOGIN_ID
        {
            get { return _loginId; }
            set { _loginId = value; }
        }
        
        public string PARENT_LINK_CLICKED
        {
            get { return _parent_link_clicked; }
            set { _parent_link_clicked = value; }
        }
        
        public string PARENT_LINK_NAME
        {
            get { return _parent_link_Name; }
            set { _parent_link_Name = value; }
        }
        public string SIDE_LINK_CLICKED
        {
            get { return _side_link_clicked; }
            set { _side_link_clicked = value; }
        }

        public string RIGHTID
        {
            get { return _rightId; }
            set { _rightId = value; }
        }

        /// <summary>
        /// This property has the underscore-prefixed name, and the field behind it is the
        /// unprefixed one.
        /// </summary>
        public string _USER_CATEGORY_ID
        {
            get { return USER_CATEGORY_ID; }
            set { USER_CATEGORY_ID = value; }
        }
        
        public string TEMPCATAGORYID
        {
            get { return _temp_categoryId; }
            set { _temp_categoryId = value; }
        }

        public string ALIAS_NAME
        {
            get { return _alias_name; }
            set { _alias_name = value; }
        }

        /// <summary>
        /// Holds whatever table the caller assigns, for example a result of Fetch_SideLinks. The
        /// value is not copied.
        /// </summary>
        public DataTable SIDE_LINKS_TABLE
        {
            get { return _side_links_table; }
            set {    _side_links_table=value;  }
        }
    }
}
