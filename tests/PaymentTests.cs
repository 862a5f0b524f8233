/*
 * Drives the Payment business class against a live database, covering bank statement import,
 * matching of statement lines to ledgers, contractors and payment lines, receipts allocated to
 * invoices, and advances with their authorisation. Helpers build a company with an own bank
 * account, statement rows in the import page's layout, saved statement lines, chart ledgers and
 * invoices. Lines saved through Save are read back through Line, and invoices through Invoice, so
 * the tests check what the matching and receipt pages would show. Tests make their own companies,
 * accounts and invoices instead of reusing rows, and assert both return codes and the stored
 * values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace BUSINESSLAYER.Tests
{
    public class PaymentTests
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so each test gets its own
        /// Payment object; no state carries between tests through this field.
        /// </summary>
        private readonly Payment pay = new Payment();

        /// <summary>A company with an own account that statements are read for: { company, account id, account number }.</summary>
        private static string[] NewBank()
        {
            // The company comes first because the own account is registered under its id, and
            // statement lines are later accepted only for accounts of that company.
            int company = ContractorsTests.NewCompany(Db.Unique("Co"));
            string account = Db.Unique("7");
            // The array is indexed throughout the tests: [0] is the company id passed as the
            // company argument, [1] is the bank account id used by the grid and charge calls, and
            // [2] is the account number written into statement rows.
            return new[] { company.ToString(), BankTests.NewOwnAccount(company, "Lloyds", account, "1").ToString(), account };
        }

        /// <summary>
        /// Statement rows as the import page builds them: the layout of Get_StatementDataTable_Structure("2")
        /// with the match columns; each row { reference, money in, money out, description[, match type, match id] }.
        /// </summary>
        private DataTable Rows(string account, params string[][] rows)
        {
            // Starts from the structure the Payment class returns for layout "2", so rows line up
            // with the columns SaveStatementDetails reads; the two match columns are added on top
            // of it.
            DataTable table = pay.Get_StatementDataTable_Structure("2");
            table.Columns.Add("matchType");
            table.Columns.Add("matchId");
            // The values follow the structure's column order rather than the helper's row order:
            // reference, then description, then r[2], then r[1]. The fixed values (own account
            // fields, dates, balance, status, type code) are the same on every row, so tests vary
            // only these four and the optional match columns.
            foreach (string[] r in rows)
                table.Rows.Add("Own", "OWN", "GBP", account, "30-00-00", "GBP", "Current", "05/01/2024", "06/01/2024", r[0], r[3], r[2], r[1],
                    "500.00", "", "", "", "Booked", "BGC", 0, r.Length > 4 ? r[4] : "", r.Length > 5 ? r[5] : "");
            return table;
        }

        /// <summary>Statement lines saved as the import page saves them, from a new file; the last line's id.</summary>
        private int Save(string[] bank, params string[][] rows)
        {
            // A new file row is registered first because SaveStatementDetails takes that file id.
            // Each call makes its own file, so lines from different Save calls never share a file.
            int file = pay.SaveFile(Db.Unique("stmt") + ".csv", "05/01/2024", "1", "STATEMENT", "1");
            // The returned value is used as the id of the last line saved; with one row per call
            // it is that line's id, which Line, CancelMatch and the mapping calls take.
            return pay.SaveStatementDetails(Rows(bank[2], rows), "1", file.ToString(), bank[0], "1", "");
        }

        private static string[] Column(DataTable table, string column)
        {
            // Turns every value of the column to its string form so assertions can compare row
            // order and content with plain string arrays; DBNull becomes an empty string.
            return table.AsEnumerable().Select(r => r[column].ToString()).ToArray();
        }

        /// <summary>A ledger of the chart, made through Coa's jobs.</summary>
        private static string NewLedger(string name)
        {
            // Each ledger gets its own set of books, and the group is placed under the chart row
            // found by its mapping number, so the ledger hangs off a group that addGroup has just
            // created.
            string[] books = CoaTests.NewBooks(Db.Unique("Books"));
            string expenses = Db.Scalar("SELECT COA_ID_PK FROM AC_COA WHERE COA_MAPPING_NO = '4'").ToString();
            Coa coa = new Coa();
            string group = coa.addGroup(books[0], books[1], expenses, Db.Unique("Bank costs"), "Bank costs", "", Db.Unique("G"));
            // addLedger returns the ledger id as a string, which the mapping and transfer calls
            // take as the match target.
            return coa.addLedger(books[0], books[1], group, Db.Unique(name), name, "", "Dr", "0", "10", Db.Unique("L"));
        }

        /// <summary>An invoice of the contractor raised by the company: gross net * 1.2, payable to the sub-contractor net * 0.9.</summary>
        private static int NewInvoice(int contractor, string company, string number, double net, string date = "10/01/2024")
        {
            // A new sub-contractor is made for every invoice, and the company id is parsed back to
            // int, which throws if the string is not a number. With net 50 the gross is 60, and
            // with net 100 it is 120; the allocation tests depend on these figures.
            return InvoicingTests.NewInvoice(contractor, SubContractorTests.NewSub(Db.Unique("Sam")), number, net, date, int.Parse(company));
        }

        /// <summary>A statement line with the receipt made of it, as the matching page reads it.</summary>
        private DataRow Line(int id)
        {
            // View "2" of GetStatementsDetails returns the line joined with its receipt, and
            // Rows[0] throws if no row comes back for the id.
            return pay.GetStatementsDetails(id.ToString(), "2").Tables[0].Rows[0];
        }

        /// <summary>An invoice as the receipt page offers it against the receipts.</summary>
        private DataRow Invoice(string company, string receipts, int invoice)
        {
            // Table 1 of Select_Receipt_Detail lists the invoices offered against the given
            // receipts. Single throws unless exactly one row has the invoice id, which also checks
            // that the invoice is offered only once.
            return pay.Select_Receipt_Detail("", "", "", company, "2", receipts, "1", "", "").Tables[1].AsEnumerable()
                .Single(r => (int)r["INVOICE_ID"] == invoice);
        }

        [Fact]
        public void an_uploaded_file_is_registered_listed_and_deleted_with_its_lines_unless_one_is_matched()
        {
            string type = Db.Unique("T");
            // A file name of only spaces is refused with 0 (checked below), while a real name
            // returns a positive id.
            int file = Db.Closes(() => pay.SaveFile("jan.csv", "05/01/2024", "1", type, "1"));
            Assert.True(file > 0);
            Assert.Equal(0, pay.SaveFile("  ", "05/01/2024", "1", type, "1"));
            string[] bank = NewBank();
            pay.SaveStatementDetails(Rows(bank[2], new[] { "F1", "0.00", "4.00", "Fee" }, new[] { "F2", "0.00", "6.00", "Fee" }), "1",
                file.ToString(), bank[0], "1", "");

            // The listing counts lines per file: two saved, none matched yet.
            DataRow listed = pay.Upload_File("1", type).Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "jan.csv", "05/01/2024", 2, 0 }, new[] { listed["FILE_NAME"], listed["DATE_CREATED"], listed["LINES"], listed["MATCHED_LINES"] });
            // The first row of the account grid is taken as the fee line; this file's two lines
            // are the only ones on this new account.
            int fee = (int)pay.load_Account_Grid(bank[1], "1", "", "", "", "", "", "", "", "").Tables[0].Rows[0]["AMT_ID_PK"];
            Assert.Equal(1, pay.Map_Bank_Charges("6", fee.ToString(), "0", NewLedger("Charges"), "3", bank[0], ""));
            // Deleting the file is refused (0) while one of its lines is matched to a ledger.
            // After CancelMatch it succeeds, and the grid total drops to 0, showing the lines went
            // with the file.
            Assert.Equal(0, pay.DeleteUploadedFile(file.ToString()));
            Assert.Equal(1, Db.Closes(() => pay.CancelMatch(fee.ToString(), "3", "6", bank[0], "")));
            Assert.Equal(1, pay.DeleteUploadedFile(file.ToString()));
            Assert.Empty(pay.Upload_File("1", type).Tables[0].Rows);
            Assert.Equal(0, pay.load_Account_Grid(bank[1], "1", "", "", "", "", "", "", "", "").Tables[1].Rows[0]["TOTAL_RECORDS"]);
        }

        [Fact]
        public void the_older_import_keeps_the_banks_fields_as_given_with_one_account_row_a_number()
        {
            string account = Db.Unique("8"), payment = Db.Unique("P");
            // The second insert for the same account number updates the existing row instead of
            // adding one: the count stays 1, and the name, apostrophe included, is the one given
            // last.
            pay.Insert_Account_Detail("Old name", "OLD", "10-00-00", "Current", account);
            pay.Insert_Account_Detail("O'Neil Ltd", "NEW", "10-00-00", "Current", account);
            Assert.Equal(1, pay.Count(account, "TBL_ACCOUNT_DETAIL", "Account_Number"));
            Assert.Equal("O'Neil Ltd", Db.Scalar("SELECT Account_Name FROM TBL_ACCOUNT_DETAIL WHERE Account_Number = '" + account + "'"));

            pay.Insert_Payment_Header("01/01/2024", "31/01/2024", "1", "900", "GBP", payment, "BACS", "Paid", "B1");
            pay.Insert_Payment_Record(payment, "02/01/2024", "03/01/2024", "Us", "GBP", "10", "Sam", "GBP", "10", "BACS", "Paid", "Auto", "B1");
            pay.Insert_Balance_Detail("04/01/2024", "OWN", account, "Current", "GBP", "Own", "1", "2", "3", "4", "0", "0", "", "");
            pay.Insert_Statement_Detail("Own", "OWN", "GBP", account, "10-00-00", "GBP", "Current", "05/01/2024", "05/01/2024", "R9", "Rent", "75.00",
                "0.00", "100", "", "", "DD", "Booked", "3");
            Assert.Equal(new[] { 1, 1, 1 }, new[] { pay.Count(payment, "TBL_PAYMENT_HEADER", "PAYMENT_ID"), pay.Count(payment, "TBL_PAYMENT_RECORD", "PAYMENT_ID"),
                pay.Count(account, "TBL_BALANCE_DETAIL", "ACCOUNT_NUMBER") });

            // The same transaction is inserted with three call types. Type "1" returns 1, type "2"
            // returns an id above 1, and type "3" returns 0; rows from the first two calls are
            // both stored with the debit given.
            Func<string, int> transaction = callType => pay.Insert_Transaction_Detail("1", "9", "OWN", account, "05/01/2024", "05/01/2024", "DD", "T" + callType,
                "12.50", "0.00", "Gas", "GBP", "", "", "", "", "", "", "", "", "", "", "1", callType);
            Assert.Equal(1, transaction("1"));
            int saved = transaction("2");
            Assert.True(saved > 1);
            Assert.Equal(0, transaction("3"));
            Assert.Equal(new[] { "12.50", "12.50" }, new[] { "T1", "T2" }.Select(r => Db.Scalar("SELECT DEBIT_AMOUNT FROM TBL_TRANSACTION_DETAIL WHERE BANK_REFERENCE_NUMBER = '"
                + r + "' AND ACCOUNT_NUMBER = '" + account + "'").ToString()));

            // Layout "2" is filled without the match columns here; the last value of each row is
            // the type match that temp_save stores. R9 came through Insert_Statement_Detail with
            // 3, and the two new rows carry 3 and 1.
            DataTable rows = pay.Get_StatementDataTable_Structure("2");
            rows.Rows.Add("Own", "OWN", "GBP", account, "10-00-00", "GBP", "Current", "06/01/2024", "06/01/2024", "R10", "Water", "5.00", "0.00", "95", "",
                "", "DD", "Booked", "WAT", 3);
            rows.Rows.Add("Own", "OWN", "GBP", account, "10-00-00", "GBP", "Current", "07/01/2024", "07/01/2024", "R11", "Refund", "0.00", "8.00", "103", "",
                "", "CR", "Booked", "REF", 1);
            // temp_save returns the number of rows it stored, 2 for the two rows given.
            Assert.Equal(2, Db.Closes(() => pay.temp_save(rows)));
            Assert.Equal(new[] { "3", "3", "1" }, new[] { "R9", "R10", "R11" }.Select(r => Db.Scalar("SELECT TYPE_MATCH FROM TBL_STATEMENT_DETAIL WHERE Bank_Ref_Num = '"
                + r + "' AND Account_Number = '" + account + "'").ToString()));
            // Layout "1" is a different structure: it carries the AMT_AMT_VALUE column that
            // appears in the matching view.
            Assert.Contains("AMT_AMT_VALUE", pay.Get_StatementDataTable_Structure("1").Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void statement_lines_are_read_once_for_a_companys_own_account_with_the_banks_expressions()
        {
            string[] bank = NewBank();
            string format = Db.Unique("B");
            // Registers a match expression for a bank format made only for this test, so
            // match_Expression returns that one row alone, given back as expression, code and type
            // match.
            Db.Exec("INSERT INTO BANK_MATCH_EXPRESSION (BANK_TYPE, EXPRESSION, TLA_CODE, TYPE_MATCH) VALUES ('" + format + "', 'CHARGE', 'CHG', 3)");
            Assert.Equal(new[] { "CHARGE=CHG=3" }, pay.match_Expression(format).AsEnumerable().Select(r => r["EXPRESSION"] + "=" + r["TLA_CODE"] + "=" + r["TYPE_MATCH"]));
            // The reader must be disposed so its connection is released; a known own account
            // yields its company, and an unknown number yields no row.
            using (SqlDataReader own = pay.Check_Acc_Num_In_CompanyBank(bank[2]))
            {
                Assert.True(own.Read());
                Assert.Equal(bank[0], own["COMPANY_ID"].ToString());
            }
            using (SqlDataReader none = pay.Check_Acc_Num_In_CompanyBank(Db.Unique("0")))
                Assert.False(none.Read());

            int file = pay.SaveFile("feb.csv", "01/02/2024", "1", "STATEMENT", format);
            DataTable rows = Rows(bank[2], new[] { "R1", "120.00", "0.00", "ACME LTD" }, new[] { "C1", "0.00", "2.50", "CHARGE JAN" });
            // The file and the lines are saved under the new format, so the expression above
            // applies to them.
            int last = pay.SaveStatementDetails(rows, "1", file.ToString(), bank[0], format, "");
            Assert.True(last > 0);
            // The duplicate check finds the saved charge by date, reference, type code,
            // description, account, format and amounts, and returns its line id.
            Assert.Equal(new object[] { last }, pay.CountIsStatementExists("05/01/2024", "C1", "BGC", "CHARGE JAN", bank[2], format, "5", "0.00", "2.50")
                .AsEnumerable().Select(r => r["AMT_ID_PK"]));
            Assert.Single(pay.CountIsStatementExists_Barklay("05/01/2024", "R1", "BGC", "ACME LTD", bank[2], format, "5", "120").Rows);
            // The other duplicate check compares a single amount: the money in as given is found,
            // and its negative is not.
            Assert.Empty(pay.CountIsStatementExists_Barklay("05/01/2024", "R1", "BGC", "ACME LTD", bank[2], format, "5", "-120").Rows);
            // Saving the same rows again returns 0 because the lines already exist. Saving for a
            // company that does not own the account also returns 0.
            Assert.Equal(0, pay.SaveStatementDetails(rows, "1", file.ToString(), bank[0], format, ""));
            Assert.Equal(0, pay.SaveStatementDetails(Rows(bank[2], new[] { "X1", "1.00", "0.00", "Other" }), "1", file.ToString(), NewBank()[0], format, ""));

            DataRow charge = Line(last);
            // The charge line is read back with an amount of 2.5 and an equal open balance, since
            // nothing is matched to it yet; the value date is the one set in Rows.
            Assert.Equal(new object[] { 1, 2.5m, 2.5m, "06/01/2024" }, new[] { charge["TYPE"], charge["AMT_AMT_VALUE"], charge["AMT_BALANCE"], charge["VALUE_DATE"] });
        }

        [Fact]
        public void the_statement_of_an_account_is_paged_and_filtered_and_offers_the_other_side_of_a_transfer()
        {
            string[] bank = NewBank();
            // The account list for the company gives the bank id and a display text of bank name,
            // " - " and account number.
            Assert.Equal(new[] { bank[1] + "=Lloyds - " + bank[2] }, pay.load_Account(bank[0]).AsEnumerable().Select(r => r["BANK_ID"] + "=" + r["ACCOUNT"]));
            // Twenty-one takings lines plus one rent payment make 22 lines. With 20 rows per page,
            // page 1 holds 20 and page 2 holds 2.
            Save(bank, Enumerable.Range(1, 21).Select(i => new[] { "R" + i, i + ".00", "0.00", i == 7 ? "Rent July" : "Takings" }).ToArray());
            int paid = Save(bank, new[] { "P1", "0.00", "7.00", "Rent" });

            // Only the page, amount, receipt, payment, unmatched and text filters vary; the date
            // range and the "0" argument stay fixed for the whole test.
            Func<string, string, string, string, string, string, DataSet> grid = (page, amount, receipts, payments, unmatched, text) =>
                pay.load_Account_Grid(bank[1], page, "01/01/2024", "31/01/2024", amount, receipts, payments, unmatched, "0", text);
            DataSet first = grid("1", "", "", "", "", "");
            Assert.Equal(20, first.Tables[0].Rows.Count);
            Assert.Equal(22, first.Tables[1].Rows[0]["TOTAL_RECORDS"]);
            Assert.Equal(2, grid("2", "", "", "", "", "").Tables[0].Rows.Count);
            // Filtering by amount 7 returns both R7 (7.00 on one side) and P1 (7.00 on the other),
            // in that order.
            Assert.Equal(new[] { "R7", "P1" }, Column(grid("1", "7", "", "", "1", "").Tables[0], "BANK_REF_NUM"));
            // With receipts "0", payments "1" and the text "Rent", only P1 is returned, although
            // R7's description also contains "Rent July".
            Assert.Equal(new[] { "P1" }, Column(grid("1", "", "0", "1", "", "Rent").Tables[0], "BANK_REF_NUM"));
            // A start date after all saved lines leaves the grid empty.
            Assert.Empty(pay.load_Account_Grid(bank[1], "1", "01/02/2024", "", "", "", "", "", "", "").Tables[0].Rows);

            int other = BankTests.NewOwnAccount(int.Parse(bank[0]), "HSBC", Db.Unique("9"), "1");
            // Two lines are saved on the company's second account. The file id is empty, and moved
            // is the id of M2, the last of them.
            int moved = pay.SaveStatementDetails(Rows(pay.load_Account(bank[0]).AsEnumerable().Single(r => (int)r["BANK_ID"] == other)["ACC_NUMBER"].ToString(),
                new[] { "M1", "7.00", "0.00", "From Lloyds" }, new[] { "M2", "9.00", "0.00", "From Lloyds" }), "1", "", bank[0], "1", "");
            // Asked for the other side of the 7.00 payment, the call offers M1 (7.00) from the
            // second account and not M2 (9.00).
            Assert.Equal(new[] { "M1" }, Column(pay.Get_Statement_BankCharge("7", paid.ToString(), "", other.ToString(), bank[1]).Tables[0], "BANK_REF_NUM"));
            // M2 is mapped to the first bank account, after which the list without a payment line
            // id still offers only M1.
            Assert.Equal(1, pay.Map_Bank_Charges("6", moved.ToString(), "1", bank[1], "4", bank[0], ""));
            Assert.Equal(new[] { "M1" }, Column(pay.Get_Statement_BankCharge("7", "", "", other.ToString()).Tables[0], "BANK_REF_NUM"));
        }

        [Fact]
        public void statement_lines_are_mapped_matched_to_ledgers_and_unmatched_again()
        {
            string[] bank = NewBank();
            string ledger = NewLedger("Charges");
            int contractor = ContractorsTests.NewContractor(Db.Unique("Acme"));
            int fee = Save(bank, new[] { "F1", "0.00", "3.00", "Fee" }), fee2 = Save(bank, new[] { "F2", "0.00", "4.00", "Fee" });
            int money = Save(bank, new[] { "M1", "0.00", "50.00", "Acme refund" });

            // Mapping a fee to a contractor id with the "1" target is refused. A receipt mapping
            // with the suffix "_0" is refused too, while "_1" sets match type 1 with the
            // contractor as match id.
            Assert.Equal(0, pay.Map_Bank_Charges("6", fee.ToString(), "0", contractor.ToString(), "1", bank[0], ""));
            Assert.Equal(0, pay.Map_Receipt_Payment(money + "_0", "", contractor.ToString(), "1"));
            Assert.Equal(1, pay.Map_Receipt_Payment(money + "_1", "", contractor.ToString(), "1"));
            DataRow received = Line(money);
            Assert.Equal(new object[] { 0, 1, contractor }, new[] { received["TYPE"], received["TYPE_MATCH"], received["MATCH_ID"] });

            // The two fees, 3.00 and 4.00, are passed as a comma list. Matching them to the ledger
            // succeeds only when the total given is 7.00 and the ledger exists; 6.00 or an unknown
            // ledger id returns 0.
            string both = fee + "," + fee2;
            Assert.Equal(new[] { "F1", "F2" }, Column(pay.GetStatementsDetails(both, "", "", "", "", "", "", "1").Tables[0], "BANK_REF_NUM"));
            // These filters of account, amount and the other arguments pick only F2 out of the
            // three lines on the account.
            Assert.Equal(new[] { "F2" }, Column(pay.GetStatementsDetails("", "0", bank[1], "01/01/2024", "", "3.50", "5", "1").Tables[0], "BANK_REF_NUM"));
            Assert.Equal(0, pay.UpdateStatementsDetails(both, "6.00", ledger, "4", bank[0], ""));
            Assert.Equal(0, pay.UpdateStatementsDetails(both, "7.00", "999999", "4", bank[0], ""));
            // The call returns 2, one per line matched. Each line then carries match type 3, the
            // ledger as match id and a balance of 0.
            Assert.Equal(2, Db.Closes(() => pay.UpdateStatementsDetails(both, "7.00", ledger, "4", bank[0], "")));
            Assert.Equal(new object[] { 3, int.Parse(ledger), 0m }, new[] { Line(fee)["TYPE_MATCH"], Line(fee)["MATCH_ID"], Line(fee)["AMT_BALANCE"] });
            // A line already matched to a ledger cannot be matched again. A cancel under another
            // company is refused; under the owning company it restores the 3.00 balance.
            Assert.Equal(0, pay.UpdateStatementsDetails(fee.ToString(), "3.00", ledger, "4", bank[0], ""));
            Assert.Equal(0, pay.CancelMatch(fee.ToString(), "3", "6", NewBank()[0], ""));
            Assert.Equal(1, pay.CancelMatch(fee.ToString(), "3", "6", bank[0], ""));
            Assert.Equal(3m, Line(fee)["AMT_BALANCE"]);
            // F2 is still matched from the combined update, so mapping it again returns 0.
            Assert.Equal(0, pay.Map_Bank_Charges("6", fee2.ToString(), "0", ledger, "3", bank[0], ""));
        }

        [Fact]
        public void receipts_are_made_of_statement_lines_allocated_to_invoices_oldest_first_and_reallocated()
        {
            string[] bank = NewBank();
            string name = Db.Unique("Acme");
            int contractor = ContractorsTests.NewContractor(name);
            // Net 50 and net 100 give gross invoices of 60 and 120. The older invoice is dated
            // earlier, so it is the first to be paid.
            int older = NewInvoice(contractor, bank[0], Db.Unique("I"), 50, "02/01/2024"), newer = NewInvoice(contractor, bank[0], Db.Unique("I"), 100);
            // The line carries match type "1" and the contractor, which is what lets a receipt be
            // made from it.
            int line = Save(bank, new[] { "R1", "100.00", "0.00", "Acme", "1", contractor.ToString() });
            // Status "2" leaves the line without a receipt. Status "1" creates one and takes the
            // line's whole 100 into it, so the line's balance becomes 0.
            pay.Update_Receipt_Status(line + "#", "2");
            Assert.Equal(DBNull.Value, Line(line)["RECEIPT_ID"]);
            pay.Update_Receipt_Status(line + "#", "1");
            string receipt = Line(line)["RECEIPT_ID"].ToString();
            Assert.Equal(0m, Line(line)["AMT_BALANCE"]);

            // Table 0 lists the open receipt and table 1 the contractor's invoices, oldest first.
            DataSet open = pay.Select_Receipt_Detail(name, "", "", bank[0], "2", "", "0", "01/01/2024", "31/01/2024");
            Assert.Equal(new[] { receipt }, Column(open.Tables[0], "RECEIPT_ID"));
            Assert.Equal(new[] { older.ToString(), newer.ToString() }, Column(open.Tables[1], "INVOICE_ID"));
            // With "0" the call returns the bank reference of the receipt's line; with "1" it
            // returns "0".
            Assert.Equal("R1", pay.Return_Amt_id_pk(receipt, "0"));
            Assert.Equal("0", pay.Return_Amt_id_pk(receipt, "1"));

            // The ids are given newer first, yet the 100 is spread oldest first. The older invoice
            // takes its full 60 and gets status 2; the newer one takes the remaining 40 and gets
            // status 1. The call returns "2", one per invoice touched.
            Assert.Equal("2", pay.Payment_Allocation_Insert(newer + "," + older, receipt, "1", "2", "0", bank[0], "", "1", "0"));
            Assert.Equal(new object[] { 60m, 2 }, new[] { Invoice(bank[0], receipt, older)["MATCHED_AMOUNT"], Invoice(bank[0], receipt, older)["RECEIPT_STATUS"] });
            Assert.Equal(new object[] { 40m, 1 }, new[] { Invoice(bank[0], receipt, newer)["MATCHED_AMOUNT"], Invoice(bank[0], receipt, newer)["RECEIPT_STATUS"] });
            // A receipt that is allocated to invoices cannot be deleted; the call returns 0.
            Assert.Equal(0, pay.Delete_Recipt(line.ToString(), "3"));

            // Reallocating with the other flags puts the whole 100.00 on the newer invoice alone,
            // as GetReceiptId_InvoiceId lists, and the older invoice goes back to status 0.
            Assert.Equal("1", pay.Payment_Allocation_Insert(newer + "," + older, receipt, "1", "1", "1", bank[0], "", "1", "0"));
            Assert.Equal(new[] { newer + "=100.00" }, pay.GetReceiptId_InvoiceId(bank[0], "1").AsEnumerable().Select(r => r["INVOICE_ID"] + "=" + r["AMOUNT"]));
            Assert.Equal(0, Invoice(bank[0], receipt, older)["RECEIPT_STATUS"]);
            // An invoice of a different contractor is not allocated against this receipt; the call
            // returns "0".
            Assert.Equal("0", pay.Payment_Allocation_Insert(NewInvoice(ContractorsTests.NewContractor(Db.Unique("Other")), bank[0], Db.Unique("I"), 10).ToString(),
                receipt, "1", "1", "1", bank[0], "", "1", "0"));
        }

        [Fact]
        public void a_penny_short_counts_as_paid_only_with_the_penny_adjustment_and_an_unallocated_receipt_can_be_deleted()
        {
            string[] bank = NewBank();
            int contractor = ContractorsTests.NewContractor(Db.Unique("Acme"));
            // Net 10 gives a gross of 12, so a receipt of 11.99 is one penny short.
            int invoice = NewInvoice(contractor, bank[0], Db.Unique("I"), 10);
            Func<string, string> receipt = amount =>
            {
                int line = Save(bank, new[] { "R" + amount, amount, "0.00", "Acme", "1", contractor.ToString() });
                pay.Update_Receipt_Status(line + "#", "1");
                return Line(line)["RECEIPT_ID"].ToString();
            };
            string short1 = receipt("11.99");
            // Without the penny adjustment, the last argument "0", the invoice is only part paid
            // (status 1). With "1" it counts as paid (status 2), although this call returns "0".
            Assert.Equal("1", pay.Payment_Allocation_Insert(invoice.ToString(), short1, "1", "1", "0", bank[0], "", "1", "0"));
            Assert.Equal(1, Invoice(bank[0], short1, invoice)["RECEIPT_STATUS"]);
            Assert.Equal("0", pay.Payment_Allocation_Insert(invoice.ToString(), short1, "1", "1", "0", bank[0], "", "1", "1"));
            Assert.Equal(2, Invoice(bank[0], short1, invoice)["RECEIPT_STATUS"]);

            int spare = Save(bank, new[] { "S1", "5.00", "0.00", "Acme", "1", contractor.ToString() });
            pay.Update_Receipt_Status(spare + "#", "1");
            // The 5.00 receipt has no allocations, so it can be deleted. The line loses its
            // receipt and its 5.00 balance comes back.
            Assert.Equal(1, Db.Closes(() => pay.Delete_Recipt(spare.ToString(), "3")));
            Assert.Equal(new object[] { DBNull.Value, 5m }, new[] { Line(spare)["RECEIPT_ID"], Line(spare)["AMT_BALANCE"] });
        }

        [Fact]
        public void allocations_are_changed_cancelled_and_what_is_left_of_receipts_goes_to_a_ledger()
        {
            string[] bank = NewBank();
            string ledger = NewLedger("Suspense");
            int contractor = ContractorsTests.NewContractor(Db.Unique("Acme"));
            int invoice = NewInvoice(contractor, bank[0], Db.Unique("I"), 100);
            int line = Save(bank, new[] { "R1", "150.00", "0.00", "Acme", "1", contractor.ToString() });
            pay.Update_Receipt_Status(line + "#", "1");
            string receipt = Line(line)["RECEIPT_ID"].ToString();
            // Net 100 gives a gross of 120, so the 150 receipt pays it in full and leaves 30, as
            // the pair view shows.
            pay.Payment_Allocation_Insert(invoice.ToString(), receipt, "1", "1", "0", bank[0], "", "1", "0");

            DataRow pair = pay.GetStatementsDetails(line.ToString(), invoice.ToString(), "3").Tables[0].Rows[0];
            Assert.Equal(new object[] { 30m, 0m, 120m }, new[] { pair["RECEIPT_BALANCE"], pair["INVOICE_BALANCE"], pair["ALLOCATED"] });
            string allocation = pair["RECEIPT_ALLOCATION_DETAIL_ID"].ToString();
            // Changing the allocation to 121 is refused, since the invoice is 120. Setting it to
            // 100 succeeds, leaving the invoice part paid (status 1) and 50 of the receipt free.
            Assert.Equal(0, pay.UpdateInvoiceMatch(allocation, "121", "1", "5", bank[0], ""));
            Assert.Equal(1, Db.Closes(() => pay.UpdateInvoiceMatch(allocation, "100", "1", "5", bank[0], "")));
            Assert.Equal(new object[] { 100m, 1 }, new[] { Invoice(bank[0], receipt, invoice)["MATCHED_AMOUNT"], Invoice(bank[0], receipt, invoice)["RECEIPT_STATUS"] });

            // Only the exact 50.00 left on the receipt can go to the ledger; 49.99 is refused. The
            // ledger allocation then shows with an empty invoice id.
            Assert.Equal(0, pay.TransferToLedger(receipt, "49.99", ledger, "1", bank[0], ""));
            Assert.Equal(1, Db.Closes(() => pay.TransferToLedger(receipt, "50.00", ledger, "1", bank[0], "")));
            DataTable allocations = pay.GetStatementsDetails(line.ToString(), "2").Tables[1];
            Assert.Equal(new[] { invoice + "=100.00", "=50.00" }, allocations.AsEnumerable().Select(r => r["INVOICE_ID"] + "=" + r["AMOUNT"]));
            // A cancel succeeds once and returns 0 on a repeat. It clears the invoice allocation
            // only, so 50 stays allocated through the ledger transfer.
            Assert.Equal(1, pay.CancelMatch(allocation, "1", "6", bank[0], ""));
            Assert.Equal(0, pay.CancelMatch(allocation, "1", "6", bank[0], ""));
            Assert.Equal(new object[] { 0m, 0 }, new[] { Invoice(bank[0], receipt, invoice)["MATCHED_AMOUNT"], Invoice(bank[0], receipt, invoice)["RECEIPT_STATUS"] });
            Assert.Equal(50m, Line(line)["ALLOCATED_AMOUNT"]);
        }

        [Fact]
        public void receipts_are_matched_to_the_invoices_named_with_them_when_they_pay_them_exactly()
        {
            string[] bank = NewBank();
            int contractor = ContractorsTests.NewContractor(Db.Unique("Acme"));
            string first = Db.Unique("I"), second = Db.Unique("I");
            // Net 50 and net 25 give gross invoices of 60 and 30, totalling 90.
            int one = NewInvoice(contractor, bank[0], first, 50), two = NewInvoice(contractor, bank[0], second, 25);
            int exact = Save(bank, new[] { "R1", "90.00", "0.00", first + " " + second });
            int wrong = Save(bank, new[] { "R2", "55.00", "0.00", first });
            // Both lines are queued with the invoice numbers found in their descriptions. The
            // 90.00 line equals 60 + 30, while the 55.00 line does not equal the 60 of the one
            // invoice it names.
            pay.SaveInvoiceForAutoMatch("1", exact.ToString(), first + "," + second, "90.00", "06/01/2024", "1");
            pay.SaveInvoiceForAutoMatch("1", wrong.ToString(), first, "55.00", "06/01/2024", "1");
            // After the auto match the 90.00 line is matched to the contractor with a receipt
            // fully allocated, and both invoices are paid (status 2). The 55.00 line keeps match
            // type 0 and no receipt.
            pay.Auto_Match("2", bank[0], "", wrong.ToString());

            DataRow matched = Line(exact);
            Assert.Equal(new object[] { 1, contractor, 90m, 90m }, new[] { matched["TYPE_MATCH"], matched["MATCH_ID"], matched["RECEIPT_AMOUNT"], matched["ALLOCATED_AMOUNT"] });
            string receipt = matched["RECEIPT_ID"].ToString();
            Assert.Equal(new object[] { 2, 2 }, new[] { Invoice(bank[0], receipt, one)["RECEIPT_STATUS"], Invoice(bank[0], receipt, two)["RECEIPT_STATUS"] });
            Assert.Equal(new object[] { 0, DBNull.Value }, new[] { Line(wrong)["TYPE_MATCH"], Line(wrong)["RECEIPT_ID"] });
        }

        [Fact]
        public void a_payment_out_is_matched_by_hand_with_a_payment_line_of_the_same_company_and_amount()
        {
            string[] bank = NewBank(), otherBank = NewBank();
            string payee = Db.Unique("Payee");
            // The same payee and amount are written for two companies, so the lookup below checks
            // that only this company's payment line is returned.
            foreach (string company in new[] { bank[0], otherBank[0] })
                Db.Exec("INSERT INTO PAYMENT_LINE (COMPANY_ID, MASTER_ID, PAYMENT_TYPES_ID, TO_ACC_NAME, NET_AMOUNT_TO_PAY, VALUE_DATE) VALUES ("
                    + company + ", 0, 1, '" + payee + "', 80, '06/01/2024')");
            // P1 carries match type "2" and names the payee. P2 is an unmarked 80.00 line that
            // stays unmatched.
            int paid = Save(bank, new[] { "P1", "0.00", "80.00", "BACS " + payee, "2", "" });
            Save(bank, new[] { "P2", "0.00", "80.00", "Rent" });

            DataTable lines = pay.Select_Payment_Detail(payee, "", "06/01/2024", "80", bank[0], "6").Tables[0];
            string line = lines.Rows.Cast<DataRow>().Single()["PAYMENT_LINE_ID"].ToString();
            Assert.Equal(new[] { "P1" }, Column(pay.Select_Payment_Detail("", "", "", "80", bank[0], bank[1], "2", "8").Tables[0], "BANK_REF_NUM"));
            Assert.Equal(new[] { line }, Column(pay.GetPaymentList(bank[0], "2").Tables[0], "PAYMENT_LINE_ID"));

            // The match is refused for another company, made once for the owner, and refused on a
            // repeat. The line then has match type 2 with the payment line as its match id.
            Assert.Equal(0, pay.savePayment(paid, int.Parse(line), otherBank[0], ""));
            Assert.Equal(1, pay.savePayment(paid, int.Parse(line), bank[0], ""));
            Assert.Equal(0, pay.savePayment(paid, int.Parse(line), bank[0], ""));
            Assert.Equal(new object[] { 2, int.Parse(line) }, new[] { Line(paid)["TYPE_MATCH"], Line(paid)["MATCH_ID"] });
            // A matched payment line is no longer offered. Cancelling the match brings it back
            // into the list under "2".
            Assert.Empty(pay.Select_Payment_Detail(payee, "", "", "", bank[0], "6").Tables[0].Rows);
            Assert.Equal(new[] { "P2" }, Column(pay.GetPaymentList(bank[0], "1").Tables[0], "BANK_REF_NUM"));
            Assert.Equal(1, pay.CancelMatch(paid.ToString(), "2", "6", bank[0], ""));
            Assert.Equal(new[] { line }, Column(pay.GetPaymentList(bank[0], "2").Tables[0], "PAYMENT_LINE_ID"));
        }

        [Fact]
        public void advances_on_an_invoice_are_asked_for_within_the_pay_left_then_authorised_rejected_and_taken_back()
        {
            string[] bank = NewBank();
            int contractor = ContractorsTests.NewContractor(Db.Unique("Acme"));
            int invoice = NewInvoice(contractor, bank[0], Db.Unique("I"), 100);
            // Net 100 leaves 90 (net * 0.9) open to advance, and that is the cap tested below.
            DataRow open = pay.GetInvoice_for_AdvancePayment(contractor.ToString(), bank[0]).Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { invoice, 90m }, new[] { open["INVOICE_ID"], open["LEFT_TO_ADVANCE"] });
            string detail = pay.GetInvoiceDetailId(invoice.ToString()).Rows[0]["INVOICE_DETAIL_ID"].ToString();

            // The first two calls return 0: 91 is over the 90 left, and 50 does not agree with the
            // 40 in its detail string. The detail string holds entries of "detail id,amount" each
            // ending with "~".
            Assert.Equal(0, pay.Insert_AdvancePayment("2", invoice.ToString(), "0", 91m, "1", detail + ",91~", "Phone", "Ann", "Rent due"));
            Assert.Equal(0, pay.Insert_AdvancePayment("2", invoice.ToString(), "0", 50m, "1", detail + ",40~", "Phone", "Ann", "Rent due"));
            Assert.Equal(1, pay.Insert_AdvancePayment("2", invoice.ToString(), "0", 40m, "1", detail + ",40~", "Phone", "Ann", "Rent due"));
            Assert.Equal(1, pay.Insert_AdvancePayment("2", invoice.ToString(), "0", 30m, "1", detail + ",30~", "Mail", "Bob", "Van"));
            // Two advances of 40 and 30 leave 20 of the 90. The authorisation list shows them
            // together as 70 for the invoice.
            Assert.Equal(20m, pay.GetInvoiceDetail_SubContractorWise("1", invoice.ToString()).Tables[0].Rows[0]["LEFT_TO_ADVANCE"]);
            Assert.Equal(70m, pay.Get_AuthorizeDetails("4", int.Parse(bank[0])).Rows.Cast<DataRow>().Single()["ADVANCE_AMOUNT"]);
            string[] ids = Column(pay.Get_Sub_AuthorizeDetails("5", invoice.ToString(), "Inv", bank[0]), "ID");
            // The ids listed for authorisation must also appear among the pending ids of the "Inv"
            // kind.
            Assert.Equal(ids, Column(pay.GetInvoiceAuthorizeDetailId("Inv"), "ID").Intersect(ids));

            // Entries take the form "id,code~". The call returns 2 for the two entries. A repeat
            // on an id already decided returns 0, and neither id is pending afterwards.
            Assert.Equal(2, pay.Insert_AuthorizeDetails("6", ids[0] + ",1~" + ids[1] + ",3~", bank[0], ""));
            Assert.Equal(0, pay.Insert_AuthorizeDetails("6", ids[0] + ",3~", bank[0], ""));
            Assert.Empty(Column(pay.GetInvoiceAuthorizeDetailId("Inv"), "ID").Intersect(ids));
            // The entry given code 3, the 30 advance, is the one later listed as rejected. Its
            // amount returns to what is left, 20 + 30 = 50.
            Assert.Equal(50m, pay.GetInvoiceDetail_SubContractorWise("1", invoice.ToString()).Tables[0].Rows[0]["LEFT_TO_ADVANCE"]);
            DataSet rejected = pay.GetRejected_Payment("9", "Inv", "", contractor, "", "30", "", "", bank[0], 1, 10);
            Assert.Equal(new object[] { ids[1], "Van" }, new[] { rejected.Tables[0].Rows[0]["ID"].ToString(), rejected.Tables[0].Rows[0]["NARRATION"] });

            // The flag update puts ids[0] back into the authorisation list, and ids[1] does not
            // return there.
            Assert.Equal(1, pay.update_Flag_UnAuth_Advance(ids[0] + "," + ids[1], "Inv"));
            Assert.Equal(new[] { ids[0] }, Column(pay.Get_Sub_AuthorizeDetails("5", invoice.ToString(), "Inv", bank[0]), "ID"));
        }

        [Fact]
        public void an_advance_to_a_sub_contractor_waits_for_authorisation_and_a_rejected_one_is_listed()
        {
            string[] bank = NewBank();
            int sub = SubContractorTests.NewSub(Db.Unique("Ann"));
            // An advance of 0 is refused. Nonzero advances return their new id, which the
            // authorisation and rejected lists then use.
            Assert.Equal(0, pay.Insert_AdvancePaymentSubContractor("3", sub.ToString(), "K1", "Phone", "Ann", "Van", "0", "1", bank[0]));
            int advance = pay.Insert_AdvancePaymentSubContractor("3", sub.ToString(), "K1", "Phone", "Ann", "Van", "250", "1", bank[0]);
            int other = pay.Insert_AdvancePaymentSubContractor("3", sub.ToString(), "K1", "Phone", "Ann", "Tools", "80", "1", bank[0]);
            Assert.Equal(new[] { advance.ToString(), other.ToString() }, Column(pay.Get_Sub_AuthorizeDetails("5", "", "Sub", bank[0]), "ID"));
            Assert.Contains(advance.ToString(), Column(pay.GetInvoiceAuthorizeDetailId("Sub"), "ID"));

            // The same "id,code~" form decides both sub-contractor advances at once: nothing is
            // left pending, and only the one given code 3 is listed as rejected.
            Assert.Equal(2, pay.Insert_AuthorizeDetails("7", advance + ",1~" + other + ",3~", bank[0], ""));
            Assert.Empty(pay.Get_Sub_AuthorizeDetails("5", "", "Sub", bank[0]).Rows);
            Assert.Equal(new[] { other.ToString() }, Column(pay.GetRejected_Payment("9", "Sub", "", 0, "", "", "", "", bank[0], 0, 0).Tables[0], "ID"));
            // After the flag update, the advance given code 1 is listed for authorisation again.
            Assert.Equal(1, pay.update_Flag_UnAuth_Advance(advance.ToString(), "Sub"));
            Assert.Equal(new[] { advance.ToString() }, Column(pay.Get_Sub_AuthorizeDetails("5", "", "Sub", bank[0]), "ID"));
        }
    }
}
