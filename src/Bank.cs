/*
 * Wraps one stored procedure and a few fixed SQL queries. Method arguments become SqlParameter
 * arrays that go to a single DBAccess object, created once per Bank instance. Read methods return
 * the DataTable from the data layer unchanged. The three save methods read a SUCCESS column from
 * the first result row and return it as an int, or 0 when no row comes back. Each procedure call
 * carries a CallType value that this class passes through without interpreting, so one procedure
 * serves lookups, searches, saves and deletes.
 */
using System;
using System.Data;

using System.Web;
using System.Web.Security;

using System.Web.UI;
using System.Web.UI.WebControls;

using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Data.SqlClient;

using DataAccess;


namespace BUSINESSLAYER {
    public class Bank {

        /// <summary>
        /// Data-access helper created in the constructor and shared by every method of this
        /// instance; no method replaces it.
        /// </summary>
        DBAccess objDBAccess;

        public Bank() {

            this.objDBAccess = new DBAccess();
        }

        /// <summary>
        /// Sends only MASTER_ID and CallType, and passes back whatever table the procedure selects
        /// for that pair.
        /// </summary>
        public DataTable GetBankDetails(string strMasterID, string CallType) {
            SqlParameter[] Params = { new SqlParameter("@MASTER_ID", strMasterID), 
									  new SqlParameter("@CallType", CallType) };
            return this.objDBAccess.RunSPReturnDataTable("teltatix_spBankDetails", Params);
        }

        /// <summary>
        /// Saves a bank record linked to MASTER_ID. Values are sent exactly as given, without
        /// trimming, so surrounding spaces reach the database.
        /// </summary>
        public int SaveBankDetails(string BANK_ID, string MASTER_ID, string ACC_TYPE, string SORT_CODE, string SWIFT_CODE, string BIC, string CHAPS, string BACS, string INTERNATIONAL, string ACC_NAME, string BANK_NAME, string ACC_NUMBER, string ROLL_NUMBER, string ADDRESS_1, string ADDRESS_2, string ADDRESS_3, string CITY, string POSTCODE, string COUNTRY_ID, string ISACTIVE, string CallType) {
            int Returnvalue = 0;


            SqlParameter[] Params = { new SqlParameter("@BANK_ID", BANK_ID),
									  new SqlParameter("@MASTER_ID", MASTER_ID),
									  new SqlParameter("@ACC_TYPE", ACC_TYPE),
									  new SqlParameter("@SORT_CODE", SORT_CODE),
									  new SqlParameter("@SWIFT_CODE", SWIFT_CODE),
									  new SqlParameter("@BIC", BIC),
									  new SqlParameter("@CHAPS", CHAPS),
									  new SqlParameter("@BACS", BACS),
									  new SqlParameter("@INTERNATIONAL", INTERNATIONAL),
									  new SqlParameter("@ACC_NAME", ACC_NAME),
									  new SqlParameter("@BANK_NAME", BANK_NAME),
									  new SqlParameter("@ACC_NUMBER", ACC_NUMBER),
									  new SqlParameter("@ROLL_NUMBER", ROLL_NUMBER),
									  new SqlParameter("@ADDRESS_1", ADDRESS_1),
									  new SqlParameter("@ADDRESS_2", ADDRESS_2),
									  new SqlParameter("@ADDRESS_3", ADDRESS_3),
									  new SqlParameter("@CITY", CITY),
									  new SqlParameter("@POSTCODE", POSTCODE),
									  new SqlParameter("@COUNTRY_ID", COUNTRY_ID),
									  new SqlParameter("@ISACTIVE", ISACTIVE),												  
									  new SqlParameter("@CallType", CallType) };

            DataTable dtResult = this.objDBAccess.RunSPReturnDataTable("[teltatix_spBankDetails]", Params);
            // With no rows the result stays 0. Otherwise the first row's SUCCESS value is parsed
            // as a 16-bit integer: "1" gives 1, while an empty, non-numeric or out-of-range value
            // throws instead of returning.
            if (dtResult.Rows.Count > 0) {
                Returnvalue = short.Parse(dtResult.Rows[0]["SUCCESS"].ToString());
            }

            return Returnvalue;
        }
        /// <summary>
        /// Saves an internal bank record, sending USER_ID instead of MASTER_ID and no INTERNATIONAL
        /// value. The result is read as in SaveBankDetails: 0 on no rows, else the parsed SUCCESS
        /// value.
        /// </summary>
        public int SaveInternalBankDetails(string BANK_ID, string ACC_TYPE, string SORT_CODE, string SWIFT_CODE, string BIC, string CHAPS, string BACS, string ACC_NAME, string BANK_NAME, string ACC_NUMBER, string ROLL_NUMBER, string ADDRESS_1, string ADDRESS_2, string ADDRESS_3, string CITY, string POSTCODE, string COUNTRY_ID, string ISACTIVE, string USER_ID, string CallType) {
            int Returnvalue = 0;


            // The text fields are trimmed before sending, so a null in any of them throws
            // NullReferenceException. BANK_ID, COUNTRY_ID, ISACTIVE, USER_ID and CallType are
            // passed as given.
            SqlParameter[] Params = { new SqlParameter("@BANK_ID", BANK_ID),
									  new SqlParameter("@ACC_TYPE", ACC_TYPE.Trim()),
									  new SqlParameter("@SORT_CODE", SORT_CODE.Trim()),
									  new SqlParameter("@SWIFT_CODE", SWIFT_CODE.Trim()),
									  new SqlParameter("@BIC", BIC.Trim()),
									  new SqlParameter("@CHAPS", CHAPS.Trim()),
									  new SqlParameter("@BACS", BACS.Trim()),
									  new SqlParameter("@ACC_NAME", ACC_NAME.Trim()),
									  new SqlParameter("@BANK_NAME", BANK_NAME.Trim()),
									  new SqlParameter("@ACC_NUMBER", ACC_NUMBER.Trim()),
									  new SqlParameter("@ROLL_NUMBER", ROLL_NUMBER.Trim()),
									  new SqlParameter("@ADDRESS_1", ADDRESS_1.Trim()),
									  new SqlParameter("@ADDRESS_2", ADDRESS_2.Trim()),
									  new SqlParameter("@ADDRESS_3", ADDRESS_3.Trim()),
									  new SqlParameter("@CITY", CITY.Trim()),
									  new SqlParameter("@POSTCODE", POSTCODE.Trim()),
									  new SqlParameter("@COUNTRY_ID", COUNTRY_ID),
									  new SqlParameter("@ISACTIVE", ISACTIVE),
									  new SqlParameter("@USER_ID", USER_ID),
                                      new SqlParameter("@CallType", CallType) };

            DataTable dtResult = this.objDBAccess.RunSPReturnDataTable("[teltatix_spBankDetails]", Params);
            if (dtResult.Rows.Count > 0) {
                Returnvalue = short.Parse(dtResult.Rows[0]["SUCCESS"].ToString());
            }

            return Returnvalue;
        }

