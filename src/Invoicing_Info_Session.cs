/*
 * Holds a set of values as plain get/set properties over private fields, with no methods,
 * validation or links between properties. Values stay as set until a caller overwrites them;
 * nothing here resets, computes or cross-checks them. Defaults come only from field initializers:
 * most strings start as "", several start as "0" or "0.00", ints start at 0, bools at false and
 * DateTimes at DateTime.MinValue. The DataSet, the DataTables and SUPPLIER_PAYMENT_LIST start as
 * null.
 */
using System;
using System.Data;

namespace BUSINESSLAYER
{
    public class Invoicing_Info_Session
    {
        /// <summary>
        /// Setters accept null, so although every string field here but one starts non-null,
        /// readers cannot rely on that once a caller has assigned values.
        /// </summary>
        private string _company_name = "";
        public string COMPANY_NAME
        {
            get { return _company_name; }
            set { _company_name = value; }
        }
        /// <summary>
        /// Int fields without an initializer, such as this one, read 0 until set, so a reader
        /// cannot tell an unset value from an assigned 0.
        /// </summary>
        private int _sub_ContractorID;
        public int SUBCONTRACTORID
        {
            get { return _sub_ContractorID; }
            set { _sub_ContractorID = value; }
        }

        /// <summary>
        /// COMPANYID is an int, while INVOICING_COMPANY_ID further down is a string starting at
        /// "0". The two are separate fields, and setting one leaves the other unchanged.
        /// </summary>
        private int _companyID;
        public int COMPANYID
        {
            get { return _companyID; }
            set { _companyID = value; }
        }
        private string _FyearID = "";
        public string FyearId
        {
            get { return _FyearID; }
            set { _FyearID = value; }
        }

        /// <summary>
        /// The string financial-year dates and the DateTime pair below are separate fields.
        /// Assigning Fyear_Start_Date does not update Fyear_Start_DateTime or the reverse, so
        /// callers must set both when both are read.
        /// </summary>
        private string fyear_start_date = "";
        public string Fyear_Start_Date
        {
            get { return fyear_start_date; }
            set { fyear_start_date = value; }
        }

        private string fyear_end_date = "";
        public string Fyear_End_Date
        {
            get { return fyear_end_date; }
            set { fyear_end_date = value; }
        }


        private string _fyearStatus = "";
        public string FYear_Status
        {
            get { return _fyearStatus; }
            set { _fyearStatus = value; }
        }

        private string _FyearName = "";
        public string FyearName
        {
            get { return _FyearName; }
            set { _FyearName = value; }
        }

        /// <summary>
        /// Reads DateTime.MinValue until assigned.
        /// </summary>
        private DateTime fyear_start_date_time;
        public DateTime Fyear_Start_DateTime
        {
            get { return fyear_start_date_time; }
            set { fyear_start_date_time = value; }
        }

        private DateTime fyear_end_date_time;
        public DateTime Fyear_End_DateTime
        {
            get { return fyear_end_date_time; }
            set { fyear_end_date_time = value; }
        }

        private string _mode = string.Empty;
        public string MODE
        {
            get { return _mode; }
            set { _mode = value; }
        }

        private int _contractorID;
        public int CONTRACTORID
        {
            get { return _contractorID; }
            set { _contractorID = value; }
        }
        
        private bool _ISCREDIT;
        public bool ISCREDIT
        {
            get { return _ISCREDIT; }
            set { _ISCREDIT = value; }
        }
        private int _invoiceID;
        public int INVOICEID
        {
            get { return _invoiceID; }
            set { _invoiceID = value; }
        }
        /// <summary>
        /// The SEARCH_ properties hold their own invoice number, contractor, sub-contractor, type
        /// and status values, independent of the similarly named CONTRACTORID, INVOICE_TYPE and
        /// STATUS.
        /// </summary>
        private string _search_invoice_number = string.Empty;
        public string SEARCH_INVOICE_NUMBER
        {
            get { return _search_invoice_number; }
            set { _search_invoice_number = value; }
        }

        private int _search_contractor_id;
        public int SEARCH_CONTRACTOR_ID
        {
            get { return _search_contractor_id; }
            set { _search_contractor_id = value; }
        }


        private int _search_sub_contractor_id;
        public int SEARCH_SUB_CONTRACTOR_ID
        {
            get { return _search_sub_contractor_id; }
            set { _search_sub_contractor_id = value; }
        }

