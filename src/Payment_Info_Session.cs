/*
 * Holds values for payment, receipt, invoice, bank statement, financial year and import screens in
 * one object with no behaviour of its own. Every property is a plain get and set over its own
 * field, with no validation, conversion or link between properties. A value stays until it is
 * overwritten. Starting values come from field initializers. Many numeric-looking strings start at
 * "0" and text starts empty. Tables and data sets start at null, bools at false, and the int and
 * DateTime fields at their type defaults.
 */
using System;
using System.Data;
using System.Web;

namespace BUSINESSLAYER
{
/// <summary>
/// Amounts, ids and flags are kept as strings, so callers parse them and must handle whatever text
/// was stored.
/// </summary>
public class Payment_Info_Session
{
    /// <summary>
    /// The thanks message and URL start empty rather than null.
    /// </summary>
    string _Thanks_Message = string.Empty;
    string _Thanks_Url = string.Empty;

    public string Thanks_Message
    {
        get { return _Thanks_Message; }
        set { _Thanks_Message = value; }
    }
    public string Thanks_Url
    {
        get { return _Thanks_Url; }
        set { _Thanks_Url = value; }
    }

    /// <summary>
    /// Null until assigned. The same holds for Deduction_Table, Payment_Line_Tables, Invoice_Table,
    /// SORT_DATASET, Supplier_Payment_Table and Import_Table, so readers must check for null.
    /// </summary>
    private DataTable _Parse_dTable;
    public DataTable Parse_dTable
    {
        get { return _Parse_dTable; }
        set { _Parse_dTable = value; }
    }

    private string _File_Id = string.Empty;
    public string File_Id
    {
        get { return _File_Id; }
        set { _File_Id = value; }
    }

    /// <summary>
    /// Id-like values such as this one and Invoice_Id start at "0", which is what they read before
    /// any assignment.
    /// </summary>
    string _Company_Id = "0";
    public string Company_Id
    {
        get { return _Company_Id; }
        set { _Company_Id = value; }
    }

    string _Company_Name = "";
    public string Company_Name
    {
        get { return _Company_Name; }
        set { _Company_Name = value; }
    }

    string _Contractor_Name = "";
    public string Contractor_Name
    {
        get { return _Contractor_Name; }
        set { _Contractor_Name = value; }
    }

    string _Invoice_Id = "0";
    public string Invoice_Id
    {
        get { return _Invoice_Id; }
        set { _Invoice_Id = value; }
    }

    /// <summary>
    /// The property name Rcpt_Amount differs from its field _Recpt_Amnt, so trace uses by the
    /// property name.
    /// </summary>
    string _Recpt_Amnt = "0";
    public string Rcpt_Amount
    {
        get { return _Recpt_Amnt; }
        set { _Recpt_Amnt = value; }
    }

    string _Inv_Amnt = "0";
    public string Inv_Amount
    {
        get { return _Inv_Amnt; }
        set { _Inv_Amnt = value; }
    }

    /// <summary>
    /// Sub_Gross_Amount, like Inv_Amount and Rcpt_Amount, starts at "0" and is stored as text.
    /// </summary>
    string _Sub_Gross_Amount = "0";
    public string Sub_Gross_Amount
    {
        get { return _Sub_Gross_Amount; }
        set { _Sub_Gross_Amount = value; }
    }

    string _Authorise = "0"; //0:Unchecked 1:checked
    public string Authorise
    {
        get { return _Authorise; }
        set { _Authorise = value; }
    }
    string _Authorise_Value = "0";
    public string Authorise_Value
    {
        get { return _Authorise_Value; }
        set { _Authorise_Value = value; }
    }

    string _Percentage = "0";
    public string Percentage
    {
        get { return _Percentage; }
        set { _Percentage = value; }
    }

    string _Status = "";
    public string Status
    {
        get { return _Status; }
        set { _Status = value; }
    }

    private string _ContractorId = "";
    public string ContractorId
    {
        get { return _ContractorId; }
        set { _ContractorId = value; }
    }

    /// <summary>
    /// Holds a whole DataSet rather than one table, so callers pick the table they need.
    /// </summary>
    DataSet _Deduction_Table;
    public DataSet Deduction_Table
    {
        get { return _Deduction_Table; }
        set { _Deduction_Table = value; }
    }

    /// <summary>
    /// Starts empty, so code that tests it for "0" or "1" finds neither until it is set.
    /// </summary>
    string _IsDeduction_Edited = "";
    public string IsDeduction_Edited
    {
        get { return _IsDeduction_Edited; }
        set { _IsDeduction_Edited = value; }
    }

