/*
 * Wraps the email-template stored procedure and a master-document procedure for web pages, and
 * chooses each operation with a string @CallType. Results are either returned as a raw DataTable,
 * or bound straight into a DataGrid or Repeater with a count or "No record found" message written
 * into a Label. The grid listings hide the fifth column unless privilege "41" is granted. The
 * searched, sortable listing keeps its bound DataView in the session's COMMON_TABLE, disposes
 * whichever view was there before, and clears it when nothing is found. Several reads and deletes
 * swallow database errors and fall back to null, 0 or an empty string, while inserts and the
 * status update let errors reach the caller.
 */
namespace BUSINESSLAYER
{
    using DataAccess;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using System.Web;
    using System.Web.UI.WebControls;

    public class EmailTemplates
    {
        /// <summary>
        /// Created in the constructor, and every database call in the class goes through this one
        /// instance.
        /// </summary>
        private DataAccess.DBAccess objDBAccess;
        /// <summary>
        /// Supplies FilterInput for search text and checkPrivilegeFunctionality for the
        /// column-hiding rule.
        /// </summary>
        private DataValidation objDataValidation = new DataValidation();

        public EmailTemplates()
        {
            this.objDBAccess = new DataAccess.DBAccess();
        }

        /// <summary>
        /// Runs call type 1 with search filters and returns the table as the procedure produced it,
        /// with no sorting or paging.
        /// </summary>
        public DataTable getEmailTemplates(string SearchValue, string Status)
        {
            SqlParameter[] araparam = new SqlParameter[3];
            araparam[0] = new SqlParameter("@CallType", "1");
            // Only the search text passes through FilterInput; Status is sent exactly as given.
            araparam[1] = new SqlParameter("@TemplateDescription", objDataValidation.FilterInput(SearchValue));
            araparam[2] = new SqlParameter("@Status1", Status);
            DataTable objGenericDataTable = this.objDBAccess.RunSPReturnDataTable("teltatix_spEmailTemplates", araparam);
            return objGenericDataTable;
        }

        /// <summary>
        /// Runs call type 1 without filters and binds every returned row, with none of the sort,
        /// page correction or session storage done by the five-argument overload.
        /// </summary>
        public void getEmailTemplates(DataGrid objGenericDataGrid, Label objlblMessage)
        {
            SqlParameter[] araparam = new SqlParameter[1];
            araparam[0] = new SqlParameter("@CallType", "1");
            DataTable objGenericDataTable = this.objDBAccess.RunSPReturnDataTable("teltatix_spEmailTemplates", araparam);
            if (objGenericDataTable.Rows.Count > 0)
            {
                objlblMessage.Text = objGenericDataTable.Rows.Count + " record(s) found.";
                objGenericDataGrid.DataSource = objGenericDataTable;
                objGenericDataGrid.DataBind();
                // Index 4 assumes the grid declares at least five columns; without privilege "41"
                // that column stays hidden after binding.
                if (!this.objDataValidation.checkPrivilegeFunctionality("41"))
                {
                    objGenericDataGrid.Columns[4].Visible = false;
                }
            }
            else
            {
                // The grid is hidden rather than bound to an empty table, so rows bound on an
                // earlier request are not displayed.
                objGenericDataGrid.Visible = false;
                objlblMessage.Text = "<font color='red'>No record found.</font>";
            }
        }

        /// <summary>
        /// Runs call type 3 with no template id and binds the rows through DefaultView; an empty
        /// result hides the repeater.
        /// </summary>
        public void BindUploadedFiles(Repeater objGenericRepeater)
        {
            DataTable dtGenericDataTable = null;
            // Any error leaves the repeater exactly as it was and shows no message.
            try
            {
                SqlParameter[] araparam = new SqlParameter[1];
                araparam[0] = new SqlParameter("@CallType", "3");
                dtGenericDataTable = this.objDBAccess.RunSPReturnDataTable("[teltatix_spEmailTemplates]", araparam);
                if (dtGenericDataTable.Rows.Count > 0)
                {
                    objGenericRepeater.DataSource = dtGenericDataTable.DefaultView;
                    objGenericRepeater.DataBind();
                    dtGenericDataTable = null;
                }
                else
                {
                    objGenericRepeater.Visible = false;
                }
            }
            catch
            {
            }
            finally
            {
                dtGenericDataTable = null;
            }
        }

