/*
 * Turns payment lines loaded from the database into bank payment files, registers each file
 * through a stored procedure and writes it to disk under a yearly folder. CreatePaymentFiles picks
 * a generator from the bank type and file type, loads the lines with getPaymentLines and passes
 * the table on. Each batching generator filters the table into the shared dr1 field and formats
 * every line. Whenever a batch fills (999, 99 or 100 lines, depending on the format) or the rows
 * run out, it calls InsertFileDetails, which returns a status and a new file name joined by '§'.
 * On a positive status the batch text is written by Create_Text_File under that name and recorded
 * in the string the generator returns. The other public methods are thin wrappers that pass a call
 * type and parameters to the payment-file stored procedures.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DataAccess;
using System.Collections.Generic;
using System.Net.Mail;
using System.IO;

/// <summary>
/// Summary description for GROUP1_BACSFORMAT
/// </summary>
/// 

namespace BUSINESSLAYER
{
/// <summary>
/// Derives from System.Web.UI.Page but is used here as a plain business class. Every database call
/// goes through objDBAccess, and the file generators share the dr1 row buffer.
/// </summary>
public class PaymentFiles : System.Web.UI.Page
{
     /// <summary>
     /// Created once in the constructor and reused by every stored-procedure call in the class.
     /// Nothing here disposes or replaces it.
     /// </summary>
     DataAccess.DBAccess objDBAccess;
    /// <summary>
    /// Holds the rows the current generator selected from its table. Each generator overwrites it
    /// at its start and sets it to null at its end, so its contents only mean something while one
    /// generator is running.
    /// </summary>
    private DataRow[] dr1;
    public PaymentFiles()
    {
        objDBAccess = new DataAccess.DBAccess();
    }

    /// <summary>
    /// Get the Payment lines to Paid based on Search criteria
    /// </summary>
    /// <param name="BankType"></param>
    /// <param name="PaymentType"></param>
    /// <param name="PAYING_BANK_ID"></param>
    /// <param name="File_ID"></param>
    /// <returns>Data Table</returns>
    public DataTable getPaymentLines(string BankType, string PaymentType, string PAYING_BANK_ID, string File_ID)
    {
        // Always sends an empty value date and call type "9". The procedure does the searching;
        // CreatePaymentFiles passes "0" as the file id for every file it creates.
        return objDBAccess.RunSPReturnDataTable("[icml_spSearchPaymentFiles]",
            new SqlParameter("@BANK_TYPE", BankType),
            new SqlParameter("@PAYMENT_TYPE", PaymentType),
            new SqlParameter("@PAYING_BANK_ID", PAYING_BANK_ID),
            new SqlParameter("@VALUE_DATE", ""),
            new SqlParameter("@FILE_ID", File_ID),
            new SqlParameter("@CALLTYPE", "9")
            );
    }
    /// <summary>
    /// To Create the Payment Files.
    /// </summary>
    /// <param name="BankType"></param>
    /// <param name="FileType"></param>
    /// <returns>string</returns>
    //Output:String Format(File Name)
    public string CreatePaymentFiles(string BankType, string FileType, string PayingBankID)
    {
        // dt stays null when no branch below matches, and createdFiles then stays empty. An
        // unknown bank type or file type therefore returns "" without touching the database.
        DataTable dt = null;
        string createdFiles = "";
        // Dispatch table: bank "1" maps file types 1, 3 and 2 to the BACS, SIF and CHAPS
        // generators; bank "2" maps file types 2 and 4 to the bulk BACS and CHAPS generators; bank
        // "3" maps file type 5 to the cheque text file.
        switch (BankType)
        {
            //BBM
            case "1":
                //Get the records for BACS and SIF File
                if (FileType.Equals("1"))
                {
                    // For this bank the payment type passed to the query equals the file type. The
                    // generator later filters on that same value with DataTable.Select.
                    dt=getPaymentLines(BankType, "1", PayingBankID, "0");
                    createdFiles = Create_BARC_BACS_File(dt, "1", PayingBankID);
                }
                //Get the records for International and Chaps
                else if (FileType.Equals("3"))
                {
                    dt=getPaymentLines(BankType, "3", PayingBankID, "0");
                    createdFiles = Create_BARC_SIF_File(dt, "3", PayingBankID);
                }
                else if (FileType.Equals("2"))
                {
                    dt=getPaymentLines(BankType, "2", PayingBankID, "0");
                    createdFiles = Create_BARC_CHAPS_File(dt, "2", PayingBankID);
                }
                break;
            //RSBI
            case "2":
                //Get the records for BACS and CHAPS File
                if (FileType.Equals("2"))
                {
                    // For bank "2" the file type and the payment type differ: file type "2" asks
                    // for payment type "1", and file type "4" below asks for payment type "2".
                    dt=getPaymentLines(BankType, "1", PayingBankID, "0");
                    createdFiles = Create_BULK_BACS_File_ForRBSI(dt, "1", PayingBankID);
                }
                else if (FileType.Equals("4"))
                {
                    dt=getPaymentLines(BankType, "2", PayingBankID, "0");
                    createdFiles = Create_CHAPS_File_ForRBSI(dt, "2", PayingBankID);
                }
                break;
            //PAYEE CHEQUE
            case "3":
                if (FileType.Equals("5"))
                {
                    // The cheque query passes "0" as the paying bank and payment type "4". The
                    // cheque generator does not filter the table again, so every row the query
                    // returns goes into the file.
                    dt=getPaymentLines(BankType, "4", "0", "0");
                    createdFiles = Create_Text_File_ForCheckPayment(dt);
                }
                break;
        }//End Case
        // On success this holds comma-separated entries from the chosen generator; otherwise it is
        // "".
        return createdFiles;
    }
    #region BACS  BBM File
    /// <summary>
    /// Generates the BBM BACS format.
    /// The format requires:
    /// 
    /// 1. Remove "-" in sort code
    /// 
    /// </summary>
    /// <param name="dt"></param>
    /// <param name="PaymentType"></param>
    /// <returns>string</returns>
    public string Create_BARC_BACS_File(DataTable dt, string PaymentType, string PayingBankID)
    {
        // Collects the comma-separated PAYMENT_LINE_IDs of the batch now being built. It is handed
        // to InsertFileDetails and cleared after each file is written, so each file is registered
        // with only its own lines.
        System.Text.StringBuilder strTemp = new System.Text.StringBuilder();
        string result = string.Empty;
        string filesAndFileIDsSeperatedBycomma = string.Empty;
        // Running total of the batch, reported to InsertFileDetails as the file amount and reset
        // to zero after each written file.
        double dblAmount = 0d;
        // PaymentType is pasted into the filter expression as it is. It must therefore be a
        // literal the column can compare against, such as "1"; a non-numeric string would make
        // Select throw.
        this.dr1 = dt.Select("PAYMENT_TYPES_ID =  " + PaymentType);
        //GROUP 1 BACS FORMAT For BBM start

        string Temp = "";
        int i = 0;
        int k = 0;
        string space = " ";
        string row = "";

        for (i = 0; i < dr1.Length; i++)
        {
            Temp = "";
            //Id of the Payment line with ne FileId
            if (strTemp.Length == 0)
            {
                strTemp.Append(dr1[i]["PAYMENT_LINE_ID"].ToString());
            }
            else
            {
                strTemp.Append("," + dr1[i]["PAYMENT_LINE_ID"].ToString());
            }
            // Each record is fixed-width. Dashes are removed from the sort code and the result is
            // zero-padded to 6, so "12-34" becomes "001234". The destination account is
            // zero-padded or cut to 8.
            Temp += PaddZeroAtPrefix(dr1[i]["SORT_CODE"].ToString().Replace("-", ""), 6);
            Temp += PaddZeroAtPrefix(dr1[i]["TO_ACC_NUMBER"].ToString(), 8);
            Temp += space;
            Temp += "99";

            // Eighteen spaces follow the literal "99", so the amount field always starts at the
            // same column.
            for (k = 0; k < 18; k++)
            {
                Temp += space;
            }
            // The negative format has one digit fewer because the minus sign takes a column. A net
            // amount of -12.34 gives -1234, written as "-0000001234"; 12.34 gives "00000001234".
            // Both are 11 characters.
            if (Convert.ToDecimal(dr1[i]["NET_AMOUNT_TO_PAY"]) < 0)
            {                
                Temp += string.Format("{0:0000000000}", 100 * Convert.ToDecimal(dr1[i]["NET_AMOUNT_TO_PAY"]));
            }
            else
            {
                Temp += string.Format("{0:00000000000}", 100 * Convert.ToDecimal(dr1[i]["NET_AMOUNT_TO_PAY"]));
            }
            // The batch total is summed as a double, while the written field uses decimal
            // arithmetic.
            dblAmount+=Convert.ToDouble(dr1[i]["NET_AMOUNT_TO_PAY"]);
            // A fixed eight-character literal follows the amount, then 15 spaces.
            Temp += "LORBEFEN";
            for (k = 0; k < 15; k++)
            {
                Temp += space;
            }
            // The reference field uses the roll number when it is non-empty and falls back to
            // sub_Name. Either value has BACS-invalid characters removed and is padded or cut to
            // exactly 18.
            if (dr1[i]["ROLL_NUMBER"].ToString() != "")
            {
                Temp += PaddBlankAtSufix(replaceInvalidBBMBacsCharacter(dr1[i]["ROLL_NUMBER"].ToString()), 18);
            }
            else
            {
                Temp += PaddBlankAtSufix(replaceInvalidBBMBacsCharacter(dr1[i]["sub_Name"].ToString()), 18);
            }
            // Account name, cleaned the same way and fixed at 18 characters.
            Temp += PaddBlankAtSufix(replaceInvalidBBMBacsCharacter(dr1[i]["TO_ACC_NAME"].ToString()), 18);
            if (Temp.Length < 100)
            {
                for (k = Temp.Length; k < 101; k++)
                {
                    Temp += space;
                }
            }

            // A newline is added after every record except the last of the whole selection. A file
            // cut at a batch boundary ends with a newline; the final file does not. With exactly
            // 999 rows, the single file has no trailing newline.
            if (i != dr1.Length - 1)
            {
                Temp += Environment.NewLine;
            }
            row += Temp;
            //table number for change or id of row 
            if (i > 0 && (i + 1) % 999 == 0)
            {
                // Flushes after every 999th record (i = 998, 1997, …). The call registers bank
                // type "1", file type "1", the prefix, extension "bac", status "1" and call type
                // "1", with this batch's line ids and total.
                result = InsertFileDetails("1", "1", "3DP", "bac", strTemp.ToString(), dblAmount.ToString(), PayingBankID, "1", "1");
                // strArray[0] is the SUCCESS value and strArray[1] the new file name. An empty
                // result skips int.Parse through the short-circuit; a non-numeric SUCCESS makes
                // int.Parse throw.
                string[] strArray = result.Split('§');
                if (result.Length>0 && int.Parse(strArray[0])>0)
                {
                    row = row.Replace("§", strArray[1]);
                    Create_Text_File(System.Configuration.ConfigurationSettings.AppSettings["PAYMENT_FILES_PATH"],
                        row.ToUpper(), strArray[1] + ".bac");
                    // These resets run only when the insert succeeded. Otherwise the text, ids and
                    // total are kept and carried into the next batch's file and registration.
                    row = "";
                    dblAmount = 0;
                    strTemp.Remove(0, strTemp.Length);

                    // Each entry is "status#name", and entries are separated by commas. A status
                    // of 12 and a name N give "12#N".
                    if (filesAndFileIDsSeperatedBycomma.Length>0)
                    {
                        filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + ","+strArray[0]+"#"+strArray[1];                    
                    }
                    else
                    {
                        filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma+strArray[0] + "#" + strArray[1];                    
                    }
                }
            }
        }//end for
        //table id generation for remining rows
        if (dr1.Length % 999 != 0)
        {
            // Handles the remaining records when the count is not a multiple of 999. With 2500
            // rows, files are cut at 999 and 1998 and this writes the last 502. With 0 rows, 0 %
            // 999 is 0, so nothing is registered and "" is returned.
            result = InsertFileDetails("1", "1", "3DP", "bac", strTemp.ToString(), dblAmount.ToString(), PayingBankID, "1", "1");
            string[] strArray = result.Split('§');
            if (result.Length>0 && int.Parse(strArray[0])>0)
            {
                Create_Text_File(System.Configuration.ConfigurationSettings.AppSettings["PAYMENT_FILES_PATH"],
                row.ToUpper(), strArray[1] + ".bac");
                if (filesAndFileIDsSeperatedBycomma.Length>0)
                {
                    filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + "," + strArray[0] + "#" + strArray[1];
                }
                else
                {
                    filesAndFileIDsSeperatedBycomma = strArray[0] + "#" + strArray[1];
                }
            }
        }
        //GROUP 1 BACS FORMAT For BBM end	

        dr1 = null;
        // Returns "" when no file was written.
        return filesAndFileIDsSeperatedBycomma;
    }
    #endregion  BBM

    #region SIF File Bank Type 1
    /// <summary>
    /// Builds the bank "1" file-type-"3" file. Each payment becomes a block of CRLF-separated
    /// lines, and files are cut every 99 payments. It uses the same registration, write and
    /// result-list steps as the BACS generator, with extension "SIF".
    /// </summary>
    public string Create_BARC_SIF_File(DataTable dt, string PaymentType,string PayingBankID)
    {
        System.Text.StringBuilder strTemp = new System.Text.StringBuilder();
        string result = string.Empty;
        string filesAndFileIDsSeperatedBycomma = string.Empty;
         // Every line in this format ends with CR LF.
         string strnewline = "\r\n";
        double dblAmount = 0d;
        int tmpIndex = 0;
        string csTempValue = "";
        // Keeps only rows of the requested payment type. The "INTL n" numbering below counts
        // positions within this selection.
        this.dr1 = dt.Select("PAYMENT_TYPES_ID = " + PaymentType);

        //GROUP 1 SIF FORMAT For BBM start
    
        System.Text.StringBuilder row = new System.Text.StringBuilder();
        int i = 0;
        int invIndex = 0;
        int n = 0;
        for (i = 0; i < dr1.Length; i++)
        {            
            //Id of the Payment line 
            if (strTemp.Length == 0)
            {
                strTemp.Append(dr1[i]["PAYMENT_LINE_ID"].ToString());
            }
            else
            {
                strTemp.Append("," + dr1[i]["PAYMENT_LINE_ID"].ToString());
            }
   
            // Block header "INTL " plus the 1-based position in the whole selection. The number is
            // not reset per file, so the second file starts at "INTL 100".
            row.Append("INTL " + Convert.ToString(i + 1));
            row.Append(strnewline);
            //Logic for filling Date
            row.Append(dr1[i]["SDP_Value_Date"].ToString());
            row.Append(strnewline);
            row.Append("GBP");        // feed Currency
            row.Append(strnewline);
            // The amount is written with the value's default ToString, not a fixed-width format.
            // Its digits and separator therefore follow the stored value and the current culture.
            row.Append(dr1[i]["NET_AMOUNT_TO_PAY"].ToString());
            row.Append(strnewline);
            row.Append("SAMPLE PAYMENTS LIMITED");
            row.Append(strnewline);
            // A debit account of up to 9 characters is zero-padded or cut to 8, so "12345" becomes
            // "00012345" and a 9-character value keeps its first 8. Longer values are trimmed and
            // cut to 34.
            if (dr1[i]["FROM_ACC_NUMBER"].ToString().Length <= 9)
            {

                row.Append(PaddZeroAtPrefix(dr1[i]["FROM_ACC_NUMBER"].ToString(),8));            
            }
            else
            {
                row.Append(RemoveBlankAndTrimSufix(dr1[i]["FROM_ACC_NUMBER"].ToString(),34));
            }
            row.Append(strnewline);
            // RemoveBlankAndTrimSufix only trims and truncates, so these lines vary in length up
            // to their limit (11 for the SWIFT code, 35 for the BIC). Empty values leave empty
            // lines.
            row.Append(RemoveBlankAndTrimSufix(dr1[i]["SWIFT_CODE"].ToString(),11));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(dr1[i]["BIC"].ToString(),35));
            row.Append(strnewline);
            // Bank name and address lines have SWIFT-invalid characters removed, are trimmed and
            // are cut to 35.
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["TO_BANK_NAME"].ToString()), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["BANK_ADDRESS_LINE_1"].ToString()), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["BANK_ADDRESS_LINE_2"].ToString()), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["BANK_ADDRESS_LINE_3"].ToString()), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(dr1[i]["TO_ACC_NUMBER"].ToString(),35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["TO_ACC_NAME"].ToString()), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["ADD_1"].ToString()), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["ADD_2"].ToString()), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["ADD_3"].ToString()), 35));
            row.Append(strnewline);  
            //Logic for manipulating "Extra Information": 4 lines of up to 35 characters
            tmpIndex = dr1[i]["inv_No"].ToString().Split('#').Length - 1;
            invIndex = 0;
            // Fills up to four lines of 35 characters by joining segments without a separator.
            // invIndex carries over between lines. Segments of 20, 20 and 10 give line one as the
            // first 20 (20+20 > 35) and line two as 30. A single segment longer than 35 never
            // fits, so it and everything after it are dropped.
            for (n = 0; n < 4; n++)
            {
                for (; invIndex < tmpIndex; invIndex++)
                {
                    if ((csTempValue.Length + dr1[i]["inv_No"].ToString().Split('#')[invIndex].Length) <= 35)
                    {
                        csTempValue = csTempValue + dr1[i]["inv_No"].ToString().Split('#')[invIndex];
                    }
                    else
                    {
                        break;
                    }
                }
                // Only non-blank text is written, padded to 35. Each of the four passes still adds
                // a line break, so the block always has four extra-information lines.
                if (csTempValue.Trim().Length > 0) 
                {
                    row.Append(PaddBlankAtSufix(replaceInvalidBBMswiftCharacter(csTempValue), 35));
                }
                row.Append(strnewline);
                csTempValue = "";
            }

            //Extra Information
            row.Append("/SHA");                           
            // Ends the "/SHA" line; the next three breaks close each payment block with three
            // empty lines.
            row.Append(strnewline);
            row.Append(strnewline);
            row.Append(strnewline);
            row.Append(strnewline);



            // Adds to the batch total after the block is built, so a flushed batch includes this
            // payment.
            dblAmount+= Convert.ToDouble(dr1[i]["NET_AMOUNT_TO_PAY"]);
            // Cuts a file after every 99th payment (i = 98, 197, …). The file is registered as
            // bank "1", file type "3", prefix "IP".
            if (i > 0 && (i + 1) % 99 == 0)
            {
                result = InsertFileDetails("1", "3", "IP", "SIF", strTemp.ToString(), dblAmount.ToString(), PayingBankID, "1", "1");
                string[] strArray = result.Split('§');
                if (result.Length > 0 && int.Parse(strArray[0]) > 0)
                {
                    Create_Text_File(System.Configuration.ConfigurationSettings.AppSettings["PAYMENT_FILES_PATH"], row.ToString().ToUpper(),
                        strArray[1] + ".SIF");
                    // Clears the text, ids and total for the next file. These resets happen only
                    // when the insert succeeded.
                    row.Remove(0, row.Length);
                    strTemp.Remove(0, strTemp.Length);
                    dblAmount = 0;
                    if (filesAndFileIDsSeperatedBycomma.Length > 0)
                    {
                        filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + "," + strArray[0] + "#" + strArray[1];
                    }
                    else
                    {
                        filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + strArray[0] + "#" + strArray[1];
                    }

                }
            }
                

        }//End For Loop
        //Paymenet Rows % 99 != 0 
        if (dr1.Length % 99 != 0 && strTemp.Length >0)
        {
            // Writes the leftover payments. With 150 rows, files hold 99 and 51 payments. The
            // extra strTemp check skips the call when there are no ids to register.
            result = InsertFileDetails("1", "3", "IP", "sif", strTemp.ToString(), dblAmount.ToString(), PayingBankID, "1", "1");
            string[] strArray = result.Split('§');
            if (result.Length > 0 && int.Parse(strArray[0]) > 0)
            {
                Create_Text_File(System.Configuration.ConfigurationSettings.AppSettings["PAYMENT_FILES_PATH"],row.ToString().ToUpper(),
                        strArray[1] + ".SIF");
                if (filesAndFileIDsSeperatedBycomma.Length > 0)
                {
                    filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + "," + strArray[0] + "#" + strArray[1];
                }
                else
                {

                    filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + strArray[0] + "#" + strArray[1];
                }
            }
        }
        // Clears the shared row buffer before returning the comma-separated "status#name" list.
        this.dr1 = null;
        return filesAndFileIDsSeperatedBycomma;
    }
    #endregion BBM

    #region CHAPS File Bank Type 1
    /// <summary>
    /// Builds the bank "1" file-type-"2" file. The block layout is like the SIF generator's, with
    /// these differences: "CHAPS n" headers, a sort-code line in place of the SWIFT and BIC lines,
    /// a roll-number line, and three extra-information lines. Files are cut every 99 payments.
    /// </summary>
    public string Create_BARC_CHAPS_File(DataTable dt, string PaymentType,string PayingBankID)
    {
        System.Text.StringBuilder strTemp = new System.Text.StringBuilder();
        double dblAmount = 0d;
        int tmpIndex = 0;
        string csTempValue = "";

        string result = string.Empty;
        string filesAndFileIDsSeperatedBycomma = string.Empty;

        string strnewline = "\r\n";
        this.dr1 = dt.Select("PAYMENT_TYPES_ID = " + PaymentType);

        //GROUP 1 SIF FORMAT For BBM start
        System.Text.StringBuilder row = new System.Text.StringBuilder();
        int i = 0;
        int invIndex = 0;
        int n = 0;
        for (i = 0; i < dr1.Length; i++)
        {
            //Id of the Payment line with new fileId
            if (strTemp.Length == 0)
            {
                strTemp.Append(dr1[i]["PAYMENT_LINE_ID"].ToString());
            }
            else
            {
                strTemp.Append("," + dr1[i]["PAYMENT_LINE_ID"].ToString());
            }

            // Block number counts across the whole selection, like the SIF numbering.
            row.Append("CHAPS " + Convert.ToString(i + 1));
            row.Append(strnewline);
            //Logic for filling Date
            row.Append(dr1[i]["SDP_Value_Date"].ToString());
            row.Append(strnewline);
            row.Append("GBP");        // feed Currency
            row.Append(strnewline);
            row.Append(dr1[i]["NET_AMOUNT_TO_PAY"].ToString());
            row.Append(strnewline);
            row.Append("SAMPLE PAYMENTS LIMITED");
            row.Append(strnewline);
            
            // Same debit-account rule as the SIF file: 9 characters or fewer are fixed at 8,
            // longer values are cut to 34.
            if (dr1[i]["FROM_ACC_NUMBER"].ToString().Length <= 9)
            {

                row.Append(PaddZeroAtPrefix(dr1[i]["FROM_ACC_NUMBER"].ToString(),8));            
            }
            else
            {
                row.Append(RemoveBlankAndTrimSufix(dr1[i]["FROM_ACC_NUMBER"].ToString(),34));
            }

            row.Append(strnewline);
            // The second break leaves an empty line between the debit account and the sort-code
            // line.
            row.Append(strnewline);
            // The sort code gets an "SC" prefix with dashes removed, so "12-34-56" becomes
            // "SC123456". It is then trimmed and cut to 35.
            row.Append(RemoveBlankAndTrimSufix("SC" + dr1[i]["SORT_CODE"].ToString().Replace("-", ""), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["TO_BANK_NAME"].ToString()), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["BANK_ADDRESS_LINE_1"].ToString()), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["BANK_ADDRESS_LINE_2"].ToString()), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["BANK_ADDRESS_LINE_3"].ToString()), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(dr1[i]["TO_ACC_NUMBER"].ToString(), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter( dr1[i]["TO_ACC_NAME"].ToString()), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["ADD_1"].ToString()), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["ADD_2"].ToString()), 35));
            row.Append(strnewline);
            row.Append(RemoveBlankAndTrimSufix(replaceInvalidBBMswiftCharacter(dr1[i]["ADD_3"].ToString()), 35));
            row.Append(strnewline);
            // The roll number is padded to exactly 35, so an empty roll number still writes 35
            // spaces.
            row.Append(PaddBlankAtSufix(replaceInvalidBBMswiftCharacter(dr1[i]["ROLL_NUMBER"].ToString()),35));
            row.Append(strnewline);

            //Logic for manipulating "Extra Information": 3 lines of up to 35 characters
            tmpIndex = dr1[i]["inv_No"].ToString().Split('#').Length - 1;
            invIndex = 0;
            for (n = 0; n < 3; n++)
            {
                for (; invIndex < tmpIndex; invIndex++)
                {
                    if ((csTempValue.Length + dr1[i]["inv_No"].ToString().Split('#')[invIndex].Length) <= 35)
                    {
                        csTempValue = csTempValue + dr1[i]["inv_No"].ToString().Split('#')[invIndex];
                    }
                    else
                    {
                        break;
                    }
                }
                if (csTempValue.Trim().Length > 0)
                {
                    row.Append(PaddBlankAtSufix(replaceInvalidBBMswiftCharacter(csTempValue), 35));
                }
                row.Append(strnewline);
                csTempValue = "";
            }
            //Extra Information
            row.Append("");
            // After the empty append, these four breaks end the block with three empty lines.
            row.Append(strnewline);
            row.Append(strnewline);
            row.Append(strnewline);
            row.Append(strnewline);

            // Batch total as a double, reset after each successful file.
            dblAmount+= Convert.ToDouble(dr1[i]["NET_AMOUNT_TO_PAY"]);
            // Each CHAPS file, a full batch of 99 or the tail below, is registered as file type "2"
            // with prefix "SDP".
            if (i > 0 && (i + 1) % 99 == 0)
            {
                result = InsertFileDetails("1", "2", "SDP", "SIF", strTemp.ToString(), dblAmount.ToString(), PayingBankID, "1", "1");
                string[] strArray = result.Split('§');
                if (result.Length > 0 && int.Parse(strArray[0]) > 0)
                {
                    Create_Text_File(System.Configuration.ConfigurationSettings.AppSettings["PAYMENT_FILES_PATH"], row.ToString().ToUpper(), strArray[1] + ".SIF");
                    row.Remove(0, row.Length);
                    strTemp.Remove(0, strTemp.Length);
                    dblAmount = 0;
                    if (filesAndFileIDsSeperatedBycomma.Length > 0)
                    {
                        filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + "," + strArray[0] + "#" + strArray[1];
                    }
                    else
                    {
                        filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + strArray[0] + "#" + strArray[1];
                    }
                }
            }
        }//End For Loop
       //Paymenet Rows % 99 != 0 
        if (dr1.Length % 99 != 0 && strTemp.Length > 0)
        {
            // Writes the leftover payments. With 250 rows, files hold 99, 99 and 52 payments.
            result = InsertFileDetails("1", "2", "SDP", "sif", strTemp.ToString(), dblAmount.ToString(), PayingBankID, "1", "1");
            string[] strArray = result.Split('§');
            if (result.Length > 0 && int.Parse(strArray[0]) > 0)
            {
                row = row.Replace("§",strArray[1]);
                Create_Text_File(System.Configuration.ConfigurationSettings.AppSettings["PAYMENT_FILES_PATH"], row.ToString().ToUpper(), strArray[1] + ".SIF");
                if (filesAndFileIDsSeperatedBycomma.Length > 0)
                {
                    filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + "," + strArray[0] + "#" + strArray[1];
                }
                else
                {
                    
                    filesAndFileIDsSeperatedBycomma= filesAndFileIDsSeperatedBycomma+strArray[0] + "#" + strArray[1];
                }


            }
        }
       
        this.dr1 = null;
        return filesAndFileIDsSeperatedBycomma;
    }
    #endregion CHAPS

    #region RBSI  BACS
    /// <summary>
    /// Generates the RBSI BACS format.
    /// The format requires:
    /// 
    /// 1. Remove "-" in sort code
    /// 
    /// </summary>
    /// <param name="dt"></param>
    /// <param name="PaymentType"></param>
    /// <returns>string</returns>
    public string Create_BULK_BACS_File_ForRBSI(DataTable dt, string PaymentType, string PayingBankID)
    {
        // Comma-separated ids of the current file's lines, cleared after each written file.
        System.Text.StringBuilder strTemp = new System.Text.StringBuilder();
        string result = string.Empty;
        string filesAndFileIDsSeperatedBycomma = string.Empty;
         System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
        int i = 0;
        // The header line ends with LF only. Record lines use AppendLine, which adds
        // Environment.NewLine (CR LF on Windows).
        string newline = "\n";
        string space = " ";
        double filesTotalAmount = 0;
        // Holds the file name fitted to 12 characters. It replaces the '§' placeholder in the
        // header.
        string csBulkReferece = string.Empty;
        this.dr1 = dt.Select("PAYMENT_TYPES_ID = " + PaymentType);
        string creationDate ;
        creationDate = DateTime.Now.ToString("yyyyMMdd");
        // The creation date comes from the first row of the unfiltered table, not the selected
        // rows. If the table is empty, today's date in yyyyMMdd is used.
        if (dt.Rows.Count >0)
        {
            creationDate = dt.Rows[0]["SDP_Creation_Date"].ToString();
           
        }            
        //GROUP 1 BACSRBSI FORMAT For RBSI start
        strBuild.Append("1§" + creationDate + DateTime.Now.ToString("HHmmss") + newline);
        // Before the loop the header was added: "1", a '§' placeholder, the creation date and the
        // current time as HHmmss. The placeholder is filled only once the file name is known.
        for (i = 0; i < dr1.Length; i++)
        {
            if (strTemp.Length == 0)
            {
                strTemp.Append(dr1[i]["PAYMENT_LINE_ID"].ToString());
            }
            else
            {
                strTemp.Append("," + dr1[i]["PAYMENT_LINE_ID"].ToString());
            }
     
            // Record type "7" starts each payment line.
            strBuild.Append("7");
            // Debit sort code zero-padded or cut to 4, a dash, then the debit account zero-padded
            // or cut to 8. Values "12" and "345678" give "0012-00345678".
            strBuild.Append(PaddZeroAtPrefix(Convert.ToString(dr1[i]["FROM_SORT_CODE"]).Trim(), 4) + "-" + PaddZeroAtPrefix(Convert.ToString(dr1[i]["FROM_ACC_NUMBER"]).Trim(), 8));
            strBuild.Append(PaddZeroAtPrefix(dr1[i]["SORT_CODE"].ToString().Replace("-", ""), 6));
            strBuild.Append(PaddZeroAtPrefix(dr1[i]["TO_ACC_NUMBER"].ToString(), 8));
            // The amount is 15 characters either way: 1234.5 gives "000000001234.50" and -1234.5
            // gives "-00000001234.50". The minus sign takes the place of one digit.
            if (Convert.ToDouble(dr1[i]["NET_AMOUNT_TO_PAY"]) < 0)
            {               
                strBuild.Append(string.Format("{0:00000000000.00}", Convert.ToDouble(dr1[i]["NET_AMOUNT_TO_PAY"])));
            }
            else
            {
                strBuild.Append(string.Format("{0:000000000000.00}", Convert.ToDouble(dr1[i]["NET_AMOUNT_TO_PAY"])));
            }

          
            // The value date is copied as the query returned it, with no reformatting.
            strBuild.Append(dr1[i]["SDP_Value_Date"].ToString());
            //Account name is taken from TO_ACC_NAME
            strBuild.Append(PaddBlankAtSufix(replaceInvalidSwiftCharacter(dr1[i]["TO_ACC_NAME"].ToString()), 18));
            //end Logic for filling AccountName
            if (dr1[i]["ROLL_NUMBER"].ToString() != "")
            {
                // The reference is the roll number, or sub_Name when the roll number is empty. It
                // is cleaned and fixed at 16, and AppendLine ends the record.
                strBuild.AppendLine(PaddBlankAtSufix( replaceInvalidRBSI_BACSCharacter(dr1[i]["ROLL_NUMBER"].ToString()), 16));
            }
            else
            {
                strBuild.AppendLine(PaddBlankAtSufix(replaceInvalidRBSI_BACSCharacter(dr1[i]["sub_Name"].ToString()), 16));
            }
            // File total, written into the trailer and reported to InsertFileDetails.
            filesTotalAmount += Convert.ToDouble(dr1[i]["NET_AMOUNT_TO_PAY"].ToString());



            // Closes a file after every 999th payment (i = 998, 1997, …).
            if (i > 0 && (i + 1) % 999 == 0)
            {
                // Trailer: "9", the count as 5 digits and the total as 15 characters, so a total
                // of 1234.5 gives "900999000000001234.50". No line break follows, so the file ends
                // right after it.
                strBuild.Append("9" + String.Format("{0:00000}", 999) + String.Format("{0:000000000000.00}", filesTotalAmount));
                // Registers bank "2", file type "2", prefix "BLK", extension "dmp".
                result = InsertFileDetails("2", "2", "BLK", "dmp", strTemp.ToString(), filesTotalAmount.ToString(), PayingBankID, "1", "1");
            
                string[] strArray = result.Split('§');
                if (result.Length > 0 && int.Parse(strArray[0]) > 0)
                {
                    // Fits the file name to exactly 12 characters: an 8-character name gets 4
                    // trailing spaces, and a 15-character name keeps its first 12.
                    csBulkReferece = strArray[1];
                    if (csBulkReferece.Length < 12)
                    {
                        while (csBulkReferece.Length < 12)
                        {
                            csBulkReferece = csBulkReferece + space;
                        }
                    }
                    else if (csBulkReferece.Length > 12)
                    {
                        csBulkReferece = csBulkReferece.Substring(0, 12);
                    }

                    // Replaces every '§' in the buffer, which puts the 12-character reference into
                    // the header.
                    strBuild.Replace("§",csBulkReferece);
                    Create_Text_File(System.Configuration.ConfigurationSettings.AppSettings["PAYMENT_FILES_PATH"],
                       strBuild.ToString().ToUpper(), strArray[1] + ".dmp");
                    strBuild.Remove(0, strBuild.Length);
                    strTemp.Remove(0, strTemp.Length);
                    // Starts the next file with a fresh header, taking a new HHmmss time.
                    strBuild.Append("1§" + creationDate + DateTime.Now.ToString("HHmmss") + newline);
                    filesTotalAmount = 0;

                    if (filesAndFileIDsSeperatedBycomma.Length > 0)
                    {
                        filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + "," + strArray[0] + "#" + strArray[1];
                    }
                    else
                    {
                        
                        filesAndFileIDsSeperatedBycomma= filesAndFileIDsSeperatedBycomma+strArray[0] + "#" + strArray[1];
                    }
                }
            }
        }
        // strBuild always holds at least a header, so the strTemp check is what confirms records
        // are pending. The trailer count dr1.Length % 999 matches the pending records when every
        // earlier batch was written. With 1500 rows, the second file's trailer count is 00501.
        if (dr1.Length % 999 != 0 && strBuild.Length >0 && strTemp.Length>0)
        {
            strBuild.Append("9" + String.Format("{0:00000}", dr1.Length % 999) + String.Format("{0:000000000000.00}", filesTotalAmount));
            result = InsertFileDetails("2", "2", "BLK", "dmp", strTemp.ToString(), filesTotalAmount.ToString(), PayingBankID, "1", "1");

            string[] strArray = result.Split('§');
            if (result.Length > 0 && int.Parse(strArray[0]) > 0)
            {
                csBulkReferece = strArray[1];
                if (csBulkReferece.Length < 12)
                {
                    while (csBulkReferece.Length < 12)
                    {
                        csBulkReferece = csBulkReferece + space;
                    }
                }
                else if (csBulkReferece.Length > 12)
                {
                    csBulkReferece = csBulkReferece.Substring(0, 12);
                }

                strBuild.Replace("§", csBulkReferece);
                Create_Text_File(System.Configuration.ConfigurationSettings.AppSettings["PAYMENT_FILES_PATH"],
                   strBuild.ToString().ToUpper(), strArray[1] + ".dmp");
                if (filesAndFileIDsSeperatedBycomma.Length > 0)
                {
                    filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + "," + strArray[0] + "#" + strArray[1];
                }
                else
                {
                    
                    filesAndFileIDsSeperatedBycomma= strArray[0] + "#" + strArray[1];
                }


            }
        }
        //end Generate Bulk Reference
        dr1 = null;
        // Releases the builder and the shared rows and returns the "status#name" list.
        strBuild = null;
        return filesAndFileIDsSeperatedBycomma;
    }
    #endregion RBSI  BACS

    #region RBSI CHAPS File 

    /// <summary>
    /// Builds the bank "2" file-type-"4" file. It has one header line, one fixed-width record per
    /// payment, and a trailer with count and total. Files are cut every 100 payments, and the
    /// header placeholder is replaced by the file name fitted to 12 characters.
    /// </summary>
    public string Create_CHAPS_File_ForRBSI(DataTable dt, string PaymentType, string PayingBankID)
    {
        System.Text.StringBuilder strTemp = new System.Text.StringBuilder();
        string result = string.Empty;
        string filesAndFileIDsSeperatedBycomma = string.Empty;
        string currencyCode = "GBP";
        System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
        int i = 0;
        int noOfPayment;
        int n = 0;
        string newline = "\n";
        string space = " ";
        string csFileReference = string.Empty;
        double totalAmount = 0d;
        // Fallback creation date when the table is empty; otherwise the first unfiltered row's
        // SDP_Creation_Date replaces it.
        string creationDate= DateTime.Now.ToString("yyyyMMdd");
        string csTempValue = "";
        //GROUP 1 SIF FORMAT For RBSI start
        this.dr1 = dt.Select("PAYMENT_TYPES_ID = " + PaymentType);

        if (dt.Rows.Count > 0)
        {
            creationDate = dt.Rows[0]["SDP_Creation_Date"].ToString();
        }
        // The header has the same shape as the bulk file's: "1", a '§' placeholder, the date and
        // the current HHmmss.
        strBuild.Append("1§" + creationDate + DateTime.Now.ToString("HHmmss") + newline);
        for (i = 0; i < dr1.Length; i++)
        {
            if (strTemp.Length == 0)
            {
                strTemp.Append(dr1[i]["PAYMENT_LINE_ID"].ToString());
            }
            else
            {
                strTemp.Append("," + dr1[i]["PAYMENT_LINE_ID"].ToString());
            }
            // Record type "2" starts each payment line.
            strBuild.Append("2");
            // The debit sort code and account, formatted as "ssss-aaaaaaaa", are written twice in
            // a row.
            strBuild.Append(PaddZeroAtPrefix(Convert.ToString(dr1[i]["FROM_SORT_CODE"]).Trim(), 4) + "-" + PaddZeroAtPrefix(Convert.ToString(dr1[i]["FROM_ACC_NUMBER"]).Trim(), 8));
            strBuild.Append(PaddZeroAtPrefix(Convert.ToString(dr1[i]["FROM_SORT_CODE"]).Trim(), 4) + "-" + PaddZeroAtPrefix(Convert.ToString(dr1[i]["FROM_ACC_NUMBER"]).Trim(), 8));
            // The currency code "GBP" follows, then the beneficiary sort code (6 characters) and
            // account (8 characters).
            strBuild.Append(currencyCode);
            strBuild.Append(PaddZeroAtPrefix(dr1[i]["SORT_CODE"].ToString().Replace("-", ""), 6));
            strBuild.Append(PaddZeroAtPrefix(dr1[i]["TO_ACC_NUMBER"].ToString(), 8));
            // Same 15-character amount layout as the bulk file; the minus sign replaces one
            // leading digit.
            if (Convert.ToDouble(dr1[i]["NET_AMOUNT_TO_PAY"]) < 0)
            {               
                strBuild.Append(string.Format("{0:00000000000.00}", Convert.ToDouble(dr1[i]["NET_AMOUNT_TO_PAY"])));
            }
            else
            {
                strBuild.Append(string.Format("{0:000000000000.00}", Convert.ToDouble(dr1[i]["NET_AMOUNT_TO_PAY"])));
            }


            strBuild.Append(dr1[i]["SDP_Value_Date"].ToString());

            // Beneficiary name, cleaned and fixed at 18.
            strBuild.Append(PaddBlankAtSufix(replaceInvalidSwiftCharacter(dr1[i]["TO_ACC_NAME"].ToString()), 18));
            //Account Name Ends
            for (n = 0; n < 16; n++)
            {
                // Together with the next loop this writes 32 spaces before the "S" marker.
                strBuild.Append(space);
            }
            //Sender to Receiver Information
            for (n = 0; n < 16; n++)
            {
                strBuild.Append(space);
            }
            //eqb file contain only "S" value            
            strBuild.Append("S");

            // Reset for each payment so invoice text does not leak between records.
            csTempValue = "";
            // The roll number is padded or cut to 25 and, unlike the other text fields, is not
            // passed through a character filter.
            strBuild.Append(PaddBlankAtSufix(dr1[i]["ROLL_NUMBER"].ToString(), 25));
            // Unlike the BBM files, this walks every '#' segment, including the last. A segment
            // that would push the text past 75 is skipped, but later ones may still fit: lengths
            // 50, 30 and 20 give 50 + 20 = 70.
            for (n = 0; n < dr1[i]["inv_No"].ToString().Split('#').Length; n++)
            {
                if ((csTempValue.Length + dr1[i]["inv_No"].ToString().Split('#')[n].Length) <= 75)
                {
                    csTempValue = csTempValue + dr1[i]["inv_No"].ToString().Split('#')[n];
                }
            }
            // The joined invoice text is cleaned and fixed at 75 characters.
            strBuild.Append(PaddBlankAtSufix(replaceInvalidSwiftCharacter(csTempValue), 75));
            // The "NF" marker closes the record, and AppendLine ends the line.
            strBuild.AppendLine("NF");
            // File total for the trailer and the registration call.
            totalAmount += Convert.ToDouble(dr1[i]["NET_AMOUNT_TO_PAY"].ToString());
            //Production file should contain only one LFILE in a file
            if (i > 0 && (i + 1) % 100 == 0)
            {
                // Trailer for a full file: "9", count 00100, then the total in 15 characters.
                strBuild.Append("9" + String.Format("{0:00000}", 100) + String.Format("{0:000000000000.00}", totalAmount));
                // Registers bank "2", file type "4", prefix "SDP", extension "eqb", with this
                // file's ids and total.
                result = InsertFileDetails("2", "4", "SDP", "eqb", strTemp.ToString(), totalAmount.ToString(), PayingBankID, "1", "1");
                string[] strArray = result.Split('§');
                if (result.Length > 0 && int.Parse(strArray[0]) > 0)
                {
                    // The 12-character reference is built from the new file name and replaces the
                    // header placeholder.
                    csFileReference = strArray[1];
                    if (csFileReference.Length < 12)
                    {
                        while (csFileReference.Length < 12)
                        {
                            csFileReference = csFileReference + space;
                        }
                    }
                    else if (csFileReference.Length > 12)
                    {
                        csFileReference = csFileReference.Substring(0, 12);
                    }
                    strBuild.Replace("§", csFileReference);
                    Create_Text_File(System.Configuration.ConfigurationSettings.AppSettings["PAYMENT_FILES_PATH"], strBuild.ToString().ToUpper(), strArray[1] + ".eqb");
                    strBuild.Remove(0, strBuild.Length);
                    strTemp.Remove(0, strTemp.Length);
                    // Fresh header for the next file; the time is taken again.
                    strBuild.Append("1§" + creationDate + DateTime.Now.ToString("HHmmss") + newline);
                    totalAmount = 0;
                    if (filesAndFileIDsSeperatedBycomma.Length > 0)
                    {
                        filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + "," + strArray[0] + "#" + strArray[1];
                    }
                    else
                    {
                        filesAndFileIDsSeperatedBycomma= strArray[0] + "#" + strArray[1];
                    }

                }
            }
        }
        // Writes the remaining payments. With 250 rows the files hold 100, 100 and 50 payments,
        // and this trailer's count is 00050.
        if (dr1.Length % 100 != 0 && strBuild.Length >0 && strTemp.Length >0)
        {
            noOfPayment = dr1.Length % 100;
            strBuild.Append("9" + String.Format("{0:00000}", noOfPayment) + String.Format("{0:000000000000.00}", totalAmount));
            result = InsertFileDetails("2", "4", "SDP", "eqb", strTemp.ToString(), totalAmount.ToString(), PayingBankID, "1", "1");
            string[] strArray = result.Split('§');
            if (result.Length > 0 && int.Parse(strArray[0]) > 0)
            {
                csFileReference = strArray[1];
                if (csFileReference.Length < 12)
                {
                    while (csFileReference.Length < 12)
                    {
                        csFileReference = csFileReference + space;
                    }
                }
                else if (csFileReference.Length > 12)
                {
                    csFileReference = csFileReference.Substring(0, 12);
                }
                strBuild.Replace("§", csFileReference);
                Create_Text_File(System.Configuration.ConfigurationSettings.AppSettings["PAYMENT_FILES_PATH"], strBuild.ToString().ToUpper(), strArray[1] + ".eqb");
                if (filesAndFileIDsSeperatedBycomma.Length > 0)
                {
                    filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + "," + strArray[0] + "#" + strArray[1];
                }
                else
                {
                    filesAndFileIDsSeperatedBycomma= strArray[0] + "#" + strArray[1];
                }

            }
        }

        dr1 = null;
        strBuild = null;
        return filesAndFileIDsSeperatedBycomma;
    }

    #endregion RBSI CHAPS File

    #region RBSI International File
     /// <summary>
     /// Builds a fixed-width file from every row with a non-zero payment type. It has a header,
     /// records of type "5" and a trailer per file, and files are cut every 99 payments. It
     /// registers file type "INTERNATIONAL" with paying bank "0" and returns file names only.
     /// </summary>
     public string Create_International_File_ForRBSI(DataTable dt)
    {
        System.Text.StringBuilder strTemp = new System.Text.StringBuilder();
        string result = string.Empty;
        string filesAndFileIDsSeperatedBycomma = string.Empty;
        string currencyCode = "USD";
        string BeneCurrencyCode = "GBP";
        System.Text.StringBuilder strIP = new System.Text.StringBuilder();
        int i = 0;
        int n = 0;
        string newline = "\n";
        string space = " ";
        double totalAmount = 0d;

        // Takes all rows except payment type 0 instead of filtering on one requested type.
        this.dr1 = dt.Select("PAYMENT_TYPES_ID <> 0");
        string creationDate;
        creationDate = DateTime.Now.ToString("yyyyMMdd");
        if (dt.Rows.Count > 0)
        {
            // The header date here comes from the first row's value date, falling back to today.
            creationDate = dt.Rows[0]["SDP_Value_Date"].ToString();
        }
        strIP.Append("1§" + creationDate + DateTime.Now.ToString("HHmmss") + newline);
        for (i = 0; i < dr1.Length; i++)
        {
            // Each record starts with "5"; the line id is then added to the batch's id list.
            strIP.Append("5");
            if (strTemp.Length == 0)
            {
                strTemp.Append(dr1[i]["PAYMENT_LINE_ID"].ToString());
            }
            else
            {
                strTemp.Append("," + dr1[i]["PAYMENT_LINE_ID"].ToString());
            }
            // Zero-pads the debit account on the left to 13. A longer value gets no zeros and is
            // then cut by the block below.
            for (n = 0; n < 13 - dr1[i]["FROM_ACC_NUMBER"].ToString().Length; n++)
            {
                strIP.Append("0");
            }
            strIP.Append(dr1[i]["FROM_ACC_NUMBER"].ToString());
            if (dr1[i]["FROM_ACC_NUMBER"].ToString().Length > 13)
            {
                // Removes the characters beyond 13 from the end of the builder, leaving the
                // account's first 13. A 15-character account loses its last 2.
                strIP.Remove(strIP.Length - (dr1[i]["FROM_ACC_NUMBER"].ToString().Length - 13), (dr1[i]["FROM_ACC_NUMBER"].ToString().Length - 13));
            }
           
            strIP.Append("T");

            for (n = 0; n < 20; n++)
            {
                strIP.Append(space);
            }

            // After "N", the same net amount is written twice, once after "USD" and once after
            // "GBP", each as 15 characters.
            strIP.Append("N");
            strIP.Append(currencyCode);    // feed Currency
            strIP.Append(string.Format("{0:000000000000.00}", Convert.ToDouble(dr1[i]["NET_AMOUNT_TO_PAY"].ToString())));

            strIP.Append(BeneCurrencyCode);    // feed Currency
            strIP.Append(string.Format("{0:000000000000.00}", Convert.ToDouble(dr1[i]["NET_AMOUNT_TO_PAY"].ToString())));
            //Logic for filling Date

            strIP.Append(DateTime.Now.ToString("yyyyMMdd"));
            // Today's date is written twice in yyyyMMdd; the row's value date is not used in the
            // record.
            strIP.Append(DateTime.Now.ToString("yyyyMMdd"));

            //Logic for filling AccountNumber
            strIP.Append("F");
           
            // Sort code without dashes, right-padded with spaces to 6, or cut back to its first 6
            // when longer.
            strIP.Append(dr1[i]["SORT_CODE"].ToString().Replace("-", ""));
            if (dr1[i]["SORT_CODE"].ToString().Replace("-", "") .Length < 6)
            {
                for (n = 0; n < 6 - dr1[i]["SORT_CODE"].ToString().Replace("-", "").Length; n++)
                {
                    strIP.Append(space);
                }
            }
            else if (dr1[i]["SORT_CODE"].ToString().Replace("-", "").Length > 6)
            { 
                strIP.Remove(strIP.Length - (dr1[i]["SORT_CODE"].ToString().Replace("-", "").Length-6),(dr1[i]["SORT_CODE"].ToString().Replace("-", "").Length-6));
            }

            // Beneficiary account zero-padded on the left to 8. Longer values are cut back to
            // their first 8 below.
            for (n = 0; n < 8 - dr1[i]["TO_ACC_NUMBER"].ToString().Length; n++)
            {
                strIP.Append("0");
            }
            strIP.Append(dr1[i]["TO_ACC_NUMBER"].ToString());
            if (dr1[i]["TO_ACC_NUMBER"].ToString().Length > 8)
            {
                strIP.Remove(strIP.Length - (dr1[i]["TO_ACC_NUMBER"].ToString().Length - 8), (dr1[i]["TO_ACC_NUMBER"].ToString().Length - 8));
            }
            
            //Logic for filling AccountName

            for (n = 0; n < 3; n++)
            {
                strIP.Append(space);
            }

            // With the three spaces above, each record ends in 103 spaces before its LF.
            for (n = 0; n < 100; n++)
            {
                strIP.Append(space);
            }

            totalAmount += Convert.ToDouble(dr1[i]["NET_AMOUNT_TO_PAY"].ToString());

            strIP.Append(newline);
            if (i > 0 && (i + 1) % 99 == 0)
            {
             // Trailer with count 00099 and the batch total; it has no line break.
             strIP.Append ("9" + String.Format("{0:00000}", 99) + String.Format("{0:000000000000.00}", totalAmount));
                //normal File
            result = InsertFileDetails("2", "INTERNATIONAL", "IP", "IP", strTemp.ToString(), totalAmount.ToString(), "0", "1", "1");
            // Registered with file type "INTERNATIONAL", prefix and extension "IP", and paying
            // bank "0".
            string[] strArray = result.Split('§');
            if (result.Length > 0 && int.Parse(strArray[0]) > 0)
                {
                    
                    // Unlike the bulk and CHAPS files, '§' is replaced with the full file name,
                    // not a 12-character reference, so the header width depends on the name.
                    Create_Text_File(System.Configuration.ConfigurationSettings.AppSettings["PAYMENT_FILES_PATH"],
                       Convert.ToString(strIP).Replace("§",strArray[1]).ToUpper(), strArray[1] + ".IP");
                    strIP.Remove(0, strIP.Length);
                    totalAmount = 0;
                    strTemp.Remove(0, strTemp.Length);
                    strIP.Append("1§" + creationDate + DateTime.Now.ToString("HHmmss") + newline);

                    if (filesAndFileIDsSeperatedBycomma.Length > 0)
                    {
                        // Only file names are collected here, without the "status#" part the other
                        // generators add.
                        filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + "," + strArray[1];
                    }
                    else
                    {
                        filesAndFileIDsSeperatedBycomma = strArray[1];
                    }
                }
            }
        }
        ////For the rows less than or greater than 100 
        if (dr1.Length % 99 != 0)
        {
          // Leftover trailer with count dr1.Length % 99. An empty selection gives 0 and writes
          // nothing.
          strIP.Append ("9" + String.Format("{0:00000}", dr1.Length % 99) + String.Format("{0:000000000000.00}", totalAmount));

            //normal File
            result = InsertFileDetails("2", "INTERNATIONAL", "IP", "IP", strTemp.ToString(), totalAmount.ToString(), "0","1","1");
            string[] strArray = result.Split('§');
            if (result.Length>0 && int.Parse(strArray[0])>0)
            {

                Create_Text_File(System.Configuration.ConfigurationSettings.AppSettings["PAYMENT_FILES_PATH"],
                   Convert.ToString(strIP).Replace("§", strArray[1]).ToUpper(), strArray[1] + ".IP");
                if (filesAndFileIDsSeperatedBycomma.Length > 0)
                {
                    filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + "," + strArray[1];
                }
                else
                {
                    filesAndFileIDsSeperatedBycomma = strArray[1];
                }
            }
        }
        dr1 = null;
        strIP = null;
        return filesAndFileIDsSeperatedBycomma;
    }
    #endregion RBSI IP File
    #region For Check Payment
    /// <summary>
    /// Create the Payment Text File
    /// </summary>
    /// <param name="dt"></param>
    /// <returns>string</returns>
    public string Create_Text_File_ForCheckPayment(DataTable dt)
    {
        // Tab-separated text content, one line per payment, built from every row of the table.
        System.Text.StringBuilder sbFileContent = new System.Text.StringBuilder();
        System.Text.StringBuilder sbPaymentLineIds = new System.Text.StringBuilder();
        string filesAndFileIDsSeperatedBycomma = string.Empty;


        // Starting with "0" keeps the list from ever being empty: ids 5 and 7 give "0,5,7".
        sbPaymentLineIds.Append("0");//to append initial "0"
        double amount = 0d;
        string result = "";
        int i;
        //For Every Row In Datatable
        for (i = 0; i < dt.Rows.Count; i++)
        {
            // Uses dt.Rows directly, so no payment-type filter applies here.
            sbPaymentLineIds.Append("," + dt.Rows[i]["PAYMENT_LINE_ID"].ToString());
            amount += Convert.ToDouble(dt.Rows[i]["NET_AMOUNT_TO_PAY"]);
            // Reads the values from DataTable and writes to text file
            sbFileContent.Append(dt.Rows[i]["sub_name"].ToString() + "\t");
            // Each line is sub_name, a tab, the three address lines joined by commas, a tab, the
            // amount and LF. Empty address lines leave bare commas, as in "A1,,".
            sbFileContent.Append(dt.Rows[i]["ADD_1"].ToString() + ",");
            sbFileContent.Append(dt.Rows[i]["ADD_2"].ToString() + ",");
            sbFileContent.Append(dt.Rows[i]["ADD_3"].ToString() + "\t");
            sbFileContent.Append(dt.Rows[i]["NET_AMOUNT_TO_PAY"].ToString() + "\n");
        }
        // Always one file, even for zero rows. It is registered with bank "3", file type "5",
        // prefix "CHK", extension "txt", a null paying bank, status "8" and call type "1".
        result = InsertFileDetails("3", "5", "CHK", "txt", sbPaymentLineIds.ToString(), amount.ToString(), null, "8", "1");
        string[] strArray = result.Split('§');
        if (result.Length>0 && int.Parse(strArray[0])>0)
        {
        // Written as is. Unlike the other generators, the content is not upper-cased.
        Create_Text_File(System.Configuration.ConfigurationSettings.AppSettings["PAYMENT_FILES_PATH"],
           Convert.ToString(sbFileContent), strArray[1] + ".txt");

            if (filesAndFileIDsSeperatedBycomma.Length > 0)
            {
                filesAndFileIDsSeperatedBycomma = filesAndFileIDsSeperatedBycomma + "," + strArray[1];
            }
            else
            {
                filesAndFileIDsSeperatedBycomma = strArray[1];
            }
        }

        return filesAndFileIDsSeperatedBycomma;

    }

    #endregion For Check Payment

    #region Functions
    // Padds the given string with Spaces on the right side
    /// <summary>
    /// Private Method to Padd the Spaces at the sufix of the String
    /// </summary>
    /// <param name="givenString"></param>
    /// <param name="times"></param>
    /// <returns>string</returns>
    private String PaddBlankAtSufix(string givenString, int times)
    {

        // The original length is saved because the loop lengthens givenString. A bound on the
        // changing length would stop the padding early. "AB" with 5 gives "AB   "; "ABCDEFG" with
        // 5 gives "ABCDE".
        int length = givenString.Length;
        if (givenString.Length < times)
        {
            for (int i = 0; i < times - length; i++)
            {
                givenString = givenString + " ";
            }
        }
        else if (givenString.Length > times)
        {
            givenString = givenString.Substring(0, times);
        }
        return givenString;
    }

    private String RemoveBlankAndTrimSufix(string givenString, int times)
    {
        // Trims both ends and truncates but never pads, so the result is between 0 and times
        // characters long.
        givenString = givenString.Trim();
        if (givenString.Length > times)
        {
            givenString = givenString.Substring(0, times);
        }
        return givenString;
    }


    // Padds the given string with Spaces on the left side
    /// <summary>
    /// Private Method to Padd the spaces at the Prefix of the String
    /// </summary>
    /// <param name="givenString"></param>
    /// <param name="times"></param>
    /// <returns>string</returns>
    private String PaddBlankAtPrefix(string givenString, int times)
    {
        // Left-pads with spaces to times. Longer input keeps its leftmost characters, so " 7"
        // results from "7" with 2.
        int length = givenString.Length;
        if (givenString.Length < times)
        {
            for (int i = 0; i < times - length; i++)
            {
                givenString = " " + givenString;
            }
        }
        else if (givenString.Length > times)
        {
            givenString = givenString.Substring(0, times);
        }
        return givenString;
    }

    // Padds the given string with Zero at the right side
    /// <summary>
    /// Private Method to Padd the Zero at the sufix of the String
    /// </summary>
    /// <param name="givenString"></param>
    /// <param name="times"></param>
    /// <returns>string</returns>
    private String PaddZeroAtSufix(string givenString, int times)
    {
        // Right-pads with zeros to times. Longer input keeps its first times characters, so "12"
        // with 4 gives "1200".
        int length = givenString.Length;
        if (givenString.Length < times)
        {
            for (int i = 0; i < times - length; i++)
            {
                givenString = givenString + "0";
            }
        }
        else if (givenString.Length > times)
        {
            givenString = givenString.Substring(0, times);
        }
        return givenString;
    }

    // Padds the given string with Zero at the left side
    /// <summary>
    /// Private Method to Padd the Zero at the Prefix of the String
    /// </summary>
    /// <param name="givenString"></param>
    /// <param name="times"></param>
    /// <returns>string</returns>
    private String PaddZeroAtPrefix(string givenString, int times)
    {


        // Left-pads with zeros to times, so "42" with 6 gives "000042". Longer input keeps its
        // leftmost characters, so "1234567" with 6 gives "123456". A null input throws when Length
        // is read.
        int length = givenString.Length;
        if (givenString.Length < times)
        {
            for (int i = 0; i < times - length; i++)
            {
                givenString = "0" + givenString;
            }
        }
        else if (givenString.Length > times)
        {
            givenString = givenString.Substring(0, times);
        }
        return givenString;
    }

    #endregion Functions
    #region Other functions

    public DataSet payment_Export(string CompanyID)
    {
        DataSet Ds;
        // Call type 2 of the payment-files procedure, filtered by company id.
        Ds = objDBAccess.RunSPReturnDataSet("icml_spPaymentFiles",
            new SqlParameter("@COMPANY_ID", CompanyID),
        new SqlParameter("@CALLTYPE", 2));
        return Ds;
    }

    /// <summary>
    /// Gets the Payment Files from Table to show the Files to download.
    /// </summary>
    /// <returns>Data Table</returns>
    public DataTable download_Files()
    {
        DataTable Ds = new DataTable();
        // Call type 3 of the same procedure; the empty table created above is replaced by the
        // result.
        Ds = objDBAccess.RunSPReturnDataTable("icml_spPaymentFiles",
         new SqlParameter("@CALLTYPE", 3));
        return Ds;
    }
    /// <summary>
    /// Sends a file id and reference details under the given call type. It returns
    /// "SUCCESS§UNSUCCESS" from the first row, or "" when the reader has no row.
    /// </summary>
    public string SaveSDPReferece(string FileID, string SDPDetails, string CALLTYPE)
    {
        string returnStatus = string.Empty;
        SqlDataReader dr;
        dr = objDBAccess.RunSPReturnDR("icml_spSearchPaymentFiles",
            new SqlParameter("@FILE_ID", FileID),
            new SqlParameter("@SDPREFDETAILS", SDPDetails),
            new SqlParameter("@CALLTYPE", CALLTYPE));

        // Only the first row is read; the reader is closed whichever branch runs.
        if (dr.Read())
        {
            returnStatus = dr["SUCCESS"].ToString() + "§" + dr["UNSUCCESS"].ToString();
        }
        dr.Close();

        return returnStatus;

    }
    #endregion
    #region Insert File Details
    /// <summary>
    /// Inserts File Details and returns the status and the new file name separated by §.
    /// </summary>
    /// <param name="PayingBankId"></param>
    /// <param name="CallType"></param>
    /// <returns></returns>
    private string InsertFileDetails(string BankType, string FileType,string FileNamePrefix,string FileNameExtension,string PaymentIDs,string Amount,string PayingBankId,string KeepFileStatus, string CallType)
    {
        string returnStatus = string.Empty;
        DataTable dtFile;
        // Registers one file with its type, name prefix, extension, bank type, total, line ids,
        // paying bank and status. The procedure supplies the new file's name.
        dtFile = objDBAccess.RunSPReturnDataTable("icml_spPaymentFiles",
            new SqlParameter("@FileType", FileType),
            new SqlParameter("@FileNamePrefix", FileNamePrefix),
            new SqlParameter("@EXTENSION", FileNameExtension),
        new SqlParameter("@BANK_TYPE", BankType),
        new SqlParameter("@TOTAL_AMOUNT", Amount),
        new SqlParameter("@PAYMENT_LINE_IDS", PaymentIDs),
        new SqlParameter("@PAYING_BANK_ID", PayingBankId),
        new SqlParameter("@FILE_STATUS", KeepFileStatus),
        new SqlParameter("@CALLTYPE", CallType));

        // Returns "SUCCESS§FILE_NAME" from the first row, or "" for a null or empty table. Every
        // caller checks for "" before parsing the status.
        if (dtFile != null && dtFile.Rows.Count > 0)
        {
            returnStatus = dtFile.Rows[0]["SUCCESS"].ToString() + "§" + dtFile.Rows[0]["FILE_NAME"].ToString();
        }

        return returnStatus;

    }
    /// <summary>
    /// This Function Create a file at specified Location
    /// </summary>
    /// <param name="pPath"></param>
    /// <param name="pFileContent"></param>
    /// <param name="pFileName"></param>
    private void Create_Text_File(string pPath, string pFileContent, string pFileName)
    {
        //For Separating payment Files in Yearly
        pPath = pPath + System.DateTime.Now.ToString("yyyy") + "\\";
        // The year folder is appended by plain string concatenation, so the configured path must
        // already end in a separator. It is created on first use in each year.
        if (System.IO.Directory.Exists(pPath) == false)
        {
            System.IO.Directory.CreateDirectory(pPath);
        }
        // An existing file with the same name is deleted, so a repeated name replaces the old
        // content.
        if (System.IO.File.Exists(pPath + pFileName) == true)
        {
            System.IO.File.Delete(pPath + pFileName);
        }
        // File.CreateText writes UTF-8.
        StreamWriter sw = System.IO.File.CreateText(pPath + pFileName);
        sw.Write(pFileContent);
        sw.Close();
    }
    #endregion Other functions

    #region GetAllPaymentsFiles function
    /// <summary>
    /// Gets the All Payment Files
    /// </summary>
    /// <param name="START_DATE"></param>
    /// <param name="VALUE_DATE"></param>
    /// <param name="AMOUNT"></param>
    /// <param name="Accepted"></param>
    /// <param name="Rejected"></param>
    /// <param name="Deleted"></param>
    /// <param name="New"></param>
    /// <param name="FileID"></param>
    /// <param name="OrderBy"></param>
    /// <param name="CALLTYPE"></param>
    /// <returns>Data Table</returns>
    public DataTable getPaymentFiles(string START_DATE, string VALUE_DATE,
        string AMOUNT, string Accepted, string Rejected,
        string Deleted, string New,
                                string FileID, string OrderBy, string CALLTYPE)
    {
        DataTable ds;
        // Filter values go straight to the search procedure; the New flag is sent as @DOWNLOADED.
        ds = objDBAccess.RunSPReturnDataTable("icml_spSearchPaymentFiles",
            new SqlParameter("@START_DATE", START_DATE),
            new SqlParameter("@VALUE_DATE", VALUE_DATE),
            new SqlParameter("@AMOUNT", AMOUNT),
            new SqlParameter("@DELETED", Deleted),
            new SqlParameter("@ACCEPTED", Accepted),
            new SqlParameter("@REJECTED", Rejected),
            new SqlParameter("@DOWNLOADED", New),
            new SqlParameter("@FILE_ID", FileID),
            new SqlParameter("@ORDER_BY", OrderBy),
            new SqlParameter("@CALLTYPE", CALLTYPE));
        return ds;
    }

    public DataTable getPaymentFiles(string START_DATE, string VALUE_DATE,
       string AMOUNT, string Status,
                               string FileID, string OrderBy, string CALLTYPE)
    {
        DataTable ds;
        ds = objDBAccess.RunSPReturnDataTable("icml_spSearchPaymentFiles",
            new SqlParameter("@START_DATE", START_DATE),
            new SqlParameter("@VALUE_DATE", VALUE_DATE),
            new SqlParameter("@AMOUNT", AMOUNT),
            new SqlParameter("@STATUS", Status),
            new SqlParameter("@FILE_ID", FileID),
            new SqlParameter("@ORDER_BY", OrderBy),
            new SqlParameter("@CALLTYPE", CALLTYPE));
        return ds;
    }
    #endregion
    #region GetFileDetails
    /// <summary>
    /// Returns the search procedure's data set for one file id under the given call type.
    /// </summary>
    public DataSet GetFileDetails(string FILE_ID, string CALLTYPE)
    {
        DataSet Ds;
        Ds = objDBAccess.RunSPReturnDataSet("icml_spSearchPaymentFiles",
        new SqlParameter("@FILE_ID", FILE_ID), new SqlParameter("@CALLTYPE", CALLTYPE));
        return Ds;
    }
    /// <summary>
    /// Same as the two-argument overload but also passes a value date.
    /// </summary>
    public DataSet GetFileDetails(string FILE_ID, string VALUE_DATE, string CALLTYPE)
    {
        DataSet Ds;
        Ds = objDBAccess.RunSPReturnDataSet("icml_spSearchPaymentFiles",
        new SqlParameter("@FILE_ID", FILE_ID), 
        new SqlParameter("@VALUE_DATE", VALUE_DATE),
        new SqlParameter("@CALLTYPE", CALLTYPE));
        return Ds;
    }
    #endregion
    #region UpdatePaymentDetailsFor3DP
    /// <summary>
    /// Updates a file's status and a reference number for the given company and financial year. It
    /// returns the SUCCESS column as an int.
    /// </summary>
    public int UpdatePaymentDetailsFor3DP(string FILE_ID, string BBNINSNUM,
        string FILE_STATUS, string CALLTYPE, string strCmpId, string strFinYearId)
    {
        int returnStatus = 0;
        SqlDataReader dr;
        dr = objDBAccess.RunSPReturnDR("icml_spSearchPaymentFiles",
                new SqlParameter("@BBNINSNUM", BBNINSNUM),
                new SqlParameter("@FILE_ID", FILE_ID),
                new SqlParameter("@FILE_STATUS", FILE_STATUS),
                new SqlParameter("@CALLTYPE", CALLTYPE),
            new SqlParameter("@CompanyId", strCmpId),
            new SqlParameter("@FinYearId", strFinYearId));

        // Reads only the first row and leaves 0 when there is none. A non-numeric SUCCESS makes
        // Convert.ToInt32 throw.
        if (dr.Read())
        {
            returnStatus = Convert.ToInt32(dr["SUCCESS"].ToString());
        }
        if (!dr.IsClosed)
            dr.Close();
        return returnStatus;
    }
    #endregion
    #region UpdatePaymentFileStatus
    /// <summary>
    /// Sets a file's status and returns the SUCCESS text, or "" when no row comes back.
    /// </summary>
    public string UpdatePaymentFileStatus(string FILE_ID, string STATUS, string CALLTYPE)
    {
        string returnStatus = string.Empty;
        SqlDataReader dr;
        dr = objDBAccess.RunSPReturnDR("icml_spSearchPaymentFiles",
                new SqlParameter("@FILE_ID", FILE_ID),
                new SqlParameter("@STATUS", STATUS),
                new SqlParameter("@CALLTYPE", CALLTYPE));

        if (dr.Read())
        {
            returnStatus = dr["SUCCESS"].ToString();
        }
        if (!dr.IsClosed)
            dr.Close();
        return returnStatus;
    }
    #endregion
    #region ChangeValueDate
    /// <summary>
    /// Moves a file to a new value date and new file id through the search procedure. It returns
    /// SUCCESS as an int, or 0 when no row comes back.
    /// </summary>
    public int ChangeValueDate(string OldFILE_ID, string NewFileID, string ValueDate, string CALLTYPE)
    {
        int returnStatus = 0;
        SqlDataReader dr;
        dr = objDBAccess.RunSPReturnDR("icml_spSearchPaymentFiles",
                new SqlParameter("@FILE_ID", OldFILE_ID),
                new SqlParameter("@VALUE_DATE", ValueDate),
                new SqlParameter("@NEW_FILE_ID", NewFileID),
                new SqlParameter("@CALLTYPE", CALLTYPE));

        if (dr.Read())
        {
            // int.Parse throws on a non-numeric SUCCESS.
            returnStatus = int.Parse(dr["SUCCESS"].ToString());
        }
        dr.Close();
        return returnStatus;
    }
    #endregion

    #region Valid SWIFT TO BBM and RBSI characters
    //SWIFT To BBM and RBSI Character Conversion
    private string replaceInvalidSwiftCharacter(string instr)
    {
        // Deletes each listed character outright; no substitute is inserted. Letters, digits,
        // spaces and characters such as / - . ( ) ? : ' + survive, so "A&B, Ltd." becomes "AB
        // Ltd.".
        System.Text.StringBuilder strReplace = new System.Text.StringBuilder(instr);

        strReplace.Replace("!", "");
        strReplace.Replace("\"", "");
        strReplace.Replace("£", "");
        strReplace.Replace("$", "");
        strReplace.Replace("%", "");
        strReplace.Replace("^", "");
        strReplace.Replace("&", "");
        strReplace.Replace("*", "");
        strReplace.Replace("=", "");
        strReplace.Replace("[", "");
        strReplace.Replace("]", "");
        strReplace.Replace("{", "");
        strReplace.Replace("}", "");
        strReplace.Replace(";", "");
        strReplace.Replace(",", "");
        strReplace.Replace("@", "");
        strReplace.Replace("~", "");
        strReplace.Replace("#", "");
        strReplace.Replace("|", "");
        strReplace.Replace("<", "");
        strReplace.Replace(">", "");
        strReplace.Replace("\\", "");
        strReplace.Replace("¬", "");
        strReplace.Replace("`", "");
        return strReplace.ToString();

    }
    /// <summary>
    /// Removes the same characters as replaceInvalidBBMBacsCharacter, including : + ' ( ) ?, but
    /// keeps '&amp;'. "O'Neil (UK)" becomes "ONeil UK".
    /// </summary>
    private string replaceInvalidRBSI_BACSCharacter(string instr)
    {
        System.Text.StringBuilder strReplace = new System.Text.StringBuilder(instr);

        strReplace.Replace("!", "");
        strReplace.Replace("\"", "");
        strReplace.Replace("£", "");
        strReplace.Replace("$", "");
        strReplace.Replace("%", "");
        strReplace.Replace("^", "");
        strReplace.Replace("*", "");
        strReplace.Replace("=", "");
        strReplace.Replace("[", "");
        strReplace.Replace("]", "");
        strReplace.Replace("{", "");
        strReplace.Replace("}", "");
        strReplace.Replace(";", "");
        strReplace.Replace(":", "");
        strReplace.Replace("+", "");
        strReplace.Replace("'", "");
        strReplace.Replace(",", "");
        strReplace.Replace("(", "");
        strReplace.Replace(")", "");
        strReplace.Replace("?", "");
        strReplace.Replace("@", "");
        strReplace.Replace("~", "");
        strReplace.Replace("#", "");
        strReplace.Replace("|", "");
        strReplace.Replace("<", "");
        strReplace.Replace(">", "");
        strReplace.Replace("\\", "");
        strReplace.Replace("¬", "");
        strReplace.Replace("`", "");
        return strReplace.ToString();

    }
    /// <summary>
    /// Removes exactly the characters replaceInvalidRBSI_BACSCharacter removes. The order differs,
    /// but single-character deletions give the same result in any order.
    /// </summary>
    private string replaceInvalidBBMBacsCharacter(string instr)
    {
        System.Text.StringBuilder strReplace = new System.Text.StringBuilder(instr);
        strReplace.Replace("!", "");
        strReplace.Replace("\"", "");
        strReplace.Replace("?", "");
        strReplace.Replace("(", "");
        strReplace.Replace(")", "");
        strReplace.Replace(",", "");
        strReplace.Replace("'", "");
        strReplace.Replace(":", "");
        strReplace.Replace("+", "");
        strReplace.Replace("£", "");
        strReplace.Replace("$", "");
        strReplace.Replace("%", "");
        strReplace.Replace("^", "");
        strReplace.Replace("*", "");
        strReplace.Replace("=", "");
        strReplace.Replace("[", "");
        strReplace.Replace("]", "");
        strReplace.Replace("{", "");
        strReplace.Replace("}", "");
        strReplace.Replace(";", "");
        strReplace.Replace("@", "");
        strReplace.Replace("~", "");
        strReplace.Replace("#", "");
        strReplace.Replace("|", "");
        strReplace.Replace("<", "");
        strReplace.Replace(">", "");
        strReplace.Replace("\\", "");
        strReplace.Replace("¬", "");
        strReplace.Replace("`", "");
        return strReplace.ToString();
    }

    /// <summary>
    /// Removes the set replaceInvalidSwiftCharacter removes plus '?'. Characters such as ( ) : ' +
    /// / - . are kept.
    /// </summary>
    private string replaceInvalidBBMswiftCharacter(string instr)
    {
        System.Text.StringBuilder strReplace = new System.Text.StringBuilder(instr);

        strReplace.Replace("!", "");
        strReplace.Replace("\"", "");
        strReplace.Replace("?", "");
        strReplace.Replace(",", "");
        strReplace.Replace("£", "");
        strReplace.Replace("$", "");
        strReplace.Replace("&", "");
        strReplace.Replace("%", "");
        strReplace.Replace("^", "");
        strReplace.Replace("*", "");
        strReplace.Replace("=", "");
        strReplace.Replace("[", "");
        strReplace.Replace("]", "");
        strReplace.Replace("{", "");
        strReplace.Replace("}", "");
        strReplace.Replace(";", "");
        strReplace.Replace("@", "");
        strReplace.Replace("~", "");
        strReplace.Replace("#", "");
        strReplace.Replace("|", "");
        strReplace.Replace("<", "");
        strReplace.Replace(">", "");
        strReplace.Replace("\\", "");
        strReplace.Replace("¬", "");
        strReplace.Replace("`", "");
        return strReplace.ToString();

    }
    #endregion Valid SWIFT TO BBM and RBSI characters
}
}