        /// <summary>
        /// The search criteria are trimmed the same way, so ACC_TYPE, ACC_NAME, BANK_NAME and
        /// ACC_NUMBER must not be null; the matching rows are returned unchanged.
        /// </summary>
        public DataTable SearchInternalBankDetails(string ACC_TYPE, string ACC_NAME, string BANK_NAME, string ACC_NUMBER, string ISACTIVE, string CallType) {

            SqlParameter[] Params = { new SqlParameter("@ACC_TYPE", ACC_TYPE.Trim()),
									  new SqlParameter("@ACC_NAME", ACC_NAME.Trim()),
									  new SqlParameter("@BANK_NAME", BANK_NAME.Trim()),
									  new SqlParameter("@ACC_NUMBER", ACC_NUMBER.Trim()),
									  new SqlParameter("@ISACTIVE", ISACTIVE),
									  new SqlParameter("@CallType", CallType) };

            return this.objDBAccess.RunSPReturnDataTable("[teltatix_spBankDetails]", Params);
        }
        /// <summary>
        /// CallType is sent as an int here rather than a string, with COMPANY_ID as the only other
        /// parameter.
        /// </summary>
        public DataTable Show_InternalBank_List(string strCompany_Id, int CallType) {
            SqlParameter[] Params = { new SqlParameter("@COMPANY_ID", strCompany_Id), new SqlParameter("@CallType", CallType) };
            return this.objDBAccess.RunSPReturnDataTable("[teltatix_spBankDetails]", Params);
        }
        /// <summary>
        /// Runs plain SQL rather than the procedure and returns only rows with ISACTIVE = 1. A
        /// missing ACC_NAME becomes an empty NAME, and BANK_VALUE joins ID and type with a comma,
        /// so BANK_ID 5 with ACC_TYPE 2 gives "5,2".
        /// </summary>
        public DataTable GetBankList() {
            DataTable dtGetBankList = new DataTable();
            dtGetBankList = this.objDBAccess.RunSQLReturnDataTable("SELECT BANK_ID,ISNULL(ACC_NAME,'')as NAME,ACC_TYPE,(CONVERT(varchar,BANK_ID) + ',' + CONVERT(varchar,ACC_TYPE)) as BANK_VALUE FROM MST_INTERNAL_BANK WHERE ISACTIVE = 1");
            return dtGetBankList;
        }
        /// <summary>
        /// Lists companies with STATUS = 1 and ISDELETED = 0, sorted by NAME.
        /// </summary>
        public DataTable Get_CompanyList() {
            DataTable objCompanyData = new DataTable();
            objCompanyData = this.objDBAccess.RunSQLReturnDataTable("SELECT COMPANY_ID, NAME FROM MST_COMPANY WHERE STATUS = 1 AND ISDELETED = 0 ORDER BY NAME");
            return objCompanyData;
        }

