/*
 * Wraps stored-procedure calls for sub-contractor records: compliance data and documents, work and
 * timesheet rates, deductions, work history, notes, contracts, personal details, payments and the
 * active list. Most public methods build SqlParameter objects from their arguments and pass them
 * to a single DBAccess call. A call-type parameter usually picks the branch of a shared procedure.
 * The DataSet, DataTable, reader, integer or joined string that comes back is returned as is or
 * lightly reshaped. Instance state is the two helpers made in the constructor plus a reader field
 * shared by the three contract methods, each of which closes it before returning. The deduction
 * readers are handed back open, so closing them falls to the caller.
 */
using System;
using System.Data.SqlClient ;
using System.Web ;
using System.Data ;
using System.Web.UI ;
using System.Web.UI.WebControls ;


using DataAccess;
    
namespace BUSINESSLAYER
{
    /// <summary>
    /// Holds no per-record state; each method sends everything the procedure needs, so one instance
    /// can serve calls for many sub-contractors in turn.
    /// </summary>
    public class SubContractor
    {
        /// <summary>
        /// Single data-access helper that every instance method sends its query through; created
        /// once in the constructor and never replaced.
        /// </summary>
        DBAccess objDBAccess;
        /// <summary>
        /// Reader field assigned and closed by GetContractDetails, UpdateContractDetails and
        /// ValidateContact; other methods keep their readers in locals or return them.
        /// </summary>
        SqlDataReader dReader;
        /// <summary>
        /// Supplies mySPTrim and FilterInput, which several methods apply to argument values before
        /// they become parameter values.
        /// </summary>
        DataValidation objValidation;
        /// <summary>
        /// Builds both helpers up front, so no method has to check them for null; the reader field
        /// stays null until a contract method assigns it.
        /// </summary>
        public SubContractor()
        {
            objDBAccess = new DBAccess();
            objValidation = new DataValidation();
        }
        /// <summary>
        /// To Save Compliance Form
        /// </summary>
        public void SaveData(int subId, int isNI, int isCI, int isDeductTax, int isIR35, string strNINum, string strUTRNum, string strVerificationNo,string loginId,string password)
        {
            try
            {
                
                // Call_Type 1 selects the compliance save in icml_spSubContractor_Compliance.
                // Types 2, 4, 5 and 6 are used by the other compliance methods in this class. An
                // exception from the procedure reaches the caller.
                objDBAccess.RunSP("icml_spSubContractor_Compliance", new SqlParameter("@Call_Type", 1),
                                              new SqlParameter("@IS_NI_Register", isNI),
                                              new SqlParameter("@NI_Number", strNINum),
                                              new SqlParameter("@IS_CI_Register", isCI),
                                              new SqlParameter("@UTR_NUMBER", strUTRNum),
                                              new SqlParameter("@CI_DEDUCTION", isDeductTax),
                                              new SqlParameter("@IS_IR35_APPLIED", isIR35),
                                              new SqlParameter("@Sub_ContractorID", subId),
                                              new SqlParameter("@LoginId", loginId),
                                              new SqlParameter("@Password", password),
                                              new SqlParameter("@verification_no", strVerificationNo)
                                              );
                
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace; the handler adds no logging,
                // wrapping or cleanup, so it behaves as if the try were absent.
                throw;
            }
        }

        /// <summary>
        /// To Save Documents In Compliance Form
        /// </summary>
        public void Save_Sub_Doc(int subId, int intDType, int intSendMode, string sentDate, string recdDate,
           string docName, string origName, string saveDocName, string strPath)
        {
            try
            {
                
                // Call_Type 2 stores one document row. Dates are passed as strings, so their
                // format must match what the procedure converts. Exceptions reach the caller, as
                // in SaveData.
                objDBAccess.RunSP("icml_spSubContractor_Compliance", new SqlParameter("@Call_Type", 2),
                                               new SqlParameter("@Document_Type", intDType),
                                               new SqlParameter("@Sending_Mode", intSendMode),
                                               new SqlParameter("@Sent_Date", sentDate),
                                               new SqlParameter("@RECEVIED_DATE", recdDate),
                                               new SqlParameter("@UPLOADED_DOCUMENT_NAME", docName),
                                               new SqlParameter("@Sub_ContractorID", subId),
                                               new SqlParameter("@OrigionalFileName", origName),
                                               new SqlParameter("@SavedFileName", saveDocName),
                                               new SqlParameter("@Document_Path", strPath)
                                               );
                
            }
            catch (Exception)
            {
                throw;
            }
        }



        /// <summary>
        /// Call_Type 4 of the compliance procedure, filtered by one sub-contractor id; every result
        /// set the procedure produces becomes a table of the returned DataSet.
        /// </summary>
        public DataSet GetCompliance_General(int subContID)
        {
            // This empty DataSet is replaced by the helper's return value on the next statement,
            // so only the helper's instance reaches the caller.
            DataSet ds = new DataSet();
            ds= objDBAccess.RunSPReturnDataSet("icml_spSubContractor_Compliance",
                new SqlParameter("@Call_Type", 4),
                new SqlParameter("@Sub_ContractorID", subContID));
            return ds;
        }
        /// <summary>
        /// Same pattern as GetCompliance_General, differing only in Call_Type 5.
        /// </summary>
        public DataSet GetCompliance_Document(int subContID)
        {
            DataSet ds = new DataSet();
            ds = objDBAccess.RunSPReturnDataSet("icml_spSubContractor_Compliance",
                new SqlParameter("@Call_Type", 5),
                new SqlParameter("@Sub_ContractorID", subContID));
            return ds;
        }

        //  *********************************************************************
        //  DESCRIPTION   : This function is responsible for insert the Sub contractor work details
        //  CREATED ON    : 13/04/2007
        //  *********************************************************************

