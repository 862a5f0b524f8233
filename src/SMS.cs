/*
 * Wraps stored-procedure calls for composing, editing, listing, sending, deleting and receiving
 * SMS records, and writes some results straight into ASP.NET Web Forms controls passed in by the
 * caller. Every method goes through the one DBAccess object created in the constructor. Most
 * methods call the teltatix_SMS procedure and differ only in the @CALL_TYPE value and the
 * parameters they send. Some methods return tables, delimited strings or integer result codes;
 * others fill labels, grids, text boxes or drop-down lists and return at most a flag. Four methods
 * catch and discard every exception, so a database failure shows up as unchanged controls or a
 * zero return.
 */
#region  Imports using directives 
using System;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Data;
using DataAccess;
#endregion

namespace BUSINESSLAYER
{
    /// <summary>
    /// Keeps no state between calls other than the data-access object, so one instance can serve
    /// several calls in any order.
    /// </summary>
    public class SMS
    {
        /// <summary>
        /// Created in the constructor and used by every method. Each SMS instance gets its own
        /// DBAccess.
        /// </summary>
        private DBAccess objDBAccess = null;
        public SMS()
        {
            objDBAccess = new DBAccess();
        }

        /********************************************************************************      
       # Function         : Compose SMS
       # Parameters       : Destination,message,status,messagetype,CallType
       **********************************************************************************/


        public int compose_Sms(string txtDestination, string drDestination, string message, int status, int master_Type, int master_Id, string user_id, int Call_Type, int messageStatus)
        {
            // Receives whatever integer the procedure returns; the method passes it back
            // unchanged.
            int IsSuccess = 0;
            string destination = "";
            // Picks the destination from either the typed text or the drop-down value. The typed
            // text is used only when the drop-down value is empty. If both are non-empty, neither
            // branch runs and the empty initial value is sent.
            if (txtDestination == "")
            {
                destination = drDestination;
            }
            else if (drDestination == "")
            {
                destination = txtDestination;
            }

            //To store the compose data
            IsSuccess = objDBAccess.RunSPReturnInteger("teltatix_spComposeMessage", new SqlParameter("@DESTINATION", destination), new SqlParameter("@MESSAGE", message), new SqlParameter("@STATUS", status), new SqlParameter("@MASTER_TYPE", master_Type), new SqlParameter("@MASTER_ID", master_Id), new SqlParameter("@USER_ID", user_id), new SqlParameter("@CALL_TYPE", Call_Type), new SqlParameter("@MESSAGE_STATUS", messageStatus));
            // Returns the raw result of teltatix_spComposeMessage. The UI layer decides what a
            // success value is.
            return IsSuccess;
        }
        /********************************************************************************      
      #Function           : Update Telecom
      # Parameters       : Username, password, active 
      # Description      : To update telecom user old details  into new record 
      **********************************************************************************/

        public int UpdateTelecomUser(string Uname, string password, Boolean status, int Call_Type, Label objmessage)
        {
            int IsSuccess = 0;
            // Sends the user name, password and active flag to teltatix_SMS under the caller's
            // call type.
            IsSuccess = objDBAccess.RunSPReturnInteger("teltatix_SMS", new SqlParameter("@uname", Uname), new SqlParameter("@password", password), new SqlParameter("@active", status), new SqlParameter("@CALL_TYPE", Call_Type));
            // Only a result of exactly 1 changes the label. Any other value leaves its current
            // text in place, so the caller must check the return value to detect failure.
            if (IsSuccess == 1)
            {
                objmessage.Text = "Record Updated Successfully..";
            }

            return IsSuccess;
        }


        /********************************************************************************      
        # Function         : Update SMS
        # Parameters       : messageid,destination,message,status,message type
        # Description      : To update compose record
        **********************************************************************************/


