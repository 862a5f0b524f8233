/*
 * Holds a single profile id string, which is empty until assigned and stored without checks.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace BUSINESSLAYER
{
    public class User_Profile_Session
    {
        private string _profile_Id = "";
        public string PROFILE_ID
        {
            get { return _profile_Id; }
            set { _profile_Id = value; }
        }
    }
}
