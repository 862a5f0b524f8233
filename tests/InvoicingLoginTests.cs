/*
 * Drives the Invoicing jobs against a live database, with a request context from WebHost where the
 * jobs keep search results in the session. The facts cover finding and ticking sub-contractors for
 * bulk invoices and turning repeater ticks into selection tables. They also cover adding
 * sub-contractors and terms under codes unique to a contractor, numbering, saving and updating
 * bulk invoices with their history, and making invoices from staged and imported rows. Mailing a
 * contractor and the invoices raised through a contractor's or a sub-contractor's sign-in are
 * tested too. PageRow lays out repeater rows with the control IDs the jobs look up, so ticks and
 * typed amounts reach them as from a page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Xunit;

namespace BUSINESSLAYER.Tests
{
    /// <summary>Bulk invoices, staged and imported invoices, contractor e-mail, and the invoices raised through a contractor's or a sub-contractor's sign-in.</summary>
    public class InvoicingLoginTests
    {
        /// <summary>
        /// xUnit makes a new instance for each fact, so each fact has its own Invoicing.
        /// </summary>
        private readonly Invoicing inv = new Invoicing();

        private static string[] Column(DataTable table, string column)
        {
            // Values come back as strings in row order; a DBNull value becomes an empty string.
            return table.AsEnumerable().Select(r => r[column].ToString()).ToArray();
        }

        /// <summary>A sub-contractor with terms with the contractor: code, a percentage fee.</summary>
        private static int SubWithTerms(int contractor, string last, string code, double fee = 5, string first = "Sam")
        {
            // The first name is made unique while the last name is shared, so a search on the last
            // name finds only this fact's sub-contractors.
            int sub = SubContractorTests.NewSub(Db.Unique(first), last: last);
            // The fee is passed as a number and read back as MANAGEMENT_FEE_VALUE; fee type true
            // goes with it, as the selection table later shows.
            new SubContractor().Insert_Sub_Contractor_Work_Agency(sub, contractor, code, "30", fee, 0, 0, 0, 1, true);
            return sub;
        }

        private static int NewContractor(string login = "")
        {
            // The login is passed through; only the contractor sign-in fact sets one.
            return ContractorsTests.NewContractor(Db.Unique("Agency"), login);
        }

        /// <summary>The contractor's rules as the rules page saves them: invoice prefix and first number, a 10% fee.</summary>
        private static void Rules(int contractor, string prefix, string first)
        {
            // The prefix and first number are what the invoice numbers are built from: BK with
            // 0998 gives BK0998, and after one invoice BK0999.
            new Contractor().SaveContractorRuleData(contractor, "1", "10", "1", "0", "", prefix, first, "1", "0", "1", "GB1", "0", "", "", "2",
                "", "", "", "20", "0", 0, true);
        }

        /// <summary>
        /// A row of the bulk invoice pages' repeaters, as their markup lays it out: the checkbox packs
        /// the row's terms into its value and is ticked for the rows the user has ticked; the amount
        /// grid shows the amounts, and the staff's grid names the checkbox after the sub-contractor.
        /// </summary>
        private class PageRow : ITemplate
        {
            /// <summary>
            /// amounts fills the four amount boxes from the data; named appends the sub-contractor
            /// id to the checkbox ID.
            /// </summary>
            private readonly bool amounts, named;
            public PageRow(bool amounts, bool named) { this.amounts = amounts; this.named = named; }

            public void InstantiateIn(Control item)
            {
                // These IDs are the ones the selection jobs look up in each item; Box finds the
                // checkbox by the unsuffixed ID.
                HtmlInputCheckBox box = new HtmlInputCheckBox { ID = "inputcbx_SubContractor_ID" };
                HtmlInputHidden hidden = new HtmlInputHidden { ID = "inputhdn_SubContractor_ID" };
                Label name = new Label { ID = "lbl_Name" }, code = new Label { ID = "lbl_Code" };
                string[] boxes = { "tbx_Invoice_Amount", "txt_Commission", "txt_Input_Vat", "txt_Amount_Payable" };
                // Every item gets the same controls in the same order, whether or not a flag is
                // set.
                foreach (Control c in new Control[] { box, hidden, name, code, new Button { ID = "btn_Search", Visible = false } }
                    .Concat(boxes.Select(id => new HtmlInputText { ID = id })))
                    item.Controls.Add(c);
                // Values are set in DataBinding, when the item's DataItem is available, and not
                // when the controls are made.
                item.DataBinding += (s, e) =>
                {
                    object row = ((RepeaterItem)item).DataItem;
                    Func<string, string> eval = col => DataBinder.Eval(row, col).ToString();
                    // Seven columns joined with '_' go into both the checkbox and the hidden
                    // field, so either can carry the row's terms.
                    box.Value = hidden.Value = string.Join("_", new[] { "SUB_CONTRACTOR_ID", "MANAGEMENT_FEE_TYPE", "MANAGEMENT_FEE_VALUE",
                        "IS_VAT", "VAT_RATE", "REGISTRATION_NUMBER", "INVOICE_DETAIL_ID" }.Select(eval));
                    box.Checked = eval("IS_SELECTED") == "1";
                    // A named checkbox no longer matches the ID that Box looks up, so Box is only
                    // used on repeaters made with named false.
                    if (named) box.ID += eval("SUB_CONTRACTOR_ID");
                    name.Text = eval("SUB_CONTRACTOR_NAME");
                    code.Text = eval("SUB_CONTRACTOR_CODE");
                    string[] values = { "INVOICE_AMOUNT", "COMMISSION", "SUB_VAT_AMOUNT", "SUB_GROSS_PAYABLE_AMOUNT" };
                    // Without amounts the four boxes are left empty rather than filled from the
                    // data.
                    for (int i = 0; i < 4; i++) ((HtmlInputText)item.FindControl(boxes[i])).Value = amounts ? eval(values[i]) : "";
                };
            }
        }

        private static Repeater NewRepeater(bool amounts = false, bool named = false)
        {
            return new Repeater { ItemTemplate = new PageRow(amounts, named) };
        }

        private static HtmlInputCheckBox Box(Repeater repeater, int item)
        {
            // Finds the checkbox by the unsuffixed ID, so this works only for repeaters made with
            // named false.
            return (HtmlInputCheckBox)repeater.Items[item].FindControl("inputcbx_SubContractor_ID");
        }

        [Fact]
        public void the_bulk_invoice_pages_find_the_contractors_sub_contractors_and_keep_the_last_search_in_the_session()
        {
            // Signing in creates the session objects in which the search jobs keep their results.
            WebHost.SignedIn();
            string last = Db.Unique("Lee");
            int contractor = NewContractor();
            // Two sub-contractors have terms with the contractor; the third shares their last name
            // but has none.
            int amy = SubWithTerms(contractor, last, "A1", first: "Amy"), bob = SubWithTerms(contractor, last, "B1", first: "Bob");
            int cat = SubContractorTests.NewSub(Db.Unique("Cat"), last: last);
            Invoicing_Info_Session session = (Invoicing_Info_Session)User_Sessions.GetSession("Invoicing_Info_Session");
            Repeater found = NewRepeater(), others = NewRepeater();

            // With "1" and an id list, only the listed sub-contractor that has terms is found and
            // kept in SEARCH_EXISTS.
            Assert.Equal(1, inv.getSubContractor("1", contractor.ToString(), bob + "," + cat, found));
            Assert.Equal(new[] { bob.ToString() }, Column(session.SEARCH_EXISTS, "SUB_CONTRACTOR_ID"));
            // With no list, every sub-contractor with terms is found and bound to the repeater: 2
            // items.
            Assert.Equal(2, inv.getSubContractor("", contractor.ToString(), "", found));
            Assert.Equal(2, found.Items.Count);
            Assert.Equal(new[] { bob.ToString() }, Column(inv.getNewSubContractor(bob + "," + cat, contractor.ToString()), "SUB_CONTRACTOR_ID"));

            // The spaces around the last name are trimmed. The three matches split into the two
            // with terms, kept in SEARCH_EXISTS, and the one without, kept in SEARCH_NOT_EXISTS
            // with an empty code; both repeaters are shown.
            Assert.Equal(3, inv.searchSubContractor(contractor.ToString(), "", " " + last + " ", found, others, "1", "1", "2"));
            Assert.Equal(new[] { amy, bob }.Select(i => i.ToString()), Column(session.SEARCH_EXISTS, "SUB_CONTRACTOR_ID"));
            Assert.Equal(new[] { cat.ToString() }, Column(session.SEARCH_NOT_EXISTS, "SUB_CONTRACTOR_ID"));
            Assert.Equal("", session.SEARCH_NOT_EXISTS.Rows[0]["SUB_CONTRACTOR_CODE"]);
            Assert.Equal(new[] { true, true }, new[] { found.Visible, others.Visible });
            // No match returns 0, hides both repeaters and sets SEARCH_EXISTS to null.
            Assert.Equal(0, inv.searchSubContractor(contractor.ToString(), "", Db.Unique("Nobody"), found, others, "1", "1", "2"));
            Assert.Equal(new[] { false, false }, new[] { found.Visible, others.Visible });
            Assert.Null(session.SEARCH_EXISTS);

            Label label = new Label();
            // The count also goes into the label text, the session table and the repeater.
            Assert.Equal(2, inv.getSubContractorFromTemplate(contractor.ToString(), found, label));
            Assert.Equal(new object[] { "2 record(s) found.", 2, 2 }, new object[] { label.Text, session.SEARCH_EXISTS.Rows.Count, found.Items.Count });
            // A contractor with no sub-contractors gives 0, a red message, a hidden repeater and a
            // null SEARCH_EXISTS.
            Assert.Equal(0, inv.getSubContractorFromTemplate(NewContractor().ToString(), found, label));
            Assert.Equal(new object[] { "<font color='red'>No record found.</font>", false }, new object[] { label.Text, found.Visible });
            Assert.Null(session.SEARCH_EXISTS);
        }

        [Fact]
        public void ticked_sub_contractors_are_kept_for_the_user_and_the_record_type_and_read_back_with_or_without_terms()
        {
            WebHost.SignedIn();
            string last = Db.Unique("Lee");
            int contractor = NewContractor();
            int amy = SubWithTerms(contractor, last, "A1"), cat = SubContractorTests.NewSub(Db.Unique("Cat"), last: last);
            string user = UsersTests.NewUser(Db.Unique("clerk"), "pw").ToString();

            // Two ids kept gives 2; an id list of "0" keeps none and gives 0.
            Assert.Equal(2, inv.Insert_Temp_Selected_Ids(amy + "," + cat, user, "4"));
            Assert.Equal(0, inv.Insert_Temp_Selected_Ids("0", user, "4"));
            // Both ticked ids are read back for record type "4", sorted on both sides so row order
            // does not matter.
            Assert.Equal(new[] { amy, cat }.Select(i => i.ToString()).OrderBy(i => i),
                Column(inv.getSelectedSubContractor(contractor.ToString(), "4", user), "SUB_CONTRACTOR_ID").OrderBy(i => i));
            // Ticks are kept per record type, so type "5" sees none.
            Assert.Empty(inv.getSelectedSubContractor(contractor.ToString(), "5", user).Rows);
            // Of the two ticked, only the sub-contractor with terms comes back.
            Assert.Equal(new[] { amy.ToString() }, Column(inv.getInvoiceDetails("4", contractor.ToString(), user, "4"), "SUB_CONTRACTOR_ID"));

            // With "0" and a LIKE pattern on the last name, only the sub-contractor without terms
            // comes back, marked as selected because it was ticked.
            DataTable page = inv.getSubContractorForTemplatePage(contractor.ToString(), "4", user, "0", "", last + "%", "7");
            Assert.Equal(new[] { cat.ToString() }, Column(page, "SUB_CONTRACTOR_ID"));
            Assert.Equal(1, page.Rows[0]["IS_SELECTED"]);
            Assert.Equal(2, inv.getSubContractorForTemplatePage(contractor.ToString(), "4", user, "", "", last, "7").Rows.Count);

            // An unknown user deletes nothing; the user's own id clears that record type's ticks.
            inv.Delete_Temp_Selected_Ids("x", "4");
            Assert.Equal(2, inv.getSelectedSubContractor(contractor.ToString(), "4", user).Rows.Count);
            inv.Delete_Temp_Selected_Ids(user, "4");
            Assert.Empty(inv.getSelectedSubContractor(contractor.ToString(), "4", user).Rows);
        }

        [Fact]
        public void the_ticks_of_the_selection_repeater_fill_the_selection_tables_and_the_amount_grid_refreshes_them()
        {
            WebHost.SignedIn();
            string last = Db.Unique("Lee");
            int contractor = NewContractor();
            int amy = SubWithTerms(contractor, last, "A1", 7.5, "Amy"), bob = SubWithTerms(contractor, last, "B1", first: "Bob");
            Repeater list = NewRepeater();
            // The first item is the sub-contractor with the 7.5 fee and the second the one with
            // the default fee, as the later assertions read them.
            inv.getSubContractorFromTemplate(contractor.ToString(), list, new Label());
            Box(list, 0).Checked = true;

            // Only ticked items are added to the fresh table.
            DataTable selected = inv.GetCurrentSubContractorDetails(inv.CreateTableStructure(), list, true);
            Assert.Equal(new[] { amy.ToString() }, Column(selected, "SUB_CONTRACTOR_ID"));
            DataRow row = selected.Rows[0];
            // The fee type comes back as a boolean, the fee as a float, and the detail id as "0"
            // for a row not yet on an invoice.
            Assert.Equal(new object[] { "A1", true, 7.5f, false, "0" }, new[] { row["SUB_CONTRACTOR_CODE"], row["MANAGEMENT_FEE_TYPE"],
                row["MANAGEMENT_FEE_VALUE"], row["IS_VAT"], row["INVOICE_DETAIL_ID"] });
            // The registration number is SUB and the id padded to five digits: id 42 gives
            // SUB00042.
            Assert.Equal("SUB" + amy.ToString("00000"), row["REGISTRATION_NUMBER"]);
            // The table passed in is returned; reading the same ticks again adds no second row.
            Assert.Same(selected, inv.GetCurrentSubContractorDetails(selected, list, true));
            Assert.Equal(1, selected.Rows.Count);

            Box(list, 0).Checked = false;
            Box(list, 1).Checked = true;
            // After the ticks are swapped, the returned table lists only the newly ticked
            // sub-contractor.
            Assert.Equal(new[] { bob.ToString() }, Column(inv.RemoveUnCheckedSubContractorDetails(selected, list), "SUB_CONTRACTOR_ID"));
            Assert.Equal(-1, inv.FindRow(selected, "SUB_CONTRACTOR_CODE", "B1"));
            list.Visible = false;
            // With the repeater hidden, the table keeps its single row.
            Assert.Equal(1, inv.GetCurrentSubContractorDetails(selected, list, false).Rows.Count);
            list.Visible = true;

            // The second form adds a row for each item, with STATUS following its tick: False for
            // the unticked first and True for the ticked second.
            DataTable login = inv.GetCurrentSubContractorDetails1(inv.CreateTableStructure1(), list, false);
            Assert.Equal(new[] { "False", "True" }, Column(login, "STATUS"));
            Box(list, 0).Checked = true;
            Box(list, 1).Checked = false;
            // After the ticks are swapped back, only the first sub-contractor is left.
            Assert.Equal(new[] { amy.ToString() }, Column(inv.RemoveUnCheckedSubContractorDetails1(login, list), "SUB_CONTRACTOR_ID"));

            // Row lists end with '~'. One row of 100 with a 7.5 fee leaves 92.5 payable: 100 -
            // 7.5.
            int invoice = inv.createInvoice("0", contractor.ToString(), "0", Db.Unique("G"), "05/02/2024", "", "20", "1", "1", "", "100",
                "20", "120", "1", "0~", amy + "~", "A1~", "100~", "", "3", "7.5~", "0~", "92.5~", "100", "7.5", "0", "");
            Repeater grid = NewRepeater(true, true);
            DataSet rows = inv.getInvoiceDetails(invoice.ToString(), "3");
            // The grid gets the invoice's own row, then the rows of Tables[1].
            grid.DataSource = rows.Tables[0].AsEnumerable().Concat(rows.Tables[1].AsEnumerable()).CopyToDataTable();
            grid.DataBind();
            ((HtmlInputText)grid.Items[1].FindControl("tbx_Invoice_Amount")).Value = " ";
            // With amounts read from the text boxes, the blanked amount becomes "0" and so does
            // its payable. The invoice's row keeps its saved detail id, not "0".
            DataTable amounts = inv.GetCurrentSubContractorDetails(inv.CreateTableStructure(), grid, true, true);
            Assert.Equal(new[] { "100", "0" }, Column(amounts, "INVOICE_AMOUNT"));
            Assert.Equal(new[] { "92.5", "0" }, Column(amounts, "SUB_GROSS_PAYABLE_AMOUNT"));
            Assert.NotEqual("0", amounts.Rows[0]["INVOICE_DETAIL_ID"]);
            grid = NewRepeater(true);
            grid.DataSource = rows.Tables[0];
            grid.DataBind();
            ((HtmlInputText)grid.Items[0].FindControl("txt_Commission")).Value = "9";
            // The commission typed into the box, 9, replaces the first row's commission, while its
            // amount stays 100; both come back as floats.
            inv.GetCurrentSubContractorDetails1(login, grid, true, true);
            Assert.Equal(new object[] { 9f, 100f }, new[] { login.Rows[0]["COMMISSION"], login.Rows[0]["INVOICE_AMOUNT"] });
        }

        [Fact]
        public void sub_contractors_and_terms_added_from_the_bulk_pages_take_a_code_no_other_sub_contractor_of_the_contractor_has()
        {
            int contractor = NewContractor(), other = NewContractor();
            Rules(contractor, "AG", "1");
            string first = Db.Unique("Ann");
            // The code is AL, the initials of the first and last name as the pattern shows, then
            // six digits not starting with 0.
            string tpin = inv.GenerateTPIN(first, "Lee");
            Assert.Matches("^AL[1-9][0-9]{5}$", tpin);

            // The new sub-contractor's id comes back as a string.
            string sub = inv.addNewSubContractor(first, "Lee", contractor.ToString(), "N1", "25", tpin, 0, "1", 1);
            // The code " N1 " is refused with "0" once trimmed, as N1 is already taken under this
            // contractor.
            Assert.Equal("0", inv.addNewSubContractor(Db.Unique("Bo"), "Lee", contractor.ToString(), " N1 ", "25", "", 0, "1", 1));
            DataRow terms = inv.getNewSubContractor(sub, contractor.ToString()).Rows[0];
            // The fee of the new terms is the 10% fee set by Rules.
            Assert.Equal(new object[] { "N1", 25m, true, 10m }, new[] { terms["SUB_CONTRACTOR_CODE"], terms["SUB_CONTRACTOR_RATE"],
                terms["MANAGEMENT_FEE_TYPE"], terms["MANAGEMENT_FEE_VALUE"] });
            Assert.Equal(tpin, new SubContractor().getSubContractorDetail(sub).Tables[0].Rows[0]["TPIN"]);

            Assert.NotEqual("0", inv.insertNewTemplate(sub, other.ToString(), "X7", "40", "2"));
            Assert.NotEqual("0", inv.insertIntoInvoice(sub, other.ToString(), "X8", "3"));
            terms = inv.getNewSubContractor(sub, other.ToString()).Rows[0];
            // A second call under the same contractor replaced the code with X8 while keeping the
            // rate 40 of the first.
            Assert.Equal(new object[] { "X8", 40m }, new[] { terms["SUB_CONTRACTOR_CODE"], terms["SUB_CONTRACTOR_RATE"] });
            int taken = SubWithTerms(other, "Lee", "Y1");
            // Another sub-contractor of the same contractor cannot take X8: "0".
            Assert.Equal("0", inv.insertIntoInvoice(taken.ToString(), other.ToString(), "X8", "3"));
            // Terms under a contractor id that does not exist are refused with "0".
            Assert.Equal("0", inv.insertNewTemplate(sub, (other + 100000).ToString(), "Z1", "1", "2"));
        }

        [Fact]
        public void a_bulk_invoice_takes_the_next_number_its_rows_follow_the_lists_and_each_save_is_kept()
        {
            int contractor = NewContractor();
            Rules(contractor, "BK", "0998");
            string last = Db.Unique("Lee");
            int amy = SubWithTerms(contractor, last, "A1", first: "Amy"), bob = SubWithTerms(contractor, last, "B1", first: "Bob");
            string number = inv.getInvoiceNumber(contractor.ToString());
            // The first number keeps its leading zero: BK with 0998 gives BK0998.
            Assert.Equal("BK0998", number);

            // Two rows of 100 and 200, with fees of 10 and 20, leave 90 and 180 payable; the
            // header totals are net 300 and gross 360.
            int id = inv.createInvoice("0", contractor.ToString(), "0", number, "05/02/2024", "Bulk", "20", "1", "0", "n", "300", "60", "360",
                "1", "0~0~", amy + "~" + bob + "~", "A1~B1~", "100~200~", "", "3", "10~20~", "0~0~", "90~180~", "300", "30", "0", "Feb");
            Assert.True(id > 0);
            // The next number is BK0999, still four digits.
            Assert.Equal("BK0999", inv.getInvoiceNumber(contractor.ToString()));
            // Creating a second invoice under a number already used returns 0.
            Assert.Equal(0, inv.createInvoice("0", contractor.ToString(), "0", number, "06/02/2024", "", "0", "0", "0", "", "0", "0", "0", "1",
                "", "", "", "", "", "3", "", "", "", "0", "0", "0", ""));

            DataSet saved = inv.getInvoiceDetails(id.ToString());
            // The payable total is 90 + 180 = 270; RAISED_BY is 0 for invoices made here.
            Assert.Equal(new object[] { "05/02/2024", 360m, 270m, 0 }, new[] { saved.Tables[0].Rows[0]["INVOICE_DATE"],
                saved.Tables[0].Rows[0]["GROSS_AMOUNT"], saved.Tables[0].Rows[0]["AMOUNT_PAYABLE"], saved.Tables[0].Rows[0]["RAISED_BY"] });
            Assert.Equal(new[] { "100.00", "200.00" }, Column(saved.Tables[1], "INVOICE_AMOUNT"));
            string bobRow = saved.Tables[1].Rows[1]["INVOICE_DETAIL_ID"].ToString();

            // Saving under the existing id updates that invoice and returns its id. Only the
            // second row is listed, now at 250, with a reason.
            Assert.Equal(id, inv.createInvoice(id.ToString(), contractor.ToString(), "0", number, "05/02/2024", "Bulk", "20", "1", "0", "n",
                "250", "50", "300", "1", bobRow + "~", bob + "~", "B1~", "250~", "Amy left", "3", "25~", "0~", "225~", "250", "25", "0", "Feb"));
            DataSet changed = inv.getInvoiceDetails(id.ToString(), "3");
            // Only the listed row is left, keeping its detail id; the dropped sub-contractor shows
            // in Tables[1].
            Assert.Equal(new[] { bobRow }, Column(changed.Tables[0], "INVOICE_DETAIL_ID"));
            Assert.Equal("250.00", changed.Tables[0].Rows[0]["INVOICE_AMOUNT"].ToString());
            Assert.Equal(new[] { amy.ToString() }, Column(changed.Tables[1], "SUB_CONTRACTOR_ID"));

            DataTable saves = inv.getInvoiceUpdateHistory(id.ToString(), "1").Tables[0];
            // Saves are listed newest first; the first save has an empty reason.
            Assert.Equal(new[] { "Amy left", "" }, Column(saves, "REASON"));
            DataSet first = inv.getInvoiceUpdateHistory(saves.Rows[1]["INVOICE_HISTORY_ID"].ToString(), "2");
            // Mode "2" with a history id reads that save as it was, with gross 360.
            Assert.Equal(360m, first.Tables[0].Rows[0]["GROSS_AMOUNT"]);
        }

        [Fact]
        public void the_invoice_a_user_has_staged_in_a_session_is_made_and_the_staging_rows_are_cleared()
        {
            int contractor = NewContractor(), sub = SubWithTerms(contractor, "Lee", "S1");
            string user = "31", session = Db.Unique("session"), number = Db.Unique("ST");
            // The staging rows are keyed by user and session, and each call of stage writes one
            // header row and one detail row.
            Action stage = () =>
            {
                // No page of the library stages invoices: the invoice pages write these rows.
                Db.Exec("INSERT INTO TEMP_INVOICE (CREATION_USER, SESSION_ID, CONTRACTOR_ID, INVOICE_NUMBER, INVOICE_DATE, NET_AMOUNT, "
                    + "VAT_AMOUNT, GROSS_AMOUNT) VALUES (" + user + ", '" + session + "', " + contractor + ", '" + number + "', '01/03/2024', 100, 20, 120)");
                Db.Exec("INSERT INTO TEMP_INVOICE_DETAIL (CREATION_USER, SESSION_ID, SUB_CONTRACTOR_ID, SUB_CONTRACTOR_CODE, "
                    + "SUB_CONTRACTOR_INVOICE_AMOUNT, COMMISSION, INPUT_VAT, AMOUNT_PAYABLE) VALUES (" + user + ", '" + session + "', " + sub + ", 'S1', 100, 5, 0, 95)");
            };
            stage();
            // The six-argument form with id "0" makes the invoice from the staged rows, copying
            // their number, date and amounts.
            int id = inv.createInvoice("0", user, session, "", "", "");
            Assert.True(id > 0);
            DataSet made = inv.getInvoiceDetails(id.ToString());
            Assert.Equal(new object[] { number, "01/03/2024", 120m, 95m }, new[] { made.Tables[0].Rows[0]["INVOICE_NUMBER"],
                made.Tables[0].Rows[0]["INVOICE_DATE"], made.Tables[0].Rows[0]["GROSS_AMOUNT"], made.Tables[0].Rows[0]["AMOUNT_PAYABLE"] });
            Assert.Equal(new[] { sub.ToString() }, Column(made.Tables[1], "SUB_CONTRACTOR_ID"));
            // Making again from the same session returns 0.
            Assert.Equal(0, inv.createInvoice("0", user, session, "", "", ""));

            stage();
            // A user that is not a number deletes nothing, so the rows just staged update the
            // invoice, and its id comes back.
            inv.DeletePreviousInvoiceDetails("thirty-one", session);
            Assert.Equal(id, inv.createInvoice(id.ToString(), user, session, "again", "", ""));
            stage();
            inv.DeletePreviousInvoiceDetails(user, session);
            // Once the staged rows are deleted for the real user, updating returns 0.
            Assert.Equal(0, inv.createInvoice(id.ToString(), user, session, "", "", ""));
        }

        [Fact]
        public void rows_imported_for_automatic_invoices_are_priced_by_the_terms_of_the_sub_contractor_whose_code_they_carry()
        {
            string rule = Db.Unique("Std");
            // A VAT rule of 20 under a unique name, so its id can be found by name.
            new Setup().UpdateVATRules("0", rule, "20", "S", "1");
            string rate = new Setup().getVATRules().Tables[0].AsEnumerable().Single(r => r["NAME"].ToString() == rule)["VAT_RATE_ID"].ToString();
            int contractor = NewContractor();
            string first = Db.Unique("Viv");
            // The sub-contractor is saved with code V1 and the new VAT rule.
            int sub = new SubContractor().SaveSubContractorPersonal("-1", "Ms", first, "Lee", "", "", "F", "", "Single", "", "", "1", "V1",
                "", "", "", "", "", "", "", "", "", "", "0", "", rate, "1");
            new SubContractor().Insert_Sub_Contractor_Work_Agency(sub, contractor, "V1", "30", 10, 0, 0, 0, 1, true);
            // The page that imports the sheet writes these rows; no method of the library does.
            Db.Exec("INSERT INTO AUTOMATIC_INVOICE (CONTRACTOR_ID, USER_ID, SUB_CONTRACTOR_CODE, SUB_CONTRACTOR_NAME, AMOUNT) VALUES ("
                + contractor + ", 5, 'V1', 'Viv', 200)");
            Db.Exec("INSERT INTO AUTOMATIC_INVOICE (CONTRACTOR_ID, USER_ID, SUB_CONTRACTOR_CODE, SUB_CONTRACTOR_NAME, UNITS, RATE) VALUES ("
                + contractor + ", 6, 'ZZ', 'Zoe', 4, 12.5)");

            DataTable all = inv.getSubContractorDetailImportedByFile(contractor.ToString());
            // The unknown code gets no sub-contractor id and keeps its imported name; the known
            // one takes the sub-contractor's full name.
            Assert.Equal(new[] { sub.ToString(), "" }, Column(all, "SUB_CONTRACTOR_ID"));
            Assert.Equal(new[] { first + " Lee", "Zoe" }, Column(all, "SUB_CONTRACTOR_NAME"));
            // Units times rate gives the amount: 4 × 12.5 = 50.00.
            Assert.Equal(new[] { "200.00", "50.00" }, Column(all, "INVOICE_AMOUNT"));
            DataRow priced = inv.getSubContractorDetailImportedByFile(contractor.ToString(), "17.5", "5").Rows.Cast<DataRow>().Single();
            // 10% fee on 200 is 20; 20% VAT on 180 is 36; 180 + 36 = 216 payable. VAT at 17.5% on
            // 200 is 35, for a gross of 235.
            Assert.Equal(new object[] { 20m, 36m, 216m, 35m, 235m }, new[] { priced["COMMISSION"], priced["SUB_VAT_AMOUNT"],
                priced["SUB_GROSS_PAYABLE_AMOUNT"], priced["VAT_AMOUNT"], priced["GROSS_AMOUNT"] });

            // Afterwards no imported rows are left for the contractor.
            inv.DeleteAllInvoices();
            Assert.Empty(inv.getSubContractorDetailImportedByFile(contractor.ToString()).Rows);
        }

        [Fact]
        public void MailToContractor_writes_to_the_first_good_address_and_copies_the_others_and_the_invoice_desk()
        {
            int contractor = NewContractor();
            string number = Db.Unique("MAIL");
            // Mode 1 sends the created message and returns "1" without leaving a connection open.
            Assert.Equal("1", Db.Closes(() => inv.MailToContractor(contractor.ToString(), number, 1)));
            // The number is followed by a space in the body, so the match does not also pick up
            // the later number + "U" message.
            Dictionary<string, object> mail = Mail.WaitFor(m => ((string)m["html"]).Contains(number + " "));
            Assert.Equal("accounts@mailhost.example", mail["from"]);
            // The first valid address of the contractor is the recipient; the other addresses and
            // the invoice copy address are copied in.
            Assert.Equal(new[] { "bob@agency.example" }, ((ArrayList)mail["to"]).Cast<string>());
            Assert.Equal(new[] { "desk@agency.example", "ann@agency.example", "invoice.copy@mailhost.example" }, ((ArrayList)mail["cc"]).Cast<string>());
            Assert.Contains("Invoice is created successfully on " + DateTime.Now.ToString("dd/MM/yyyy"), (string)mail["html"]);
            // Mode 2 says the invoice is updated.
            Assert.Equal("1", inv.MailToContractor(contractor.ToString(), number + "U", 2));
            Assert.Contains("Invoice is updated", (string)Mail.WaitFor(m => ((string)m["html"]).Contains(number + "U "))["html"]);

            int bad = new Contractor().saveContractorDetail(0, Db.Unique("Agency"), new System.Text.StringBuilder("~~~~~"),
                new System.Text.StringBuilder("0100~~not-an-address"), new System.Text.StringBuilder(), new System.Text.StringBuilder("~~desk@"),
                false, false, false, false, "", "");
            // A contractor with no valid address gives "0"; so does an unknown contractor, which
            // still leaves no connection open.
            Assert.Equal("0", inv.MailToContractor(bad.ToString(), number, 1));
            Assert.Equal("0", Db.Closes(() => inv.MailToContractor((bad + 100000).ToString(), number, 1)));

            DropDownList list = new DropDownList();
            inv.Populate_ContractorEmail(list, contractor, new HtmlTableRow());
            // A placeholder with an empty value comes first, then every address of the contractor.
            Assert.Equal(new[] { "-- Select--", "bob@agency.example", "desk@agency.example", "ann@agency.example" }, list.Items.Cast<ListItem>().Select(i => i.Text));
            Assert.Equal("", list.Items[0].Value);
            System.Text.StringBuilder none = new System.Text.StringBuilder();
            int unreachable = new Contractor().saveContractorDetail(0, Db.Unique("Agency"), none, none, none, none, false, false, false, false, "", "");
            inv.Populate_ContractorEmail(list, unreachable, new HtmlTableRow());
            // With no addresses, the list holds only the not-found item.
            Assert.Equal(new[] { "-- Email not found--" }, list.Items.Cast<ListItem>().Select(i => i.Text));
        }

        [Fact]
        public void a_contractor_posts_the_invoices_it_raises_the_staff_approve_them_and_an_approved_one_is_kept_as_it_is()
        {
            int contractor = NewContractor(Db.Unique("ag")), sub = SubWithTerms(contractor, "Lee", "C1");
            int company = ContractorsTests.NewCompany(Db.Unique("Co"));
            // Each save raises the same one-row invoice of 100 and returns its id, or 0 when
            // refused.
            Func<string, string, int> save = (id, number) => inv.createInvoice_ContractorLogin(id, contractor.ToString(), "0", number,
                "07/02/2024", "", "20", "1", "1", "", "100", "20", "120", "1", "0~", sub + "~", "C1~", "100~", "", "3", "5~", "0~", "95~", "100",
                "5", "0", "");
            int first = save("0", "CL-1"), second = save("0", "CL-2");
            // Invoices raised through a contractor's sign-in are marked RAISED_BY 1.
            Assert.Equal(1, inv.getInvoiceDetails_ContractorLogin(first.ToString(), "2").Tables[0].Rows[0]["RAISED_BY"]);
            Assert.Equal(new[] { sub.ToString() }, Column(inv.getContractor_InvoiceDetails_CONTRACTOR_LOGIN(first.ToString(), "2").Tables[1], "SUB_CONTRACTOR_ID"));
            Assert.Equal("CL-2", inv.getInvoiceDetails_CONTRACTOR_LOGIN(second.ToString(), "2").Tables[0].Rows[0]["INVOICE_NUMBER"]);

            DataGrid grid = new DataGrid();
            Label label = new Label();
            HtmlInputHidden rows = new HtmlInputHidden();
            Func<int, int, int, DataTable> search = (posted, isApproved, notApproved) =>
            {
                inv.select_invoices_contractorlogin(grid, 1, label, contractor, "", "", "", "", "", 0, 0, 0, 0, 0, 0, "INVOICE_NUMBER", 0, "",
                    "", 0, posted, isApproved, 0, notApproved, rows);
                // A hidden grid means nothing was found, so an empty table stands for no rows.
                return grid.Visible ? ((DataView)grid.DataSource).ToTable() : new DataTable();
            };
            // Approving an invoice that has not been posted leaves it unapproved: both still show
            // as not approved.
            inv.update_Approved_Flag(first, 4, company, 0);
            Assert.Equal(new[] { "CL-1", "CL-2" }, Column(search(0, 0, 1), "INVOICE_NUMBER"));
            inv.update_Post_Flag(first);
            inv.update_Approved_Flag(first, 4, company, 0);
            // Once posted, the approval holds; the hidden field gets the row count, "1".
            Assert.Equal(new[] { "CL-1" }, Column(search(1, 1, 0), "INVOICE_NUMBER"));
            Assert.Equal("1", rows.Value);
            Assert.Equal(new[] { "CL-2" }, Column(search(0, 0, 1), "INVOICE_NUMBER"));
            DataRow approved = inv.getInvoiceDetails_ContractorLogin(first.ToString(), "2").Tables[0].Rows[0];
            // The approving user and company come from the approval call.
            Assert.Equal(new object[] { company, 4 }, new[] { approved["COMPANY_ID"], approved["APPROVED_BY"] });

            // An approved invoice is kept as it is: saving it again returns 0.
            Assert.Equal(0, save(first.ToString(), "CL-1"));
            inv.UpdateCancellFlagOfContractorLOGIN(first);
            Assert.Equal(second, save(second.ToString(), "CL-2"));
            inv.update_IS_Cancel(second);
            // The cancel call on the approved invoice leaves CANCELLED at 0, while
            // update_IS_Cancel marks the other as 1.
            Assert.Equal(new object[] { 0, 1 }, new[] { first, second }.Select(i =>
                inv.getInvoiceDetails_ContractorLogin(i.ToString(), "2").Tables[0].Rows[0]["CANCELLED"]));
            // With one invoice approved and the other cancelled, no unapproved invoice is left;
            // the label shows the no-record message and the hidden field "0".
            Assert.Empty(search(0, 0, 1).Rows);
            Assert.Equal(new object[] { "0", "No Record Found", true }, new object[] { rows.Value, label.Text, label.Visible });
        }

        [Fact]
        public void a_sub_contractor_raises_invoices_to_its_contractor_under_the_contractors_numbers_until_they_are_approved()
        {
            int contractor = NewContractor();
            Rules(contractor, "SL", "1");
            string login = Db.Unique("sam");
            int sub = SubWithTerms(contractor, "Lee", "S9");
            // The sub-contractor's login and encrypted password are stored so a user with the same
            // login is linked to it.
            new SubContractor().SaveData(sub, 0, 0, 0, 0, "", "", "", login, DataValidation.EncryptedText("pw"));
            int user = UsersTests.NewUser(login, "pw");
            // A user with the sub-contractor's login maps to the contractor; an unrelated user
            // maps to 0.
            Assert.Equal(contractor, inv.select_contractorId_UserInfoid(user));
            Assert.Equal(0, inv.select_contractorId_UserInfoid(UsersTests.NewUser(Db.Unique("x"), "pw")));
            Assert.Equal("S9", inv.selectContractorDetail_SubContLogin(sub).Tables[1].Rows[0]["SUB_CONTRACTOR_CODE"]);

            // The number comes from the contractor's rules, SL with first number 1, giving SL1.
            int manual = inv.saveInvoice_SubContractor_Login(contractor, 0, "02/03/2024", "info", "", 1, 1, "", 20, 50, 10, 60, 5, 0, 55, 2, user);
            inv.saveInvoiceDetails_SubContractor_Login(manual, sub, "S9", 60f, 5, 0, 55);
            // Lines are '~'-terminated lists; the line described Desk shows in Tables[2].
            inv.saveManualInvoice_SubContractor_Login(manual, "", "", "", "", "50~", "", "Desk~", "0~", 2);
            DataSet read = inv.select_SubCont_Login_InvoiceDetails(manual, 2, sub);
            Assert.Equal(new object[] { "SL1", 60m }, new[] { read.Tables[0].Rows[0]["INVOICE_NUMBER"], read.Tables[0].Rows[0]["GROSS_AMOUNT"] });
            Assert.Equal(new[] { "Desk" }, Column(read.Tables[2], "DESCRIPTION"));
            // The update changes the date and the gross to 72 but keeps the number SL1.
            inv.updateInvoice_subContarctor_Login(manual, contractor, 0, "03/03/2024", "info", "", 1, 1, "", 20f, 60f, 12f, 72f, 6, 0, 66, user);
            DataRow header = inv.select_SubCont_Login_InvoiceDetails(manual, 2, sub).Tables[0].Rows[0];
            Assert.Equal(new object[] { "SL1", "03/03/2024", 72m }, new[] { header["INVOICE_NUMBER"], header["INVOICE_DATE"], header["GROSS_AMOUNT"] });

            // VAT is 20% of net, so a net of 40 gives a gross of 48.
            Func<int, double, int> timesheet = (id, net) => inv.save_invoice_detail_SubCont_Login(id, contractor, 0, "04/03/2024", "", "", 1, 1,
                "", 20, net, net * 0.2, net * 1.2, 0, 0, net * 1.2, 1, user, sub, "S9", "", "", "10~", "4~", "40~", "", "", "0~", "", 1, 0, 0, 0, 0, 0);
            int sheet = timesheet(0, 40);
            // The next invoice takes the next number: SL2.
            Assert.Equal("SL2", inv.getInvoiceDetails(sheet.ToString()).Tables[0].Rows[0]["INVOICE_NUMBER"]);
            Assert.Equal(sheet, timesheet(sheet, 50));

            inv.update_Approved_Flag_SubContLogin(sheet, user, 1, 0, 0);
            inv.update_Post_Flag_SubContLogin(sheet);
            inv.update_Approved_Flag_SubContLogin(sheet, user, 1, 0, 0);
            DataRow approved = inv.getInvoiceDetails(sheet.ToString()).Tables[0].Rows[0];
            // Approval before posting does not take; after posting, the invoice is posted and
            // approved with the gross of the second save, 50 × 1.2 = 60, and RAISED_BY 2.
            Assert.Equal(new object[] { 2, 1, 1, 60m }, new[] { approved["RAISED_BY"], approved["IS_POSTED"], approved["IS_APPROVED"], approved["GROSS_AMOUNT"] });
            // Saving after approval returns 0, as does saving under an invoice id that does not
            // exist.
            Assert.Equal(0, timesheet(sheet, 70));
            Assert.Equal(0, timesheet(manual + 100000, 70));
        }

        [Fact]
        public void money_is_formatted_dates_are_checked_against_an_open_year_and_the_contractor_is_found_with_its_next_number()
        {
            // Spaces are trimmed, thousands are grouped and two decimals are shown; a blank value
            // gives "0.00".
            Assert.Equal(new[] { "1,234.50", "0.00" }, new[] { inv.getMoneyFormat(" 1234.5 "), inv.getMoneyFormat(" ") });
            DateTime start = new DateTime(2024, 4, 1), end = new DateTime(2025, 3, 31);
            // Both ends of the year count as inside. A date past the end gives -1, and so does any
            // status other than exactly "OPEN", "open" included.
            Assert.Equal(new[] { 1, 1, -1, -1, -1 }, new[] { inv.CheckFinancialYear("01/04/2024", start, end, "OPEN"),
                inv.CheckFinancialYear("31/03/2025", start, end, "OPEN"), inv.CheckFinancialYear("01/04/2025", start, end, "OPEN"),
                inv.CheckFinancialYear("01/05/2024", start, end, "CLOSED"), inv.CheckFinancialYear("01/05/2024", start, end, "open") });
            // A date in yyyy-MM-dd form throws rather than returning -1.
            Assert.Throws<IndexOutOfRangeException>(() => inv.CheckFinancialYear("2024-05-01", start, end, "OPEN"));

            int contractor = NewContractor();
            Rules(contractor, "FN", "7");
            DataRow found = inv.Get_INV_Contractor(contractor.ToString()).Tables[0].Rows[0];
            // Prefix and first number give the next invoice number: FN with 7 gives FN7.
            Assert.Equal(new object[] { "FN", 20m, 1, "FN7" }, new[] { found["INV_PREFIX"], found["VAT_RATE"], found["IS_VAT_APPLY"],
                found["NEXT_INVOICE_NUMBER"] });
            // Contractor "0" gives an empty table.
            Assert.Empty(inv.Get_INV_Contractor("0").Tables[0].Rows);
        }
    }
}
