/*
 * Keeps two string flags for report pages, both empty until set; User_Sessions stores one instance
 * per session.
 */
namespace BUSINESSLAYER
{
    public class Reports_Info_Session
    {
        private string IS_EDIT = "";
        private string IS_PAID = "";

        
        public string _IS_EDIT
        {
            get { return IS_EDIT; }
            set { IS_EDIT = value; }
        }

        public string _IS_PAID
        {
            get { return IS_PAID; }
            set { IS_PAID = value; }
        }
    }
}
