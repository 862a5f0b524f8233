/*
 * Carries an activity id and an activity mode as two string properties. Both are empty until set
 * and are stored as given, including null.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace BUSINESSLAYER
{
    public class Account_Session
    {
        private string _ActivityId="";
        private string _ActivityMode="";

        public string ActivityId
        {
            get { return _ActivityId; }
            set { _ActivityId = value; }
        }

        public string ActivityMode
        {
            get { return _ActivityMode; }
            set { _ActivityMode = value; }
        }

    }
}
