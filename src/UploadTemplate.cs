/*
 * Handles contractor spreadsheet import templates: reads the first worksheet of an uploaded
 * workbook into a DataSet, compares the sheet's headings with a contractor's saved column mapping,
 * and writes a heading-only workbook. It also saves the mapping and uploaded-file records through
 * stored procedures. Excel automation finds the first sheet's name and builds new workbooks, while
 * the Jet OLEDB provider reads the data. The contractor id comes from the session: ContractorId in
 * "Contractor_Info_Session" for return_ColName, and CONTRACTORID in "Invoicing_Info_Session"
 * elsewhere.
 */
namespace BUSINESSLAYER
{
    using DataAccess;
    using Excel;
    using System;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Web;
    using System.Web.UI.WebControls;

    public class UploadTemplate
    {
        private DataAccess.DBAccess objDataAccess = new DataAccess.DBAccess();
        /// <summary>
        /// Filled by UploadExcelFileToDB, match_standard and Show_UploadedFile, each of which
        /// closes the reader before returning normally.
        /// </summary>
        private SqlDataReader DR;
        /// <summary>
        /// Reassigned from the session at the start of each method that reads the contractor id.
        /// </summary>
        private Invoicing_Info_Session objInvoicing_Info_Session;

        /// <summary>
        /// Returns the first worksheet as table "ExcelTest" and shows a message on lblMessage when
        /// the sheet has fewer columns than the number of mandatory import columns; the data is
        /// returned in both cases.
        /// </summary>
        public DataSet UploadExcelFileToDB(string filename, Label lblMessage)
        {
            _Application excelObj = new ApplicationClass();
            // Opened read-only only to learn the first sheet's name, which the OLEDB query below
            // needs.
            Workbook filecontents = excelObj.Workbooks.Open(filename, 0, true, 5, "", "", true, XlPlatform.xlWindows, "\t", false, false, 0, true, 1, 0);
            Sheets excelSheets = filecontents.Worksheets;
            object currentSheet = excelSheets.get_Item(1);
            Worksheet worksheet = (Worksheet)currentSheet;
            string name = worksheet.Name;
            DataSet dsReadData = new DataSet();
            int mandatoryColumns = 0;
            string Connection_String = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + filename + ";Extended Properties=Excel 8.0; ";
            // With Jet's default header setting, the sheet's first row becomes the column names
            // that match_standard later compares against the saved mapping.
            OleDbDataAdapter objAdapter = new OleDbDataAdapter("SELECT * FROM [" + name + "$]", Connection_String);
            objAdapter.TableMappings.Add("Table", "ExcelTest");
            objAdapter.Fill(dsReadData);
            // COUNT yields one row, so the loop leaves mandatoryColumns at that count; it stays 0
            // if no row arrives.
            DR = objDataAccess.RunSQLReturnDR("SELECT COUNT(0) FROM MST_IMPORT_COLUMNS WHERE  IS_MANDATORY = 1");
            if (DR.HasRows)
            {
                while (DR.Read())
                {
                    mandatoryColumns = Convert.ToInt32(DR[0]);
                }
            }
            DR.Close();
            // For example, 5 mandatory columns and a sheet with 4 columns shows the message, while
            // 5 or more hides the label.
            if (dsReadData.Tables[0].Columns.Count < mandatoryColumns)
            {
                lblMessage.Text = "Uploaded file Column(s) is less than mandatory column(s) for this File type.Please upload correct file.";
                lblMessage.Visible = true;
            }
            else
            {
                lblMessage.Visible = false;
            }
            // Closes the workbook and quits the Excel instance started above before the method
            // returns.
            filecontents.Close(true, filename, false);
            excelObj.Workbooks.Close();
            excelObj.Quit();
            excelObj = null;
            filecontents = null;
            worksheet = null;
            // Clears any buffered response output and marks the response as not cacheable.
            HttpContext.Current.Response.Charset = "";
            HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            HttpContext.Current.Response.Clear();
            return dsReadData;
        }

        /// <summary>
        /// Reads the mapped column names for the contractor in "Contractor_Info_Session". Single
        /// quotes in the id are doubled so it stays inside the SQL literal, and a null id is sent
        /// as an empty string.
        /// </summary>
        public DataSet return_ColName()
        {
            Contractor_Info_Session objContractor_Info_Session = (Contractor_Info_Session)User_Sessions.GetSession("Contractor_Info_Session");
            string cont_Id = objContractor_Info_Session.ContractorId;
            DataSet dsColumnNames = objDataAccess.RunSQLReturnDS("SELECT MAPPING_COLUMN_NAME,CONTRACTOR_ID FROM MST_IMPORT_STANDARD_TEMPLATE WHERE CONTRACTOR_ID = '" + (cont_Id ?? "").Replace("'", "''") + "'");
            return dsColumnNames;
        }