        public int Insert_Sub_Contractor_Work_Agency(int SUB_CONTRACTOR_ID, int CONTRACTOR_ID, string SUB_CONTRACTOR_CODE, string SUB_CONTRACTOR_RATE, double MANAGEMENT_FEE_VALUE, double CHAPS_BANK_CHARGES, double BACS_BANK_CHARGES, double InTER_BANK_CHARGES, int CallType,bool MgmtFeeType)
        {
            // Holds the integer from the work procedure, which is returned unchanged; its meaning
            // is set by the procedure branch chosen by CallType.
            int return_value;
            // CallType comes from the caller, so this one method can drive any branch of the work
            // procedure that accepts these ten parameters. Only the rate string is trimmed, and a
            // null rate throws NullReferenceException on Trim before the procedure runs.
            // MgmtFeeType is a bool, so SqlParameter infers a bit-typed value.
            return_value = objDBAccess.RunSPReturnInteger("icml_spSubContractor_Work",
                                new SqlParameter("@SUB_CONTRACTOR_ID", SUB_CONTRACTOR_ID),
                                new SqlParameter("@CONTRACTOR_ID", CONTRACTOR_ID),
                                new SqlParameter("@SUB_CONTRACTOR_CODE", SUB_CONTRACTOR_CODE),
                                new SqlParameter("@SUB_CONTRACTOR_RATE", SUB_CONTRACTOR_RATE.Trim()),
                                new SqlParameter("@MANAGEMENT_FEE_VALUE", MANAGEMENT_FEE_VALUE),
                                new SqlParameter("@CHAPS_BANK_CHARGES", CHAPS_BANK_CHARGES),
                                new SqlParameter("@BACS_BANK_CHARGES", BACS_BANK_CHARGES),
                                new SqlParameter("@INTER_BANK_CHARGES", InTER_BANK_CHARGES),
                                new SqlParameter("@Call_Type", CallType),
                                new SqlParameter("@MANAGEMENT_FEE_TYPE", MgmtFeeType)
                                );


            return return_value;
        }


        //  *********************************************************************
        //  DESCRIPTION   : This function is responsible for insert the Sub contractor work details
        //  CREATED ON    : 13/04/2007
        //  *********************************************************************

        public void Insert_Sub_Contractor_Work_TimeSheet(int SUB_CONTRACTOR_ID, int CONTRACTOR_ID,
                double MANAGEMENT_FEE_VALUE, double CHAPS_BANK_CHARGES, double BACS_BANK_CHARGES,
                double InTER_BANK_CHARGES, int CallType, string date_from, string dateto,bool MgmtFeeType)
        {

            // Runs the work procedure without reading a result. Unlike the agency variant it sends
            // a rule date range and no code or rate. Any procedure parameter not sent here must
            // have a default in the procedure, or the call fails for that CallType.
            objDBAccess.RunSP("icml_spSubContractor_Work",
                                   new SqlParameter("@SUB_CONTRACTOR_ID", SUB_CONTRACTOR_ID),
                                   new SqlParameter("@CONTRACTOR_ID", CONTRACTOR_ID),
                                   new SqlParameter("@MANAGEMENT_FEE_VALUE", MANAGEMENT_FEE_VALUE),
                                   new SqlParameter("@CHAPS_BANK_CHARGES", CHAPS_BANK_CHARGES),
                                   new SqlParameter("@BACS_BANK_CHARGES", BACS_BANK_CHARGES),
                                   new SqlParameter("@INTER_BANK_CHARGES", InTER_BANK_CHARGES),
                                   new SqlParameter("@RULE_DATE_FROM", date_from),
                                   new SqlParameter("@RULE_DATE_TO", dateto),
                                   new SqlParameter("@Call_Type", CallType),
                                   new SqlParameter("@MANAGEMENT_FEE_TYPE", MgmtFeeType)
                                   );
        }


        //  *********************************************************************
        //  DESCRIPTION   : This function is responsible for insert the Sub contractor deductions details
        //  CREATED ON    : 13/04/2007
        //  *********************************************************************

        public SqlDataReader Insert_Sub_Contractor_Deductions(int SUB_CONTRACTOR_ID, int I_DEDUCTIONS_ID, int I_DEDUCTIONS_TYPE, int I_DEDUCTIONS_ON, string STR_DEDUCTIONS_VALUE,int Id)
        {
            // Local reader that is handed to the caller rather than read here.
            SqlDataReader dr;

            // Deductions procedure with CallType "2"; this procedure's call types are sent as
            // string values, unlike the integer values used for the compliance procedure.
            dr= objDBAccess.RunSPReturnDR("icml_spDeductions_Subcontractor",
               new SqlParameter("@CallType", "2"),
               new SqlParameter("@SUB_CONTRACTOR_ID", SUB_CONTRACTOR_ID),
               new SqlParameter("@DEDUCTIONS_ID", I_DEDUCTIONS_ID),
               new SqlParameter("@DEDUCTIONS_TYPE", I_DEDUCTIONS_TYPE),
               new SqlParameter("@DEDUCTIONS_ON", I_DEDUCTIONS_ON),
               new SqlParameter("@DEDUCTIONS_VALUE", STR_DEDUCTIONS_VALUE),
                new SqlParameter("@ID",Id   )
               );
            // Returned open; the caller must read and close it, because nothing in this method
            // does.
            return dr;
        }


        //  *********************************************************************
        //  DESCRIPTION   : This function is responsible for counting the deduction records
        //  CREATED ON    : 13/04/2007
        //  *********************************************************************

        public string deduction_number()
        {
            // Created only to be replaced by the helper's DataSet below.
            DataSet ds = new DataSet();
            // CallType "1" is sent with no filter, so the count covers whatever rows that branch
            // returns for all sub-contractors.
            ds = objDBAccess.RunSPReturnDataSet("icml_spDeductions_Subcontractor",
                                    new SqlParameter("@CallType", "1"));
            string str_number;
            // The row count of the first table becomes text: 12 rows give "12", and an empty table
            // gives "0". Tables[0] needs at least one result set; with none, the indexer throws.
            str_number = Convert.ToString(ds.Tables[0].Rows.Count );
           
            return str_number;
        }
        
