/*
 * Holds page and search state in eleven get/set properties, each a direct wrapper over a private
 * field with a default and no checks, so whatever is assigned, including null, is returned
 * unchanged.
 */
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace BUSINESSLAYER
{
    public class Setup_Info_Session
    {
        /// <summary>
        /// Starts as null, so readers must handle a missing view until one is assigned.
        /// </summary>
        private System.Data.DataView _common_table = null;
        public System.Data.DataView COMMON_TABLE
        {
            get { return _common_table; }
            set { _common_table = value; }
        }

        /// <summary>
        /// Defaults to 0; no range is enforced, so negative values pass through.
        /// </summary>
        private int _page_no = 0;
        public int PAGE_NO
        {
            get { return _page_no; }
            set { _page_no = value; }
        }

        private int _status = 0;     
        public int STATUS
        {
            get { return _status; }
            set { _status = value; }
        }

        private string _search_value = "";
        public string SEARCH_VALUE
        {
            get { return _search_value; }
            set { _search_value = value; }
        }

        /// <summary>
        /// These ids are strings that default to "0" rather than empty, so an id that was never set
        /// reads as the text 0.
        /// </summary>
        private string _narration_id = "0";
        public string NARRATION_ID
        {
            get { return _narration_id; }
            set { _narration_id = value; }
        }

        private string _starterpack_id = "0";
        public string STARTERPACK_ID
        {
            get { return _starterpack_id; }
            set { _starterpack_id = value; }
        }

        /// <summary>
        /// Defaults to empty, unlike the id fields above.
        /// </summary>
        private string _mode = string.Empty;
        public string MODE
        {
            get { return _mode; }
            set { _mode = value; }
        }
        
        /// <summary>
        /// This id is an int, unlike the string ids above, and defaults to 0.
        /// </summary>
        private int _template_contractor_id = 0;
        public int TEMPLATE_CONTRACTOR_ID
        {
            get { return _template_contractor_id; }
            set { _template_contractor_id = value; }
        }

        private string _template_contractor_name = "";
        public string TEMPLATE_CONTRACTOR_NAME
        {
            get { return _template_contractor_name; }
            set { _template_contractor_name = value; }
        }

        private string _search_name = "";
        public string SEARCH_NAME
        {
            get { return _search_name; }
            set { _search_name = value; }
        }

        /// <summary>
        /// Unlike NARRATION_ID and STARTERPACK_ID, this id defaults to empty rather than "0".
        /// </summary>
        private string _paymentType_ID = "";
        public string PAYMENTTYPE_ID
        {
            get { return _paymentType_ID; }
            set { _paymentType_ID = value; }
        }

    }
}
