/*
 * Runs the trial-balance and ledger-report stored procedures through DBAccess and returns their
 * rows. It also offers two lookups: a ledger's company-and-year key and its chain of ancestor
 * names. The constructor creates this instance's DBAccess, and each method uses it for one
 * independent call, so the methods can be called in any order. The three select methods all run
 * [AC_Trail_Balance] and differ only in which parameters they send.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;
using DataAccess;

namespace BUSINESSLAYER
{
    public class Account_Reports
    {
        /// <summary>
        /// Created in the constructor; every query in this class goes through it.
        /// </summary>
        private DBAccess objAccess;
        private DataValidation objDataValidation;

        public Account_Reports()
        {
            objAccess = new DBAccess();
            objDataValidation = new DataValidation();
        }

        /// <summary>
        /// Dates and ids are passed as the strings given, and the four int flags go unchanged to
        /// the net-off, default, sort and zero-balance parameters.
        /// </summary>
        public DataTable select_Financial_Data(string asset, string libility, string income, string expense, string Sdate, string EDate, string CMP_ID, string FIN_YEAR_ID, int netOff, int defaultValue, int sortName, int delBal)
        {
            DataTable dtable;
            SqlParameter[] param = new SqlParameter[12];
            param[0] = new SqlParameter("@START_DATE", Sdate);
            param[1] = new SqlParameter("@END_DATE", EDate);
            param[2] = new SqlParameter("@COA_TYPE_1", asset);
            param[3] = new SqlParameter("@COA_TYPE_2", libility);
            param[4] = new SqlParameter("@COA_TYPE_3", income);
            param[5] = new SqlParameter("@COA_TYPE_4", expense);
            param[6] = new SqlParameter("@CMP_ID", CMP_ID);
            param[7] = new SqlParameter("@FIN_YEAR_ID", FIN_YEAR_ID);
            param[8] = new SqlParameter("@NET_OFF_REPORT", netOff);
            param[9] = new SqlParameter("@DEFAULT", defaultValue);
            param[10] = new SqlParameter("@SORT", sortName);
            param[11] = new SqlParameter("@DELETE_0_BALANCE", delBal);
            dtable = objAccess.RunSPReturnDataTable("[AC_Trail_Balance]", param);
            return dtable;
        }


        public DataTable select_Financial_Data(string asset, string libility, string income, string expense, string Sdate, string EDate, string CMP_ID, string FIN_YEAR_ID, string reportType, int netOff, int defaultValue, int sortName, int delBal)
        {
            DataTable dtable = new DataTable();
            SqlParameter[] param = new SqlParameter[13];
            param[0] = new SqlParameter("@START_DATE", Sdate);
            param[1] = new SqlParameter("@END_DATE", EDate);
            param[2] = new SqlParameter("@COA_TYPE_1", asset);
            param[3] = new SqlParameter("@COA_TYPE_2", libility);
            param[4] = new SqlParameter("@COA_TYPE_3", income);
            param[5] = new SqlParameter("@COA_TYPE_4", expense);
            param[6] = new SqlParameter("@CMP_ID", CMP_ID);
            param[7] = new SqlParameter("@FIN_YEAR_ID", FIN_YEAR_ID);
            param[8] = new SqlParameter("@REPORT_TYPE", reportType);
            param[9] = new SqlParameter("@NET_OFF_REPORT", netOff);
            param[10] = new SqlParameter("@DEFAULT", defaultValue);
            param[11] = new SqlParameter("@SORT", sortName);
            param[12] = new SqlParameter("@DELETE_0_BALANCE", delBal);
            dtable = objAccess.RunSPReturnDataTable("[AC_Trail_Balance]", param);
            return dtable;
        }

        /// <summary>
        /// Sends only the date range and the first account-type filter to the same procedure.
        /// </summary>
        public DataTable select_Heads_Data(string id, string Sdate, string Edate)
        {
            DataTable dtable;
            SqlParameter[] param = new SqlParameter[3];
            param[0] = new SqlParameter("@START_DATE", Sdate);
            param[1] = new SqlParameter("@END_DATE", Edate);
            param[2] = new SqlParameter("@COA_TYPE_1", id);
            dtable = objAccess.RunSPReturnDataTable("[AC_Trail_Balance]", param);
            return dtable;
        }

        /// <summary>
        /// Looks up the company-and-year key for a ledger in ac_cmp_coa. If any of the three ids
        /// fails to parse as a long, it returns an empty string without querying. It also returns
        /// an empty string when no row matches, and only the first row is read.
        /// </summary>
        public string get_Com_LedgerID(string ledgerID, string cmp_Id, string fId)
        {
            SqlDataReader DR;
            string companyLedgerId = "";
            long ledgerNo, cmpNo, yearNo;
            if (!long.TryParse(ledgerID, out ledgerNo) || !long.TryParse(cmp_Id, out cmpNo) || !long.TryParse(fId, out yearNo))
            {
                return companyLedgerId;
            }
            DR = objAccess.RunSQLReturnDR("SELECT coa_cmp_id_pk FROM ac_cmp_coa where coa_cmp_coa_fk = " + ledgerNo + " AND coa_cmp_cmp_fk = " + cmpNo + " AND coa_cmp_cmp_fyear_fk = " + yearNo + "");
            if (DR.Read())
            {
                companyLedgerId = DR["coa_cmp_id_pk"].ToString();
            }
            DR.Close();
            return companyLedgerId;
        }

        public string get_Heraricy(string id)
        {
            DataTable datatable;
            string head = string.Empty;
            int i, count;    
            // Strips every '#', then drops the first and last remaining characters, so "#[12]#"
            // becomes "[12]" and then "12". At least two characters must remain, or Substring
            // throws.
            id = id.Replace("#", "");
            id = id.Substring(1, id.Length - 2);            
            SqlParameter[] param = new SqlParameter[2];
            // Call type 6 of the ledger reports procedure, sent with the trimmed id.
            param[0] = new SqlParameter("@CALL_TYPE", 6);
            param[1] = new SqlParameter("@ID", id);

            datatable = objAccess.RunSPReturnDataTable("[ps_ledger_reports]", param);
            if (datatable.Rows.Count > 0)
            {
                count = datatable.Rows.Count;
                for (i = 0; i < count; i++)
                {
                     // Each name gets a trailing "->" in the order the rows arrive, so rows A and
                     // B give "A->B->". With no rows the result stays empty.
                     head = head + datatable.Rows[i]["COA_NAME"] + "->"; 
                }
            }
            return head;           
        }
    }   
}
