/*
 * Exercises the user and setup business layer against a live database: creating and updating
 * profiles, toggling status, assigning rights, changing and resetting passwords, checking logins,
 * listing categories and side links, the session store and a data-access call. Most tests create a
 * user through NewUser, which encrypts the password with DataValidation.EncryptedText and passes a
 * nineteen-item profile array to Setup.save_Profile. Later sign-in checks pass that same encrypted
 * text, so the stored value is matched against encrypted input. Some tests set up a signed-in web
 * context with WebHost.SignedIn before calling methods that need one. Bare web controls such as
 * DataGrid, Label and Repeater are handed to the business methods, which bind or set them, and the
 * assertions then read back their items and text.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using DataAccess;
using Xunit;

namespace BUSINESSLAYER.Tests
{
    /// <summary>
    /// Each test works on its own rows, keyed by a value from Db.Unique or a random number, so the
    /// tests share the database without asserting on each other's data.
    /// </summary>
    public class UsersTests
    {
        /// <summary>A user made through Setup.save_Profile, as the user profile page makes one.</summary>
        public static int NewUser(string login, string password, string category = "1", string joined = "01/02/2024")
        {
            // The array is positional: index 0 is the login, 1 the encrypted password, 3 the first
            // name, 6 the join date, 7 the e-mail address, 16 the middle name and 17 the category.
            // The tests below read these positions back, so reordering the array changes what they
            // check.
            string[] list = { login, DataValidation.EncryptedText(password), "Ms", "Ann", login, "Clerk", joined,
                login + "@mailhost.example", "0100", "0700", "1 High St", "", "", "York", "YO1", "", "", category, "" };
            // Mode 1 with an empty id adds a user. The tests expect the new id, which is above
            // zero, or 0 when the login already exists.
            return new Setup().save_Profile(1, "", list);
        }

        [Fact]
        public void save_Profile_adds_and_updates_a_user_that_view_Profile_reads()
        {
            WebHost.SignedIn();
            string login = Db.Unique("ann");
            int id = NewUser(login, "pw1");
            Assert.True(id > 0);
            // A second add with the same login returns 0, so the login acts as a unique key.
            Assert.Equal(0, NewUser(login, "pw2"));

            string[] list = { login, "", "Dr", "Anne", "Smith", "Manager", "03/04/2024", "anne@mailhost.example", "", "", "", "", "", "Leeds", "", "", "Jo", "1", "" };
            // Mode 2 with the id as text updates that user and returns the same id.
            Assert.Equal(id, new Setup().save_Profile(2, id.ToString(), list));
            using (SqlDataReader profile = new Setup().view_Profile(id.ToString()))
            {
                Assert.True(profile.Read());
                Assert.Equal("Anne", profile["USER_INFO_FIRST_NAME"]);
                // Index 16 of the array is stored as USER_INFO_MIDDLE_NAME.
                Assert.Equal("Jo", profile["USER_INFO_MIDDLE_NAME"]);
                Assert.Equal("03/04/2024", profile["DATE_OF_JOIN"]);
            }
            Assert.NotEqual("", new Users().checkLogin(login, DataValidation.EncryptedText("pw1")));
        }

        [Fact]
        public void save_Profile_with_a_date_that_is_not_a_date_raises_the_procedures_error()
        {
            // The join-date slot carries an impossible month value. The test expects the database
            // conversion error to reach the caller as a SqlException rather than being turned into
            // a return code.
            SqlException error = Assert.Throws<SqlException>(() => NewUser(Db.Unique("bad"), "pw", "1", "31/31/2024"));
            Assert.Contains("Conversion failed", error.Message);
        }

        [Fact]
        public void change_Status_turns_a_user_inactive_and_sign_in_is_then_refused()
        {
            string login = Db.Unique("cs");
            int id = NewUser(login, "pw");
            // change_Status toggles the status. The first call makes the user inactive, so
            // Check_User refuses the correct password; the second call restores it.
            new Setup().change_Status(id.ToString());
            Assert.False(new Users().Check_User(login, DataValidation.EncryptedText("pw")));
            new Setup().change_Status(id.ToString());
            Assert.True(new Users().Check_User(login, DataValidation.EncryptedText("pw")));
        }

        /// <summary>
        /// Eight columns are needed because getProfile sets the visibility of column 7, the edit
        /// column. The DataField values are arbitrary here.
        /// </summary>
        private static DataGrid ProfileGrid()
        {
            DataGrid grid = new DataGrid { PageSize = 10 };
            for (int i = 0; i < 8; i++) grid.Columns.Add(new BoundColumn { DataField = "LOGIN_ID" });
            return grid;
        }

        [Fact]
        public void getProfile_binds_the_users_found_and_shows_the_edit_column_only_with_right_53()
        {
            string login = Db.Unique("gp");
            NewUser(login, "pw", "4");
            Label label = new Label();

            // Signed in with right 53, which the test name links to the edit column being shown.
            WebHost.SignedIn("1", "53");
            DataGrid grid = ProfileGrid();
            // Arguments are the grid, the sort field, the login filter, the category ("4",
            // matching the user made above) and a last filter value. The label receives the count
            // text.
            new Setup().getProfile(grid, "F_NAME", login, "4", "1", label);
            Assert.Equal("1 Records found.", label.Text);
            Assert.Equal(1, grid.Items.Count);
            Assert.True(grid.Columns[7].Visible);

            WebHost.SignedIn("1", "");
            grid = ProfileGrid();
            // Without right 53 the edit column is hidden on binding.
            new Setup().getProfile(grid, "", login, "0", "", label);
            Assert.False(grid.Columns[7].Visible);

            // With "0" as the last filter value the test expects no match for this user and the
            // "No record found" text.
            new Setup().getProfile(grid, "", login, "0", "0", label);
            Assert.Equal("No record found", label.Text);
        }

        [Fact]
        public void rights_are_listed_saved_and_read_back()
        {
            // The random id, between 100000 and 899999, keys both inserted rows and the right
            // category name, which keeps repeated runs apart.
            int action = new Random().Next(100000, 900000);
            Db.Exec("INSERT INTO USER_ACTION_RIGHTS (USER_ACTION_ID, ACTION_DESC, RIGHT_CATEGORY, CATEGORY_ORDER_BY_NO) VALUES (" + action + ", 'Edit deductions', 'Setup" + action + "', 1)");
            Db.Exec("INSERT INTO MST_RIGHTS (USER_ACTION_ID_FK, RIGHT_DESC) VALUES (" + action + ", 'Edit')");
            string right = Db.Scalar("SELECT RIGHT_ID_PK FROM MST_RIGHTS WHERE USER_ACTION_ID_FK = " + action).ToString();
            int user = NewUser(Db.Unique("rt"), "pw");
            Setup setup = new Setup();

            ArrayList all = Db.Closes(() => setup.get_Update_Rights(2));
            // Each entry of the list is built as action id, right id, action description, right
            // category and order number, joined with underscores.
            Assert.Contains(action + "_" + right + "_Edit deductions_Setup" + action + "_1", all.Cast<string>());

            // This overload assigns the right to the user and also stores the payment companies
            // "1,2" and the value "5000", which paymentLineValue reads back below.
            setup.get_Update_Rights(user.ToString(), right, action.ToString(), "Setup" + action, "1", 1, "1,2", "5000");
            Repeater repeater = new Repeater();
            setup.Load_repeater_Rights_Desc(repeater, user.ToString(), "Setup" + action, 1);
            Assert.Equal(1, repeater.Items.Count);
            // ASSIGNED is 1 for a right the user holds.
            Assert.Equal(1, Convert.ToInt32(((DataRowView)repeater.Items[0].DataItem)["ASSIGNED"]));
            Assert.True(Db.Closes(() => setup.check_Auth_Rights(user, action)));
            // An action id with no assigned right gives false.
            Assert.False(Db.Closes(() => setup.check_Auth_Rights(user, action + 1)));
            using (SqlDataReader value = setup.paymentLineValue(user.ToString()))
            {
                Assert.True(value.Read());
                Assert.Equal("5000", value["PAYMENT_VALUE"]);
                Assert.Equal("1,2", value["PAYMENT_COMPANY"]);
            }
        }

        [Fact]
        public void Change_Password_changes_the_password_sign_in_takes()
        {
            string login = Db.Unique("chg");
            NewUser(login, "old");
            Assert.Equal(1, new Setup().Change_Password(login, DataValidation.EncryptedText("new")));
            Assert.False(new Users().Check_User(login, DataValidation.EncryptedText("old")));
            Assert.True(new Users().Check_User(login, DataValidation.EncryptedText("new")));
            Assert.Equal(0, new Setup().Change_Password(Db.Unique("nobody"), "x"));
        }

        [Fact]
        public void Forgot_Password_mails_a_new_password_that_signs_in()
        {
            WebHost.SignedIn();
            string login = Db.Unique("fp");
            NewUser(login, "forgotten");
            // Forgot_Password returns 1 for a known login and 0 for an unknown one, and mails the
            // new password to the user's stored e-mail address.
            Assert.Equal(1, Db.Closes(() => new Setup().Forgot_Password(login)));
            Assert.Equal(0, Db.Closes(() => new Setup().Forgot_Password(Db.Unique("nobody"))));

            var mail = Mail.WaitFor(m => Mail.To(m, login + "@mailhost.example"));
            Assert.Equal("Reset Password", mail["subject"]);
            Assert.Equal("accounts@mailhost.example", mail["from"]);
            string html = (string)mail["html"];
            // The new password appears in the mail body as ten capital letters in quotes inside a
            // strong tag. The regex takes group 1, and the test expects that password to sign in
            // once encrypted.
            string password = System.Text.RegularExpressions.Regex.Match(html, "<strong>'([A-Z]{10})'</strong>").Groups[1].Value;
            Assert.True(new Users().Check_User(login, DataValidation.EncryptedText(password)));
        }

        [Fact]
        public void check_Login_says_whether_a_login_id_is_taken()
        {
            string login = Db.Unique("ck");
            Label label = new Label();
            // True means the login is free.
            Assert.True(Db.Closes(() => new Setup().check_Login(login, label)));
            NewUser(login, "pw");
            // Spaces around the login still match the existing user, so check_Login compares the
            // trimmed value, and it sets the label to say the login is taken.
            Assert.False(Db.Closes(() => new Setup().check_Login(" " + login + " ", label)));
            Assert.Equal("Login Id already Exist", label.Text);
        }

        [Fact]
        public void checkLogin_returns_the_users_twenty_fields_and_refuses_a_wrong_password()
        {
            string login = Db.Unique("si");
            int id = NewUser(login, "right");
            string[] fields = new Users().checkLogin(login, DataValidation.EncryptedText("right")).Split('!');
            // Splitting on '!' gives 21 pieces. Index 0 is the user id, 1 the login and 16 the
            // e-mail address.
            Assert.Equal(21, fields.Length);
            Assert.Equal(id.ToString(), fields[0]);
            Assert.Equal(login, fields[1]);
            Assert.Equal("1", fields[3]);
            Assert.Equal(login + "@mailhost.example", fields[16]);
            Assert.Equal("", new Users().checkLogin(login, DataValidation.EncryptedText("wrong")));
            // The plain password fails, because Check_User compares against the encrypted text.
            Assert.False(new Users().Check_User(login, "right"));
        }

        [Fact]
        public void user_categories_fill_the_list_and_the_grid()
        {
            WebHost.SignedIn();
            string category = Db.Unique("Category");
            Db.Exec("INSERT INTO MST_CATEGORY (CATEGORY) VALUES ('" + category + "')");
            DropDownList list = new DropDownList();
            new MasterPopulate().Populate_Category(list);
            // The list starts with an item whose value is "0", ahead of the categories read from
            // the table.
            Assert.Equal("0", list.Items[0].Value);
            Assert.NotNull(list.Items.FindByText(category));
            Assert.Contains(category, new Users().getCategory().Tables[0].AsEnumerable().Select(r => r["CATEGORY"].ToString()));

            DataGrid grid = new DataGrid();
            System.Web.UI.HtmlControls.HtmlTableRow row = new System.Web.UI.HtmlControls.HtmlTableRow();
            Label label = new Label();
            // Arguments are the grid, the sort expression, the category filter, a table row and a
            // label. When rows are found the row is hidden.
            new Users().getCategory(grid, "CATEGORY DESC", category, row, label);
            Assert.Equal(1, grid.Items.Count);
            Assert.False(row.Visible);
            // With no match the label shows "No record found" and the row is made visible.
            new Users().getCategory(grid, "", Db.Unique("none"), row, label);
            Assert.Equal("No record found", label.Text);
            Assert.True(row.Visible);
        }

        [Fact]
        public void Fetch_SideLinks_reads_the_links_of_the_listed_parents_in_order()
        {
            int parent = new Random().Next(100000, 900000);
            DataTable links = new DataTable();
            links.Columns.Add("PARENT_ID", typeof(int));
            links.Columns.Add("LINK_NAME", typeof(string));
            links.Columns.Add("ORDER_BY", typeof(int));
            // The rows are added out of ORDER_BY order, so reading them back shows whether the
            // query sorts them.
            links.Rows.Add(parent, "Second", 2);
            links.Rows.Add(parent, "First", 1);
            links.Rows.Add(parent + 1, "Other", 1);
            // Inserted through SqlDataAdapter.Update, as Payment.Create_Payment_Line inserts its rows.
            using (SqlConnection connection = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["Connection_String"]))
            {
                // Update sends InsertCommand once for each Added row, and the adapter opens and
                // closes the connection itself.
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.InsertCommand = new SqlCommand("INSERT INTO MST_SIDELINKS (PARENT_ID, LINK_NAME, ORDER_BY) VALUES (@PARENT_ID, @LINK_NAME, @ORDER_BY)", connection);
                adapter.InsertCommand.Parameters.Add("@PARENT_ID", SqlDbType.Int, 4, "PARENT_ID");
                adapter.InsertCommand.Parameters.Add("@LINK_NAME", SqlDbType.VarChar, 100, "LINK_NAME");
                adapter.InsertCommand.Parameters.Add("@ORDER_BY", SqlDbType.Int, 4, "ORDER_BY");
                Assert.Equal(3, adapter.Update(links));
            }
            // The parent ids are passed as one comma-separated string. Names are sorted before
            // comparing, because the order across two parents is not asserted.
            DataTable found = new Users().Fetch_SideLinks(parent + ", " + (parent + 1));
            Assert.Equal(new[] { "First", "Other", "Second" }, found.AsEnumerable().Select(r => r["LINK_NAME"].ToString()).OrderBy(n => n).ToArray());
            // For a single parent the first row is the one with ORDER_BY 1, even though it was
            // inserted second.
            Assert.Equal("First", new Users().Fetch_SideLinks(parent.ToString()).Rows[0]["LINK_NAME"]);
            // A string that is not just a list of ids is expected to return an empty table.
            Assert.Equal(0, new Users().Fetch_SideLinks(parent + "; DROP TABLE MST_SIDELINKS").Rows.Count);
        }

        [Fact]
        public void the_session_store_keeps_one_state_object_a_key()
        {
            WebHost web = new WebHost();
            // CreateSession must run first, otherwise IsSessionAlive is false and GetSession takes
            // the expiry path tested below.
            User_Sessions.CreateSession();
            Assert.True(User_Sessions.IsSessionAlive());
            Users_Info_Session user = (Users_Info_Session)User_Sessions.GetSession("Users_Info_Session");
            Assert.Equal("", user.USER_ID);
            user.USER_ID = "12";
            // GetSession returns the same stored object on each call, so changes to its fields
            // persist without being written back.
            Assert.Same(user, User_Sessions.GetSession("Users_Info_Session"));
            Invoicing_Info_Session invoicing = (Invoicing_Info_Session)User_Sessions.GetSession("Invoicing_Info_Session");
            // A key the store does not recognise gives null.
            Assert.Null(User_Sessions.GetSession("Unknown_Session"));

            User_Sessions.RemoveAllKeysExceptUserInfo();
            // After RemoveAllKeysExceptUserInfo, asking for the invoicing state gives a fresh
            // object.
            Assert.NotSame(invoicing, User_Sessions.GetSession("Invoicing_Info_Session"));
            User_Sessions.RemoveSession("Users_Info_Session");
            // After RemoveSession the user state is rebuilt with an empty USER_ID.
            Assert.Equal("", ((Users_Info_Session)User_Sessions.GetSession("Users_Info_Session")).USER_ID);
            // No script is written while the session is alive.
            Assert.Equal("", web.Written());
        }

        [Fact]
        public void an_expired_session_writes_the_logout_script_and_ends_the_response()
        {
            WebHost web = new WebHost();
            Assert.False(User_Sessions.IsSessionAlive());
            // With no session, GetSession writes the logout script and ends the response, which
            // surfaces here as an exception.
            Assert.ThrowsAny<Exception>(() => User_Sessions.GetSession("Users_Info_Session"));
            string script = web.Written();
            Assert.Contains("window.location.href = '/app/Default.aspx'", script);
            Assert.Contains("{ window.LogOut();}", script);
            // The script calls window.LogOut() but does not alert it.
            Assert.DoesNotContain("alert(window.LogOut)", script);
        }

        [Fact]
        public void the_stand_in_returns_output_parameters_and_runs_the_given_raw_sql()
        {
            SqlParameter statement = new SqlParameter("@stmt", "SET @RESULT = 6 * 7");
            SqlParameter declaration = new SqlParameter("@params", "@RESULT INT OUTPUT");
            // sp_executesql runs the statement with @params declaring @RESULT as an output
            // parameter. RunSPReturnValue returns that output, 6 × 7 = 42.
            Assert.Equal(42, new DBAccess().RunSPReturnValue("sp_executesql", "@RESULT", statement, declaration));

            // Invoicing.getDate: CONVERT(..., 103), ISNULL and + in one statement.
            Db.Exec("INSERT INTO INVOICE (INVOICE_DATE) VALUES ('2024-03-05')");
            // The highest invoice id is taken to be the row just inserted.
            string invoice = Db.Scalar("SELECT MAX(INVOICE_ID) FROM INVOICE").ToString();
            // The next credit note number is the highest existing one plus 1, or 1 when the table
            // is empty because ISNULL turns a null maximum into 0.
            int next = Convert.ToInt32(Db.Scalar("SELECT ISNULL(MAX(CONVERT(INT, CREDIT_NOTE_NO)), 0) + 1 FROM CREDIT_NOTE"));
            using (SqlDataReader date = new Invoicing().getDate(invoice))
            {
                Assert.True(date.Read());
                // Style 103 formats the stored date as day/month/year.
                Assert.Equal("05/03/2024", date["newdate"]);
                Assert.Equal(next, Convert.ToInt32(date["Note_No"]));
            }
        }
    }
}