    DataSet _Payment_Line_Tables;
    public DataSet Payment_Line_Tables
    {
        get { return _Payment_Line_Tables; }
        set { _Payment_Line_Tables = value; }
    }

    /// <summary>
    /// No initializer, so PAYMENT_LIST and PYMENT_TYPE return null, not an empty string, until set.
    /// </summary>
    private string _Payment_List;
    public string PAYMENT_LIST
    {
        get { return _Payment_List; }
        set { _Payment_List = value; }
    }

    private string _payment_Type;
    public string PYMENT_TYPE
    {
        get { return _payment_Type; }
        set { _payment_Type = value; }
    }

    /// <summary>
    /// Starts at "0" like the other amount strings.
    /// </summary>
    private string _balance_Amount = "0";
    public string balance_Amount
    {
        get { return _balance_Amount; }
        set { _balance_Amount = value; }
    }

    /// <summary>
    /// isApplied and ischecked start false.
    /// </summary>
    private bool _isApplied;
    public bool isApplied
    {
        get { return _isApplied; }
        set { _isApplied = value; }
    }

    private DataTable _Invoice_Table;
    public DataTable Invoice_Table
    {
        get { return _Invoice_Table; }
        set { _Invoice_Table = value; }
    }

    private bool _ischecked;
    public bool ischecked
    {
        get { return _ischecked; }
        set { _ischecked = value; }
    }


    private string _Inv_No = "";
    public string Inv_No
    {
        get { return _Inv_No; }
        set { _Inv_No = value; }
    }


    DataSet _sort_dataset;
    public DataSet SORT_DATASET
    {
        get { return _sort_dataset; }
        set { _sort_dataset = value; }
    }

    /// <summary>
    /// SELECTED_ID reads and writes the field _ID and starts at 0.
    /// </summary>
    int _ID;
    public int SELECTED_ID
    {
        get { return _ID; }
        set { _ID = value; }
    }

    /// <summary>
    /// Supplier_Payment_Table is backed by the field _Payment_Table.
    /// </summary>
    DataTable _Payment_Table;
    public DataTable Supplier_Payment_Table
    {
        get { return _Payment_Table; }
        set { _Payment_Table = value; }
    }

    /// <summary>
    /// The bank statement id, statement id and statement type start empty.
    /// </summary>
    private string _Bank_Statement_BankId = "";
    public string Bank_Statement_BankId
    {
        get { return _Bank_Statement_BankId; }
        set { _Bank_Statement_BankId = value; }
    }

    private string _Selected_Statement_Id = "";
    public string Selected_Statement_Id
    {
        get { return _Selected_Statement_Id; }
        set { _Selected_Statement_Id = value; }
    }

    private string _Selected_Statement_Type = "";
    public string Selected_Statement_Type
    {
        get { return _Selected_Statement_Type; }
        set { _Selected_Statement_Type = value; }
    }

    /// <summary>
    /// "0" means view only and "1" means edit. Any other value is
    /// passed through unchanged.
    /// </summary>
    private string _Selected_Statement_Edit = "0"; //0:No edit 1:Edit
    public string Selected_Statement_Edit
    {
        get { return _Selected_Statement_Edit; }
        set { _Selected_Statement_Edit = value; }
    }

    /// <summary>
    /// Starts at "0" like the other edit markers.
    /// </summary>
    private string _pdd_edit_id = "0";
    public string PDD_EDIT_ID
    {
        get { return _pdd_edit_id; }
        set { _pdd_edit_id = value; }
    }

    private string _ToValueDate = "";
    public string ToValueDate
    {
        get { return _ToValueDate; }
        set { _ToValueDate = value; }
    }

    private string _FromValueDate = "";
    public string FromValueDate
    {
        get { return _FromValueDate; }
        set { _FromValueDate = value; }
    }

    /// <summary>
    /// Starts as "0.00" rather than "0" or empty.
    /// </summary>
    private string _SearchedAmt = "0.00";
    public string SearchedAmt
    {
        get { return _SearchedAmt; }
        set { _SearchedAmt = value; }
    }

    /// <summary>
    /// The receipt, payment, unmatched and matched flags start at "1", while IsChequePayment starts
    /// at "0".
    /// </summary>
    private string _IsReceiptChecked = "1";
    public string IsReceiptChecked
    {
        get { return _IsReceiptChecked; }
        set { _IsReceiptChecked = value; }
    }

