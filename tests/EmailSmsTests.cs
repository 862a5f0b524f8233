/*
 * Exercises the business layer's email templates, master documents, mail sending and SMS messaging
 * against a live database and a captured mailbox. Helpers upload master documents, insert
 * templates and compose messages, and return the new ids. Each fact feeds those ids back into
 * lookups, listings, updates and deletions. Db.Unique makes names distinct, so facts sharing one
 * database find only their own rows. Grid binders read the sign-in that WebHost.SignedIn sets up,
 * so that call must come before binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using Xunit;

namespace BUSINESSLAYER.Tests
{
    public class EmailSmsTests
    {
        /// <summary>
        /// xunit builds a new class instance for each fact, so these two objects are fresh per
        /// test; only the database carries state between facts.
        /// </summary>
        private readonly EmailTemplates templates = new EmailTemplates();
        private readonly SMS sms = new SMS();

        /// <summary>Master documents uploaded as the master document page uploads them; their ids.</summary>
        private string[] NewMasterDocs(params string[] names)
        {
            // UploadMasterDoc takes four pipe-separated lists in the same order: names,
            // descriptions, paths and file names. For example, names A and B give "A|B", "A
            // terms|B terms", "/docs/A.pdf|/docs/B.pdf" and "A.pdf|B.pdf".
            templates.UploadMasterDoc(string.Join("|", names), string.Join("|", names.Select(n => n + " terms")),
                string.Join("|", names.Select(n => "/docs/" + n + ".pdf")), string.Join("|", names.Select(n => n + ".pdf")));
            // The upload returns no ids, so every master document is read back and each name is
            // matched exactly.
            DataTable all = templates.GetMasterDocuments();
            // Single throws if a name matches no row or several rows, which unique names prevent.
            // The ids come back in the order the names were given.
            return names.Select(n => all.AsEnumerable().Single(r => r["DOCUMENT_NAME"].ToString() == n)["DOCUMENT_ID"].ToString()).ToArray();
        }

        /// <summary>
        /// An empty first argument inserts a new template and returns its id, or 0 when the insert
        /// is refused. The own-document name, path and file arguments are filled only when ownDocs
        /// is given; otherwise all of them are blank.
        /// </summary>
        private int NewTemplate(string description, string masterIds = "", string ownDocs = "")
        {
            return templates.InsertEmailTemplateDetails("", description, "Welcome [FIRST_NAME]", "<p>Hello</p>", "1", "boss@company.example",
                "0", masterIds, ownDocs, ownDocs == "" ? "" : "own", ownDocs == "" ? "" : "/docs/own.pdf", ownDocs == "" ? "" : "own.pdf", "1");
        }

        /// <summary>
        /// Flattens one column to strings, so Assert.Equal can compare ordered arrays.
        /// </summary>
        private static string[] Column(DataTable table, string column)
        {
            return table.AsEnumerable().Select(r => r[column].ToString()).ToArray();
        }

        [Fact]
        public void a_template_is_saved_with_its_documents_and_read_back()
        {
            string name = Db.Unique("Welcome");
            string[] docs = NewMasterDocs(Db.Unique("Terms"), Db.Unique("Rates"));
            // The master ids are passed in reverse order on purpose.
            int id = NewTemplate(name, docs[1] + "," + docs[0], "Own");
            Assert.True(id > 0);
            // Details come back as tilde-joined fields with a trailing tilde. The master ids
            // return as docs[0],docs[1] even though they were passed reversed.
            Assert.Equal(name + "~Welcome [FIRST_NAME]~<p>Hello</p>~1~boss@company.example~0~" + docs[0] + "," + docs[1] + "~",
                templates.getEmailTemplateDetails(id.ToString()));
            // A description that differs only in case and surrounding spaces counts as a duplicate
            // and returns 0; an empty description also returns 0.
            Assert.Equal(0, NewTemplate(" " + name.ToUpper() + " "));
            Assert.Equal(0, NewTemplate(""));

            // Passing the existing id updates that row in place and returns the same id. The
            // master list shrinks to docs[1] alone.
            Assert.Equal(id, templates.InsertEmailTemplateDetails(id.ToString(), name, "New", "<p>Bye</p>", "0", "", "1", docs[1], "", "", "", "", "1"));
            Assert.Equal(name + "~New~<p>Bye</p>~0~~1~" + docs[1] + "~", templates.getEmailTemplateDetails(id.ToString()));
            // The own document survives the update, even though no own-document arguments were
            // passed.
            Assert.Equal(new[] { "Own" }, Column(templates.GetTemplateSpecificDocs(id.ToString()), "DOCUMENT_NAME"));
            // An id with no template gives an empty string, not null.
            Assert.Equal("", templates.getEmailTemplateDetails("0"));
        }

        [Fact]
        public void templates_are_listed_by_description_and_status_and_column_4_needs_right_41()
        {
            string name = Db.Unique("Reminder");
            int id = NewTemplate(name);
            NewTemplate(name + "b");
            WebHost.SignedIn("1", "41");
            // Page index 4 lies past the two matching rows, so the binder must reset it to 0. Five
            // columns are added so that index 4 exists.
            DataGrid grid = new DataGrid { PageSize = 10, CurrentPageIndex = 4 };
            for (int i = 0; i < 5; i++) grid.Columns.Add(new BoundColumn { DataField = "DESCRIPTION" });
            Label label = new Label();
            // Sorting by description descending puts the "b" template first.
            templates.getEmailTemplates(grid, "DESCRIPTION DESC", name, "", label);
            Assert.Equal("2 record(s) found.", label.Text);
            Assert.Equal(0, grid.CurrentPageIndex);
            Assert.Equal(name + "b", ((DataView)grid.DataSource)[0]["DESCRIPTION"]);
            // The bound view is also stored in the setup session's COMMON_TABLE as the same
            // object.
            Assert.Same(grid.DataSource, ((Setup_Info_Session)User_Sessions.GetSession("Setup_Info_Session")).COMMON_TABLE);
            // The fifth column shows because the signed-in user holds right "41".
            Assert.True(grid.Columns[4].Visible);

            // A search that matches nothing sets a red message, hides the grid and clears
            // COMMON_TABLE.
            templates.getEmailTemplates(grid, "", Db.Unique("none"), "", label);
            Assert.Equal("<font color='red'>No record found</font>", label.Text);
            Assert.False(grid.Visible);
            Assert.Null(((Setup_Info_Session)User_Sessions.GetSession("Setup_Info_Session")).COMMON_TABLE);

            // After this status change, the status filter separates the two templates: "1" returns
            // only the "b" one and "0" returns only the updated one.
            templates.UpdateEmailTemplateStatus(id.ToString(), "1");
            Assert.Equal(new[] { name + "b" }, Column(templates.getEmailTemplates(name, "1"), "DESCRIPTION"));
            Assert.Equal(new[] { name }, Column(templates.getEmailTemplates(name, "0"), "DESCRIPTION"));

            // Without right "41", the unfiltered overload hides the fifth column and binds a
            // DataTable rather than a DataView.
            WebHost.SignedIn("1", "");
            templates.getEmailTemplates(grid, label);
            Assert.Contains(name, Column((DataTable)grid.DataSource, "DESCRIPTION"));
            Assert.False(grid.Columns[4].Visible);
        }

        [Fact]
        public void a_template_attaches_its_master_documents_and_its_own_which_are_deleted_one_by_one()
        {
            string[] docs = NewMasterDocs(Db.Unique("Handbook"));
            int id = NewTemplate(Db.Unique("Starter"), docs[0]);
            // An own document can also be added after the template exists.
            templates.InsertTemplateDocumentDetails(id.ToString(), "Map", "how to find us", "/docs/map.pdf");
            DataTable own = templates.GetTemplateSpecificDocs(id.ToString());
            Assert.Equal("/docs/map.pdf", own.Rows[0]["DOCUMENT_PATH"]);
            DataTable attached = templates.GetAttachedDocument(id.ToString());
            // Attached documents list the masters first with IS_MASTER 1, then the own documents
            // with 0.
            Assert.Equal(new[] { docs[0] + "=1", own.Rows[0]["DOCUMENT_ID"] + "=0" },
                attached.AsEnumerable().Select(r => r["DOCUMENT_ID"] + "=" + r["IS_MASTER"]).ToArray());

            // Deletion returns the number of rows removed: 1 the first time, 0 once the document
            // is gone.
            Assert.Equal(1, templates.DeleteDocument(own.Rows[0]["DOCUMENT_ID"].ToString()));
            Assert.Equal(0, templates.DeleteDocument(own.Rows[0]["DOCUMENT_ID"].ToString()));
            Assert.Equal(new[] { docs[0] }, Column(templates.GetAttachedDocument(id.ToString()), "DOCUMENT_ID"));

            Repeater repeater = new Repeater();
            // The Repeater overload binds the master document list.
            templates.BindUploadedFiles(repeater);
            Assert.Contains(docs[0], repeater.Items.Cast<RepeaterItem>().Select(i => ((DataRowView)i.DataItem)["DOCUMENT_ID"].ToString()));
        }

        [Fact]
        public void master_documents_are_listed_sorted_and_deleted_also_from_the_templates()
        {
            string[] docs = NewMasterDocs(Db.Unique("A"), Db.Unique("B"));
            int id = NewTemplate(Db.Unique("Both"), string.Join(",", docs));
            // PageSize 1 makes one page per document, and index 9999 lies past the end. The binder
            // pulls the index back to the last page, count - 1.
            DataGrid grid = new DataGrid { PageSize = 1, AllowPaging = true, CurrentPageIndex = 9999 };
            // Returns the total number of master documents, which matches GetMasterDocuments.
            int count = templates.BindUploadedFiles(grid, "1", "DOCUMENT_ID DESC");
            Assert.Equal(templates.GetMasterDocuments().Rows.Count, count);
            Assert.Equal(count - 1, grid.CurrentPageIndex);
            Assert.True(grid.Visible);
            // Under "DOCUMENT_ID DESC" the test expects docs[1] on the first page, so docs[1] must
            // hold the highest id.
            Assert.Equal(docs[1], ((DataView)grid.DataSource)[0]["DOCUMENT_ID"].ToString());

            // Deleting a master returns 1, and 0 when repeated. It also drops the id from every
            // template that referenced it, so the template's details end with docs[1] alone.
            Assert.Equal(1, templates.DeleteMasterDocument(docs[0]));
            Assert.Equal(0, templates.DeleteMasterDocument(docs[0]));
            Assert.EndsWith("~" + docs[1] + "~", templates.getEmailTemplateDetails(id.ToString()));
            Assert.DoesNotContain(docs[0], Column(templates.GetMasterDocuments(), "DOCUMENT_ID"));
        }

        /// <summary>
        /// Sets only the recipient, subject and HTML body; each fact sets the other fields it
        /// needs.
        /// </summary>
        private static MailComponent NewMail(string to)
        {
            return new MailComponent { MailTo = to, MailSubject = "Invoice", MailBody = "<p>Your <b>invoice</b></p>" };
        }

        [Fact]
        public void Send_Mail_delivers_an_html_mail_with_copy_and_attachment()
        {
            string to = Db.Unique("ann") + "@mailhost.example", file = Path.Combine(Path.GetTempPath(), Db.Unique("rates") + ".txt");
            File.WriteAllText(file, "rate card");
            MailComponent mail = NewMail(to);
            mail.MailFrom = "desk@company.example";
            mail.MailCc = "boss@company.example";
            mail.MailAttachment = file;
            // Send_Mail returns "sent" and sets MailSuccess.
            Assert.Equal("sent", mail.Send_Mail());
            Assert.True(mail.MailSuccess);

            // The captured message is found by recipient and arrives as a dictionary keyed by
            // from, cc, subject, html, attachments and recipients.
            Dictionary<string, object> got = Mail.WaitFor(m => Mail.To(m, to));
            Assert.Equal("desk@company.example", got["from"]);
            Assert.Equal(new[] { "boss@company.example" }, ((ArrayList)got["cc"]).Cast<string>());
            Assert.Equal("Invoice", got["subject"]);
            Assert.Contains("<b>invoice</b>", (string)got["html"]);
            // The attachment carries the file's name without its directory, and the file's text as
            // content.
            Dictionary<string, object> attachment = (Dictionary<string, object>)((ArrayList)got["attachments"])[0];
            Assert.Equal(Path.GetFileName(file), attachment["filename"]);
            Assert.Equal("rate card", attachment["content"]);
        }

        [Fact]
        public void SendAsynchronouslyEmail_queues_the_mail_that_then_arrives_from_the_configured_sender()
        {
            string to = Db.Unique("bob") + "@mailhost.example";
            // Returns "ok". No MailFrom is set, so the configured sender appears instead.
            Assert.Equal("ok", NewMail(to).SendAsynchronouslyEmail());
            Dictionary<string, object> got = Mail.WaitFor(m => Mail.To(m, to));
            Assert.Equal("accounts@mailhost.example", got["from"]);
            Assert.Equal(new[] { to }, ((ArrayList)got["recipients"]).Cast<string>());
            Assert.Equal("Invoice", got["subject"]);
        }

        [Fact]
        public void Send_Mail_reports_a_missing_recipient_and_a_blank_subject_but_still_sends_the_latter()
        {
            // With a null recipient, Send_Mail still returns "sent", but MailSuccess is false and
            // MailError names the blank recipient.
            MailComponent mail = NewMail(null);
            Assert.Equal("sent", mail.Send_Mail());
            Assert.False(mail.MailSuccess);
            Assert.Equal("To Email Id is blank.", mail.MailError);

            string to = Db.Unique("cy") + "@mailhost.example";
            mail = NewMail(to);
            // A blank subject records an error but keeps MailSuccess true, and the mail arrives
            // with an empty subject.
            mail.MailSubject = "";
            mail.Send_Mail();
            Assert.True(mail.MailSuccess);
            Assert.Equal("Email Subject is blank.", mail.MailError);
            Assert.Equal("", Mail.WaitFor(m => Mail.To(m, to))["subject"]);

            mail = NewMail(to);
            // The attachment file is never written, so sending fails with a non-empty MailError.
            mail.MailAttachment = Path.Combine(Path.GetTempPath(), Db.Unique("gone") + ".txt");
            mail.Send_Mail();
            Assert.False(mail.MailSuccess);
            Assert.NotEqual("", mail.MailError);
        }

        /// <summary>A sub-contractor who takes SMS (mobile 07-first, home 0113), as NewSub saves one.</summary>
        private static int SmsSub(out string first)
        {
            // NewSub saves a sub-contractor whose mobile is "07-" followed by the unique first
            // name.
            first = Db.Unique("Sam");
            return SubContractorTests.NewSub(first);
        }

        private int Compose(string destination, int sub, int ready = 1, string text = "Timesheet due")
        {
            // The typed number is left empty and the chosen destination is used. ready is passed
            // last and shows up as MESSAGE_STATUS.
            return sms.compose_Sms("", destination, text, 1, 2, sub, "1", 1, ready);
        }

        [Fact]
        public void compose_Sms_keeps_the_message_to_the_number_chosen_or_typed_but_not_to_both()
        {
            string first;
            int sub = SmsSub(out first);
            int id = Compose("07-" + first, sub);
            Assert.True(id > 0);
            DataRow row = sms.viewCompose(id).Rows[0];
            Assert.Equal("07-" + first, row["DESTINATION"]);
            Assert.Equal(first + " Lee", row["Name"]);
            Assert.Equal(1, row["MESSAGE_STATUS"]);

            // A typed number with no recipient is stored as typed.
            Assert.Equal("0999", sms.viewCompose(sms.compose_Sms("0999", "", "Hi", 1, 0, 0, "1", 1, 0)).Rows[0]["DESTINATION"]);
            // A typed number and a chosen one together are refused with 0, and so is
            // whitespace-only text.
            Assert.Equal(0, sms.compose_Sms("0999", "07-" + first, "Hi", 1, 2, sub, "1", 1, 1));
            Assert.Equal(0, Compose("07-" + first, sub, 1, " "));
        }

        [Fact]
        public void the_gateway_account_is_saved_in_place_of_the_old_and_read_back_while_active()
        {
            Label label = new Label();
            string user = Db.Unique("gw");
            // Returns 1 and writes the success text to the label.
            Assert.Equal(1, sms.UpdateTelecomUser(user, "secret", true, 3, label));
            Assert.Equal("Record Updated Successfully..", label.Text);
            TextBox name = new TextBox(), password = new TextBox();
            // Fills the two boxes with the saved user and password, and returns 0.
            Assert.Equal(0, sms.GetCompanyDetails(name, password, 6));
            Assert.Equal(user + "/secret", name.Text + "/" + password.Text);

            label.Text = "";
            // A blank user name returns 0 and leaves the label untouched.
            Assert.Equal(0, sms.UpdateTelecomUser(" ", "x", true, 3, label));
            Assert.Equal("", label.Text);
            // An inactive account replaces the old one. GetCompanyDetails then leaves the boxes as
            // they were, so details are read back only while active.
            sms.UpdateTelecomUser(user + "off", "x", false, 3, label);
            TextBox kept = new TextBox { Text = "typed" };
            sms.GetCompanyDetails(kept, password, 6);
            Assert.Equal("typed", kept.Text);
        }

        [Fact]
        public void unsent_messages_are_listed_shown_changed_formatted_for_the_gateway_and_deleted()
        {
            string first;
            int sub = SmsSub(out first);
            // One ready message and one draft (ready 0) to the home number.
            int ready = Compose("07-" + first, sub), draft = Compose("0113", sub, 0, "Draft");
            DataGrid grid = new DataGrid();
            Label none = new Label(), count = new Label();
            // Returns 1 when messages are found, and binds a DataView sorted as asked. The count
            // label has two spaces, and the draft is listed as well.
            Assert.Equal(1, sms.GetUnsentMessage("DESTINATION DESC", grid, none, count, 2, 1));
            DataView shown = (DataView)grid.DataSource;
            Assert.Equal(shown.Count + "  Message(s) found", count.Text);
            Assert.Equal("DESTINATION DESC", shown.Sort);
            Assert.Contains(draft.ToString(), shown.Cast<DataRowView>().Select(r => r["MESSAGE_ID"].ToString()));

            Label id = new Label(), to = new Label(), who = new Label(), state = new Label(), text = new Label();
            // Fills the labels with the header, destination, recipient name, state text and
            // message.
            sms.EditMessage(ready, id, to, who, state, text, 1, 1);
            Assert.Equal("SMS Message #" + ready + "|07-" + first + "|" + first + " Lee|Unsent|Timesheet due",
                string.Join("|", id.Text, to.Text, who.Text, state.Text, text.Text));

            // A chosen number without a typed one returns 1.
            Assert.Equal(1, sms.update_Sms("", "07 77", "Sent tomorrow", sub, "2", draft, 7, 1));
            // UpdateMessage returns destination, name, text and sub-contractor id, joined by
            // tildes.
            Assert.Equal("07 77~" + first + " Lee~Sent tomorrow~" + sub + "~", sms.UpdateMessage(draft, 1));
            // A typed number and a chosen one together return 0, and the message is not changed.
            Assert.Equal(0, sms.update_Sms("07 77", "07 78", "both", sub, "2", draft, 7, 1));
            // The second argument decides whether the draft is found: 1 finds it and 2 does not.
            Assert.Equal(1, sms.getMessageDetail(draft, 1).Rows.Count);
            Assert.Equal(0, sms.getMessageDetail(draft, 2).Rows.Count);

            int other = Compose("0800", 0, 0);
            // Of the three ids, only the ready and draft messages come back, and the spaces are
            // removed from "07 77" to give "0777". The message with no sub-contractor is not
            // returned.
            DataTable send = sms.getSmsInFormatToSend(ready + "," + draft + "," + other, "11");
            Assert.Equal(new[] { ready + "=07-" + first, draft + "=0777" }, send.AsEnumerable().Select(r => r["MESSAGE_ID"] + "=" + r["DESTINATION"]).ToArray());

            // Returns the number of deleted messages; repeating the call deletes nothing.
            Assert.Equal(3, sms.DeleteMessages(10, ready + "," + draft + "," + other));
            Assert.Equal(0, sms.viewCompose(ready).Rows.Count);
            Assert.Equal(0, sms.DeleteMessages(10, ready.ToString()));
        }

        [Fact]
        public void messages_sent_together_make_one_batch_listed_with_its_messages()
        {
            string first;
            int sub = SmsSub(out first);
            int one = Compose("07-" + first, sub), two = Compose("0113", sub);
            // Returns the number of messages moved into the batch. A repeat returns 0, and the
            // sent message no longer shows among the unsent.
            Assert.Equal(2, sms.SentMessage(8, one + "," + two));
            Assert.Equal(0, sms.SentMessage(8, one.ToString()));
            Assert.Equal(0, sms.getMessageDetail(one, 1).Rows.Count);

            // The test takes the first listed batch as the one just made, holding 2 messages.
            DataRow batch = sms.getSentBatchList("1").Rows[0];
            Assert.Equal(2, batch["MESSAGES"]);
            // The batch number is padded with spaces and still matches, and the batch's messages
            // are listed in id order.
            DataTable sent = sms.getSentBatchList(" " + batch["BATCH_NO"] + " ", "2");
            Assert.Equal(new[] { one.ToString(), two.ToString() }, Column(sent, "MESSAGE_ID"));
            Assert.Equal(first + " Lee", sent.Rows[0]["Name"]);
        }

        [Fact]
        public void received_messages_are_kept_under_the_sub_contractor_whose_number_sent_them_and_viewed_in_turn()
        {
            string first;
            int sub = SmsSub(out first);
            DataSet received = new DataSet();
            // Save_Receeved_Sms reads the first table's sender, messageText and receivedate
            // columns. The second table is added empty.
            DataTable inbox = received.Tables.Add();
            foreach (string c in new[] { "sender", "messageText", "receivedate" }) inbox.Columns.Add(c);
            received.Tables.Add();
            inbox.Rows.Add("07-" + first, "Running late", "05/03/2024 10:20:30");
            // This sender matches no sub-contractor's number.
            inbox.Rows.Add("0999" + first, "Who is this", "06/03/2024 08:00:00");
            sms.Save_Receeved_Sms(received);

            DataGrid inboxGrid = new DataGrid();
            // Mode 2 lists the received messages, and the test takes the first row as the latest.
            Assert.Equal(1, sms.GetUnsentMessage(null, inboxGrid, new Label(), new Label(), 2, 2));
            int latest = (int)((DataView)inboxGrid.DataSource)[0]["MESSAGE_ID"];
            Label id = new Label(), from = new Label(), who = new Label(), state = new Label(), text = new Label(), at = new Label();
            // "PREVIOUS" moves to the id just before, the message from the known mobile, with the
            // sub-contractor's name resolved.
            sms.ViewReceivedMessage(latest, id, from, who, state, text, at, 1, 2, "PREVIOUS");
            Assert.Equal("SMS Message #" + (latest - 1) + "|07-" + first + "|" + first + " Lee|Received|Running late|05/03/2024 10:20:30",
                string.Join("|", id.Text, from.Text, who.Text, state.Text, text.Text, at.Text));
            // An empty direction shows the latest message itself, and its unknown sender leaves
            // the name blank.
            sms.ViewReceivedMessage(latest, id, from, who, state, text, at, 1, 2, "");
            Assert.Equal("|Who is this", who.Text + "|" + text.Text);
            // "NEXT" from the latest stays on it, because no newer message exists.
            sms.ViewReceivedMessage(latest, id, from, who, state, text, at, 1, 2, "NEXT");
            Assert.Equal("Who is this", text.Text);
        }

        [Fact]
        public void the_phones_of_a_recipient_are_offered_only_when_it_takes_sms()
        {
            string first;
            int sub = SmsSub(out first);
            DropDownList phones = new DropDownList();
            // Lists the mobile and then the home number, with the stored numbers as values. The
            // mobile item's text is the passed "07 00".
            sms.Populate_Phone(phones, sub, "07 00", 0);
            Assert.Equal(new[] { "07-" + first + "=07 00", "0113=0113" }, phones.Items.Cast<ListItem>().Select(i => i.Value + "=" + i.Text).ToArray());
            // Kind "2" gives mobile$home$# followed by the first name.
            Assert.Equal("07-" + first + "$0113$#" + first, Db.Closes(() => sms.GetPhoneNumber(sub, "2", 0)));

            string quiet = Db.Unique("Quiet");
            // Saved so that it does not take SMS, which leaves it with no phones to offer.
            int none = new SubContractor().SaveSubContractorPersonal("-1", "Mr", quiet, "Lee", "", "", "M", "", "Single", "02/03/1980",
                "P1", "0", "", "T-" + quiet, "", "1 Road", "", "", "", "Leeds", "LS1", "0113", "07-" + quiet, "0", "", "", "1");
            phones = new DropDownList();
            sms.Populate_Phone(phones, none, "07 00", 0);
            Assert.Empty(phones.Items);
            // With no SMS phones, the result is "None".
            Assert.Equal("None", Db.Closes(() => sms.GetPhoneNumber(none, "2", 0)));

            string agency = Db.Unique("Agency");
            // Kind "1" looks up a contractor instead, in the same format.
            Assert.Equal("0700$0100$#" + agency, sms.GetPhoneNumber(ContractorsTests.NewContractor(agency), "1", 0));
        }
    }
}
