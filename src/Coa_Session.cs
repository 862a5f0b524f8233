/*
 * Carries per-user state for chart-of-accounts and report pages as plain string fields, each read
 * and written through a matching property with no checks or conversion. Company, financial year,
 * ledger, report range and voucher values are all strings, so callers parse dates and ids
 * themselves. Most fields start empty, but the consolidation flag and the net-off value start as
 * "0". One instance lives in the session Hashtable managed by User_Sessions, created by the first
 * GetSession("Coa_Session") call, so its values persist across requests until that entry is
 * removed or the table is replaced.
 */
using System;

namespace BUSINESSLAYER
{ 
    public class Coa_Session
    {
         #region "VARIABLES"
        /// <summary>
        /// These fields are declared together and each starts as an empty string, so the getters
        /// return null only if a caller stores null.
        /// </summary>
        private String _CompanyID="", _FyearID="", _type_id="",_headerid="",_date="";
        private String fyear_start_date = "", fyear_end_date = "";
        private String _CompanyName="";
        private String _FyearName="";
        private String _LedgerID="";
        private String _reportCommand = "";
        private String _report_start_date = "";
        private String _report_end_date = "";
        private  String _PAGE_MONTH_DATE = "";
        private  String _report_Command_Args = "";
        private string _company_ids_consolidated = "";
        /// <summary>
        /// Starts at "0" rather than empty, so a reader comparing against "0" sees the default
        /// before anything is set.
        /// </summary>
        private string _consolidated_Variable = "0";
        private string _voucherMode = "";
        private string _VoucherMessage="";
        private string _Mode="";
        private string _head_Click = "";
        private string _fyearStatus = "";
        private string _last_Click = "";
        private string _report_Id = "";
        private string _cancel = "";
        /// <summary>
        /// Also defaults to "0", like _consolidated_Variable.
        /// </summary>
        private string _netOff = "0";
        #endregion

        #region "PROPERTIES"

        public String CompanyId
        {
            get { return _CompanyID; }
            set { _CompanyID = value; }
        }

        public String FyearId
        {
            get { return _FyearID; }
            set { _FyearID = value; }
        }

        public String TypeID
        {
            get { return _type_id; }
            set { _type_id = value; }
        }

        public String HeaderID
        {
            get { return _headerid; }
            set { _headerid = value; }
        }

        /// <summary>
        /// Has no format rule; the getter returns exactly the string the caller stored.
        /// </summary>
        public String Date
        {
            get { return _date; }
            set { _date = value; }
        }

        /// <summary>
        /// The financial-year bounds are strings just like the report range below, so comparing
        /// them as dates needs parsing by the caller.
        /// </summary>
        public String Fyear_Start_Date
        {
            get { return fyear_start_date; }
            set { fyear_start_date = value; }
        }

        public String Fyear_End_Date
        {
            get { return fyear_end_date; }
            set { fyear_end_date = value; }
        }

        public String CompanyName
        {
            get { return _CompanyName; }
            set { _CompanyName = value; }
        }

        

        public String FyearName
        {
            get { return _FyearName; }
            set { _FyearName = value; }
        }

       

        public String LedgerID
        {
            get { return _LedgerID; }
            set { _LedgerID = value; }
        }

        public String Report_Command
        {
            get { return _reportCommand; }
            set { _reportCommand = value; }
        }

        public String Report_Start_Date
        {
            get { return _report_start_date; }
            set { _report_start_date= value; }
        }

        public String Report_End_Date
        {
            get { return _report_end_date; }
            set { _report_end_date = value; }
        }

        public String PAGE_MONTH_DATE
        {
            get { return _PAGE_MONTH_DATE; }
            set { _PAGE_MONTH_DATE = value; }
        }

        public String Report_Command_Args
        {
            get { return _report_Command_Args; }
            set { _report_Command_Args= value; }
        }

        /// <summary>
        /// Backed by _company_ids_consolidated as one string, so any list of ids stays in whatever
        /// joined form the caller wrote.
        /// </summary>
        public String Consolidated_Comapny_Ids
        {
            get { return _company_ids_consolidated; }
            set { _company_ids_consolidated = value; }
        }

        public String Consolidated_Variable
        {
            get { return _consolidated_Variable; }
            set { _consolidated_Variable= value; }
        }

        public String Voucher_Mode
        {
            get { return _voucherMode; }
            set { _voucherMode = value; }
        }


        public string Voucher_Message
        {
            get { return _VoucherMessage; }
            set { _VoucherMessage = value; }
        }

        /// <summary>
        /// Mode and Voucher_Mode are separate fields; setting one leaves the other unchanged.
        /// </summary>
        public string Mode
        {
            get { return _Mode; }
            set { _Mode = value; }
        }

        public String Head_Click
        {
            get { return _head_Click; }
            set { _head_Click = value; }
        }

        public string FYear_Status
        {
            get { return _fyearStatus; }
            set { _fyearStatus = value; }
        }

        public String Last_Click
        {
            get { return _last_Click; }
            set { _last_Click = value; }
        }

        public string Report_ID
        {
            get { return _report_Id; }
            set { _report_Id = value; }
        }

        public string Cancel
        {
            get { return _cancel; }
            set { _cancel = value; }
        }

        /// <summary>
        /// The default is the text "0", not a number, so callers compare or parse it as a string.
        /// </summary>
        public string NetOff
        {
            get { return _netOff; }
            set { _netOff = value; }
        }


        #endregion
    }
}