        public int update_Sms(string txtDestination, string drDestination, string message, int Mid, string Mtype, int messasgeId, int Call_Type, int status)
        {
            int IsSuccess = 0;
            string destination = "";
            // Chooses the destination by the same rule as compose_Sms. When both inputs are
            // non-empty, an empty destination is passed.
            if (txtDestination == "")
            {
                destination = drDestination;
            }
            else if (drDestination == "")
            {
                destination = txtDestination;
            }

            // The parameter names here (for example @desination and @masterType as a string) must
            // match the procedure exactly as written. Renaming them on this side alone breaks the
            // call.
            IsSuccess = objDBAccess.RunSPReturnInteger("teltatix_SMS", new SqlParameter("@desination", destination), new SqlParameter("@Message", message), new SqlParameter("@masterID", Mid), new SqlParameter("@masterType", Mtype), new SqlParameter("@messageID", messasgeId), new SqlParameter("@CALL_TYPE", Call_Type), new SqlParameter("@Status", status));
            return IsSuccess;
        }

        /********************************************************************************      
        # Function         : View Compose
        # Parameters       : messageid
        # Description      : To get message details based on message id
        **********************************************************************************/


        public DataTable viewCompose(int message_Id)
        {
            DataTable objDataTable;
            // Reads from the same procedure that compose_Sms writes to, with the call type fixed
            // at 2 and only the message id supplied.
            objDataTable = objDBAccess.RunSPReturnDataTable("teltatix_spComposeMessage", new SqlParameter("@MESSAGE_ID", message_Id), new SqlParameter("@CALL_TYPE", 2));
            return objDataTable;
        }


        /********************************************************************************      
        # Function         : Sent Batch List
        # Description      : To get sent batch list
        **********************************************************************************/

        public DataTable getSentBatchList(string CallType) {           
            DataTable dtblSentBatchList;
            // Lists batches for a call type without filtering by batch number.
            dtblSentBatchList = objDBAccess.RunSPReturnDataTable("teltatix_spGetSMSList", new SqlParameter("@CALLTYPE", CallType));
            return dtblSentBatchList;
        }
        public DataTable getSentBatchList(string BatchNo, string CallType)
        {
            DataTable dtblSentBatchList;
            // Trims the batch number before sending it, so " B1 " is sent as "B1". A null BatchNo
            // throws before the database is reached.
            dtblSentBatchList = objDBAccess.RunSPReturnDataTable("teltatix_spGetSMSList", new SqlParameter("@BATCH_NO", BatchNo.Trim()), new SqlParameter("@CALLTYPE", CallType));
            return dtblSentBatchList;
        }


        /********************************************************************************      
        # Function         : Get Unsent Message
        # Description      : To get unsent record based on different conditions
        **********************************************************************************/


        public int GetUnsentMessage(string sort, DataGrid dgrdUnsent, Label objRec, Label objCount, int calltype, int status)
        {
            DataSet myds;
            int flag = 0;
            try
            {
                // Fetches messages for the given call type and status. Only the first table of the
                // returned set is used.
                myds = objDBAccess.RunSPReturnDataSet("teltatix_SMS", new SqlParameter("@CALL_TYPE", calltype), new SqlParameter("@status", status));
                if (myds.Tables[0].Rows.Count > 0)
                {
                    // With three rows, for example, the label reads "3  Message(s) found". The two
                    // spaces come from the literal.
                    objCount.Text = myds.Tables[0].Rows.Count.ToString() + "  Message(s) found";
                    dgrdUnsent.Visible = true;
                    // The flag becomes 1 only when at least one row came back. It stays 0 for an
                    // empty result or when an exception happens before this point.
                    flag = 1;
                    DataView dv = myds.Tables[0].DefaultView;
                    // A null sort keeps the order in which the procedure returned the rows. Any
                    // other value must use DataView sort syntax, such as "destination DESC". An
                    // invalid sort throws, and the catch below hides the error.
                    if (sort != null)
                    {
                        dv.Sort = sort;
                    }

                    dgrdUnsent.DataSource = dv;
                    dgrdUnsent.DataBind();
                }
                else
                {
                    // The no-records label is only made visible here. It is never hidden when rows
                    // are found, so the caller must reset it.
                    objRec.Visible = true;
                    objRec.Text = "No record(s)found...";
                    dgrdUnsent.Visible = false;
                }
                myds.Dispose();
            }
            catch (Exception)
            {
            }
            finally
            {
                myds = null;
            }
            return flag;
        }


        /********************************************************************************      
        # Function         : Get Company Details
        # Parameters       : Calltype , Unsername , Password
        # Description      : To get telecom username and password
        **********************************************************************************/


