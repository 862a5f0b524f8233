using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using BUSINESSLAYER;

/// <summary>
/// Registers a user, signs the user in and keeps the user in the session store, as the web
/// application's pages do, and prints what came back.
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        string login = args.Length > 0 ? args[0] : "demo" + DateTime.Now.ToString("HHmmss");
        string password = args.Length > 1 ? args[1] : "secret";

        // The request a page runs in: an ASP.NET application in /app, with its session.
        AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
        AppDomain.CurrentDomain.SetData(".appVPath", "/app");
        AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/app/Default.aspx", ""), new HttpResponse(new StringWriter()));
        SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("example",
            new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies,
            SessionStateMode.InProc, false));
        HttpContext.Current = context;

        // The user profile page: the password is kept encrypted.
        string[] profile = { login, DataValidation.EncryptedText(password), "Mr", "Demo", "User", "Clerk", "14/12/2026",
            login + "@mailhost.example", "", "", "", "", "", "", "", "", "", "1", "" };
        int userId = new Setup().save_Profile(1, "", profile);
        Console.WriteLine("save_Profile: user id " + userId);

        // The sign-in page.
        string signedIn = new Users().checkLogin(login, DataValidation.EncryptedText(password));
        if (signedIn == "")
        {
            Console.WriteLine("checkLogin: refused");
            return;
        }
        string[] fields = signedIn.Split('!');
        User_Sessions.CreateSession();
        Users_Info_Session user = (Users_Info_Session)User_Sessions.GetSession("Users_Info_Session");
        user.USER_ID = fields[0];
        user.LOGIN_ID = fields[1];
        user.CATAGORYID = fields[3];
        user.USERFIRSTNAME = fields[5];
        user.USERLASTNAME = fields[6];
        user.USERMIDDLENAME = fields[7];

        Users_Info_Session kept = (Users_Info_Session)User_Sessions.GetSession("Users_Info_Session");
        Console.WriteLine("checkLogin: " + signedIn);
        Console.WriteLine("signed in: user " + kept.USER_ID + ", login " + kept.LOGIN_ID + ", " + kept.USERFIRSTNAME + " " + kept.USERLASTNAME
            + ", category " + kept.CATAGORYID + "; session alive: " + User_Sessions.IsSessionAlive());
        Console.WriteLine("wrong password: " + (new Users().Check_User(login, DataValidation.EncryptedText("wrong")) ? "accepted" : "refused"));
    }
}