    private string _IsPaymentChecked = "1";
    public string IsPaymentChecked
    {
        get { return _IsPaymentChecked; }
        set { _IsPaymentChecked = value; }
    }

    private string _IsUnmatchedChecked = "1";
    public string IsUnmatchedChecked
    {
        get { return _IsUnmatchedChecked; }
        set { _IsUnmatchedChecked = value; }
    }

    private string _IsMatchedChecked = "1";
    public string IsMatchedChecked
    {
        get { return _IsMatchedChecked; }
        set { _IsMatchedChecked = value; }
    }

    private string _IsChequePayment = "0";
    public string IsChequePayment
    {
        get { return _IsChequePayment; }
        set { _IsChequePayment = value; }
    }

    /// <summary>
    /// The field is public, so it can be changed directly as well as through Narration. Both read
    /// the same storage.
    /// </summary>
    public string _Narration = "";
    public string Narration
    {
        get { return _Narration; }
        set { _Narration = value; }
    }

    private string _FyearID = "";
    public string FyearId
    {
        get { return _FyearID; }
        set { _FyearID = value; }
    }

    /// <summary>
    /// The financial-year start and end are kept twice, as text here and as DateTime below. The two
    /// pairs are independent, so setting one does not update the other.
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
    /// DateTime.MinValue until assigned.
    /// </summary>
    private System.DateTime fyear_start_date_time;
    public System.DateTime Fyear_Start_DateTime
    {
        get { return fyear_start_date_time; }
        set { fyear_start_date_time = value; }
    }

    private System.DateTime fyear_end_date_time;
    public System.DateTime Fyear_End_DateTime
    {
        get { return fyear_end_date_time; }
        set { fyear_end_date_time = value; }
    }

    private string _match_type = "";
    public string MATCH_TYPE
    {
        get { return _match_type; }
        set { _match_type = value; }
    }

    /// <summary>
    /// InvContractorName, InvNum and InvAmt are separate from Contractor_Name, Inv_No and
    /// Inv_Amount above, and nothing links them.
    /// </summary>
    private string _InvContractorName = "";
    public string InvContractorName
    {
        get { return _InvContractorName; }
        set { _InvContractorName = value; }
    }

    private string _InvNum = "";
    public string InvNum
    {
        get { return _InvNum; }
        set { _InvNum = value; }
    }

    private string _InvAmt = "";
    public string InvAmt
    {
        get { return _InvAmt; }
        set { _InvAmt = value; }
    }

    /// <summary>
    /// The receipt text, amount and date range are plain strings with no date or number checking.
    /// </summary>
    private string _ReceiptString = "";
    public string ReceiptString
    {
        get { return _ReceiptString; }
        set { _ReceiptString = value; }
    }

    private string _ReceiptAmt = "";
    public string ReceiptAmt
    {
        get { return _ReceiptAmt; }
        set { _ReceiptAmt = value; }
    }

    private string _ReceiptFrmDate = "";
    public string ReceiptFrmDate
    {
        get { return _ReceiptFrmDate; }
        set { _ReceiptFrmDate = value; }
    }

    private string _ReceiptToDate = "";
    public string ReceiptToDate
    {
        get { return _ReceiptToDate; }
        set { _ReceiptToDate = value; }
    }

    /// <summary>
    /// Each Dummy and Real pair is stored separately, and no property here compares or copies
    /// between them.
    /// </summary>
    private string _DummySubyName = "";
    public string DummySubyName
    {
        get { return _DummySubyName; }
        set { _DummySubyName = value; }
    }

    private string _RealSubyName = "";
    public string RealSubyName
    {
        get { return _RealSubyName; }
        set { _RealSubyName = value; }
    }

    private string _DummyRegNo = "";
    public string DummyRegNo
    {
        get { return _DummyRegNo; }
        set { _DummyRegNo = value; }
    }

    private string _RealRegNo = "";
    public string RealRegNo
    {
        get { return _RealRegNo; }
        set { _RealRegNo = value; }
    }

    private string _DummyResult = "";
    public string DummyResult
    {
        get { return _DummyResult; }
        set { _DummyResult = value; }
    }

    /// <summary>
    /// Null until assigned.
    /// </summary>
    private DataTable _Import_Table;
    public DataTable Import_Table
    {
        get { return _Import_Table; }
        set { _Import_Table = value; }
    }
}
}