        /// <summary>
        /// Search-and-sort listing: rows from getEmailTemplates(SearchValue, Status) are sorted,
        /// the grid's page index is corrected, and the view is saved to session and then bound.
        /// </summary>
        public void getEmailTemplates(DataGrid objGenericDataGrid, string strSortExp, string strSearch, string strStatus, Label lblMessage)
        {
            DataTable objGenericDataTable = this.getEmailTemplates(strSearch, strStatus);
            if ((objGenericDataTable != null) && (objGenericDataTable.Rows.Count > 0))
            {
                DataView dviewMain = objGenericDataTable.DefaultView;
                // An empty sort expression keeps the procedure's row order; otherwise the text, a
                // column name optionally followed by ASC or DESC, becomes the DataView sort.
                if (strSortExp != "")
                {
                    dviewMain.Sort = strSortExp;
                }
                lblMessage.Text = dviewMain.Count + " record(s) found.";
                objGenericDataGrid.Visible = true;
                // Runs before DataBind so that a page index left over from a longer earlier result
                // is brought back into range for the new row count.
                this.PageReset(objGenericDataGrid, dviewMain.Count);
                // The view stored in session is the very object bound below, sorted the same way.
                this.SetDataViewToSession(dviewMain);
                objGenericDataGrid.DataSource = dviewMain;
                objGenericDataGrid.DataBind();
                if (!this.objDataValidation.checkPrivilegeFunctionality("41"))
                {
                    objGenericDataGrid.Columns[4].Visible = false;
                }
            }
            else
            {
                objGenericDataGrid.Visible = false;
                lblMessage.Text = "<font color='red'>No record found</font>";
                // Drops the stored view so the session keeps nothing from a previous search once
                // this one finds no rows.
                this.RemoveCommonDataView();
            }
        }

        public int InsertEmailTemplateDetails(string strEmailTemplateId, string strTemplateDesc, string strEmailSubject, string strEmailBody, string strMailToCompanyMember, string strMemberEmailId, string strMailToContractor, string strTemplateDocumentIds, string strDocumentName, string strDocumentDescription, string strDocumentPath, string strFilesName, string strUserId)
        {
            int TemplateID = 0;
            SqlParameter[] araparam = new SqlParameter[14];
            araparam[0] = new SqlParameter("@EditId", strEmailTemplateId);
            araparam[1] = new SqlParameter("@TemplateDescription", strTemplateDesc);
            araparam[2] = new SqlParameter("@Subject", strEmailSubject);
            araparam[3] = new SqlParameter("@Body", strEmailBody);
            araparam[4] = new SqlParameter("@MailToMember", strMailToCompanyMember);
            araparam[5] = new SqlParameter("@MemberEMailId", strMemberEmailId);
            araparam[6] = new SqlParameter("@MailToContractor", strMailToContractor);
            araparam[7] = new SqlParameter("@MasterDocIds", strTemplateDocumentIds);
            araparam[8] = new SqlParameter("@DocumentsName", strDocumentName);
            araparam[9] = new SqlParameter("@Descriptions", strDocumentDescription);
            araparam[10] = new SqlParameter("@DocumentsPath", strDocumentPath);
            araparam[11] = new SqlParameter("@FilesName", strFilesName);
            araparam[12] = new SqlParameter("@UserId", strUserId);
            araparam[13] = new SqlParameter("@CallType", "2");
            DataTable objGenericDataTable = this.objDBAccess.RunSPReturnDataTable("teltatix_spEmailTemplates", araparam);
            if (objGenericDataTable.Rows.Count > 0)
            {
                // int.Parse throws when TemplateID is not an integer or is DBNull (which prints as
                // an empty string), and nothing here catches it.
                TemplateID = int.Parse(objGenericDataTable.Rows[0]["TemplateID"].ToString());
            }
            return TemplateID;
        }