        public int GetCompanyDetails(TextBox objUname, TextBox objPassword, int calltype)
        {
            DataSet myds;
            int flag = 0;
            try
            {

                // Reads the stored SMS account credentials for the given call type. Only the first
                // row is used.
                myds = objDBAccess.RunSPReturnDataSet("teltatix_SMS", new SqlParameter("@CALL_TYPE", calltype));
                if (myds.Tables[0].Rows.Count > 0)
                {

                    // Copies the sms_uname and sms_password columns into the text boxes. If no row
                    // comes back, the boxes keep their current text.
                    objUname.Text = myds.Tables[0].Rows[0]["sms_uname"].ToString();
                    objPassword.Text = myds.Tables[0].Rows[0]["sms_password"].ToString();

                }
                myds.Dispose();
            }
            catch (Exception)
            {
            }
            finally
            {
                myds = null;
            }
            // flag is never changed in this method, so it returns 0 in every case, including
            // success.
            return flag;
        }


        /********************************************************************************      
        # Function         : Edit Message
        # Parameters       : Destination,message,status,message type,Message id,CallType
        # Description      : To get records to modify
        **********************************************************************************/


        public void EditMessage(int MessageNo, Label objMesId, Label objdestination, Label objrecp, Label objdstatus, Label objMessage, int calltype, int status)
        {
            DataSet myds;
            try
            {
                // Looks up one message by number, call type and status. Only the first returned
                // row fills the labels.
                myds = objDBAccess.RunSPReturnDataSet("teltatix_SMS", new SqlParameter("@CALL_TYPE", calltype), new SqlParameter("@messageNo", MessageNo), new SqlParameter("@status", status));
                if (myds.Tables[0].Rows.Count > 0)
                {
                    // Builds the heading from the message id. An id of 42, for example, gives "SMS
                    // Message #42".
                    objMesId.Text = "SMS Message #" + myds.Tables[0].Rows[0]["MESSAGE_ID"].ToString();
                    objdestination.Text = myds.Tables[0].Rows[0]["destination"].ToString();
                    objrecp.Text = myds.Tables[0].Rows[0]["Name"].ToString();
                    // The status text is fixed at "Unsent" whatever status value was passed in.
                    objdstatus.Text = "Unsent";
                    objMessage.Text = myds.Tables[0].Rows[0]["MESSAGE"].ToString();
                }
                myds.Dispose();
            }
            catch (Exception)
            {
            }
            finally
            {
                myds = null;
            }

        }


        /********************************************************************************      
        # Function         : Update Message
        # Parameters       : Returns Destination,Name,message and masterid
        # Description      : To display and modify message
        **********************************************************************************/


        public string UpdateMessage(int MessageNo, int calltype)
        {
            DataSet myds;
            string Text = "";
            // Unlike the label-filling methods, this one has no try block and no row check. If no
            // row comes back, reading Rows[0] throws to the caller.
            myds = objDBAccess.RunSPReturnDataSet("teltatix_SMS", new SqlParameter("@CALL_TYPE", calltype), new SqlParameter("@messageNo", MessageNo));
            // Joins destination, Name, Message and MASTER_ID, each followed by "~". Values d, n, m
            // and 7, for example, give "d~n~m~7~". Splitting on "~" therefore yields an empty
            // fifth element.
            Text = Text + myds.Tables[0].Rows[0]["destination"].ToString() + "~";
            Text = Text + myds.Tables[0].Rows[0]["Name"].ToString() + "~";
            Text = Text + myds.Tables[0].Rows[0]["Message"].ToString() + "~";
            Text = Text + myds.Tables[0].Rows[0]["MASTER_ID"].ToString() + "~";
            return Text;
        }


        /********************************************************************************      
        # Function         : SentMessage
        # Parameters       : Calltype and message id
        # Description      : To map success flag
        **********************************************************************************/