        //  *********************************************************************
        //  DESCRIPTION   : This function is responsible for selecting the Sub contractor deductions details
        //  CREATED ON    : 13/04/2007
        //  *********************************************************************

        public SqlDataReader Select_Sub_Contractor_Deductions(int I_DEDUCTIONS_ID)
        {
            // Returned to the caller open, as in Insert_Sub_Contractor_Deductions.
            SqlDataReader dr;

            // CallType "3" is keyed by deduction id alone, with no sub-contractor filter.
            dr= objDBAccess.RunSPReturnDR("icml_spDeductions_Subcontractor",
               new SqlParameter("@CallType", "3"),
               new SqlParameter("@DEDUCTIONS_ID", I_DEDUCTIONS_ID));
            return dr;
        }


        //  *********************************************************************
        //  DESCRIPTION   : This function is responsible for Selecting the Sub contractor deductions details in edit mode
        //  CREATED ON    : 13/04/2007
        //  *********************************************************************
        public DataSet select_Sub_Contractor_previous_Deductions(int SUB_CONTRACTOR_ID)
        {
            // CallType "4" filtered by sub-contractor id; the result sets are returned as the
            // DataSet tables.
            DataSet ds = new DataSet();
            ds= objDBAccess.RunSPReturnDataSet("icml_spDeductions_Subcontractor",
               new SqlParameter("@CallType", "4"),
                             new SqlParameter("@SUB_CONTRACTOR_ID", SUB_CONTRACTOR_ID));
            return ds;
        }

        /// <summary>
        /// Differs from select_Sub_Contractor_previous_Deductions only in sending CallType "5".
        /// </summary>
        public DataSet select_Sub_Contractor_view_Deductions(int SUB_CONTRACTOR_ID)
        {
            DataSet ds = new DataSet();
            ds= objDBAccess.RunSPReturnDataSet("icml_spDeductions_Subcontractor",
               new SqlParameter("@CallType", "5"),
               new SqlParameter("@SUB_CONTRACTOR_ID", SUB_CONTRACTOR_ID));
            return ds;
        }


        //  *********************************************************************
        //  DESCRIPTION   : This function is responsible for listing the Sub contractor Work History details
        //  CREATED ON    : 13/04/2007
        //  *********************************************************************
        public DataSet list_Sub_Contractor_Work_History(string subcontractor_name,string Start_Date)
        {

            // Replaced by the helper's DataSet below.
            DataSet ds = new DataSet();
            // Work-history CALL_TYPE "1" filters by name and start date, both passed as text for
            // the procedure to match or convert.
            ds= objDBAccess.RunSPReturnDataSet("icml_spSubcontractor_WorkHistory",
                new SqlParameter("@CALL_TYPE", "1"),
                new SqlParameter("@SUB_CONTRACTOR_NAME", subcontractor_name),
                new SqlParameter("@START_DATE", Start_Date)
                );
            return ds;
        }

        //  *********************************************************************
        //  DESCRIPTION   : This function is responsible for listing the Sub contractor Work History details
        //  CREATED ON    : 23/10/2007
        //  *********************************************************************
        public DataSet list_Sub_Contractor_Work_History_Contractor(string str_Sub_Contractor_Id, string Start_Date)
        {

            // CALL_TYPE "3" filters by sub-contractor id instead of name; the id goes as a string
            // together with the same start-date text.
            DataSet ds = new DataSet();
            ds= objDBAccess.RunSPReturnDataSet("icml_spSubcontractor_WorkHistory",
                new SqlParameter("@CALL_TYPE", "3"),
                new SqlParameter("@SUB_CONTRACTOR_ID", str_Sub_Contractor_Id),
                new SqlParameter("@START_DATE", Start_Date)
                );
            return ds;
        }

        public DataSet GetContractorWorkHistoryData(string str_Contractor_Id)
        {
            return objDBAccess.RunSPReturnDataSet("icml_spViewWorkHistoryDetails",
                new SqlParameter("@CallType", 1),
                new SqlParameter("@MasterId", str_Contractor_Id));
        }
        /// <summary>
        /// CallType 2 of the same view procedure, filtered by sub-contractor id instead of master
        /// id.
        /// </summary>
        public DataSet GetContractorWorkHistoryDataAll(string str_SubContractor_Id)
        {
            return objDBAccess.RunSPReturnDataSet("icml_spViewWorkHistoryDetails",
                new SqlParameter("@CallType", 2),
                new SqlParameter("@SUB_CONTRACTOR_ID", str_SubContractor_Id));
        }


        //  *********************************************************************
        //  DESCRIPTION   : This function is responsible for listing the Sub contractor Work History details
        //  CREATED ON    : 13/04/2007
        //  *********************************************************************
        public DataSet list_Selected_Sub_Contractor_Work_History(string subcontractor_id)
        {

            // CALL_TYPE "4" sends only the sub-contractor id, with no date filter.
            DataSet ds = new DataSet();
            ds= objDBAccess.RunSPReturnDataSet("icml_spSubcontractor_WorkHistory",
                new SqlParameter("@CALL_TYPE", "4"),
                new SqlParameter("@SUB_CONTRACTOR_ID", subcontractor_id)
                );
            return ds;
        }