        /// <summary>
        /// Call type 7; returns the first row's SUCCESS value, or 0 when no row comes back or any
        /// error occurs, including a SUCCESS that is not an integer.
        /// </summary>
        public int DeleteDocument(string strDocumentID)
        {
            DataTable dtGenericDataTable = null;
            int intSuccess = 0;
            try
            {
                SqlParameter[] araparam = new SqlParameter[2];
                araparam[0] = new SqlParameter("@EditId", strDocumentID);
                araparam[1] = new SqlParameter("@CallType", "7");
                dtGenericDataTable = this.objDBAccess.RunSPReturnDataTable("teltatix_spEmailTemplates", araparam);
                if (dtGenericDataTable.Rows.Count > 0)
                {
                    intSuccess = int.Parse(dtGenericDataTable.Rows[0]["SUCCESS"].ToString());
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                dtGenericDataTable = null;
            }
            return intSuccess;
        }

        /// <summary>
        /// A database error reaches the caller, so a document row that was not written is not
        /// taken as written.
        /// </summary>
        public void InsertTemplateDocumentDetails(string strDocumentID, string strDocumentName, string strDocumentDescription, string strDocumentPath)
        {
            try
            {
                SqlParameter[] araparam = new SqlParameter[5];
                araparam[0] = new SqlParameter("@EditId", strDocumentID);
                araparam[1] = new SqlParameter("@DocumentName", strDocumentName);
                araparam[2] = new SqlParameter("@Description", strDocumentDescription);
                araparam[3] = new SqlParameter("@DocumentPath", strDocumentPath);
                araparam[4] = new SqlParameter("@CallType", "4");
                // RunSP returns nothing, so this call type is run only for its effect;
                // GetMasterDocuments sends the same call type number without these document
                // parameters and reads a table.
                this.objDBAccess.RunSP("teltatix_spEmailTemplates", araparam);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Call type 3 with a template id, read as a DataSet; only the first table is used.
        /// </summary>
        public string getEmailTemplateDetails(string strTemplateId)
        {
            DataSet objGenericDataSet = null;
            StringBuilder objDetails = new StringBuilder();
            // An error at any point returns whatever text was built up to then, which may be
            // empty.
            try
            {
                SqlParameter[] araparam = new SqlParameter[2];
                araparam[0] = new SqlParameter("@EditId", strTemplateId);
                araparam[1] = new SqlParameter("@CallType", "3");
                objGenericDataSet = this.objDBAccess.RunSPReturnDataSet("[teltatix_spEmailTemplates]", araparam);
                if (objGenericDataSet.Tables.Count > 0)
                {
                    DataTable objGenericTable = objGenericDataSet.Tables[0];
                    if (objGenericTable.Rows.Count > 0)
                    {
                        // Each row adds seven fields, each followed by "~", so one row gives
                        // "desc~subj~body~member~memberEmail~contractor~docs~". A split on '~'
                        // yields seven values plus an empty last entry, and further rows follow
                        // directly after that trailing "~".
                        for (int i = 0; i < objGenericTable.Rows.Count; i++)
                        {
                            objDetails.Append(objGenericTable.Rows[i]["DESCRIPTION"].ToString() + "~");
                            objDetails.Append(objGenericTable.Rows[i]["SUBJECT"].ToString() + "~");
                            objDetails.Append(objGenericTable.Rows[i]["BODY"].ToString() + "~");
                            objDetails.Append(objGenericTable.Rows[i]["MAIL_TO_MEMBER"].ToString() + "~");
                            objDetails.Append(objGenericTable.Rows[i]["MEMBER_EMAIL_ID"].ToString() + "~");
                            objDetails.Append(objGenericTable.Rows[i]["MAIL_TO_CONTRACTOR"].ToString() + "~");
                            objDetails.Append(objGenericTable.Rows[i]["ALLDOC"].ToString() + "~");
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                objGenericDataSet = null;
            }
            return objDetails.ToString();
        }

        /// <summary>
        /// Call type 6 for a template's attached documents; null is returned when the call throws.
        /// </summary>
        public DataTable GetAttachedDocument(string strTemplateID)
        {
            DataTable dtDocuments = null;
            try
            {
                SqlParameter[] araparam = new SqlParameter[2];
                araparam[0] = new SqlParameter("@EditId", strTemplateID);
                araparam[1] = new SqlParameter("@CallType", "6");
                dtDocuments = this.objDBAccess.RunSPReturnDataTable("[teltatix_spEmailTemplates]", araparam);
                return dtDocuments;
            }
            catch
            {
                return dtDocuments;
            }
        }

        /// <summary>
        /// Call type 4 with no id reads the master document list; null on error.
        /// </summary>
        public DataTable GetMasterDocuments()
        {
            DataTable dtDocuments = null;
            try
            {
                SqlParameter[] araparam = new SqlParameter[1];
                araparam[0] = new SqlParameter("@CallType", "4");
                dtDocuments = this.objDBAccess.RunSPReturnDataTable("[teltatix_spEmailTemplates]", araparam);
            }
            catch
            {
            }
            return dtDocuments;
        }

        /// <summary>
        /// Call type 5 for one template's documents; null on error.
        /// </summary>
        public DataTable GetTemplateSpecificDocs(string strTemplateId)
        {
            DataTable dtDocuments = null;
            try
            {
                SqlParameter[] araparam = new SqlParameter[2];
                araparam[0] = new SqlParameter("@EditId", strTemplateId);
                araparam[1] = new SqlParameter("@CallType", "5");
                dtDocuments = this.objDBAccess.RunSPReturnDataTable("[teltatix_spEmailTemplates]", araparam);
            }
            catch
            {
            }
            return dtDocuments;
        }

        /// <summary>
        /// Call type 8 with the acting user's id. There is no try block, so database errors reach
        /// the caller.
        /// </summary>
        public void UpdateEmailTemplateStatus(string strTemplateId, string strUserId)
        {
            SqlParameter[] araparam = new SqlParameter[3];
            araparam[0] = new SqlParameter("@EditId", strTemplateId);
            araparam[1] = new SqlParameter("@UserId", strUserId);
            araparam[2] = new SqlParameter("@CallType", "8");
            this.objDBAccess.RunSP("teltatix_spEmailTemplates", araparam);
        }

        /// <summary>
        /// Reads the master-document procedure with a caller-chosen call type, then sorts, corrects
        /// the page index, binds, and returns the number of rows shown. When no rows come back it
        /// hides the grid and returns 0. OrderBy must not be null, since Equals is called on it.
        /// </summary>
        public int BindUploadedFiles(DataGrid objGenericGrid, string CallType, string OrderBy)
        {
            int count = 0;
            SqlParameter[] araparam = new SqlParameter[1];
            araparam[0] = new SqlParameter("@CallType", CallType);
            DataTable objGenericDataTable = this.objDBAccess.RunSPReturnDataTable("[teltatix_spMasterEmailDocument]", araparam);
            if (objGenericDataTable.Rows.Count > 0)
            {
                DataView dviewMain = objGenericDataTable.DefaultView;
                if (!OrderBy.Equals(string.Empty))
                {
                    dviewMain.Sort = OrderBy;
                }
                count = dviewMain.Count;
                this.PageReset(objGenericGrid, dviewMain.Count);
                objGenericGrid.Visible = true;
                objGenericGrid.DataSource = dviewMain;
                objGenericGrid.DataBind();
            }
            else
            {
                objGenericGrid.Visible = false;
            }
            // Disposed only after DataBind, by which point the grid has already read its rows.
            objGenericDataTable.Dispose();
            objGenericDataTable = null;
            return count;
        }

        /// <summary>
        /// A database error reaches the caller, so a failed insert of a master document is
        /// reported.
        /// </summary>
        public void UploadMasterDoc(string strDocumentName, string strDocumentDescription, string strDocumentPath, string strFilesName)
        {
            try
            {
                SqlParameter[] araparam = new SqlParameter[5];
                araparam[0] = new SqlParameter("@DocumentsName", strDocumentName);
                araparam[1] = new SqlParameter("@Descriptions", strDocumentDescription);
                araparam[2] = new SqlParameter("@DocumentsPath", strDocumentPath);
                araparam[3] = new SqlParameter("@FilesName", strFilesName);
                araparam[4] = new SqlParameter("@CallType", "3");
                this.objDBAccess.RunSP("teltatix_spMasterEmailDocument", araparam);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Call type 2 on the master-document procedure; returns SUCCESS from the first row, or 0
        /// when no row comes back or any error occurs.
        /// </summary>
        public int DeleteMasterDocument(string strDocumentID)
        {
            DataTable dtGenericDataTable = null;
            int intSuccess = 0;
            try
            {
                SqlParameter[] araparam = new SqlParameter[2];
                araparam[0] = new SqlParameter("@EditId", strDocumentID);
                araparam[1] = new SqlParameter("@CallType", "2");
                dtGenericDataTable = this.objDBAccess.RunSPReturnDataTable("teltatix_spMasterEmailDocument", araparam);
                if (dtGenericDataTable.Rows.Count > 0)
                {
                    intSuccess = int.Parse(dtGenericDataTable.Rows[0]["SUCCESS"].ToString());
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                dtGenericDataTable = null;
            }
            return intSuccess;
        }

        /// <summary>
        /// Replaces the session's COMMON_TABLE by disposing the old view first, then storing the
        /// new one. The cast assumes the "Setup_Info_Session" entry exists and has that type.
        /// </summary>
        private void SetDataViewToSession(DataView dview)
        {
            Setup_Info_Session objTemp = (Setup_Info_Session)User_Sessions.GetSession("Setup_Info_Session");
            if (objTemp.COMMON_TABLE != null)
            {
                objTemp.COMMON_TABLE.Dispose();
                objTemp.COMMON_TABLE = null;
            }
            objTemp.COMMON_TABLE = dview;
        }

        /// <summary>
        /// Performs the same disposal as SetDataViewToSession but leaves COMMON_TABLE null.
        /// </summary>
        private void RemoveCommonDataView()
        {
            Setup_Info_Session objTemp = (Setup_Info_Session)User_Sessions.GetSession("Setup_Info_Session");
            if (objTemp.COMMON_TABLE != null)
            {
                objTemp.COMMON_TABLE.Dispose();
                objTemp.COMMON_TABLE = null;
            }
        }

        /// <summary>
        /// Keeps CurrentPageIndex within the pages that RowCount fills. The index moves only when
        /// the current page would start at or past the last row, and a count of zero or less resets
        /// it to the first page.
        /// </summary>
        public void PageReset(DataGrid genericGrid, int RowCount)
        {
            if (RowCount > 0)
            {
                if ((genericGrid.CurrentPageIndex != 0) && ((genericGrid.CurrentPageIndex * genericGrid.PageSize) >= RowCount))
                {
                    // With PageSize 10 and CurrentPageIndex 3 (rows from 30 on): 25 rows gives 25
                    // % 10 = 5, so the index becomes 25 / 10 = 2, the last partial page. 20 rows
                    // divides exactly, so it becomes 20 / 10 - 1 = 1.
                    if ((RowCount % genericGrid.PageSize) == 0)
                    {
                        genericGrid.CurrentPageIndex = (RowCount / genericGrid.PageSize) - 1;
                    }
                    else
                    {
                        genericGrid.CurrentPageIndex = RowCount / genericGrid.PageSize;
                    }
                }
            }
            else
            {
                genericGrid.CurrentPageIndex = 0;
            }
        }
    }
}
