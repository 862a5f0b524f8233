/*
 * Wraps one call to the teltatix_spCreateCOA stored procedure through DBAccess, passing five
 * account-master values as named parameters and turning the SUCCESS column of the first returned
 * row into an integer.
 */
using System;
using System.Data.SqlClient;
using DataAccess;

namespace BUSINESSLAYER
{
    public class Account
    {
        DBAccess objDBAccess;
        /// <summary>
        /// Holds the reader from the latest call; CreateAccountMaster closes it before returning
        /// normally.
        /// </summary>
        SqlDataReader dReader;

        public Account()
        {
            objDBAccess = new DBAccess();
        }

        public int CreateAccountMaster(string AC_MasterID, string ActivityID, string Action, string AccGroupID , string CallType)
        {
            int result = 0;
            SqlParameter[] p = new SqlParameter[5];
            p[0] = new SqlParameter("@AC_MASTER_ID", AC_MasterID);
            p[1] = new SqlParameter("@ACTIVITY_ID", ActivityID);
            p[2] = new SqlParameter("@AM_ACTION", Action);
            p[3] = new SqlParameter("@AM_COA_GROUP_ID", AccGroupID);
            p[4] = new SqlParameter("@CallType", CallType);
            
            dReader = objDBAccess.RunSPReturnDR("teltatix_spCreateCOA", p);

            // Only the first row's SUCCESS value counts; with no rows the method returns 0, and a
            // value that is not an integer string makes Convert.ToInt32 throw.
            if (dReader.Read())
            {
                result = Convert.ToInt32(dReader["SUCCESS"].ToString());
            }
            if (!dReader.IsClosed)
            {
                dReader.Close();
            }
            return result;
        }
    }
}
