/*
 * Exercises the SubContractor methods, with some Contractor counterparts, against the database:
 * personal details, compliance and sign-in, starter pack documents, terms and timesheet unit
 * rates, deductions, work history, notes, contracts, search and paging, deletion and payment
 * splits. Private helpers create the records the tests build on (sub-contractor, contractor,
 * country, contract, bank account) and read a number or a column out of a returned table. Ids flow
 * from these helpers and from Setup master data into the SubContractor calls. The tests assert the
 * success codes and the shaped values read back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;
using Xunit;

namespace BUSINESSLAYER.Tests
{
    public class SubContractorTests
    {
        /// <summary>A sub-contractor saved as the personal details page saves a new one.</summary>
        internal static int NewSub(string first, string email = "", string country = "", string dob = "02/03/1980", string last = "Lee", string middle = "")
        {
            // The id "-1" saves a new sub-contractor and returns its id, or 0 when the e-mail is
            // already taken. The first name is padded with spaces. Two fields are built from it
            // with "T-" and "07-", and the search test finds a sub by its "T-" value.
            return new SubContractor().SaveSubContractorPersonal("-1", "Mr", " " + first + " ", last, middle, email, "M", "", "Single", dob,
                "P1", "0", "", "T-" + first, "", "1 Road", "", "", country, "Leeds", "LS1", "0113", "07-" + first, "1", country, "", "1");
        }

        private static int NewContractor(string name)
        {
            // Saves a contractor with id 0, the given name, empty StringBuilders and all four
            // flags false, and returns the new contractor's id.
            return new Contractor().saveContractorDetail(0, name, new StringBuilder(), new StringBuilder(), new StringBuilder(),
                new StringBuilder(), false, false, false, false, "", "");
        }

        /// <summary>The number in column wanted of the one row whose column holds value.</summary>
        private static int Find(DataTable table, string column, string value, string wanted)
        {
            // Single throws if the value is in no row or in several. Convert.ToInt32 turns the
            // wanted cell into an int whatever numeric type the column has.
            return Convert.ToInt32(table.AsEnumerable().Single(r => r[column].ToString() == value)[wanted]);
        }

        private static string[] Column(DataTable table, string column)
        {
            // Every cell is turned to text, so ids and amounts such as 60.00 are compared as
            // strings.
            return table.AsEnumerable().Select(r => r[column].ToString()).ToArray();
        }

        private static int NewCountry(string name)
        {
            // The nationality is saved as the name plus "ish", which the personal details test
            // reads back as NATIONALITY_NAME.
            new Setup().UpdatedgridCountry("0", name, name + "ish", "1");
            return Find(new Setup().getCountry().Tables[0], "NAME", name, "COUNTRY_ID");
        }

        private static int NewContract(int sub, int contractor, string start, string end, string country = "")
        {
            // An empty contract id saves a new contract and returns its id. It returns 0 when the
            // end date is before the start or the sub-contractor has been deleted. The fixed
            // values here are the ones the contract read-back test expects field by field.
            return new SubContractor().UpdateContractDetails("", sub.ToString(), contractor.ToString(), country, start, end, "Bank",
                "400", "inv@agency.example", "pay@agency.example", "1", "Weekly");
        }

        /// <summary>A bank account of a sub-contractor (call type "4") or a contractor ("5").</summary>
        private static int NewBank(int masterId, string name, string callType = "4")
        {
            // Passes the name to BankTests.NewAccount for both name arguments, and returns the
            // account id used in payment splits.
            return BankTests.NewAccount(callType, masterId, name, name);
        }

        [Fact]
        public void personal_details_are_added_after_the_guard_updated_and_read_back_with_the_master_names()
        {
            // The session's SUBCONTRACTORID names no saved sub, so IsSubContractorIDExits returns
            // false and writes the "Please add personal details first..." message to the response.
            WebHost web = WebHost.SignedIn();
            SubContractor_Info_Session state = (SubContractor_Info_Session)User_Sessions.GetSession("SubContractor_Info_Session");
            Assert.False(SubContractor.IsSubContractorIDExits(state.SUBCONTRACTORID));
            Assert.Contains("Please add personal details first...", web.Written());

            string occupation = Db.Unique("Welder");
            new Setup().UpdateOccupationDetails("0", occupation, "1");
            string job = Find(new Setup().getOccupation(occupation, ""), "NAME", occupation, "OCCUPATION_ID").ToString();
            string land = Db.Unique("Land");
            string country = NewCountry(land).ToString();
            string email = Db.Unique("ann") + "@sub.example";
            SubContractor sub = new SubContractor();
            // The occupation id and the country id come from Setup, and the same country id fills
            // both country arguments.
            int id = sub.SaveSubContractorPersonal("-1", "Ms", " Ann ", " Lee ", "", email, "F", job, "Single", "02/03/1980", "P1", "1",
                "GB1", "T1", "", "1 Road", "", "", country, "Leeds", "LS1", "", "0700", "1", country, "", "1");
            // The existence check passes only once the session holds the saved id.
            state.SUBCONTRACTORID = id.ToString();
            Assert.True(SubContractor.IsSubContractorIDExits(state.SUBCONTRACTORID));
            // A second sub-contractor with the same e-mail is refused with 0.
            Assert.Equal(0, NewSub(Db.Unique("Bo"), email));

            // Saving under the existing id returns that id. The middle name "Jo" and the city
            // "York" are then read back.
            Assert.Equal(id, sub.SaveSubContractorPersonal(id.ToString(), "Ms", "Ann", "Lee", "Jo", email, "F", job, "Married", "02/03/1980",
                "P1", "1", "GB1", "T1", "", "2 Road", "", "", country, "York", "YO1", "", "0700", "0", country, "", "1"));
            DataRow row = sub.getSubContractorDetail(id.ToString()).Tables[0].Rows[0];
            // REGISTRATION_NUMBER is "SUB" followed by the id padded to five digits: id 42 gives
            // "SUB00042".
            Assert.Equal("SUB" + id.ToString("00000"), row["REGISTRATION_NUMBER"]);
            // The full name joins first, middle and last names with single spaces.
            Assert.Equal("Ann Jo Lee", row["SUB_CONTRACTOR_NAME"]);
            // The DOB comes back as the same dd/MM/yyyy text. The occupation, country and
            // nationality come back as master names, not ids.
            Assert.Equal(new object[] { "02/03/1980", "York", occupation, land, land + "ish", 1 },
                new[] { row["DOB"], row["CITY"], row["OCCUPATION_NAME"], row["COUNTRY_NAME"], row["NATIONALITY_NAME"], row["IS_VAT"] });
        }

        [Fact]
        public void compliance_and_sign_in_are_saved_starter_pack_documents_recorded_and_the_pdf_details_read()
        {
            int id = NewSub(Db.Unique("Cy")), other = NewSub(Db.Unique("Di"));
            string login = Db.Unique("cy");
            SubContractor sub = new SubContractor();
            // SaveData takes the sub's id, four flags, the NI and UTR numbers, a further value,
            // the login and a password passed through DataValidation.EncryptedText.
            sub.SaveData(id, 1, 1, 1, 0, "AB123456C", "1234567890", "V9", login, DataValidation.EncryptedText("pw"));
            // The second sub reuses the first one's login.
            sub.SaveData(other, 1, 0, 0, 1, "CD1", "", "", login, "");
            DataRow general = sub.GetCompliance_General(id).Tables[0].Rows[0];
            Assert.Equal(new object[] { 1, "AB123456C", "1234567890", 1, login }, new[] { general["IS_NI_REGISTER"], general["NI_NUMBER"],
                general["UTR_NUMBER"], general["CI_DEDUCTION"], general["LOGIN_ID"] });
            // The other sub's row exists, but its NI number is DBNull, so the save with a login
            // already in use is expected to store nothing.
            Assert.Equal(DBNull.Value, sub.GetCompliance_General(other).Tables[0].Rows[0]["NI_NUMBER"]);

            string doc = Db.Unique("Contract");
            new Setup().Add_Starter(doc, "Terms", "Body", "1", "0");
            // The starter item added with "1" is listed by select_starter_pack with 1 and 3 for
            // this sub, and its id is taken from there.
            int pack = Find(sub.select_starter_pack(1, 3, id).Tables[0], "DOCUMENT_NAME", doc, "STARTER_PACK_ID");
            // A sent date of "31/31/2024" makes the database throw SqlException, and no document
            // row is left for the sub.
            Assert.Throws<SqlException>(() => sub.Save_Sub_Doc(id, pack, 2, "31/31/2024", "", "Terms", "terms.pdf", "1-terms.pdf", "/docs"));
            Assert.Empty(sub.GetCompliance_Document(id).Tables[0].Rows);
            sub.Save_Sub_Doc(id, pack, 2, "01/02/2024", "", "Terms", "terms.pdf", "1-terms.pdf", "/docs");
            // Update_Flag_IsFileReceived marks the document received and stamps today as
            // RECEIVED_DATE, read back in dd/MM/yyyy beside the sent date.
            sub.Update_Flag_IsFileReceived(id, pack);
            DataRow sent = sub.GetCompliance_Document(id).Tables[0].Rows[0];
            Assert.Equal(new object[] { doc, "01/02/2024", DateTime.Today.ToString("dd/MM/yyyy"), 1, "1-terms.pdf" },
                new[] { sent["DOCUMENT_NAME"], sent["SENT_DATE"], sent["RECEIVED_DATE"], sent["IS_FILE_RECEIVED"], sent["SAVED_FILE_NAME"] });
            // The received flag also shows in the starter pack list, while a listing with 2 omits
            // the item added with "1".
            Assert.Equal(1, Find(sub.select_starter_pack(1, 3, id).Tables[0], "DOCUMENT_NAME", doc, "IS_FILE_RECEIVED"));
            Assert.DoesNotContain(doc, Column(sub.select_starter_pack(2, 3, id).Tables[0], "DOCUMENT_NAME"));

            // Get_SubContDetail_PDF brings the NI number, the first address line and the login
            // together in one row.
            DataRow pdf = sub.Get_SubContDetail_PDF(id).Rows[0];
            Assert.Equal(new object[] { "AB123456C", "1 Road", login }, new[] { pdf["NI_NUMBER"], pdf["ADDRESS1"], pdf["LOGIN_ID"] });
        }

        [Fact]
        public void the_terms_with_a_contractor_timesheet_rule_and_unit_rates_are_saved_and_loaded()
        {
            int id = NewSub(Db.Unique("Ed")), other = NewSub(Db.Unique("Flo"));
            string agency = Db.Unique("Agency"), timesheets = Db.Unique("Agency");
            int contractor = NewContractor(agency), second = NewContractor(timesheets);
            SubContractor sub = new SubContractor();
            // The padded code " K1 " still blocks another sub from using "K1" with the same
            // contractor, which returns 0.
            int terms = sub.Insert_Sub_Contractor_Work_Agency(id, contractor, " K1 ", " 30.50 ", 5, 1, 0.5, 2, 1, true);
            Assert.Equal(0, sub.Insert_Sub_Contractor_Work_Agency(other, contractor, "K1", "30", 5, 1, 0.5, 2, 1, true));
            // The same sub and contractor again return the same id, and the read-back shows code
            // "K2", rate 31m and MANAGEMENT_FEE_TYPE 0 from the final false.
            Assert.Equal(terms, sub.Insert_Sub_Contractor_Work_Agency(id, contractor, "K2", "31", 6, 1, 0.5, 2, 1, false));
            // Terms with the second contractor are saved through the timesheet method, with a rule
            // end date of 31/12/2024.
            sub.Insert_Sub_Contractor_Work_TimeSheet(id, second, 3, 0, 0, 0, 2, "01/01/2024", "31/12/2024", true);
            Assert.Equal(agency, sub.SelectContractorDetails(contractor).Tables[0].Rows[0]["NAME"]);
            DataRow code = sub.select_Code_Rate_Agencytemplate(id, contractor).Tables[0].Rows[0];
            Assert.Equal(new object[] { "K2", 31m, 0 }, new[] { code["SUB_CONTRACTOR_CODE"], code["SUB_CONTRACTOR_RATE"], code["MANAGEMENT_FEE_TYPE"] });

            Setup setup = new Setup();
            string rule = Db.Unique("Timesheet"), hour = Db.Unique("Hour"), day = Db.Unique("Day");
            setup.UpdateContractRulesDetails("0", rule, "1");
            setup.UpdateContractRulesUnitDetails("0", hour, "1");
            setup.UpdateContractRulesUnitDetails("0", day, "1");
            int ruleId = Find(setup.getContracRules().Tables[0], "NAME", rule, "CONTRACT_RULES_ID");
            int hourId = Find(setup.getContracRulesUnit(hour, ""), "NAME", hour, "CONTRACT_RULE_UNIT_ID");
            int dayId = Find(setup.getContracRulesUnit(day, ""), "NAME", day, "CONTRACT_RULE_UNIT_ID");
            // Each unit rate returns its id, and the same rule and unit a second time returns 0.
            int rate = sub.Insert_Sub_Contractor_Work_TimeSheet_Unit(id, ruleId, hourId, 12.5, 3);
            Assert.Equal(0, sub.Insert_Sub_Contractor_Work_TimeSheet_Unit(id, ruleId, hourId, 13, 3));
            int daily = sub.Insert_Sub_Contractor_Work_TimeSheet_Unit(id, ruleId, dayId, 90, 3);
            // Moving the daily row to the hour unit returns 0 because that rule and unit already
            // have a row. Updating it with the day unit and 95 returns its id.
            Assert.Equal(0, sub.Update_Sub_Contractor_Work_TimeSheet_Unit(id, ruleId, hourId, 95, daily, 4));
            Assert.Equal(daily, sub.Update_Sub_Contractor_Work_TimeSheet_Unit(id, ruleId, dayId, 95, daily, 4));

            // Table 0 holds the contractors, in name order here. Table 1 holds the unit rates in
            // the order saved, so Rows[1] is the daily rate.
            DataSet loaded = sub.Sub_Contractor_Work_OnLoad(id, 5);
            Assert.Equal(new[] { agency, timesheets }.OrderBy(n => n).ToArray(), Column(loaded.Tables[0], "CONTRACTOR_NAME"));
            Assert.Equal("31/12/2024", loaded.Tables[0].Select("CONTRACTOR_NAME = '" + timesheets + "'")[0]["RULE_DATE_TO"]);
            Assert.Equal(new[] { rate.ToString(), daily.ToString() }, Column(loaded.Tables[1], "SUB_CONTRACT_TS_ID"));
            Assert.Equal(95m, loaded.Tables[1].Rows[1]["RATE_UNIT"]);
            // load_SubContWorkView returns the same unit rates in its second table.
            Assert.Equal(Column(loaded.Tables[1], "RATE_UNIT"), Column(sub.load_SubContWorkView(id).Tables[1], "RATE_UNIT"));
        }

        [Fact]
        public void deductions_are_listed_counted_saved_once_each_and_listed_for_edit_and_view()
        {
            string name = Db.Unique("Tools");
            SubContractor sub = new SubContractor();
            // deduction_number returns a count as a string, and the count rises by one when a
            // deduction is added.
            int before = int.Parse(sub.deduction_number());
            new Setup().InsertUpdateDeductions("0", name, "1", "10", "2", "1");
            Assert.Equal(before + 1, int.Parse(sub.deduction_number()));
            int deduction = Find(new Setup().Bind_DeductionGrid(name, ""), "NAME", name, "DEDUCTIONS_ID");
            int id = NewSub(Db.Unique("Gus"));

            int row;
            // Insert_Sub_Contractor_Deductions hands back an open SqlDataReader. Its SUCCESS is
            // the new row id, or 0 when the deduction is already assigned to the sub. Each reader
            // is disposed before the next call.
            using (SqlDataReader saved = sub.Insert_Sub_Contractor_Deductions(id, deduction, 2, 1, "12.50", 0))
            {
                Assert.True(saved.Read());
                row = Convert.ToInt32(saved["SUCCESS"]);
            }
            using (SqlDataReader again = sub.Insert_Sub_Contractor_Deductions(id, deduction, 2, 1, "9", 0))
            {
                Assert.True(again.Read());
                Assert.Equal(0, again["SUCCESS"]);
            }
            // Select_Sub_Contractor_Deductions reads the master defaults. The "1", "10" and "2"
            // given to InsertUpdateDeductions come back as DEDUCTIONS_TYPE 1, DEDUCTIONS_VALUE 10m
            // and DEDUCTIONS_ON 2.
            using (SqlDataReader defaults = sub.Select_Sub_Contractor_Deductions(deduction))
            {
                Assert.True(defaults.Read());
                Assert.Equal(new object[] { 1, 2, 10m }, new[] { defaults["DEDUCTIONS_TYPE"], defaults["DEDUCTIONS_ON"], defaults["DEDUCTIONS_VALUE"] });
            }
            // The sub's own row for the deduction carries the id from SUCCESS, plus the type 2 and
            // value "12.50" given on assignment.
            DataRow edit = sub.select_Sub_Contractor_previous_Deductions(id).Tables[0].Select("DEDUCTIONS_ID = " + deduction)[0];
            Assert.Equal(new object[] { row, 2, 12.5m }, new[] { edit["ID"], edit["DEDUCTIONS_TYPE"], edit["DEDUCTIONS_VALUE"] });
            Assert.Equal(new[] { name }, Column(sub.select_Sub_Contractor_view_Deductions(id).Tables[0], "NAME"));
        }

        [Fact]
        public void the_work_history_lists_contracts_by_name_by_sub_contractor_and_by_contractor()
        {
            string first = Db.Unique("Ivy");
            int id = NewSub(first), contractor = NewContractor(Db.Unique("Agency")), other = NewContractor(Db.Unique("Agency"));
            // One contract covers 2023; the other starts in 2025 with no end date.
            int old = NewContract(id, contractor, "01/01/2023", "31/12/2023"), recent = NewContract(id, other, "01/01/2025", "");
            new SubContractor().Insert_Sub_Contractor_Work_Agency(id, other, "W1", "20", 0, 0, 0, 0, 1, false);
            SubContractor sub = new SubContractor();

            // Listed by first name, the newest contract comes first. A date of 01/06/2024 leaves
            // out the contract that ended in 2023.
            Assert.Equal(new[] { recent.ToString(), old.ToString() }, Column(sub.list_Sub_Contractor_Work_History(first, "").Tables[0], "CONTRACT_ID"));
            Assert.Equal(new[] { recent.ToString() }, Column(sub.list_Sub_Contractor_Work_History(first, "01/06/2024").Tables[0], "CONTRACT_ID"));
            // Listing by sub-contractor id from 01/01/2024 likewise returns only the open
            // contract, while the selected-history listing returns both.
            Assert.Equal(new[] { recent.ToString() },
                Column(sub.list_Sub_Contractor_Work_History_Contractor(id.ToString(), "01/01/2024").Tables[0], "CONTRACT_ID"));
            Assert.Equal(2, sub.list_Selected_Sub_Contractor_Work_History(id.ToString()).Tables[0].Rows.Count);
            // The history for the second contractor has a single row, with the sub's code there
            // and the sub's registration number.
            DataRow detail = sub.GetContractorWorkHistoryData(other.ToString()).Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "W1", "SUB" + id.ToString("00000") }, new[] { detail["SUB_CONTRACTOR_CODE"], detail["REGISTRATION_NUMBER"] });
            // DAYS_WORKED counts both ends: 01/01/2023 to 31/12/2023 is 364 days apart, giving
            // 365.
            Assert.Equal(365, sub.GetContractorWorkHistoryDataAll(id.ToString()).Tables[0].Select("CONTRACT_ID = " + old)[0]["DAYS_WORKED"]);
        }

        [Fact]
        public void notes_on_a_sub_contractor_and_a_contractor_are_kept_apart_viewed_and_closed()
        {
            string subject = Db.Unique("Pay");
            new Setup().UpdateNotesSubjectDetails("0", subject, "1");
            string subjectId = Find(new Setup().getNotesSubject(subject, ""), "NOTES_SUBJECT_NAME", subject, "NOTES_SUBJECT_ID").ToString();
            string first = Db.Unique("Jay");
            int id = NewSub(first), contractorId = NewContractor(Db.Unique("Agency"));
            SubContractor sub = new SubContractor();
            Contractor contractor = new Contractor();

            // Type "3" notes a sub-contractor, and an empty note id inserts and returns the new
            // id. Passing that id back updates the note and returns it.
            string note = sub.SubContractor_Notes_Insert_Update("3", id.ToString(), subjectId, "Call", "ops", "");
            Assert.Equal(note, sub.SubContractor_Notes_Insert_Update("3", id.ToString(), subjectId, "Call back", "ops", note));
            // A contractor note with "2" and id "0" is new. A contractor update naming the sub's
            // note id returns "0", as does a sub note with subject "-1".
            string agencyNote = contractor.Contractor_Notes_Insert_Update("2", contractorId.ToString(), subjectId, "Chase", "admin", "0");
            Assert.Equal("0", contractor.Contractor_Notes_Insert_Update("2", contractorId.ToString(), subjectId, "x", "admin", note));
            Assert.Equal("0", sub.SubContractor_Notes_Insert_Update("3", id.ToString(), "-1", "x", "ops", ""));

            // The list views return the sub's note with its latest text, and the contractor's note
            // by id.
            Assert.Equal(new[] { "Call back" }, Column(sub.SubContractor_NotesList_View("1", "0", id).Tables[0], "INSTRUCTION"));
            Assert.Equal(new[] { agencyNote }, Column(contractor.Contractor_NotesList_View("1", "1", contractorId).Tables[0], "NOTES_ID"));
            // The status update returns "1". The viewed note then has RDSTATUS 0, its subject
            // name, and the sub's first and last names as MASTER_NAME. An unknown contractor note
            // id returns "0".
            Assert.Equal("1", sub.SubContractor_Notes_Status_Update(note));
            DataRow shown = sub.SubContractor_Notes_View(note).Rows[0];
            Assert.Equal(new object[] { subject, first + " Lee", 0 }, new[] { shown["NOTES_SUBJECT_NAME"], shown["MASTER_NAME"], shown["RDSTATUS"] });
            Assert.Equal("1", contractor.Contractor_Notes_Status_Update(agencyNote));
            Assert.Equal("0", contractor.Contractor_Notes_Status_Update("-1"));
            Assert.Equal(contractorId, contractor.Contractor_Notes_View(agencyNote).Rows[0]["MASTER_ID"]);
        }

        [Fact]
        public void a_contract_is_saved_read_back_field_by_field_validated_searched_and_seen_expiring()
        {
            string first = Db.Unique("Kit"), land = Db.Unique("Land");
            string agency = Db.Unique("Agency");
            int id = NewSub(first), contractor = NewContractor(agency), country = NewCountry(land);
            SubContractor sub = new SubContractor();
            // The end date is five days ahead, which the expiring check at the end relies on.
            string soon = DateTime.Today.AddDays(5).ToString("dd/MM/yyyy");
            int contract = NewContract(id, contractor, "01/01/2024", soon, country.ToString());
            // An end date before the start is refused with 0.
            Assert.Equal(0, NewContract(id, contractor, "01/01/2024", "31/12/2023"));

            // GetContractDetails returns seventeen fields joined by '~'. The amount 400 is
            // formatted as "400.00", and the sub, contractor and country are given by name after
            // the ids.
            string[] fields = Db.Closes(() => sub.GetContractDetails(contract.ToString())).Split('~');
            Assert.Equal(new[] { contract.ToString(), id.ToString(), contractor.ToString(), country.ToString(), "01/01/2024", soon, "Bank", "400.00",
                "inv@agency.example", "pay@agency.example", "1", "Weekly", "0", first + " Lee", agency, land, "" }, fields);
            // The update returns the contract id, and the seventh field now reads "Shop". An
            // unknown id gives an empty string.
            Assert.Equal(contract, Db.Closes(() => sub.UpdateContractDetails(contract.ToString(), id.ToString(), contractor.ToString(), "", "01/02/2024", soon,
                "Shop", "410", "", "", "0", "")));
            Assert.Equal("Shop", sub.GetContractDetails(contract.ToString()).Split('~')[6]);
            Assert.Equal("", sub.GetContractDetails("-1"));

            // Before validation the search with "2" finds the contract by first name and start
            // date. After ValidateContact returns 1, that search is empty and the one with "1"
            // finds it with IS_VALIDATED "1". An unknown id gives 0.
            Assert.Equal(new[] { contract.ToString() }, Column(sub.getSearchContracts(first, "01/01/2024", "", "", "2"), "CONTRACT_ID"));
            Assert.Equal(1, Db.Closes(() => sub.ValidateContact(contract.ToString())));
            Assert.Equal(0, sub.ValidateContact("-1"));
            Assert.Empty(sub.getSearchContracts(first, "", "", "", "2").Rows);
            Assert.Equal("1", Column(sub.getSearchContracts(first, "", soon, "END_DATE DESC", "1"), "IS_VALIDATED").Single());
            // The saved start is now 01/02/2024, and a start date one day later finds nothing.
            Assert.Empty(sub.getSearchContracts(first, "02/02/2024", "", "", "1").Rows);

            // With five days to go, the contract appears among those expiring within 5 days with
            // DAYS_LEFT 5, but not within 4.
            Assert.Equal(5, sub.SubContractor_ExpiringContracts(5, 0).Tables[0].Select("CONTRACT_ID = " + contract)[0]["DAYS_LEFT"]);
            Assert.Empty(sub.SubContractor_ExpiringContracts(4, 0).Tables[0].Select("CONTRACT_ID = " + contract));
        }

        [Fact]
        public void sub_contractors_are_searched_paged_named_deleted_brought_back_and_counted()
        {
            // The agency name carries an apostrophe for the search by agency below.
            string stem = Db.Unique("Lou"), agency = Db.Unique("O'Neil Agency");
            int a = NewSub(stem + "A", "", "", "01/01/1990"), b = NewSub(stem + "B"), c = NewSub(stem + "C");
            new SubContractor().Insert_Sub_Contractor_Work_Agency(b, NewContractor(agency), "B1", "20", 0, 0, 0, 0, 1, false);
            SubContractor sub = new SubContractor();
            string counts = sub.GetSubCOntractorList();
            // GetSubCOntractorList returns six counts, each followed by '~'.
            Assert.Matches("^(\\d+~){6}$", counts);

            // Each search narrows to one sub: by name with a DOB of 01/01/1990, by agency name,
            // and by id in square brackets with the "T-" field and "SUB".
            Assert.Equal(new[] { a.ToString() }, Column(sub.Get_Search_ActiveSubContractorList(1, stem, "", "", "01/01/1990", "", "", "", "", "").Tables[0], "SUB_CONTRACTOR_ID"));
            Assert.Equal(new[] { b.ToString() }, Column(sub.Get_Search_ActiveSubContractorList(1, "", agency, "", "", "", "", "", "", "").Tables[0], "SUB_CONTRACTOR_ID"));
            Assert.Equal(new[] { c.ToString() }, Column(sub.Get_Search_ActiveSubContractorList(1, stem, "", "[" + c + "]", "", "", "T-" + stem + "C", "SUB", "", "").Tables[0], "SUB_CONTRACTOR_ID"));
            // Sorted by name descending, the three are C, B, A. Asking with 2 and 3 returns B and
            // A, and the second table's TOTAL_RECORDS still counts all three.
            DataSet page = sub.Get_Search_ActiveSubContractorList(2, stem, "", "", "", "", "", "", "", "", "SUB_CONTRACTOR_NAME DESC", 2, 3, "0");
            Assert.Equal(new[] { b.ToString(), a.ToString() }, Column(page.Tables[0], "SUB_CONTRACTOR_ID"));
            Assert.Equal(3, page.Tables[1].Rows[0]["TOTAL_RECORDS"]);
            Assert.Equal("B1", sub.Bind_ActiveSubContractorList_Search(3, agency).Tables[0].Rows[0]["SUB_CONTRACTOR_CODE"]);
            Assert.Equal(stem + "C Lee", sub.Get_Sub_Contractor_name(c.ToString()).Tables[0].Rows[0]["SUB_CONTRACTOR_NAME"]);

            // Delete_Any_Suby with "5" returns 1, and with an unknown id 0. The deleted sub then
            // shows in the search with "1", and the second count rises by one.
            Assert.Equal(1, Db.Closes(() => sub.Delete_Any_Suby(c.ToString(), "5")));
            Assert.Equal(0, sub.Delete_Any_Suby("-1", "5"));
            Assert.Equal(new[] { c.ToString() }, Column(sub.Get_Search_ActiveSubContractorList(2, stem, "", "", "", "", "", "", "", "", "", 1, 10, "1").Tables[0], "SUB_CONTRACTOR_ID"));
            string[] after = sub.GetSubCOntractorList().Split('~');
            Assert.Equal(int.Parse(counts.Split('~')[1]) + 1, int.Parse(after[1]));
            // With "6" the sub comes back, and the plain search lists all three again.
            Assert.Equal(1, sub.Delete_Any_Suby(c.ToString(), "6"));
            Assert.Equal(3, sub.Get_Search_ActiveSubContractorList(1, stem, "", "", "", "", "", "", "", "").Tables[0].Rows.Count);
        }

        [Fact]
        public void a_sub_contractor_with_running_contracts_or_advances_is_deleted_only_when_the_user_agreed()
        {
            // busy has an open contract, owing an advance, and free only a contract that ended in
            // 2020.
            int busy = NewSub(Db.Unique("Max")), owing = NewSub(Db.Unique("Ned")), free = NewSub(Db.Unique("Oz"));
            int contractor = NewContractor(Db.Unique("Agency"));
            NewContract(busy, contractor, "01/01/2024", "");
            NewContract(free, contractor, "01/01/2020", "31/12/2020");
            // This INSERT records an advance of 100 for owing, which the ADVANCES column below
            // reports.
            Db.Exec("INSERT INTO SUB_CONTRACTOR_ADVANCE (SUB_CONTRACTOR_ID, ADVANCE_AMOUNT) VALUES (" + owing + ", 100)");
            SubContractor sub = new SubContractor();

            // The second argument agrees to running contracts and the third to advances. busy with
            // (0, 1) is refused with CONTRACTS 1, and owing with (1, 0) is refused with ADVANCES
            // 1. The row reads SUCCESS, CONTRACTS, ADVANCES in that order.
            DataRow refused = sub.Delete_SubContractor(busy, 0, 1).Rows[0];
            Assert.Equal(new object[] { 0, 1, 0 }, new[] { refused["SUCCESS"], refused["CONTRACTS"], refused["ADVANCES"] });
            Assert.Equal(new object[] { 0, 0, 1 }, sub.Delete_SubContractor(owing, 1, 0).Rows[0].ItemArray);
            // free has only an ended contract and goes without agreement; busy and owing go once
            // the matching flag is 1.
            Assert.Equal(1, sub.Delete_SubContractor(free, 0, 0).Rows[0]["SUCCESS"]);
            Assert.Equal(1, sub.Delete_SubContractor(busy, 1, 0).Rows[0]["SUCCESS"]);
            Assert.Equal(1, sub.Delete_SubContractor(owing, 0, 1).Rows[0]["SUCCESS"]);
            // A new contract for a deleted sub is refused with 0.
            Assert.Equal(0, new SubContractor().UpdateContractDetails("", busy.ToString(), contractor.ToString(), "", "01/01/2025", "", "", "", "", "", "0", ""));
        }

        [Fact]
        public void the_payment_split_of_a_sub_contractor_and_of_a_contractor_is_saved_and_loaded()
        {
            int id = NewSub(Db.Unique("Pat"));
            int first = NewBank(id, Db.Unique("BankA")), second = NewBank(id, Db.Unique("BankB"));
            SubContractor sub = new SubContractor();
            Label label = new Label();
            // The split is a comma list of bank id and value joined by '~', here 60 and 40 across
            // two accounts. It is saved for invoices, and the label reports success.
            sub.save_Payment_Details(id, 1, label, first + "~60," + second + "~40", 0, 0, 2, 0, "INVOICE");
            Assert.Equal("Data Saved Successfully", label.Text);
            DataSet loaded = sub.load_subContPayment(id.ToString(), "INVOICE");
            Assert.Equal(new object[] { 1, 0, 0 }, new[] { loaded.Tables[0].Rows[0]["PAY_RULE"], loaded.Tables[0].Rows[0]["ONETIME"], loaded.Tables[0].Rows[0]["IS_CHEQUE"] });
            Assert.Equal(new[] { "60.00", "40.00" }, Column(loaded.Tables[1], "VALUE"));

            label.Text = "";
            // The split 60 and 30 adds up to 90, and the label stays empty.
            sub.save_Payment_Details(id, 1, label, first + "~60," + second + "~30", 0, 0, 2, 0, "INVOICE");
            Assert.Equal("", label.Text);

            int contractor = NewContractor(Db.Unique("Agency"));
            int account = NewBank(contractor, Db.Unique("BankC"), "5");
            // A contractor split with 2 and one account of 250.50 is saved, and VALUE comes back
            // as 250.5m.
            new Contractor().save_Payment_Details(contractor, 2, label, account + "~250.50", 0, 1, "0");
            Assert.Equal("Data Saved Successfully", label.Text);
            DataSet agency = new Contractor().load_ContPayment(contractor.ToString());
            Assert.Equal(250.5m, agency.Tables[1].Rows[0]["VALUE"]);
            Assert.Equal(2, agency.Tables[0].Rows[0]["PAY_RULE"]);
        }

        [Fact]
        public void a_one_time_split_is_kept_beside_the_standing_one_and_cheques_removals_and_foreign_accounts_are_handled()
        {
            int id = NewSub(Db.Unique("Quin")), stranger = NewSub(Db.Unique("Rae"));
            int own = NewBank(id, Db.Unique("BankD")), foreign = NewBank(stranger, Db.Unique("BankE"));
            SubContractor sub = new SubContractor();
            Label label = new Label();
            // A split with fifth argument 0 and one with 1 are both kept for invoices, as ONETIME
            // 0 and 1. The expense list is separate and empty.
            sub.save_Payment_Details(id, 1, label, own + "~100", 0, 0, 1, 0, "INVOICE");
            sub.save_Payment_Details(id, 2, label, own + "~75", 1, 0, 1, 0, "INVOICE");
            Assert.Equal(new[] { "0", "1" }, Column(sub.load_subContPayment(id.ToString(), "INVOICE").Tables[0], "ONETIME"));
            Assert.Empty(sub.load_subContPayment(id.ToString(), "EXPENSE").Tables[0].Rows);

            label.Text = "";
            // None of these saves reports success, so the label stays empty: an account of another
            // sub, a negative value, a non-number, an empty split, and below an unknown sub id -1.
            foreach (string refused in new[] { foreign + "~100", own + "~-5", own + "~ten", "" })
            {
                sub.save_Payment_Details(id, 2, label, refused, 0, 0, 1, 0, "EXPENSE");
            }
            sub.save_Payment_Details(-1, 2, label, own + "~5", 0, 0, 1, 0, "EXPENSE");
            int contractor = NewContractor(Db.Unique("Agency"));
            // A bank row with MASTER_TYPE 1 under the contractor's id is not accepted in the
            // contractor's split either, and the label stays empty.
            Db.Exec("INSERT INTO MST_BANK (MASTER_ID, MASTER_TYPE, BANK_NAME) VALUES (" + contractor + ", 1, 'Sub-contractor bank')");
            new Contractor().save_Payment_Details(contractor, 1, label, Db.Scalar("SELECT MAX(BANK_ID) FROM MST_BANK") + "~100", 1, 1, "0");
            Assert.Equal("", label.Text);

            // With an empty split and the last flag 1, the expense payment is saved with IS_CHEQUE
            // 1.
            sub.save_Payment_Details(id, 1, label, "", 0, 0, 0, 1, "EXPENSE");
            Assert.Equal(1, sub.load_subContPayment(id.ToString(), "EXPENSE").Tables[0].Rows[0]["IS_CHEQUE"]);
            // An empty split with 1 in the fifth and sixth arguments removes the one-time invoice
            // split, leaving the standing row of 100.00.
            sub.save_Payment_Details(id, 1, label, "", 1, 1, 0, 0, "INVOICE");
            DataSet left = sub.load_subContPayment(id.ToString(), "INVOICE");
            Assert.Equal(new[] { "0" }, Column(left.Tables[0], "ONETIME"));
            Assert.Equal(new[] { "100.00" }, Column(left.Tables[1], "VALUE"));
        }
    }
}
