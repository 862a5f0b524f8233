using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace BUSINESSLAYER
{
    /// <summary>
    /// Input clean-up shared by the business classes, and the check of the signed-in user's
    /// rights.
    /// </summary>
    public class DataValidation
    {
        public DataValidation()
        {
        }

        /// <summary>
        /// Trims a value sent as a stored procedure parameter; null becomes "".
        /// </summary>
        public string mySPTrim(string value)
        {
            return value == null ? "" : value.Trim();
        }

        /// <summary>
        /// Trims a value placed inside a quoted SQL literal and doubles its single quotes.
        /// </summary>
        public string mySQLTrim(string value)
        {
            return mySPTrim(value).Replace("'", "''");
        }

        /// <summary>
        /// A column value as text, with NULL as "".
        /// </summary>
        public string myDBNull(object value)
        {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }

        /// <summary>
        /// Search text for a LIKE pattern: trimmed, without the characters that LIKE in SQL and
        /// in a DataView RowFilter read as wildcards or brackets. Callers double quotes first.
        /// </summary>
        public string FilterInput(string value)
        {
            return Regex.Replace(mySPTrim(value), @"[\[\]%*]", "");
        }

        /// <summary>
        /// True when the signed-in user holds the right: Users_Info_Session.RIGHTID lists the
        /// ids of the user's rights, separated by commas.
        /// </summary>
        public bool checkPrivilegeFunctionality(string rightId)
        {
            Users_Info_Session userInfo = (Users_Info_Session)User_Sessions.GetSession("Users_Info_Session");
            if (userInfo == null || userInfo.RIGHTID == null)
            {
                return false;
            }
            foreach (string id in userInfo.RIGHTID.Split(','))
            {
                if (id.Trim() == rightId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks a form value of the given kind ("email"; any other kind is free text). Returns ""
        /// when it passes, else the message. A blank value fails only when required is "yes".
        /// </summary>
        public string frmCheck(string kind, string value, string message, string required)
        {
            value = mySPTrim(value);
            if (value.Length == 0)
            {
                return required == "yes" ? message : "";
            }
            if (kind == "email" && !Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                return message;
            }
            return "";
        }

        /// <summary>
        /// The object as text, or "" for null.
        /// </summary>
        public static string checkNull(object value)
        {
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// The form in which a password is stored in USER_INFO.PASSWORD: the SHA-256 hash of the
        /// text, Base64 encoded. The same text always gives the same value.
        /// </summary>
        public static string EncryptedText(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
            }
        }
    }
}