        public int SentMessage(int Call_Type, string MessageId)
        {
            int success = 0;
            DataTable dt = null;
            // Sends the message id as a string, so the caller may pass whatever id list the
            // procedure accepts.
            dt = objDBAccess.RunSPReturnDataTable("teltatix_SMS", new SqlParameter("@CALL_TYPE", Call_Type), new SqlParameter("@messageID", MessageId));
            if (dt.Rows.Count > 0)
            {
                // Reads SUCCESS from the first row only. A value that is not an integer makes
                // int.Parse throw, and no rows leaves the result at 0.
                success = int.Parse(dt.Rows[0]["SUCCESS"].ToString());
            }

            return success;
        }


        /********************************************************************************      
        # Function         : Delete Message
        # Parameters       : CallType and message id
        # Description      : Actual deletion
        **********************************************************************************/


        public int DeleteMessages(int Call_Type, string MessageId)
        {
            int success = 0;
            DataTable dt = null;
            // Same request shape and result handling as SentMessage. Only the caller's call type
            // tells the two apart.
            dt = objDBAccess.RunSPReturnDataTable("teltatix_SMS", new SqlParameter("@CALL_TYPE", Call_Type), new SqlParameter("@messageID", MessageId));
            if (dt.Rows.Count > 0)
            {
                success = int.Parse(dt.Rows[0]["SUCCESS"].ToString());
            }

            return success;
        }


        /********************************************************************************      
        # Function         : Populate Phone
        # Parameters       : Dropdown ,mastername
        # Description      : To bind phone number againt receipent id
        **********************************************************************************/



        public void Populate_Phone(DropDownList genericDropDown, int MasterId, string no, int Calltype)
        {
            DataTable phoneTable = new DataTable();
            // Sends call type "4" with the master id to fetch that recipient's phones.
            phoneTable = objDBAccess.RunSPReturnDataTable("teltatix_SMS", new SqlParameter("@CALL_TYPE", "4"), new SqlParameter("@masterID", MasterId));
            // PHONE_ID becomes each item's value and PHONE_NUMBER its visible text.
            genericDropDown.DataValueField = "PHONE_ID";
            genericDropDown.DataTextField = "PHONE_NUMBER";
            genericDropDown.DataSource = phoneTable;
            genericDropDown.DataBind();
            // This overwrites the display text of the item that is selected after binding, which
            // by default is the first one. It does not change which item is selected. With no phone
            // bound there is no selected item, and the list is left empty.
            if (genericDropDown.SelectedItem != null) genericDropDown.SelectedItem.Text = no;
        }

        /********************************************************************************      
        # Function         : getPhoneNumber
        # Parameters       : Messaster id,Mastertype and Calltype
        # Description      : To get phone number
        **********************************************************************************/

        public string GetPhoneNumber(int MasterId, string Mtype, int Calltype)
        {
            SqlDataReader objSqlDataReader;
            string phoneNumbers = "";
            string name = "";



            // Sends call type "5" with the master id and type to fetch every phone of one
            // recipient.
            objSqlDataReader = objDBAccess.RunSPReturnDR("teltatix_SMS", new SqlParameter("@CALL_TYPE", "5"), new SqlParameter("@masterID", MasterId), new SqlParameter("@masterType", Mtype));
            if (objSqlDataReader.HasRows)
            {
                while (objSqlDataReader.Read())
                {
                    // Appends each number followed by "$". Only the name from the last row read is
                    // kept.
                    phoneNumbers = phoneNumbers + objSqlDataReader["phoneNo"] + "$";
                    name = objSqlDataReader["FName"].ToString();

                }
                objSqlDataReader.Close();

                // Two rows, p1 and p2, with FName N, give "p1$p2$#N". Callers split on "#" and
                // then on "$".
                return phoneNumbers + "#" + name;
            }


            else
            {
                objSqlDataReader.Close();
                // The literal "None" is the signal for no rows. A recipient whose only phone
                // number reads "None" could not be told apart from no rows.
                return "None";
            }

        }




        /********************************************************************************      
        # Function         : View Received Message
        # Parameters       : Messageid,Destination,status,message type,Receebed Date,Calltype
        # Description      : To get records to display
        **********************************************************************************/

