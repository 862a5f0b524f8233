/*
 * Wraps one stored procedure whose @CALL_TYPE value chooses the action: 1 saves a holiday date, 2
 * deletes one, 3 lists all and 4 lists those for a given year and month. Every method goes through
 * the single DBAccess instance that the constructor creates. The save and delete methods read an
 * int from the first row, and the list methods return the DataSet unchanged.
 */
using System;
using DataAccess;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.Data;

namespace BUSINESSLAYER
{
    public class BankHoliday
    {
        DBAccess objAccess;
        public BankHoliday()
        {
            objAccess = new DBAccess();

        }

        public int save_Holidays(string str_date)
        {
            SqlDataReader objDR;
            int iAffectedId;
            // Sends CALL_TYPE 1 with the date text as given; no date parsing happens here.
            objDR = objAccess.RunSPReturnDR("teltatix_spHolidays",
                    new SqlParameter("@CALL_TYPE", 1),
                    new SqlParameter("@HolidayDate", str_date));
            // The reader is closed on both paths before returning. The int comes from the first
            // column of the first row, and -1 means the procedure returned no row.
            if (objDR.Read())
            {
                iAffectedId = Convert.ToInt32(objDR.GetValue(0));
                objDR.Close();
                return iAffectedId;
            }
            objDR.Close();
            return -1;
        }

        public int delete_Holidays(string str_holidayid, string str_holidaydate)
        {
            SqlDataReader objDR;
            int iAffectedId;
            objDR = objAccess.RunSPReturnDR("teltatix_spHolidays",
                   new SqlParameter("@CALL_TYPE", 2),
                   new SqlParameter("@strHolidayId", str_holidayid),
                   new SqlParameter("@strHolidayDate", str_holidaydate));
            if (objDR.Read())
            {
                iAffectedId = Convert.ToInt32(objDR.GetValue(0));
                objDR.Close();
                return iAffectedId;
            }
            objDR.Close();
            return -1;
        }

        public DataSet list_holidays()
        {
            // The empty DataSet is replaced by whatever RunSPReturnDataSet returns.
            DataSet ds = new DataSet();
            ds = objAccess.RunSPReturnDataSet("teltatix_spHolidays",
                 new SqlParameter("@CALL_TYPE", 3));
            return ds;
            
        }
        public DataSet list_saved_holidays(int year,int month)
        {
            DataSet ds = new DataSet();
            ds = objAccess.RunSPReturnDataSet("teltatix_spHolidays",
                   new SqlParameter("@CALL_TYPE", 4),
                   new SqlParameter("@YEAR", year),
                   new SqlParameter("@MONTH", month));
            return ds;

        }
    }
}