        //  *********************************************************************
        //  DESCRIPTION   : This function is responsible for listing the Sub Contractor notes For Subcontractor alert
        //  CREATED ON    : 13/04/2007
        //  *********************************************************************
        public DataSet SubContractor_NotesList_View(string strCallType, string strIsSubContractor, int iContractorId)
        {
            // The caller supplies the notes call type as a string. The status update and
            // single-note view below use types 4 and 5 of the same procedure, so the value passed
            // here picks the listing branch.
            return objDBAccess.RunSPReturnDataSet("teltatix_spNotes_Insert_View",
                new SqlParameter("@CallType", strCallType),
                new SqlParameter("@IS_CONTRACTOR", strIsSubContractor),
                new SqlParameter("@MASTER_ID", iContractorId)
                );
        }
        //  *********************************************************************
        //  DESCRIPTION   : This function is responsible for updating the status of a Sub Contractor note
        //  CREATED ON    : 13/04/2007
        //  *********************************************************************
        public string SubContractor_Notes_Status_Update(string strNotesId)
        {
            // The "0" start value is always overwritten by the call below, so it never reaches the
            // caller.
            string rt_Value = "0";
            // CallType 4 of the notes procedure, keyed by note id alone. The helper's integer
            // becomes text, so 1 returns as "1".
            rt_Value = objDBAccess.RunSPReturnInteger("teltatix_spNotes_Insert_View",
                new SqlParameter("@CallType", 4),
                new SqlParameter("@NOTES_ID", strNotesId)
                ).ToString();
            return rt_Value;
        }


        //  *********************************************************************
        //  DESCRIPTION   : This function is responsible for viewing a Sub Contractor note
        //  CREATED ON    : 13/04/2007
        //  *********************************************************************
        public DataTable SubContractor_Notes_View(string strNotesId)
        {
            // CallType 5 keyed by note id; the result comes back as a single DataTable rather than
            // a DataSet.
            return objDBAccess.RunSPReturnDataTable("teltatix_spNotes_Insert_View",
                new SqlParameter("@CallType", 5),
               new SqlParameter("@NOTES_ID", strNotesId)
                );
        }


        //  *********************************************************************
        //  DESCRIPTION   : This function is responsible for insert and update the Sub Contractor notes For Subcontractor alert
        //  CREATED ON    : 13/04/2007
        //  *********************************************************************
        public string SubContractor_Notes_Insert_Update(string strCallType, string strMasterId, string strNotesSubjectId, string strInstruction, string strSender, string strNotesId)
        {
            // Overwritten by the call below; the initial "0" is never returned.
            string rt_Value = "0";

            // The caller's call type selects insert or update in the notes procedure, and every
            // value goes as a string. The helper's integer is returned as text, for example 7
            // becomes "7".
            rt_Value = objDBAccess.RunSPReturnInteger("teltatix_spNotes_Insert_View",
                new SqlParameter("@CallType", strCallType),
                new SqlParameter("@MASTER_ID", strMasterId),
                new SqlParameter("@NOTES_SUBJECT_ID", strNotesSubjectId),
                new SqlParameter("@INSTRUCTION", strInstruction),
                new SqlParameter("@SENDER", strSender),
                new SqlParameter("@NOTES_ID", strNotesId)
                ).ToString();
            return rt_Value;
        }

        //  *********************************************************************
        //  DESCRIPTION   : This function is responsible for listing the expiring contracts
        //  CREATED ON    : 13/04/2007
        //  *********************************************************************
        public DataSet SubContractor_ExpiringContracts(int day_diff, int month)
        {
            // Call_type 1 of the expiring-contracts procedure. Both window sizes go as integers,
            // and how days and months combine is decided by the procedure.
            return objDBAccess.RunSPReturnDataSet("icml_spExpiringContracts",
                new SqlParameter("@Call_type", 1),
                new SqlParameter("@Day_Diff", day_diff),
                new SqlParameter("@Month_Diff", month)
                );
        }

        /// <summary>
        /// CALLTYPE "2" of the personal-details procedure, the read side of the CALLTYPE "1" save
        /// in SaveSubContractorPersonal.
        /// </summary>
        public DataSet getSubContractorDetail(string strMasterID)
        {
            return objDBAccess.RunSPReturnDataSet("icml_spSubContractorPersonal",
                new SqlParameter("@CALLTYPE", "2"),
                new SqlParameter("@SUB_CONTRACTOR_ID", strMasterID));
        }

