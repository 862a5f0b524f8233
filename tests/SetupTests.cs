/*
 * Exercises the Setup master-data methods against the database: payment types, banking systems,
 * contract rules and units, occupations, note subjects, deductions, countries, currencies, VAT
 * rules, narrations, starter pack items, expense types, bank charges and uploaded files. Most
 * tests save a record, check that a second save with the same name returns a failure code, and
 * read the id back through a lookup. They then turn the record inactive with a status method and
 * list it by status through a DataGrid and Label, asserting the exact label wording each page
 * shows. Later tests cover refused values, page indexes pulled back into range, and names
 * containing a quote.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Xunit;

namespace BUSINESSLAYER.Tests
{
    public class SetupTests
    {
        /// <summary>
        /// Picks the one row whose column, read as text, equals value. Single throws when no row or
        /// more than one row matches, so each lookup also asserts that the value occurs exactly
        /// once in the result.
        /// </summary>
        private static DataRow Row(DataTable table, string column, string value)
        {
            return table.AsEnumerable().Single(r => r[column].ToString() == value);
        }

        /// <summary>
        /// Reads back what a listing method bound. The cast expects the grid's DataSource to be a
        /// DataView and throws InvalidCastException otherwise. ToTable copies the view's rows, in
        /// the view's sort order, into a new table.
        /// </summary>
        private static DataTable Bound(DataGrid grid)
        {
            return ((DataView)grid.DataSource).ToTable();
        }

        /// <summary>
        /// Fetches the COMMON_TABLE view held by the Setup_Info_Session object. The payment listing
        /// leaves the bound view there when rows are found, and the test expects null after an
        /// empty listing.
        /// </summary>
        private static DataView CommonTable()
        {
            return ((Setup_Info_Session)User_Sessions.GetSession("Setup_Info_Session")).COMMON_TABLE;
        }

        [Fact]
        public void payment_types_are_saved_bound_to_the_grid_and_turned_inactive()
        {
            WebHost.SignedIn();
            Setup setup = new Setup();
            string name = Db.Unique("Pay");
            // The name is saved with a space on each side, but the lookup below compares against
            // the bare name, so the test expects the stored name to be trimmed. A new payment type
            // reports 1.
            Assert.Equal(1, setup.UpdatePaymentDetails("0", " " + name + " ", "PT", "1"));
            // An empty id also saves as new, so a second save of the same name returns 0 even
            // though the short name differs.
            Assert.Equal(0, setup.UpdatePaymentDetails("", name, "XX", "1"));
            string id = Row(setup.getPaymentDetails(name, ""), "NAME", name)["PAYMENT_TYPES_ID"].ToString();

            DataGrid grid = new DataGrid();
            Label label = new Label();
            setup.getPaymentDetails(grid, "NAME DESC", name, label, "1");
            // The label text, including its wording and full stop, is asserted exactly. The other
            // listings below use different wordings, singular or plural, with or without a full
            // stop.
            Assert.Equal("1 record(s) found.", label.Text);
            Assert.Equal(1, grid.Items.Count);
            // One matched row leaves a one-row view in the session beside the bound grid.
            Assert.Equal(1, CommonTable().Count);

            // After the status update, the listing filtered with "1" finds nothing. It hides the
            // grid, puts the red message in the label and leaves no view in the session.
            setup.UpdatePaymentTypeStatus(id, "1");
            setup.getPaymentDetails(grid, "", name, label, "1");
            Assert.False(grid.Visible);
            Assert.Equal("<font color='red'>No record found.</font>", label.Text);
            Assert.Null(CommonTable());
            // Passing "0" instead of an empty string still returns the row, now with RDSTATUS 0.
            Assert.Equal(0, Convert.ToInt32(Row(setup.getPaymentDetails(name, "0"), "NAME", name)["RDSTATUS"]));
        }

        [Fact]
        public void payment_types_with_bank_details_are_saved_fetched_listed_and_turned_inactive()
        {
            WebHost.SignedIn();
            Setup setup = new Setup();
            string name = Db.Unique("Faster");
            // Save_Edit_PaymentTypes with id 0 inserts and returns the new id. It returns 0 for a
            // name already used, and returns the same id when given it with changed values.
            int id = setup.Save_Edit_PaymentTypes(0, name, "FP", 1, 2, 1.5, 3.25, 1);
            Assert.True(id > 0);
            Assert.Equal(0, setup.Save_Edit_PaymentTypes(0, name, "FP", 1, 2, 1.5, 3.25, 1));
            Assert.Equal(id, setup.Save_Edit_PaymentTypes(id, name, "FPS", 0, 1, 2, 4, 1));
            DataRow row = setup.getPaymentType_Data_Edit(id).Rows[0];
            Assert.Equal("FPS", row["SHORT_NAME"]);
            // The seventh argument, 4 on the update, comes back as decimal 4m, so the column is
            // compared as decimal and not double.
            Assert.Equal(4m, row["MAX_BANK_CHARGE"]);

            DataGrid grid = new DataGrid();
            Label label = new Label();
            setup.getPaymentTypes_Details(grid, "PAYMENT_TYPES DESC", name, label, "", "3");
            Assert.Equal(1, grid.Items.Count);
            setup.UpdatePaymentType_Status(id.ToString(), "1");
            // After the status update the listing with "0" still finds the type, with the same
            // label wording as the payment details listing.
            setup.getPaymentTypes_Details(grid, "", name, label, "0", "3");
            Assert.Equal("1 record(s) found.", label.Text);
        }

        [Fact]
        public void contract_rule_units_are_saved_renamed_listed_and_turned_inactive()
        {
            WebHost.SignedIn();
            Setup setup = new Setup();
            string name = Db.Unique("Hour");
            // A new unit reports 1 and a repeat of the same name 0. The id is read from the first
            // column of the lookup.
            Assert.Equal(1, Db.Closes(() => setup.UpdateContractRulesUnitDetails("0", name, "1")));
            Assert.Equal(0, setup.UpdateContractRulesUnitDetails("0", name, "1"));
            string id = Row(setup.getContracRulesUnit(name, ""), "NAME", name)[0].ToString();
            // Saving under the existing id with the name plus "s" renames the unit; the inactive
            // listing below binds the new name.
            Assert.Equal(1, setup.UpdateContractRulesUnitDetails(id, name + "s", "1"));
            setup.UpdateContractRulesUnitStatus(id, "1");
            DataGrid grid = new DataGrid();
            Label label = new Label();
            // Filtered with "0" after the status update, the listing binds the renamed unit and
            // labels one record.
            setup.getContractRulesUnit(grid, "NAME", name, label, "0");
            Assert.Equal(name + "s", Bound(grid).Rows[0]["NAME"]);
            Assert.Equal("1 record(s) found.", label.Text);
        }

        [Fact]
        public void occupations_are_saved_offered_in_the_occupation_list_and_turned_inactive()
        {
            WebHost.SignedIn();
            Setup setup = new Setup();
            string name = Db.Unique("Welder");
            Assert.Equal(1, Db.Closes(() => setup.UpdateOccupationDetails("0", name, "1")));
            Assert.Equal(0, setup.UpdateOccupationDetails("0", name, "1"));
            string id = Row(setup.getOccupation(name, ""), "NAME", name)[0].ToString();
            DropDownList list = new DropDownList();
            // Populate_Occupation fills the list with occupation names as item text and their ids
            // as values. The new occupation is therefore found by its text and carries the id from
            // the lookup.
            new MasterPopulate().Populate_Occupation(list);
            Assert.Equal(id, list.Items.FindByText(name).Value);

            setup.UpdateOccupationStatus(id, "1");
            DataGrid grid = new DataGrid();
            Label label = new Label();
            // After the status update the occupation is missing from the "1" listing and present
            // in the "0" listing.
            setup.getOccupation(grid, "", name, label, "1");
            Assert.Equal("<font color='red'>No record found.</font>", label.Text);
            setup.getOccupation(grid, "NAME", name, label, "0");
            Assert.Equal(1, grid.Items.Count);
        }

        [Fact]
        public void note_subjects_are_saved_listed_by_status_and_turned_inactive()
        {
            WebHost.SignedIn();
            Setup setup = new Setup();
            string name = Db.Unique("Subject");
            Assert.Equal(1, Db.Closes(() => setup.UpdateNotesSubjectDetails("0", name, "1")));
            Assert.Equal(0, setup.UpdateNotesSubjectDetails("0", name, "1"));
            // While active, the subject is returned by getNotesSubject with "1". The status update
            // removes it from that result, and the "0" grid then lists it.
            string id = Row(setup.getNotesSubject(name, "1"), "NOTES_SUBJECT_NAME", name)[0].ToString();
            setup.UpdateNotesSubjectStatus(id, "1");
            Assert.Empty(setup.getNotesSubject(name, "1").Rows);
            DataGrid grid = new DataGrid();
            Label label = new Label();
            setup.getNotesSubject(grid, "NOTES_SUBJECT_NAME", name, label, "0");
            Assert.Equal(1, grid.Items.Count);
        }

        [Fact]
        public void deductions_are_saved_fetched_and_turned_inactive()
        {
            Setup setup = new Setup();
            string name = Db.Unique("Loan");
            // InsertUpdateDeductions answers in strings: "1" for a new deduction and "0" for a
            // repeated name.
            Assert.Equal("1", setup.InsertUpdateDeductions("0", name, "1", "12.5", "2", "1"));
            Assert.Equal("0", setup.InsertUpdateDeductions("0", name, "1", "5", "2", "1"));
            string id = Row(setup.Bind_DeductionGrid(name, ""), "NAME", name)[0].ToString();
            // getDeductionDetails joins the saved fields with '#' and ends with one. The fields
            // are the name, "1", the value "12.5" shown as 12.50 with two decimals, then "2".
            Assert.Equal(name + "#1#12.50#2#", setup.getDeductionDetails(id));
            setup.UpdateDeductionStatus(id, "1");
            // After the status update the row is still returned with "0", and its RDSTATUS is 0.
            Assert.Equal(0, Convert.ToInt32(Row(setup.Bind_DeductionGrid(name, "0"), "NAME", name)["RDSTATUS"]));
        }

        [Fact]
        public void the_deduction_grid_shows_its_edit_column_only_to_a_user_with_right_38()
        {
            string name = Db.Unique("Levy");
            new Setup().InsertUpdateDeductions("0", name, "2", "3", "1", "1");
            foreach (string rights in new[] { "12,38", "12" })
            {
                // The same deduction is listed once for a user signed in with rights "12,38" and
                // once with "12".
                WebHost.SignedIn("1", rights);
                DataGrid grid = new DataGrid();
                // Four columns are added first because the assertion reads the visibility of
                // column index 3.
                for (int i = 0; i < 4; i++) grid.Columns.Add(new BoundColumn { DataField = "NAME" });
                Label label = new Label();
                new Setup().Bind_DeductionGrid(grid, name, "NAME", "1", label);
                Assert.Equal("1 record(s) found.", label.Text);
                // Column 3 is visible for "12,38" and hidden for "12", so only a user holding 38
                // sees it.
                Assert.Equal(rights == "12,38", grid.Columns[3].Visible);
            }
        }

        [Fact]
        public void banking_systems_and_their_apis_are_saved_listed_in_order_and_deleted()
        {
            Setup setup = new Setup();
            string name = Db.Unique("Bank");
            // With four arguments, UpdateBankingMastersDetails saves a banking system. Both "0"
            // and an empty id insert, and a repeated name returns 0.
            Assert.Equal(1, setup.UpdateBankingMastersDetails("0", name + "A", "1", "2"));
            Assert.Equal(1, setup.UpdateBankingMastersDetails("", name + "B", "1", "2"));
            Assert.Equal(0, setup.UpdateBankingMastersDetails("", name + "A", "1", "2"));
            DataTable masters = setup.getBankingSystems(name, "", "NAME DESC", "1");
            // Sorted by "NAME DESC", the B name comes before the A name, so Rows[1] below is the A
            // system.
            Assert.Equal(new[] { name + "B", name + "A" }, masters.AsEnumerable().Select(r => r["NAME"].ToString()).ToArray());
            string id = masters.Rows[1]["BANK_MASTER_ID"].ToString();

            int paymentType = setup.Save_Edit_PaymentTypes(0, Db.Unique("Api"), "API", 1, 0, 0, 0, 1);
            // With five arguments the same method saves an API under the banking system id, naming
            // the payment type made just before.
            Assert.Equal(1, setup.UpdateBankingMastersDetails("0", id, "Bacs file", paymentType.ToString(), "5"));
            DataRow api = setup.getBankingSystemsAPI(id, "", "1", "", "4").Rows[0];
            Assert.Equal("Bacs file", api["NAME"]);
            // PAYMENT_TYPE holds the payment type's short name "API", not its id.
            Assert.Equal("API", api["PAYMENT_TYPE"]);
            // DeleteBankingMastersDetails returns 1 the first time and 0 the second. Afterwards no
            // API row is listed for the id.
            Assert.Equal(1, setup.DeleteBankingMastersDetails(id, "3"));
            Assert.Equal(0, setup.DeleteBankingMastersDetails(id, "3"));
            Assert.Empty(setup.getBankingSystemsAPI(id, "", "", "", "4").Rows);
        }

        [Fact]
        public void countries_are_saved_listed_searched_by_name_and_nationality_and_turned_inactive()
        {
            Setup setup = new Setup();
            string name = Db.Unique("Land");
            // UpdatedgridCountry returns "2" for a new country and an empty string for a repeated
            // name, unlike the 1 and 0 of other savers.
            Assert.Equal("2", setup.UpdatedgridCountry("0", name, name + "ish", "1"));
            Assert.Equal("", setup.UpdatedgridCountry("0", name, "Other", "1"));
            string id = Row(setup.getCountry().Tables[0], "NAME", name)["COUNTRY_ID"].ToString();

            DataGrid grid = new DataGrid();
            HtmlTableRow row = new HtmlTableRow();
            Label label = new Label();
            setup.getCountry(grid, "NAME", name, row, label, "1");
            // This listing says "record" in the singular, and hides the table row passed in when
            // it finds the country.
            Assert.Equal("1 record found.", label.Text);
            Assert.False(row.Visible);
            // The name plus "is" is only the start of the saved nationality, the name plus "ish",
            // so this search by nationality is expected to match part of it.
            setup.getCountryDetail(grid, name + "is", row, label);
            Assert.Equal(name, Bound(grid).Rows[0]["NAME"]);
            // The overload without a name lists countries without a filter, so the grid holds at
            // least the one just saved.
            setup.getCountry(grid, row, label);
            Assert.True(grid.Items.Count > 0);

            // UpdateCountryStatus takes the id as its second argument; null is passed first.
            setup.UpdateCountryStatus(null, id);
            setup.SearchCountry(grid, name, "", row, label, "0");
            Assert.Equal(1, grid.Items.Count);
            // Given a name nothing matches, the overload with a sort argument and no table row
            // hides the grid. It labels "No record found" without a full stop.
            setup.getCountryDetail(grid, "NAME", Db.Unique("none"), label);
            Assert.False(grid.Visible);
            Assert.Equal("No record found", label.Text);
        }

        [Fact]
        public void contract_rules_are_saved_listed_and_turned_inactive()
        {
            Setup setup = new Setup();
            string name = Db.Unique("Rule");
            // A new rule reports 1 and a repeated name 0.
            Assert.Equal(1, Db.Closes(() => setup.UpdateContractRulesDetails("0", name, "1")));
            Assert.Equal(0, setup.UpdateContractRulesDetails("0", name, "1"));
            // getContracRules returns a DataSet; the id is the first column of the row with the
            // new name.
            string id = Row(setup.getContracRules().Tables[0], "NAME", name)[0].ToString();
            setup.UpdateContractRulesStatus(id, "1");
            DataGrid grid = new DataGrid();
            HtmlTableRow row = new HtmlTableRow();
            Label label = new Label();
            // After the status update the rule is listed with "0" and missing from the "1"
            // listing. On that empty result, the table row passed in stays visible.
            setup.getContractRules(grid, "NAME", name, row, label, "0");
            Assert.Equal("1 record(s) found.", label.Text);
            setup.getContractRules(grid, "", name, row, label, "1");
            Assert.Equal("<font color='red'>No record found.</font>", label.Text);
            Assert.True(row.Visible);
        }

        [Fact]
        public void currencies_are_saved_with_their_country_listed_and_turned_inactive()
        {
            Setup setup = new Setup();
            string country = Db.Unique("Cur");
            // The country is saved with an empty nationality, and its id becomes the currency's
            // country.
            setup.UpdatedgridCountry("0", country, "", "1");
            string countryId = Row(setup.getCountry().Tables[0], "NAME", country)[0].ToString();
            setup.UpdateCurrencyDetails("0", countryId, country + "Dollar", "CD", "1");
            DataRow currency = Row(setup.getCurrency().Tables[0], "NAME", country + "Dollar");
            // getCurrency returns the currency with its country's name in COUNTRY.
            Assert.Equal(country, currency["COUNTRY"]);
            Assert.Equal("CD", currency["CODE"]);

            // UpdateCurrencyStatus takes only the id. The currency stays listed by getCurrency,
            // with RDSTATUS 0.
            setup.UpdateCurrencyStatus(currency["CURRENCY_ID"].ToString());
            Assert.Equal(0, Convert.ToInt32(Row(setup.getCurrency().Tables[0], "NAME", country + "Dollar")["RDSTATUS"]));
            DataGrid grid = new DataGrid();
            HtmlTableRow row = new HtmlTableRow();
            Label label = new Label();
            // Searching with the country name finds the one currency, whose own name begins with
            // that text.
            setup.getCurrency(grid, "NAME", country, row, label);
            Assert.Equal("1 record(s) found.", label.Text);
            // SearchCurrency with no match labels "No record found" without a full stop.
            setup.SearchCurrency(grid, Db.Unique("none"), "", row, label);
            Assert.Equal("No record found", label.Text);
        }

        [Fact]
        public void vat_rules_are_saved_listed_searched_and_turned_inactive()
        {
            Setup setup = new Setup();
            string name = Db.Unique("Vat");
            // Like the country saver, UpdateVATRules returns "2" for a new rule and "" for a
            // repeated name. The rate "17.5" is read back as decimal 17.5m.
            Assert.Equal("2", setup.UpdateVATRules("0", name, "17.5", "S", "1"));
            Assert.Equal("", setup.UpdateVATRules("0", name, "5", "R", "1"));
            DataRow rule = Row(setup.getVATRules().Tables[0], "NAME", name);
            Assert.Equal(17.5m, rule["RATE"]);

            // The status update takes null and then the id. Afterwards the rule is listed with "0"
            // and not found by SearchVATRules with "1".
            setup.UpdateVATRulesStatus(null, rule["VAT_RATE_ID"].ToString());
            DataGrid grid = new DataGrid();
            HtmlTableRow row = new HtmlTableRow();
            Label label = new Label();
            setup.getVATRules(grid, "NAME", name, row, label, "0");
            Assert.Equal(1, grid.Items.Count);
            setup.SearchVATRules(grid, name, "", row, label, "1");
            Assert.Equal("No record found", label.Text);
            // The overload without a name lists rules unfiltered, so at least one item is bound.
            setup.getVATRules(grid, row, label);
            Assert.True(grid.Items.Count > 0);
        }

        [Fact]
        public void narration_lines_are_saved_listed_fetched_and_turned_inactive()
        {
            Setup setup = new Setup();
            string narration = Db.Unique("Wages");
            // Add_Narration takes the narration, a description and an id. "0" adds and returns
            // "1", a repeated narration returns "", and the real id updates the description and
            // returns "1".
            Assert.Equal("1", setup.Add_Narration(narration, "Weekly wages", "0"));
            Assert.Equal("", setup.Add_Narration(narration, "Again", "0"));
            DataGrid grid = new DataGrid();
            Label label = new Label();
            // Listed with "0", the grid includes the new narration; its id is read from column 0
            // of the bound view.
            setup.getNaration_line(grid, "NARRATION DESC", "0", label);
            string id = Row(Bound(grid), "NARRATION", narration)[0].ToString();
            Assert.Equal("1", setup.Add_Narration(narration, "Monthly wages", id));
            setup.UpdateNarrationStatus(null, id);
            DataRow line = setup.ViewNaration_line(id).Tables[0].Rows[0];
            Assert.Equal("Monthly wages", line["DESCRIPTION"]);
            Assert.Equal(0, Convert.ToInt32(line["RDSTATUS"]));

            // Given an id, the listing binds that narration and labels "1 records found". Given
            // "-1", it hides the grid and labels "No records found".
            setup.getNaration_line(grid, "", id, label);
            Assert.Equal("1 records found", label.Text);
            setup.getNaration_line(grid, "", "-1", label);
            Assert.False(grid.Visible);
            Assert.Equal("No records found", label.Text);
        }

        [Fact]
        public void starter_pack_items_are_saved_and_their_email_body_is_filled_in_for_a_user()
        {
            Setup setup = new Setup();
            string doc = Db.Unique("Welcome");
            // Add_Starter takes the document name, a title, an e-mail body with tokens in square
            // brackets, "2" and the id "0". It returns "1" for a new item and "" for a repeated
            // name.
            Assert.Equal("1", setup.Add_Starter(doc, "Welcome e-mail", "Dear [TITLE] [FIRST_NAME] [LAST_NAME] ([LOGIN_ID])", "2", "0"));
            Assert.Equal("", setup.Add_Starter(doc, "Again", "", "2", "0"));
            DataGrid grid = new DataGrid();
            Label label = new Label();
            setup.getStarter_Pack(grid, "DOCUMENT_NAME", "0", label);
            string id = Row(Bound(grid), "DOCUMENT_NAME", doc)[0].ToString();

            string login = Db.Unique("sp");
            int user = UsersTests.NewUser(login, "pw");
            // ViewEmailBody fills the tokens from the user's record. For a user made with login L,
            // "Dear [TITLE] [FIRST_NAME] [LAST_NAME] ([LOGIN_ID])" becomes "Dear Ms Ann L (L)",
            // because UsersTests.NewUser gives that user L as last name too.
            Assert.Equal("Dear Ms Ann " + login + " (" + login + ")", setup.ViewEmailBody(user.ToString(), id).Tables[0].Rows[0]["BODY"]);
            // getToken lists the tokens a body may use, [FIRST_NAME] among them.
            Assert.Contains("[FIRST_NAME]", setup.getToken().Tables[0].AsEnumerable().Select(r => r["TOKEN"].ToString()));
            // PAGE_ADDRESS for the item equals its document name.
            Assert.Equal(doc, setup.Get_PageAddress(id).Rows[0]["PAGE_ADDRESS"]);

            // Status takes null and then the id, and leaves the item with RDSTATUS 0. Listing with
            // "-1" then hides the grid.
            setup.Status(null, id);
            Assert.Equal(0, Convert.ToInt32(setup.ViewStarter_Pack(id).Tables[0].Rows[0]["RDSTATUS"]));
            setup.getStarter_Pack(grid, "", "-1", label);
            Assert.False(grid.Visible);
            Assert.Equal("No records found", label.Text);
        }

        [Fact]
        public void expense_types_are_saved_fetched_listed_and_turned_inactive()
        {
            Setup setup = new Setup();
            string name = Db.Unique("Travel");
            // UpdateExpenseDetails returns the new id for "0", 0 for a repeated name, and the same
            // id when updating. The last integer argument, 4 then 6, is read back as LEDGER_ID.
            int id = setup.UpdateExpenseDetails("0", name, "TR", "1", 3, 4, "69-1");
            Assert.True(id > 0);
            Assert.Equal(0, setup.UpdateExpenseDetails("0", name, "TR", "1", 3, 4, "69-1"));
            Assert.Equal(id, setup.UpdateExpenseDetails(id.ToString(), name, "TV", "1", 5, 6, "69-2"));
            // getExpenseRecord hands back an open SqlDataReader, so it is read inside using to
            // dispose it.
            using (SqlDataReader record = setup.getExpenseRecord(id.ToString()))
            {
                Assert.True(record.Read());
                Assert.Equal("TV", record["SHORT_NAME"]);
                Assert.Equal(6, record["LEDGER_ID"]);
            }

            setup.UpdateExpenseTypeStatus(null, id.ToString());
            DataGrid grid = new DataGrid();
            Label label = new Label();
            setup.getExpenseDetails(grid, "NAME", name, label, "0");
            // This listing labels with a capital R and no full stop. The overload without a name
            // uses the row count of getExpenseDetails() with a lower-case r; for example, 40 rows
            // give "40 record(s) found".
            Assert.Equal("1 Record(s) found", label.Text);
            setup.getExpenseDetails(grid, label);
            Assert.Equal(setup.getExpenseDetails().Tables[0].Rows.Count + " record(s) found", label.Text);
        }

        [Fact]
        public void bank_charges_are_saved_and_listed()
        {
            Setup setup = new Setup();
            string type = Db.Unique("CHAPS");
            // Insert_Bank_Charges with id 0 inserts and returns the new id. It returns 0 for a
            // repeated type and the same id when updating. The 26 and 21 of the update come back
            // as decimals VALUE and TO_BE_CHARGE.
            int id = setup.Insert_Bank_Charges(1, 0, type, "Same day", 25.5, 30, 20);
            Assert.True(id > 0);
            Assert.Equal(0, setup.Insert_Bank_Charges(1, 0, type, "Again", 1, 1, 1));
            Assert.Equal(id, setup.Insert_Bank_Charges(1, id, type, "Same day", 26, 30, 21));
            DataRow charge = Row(setup.GET_BANK_CHARGES(2), "TYPE", type);
            Assert.Equal(26m, charge["VALUE"]);
            Assert.Equal(21m, charge["TO_BE_CHARGE"]);
        }

        [Fact]
        public void an_uploaded_document_is_recorded_for_its_contractor_and_a_blank_file_name_is_not()
        {
            Setup setup = new Setup();
            // Random.Next's upper bound is exclusive, so the contractor number is a six-digit
            // value from 100000 to 899999.
            string contractor = new Random().Next(100000, 900000).ToString();
            string file = Db.Unique("terms") + ".pdf";
            // Save_File_Detail returns a positive number for the recorded file and 0 when the file
            // name is a single space. Show_UploadedFile then returns the uploaded name, not the
            // saved one with its "7_" prefix.
            Assert.True(setup.Save_File_Detail(file, "Terms", "7_" + file, "/docs/", "1", contractor, "1") > 0);
            Assert.Equal(0, setup.Save_File_Detail(" ", "Blank", "", "/docs/", "0", contractor, "1"));
            Assert.Equal(file, new UploadTemplate().Show_UploadedFile(contractor, new Label()));
        }

        [Fact]
        public void values_the_database_refuses_come_back_as_the_failure_the_page_expects()
        {
            Setup setup = new Setup();
            string name = Db.Unique("Bad");
            // Non-numeric or unknown values are expected back as failure codes: "0" from
            // InsertUpdateDeductions, UpdatedgridCountry and UpdateVATRules, and "" from
            // getDeductionDetails. The two status updates must return without throwing.
            Assert.Equal("0", setup.InsertUpdateDeductions("0", name, "1", "ten", "2", "1"));
            Assert.Equal("", setup.getDeductionDetails("x"));
            Assert.Equal("0", setup.UpdatedgridCountry("x", name, "", "1"));
            Assert.Equal("0", setup.UpdateVATRules("0", name, "high", "S", "1"));
            // UpdateCurrencyDetails with a non-numeric country id lets the SqlException through
            // instead of returning a code.
            Assert.Throws<SqlException>(() => setup.UpdateCurrencyDetails("0", "one", name, "X", "1"));
            setup.UpdateOccupationStatus("x", "1");
            setup.UpdateContractRulesStatus("x", "1");
            // None of the refused saves leaves a row in the deduction, currency or VAT lists.
            Assert.Empty(setup.Bind_DeductionGrid(name, "").Rows);
            Assert.DoesNotContain(name, setup.getCurrency().Tables[0].AsEnumerable().Select(r => r["NAME"].ToString()));
            Assert.DoesNotContain(name, setup.getVATRules().Tables[0].AsEnumerable().Select(r => r["NAME"].ToString()));
        }

        [Fact]
        public void PageReset_moves_a_page_beyond_the_rows_to_the_last_page()
        {
            // With ten rows a page, 35 rows make pages 0 to 3, so index 3 stays. 25 rows make
            // pages 0 to 2 and move it to 2, 20 rows make pages 0 to 1, and 0 rows leave page 0.
            DataGrid grid = new DataGrid { PageSize = 10, CurrentPageIndex = 3 };
            new Setup().PageReset(grid, 35);
            Assert.Equal(3, grid.CurrentPageIndex);
            new Setup().PageReset(grid, 25);
            Assert.Equal(2, grid.CurrentPageIndex);
            new Setup().PageReset(grid, 20);
            Assert.Equal(1, grid.CurrentPageIndex);
            new Setup().PageReset(grid, 0);
            Assert.Equal(0, grid.CurrentPageIndex);
        }

        [Fact]
        public void searches_find_a_name_with_a_quote()
        {
            WebHost.SignedIn();
            Setup setup = new Setup();
            // The name carries an apostrophe, and each search below must still bind exactly one
            // item.
            string name = Db.Unique("O'Hara");
            setup.UpdatedgridCountry("0", name, "", "1");
            setup.UpdateVATRules("0", name, "1", "Q", "1");
            setup.UpdateCurrencyDetails("0", "", name, "Q", "1");
            setup.UpdateExpenseDetails("0", name, "Q", "1", 3, 4, "69-1");
            // Each delegate runs one listing into a fresh grid. VAT rules and expense types are
            // also searched through their getter overloads that take a name.
            foreach (Action<DataGrid> search in new Action<DataGrid>[] {
                g => setup.SearchCountry(g, name, "", new HtmlTableRow(), new Label(), ""),
                g => setup.SearchVATRules(g, name, "", new HtmlTableRow(), new Label(), ""),
                g => setup.SearchCurrency(g, name, "", new HtmlTableRow(), new Label()),
                g => setup.getVATRules(g, "", name, new HtmlTableRow(), new Label(), ""),
                g => setup.getExpenseDetails(g, "", name, new Label(), "") })
            {
                DataGrid grid = new DataGrid();
                search(grid);
                Assert.Equal(1, grid.Items.Count);
            }
        }

        [Fact]
        public void grids_left_on_a_page_beyond_their_rows_go_back_to_the_first_page()
        {
            WebHost.SignedIn("1", "53");
            Setup setup = new Setup();
            string name = Db.Unique("Paged");
            // The two records of each kind differ only in the last letter, so searching for the A
            // name matches one row.
            foreach (string s in new[] { "A", "B" })
            {
                setup.UpdatedgridCountry("0", name + s, "", "1");
                setup.UpdateVATRules("0", name + s, "1", s, "1");
                setup.UpdateCurrencyDetails("0", "", name + s, s, "1");
            }
            foreach (Action<DataGrid> search in new Action<DataGrid>[] {
                g => setup.SearchCountry(g, name + "A", "", new HtmlTableRow(), new Label(), ""),
                g => setup.SearchVATRules(g, name + "A", "", new HtmlTableRow(), new Label(), ""),
                g => setup.SearchCurrency(g, name + "A", "", new HtmlTableRow(), new Label()) })
            {
                // The grid starts on page 1 with one row a page. One matching row makes a single
                // page, so the search has to bring the index back to 0.
                DataGrid grid = new DataGrid { AllowPaging = true, PageSize = 1, CurrentPageIndex = 1 };
                search(grid);
                Assert.Equal(0, grid.CurrentPageIndex);
                Assert.Equal(1, grid.Items.Count);
            }

            // Four narrations, starter items and users make at least two pages of two rows for
            // each list.
            for (int i = 0; i < 4; i++)
            {
                setup.Add_Narration(name + i, "", "0");
                setup.Add_Starter(name + i, "", "", "1", "0");
                UsersTests.NewUser(name + i, "pw");
            }
            foreach (Action<DataGrid> list in new Action<DataGrid>[] {
                g => setup.getNaration_line(g, "", "0", new Label()),
                g => setup.getStarter_Pack(g, "", "0", new Label()),
                g => setup.getProfile(g, "", "", "0", "", new Label()) })
            {
                DataGrid grid = new DataGrid { AllowPaging = true, PageSize = 2 };
                for (int i = 0; i < 8; i++) grid.Columns.Add(new BoundColumn());
                list(grid);
                // PageCount is one past the last index, so the second listing starts out of range.
                // The test expects page 0 here, not the last page as PageReset chooses.
                grid.CurrentPageIndex = grid.PageCount;
                list(grid);
                Assert.Equal(0, grid.CurrentPageIndex);
            }
        }
    }
}
