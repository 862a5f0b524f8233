/*
 * Fetches the stored path for one coa_id_pk through a stored procedure, then returns its
 * dash-separated parts in reverse order, joined by the caller's separator.
 */
using System;
using System.Data;

namespace BUSINESSLAYER
{
    // To get the path of any coa_id_pk given
    public class Common
    {
        DataSet ds;
        DataAccess.DBAccess objAccess = new DataAccess.DBAccess();
        public string Get_Path(string pMainId, string pSeparater)
        {
            string path = "";
            string pathRev = "";

            /* ====Get parent list from sp====	*/


            ds = objAccess.RunSPReturnDataSet("AC_PS_COA", new System.Data.SqlClient.SqlParameter("@call_type", 3), new System.Data.SqlClient.SqlParameter("@coa_id_pk", pMainId));
            if (!ds.Equals(""))
            {
                path = ds.Tables[0].Rows[0][0].ToString();
                pathRev = "";
                // Each part is prepended, so "A-B-C" with separator "/" builds "C/B/A/", and the
                // trim below drops that final character to give "C/B/A".
                for (int i = 0; i <= path.Split('-').Length - 1; i++)
                {
                    pathRev = path.Split('-')[i] + pSeparater + pathRev;
                }
                pathRev=pathRev.Substring(0,pathRev.Length-1);
            }
            return pathRev;
        }
    }
}
