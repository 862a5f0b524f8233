/*
 * Sends the rows of a DataSet to the current HTTP response as an HTML table, served as an .xls
 * attachment. ColumnParameters names the columns in order. Those names form the bold header row
 * and also pick each row's cells. Table 0 is written when it has rows, otherwise table 1, and if
 * neither has rows only the header row goes out.
 */
using System.Data;
using DataAccess;
using System.Text;
using System.Web;
using System.Web.UI;
using System.IO;


namespace BUSINESSLAYER
{
    public class ExportToExcel
    {

        public void GetExcelFile(DataSet ds, string fname, params  string[] ColumnParameters)
        {
            StringBuilder strbuild = new StringBuilder();
            strbuild.Append("<html><head> <title>:: TELTATIX ::</title></head> <body><table width=100% border=1 bordercolor=#000000><tr>");
            foreach (string Column in ColumnParameters)
            {
                strbuild.Append("<td>");
                strbuild.Append("<b>" + Column + "</b>");
                strbuild.Append("</td>");
            }
            strbuild.Append("</tr>");

            int cnt;

            // When table 0 is empty, the DataSet must contain a second table, since Tables[1] is
            // read next.
            if (ds.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    strbuild.Append("<tr>");
                    // Each name must exist as a column of the table being written, or the row
                    // indexer throws.
                    foreach (string Column in ColumnParameters)
                    {
                        strbuild.Append("<td>");
                        // Cell values pass through HtmlEncode, so characters like '<' or '&' in
                        // the data show as text inside the cell.
                        strbuild.Append(HttpUtility.HtmlEncode(ds.Tables[0].Rows[i][Column]));
                        strbuild.Append("</td>");
                    }
                    strbuild.Append("</tr>");
                }
            }
            else if (ds.Tables[1].Rows.Count > 0)
            {

                for (cnt = 0; cnt < ds.Tables[1].Rows.Count; cnt++)
                {
                    strbuild.Append("<tr>");
                    foreach (string Column in ColumnParameters)
                    {
                        strbuild.Append("<td>");
                        strbuild.Append(HttpUtility.HtmlEncode(ds.Tables[1].Rows[cnt][Column]));
                        strbuild.Append("</td>");
                    }
                    strbuild.Append("</tr>");

                }
            }




            // Discards any output already buffered so the download holds only this table. It then
            // sets the attachment name to fname plus ".xls", turns off caching and sets the
            // content type, all before the single Write.
            HttpContext.Current.Response.Clear();
            string xlsName = fname + ".xls";
            HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment;filename=\"" + xlsName + "\"");
            HttpContext.Current.Response.Charset = "";
            HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            HttpContext.Current.Response.ContentType = "application/vnd.xls";
            strbuild.Append("</table></body> </html>");
            HttpContext.Current.Response.Write(strbuild.ToString());
            strbuild = null;
        }
    }
}
