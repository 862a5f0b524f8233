/*
 * Holds company editing values as plain get/set properties with no logic: an edit flag, a company
 * formation id, a company id and a page address. Both ids start at "-1" and the flag and address
 * start empty, so an unset instance can be recognised by those values.
 */
using System.Data.SqlClient;
using System.Data.Sql;
using DataAccess;

namespace BUSINESSLAYER
{
    public class CompanyInformation_Info_Session
    {
        private string IS_COMPANY_EDIT = string.Empty;
        private string COMPANYFORMATION_ID = "-1";
        private string _company_id = "-1";
        private string _Page_Address = "";

        public string _IS_COMPANY_EDIT
        {
            set { IS_COMPANY_EDIT = value; }
            get { return IS_COMPANY_EDIT; }
        }
        public string _COMPANYFORMATION_ID
        {
            set { COMPANYFORMATION_ID = value; }
            get { return COMPANYFORMATION_ID; }
        }
        public string COMPANY_ID
        {
            set { _company_id = value; }
            get { return _company_id; }
        }

        public string PAGE_ADDRESS
        {
            set { _Page_Address = value; }
            get { return _Page_Address; }

        }
        public CompanyInformation_Info_Session()
        {
        }
    }
}
