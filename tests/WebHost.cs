using System.IO;
using System.Web;
using System.Web.SessionState;

namespace BUSINESSLAYER.Tests
{
    /// <summary>
    /// A request context built from System.Web's own classes, as the web application's request
    /// gives it, with an in-process session; the response is written to Output.
    /// </summary>
    public class WebHost
    {
        public readonly StringWriter Output = new StringWriter();
        public readonly HttpContext Context;

        public WebHost(string url = "http://localhost/app/page.aspx")
        {
            Context = new HttpContext(new HttpRequest("", url, ""), new HttpResponse(Output));
            SessionStateUtility.AddHttpSessionStateToContext(Context, new HttpSessionStateContainer(
                "test-session", new SessionStateItemCollection(), new HttpStaticObjectsCollection(),
                20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = Context;
        }

        /// <summary>What the response has written so far.</summary>
        public string Written()
        {
            Context.Response.Flush();
            return Output.ToString();
        }
    }
}
