using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using DataAccess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: BUSINESSLAYER.Tests.WebApplicationDomain]

namespace BUSINESSLAYER.Tests
{
    /// <summary>Sets up the web application's domain before each test, as its host would.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class WebApplicationDomainAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void Before(System.Reflection.MethodInfo methodUnderTest)
        {
            WebHost.Prepare();
        }
    }

    /// <summary>
    /// A request context built from System.Web's own classes, as the web application's request
    /// gives it, with an in-process session; the response is written to Output.
    /// </summary>
    public class WebHost
    {
        public readonly StringWriter Output = new StringWriter();
        public readonly HttpContext Context;

        public static void Prepare()
        {
        }

        static WebHost()
        {
            // The application domain of a web application in the virtual directory /app, as Mono's
            // ASP.NET host sets it up: System.Web then reads the settings from its web.config.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/app");
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        }

        public WebHost(string url = "http://localhost/app/page.aspx")
        {
            Context = new HttpContext(new HttpRequest("", url, ""), new HttpResponse(Output));
            SessionStateUtility.AddHttpSessionStateToContext(Context, new HttpSessionStateContainer(
                "test-session", new SessionStateItemCollection(), new HttpStaticObjectsCollection(),
                20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = Context;
        }

        /// <summary>A signed-in session, as the web application keeps it, holding these rights.</summary>
        public static WebHost SignedIn(string userId = "1", string rights = "")
        {
            WebHost web = new WebHost();
            User_Sessions.CreateSession();
            Users_Info_Session user = (Users_Info_Session)User_Sessions.GetSession("Users_Info_Session");
            user.USER_ID = userId;
            user.RIGHTID = rights;
            return web;
        }

        /// <summary>What the response has written so far.</summary>
        public string Written()
        {
            Context.Response.Flush();
            return Output.ToString();
        }
    }

    /// <summary>Unique names, and the reference rows that no job of the library writes.</summary>
    public static class Db
    {
        private static int counter;

        public static string Unique(string prefix)
        {
            return prefix + (DateTime.Now.Ticks / 10000 % 100000000) + Interlocked.Increment(ref counter);
        }

        public static void Exec(string sql)
        {
            new DBAccess().RunSQL(sql);
        }

        public static object Scalar(string sql)
        {
            return new DBAccess().RunSQLReturnDataTable(sql).Rows[0][0];
        }

        /// <summary>
        /// Runs the call and fails when it leaves a connection to the database open: the tests'
        /// connections are not pooled, so a reader left open keeps its connection.
        /// </summary>
        public static T Closes<T>(Func<T> call)
        {
            int open = Connections();
            T result = call();
            Assert.True(Connections() <= open, "the call left a connection to the database open");
            return result;
        }

        private static int Connections()
        {
            string port = ":" + int.Parse(new SqlConnectionStringBuilder(
                ConfigurationManager.AppSettings["Connection_String"]).DataSource.Split(',')[1]).ToString("X4");
            return new[] { "/proc/net/tcp", "/proc/net/tcp6" }.SelectMany(File.ReadLines)
                .Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Count(field => field[2].EndsWith(port) && field[3] == "01");
        }
    }

    /// <summary>The messages the mail server stand-in received, each as its parsed fields.</summary>
    public static class Mail
    {
        public static Dictionary<string, object> WaitFor(Func<Dictionary<string, object>, bool> match)
        {
            string folder = Environment.GetEnvironmentVariable("MAIL_FOLDER");
            JavaScriptSerializer json = new JavaScriptSerializer();
            for (int i = 0; i < 100; i++)
            {
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.GetFiles(folder, "*.json").OrderBy(f => f))
                    {
                        Dictionary<string, object> mail = json.Deserialize<Dictionary<string, object>>(File.ReadAllText(file));
                        if (match(mail)) return mail;
                    }
                }
                Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException("no such message arrived in " + folder);
        }

        public static bool To(Dictionary<string, object> mail, string address)
        {
            return ((System.Collections.ArrayList)mail["to"]).Contains(address);
        }
    }
}