        private int _search_invoice_type;
        public int SEARCH_INVOICE_TYPE
        {
            get { return _search_invoice_type; }
            set { _search_invoice_type = value; }
        }
        private string _search_status = string.Empty;
        public string SEARCH_STATUS
        {
            get { return _search_status; }
            set { _search_status = value; }
        }
        private string _contractorname = string.Empty;
        public string CONTRACTORNAME
        {
            get { return _contractorname; }
            set { _contractorname = value; }
        }

        /// <summary>
        /// The invoice count is kept as a string, not an int, and starts as "".
        /// </summary>
        private string _no_of_invoices = string.Empty;
        public string NO_OF_INVOICES
        {
            get { return _no_of_invoices; }
            set { _no_of_invoices = value; }
        }

        private int _SUPPLIERID;
        public int SUPPLIERID
        {
            get { return _SUPPLIERID; }
            set { _SUPPLIERID = value; }
        }
        private int _SUPPLIER_INVOICE_ID;
        public int SUPPLIER_INVOICE_ID
        {
            get { return _SUPPLIER_INVOICE_ID; }
            set { _SUPPLIER_INVOICE_ID = value; }
        }

        private string _Date_From = string.Empty;
        public string Date_From
        {
            get { return _Date_From; }
            set { _Date_From = value; }
        }

        private string _Date_To = string.Empty;
        public string Date_To
        {
            get { return _Date_To; }
            set { _Date_To = value; }
        }

        /// <summary>
        /// Price bounds are strings starting as "", unlike the int counters below; no parsing
        /// happens here.
        /// </summary>
        private string _Price_From = "";
        public string Price_From
        {
            get { return _Price_From; }
            set { _Price_From = value; }
        }

        private string _Price_To = "";
        public string Price_To
        {
            get { return _Price_To; }
            set { _Price_To = value; }
        }
        /// <summary>
        /// Fully_Paid, Partly_Paid, UnPaid and Canceled, like the matched and authorized counters
        /// further down, are plain ints with no code here that fills or totals them.
        /// </summary>
        private int _Fully_Paid;

        public int Fully_Paid
        {
            get { return _Fully_Paid; }
            set { _Fully_Paid = value; }
        }
        
        private int _Partly_Paid;

        public int Partly_Paid
        {
            get { return _Partly_Paid; }
            set { _Partly_Paid = value; }
        }
        
        private int _UnPaid;

        public int UnPaid
        {
            get { return _UnPaid; }
            set { _UnPaid = value; }
        }
        
        private int _Canceled;
        public int Canceled
        {
            get { return _Canceled; }
            set { _Canceled = value; }
        }
        private string _STATUS = string.Empty;

        public string STATUS
        {
            get { return _STATUS; }
            set { _STATUS = value; }
        }
        private int _UNMATCHED;

        public int UNMATCHED
        {
            get { return _UNMATCHED; }
            set { _UNMATCHED = value; }
        }

        private int _Partly_Matched;

        public int PARTLY_MATCHED
        {
            get { return _Partly_Matched; }
            set { _Partly_Matched = value; }
        }

        private int _Fully_Matched;

        public int FULLY_MATCHED
        {
            get { return _Fully_Matched; }
            set { _Fully_Matched = value; }
        }
        private int _INVOICE_TYPE;

        public int INVOICE_TYPE
        {
            get { return _INVOICE_TYPE; }
            set { _INVOICE_TYPE = value; }
        }
        /// <summary>
        /// Reference-typed properties such as this DataSet start null and are stored by reference.
        /// The holder and the caller therefore share the same object, and later edits to it show
        /// through here.
        /// </summary>
        private DataSet _sub_contractor_dataset;

        public DataSet SUBCONTRACTOR_DATASET
        {
            get { return _sub_contractor_dataset; }
            set { _sub_contractor_dataset = value; }
        }
        /// <summary>
        /// The only string field without an initializer, so it reads null rather than "" until set.
        /// </summary>
        private string _supplier_Payment_List;

        public string SUPPLIER_PAYMENT_LIST
        {
            get { return _supplier_Payment_List; }
            set { _supplier_Payment_List = value; }
        }

