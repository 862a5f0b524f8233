/*
 * Builds and sends one HTML email through System.Web.Mail, using properties held on the instance,
 * with the server and credentials read from app settings. A caller sets MailTo, MailSubject,
 * MailBody and optionally MailCc and MailAttachment, then calls Send_Mail directly or calls
 * SendAsynchronouslyEmail, which runs Send_Mail on a background thread. Either way the outcome is
 * left in MailSuccess and MailError.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.Mail;


namespace BUSINESSLAYER
{
    public class MailComponent
    {
        /// <summary>
        /// The sender defaults to the FromEmail app setting, read when the object is created;
        /// MailFrom can replace it before sending.
        /// </summary>
        private string _frm = ConfigurationSettings.AppSettings.Get("FromEmail");
        private string _to;
        private string _cc;
        private string _subject="";
        private string _body="";
        /// <summary>
        /// Empty means no reason has been recorded; the catch blocks fill it only while it is still
        /// empty, so a blank-field message set earlier takes precedence.
        /// </summary>
        private string _mailError = "";
        private bool _success=false;
        private string _mailAttachment = "";

        public string MailFrom
        {
            get { return _frm; }
            set { _frm = value; }
        }

        public string MailTo
        {
            get { return _to ; }
            set { _to  = value; }

        }

        public string MailCc
        {
            get { return _cc ; }
            set { _cc  = value; }

        }

        public string MailSubject
        {
            get { return _subject ; }
            set { _subject  = value; }
        }

        public string MailBody
        {
            get { return _body ; }
            set { _body  = value; }
        }

        public string MailError
        {
            get { return _mailError ; }
            set { _mailError = value; }
        }

        public bool MailSuccess
        {
            get { return _success ; }
            set { _success  = value; }
        }

        public string MailAttachment
        {
            get { return _mailAttachment; }

            set { _mailAttachment = value; }

        }

        /// <summary>
        /// Always returns "sent", even when sending fails; callers must check MailSuccess, which
        /// stays false on any failure, with the reason in MailError.
        /// </summary>
        public string Send_Mail()
        {
            try
            {
                string emailServer = ConfigurationSettings.AppSettings.Get("EmailServer");
                // SmtpMail.SmtpServer is static, so this sets the server for every send in the
                // process.
                SmtpMail.SmtpServer = emailServer;

                MailMessage myMessage = new MailMessage();
                // These CDO configuration fields make the send authenticate with the user name and
                // password taken from the Auth_UserName and Auth_Password app settings.
                myMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", "1");
                myMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", ConfigurationSettings.AppSettings["Auth_UserName"]);
                myMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", ConfigurationSettings.AppSettings["Auth_Password"]);

                myMessage.From = _frm;

                // A null recipient only sets MailError and does not stop the send, so the send
                // then fails with this reason kept; a failure with no reason set here records the
                // exception's message.
                if (_to != null)
                {
                    myMessage.To = _to;
                }
                else
                {
                    MailError = "To Email Id is blank.";
                } 
                
                if (_cc != null)
                {
                    myMessage.Cc = _cc;
                }
                // When several fields are missing, each later check overwrites MailError, so a
                // blank subject and a blank body leave "Email Body is blank.".
                if (_subject != "")
                {
                    myMessage.Subject = _subject;
                }
                else
                {
                    MailError = "Email Subject is blank.";
                }

                if (_body != "")
                {
                    myMessage.Body = _body;  
                }
                else
                {
                    MailError = "Email Body is blank.";
                }

                // A null MailAttachment passes this check and makes the constructor throw.
                if (MailAttachment != "")
                {
                     myMessage.Attachments.Add(new System.Web.Mail.MailAttachment(MailAttachment));
                }

                // The body is sent as HTML, so callers pass markup rather than plain text.
                myMessage.BodyFormat = MailFormat.Html;

                SmtpMail.Send(myMessage);
                
                // Reached only when SmtpMail.Send returns without throwing.
                MailSuccess = true;
            }
            catch (System.Web.HttpException ex)
            {
                if (MailError == "") MailError = ex.Message;
            }
            catch (Exception ex)
            {
                if (MailError == "") MailError = ex.Message;
            }
            return "sent";
        }

        public delegate string SendEmailDelegate();

        /// <summary>
        /// Runs when the background send completes; EndInvoke collects the result of Send_Mail and
        /// any exception, both discarded here, so callers see the outcome only through MailSuccess
        /// and MailError.
        /// </summary>
        public void GetCallbackResults(IAsyncResult ar)
        {
            SendEmailDelegate d = (SendEmailDelegate)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate;
            try
            {
                d.EndInvoke(ar);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns "ok" as soon as the send is queued, before it finishes, and "no" only if queuing
        /// throws; the background send reads this instance's properties, so changes made after the
        /// call can affect the message.
        /// </summary>
        public string SendAsynchronouslyEmail()
        {
            string result = "ok";
            try
            {
                SendEmailDelegate d = new SendEmailDelegate(Send_Mail);
                AsyncCallback cb = new AsyncCallback(GetCallbackResults);

                d.BeginInvoke(cb, null);
            }
            catch
            {
                result = "no";
            }
            return result;
        }
    }
}