        public int SaveSubContractorPersonal(string SUB_CONTRACTOR_ID, 
                                             string TITLE, 
                                             string FIRST_NAME, 
                                             string LAST_NAME,
                                             string MIDDLE_NAME, 
                                             string EMAIL, 
                                             string GENDER, 
                                             string OCCUPATION_ID,
                                             string MARITAL_STATUS, 
                                             string DOB, 
                                             string PASSPORT_NO, 
                                             string IS_VAT, 
                                             string VAT_NO,
                                             string TPIN, 
                                             string SECRET_QUESTION, 
                                             string ADDRESS1, 
                                             string ADDRESS2, 
                                             string ADDRESS3, 
                                             string COUNTRY_ID, 
                                             string CITY, 
                                             string POSTALCODE, 
                                             string HOMEPHONE, 
                                             string MOBILEPHONE, 
                                             string SENDSMS, 
                                             string NATIONALITY, 
                                             string VAT_RATE, 
                                             string USER_INFO_ID)
        {
            // Stays 0 when the procedure returns no rows.
            int SUCCESS = 0;

            // CALLTYPE "1" of the personal-details procedure. Most text fields pass through
            // mySPTrim, while SUB_CONTRACTOR_ID, COUNTRY_ID and USER_INFO_ID are sent exactly as
            // given.
            DataTable dt = objDBAccess.RunSPReturnDataTable("icml_spSubContractorPersonal",
                new SqlParameter("@SUB_CONTRACTOR_ID", SUB_CONTRACTOR_ID),
                new SqlParameter("@TITLE", objValidation.mySPTrim(TITLE)),
                new SqlParameter("@FIRST_NAME", objValidation.mySPTrim(FIRST_NAME)),
                new SqlParameter("@LAST_NAME", objValidation.mySPTrim(LAST_NAME)),
                new SqlParameter("@MIDDLE_NAME", objValidation.mySPTrim(MIDDLE_NAME)),
                new SqlParameter("@EMAIL", objValidation.mySPTrim(EMAIL)),
                new SqlParameter("@GENDER", objValidation.mySPTrim(GENDER)),
                new SqlParameter("@OCCUPATION_ID", objValidation.mySPTrim(OCCUPATION_ID)),
                new SqlParameter("@MARITAL_STATUS ", objValidation.mySPTrim(MARITAL_STATUS)),
                new SqlParameter("@DOB",objValidation.mySPTrim(DOB)),
                new SqlParameter("@PASSPORT_NO", objValidation.mySPTrim(PASSPORT_NO)),
                new SqlParameter("@IS_VAT", objValidation.mySPTrim(IS_VAT)),
                new SqlParameter("@VAT_NO", objValidation.mySPTrim(VAT_NO)),
                new SqlParameter("@TPIN", objValidation.mySPTrim(TPIN)),
                new SqlParameter("@SECRET_QUESTION", objValidation.mySPTrim(SECRET_QUESTION)),
                new SqlParameter("@ADDRESS1", objValidation.mySPTrim(ADDRESS1)),
                new SqlParameter("@ADDRESS2", objValidation.mySPTrim(ADDRESS2)),
                new SqlParameter("@ADDRESS3", objValidation.mySPTrim(ADDRESS3)),
                new SqlParameter("@COUNTRY_ID", COUNTRY_ID),
                new SqlParameter("@CITY", objValidation.mySPTrim(CITY)),
                new SqlParameter("@POSTALCODE", objValidation.mySPTrim(POSTALCODE)),
                new SqlParameter("@HOMEPHONE", objValidation.mySPTrim(HOMEPHONE)),
                new SqlParameter("@MOBILEPHONE", objValidation.mySPTrim(MOBILEPHONE)),
                new SqlParameter("@NATIONALITY", objValidation.mySPTrim(NATIONALITY)),
                new SqlParameter("@SENDSMS", objValidation.mySPTrim(SENDSMS)),
                new SqlParameter("@VAT_RATE", objValidation.mySPTrim(VAT_RATE)),
                new SqlParameter("@User_Info_Id", USER_INFO_ID),
                new SqlParameter("@CALLTYPE", "1")
                );

            // Only the first row is examined; any further rows are ignored.
            if (dt.Rows.Count > 0)
            {
                // The SUCCESS column must hold text that int.Parse accepts: "1" gives 1, but a
                // DBNull value becomes an empty string and int.Parse throws FormatException.
                SUCCESS = int.Parse(dt.Rows[0]["SUCCESS"].ToString());
            }
            return SUCCESS;
        }

        /// <summary>
        /// Static check with no database access. Empty or whitespace-only text, "0" and "-1" count
        /// as no saved record, so " 0 " trims to "0" and fails while any other value passes. A null
        /// argument throws on Trim.
        /// </summary>
        public static bool IsSubContractorIDExits(string MasterID)
        {
            if (MasterID.Trim().Equals(string.Empty) || MasterID.Trim().Equals("0") || MasterID.Trim().Equals("-1"))
            {
                // The message is raised here, so the caller gets back only the false result.
                AlertMessage.alert_Msg_Box("Please add personal details first...");
                return false;
            }
            return true;
        }

        public string GetContractDetails(string ContractID)
        {
            // Returned unchanged, as an empty string, when the contract query yields no row.
            string strContractDet = string.Empty;

            // CALLTYPE "3" of the contract procedure, with the id passed through mySPTrim.
            dReader = objDBAccess.RunSPReturnDR("icml_spContract",
                new SqlParameter("@CONTRACT_ID",objValidation.mySPTrim(ContractID)),
                new SqlParameter("@CALLTYPE","3")
                );
            // Reads only the first row; a contract id that matches several rows still yields one
            // record.
            if (dReader.Read())
            {
                //Contract Details
                strContractDet = strContractDet + dReader["CONTRACT_ID"].ToString() + "~";
                // The field order is fixed: the id above is index 0, this is index 1, and so on
                // through COUNTRY_NAME at index 15 when split on "~". Every field, the last
                // included, is followed by "~", so splitting gives 17 parts with an empty last
                // one.
                strContractDet = strContractDet + dReader["SUB_CONTRACTOR_ID"].ToString() + "~";
                strContractDet = strContractDet + dReader["CONTRACTOR_ID"].ToString() + "~";
                strContractDet = strContractDet + dReader["COUNTRY_ID"].ToString() + "~";
                strContractDet = strContractDet + dReader["START_DATE"].ToString() + "~";
                strContractDet = strContractDet + dReader["END_DATE"].ToString() + "~";
                strContractDet = strContractDet + dReader["END_CLIENT"].ToString() + "~";
                strContractDet = strContractDet + dReader["BASIC_BUSINESS_RATE"].ToString() + "~";
                strContractDet = strContractDet + dReader["MAIL_INVOICE"].ToString() + "~";
                strContractDet = strContractDet + dReader["PAYMENT_EMAIL"].ToString() + "~";
                strContractDet = strContractDet + dReader["IS_PRINT_INVOICE"].ToString() + "~";
                strContractDet = strContractDet + dReader["NOTES"].ToString() + "~";
                strContractDet = strContractDet + dReader["IS_VALIDATED"].ToString() + "~";
                strContractDet = strContractDet + dReader["SUB_CONTRACTOR_NAME"].ToString() + "~";
                strContractDet = strContractDet + dReader["CONTRACTOR_NAME"].ToString() + "~";
                strContractDet = strContractDet + dReader["COUNTRY_NAME"].ToString() + "~";
            }
            // Closing here ends the reader before another contract method reassigns the shared
            // field.
            dReader.Close();
            return strContractDet;
        }