        private DataTable _uploaded_data;
        public DataTable UPLOADED_DATA_DATATABLE
        {
            get { return _uploaded_data; }
            set { _uploaded_data = value; }
        }
        private string _selected_list = string.Empty;
        public string SELECTED_LIST
        {
            get { return _selected_list; }
            set { _selected_list = value; }
        }

        private int _Credit_Note_Id;

        public int CREDITNOTEID
        {
            get { return _Credit_Note_Id; }
            set { _Credit_Note_Id = value; }
        }

        private string _INVOICE_FOR = "";
        public string INVOICE_FOR
        {
            get { return _INVOICE_FOR; }
            set { _INVOICE_FOR = value; }
        }

        private string _INVOICENUMBER = string.Empty;
        public string INVOICENUMBER
        {
            get { return _INVOICENUMBER; }
            set { _INVOICENUMBER = value; }
        }

        private int _USERTYPE;
        public int USERTYPE
        {
            set { _USERTYPE = value; }
            get { return _USERTYPE; }
        }

        private string _Subcontractorname = string.Empty;
        public string SUBCONTRACTORNAME
        {
            get { return _Subcontractorname; }
            set { _Subcontractorname = value; }
        }

        /// <summary>
        /// SAVEFLAG starts false and nothing here sets it.
        /// </summary>
        private bool _SAVEFLAG;
        public bool SAVEFLAG
        {
            get { return _SAVEFLAG; }
            set { _SAVEFLAG = value; }
        }
        private string _redirect_mode = "";
        public string REDIRECT_MODE
        {
            get { return _redirect_mode; }
            set { _redirect_mode = value; }
        }

        /// <summary>
        /// SEARCH_EXISTS and SEARCH_NOT_EXISTS are two independent DataTable slots; neither is
        /// derived from the other or from the search values above.
        /// </summary>
        private System.Data.DataTable _search_exists;
        public System.Data.DataTable SEARCH_EXISTS
        {
            get { return _search_exists; }
            set { _search_exists = value; }
        }

        private System.Data.DataTable _search_not_exists;
        public System.Data.DataTable SEARCH_NOT_EXISTS
        {
            get { return _search_not_exists; }
            set { _search_not_exists = value; }
        }

        private string _Record_Type = "";
        public string Record_Type
        {
            get { return _Record_Type; }
            set { _Record_Type = value; }
        }

        /// <summary>
        /// Holds the VAT rate as text with a "0.00" default, so any arithmetic needs a parse by the
        /// reader.
        /// </summary>
        private string _contractor_vat_rate = "0.00";
        public string CONTRACTOR_VAT_RATE
        {
            get { return _contractor_vat_rate; }
            set { _contractor_vat_rate = value; }
        }

        /// <summary>
        /// This display string also defaults to "0.00", as does SUBY_REF_ID_DISPLAY below.
        /// </summary>
        private string _suby_name_display = "0.00";
        public string SUBY_NAME_DISPLAY
        {
            get { return _suby_name_display; }
            set { _suby_name_display = value; }
        }

        private string _suby_ref_id_display = "0.00";
        public string SUBY_REF_ID_DISPLAY
        {
            get { return _suby_ref_id_display; }
            set { _suby_ref_id_display = value; }
        }


        /// <summary>
        /// The three authorization counters follow the same rule as the paid and matched ones: ints
        /// at 0 with no logic attached.
        /// </summary>
        private int _unauthorized;

        public int UNAUTHORIZED
        {
            get { return _unauthorized; }
            set { _unauthorized = value; }
        }
        private int _partly_authorized;

        public int PARTLY_AUTHORIZED
        {
            get { return _partly_authorized; }
            set { _partly_authorized = value; }
        }
        private int _fully_authorized;

        public int FULLY_AUTHORIZED
        {
            get { return _fully_authorized; }
            set { _fully_authorized = value; }
        }

        /// <summary>
        /// Both this and DR_CR_INVOICE_ID default to the string "0" rather than "", so an
        /// empty-string check will not detect an unset value here.
        /// </summary>
        private string _invoicing_company_id = "0";
        public string INVOICING_COMPANY_ID
        {
            get { return _invoicing_company_id; }
            set { _invoicing_company_id = value; }
        }

        private string _dr_cr_invoice_id = "0";
        public string DR_CR_INVOICE_ID
        {
            get { return _dr_cr_invoice_id; }
            set { _dr_cr_invoice_id = value; }
        }

    }
}
