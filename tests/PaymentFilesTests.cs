/*
 * Exercises PaymentFiles against a database. Each test inserts payment lines straight into
 * PAYMENT_LINE for a new paying company and sub-contractor, then calls CreatePaymentFiles or the
 * RBSI international builder for a bank type and file kind. It then checks the registered file row
 * through GetFileDetails and the text written under the year folder of PAYMENT_FILES_PATH. For the
 * bank files the returned value is FILE_ID#FILE_NAME, with several comma-separated when a run is
 * split, and an empty string when no lines are left to write. Later tests cover listing,
 * downloading, the bank's answers, status changes and writing lines again for a new value date.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace BUSINESSLAYER.Tests
{
    public class PaymentFilesTests
    {
        private readonly PaymentFiles files;
        private readonly int company, sub;
        /// <summary>
        /// Files are stamped with the day of the run, so headers are compared with today's date in
        /// the same yyyyMMdd form.
        /// </summary>
        private readonly string today = DateTime.Now.ToString("yyyyMMdd");

        /// <summary>The company that pays and the sub-contractor paid, in the web application's domain.</summary>
        public PaymentFilesTests()
        {
            // Prepare runs before PaymentFiles is built. The company and sub-contractor take names
            // from Db.Unique, so each test's rows can be told apart.
            WebHost.Prepare();
            files = new PaymentFiles();
            company = ContractorsTests.NewCompany(Db.Unique("Payroll"));
            sub = SubContractorTests.NewSub(Db.Unique("Ann"));
        }

        /// <summary>The company's account that pays, through the files of bank bankType (1 BBM, 2 RBSI).</summary>
        private int Payer(string bankType)
        {
            // The paying account's bank type selects the file format. The RBSI records later write
            // its sort code 1601, a dash and the first eight characters of the account number.
            return BankTests.NewOwnAccount(company, "Payer bank", Db.Unique("16"), "1", bankType, "1601");
        }

        /// <summary>
        /// A payment line (or count of them) to the sub-contractor's account, paid from payer: the
        /// payment lines (Payment.Create_Payment_Line) are not built yet.
        /// </summary>
        private int Line(int type, int payer, int account, decimal amount, int count = 1)
        {
            // A T-SQL loop inserts count rows in one batch, copying the payee's bank details from
            // the MST_BANK row of account. The value date 15/01/2030 comes out in the files as
            // 20300115, and the invoice list 'A1#B2#' comes out as A1B2. The amount is formatted
            // with the invariant culture so the decimal point in the SQL does not depend on the
            // machine's culture.
            Db.Exec("DECLARE @i INT SET @i = 0 WHILE @i < " + count + " BEGIN INSERT INTO PAYMENT_LINE (COMPANY_ID, MASTER_ID, PAYMENT_TYPES_ID, BANK_ID, TO_BANK_NAME, TO_ACC_NUMBER, TO_ACC_NAME, SORT_CODE, "
                + "SWIFT_CODE, NET_AMOUNT_TO_PAY, PAYING_BANK_ID, VALUE_DATE, INV_NO) SELECT " + company + ", MASTER_ID, " + type + ", BANK_ID, BANK_NAME, "
                + "ACC_NUMBER, ACC_NAME, SORT_CODE, SWIFT_CODE, " + amount.ToString(CultureInfo.InvariantCulture) + ", " + payer
                + ", '15/01/2030', 'A1#B2#' FROM MST_BANK WHERE BANK_ID = " + account + " SET @i = @i + 1 END");
            // Returns the highest PAYMENT_LINE_ID, which is taken to be the last row just
            // inserted.
            return Convert.ToInt32(Db.Scalar("SELECT MAX(PAYMENT_LINE_ID) FROM PAYMENT_LINE"));
        }

        private int Account(string number, string roll = "")
        {
            // The account's sort code 12-34-56 appears in the records without dashes as 123456,
            // ahead of the account number. The roll value, when given, is used as the payee
            // reference.
            return BankTests.NewAccount("4", sub, "Barclays", number, "1", "12-34-56", roll, "BICX");
        }

        /// <summary>The file written under PAYMENT_FILES_PATH, in the year's folder.</summary>
        private static string Written(string name)
        {
            // The setting is joined directly to the year and the name, so it must already end with
            // a path separator.
            return File.ReadAllText(ConfigurationSettings.AppSettings["PAYMENT_FILES_PATH"] + DateTime.Now.ToString("yyyy") + "/" + name);
        }

        private static string Pad(object value, int width)
        {
            // Upper-cases, pads and cuts a value to exactly width characters, as the fixed-width
            // records hold text. For example, Pad("R9", 25) gives R9 followed by 23 spaces.
            return value.ToString().ToUpper().PadRight(width).Substring(0, width);
        }

        private DataRow Registered(string made, string expectedPrefix)
        {
            // The file name after the last '#' must start with the format's prefix (3DP, IP, SDP
            // or BLK). The id before the first '#' is then looked up.
            Assert.StartsWith(expectedPrefix, made.Split('#').Last());
            return files.GetFileDetails(made.Split('#')[0], "2").Tables[0].Rows[0];
        }

        [Fact]
        public void a_bbm_bacs_file_holds_a_fixed_width_record_for_each_bacs_line_of_the_paying_account_once()
        {
            // Two paying accounts of the same bank type: the line of other must stay out of
            // payer's file.
            int payer = Payer("1"), other = Payer("1");
            int roll = Account("1234567", "Roll/1"), plain = Account("7654321");
            // Only BACS lines (type 1) of payer go into the file. The type 2 line and the line
            // paid from other are left out, which gives two records and a total of 12.34 - 5 =
            // 7.34.
            int first = Line(1, payer, roll, 12.34m), second = Line(1, payer, plain, -5m);
            Line(2, payer, plain, 7m);
            Line(1, other, plain, 9m);
            // The plain account has no roll value, so its record uses the payee name as listed for
            // its line.
            string name = files.getPaymentLines("1", "1", payer.ToString(), "0").Rows[1]["sub_Name"].ToString();

            string made = files.CreatePaymentFiles("1", "1", payer.ToString());
            DataRow file = Registered(made, "3DP");
            Assert.Equal(made, file["FILE_ID"] + "#" + file["FILE_NAME"]);
            Assert.Equal(new object[] { "1", 7.34m, 2 }, new[] { file["FILE_TYPE"], file["TOTAL_AMOUNT"], file["LINES"] });
            string gap = new string(' ', 18), tail = new string(' ', 15);
            // Each record holds the sort code and account, then 99, then the amount in pence as
            // eleven characters with a leading minus when negative (12.34 becomes 00000001234, -5
            // becomes -0000000500). Then come the reference (the roll value or the payee name) and
            // the account name, each 18 wide. There is no trailing newline.
            Assert.Equal(new[] {
                "12345601234567 99" + gap + "00000001234LORBEFEN" + tail + Pad("Roll/1", 18) + Pad("Acc 1234567", 18),
                "12345607654321 99" + gap + "-0000000500LORBEFEN" + tail + Pad(name, 18) + Pad("Acc 7654321", 18) },
                Written(file["FILE_NAME"] + ".bac").Split('\n'));

            // A second run for payer finds nothing left to write. A kind 4 run for other also
            // writes nothing, and other's BACS line is still waiting afterwards.
            Assert.Equal("", files.CreatePaymentFiles("1", "1", payer.ToString()));
            Assert.Equal("", files.CreatePaymentFiles("1", "4", other.ToString()));
            Assert.Single(files.getPaymentLines("1", "1", other.ToString(), "0").Rows);
        }

        [Fact]
        public void a_bbm_international_file_writes_a_sif_record_of_lines_for_each_international_line()
        {
            int payer = Payer("1"), account = Account("1234567");
            Line(3, payer, account, 12.34m);
            string made = files.CreatePaymentFiles("1", "3", payer.ToString());
            DataRow file = Registered(made, "IP");
            Assert.Equal("3", file["FILE_TYPE"]);
            // The SIF record holds one field per CRLF-separated line. The bank name comes out
            // upper-case, and the invoice list A1#B2# comes out as A1B2 padded to 35.
            Assert.Equal(new[] { "INTL 1", "20300115", "GBP", "12.34", "SAMPLE PAYMENTS LIMITED", file["PAYING_ACC_NUMBER"].ToString(), "SWIFT123456", "BICX", "BARCLAYS",
                "BARCLAYS HOUSE", "HIGH ST", "", "1234567", "ACC 1234567", "1 ROAD", "", "", Pad("A1B2", 35), "", "", "", "/SHA", "", "", "", "" },
                Written(file["FILE_NAME"] + ".SIF").Split(new[] { "\r\n" }, StringSplitOptions.None));
        }

        [Fact]
        public void a_bbm_chaps_file_is_registered_as_a_chaps_file_and_names_the_beneficiary_bank_by_sort_code()
        {
            int payer = Payer("1"), account = Account("1234567", "R9");
            Line(2, payer, account, 250m);
            // For bank type 1, kind 2 takes the type 2 (CHAPS) lines and registers the file as
            // type 2.
            string made = files.CreatePaymentFiles("1", "2", payer.ToString());
            DataRow file = Registered(made, "SDP");
            Assert.Equal("2", file["FILE_TYPE"]);
            string[] lines = Written(file["FILE_NAME"] + ".SIF").Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal(new[] { "CHAPS 1", "20300115", "GBP", "250.00" }, lines.Take(4));
            // This record names the beneficiary bank by SC and the six-digit sort code, in the
            // slot where the international record held the SWIFT code.
            Assert.Equal(new[] { "", "SC123456", "BARCLAYS" }, lines.Skip(6).Take(3));
            // The roll value and the invoice list follow, each padded to 35.
            Assert.Equal(new[] { Pad("R9", 35), Pad("A1B2", 35) }, lines.Skip(17).Take(2));
        }

        [Fact]
        public void an_rbsi_bulk_bacs_file_has_a_header_with_its_name_a_record_a_line_and_a_trailer_with_count_and_total()
        {
            int payer = Payer("2"), account = Account("1234567", "Roll/1");
            Line(1, payer, account, 12.34m);
            Line(1, payer, account, 0.66m);
            // For bank type 2, kind 2 gives the bulk BACS file built from type 1 lines.
            string made = files.CreatePaymentFiles("2", "2", payer.ToString());
            DataRow file = Registered(made, "BLK");
            Assert.Equal("2", file["FILE_TYPE"]);
            string from = "1601-" + file["PAYING_ACC_NUMBER"].ToString().Substring(0, 8);
            string[] records = Written(file["FILE_NAME"] + ".dmp").Split('\n');
            // The header is record type 1, the file name padded to 12 and today's date, 27
            // characters in all.
            Assert.Equal(27, records[0].Length);
            Assert.StartsWith("1" + Pad(file["FILE_NAME"], 12) + today, records[0]);
            // Detail record 7 holds the from-account, the payee sort code and account, the amount
            // zero-padded to 15 characters with two decimals, the value date, the account name 18
            // wide and the reference 16 wide.
            Assert.Equal("7" + from + "12345601234567000000000012.3420300115" + Pad("Acc 1234567", 18) + Pad("Roll/1", 16), records[1]);
            Assert.Equal("7" + from + "12345601234567000000000000.6620300115" + Pad("Acc 1234567", 18) + Pad("Roll/1", 16), records[2]);
            // Trailer 9 holds the line count in five digits (00002) and the total in 15 characters
            // (12.34 + 0.66 = 13.00).
            Assert.Equal("900002000000000013.00", records[3]);
        }

        [Fact]
        public void an_rbsi_bulk_bacs_run_of_over_999_lines_is_cut_into_files_whose_trailers_count_their_own_lines()
        {
            int payer = Payer("2");
            // A thousand lines of 1.00 each are inserted in one call.
            Line(1, payer, Account("1234567"), 1m, 1000);
            string[] made = files.CreatePaymentFiles("2", "2", payer.ToString()).Split(',');
            // The run returns one FILE_ID#FILE_NAME per file, comma-separated. The first file's
            // trailer counts 999 lines worth 999.00, and the second counts only the one line left
            // over.
            Assert.Equal(new[] { "900999000000000999.00", "900001000000000001.00" },
                made.Select(m => Written(Registered(m, "BLK")["FILE_NAME"] + ".dmp").Split('\n').Last()));
        }

        [Fact]
        public void an_rbsi_chaps_file_writes_the_paying_account_twice_and_the_invoices_a_line_pays()
        {
            int payer = Payer("2"), account = Account("1234567", "R9");
            Line(2, payer, account, 99.5m);
            // For bank type 2, kind 4 takes the type 2 lines and registers the file as type 4.
            string made = files.CreatePaymentFiles("2", "4", payer.ToString());
            DataRow file = Registered(made, "SDP");
            Assert.Equal("4", file["FILE_TYPE"]);
            string from = "1601-" + file["PAYING_ACC_NUMBER"].ToString().Substring(0, 8);
            string[] records = Written(file["FILE_NAME"] + ".eqb").Split('\n');
            Assert.StartsWith("1" + Pad(file["FILE_NAME"], 12) + today, records[0]);
            // Record 2 carries the from-account twice, GBP, the payee sort code and account, the
            // amount, the value date and the account name. Then come 32 blanks, S, the roll padded
            // to 25 and the invoices padded to 75, and the record ends with NF.
            Assert.Equal("2" + from + from + "GBP12345601234567000000000099.5020300115" + Pad("Acc 1234567", 18) + new string(' ', 32) + "S"
                + Pad("R9", 25) + Pad("A1B2", 75) + "NF", records[1]);
            Assert.Equal("900001000000000099.50", records[2]);
        }

        [Fact]
        public void an_rbsi_international_file_registers_its_lines_and_is_listed_with_the_path_it_is_written_to()
        {
            int payer = Payer("2"), account = Account("1234567");
            int first = Line(3, payer, account, 12.34m), second = Line(3, payer, account, 0.66m);
            // The international builder takes the waiting lines as a table and returns only the
            // file name, with no id in front.
            string made = files.Create_International_File_ForRBSI(files.getPaymentLines("2", "3", payer.ToString(), "0"));
            Assert.StartsWith("IP", made);
            string[] records = Written(made + ".IP").Split('\n');
            Assert.StartsWith("1" + made + "20300115", records[0]);
            // Each line writes its amount twice, once after USD and once after GBP, with the same
            // figure in both.
            Assert.Contains("USD000000000012.34GBP000000000012.34", records[1]);
            Assert.Contains("USD000000000000.66GBP000000000000.66", records[2]);
            Assert.Equal("900002000000000013.00", records[3]);
            // download_Files gives the path relative to the payment folder, as year, backslash and
            // name with its extension.
            DataRow file = files.download_Files().Select("FILE_NAME = '" + made + "'").Single();
            Assert.Equal(DateTime.Now.ToString("yyyy") + "\\" + made + ".IP", file["FILE_PATH"]);
            // The file's second table lists the two lines it holds, in insertion order.
            Assert.Equal(new object[] { first, second }, files.GetFileDetails(file["FILE_ID"].ToString(), "2").Tables[1].AsEnumerable().Select(r => r["PAYMENT_LINE_ID"]));
            // Once written into a file, the lines no longer appear as waiting.
            Assert.Empty(files.getPaymentLines("2", "3", payer.ToString(), "0").Rows);
        }

        [Fact]
        public void cheque_lines_of_every_paying_account_go_into_one_text_file_of_payees_and_amounts()
        {
            int account = Account("1234567");
            // Cheque lines are paid from two accounts, one of each bank type, and the cheque run
            // gathers both.
            Line(4, Payer("1"), account, 25.5m);
            Line(4, Payer("2"), account, 4m);
            DataTable lines = files.getPaymentLines("3", "4", "0", "0");
            // The expected text is built from the listed lines: payee name, tab, the three address
            // parts joined by commas, tab, amount and a newline for each line.
            string expected = string.Concat(lines.AsEnumerable().Select(r => r["sub_Name"] + "\t" + r["ADD_1"] + "," + r["ADD_2"] + "," + r["ADD_3"] + "\t"
                + r["NET_AMOUNT_TO_PAY"] + "\n"));
            Assert.Contains("\t1 Road,,\t25.50\n", expected);

            // The cheque run takes no paying account and returns a name starting with CHK, with no
            // id in front.
            string made = files.CreatePaymentFiles("3", "5", "");
            Assert.StartsWith("CHK", made);
            Assert.Equal(expected, Written(made + ".txt"));
            DataRow file = files.getPaymentFiles("", "", "", "8", "", "", "1").Select("FILE_NAME = '" + made + "'").Single();
            // The file is listed under status filter 8 as Cheques, with a total of 25.50 + 4.00 =
            // 29.50 and one line per listed cheque line.
            Assert.Equal(new object[] { "Cheques", 29.5m, lines.Rows.Count }, new[] { file["STATUS"], file["TOTAL_AMOUNT"], file["LINES"] });
            // Nothing is left for a second cheque run.
            Assert.Equal("", files.CreatePaymentFiles("3", "5", ""));
        }

        [Fact]
        public void a_file_is_listed_downloaded_answered_by_the_bank_and_its_lines_written_again_for_a_new_value_date()
        {
            int payer = Payer("1"), account = Account("1234567");
            int first = Line(1, payer, account, 10m), second = Line(1, payer, account, 20m);
            string[] made = files.CreatePaymentFiles("1", "1", payer.ToString()).Split('#');
            string id = made[0];
            // The listing is filtered by the amount 30.00, which is the sum of the file's two
            // lines, 10 + 20.
            DataRow listed = files.getPaymentFiles("", "", "30.00", "0", "0", "0", "1", "", "FILE_NAME DESC", "1").Select("FILE_ID = " + id).Single();
            Assert.Equal(new object[] { "New", 2, "15/01/2030" }, new[] { listed["STATUS"], listed["LINES"], listed["VALUE_DATE"] });
            Assert.Contains(DateTime.Now.ToString("yyyy") + "\\" + made[1] + ".bac", files.download_Files().AsEnumerable().Select(r => r["FILE_PATH"].ToString()));

            // References are passed as id~reference pairs separated by commas. The second pair
            // names a line id that belongs to no file; the call returns 1§1.
            Assert.Equal("1§1", Db.Closes(() => files.SaveSDPReferece(id, first + "~REF-1,999999~X", "6")));
            // The bank's instruction number BBN-7 is recorded on the file. After the status update
            // with 7, the file is listed as Accepted with that number.
            Assert.Equal(1, files.UpdatePaymentDetailsFor3DP(id, "BBN-7", "3", "3", company.ToString(), ""));
            Assert.Equal("0", files.UpdatePaymentFileStatus(id, "7", "4"));
            DataRow accepted = files.getPaymentFiles("", "", "", "3", id, "", "1").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "Accepted", "BBN-7" }, new[] { accepted["STATUS"], accepted["BBNINSNUM"] });
            // Only the first line received a reference; the second line's SDP_REFERENCE stays
            // blank.
            Assert.Equal(new[] { "REF-1", "" }, files.GetFileDetails(id, "", "2").Tables[1].AsEnumerable().Select(r => r["SDP_REFERENCE"].ToString()));
            Assert.Equal(2, files.payment_Export(company.ToString()).Tables[0].Select("FILE_ID = " + id).Length);

            // 31/02/2030 is not a calendar date, so no lines are moved and 0 is returned.
            Assert.Equal(0, files.ChangeValueDate(id, "0", "31/02/2030", "5"));
            // A valid date moves both lines (2) and marks the old file Deleted. The lines wait
            // again with value date 20300120.
            Assert.Equal(2, Db.Closes(() => files.ChangeValueDate(id, "0", "20/01/2030", "5")));
            Assert.Equal("Deleted", files.GetFileDetails(id, "2").Tables[0].Rows[0]["STATUS"]);
            Assert.Equal(new[] { "20300120", "20300120" }, files.getPaymentLines("1", "1", payer.ToString(), "0").AsEnumerable().Select(r => r["SDP_Value_Date"].ToString()));
            string again = files.CreatePaymentFiles("1", "1", payer.ToString()).Split('#')[0];
            // Writing again makes a new file that holds the same two lines, found under the new
            // date.
            Assert.Equal(new object[] { first, second }, files.GetFileDetails(again, "20/01/2030", "2").Tables[1].AsEnumerable().Select(r => r["PAYMENT_LINE_ID"]));
            // Status 5 on the new file returns 1 and puts both lines back on the waiting list.
            Assert.Equal("1", files.UpdatePaymentFileStatus(again, "5", "4"));
            Assert.Equal(2, files.getPaymentLines("1", "1", payer.ToString(), "0").Rows.Count);
        }
    }
}