        /// <summary>
        /// Returns "R" without writing anything when the target file exists and is read-only.
        /// Otherwise it replaces any existing file with a new workbook whose first row holds the
        /// headings, and returns the path.
        /// </summary>
        public string WriteInExcelFile(string sColumnNames, string sFileName)
        {
            string sOutputFileName = "";
            _Application excel = new ApplicationClass();
            sOutputFileName = sFileName;
            if (File.Exists(sOutputFileName))
            {
                string sFileAttributes = File.GetAttributes(sFileName).ToString();
                // The attributes enum prints as a flag list such as "ReadOnly, Archive", so a
                // substring test finds the read-only flag.
                if (sFileAttributes.IndexOf("ReadOnly") != -1)
                {
                    excel.Quit();
                    return "R";
                }
                File.Delete(sOutputFileName);
            }
            if (!File.Exists(sOutputFileName))
            {
                Workbook workbook = excel.Workbooks.Add(Type.Missing);
                Worksheet worksheet = (Worksheet)workbook.Worksheets[1];
                worksheet.Name = "Sheet1";
                // sColumnNames is comma-separated; "name,amount" puts bold "NAME" in cell A1 and
                // "AMOUNT" in B1, since the Cells indexer is 1-based.
                for (int colNumber = 0; colNumber < sColumnNames.Split(new char[] { ',' }).Length; colNumber++)
                {
                    ((Range)worksheet.Cells[1, colNumber + 1]).Cells.Font.Bold = true;
                    worksheet.Cells[1, colNumber + 1] = sColumnNames.Split(new char[] { ',' })[colNumber].ToUpper();
                }
                excel.Columns.ColumnWidth = 15.0;
                worksheet.SaveAs(sOutputFileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, true, 1);
                workbook.Close(true, sOutputFileName, false);
                excel.Quit();
                excel = null;
                workbook = null;
                worksheet = null;
            }
            return sOutputFileName;
        }

        /// <summary>
        /// Returns an empty string when at least three saved column names appear among the sheet
        /// headings, or when the column-name reader has no row. Otherwise it returns the saved
        /// names and the sheet headings for the caller to map. ds must hold at least one table.
        /// </summary>
        public string match_standard(DataSet ds)
        {
            string impCols = "";
            string strXCols = "";
            string strDCols = "";
            objInvoicing_Info_Session = (Invoicing_Info_Session)User_Sessions.GetSession("Invoicing_Info_Session");
            int cont_id = objInvoicing_Info_Session.CONTRACTORID;
            DataSet dsExCols = objDataAccess.RunSQLReturnDS("SELECT MAPPING_COLUMN_NAME FROM MST_IMPORT_STANDARD_TEMPLATE WHERE CONTRACTOR_ID = " + cont_id);
            if (dsExCols.Tables[0].Rows.Count > 0)
            {
                for (int s = 0; s < dsExCols.Tables[0].Rows.Count; s++)
                {
                    // Each saved mapping name is followed by "~", giving text such as
                    // "Name~Amount~".
                    strXCols = strXCols + dsExCols.Tables[0].Rows[s][0].ToString() + "~";
                }
            }
            if (ds.Tables[0].Columns.Count > 0)
            {
                for (int k = 0; k < ds.Tables[0].Columns.Count; k++)
                {
                    // Each sheet heading is followed by "!", so the two lists stay separable once
                    // they are joined with "$".
                    strDCols = strDCols + ds.Tables[0].Columns[k].ColumnName + "!";
                }
            }
            // The class-level DR field is overwritten here.
            DR = getCollName("", 2);
            string strMCols = "";
            if (DR.Read())
            {
                // The reader's first column holds the stored names joined by "$", such as
                // "NAME$AMOUNT$DATE".
                strMCols = DR[0].ToString();
                int matchedColumns = 0;
                int savedColumn = 0;
                while (savedColumn < strMCols.Split(new char[] { '$' }).Length)
                {
                    for (int sheetColumn = 0; sheetColumn < ds.Tables[0].Columns.Count; sheetColumn++)
                    {
                        // Trimming and upper-casing make " amount" match "AMOUNT", and the break
                        // counts each stored name at most once even when several headings equal
                        // it.
                        if (ds.Tables[0].Columns[sheetColumn].ColumnName.Trim().ToUpper() == strMCols.Split(new char[] { '$' })[savedColumn].Trim().ToUpper())
                        {
                            matchedColumns++;
                            break;
                        }
                    }
                    savedColumn++;
                }
                // For example, stored "NAME$AMOUNT$DATE$QTY" against a sheet headed Name and
                // Amount gives 2 matches, so the joined lists are returned; three or more matches
                // leave the result empty.
                if (matchedColumns < 3)
                {
                    impCols = strXCols + "$" + strDCols;
                }
            }
            DR.Close();
            return impCols;
        }

