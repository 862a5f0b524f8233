/*
 * Drives Bank, BankHoliday and CIS_Deduction through the same calls the pages make, on companies,
 * sub-contractors and names each test creates first. The tests treat an id above 0 as a successful
 * save and 0 as a refusal. NewAccount and NewOwnAccount fix every argument but the few a test
 * varies. NewDeduction builds a payment line that carries one deduction, which the CIS batch tests
 * then gather, pay and delete.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using Xunit;

namespace BUSINESSLAYER.Tests
{
    public class BankTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own Bank.
        /// </summary>
        private readonly Bank bank = new Bank();

        /// <summary>
        /// An account saved as the bank page saves one: call type "4" a sub-contractor's, "5" a
        /// contractor's, "6" a company's.
        /// </summary>
        internal static int NewAccount(string callType, int masterId, string bankName, string account, string active = "1",
            string sortCode = "", string roll = "", string bic = "")
        {
            // The account number also forms the SWIFT value and the account name, so different
            // numbers give accounts that differ in those fields too.
            return new Bank().SaveBankDetails("", masterId.ToString(), "1", sortCode, "SWIFT" + account, bic, "1", "1", "0", "Acc " + account,
                bankName, account, roll, bankName + " House", "High St", "", "Leeds", "LS1", "", active, callType);
        }

        /// <summary>An account of the business's own, saved for a company as its bank page saves one.</summary>
        internal static int NewOwnAccount(int companyId, string bankName, string account, string paying, string bankType = "1",
            string sortCode = "", string isDefault = "0")
        {
            return new Bank().SaveCompanyBankDetails(companyId.ToString(), "", bankType, sortCode, "", "", "1", "1", "1", "1", paying,
                "Own " + account, bankName, account, "", "", "", "", "", "", "", isDefault, "14", "7", "M-7", "Ann", "0100", "", "");
        }

        private static string[] Column(DataTable table, string column)
        {
            // A NULL cell converts to "", so absent values compare as empty strings.
            return table.AsEnumerable().Select(r => r[column].ToString()).ToArray();
        }

        [Fact]
        public void an_owners_accounts_are_saved_kept_apart_by_kind_of_owner_listed_and_deleted()
        {
            int sub = SubContractorTests.NewSub(Db.Unique("Ann")), agency = ContractorsTests.NewContractor(Db.Unique("Agency"));
            WebHost.SignedIn();
            Bank_Info_Session state = (Bank_Info_Session)User_Sessions.GetSession("Bank_Info_Session");
            // A fresh session's bank state holds "-1", and saving with that id creates a new
            // account.
            Assert.Equal("-1", state.BANK_ID);
            int id = bank.SaveBankDetails(state.BANK_ID, sub.ToString(), "1", "12-34-56", "BARCGB22", "B1", "True",
                "0", "0", "Ann Lee", "Barclays", "11112222", "R-1", "1 Bank St", "", "", "Leeds", "LS1", "", "1", "4");
            Assert.True(id > 0);
            state.BANK_ID = id.ToString();
            // GetSession hands back the object the session keeps, so setting BANK_ID on it is seen
            // by the next GetSession.
            Assert.Equal(id.ToString(), ((Bank_Info_Session)User_Sessions.GetSession("Bank_Info_Session")).BANK_ID);
            // The same account number and sort code for the same sub-contractor is refused, even
            // under another bank name; an owner id that does not exist is refused too.
            Assert.Equal(0, NewAccount("4", sub, "Other", "11112222", "1", "12-34-56"));
            Assert.Equal(0, NewAccount("4", -5, "Nobody", "1"));

            // Saving with an existing id updates that row and returns the same id. The single row
            // that follows shows an inactive account is still listed for its owner.
            Assert.Equal(id, bank.SaveBankDetails(state.BANK_ID, sub.ToString(), "1", "12-34-56", "", "", "1", "0", "0", "Ann Lee", "Lloyds",
                "11112222", "", "", "", "", "", "", "", "0", "4"));
            DataRow row = bank.GetBankDetails(sub.ToString(), "1").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "Lloyds", 1, 0, "11112222" }, new[] { row["BANK_NAME"], row["CHAPS"], row["ISACTIVE"], row["ACC_NUMBER"] });

            int agencyAccount = NewAccount("5", agency, "HSBC", Db.Unique("7"));
            // Owner kind "2" lists the contractor's accounts and kind "1" does not, so accounts of
            // different kinds of owner stay apart.
            Assert.Equal(new[] { agencyAccount.ToString() }, Column(bank.GetBankDetails(agency.ToString(), "2"), "BANK_ID"));
            Assert.DoesNotContain(agencyAccount.ToString(), Column(bank.GetBankDetails(agency.ToString(), "1"), "BANK_ID"));
            // The sub-contractor's account cannot be saved again under the contractor as a kind
            // "5" owner.
            Assert.Equal(0, bank.SaveBankDetails(id.ToString(), agency.ToString(), "", "", "", "", "", "", "", "", "Taken", "1", "", "", "", "", "",
                "", "", "1", "5"));

            bank.Delete_Bank(id.ToString(), "7");
            // After Delete_Bank, no row is listed for that owner.
            Assert.Empty(bank.GetBankDetails(sub.ToString(), "1").Rows);
        }

        [Fact]
        public void own_accounts_are_saved_for_a_company_edited_searched_and_offered_as_bank_and_type()
        {
            int company = ContractorsTests.NewCompany(Db.Unique("Payer"));
            string number = Db.Unique("5"), loose = Db.Unique("6");
            int first = NewOwnAccount(company, "RBSI", number, "1", "2", "16-01", "1");
            int second = NewOwnAccount(company, "Coutts", Db.Unique("8"), "0", "1", "", "1");
            // The own-account rules match the owner rules: a repeated account number and sort code
            // for a company gets 0, and so does an unknown company.
            Assert.Equal(0, NewOwnAccount(company, "Again", number, "1", "2", "16-01"));
            Assert.Equal(0, NewOwnAccount(-5, "Nobody", Db.Unique("9"), "1"));

            // The update trims its text, so " 16-01 " is stored as "16-01" and " Wages " as
            // "Wages".
            Assert.Equal(first, bank.SaveInternalBankDetails(first.ToString(), "2", " 16-01 ", "", "", "1", "1", " Wages ", "RBSI", number, "", "", "",
                "", "", "", "", "1", "3", "8"));
            DataRow row = bank.Show_InternalBankDetails(first.ToString(), 13).Rows[0];
            Assert.Equal(new object[] { company, "Wages", "16-01", 1, 0 }, new[] { row["COMPANY_ID"], row["ACC_NAME"], row["SORT_CODE"], row["PAYING"], row["IS_DEFAULT"] });
            // Row order is not relied on; the ids are sorted numerically before comparing.
            Assert.Equal(new[] { first.ToString(), second.ToString() }, Column(bank.Show_InternalBank_List(company.ToString(), 10), "BANK_ID").OrderBy(x => int.Parse(x)));

            int free = bank.SaveInternalBankDetails("", "1", "", "", "", "0", "1", loose, "Bank " + loose, loose, "", "", "", "", "", "", "", "0", "3", "8");
            Assert.True(free > 0);
            // A search by account number with "0" finds the account just saved, and the same
            // search with "1" finds nothing.
            Assert.Equal(new[] { free.ToString() }, Column(bank.SearchInternalBankDetails("", loose, "", "", "0", "9"), "BANK_ID"));
            Assert.Empty(bank.SearchInternalBankDetails("", loose, "", "", "1", "9").Rows);
            // BANK_VALUE joins the account id and its bank type with a comma; the first account,
            // saved with type "2", gives its id followed by ",2".
            Assert.Contains(first + "," + "2", Column(bank.GetBankList(), "BANK_VALUE"));

            bank.Delete_Bank(second.ToString(), "15");
            // Deleting one account leaves the company's other own account listed.
            Assert.Equal(new[] { first.ToString() }, Column(bank.Show_InternalBank_List(company.ToString(), 10), "BANK_ID"));
        }

        [Fact]
        public void the_lookups_offer_active_companies_and_countries_and_every_active_deduction_but_CIS()
        {
            string name = Db.Unique("Firm"), land = Db.Unique("Land"), loan = Db.Unique("Loan");
            int company = ContractorsTests.NewCompany(name);
            Assert.Contains(company + "=" + name, bank.Get_CompanyList().AsEnumerable().Select(r => r["COMPANY_ID"] + "=" + r["NAME"]));
            new CompanyInformation().UpdateCompanyStatus(null, company.ToString());
            // Once UpdateCompanyStatus has run with null, the company drops out of the list.
            Assert.DoesNotContain(company.ToString(), Column(bank.Get_CompanyList(), "COMPANY_ID"));
            new Setup().UpdatedgridCountry("0", land, land + "ish", "1");
            Assert.Contains(land, Column(bank.Get_CountryList(), "NAME"));

            new Setup().InsertUpdateDeductions("0", loan, "1", "10", "2", "1");
            DropDownList list = new DropDownList();
            new CIS_Deduction().Populate_Deduction_exceptCIS(list);
            string[] items = list.Items.Cast<ListItem>().Select(i => i.Value + "=" + i.Text).ToArray();
            // The list opens with the "0" placeholder, holds the new deduction, and leaves out
            // CIS, whose id is 1.
            Assert.Equal("0=-- Select Deduction --", items[0]);
            Assert.Contains(loan, items.Select(i => i.Split('=')[1]));
            Assert.DoesNotContain("1=CIS", items);
        }

        [Fact]
        public void bank_holidays_are_saved_once_listed_by_month_in_date_order_and_deleted_by_id_or_date()
        {
            BankHoliday holidays = new BankHoliday();
            int christmas = Db.Closes(() => holidays.save_Holidays("25/12/2031"));
            int boxing = holidays.save_Holidays("26/12/2031");
            int newYear = holidays.save_Holidays("01/01/2032");
            Assert.True(christmas > 0 && boxing > 0 && newYear > 0);
            Assert.Equal(0, Db.Closes(() => holidays.save_Holidays("25/12/2031")));
            // A date saved a second time is refused with 0, and so is 31 February, which does not
            // exist.
            Assert.Equal(0, holidays.save_Holidays("31/02/2031"));

            DataTable december = holidays.list_saved_holidays(2031, 12).Tables[0];
            Assert.Equal(new[] { "25/12/2031", "26/12/2031" }, Column(december, "HOLIDAY_DATE"));
            // Dates come back as dd/MM/yyyy, and DAY_NAME is the weekday: 25 December 2031 falls
            // on a Thursday.
            Assert.Equal("Thursday", december.Rows[0]["DAY_NAME"]);
            string[] all = Column(holidays.list_holidays().Tables[0], "HOLIDAY_DATE");
            // The full list is in date order, not text order: 26/12/2031 comes before 01/01/2032,
            // although "01" sorts first as text.
            Assert.True(Array.IndexOf(all, "26/12/2031") < Array.IndexOf(all, "01/01/2032"));

            Assert.Equal(1, Db.Closes(() => holidays.delete_Holidays(christmas.ToString(), "25/12/2031")));
            Assert.Equal(0, Db.Closes(() => holidays.delete_Holidays(christmas.ToString(), "25/12/2031")));
            // Deleting again by the same id and date removes nothing and returns 0. With an empty
            // id, the date alone picks the holiday.
            Assert.Equal(1, holidays.delete_Holidays("", "26/12/2031"));
            Assert.Empty(holidays.list_saved_holidays(2031, 12).Tables[0].Rows);
        }

        /// <summary>A deduction taken from 100 of the sub-contractor's pay by a payment line, made by Payment.Create_Payment_Line.</summary>
        private static void NewDeduction(int company, int sub, int deduction, decimal amount, string date)
        {
            PaymentLineTests.World w = new PaymentLineTests.World { Company = company, Co = company.ToString(), Sub = sub, Su = sub.ToString() };
            w.Contractor = ContractorsTests.NewContractor(Db.Unique("Agency"));
            int item = PaymentLineTests.Authorised(w, Db.Unique("INV"), 200, 100m);
            DataTable deductions = new Payment().Get_Table_For_Create_PaymentLine("TEMP_SUB_CONTRACTOR_PAYMENT_LINE_DEDUCTION");
            // The values follow the column order of the table Get_Table_For_Create_PaymentLine
            // returns. The final 100 is the gross amount the deduction is taken from.
            deductions.Rows.Add(item, deduction, amount, sub, DateTime.ParseExact(date, "dd/MM/yyyy", null), 1, 100m);
            // The line pays what is left after the deduction: a deduction of 20 leaves 80.
            Assert.Equal(1, PaymentLineTests.Build(w, PaymentLineTests.Row(PaymentLineTests.Lines(), w, 100m - amount, 1, item, 100m - amount, 0, amount), deductions));
        }

        [Fact]
        public void cis_deductions_of_a_period_are_batched_per_sub_contractor_paid_and_kept_from_deletion()
        {
            int company = ContractorsTests.NewCompany(Db.Unique("Books"));
            int ann = SubContractorTests.NewSub(Db.Unique("Ann")), bob = SubContractorTests.NewSub(Db.Unique("Bob"));
            NewDeduction(company, ann, 1, 20, "10/05/2033");
            NewDeduction(company, ann, 1, 5, "31/05/2033");
            NewDeduction(company, ann, 1, 9, "01/06/2033");
            // Ann has 20 and 5 in May and 9 on 1 June, and Bob has 30 in May, all under deduction
            // 1, named CIS.
            NewDeduction(company, bob, 1, 30, "12/05/2033");
            CIS_Deduction cis = new CIS_Deduction();
            DataRow due = cis.Show_CISDeduction("9", "01/05/2033", "31/05/2033", ann.ToString(), company).Rows.Cast<DataRow>().Single();
            // Ann's two May deductions add to 20 + 5 = 25. Their gross amounts of 100 each give
            // 200, and her June deduction is left out.
            Assert.Equal(new object[] { 25m, 200m, "CIS" }, new[] { due["DEDUCTION_AMOUNT"], due["GROSS_AMOUNT"], due["DEDUCTION_NAME"] });
            // The same query for a company with no deductions returns nothing.
            Assert.Empty(cis.Show_CISDeduction("9", "01/05/2033", "31/05/2033", ann.ToString(), company + 100000).Rows);

            string name = Db.Unique("May");
            int batch = cis.saveBatch("", ann.ToString(), "0", name, "11", "01/05/2033", "31/05/2033");
            Assert.True(batch > 0);
            // A second batch with the same name is refused.
            Assert.Equal(0, cis.saveBatch("", bob.ToString(), "0", name, "11", "01/05/2033", "31/05/2033"));
            Assert.Equal(0, cis.saveBatch("", ann.ToString(), batch.ToString(), "", "11", "", ""));
            // Adding Bob with the amount "29.50" returns the batch id. Adding Ann to a batch she
            // is already in returns 0.
            Assert.Equal(batch, cis.saveBatch("29.50", bob.ToString(), batch.ToString(), "", "11", "", ""));
            // With no dates given, only Ann's June 9.00 is still outside a batch.
            Assert.Equal(new[] { "9.00" }, Column(cis.Show_CISDeduction("9", "", "", ann.ToString(), 0), "DEDUCTION_AMOUNT"));

            DataRow listed = cis.Show_BatchList("20/05/2033", "").Rows.Cast<DataRow>().Single(r => (int)r["BATCH_ID"] == batch);
            // The batch lists two sub-contractors and 25 + 29.50 = 54.50 still unpaid. It is found
            // by a date inside its period.
            Assert.Equal(new object[] { name, 2, 54.5m, 0 }, new[] { listed["BATCH_NAME"], listed["SUB_CONTRACTORS"], listed["AMOUNT"], listed["IS_PAID"] });
            Assert.DoesNotContain(batch.ToString(), Column(cis.Show_BatchList_exceptCIS("", ""), "BATCH_ID"));
            DataRow dates = cis.Get_Dates(batch.ToString()).Rows[0];
            Assert.Equal(new object[] { "01/05/2033", "31/05/2033" }, dates.ItemArray);
            // Get_Dates gives the period's start and end as text; for a null batch it returns no
            // rows.
            Assert.Empty(cis.Get_Dates(null).Rows);

            DataSet shown = cis.Show_CISBatch(batch.ToString(), "13", company, "", "");
            Assert.Equal(new[] { "25.00", "29.50" }, Column(shown.Tables[1], "AMOUNT").OrderBy(x => x));
            Assert.Empty(shown.Tables[2].Select("SUB_CONTRACTOR_ID = " + ann));
            // The batch view's third table lists a sub-contractor's deductions outside the batch;
            // with June dates, Ann's 9.00 appears.
            Assert.Equal("9.00", Column(cis.Show_CISBatch(batch.ToString(), "13", company, "01/06/2033", "30/06/2033").Tables[2], "DEDUCTION_AMOUNT").Single());

            Assert.Equal(batch, cis.Pay_Batch("25", ann.ToString(), batch.ToString(), name, "16"));
            Assert.Equal(0, cis.Pay_Batch("25", ann.ToString(), batch.ToString(), name, "16"));
            // Paying Ann a second time is refused, and a batch with any payment made cannot be
            // deleted.
            Assert.Equal(0, cis.Delete_Batch(batch.ToString()));
            Assert.Equal(batch, cis.Pay_Batch("", bob.ToString(), batch.ToString(), name, "16"));
            // Once both sub-contractors are paid, the batch reads as paid.
            Assert.Equal(1, cis.Show_BatchList("", "").Select("BATCH_ID = " + batch)[0]["IS_PAID"]);
        }

        [Fact]
        public void other_deductions_go_into_their_own_batches_which_give_them_back_when_deleted()
        {
            int company = ContractorsTests.NewCompany(Db.Unique("Books"));
            int sub = SubContractorTests.NewSub(Db.Unique("Cy"));
            string loan = Db.Unique("Loan");
            new Setup().InsertUpdateDeductions("0", loan, "1", "10", "2", "1");
            // The new deduction's id is looked up by its name in the deduction grid.
            int loanId = Convert.ToInt32(new Setup().Bind_DeductionGrid(loan, "").Rows[0]["DEDUCTIONS_ID"]);
            NewDeduction(company, sub, loanId, 40, "03/03/2034");
            NewDeduction(company, sub, 1, 11, "04/03/2034");
            CIS_Deduction cis = new CIS_Deduction();
            // Type "10" shows only the non-CIS deduction and type "9" only the CIS one, so CIS and
            // the other deductions are listed apart.
            Assert.Equal(new[] { loan }, Column(cis.Show_CISDeduction("10", "01/03/2034", "31/03/2034", sub.ToString(), 0), "DEDUCTION_NAME"));

            int batch = cis.saveBatch("", sub.ToString(), "", Db.Unique("March"), "15", "01/03/2034", "31/03/2034");
            Assert.True(batch > 0);
            Assert.Equal(0, cis.saveBatch("", sub.ToString(), batch.ToString(), "", "11", "", ""));
            Assert.Contains(batch.ToString(), Column(cis.Show_BatchList_exceptCIS("01/03/2034", "31/03/2034"), "BATCH_ID"));
            // A batch of other deductions appears only in the except-CIS list, and the CIS
            // deduction of 11.00 stays unbatched.
            Assert.DoesNotContain(batch.ToString(), Column(cis.Show_BatchList("01/03/2034", "31/03/2034"), "BATCH_ID"));
            Assert.Equal("11.00", Column(cis.Show_CISDeduction("9", "01/03/2034", "31/03/2034", sub.ToString(), 0), "DEDUCTION_AMOUNT").Single());

            Assert.Equal(1, cis.Delete_Batch(batch.ToString()));
            Assert.Equal(0, cis.Delete_Batch(batch.ToString()));
            // Deleting the batch returns 1, deleting it again returns 0, and the 40.00 deduction
            // is listed as outside a batch once more.
            Assert.Equal(new[] { "40.00" }, Column(cis.Show_CISDeduction("10", "", "", sub.ToString(), company), "DEDUCTION_AMOUNT"));
        }
    }
}