        /// <summary>
        /// Every value, ids and dates included, passes through mySPTrim before being sent with
        /// CALLTYPE "1".
        /// </summary>
        public int UpdateContractDetails(string ContractID,
                                         string SUB_CONTRACTOR_ID,
                                         string CONTRACTOR_ID,
                                         string COUNTRY_ID,
                                         string START_DATE,
                                         string END_DATE,
                                         string END_CLIENT,
                                         string BASIC_BUSINESS_RATE,
                                         string MAIL_INVOICE,
                                         string PAYMENT_EMAIL,
                                         string IS_PRINT_INVOICE,
                                         string NOTES)
        {
            // Default result when the procedure returns no row.
            int SUCCESS = 0;
            
            dReader = objDBAccess.RunSPReturnDR("icml_spContract",
                new SqlParameter("@CONTRACT_ID", objValidation.mySPTrim(ContractID)),
                new SqlParameter("@SUB_CONTRACTOR_ID", objValidation.mySPTrim(SUB_CONTRACTOR_ID)),
                new SqlParameter("@CONTRACTOR_ID", objValidation.mySPTrim(CONTRACTOR_ID)),
                new SqlParameter("@COUNTRY_ID", objValidation.mySPTrim(COUNTRY_ID)),
                new SqlParameter("@START_DATE", objValidation.mySPTrim(START_DATE)),
                new SqlParameter("@END_DATE", objValidation.mySPTrim(END_DATE)),
                new SqlParameter("@END_CLIENT", objValidation.mySPTrim(END_CLIENT)),
                new SqlParameter("@BASIC_BUSINESS_RATE", objValidation.mySPTrim(BASIC_BUSINESS_RATE)),
                new SqlParameter("@MAIL_INVOICE", objValidation.mySPTrim(MAIL_INVOICE)),
                new SqlParameter("@PAYMENT_EMAIL", objValidation.mySPTrim(PAYMENT_EMAIL)),
                new SqlParameter("@IS_PRINT_INVOICE", objValidation.mySPTrim(IS_PRINT_INVOICE)),
                new SqlParameter("@NOTES", objValidation.mySPTrim(NOTES)),
                new SqlParameter("@CALLTYPE", "1")
                );
            // Returns 0 when the reader yields no row.
            if (dReader.Read())
            {
                // Uses the same SUCCESS parsing as SaveSubContractorPersonal, so a DBNull value
                // throws FormatException.
                SUCCESS = int.Parse(dReader["SUCCESS"].ToString());
            }
            // Closed after the single read, leaving the shared field free for the next contract
            // call.
            dReader.Close();
            return SUCCESS;
        }

        
        /// <summary>
        /// CALLTYPE "2" of the contract procedure with only the trimmed contract id; returns the
        /// parsed SUCCESS value, or 0 when there is no row.
        /// </summary>
        public int ValidateContact(string ContractID)
        {
            int SUCCESS = 0;
            
            dReader = objDBAccess.RunSPReturnDR("icml_spContract",
                new SqlParameter("@CONTRACT_ID",  objValidation.mySPTrim(ContractID)),
                new SqlParameter("@CALLTYPE","2")
                );
            if (dReader.Read())
            {
                // Same int.Parse rule as UpdateContractDetails: the column text must be a valid
                // integer.
                SUCCESS = int.Parse(dReader["SUCCESS"].ToString());
            }
            dReader.Close();
            return SUCCESS;
        }

        

        /// <summary>
        /// Every argument, the sort key and call type included, goes through mySPTrim. The square
        /// brackets only quote the procedure name as a SQL identifier.
        /// </summary>
        public DataTable getSearchContracts(string Sub_Cont_Name,string Start_Date, string End_Date,string Order_By,string CallType)
        {
            return objDBAccess.RunSPReturnDataTable("[icml_spSearchContracts]",
                new SqlParameter("@SUB_CONTRACTOR_NAME",  objValidation.mySPTrim(Sub_Cont_Name)),
                new SqlParameter("@START_DATE",  objValidation.mySPTrim(Start_Date)),
                new SqlParameter("@END_DATE",  objValidation.mySPTrim(End_Date)),
                new SqlParameter("@CALLTYPE",  objValidation.mySPTrim(CallType)),
                new SqlParameter("@ORDER_BY",  objValidation.mySPTrim(Order_By))
                );
        }

        /// <summary>
        /// The caller's Call_Type with only the sub-contractor id, so whichever branch is chosen
        /// must need no other parameters.
        /// </summary>
        public DataSet Sub_Contractor_Work_OnLoad(int SubContractor_id, int CallType)
        {
            DataSet ds = new DataSet();
            
            ds= objDBAccess.RunSPReturnDataSet("icml_spSubContractor_Work",
                new SqlParameter("@Call_Type", CallType),
                new SqlParameter("@SUB_CONTRACTOR_ID", SubContractor_id)
                );
            return ds;
        }

        public DataTable Get_SubContDetail_PDF(int iSubCont_Id)
        {
            return objDBAccess.RunSPReturnDataTable("[teltatix_spStarter_Pack]",
                new SqlParameter("@ID", iSubCont_Id),
                new SqlParameter("@CallType", "7")
                );
        }


        /// <summary>
        /// call_Type 1 of the payment view procedure, filtered by user id and a type string passed
        /// as given.
        /// </summary>
        public DataSet load_subContPayment(string user_Id, string strType)
        {
            DataSet ds = new DataSet();
            
            ds= objDBAccess.RunSPReturnDataSet("icml_spViewSubContPayment",
                new SqlParameter("@user_Id", user_Id),
                new SqlParameter("@call_Type", 1),
                new SqlParameter("@Type", strType)
                );
            return ds;
        }

        /// <summary>
        /// The only procedure call here with no call-type parameter; the master id is the whole
        /// filter.
        /// </summary>
        public DataSet load_SubContWorkView(int id)
        {
            DataSet ds = new DataSet();

            ds= objDBAccess.RunSPReturnDataSet("icml_spSubContWorkView",
                new SqlParameter("@master_Id", id)
                );
            return ds;
        }

