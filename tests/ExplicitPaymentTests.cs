/*
 * Exercises the explicit payment jobs against a live database: refunds of what is left of a
 * receipt, refunds to contractors, sub-contractors and suppliers, the payee-type dropdown of the
 * refund page, writing off the unpaid rest of partly matched invoices to a ledger, and refunding
 * deductions not paid over. Each fact builds its own data through other test classes' helpers and
 * a fresh ledger from NewLedger. It calls a job, then reads the effect back through the listing
 * queries. Writing calls are wrapped in Db.Closes, which fails the fact when a call leaves a
 * database connection open.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Xunit;

namespace BUSINESSLAYER.Tests
{
    public class ExplicitPaymentTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each fact, so each fact gets its own
        /// ExplicitPayment and Payment.
        /// </summary>
        private readonly ExplicitPayment explicitPay = new ExplicitPayment();
        private readonly Payment pay = new Payment();

        /// <summary>A group of the chart and a ledger in it, made through Coa's jobs: { group, ledger }.</summary>
        private static string[] NewLedger()
        {
            // The first two values of the new books are passed unchanged as the first two
            // arguments of both addGroup and addLedger.
            string[] books = CoaTests.NewBooks(Db.Unique("Books"));
            // Takes the chart row with mapping number '4' as the parent of the new group; Scalar
            // reads the first column of the first row, so the call fails when no such row exists.
            string expenses = Db.Scalar("SELECT COA_ID_PK FROM AC_COA WHERE COA_MAPPING_NO = '4'").ToString();
            Coa coa = new Coa();
            // Db.Unique appends a time-based number and a counter, so the names and codes differ
            // between calls and between runs against the same database.
            string group = coa.addGroup(books[0], books[1], expenses, Db.Unique("Refunds"), "Refunds", "", Db.Unique("G"));
            // The ledger is made under the group just created, and callers pass the group first
            // and the ledger second.
            return new[] { group, coa.addLedger(books[0], books[1], group, Db.Unique("Refunds"), "Refunds", "", "Dr", "0", "10", Db.Unique("L")) };
        }

        private static string[] Column(DataTable table, string column)
        {
            // Values come back as strings in row order; a DBNull value becomes an empty string.
            return table.AsEnumerable().Select(r => r[column].ToString()).ToArray();
        }

        [Fact]
        public void what_is_left_of_a_receipt_and_other_money_is_refunded_to_contractors_sub_contractors_and_suppliers()
        {
            PaymentLineTests.World w = PaymentLineTests.NewWorld();
            string[] ledger = NewLedger();
            // Puts 100.00 in for the contractor; the returned line id is then used to find the
            // receipt.
            int line = PaymentLineTests.MoneyIn(w, "100.00", "1", w.Contractor.ToString());
            pay.Update_Receipt_Status(line + "#", "1");
            string receipt = pay.GetStatementsDetails(line.ToString(), "2").Tables[0].Rows[0]["RECEIPT_ID"].ToString();
            // Lists the contractor's open receipts with their balances; called again after each
            // refund to see the balance change.
            Func<DataTable> open = () => explicitPay.Get_Partially_Reciept(w.Contractor, "", "", "", "", w.Co, "1", "", "");
            Assert.Equal(new[] { receipt + "=100.00" }, open().AsEnumerable().Select(r => r["RECEIPT_ID"] + "=" + r["BALANCE"]));

            // A refund of 101 against a 100.00 balance returns 0.
            Assert.Equal(0, explicitPay.RefundAmount(receipt, w.Contractor.ToString(), "101", "101", "1", "2"));
            Assert.True(Db.Closes(() => explicitPay.RefundAmount(receipt, w.Contractor.ToString(), "30", "28", "1", "2")) > 0);
            // The balance falls by the refund's payment amount and not by what was actually paid:
            // 100.00 - 30 = 70.00, though only 28 was paid.
            Assert.Equal(new[] { "70.00" }, Column(open(), "BALANCE"));

            // Passing the group in the ledger's place makes the refund return 0.
            Assert.Equal(0, explicitPay.ContractorRefund(w.Contractor.ToString(), ledger[0], ledger[0], "15", "15", "2", "Commission", w.Co, "3"));
            // The actual paid amount is left empty here, yet the refund list shows 15.00 paid, the
            // same as the payment amount.
            Assert.True(Db.Closes(() => explicitPay.ContractorRefund(w.Contractor.ToString(), ledger[0], ledger[1], "15", "", "2", "Commission", w.Co, "3")) > 0);
            Assert.True(Db.Closes(() => explicitPay.SubContractorRefund(w.Su, "Ann", "CHAPS back", "12", w.Co, ledger[0], ledger[1], "1", "4")) > 0);
            int supplier = ContractorsTests.NewSupplier(Db.Unique("Desks"));
            Assert.True(Db.Closes(() => explicitPay.SupplierRefund(supplier.ToString(), "9", ledger[0], ledger[1], "1", "Overpaid", w.Co, "5", "1")) > 0);

            Func<string, string[]> refunds = category => explicitPay.GetRefundList(category, "", "", "", "", "", w.Co, "6").AsEnumerable()
                .Select(r => r["PAYEE_NAME"] + "=" + r["PAYMENT_AMOUNT"] + "=" + r["ACTUAL_PAID"]).ToArray();
            // Both contractor refunds are listed, the later 15.00 one first, each with its payment
            // amount and actual paid amount.
            Assert.Equal(new[] { w.ContractorName + "=15.00=15.00", w.ContractorName + "=30.00=28.00" }, refunds("2"));
            Assert.Single(refunds("1"));
            // With the category empty and the fifth and sixth filters set to 10 and 20, two rows
            // come back.
            Assert.Equal(2, explicitPay.GetRefundList("", "", "", "", "10", "20", w.Co, "6").Rows.Count);
        }

        [Fact]
        public void the_refund_page_offers_the_payment_types_of_the_kind_of_payee()
        {
            DropDownList kind = new DropDownList(), types = new DropDownList();
            HtmlTableRow row = new HtmlTableRow();
            kind.Items.Add(new ListItem("None", "0"));
            kind.Items.Add(new ListItem("Contractor", "2"));
            kind.SelectedValue = "2";
            // A contractor payee type fills the payment types with values 0 to 3, the third being
            // Reverse Commission.
            explicitPay.LoadDropDown(kind, types, row);
            Assert.Equal(new[] { "0", "1", "2", "3" }, types.Items.Cast<ListItem>().Select(i => i.Value));
            Assert.Equal("Reverse Commission", types.Items[2].Text);
            kind.SelectedValue = "0";
            // Choosing the first item hides the row and leaves the payment types empty.
            explicitPay.LoadDropDown(kind, types, row);
            Assert.False(row.Visible);
            Assert.Empty(types.Items);
        }

        [Fact]
        public void what_is_left_unpaid_of_partly_matched_invoices_is_written_off_to_a_ledger()
        {
            PaymentLineTests.World w = PaymentLineTests.NewWorld();
            string[] ledger = NewLedger();
            int invoice = InvoicingTests.NewInvoice(w.Contractor, w.Sub, Db.Unique("INV"), 100, "10/01/2024", w.Company);
            PaymentLineTests.Receive(w, invoice, "90.00");
            // The filters are the contractor, January 2024 and the financial year 01/04/2023 to
            // 31/03/2024, sorted by balance, largest first.
            Func<DataTable> partly = () => explicitPay.Get_Partly_Matched_Invoices(w.Contractor.ToString(), "", "01/01/2024", "31/01/2024", "", "", w.Co,
                "BALANCE DESC", "01/04/2023", "31/03/2024", "1");
            // The invoice of 100 is still listed with 30.00 unpaid after 90.00 is received.
            Assert.Equal(new[] { invoice + "=30.00" }, partly().AsEnumerable().Select(r => r["INVOICE_ID"] + "=" + r["BALANCE"]));
            // A year starting 01/04/2024, after the invoice date, gives no rows.
            Assert.Empty(explicitPay.Get_Partly_Matched_Invoices(w.Contractor.ToString(), "", "", "", "", "", w.Co, "", "01/04/2024", "", "1").Rows);

            // Writing off 29.99, short of the 30.00 balance, returns "0"; the full balance returns
            // "1" and removes the invoice from the list.
            Assert.Equal("0", explicitPay.ExplicitlyAdjustInvoice(invoice.ToString(), "29.99", ledger[0], ledger[1], "2", w.Co, ""));
            Assert.Equal("1", Db.Closes(() => explicitPay.ExplicitlyAdjustInvoice(invoice.ToString(), "30.00", ledger[0], ledger[1], "2", w.Co, "")));
            Assert.Empty(partly().Rows);
            // After the write-off, the receipt detail of the invoice carries status 2.
            Assert.Equal(2, pay.Select_Receipt_Detail("", "", "", w.Co, "2", "", "1", "", "").Tables[1].AsEnumerable()
                .Single(r => (int)r["INVOICE_ID"] == invoice)["RECEIPT_STATUS"]);
        }

        [Fact]
        public void deductions_not_paid_over_are_refunded_to_the_sub_contractor_and_leave_the_cis_batches()
        {
            PaymentLineTests.World w = PaymentLineTests.NewWorld();
            int item = PaymentLineTests.Authorised(w, Db.Unique("INV"), 100, 90m);
            DataTable deductions = pay.Get_Table_For_Create_PaymentLine("TEMP_SUB_CONTRACTOR_PAYMENT_LINE_DEDUCTION");
            // The two deductions, 6 and 4, are dated in July 2032 and total 10; values are given
            // in the column order of the deduction table.
            deductions.Rows.Add(item, 1, 6m, w.Sub, new DateTime(2032, 7, 1), 1, 90m);
            deductions.Rows.Add(item, 1, 4m, w.Sub, new DateTime(2032, 7, 2), 1, 90m);
            Assert.Equal(1, PaymentLineTests.Build(w, PaymentLineTests.Row(PaymentLineTests.Lines(), w, 80m, 1, item, 80m, 0, 10m), deductions));

            // Lists the sub-contractor's deductions for July 2032.
            Func<DataTable> taken = () => explicitPay.Get_Deductions("7", "01/07/2032", "31/07/2032", "1", w.Sub);
            string[] ids = Column(taken(), "SUB_PAYMENT_LINE_DEDUCTION_ID");
            Assert.Equal(new[] { "6.00", "4.00" }, Column(taken(), "DEDUCTION_AMOUNT"));
            // The ids are joined with '§'. A sub-contractor id other than the one the deductions
            // belong to makes the payment return 0.
            Assert.Equal(0, explicitPay.Pay_Deduction("8", "1", ids[0] + "§" + ids[1], w.Sub + 1, "Ann", "Refund", w.Co, "2", "1"));
            // With the last argument "0" the payment also returns 0.
            Assert.Equal(0, explicitPay.Pay_Deduction("8", "1", ids[0] + "§" + ids[1], w.Sub, "Ann", "Refund", w.Co, "2", "0"));
            // Both refused calls left the deductions in the CIS list: 6 + 4 = 10.
            Assert.Equal(10m, new CIS_Deduction().Show_CISDeduction("9", "01/07/2032", "31/07/2032", w.Su, w.Company).Rows[0]["DEDUCTION_AMOUNT"]);
            // Paying them over removes them from the deduction list and from the CIS list, and
            // lists a refund of 10.00.
            Assert.True(explicitPay.Pay_Deduction("8", "1", ids[0] + "§" + ids[1], w.Sub, "Ann", "Refund", w.Co, "2", "1") > 0);
            Assert.Empty(taken().Rows);
            Assert.Empty(new CIS_Deduction().Show_CISDeduction("9", "01/07/2032", "31/07/2032", w.Su, w.Company).Rows);
            Assert.Equal(new[] { "10.00" }, Column(explicitPay.GetRefundList("1", "2", "", "", "", "", w.Co, "6"), "PAYMENT_AMOUNT"));
        }
    }
}