        /// <summary>
        /// Uses the same filter and sort as the company list, and returns a null country NAME as an
        /// empty string.
        /// </summary>
        public DataTable Get_CountryList() {
            DataTable objCountryData = new DataTable();
            objCountryData = this.objDBAccess.RunSQLReturnDataTable("SELECT COUNTRY_ID, ISNULL(NAME,'') NAME FROM MST_COUNTRY WHERE STATUS = 1 AND ISDELETED = 0 ORDER BY NAME");
            return objCountryData;
        }

        /// <summary>
        /// Fetches one internal bank by BANK_ID, again passing CallType as an int.
        /// </summary>
        public DataTable Show_InternalBankDetails(string strBankID, int CallType) {
            SqlParameter[] Params = { new SqlParameter("@BANK_ID", strBankID), new SqlParameter("@CallType", CallType) };
            return this.objDBAccess.RunSPReturnDataTable("teltatix_spBankDetails", Params);
        }

        /// <summary>
        /// Uses RunSP, so any rows or status the procedure produces are not returned to the caller.
        /// </summary>
        public void Delete_Bank(string BANK_ID, string CallType) {
            SqlParameter[] Params = { new SqlParameter("@BANK_ID", BANK_ID), new SqlParameter("@CallType", CallType) };
            objDBAccess.RunSP("[teltatix_spBankDetails]", Params);
        }

        /// <summary>
        /// The widest save: besides the account and address fields it sends receiving, paying and
        /// default flags, group and map values and contact details, all untrimmed. The result
        /// follows the same first-row SUCCESS rule as the other save methods.
        /// </summary>
        public int SaveCompanyBankDetails(string MASTER_ID, string BANK_ID, string ACC_TYPE, string SORT_CODE, string SWIFT_CODE, string BIC, string CHAPS, string BACS, string ISACTIVE, string RECEIVING, string PAYING, string ACC_NAME, string BANK_NAME, string ACC_NUMBER, string ROLL_NUMBER, string ADDRESS_1, string ADDRESS_2, string ADDRESS_3, string CITY, string POSTCODE, string COUNTRY_ID, string IS_DEFAULT, string CallType, string GroupID, string MapNo, string strContactPerson, string strPhone, string strFax,string strEmail) {
            int Returnvalue = 0;


            SqlParameter[] Params = { new SqlParameter("@BANK_ID", BANK_ID),
									  new SqlParameter("@MASTER_ID", MASTER_ID),
									  new SqlParameter("@ACC_TYPE", ACC_TYPE),
									  new SqlParameter("@SORT_CODE", SORT_CODE),
									  new SqlParameter("@SWIFT_CODE", SWIFT_CODE),
									  new SqlParameter("@BIC", BIC),
									  new SqlParameter("@CHAPS", CHAPS),
									  new SqlParameter("@BACS", BACS),
									  new SqlParameter("@ISACTIVE", ISACTIVE),
									  new SqlParameter("@RECEIVING", RECEIVING),
									  new SqlParameter("@PAYING", PAYING),
									  new SqlParameter("@ACC_NAME", ACC_NAME),
									  new SqlParameter("@BANK_NAME", BANK_NAME),
									  new SqlParameter("@ACC_NUMBER", ACC_NUMBER),
									  new SqlParameter("@ROLL_NUMBER", ROLL_NUMBER),
									  new SqlParameter("@ADDRESS_1", ADDRESS_1),
									  new SqlParameter("@ADDRESS_2", ADDRESS_2),
									  new SqlParameter("@ADDRESS_3", ADDRESS_3),
									  new SqlParameter("@CITY", CITY),
									  new SqlParameter("@POSTCODE", POSTCODE),
									  new SqlParameter("@COUNTRY_ID", COUNTRY_ID),
									  new SqlParameter("@IS_DEFAULT", IS_DEFAULT),									  
									  new SqlParameter("@CallType", CallType), 
                                      new SqlParameter("@GROUPID", GroupID), 
                                      new SqlParameter("@MAPNO", MapNo),
                                      new SqlParameter("@CONTACT_PERSON", strContactPerson),
                                      new SqlParameter("@PHONE", strPhone),
                                      new SqlParameter("@FAX", strFax),
                                      new SqlParameter("@EMAIL", strEmail) };

            DataTable dtResult = this.objDBAccess.RunSPReturnDataTable("[teltatix_spBankDetails]", Params);
            if (dtResult.Rows.Count > 0) {
                Returnvalue = short.Parse(dtResult.Rows[0]["SUCCESS"].ToString());
            }

            return Returnvalue;
        }
    }
}
