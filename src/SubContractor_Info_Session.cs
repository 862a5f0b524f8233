/*
 * Holds a flat set of string and integer values behind get/set properties, with no logic beyond
 * storing and returning them. Each property reads and writes exactly one private field, so no
 * value is derived from or kept in step with any other. Every string field starts empty except the
 * deleted flag, which starts as "0", and both integer fields start at 0, so a fresh instance
 * returns these defaults until a setter runs. No setter validates, trims or converts its input, so
 * null or badly formatted text is stored exactly as given.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
namespace BUSINESSLAYER
{
    public class SubContractor_Info_Session
    {
            /// <summary>
            /// Like the next field, this integer has no initializer and so starts at 0, which
            /// callers cannot tell apart from an explicitly assigned 0.
            /// </summary>
            private int _contract_id;
        private int _contract_list_page_no;
        /// <summary>
        /// Nearly all string fields start as empty rather than null, so reading a property before
        /// it is set returns "" and string calls on the result do not throw; assigning null later
        /// replaces that guarantee.
        /// </summary>
        private string _sub_ContractorID = string.Empty;
        private string _str_Name = "";
        private string _str_suby_name = "";
        private string _str_cont_Name = "";
        private string _str_suby_id = "";
        private string _str_suby_dob = "";
        private string _str_suby_ni_number = "";
        private string _str_suby_tpin = "";
        private string _str_suby_reg_no = "";
        private string _str_suby_mobile = "";
        private string _str_suby_utr = "";
        /// <summary>
        /// The only string with a non-empty default, so a new instance reports "0" here while every
        /// other string property reads as empty.
        /// </summary>
        private string _str_suby_is_deleted = "0";
        private string _NotesId = "";
        private string _Thanks_Message = string.Empty;
        private string _Thanks_Url = string.Empty;
        private string _Notes_SubContractor = string.Empty;
        private string _search_name = string.Empty;
        /// <summary>
        /// Dates are kept as raw strings with no parsing, so any format or invalid text is accepted
        /// and interpretation is left to whoever reads the value.
        /// </summary>
        private string _start_date = string.Empty;
        private string _end_date = string.Empty;
        private string _page_name = string.Empty;
        private string _expiring_month = string.Empty;
        private string _registration_number = string.Empty;
        private string _mode = string.Empty;
        private string _edit_contract_message = string.Empty;
        /// <summary>
        /// The constructor does nothing; the field initializers above are the only setup, so every
        /// instance starts with the same defaults.
        /// </summary>
        public SubContractor_Info_Session()
        {
        }
        /// <summary>
        /// Each property below follows the same pattern: the getter returns its backing field and
        /// the setter overwrites it with no checks or side effects.
        /// </summary>
        public string SUBCONTRACTORID
        {
            get
            {
                return _sub_ContractorID;
            }
            set
            {
                _sub_ContractorID = value;
            }
        }
        public string NAME
        {
            get
            {
                return _str_Name;
            }
            set
            {
                _str_Name = value;
            }
        }
        public string SUBY_NAME
        {
            get
            {
                return _str_suby_name;
            }
            set
            {
                _str_suby_name = value;
            }
        }
        public string CONTRACTOR_NAME
        {
            get
            {
                return _str_cont_Name;
            }
            set
            {
                _str_cont_Name = value;
            }
        }
        public string SUBY_ID
        {
            get
            {
                return _str_suby_id;
            }
            set
            {
                _str_suby_id = value;
            }
        }
        public string SUBY_DOB
        {
            get
            {
                return _str_suby_dob;
            }
            set
            {
                _str_suby_dob = value;
            }
        }
        public string SUBY_NI_NUMBER
        {
            get
            {
                return _str_suby_ni_number;
            }
            set
            {
                _str_suby_ni_number = value;
            }
        }
        public string SUBY_TPIN
        {
            get
            {
                return _str_suby_tpin;
            }
            set
            {
                _str_suby_tpin = value;
            }
        }
        public string SUBY_REG_NO
        {
            get
            {
                return _str_suby_reg_no;
            }
            set
            {
                _str_suby_reg_no = value;
            }
        }
        public string SUBY_MOBILE
        {
            get
            {
                return _str_suby_mobile;
            }
            set
            {
                _str_suby_mobile = value;
            }
        }
        public string SUBY_UTR
        {
            get
            {
                return _str_suby_utr;
            }
            set
            {
                _str_suby_utr = value;
            }
        }
        /// <summary>
        /// Kept as text, not a boolean, so the setter accepts any string such as "1", "true" or
        /// null, and readers must compare against the exact text they expect.
        /// </summary>
        public string SUBY_IS_DELETED
        {
            get
            {
                return _str_suby_is_deleted;
            }
            set
            {
                _str_suby_is_deleted = value;
            }
        }
        public string NotesId
        {
            get
            {
                return _NotesId;
            }
            set
            {
                _NotesId = value;
            }
        }
        public string Thanks_Message
        {
            get
            {
                return _Thanks_Message;
            }
            set
            {
                _Thanks_Message = value;
            }
        }
        public string Thanks_Url
        {
            get
            {
                return _Thanks_Url;
            }
            set
            {
                _Thanks_Url = value;
            }
        }
        public string Notes_SubContractor
        {
            get
            {
                return _Notes_SubContractor;
            }
            set
            {
                _Notes_SubContractor = value;
            }
        }
        /// <summary>
        /// Returns 0 until set, because the backing field is an uninitialized int.
        /// </summary>
        public int CONTRACTID
        {
            get
            {
                return _contract_id;
            }
            set
            {
                _contract_id = value;
            }
        }
        /// <summary>
        /// Stored as given, with no lower bound, so zero or negative values are kept unchanged.
        /// </summary>
        public int CONTRACT_PAGE_NO
        {
            get
            {
                return _contract_list_page_no;
            }
            set
            {
                _contract_list_page_no = value;
            }
        }
        public string SEARCH_NAME
        {
            get
            {
                return _search_name;
            }
            set
            {
                _search_name = value;
            }
        }
        /// <summary>
        /// Like END_DATE, this returns the stored text unchanged; comparing two such values as
        /// strings orders them by characters, not by date.
        /// </summary>
        public string START_DATE
        {
            get
            {
                return _start_date;
            }
            set
            {
                _start_date = value;
            }
        }
        public string END_DATE
        {
            get
            {
                return _end_date;
            }
            set
            {
                _end_date = value;
            }
        }
        public string PAGE_NAME
        {
            get
            {
                return _page_name;
            }
            set
            {
                _page_name = value;
            }
        }
        public string EXPIRING_MONTH
        {
            get
            {
                return _expiring_month;
            }
            set
            {
                _expiring_month = value;
            }
        }
        public string REGISTRATION_NUMBER
        {
            get
            {
                return _registration_number;
            }
            set
            {
                _registration_number = value;
            }
        }
        /// <summary>
        /// Free text with no fixed set of allowed values, so any string, including one that no
        /// reader handles, can be stored.
        /// </summary>
        public string MODE
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
            }
        }
        /// <summary>
        /// Starts empty, so a reader that shows this text only when it is non-empty shows nothing
        /// until a value has been set.
        /// </summary>
        public string EDIT_CONTRACT_MESSAGE
        {
            get
            {
                return _edit_contract_message;
            }
            set
            {
                _edit_contract_message = value;
            }
        }
    }
}