        /// <summary>
        /// Sends the contractor id, column ids and names to the save procedure. Status 1 shows a
        /// success message and returns true, 0 shows a repeated-column message and returns false,
        /// and any other value returns false without touching the label.
        /// </summary>
        public bool save_Template(StringBuilder col_Id, int cont_Id, StringBuilder stbName, Label lblMessage)
        {
            int saveStatus = objDataAccess.RunSPReturnInteger("teltatix_spSaveTemplate", new SqlParameter[] { new SqlParameter { ParameterName = "@CONT_ID", Value = cont_Id }, new SqlParameter { ParameterName = "@COL_ID", Value = col_Id.ToString() }, new SqlParameter { ParameterName = "@COLUMN_NAME", Value = stbName.ToString() } });
            if (saveStatus == 1)
            {
                lblMessage.Visible = true;
                lblMessage.Text = "Template saved successfully";
                return true;
            }
            if (saveStatus == 0)
            {
                lblMessage.Visible = true;
                lblMessage.Text = "Select a Column once only";
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns an open reader on the column-name procedure for the session's contractor; the
        /// caller must close it, as match_standard does.
        /// </summary>
        public SqlDataReader getCollName(string stbName, int call_Type)
        {
            objInvoicing_Info_Session = (Invoicing_Info_Session)User_Sessions.GetSession("Invoicing_Info_Session");
            return objDataAccess.RunSPReturnDR("teltatix_spGetColName", new SqlParameter[] { new SqlParameter { ParameterName = "@cont_id", Value = objInvoicing_Info_Session.CONTRACTORID }, new SqlParameter { ParameterName = "@COLUMN_NAME", Value = stbName }, new SqlParameter { ParameterName = "@Call_Type", Value = call_Type } });
        }

        /// <summary>
        /// Returns an open reader for one EXCELPATH belonging to the session's contractor; the
        /// caller owns it and must close it.
        /// </summary>
        public SqlDataReader download_Excel()
        {
            objInvoicing_Info_Session = (Invoicing_Info_Session)User_Sessions.GetSession("Invoicing_Info_Session");
            return objDataAccess.RunSQLReturnDR("SELECT TOP 1 EXCELPATH FROM MST_IMPORT_STANDARD_TEMPLATE WHERE CONTRACTOR_ID = " + objInvoicing_Info_Session.CONTRACTORID);
        }

        /// <summary>
        /// Call type 2 of the contractor-list procedure, filtered by strSearch.
        /// </summary>
        public DataSet Get_Contractor_List(string strSearch)
        {
            return objDataAccess.RunSPReturnDataSet("teltatix_spContractorList", new SqlParameter[] { new SqlParameter { ParameterName = "@CallType", Value = 2 }, new SqlParameter { ParameterName = "@strSearch", Value = strSearch } });
        }

        /// <summary>
        /// Call type 3 of the same procedure for one contractor's uploaded files.
        /// </summary>
        public DataSet Get_UploadedFile(string strcontractor_id)
        {
            return objDataAccess.RunSPReturnDataSet("teltatix_spContractorList", new SqlParameter[] { new SqlParameter { ParameterName = "@CallType", Value = 3 }, new SqlParameter { ParameterName = "@contractor_id", Value = strcontractor_id } });
        }

        /// <summary>
        /// Call type 1 of the upload procedure records one file against a contractor;
        /// Show_UploadedFile uses call type 2 of the same procedure.
        /// </summary>
        public DataSet Save_UploadedFile(string strFileNeme, string strDiscription, string strFileName_withID, string strFilepath, string strIsMas_Doc, string strcontractor_id)
        {
            return objDataAccess.RunSPReturnDataSet("teltatix_spSaveUploaded_Document", new SqlParameter[] { new SqlParameter { ParameterName = "@FileName", Value = strFileNeme }, new SqlParameter { ParameterName = "@Discription", Value = strDiscription }, new SqlParameter { ParameterName = "@FileName_withID", Value = strFileName_withID }, new SqlParameter { ParameterName = "@Filepath", Value = strFilepath }, new SqlParameter { ParameterName = "@IsMas_Doc", Value = strIsMas_Doc }, new SqlParameter { ParameterName = "@contractor_id", Value = strcontractor_id }, new SqlParameter { ParameterName = "@CallType", Value = 1 } });
        }

        /// <summary>
        /// Returns the first column of the first row from call type 2, or an empty string when no
        /// row comes back or the value is empty or DBNull.
        /// </summary>
        public string Show_UploadedFile(string strcontractor_id, Label lblmessage)
        {
            string strFileName = string.Empty;
            DR = objDataAccess.RunSPReturnDR("teltatix_spSaveUploaded_Document", new SqlParameter[] { new SqlParameter { ParameterName = "@contractor_id", Value = strcontractor_id }, new SqlParameter { ParameterName = "@CallType", Value = 2 } });
            if ((DR.Read() && (Convert.ToString(DR.GetValue(0)) != "")))
            {
                strFileName = Convert.ToString(DR.GetValue(0));
            }
            DR.Close();
            return strFileName;
        }
    }
}
