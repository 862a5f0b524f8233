/*
 * Exercises the chart-of-accounts library against a live database. Each test builds its own
 * accounting company with NewBooks, puts a group and ledgers under the heads that company starts
 * with, and then checks pickers, financial years, vouchers, activities, transfer rules and
 * statements through the ids that come back. The books pair { company, year } goes into nearly
 * every call. Link turns a chart ledger id into the per-year link that vouchers post to and that
 * the voucher readers return. Every date is an offset from FirstYear made by Day, so the expected
 * strings move with today's date.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI.WebControls;
using Xunit;
using static BUSINESSLAYER.Tests.LookupsTests;

namespace BUSINESSLAYER.Tests
{
    public class CoaTests
    {
        /// <summary>
        /// xUnit creates a new CoaTests for each test, so no state on this instance carries from
        /// one test to another.
        /// </summary>
        private readonly Coa coa = new Coa();

        /// <summary>The start of a company's first financial year: the 1st of April today falls on or after.</summary>
        private static readonly DateTime FirstYear = new DateTime(DateTime.Today.Month < 4 ? DateTime.Today.Year - 1 : DateTime.Today.Year, 4, 1);

        /// <summary>
        /// Formats a date that lies `days` after FirstYear in day-first form, the form that the
        /// library's date parameters and text date columns use. For example, with FirstYear on 1
        /// April, Day(35) is 6 May and Day(70) is 10 June. The statement test relies on this,
        /// because it expects those two vouchers to fall in different months.
        /// </summary>
        private static string Day(int days)
        {
            return FirstYear.AddDays(days).ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// An accounting company (no job of the library makes one) and its first financial year, made
        /// by AddNewFinancialYear: { company, year }.
        /// </summary>
        internal static string[] NewBooks(string name, int icmCompany = 0)
        {
            // A zero icmCompany is written as SQL NULL, and the books then stand alone. Any other
            // value ties the books to a company made by ContractorsTests.NewCompany, and the first
            // test shows that the year picker also accepts that company's key.
            Db.Exec("INSERT INTO AC_COMPANY (CMP_NAME, ICM_CMP_ID) VALUES ('" + name + "', " + (icmCompany == 0 ? "NULL" : icmCompany.ToString()) + ")");
            // The company is found again by its name, so callers pass Db.Unique names in order to
            // reach the row just inserted.
            string company = Db.Scalar("SELECT CMP_ID_PK FROM AC_COMPANY WHERE CMP_NAME = '" + name + "'").ToString();
            new Coa().AddNewFinancialYear(company);
            // Right after AddNewFinancialYear the company has one year, so Rows[0] is that year.
            return new[] { company, new Coa().getMulti_Financial_Year(company).Rows[0]["F_Year_ID"].ToString() };
        }

        /// <summary>The accounts of the books' year at a level, as "id=name", through TreeView.</summary>
        private string[] Level(string[] books, int level)
        {
            // TreeView returns a reader. Table drains it, and each row becomes "id=name", the same
            // shape as the Ddl items, so results from the tree and from the pickers compare
            // directly.
            return Table(coa.TreeView(level, books[0], books[1])).AsEnumerable().Select(r => r["coa_id_pk"] + "=" + r["coa_name"]).ToArray();
        }

        private string Head(string[] books, string name)
        {
            // Single throws when no head, or more than one head, at level 0 carries that name.
            return Level(books, 0).Single(i => i.EndsWith("=" + name)).Split('=')[0];
        }

        /// <summary>A group under head "Assets" and a ledger in it, of account type 2 (bank): { group, ledger }.</summary>
        private string[] NewBank(string[] books, string group, string ledger, string balance = "100")
        {
            // The group goes under the Assets head with an empty description and a unique mapping
            // number. addGroup returns the new chart id as a string.
            string g = coa.addGroup(books[0], books[1], Head(books, "Assets"), group, group, "", Db.Unique("69"));
            // The ledger opens on the Dr side with the given balance and account type "2", and it
            // gets a unique mapping number of its own. The result is { group id, ledger id }.
            return new[] { g, coa.addLedger(books[0], books[1], g, ledger, ledger, "", "Dr", balance, "2", Db.Unique("M")) };
        }

        private static DataTable Table(SqlDataReader reader)
        {
            DataTable table = new DataTable();
            // DataTable.Load reads every row, and the using block then disposes the reader, so the
            // helpers hand back a detached table.
            using (reader) table.Load(reader);
            return table;
        }

        /// <summary>The ledger's link in the books' year, the value journals post to.</summary>
        private static string Link(string[] books, string ledger)
        {
            // get_Com_LedgerID maps a chart id to its row for one company year. The statements
            // test shows that it returns an empty string for an id it can't match, and the ledger
            // test shows the same after the ledger is deleted from those books.
            return Db.Closes(() => new Account_Reports().get_Com_LedgerID(ledger, books[0], books[1]));
        }

        [Fact]
        public void company_and_year_pickers_list_accounting_companies_and_their_years_by_either_company_key()
        {
            string name = Db.Unique("Books");
            // The formation company's int id becomes ICM_CMP_ID of the books, so both keys lead to
            // the same financial years.
            int icm = ContractorsTests.NewCompany(name);
            string[] books = NewBooks(name, icm);
            // Ddl comes from LookupsTests and gives each item as "value=text". The prompt comes
            // first, with value -1.
            string[] companies = Ddl(coa.populate_company);
            Assert.Equal("-1=-- Select Company  --", companies[0]);
            Assert.Contains(books[0] + "=" + name, companies);
            ListBox all = new ListBox();
            coa.populate_company_for_reports(all);
            Assert.Equal("-1=-- Select all company  --", Items(all)[0]);
            Assert.Contains(books[0] + "=" + name, Items(all));

            // A year is shown as "yearId=start - end", and the end is one day before the next 1
            // April. So a year starting on 1 April reads as ending on 31 March of the following
            // year.
            string[] years = { "-1=-- Select Financial Year --", books[1] + "=" + Day(0) + " - " + FirstYear.AddYears(1).AddDays(-1).ToString("dd/MM/yyyy") };
            Assert.Equal(years, Ddl(l => coa.populate_FinanacialYear(books[0], l)));
            // MasterPopulate takes the formation company's id instead of the accounting company's
            // id, and it gives the same list.
            Assert.Equal(years, Ddl(l => new MasterPopulate().populate_FinanacialYear(icm.ToString(), l)));
        }

        [Fact]
        public void financial_years_follow_on_and_only_the_latest_open_one_moves_its_end_and_books_close_in_order()
        {
            string[] books = NewBooks(Db.Unique("Years"));
            // A second call adds the next year. The assertions below show that it starts on
            // FirstYear plus one year.
            coa.AddNewFinancialYear(books[0]);
            // The years are ordered by id, so years[0] is the first year and years[1] is the one
            // just added.
            DataRow[] years = coa.getMulti_Financial_Year(books[0]).Rows.Cast<DataRow>().OrderBy(r => (int)r["F_Year_ID"]).ToArray();
            // The second year's own end is FirstYear plus two years less one day, so `end` moves
            // it 31 days later.
            string second = years[1]["F_Year_ID"].ToString(), end = FirstYear.AddYears(2).AddDays(30).ToString("dd/MM/yyyy");
            // The new year is OPEN, and img is 1 only on the latest year. The first year's img
            // drops to 0.
            Assert.Equal(new object[] { FirstYear.AddYears(1).ToString("dd/MM/yyyy"), "OPEN", 1, 0 },
                new[] { years[1]["Start_Date"], years[1]["status"], years[1]["img"], years[0]["img"] });

            // The first year is no longer the latest, so moving its end returns 0 even to a date
            // past its own year.
            Assert.Equal(0, coa.UpadteFinancialYear(books[0], books[1], Day(400)));
            // Day(300) comes before the second year's start date, so moving the end there is
            // refused.
            Assert.Equal(0, coa.UpadteFinancialYear(books[0], second, Day(300)));
            Assert.Equal(1, coa.UpadteFinancialYear(books[0], second, end));
            Assert.Equal(end, coa.FinanacialYearDetails(books[0], second).Tables[0].Rows[0]["End_Date"]);

            // Closing the second year while the first is still open returns -1, because years
            // close in order.
            Assert.Equal(-1, coa.closeFinancialYear(books[0], second));
            Assert.Equal(1, coa.closeFinancialYear(books[0], books[1]));
            // Closing a year that is already closed returns 0, where the first close returned 1.
            Assert.Equal(0, coa.closeFinancialYear(books[0], books[1]));
            Assert.Equal("CLOSED", coa.FinanacialYearDetails(books[0], books[1]).Tables[0].Rows[0]["status"]);
            // The year id belongs to different books, so the company and the year don't match and
            // 0 comes back.
            Assert.Equal(0, coa.UpadteFinancialYear(NewBooks(Db.Unique("Other"))[0], second, end));
        }

        [Fact]
        public void the_tree_gives_levels_details_paths_and_hierarchies_of_an_account()
        {
            string[] books = NewBooks(Db.Unique("Tree"));
            string group = Db.Unique("Banks"), ledger = Db.Unique("Lloyds");
            // The text "250.50" is stored and read back as the decimal 250.50m.
            string[] ids = NewBank(books, group, ledger, "250.50");
            // The head is at depth 0, the group at 1 and the ledger at 2, so the deepest level is
            // 2.
            Assert.Equal(2, Db.Closes(() => coa.MaxDepthLevel(books[0], books[1])));
            Assert.Equal(new[] { ids[1] + "=" + ledger }, Level(books, 2));

            // getGroupDetails takes the chart id with the company and year, and it joins the
            // per-year values (side, opening balance, link id) to the chart row and its parent's
            // name.
            DataRow row = Table(coa.getGroupDetails(int.Parse(ids[1]), books[0], books[1])).Rows[0];
            Assert.Equal(new object[] { ledger, group, "Dr", 250.50m, 2 }, new[] { row["COA_NAME"], row["PARENT_NAME"], row["COA_CMP_DR_CR"], row["COA_CMP_BAL_OPENING"], row["AC_ACC_TYPE_FK"] });
            Assert.Equal(Link(books, ids[1]), row["COA_CMP_ID_PK"].ToString());
            Assert.Equal(group, Table(coa.getGroupFromLedgerDetails(int.Parse(ids[1]))).Rows[0]["coa_name"]);

            // Get_Path joins the names from the head down to the account with the given separator.
            Assert.Equal("Assets/" + group + "/" + ledger, new Common().Get_Path(ids[1], "/"));
            // getHierarchy returns the account and all of its ancestors, and ordering by depth
            // gives head, group, ledger.
            Assert.Equal(new[] { "Assets", group, ledger }, Table(coa.getHierarchy(ids[1])).AsEnumerable().OrderBy(r => r["COA_DEPTH_LEVEL"]).Select(r => r["COA_NAME"].ToString()));
            // For a group, getHirMappingNo returns that group and the accounts beneath it, here
            // the group and its one ledger.
            Assert.Equal(new[] { ids[0], ids[1] }, Table(coa.getHirMappingNo(ids[0])).AsEnumerable().Select(r => r["COA_ID_PK"].ToString()).OrderBy(x => int.Parse(x)));
            // get_Heraricy reads the id out of a "#[id]" token and puts "->" after every name,
            // including the last one.
            Assert.Equal("Assets->" + group + "->" + ledger + "->", new Account_Reports().get_Heraricy("#[" + ids[1] + "]"));
            string mapping = Table(coa.getGroupDetails(int.Parse(ids[1]), books[0], books[1])).Rows[0]["COA_MAPPING_NO"].ToString();
            // getLedgerName gives "mapping name", with a single space between the two. Later tests
            // split on that space to get the mapping number.
            Assert.Equal(mapping + " " + ledger, Db.Closes(() => coa.getLedgerName(ids[1])));
        }

        [Fact]
        public void groups_are_added_renamed_listed_with_what_is_under_them_and_deleted_with_it()
        {
            string[] books = NewBooks(Db.Unique("Groups"));
            string name = Db.Unique("Debtors"), mapping = Db.Unique("12");
            // A top-level group is added with a description and a unique mapping number. sub is
            // created beneath it with an empty mapping number.
            string group = Db.Closes(() => coa.addGroup(books[0], books[1], Head(books, "Assets"), name, name, "Owed to us", mapping));
            string sub = coa.addGroup(books[0], books[1], group, name + " UK", "", "", "");
            string ledger = Db.Closes(() => coa.addLedger(books[0], books[1], sub, Db.Unique("Acme"), "", "", "Dr", "0", "5", ""));
            // A group name that is already in use is refused even under a different head, so names
            // are unique across the whole chart of these books.
            Assert.Equal("0", coa.addGroup(books[0], books[1], Head(books, "Income"), name, "", "", ""));
            // A mapping number that is already in use is refused in the same way.
            Assert.Equal("0", coa.addGroup(books[0], books[1], Head(books, "Income"), Db.Unique("Other"), "", "", mapping));
            // A ledger can't be a parent, so adding a group under one returns "0".
            Assert.Equal("0", coa.addGroup(books[0], books[1], ledger, Db.Unique("Under a ledger"), "", "", ""));

            // updateGroupDetails takes the year before the company, the reverse of addGroup, and
            // it returns "1" on a rename.
            Assert.Equal("1", Db.Closes(() => coa.updateGroupDetails(books[1], books[0], name + " (trade)", "Trade", "", group, mapping)));
            // Renaming the group to the name of its own sub-group clashes with an existing name,
            // so "0" comes back.
            Assert.Equal("0", coa.updateGroupDetails(books[1], books[0], name + " UK", "", "", group, mapping));
            Assert.Contains(group + "=" + name + " (trade)", Level(books, 1));
            // getParentIds returns the group and every account under it as a comma-joined list,
            // compared here in ascending numeric order.
            Assert.Equal(string.Join(",", new[] { group, sub, ledger }.OrderBy(int.Parse)), Db.Closes(() => coa.getParentIds(group, books[0], books[1])));

            // A head can't be deleted.
            Assert.Equal("0", coa.deleteGroup(Head(books, "Assets"), books[0], books[1]));
            // Deleting the group also takes its sub-group and ledger. MaxDepthLevel then falls to
            // 0, and getLedgerName finds nothing for the removed ledger.
            Assert.Equal("1", Db.Closes(() => coa.deleteGroup(group, books[0], books[1])));
            Assert.Equal(0, coa.MaxDepthLevel(books[0], books[1]));
            Assert.Equal("", coa.getLedgerName(ledger));
        }

        [Fact]
        public void ledgers_are_added_taken_into_other_books_changed_searched_and_deleted_unless_posted_to()
        {
            string[] books = NewBooks(Db.Unique("Ledgers")), other = NewBooks(Db.Unique("Sister"));
            string name = Db.Unique("Petty");
            string[] ids = NewBank(books, Db.Unique("Cash"), name, "40");
            // importLedger takes the year before the company. It brings a ledger of the chart into
            // other books with their own side and opening balance, and it returns the new link.
            string link = Db.Closes(() => coa.importLedger(other[1], other[0], "Cr", "15", ids[1]));
            Assert.Equal(Link(other, ids[1]), link);
            // A ledger that is already in those books can't be imported again, and a group id
            // can't be imported as a ledger.
            Assert.Equal("0", coa.importLedger(other[1], other[0], "Cr", "15", ids[1]));
            Assert.Equal("0", coa.importLedger(other[1], other[0], "Cr", "15", ids[0]));
            // Importing the ledger also brought its parent group into the other books at level 1.
            Assert.Contains(ids[0], Level(other, 1).Select(i => i.Split('=')[0]));

            // The update is keyed by both the chart id and the link. The two reads that follow
            // show the opening balance changing to 12.5 for the linked books, while the first
            // books keep 40.
            Assert.Equal("1", Db.Closes(() => coa.updateLedgerDetails(name + " box", "", "", "Cr", "12.5", ids[1], link, "")));
            DataRow row = Table(coa.getGroupDetails(int.Parse(ids[1]), other[0], other[1])).Rows[0];
            Assert.Equal(new object[] { name + " box", "Cr", 12.5m }, new[] { row["COA_NAME"], row["COA_CMP_DR_CR"], row["COA_CMP_BAL_OPENING"] });
            Assert.Equal(40m, Table(coa.getGroupDetails(int.Parse(ids[1]), books[0], books[1])).Rows[0]["COA_CMP_BAL_OPENING"]);

            // Runs mappingNoList with a name fragment, a mapping number and a side in the other
            // books. An empty argument is left out of the filter, as the calls below show.
            Func<string, string, string, string[]> search = (part, mapping, side) =>
                coa.mappingNoList(part, mapping, side, other[0], other[1]).Tables[0].AsEnumerable().Select(r => r["COA_ID_PK"].ToString()).ToArray();
            // A fragment that starts at the third character of the name still matches, so the
            // match isn't tied to the start of the name.
            Assert.Equal(new[] { ids[1] }, search(name.Substring(2), "", ""));
            // The side filter matches the "Cr" set by the import. "Dr" or an unknown mapping
            // number returns nothing.
            Assert.Equal(new[] { ids[1] }, search("", "", "Cr"));
            Assert.Empty(search(name, "", "Dr"));
            Assert.Empty(search("", "ZZ", ""));

            // An empty opening balance is accepted.
            string fees = coa.addLedger(books[0], books[1], ids[0], Db.Unique("Fees"), "", "", "Cr", "", "7", "");
            // countLedgerInTranDetails takes the chart id, not the link, and it counts voucher
            // lines over all books.
            Assert.Equal(0, coa.countLedgerInTranDetails(ids[1]));
            // addTransHeader takes the company, year, voucher type, date, debit link and amount,
            // and the credit links and amounts, and it returns the new header id.
            Assert.True(coa.addTransHeader(books[0], books[1], "1", "", "", Day(5), Link(books, ids[1]), "9", Link(books, fees), "9", "") > 0);
            Assert.Equal(1, Db.Closes(() => coa.countLedgerInTranDetails(ids[1])));
            // In the books where the ledger has been posted to, neither the ledger nor the group
            // holding it can be deleted.
            Assert.Equal("0", coa.deleteLedger(ids[1], books[0], books[1]));
            Assert.Equal("0", coa.deleteGroup(ids[0], books[0], books[1]));
            // The other books have no postings on their link, so the delete succeeds there and the
            // link disappears, while the chart ledger stays in the first books.
            Assert.Equal("1", Db.Closes(() => coa.deleteLedger(ids[1], other[0], other[1])));
            Assert.Equal("", Link(other, ids[1]));
            // Deleting it a second time from the same books returns "0".
            Assert.Equal("0", coa.deleteLedger(ids[1], other[0], other[1]));
        }

        [Fact]
        public void chart_pickers_offer_heads_parent_groups_account_types_ledgers_and_mapping_numbers()
        {
            // Db.Unique gives the two companies different names, so the pickers must tell them
            // apart.
            string[] books = NewBooks(Db.Unique("Pickers")), other = NewBooks(Db.Unique("Pickers"));
            string bankName = Db.Unique("HSBC");
            string[] bank = NewBank(books, Db.Unique("Bank"), bankName);
            string sales = coa.addLedger(books[0], books[1], bank[0], Db.Unique("Sales"), "", "", "Cr", "0", "7", "");
            string[] otherBank = NewBank(other, Db.Unique("Bank"), Db.Unique("Coutts"));

            // The heads take ids 1 to 4 after the prompt. Take(5) leaves out anything listed after
            // them.
            Assert.Equal(new[] { "-1=-- Select Group Head  --", "1=Assets", "2=Liabilities", "3=Income", "4=Expenses" }, Ddl(coa.Populate_Group_Head).Take(5));
            // In "Ledger" mode the parent picker offers only the group. In "Group" mode it also
            // offers the Assets head, so a group can go straight under a head.
            string[] forLedger = Ddl(l => coa.populate_Parent_Group(l, books[0], books[1], "Ledger", "1"));
            string[] forGroup = Ddl(l => coa.populate_Parent_Group(l, books[0], books[1], "Group", "1"));
            Assert.Equal("-1=-- Select Parent Group --", forLedger[0]);
            Assert.Equal(new[] { "-1", bank[0] }, forLedger.Select(i => i.Split('=')[0]));
            Assert.Equal(new[] { Head(books, "Assets"), bank[0] }, forGroup.Skip(1).Select(i => i.Split('=')[0]).OrderBy(int.Parse));
            // For head "4", which is Expenses in the list above, these are the account types
            // offered, after a prompt whose value is 0.
            Assert.Equal(new[] { "0=-- Select A/c Type --", "1=General", "8=Purchases", "9=Direct expenses", "10=Indirect expenses" }, Ddl(l => coa.populate_Account_Type(l, "4", "")));

            // The companies are passed as a comma-separated list. The picker merges the ledgers of
            // both but lists no groups.
            string[] both = Ddl(l => coa.populate_consolidated_ledgers(l, books[0] + "," + other[0]));
            Assert.Equal("0=-- Select Ledger  --", both[0]);
            Assert.Contains(bank[1], both.Select(i => i.Split('=')[0]));
            Assert.Contains(otherBank[1], both.Select(i => i.Split('=')[0]));
            Assert.DoesNotContain(bank[0], both.Select(i => i.Split('=')[0]));

            // populate_Ledger_JV gives links, not chart ids. With 1 it lists only the sales
            // ledger, and with 2 only the bank ledger.
            Assert.Equal(new[] { "0", Link(books, sales) }, Ddl(l => coa.populate_Ledger_JV(l, 1, books[0], books[1])).Select(i => i.Split('=')[0]));
            Assert.Equal(new[] { "0", Link(books, bank[1]) }, Ddl(l => coa.populate_Ledger_JV(l, 2, books[0], books[1])).Select(i => i.Split('=')[0]));
            // The mapping number is the part of getLedgerName before the first space.
            string mapping = coa.getLedgerName(bank[1]).Split(' ')[0];
            // The mapping picker uses the mapping number as the value and "mapping name" as the
            // text.
            Assert.Contains(mapping + "=" + mapping + " " + bankName, Ddl(coa.populate_Mapping_No_With_Name));
        }

        [Fact]
        public void a_voucher_is_posted_read_back_changed_and_listed()
        {
            string[] books = NewBooks(Db.Unique("Vouchers"));
            string[] bank = NewBank(books, Db.Unique("Bank"), Db.Unique("NatWest"));
            string fees = coa.addLedger(books[0], books[1], bank[0], Db.Unique("Fees"), "", "", "Cr", "0", "7", "");
            string vat = coa.addLedger(books[0], books[1], bank[0], Db.Unique("VAT"), "", "", "Cr", "0", "11", "");
            string b = Link(books, bank[1]), f = Link(books, fees), v = Link(books, vat);
            // The credit links and amounts are parallel comma lists: f receives 100 and v receives
            // 20, which together balance the debit of 120 on the bank.
            int receipt = coa.addTransHeader(books[0], books[1], "3", "", "Fees in", Day(10), b, "120", f + "," + v, "100,20", "");
            Assert.True(receipt > 0);
            // Type "3" numbers its vouchers RV/nnnn per books, so the first receipt in new books
            // is RV/0001.
            Assert.Equal("RV/0001", coa.getDocNo(receipt.ToString()).Tables[0].Rows[0]["DOC_NO"]);
            Assert.Equal(new[] { f + "=100.00", v + "=20.00" }, Table(coa.getTransDetails(receipt.ToString(), "Cr")).AsEnumerable().Select(r => r["COA_CMP_ID_PK"] + "=" + ((decimal)r["TDTL_AMT"]).ToString("0.00")));
            DataRow total = coa.getTransDetailsAmt(receipt.ToString(), "Cr").Tables[0].Rows[0];
            // The credit lines total 120 across 2 lines.
            Assert.Equal(new object[] { 120m, 2 }, new[] { total["TOTAL_AMT"], total["LINES"] });
            // getBankCashDetails picks out the bank line on the requested side. The receipt debits
            // the bank, so the "Cr" side is empty.
            Assert.Equal(new[] { b }, coa.getBankCashDetails(receipt.ToString(), "Dr").Tables[0].AsEnumerable().Select(r => r["COA_CMP_ID_PK"].ToString()));
            Assert.Empty(coa.getBankCashDetails(receipt.ToString(), "Cr").Tables[0].Rows);

            // updateJV rewrites the voucher in place and returns the same id. The new amounts
            // still balance, 100 + 10 = 110.
            Assert.Equal(receipt, coa.updateJV(receipt.ToString(), books[0], books[1], "3", "", "Fees in, corrected", Day(11), b, "110", f + "," + v, "100,10"));
            int journal = coa.addTransHeader(books[0], books[1], "1", "", "Move", Day(40), f, "5", v, "5", "");
            // With empty dates and type "0" every voucher of the books is listed in date order,
            // and the receipt shows its updated date and amount.
            DataTable list = coa.Journal_List(books[0], books[1], "", "", "0").Tables[0];
            Assert.Equal(new[] { "RV/0001 " + Day(11) + " 110.00", "JV/0001 " + Day(40) + " 5.00" },
                list.AsEnumerable().Select(r => r["DOC_NO"] + " " + r["THDR_DATE"] + " " + ((decimal)r["THDR_AMT"]).ToString("0.00")));
            // Between Day(20) and Day(60) only the journal fits type "1". The receipt on Day(11)
            // lies outside the range, so type "3" finds nothing.
            Assert.Equal(new[] { journal }, coa.Journal_List(books[0], books[1], Day(20), Day(60), "1").Tables[0].AsEnumerable().Select(r => (int)r["THDR_ID_PK"]));
            Assert.Empty(coa.Journal_List(books[0], books[1], Day(20), Day(60), "3").Tables[0].Rows);
        }

        [Fact]
        public void a_voucher_is_refused_unbalanced_outside_its_year_in_closed_books_or_on_another_companys_ledger()
        {
            string[] books = NewBooks(Db.Unique("Refused")), other = NewBooks(Db.Unique("Elsewhere"));
            string[] bank = NewBank(books, Db.Unique("Bank"), Db.Unique("Halifax"));
            string fees = coa.addLedger(books[0], books[1], bank[0], Db.Unique("Fees"), "", "", "Cr", "0", "7", "");
            string theirs = NewBank(other, Db.Unique("Bank"), Db.Unique("Monzo"))[1];
            string b = Link(books, bank[1]), f = Link(books, fees);
            // The debit is fixed at 50, so each case changes only the date, the ledgers or the
            // credit amount.
            Func<string, string, string, string, int> post = (date, dr, cr, crAmount) => coa.addTransHeader(books[0], books[1], "1", "", "", date, dr, "50", cr, crAmount, "");
            // A credit of 40 against a debit of 50 doesn't balance, so 0 comes back.
            Assert.Equal(0, post(Day(3), b, f, "40"));
            // Two credit ledgers given with a single amount are refused.
            Assert.Equal(0, post(Day(3), b, f + "," + f, "25"));
            // Day(400) lies past the year's end of FirstYear plus one year less one day.
            Assert.Equal(0, post(Day(400), b, f, "50"));
            Assert.Equal(0, post(Day(3), b, Link(other, theirs), "50"));
            // bank[0] is a group, and its link can't take a posting.
            Assert.Equal(0, post(Day(3), b, Link(books, bank[0]), "50"));
            int posted = post(Day(3), b, f, "50");
            Assert.True(posted > 0);
            // An update that doesn't balance, or that names other books, returns 0 and leaves the
            // voucher as it was.
            Assert.Equal(0, coa.updateJV(posted.ToString(), books[0], books[1], "1", "", "", Day(3), b, "50", f, "49"));
            Assert.Equal(0, coa.updateJV(posted.ToString(), other[0], other[1], "1", "", "", Day(3), b, "50", f, "50"));
            string t = Link(other, theirs);
            // In its own books a voucher can debit and credit the same ledger, as the two
            // identical lines read back below show.
            int elsewhere = coa.addTransHeader(other[0], other[1], "1", "", "", Day(3), t, "50", t, "50", "");
            Assert.Equal(0, coa.updateJV(elsewhere.ToString(), books[0], books[1], "1", "", "", Day(3), b, "50", f, "50"));
            // Updating an id that doesn't exist returns 0, and reading the lines of one gives an
            // empty table.
            Assert.Equal(0, coa.updateJV("99999999", books[0], books[1], "1", "", "", Day(3), b, "50", f, "50"));
            Assert.Equal(new[] { t, t }, Table(coa.getTransDetails(elsewhere.ToString(), "")).AsEnumerable().Select(r => r["COA_CMP_ID_PK"].ToString()));
            Assert.Empty(Table(coa.getTransDetails("99999999", "")).Rows);
            // Moving the year's end to Day(2), before the voucher posted on Day(3), returns 0.
            Assert.Equal(0, coa.UpadteFinancialYear(books[0], books[1], Day(2)));
            Assert.Equal(1, coa.closeFinancialYear(books[0], books[1]));
            // Once the books are closed, both new postings and updates are refused.
            Assert.Equal(0, post(Day(4), b, f, "50"));
            Assert.Equal(0, coa.updateJV(posted.ToString(), books[0], books[1], "1", "", "", Day(3), b, "50", f, "50"));
        }

        [Fact]
        public void activities_get_their_accounting_and_transaction_accounts()
        {
            string[] books = NewBooks(Db.Unique("Activities"));
            string[] bank = NewBank(books, Db.Unique("Bank"), Db.Unique("Barclays"));
            string fees = coa.addLedger(books[0], books[1], bank[0], Db.Unique("Fees"), "", "", "Cr", "0", "7", "");
            // The random base gives three consecutive activity ids (invoice, receipt, refund) that
            // are unlikely to clash with rows already in USER_ACTION_RIGHTS.
            int invoice = new Random().Next(1000000, 9000000), category = 0;
            string desc = "Invoice " + invoice, kind = Db.Unique("Services");
            Db.Exec("INSERT INTO USER_ACTION_RIGHTS (USER_ACTION_ID, ACTIVITY_DESC, IS_ACCOUNT_ACTIVITY) VALUES (" + invoice + ", '" + desc + "', 1), ("
                + (invoice + 1) + ", 'Receipt " + invoice + "', 1), (" + (invoice + 2) + ", 'Refund " + invoice + "', 1); INSERT INTO AC_MST_CATEGORY (DESCRIPTION) VALUES ('" + kind + "')");
            category = (int)Db.Scalar("SELECT AC_MST_CATEGORY_ID_PK FROM AC_MST_CATEGORY WHERE DESCRIPTION = '" + kind + "'");

            // With an empty id, CreateAccountMaster creates a master for the activity against the
            // group. The same call again returns 0, and passing the id updates that master and
            // returns the same id.
            int master = new Account().CreateAccountMaster("", invoice.ToString(), "Dr", bank[0], "1");
            Assert.True(master > 0);
            Assert.Equal(0, new Account().CreateAccountMaster("", invoice.ToString(), "Dr", bank[0], "1"));
            Assert.Equal(master, new Account().CreateAccountMaster(master.ToString(), invoice.ToString(), "Cr", bank[0], "2"));
            Assert.Equal(desc, Db.Closes(() => coa.getActivityName(master.ToString())));
            // A master on a ledger shows AM_IS_GROUP 0, and one made through
            // addActivityMasterAddEdit on a group shows 1.
            int receipt = coa.addActivityMaster((invoice + 1).ToString(), "Dr", bank[1], "2", category.ToString());
            int refund = coa.addActivityMasterAddEdit("1", "Cr", (invoice + 2).ToString(), bank[0], "1", "");
            // After account type "7" is set, activity_List shows it as "Sales". AM_IS_GROUP
            // follows the chart id given last: the ledger gives 0, and switching back to the group
            // gives 1.
            Assert.Equal(master, coa.updateActivityMaster(master.ToString(), bank[0], "7", category.ToString()));
            DataRow row = coa.activity_List(master.ToString()).Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { desc, "Cr", 1, "Sales", kind }, new[] { row["ACTIVITY_DESC"], row["AM_ACTION"], row["AM_IS_GROUP"], row["ACC_TYPE_DESC"], row["CATEGORY"] });
            Assert.Equal(0, coa.activity_List(receipt.ToString()).Tables[0].Rows[0]["AM_IS_GROUP"]);
            Assert.Equal(1, coa.activity_List(refund.ToString()).Tables[0].Rows[0]["AM_IS_GROUP"]);
            Assert.Equal(master, coa.updateActivityMaster(master.ToString(), bank[1], "7", category.ToString()));
            Assert.Equal(0, coa.activity_List(master.ToString()).Tables[0].Rows[0]["AM_IS_GROUP"]);
            Assert.Equal(master, new Account().CreateAccountMaster(master.ToString(), invoice.ToString(), "Cr", bank[0], "2"));
            Assert.Equal(1, coa.activity_List(master.ToString()).Tables[0].Rows[0]["AM_IS_GROUP"]);

            // The activity ids and chart ids are parallel comma lists, and three pairs return 3.
            // Lists of unequal length are refused with 0.
            Assert.Equal(3, coa.updateTranActivity(master + "," + master + "," + receipt, bank[1] + "," + fees + "," + bank[1]));
            Assert.Equal(0, coa.updateTranActivity(master + "," + receipt, bank[1]));
            Assert.Equal(1, Db.Closes(() => coa.updateTranActivity(master.ToString(), fees)));
            // After the single-pair call, the main ids of the master hold only the fees ledger.
            Assert.Equal(fees, coa.getTranAccMainIDS(master.ToString()).Tables[0].Rows[0]["GROUP_LEDGER_IDS"]);
            Assert.Equal(new[] { bank[1] }, coa.getTranAccMstRel(receipt.ToString()).Tables[0].AsEnumerable().Select(r => r["coa_id_pk"].ToString()));
            Assert.Contains(master + "=" + fees, coa.trans_activity_list().Tables[0].AsEnumerable().Select(r => r["AM_ID_PK"] + "=" + r["TRANS_COA_ID"]));

            // accGroupDetails with 1 lists groups and with 0 lists ledgers, each after its own
            // prompt.
            string[] groups = Ddl(l => coa.accGroupDetails(l, 1)), ledgers = Ddl(l => coa.accGroupDetails(l, 0));
            Assert.Equal("-1=-- Select Group --", groups[0]);
            Assert.Contains(bank[0], groups.Select(i => i.Split('=')[0]));
            Assert.Equal("-1=-- Select Ledger --", ledgers[0]);
            Assert.DoesNotContain(bank[0], ledgers.Select(i => i.Split('=')[0]));
            // accTransactionLedgerDetails lists the ledgers directly under the given group.
            Assert.Equal(new[] { "-1", bank[1], fees }, Ddl(l => coa.accTransactionLedgerDetails(l, bank[0])).Select(i => i.Split('=')[0]).OrderBy(int.Parse));
            Assert.Contains(bank[0], Ddl(l => coa.populate_Activity_Parent_Group(l, "Ledger", "1")).Select(i => i.Split('=')[0]));
            Assert.Contains(category + "=" + kind, Ddl(coa.populate_Activity_Category));
        }

        [Fact]
        public void auto_transfer_rules_are_saved_once_a_label_listed_by_company_and_deleted()
        {
            string[] books = NewBooks(Db.Unique("Transfers"));
            string[] bank = NewBank(books, Db.Unique("Bank"), Db.Unique("Santander"));
            // An empty id creates a rule and returns its id. A second rule with the same label is
            // refused, and passing the id updates the match text.
            int rule = coa.UpdateAutoTransferDetails("", "Card fees", "CARD FEE", "Card charges", bank[1], books[0], "2");
            Assert.True(rule > 0);
            Assert.Equal(0, coa.UpdateAutoTransferDetails("", "Card fees", "FEE", "", bank[1], books[0], "2"));
            Assert.Equal(rule, coa.UpdateAutoTransferDetails(rule.ToString(), "Card fees", "CARD", "", bank[1], books[0], "2"));
            // The single row shows the updated match text "CARD" and the ledger of the rule.
            DataRow row = coa.GetAutoTransferDetails(books[0], "1").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "Card fees", "CARD", bank[1] }, new[] { row["LABEL"], row["TYPE_MATCH"], row["COA_ID_FK"].ToString() });
            // The first delete reports SUCCESS 1, and deleting the same rule again reports 0.
            Assert.Equal(1, coa.DeleteTransferDetail(rule.ToString(), "3").Rows[0]["SUCCESS"]);
            Assert.Equal(0, coa.DeleteTransferDetail(rule.ToString(), "3").Rows[0]["SUCCESS"]);
            Assert.Empty(coa.GetAutoTransferDetails(books[0], "1").Rows);
        }

        [Fact]
        public void expense_bank_revenue_and_vat_pickers_offer_their_ledgers_and_keep_the_one_in_use()
        {
            string[] books = NewBooks(Db.Unique("Expenses"));
            string groupName = Db.Unique("Bank");
            string[] bank = NewBank(books, groupName, Db.Unique("Metro"));
            string travel = coa.addLedger(books[0], books[1], bank[0], Db.Unique("Travel"), "", "", "Dr", "0", "10", "");
            string sales = coa.addLedger(books[0], books[1], bank[0], Db.Unique("Sales"), "", "", "Cr", "0", "7", "");
            string vat = coa.addLedger(books[0], books[1], bank[0], Db.Unique("VAT"), "", "", "Cr", "0", "11", "");
            Func<string[], string[]> values = items => items.Select(i => i.Split('=')[0]).ToArray();

            Assert.Contains(bank[0] + "=" + groupName, Ddl(coa.ExpenceGroups));
            // Before any expense uses a ledger, every ledger under the group is offered after the
            // -1 prompt.
            Assert.Equal(new[] { "-1", bank[1], travel, sales, vat }.OrderBy(int.Parse), values(Ddl(l => coa.ExpenceLedgers(l, bank[0], ""))).OrderBy(int.Parse));
            // Linking travel to an expense drops it from the expense picker, unless it is passed
            // as the current value, which keeps it offered.
            new Setup().UpdateExpenseDetails("0", Db.Unique("Travel"), "T", "1", int.Parse(bank[0]), int.Parse(travel), "");
            Assert.DoesNotContain(travel, values(Ddl(l => coa.ExpenceLedgers(l, bank[0], ""))));
            Assert.Contains(travel, values(Ddl(l => coa.ExpenceLedgers(l, bank[0], travel))));
            // This picker lists the same four ledgers with no prompt.
            Assert.Equal(new[] { bank[1], travel, sales, vat }.OrderBy(int.Parse), values(Ddl(l => coa.CmpBankFinancialLedgers(l, bank[0], ""))).OrderBy(int.Parse));

            // The revenue list includes sales and travel (passed as the current value) but not
            // vat, and the VAT list includes vat but not sales.
            string[] revenue = values(Ddl(l => coa.CompanyRevenewLedger(l, travel))), taxes = values(Ddl(l => coa.CompanyVatLedger(l, "")));
            Assert.Contains(sales, revenue);
            Assert.Contains(travel, revenue);
            Assert.DoesNotContain(vat, revenue);
            Assert.Contains(vat, taxes);
            Assert.DoesNotContain(sales, taxes);
            string mapping = Table(coa.getGroupDetails(int.Parse(bank[0]), books[0], books[1])).Rows[0]["COA_MAPPING_NO"].ToString();
            // The text of the bank-group picker is "[ -mapping ] name".
            Assert.Contains(bank[0] + "=[ -" + mapping + " ] " + groupName, Ddl(coa.cmpFinancialBankGroup));
        }

        [Fact]
        public void ledger_statements_run_by_month_day_and_voucher_from_the_opening_balance()
        {
            string[] books = NewBooks(Db.Unique("Statements"));
            string[] bank = NewBank(books, Db.Unique("Bank"), Db.Unique("Nationwide"), "100");
            string fees = coa.addLedger(books[0], books[1], bank[0], Db.Unique("Fees"), "", "", "Cr", "0", "7", "");
            string b = Link(books, bank[1]), f = Link(books, fees);
            // From an opening of 100 Dr: +50 on Day(35), -30 on Day(36) and +5 on Day(70). The
            // first two fall in one month and the third in the next.
            coa.addTransHeader(books[0], books[1], "3", "", "In", Day(35), b, "50", f, "50", "");
            coa.addTransHeader(books[0], books[1], "2", "", "Out", Day(36), f, "30", b, "30", "");
            coa.addTransHeader(books[0], books[1], "3", "", "In", Day(70), b, "5", f, "5", "");
            Func<DataTable, string, string[]> rows = (t, first) => t.AsEnumerable().Select(r => r[first] + " " + Money(r["DEBIT"]) + "/" + Money(r["CREDIT"]) + " " + Money(r["BALANCE"]) + r["DR_CR"]).ToArray();
            string may = FirstYear.AddDays(35).ToString("MMMM yyyy"), june = FirstYear.AddDays(70).ToString("MMMM yyyy");

            // Mode "1" gives the opening balance in Tables[0] and one row per month with a running
            // balance in Tables[1]: 100 + 50 − 30 = 120 Dr, then 120 + 5 = 125 Dr.
            DataSet months = coa.acc_main_reports("1", books[0], bank[1], "", "", "", "", "0", books[1], "0");
            Assert.Equal("100.00Dr", Money(months.Tables[0].Rows[0]["OPENING"]) + months.Tables[0].Rows[0]["DR_CR"]);
            Assert.Equal(new[] { may + " 50.00/30.00 120.00Dr", june + " 5.00/0.00 125.00Dr" }, rows(months.Tables[1], "PERIOD"));
            // With the last argument "1", each month nets its credits against its debits: 50 − 30
            // gives 20.00/0.00.
            Assert.Equal(may + " 20.00/0.00 120.00Dr", rows(coa.acc_main_reports("1", books[0], bank[1], "", "", "", "", "0", books[1], "1").Tables[1], "PERIOD")[0]);
            // For the group with "1" in the eighth argument, the report has 12 rows, one for each
            // month of the year.
            Assert.Equal(12, coa.acc_main_reports("1", books[0], bank[0], "", "", "", "", "1", books[1], "0").Tables[1].Rows.Count);
            // Mode "2" gives daily rows between the two dates. Day(35) falls before the start, so
            // it is carried into the balance, and Day(70) falls after the end.
            Assert.Equal(new[] { Day(36) + " 0.00/30.00 120.00Dr" }, rows(coa.acc_main_reports("2", books[0], bank[1], Day(36), Day(60), "", "", "0", books[1], "0").Tables[1], "PERIOD"));
            Assert.Equal(new[] { Day(35) + " 50.00/0.00 150.00Dr", Day(36) + " 0.00/30.00 120.00Dr" },
                rows(coa.acc_main_reports("3", books[0], bank[1], Day(35), "", "", "", "0", books[1], "0").Tables[1], "PERIOD"));

            // The detail report opens at Day(36) with 100 + 50 = 150 Dr, then lists each voucher
            // with its running balance.
            DataSet detail = coa.acc_details_reports(books[0], bank[1], Day(36), "", "", "", "0", books[1], "0");
            Assert.Equal("150.00Dr", Money(detail.Tables[0].Rows[0]["OPENING"]) + detail.Tables[0].Rows[0]["DR_CR"]);
            Assert.Equal(new[] { "PV/0001 0.00/30.00 120.00Dr", "RV/0002 5.00/0.00 125.00Dr" }, rows(detail.Tables[1], "DOC_NO"));
            // PARTICULARS names the ledger on the other side of the voucher in getLedgerName form.
            Assert.Equal(coa.getLedgerName(fees), detail.Tables[1].Rows[0]["PARTICULARS"]);
            Assert.Equal("", new Account_Reports().get_Com_LedgerID("x", books[0], books[1]));
        }

        private static string Money(object amount)
        {
            // The cast throws unless the column holds a boxed decimal.
            return ((decimal)amount).ToString("0.00");
        }

        [Fact]
        public void dates_are_compared_day_first_as_the_condition_says()
        {
            // compareDate reads both dates day first, so 01/02 is 1 February, later than 31
            // January. It returns 1 when the condition holds and 0 when it doesn't, and an empty
            // date gives 0.
            Assert.Equal(1, coa.compareDate("01/02/2024", "31/01/2024", ">"));
            Assert.Equal(0, coa.compareDate("01/02/2024", "31/01/2024", "<="));
            Assert.Equal(1, coa.compareDate("05/03/2024", "05/03/2024", ">="));
            Assert.Equal(0, coa.compareDate("", "05/03/2024", "<"));
        }
    }
}
