/*
 * Drives the Payment class against a database through the life of pay to a sub-contractor, a
 * supplier or a contractor. NewWorld builds the fixture of company, paying account, contractor,
 * sub-contractor and account. Authorised turns an invoice into pay waiting on the payment line
 * page. Row and Build fill a table shaped like TEMP_PAYMENT_LINE_DATA and pass it to
 * Create_Payment_Line under the world's session key, and LineInFile also writes the resulting line
 * into a BBM BACS file. The tests cover CIS deductions, splits and bank charges, advances, receipt
 * allocation, bank returns and recalls, supplier and reverse-commission payments, lookups and page
 * session state.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using Xunit;

namespace BUSINESSLAYER.Tests
{
    public class PaymentLineTests
    {
        private readonly Payment pay = new Payment();

        /// <summary>A company paying from its own account (BBM), a contractor, a sub-contractor with one account, a page session.</summary>
        internal class World
        {
            /// <summary>
            /// The ids are filled by NewWorld. Co and Su repeat the company and sub-contractor ids
            /// as strings for the many string-typed Payment arguments.
            /// </summary>
            public int Company, Payer, Contractor, Sub, Account;
            public string Co, Su;
            /// <summary>
            /// Each World draws these values from Db.Unique when it is created, so the rows a test
            /// adds can be found by them.
            /// </summary>
            public string AccountNo = Db.Unique("4"), PayerNo = Db.Unique("5"), ContractorName = Db.Unique("Agency"), Session = Db.Unique("s");
        }

        internal static World NewWorld()
        {
            World w = new World();
            w.Company = ContractorsTests.NewCompany(Db.Unique("Co"));
            // The paying account uses bank type 1, the one LineInFile writes with
            // CreatePaymentFiles("1", "1", ...).
            w.Payer = BankTests.NewOwnAccount(w.Company, "Payer", w.PayerNo, "1", "1", "5050");
            w.Contractor = ContractorsTests.NewContractor(w.ContractorName, w.ContractorName);
            w.Sub = SubContractorTests.NewSub(Db.Unique("Sam"));
            // This is the sub-contractor's only account, which Row puts on every line.
            w.Account = BankTests.NewAccount("4", w.Sub, "Barclays", w.AccountNo, "1", "20-00-00");
            w.Co = w.Company.ToString();
            w.Su = w.Sub.ToString();
            return w;
        }

        /// <summary>Pay on a new invoice (net * 0.9 payable) authorised at once on the advance page; its id as the payment line page lists it.</summary>
        internal static int Authorised(World w, string number, double net, decimal amount)
        {
            Payment pay = new Payment();
            int invoice = InvoicingTests.NewInvoice(w.Contractor, w.Sub, number, net, "10/01/2024", w.Company);
            // The invoice's first detail id is paired with the amount in the authorisation string
            // as detail,amount~.
            string detail = pay.GetInvoiceDetailId(invoice.ToString()).Rows[0][0].ToString();
            // Exactly one authorisation must be recorded.
            Assert.Equal(1, pay.Insert_AdvancePayment("2", invoice.ToString(), "1", amount, "1", detail + "," + amount + "~", "Phone", "Ann", "Early"));
            // Returns the REFERENCE_ID of the first waiting item of that invoice number; line rows
            // and deduction rows refer to it.
            return (int)pay.GetPaymentLine_SubContractor("1", w.Su, "", number, "0").Tables[0].Rows[0]["REFERENCE_ID"];
        }

        internal static DataTable Lines()
        {
            // An empty table with the columns Create_Payment_Line reads.
            return new Payment().Get_Table_For_Create_PaymentLine("TEMP_PAYMENT_LINE_DATA");
        }

        /// <summary>A row of the payment line page: amount of item refId (kind refType) into the sub-contractor's account.</summary>
        internal static DataTable Row(DataTable lines, World w, decimal total, int refType, int refId, decimal amount, decimal charges = 0,
            decimal deduction = 0, decimal advance = 0, int paymentType = 1)
        {
            // Values follow the table's column order. The net is derived as amount minus charges,
            // so 50 with charges 1 gives 49. The refType and the advance to recover come near the
            // end.
            lines.Rows.Add(w.Session, w.Sub, total, refId, "Barclays", w.AccountNo, "Acc " + w.AccountNo, "20-00-00", "SWIFT" + w.AccountNo, paymentType,
                amount, charges, amount - charges, 1, deduction, 0m, 0, refType, advance);
            return lines;
        }

        /// <summary>The payment lines of the session's rows made as the payment line page makes them; the count made.</summary>
        internal static int Build(World w, DataTable lines, DataTable deductions = null)
        {
            // A null deductions table is replaced by an empty one. The result is the number of
            // lines made, and 0 when the build is refused.
            return new Payment().Create_Payment_Line(lines, deductions ?? new DataTable(), w.Session, w.Co, "1");
        }

        private DataTable Waiting(World w)
        {
            // Items still waiting to be paid to the sub-contractor, each with AMOUNT_LEFT and
            // ADVANCE_TO_RECOVER.
            return pay.GetPaymentLine_SubContractor("1", w.Su, "", "", "0").Tables[0];
        }

        /// <summary>A bank statement line of money in on the company's own account, as the import page saves it.</summary>
        internal static int MoneyIn(World w, string amount, string matchType = "", string matchId = "")
        {
            Payment pay = new Payment();
            DataTable t = pay.Get_StatementDataTable_Structure("2");
            // Two extra columns let the saved line be matched to a party; Receive passes matchType
            // 1 with the contractor's id.
            t.Columns.Add("matchType");
            t.Columns.Add("matchId");
            // Money comes in on the payer's account number, so the line belongs to the world's
            // company, and each call uses a unique reference.
            t.Rows.Add("Own", "OWN", "GBP", w.PayerNo, "50-50", "GBP", "Current", "05/01/2024", "06/01/2024", Db.Unique("R"), "In", "0.00", amount,
                "0", "", "", "", "Booked", "BGC", 0, matchType, matchId);
            return pay.SaveStatementDetails(t, "1", "", w.Co, "1", "");
        }

        /// <summary>A receipt of the contractor made of a statement line and allocated to the invoice.</summary>
        internal static void Receive(World w, int invoice, string amount)
        {
            Payment pay = new Payment();
            int line = MoneyIn(w, amount, "1", w.Contractor.ToString());
            // The line is marked as a receipt (its id followed by '#') before its RECEIPT_ID is
            // read.
            pay.Update_Receipt_Status(line + "#", "1");
            string receipt = pay.GetStatementsDetails(line.ToString(), "2").Tables[0].Rows[0]["RECEIPT_ID"].ToString();
            // Allocating the receipt to the invoice must return "1".
            Assert.Equal("1", pay.Payment_Allocation_Insert(invoice.ToString(), receipt, "1", "1", "0", w.Co, "", "1", "0"));
        }

        private static string[] Column(DataTable table, string column)
        {
            // Flattens a column to strings so ids and amounts can be compared regardless of their
            // database type.
            return table.AsEnumerable().Select(r => r[column].ToString()).ToArray();
        }

        private static object First(DataSet set, string column)
        {
            return set.Tables[0].Rows[0][column];
        }

        [Fact]
        public void authorised_pay_is_built_into_a_payment_line_with_its_cis_deduction_and_then_shows_as_paid()
        {
            World w = NewWorld();
            // A deduction rate of 20 for the sub-contractor: of the 90 payable, 18 is deducted and
            // 72 is paid.
            new SubContractor().Insert_Sub_Contractor_Deductions(w.Sub, 1, 1, 0, "20", 0).Close();
            string number = Db.Unique("INV");
            // A net of 100 leaves 90 payable, and all of it is authorised.
            int item = Authorised(w, number, 100, 90m);
            DataRow waiting = pay.GetPaymentLine_SubContractor("1", w.Su, "1", "", "1").Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { 1, 90m, 0 }, new[] { waiting["REFERENCE_TYPE"], waiting["AMOUNT_LEFT"], waiting["HELD"] });
            DataRow cis = pay.GetDeduction_Detail("2", item.ToString()).Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(18m, cis["DEDUCTION_AMOUNT"]);
            // The split for 72 sends the whole amount to the one account.
            DataRow split = pay.GetSplit_Payment_Detail("1", w.Su, "72", 1, 0).Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { w.AccountNo, 72m }, new[] { split["TO_ACC_NUMBER"], split["AMOUNT_TO_PAY"] });

            DataTable deductions = pay.Get_Table_For_Create_PaymentLine("TEMP_SUB_CONTRACTOR_PAYMENT_LINE_DEDUCTION");
            // The deduction row for the item records 18 deducted of 90 gross, dated 9 March 2031;
            // the CIS report finds it by that date.
            deductions.Rows.Add(item, 1, 18m, w.Sub, new DateTime(2031, 3, 9), 1, 90m);
            Assert.Equal(1, Build(w, Row(Lines(), w, 72m, 1, item, 72m, 0, 18m), deductions));

            DataRow line = pay.Select_Payment_Detail("", "", "", "", w.Co, "6").Tables[0].Rows.Cast<DataRow>().Single();
            // The line records the net of 72 and the invoice number followed by '#'.
            Assert.Equal(new object[] { 72m, number + "#" }, new[] { line["NET_AMOUNT_TO_PAY"], line["INV_NO"] });
            Assert.Equal(new[] { line["PAYMENT_LINE_ID"].ToString() }, Column(pay.GetPaidDescriptionForPaymentLine("5", item.ToString(), "1"), "PAYMENT_LINE_ID"));
            Assert.Empty(Waiting(w).Rows);
            int other = Authorised(w, Db.Unique("INV"), 100, 40m);
            // Unauthorising the item already in a line leaves it off the waiting list. The unpaid
            // other item returns to the list awaiting authorisation.
            pay.Payment_UnAuthorize("3", item.ToString(), "1");
            pay.Payment_UnAuthorize("3", other.ToString(), "1");
            Assert.Empty(Waiting(w).Rows);
            Assert.Equal(new[] { other.ToString() }, Column(pay.GetInvoiceAuthorizeDetailId("Inv"), "ID").Intersect(new[] { item.ToString(), other.ToString() }));
            DataRow due = new CIS_Deduction().Show_CISDeduction("9", "09/03/2031", "09/03/2031", w.Su, w.Company).Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { 18m, 90m }, new[] { due["DEDUCTION_AMOUNT"], due["GROSS_AMOUNT"] });
        }

        [Fact]
        public void a_build_that_does_not_add_up_makes_no_line_and_leaves_the_session_clear()
        {
            World w = NewWorld();
            int item = Authorised(w, Db.Unique("INV"), 100, 90m);
            // A total of 60 with an amount of 50 and charges of 1 does not add up, and 91 is more
            // than the 90 waiting. Both builds give 0 and leave 90 waiting.
            Assert.Equal(0, Build(w, Row(Lines(), w, 60m, 1, item, 50m, 1m)));
            Assert.Equal(0, Build(w, Row(Lines(), w, 91m, 1, item, 91m)));
            Assert.Equal(90m, Waiting(w).Rows[0]["AMOUNT_LEFT"]);
            // An empty table makes no line.
            Assert.Equal(0, Build(w, Lines().Clone()));
            // After the refused builds the session still accepts a valid row: 50 with charges 1 is
            // built, and 90 - 50 = 40 is left.
            Assert.Equal(1, Build(w, Row(Lines(), w, 50m, 1, item, 50m, 1m)));
            Assert.Equal(40m, Waiting(w).Rows[0]["AMOUNT_LEFT"]);
        }

        [Fact]
        public void the_split_for_the_next_payment_is_used_once_before_the_standing_split_and_charges_follow_the_payment_type()
        {
            World w = NewWorld();
            int second = BankTests.NewAccount("4", w.Sub, "Lloyds", Db.Unique("6"), "1", "30-00-00");
            SubContractor sub = new SubContractor();
            Label label = new Label();
            // The 60/40 split is the standing one, and the 100 split is kept for the next payment.
            // The lookup below gives a single 100.01 row with RECORD_TYPE 1, and after the build
            // the 60/40 rows come back.
            sub.save_Payment_Details(w.Sub, 1, label, w.Account + "~60," + second + "~40", 0, 0, 2, 0, "INVOICE");
            sub.save_Payment_Details(w.Sub, 1, label, w.Account + "~100", 1, 0, 1, 0, "INVOICE");
            // A CHAPS charge of 2.5 is set up, which GetBankChargeForPaymentType returns for type
            // 2 as 2.50; an unknown type gives 0.00.
            new Setup().Insert_Bank_Charges(1, 0, "CHAPS", "Same day", 25, 30, 2.5);
            Assert.Equal("2.50", pay.GetBankChargeForPaymentType("2"));
            Assert.Equal("0.00", pay.GetBankChargeForPaymentType(Db.Unique("None")));

            DataRow once = pay.GetSplit_Payment_Detail("1", w.Su, "100.01", 2, 0).Rows.Cast<DataRow>().Single();
            // The net is the amount less the charge: 100.01 - 2.5 = 97.51.
            Assert.Equal(new object[] { 1, 100.01m, 2.5m, 97.51m }, new[] { once["RECORD_TYPE"], once["AMOUNT_TO_PAY"], once["BANK_CHARGES"], once["NET_AMOUNT_TO_PAY"] });
            int item = Authorised(w, Db.Unique("INV"), 200, 100.01m);
            DataTable lines = Row(Lines(), w, 100.01m, 1, item, 100.01m, 2.5m, 0, 0, 2);
            // Copying RECORD_TYPE onto the row marks the line as paid by the one-off split, so
            // building it uses that split up.
            lines.Rows[lines.Rows.Count - 1]["RECORD_TYPE"] = once["RECORD_TYPE"];
            Assert.Equal(1, Build(w, lines));

            DataTable standing = pay.GetSplit_Payment_Detail("1", w.Su, "100.01", 1, 0);
            // The standing split puts 60% of 100.01, rounded to 60.01, on the first account and
            // the remaining 40.00 on the second.
            Assert.Equal(new[] { "60.01", "40.00" }, Column(standing, "AMOUNT_TO_PAY"));
            Assert.Equal(new[] { "0", "0" }, Column(standing, "RECORD_TYPE"));
            // With a last argument of 1, the split comes back as a single cheque row: type 4, no
            // account number and the whole amount.
            DataRow cheque = pay.GetSplit_Payment_Detail("1", w.Su, "100.01", 1, 1).Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { 4, DBNull.Value, 100.01m }, new[] { cheque["PAYMENT_TYPES_ID"], cheque["TO_ACC_NUMBER"], cheque["AMOUNT_TO_PAY"] });
        }

        [Fact]
        public void an_advance_paid_is_recovered_from_later_pay_and_owed_again_when_that_line_is_deleted()
        {
            World w = NewWorld();
            // An advance of 100 to the sub-contractor, authorised through kind 7, waits as
            // reference type 2 and is paid by its own line.
            int advance = pay.Insert_AdvancePaymentSubContractor("3", w.Su, "K1", "Phone", "Ann", "Van", "100", "1", w.Co);
            Assert.Equal(1, pay.Insert_AuthorizeDetails("7", advance + ",1~", w.Co, ""));
            Assert.Equal(new[] { "2" }, Column(Waiting(w), "REFERENCE_TYPE"));
            Assert.Equal(1, Build(w, Row(Lines(), w, 100m, 2, advance, 100m)));

            int item = Authorised(w, Db.Unique("INV"), 200, 150m);
            Func<object[]> left = () => new[] { Waiting(w).Rows[0]["AMOUNT_LEFT"], Waiting(w).Rows[0]["ADVANCE_TO_RECOVER"] };
            Assert.Equal(new object[] { 150m, 100m }, left());
            // Recovering 101 is more than the 100 advance, so no line is made.
            Assert.Equal(0, Build(w, Row(Lines(), w, 10m, 1, item, 10m, 0, 0, 101m)));
            // A 60 line that recovers 30 leaves 150 - 60 - 30 = 60 to pay and 100 - 30 = 70 of
            // advance to recover.
            Assert.Equal(1, Build(w, Row(Lines(), w, 60m, 1, item, 60m, 0, 0, 30m)));
            Assert.Equal(new object[] { 60m, 70m }, left());

            DataRow line = pay.Select_Payment_Detail("", "", "", "60", w.Co, "6").Tables[0].Rows.Cast<DataRow>().Single();
            // Deleting the line returns 1 the first time and 0 the second, and both amounts return
            // to 150 and 100.
            Assert.Equal("1", pay.DeletePaymentFile(line["PAYMENT_LINE_ID"].ToString(), "3"));
            Assert.Equal("0", pay.DeletePaymentFile(line["PAYMENT_LINE_ID"].ToString(), "3"));
            Assert.Equal(new object[] { 150m, 100m }, left());
        }

        [Fact]
        public void what_the_contractor_paid_is_allocated_to_the_sub_contractors_pay_in_proportion_and_can_be_taken_back()
        {
            World w = NewWorld();
            string number = Db.Unique("INV");
            int invoice = InvoicingTests.NewInvoice(w.Contractor, w.Sub, number, 100, "10/01/2024", w.Company);
            // A receipt of 60 against an invoice with a net of 100, of which 90 is left to
            // authorise.
            Receive(w, invoice, "60.00");
            DataRow listed = pay.allocateInvoice("1", 1, 0, w.ContractorName, number, w.Co, 0, 0).Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { 60m, 90m }, new[] { listed["MATCHED_AMOUNT"], listed["LEFT_TO_AUTHORIZE"] });
            Assert.Empty(pay.allocateInvoice("2", 1, 0, w.ContractorName, number, w.Co, 0, 0).Tables[0].Rows);
            string detail = pay.allocateInvoice("", 2, invoice, "", "", "", 0, 0).Tables[0].Rows[0]["INVOICE_DETAIL_ID"].ToString();

            // The proposed pay is in proportion to what was received: 90 × 60 / 120 = 45.
            DataSet proposed = pay.save_Invoice(invoice.ToString(), "3", "", "120", 1, "60", 7, "", "", w.Co, "");
            Assert.Equal(new object[] { 45m, 1 }, new[] { proposed.Tables[0].Rows[0]["AMOUNT"], proposed.Tables[0].Rows[0]["STATUS"] });
            // An amount of 95 is refused with 0, and 50 is accepted.
            Assert.Equal(0, pay.save_Sub_Invoice(invoice.ToString(), "", "3", "", "95", w.Su, "", 1, 1, detail, 7, "0"));
            Assert.Equal(1, pay.save_Sub_Invoice(invoice.ToString(), "", "3", "", "50", w.Su, "", 1, 1, detail, 7, "0"));
            // An allocation of 45 is refused, and 50, the amount set for the sub-contractor, is
            // accepted.
            Assert.Equal(0, pay.save_Allocation(invoice.ToString(), "3", "", "7", 45, 0, "", "1", w.Co, ""));
            Assert.Equal(1, pay.save_Allocation(invoice.ToString(), "3", "", "7", 50, 0, "", "1", w.Co, ""));
            DataRow item = pay.GetPaymentLine_SubContractor("1", w.Su, "", number, "0").Tables[0].Rows.Cast<DataRow>().Single();
            // The item waits with 50 left and is not marked as an advance.
            Assert.Equal(new object[] { 50m, 0 }, new[] { item["AMOUNT_LEFT"], item["IS_ADVANCE"] });

            DataSet received = pay.load_Canel_Invoice(invoice.ToString());
            Assert.Equal(new object[] { 60m, 50m }, new[] { received.Tables[0].Rows[0]["MATCHED_AMOUNT"], received.Tables[0].Rows[0]["AUTHORIZED"] });
            string allocation = received.Tables[1].Rows[0]["RECEIPT_ALLOCATION_DETAIL_ID"].ToString();
            // Taking back 61 is more than the 60 received and is refused. Taking back 10 leaves
            // the allocation at 50.
            Assert.Equal(0, pay.cancel_Invoice(allocation, invoice.ToString(), "61", 2));
            Assert.Equal(1, pay.cancel_Invoice(allocation, invoice.ToString(), "10", 2));
            Assert.Equal(50m, pay.load_Canel_Invoice(invoice.ToString()).Tables[1].Rows[0]["AMOUNT"]);
        }

        [Fact]
        public void a_supplier_payment_is_made_on_an_invoice_and_paid_by_payment_lines_under_a_header()
        {
            World w = NewWorld();
            int supplier = ContractorsTests.NewSupplier(Db.Unique("Desks"));
            // A supplier invoice with a gross of 120, tax of 20 at rate 20 and a net of 100. Its
            // item fields are ~-terminated lists holding one entry each.
            int invoice = new Supplier().save_Supplier_Invoice_Detail(0, supplier, w.Company, "D-1", "15/01/2024", 20, "", 120, 20, 100, "", 1,
                "Desk~", "100~", "0~", "20~", "20~", "");
            DataGrid grid = new DataGrid();
            Label warning = new Label();
            pay.SelectSupplierInvoice_Detail(grid, supplier, "", "", "", "", "", warning, 0, 1, "INVOICE_NUMBER DESC", w.Company);
            Assert.Equal(new object[] { 1, false }, new object[] { grid.Items.Count, warning.Visible });
            // After both balance updates the paid amount reads 100, and the invoice no longer
            // shows in the grid, which raises its warning instead.
            pay.updateSupplier_Balance(invoice, 20, 130, supplier, "1");
            pay.updateSupplier_Balance(invoice, 20, 100, supplier, "1");
            Assert.Equal(100d, pay.select_PaidAmountSupplier(invoice));
            pay.SelectSupplierInvoice_Detail(grid, supplier, "", "", "", "", "", warning, 0, 1, "", w.Company);
            Assert.Equal(new object[] { true, "No Record Found" }, new object[] { warning.Visible, warning.Text });

            string payment = pay.selectSupplier_Payment(supplier, w.Company).Tables[0].Rows.Cast<DataRow>().Single()["SUPPLIER_PAYMENT_ID"].ToString();
            Assert.Equal(1, First(pay.select_CountFrom_SupplierPayment(w.Company, supplier), "PAYMENTS"));
            int header = pay.insert_PaymentLineHeader(100, supplier, "0");
            // A line of 101 is more than the 100 header and is refused with 0. A line of 100 with
            // 1.5 charges, net 98.5, is accepted.
            Assert.Equal(0, pay.InsertSupplierPayment_Line(header, "HSBC", "Desks Ltd", "9911", "40-00-00", "", 1, 101, 0, 101, 1, "", w.Co, supplier, "0"));
            Assert.True(pay.InsertSupplierPayment_Line(header, "HSBC", "Desks Ltd", "9911", "40-00-00", "", 1, 100, 1.5, 98.5, 1, "", w.Co, supplier, "0") > 0);
            // Closing the header against 90 gives "0". Against the full 100 it gives "1", the
            // payment's status becomes 2, and it drops off the unpaid list.
            Assert.Equal("0", pay.Insert_PaymentLineHeader(header, "90", payment, 1));
            Assert.Equal("1", Db.Closes(() => pay.Insert_PaymentLineHeader(header, "100", payment, 1)));
            Assert.Equal(2, pay.getPayment_Status(int.Parse(payment), 1));
            Assert.Empty(pay.selectSupplier_Payment(supplier, w.Company).Tables[0].Rows);
            Assert.Equal(new[] { w.AccountNo }, Column(pay.selectBank(w.Account + ",0"), "ACC_NUMBER"));
        }

        [Fact]
        public void reverse_commission_is_worked_out_for_a_week_recorded_once_paid_in_part_and_paid_out_to_the_contractor()
        {
            World w = NewWorld();
            int contractor = w.Contractor;
            // With this contractor rule, an invoice of 1000 dated in the week 08/01 to 14/01/2024
            // carries a reverse commission of 10.
            new Contractor().SaveContractorRuleData(contractor, "1", "0", "0", "0", "0", "INV", "1", "0", "0", "0", "", "1", "10", "", "", "", "", "", "", "0", 0, false);
            int invoice = InvoicingTests.NewInvoice(contractor, w.Sub, Db.Unique("INV"), 1000, "10/01/2024", w.Company);
            DropDownList weeks = new DropDownList();
            pay.Populate_Week(weeks);
            // The week list opens with a placeholder, followed by 12 weeks, the first with value
            // 1.
            Assert.Equal(new object[] { "----Select Week----", "1", 13 }, new object[] { weeks.Items[0].Text, weeks.Items[1].Value, weeks.Items.Count });

            DataRow due = pay.selectRevereseCommission("08/01/2024", "14/01/2024").Tables[0].AsEnumerable().Single(r => (int)r["CONTRACTOR_ID"] == contractor);
            Assert.Equal(new object[] { 10m, 0 }, new[] { due["COMM_AMOUNT"], due["RECORDED"] });
            pay.insertRevereseCommission(contractor, "08/01/2024", "14/01/2024", 10, 10);
            // The commission for the week is recorded, so it can be looked up by contractor below.
            pay.insert_Commission("08/01/2024", "14/01/2024");
            int id = (int)pay.selectCommissionDetails(contractor).Rows.Cast<DataRow>().Single()["REVERSE_PAID_ID"];
            pay.insert_ContractorPayment(id, contractor, 4);
            pay.insert_ContractorPayment(id, contractor, 7);
            // After payments of 4 and 7 the paid amount reads 4, and the balance update leaves 10
            // - 4 = 6.
            Assert.Equal(4d, pay.select_PaidAmountReverseCommission(id));
            pay.update_BalanceAmountReverseCommission(id, contractor, 4, 10);
            Assert.Equal(6m, pay.selectCommissionDetails(contractor).Rows[0]["BALANCE_AMOUNT"]);
            Assert.Equal(1, First(pay.select_CountFrom_ContractorPayment(contractor), "PAYMENTS"));

            string payment = pay.select_ContractorPayment(contractor).Tables[0].Rows[0]["CONTRACTOR_PAYMENT_ID"].ToString();
            // The last argument "1" makes this a contractor header, where the supplier test passed
            // "0".
            int header = pay.insert_PaymentLineHeader(4, contractor, "1");
            Assert.True(pay.InsertSupplierPayment_Line(header, "HSBC", "Agency", "7788", "", "", 2, 4, 0, 4, 1, "", w.Co, contractor, "1") > 0);
            Assert.Equal("0", pay.Insert_PaymentLineHeader(header, "4", payment, 1));
            // The fourth argument 2 closes the contractor payment; with 1, the call returned "0".
            Assert.Equal("1", pay.Insert_PaymentLineHeader(header, "4", payment, 2));
            Assert.Equal(2, pay.getPayment_Status(int.Parse(payment), 2));
            Assert.Empty(pay.select_ContractorPayment(contractor).Tables[0].Rows);

            Assert.Equal("York", pay.select_Address(contractor, w.Company, invoice).Tables[0].Rows[0]["CITY"]);
            Assert.Equal(contractor, pay.getContractorID_UserInfo(UsersTests.NewUser(w.ContractorName, "pw")));
            Assert.Equal(0, pay.getContractorID_UserInfo(UsersTests.NewUser(Db.Unique("nobody"), "pw")));
        }

        /// <summary>A payment line of an item authorised for the sub-contractor, written to a BBM BACS file; { line, file }.</summary>
        private static string[] LineInFile(World w, decimal amount)
        {
            // A full line of the amount is built for a newly authorised item and then written into
            // a BBM BACS file from the world's payer.
            Assert.Equal(1, Build(w, Row(Lines(), w, amount, 1, Authorised(w, Db.Unique("INV"), 200, amount), amount)));
            // The line is found by its net amount, so each test gives LineInFile an amount of its
            // own.
            string line = new Payment().Select_Payment_Detail("", "", "", amount.ToString(), w.Co, "6").Tables[0].Rows[0]["PAYMENT_LINE_ID"].ToString();
            return new[] { line, new PaymentFiles().CreatePaymentFiles("1", "1", w.Payer.ToString()).Split('#')[0] };
        }

        [Fact]
        public void a_payment_the_bank_returns_is_matched_with_the_money_back_and_what_it_paid_waits_to_be_paid_again()
        {
            World w = NewWorld();
            string[] line = LineInFile(w, 80m);
            string today = DateTime.Today.ToString("dd/MM/yyyy");
            Assert.Equal(new[] { line[0] }, Column(pay.select_PaymentLine_FileID(int.Parse(line[1])).Tables[0], "PAYMENT_LINE_ID"));
            Assert.Contains(line[0], Column(pay.select_PaymentLine_Recalled(today, today).Tables[0], "PAYMENT_LINE_ID"));
            // Two money-in lines: 79 does not match the 80 returned, and 80 does.
            int wrong = MoneyIn(w, "79.00"), back = MoneyIn(w, "80.00");
            pay.update_ReturnPaymentFlag(back);
            pay.update_Status_DTATable(6, wrong, 5);
            Assert.Equal(new[] { wrong.ToString(), back.ToString() }, Column(pay.select_ReturnPayments(2, wrong + "," + back, "0").Tables[0], "AMT_ID_PK"));

            // Matching the return to the 79 line gives SUCCESS 0, and matching it to the 80 line
            // gives 1. The line then records its status, fault, reason and the money-back id, and
            // its 80 waits to be paid again.
            Assert.Equal(0, First(pay.Update_PaymentLineStatus(3, int.Parse(line[0]), 1, 1, 0, 1, "Account closed", wrong, "", w.Company, 0), "SUCCESS"));
            Assert.Equal(1, First(pay.Update_PaymentLineStatus(3, int.Parse(line[0]), 1, 1, 0, 1, "Account closed", back, "", w.Company, 0), "SUCCESS"));
            DataRow returned = pay.select_PaymentLine_LineID(int.Parse(line[0])).Tables[0].Rows[0];
            Assert.Equal(new object[] { 1, 1, "Account closed", back }, new[] { returned["STATUS"], returned["FAULT"], returned["REASON"], returned["RETURN_AMT_ID_PK"] });
            Assert.Equal(80m, Waiting(w).Rows[0]["AMOUNT_LEFT"]);
            // Only the matched money-in line counts a returned line, and it leaves the list of
            // unmatched returns.
            Assert.Equal(new object[] { 0, 1 }, new[] { wrong, back }.Select(id => First(pay.select_ReturnPayments(2, id.ToString(), "1"), "RETURNED_LINES")));
            Assert.DoesNotContain(back.ToString(), Column(pay.select_ReturnPayments(2, "", "0").Tables[0], "AMT_ID_PK"));
        }

        [Fact]
        public void a_recalled_payment_waits_for_its_money_and_the_people_to_tell_are_found_by_kind()
        {
            World w = NewWorld();
            string[] line = LineInFile(w, 55m);
            string today = DateTime.Today.ToString("dd/MM/yyyy");
            // A recall names the line by id in the ninth argument and takes it off the waiting
            // list until its money is back.
            Assert.Equal(1, First(pay.Update_PaymentLineStatus(3, 0, 1, 2, 0, 0, "Paid twice", 0, line[0], w.Company, 0), "SUCCESS"));
            Assert.Empty(Waiting(w).Rows);
            Assert.Contains(line[0], Column(pay.select_Recalled_PaymentLine(today, today).Tables[0], "PAYMENT_LINE_ID"));
            // Once the 55 comes in, the line's status becomes 3 and the 55 waits to be paid again.
            pay.update_PaymentLine_Recalled(int.Parse(line[0]), MoneyIn(w, "55.00"), w.Co, "");
            Assert.Equal(3, First(pay.select_PaymentLine_LineID(int.Parse(line[0])), "STATUS"));
            Assert.Equal(55m, Waiting(w).Rows[0]["AMOUNT_LEFT"]);

            // Lookup kind 2 lists sub-contractors and kind 3 lists contractors, both by name or by
            // id.
            string name = pay.select_List(2, "").Tables[0].AsEnumerable().Single(r => (int)r["ID"] == w.Sub)["NAME"].ToString();
            Assert.Equal(new[] { w.Su }, Column(pay.select_List(2, name).Tables[0], "ID"));
            Assert.Equal(new[] { name }, Column(pay.select_RecipentList_ID(2, w.Sub), "NAME"));
            Assert.Equal(new[] { w.ContractorName }, Column(pay.select_RecipentList_ID(3, w.Contractor), "NAME"));
        }

        [Fact]
        public void payment_lines_are_found_by_their_files_status_and_a_file_is_accepted_by_the_banks_instruction_number()
        {
            World w = NewWorld();
            string[] line = LineInFile(w, 33m);
            string bbn = Db.Unique("BBN");
            // The bank's instruction number is recorded on the file.
            Assert.Equal(1, new PaymentFiles().UpdatePaymentDetailsFor3DP(line[1], bbn, "2", "3", w.Co, ""));
            // Keeps only this test's line from the listing, filtered by the amount 33 and either
            // the accepted or the unmatched flag.
            Func<string, string, string> found = (accepted, unmatched) => string.Join(",", Column(pay.getPaymentFiles("", "", "33", "", accepted, "", unmatched, "", "1"), "PAYMENT_LINE_ID")
                .Where(id => id == line[0]));
            Assert.Equal(line[0], found("", "1"));
            Assert.Equal("", found("1", ""));
            // Updating by instruction number returns "1" and sets the value date; an unknown
            // number returns "0".
            Assert.Equal("1", pay.UpdatePaymentFileDetails(bbn, "20/12/2030", "3", "2"));
            Assert.Equal("0", pay.UpdatePaymentFileDetails(Db.Unique("none"), "", "3", "2"));
            Assert.Equal(line[0], found("1", ""));
            Assert.Equal("20/12/2030", First(pay.select_PaymentLine_LineID(int.Parse(line[0])), "VALUE_DATE"));
            // A line in an accepted file is not deleted, so the call returns "0".
            Assert.Equal("0", pay.DeletePaymentFile(line[0], "3"));
        }

        [Fact]
        public void a_dummy_sub_contractor_is_replaced_by_the_real_one_on_what_was_entered_for_it()
        {
            World w = NewWorld();
            string name = Db.Unique("Dummy");
            int dummy = SubContractorTests.NewSub(name), other = SubContractorTests.NewSub(Db.Unique("Other"));
            int invoice = InvoicingTests.NewInvoice(w.Contractor, dummy, Db.Unique("INV"), 100, "10/01/2024", w.Company);
            // The same invoice gets a detail line for another sub-contractor.
            new Invoicing().saveInvoiceDetails(invoice, other, "O", 10f, 1, 0, 9, 0);
            Assert.Equal(new[] { dummy.ToString() }, Column(pay.Dummy_Suby(name, "", "", "", "1", "", "").Tables[0], "SUB_CONTRACTOR_ID"));

            // With the last argument "0" the swap returns 0. Swapping to other, which already has
            // a detail line on the invoice, also returns 0. Only the third call succeeds.
            Assert.Equal(0, First(pay.Dummy_Suby("", "", dummy.ToString(), w.Su, "2", "1", "0"), "SUCCESS"));
            Assert.Equal(0, First(pay.Dummy_Suby("", "", dummy.ToString(), other.ToString(), "2", "1", "1"), "SUCCESS"));
            Assert.Equal(1, First(pay.Dummy_Suby("", "", dummy.ToString(), w.Su, "2", "1", "1"), "SUCCESS"));
            Assert.Contains(w.Su, Column(pay.GetInvoiceDetail_SubContractorWise("1", invoice.ToString()).Tables[0], "SUB_CONTRACTOR_ID"));
            // After the swap the dummy no longer has anything to replace.
            Assert.Empty(pay.Dummy_Suby(name, "", "", "", "1", "", "").Tables[0].Rows);
        }

        [Fact]
        public void the_lookups_count_list_letters_name_contractors_check_the_users_payment_rights_and_keep_the_pages_state()
        {
            World w = NewWorld();
            Assert.Equal(1, pay.Count(w.AccountNo, "MST_BANK", "ACC_NUMBER"));
            // A value containing a quote counts 0 rather than failing.
            Assert.Equal(0, pay.Count("O'Neil", "MST_BANK", "ACC_NUMBER"));
            Assert.Equal("ABCDEFGHIJKLMNOPQRSTUVWXYZ", string.Concat(Column(pay.Select_Alphabets(), "ALPHABET")));
            Assert.Equal(new[] { w.ContractorName, "" }, new[] { pay.GetContractorName(w.Contractor.ToString()), pay.GetContractorName("0") });

            string login = Db.Unique("pay");
            // The profile's password and signature are stored encrypted.
            string[] profile = { login, DataValidation.EncryptedText("pw"), "Ms", "Ann", login, "Clerk", "01/02/2024", login + "@mailhost.example", "", "", "", "",
                "", "York", "", "", "", "1", DataValidation.EncryptedText("sign") };
            int user = new Setup().save_Profile(1, "", profile);
            new Setup().get_Update_Rights(user.ToString(), "", "", "Payments", "1", 1, w.Company + ",0", "5000");
            Assert.Equal(new[] { w.Co }, Column(pay.PaymentCompany(user.ToString()).Tables[0], "COMPANY_ID"));
            // check_Login matches the signature, not the password.
            Assert.Equal("1", pay.check_Login(login, DataValidation.EncryptedText("sign"), user));
            Assert.Equal("0", pay.check_Login(login, DataValidation.EncryptedText("pw"), user));

            DateTime start = new DateTime(2024, 4, 1), end = new DateTime(2025, 3, 31);
            // Dates inside an open year give 1, including the last day 31/03/2025. A date outside
            // the year, or any date in a closed year, gives -1.
            Assert.Equal(new[] { 1, 1, -1, -1 }, new[] { pay.CheckFinancialYear("05/04/2024", start, end, "OPEN"), pay.CheckFinancialYear("31/03/2025", start, end, "OPEN"),
                pay.CheckFinancialYear("05/04/2026", start, end, "OPEN"),
                pay.CheckFinancialYear("05/04/2024", start, end, "CLOSED") });

            // Session objects start with their defaults and keep changes while signed in. Signing
            // in again resets Company_Id to "0".
            WebHost.SignedIn();
            Payment_Info_Session state = (Payment_Info_Session)User_Sessions.GetSession("Payment_Info_Session");
            Assert.Equal("0", state.Company_Id);
            state.Company_Id = "12";
            ExplicitPayment_Info_Session refund = (ExplicitPayment_Info_Session)User_Sessions.GetSession("ExplicitPayment_Info_Session");
            Assert.Equal("", refund.SUBCONTRACTOR_ID);
            refund.SUBCONTRACTOR_ID = "7";
            Assert.Equal(new[] { "12", "7" }, new[] { ((Payment_Info_Session)User_Sessions.GetSession("Payment_Info_Session")).Company_Id,
                ((ExplicitPayment_Info_Session)User_Sessions.GetSession("ExplicitPayment_Info_Session")).SUBCONTRACTOR_ID });
            WebHost.SignedIn();
            Assert.Equal("0", ((Payment_Info_Session)User_Sessions.GetSession("Payment_Info_Session")).Company_Id);
        }
    }
}