        public void ViewReceivedMessage(int MessageNo, Label objMesId, Label objdestination, Label objrecp, Label objdstatus, Label objMessage, Label objRdt, int calltype, int status, string view)
        {
            DataSet myds;
            try
            {
                // Passes the view argument as @condition along with call type, message number and
                // status.
                myds = objDBAccess.RunSPReturnDataSet("teltatix_SMS", new SqlParameter("@CALL_TYPE", calltype), new SqlParameter("@messageNo", MessageNo), new SqlParameter("@status", status), new SqlParameter("@condition", view));
                if (myds.Tables[0].Rows.Count > 0)
                {
                    // Reads the column spelled REVECEIVED_DATE. The name must match the
                    // procedure's result exactly.
                    objRdt.Text = myds.Tables[0].Rows[0]["REVECEIVED_DATE"].ToString();
                    objMesId.Text = "SMS Message #" + myds.Tables[0].Rows[0]["MESSAGE_ID"].ToString();
                    objdestination.Text = myds.Tables[0].Rows[0]["destination"].ToString();
                    objrecp.Text = myds.Tables[0].Rows[0]["Name"].ToString();
                    // The status text is fixed at "Received" whatever status was passed in.
                    objdstatus.Text = "Received";
                    objMessage.Text = myds.Tables[0].Rows[0]["Message"].ToString();
                }
                myds.Dispose();
            }
            catch (Exception)
            {
            }
            finally
            {
                myds = null;
            }

        }

        /********************************************************************************      
       # Function         : SAVE_RECEIVE_SMS
       # Parameters       : Message,sender
       # Description      : To insert values when retrieved
       **********************************************************************************/

        public void Save_Receeved_Sms(DataSet dset)
        {
            // Saves every row of every table in the set, one procedure call per row. There is no
            // transaction, so a failure partway leaves the earlier rows saved.
            int n = 0;

            if (dset.Tables.Count > 0)
            {
                n = dset.Tables.Count;
                for (int j = 0; j < n; j++)
                {
                    // Tables with no rows are skipped. Each table that has rows must contain
                    // sender, messageText and receivedate columns, or the indexing below throws.
                    if (dset.Tables[j].Rows.Count > 0)
                    {
                        // The row count is read once before the loop, so rows added to the table
                        // during the loop are not saved.
                        for (int rowCount = dset.Tables[j].Rows.Count, rowIndex = 0; rowIndex < rowCount; rowIndex++)
                        {
                            // Every row is stored with call type 9 and status 2. The received date
                            // is sent as text, so its format is whatever the source table's
                            // ToString gives.
                            objDBAccess.RunSP("[teltatix_SMS]", new SqlParameter("@CALL_TYPE", 9), new SqlParameter("@sender", dset.Tables[j].Rows[rowIndex]["sender"].ToString()), new SqlParameter("@Message", dset.Tables[j].Rows[rowIndex]["messageText"].ToString()), new SqlParameter("@status", 2), new SqlParameter("@recvDate", dset.Tables[j].Rows[rowIndex]["receivedate"].ToString()));
                        }
                    }
                }
            }
        }



        /********************************************************************************      
      # Function         : Get Message Details
      # Parameters       : Message id
      # Description      : To get message details
      **********************************************************************************/
        public DataTable getMessageDetail(int msgID, int status) {
            //get the message detail from database
            DataTable dtmsgdetail;
            // Fetches one message by number and status with call type fixed at 1. The table is
            // returned without further checks.
            dtmsgdetail = objDBAccess.RunSPReturnDataTable("[teltatix_SMS]", new SqlParameter("@CALL_TYPE", 1), new SqlParameter("@messageNo", msgID), new SqlParameter("@status", status));
            return dtmsgdetail;
        }



        /********************************************************************************      
     # Function         : getSmsInFormatToSend
     # Parameters       : Message Id
     # Description      : To getSmsInFormatToSend
     ***********************************************************************************/
        public DataTable getSmsInFormatToSend(string strMsgId, string strCallType)
        {
            //get the message detail from database
            DataTable dtmsgdetail;
            // Passes the id string and call type as given. Any joining of several ids into
            // strMsgId must already be done by the caller.
            dtmsgdetail = objDBAccess.RunSPReturnDataTable("[teltatix_SMS]", new SqlParameter("@CALL_TYPE", strCallType), new SqlParameter("@strSmsIds", strMsgId));
            return dtmsgdetail;
        }
    }
}
