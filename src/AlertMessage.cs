/*
 * Static helpers that write inline JavaScript into the current HTTP response to show an alert,
 * redirect the browser, or alert and then close the window. Each one uses HttpContext.Current, so
 * it needs an active request, and the script runs wherever it falls in the page output.
 */
using System.Web;

namespace BUSINESSLAYER
{
    public class AlertMessage
    {
        public static void alert_Msg_Box(string Message)
        {
            HttpContext.Current.Response.Write("<SCRIPT LANGUAGE=\"JavaScript\">\r\n");
            // JavaScriptStringEncode escapes quotes and control characters, so a message that
            // contains a double quote or a line break stays inside the string literal.
            HttpContext.Current.Response.Write("alert(\"" + HttpUtility.JavaScriptStringEncode(Message) + "\")\r\n");
            HttpContext.Current.Response.Write("</SCRIPT>");

         }


        public static void alert_Msg_Box(string Message, string fileName)
        {
            HttpContext.Current.Response.Write("<SCRIPT LANGUAGE=\"JavaScript\">\r\n");
            HttpContext.Current.Response.Write("alert(\"" + HttpUtility.JavaScriptStringEncode(Message) + "\")\r\n");
            // The redirect comes after the alert, so the user dismisses the message before the
            // page changes.
            HttpContext.Current.Response.Write("window.document.location.href='" + HttpUtility.JavaScriptStringEncode(fileName) + "'\r\n");
            HttpContext.Current.Response.Write("</SCRIPT>");

        }

        public static void location_href(string fileName)
        {
            HttpContext.Current.Response.Write("<SCRIPT LANGUAGE=\"JavaScript\">\r\n");
            HttpContext.Current.Response.Write("window.document.location.href='" + HttpUtility.JavaScriptStringEncode(fileName) + "'\r\n");
            HttpContext.Current.Response.Write("</SCRIPT>");
        }

        public static void CloseWindow(string Mes)
        {
            HttpContext.Current.Response.Write("<SCRIPT LANGUAGE=\"JavaScript\">\r\n");
            HttpContext.Current.Response.Write("alert(\"" + HttpUtility.JavaScriptStringEncode(Mes) + "\")\r\n");
            // The window closes only after the alert is dismissed.
            HttpContext.Current.Response.Write("self.close();");
            HttpContext.Current.Response.Write("</SCRIPT>");

        }
    }
}
