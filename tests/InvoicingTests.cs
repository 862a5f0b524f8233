/*
 * Tests for invoicing against the database: timesheet, manual and supplier invoices, credit and
 * debit notes, and the searches that bind grids. Each fact builds its own contractor,
 * sub-contractor and invoice through the helpers, calls Invoicing (with Setup, SubContractor or
 * Supplier where rules, rates or suppliers are needed), and checks the returned DataSets or the
 * grid, label and hidden field it filled. Note helpers must first read the next number from
 * getDate or getDebitDate, because the insert calls refuse a number already taken. Figures follow
 * NewInvoice's formula, so net 100 gives VAT 20 and gross 120.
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
    /// <summary>
    /// Facts share no rows. xUnit may run them in any order, and each one makes fresh names through
    /// Db.Unique, so earlier data never changes a count or a search result.
    /// </summary>
    public class InvoicingTests
    {
        /// <summary>
        /// A one-sub-contractor timesheet invoice saved in one call, as the timesheet invoice page
        /// saves it: net amount net, VAT at 20%, a tenth commission; the lines as '~' lists.
        /// </summary>
        internal static int NewInvoice(int contractor, int sub, string number, double net, string date = "10/01/2024", int company = 0,
            string amounts = "50~", string lineIds = "0~", string remove = "", string reason = "", int id = 0)
        {
            // Figures are derived from net. Net 90 gives VAT 18, gross 108, commission 9 and
            // payable 81, which are the values the save-and-change fact reads back. Id 0 creates
            // the invoice and a known id updates it. The tests expect the saved invoice id back,
            // or 0 when the number is already used by that contractor or the id is unknown. The
            // amounts and lineIds lists must have the same number of '~'-ended entries, and a line
            // id of 0 adds a new line.
            return new Invoicing().save_Invoice_Details_timesheet(id, contractor, company, number, date, "Week 1", "Services", 1, 1, "",
                20, net, net * 0.2, net * 1.2, net * 0.1, 0, net * 0.9, 1, 1, sub, "S-" + sub, "", "", "", "10~", "5~", amounts, "",
                lineIds, remove, reason, 1, 0, 0, 0, 0, 0, "", 0);
        }

        /// <summary>
        /// Makes a sub-contractor with a per-test name, so searches filtered by sub-contractor only
        /// see this fact's invoices.
        /// </summary>
        private static int NewSub()
        {
            return SubContractorTests.NewSub(Db.Unique("Sam"));
        }

        private static int NewContractor()
        {
            return ContractorsTests.NewContractor(Db.Unique("Agency"));
        }

        /// <summary>
        /// Each cell goes through ToString, so decimals compare as formatted text such as "50.00"
        /// and a DBNull cell becomes an empty string.
        /// </summary>
        private static string[] Column(DataTable table, string column)
        {
            return table.AsEnumerable().Select(r => r[column].ToString()).ToArray();
        }

        private static DataTable Bound(DataGrid grid)
        {
            // Only works for grids bound to a DataView; any other DataSource makes the cast throw.
            // ToTable copies the rows in the view's order, so the sort the search applied is kept.
            return ((DataView)grid.DataSource).ToTable();
        }

        private static int Id(DataTable table, string column, string value, string wanted)
        {
            // Single throws when no row or more than one row has the value, so the lookup fails if
            // a name made by Db.Unique matches twice.
            return Convert.ToInt32(table.AsEnumerable().Single(r => r[column].ToString() == value)[wanted]);
        }

        /// <summary>The next note number getDate or getDebitDate offers, having checked the invoice date.</summary>
        private static int NextNumber(SqlDataReader reader, object date)
        {
            // The using block disposes the reader even when an assertion throws, so its connection
            // is not left open for the next query.
            using (reader)
            {
                Assert.True(reader.Read());
                // Compared as object: the date must match exactly in type and text, and callers
                // pass DBNull.Value when no invoice row is expected.
                Assert.Equal(date, reader["newdate"]);
                return Convert.ToInt32(reader["Note_No"]);
            }
        }

        /// <summary>A credit note with one line, numbered as getDate offers.</summary>
        private static int NewCreditNote(int invoice, int contractor, int sub, double amount)
        {
            Invoicing inv = new Invoicing();
            // Requires an invoice dated "10/01/2024", which is NewInvoice's default. The amount is
            // gross: 30 splits into net 25 and VAT 5, with the line amount, VAT and net passed as
            // strings.
            int number = NextNumber(inv.getDate(invoice.ToString()), "10/01/2024");
            return inv.New_Save_Credit_Note(invoice, contractor, "20/01/2024", number.ToString(), amount / 1.2, amount - amount / 1.2, amount,
                20m, sub.ToString(), "Returned hours", amount.ToString(), "1", (amount - amount / 1.2).ToString(), (amount / 1.2).ToString());
        }

        /// <summary>A debit note with one line, numbered as getDebitDate offers.</summary>
        private static int NewDebitNote(int invoice, int contractor, int sub, double amount, string company = "")
        {
            Invoicing inv = new Invoicing();
            int number = NextNumber(inv.getDebitDate(invoice.ToString()), "10/01/2024");
            // Gross 24 splits into net 20 and VAT 4, the same figures the debit preview fact reads
            // from the header.
            return inv.InsertDebitNote(invoice, contractor, "25/01/2024", number.ToString(), amount / 1.2, amount - amount / 1.2, amount, sub,
                "Extra hours", amount - amount / 1.2, amount, 0, amount / 1.2, company, "", 2, 20m);
        }

        [Fact]
        public void getDate_and_getDebitDate_give_the_invoice_date_and_the_next_note_number()
        {
            int contractor = NewContractor(), sub = NewSub();
            int invoice = NewInvoice(contractor, sub, "I-1", 100, "15/02/2024");
            Invoicing inv = new Invoicing();
            int credit = NextNumber(inv.getDate(invoice.ToString()), "15/02/2024");
            // Saving a credit note with the offered number makes the next offer exactly one
            // higher.
            Assert.True(inv.InsertCreditNote(invoice, contractor, "16/02/2024", credit.ToString(), 10, 2, 12, 20m) > 0);
            Assert.Equal(credit + 1, NextNumber(inv.getDate(invoice.ToString()), "15/02/2024"));

            int debit = NextNumber(inv.getDebitDate(invoice.ToString()), "15/02/2024");
            Assert.True(inv.New_Insert_Debit_Note(invoice, contractor, "16/02/2024", debit.ToString(), 10, 2, 12, sub.ToString(), "Extra",
                "2", "12", "0", "10", 0, "", "", 20m) > 0);
            Assert.Equal(debit + 1, NextNumber(inv.getDebitDate(invoice.ToString()), "15/02/2024"));
            // An id that is not a number yields DBNull for the date but the same next number,
            // credit + 1, which the real invoice was also offered.
            Assert.Equal(credit + 1, NextNumber(inv.getDate("not a number"), DBNull.Value));
        }

        [Fact]
        public void a_timesheet_invoice_is_saved_in_one_call_then_changed_with_a_reason_and_its_saves_are_kept()
        {
            int contractor = NewContractor(), sub = NewSub();
            Invoicing inv = new Invoicing();
            // Two lines, 50 and 40, that sum to the net of 90.
            int id = NewInvoice(contractor, sub, "T-1", 90, amounts: "50~40~", lineIds: "0~0~");
            // Reusing number T-1 for the same contractor is refused with 0. A different contractor
            // may reuse it, as the next line shows.
            Assert.Equal(0, NewInvoice(contractor, sub, "T-1", 1));
            Assert.True(NewInvoice(NewContractor(), sub, "T-1", 1) > 0);

            DataSet saved = inv.selectSubContTimeSheetInvoiceDetails(id, sub);
            Assert.Equal(new object[] { "T-1", "10/01/2024", 108m }, new[] { saved.Tables[0].Rows[0]["INVOICE_NUMBER"],
                saved.Tables[0].Rows[0]["INVOICE_DATE"], saved.Tables[0].Rows[0]["GROSS_AMOUNT"] });
            Assert.Equal(81m, saved.Tables[1].Rows[0]["AMOUNT_PAYABLE"]);
            string[] lines = Column(saved.Tables[2], "INVOICE_LINE_ID");
            Assert.Equal(new[] { "50.00", "40.00" }, Column(saved.Tables[2], "AMOUNT"));

            // The update keeps the first line at a new amount of 55 and drops the second through
            // the remove list. The reason is stored with this save.
            Assert.Equal(id, NewInvoice(contractor, sub, "T-1", 55, amounts: "55~", lineIds: lines[0] + "~", remove: lines[1] + "~",
                reason: "hours fixed", id: id));
            DataTable left = inv.selectSubContTimeSheetInvoiceDetails(id, sub).Tables[2];
            Assert.Equal(new[] { lines[0] }, Column(left, "INVOICE_LINE_ID"));
            Assert.Equal(55m, left.Rows[0]["AMOUNT"]);
            // An id that does not exist saves nothing and returns 0.
            Assert.Equal(0, NewInvoice(contractor, sub, "T-1", 55, id: id + 100000));

            DataTable saves = inv.selectInvoiceHistoryForSubcontractor(id).Tables[0];
            // Saves come back newest first. The first save has no reason, so its REASON column
            // reads as an empty string.
            Assert.Equal(new[] { "hours fixed", "" }, Column(saves, "REASON"));
            DataSet last = inv.SelectHistoryData(Convert.ToInt32(saves.Rows[0]["INVOICE_HISTORY_ID"]));
            // 66 is 55 * 1.2. This save holds the changed figures and only the one line that
            // remained.
            Assert.Equal(66m, last.Tables[0].Rows[0]["GROSS_AMOUNT"]);
            Assert.Equal(new[] { lines[0] }, Column(last.Tables[2], "INVOICE_LINE_ID"));
        }

        [Fact]
        public void a_header_saved_alone_takes_its_rows_and_lines_by_the_save_and_they_are_updated_in_place()
        {
            int contractor = NewContractor(), sub = NewSub();
            Setup setup = new Setup();
            string rule = Db.Unique("Timesheet"), hour = Db.Unique("Hour");
            // An id of "0" is passed, and the new rule and unit are then found again by their
            // unique names to get their ids.
            setup.UpdateContractRulesDetails("0", rule, "1");
            setup.UpdateContractRulesUnitDetails("0", hour, "1");
            string ruleId = Id(setup.getContracRules().Tables[0], "NAME", rule, "CONTRACT_RULES_ID").ToString();
            string hourId = Id(setup.getContracRulesUnit(hour, ""), "NAME", hour, "CONTRACT_RULE_UNIT_ID").ToString();
            Invoicing inv = new Invoicing();

            // saveInvoice returns a save (history) id rather than the invoice id. The invoice id
            // is read back from SelectHistoryData a few lines below.
            int first = inv.saveInvoice(contractor, 0, "M-1", "01/03/2024", "info", "narration", 1, 0, "", 20, 200, 40, 240, 20, 0, 220, 2, 1);
            // The same number under the same contractor is refused even when only the header is
            // saved.
            Assert.Equal(0, inv.saveInvoice(contractor, 0, "M-1", "01/03/2024", "", "", 0, 0, "", 0, 0, 0, 0, 0, 0, 0, 2, 1));
            // Both the sub-contractor row and the manual line are tied to the save id first, not
            // to an invoice id.
            inv.saveInvoiceDetails(0, sub, "K1", 240f, 20, 0, 220, first);
            inv.saveManualInvoicesubContarctor(0, "", "", "", "", "240", "Design work", "0", first);
            int id = Convert.ToInt32(inv.SelectHistoryData(first).Tables[0].Rows[0]["INVOICE_ID"]);
            DataSet manual = inv.selectSubContManualInvoiceDetails(id, sub);
            Assert.Equal("K1", manual.Tables[1].Rows[0]["SUB_CONTRACTOR_CODE"]);
            string line = manual.Tables[2].Rows[0]["INVOICE_LINE_ID"].ToString();

            // Changing the header starts a new save with the reason "extra day", whose id is
            // returned in INVOICE_HISTORY_ID.
            DataTable header = inv.updateInvoicesubContarctor(id, contractor, 0, "M-1", "02/03/2024", "info", "narration", 1, 0, "",
                20f, 300f, 60f, 360f, 30, 0, 330, "extra day", 1);
            int second = Convert.ToInt32(header.Rows[0]["INVOICE_HISTORY_ID"]);
            // The existing manual line is updated in place by its line id, so no second manual
            // line appears.
            inv.updateManualInvoicesubContarctor(id, "", "", "", "", "300", "Design work, 5 days", line);
            // A timesheet line at 4 units of 12.50 is added to the second save, and the following
            // overload changes it by line id to 8 units, 100.
            inv.saveInvoicesubContarctor(id, "", ruleId, hourId, "12.50", "4", "50", "0", second);
            DataTable lines = inv.selectSubContTimeSheetInvoiceDetails(id, sub).Tables[2];
            // Row 1 is the timesheet line added just above; row 0 is the manual line.
            string hours = lines.Rows[1]["INVOICE_LINE_ID"].ToString();
            inv.updateInvoicesubContarctor(id, "", ruleId, hourId, "12.50", "8", "100", hours);

            DataSet after = inv.selectSubContTimeSheetInvoiceDetails(id, sub);
            Assert.Equal(new object[] { "02/03/2024", 360m }, new[] { after.Tables[0].Rows[0]["INVOICE_DATE"], after.Tables[0].Rows[0]["GROSS_AMOUNT"] });
            Assert.Equal(new[] { "Design work, 5 days", "" }, Column(after.Tables[2], "DESCRIPTION"));
            Assert.Equal(new[] { "300.00", "100.00" }, Column(after.Tables[2], "AMOUNT"));
            Assert.Equal(rule, after.Tables[2].Rows[1]["RULE_NAME"]);
            DataSet kept = inv.SelectHistoryData(second);
            Assert.Equal("extra day", kept.Tables[0].Rows[0]["REASON"]);
            // The second save holds only the line added under it, not the manual line that was
            // made with the first save.
            Assert.Equal(new[] { hours }, Column(kept.Tables[2], "INVOICE_LINE_ID"));
            Assert.Equal(2, inv.selectInvoiceHistoryForSubcontractor(id).Tables[0].Rows.Count);
        }

        [Fact]
        public void the_sub_contractors_terms_and_unit_rates_are_the_invoice_defaults_and_notes_move_what_is_left_to_receive()
        {
            int contractor = NewContractor(), sub = NewSub();
            SubContractor subs = new SubContractor();
            // Links the sub-contractor to this contractor with code K7 and the values 1 and 5,
            // which come back as MANAGEMENT_FEE_TYPE and MANAGEMENT_FEE_VALUE.
            subs.Insert_Sub_Contractor_Work_Agency(sub, contractor, "K7", "30", 5, 0, 0, 0, 1, true);
            Setup setup = new Setup();
            string rule = Db.Unique("Overtime"), unit = Db.Unique("Hour");
            setup.UpdateContractRulesDetails("0", rule, "1");
            setup.UpdateContractRulesUnitDetails("0", unit, "1");
            // Gives the sub-contractor a rate of 17.5 for the new rule and unit, which the
            // timesheet defaults must return.
            subs.Insert_Sub_Contractor_Work_TimeSheet_Unit(sub, Id(setup.getContracRules().Tables[0], "NAME", rule, "CONTRACT_RULES_ID"),
                Id(setup.getContracRulesUnit(unit, ""), "NAME", unit, "CONTRACT_RULE_UNIT_ID"), 17.5, 3);
            Invoicing inv = new Invoicing();

            DataSet terms = inv.selectContractorDetail_SubCont(sub);
            Assert.Equal(sub, terms.Tables[0].Rows[0]["SUB_CONTRACTOR_ID"]);
            Assert.Equal(new object[] { "K7", 1, 5m }, new[] { terms.Tables[1].Rows[0]["SUB_CONTRACTOR_CODE"],
                terms.Tables[1].Rows[0]["MANAGEMENT_FEE_TYPE"], terms.Tables[1].Rows[0]["MANAGEMENT_FEE_VALUE"] });
            DataRow rate = inv.select_DefalutsForTimesheetInvoice(sub).Rows[0];
            Assert.Equal(new object[] { rule, unit, 17.5m }, new[] { rate["RULE_NAME"], rate["UNIT_NAME"], rate["RATE_UNIT"] });

            int invoice = NewInvoice(contractor, sub, "D-1", 100);
            NewCreditNote(invoice, contractor, sub, 30);
            int cancelled = NewCreditNote(invoice, contractor, sub, 5);
            // The cancelled note of 5 must drop out of the matched credit total.
            inv.UpDateCancel_Flag_Credit_Note(cancelled);
            NewDebitNote(invoice, contractor, sub, 12);
            DataRow matched = inv.select_Matched_Amount_Detail(invoice).Tables[0].Rows[0];
            // Gross 120, minus the live credit of 30, plus the debit of 12, gives a balance of
            // 102.
            Assert.Equal(new object[] { 120m, 30m, 12m, 102m }, new[] { matched["GROSS_AMOUNT"], matched["CREDIT_AMOUNT"],
                matched["DEBIT_AMOUNT"], matched["BALANCE"] });
        }

        [Fact]
        public void the_contractor_invoice_search_binds_or_pages_the_invoices_of_a_sub_contractor_and_type()
        {
            int contractor = NewContractor(), sam = NewSub(), kim = NewSub();
            NewInvoice(contractor, sam, "P-1", 100, "10/01/2024");
            NewInvoice(contractor, kim, "P-2", 200, "20/01/2024");
            NewInvoice(contractor, sam, "P-3", 300, "30/01/2024");
            DataGrid grid = new DataGrid();
            Label label = new Label();
            HtmlInputHidden rows = new HtmlInputHidden();
            Invoicing inv = new Invoicing();

            // The type is passed padded as " 1 " and the sub-contractor as text. Only Sam's P-1
            // and P-3 come back, the hidden field reads "1" and the label is hidden.
            inv.SelectContractorSubcontractorInvoiceDetail(grid, 1, label, contractor, "", "", "", "", "", 0, 0, 0, 0, 0, 0, "GROSS_AMOUNT",
                0, " 1 ", sam.ToString(), 0, rows);
            Assert.Equal(new[] { "P-1", "P-3" }, Column(Bound(grid), "INVOICE_NUMBER"));
            Assert.Equal("1", rows.Value);
            Assert.False(label.Visible);
            inv.SelectContractorSubcontractorInvoiceDetail(grid, 1, label, contractor, "", "", "", "", "", 0, 0, 0, 0, 0, 0, "", 0, "2", "", 0, rows);
            // When no row matches, the grid is hidden, the label shows "No Record Found" and the
            // hidden field is reset to "0".
            Assert.Equal(new object[] { "0", "No Record Found", true, false }, new object[] { rows.Value, label.Text, label.Visible, grid.Visible });

            // The paged overload returns the rows in table 0 and the full match count in table 1.
            // Sorted INVOICE_NUMBER DESC, the matches are P-3, P-2, P-1, and the last two
            // arguments, 2 and 3, give P-2 and P-1 while TOTAL_RECORDS stays 3.
            DataSet page = inv.SelectContractorSubcontractorInvoiceDetail(2, contractor, "", "", "", "", "", 0, 0, 0, 1, 0, 0, 0, 0, 0,
                "INVOICE_NUMBER DESC", 0, "", "", 0, 2, 3);
            Assert.Equal(new[] { "P-2", "P-1" }, Column(page.Tables[0], "INVOICE_NUMBER"));
            Assert.Equal(3, page.Tables[1].Rows[0]["TOTAL_RECORDS"]);
            // Setting the flag at this position instead matches none of these invoices, so
            // TOTAL_RECORDS is 0.
            page = inv.SelectContractorSubcontractorInvoiceDetail(2, contractor, "", "", "", "", "", 0, 0, 0, 0, 0, 1, 0, 0, 0, "", 0, "", "", 0, 1, 10);
            Assert.Equal(0, page.Tables[1].Rows[0]["TOTAL_RECORDS"]);
        }

        [Fact]
        public void an_invoice_with_a_credit_note_in_force_is_not_cancelled()
        {
            int contractor = NewContractor(), sub = NewSub();
            int invoice = NewInvoice(contractor, sub, "C-1", 100);
            int note = NewCreditNote(invoice, contractor, sub, 12);
            Invoicing inv = new Invoicing();
            // While a live credit note exists, the call returns 1 and the invoice stays
            // uncancelled.
            Assert.Equal(1, inv.UpdateCancellFlagOfContractor(invoice));
            Assert.Equal(0, inv.selectSubContTimeSheetInvoiceDetails(invoice, sub).Tables[0].Rows[0]["CANCELLED"]);

            inv.UpDateCancel_Flag_Credit_Note(note);
            // Once its only note is cancelled, the invoice is cancelled and the call returns 0. A
            // new credit note against it is then refused.
            Assert.Equal(0, inv.UpdateCancellFlagOfContractor(invoice));
            Assert.Equal(1, inv.selectSubContTimeSheetInvoiceDetails(invoice, sub).Tables[0].Rows[0]["CANCELLED"]);
            Assert.Equal(0, NewCreditNote(invoice, contractor, sub, 1));
        }

        [Fact]
        public void supplier_invoices_are_searched_cancelled_and_their_history_versions_read()
        {
            int supplierId = ContractorsTests.NewSupplier(Db.Unique("Chairs"));
            Supplier supplier = new Supplier();
            // First save with two '~' lines, Chair 60 and Desk 40, for a gross of 120.
            int id = supplier.save_Supplier_Invoice_Detail(0, supplierId, 0, "S-1", "15/01/2024", 20, "note", 120, 20, 100, "", 1,
                "Chair~Desk~", "60~40~", "0~0~", "20~20~", "12~8~", "");
            // Second save of the same id drops Desk, giving a gross of 72, with the reason "desk
            // returned".
            supplier.save_Supplier_Invoice_Detail(id, supplierId, 0, "S-1", "15/01/2024", 20, "note", 72, 12, 60, "desk returned", 1,
                "Chair~", "60~", "0~", "20~", "12~", "");
            DataGrid grid = new DataGrid();
            Label label = new Label();
            HtmlInputHidden rows = new HtmlInputHidden();
            Invoicing inv = new Invoicing();

            inv.SelectSupplierInvoice_Detail(grid, supplierId, "", "", "", "", "", label, 0, 0, 0, "", 0, 0, rows);
            Assert.Equal(new object[] { "S-1", "1" }, new object[] { Bound(grid).Rows[0]["INVOICE_NUMBER"], rows.Value });
            DataTable versions = inv.selectInvoiceHistoryForSupplier(id).Tables[0];
            Assert.Equal("desk returned", versions.Rows[0]["REASON"]);
            // The version listed first with that reason still reads the first save's figures,
            // gross 120 with both lines.
            DataSet version = inv.selectHistoryInvoiceSupplier(Convert.ToInt32(versions.Rows[0]["SUPPLIER_INVOICE_HISTORY_ID"]));
            Assert.Equal(120m, version.Tables[0].Rows[0]["GROSS_AMOUNT"]);
            Assert.Equal(new[] { "Chair", "Desk" }, Column(version.Tables[1], "DESCRIPTION"));

            inv.UpdateCancellFlag(id);
            // With the flag at 0, a cancelled invoice no longer matches. Setting that argument to
            // 1 two lines down finds it again.
            inv.SelectSupplierInvoice_Detail(grid, supplierId, "", "", "", "", "", label, 0, 0, 0, "", 0, 0, rows);
            Assert.Equal(new object[] { "0", "No Record Found", false }, new object[] { rows.Value, label.Text, grid.Visible });
            inv.SelectSupplierInvoice_Detail(grid, supplierId, "", "", "", "", "", label, 0, 0, 0, "", 1, 0, rows);
            Assert.Equal("1", rows.Value);
        }

        [Fact]
        public void the_invoices_a_credit_note_can_be_raised_against_are_bound_with_what_is_left_to_credit()
        {
            int contractor = NewContractor(), sam = NewSub(), kim = NewSub();
            int company = ContractorsTests.NewCompany(Db.Unique("Co"));
            int first = NewInvoice(contractor, sam, "R-1", 100, "10/01/2024", company);
            NewInvoice(contractor, kim, "R-2", 200, "20/01/2024", company);
            NewCreditNote(first, contractor, sam, 20);
            DataGrid grid = new DataGrid();
            Label label = new Label();
            Invoicing inv = new Invoicing();

            inv.SelectInvoice_Detail_For_Credit_Notes(grid, 1, label, contractor, sam, "", company);
            Assert.Equal(new[] { "R-1" }, Column(Bound(grid), "INVOICE_NUMBER"));
            // R-1's gross of 120 less the credit of 20 leaves 100 to credit. Kim's R-2 is left out
            // because the search is filtered to Sam.
            Assert.Equal(100m, Bound(grid).Rows[0]["BALANCE"]);
            Assert.False(label.Visible);
            // An unknown company matches nothing, so the grid is hidden and the label becomes
            // visible.
            inv.SelectInvoice_Detail_For_Credit_Notes(grid, 1, label, contractor, sam, "", company + 100000);
            Assert.Equal(new object[] { "No Record Found", true, false }, new object[] { label.Text, label.Visible, grid.Visible });

            inv.SelectInvoice_Detail_For_Credit_Notes_Contractor(grid, 1, label, contractor, "INVOICE_NUMBER", company);
            Assert.Equal(new[] { "R-1", "R-2" }, Column(Bound(grid), "INVOICE_NUMBER"));
            // Without a sub-contractor filter, both invoices of the company are bound, and the
            // label shows the count.
            Assert.Equal("2 record(s) found.", label.Text);
        }

        [Fact]
        public void credit_notes_are_raised_whole_or_header_then_lines_and_a_number_that_is_taken_or_not_whole_is_refused()
        {
            int contractor = NewContractor(), sub = NewSub();
            int invoice = NewInvoice(contractor, sub, "N-1", 100);
            Invoicing inv = new Invoicing();
            int number = NextNumber(inv.getDate(invoice.ToString()), "10/01/2024");
            int note = inv.InsertCreditNote(invoice, contractor, "11/01/2024", number.ToString(), 25, 5, 30, 20m);
            // The same number again is refused with 0, and so is a number with a prefix, which is
            // not a whole number.
            Assert.Equal(0, inv.InsertCreditNote(invoice, contractor, "11/01/2024", number.ToString(), 1, 0, 1, 0m));
            Assert.Equal(0, inv.InsertCreditNote(invoice, contractor, "11/01/2024", "CN-" + (number + 1), 1, 0, 1, 0m));
            // Line id 0 adds a line. The date and approver given here replace the header's date in
            // the preview.
            Assert.Equal(1, inv.CreditNoteDetail(10, note, sub.ToString(), "Hours", "30", "2", "5", "23", 0, invoice, "1", "Manager", 0, "12/01/2024", ""));
            // An invoice that does not match the note refuses the line.
            Assert.Equal(0, inv.CreditNoteDetail(10, note, sub.ToString(), "Hours", "30", "2", "5", "23", 0, invoice + 1, "1", "", 0, "", ""));
            int line = Convert.ToInt32(inv.GetCreditNoteDetails(invoice, 3, sub).Tables[0].Rows[0]["CREDIT_NOTE_DETAIL_ID"]);
            // Passing the existing line id changes that line to 24. The blank date and approver
            // leave the earlier values in place.
            Assert.Equal(1, inv.CreditNoteDetail(10, note, sub.ToString(), "Hours back", "24", "2", "4", "18", line, invoice, "1", "", 0, "", ""));

            // Header and line are saved in one call with the next number. Passing true comes back
            // as IS_VAT 1 in its preview.
            int whole = inv.InsertCreditNoteDetailForSubContractor(invoice, contractor, sub, "13/01/2024", (number + 1).ToString(), 10, 2, 12,
                "Day off", 12, true);
            DataSet preview = inv.SelectCredit_Note_Detail_Preview(note);
            Assert.Equal(new object[] { "12/01/2024", "Manager", "N-1" }, new[] { preview.Tables[0].Rows[0]["CREDIT_NOTE_DATE"],
                preview.Tables[0].Rows[0]["APPROVAL_SOURCE"], preview.Tables[0].Rows[0]["INVOICE_NUMBER"] });
            Assert.Equal(new object[] { "Hours back", 24m }, new[] { preview.Tables[1].Rows[0]["DESCRIPTION"], preview.Tables[1].Rows[0]["SUB_CONTRACTOR_AMOUNT"] });
            Assert.Equal(1, inv.SelectCredit_Note_Detail_Preview(whole).Tables[1].Rows[0]["IS_VAT"]);

            Assert.Equal(0, inv.ispaymentLine_Created(8, sub.ToString(), invoice));
            // The payment pages that make payment lines are not built yet.
            Db.Exec("INSERT INTO PAYMENT_LINE (MASTER_ID, PAYMENT_TYPES_ID, INV_NO) VALUES (" + sub + ", 1, 'A-7#N-1#')");
            Assert.Equal(1, inv.ispaymentLine_Created(8, sub.ToString(), invoice));
            Assert.Equal(0, inv.ispaymentLine_Created(8, NewSub().ToString(), invoice));
        }

        [Fact]
        public void credit_notes_are_listed_by_invoice_sub_contractor_and_contractor_and_a_cancelled_one_no_longer_counts()
        {
            int contractor = NewContractor(), sam = NewSub(), kim = NewSub();
            int invoice = NewInvoice(contractor, sam, "L-1", 100);
            // Adds Kim to the same invoice with 60 gross, so credits can be taken per
            // sub-contractor.
            new Invoicing().saveInvoiceDetails(invoice, kim, "K", 60f, 6, 0, 54, 0);
            int first = NewCreditNote(invoice, contractor, sam, 30);
            int second = NewCreditNote(invoice, contractor, kim, 10);
            Invoicing inv = new Invoicing();

            Assert.Equal(new[] { first.ToString() }, Column(inv.GetCreditNoteDetails(invoice, 3, sam).Tables[0], "CREDIT_NOTE_ID"));
            Assert.Equal(2, inv.GetCreditNoteDetails(invoice, 3, 0).Tables[0].Rows.Count);
            DataTable subs = inv.GetSubConDetails(invoice, "4").Tables[0];
            // Sam has 120 - 30 = 90 left and Kim has 60 - 10 = 50. The overload with session
            // arguments must give the same balances.
            Assert.Equal(new[] { "90.00", "50.00" }, Column(subs, "BALANCE"));
            Assert.Equal(Column(subs, "BALANCE"), Column(inv.GetSubConDetails(invoice, "1", "session", "4").Tables[0], "BALANCE"));
            Assert.Equal(new[] { second.ToString() }, Column(inv.GetCredit_Note_Details_Listing(contractor, 5, kim, 0).Tables[0], "CREDIT_NOTE_ID"));

            inv.UpDateCancel_Flag_Credit_Note(first);
            // Cancelling Sam's note gives back the full 120, while Kim's balance is unchanged.
            Assert.Equal(new[] { "120.00", "50.00" }, Column(inv.GetSubConDetails(invoice, "4").Tables[0], "BALANCE"));
            Assert.Equal(new[] { "0", "1" }, Column(inv.GetCredit_Note_Details_Listing(contractor, 5, 0, 0).Tables[0], "CANCELLED"));
        }

        [Fact]
        public void debit_notes_are_raised_with_a_line_lines_are_added_or_changed_and_a_refused_number_saves_nothing()
        {
            int contractor = NewContractor(), sub = NewSub();
            int company = ContractorsTests.NewCompany(Db.Unique("Co"));
            int invoice = NewInvoice(contractor, sub, "B-1", 100, company: company);
            Invoicing inv = new Invoicing();
            int note = NewDebitNote(invoice, contractor, sub, 24);
            DataRow header = inv.SelectDebit_Note_Detail_Preview(note).Tables[0].Rows[0];
            Assert.Equal(new object[] { company, 4m, 24m, "B-1" }, new[] { header["COMPANY_ID"], header["VAT_AMOUNT"], header["GROSS_AMOUNT"],
                header["INVOICE_NUMBER"] });
            string taken = header["DEBIT_NOTE_NO"].ToString();
            // The number already on the first note is refused with 0, and so is the non-numeric
            // "DN1" in the other insert.
            Assert.Equal(0, inv.InsertDebitNote(invoice, contractor, "25/01/2024", taken, 1, 0, 1, sub, "", 0, 1, 0, 1, "", "", 0, 0m));
            Assert.Equal(0, inv.New_Insert_Debit_Note(invoice, contractor, "25/01/2024", "DN1", 1, 0, 1, sub.ToString(), "", "0", "1", "0", "1", 0, "", "", 0m));

            // Line id 0 adds a Mileage line after the helper's "Extra hours" line, which is why
            // the new line is row 1 below.
            Assert.Equal(1, inv.DebitNoteDetail(10, note, sub, "Mileage", 1, 6, 0, invoice, 1));
            int line = Convert.ToInt32(inv.GetDebitNoteDetails(invoice, 3, sub).Tables[0].Rows[1]["DEBIT_NOTE_DETAIL_ID"]);
            Assert.Equal(1, inv.DebitNoteDetail(10, note, sub, "Mileage, return", 2, 12, line, invoice, 1));
            // A different invoice id refuses the line, so the preview still has exactly two lines.
            Assert.Equal(0, inv.DebitNoteDetail(10, note, sub, "Other", 0, 1, 0, invoice + 1, 1));
            DataTable lines = inv.SelectDebit_Note_Detail_Preview(note).Tables[1];
            Assert.Equal(new[] { "Extra hours", "Mileage, return" }, Column(lines, "DESCRIPTION"));
            Assert.Equal(12m, lines.Rows[1]["SUB_CONTRACTOR_AMOUNT"]);
        }

        [Fact]
        public void debit_notes_are_listed_by_invoice_and_contractor_cancelled_and_offered_for_the_contractors_sub_contractors()
        {
            int contractor = NewContractor(), sam = NewSub(), kim = NewSub();
            new SubContractor().Insert_Sub_Contractor_Work_Agency(kim, contractor, "K9", "30", 5, 0, 0, 0, 1, false);
            int invoice = NewInvoice(contractor, sam, "E-1", 100);
            int first = NewDebitNote(invoice, contractor, sam, 12);
            int second = NewDebitNote(invoice, contractor, kim, 6);
            Invoicing inv = new Invoicing();

            // Only Kim is offered, since only Kim was linked to the contractor as a work agency,
            // here with the final flag false.
            Assert.Equal(new[] { kim.ToString() }, Column(inv.GetDebitSubConDetails(contractor).Tables[0], "SUB_CONTRACTOR_ID"));
            Assert.Equal("K9", inv.GetDebitSubConDetails(contractor).Tables[0].Rows[0]["SUB_CONTRACTOR_CODE"]);
            Assert.Equal(new[] { second.ToString() }, Column(inv.GetDebitNoteDetails(invoice, 3, kim).Tables[0], "DEBIT_NOTE_ID"));
            // The listing puts the newer note, Kim's, before Sam's.
            Assert.Equal(new[] { second.ToString(), first.ToString() },
                Column(inv.GetDebit_Note_Details_Listing(contractor, 5, 0, 0).Tables[0], "DEBIT_NOTE_ID"));

            inv.UpDateCancel_Flag_Debit_Note(first);
            Assert.Equal(1, inv.SelectDebit_Note_Detail_Preview(first).Tables[0].Rows[0]["CANCELLED"]);
            Assert.Equal(new[] { "0", "1" }, Column(inv.GetDebit_Note_Details_Listing(contractor, 5, 0, 0).Tables[0], "CANCELLED"));
            // Only Kim's live note of 6 still counts toward the debit total after Sam's 12 is
            // cancelled.
            Assert.Equal(6m, inv.select_Matched_Amount_Detail(invoice).Tables[0].Rows[0]["DEBIT_AMOUNT"]);
        }
    }
}