        /// <summary>
        /// Writes to the Label it is given instead of returning a value. Its text is set only when
        /// the procedure returns exactly 1; any other value leaves the label as it was and gives
        /// the caller no signal.
        /// </summary>
        public void save_Payment_Details(int mater_Id, int irule, Label lblMessage,
            string strb_Payment, int iOneTime, int flag, int countRecord, int IsChequePayment, string strType)
        {
            int return_value;
            // The payment rows travel as one string in @arr_Str_Payment, so the procedure defines
            // the packing format that strb_Payment must follow.
            return_value = objDBAccess.RunSPReturnInteger("icml_spSubContPayment",
                new SqlParameter("@mater_Id", mater_Id),
                new SqlParameter("@pi_Rule", irule),
                new SqlParameter("@arr_Str_Payment", strb_Payment),
                new SqlParameter("@ONETIME", iOneTime),
                new SqlParameter("@flag", flag),
                new SqlParameter("@count_Record", countRecord),
                new SqlParameter("@IsChequePayment", IsChequePayment),
                new SqlParameter("@Type", strType)
                );

            if (return_value == 1)
            {
                lblMessage.Text = "Data Saved Successfully";
            }
        }
        

        /// <summary>
        /// Adds one rule-unit rate through the work procedure; the caller's CallType picks the
        /// branch and the helper's integer is returned unchanged.
        /// </summary>
        public int Insert_Sub_Contractor_Work_TimeSheet_Unit(int SUB_CONTRACTOR_ID, int Rules_ID, int Rule_Unit_Id, double Rate, int CallType)
        {
            int return_value;
            return_value = objDBAccess.RunSPReturnInteger("icml_spSubContractor_Work",
                                    new SqlParameter("@SUB_CONTRACTOR_ID", SUB_CONTRACTOR_ID),
                                    new SqlParameter("@CONTRACT_RULES_ID", Rules_ID),
                                    new SqlParameter("@CONTRACT_RULE_UNIT_ID", Rule_Unit_Id),
                                    new SqlParameter("@RATE_UNIT", Rate),
                                    new SqlParameter("@Call_Type", CallType)
                                    );


            return return_value;
        }

        public int Update_Sub_Contractor_Work_TimeSheet_Unit(int SUB_CONTRACTOR_ID, int Rules_ID,
 int Rule_Unit_Id, double Rate, int SubContTS_ID, int CallType)
        {
            int return_value;
            return_value = objDBAccess.RunSPReturnInteger("icml_spSubContractor_Work",
                                                  new SqlParameter("@SUB_CONTRACTOR_ID", SUB_CONTRACTOR_ID),
                                                  new SqlParameter("@CONTRACT_RULES_ID", Rules_ID),
                                                  new SqlParameter("@CONTRACT_RULE_UNIT_ID", Rule_Unit_Id),
                                                  new SqlParameter("@RATE_UNIT", Rate),
                                                  new SqlParameter("@SUB_CONTRACT_TS_ID", SubContTS_ID),
                                                  new SqlParameter("@Call_Type", CallType)
                                                  );
            return return_value;
        }
        
        #region Delete_Any_Suby
        /// <summary>
        /// Sends the caller's call type and id to the active-list procedure and returns its SUCCESS
        /// value, or 0 when there is no row.
        /// </summary>
        public int Delete_Any_Suby(string MasterId, string CallType)
        {
            int SUCCESS = 0;
            
            // A local reader rather than the shared field, so this call does not touch the state
            // used by the contract methods.
            SqlDataReader _reader;
            
            _reader = objDBAccess.RunSPReturnDR("icml_Active_Sub_Contractor_List",
                new SqlParameter("@CALL_TYPE", CallType),
                new SqlParameter("@SUB_CONT_ID", MasterId)
                );
            if (_reader.Read())
            {
                // Convert.ToInt32 accepts numeric column values directly, but throws
                // InvalidCastException on DBNull.
                SUCCESS = Convert.ToInt32(_reader["SUCCESS"]);
            }
            _reader.Close();
            return SUCCESS;
        }
        #endregion

