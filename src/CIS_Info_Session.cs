/*
 * Holds four string values for CIS pages, each starting empty behind a plain get/set property;
 * User_Sessions creates one on first request and keeps it in the session.
 */
namespace BUSINESSLAYER
{
    public class CIS_Info_Session
    {
        private string IS_EDIT = "";
        private string IS_PAID = "";
        private string START_DATE = "";
        private string END_DATE = "";
        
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

        public string _START_DATE
        {
            get { return START_DATE; }
            set { START_DATE = value; }
        }

        public string _END_DATE
        {
            get { return END_DATE; }
            set { END_DATE = value; }
        }
    }
}
