/*
 * Tests the report layer against a live database. Each test builds its own records with builders
 * from other test classes, using names made unique by Db.Unique. The statically imported
 * PaymentLineTests supplies NewWorld, Authorised, Build, Row, Lines and Receive. Each test then
 * calls Reports, Account_Reports or the session classes and compares chosen columns with expected
 * values. The small static helpers pull those values out of rows, tables and bound repeaters.
 * Dates travel as dd/MM/yyyy strings. They are either fixed or taken from today, so the trial
 * balance and advance tests move with the calendar.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Xunit;
using static BUSINESSLAYER.Tests.PaymentLineTests;

namespace BUSINESSLAYER.Tests
{
    public class ReportsTests
    {
        /// <summary>
        /// xUnit makes a new class instance for every test, so each test gets its own Reports
        /// object.
        /// </summary>
        private readonly Reports reports = new Reports();
        /// <summary>
        /// This is the dd/MM/yyyy string form that the report methods take for dates, used where a
        /// test needs rows created today.
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("dd/MM/yyyy");

        /// <summary>
        /// Returns the values in the order the columns are named, so Assert.Equal can compare them
        /// with an object[] literal. The boxed types must match exactly: 90m only equals a decimal
        /// column, and 1 only equals an int.
        /// </summary>
        private static object[] Get(DataRow row, params string[] columns)
        {
            return columns.Select(c => row[c]).ToArray();
        }

        /// <summary>
        /// Enumerable.Single throws unless there is exactly one row, so every use of this helper
        /// also asserts the row count.
        /// </summary>
        private static DataRow Single(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Single();
        }

        /// <summary>
        /// Values are converted with ToString so they compare with the string ids returned by
        /// addGroup, addLedger and Head.
        /// </summary>
        private static string[] Column(DataTable table, string column)
        {
            return table.AsEnumerable().Select(r => r[column].ToString()).ToArray();
        }

        /// <summary>
        /// DataItem is read back from the bound items, so this only works after DataBind on a
        /// DataTable or DataView, where each item is a DataRowView.
        /// </summary>
        private static DataRow Item(Repeater repeater, int i)
        {
            return ((DataRowView)repeater.Items[i].DataItem).Row;
        }

        /// <summary>The day n days into the books' first year, which starts on the 1st of April today falls on or after.</summary>
        private static string Day(int n)
        {
            // For example, on 15/02/2025 the month is before April, so the year starts on
            // 01/04/2024 and Day(5) is 06/04/2024. On 15/05/2025 it starts on 01/04/2025.
            return new DateTime(DateTime.Today.Month < 4 ? DateTime.Today.Year - 1 : DateTime.Today.Year, 4, 1).AddDays(n).ToString("dd/MM/yyyy");
        }

        /// <summary>The id of the books' head of that name, as the tree's top level shows it.</summary>
        private static string Head(string[] books, string name)
        {
            // The reader is read at tree level 0 only, and the using block disposes it on every
            // return path.
            using (SqlDataReader top = new Coa().TreeView(0, books[0], books[1]))
                while (top.Read()) if ((string)top["coa_name"] == name) return top["coa_id_pk"].ToString();
            // If no head has that name, the empty id makes a later assertion fail instead of
            // throwing here.
            return "";
        }

        /// <summary>
        /// Bank opens at Dr 50 and Fees at Cr 50. A 100 voucher on Day(5) falls before the
        /// Day(10)–Day(30) period, and a 30 refund on Day(20) falls inside it.
        /// </summary>
        [Fact]
        public void the_trial_balance_brings_opening_balances_and_vouchers_into_each_ledger_and_sums_them_into_its_groups()
        {
            string[] books = CoaTests.NewBooks(Db.Unique("TB"));
            Coa coa = new Coa();
            string banks = coa.addGroup(books[0], books[1], Head(books, "Assets"), Db.Unique("Banks"), "Banks", "", Db.Unique("69"));
            string bank = coa.addLedger(books[0], books[1], banks, Db.Unique("Lloyds"), "Lloyds", "", "Dr", "50", "2", Db.Unique("M"));
            string cash = coa.addLedger(books[0], books[1], banks, Db.Unique("Cash"), "Cash", "", "Dr", "0", "4", Db.Unique("M"));
            string sales = coa.addGroup(books[0], books[1], Head(books, "Income"), Db.Unique("Sales"), "Sales", "", Db.Unique("31"));
            string fees = coa.addLedger(books[0], books[1], sales, Db.Unique("Fees"), "Fees", "", "Cr", "50", "7", Db.Unique("M"));
            Account_Reports accounts = new Account_Reports();
            string b = accounts.get_Com_LedgerID(bank, books[0], books[1]), f = accounts.get_Com_LedgerID(fees, books[0], books[1]);
            // Given the balances asserted below, this voucher debits the bank ledger's company id
            // and credits fees. The test only checks that it returns a positive result.
            Assert.True(coa.addTransHeader(books[0], books[1], "1", "", "Fees", Day(5), b, "100", f, "100", "") > 0);
            Assert.True(coa.addTransHeader(books[0], books[1], "1", "", "Refund", Day(20), f, "30", b, "30", "") > 0);
            Func<DataTable, string, object[]> figures = (t, id) => Get(t.AsEnumerable().Single(r => r["COA_ID_PK"].ToString() == id),
                "OPENING_DR", "OPENING_CR", "DEBIT", "CREDIT", "CLOSING_DR", "CLOSING_CR");

            // With this argument set, the report lists every head, group and ledger in tree order,
            // including the empty Liabilities and Expenses heads.
            DataTable all = accounts.select_Financial_Data("1", "2", "3", "4", Day(10), Day(30), books[0], books[1], 0, 0, 0, 0);
            Assert.Equal(new[] { Head(books, "Assets"), banks, bank, cash, Head(books, "Liabilities"), Head(books, "Income"), sales, fees, Head(books, "Expenses") },
                Column(all, "COA_ID_PK"));
            // Bank opening is 50 + 100 = 150 Dr, because the Day(5) voucher is before Day(10). The
            // period credit is 30, so the closing balance is 150 − 30 = 120 Dr.
            Assert.Equal(new object[] { 150m, 0m, 0m, 30m, 120m, 0m }, figures(all, bank));
            // Cash holds nothing, so the Assets head's totals equal the bank ledger's alone.
            Assert.Equal(figures(all, bank), figures(all, Head(books, "Assets")));
            // Sales mirrors Fees: opening 50 + 100 = 150 Cr, a 30 debit in the period, and 120 Cr
            // closing.
            Assert.Equal(new object[] { 0m, 150m, 30m, 0m, 0m, 120m }, figures(all, sales));

            // This argument set returns only the two ledgers. Here opening is the opening balance
            // alone, and the two vouchers net to a 70 movement: 100 − 30. Closing still reaches
            // 120.
            DataTable ledgers = accounts.select_Financial_Data("1", "", "3", "", Day(10), Day(30), books[0], books[1], "2", 1, 1, 0, 1);
            Assert.Equal(new[] { bank, fees }, Column(ledgers, "COA_ID_PK"));
            Assert.Equal(new object[] { 50m, 0m, 70m, 0m, 120m, 0m }, figures(ledgers, bank));
            Assert.Equal(new object[] { 0m, 50m, 0m, 70m, 0m, 120m }, figures(ledgers, fees));

            // Rows carry the head code passed in, and the bank's figures match the full trial
            // balance above.
            DataTable heads = accounts.select_Heads_Data("1", Day(10), Day(30));
            Assert.Equal(figures(all, bank), figures(heads, bank));
            Assert.Equal(new[] { "1" }, Column(heads, "HEAD").Distinct());
        }

        [Fact]
        public void the_sub_contractor_report_follows_an_invoices_pay_from_authorisation_to_the_payment_lines()
        {
            // The invoice is for 100 and authorised at 90, and one payment line pays 60 against
            // the authorised item.
            World w = NewWorld();
            string number = Db.Unique("INV");
            int item = Authorised(w, number, 100, 90m);
            Assert.Equal(1, Build(w, Row(Lines(), w, 60m, 1, item, 60m)));

            DataSet detail = reports.select_detail(w.Sub, "01/01/2024", "31/01/2024", w.Company, 1);
            DataRow row = Single(detail.Tables[0]);
            // BALANCE is 90 authorised minus 60 paid, giving 30.
            Assert.Equal(new object[] { number, 90m, 90m, 60m, 30m }, Get(row, "INVOICE_NUMBER", "AMOUNT_PAYABLE", "AUTHORIZED", "PAID", "BALANCE"));
            Assert.Equal(1, detail.Tables[1].Rows[0]["TOTAL_RECORDS"]);
            // With the same range, a last argument of 2 returns no rows, while 1 returned the
            // single invoice.
            Assert.Empty(reports.select_detail(w.Sub, "01/01/2024", "31/01/2024", w.Company, 2).Tables[0].Rows);
            // A from-date of 01/02/2024 leaves out the invoice's January rows.
            Assert.Empty(reports.select_detail(w.Sub, "01/02/2024", "", w.Company, 0).Tables[0].Rows);
            // The overload taking only the sub-contractor returns totals across all its invoices.
            Assert.Equal(new object[] { 1, 60m }, Get(reports.select_detail(w.Sub).Tables[1].Rows[0], "TOTAL_RECORDS", "PAID"));

            int invoice = (int)row["INVOICE_ID"];
            Assert.Equal(50m, Single(reports.select_detail1(invoice, w.Sub))["AMOUNT"]);
            // The reference id is the authorised item's id as a string, and id 0 yields an empty
            // string.
            string references = reports.getReferenceId((int)row["INVOICE_DETAIL_ID"]);
            Assert.Equal(item.ToString(), references);
            Assert.Equal("", reports.getReferenceId(0));
            // The reference id finds the payment line for 60, and select_detail1 given "1" returns
            // that same line.
            DataRow paid = Single(reports.select_detail2(references, w.Sub, "1"));
            Assert.Equal(new object[] { item, 60m, 60m }, Get(paid, "REFERENCE_ID", "AMOUNT", "NET_AMOUNT_TO_PAY"));
            Assert.Equal(paid["PAYMENT_LINE_ID"], Single(reports.select_detail1(invoice, w.Sub, "1"))["PAYMENT_LINE_ID"]);

            DataSet payment = reports.select_InvoiceDetail(invoice);
            // GROSS_AMOUNT, BALANCE and PAID are asserted exactly as the report returns them for
            // this invoice.
            Assert.Equal(new object[] { 120m, 120m, 60m }, Get(payment.Tables[0].Rows[0], "GROSS_AMOUNT", "BALANCE", "PAID"));
            Assert.Equal(new object[] { 90m, 60m }, Get(Single(payment.Tables[1]), "AUTHORIZED", "PAID"));
            // LEFT_TO_PAY is 90 − 60 = 30. Passing "2" instead of "" filters the row out.
            Assert.Equal(new object[] { 90m, 1, 60m, 30m }, Get(Single(reports.select_InvoiceDetailSuby(references, w.Sub, "")), "AMOUNT", "IS_ADVANCE", "PAID", "LEFT_TO_PAY"));
            Assert.Empty(reports.select_InvoiceDetailSuby(references, w.Sub, "2").Rows);
        }

        [Fact]
        public void the_supplier_report_lists_a_suppliers_invoices_with_what_is_paid_and_the_payments_of_one()
        {
            int company = ContractorsTests.NewCompany(Db.Unique("Co"));
            int supplier = ContractorsTests.NewSupplier(Db.Unique("Desks"));
            // The supplier invoice is gross 120, made of 100 net and 20 VAT, with one
            // "~"-terminated item line: Desk, 100, 0, 20, 20.
            int invoice = new Supplier().save_Supplier_Invoice_Detail(0, supplier, company, "D-1", "15/01/2024", 20, "", 120, 20, 100, "", 1,
                "Desk~", "100~", "0~", "20~", "20~", "");
            // Recording 100 paid against the invoice leaves a balance of 120 − 100 = 20.
            new Payment().updateSupplier_Balance(invoice, 20, 100, supplier, "1");
            DataSet listed = reports.spplier_Invoice_Detail(supplier);
            Assert.Equal(supplier, listed.Tables[0].Rows[0]["SUPPLIERS_ID"]);
            Assert.Equal(new object[] { invoice, 120m, 100m, 20m }, Get(Single(listed.Tables[1]), "SUPPLIER_INVOICE_ID", "GROSS_AMOUNT", "AMOUNT_PAID", "BALANCE"));
            Assert.Equal(100m, Single(reports.spplier_Invoice_Detail(supplier, invoice))["AMOUNT"]);
            // Any other invoice id returns no payment rows for this supplier.
            Assert.Empty(reports.spplier_Invoice_Detail(supplier, invoice + 1).Rows);
        }

        [Fact]
        public void sales_service_charges_and_reverse_commission_are_worked_out_from_the_contractors_invoices()
        {
            World w = NewWorld();
            // Sets a contractor rule before invoicing, so the invoice below is worked out under
            // it.
            new Contractor().SaveContractorRuleData(w.Contractor, "1", "0", "0", "0", "0", "INV", "1", "0", "0", "0", "", "1", "10", "", "", "", "", "", "", "0", 0, false);
            // The timesheet invoice is net 200, VAT 40, gross 240, with commission 20, dated
            // 10/01/2024.
            int invoice = new Invoicing().save_Invoice_Details_timesheet(0, w.Contractor, w.Company, Db.Unique("S"), "10/01/2024", "Week 1", "Services", 1, 1, "",
                20, 200, 40, 240, 20, 0, 180, 1, 1, w.Sub, "S-1", "", "", "", "10~", "20~", "200~", "", "0~", "", "", 1, 0, 3, 5, 0, 1, "", 0);
            string from = "01/01/2024", to = "31/01/2024";

            Assert.Equal(new object[] { 1, 200m, 240m, 20m }, Get(Single(reports.select_Commission(from, to, w.Contractor, w.Company)), "INVOICES", "NET_AMOUNT", "GROSS_AMOUNT", "COMMISSION"));
            Assert.Equal(invoice, Single(reports.select_Invocies(from, to, 0, w.Company))["INVOICE_ID"]);
            Assert.Empty(reports.select_Invocies("01/02/2024", to, 0, w.Company).Rows);
            DataRow charges = Single(reports.Show_ServiceCharges(w.Contractor.ToString(), from, to, "7", w.Company).Tables[0]);
            // The service charge is the 10 service fee plus the 3 expense fee, giving 13.
            Assert.Equal(new object[] { 10m, 3m, 13m }, Get(charges, "SERVICE_FEE", "EXPENSE_FEE", "SERVICE_CHARGES"));
            Assert.Equal(invoice, Single(reports.Show_ServiceCharges("0", from, to, "8", w.Company).Tables[0])["INVOICE_ID"]);
            InvoicingTests.NewInvoice(w.Contractor, w.Sub, Db.Unique("N"), 100, "11/01/2024", w.Company);
            // With type "8", a second invoice for the same contractor still leaves a single row.
            Assert.Single(reports.Show_ServiceCharges("0", from, to, "8", w.Company).Tables[0].Rows);

            // The reverse commission of 3 covers 08/01–14/01/2024, which includes the invoice of
            // 10/01.
            new Payment().insertRevereseCommission(w.Contractor, "08/01/2024", "14/01/2024", 3, 3);
            DataRow reverse = Single(reports.select_Reverese_Commission(w.Contractor, from, to, w.Company));
            Assert.Equal(new object[] { 3m, 0m, 3m }, Get(reverse, "COMM_AMOUNT", "PAID", "BALANCE_AMOUNT"));
            // A range starting 15/01/2024 leaves out the reverse commission row.
            Assert.Empty(reports.select_Reverese_Commission(w.Contractor, "15/01/2024", to, w.Company).Rows);
            DataTable basis = reports.select_Reverese_Commission_detail((int)reverse["REVERSE_PAID_ID"]);
            // The first basis row is the timesheet invoice: commission 20, reverse commission 2.
            // The count of two includes the invoice added above.
            Assert.Equal(new object[] { invoice, 20m, 2m }, Get(basis.Rows[0], "INVOICE_ID", "COMMISSION", "REVERSE_COMMISSION"));
            Assert.Equal(2, basis.Rows.Count);
        }

        [Fact]
        public void what_contractors_owe_is_aged_and_contractors_and_sub_contractors_are_found_by_when_they_were_first_and_last_invoiced()
        {
            World w = NewWorld();
            int invoice = InvoicingTests.NewInvoice(w.Contractor, w.Sub, Db.Unique("I"), 100, "10/01/2024", w.Company);
            // Receiving 50 against the 120 gross leaves 70 outstanding.
            Receive(w, invoice, "50.00");
            DataRow owed = Single(reports.Show_ContractorOutstandings(w.Contractor.ToString(), "", "", "1", w.Company).Tables[0]);
            Assert.Equal(new object[] { 120m, 50m, 70m }, Get(owed, "GROSS_AMOUNT", "RECEIVED", "OUTSTANDING"));
            Assert.Equal(new object[] { invoice, 70m }, Get(Single(reports.Show_ContractorOutstandings("", "", "", "2", w.Company).Tables[0]), "INVOICE_ID", "BALANCE"));
            DataSet aged = reports.aging_Report(1, 0, w.Company, "", "15/03/2024");
            // From 10/01 to 15/03/2024 is 21 + 29 (February 2024 is a leap month) + 15 = 65 days,
            // so the 70 lands in the 61–90 bucket.
            Assert.Equal(new object[] { 0m, 0m, 70m, 0m, 70m }, Get(Single(aged.Tables[0]), "DAYS_0_30", "DAYS_31_60", "DAYS_61_90", "OVER_90", "TOTAL"));
            Assert.Equal(new object[] { invoice, 70m, 65 }, Get(Single(aged.Tables[1]), "INVOICE_ID", "BALANCE", "AGE"));
            // At 01/02/2024 the invoice is 22 days old, so the incoming report puts the 70 in
            // 0–30.
            Assert.Equal(70m, Single(reports.Incomingaging_Report(1, w.Contractor, w.Company, "", "01/02/2024").Tables[0])["DAYS_0_30"]);

            Assert.Equal(new object[] { w.Contractor, "10/01/2024" }, Get(Single(reports.Show_NewJoinings("01/01/2024", "31/01/2024", 1, w.Company, 1).Tables[0]), "ID", "FIRST_INVOICE_DATE"));
            Assert.Equal(w.Sub, Single(reports.Show_NewJoinings("", "", 2, w.Company, 0).Tables[0])["ID"]);
            // The sub-contractor's last invoice is 10/01/2024, so from 01/02/2024 it shows as
            // dormant.
            Assert.Equal(new object[] { w.Sub, "10/01/2024" }, Get(Single(reports.Show_DormentReports("01/02/2024", "", 2, w.Company).Tables[0]), "ID", "LAST_INVOICE_DATE"));
            InvoicingTests.NewInvoice(w.Contractor, w.Sub, Db.Unique("I"), 100, "17/06/2036", w.Company);
            // After an invoice dated 17/06/2036, the contractor is no longer listed as dormant
            // from 01/02/2024.
            Assert.Empty(reports.Show_DormentReports("01/02/2024", "", 1, w.Company).Tables[0].Rows);
            Assert.Equal(w.Contractor, Single(reports.Show_DormentReports("01/02/2036", "01/03/2036", 1, w.Company).Tables[0])["ID"]);
            // The first invoice is still 10/01/2024, so a range from 01/02/2024 finds no new
            // joining.
            Assert.Empty(reports.Show_NewJoinings("01/02/2024", "", 1, w.Company, 1).Tables[0].Rows);
        }

        [Fact]
        public void the_vat_report_gives_a_periods_invoices_by_page_and_their_vat_by_rate()
        {
            World w = NewWorld();
            // This report takes no company, so its counts hold only while no other invoice is
            // dated 18/06/2036. Twenty-one invoices of 100 give 2100 net and 420 VAT at 20.
            for (int i = 0; i < 21; i++) InvoicingTests.NewInvoice(w.Contractor, w.Sub, Db.Unique("V"), 100, "18/06/2036", w.Company);
            // With arguments 1 and 2, the first table holds a single row, and the rate table sums
            // all 21 invoices.
            DataSet vat = reports.getVat_Rate_Detail("18/06/2036", "18/06/2036", 1, 2);
            Assert.Single(vat.Tables[0].Rows);
            Assert.Equal(new object[] { 20m, 21, 2100m, 420m }, Get(Single(vat.Tables[1]), "VAT_RATE", "INVOICES", "NET_AMOUNT", "VAT_AMOUNT"));
            // With 0 as the last argument, all 21 invoices come back. Passing 2 as the third
            // argument empties the rate table.
            Assert.Equal(21, reports.getVat_Rate_Detail("18/06/2036", "18/06/2036", 1, 0).Tables[0].Rows.Count);
            Assert.Empty(reports.getVat_Rate_Detail("18/06/2036", "18/06/2036", 2, 0).Tables[1].Rows);
        }

        [Fact]
        public void advances_are_listed_with_what_was_paid_and_recovered_and_the_outstanding_ones_bound_with_their_count()
        {
            World w = NewWorld();
            Payment pay = new Payment();
            // A 100 advance is created, authorised, and paid through a type 2 payment line.
            int advance = pay.Insert_AdvancePaymentSubContractor("3", w.Su, "K1", "Phone", "Ann", "Van", "100", "1", w.Co);
            Assert.Equal(1, pay.Insert_AuthorizeDetails("7", advance + ",1~", w.Co, ""));
            Assert.Equal(1, Build(w, Row(Lines(), w, 100m, 2, advance, 100m)));
            int item = Authorised(w, Db.Unique("INV"), 200, 150m);
            // The invoice is authorised at 150 and paid 60, with 30 recovered against the advance,
            // which leaves the advance 100 − 30 = 70 outstanding.
            Assert.Equal(1, Build(w, Row(Lines(), w, 60m, 1, item, 60m, 0, 0, 30m)));

            Repeater list = new Repeater();
            reports.select_Advance_Detail(list, w.Sub, Today, Today, 0, 2);
            Assert.Equal(new object[] { 1, true }, new object[] { list.Items.Count, list.Visible });
            Assert.Equal(new object[] { advance, 100m, 30m, 70m }, Get(Item(list, 0), "ADVANCE_ID", "PAID", "RECOVERED", "OUTSTANDING"));
            Repeater one = new Repeater();
            reports.select_Advance(one, advance);
            Assert.Equal(70m, Item(one, 0)["OUTSTANDING"]);

            Repeater outstanding = new Repeater();
            HtmlTableRow grid = new HtmlTableRow { Visible = false };
            Label found = new Label();
            DataSet ds = reports.GetInvoiceReports(outstanding, grid, found, "1", w.Sub, Today, 1, 0);
            // Two outstanding rows are bound and the label reports two. Type 2 is the advance at
            // 70, and type 1 is the invoice at 150 − 60 = 90.
            Assert.Equal(new object[] { "2 Record found..", true, 2 }, new object[] { found.Text, grid.Visible, outstanding.Items.Count });
            Assert.Equal(new[] { "2=70.00", "1=90.00" }, ds.Tables[0].AsEnumerable().Select(r => r["ADVANCE_TYPE"] + "=" + r["OUTSTANDING"]));
            // A new sub-contractor with no records sets the label to "No record found.." and hides
            // the grid row and the repeater.
            reports.GetInvoiceReports(outstanding, grid, found, "1", SubContractorTests.NewSub(Db.Unique("None")), "", 0, 0);
            Assert.Equal(new object[] { "No record found..", false, false }, new object[] { found.Text, grid.Visible, outstanding.Visible });

            Repeater split = new Repeater();
            // The split lists the advance's movements in order: 100 paid, then 30 recovered. It
            // also shows the grid row, which was hidden above.
            reports.SplitAdvanceAmount(split, grid, "2", w.Sub, advance.ToString());
            Assert.Equal(new[] { "PAID=100.00", "RECOVERED=30.00" }, Enumerable.Range(0, split.Items.Count).Select(i => Item(split, i)["MOVEMENT"] + "=" + Item(split, i)["AMOUNT"]));
            Assert.True(grid.Visible);

            DropDownList subs = new DropDownList();
            reports.Populate_SubContractor(subs);
            // The list opens with an entry of value "0" ahead of the sub-contractors.
            Assert.Equal("0", subs.Items[0].Value);
            Assert.NotNull(subs.Items.FindByValue(w.Su));
        }

        [Fact]
        public void the_deduction_report_gives_a_column_a_deduction_of_what_was_taken_from_each_sub_contractor()
        {
            World w = NewWorld();
            int item = Authorised(w, Db.Unique("INV"), 100, 90m);
            DataTable deductions = new Payment().Get_Table_For_Create_PaymentLine("TEMP_SUB_CONTRACTOR_PAYMENT_LINE_DEDUCTION");
            // An 18 deduction of type 1 dated 19/06/2036 is taken from the 90 authorised, so the
            // line pays 72.
            deductions.Rows.Add(item, 1, 18m, w.Sub, new DateTime(2036, 6, 19), 1, 90m);
            Assert.Equal(1, Build(w, Row(Lines(), w, 72m, 1, item, 72m, 0, 18m), deductions));
            string name = (string)reports.select_detail(w.Sub).Tables[0].Rows[0]["NAME"];

            // Each "id^label" pair becomes a column. As asserted, "C.I.S" gives CIS_DEDUCTION and
            // "Fuel" gives Fuel_DEDUCTION, which is 0 because nothing was taken under type 2.
            DataRow row = Single(reports.Show_Deduction("1^C.I.S,2^Fuel", w.Su, "19/06/2036", "19/06/2036", 0));
            Assert.Equal(new object[] { name, 18m, 0m }, Get(row, "name", "CIS_DEDUCTION", "Fuel_DEDUCTION"));
            // A from-date of 20/06/2036 leaves out the 19/06/2036 deduction.
            Assert.Empty(reports.Show_Deduction("1^CIS", w.Su, "20/06/2036", "", 0).Rows);
            Assert.Empty(reports.Show_Deduction("2^Fuel", w.Su, "", "", 0).Rows);
            // With "any" as the sub-contractor argument and a to-date, this sub-contractor's name
            // is among the rows.
            Assert.Contains(name, Column(reports.Show_Deduction("1^CIS", "any", "", "19/06/2036", 0), "name"));
        }

        [Fact]
        public void user_registrations_count_and_list_the_sub_contractors_each_user_saved()
        {
            int user = UsersTests.NewUser(Db.Unique("reg"), "pw");
            // Other tests register sub-contractors as user 1.
            if (user == 1) user = UsersTests.NewUser(Db.Unique("reg"), "pw");
            string first = Db.Unique("Reg");
            // The sub-contractor is saved with this user's id as its last argument, which is what
            // the registration report counts.
            int sub = new SubContractor().SaveSubContractorPersonal("-1", "Mr", first, "Lee", "", "", "M", "", "Single", "02/03/1980", "P1", "0", "",
                "T-" + first, "", "1 Road", "", "", "", "Leeds", "LS1", "0113", "07", "1", "", "", user.ToString());
            // Today's range counts the one registration, and a range in 2000 returns no rows.
            Assert.Equal(1, Single(reports.Show_User_Registration(user.ToString(), Today, Today))["REGISTRATIONS"]);
            Assert.Empty(reports.Show_User_Registration(user.ToString(), "01/01/2000", "31/12/2000").Rows);
            // Searching by a fragment of the unique first name finds the sub-contractor, whose
            // name is listed as first name and surname.
            DataSet detail = reports.Show_User_Registration_Detail(user.ToString(), first.Substring(2), 1);
            Assert.Equal(new object[] { sub, first + " Lee" }, Get(Single(detail.Tables[0]), "SUB_CONTRACTOR_ID", "NAME"));
            Assert.Equal(1, detail.Tables[1].Rows[0]["TOTAL_RECORDS"]);
            Assert.Empty(reports.Show_User_Registration_Detail(user.ToString(), "nobody", 0).Tables[0].Rows);
        }

        [Fact]
        public void the_account_and_report_pages_keep_their_state_in_the_users_session()
        {
            // A fresh sign-in gives Coa_Session the defaults "0", "0" and an empty company id.
            WebHost.SignedIn();
            Coa_Session coa = (Coa_Session)User_Sessions.GetSession("Coa_Session");
            Assert.Equal(new[] { "0", "0", "" }, new[] { coa.Consolidated_Variable, coa.NetOff, coa.CompanyId });
            coa.CompanyId = "7";
            ((Account_Session)User_Sessions.GetSession("Account_Session")).ActivityId = "3";
            ((Reports_Info_Session)User_Sessions.GetSession("Reports_Info_Session"))._IS_PAID = "1";
            // Values set on the session objects are still there when GetSession is called again
            // within the same session.
            Assert.Equal(new[] { "7", "3", "1" }, new[] { ((Coa_Session)User_Sessions.GetSession("Coa_Session")).CompanyId,
                ((Account_Session)User_Sessions.GetSession("Account_Session")).ActivityId, ((Reports_Info_Session)User_Sessions.GetSession("Reports_Info_Session"))._IS_PAID });
            // Signing in again starts a new session, so the company id is back to empty.
            WebHost.SignedIn();
            Assert.Equal("", ((Coa_Session)User_Sessions.GetSession("Coa_Session")).CompanyId);
        }
    }
}