        /// <summary>
        /// Search over the active list. Each filter is passed as given except the id, whose single
        /// quotes are doubled before FilterInput runs, so O'1 becomes O''1. A null id throws on
        /// Replace.
        /// </summary>
        public DataSet Get_Search_ActiveSubContractorList(int call_type, string Sub_Cont_Name, string Cont_Name, string Sub_Cont_Id, string DOB, string NINumber, string TPIN, string Registraction_No, string MObile_Number, string UTR)
        {
            DataSet ds = new DataSet();
            
            ds = objDBAccess.RunSPReturnDataSet("icml_Active_Sub_Contractor_List",
                new SqlParameter("@Call_Type", call_type),
                new SqlParameter("@SUBCONTRACTOR_NAME", Sub_Cont_Name),
                new SqlParameter("@CONTRACTOR_NAME", Cont_Name),
                new SqlParameter("@SUB_CONT_DOB", DOB),
                new SqlParameter("@NI_NUMBER", NINumber),
                new SqlParameter("@SUB_CONT_MOBILE", MObile_Number),
                new SqlParameter("@TPIN", TPIN),
                new SqlParameter("@SUB_CONT_REGISTRATION_NUM", Registraction_No),
                new SqlParameter("@SUB_CONT_ID", objValidation.FilterInput(Sub_Cont_Id.Replace("'", "''"))),
                new SqlParameter("@UTR_NUMBER", UTR)
                );
            return ds;
        }
        /// <summary>
        /// Overload that adds a sort key, a record range from START_INDEX to END_INDEX and a
        /// deleted filter to the same ten search parameters and id handling.
        /// </summary>
        public DataSet Get_Search_ActiveSubContractorList(int call_type, string Sub_Cont_Name, string Cont_Name, string Sub_Cont_Id, string DOB, string NINumber, string TPIN, string Registraction_No, string MObile_Number, string UTR,
            string ORDER_BY, int START_INDEX, int END_INDEX, string IsDeleted)
        {
            DataSet ds = new DataSet();

            ds = objDBAccess.RunSPReturnDataSet("icml_Active_Sub_Contractor_List",
                new SqlParameter("@Call_Type", call_type),
                new SqlParameter("@SUBCONTRACTOR_NAME", Sub_Cont_Name),
                new SqlParameter("@CONTRACTOR_NAME", Cont_Name),
                new SqlParameter("@SUB_CONT_DOB", DOB),
                new SqlParameter("@NI_NUMBER", NINumber),
                new SqlParameter("@SUB_CONT_MOBILE", MObile_Number),
                new SqlParameter("@TPIN", TPIN),
                new SqlParameter("@SUB_CONT_REGISTRATION_NUM", Registraction_No),
                new SqlParameter("@SUB_CONT_ID", objValidation.FilterInput(Sub_Cont_Id.Replace("'", "''"))),
                new SqlParameter("@UTR_NUMBER", UTR),
                new SqlParameter("@ORDER_BY", ORDER_BY),
                new SqlParameter("@START_RECORD", START_INDEX),
                new SqlParameter("@END_RECORD", END_INDEX),
                 new SqlParameter("@IS_DELETED", IsDeleted)                
                );
            return ds;
        } 
        /// <summary>
        /// Sends only the caller's call type and a contractor name to the active-list procedure.
        /// </summary>
        public DataSet Bind_ActiveSubContractorList_Search(int call_type, string ContName)
        {
            DataSet ds = new DataSet();

            ds= objDBAccess.RunSPReturnDataSet("icml_Active_Sub_Contractor_List",
                new SqlParameter("@Call_Type", call_type),
                new SqlParameter("@Contractor_Name", ContName)
                );
            return ds;
        }
        #region GetSubCOntractorList
        /// <summary>
        /// Returns six values joined with "~" after each, for example "a~b~c~d~e~f~".
        /// </summary>
        public string GetSubCOntractorList()
        {
            string strData = string.Empty;
            DataSet objDataSet;

            // An empty parameter array calls the list procedure with no arguments.
            objDataSet = objDBAccess.RunSPReturnDataSet("[icml_spSubContractor_list]", new SqlParameter[0]);

            // Takes the first column of the first row of each result set, in order from table 0 to
            // table 5. All six tables must exist and hold at least one row, or the indexing
            // throws.
            strData = strData + objDataSet.Tables[0].Rows[0].ItemArray[0].ToString() + "~";
            strData = strData + objDataSet.Tables[1].Rows[0].ItemArray[0].ToString() + "~";
            strData = strData + objDataSet.Tables[2].Rows[0].ItemArray[0].ToString() + "~";
            strData = strData + objDataSet.Tables[3].Rows[0].ItemArray[0].ToString() + "~";
            strData = strData + objDataSet.Tables[4].Rows[0].ItemArray[0].ToString() + "~";
            strData = strData + objDataSet.Tables[5].Rows[0].ItemArray[0].ToString() + "~";

            return strData;
        }
        #endregion
        /// <summary>
        /// CALL_TYPE 9 of the work procedure, filtered by contractor id rather than sub-contractor
        /// id.
        /// </summary>
        public DataSet SelectContractorDetails(int Contractor_Id)
        {
            DataSet ds = new DataSet();

            ds= objDBAccess.RunSPReturnDataSet("icml_spSubContractor_Work",
                new SqlParameter("@CALL_TYPE", 9),
                new SqlParameter("@CONTRACTOR_ID", Contractor_Id)
                );
            return ds;
        }
        /// <summary>
        /// Call_Type 4 of the active-list procedure, keyed by the sub-contractor id string.
        /// </summary>
        public DataSet Get_Sub_Contractor_name(string Sub_Con_Id)
        {
            DataSet ds = new DataSet();
           
            ds= objDBAccess.RunSPReturnDataSet("icml_Active_Sub_Contractor_List",
                new SqlParameter("@Call_Type", 4),
                new SqlParameter("@SUB_CONT_ID", Sub_Con_Id)
                );
            return ds;
        }

        /// <summary>
        /// Nothing is read back, so the caller gets no signal of how many rows were affected.
        /// </summary>
        public void Update_Flag_IsFileReceived(int subContId, int DoctypeId)
        {
           
                // Call_Type 6 updates a flag for one document type of one sub-contractor.
                // Exceptions here reach the caller.
                objDBAccess.RunSP("icml_spSubContractor_Compliance", new SqlParameter("@Call_Type", 6),
                                               new SqlParameter("@Sub_ContractorID", subContId),
                                               new SqlParameter("@Document_Type", DoctypeId)
                                               );
            
        }

        public DataSet select_starter_pack(int type, int callType,int subContID)
        {
            DataSet ds = new DataSet();
            
            ds = objDBAccess.RunSPReturnDataSet("[icml_spSubContractor_Compliance]",
                new SqlParameter("@Call_Type", callType),
                new SqlParameter("@type", type),
                new SqlParameter("@Sub_ContractorID",subContID)
                );
            return ds;
        }

        /// <summary>
        /// CALL_TYPE 7 of the active-list procedure with two integer flags; whatever the procedure
        /// returns comes back as a DataTable for the caller to inspect.
        /// </summary>
        public DataTable   Delete_SubContractor(int subContId, int is_contract, int is_advance)
        {
          
            return objDBAccess.RunSPReturnDataTable("[icml_Active_Sub_Contractor_List]",
                new SqlParameter("@CALL_TYPE", 7),
                new SqlParameter("@SUB_CONT_ID", subContId),
                new SqlParameter("@IS_SUBY_CONTRACT",is_contract),
                new SqlParameter("@IS_SUBY_ADVANCE",is_advance)
                );
        }

        /// <summary>
        /// CALL_TYPE 10 of the work procedure, filtered by both the sub-contractor id and the
        /// contractor id.
        /// </summary>
        public DataSet select_Code_Rate_Agencytemplate(int subContID, int ContID)
        {
            DataSet ds = new DataSet();

            ds = objDBAccess.RunSPReturnDataSet("[icml_spSubContractor_Work]",
                new SqlParameter("@CALL_TYPE", 10),
                new SqlParameter("@SUB_CONTRACTOR_ID", subContID),
                new SqlParameter("@CONTRACTOR_ID", ContID)
                );
            return ds;
        }
    }
}
