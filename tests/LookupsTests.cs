/*
 * Integration tests that fill MasterPopulate's drop-down and list-box lookups from the database,
 * and exercise UploadTemplate's template, sheet and document handling. Each test first creates
 * rows with Db.Unique names, through Setup, other test classes' helpers or raw SQL via Db. It then
 * fills a fresh list control and checks its items, flattened to "value=text" strings. Because the
 * names are unique, Contains assertions can run on shared tables without clashing with rows left
 * by other tests. The upload tests set session objects before the calls that read them, and they
 * create and delete temporary files.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;
using Xunit;

namespace BUSINESSLAYER.Tests
{
    public class LookupsTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own
        /// MasterPopulate.
        /// </summary>
        private readonly MasterPopulate lists = new MasterPopulate();

        /// <summary>The list's items as "value=text".</summary>
        internal static string[] Items(ListControl list)
        {
            // One string checks both the stored key and the shown label; for example, an item with
            // Value "7" and Text "Earlier" becomes "7=Earlier". Item order is kept, so index and
            // Assert.Equal checks also test the list's order.
            return list.Items.Cast<ListItem>().Select(i => i.Value + "=" + i.Text).ToArray();
        }

        /// <summary>
        /// Gives each populate call a new, empty DropDownList so only that call's items are seen.
        /// Method groups pass straight in, and lambdas adapt overloads that need extra arguments.
        /// </summary>
        internal static string[] Ddl(Action<DropDownList> populate)
        {
            DropDownList list = new DropDownList();
            populate(list);
            return Items(list);
        }

        /// <summary>
        /// Same as Ddl, for methods that fill a ListBox.
        /// </summary>
        private static string[] Box(Action<ListBox> populate)
        {
            ListBox list = new ListBox();
            populate(list);
            return Items(list);
        }

        /// <summary>
        /// Returns the wanted column of the single row whose column, as text, equals value. Single
        /// throws when no row or several rows match, which is why callers search on unique names.
        /// </summary>
        private static string Find(DataTable table, string column, string value, string wanted)
        {
            return table.AsEnumerable().Single(r => r[column].ToString() == value)[wanted].ToString();
        }

        /// <summary>
        /// The save call's result isn't used, so the generated id is read back by searching the
        /// payment details on the unique name.
        /// </summary>
        private static string NewPaymentType(string name, string shortName)
        {
            new Setup().UpdatePaymentDetails("0", name, shortName, "1");
            return Find(new Setup().getPaymentDetails(name, ""), "NAME", name, "PAYMENT_TYPES_ID");
        }

        /// <summary>A bank account of a sub-contractor (call type "4") or a contractor ("5").</summary>
        private static string NewBank(string callType, int ownerId, string bank, string account, string active = "1")
        {
            // Returned as a string so it can be concatenated straight into the expected
            // "value=text" items.
            return BankTests.NewAccount(callType, ownerId, bank, account, active).ToString();
        }

        [Fact]
        public void countries_and_nationalities_list_the_active_countries_with_the_default_country_selected()
        {
            string name = Db.Unique("Land");
            new Setup().UpdatedgridCountry("0", name, name + "ish", "1");
            string id = Find(new Setup().getCountry().Tables[0], "NAME", name, "COUNTRY_ID");
            DropDownList countries = new DropDownList();
            lists.Populate_CountryList(countries);
            // The selected item must be the "0" placeholder, which proves the list's default
            // selection.
            Assert.Equal("0=-- Select Country --", Items(countries)[countries.SelectedIndex]);
            Assert.Contains(id + "=" + name, Items(countries));
            // The nationality list reuses the country id, but its text is the second name passed
            // to UpdatedgridCountry.
            Assert.Contains(id + "=" + name + "ish", Ddl(lists.Populate_Nationality));
            new Setup().UpdateCountryStatus(null, id);
            // After UpdateCountryStatus with a null status and the id, the country must drop out
            // of the list.
            Assert.DoesNotContain(id + "=" + name, Ddl(lists.Populate_CountryList));
        }

        [Fact]
        public void expense_types_are_listed_by_both_expense_lists()
        {
            string name = Db.Unique("Travel");
            // UpdateExpenseDetails returns the new id directly, so no lookup by name is needed
            // here.
            int id = new Setup().UpdateExpenseDetails("0", name, "TR", "1", 0, 0, "");
            Assert.Contains(id + "=" + name, Ddl(lists.Populate_ExpenseType));
            Assert.Contains(id + "=" + name, Ddl(lists.Populate_InvoiceExpenseType));
        }

        [Fact]
        public void payment_types_are_listed_from_both_masters_by_short_name()
        {
            string name = Db.Unique("Faster"), shortName = Db.Unique("FP");
            // Populate_PaymentType shows the short name, not the full name, against the id found
            // by NewPaymentType.
            Assert.Contains(NewPaymentType(name, shortName) + "=" + shortName, Ddl(lists.Populate_PaymentType));
            // This save goes to the second master, whose returned id is the value that
            // Populate_PaymentTypes must show with the same short name.
            int other = new Setup().Save_Edit_PaymentTypes(0, name, shortName, 1, 2, 1.5, 3.25, 1);
            Assert.Contains(other + "=" + shortName, Ddl(lists.Populate_PaymentTypes));
        }

        [Fact]
        public void a_payment_line_is_offered_the_cheque_types_or_the_other_types_when_its_bank_account_is_active()
        {
            string cheque = Db.Unique("Cheque"), bacs = Db.Unique("Bacs");
            string chequeId = NewPaymentType(cheque, cheque), bacsId = NewPaymentType(bacs, bacs);
            string bank = NewBank("4", SubContractorTests.NewSub(Db.Unique("Pat")), "Bank", Db.Unique("9"));

            // A second argument of 1 with an empty bank must offer the cheque type and not the
            // other one. 0 with an active bank account id must do the reverse.
            string[] byCheque = Ddl(l => lists.Populate_PaymentType_For_CreatePaymetLine(l, 1, ""));
            Assert.Contains(chequeId + "=" + cheque, byCheque);
            Assert.DoesNotContain(bacsId + "=" + bacs, byCheque);
            string[] byBank = Ddl(l => lists.Populate_PaymentType_For_CreatePaymetLine(l, 0, bank));
            Assert.Contains(bacsId + "=" + bacs, byBank);
            Assert.DoesNotContain(chequeId + "=" + cheque, byBank);

            // A pre-filled list shows what happens when the bank argument is "0".
            DropDownList kept = new DropDownList();
            kept.Items.Add(new ListItem("Earlier", "7"));
            lists.Populate_PaymentType_For_CreatePaymetLine(kept, 0, "0");
            // After the call the list still holds only the earlier item, so that case neither
            // clears the list nor adds types.
            Assert.Equal(new[] { "7=Earlier" }, Items(kept));
        }

        [Fact]
        public void the_bank_accounts_of_an_owner_are_listed_active_only_in_the_lists_and_all_in_the_table()
        {
            int owner = ContractorsTests.NewContractor(Db.Unique("Banked"));
            string current = Db.Unique("1"), old = Db.Unique("2");
            string currentId = NewBank("5", owner, "Barclays", current);
            // The second account has an empty bank name and is saved with active "0", so it tests
            // two things: inactive filtering and text without a bank name.
            string oldId = NewBank("5", owner, "", old, "0");

            string[] active = Ddl(l => lists.Populate_Bank_Id(l, owner));
            // Drop-down text is "bank-account", for example "Barclays-" followed by the account
            // number, and only the active account appears.
            Assert.Contains(currentId + "=Barclays-" + current, active);
            Assert.DoesNotContain(active, i => i.StartsWith(oldId + "="));
            // Populate_Bank shows just the bank name against the same account id.
            Assert.Contains(currentId + "=Barclays", Ddl(l => lists.Populate_Bank(l, owner)));
            DataTable all = lists.Populate_Bank_Id(owner);
            // The DataTable overload returns inactive accounts too. With an empty bank name,
            // BANK_VAL is the bare account number with no hyphen.
            Assert.Equal(old, Find(all, "BANK_ID", oldId, "BANK_VAL"));
            Assert.Equal("Barclays-" + current, Find(all, "BANK_ID", currentId, "BANK_VAL"));
        }

        [Fact]
        public void a_company_offers_its_active_paying_accounts_to_pay_from()
        {
            int company = ContractorsTests.NewCompany(Db.Unique("Payer"));
            string paying = Db.Unique("3"), receiving = Db.Unique("4"), plain = Db.Unique("5");
            string payingId = BankTests.NewOwnAccount(company, "Lloyds", paying, "1").ToString();
            string plainId = BankTests.NewOwnAccount(company, "", plain, "1").ToString();
            BankTests.NewOwnAccount(company, "Lloyds", receiving, "0");
            // A placeholder comes first, then accounts as "bank - number", or just the number when
            // the bank name is empty. The account saved with "0" is not offered. Assert.Equal
            // fixes the order, so the plain account's item must come before the Lloyds one even
            // though it was created second.
            Assert.Equal(new[] { "0=-- Select Account --", plainId + "=" + plain, payingId + "=Lloyds - " + paying },
                Ddl(l => lists.Populate_Payee_Account(l, company.ToString())));
        }

        [Fact]
        public void contractors_are_listed_active_and_by_the_agencies_a_sub_contractor_works_for()
        {
            string name = Db.Unique("Agency");
            int id = ContractorsTests.NewContractor(name), sub = SubContractorTests.NewSub(Db.Unique("Ann"));
            // The text adds " CON" and the id padded to five digits; for example, id 42 gives
            // "Agency… CON00042".
            Assert.Contains(id + "=" + name + " CON" + id.ToString("00000"), Ddl(lists.Populate_Contractor));
            new SubContractor().Insert_Sub_Contractor_Work_Agency(sub, id, "K1", "30", 5, 1, 0.5, 2, 1, true);
            // The value packs the contractor id, "~", the work code "K1" and "^", while the text
            // is only the contractor's name.
            Assert.Equal(new[] { "0=-- Select Contractor --", id + "~K1^=" + name },
                Ddl(l => lists.Populate_Contractor_forSubContractor(l, sub.ToString())));
            // After Contractor_Status_Update the contractor must be gone from the active list.
            new Contractor().Contractor_Status_Update(id.ToString());
            Assert.DoesNotContain(Ddl(lists.Populate_Contractor), i => i.StartsWith(id + "="));
        }

        [Fact]
        public void sub_contractors_are_listed_by_name_with_their_registration_number_agency_and_ir35()
        {
            string first = Db.Unique("Bea"), agency = Db.Unique("Agency");
            int id = SubContractorTests.NewSub(first, middle: "Jo"), contractor = ContractorsTests.NewContractor(agency);
            int plain = SubContractorTests.NewSub(Db.Unique("Cy"));
            // The registration number is "SUB" plus the id padded to five digits, for example
            // "SUB00042".
            string number = "SUB" + id.ToString("00000");
            new SubContractor().Insert_Sub_Contractor_Work_Agency(id, contractor, "K7", "30", 5, 1, 0.5, 2, 1, true);
            int second = ContractorsTests.NewContractor(agency + "B");
            // Linking the same sub-contractor to a second agency with code "M2" must yield a
            // second item in the company list.
            new SubContractor().Insert_Sub_Contractor_Work_Agency(id, second, "M2", "30", 5, 1, 0.5, 2, 1, true);
            // Only this sub-contractor goes through SaveData, which is what separates it from
            // plain in the IR35 list below.
            new SubContractor().SaveData(id, 1, 0, 0, 1, "", "", "", "", "");

            // Two name orders are checked: "surname, first middle number" here, and "first middle
            // surname number" for payment lines.
            Assert.Contains(id + "=Lee, " + first + " Jo " + number, Ddl(lists.Populate_SubContractor));
            Assert.Contains(id + "=" + first + " Jo Lee " + number, Ddl(lists.Populate_SubContractor_PaymentLine));
            string[] agencies = Ddl(lists.Populate_Company_SubContractor);
            // One item per agency link, with the value "subId^code#contractorId~agencyName" and
            // the text "surname, first middle".
            Assert.Contains(id + "^K7#" + contractor + "~" + agency + "=Lee, " + first + " Jo", agencies);
            Assert.Contains(id + "^M2#" + second + "~" + agency + "B=Lee, " + first + " Jo", agencies);
            string[] ir35 = Ddl(lists.Populate_IR35_SubContractor);
            Assert.Contains(id + "=" + first + " Jo Lee", ir35);
            // The sub-contractor never passed through SaveData must not be offered in the IR35
            // list.
            Assert.DoesNotContain(ir35, i => i.StartsWith(plain + "="));
        }

        [Fact]
        public void contract_rules_and_their_units_are_listed_the_units_under_placeholder_00()
        {
            string rule = Db.Unique("Timesheet"), unit = Db.Unique("Hour");
            new Setup().UpdateContractRulesDetails("0", rule, "1");
            new Setup().UpdateContractRulesUnitDetails("0", unit, "1");
            string ruleId = Find(new Setup().getContracRules().Tables[0], "NAME", rule, "CONTRACT_RULES_ID");
            string unitId = Find(new Setup().getContracRulesUnit(unit, ""), "NAME", unit, "CONTRACT_RULE_UNIT_ID");
            Assert.Contains(ruleId + "=" + rule, Ddl(lists.populate_Contract_Rule));
            string[] units = Ddl(lists.Populate_Contract_Rule_Unit);
            // This list's placeholder uses "00" as its value, not "0" or "-1".
            Assert.Equal("00=-- Select Contract Rule Unit --", units[0]);
            Assert.Contains(unitId + "=" + unit, units);
        }

        [Fact]
        public void deductions_are_listed_active_under_placeholder_minus_1_and_all_in_the_list_box()
        {
            string name = Db.Unique("Tools");
            new Setup().InsertUpdateDeductions("0", name, "1", "10", "2", "1");
            string id = Find(new Setup().Bind_DeductionGrid(name, ""), "NAME", name, "DEDUCTIONS_ID");
            string[] names = Ddl(lists.Populate_DeductionName);
            // The deduction placeholder's value is "-1".
            Assert.Equal("-1=-- Select Deduction --", names[0]);
            Assert.Contains(id + "=" + name, names);
            // After UpdateDeductionStatus with "1", the deduction must leave the drop-down, yet
            // the list box below still lists it. So only the drop-down filters on status.
            new Setup().UpdateDeductionStatus(id, "1");
            Assert.DoesNotContain(id + "=" + name, Ddl(lists.Populate_DeductionName));
            Assert.Contains(id + "=" + name, Box(lists.Populate_Deduction));
        }

        [Fact]
        public void occupations_note_subjects_and_starter_packs_are_listed()
        {
            string job = Db.Unique("Welder"), subject = Db.Unique("Holiday"), doc = Db.Unique("Contract");
            new Setup().UpdateOccupationDetails("0", job, "1");
            new Setup().UpdateNotesSubjectDetails("0", subject, "1");
            new Setup().Add_Starter(doc, doc + " terms", "Body", "1", "0");
            Assert.Contains(Find(new Setup().getOccupation(job, ""), "NAME", job, "OCCUPATION_ID") + "=" + job, Ddl(lists.Populate_Occupation));
            Assert.Contains(Find(new Setup().getNotesSubject(subject, ""), "NOTES_SUBJECT_NAME", subject, "NOTES_SUBJECT_ID") + "=" + subject,
                Ddl(lists.Populate_Subject));
            // The starter pack's text is the second argument (doc + " terms"), not the document
            // name. Its id is read with raw SQL keyed on the unique document name.
            Assert.Contains(Db.Scalar("SELECT STARTER_PACK_ID FROM MST_STARTERPACK WHERE DOCUMENT_NAME = '" + doc + "'") + "=" + doc + " terms",
                Ddl(lists.Populate_StarterPack));
        }

        [Fact]
        public void suppliers_are_listed_by_both_supplier_lists()
        {
            string name = Db.Unique("Desks");
            int id = Db.Closes(() => new Supplier().InsertUpdateSupplier("", name, "1 Mill Lane", "", "", "Hull", "HU2", "", "0200", "", "", "", "", "", "", "1", "", "0"));
            Assert.Contains(id + "=" + name, Ddl(lists.Populate_Supplier));
            // The overload that takes 99 as a second argument must still include the new supplier.
            Assert.Contains(id + "=" + name, Ddl(l => lists.Populate_Supplier(l, 99)));
        }

        [Fact]
        public void companies_and_invoicing_companies_are_listed()
        {
            string name = Db.Unique("Holdings"), invoicing = Db.Unique("Invoicing");
            int id = ContractorsTests.NewCompany(name);
            // AddInvoicingCompanyInformation returns the invoicing company's id, which the
            // invoicing list must show with the invoicing name.
            int inv = new CompanyInformation().AddInvoicingCompanyInformation(id, invoicing, "02/02/2022", "99", "1 Dock", "", "Hull", "", "HU3",
                "0100", "", "inv@company.example", "1", "", "", "GB9", "T9", "", "0", 0, "", "", "", "", "", "");
            Assert.Contains(id + "=" + name, Ddl(lists.Populate_Company));
            // The same company must also appear in the payment-company ListBox.
            Assert.Contains(id + "=" + name, Box(lists.Populate_PaymentCompanyList));
            Assert.Contains(inv + "=" + invoicing, Ddl(lists.Populate_Invoicing_Company));
        }

        [Fact]
        public void staff_users_are_listed_active_by_category_and_by_advance_rights()
        {
            string staff = Db.Unique("st"), agent = Db.Unique("ag"), left = Db.Unique("lf");
            int staffId = UsersTests.NewUser(staff, "pw", "1"), agentId = UsersTests.NewUser(agent, "pw", "4");
            int leftId = UsersTests.NewUser(left, "pw", "1");
            // change_Status on this user must keep it out of Populate_User below.
            new Setup().change_Status(leftId.ToString());

            // Populate_Users text is the user name, two spaces, then the surname stored by
            // NewUser. The user created with category "4" must be absent from it.
            Assert.Contains(staffId + "=" + staff + "  Ann", Ddl(lists.Populate_Users));
            Assert.DoesNotContain(agentId + "=" + agent + "  Ann", Ddl(lists.Populate_Users));
            string[] users = Ddl(lists.Populate_User);
            // Two placeholders lead: "-1" to select and "0" for all.
            Assert.Equal(new[] { "-1=-- Select User --", "0=-- All --" }, users.Take(2));
            // Here the text is comma-joined with a trailing comma, and both categories appear.
            Assert.Contains(staffId + "=" + staff + ",Ann,", users);
            Assert.Contains(agentId + "=" + agent + ",Ann,", users);
            Assert.DoesNotContain(leftId + "=" + left + ",Ann,", users);

            // After get_Update_Rights for "Payments", the agent must appear in the advance-right
            // list and the staff user, granted nothing, must not.
            new Setup().get_Update_Rights(agentId.ToString(), "", "127", "Payments", "1", 1, "", "");
            Assert.Contains(agentId + "=" + agent + "  Ann", Ddl(lists.Populate_Users_Advance_Right));
            Assert.DoesNotContain(staffId + "=" + staff + "  Ann", Ddl(lists.Populate_Users_Advance_Right));
        }

        [Fact]
        public void vat_rates_and_currencies_are_listed()
        {
            string rule = Db.Unique("Standard"), land = Db.Unique("Land"), money = Db.Unique("Dollar");
            new Setup().UpdateVATRules("0", rule, "17.5", "S", "1");
            string rate = Find(new Setup().getVATRules().Tables[0], "NAME", rule, "VAT_RATE_ID");
            // The rate saved as "17.5" is shown with two decimals, as "17.50".
            Assert.Contains(rate + "=17.50", Ddl(lists.Populate_VatRate));
            // The invoice list uses the formatted rate itself as the value as well as the text.
            Assert.Contains("17.50=17.50", Ddl(lists.Populate_VatRate_Invoice));
            new Setup().UpdatedgridCountry("0", land, "", "1");
            // The currency is tied to a country created just for it, found back by its unique
            // name.
            new Setup().UpdateCurrencyDetails("0", Find(new Setup().getCountry().Tables[0], "NAME", land, "COUNTRY_ID"), money, "CD", "1");
            Assert.Contains(Find(new Setup().getCurrency().Tables[0], "NAME", money, "CURRENCY_ID") + "=" + money, Ddl(lists.Populate_CurtrencyList));
        }

        [Fact]
        public void account_groups_and_account_activities_are_listed_those_mapped_left_out_when_adding()
        {
            string group = Db.Unique("Assets"), ledger = Db.Unique("Cash");
            // One row is a group (COA_IS_GROUP 1) and one is a ledger (COA_IS_GROUP 0). The group
            // list must take only the first.
            Db.Exec("INSERT INTO AC_COA (COA_NAME, COA_IS_GROUP) VALUES ('" + group + "', 1), ('" + ledger + "', 0)");
            string[] groups = Ddl(lists.Populate_COA_Group);
            Assert.Contains(Db.Scalar("SELECT COA_ID_PK FROM AC_COA WHERE COA_NAME = '" + group + "'") + "=" + group, groups);
            Assert.DoesNotContain(groups, i => i.EndsWith("=" + ledger));

            // A random id between 1,000,000 and 9,000,000 keeps these raw rows apart from other
            // runs. Each is used as the invoice, and the id plus 1 as the receipt.
            int action = new Random().Next(1000000, 9000000);
            // Only the receipt activity is referenced by an AC_MASTER row, which is what
            // Populate_Add_Activity_List must leave out.
            Db.Exec("INSERT INTO USER_ACTION_RIGHTS (USER_ACTION_ID, ACTIVITY_DESC, IS_ACCOUNT_ACTIVITY) VALUES (" + action + ", 'Invoice "
                + action + "', 1), (" + (action + 1) + ", 'Receipt " + action + "', 1); INSERT INTO AC_MASTER (AM_ACTIVITY_ID_FK) VALUES (" + (action + 1) + ")");
            string invoice = action + "=Invoice " + action, receipt = (action + 1) + "=Receipt " + action;
            string[] all = Ddl(lists.Populate_Activity_List), adding = Ddl(lists.Populate_Add_Activity_List);
            Assert.Contains(invoice, all);
            Assert.Contains(receipt, all);
            Assert.Contains(invoice, adding);
            Assert.DoesNotContain(receipt, adding);
        }

        [Fact]
        public void the_financial_years_of_a_company_are_found_through_its_accounting_company()
        {
            int company = ContractorsTests.NewCompany(Db.Unique("Books"));
            // The accounting company points back to the company through ICM_CMP_ID, which the
            // financial-year lookups follow.
            Db.Exec("INSERT INTO AC_COMPANY (CMP_NAME, ICM_CMP_ID) VALUES ('Books', " + company + ")");
            object books = Db.Scalar("SELECT CMP_ID_PK FROM AC_COMPANY WHERE ICM_CMP_ID = " + company);
            // The second year runs from 30 days ago to 300 days ahead, so it always spans today.
            string from = DateTime.Today.AddDays(-30).ToString("dd/MM/yyyy"), to = DateTime.Today.AddDays(300).ToString("dd/MM/yyyy");
            // One year is closed (books flag 1) and the other is open and spans today.
            Db.Exec("INSERT INTO AC_CMP_FINANCIAL_YEAR (CMP_FYEAR_CMP_FK, CMP_FYEAR_DATE_START, CMP_FYEAR_DATE_END, CMP_FYEAR_IS_BOOKS_CLOSED) VALUES ("
                + books + ", '01/04/2020', '31/03/2021', 1), (" + books + ", '" + from + "', '" + to + "', 0)");
            string[] years = Ddl(l => lists.populate_FinanacialYear(company.ToString(), l));
            Assert.StartsWith("-1=", years[0]);
            // Item text is "start - end" in dd/MM/yyyy, with the closed 2020/21 year first.
            Assert.Equal(new[] { "01/04/2020 - 31/03/2021", from + " - " + to }, years.Skip(1).Select(i => i.Split('=')[1]));
            // The year ids are taken from the item values, so later lookups need no SQL.
            string current = years[2].Split('=')[0], closed = years[1].Split('=')[0];

            // getSelectedFinanacialYear must return exactly one row: the year that is both open
            // and spanning today.
            Assert.Equal(current, lists.getSelectedFinanacialYear(company.ToString()).Rows.Cast<DataRow>().Single()["cmp_fyear_id_pk"].ToString());
            DataRow detail = lists.FinanacialYearDetails(company.ToString(), closed).Tables[0].Rows.Cast<DataRow>().Single();
            // FinanacialYearDetails must report the closed year's dates and the status "CLOSED".
            Assert.Equal(new object[] { "01/04/2020", "31/03/2021", "CLOSED" }, new[] { detail["Start_Date"], detail["End_Date"], detail["status"] });

            string other = ContractorsTests.NewCompany(Db.Unique("NoBooks")).ToString();
            // A company with no accounting company gets only the placeholder and empty tables, not
            // an error.
            Assert.Equal(new[] { "-1=-- Select Financial Year --" }, Ddl(l => lists.populate_FinanacialYear(other, l)));
            Assert.Empty(lists.getSelectedFinanacialYear(other).Rows);
            Assert.Empty(lists.FinanacialYearDetails(other, closed).Tables[0].Rows);
        }

        /// <summary>
        /// match_standard reads the headers of the "ExcelTest" table, so each header becomes one
        /// column of that table.
        /// </summary>
        private static DataSet Sheet(params string[] headers)
        {
            DataSet ds = new DataSet();
            DataTable table = ds.Tables.Add("ExcelTest");
            foreach (string header in headers) table.Columns.Add(header);
            return ds;
        }

        [Fact]
        public void an_import_template_is_saved_for_a_contractor_read_back_and_its_sheet_written()
        {
            // Signs in a web user so the session objects used below exist.
            WebHost.SignedIn();
            string name = Db.Unique("Importer");
            int contractor = ContractorsTests.NewContractor(name);
            Assert.Contains(contractor + "=" + name, Ddl(lists.Populate_Template_Contractor));
            // Assert.Equal fixes the order: the placeholder first, then items sorted by text
            // rather than by id.
            Assert.Equal(new[] { "0=-- Select Column Name --", "3=Amount", "6=Period end date", "5=Rate", "1=Sub-contractor code",
                "2=Sub-contractor name", "4=Units" }, Ddl(lists.PopulateRunTimeColumns));

            Label label = new Label();
            UploadTemplate upload = new UploadTemplate();
            // Column ids and mapping names are parallel comma lists, and a trailing comma is
            // accepted. After the save, the contractor must leave Populate_Template_Contractor.
            Assert.True(upload.save_Template(new StringBuilder("3,1,2,"), contractor, new StringBuilder("Pay,Code,Who,"), label));
            Assert.Equal("Template saved successfully", label.Text);
            Assert.DoesNotContain(contractor + "=" + name, Ddl(lists.Populate_Template_Contractor));

            ((Contractor_Info_Session)User_Sessions.GetSession("Contractor_Info_Session")).ContractorId = contractor.ToString();
            Assert.Equal(new[] { "Pay", "Code", "Who" }, upload.return_ColName().Tables[0].AsEnumerable().Select(r => r["MAPPING_COLUMN_NAME"]));
            ((Invoicing_Info_Session)User_Sessions.GetSession("Invoicing_Info_Session")).CONTRACTORID = contractor;
            using (var excel = upload.download_Excel())
            {
                Assert.True(excel.Read());
                Assert.Equal("IMPORT_TEMPLATE_" + contractor + ".xls", excel["EXCELPATH"]);
            }
            string path = Path.Combine(Path.GetTempPath(), "IMPORT_TEMPLATE_" + contractor + ".xls");
            Assert.Equal(path, upload.WriteInExcelFile("Pay,Code,Who", path));
            // The written file holds a "[Sheet1]" line, then the headers upper-cased and
            // tab-separated.
            Assert.Equal(new[] { "[Sheet1]", "PAY\tCODE\tWHO" }, File.ReadAllLines(path));
            // All three template columns are present in the sheet, so match_standard returns "".
            Assert.Equal("", Db.Closes(() => upload.match_standard(Sheet("PAY", "CODE", "WHO", "UNITS"))));
            File.Delete(path);
        }

        [Fact]
        public void a_template_with_a_column_chosen_twice_is_refused_and_a_read_only_sheet_is_not_rewritten()
        {
            int contractor = ContractorsTests.NewContractor(Db.Unique("Twice"));
            Label label = new Label();
            // A column id chosen twice ("1,1") is refused, with a message on the label.
            Assert.False(new UploadTemplate().save_Template(new StringBuilder("1,1"), contractor, new StringBuilder("A,B"), label));
            Assert.Equal("Select a Column once only", label.Text);
            label.Text = "";
            // Two ids with only one name are refused without setting any message.
            Assert.False(new UploadTemplate().save_Template(new StringBuilder("1,2"), contractor, new StringBuilder("A"), label));
            Assert.Equal("", label.Text);
            // Both refusals leave the contractor without a template, so it is still listed.
            Assert.Contains(Ddl(lists.Populate_Template_Contractor), i => i.StartsWith(contractor + "="));

            string path = Path.Combine(Path.GetTempPath(), Db.Unique("locked") + ".xls");
            File.WriteAllText(path, "kept");
            File.SetAttributes(path, FileAttributes.ReadOnly);
            // For a read-only target, WriteInExcelFile returns "R" and leaves the file's content
            // untouched.
            Assert.Equal("R", new UploadTemplate().WriteInExcelFile("A,B", path));
            Assert.Equal("kept", File.ReadAllText(path));
            // The read-only flag is cleared first, because File.Delete throws on a read-only file.
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }

        [Fact]
        public void a_saved_template_is_replaced_and_an_uploaded_sheet_must_hold_three_of_its_columns()
        {
            WebHost.SignedIn();
            int contractor = ContractorsTests.NewContractor(Db.Unique("Checked"));
            UploadTemplate upload = new UploadTemplate();
            ((Invoicing_Info_Session)User_Sessions.GetSession("Invoicing_Info_Session")).CONTRACTORID = contractor;
            // With no template saved yet, match_standard returns "".
            Assert.Equal("", upload.match_standard(Sheet("ANY")));

            Assert.True(upload.save_Template(new StringBuilder("1,2"), contractor, new StringBuilder("Old,Gone"), new Label()));
            // The second save replaces the first ("Old" and "Gone" no longer appear), and the
            // surrounding spaces in " Pay " are trimmed.
            Assert.True(upload.save_Template(new StringBuilder("3,1,2,4"), contractor, new StringBuilder(" Pay , Code,Who,Hours"), new Label()));
            // Mode 1 returns every mapping in the order it was saved, with its standard column id.
            using (var columns = upload.getCollName("", 1))
            {
                Assert.Equal(new[] { "Pay=3", "Code=1", "Who=2", "Hours=4" },
                    columns.Cast<IDataRecord>().Select(r => r["MAPPING_COLUMN_NAME"] + "=" + r["COLUMN_ID_PK"]).ToArray());
            }
            // Mode 3 with a mapping name returns its standard column name: "Hours" was saved
            // against id 4, which is "Units".
            using (var column = upload.getCollName("Hours", 3))
            {
                Assert.True(column.Read());
                Assert.Equal("Units", column["COLUMN_NAME"]);
            }
            // Matching ignores case and trailing spaces ("pay " matches "Pay"), and three of the
            // four template columns are enough.
            Assert.Equal("", upload.match_standard(Sheet("pay ", "CODE", "Who")));
            // With only two matches, the result is the template names each followed by "~", then
            // "$", then the sheet headers each followed by "!". Here that gives
            // "Pay~Code~Who~Hours~" + "$" + "PAY!CODE!NET!".
            Assert.Equal("Pay~Code~Who~Hours~$PAY!CODE!NET!", upload.match_standard(Sheet("PAY", "CODE", "NET")));
        }

        [Fact]
        public void documents_uploaded_for_a_contractor_are_saved_listed_counted_and_the_latest_shown()
        {
            string name = Db.Unique("Docs"), contractor = ContractorsTests.NewContractor(name).ToString();
            UploadTemplate upload = new UploadTemplate();
            // With no documents uploaded, Show_UploadedFile returns "".
            Assert.Equal("", upload.Show_UploadedFile(contractor, new Label()));
            // The save's first table reports a positive SUCCESS value. The document is saved with
            // "1", which IS_MAS_DOC later shows.
            Assert.True((int)upload.Save_UploadedFile("terms.pdf", "Terms", "1_terms.pdf", "/docs/", "1", contractor).Tables[0].Rows[0]["SUCCESS"] > 0);
            upload.Save_UploadedFile("rates.pdf", "Rates", "2_rates.pdf", "/docs/", "0", contractor);

            // The latest upload is the one shown.
            Assert.Equal("rates.pdf", upload.Show_UploadedFile(contractor, new Label()));
            DataTable files = upload.Get_UploadedFile(contractor).Tables[0];
            // Files are listed newest first, so the document saved with "1" is the second row.
            Assert.Equal(new object[] { "rates.pdf", "terms.pdf" }, files.AsEnumerable().Select(r => r["FILE_NAME"]));
            Assert.Equal(1, files.Rows[1]["IS_MAS_DOC"]);
            DataRow found = upload.Get_Contractor_List(name).Tables[0].Rows.Cast<DataRow>().Single();
            // The contractor search by name reports the two saved documents.
            Assert.Equal(new object[] { Convert.ToInt32(contractor), 2 }, new[] { found["CONTRACTOR_ID"], found["DOCUMENTS"] });
        }
    }
}
