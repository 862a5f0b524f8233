/*
 * Keeps each user's page state objects in one Hashtable stored in the ASP.NET session under a
 * fixed key. CreateSession must run first to put an empty table there. GetSession then looks up a
 * known key and, if the key is absent, creates the matching state object, stores it and returns
 * it. Before lookups and removals, checkSession tests the table; if it is missing, that method
 * clears and abandons the session, writes a script that logs the user out or redirects to the
 * application's Default.aspx, and ends the response. IsSessionAlive runs a quieter form of that
 * check, and the remove methods drop either one key or every key but the user info entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Collections;
using BUSINESSLAYER;


public class User_Sessions
{
    /// <summary>
    /// Reads the table from the session. Any exception, such as a missing HttpContext or session or
    /// a stored value of another type, yields null instead.
    /// </summary>
    private static Hashtable SESSION
    {
        get
        {
            try
            {
                return (Hashtable)HttpContext.Current.Session["DORROVIA.ICM.USER.INFO"];
            }
            catch
            {
                return null;
            }
        }
        // The setter has no guard, so it throws when no session is available.
        set { HttpContext.Current.Session["DORROVIA.ICM.USER.INFO"] = value; }
    }
    //-----------------------------------------

    public static void CreateSession()
    {
        // Replaces any existing table and discards every stored state object. It must run before
        // GetSession; otherwise checkSession finds no table and ends the request.
        SESSION = new Hashtable();
    }

    // to get the session according to the KEY passed

    public static Object GetSession(String KEY)
    {

        // The table is captured before checkSession; if it was null and the check lets execution
        // continue, it is read again below.
        Hashtable oHashtable = SESSION;
        Object oReturn = null;
        checkSession();

        if (oHashtable == null)
        {
            oHashtable = SESSION;
        }

        // Only the listed keys are handled, and any other key returns null. Each case returns the
        // stored object, or on first use creates a new instance of the class with the same name as
        // the key, stores it and returns it, so later calls share that object.
        switch (KEY)
        {
            case "Users_Info_Session":
                // CheckKey reads SESSION itself rather than oHashtable; both come from the same
                // session entry.
                if (CheckKey("Users_Info_Session"))
                {
                    oReturn = oHashtable["Users_Info_Session"];
                }
                else
                {
                    Users_Info_Session objUserInfoSession = new Users_Info_Session();
                    // Hashtable.Add throws ArgumentException on a duplicate key; CheckKey has just
                    // reported the key absent, so the entry is new.
                    oHashtable.Add("Users_Info_Session", objUserInfoSession);
                    oReturn = oHashtable["Users_Info_Session"];
                }
                break;

            case "SubContractor_Info_Session":
                if (CheckKey("SubContractor_Info_Session"))
                {
                    oReturn = oHashtable["SubContractor_Info_Session"];
                }
                else
                {
                    SubContractor_Info_Session objSession = new SubContractor_Info_Session();
                    oHashtable.Add("SubContractor_Info_Session", objSession);
                    oReturn = oHashtable["SubContractor_Info_Session"];
                }
                break;

            case "Invoicing_Info_Session":
                if (CheckKey("Invoicing_Info_Session"))
                {
                    oReturn = oHashtable["Invoicing_Info_Session"];
                }
                else
                {
                    Invoicing_Info_Session objSession = new Invoicing_Info_Session();
                    oHashtable.Add("Invoicing_Info_Session", objSession);
                    oReturn = oHashtable["Invoicing_Info_Session"];
                }
                break;

            case "Contractor_Info_Session":
                if (CheckKey("Contractor_Info_Session"))
                {
                    oReturn = oHashtable["Contractor_Info_Session"];
                }
                else
                {
                    Contractor_Info_Session objSession = new Contractor_Info_Session();
                    oHashtable.Add("Contractor_Info_Session", objSession);
                    oReturn = oHashtable["Contractor_Info_Session"];
                }
                break;

            case "Supplier_Info_Session":
                if (CheckKey("Supplier_Info_Session"))
                {
                    oReturn = oHashtable["Supplier_Info_Session"];
                }
                else
                {
                    Supplier_Info_Session objSession = new Supplier_Info_Session();
                    oHashtable.Add("Supplier_Info_Session", objSession);
                    oReturn = oHashtable["Supplier_Info_Session"];
                }
                break;

            case "Payment_Info_Session":
                if (CheckKey("Payment_Info_Session"))
                {
                    oReturn = oHashtable["Payment_Info_Session"];
                }
                else
                {
                    Payment_Info_Session objSession = new Payment_Info_Session();
                    oHashtable.Add("Payment_Info_Session", objSession);
                    oReturn = oHashtable["Payment_Info_Session"];
                }
                break;

            case "CompanyInformation_Info_Session":
                if (CheckKey("CompanyInformation_Info_Session"))
                {
                    oReturn = oHashtable["CompanyInformation_Info_Session"];
                }
                else
                {
                    CompanyInformation_Info_Session objSession = new CompanyInformation_Info_Session();
                    oHashtable.Add("CompanyInformation_Info_Session", objSession);
                    oReturn = oHashtable["CompanyInformation_Info_Session"];
                }
                break;

            case "User_Profile_Session":
                if (CheckKey("User_Profile_Session"))
                {
                    oReturn = oHashtable["User_Profile_Session"];
                }
                else
                {
                    User_Profile_Session objSession = new User_Profile_Session();
                    oHashtable.Add("User_Profile_Session", objSession);
                    oReturn = oHashtable["User_Profile_Session"];
                }
                break;

            case "Setup_Info_Session":
                if (CheckKey("Setup_Info_Session"))
                {
                    oReturn = oHashtable["Setup_Info_Session"];
                }
                else
                {
                    Setup_Info_Session oSession = new Setup_Info_Session();
                    oHashtable.Add("Setup_Info_Session", oSession);
                    oReturn = oHashtable["Setup_Info_Session"];
                }
                break;

            case "Coa_Session":
                if (CheckKey("Coa_Session"))
                {
                    oReturn = oHashtable["Coa_Session"];
                }
                else
                {
                    // A new Coa_Session starts with its defaults, for example NetOff and
                    // Consolidated_Variable both "0".
                    Coa_Session oSession = new Coa_Session();
                    oHashtable.Add("Coa_Session", oSession);
                    oReturn = oHashtable["Coa_Session"];
                }
                break;
            case "Account_Session":
                if (CheckKey("Account_Session"))
                {
                    oReturn = oHashtable["Account_Session"];
                }
                else
                {
                    Account_Session objSession = new Account_Session();
                    oHashtable.Add("Account_Session", objSession);
                    oReturn = oHashtable["Account_Session"];
                }
                break;
            case "SMS_Info_Session":
                if (CheckKey("SMS_Info_Session"))
                {
                    oReturn = oHashtable["SMS_Info_Session"];
                }
                else
                {
                    SMS_Info_Session objSession = new SMS_Info_Session();
                    oHashtable.Add("SMS_Info_Session", objSession);
                    oReturn = oHashtable["SMS_Info_Session"];
                }
                break;

            case "Reports_Info_Session":
                if (CheckKey("Reports_Info_Session"))
                {
                    oReturn = oHashtable["Reports_Info_Session"];
                }
                else
                {
                    Reports_Info_Session objSession = new Reports_Info_Session();
                    oHashtable.Add("Reports_Info_Session", objSession);
                    oReturn = oHashtable["Reports_Info_Session"];
                }
                break;

            case "ExplicitPayment_Info_Session":
                if (CheckKey("ExplicitPayment_Info_Session"))
                {
                    oReturn = oHashtable["ExplicitPayment_Info_Session"];
                }
                else
                {
                    ExplicitPayment_Info_Session objSession = new ExplicitPayment_Info_Session();
                    oHashtable.Add("ExplicitPayment_Info_Session", objSession);
                    oReturn = oHashtable["ExplicitPayment_Info_Session"];
                }
                break;

            case "CIS_Info_Session":
                if (CheckKey("CIS_Info_Session"))
                {
                    oReturn = oHashtable["CIS_Info_Session"];
                }
                else
                {
                    // A new CIS_Info_Session starts with all four values empty.
                    CIS_Info_Session objSession = new CIS_Info_Session();
                    oHashtable.Add("CIS_Info_Session", objSession);
                    oReturn = oHashtable["CIS_Info_Session"];
                }
                break;

            case "Bank_Info_Session":
                if (CheckKey("Bank_Info_Session"))
                {
                    oReturn = oHashtable["Bank_Info_Session"];
                }
                else
                {
                    Bank_Info_Session objSession = new Bank_Info_Session();
                    oHashtable.Add("Bank_Info_Session", objSession);
                    oReturn = oHashtable["Bank_Info_Session"];
                }
                break;
        }
        // Stays null when KEY matched no case.
        return oReturn;
    }

    // to check is session alive or not
    public static Boolean IsSessionAlive()
    {
        Boolean isSessionActive = false;

        // When checkNull gives an empty string for the table, the session is cleared and
        // abandoned. Unlike checkSession, no script is written and the response continues, so the
        // caller decides what to do with false.
        if (BUSINESSLAYER.DataValidation.checkNull(SESSION).Length == 0)
        {

            HttpContext.Current.Session.Contents.RemoveAll();
            HttpContext.Current.Session.Abandon();
            isSessionActive = false;
        }
        else
        {
            isSessionActive = true;
        }
        return isSessionActive;
    }

    // to remove session
    public static void RemoveSession(String KEY)
    {
        // Read before checkSession runs. A null table or an absent key means nothing is removed,
        // and no error is raised.
        Hashtable oHashtable = SESSION;

        checkSession();

        if (oHashtable != null && oHashtable.Contains(KEY))
        {
            oHashtable.Remove(KEY);
        }
    }

    // to remove all keys except user info

    public static void RemoveAllKeysExceptUserInfo()
    {
        checkSession();

        Hashtable oHashTable = SESSION;

        if (oHashTable != null)
        {
            // The keys are copied into an ArrayList first, because removing entries from a
            // Hashtable while enumerating its own Keys collection throws
            // InvalidOperationException.
            foreach (string KeyEntry in new ArrayList(oHashTable.Keys))
            {
                // The comparison is exact and case-sensitive, so only Users_Info_Session survives;
                // for example, Coa_Session and CIS_Info_Session are both removed.
                if (!KeyEntry.Equals("Users_Info_Session"))
                {
                    oHashTable.Remove(KeyEntry);
                }
            }
        }
    }

    /// <summary>
    /// True only when the table exists and holds the key; a missing table counts as the key being
    /// absent.
    /// </summary>
    private static Boolean CheckKey(String Key)
    {

        Hashtable oHashtable = SESSION;

        if (oHashtable != null && oHashtable.Contains(Key))
        {
            return true;
        }
        else
        {
            return false;
        }




    }

    //----------------------------------------

    // to check weather the session is alive or not


    private static void checkSession()
    {
        // Flag records which test fired: 1 for no referrer and no table, 2 for a referrer with a
        // missing table, and 0 when nothing is written.
        int Flag = 0;
        System.Text.StringBuilder stringContent = new System.Text.StringBuilder();
        // The opening tag is built up front but written only when a flag is set.
        stringContent.Append("<script language='javascript'>");

        if (BUSINESSLAYER.DataValidation.checkNull(HttpContext.Current.Request.UrlReferrer).Length == 0 &&
           BUSINESSLAYER.DataValidation.checkNull(SESSION).Length == 0)
        {
            HttpContext.Current.Session.Contents.RemoveAll();
            HttpContext.Current.Session.Abandon();
            Flag = 1;
        }

        // Runs only if the first test did not fire, so together the two tests catch a missing
        // table whether or not a referrer is present. For example, a request with a referrer and
        // an empty table gives Flag 2. Both flag values lead to the same script.
        if (Flag == 0 && BUSINESSLAYER.DataValidation.checkNull(SESSION).Length == 0)
        {
            HttpContext.Current.Session.Contents.RemoveAll();
            HttpContext.Current.Session.Abandon();
            Flag = 2;
        }

        if (Flag == 1 || Flag == 2)
        {
            // The script calls LogOut on the opener window first, then on the current window;
            // otherwise it alerts and goes to Default.aspx under the first path segment of the
            // request URL. Splitting the URL on '/' gives the scheme, an empty part, the host, and
            // then that segment at index 3, which is JavaScript-encoded before it goes into the
            // string literal.
            stringContent.Append("if(window.opener != null && window.opener.LogOut != null ){window.opener.LogOut();}" +
       "else if( window.LogOut != null )" +
       "\t{ window.LogOut();}" +
       "else{alert('Your session has timed out. Please login again.'); window.location.href = '/" + HttpUtility.JavaScriptStringEncode(HttpContext.Current.Request.Url.ToString().Split('/')[3]) + "/Default.aspx'; }");
            stringContent.Append("</script>");
            HttpContext.Current.Response.Write(stringContent.ToString());
            // Response.End stops the request by throwing ThreadAbortException, so the caller's
            // code after a failed check does not run.
            HttpContext.Current.Response.End();
        }
    }


}
