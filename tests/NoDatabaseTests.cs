/*
 * Checks the business-layer code that runs without a database. The Excel export and the alert
 * scripts write into the response of a WebHost test context, and each test reads that output back
 * through Written. The two getMoneyFormat methods are checked directly on the strings they return.
 * Each test creates its own WebHost before calling the code whose output it reads.
 */
using System.Data;
using Xunit;

namespace BUSINESSLAYER.Tests
{
    public class NoDatabaseTests
    {
        [Fact]
        public void GetExcelFile_writes_an_html_table_as_an_xls_attachment()
        {
            // The host is created before the export runs, and the export's output is read back
            // from this host through Written and Context.Response.
            WebHost web = new WebHost();
            DataSet ds = new DataSet();
            DataTable table = ds.Tables.Add();
            table.Columns.Add("NAME");
            table.Columns.Add("AMOUNT");
            table.Rows.Add("Smith", "10.50");
            // This cell holds markup and an ampersand. The assertion below expects them
            // HTML-encoded, so the cell text cannot open or close tags inside the table.
            table.Rows.Add("<i>Bell</i> & Co", "1");
            new ExportToExcel().GetExcelFile(ds, "report", "NAME", "AMOUNT");
            string html = web.Written();
            Assert.Contains("<td><b>NAME</b></td><td><b>AMOUNT</b></td>", html);
            Assert.Contains("<tr><td>Smith</td><td>10.50</td></tr>", html);
            Assert.Contains("<tr><td>&lt;i&gt;Bell&lt;/i&gt; &amp; Co</td><td>1</td></tr>", html);
            // The document must end right after the table, including the single space before the
            // closing html tag.
            Assert.EndsWith("</table></body> </html>", html);
            Assert.Equal("application/vnd.xls", web.Context.Response.ContentType);
        }

        [Fact]
        public void GetExcelFile_uses_the_second_table_when_the_first_is_empty()
        {
            WebHost web = new WebHost();
            DataSet ds = new DataSet();
            // Both tables have the same column, but only the second gets a row. The export has to
            // move past the empty first table to find data.
            ds.Tables.Add().Columns.Add("NAME");
            ds.Tables.Add().Columns.Add("NAME");
            ds.Tables[1].Rows.Add("Jones");
            new ExportToExcel().GetExcelFile(ds, "report", "NAME");
            Assert.Contains("<tr><td>Jones</td></tr>", web.Written());
        }

        [Fact]
        public void AlertMessage_writes_each_script()
        {
            WebHost web = new WebHost();
            AlertMessage.alert_Msg_Box("Saved \"ok\"");
            AlertMessage.alert_Msg_Box("Done", "list.aspx");
            AlertMessage.location_href("next.aspx");
            AlertMessage.CloseWindow("Bye");
            string script = web.Written();
            // Double quotes in the message come out backslash-escaped inside the JavaScript string
            // literal, and each script line ends with CRLF.
            Assert.Contains("alert(\"Saved \\\"ok\\\"\")\r\n</SCRIPT>", script);
            Assert.Contains("alert(\"Done\")\r\nwindow.document.location.href='list.aspx'\r\n</SCRIPT>", script);
            Assert.Contains("<SCRIPT LANGUAGE=\"JavaScript\">\r\nwindow.document.location.href='next.aspx'\r\n</SCRIPT>", script);
            Assert.Contains("alert(\"Bye\")\r\nself.close();</SCRIPT>", script);
        }

        [Fact]
        public void Supplier_getMoneyFormat_groups_thousands()
        {
            Supplier supplier = new Supplier();
            // Digits are grouped in threes: 1234567.89 becomes 1,234,567.89, while a value under a
            // thousand is returned as given.
            Assert.Equal("1,234,567.89", supplier.getMoneyFormat("1234567.89"));
            Assert.Equal("123.45", supplier.getMoneyFormat("123.45"));
        }

        [Fact]
        public void Invoicing_getMoneyFormat_formats_with_two_decimals()
        {
            Invoicing invoicing = new Invoicing();
            Assert.Equal("1,234.50", invoicing.getMoneyFormat("1234.5"));
            // Whitespace input gives 0.00 instead of an error, and 1234.5 is padded to two
            // decimals as 1,234.50.
            Assert.Equal("0.00", invoicing.getMoneyFormat("  "));
        }
    }
}
