/*
 * Drives the contractor, supplier and company-information classes through the same calls their
 * pages make. Rows come from builders such as NewContractor, NewCompany and NewSupplier, or from
 * raw SQL through Db where the library has no save for them. Grid methods are checked by reading
 * back what they set on a DataGrid (its DataSource, as a DataView), a Label and a HtmlTableRow.
 * Several saves take "~"-packed strings whose fields are read by position. CoaTests also uses
 * NewCompany to tie accounting books to a company.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Xunit;

namespace BUSINESSLAYER.Tests
{
    public class ContractorsTests
    {
        private static StringBuilder Sb(string text)
        {
            // The packed-detail parameters of saveContractorDetail take StringBuilders rather than
            // strings.
            return new StringBuilder(text);
        }

        /// <summary>A contractor saved as the contractor page saves one.</summary>
        internal static int NewContractor(string name, string login = "")
        {
            // An id of 0 creates the contractor. The address is "~"-packed with empty fields kept
            // in place, and the test below reads its fourth field back as CITY "York". The third
            // packed contact is read back as ACCOUNTS_NAME "Bob". The password goes in already
            // encrypted.
            return new Contractor().saveContractorDetail(0, name, Sb("1 High St~~~York~YO1~"), Sb("0100~0101~desk@agency.example"),
                Sb("Ann~0700~ann@agency.example"), Sb("Bob~0701~bob@agency.example"), true, false, true, false, login, DataValidation.EncryptedText("pw"));
        }

        private static string[] Column(DataTable table, string column)
        {
            // ToString makes every column comparable as text, including ids and DBNull values.
            return table.AsEnumerable().Select(r => r[column].ToString()).ToArray();
        }

        private static DataTable Bound(DataGrid grid)
        {
            // The cast throws unless the grid was bound to a DataView. ToTable keeps the view's
            // row order, so the sorting done by the search shows in the result.
            return ((DataView)grid.DataSource).ToTable();
        }

        /// <summary>A company saved as the company formation page saves one.</summary>
        internal static int NewCompany(string name, string showBanks = "1", string incorporated = "01/04/2020")
        {
            // "-1" asks for a new company. showBanks decides whether its bank accounts appear in
            // Populate_Account. The first pair of financial dates is what viewCompanyInformation
            // later reads back as FY_START_DATE.
            return new CompanyInformation().AddCompanyInformation("-1", name, incorporated, "0123", "GB1", "T1", "1 Quay", "", "Hull", "",
                "HU1", "0100", "", "co@company.example", "logo.png", showBanks, "1", "", "01/04/2024", "31/03/2025", "06/04/2024", "05/04/2025");
        }

        /// <summary>A bank account of a company.</summary>
        private static int NewBank(int companyId, string bankName, string account)
        {
            return BankTests.NewAccount("6", companyId, bankName, account);
        }

        internal static int NewSupplier(string name, string country = "", string expenseType = "", string stopPayments = "0")
        {
            // The name and the note are padded with spaces, and the supplier test reads the name
            // back without them.
            return new Supplier().InsertUpdateSupplier("", " " + name + " ", "1 Mill Lane", "", "", "Hull", "HU2", country, "0200", "",
                "", "sales@supplier.example", "inv@supplier.example", "pay@supplier.example", expenseType, "1", " Ring first ", stopPayments);
        }

        [Fact]
        public void a_contractor_is_saved_with_its_packed_details_and_read_back_by_id_and_name()
        {
            string name = Db.Unique("Agency");
            string login = Db.Unique("ag");
            int id = NewContractor(name, login);
            // A second contractor with the same name, or with the same login, isn't saved, and 0
            // comes back.
            Assert.Equal(0, NewContractor(name));
            Assert.Equal(0, NewContractor(Db.Unique("Other"), login));

            DataRow row = new Contractor().GetContractorData(id).Tables[0].Rows[0];
            Assert.Equal("York", row["CITY"]);
            Assert.Equal("Bob", row["ACCOUNTS_NAME"]);
            Assert.Equal(true, row["IS_CSV"]);
            Assert.Equal(login, row["LOGIN_ID"]);
            // The registration number is "CON" plus the id padded to five digits, so id 42 gives
            // CON00042.
            Assert.Equal("CON" + id.ToString("00000"), row["REGISTRATION_NUMBER"]);

            // Passing the id updates the contractor in place. The empty password is ignored,
            // because the check at the end still finds the first one.
            Assert.Equal(id, new Contractor().saveContractorDetail(id, name + " Ltd", Sb("2 Low St~~~Leeds~LS1~"), Sb(""), Sb(""), Sb(""),
                false, true, false, false, login, ""));
            // The using block disposes the reader once its one row has been checked.
            using (SqlDataReader named = new Contractor().GetContractorName(id))
            {
                Assert.True(named.Read());
                Assert.Equal(name + " Ltd", named["NAME"]);
            }
            Assert.Equal(DataValidation.EncryptedText("pw"), Db.Scalar("SELECT PASSWORD FROM CONTRACTOR WHERE CONTRACTOR_ID = " + id));
        }

        [Fact]
        public void contractors_are_listed_by_search_and_status_and_paged_in_the_order_asked()
        {
            // The stem holds an apostrophe, so the save and the search must cope with a quote in a
            // name.
            string stem = Db.Unique("O'Brien");
            int a = NewContractor(stem + " A"), b = NewContractor(stem + " B"), c = NewContractor(stem + " C");
            Contractor contractor = new Contractor();
            // After the status update, b shows only in the status-0 list and drops out of
            // Populate_Contractor.
            contractor.Contractor_Status_Update(b.ToString());

            Assert.Equal(new[] { stem + " A", stem + " C" }, Column(contractor.Get_Contractor_List(stem, 1).Tables[0], "NAME"));
            Assert.Equal(new[] { stem + " B" }, Column(contractor.Get_Contractor_List(stem, 0).Tables[0], "NAME"));
            string[] offered = Column(contractor.Populate_Contractor().Tables[0], "CONTRACTOR_ID");
            Assert.Contains(a.ToString(), offered);
            Assert.DoesNotContain(b.ToString(), offered);

            // The last two arguments act as the first and last row numbers. Sorted NAME DESC the
            // rows are C, B, A, so rows 2 to 3 are B and A.
            DataSet page = contractor.Get_Contractor_List(stem, -1, "4", "NAME DESC", 2, 3);
            Assert.Equal(new[] { stem + " B", stem + " A" }, Column(page.Tables[0], "NAME"));
            // Tables[1] counts every match, so the total stays 3 whatever the page.
            Assert.Equal(3, page.Tables[1].Rows[0]["TOTAL_RECORDS"]);
            // With no sort given, C is third, so rows 3 to 10 hold only C.
            Assert.Equal(new[] { c.ToString() }, Column(contractor.Get_Contractor_List(stem, -1, "4", "", 3, 10).Tables[0], "CONTRACTOR_ID"));
        }

        private static int SaveRules(int contractorId, string feeType, string fee)
        {
            // Saves the rule set in one positional call. The receipt setting goes in "~"-packed as
            // "1~2~" and is read back unchanged.
            return new Contractor().SaveContractorRuleData(contractorId, feeType, fee, "1", "0", "", "AG", "1000", "1", "0", "1", "GB123",
                "0", "", "", "2", "1~2~", "", "", "20", "0", 0, true);
        }

        /// <summary>A sub-contractor with an agency template; SubContractor's own saves are not built yet.</summary>
        private static int NewTemplate(int contractorId, string firstName, string code)
        {
            Db.Exec("INSERT INTO SUB_CONTRACTOR (FIRST_NAME, LAST_NAME) VALUES ('" + firstName + "', 'Smith')");
            // MAX picks the row just inserted for that first name.
            object sub = Db.Scalar("SELECT MAX(SUB_CONTRACTOR_ID) FROM SUB_CONTRACTOR WHERE FIRST_NAME = '" + firstName + "'");
            // The template starts with fee type 0 and fee value 5, so the reset below has
            // something to change.
            Db.Exec("INSERT INTO SUB_CONTRACTOR_AGENCY_TEMPLATE (SUB_CONTRACTOR_ID, CONTRACTOR_ID, SUB_CONTRACTOR_CODE, SUB_CONTRACTOR_RATE, "
                + "MANAGEMENT_FEE_TYPE, MANAGEMENT_FEE_VALUE) VALUES (" + sub + ", " + contractorId + ", '" + code + "', 30, 0, 5)");
            return Convert.ToInt32(sub);
        }

        [Fact]
        public void contractor_rules_are_saved_read_and_a_reset_fee_reaches_the_agency_templates()
        {
            int id = NewContractor(Db.Unique("Rules"));
            int sub = NewTemplate(id, Db.Unique("Sam"), "S1");
            Assert.Equal(id, SaveRules(id, "0", "12.50"));
            // A contractor id that doesn't exist saves nothing, and 0 comes back.
            Assert.Equal(0, SaveRules(-1, "0", "1"));
            DataRow rules = new Contractor().GetContractorRuleData(id).Tables[0].Rows[0];
            Assert.Equal(12.5m, rules["MGMT_FEE"]);
            Assert.Equal("1~2~", rules["RECEIPT_STRING"]);

            // The reset writes fee 3 to the contractor's rules and also to its agency templates,
            // where fee type "1" is stored as true. Id -1 matches nothing, so 0 comes back.
            Assert.Equal(1, new Contractor().Reset_Management_Fee(id, "1", "3", 5));
            Assert.Equal(0, new Contractor().Reset_Management_Fee(-1, "1", "3", 5));
            Assert.Equal(3m, new Contractor().GetContractorRuleData(id).Tables[0].Rows[0]["MGMT_FEE"]);
            DataRow template = new Contractor().GetSubContractor_Template(id, sub.ToString(), "").Tables[0].Rows[0];
            Assert.Equal(3m, template["MANAGEMENT_FEE_VALUE"]);
            Assert.Equal(true, template["MANAGEMENT_FEE_TYPE"]);
        }

        [Fact]
        public void agency_templates_are_listed_by_sub_contractor_shown_and_turned_inactive()
        {
            string name = Db.Unique("Agency");
            int id = NewContractor(name);
            string first = Db.Unique("Kim");
            int kim = NewTemplate(id, first, "K1");
            NewTemplate(id, Db.Unique("Lee"), "L1");
            Contractor contractor = new Contractor();
            // Filtering by first name alone finds the one template, and the name shown joins first
            // and last names.
            DataRow row = contractor.GetSubContractor_Template(id, "", first).Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(first + " Smith", row["SUB_CONTRACTOR_NAME"]);

            // Status 2 leaves the shown template with RDSTATUS 0.
            contractor.Update_Agency_Template_Status(2, row["AGENCY_TEMPLATE_ID"].ToString());
            // The template is found by sub-contractor id, code and agency name, and it carries the
            // agency's city. A code that doesn't match gives no row.
            DataRow shown = contractor.show_sub_Contractor_template(kim.ToString(), "K1", name).Tables[0].Rows[0];
            Assert.Equal(0, shown["RDSTATUS"]);
            Assert.Equal("York", shown["CITY"]);
            Assert.Empty(contractor.show_sub_Contractor_template(kim.ToString(), "L1", name).Tables[0].Rows);
        }

        [Fact]
        public void the_lookups_offer_active_companies_every_bank_and_only_accounts_of_companies_that_show_them()
        {
            int shows = NewCompany(Db.Unique("Shows")), hides = NewCompany(Db.Unique("Hides"), "0");
            int bank = NewBank(shows, Db.Unique("BankA"), "11112222");
            NewBank(hides, Db.Unique("BankB"), "33334444");
            // These extra MST_BANK rows of types 1 and 2 belong to the same company, yet
            // Populate_Account still gives exactly one account, the one made by NewBank.
            Db.Exec("INSERT INTO MST_BANK (MASTER_ID, MASTER_TYPE, ACC_NUMBER, BANK_NAME) VALUES (" + shows + ", 1, '1', 'Sub'), (" + shows + ", 2, '2', 'Agency')");
            Contractor contractor = new Contractor();
            DataRow account = contractor.Populate_Account(shows).Tables[0].Rows.Cast<DataRow>().Single();
            // The account text starts with "number-bank name".
            Assert.StartsWith("11112222-BankA", account["ACC_NUMBER"].ToString());
            // A company saved with showBanks "0" offers no accounts.
            Assert.Empty(contractor.Populate_Account(hides).Tables[0].Rows);
            Assert.Contains(bank.ToString(), Column(contractor.Populate_Bank_Id().Tables[0], "BANK_ID"));

            Assert.Contains(hides.ToString(), Column(contractor.Populate_Company().Tables[0], "COMPANY_ID"));
            // A null grid is accepted, and afterwards the company leaves the active list.
            new CompanyInformation().UpdateCompanyStatus(null, hides.ToString());
            Assert.DoesNotContain(hides.ToString(), Column(contractor.Populate_Company().Tables[0], "COMPANY_ID"));
        }

        /// <summary>An invoice with receipt and payment statuses, which only the payment pages (not built yet) set.</summary>
        private static void NewInvoice(int contractorId, string number, string date, decimal gross, int receipt, int payment, int invCompany = 0)
        {
            // CONVERT style 103 reads the date as dd/mm/yyyy. The statuses are written straight
            // in, so the search flags have rows to match.
            Db.Exec("INSERT INTO INVOICE (CONTRACTOR_ID, INV_COMPANY_ID, INVOICE_NUMBER, INVOICE_DATE, GROSS_AMOUNT, RECEIPT_STATUS, PAYMENT_STATUS) VALUES ("
                + contractorId + ", " + invCompany + ", '" + number + "', CONVERT(DATETIME, '" + date + "', 103), " + gross + ", " + receipt + ", " + payment + ")");
        }

        [Fact]
        public void the_contractor_invoice_search_binds_the_invoices_that_match_sorted_or_says_none_was_found()
        {
            int id = NewContractor(Db.Unique("Billed"));
            NewInvoice(id, "A-1", "10/01/2024", 100, 0, 0);
            NewInvoice(id, "A-2", "20/01/2024", 250, 1, 2);
            NewInvoice(id, "A-3", "05/03/2024", 400, 2, 2);
            DataGrid grid = new DataGrid();
            Label label = new Label();
            Contractor contractor = new Contractor();

            // With no filters the three invoices are listed, sorted by gross amount: 100, 250,
            // 400.
            contractor.SelectContractorSubcontractorInvoiceDetail(grid, 1, label, id, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, "GROSS_AMOUNT");
            Assert.Equal(new[] { "A-1", "A-2", "A-3" }, Column(Bound(grid), "INVOICE_NUMBER"));
            // "200" in the first amount field plus the January range leaves only A-2, because A-1
            // is 100 and A-3 is dated in March.
            contractor.SelectContractorSubcontractorInvoiceDetail(grid, 1, label, id, "200", "", "01/01/2024", "31/01/2024", 0, 0, 0, 0, 0, 0, 1, "");
            Assert.Equal(new[] { "A-2" }, Column(Bound(grid), "INVOICE_NUMBER"));
            // These status flags keep A-1 and A-3 and leave out A-2, and A-3 is listed first. The
            // label stays hidden while rows are found.
            contractor.SelectContractorSubcontractorInvoiceDetail(grid, 1, label, id, "", "", "", "", 0, 1, 0, 1, 0, 0, 0, "");
            Assert.Equal(new[] { "A-3", "A-1" }, Column(Bound(grid), "INVOICE_NUMBER"));
            Assert.False(label.Visible);

            // When nothing matches, the label shows "No Record Found" and the grid is hidden.
            contractor.SelectContractorSubcontractorInvoiceDetail(grid, 1, label, id, "", "99", "", "", 0, 0, 0, 0, 0, 0, 0, "");
            Assert.Equal("No Record Found", label.Text);
            Assert.True(label.Visible);
            Assert.False(grid.Visible);
        }

        [Fact]
        public void only_the_partly_matched_receipts_of_the_contractor_are_listed()
        {
            int id = NewContractor(Db.Unique("Payer"));
            foreach (string values in new[] { "'R-part', 100, 40", "'R-none', 100, 0", "'R-full', 100, 100" })
            {
                // Each row holds an amount and an allocated amount: 40 of 100 allocated, none
                // allocated, and all of it allocated.
                Db.Exec("INSERT INTO RECEIPT (CONTRACTOR_ID, RECEIPT_REF_NUMBER, AMOUNT, ALLOCATED_AMOUNT) VALUES (" + id + ", " + values + ")");
            }
            // Only the receipt with some but not all of its amount allocated is listed, with
            // BALANCE 100 − 40 = 60.
            DataTable receipts = new Contractor().Get_Partially_Reciept(id);
            Assert.Equal(new[] { "R-part" }, Column(receipts, "RECEIPT_REF_NUMBER"));
            Assert.Equal(60m, receipts.Rows[0]["BALANCE"]);
        }

        [Fact]
        public void a_supplier_is_saved_with_a_setup_country_and_expense_type_and_read_back_field_by_field()
        {
            string name = Db.Unique("Paper");
            string land = Db.Unique("Land");
            // "0" adds a country, and its id is then found by the unique name.
            new Setup().UpdatedgridCountry("0", land, "", "1");
            string country = Db.Scalar("SELECT COUNTRY_ID FROM MST_COUNTRY WHERE NAME = '" + land + "'").ToString();
            string expense = Db.Unique("Stationery");
            // "0" adds an expense type, and the call returns its new id.
            int expenseId = new Setup().UpdateExpenseDetails("0", expense, "ST", "1", 0, 0, "");
            Supplier supplier = new Supplier();
            int id = NewSupplier(name, country, expenseId.ToString(), "1");
            // A second supplier with the same name is refused with 0.
            Assert.Equal(0, NewSupplier(name));

            // The details come as one "~"-joined string. It holds the id, the trimmed name and the
            // address first, the country id at index 7, then the country name, expense name, "1"
            // and "SUP" plus the padded id at indexes 15 to 18. An unknown id gives "".
            string[] fields = supplier.getSupplierDetails(id.ToString()).Split('~');
            Assert.Equal(new[] { id.ToString(), name, "1 Mill Lane" }, fields.Take(3).ToArray());
            Assert.Equal(country, fields[7]);
            Assert.Equal(new[] { land, expense, "1", "SUP" + id.ToString("00000") }, fields.Skip(15).Take(4).ToArray());
            Assert.Equal("", supplier.getSupplierDetails("-1"));
        }

        [Fact]
        public void the_supplier_grid_filters_by_name_and_status_and_says_when_none_is_found()
        {
            string stem = Db.Unique("Ink");
            int first = NewSupplier(stem + "A");
            NewSupplier(stem + "B");
            Supplier supplier = new Supplier();
            // The status update takes a null grid. A non-numeric id makes the database throw, and
            // the SqlException reaches the caller.
            supplier.UpdateSupplierStatus(null, first.ToString());
            Assert.Throws<SqlException>(() => supplier.UpdateSupplierStatus(null, "x"));
            DataGrid grid = new DataGrid();
            HtmlTableRow row = new HtmlTableRow();
            Label label = new Label();

            // Sorted NAME DESC, B comes before A. The label counts the rows ("2  record found",
            // with two spaces), and the message row stays hidden.
            supplier.getsupplier(grid, "NAME DESC", stem, row, label, "");
            Assert.Equal(new[] { stem + "B", stem + "A" }, Column(Bound(grid), "NAME"));
            Assert.Equal("2  record found", label.Text);
            Assert.False(row.Visible);
            // Status "0" keeps only the supplier whose status was updated.
            supplier.getsupplier(grid, "", stem, row, label, "0");
            Assert.Equal(new[] { stem + "A" }, Column(Bound(grid), "NAME"));
            // When nothing matches, the label says so, the message row shows and the grid hides.
            supplier.getsupplier(grid, "", Db.Unique("none"), row, label, "");
            Assert.Equal("No record found", label.Text);
            Assert.True(row.Visible);
            Assert.False(grid.Visible);
            Assert.Contains(stem + "B", Column(supplier.getsupplier().Tables[0], "NAME"));
        }

        [Fact]
        public void supplier_contacts_are_added_updated_and_bound_to_the_repeater()
        {
            int id = NewSupplier(Db.Unique("Toner"));
            Supplier supplier = new Supplier();
            Repeater repeater = new Repeater();
            // BindContactDetails returns the number of contacts bound and hides the repeater when
            // there are none.
            Assert.Equal(0, supplier.BindContactDetails(repeater, id.ToString()));
            Assert.False(repeater.Visible);

            // With a supplier id and "1" a contact is added, and its padded type is read back
            // trimmed. Supplier -1 returns 0.
            Assert.Equal(1, supplier.InsertUpdateContactDetails(id.ToString(), " Sales ", "Ann", "Rep", "0300", "ann@supplier.example", "1"));
            Assert.Equal(0, supplier.InsertUpdateContactDetails("-1", "Sales", "Ann", "Rep", "", "", "1"));
            Assert.Equal(1, supplier.BindContactDetails(repeater, id.ToString()));
            DataRowView contact = (DataRowView)repeater.Items[0].DataItem;
            Assert.Equal("Sales", contact["CONTACT_TYPE"]);

            // With a contact id as the first argument and "2", the same contact is updated rather
            // than a new one added.
            Assert.Equal(1, supplier.InsertUpdateContactDetails(contact["CONTACT_ID"].ToString(), "Accounts", "Ann", "Clerk", "", "", "2"));
            supplier.BindContactDetails(repeater, id.ToString());
            Assert.Equal("Clerk", ((DataRowView)repeater.Items[0].DataItem)["DESIGNATION"]);
            Assert.True(repeater.Visible);
        }

        [Fact]
        public void a_supplier_invoice_is_saved_with_its_lines_changed_with_a_history_and_found_by_the_search()
        {
            int supplierId = NewSupplier(Db.Unique("Chairs"));
            Supplier supplier = new Supplier();
            // Id 0 creates the invoice, and the lines come as parallel "~" lists. The line ids are
            // 0 for new lines, and the fifth list, 12 and 8, adds up to the header's 20. The
            // header's 120 is 100 + 20.
            int id = supplier.save_Supplier_Invoice_Detail(0, supplierId, 0, "C-1", "15/01/2024", 20, "note", 120, 20, 100, "", 1,
                "Chair~Desk~", "60~40~", "0~0~", "20~20~", "12~8~", "");
            // The same invoice number for the same supplier is refused.
            Assert.Equal(0, supplier.save_Supplier_Invoice_Detail(0, supplierId, 0, "C-1", "16/01/2024", 0, "", 1, 0, 1, "", 1, "X~", "1~", "0~", "0~", "0~", ""));

            DataSet saved = supplier.SelectSupplierInvoice_Details(id);
            // The date comes back as day-first text.
            Assert.Equal("15/01/2024", saved.Tables[0].Rows[0]["INVOICE_DATE"]);
            Assert.Equal(new[] { "Chair", "Desk" }, Column(saved.Tables[1], "DESCRIPTION"));
            string chair = saved.Tables[1].Rows[0]["SUPPLIER_INVOICE_DETAIL_ID"].ToString();

            // Only the chair line is passed, with its id, so the desk line is removed. The reason
            // goes into the history, and the two old lines go into its details.
            Assert.Equal(id, supplier.save_Supplier_Invoice_Detail(id, supplierId, 0, "C-1", "15/01/2024", 20, "note", 84, 14, 70, "desk returned", 1,
                "Chair~", "70~", chair + "~", "20~", "14~", ""));
            DataTable lines = supplier.SelectSupplierInvoice_Details(id).Tables[1];
            Assert.Equal(new[] { chair }, Column(lines, "SUPPLIER_INVOICE_DETAIL_ID"));
            Assert.Equal(70m, lines.Rows[0]["AMOUNT"]);
            Assert.Equal("desk returned", Db.Scalar("SELECT REASON FROM SUPPLIER_INVOICE_HISTORY WHERE SUPPLIER_INVOICE_ID = " + id));
            Assert.Equal(2, Db.Scalar("SELECT COUNT(*) FROM SUPPLIER_INVOICE_HISTORY_DETAIL D, SUPPLIER_INVOICE_HISTORY H WHERE "
                + "D.SUPPLIER_INVOICE_HISTORY_ID = H.SUPPLIER_INVOICE_HISTORY_ID AND H.SUPPLIER_INVOICE_ID = " + id));

            DataGrid grid = new DataGrid();
            Label label = new Label();
            // The gross after the edit is 84, which lies within 80 to 90. The row shows its
            // payment status as the text "Unpaid".
            supplier.SelectSupplierInvoice_Detail(grid, supplierId, "80", "90", "01/01/2024", "31/01/2024", 0, label, 0, 0, 1, "INVOICE_NUMBER");
            Assert.Equal("Unpaid", Bound(grid).Rows[0]["PAYMENT_STATUS"]);
            // With 1 in that flag position nothing matches, and the grid is hidden.
            supplier.SelectSupplierInvoice_Detail(grid, supplierId, "", "", "", "", 0, label, 1, 0, 0, "");
            Assert.Equal("No Record Found", label.Text);
            Assert.False(grid.Visible);
        }

        [Fact]
        public void the_header_then_lines_form_of_a_supplier_invoice_records_the_old_lines_in_the_history_version()
        {
            int supplierId = NewSupplier(Db.Unique("Lamps"));
            Supplier supplier = new Supplier();
            // The header is saved first, and the returned table gives the new invoice id. The
            // lines are then added one at a time, with line id 0 and history 0.
            DataTable header = supplier.InsertSupplierInvoice_Detail(supplierId, 0, "L-1", "01/02/2024", 0, "", 50, 0, 50, 0, "", 1, "");
            int id = Convert.ToInt32(header.Rows[0]["SUPPLIER_INVOICE_ID"]);
            int line = supplier.InsertSupplier_Detail(id, "Lamp", 50, 0, 0);
            Assert.True(line > 0);

            // Passing the invoice id with a reason makes a history version, and its id is returned
            // in the table.
            header = supplier.InsertSupplierInvoice_Detail(supplierId, 0, "L-1", "01/02/2024", 0, "", 40, 0, 40, id, "cheaper lamp", 1, "");
            int history = Convert.ToInt32(header.Rows[0]["SUPPLIER_INVOICE_HISTORY_ID"]);
            Assert.True(history > 0);
            // Calling with the line id and the history id copies the line into the history at its
            // old amount, 50. It has to happen before the update, or the history would get 40.
            Assert.True(supplier.InsertSupplier_Detail(id, "Lamp", 50, line, history) > 0);
            // With history 0 the line itself is updated, and its id is returned.
            Assert.Equal(line, supplier.InsertSupplier_Detail(id, "Lamp", 40, line, 0));
            Assert.Equal(40m, supplier.SelectSupplierInvoice_Details(id).Tables[1].Rows[0]["AMOUNT"]);
            Assert.Equal(50m, Db.Scalar("SELECT AMOUNT FROM SUPPLIER_INVOICE_HISTORY_DETAIL WHERE SUPPLIER_INVOICE_HISTORY_ID = " + history));
        }

        [Fact]
        public void getMoneyFormat_groups_thousands_also_of_negative_amounts_and_PageReset_keeps_the_grid_within_its_rows()
        {
            Supplier supplier = new Supplier();
            // The integer part is grouped in threes with commas. The decimals stay as written, so
            // "999.5" is unchanged.
            Assert.Equal("1,234,567.89", supplier.getMoneyFormat("1234567.89"));
            Assert.Equal("999.5", supplier.getMoneyFormat("999.5"));
            Assert.Equal("-123.45", supplier.getMoneyFormat("-123.45"));
            Assert.Equal("-123,456.00", supplier.getMoneyFormat("-123456.00"));

            // With PageSize 10, 31 rows give pages 0 to 3, so page 3 stays. With 25 rows page 3
            // lies past the end and becomes 2. With 20 rows page 2 becomes 0.
            DataGrid grid = new DataGrid { PageSize = 10, CurrentPageIndex = 3 };
            supplier.PageReset(grid, 31);
            Assert.Equal(3, grid.CurrentPageIndex);
            supplier.PageReset(grid, 25);
            Assert.Equal(2, grid.CurrentPageIndex);
            supplier.PageReset(grid, 20);
            Assert.Equal(0, grid.CurrentPageIndex);
        }

        [Fact]
        public void a_company_is_added_updated_viewed_listed_turned_inactive_and_says_when_it_has_transactions()
        {
            CompanyInformation company = new CompanyInformation();
            string name = Db.Unique("Acme");
            int id = Db.Closes(() => NewCompany(name, "1", "07/07/2021"));
            // A second company with the same name isn't saved, and 0 comes back.
            Assert.Equal(0, NewCompany(name));
            // With a final 0 the update keeps the first financial-year start, as the read below
            // shows. The call after it passes 1, and the new start date is stored.
            Assert.Equal(id, Db.Closes(() => company.UpdateCompanyInformation(id.ToString(), name + " Ltd", "07/07/2021", "0123", "GB1", "T1", "1 Quay", "", "Hull", "",
                "HU1", "0100", "", "co@company.example", "logo.png", "1", "1", "", "01/01/2025", "31/12/2025", "06/04/2025", "05/04/2026", 0)));
            DataRow row = company.viewCompanyInformation(id.ToString()).Tables[0].Rows[0];
            Assert.Equal(name + " Ltd", row["NAME"]);
            Assert.Equal("01/04/2024", row["FY_START_DATE"]);
            company.UpdateCompanyInformation(id.ToString(), name + " Ltd", "07/07/2021", "", "", "", "", "", "", "", "", "", "", "", "", "0", "1", "",
                "01/01/2025", "31/12/2025", "06/04/2025", "05/04/2026", 1);
            Assert.Equal("01/01/2025", company.viewCompanyInformation(id.ToString()).Tables[0].Rows[0]["FY_START_DATE"]);

            DataGrid grid = new DataGrid();
            HtmlTableRow message = new HtmlTableRow();
            Label label = new Label();
            // The search takes sort, name, status and incorporation date. The label counts the
            // rows, "1 Records found".
            company.getCompany(grid, "NAME", name, message, label, "", "07/07/2021");
            Assert.Equal("1 Records found", label.Text);
            company.UpdateCompanyStatus(grid, id.ToString());
            // After the status update, a status "1" search no longer finds the company.
            company.getCompany(grid, "", name, message, label, "1", "07/07/2021");
            Assert.Equal("No record found", label.Text);
            // A different incorporation date matches nothing, and the grid is hidden.
            company.getCompany(grid, "", name, message, label, "", "08/07/2021");
            Assert.False(grid.Visible);
            Assert.Contains(name + " Ltd", Column(company.getCompany().Tables[0], "NAME"));

            Assert.Equal(0, company.count_Trancsaction_for_Fyear(id.ToString()));
            // A supplier invoice booked to the company counts as one transaction.
            new Supplier().save_Supplier_Invoice_Detail(0, NewSupplier(Db.Unique("Desks")), id, "D-1", "01/05/2024", 0, "", 10, 0, 10, "", 1, "", "", "", "", "", "");
            Assert.Equal(1, Db.Closes(() => company.count_Trancsaction_for_Fyear(id.ToString())));
        }

        [Fact]
        public void company_bank_links_keep_their_receiving_and_paying_flags_and_are_listed_by_Bind_Banks()
        {
            int id = NewCompany(Db.Unique("Banked"));
            int current = NewBank(id, Db.Unique("Current"), "1001"), reserve = NewBank(id, Db.Unique("Reserve"), "1002");
            CompanyInformation company = new CompanyInformation();
            // An empty link id creates a link of the bank to the company with its receiving and
            // paying flags, and "0" does the same.
            int link = company.SaveBankDetails(id.ToString(), "", current.ToString(), "1", "0", "11");
            Assert.True(link > 0);
            Assert.True(company.SaveBankDetails(id.ToString(), "0", reserve.ToString(), "0", "1", "11") > 0);
            // Linking the same bank a second time is refused.
            Assert.Equal(0, company.SaveBankDetails(id.ToString(), "", current.ToString(), "1", "1", "11"));

            DataRow first = company.Bind_Banks(id).Rows.Cast<DataRow>().Single(r => (int)r["BANK_ID"] == current);
            Assert.Equal(new object[] { 1, 0 }, new[] { first["RECEIVING"], first["PAYING"] });
            // Passing the link id updates that link and returns its id.
            Assert.Equal(link, company.SaveBankDetails(id.ToString(), link.ToString(), current.ToString(), "1", "1", "11"));
            // With "12" and the link id, the link is removed and 1 is returned, which leaves only
            // the reserve bank.
            Assert.Equal(1, company.SaveBankDetails(id.ToString(), link.ToString(), "", "", "", "12"));
            Assert.Equal(new[] { reserve.ToString() }, Column(company.Bind_Banks(id), "BANK_ID"));
        }

        [Fact]
        public void an_invoicing_company_is_saved_with_its_banks_checked_for_invoices_listed_and_turned_inactive()
        {
            int companyId = NewCompany(Db.Unique("Parent"));
            int bank = NewBank(companyId, Db.Unique("Inv"), "2001");
            string name = Db.Unique("Invoicing");
            CompanyInformation company = new CompanyInformation();
            // The banks come as a comma list with a trailing comma, and each bank id becomes a row
            // of MST_INVOICING_COMPANY_BANK.
            int id = Db.Closes(() => company.AddInvoicingCompanyInformation(companyId, name, "02/02/2022", "99", "1 Dock", "", "Hull", "", "HU3", "0100", "",
                "inv@company.example", "1", bank + ",", "", "GB9", "T9", "", "0", 0, "4", "40", "40-1", "5", "50", "50-1"));
            // A second invoicing company with the same name is refused.
            Assert.Equal(0, company.AddInvoicingCompanyInformation(companyId, name, "", "", "", "", "", "", "", "", "", "", "1", "", "", "", "", "",
                "0", 0, "", "", "", "", "", ""));
            Assert.Equal(bank, Db.Scalar("SELECT BANK_ID FROM MST_INVOICING_COMPANY_BANK WHERE INVOICING_COMPANY_ID = " + id));

            // TRANSACTIONS counts the invoices whose INV_COMPANY_ID is this company, 0 before the
            // invoice below and 1 after it.
            Assert.Equal(0, company.Select_Invoicing_Company(id).Rows[0]["TRANSACTIONS"]);
            NewInvoice(NewContractor(Db.Unique("Client")), "V-1", "03/03/2024", 10, 0, 0, id);
            Assert.Equal(1, company.Select_Invoicing_Company(id).Rows[0]["TRANSACTIONS"]);

            DataGrid grid = new DataGrid();
            HtmlTableRow message = new HtmlTableRow();
            Label label = new Label();
            company.getInvoicingCompany(grid, "NAME", name, message, label, "1", "02/02/2022");
            Assert.Equal("1 Records found", label.Text);
            // After the status update the search finds nothing and shows the message row.
            company.UpdateCompanyStatus_INV(grid, id.ToString());
            company.getInvoicingCompany(grid, "", name, message, label, "1", "");
            Assert.Equal("No record found", label.Text);
            Assert.True(message.Visible);
        }
    }
}
