/*
 * Business-layer routines for the master-data and user-admin screens. Most list methods call a
 * stored procedure through DBAccess and take its first table as a DataView. They optionally sort
 * and filter that view, correct the DataGrid's page index, bind the grid, and write a count or a
 * "No record found" message into a Label. Write methods return a success value read from the first
 * row of a data reader, an integer from DBAccess, or nothing. Several list methods also keep the
 * bound view in a session object, disposing the view stored before, and clear it when a search
 * returns no rows. Some methods share the DT and dReader fields instead of locals, so an instance
 * keeps its latest table or reader between calls.
 */
namespace BUSINESSLAYER
{
	/// <summary>
	/// Summary description for Setup.
	/// </summary>
	#region Initial_Namespaces
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;	
	using System.Text;
	using System.Configuration;
	using DataAccess;
	#endregion
	/// <summary>
	/// Derives from DataValidation, so inherited helpers such as mySPTrim, mySQLTrim and myDBNull
	/// are called directly in the profile and rights methods. The other methods go through the
	/// separate objDataValidation instance.
	/// </summary>
	public class Setup:DataValidation
	{
		/// <summary>
		/// The single DBAccess instance that every database call in this class goes through; the
		/// constructor creates it.
		/// </summary>
		DBAccess					objDBAccess ;
		/// <summary>
		/// Created in the constructor; Reset_Password does not use it and builds its own local
		/// MailComponent.
		/// </summary>
		MailComponent				mail;
		/// <summary>
		/// Separate DataValidation instance used for FilterInput, mySPTrim and
		/// checkPrivilegeFunctionality in the grid and update methods.
		/// </summary>
		DataValidation				objDataValidation;
		/// <summary>
		/// Shared result table. getNotesSubject, Bind_DeductionGrid and the banking lookups
		/// overwrite it on every call, so after one of them returns it holds only that call's
		/// result.
		/// </summary>
		DataTable					DT = null;
		/// <summary>
		/// Shared reader reused by the contract-rules, occupation and notes-subject update methods.
		/// Methods that declare a local dReader hide this field rather than touch it.
		/// </summary>
		SqlDataReader              dReader = null;

		/// <summary>
		/// Each Setup instance gets its own data-access, mail and validation objects; no state is
		/// shared between instances except the session view handled below.
		/// </summary>
		public Setup()
		{
			objDBAccess = new DBAccess();
			mail        = new MailComponent();
			objDataValidation = new DataValidation();
		}
		#region "Payment Types_All Routines"
		/// <summary>
		/// Passes the search text through FilterInput before it reaches the procedure, while the
		/// status value goes through unchanged. The grid overload below uses the returned table.
		/// </summary>
		public DataTable getPaymentDetails(string SearchCondition,string Status)
		{
			return objDBAccess.RunSPReturnDataTable("teltatix_spGetPaymentTypes",
				new SqlParameter("@CallType","3"),
				new SqlParameter("@SearchValue",objDataValidation.FilterInput(SearchCondition)),
				new SqlParameter("@Status",Status));			
		}		
		/// <summary>
		/// Reads the Success column of the first returned row. int.Parse throws FormatException
		/// when that value is not numeric, and also when it is a database null, because its
		/// ToString gives an empty string. With no row the result stays 0.
		/// </summary>
		public int UpdatePaymentDetails(string strPaymentId,string strPaymentName,string strShortName,string UserId)
		{
			int intresult = 0;
			SqlDataReader dReader =  objDBAccess.RunSPReturnDR("teltatix_spGetPaymentTypes",
				new SqlParameter("@EditId",strPaymentId),
				new SqlParameter("@Name",objDataValidation.mySPTrim(strPaymentName)),
				new SqlParameter("@ShortName",objDataValidation.mySPTrim(strShortName)),
				new SqlParameter("@UserId",UserId),
				new SqlParameter("@CallType","2"));
			if(dReader.Read())
				intresult = int.Parse(dReader["Success"].ToString());
			// The reader is closed before returning, so its connection is not held open after the
			// result has been read.
			dReader.Close();
			return intresult;
		}
		/// <summary>
		/// Sends the edit id and user id and expects nothing back; any database exception reaches
		/// the caller.
		/// </summary>
		public void UpdatePaymentTypeStatus(string EditID,string UserID)
		{
			objDBAccess.RunSP("teltatix_spGetPaymentTypes",
				new SqlParameter("@CallType","4"),
				new SqlParameter("@EditId",EditID),
				new SqlParameter("@UserId",UserID));
		}
		/// <summary>
		/// Fetches filtered rows from the procedure, then sorts, corrects the page index, stores
		/// the view in session, binds the grid and reports the count. With no rows it hides the
		/// grid and clears the stored view.
		/// </summary>
		public void getPaymentDetails(DataGrid objGenericGridView,string OrderBy,string searchCondition,Label objlblMessage,string strStatus)
		{
			
			DataTable dtPaymentTypes= null;
			dtPaymentTypes =getPaymentDetails(searchCondition,strStatus);
			if(dtPaymentTypes!=null &&  dtPaymentTypes.Rows.Count>0)
			{
				objGenericGridView.Visible = true;

				DataView dView = dtPaymentTypes.DefaultView;

				// An empty OrderBy keeps the procedure's row order; otherwise the value must be a
				// DataView sort expression such as "Name DESC".
				if(OrderBy != "")
					dView.Sort = OrderBy;

				// Corrects the page index before DataBind, so a page left over from a larger
				// earlier result cannot point past the last page of this one.
				PageReset(objGenericGridView,dView.Count);	

				// The stored view is the same object that is bound below, so session and grid see
				// the same rows and sort order.
				SetDataViewToSession(dView);

				objGenericGridView.DataSource = dView;
				objGenericGridView.DataBind();
				objlblMessage.Text = dView.Count + " record(s) found.";
			}
			else
			{
				objGenericGridView.Visible = false;
				// The Label renders this markup as given, which is why the message can carry a
				// font tag for red text.
				objlblMessage.Text = "<font color='red'>No record found.</font>";

				// Clearing the stored view keeps an earlier result from outliving a search that
				// found nothing.
				RemoveCommonDataView();
			}
			dtPaymentTypes.Dispose();
			dtPaymentTypes = null;
		}
		#endregion

		#region "Contractor Rules Unit"
		/// <summary>
		/// The search text is filtered through FilterInput before being sent; the status is sent as
		/// given.
		/// </summary>
		public DataTable getContracRulesUnit(string SearchCondition,string Status)
		{
			return objDBAccess.RunSPReturnDataTable("teltatix_spContractorRulesUnit",
				new SqlParameter("@CallType","1"),
				new SqlParameter("@SearchValue",objDataValidation.FilterInput(SearchCondition)),
				new SqlParameter("@Status",Status));			
		}
		/// <summary>
		/// Same flow as the payment-types grid method, except that the view goes into session
		/// before the sort is applied.
		/// </summary>
		public void getContractRulesUnit(DataGrid objGenericGridView,string OrderBy,string searchCondition,Label objlblMessage,string strStatus)
		{
			
			DataTable dtRulesUnit= null;
			dtRulesUnit = getContracRulesUnit(searchCondition,strStatus);
			if(dtRulesUnit!=null && dtRulesUnit.Rows.Count>0)
			{
				DataView dView = dtRulesUnit.DefaultView;
				// Storing the view before setting Sort still leaves the stored view sorted,
				// because both refer to the same DataView object.
				SetDataViewToSession(dView);

				if(OrderBy !="")
					dView.Sort=OrderBy;
				
				objGenericGridView.Visible=true;

				PageReset(objGenericGridView,dView.Count);

				objGenericGridView.DataSource = dView;
				objGenericGridView.DataBind();
				objlblMessage.Text = dView.Count + " record(s) found.";				
			}
			else
			{
				objGenericGridView.Visible=false;
				objlblMessage.Text="<font color='red'>No record found.</font>";
				RemoveCommonDataView();
			}
			dtRulesUnit.Dispose();
			dtRulesUnit = null;
		}
		/// <summary>
		/// Clears and then reuses the shared dReader field. Reads the SUCCESS column with
		/// int.Parse, so a non-numeric or null value throws; with no row the result is 0.
		/// </summary>
		public int UpdateContractRulesUnitDetails(string ID,string strRules,string strUserId)
		{
			int intresult =0;
			dReader = null;
			dReader = objDBAccess.RunSPReturnDR("teltatix_spContractorRulesUnit",
				new SqlParameter("@EditId",ID),
				new SqlParameter("@Name",objDataValidation.mySPTrim(strRules)),
				new SqlParameter("@UserId",strUserId),
				new SqlParameter("@CallType","2"));
			// Only reads when a reader came back and it has a first row; otherwise the method
			// returns 0.
			if(dReader!=null && dReader.Read())
				intresult= int.Parse(dReader["SUCCESS"].ToString());
			dReader.Close();
			return intresult;
		}
		/// <summary>
		/// Sends the edit id and user id with no result read back; exceptions propagate to the
		/// caller.
		/// </summary>
		public void UpdateContractRulesUnitStatus(string ID,string UserID)
		{			
			objDBAccess.RunSP("teltatix_spContractorRulesUnit",
				new SqlParameter("@EditId",ID),
				new SqlParameter("@UserId",UserID),
				new SqlParameter("@CallType","4"));			
		}
		#endregion
		public DataTable getOccupation(string SearchValue,string Status)
		{
			return objDBAccess.RunSPReturnDataTable("teltatix_spOccupation",
				new SqlParameter("@SearchValue",objDataValidation.FilterInput(SearchValue)),
				new SqlParameter("@Status1",Status),
				new SqlParameter("@CallType","1"));			
		}
		/// <summary>
		/// Same list flow as the other grid methods, sorting before the view is stored in session.
		/// The fetched table is left to the garbage collector rather than disposed here.
		/// </summary>
		public void getOccupation(DataGrid objGenericGridView,string OrderBy,string searchCondition,Label objlblMessage,string strStatus)
		{
			
			DataTable dtOccupation= null;
			dtOccupation = getOccupation(searchCondition,strStatus);
			if(dtOccupation!=null && dtOccupation.Rows.Count>0)
			{
				DataView dView = dtOccupation.DefaultView;			
				if(OrderBy !="")
					dView.Sort=OrderBy;
				SetDataViewToSession(dView);
				objGenericGridView.Visible=true;
				PageReset(objGenericGridView,dView.Count);
				objGenericGridView.DataSource = dView;
				objGenericGridView.DataBind();
				objlblMessage.Text = dView.Count + " record(s) found.";
			}
			else
			{
				objGenericGridView.Visible=false;
				objlblMessage.Text= "<font color='red'>No record found.</font>";
				RemoveCommonDataView();
			}
		}
		/// <summary>
		/// Trims the name with mySPTrim and returns the first row's Success value parsed with
		/// int.Parse, or 0 when no row is returned.
		/// </summary>
		public int UpdateOccupationDetails(string ID,string strRules,string strUserId)
		{
			int intresult =0;
			dReader = null;
			dReader = objDBAccess.RunSPReturnDR("teltatix_spOccupation",
				new SqlParameter("@EditId",ID),
				new SqlParameter("@Name",objDataValidation.mySPTrim(strRules)),
				new SqlParameter("@UserId",strUserId),
				new SqlParameter("@CallType","2"));
			if(dReader.Read())
				intresult= int.Parse(dReader["Success"].ToString());
			dReader.Close();
			return intresult;
		}
		/// <summary>
		/// Any exception from the call is caught and discarded, so the caller cannot tell whether
		/// the status change was made.
		/// </summary>
		public void UpdateOccupationStatus(string ID,string UserID)
		{
			try
			{
				objDBAccess.RunSP("teltatix_spOccupation",					
					new SqlParameter("@UserId",UserID),
					new SqlParameter("@EditId",ID),
					new SqlParameter("@CallType","3"));
			}
			catch(Exception)
			{}
		}


		public DataTable getNotesSubject(string SearchValue,string Status)
		{
			DT = objDBAccess.RunSPReturnDataTable("teltatix_spNotesSubject",
				new SqlParameter("@SearchValue",objDataValidation.FilterInput(SearchValue)),
				new SqlParameter("@Stauts1",Status),
				new SqlParameter("@CallType","1"));
			
			return DT;			
		}
		/// <summary>
		/// Reassigns the shared DT through the lookup above, then stores the view in session before
		/// sorting; because it is the same view object, the sort still applies to the stored copy.
		/// </summary>
		public void getNotesSubject(DataGrid objGenericGridView,string OrderBy,string searchCondition,Label objlblMessage,string strStatus)
		{
			
			DT = getNotesSubject(searchCondition,strStatus);
			if(DT !=null &&  DT.Rows.Count > 0)
			{				
				DataView dView = DT.DefaultView;
				SetDataViewToSession(dView);
				if(OrderBy!="")
					dView.Sort=OrderBy;

				PageReset(objGenericGridView,dView.Count);

				objGenericGridView.Visible=true;
				
				objGenericGridView.DataSource = dView;

				objGenericGridView.DataBind();
				objlblMessage.Text = dView.Count + " record(s) found.";
			}
			else
			{
				objGenericGridView.Visible = false;
				objlblMessage.Text = "<font color='red'>No record found.</font>";
				RemoveCommonDataView();
			}			
		}
		/// <summary>
		/// Same pattern as the occupation update: trimmed name, shared reader, first row's Success
		/// parsed with int.Parse, and 0 when no row comes back.
		/// </summary>
		public int UpdateNotesSubjectDetails(string ID,string strRules,string strUserId)
		{
			int intresult =0;
			dReader = null;
			dReader = objDBAccess.RunSPReturnDR("teltatix_spNotesSubject",
				new SqlParameter("@EditId",ID),
				new SqlParameter("@Name",objDataValidation.mySPTrim(strRules)),
				new SqlParameter("@UserId",strUserId),
				new SqlParameter("@CallType","2"));
			if(dReader.Read())
				intresult= int.Parse(dReader["Success"].ToString());
			dReader.Close();
			return intresult;
		}
		/// <summary>
		/// Sends the edit id and user id with no result read; exceptions reach the caller.
		/// </summary>
		public void UpdateNotesSubjectStatus(string ID,string UserID)
		{			
			objDBAccess.RunSP("teltatix_spNotesSubject",
				new SqlParameter("@EditId",ID),
				new SqlParameter("@UserId",UserID),
				new SqlParameter("@CallType","3"));			
		}

		/// <summary>
		/// Keeps the result in the shared DT field and returns it; the search text goes through
		/// FilterInput first.
		/// </summary>
		public DataTable Bind_DeductionGrid(string strSearch,string strStatus)
		{
			DT = objDBAccess.RunSPReturnDataTable("teltatix_spDeductionDetail",
				new SqlParameter("@SearchValue",objDataValidation.FilterInput(strSearch)),
				new SqlParameter("@Status1",strStatus),
				new SqlParameter("@CallType","1"));

			return DT;
		}
		/// <summary>
		/// Grid overload for deductions; its sort argument comes before the status and the label
		/// comes last, unlike the other grid methods.
		/// </summary>
		public void Bind_DeductionGrid(DataGrid objGenericDataGrid,string strSearch,string strSortExp,string strStatus,Label lblMessage)
		{

			DT = Bind_DeductionGrid(strSearch,strStatus);
			if(DT !=null && DT.Rows.Count>0)
			{
				DataView dView = DT.DefaultView;
			
				if(strSortExp !="")
					dView.Sort=strSortExp;	
				
				// Hides the grid column at index 3 when checkPrivilegeFunctionality("38") returns
				// false, so the grid must have at least four columns. The column stays hidden on
				// this control instance for later binds.
				if(!objDataValidation.checkPrivilegeFunctionality("38"))
					objGenericDataGrid.Columns[3].Visible= false;

				SetDataViewToSession(dView);
				
				PageReset(objGenericDataGrid,dView.Count);
				
				objGenericDataGrid.Visible=true;
				objGenericDataGrid.DataSource = dView;
				objGenericDataGrid.DataBind();				
				lblMessage.Text=dView.Count  + " record(s) found.";
			}
			else
			{
				objGenericDataGrid.Visible=false;
				lblMessage.Text="<font color='red'>No record found</font>";
				RemoveCommonDataView();
			}
		}


		/// <summary>
		/// Sends the deduction id and user id with no result read; exceptions propagate.
		/// </summary>
		public void UpdateDeductionStatus(string strDeductionId,string UserID)
		{
			objDBAccess.RunSP("teltatix_spDeductionDetail",
				new SqlParameter("@EditId",strDeductionId),
				new SqlParameter("@UserId",UserID),
				new SqlParameter("@CallType","3"));		
		}
		/// <summary>
		/// Fetches the session object by name and casts it, so it must already exist as a
		/// Setup_Info_Session. Any view already stored in COMMON_TABLE is disposed before the new
		/// view replaces it.
		/// </summary>
		private void SetDataViewToSession(DataView dview)
		{
			Setup_Info_Session objSetupInfoSession = (Setup_Info_Session)User_Sessions.GetSession("Setup_Info_Session");

			if(objSetupInfoSession.COMMON_TABLE!=null)
			{
				objSetupInfoSession.COMMON_TABLE.Dispose();
				objSetupInfoSession.COMMON_TABLE = null;
			}
			objSetupInfoSession.COMMON_TABLE = dview;
		}
		/// <summary>
		/// Disposes and clears COMMON_TABLE, leaving the session object itself in place.
		/// </summary>
		private void RemoveCommonDataView()
		{
			Setup_Info_Session objSetupInfoSession = (Setup_Info_Session)User_Sessions.GetSession("Setup_Info_Session");

			if(objSetupInfoSession.COMMON_TABLE!=null)
			{
				objSetupInfoSession.COMMON_TABLE.Dispose();
				objSetupInfoSession.COMMON_TABLE = null;
			}
		}
		#region "BANK_MASTERS_ROUTINES"
		public DataTable getBankingSystems(string NAME,string STATUS,string OrderBy,string CallType)
		{
			DT = objDBAccess.RunSPReturnDataTable("teltatix_spBankingMaster",
				new SqlParameter("@NAME",NAME),
				new SqlParameter("@STATUS",STATUS),
				new SqlParameter("@ORDER_BY",OrderBy),
				new SqlParameter("@CALL_TYPE",CallType));
			
			return DT;			
		}
		/// <summary>
		/// Same as getBankingSystems but also sends a bank master id; the result likewise lands in
		/// DT.
		/// </summary>
		public DataTable getBankingSystemsAPI(string BANK_MASTER_ID,string NAME,string STATUS,string OrderBy,string CallType)
		{
			DT = objDBAccess.RunSPReturnDataTable("teltatix_spBankingMaster",
				new SqlParameter("@BANK_MASTER_ID",BANK_MASTER_ID),
				new SqlParameter("@NAME",NAME),
				new SqlParameter("@STATUS",STATUS),
				new SqlParameter("@ORDER_BY",OrderBy),
				new SqlParameter("@CALL_TYPE",CallType));
			
			return DT;			
		}
		/// <summary>
		/// Reads the first row's SUCCESS column with TryParse, so a missing row or non-numeric
		/// value leaves the result at 0 instead of throwing.
		/// </summary>
		public int UpdateBankingMastersDetails(string BANK_MASTER_ID,string NAME,string USER_ID,string CallType)
		{
			int success=0;
			SqlDataReader dReader = objDBAccess.RunSPReturnDR("teltatix_spBankingMaster",
				new SqlParameter("@BANK_MASTER_ID",BANK_MASTER_ID),
				new SqlParameter("@NAME",NAME),
				new SqlParameter("@CREATION_USER",USER_ID),
				new SqlParameter("@CALL_TYPE",CallType));
			if(dReader.Read())
				int.TryParse(dReader["SUCCESS"].ToString(),out success);
            /*
                * Make sure the data reader is not closed before checking using 
                * Read Method. Otherwise data reader closed exception is thrown.
            */
            if (!dReader.IsClosed)
            {
                dReader.Close();
            }
			return success;
		}
		/// <summary>
		/// Overload that sends a payment-type id and an API id; the result is read the same way and
		/// is 0 on no row or a non-numeric value.
		/// </summary>
		public int UpdateBankingMastersDetails(string API_ID,string BANK_MASTER_ID,string NAME,string MST_PAYMENTTYPE_ID,string CallType)
		{
			int success=0;
			SqlDataReader dReader = objDBAccess.RunSPReturnDR("teltatix_spBankingMaster",
				new SqlParameter("@API_ID",API_ID),
				new SqlParameter("@BANK_MASTER_ID",BANK_MASTER_ID),
				new SqlParameter("@NAME",NAME),
				new SqlParameter("@MST_PAYMENTTYPE_ID",MST_PAYMENTTYPE_ID),
				new SqlParameter("@CALL_TYPE",CallType));
			if(dReader.Read())
				int.TryParse(dReader["SUCCESS"].ToString(),out success);
            /*
                * Make sure the data reader is not closed before checking using 
                * Read Method. Otherwise data reader closed exception is thrown.
            */
            if (!dReader.IsClosed)
            {
                dReader.Close();
            }
			return success;
		}
		/// <summary>
		/// Sends only the bank master id and call type; returns the parsed SUCCESS value, or 0.
		/// </summary>
		public int DeleteBankingMastersDetails(string BANK_MASTER_ID,string CallType)
		{
			int success=0;
			SqlDataReader dReader = objDBAccess.RunSPReturnDR("teltatix_spBankingMaster",
				new SqlParameter("@BANK_MASTER_ID",BANK_MASTER_ID),
				new SqlParameter("@CALL_TYPE",CallType));
			if(dReader.Read())
				int.TryParse(dReader["SUCCESS"].ToString(),out success);
            /*
                * Make sure the data reader is not closed before checking using 
                * Read Method. Otherwise data reader closed exception is thrown.
            */
            if (!dReader.IsClosed)
            {
                dReader.Close();
            }
			return success;
		}
		#endregion
		
		/// <summary>
		/// Lists countries for one nationality, always starting on the first page and applying no
		/// sort. The finally block only drops the local reference, so any exception from the call
		/// still reaches the caller.
		/// </summary>
		public void getCountryDetail(DataGrid objGenericGridView,string Nationality,HtmlTableRow objRow,Label objlblMessage)
		{
			DataSet				dsCountry=null;
			try
			{
				dsCountry=objDBAccess.RunSPReturnDataSet("teltatix_spGetCountry"
					,new SqlParameter("@Nationality",Nationality)
					,new SqlParameter("@callType","2"));

				// When the procedure returns no tables at all, nothing on the page is changed and
				// no message is set.
				if(dsCountry.Tables.Count >0)
				{
					if(dsCountry.Tables[0].Rows.Count >0)
					{
						objGenericGridView.Visible=true;
						DataView dView=dsCountry.Tables[0].DefaultView;
						objGenericGridView.CurrentPageIndex=0;
						objGenericGridView.DataSource=dView;
						objGenericGridView.DataBind();
					}
					else
					{
						objGenericGridView.Visible=false;
						objRow.Visible=true;
						objlblMessage.Text="No record found";
					}
				}
			}
			finally
			{
				dsCountry=null;
			}

		}
		/// <summary>
		/// Packs four columns of the first row into one string, each followed by '#'. For example,
		/// values A, B, C and D give "A#B#C#D#". Returns an empty string when there is no row or
		/// when anything in the block throws.
		/// </summary>
		public string getDeductionDetails(string strDeductionId)
		{
			string strResult = string.Empty;
			try
			{
				SqlDataReader dReader = objDBAccess.RunSPReturnDR("[teltatix_spDeductionDetail]",
					new SqlParameter("@EditId",strDeductionId),
					new SqlParameter("@CallType","4"));
				if(dReader.Read())
				{
					strResult = dReader["NAME"].ToString() + "#";
					strResult = strResult + dReader["DEDUCTION_TYPE"].ToString() + "#";
					strResult = strResult + dReader["DEDUCTION_VALUE"].ToString() + "#";
					strResult = strResult + dReader["DEDUCTIONS_ON"].ToString() + "#";
				}
				// If an exception happens before this line, the catch below leaves the reader
				// unclosed and returns whatever strResult held at that point.
				dReader.Close();
			}
			catch
			{
			}
			return strResult;
		}
		/// <summary>
		/// Returns the first row's SUCCESS text, or "0" when there is no row or when any exception
		/// is swallowed by the empty catch.
		/// </summary>
		public string InsertUpdateDeductions(string Id,string name,string Type,string Value,string DeductionOn,string UserId)
		{
			string result ="0";
			try
			{
				SqlDataReader dReader = null;
				dReader = objDBAccess.RunSPReturnDR("teltatix_spDeductionDetail",
					new SqlParameter("@EditId",Id),
					new SqlParameter("@Name",name),
					new SqlParameter("@DeductionType",Type),
					new SqlParameter("@DeductionValue",Value),
					new SqlParameter("@DeductionOn",DeductionOn),
					new SqlParameter("@UserId",UserId),
					new SqlParameter("@CallType","2"));
				if(dReader.Read())
				{
					result = dReader["SUCCESS"].ToString();
				}
				dReader.Close();
			}
			catch{}
			return result;
		}
		/// <summary>
		/// Same nationality lookup as the overload above, but it applies OrderBy and has no
		/// try/finally, so exceptions go straight to the caller.
		/// </summary>
		public void getCountryDetail(DataGrid objGenericGridView,string OrderBy,string Nationality,Label objlblMessage)
		{
			DataSet				dsCountry=objDBAccess.RunSPReturnDataSet("teltatix_spGetCountry"
				,new SqlParameter("@Nationality",Nationality)
				,new SqlParameter("@callType","2"));

			if(dsCountry.Tables.Count >0)
			{
				if(dsCountry.Tables[0].Rows.Count >0)				
				{
					objGenericGridView.Visible=true;
					DataView dView=dsCountry.Tables[0].DefaultView;
					
					if(OrderBy != "")
						dView.Sort=OrderBy;

					objGenericGridView.CurrentPageIndex=0;
					objGenericGridView.DataSource=dView;
					objGenericGridView.DataBind();
				}
				else
				{
					objGenericGridView.Visible=false;
					objlblMessage.Text="No record found";
				}
			}
		}
		/// <summary>
		/// /// ******** Contractor Rules Routines .............
		/// </summary>
		#region Contractor_Rules_Routines
		public DataSet getContracRules()
		{
			DataSet dsContractorRules=null;

			// Returns the whole data set from the contractor-rules procedure; no search or status
			// is sent.
			dsContractorRules=objDBAccess.RunSPReturnDataSet("teltatix_spContractorRules",
				new SqlParameter("@CallType","1"));
			
			return dsContractorRules;
		}		
		/// <summary>
		/// Fetches every contractor rule and filters on the client with DataView.RowFilter. For
		/// search text ab that FilterInput leaves unchanged and status 1, the filter becomes "Name
		/// LIKE '%ab%' AND RDSTATUS = 1".
		/// </summary>
		public void getContractRules(DataGrid objGenericGridView,string OrderBy,string searchCondition,HtmlTableRow objRow,Label objlblMessage,string strStatus)
		{
			DataSet				dsContractorRules=null;

			dsContractorRules=objDBAccess.RunSPReturnDataSet("teltatix_spContractorRules"
				,new SqlParameter("@CallType","1"));

			if(dsContractorRules.Tables.Count >0)
			{
				if(dsContractorRules.Tables[0].Rows.Count >0)
				{
					objGenericGridView.Visible=true;
					DataView dView=dsContractorRules.Tables[0].DefaultView;

					if(OrderBy != "")
						dView.Sort=OrderBy;

					// Single quotes are doubled before the text is placed inside the quoted LIKE
					// literal, as the filter expression syntax requires. The status is appended
					// unquoted, so it must form a valid value in that expression.
					if(searchCondition !="" && strStatus !="")
					{
						dView.RowFilter ="Name LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'","''")) + "%' AND RDSTATUS = " + strStatus;
					}
					else if (searchCondition !="")
						dView.RowFilter = "Name LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'","''")) + "%'";

					else if (!strStatus.Equals(""))
						dView.RowFilter = " RDSTATUS = " + strStatus;

					// dView.Count here is the count after filtering, so a filter that matches
					// nothing takes the "No record found" branch even though the table has rows.
					if(dView.Count >0)
					{
						PageReset(objGenericGridView,dView.Count);

						objGenericGridView.DataSource=dView;
						objGenericGridView.DataBind();
						objRow.Visible = false;
						objlblMessage.Text = dView.Count + " record(s) found.";
					}
					else
					{
						objGenericGridView.Visible=false;		
						objRow.Visible = true;
						objlblMessage.Text="<font color='red'>No record found.</font>";
					}
				}
				else
				{
					objGenericGridView.Visible=false;		
					objRow.Visible = true;
					objlblMessage.Text="No record found";
				}
			}
			else
			{
				objRow.Visible = true;
				objlblMessage.Text="No record found";
			}
		}
		
		/// <summary>
		/// Writes to the shared dReader field without clearing it first; returns SUCCESS parsed
		/// with int.Parse, or 0 when no row or no reader comes back.
		/// </summary>
		public int UpdateContractRulesDetails(string ID,string strRules,string strUserId)
		{
			int intresult =0;
			
			dReader = objDBAccess.RunSPReturnDR("teltatix_spContractorRules"
				,new SqlParameter("@EditId",ID)
				,new SqlParameter("@Name",objDataValidation.mySPTrim(strRules))				
				,new SqlParameter("@UserId",strUserId)
				,new SqlParameter("@CallType","2"));
			if(dReader!=null && dReader.Read())
				intresult= int.Parse(dReader["SUCCESS"].ToString());
			dReader.Close();
			return intresult;
		}
		/// <summary>
		/// Exceptions are swallowed, so a failed status change is silent.
		/// </summary>
		public void UpdateContractRulesStatus(string ID,string UserID)
		{
			try
			{
				objDBAccess.RunSP("teltatix_spContractorRules",
					new SqlParameter("@EditId",ID),
					new SqlParameter("@UserId",UserID),
					new SqlParameter("@CallType","4"));
			}
			catch(Exception)
			{}

		}
		#endregion
		/// <summary>
		/// ********* Country Page Methods*****************
		/// </summary>
		#region Country_Page_Methods
		public DataSet getCountry()
		{
			DataSet dsCountry=null;

			// Returns every country from the procedure as a data set; no filtering is sent.
			dsCountry=objDBAccess.RunSPReturnDataSet("teltatix_spGetCountry",
				new SqlParameter("@CallType","1"));
			
			return dsCountry;
		}		
		/// <summary>
		/// Binds all countries from page 0 with no sort or filter and hides objRow on success. When
		/// the result has no tables, the page is left unchanged.
		/// </summary>
		public void getCountry(DataGrid objGenericGridView,HtmlTableRow objRow,Label objlblMessage)
		{
			DataSet dsCountry=objDBAccess.RunSPReturnDataSet("teltatix_spGetCountry"
				,new SqlParameter("@CallType","1"));
			if(dsCountry.Tables.Count >0)
			{
				if(dsCountry.Tables[0].Rows.Count >0)
				{
					objGenericGridView.Visible=true;					
					
					DataView dView=dsCountry.Tables[0].DefaultView;

					objGenericGridView.CurrentPageIndex = 0;
					objGenericGridView.DataSource=dView;
					objGenericGridView.DataBind();
					objRow.Visible = false;
				}
				else
				{
					objGenericGridView.Visible=false;		
					objRow.Visible = true;
					objlblMessage.Text="No record found";
				}
			}			
		}
		/// <summary>
		/// Returns "2" when the first row's second column converts to a non-zero integer, and an
		/// empty string when there is no row or that value is 0. Any exception, including a
		/// database null that Convert.ToInt32 cannot cast, yields "0".
		/// </summary>
		public string UpdatedgridCountry(string strCountryId,string strCountryName,string strNATIONALITY,string UserId)
		{
			string result = string.Empty;
			try
			{
				SqlDataReader dReader;
				dReader =  objDBAccess.RunSPReturnDR("teltatix_spGetCountry",
					new SqlParameter("@EditId",strCountryId),
					new SqlParameter("@Name",strCountryName),
					new SqlParameter("@Nationality",strNATIONALITY),
					new SqlParameter("@UserId",UserId),
					new SqlParameter("@CallType","2"));
				if(dReader.Read() && Convert.ToInt32(dReader.GetValue(1)) !=0)
				{
					result = "2";
				}
				dReader.Close();
			}
			catch(Exception)
			{
				result = "0";
			}						
			return result;
		}
		/// <summary>
		/// Fetches all countries and filters on the client. Unlike getCountry it does not bind
		/// anything when both the search text and the status are empty, and shows "No record found"
		/// instead.
		/// </summary>
		public void SearchCountry(DataGrid objGenericGridView,string SearchValue,string OrderBy,HtmlTableRow objRow,Label objlblMessage,string strStatus)
		{
			DataSet dsCountry=objDBAccess.RunSPReturnDataSet("teltatix_spGetCountry"
				,new SqlParameter("@CallType","1"));
			if(dsCountry.Tables.Count >0)
			{
				if(dsCountry.Tables[0].Rows.Count >0)
				{
					objGenericGridView.Visible=true;
					
					DataView dView=dsCountry.Tables[0].DefaultView;

					if(OrderBy != "")
						dView.Sort=OrderBy;

					// The else branch is reached only when at most one of the two inputs is
					// non-empty, so the second RowFilter assignment never replaces the first.
					if(SearchValue != "" && strStatus != "")
					{
						dView.RowFilter ="Name LIKE '%" + objDataValidation.FilterInput(SearchValue.Replace("'","''")) +  "%' AND RDSTATUS = " + strStatus;
					}
					else
					{
						if(SearchValue != "")
							dView.RowFilter ="Name LIKE '%" + objDataValidation.FilterInput(SearchValue.Replace("'","''")) + "%'";

						if(!strStatus.Equals(""))
							dView.RowFilter = "RDSTATUS = " + strStatus;			
					}
				
					if(!SearchValue.Equals("") || !strStatus.Equals(""))
					{
						if(dView.Count >0)
						{				
							objGenericGridView.DataSource=dView;
							// i is the 1-based number of the current page. With PageSize 10, page
							// index 2 and 25 matching rows, 25 < 30, so the grid goes back to page
							// 0.
							int i;
							if(objGenericGridView.CurrentPageIndex == 0)
							{
								i=1;
							}
							else
							{
								i=objGenericGridView.CurrentPageIndex + 1;
							}
							if(dView.Count < i * (objGenericGridView.PageSize))
							{
								objGenericGridView.CurrentPageIndex = 0;
							}
							objRow.Visible = false;
							objGenericGridView.DataBind();
						}
						else
						{
							objGenericGridView.Visible=false;
							objRow.Visible = true;
							objlblMessage.Text="No record found";
						}
					}
					else
					{
						objGenericGridView.Visible=false;		
						objRow.Visible = true;
						objlblMessage.Text="No record found";
					}
				}
				else
				{
					objGenericGridView.Visible=false;		
					objRow.Visible = true;
					objlblMessage.Text="No record found";
				}
			}
			else
			{
				objGenericGridView.Visible=false;		
				objRow.Visible = true;
				objlblMessage.Text="No record found";
			}
		}
		/// <summary>
		/// Sends only the country id; the grid argument is not touched, and any exception is
		/// swallowed.
		/// </summary>
		public void UpdateCountryStatus(DataGrid objGenericGridView,string EditID)
		{
			try
			{
				objDBAccess.RunSP("teltatix_spGetCountry",
					new SqlParameter("@CallType","4"),
					new SqlParameter("@EditId",EditID));
			}
			catch
			{}
		}
		/// <summary>
		/// Same client-side filter flow as getContractRules. When the table is empty, objRow and
		/// the message are shown but the grid's visibility is left as it was.
		/// </summary>
		public void getCountry(DataGrid objGenericGridView,string OrderBy,string searchCondition,HtmlTableRow objRow,Label objlblMessage,string strStatus)
		{
			DataSet								dsCountry=null;

			dsCountry=objDBAccess.RunSPReturnDataSet("teltatix_spGetCountry"
				,new SqlParameter("@CallType","1"));

			if(dsCountry.Tables.Count >0)
			{
				if(dsCountry.Tables[0].Rows.Count >0)
				{
					objGenericGridView.Visible=true;
					DataView dView=dsCountry.Tables[0].DefaultView;

					if(OrderBy != "")
						dView.Sort=OrderBy;

					if(searchCondition !="" && strStatus !="")
					{
						dView.RowFilter ="Name LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'","''")) + "%' AND RDSTATUS = " + strStatus;
					}
					else if (searchCondition !="") 
						dView.RowFilter = "Name LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'","''")) + "%'";

					else if (!strStatus.Equals(""))
						dView.RowFilter = " RDSTATUS = " + strStatus;

					if(dView.Count >0)
					{						
						PageReset(objGenericGridView,dView.Count);						
						// This overload words the count as "record found." rather than "record(s)
						// found."
						objlblMessage.Text=dView.Count + " record found.";						
						objGenericGridView.DataSource=dView;
						objGenericGridView.DataBind();
						objRow.Visible = false;
					}
					else
					{
						objGenericGridView.Visible=false;					
						objRow.Visible=true;
						objlblMessage.Text="<font color='red'>No record found.</font>";
						
					}
				}
				else
				{
					objRow.Visible=true;	
					objlblMessage.Text="<font color='red'>No record found.</font>";
				}
			}
		}
		/// <summary>
		/// Pulls the page index back onto the last existing page when it points past the data. With
		/// PageSize 10, index 3 and 25 rows, 30 &gt;= 25 and 25 % 10 = 5, so the index becomes 2.
		/// With 20 rows it becomes 20 / 10 - 1 = 1. Zero or fewer rows reset it to 0.
		/// </summary>
		public void PageReset(DataGrid genericGrid,int RowCount)
		{
			if(RowCount > 0)
			{
				// Page 0 is never changed here; the multiplication gives the first row index of
				// the current page.
				if(genericGrid.CurrentPageIndex != 0 && genericGrid.CurrentPageIndex * genericGrid.PageSize >= RowCount)
				{
					if((RowCount % genericGrid.PageSize == 0))
						genericGrid.CurrentPageIndex = (RowCount/genericGrid.PageSize) - 1;
					else
						genericGrid.CurrentPageIndex = (RowCount/genericGrid.PageSize);
				}
			}
			else
			{
				genericGrid.CurrentPageIndex = 0;
			}
		}

		#endregion
		#region "Currency"
		public DataSet getCurrency()
		{
			DataSet dsCurrency=null;

			// Returns all currencies; no search or status is sent.
			dsCurrency=objDBAccess.RunSPReturnDataSet("teltatix_spCurrency",
				new SqlParameter("@CallType","1"));
			
			return dsCurrency;
		}
		/// <summary>
		/// Filters currencies on the client by name only, since there is no status argument. It
		/// corrects the page with PageReset_Currency before binding.
		/// </summary>
		public void getCurrency(DataGrid objGenericGridView,string OrderBy,string searchCondition,HtmlTableRow objRow,Label objlblMessage)
		{
			DataSet dsCurrency=null;

			dsCurrency=objDBAccess.RunSPReturnDataSet("teltatix_spCurrency"
				,new SqlParameter("@CallType","1"));

			if(dsCurrency.Tables.Count >0)
			{
				if(dsCurrency.Tables[0].Rows.Count >0)
				{
					objGenericGridView.Visible=true;
					DataView dView=dsCurrency.Tables[0].DefaultView;

					if(OrderBy != "")
						dView.Sort=OrderBy;

					if(searchCondition !="")
						dView.RowFilter ="Name LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'","''")) + "%'";


					if(dView.Count >0)
					{
						PageReset_Currency(objGenericGridView, dView.Count);					
						objGenericGridView.DataSource=dView;
						objGenericGridView.DataBind();
						objlblMessage.Text=dView.Count + " record(s) found.";
						objRow.Visible = false;
					}
					else
					{
						objGenericGridView.Visible=false;		
						objRow.Visible = true;
						objlblMessage.Text="No record found";
					}
				}
				else
				{
					objGenericGridView.Visible=false;		
					objRow.Visible = true;
					objlblMessage.Text="No record found";
				}
			}
			else
			{
				objRow.Visible = true;
				objlblMessage.Text="No record found";
			}
		}
		/// <summary>
		/// Sends the currency, its country id and code. The catch rethrows with throw;, so the
		/// caller sees the original exception and stack.
		/// </summary>
		public void UpdateCurrencyDetails(string ID,string strcountry_id,string strCurrency,string strCode,string strUserId)
		{
			try
			{
				objDBAccess.RunSP("teltatix_spCurrency"
					,new SqlParameter("@EditId",ID)
					,new SqlParameter("@country_id",strcountry_id)
					,new SqlParameter("@Name",strCurrency)				
					,new SqlParameter("@code",strCode)				
					,new SqlParameter("@UserId",strUserId)
					,new SqlParameter("@CallType","2"));

			}
			catch(Exception)
			{ throw; }
		}
		/// <summary>
		/// Sends only the currency id; exceptions are swallowed.
		/// </summary>
		public void UpdateCurrencyStatus(string ID)
		{
			try
			{
				objDBAccess.RunSP("teltatix_spCurrency",
					new SqlParameter("@EditId",ID),
					new SqlParameter("@CallType","4"));
			}
			catch(Exception)
			{}
		}
		/// <summary>
		/// Client-side name search over all currencies. With an empty search nothing is bound and
		/// the "No record found" message is shown.
		/// </summary>
		public void SearchCurrency(DataGrid objGenericGridView,string SearchValue,string OrderBy,HtmlTableRow objRow,Label objlblMessage)
		{
			DataSet dsCurrency=objDBAccess.RunSPReturnDataSet("teltatix_spCurrency"
				,new SqlParameter("@CallType","1"));
			if(dsCurrency.Tables.Count >0)
			{
				if(dsCurrency.Tables[0].Rows.Count >0)
				{
					objGenericGridView.Visible=true;
					DataView dView=dsCurrency.Tables[0].DefaultView;

					if(OrderBy != "")
						dView.Sort=OrderBy;

					if(SearchValue != "")
						dView.RowFilter ="Name LIKE '%" + objDataValidation.FilterInput(SearchValue.Replace("'","''")) + "%'";

					if(!SearchValue.Equals(""))
					{
						if(dView.Count >0)
						{						
							objGenericGridView.DataSource=dView;
							int i;
							if(objGenericGridView.CurrentPageIndex == 0)
							{
								i=1;
							}
							else
							{
								i=objGenericGridView.CurrentPageIndex + 1;
							}
							// With PageSize 10, page index 1 and 15 matching rows, 15 < 20, so the
							// grid goes back to page 0 before binding.
							if(dView.Count < i * (objGenericGridView.PageSize))
							{
								objGenericGridView.CurrentPageIndex = 0;
							}
							objRow.Visible = false;
							objGenericGridView.DataBind();
						}
						else
						{
							objGenericGridView.Visible=false;
							objRow.Visible = true;
							objlblMessage.Text="No record found";
						}
					}
					else
					{
						objGenericGridView.Visible=false;		
						objRow.Visible = true;
						objlblMessage.Text="No record found";
					}
				}
				else
				{
					objGenericGridView.Visible=false;		
					objRow.Visible = true;
					objlblMessage.Text="No record found";
				}
			}
			else
			{
				objGenericGridView.Visible=false;		
				objRow.Visible = true;
				objlblMessage.Text="No record found";
			}
		}
		/// <summary>
		/// Same arithmetic as PageReset without the zero-row branch; its only caller runs it when
		/// the view has at least one row.
		/// </summary>
		private void PageReset_Currency(DataGrid grdCurrency,int RowCount)
		{
			if(grdCurrency.CurrentPageIndex != 0 && grdCurrency.CurrentPageIndex * grdCurrency.PageSize >= RowCount)
			{
				if((RowCount % grdCurrency.PageSize == 0))
					grdCurrency.CurrentPageIndex = (RowCount/grdCurrency.PageSize) - 1;
				else
					grdCurrency.CurrentPageIndex = (RowCount/grdCurrency.PageSize);
			}
		}
		#endregion

		#region "VAT Rules"
		public DataSet getVATRules()
		{
			DataSet dsVATRules=null;

			// Returns all VAT rules; no filter is sent.
			dsVATRules=objDBAccess.RunSPReturnDataSet("teltatix_spVATRules",
				new SqlParameter("@CallType","1"));
			
			return dsVATRules;
		}
		/// <summary>
		/// Binds every VAT rule from page 0 with no sort or filter; nothing changes when the result
		/// has no tables.
		/// </summary>
		public void getVATRules(DataGrid objGenericGridView,HtmlTableRow objRow,Label objlblMessage)
		{
			DataSet dsVATRules=objDBAccess.RunSPReturnDataSet("teltatix_spVATRules"
				,new SqlParameter("@CallType","1"));
			if(dsVATRules.Tables.Count >0)
			{
				if(dsVATRules.Tables[0].Rows.Count >0)
				{
					objGenericGridView.Visible=true;					
					
					DataView dView=dsVATRules.Tables[0].DefaultView;

					objGenericGridView.CurrentPageIndex = 0;
					objGenericGridView.DataSource=dView;
					objGenericGridView.DataBind();
					objRow.Visible = false;
				}
				else
				{
					objGenericGridView.Visible=false;		
					objRow.Visible = true;
					objlblMessage.Text="No record found";
				}
			}			
		}
		/// <summary>
		/// Returns "2" when the first row's second column is a non-zero integer, "" when there is
		/// no row or it is 0, and "0" when any exception is caught.
		/// </summary>
		public string UpdateVATRules(string strVATId,string strVATRuleName,string strRATE,string strCODE,string UserId)
		{
			string result = string.Empty;
			try
			{
				SqlDataReader dReader;
				dReader =  objDBAccess.RunSPReturnDR("teltatix_spVATRules",
					new SqlParameter("@EditId",strVATId),
					new SqlParameter("@Name",strVATRuleName),
					new SqlParameter("@rate",strRATE),
					new SqlParameter("@code",strCODE),
					new SqlParameter("@UserId",UserId),
					new SqlParameter("@CallType","2"));
				if(dReader.Read() && Convert.ToInt32(dReader.GetValue(1)) !=0)
				{
					result = "2";
				}
				dReader.Close();
			}
			catch(Exception)
			{
				result = "0";
			}						
			return result;
		}
		/// <summary>
		/// Same search flow as SearchCountry, applied to VAT rules: both inputs empty means nothing
		/// is bound, and the page index is reset to 0 when the rows do not fill the current page.
		/// </summary>
		public void SearchVATRules(DataGrid objGenericGridView,string SearchValue,string OrderBy,HtmlTableRow objRow,Label objlblMessage,string strStatus)
		{
			DataSet dsVATRules=objDBAccess.RunSPReturnDataSet("teltatix_spVATRules"
				,new SqlParameter("@CallType","1"));
			if(dsVATRules.Tables.Count >0)
			{
				if(dsVATRules.Tables[0].Rows.Count >0)
				{
					objGenericGridView.Visible=true;
					
					DataView dView=dsVATRules.Tables[0].DefaultView;

					if(OrderBy != "")
						dView.Sort=OrderBy;

					// The else branch runs only when at most one of the inputs is set, so the
					// second RowFilter assignment never overwrites a name filter.
					if(SearchValue != "" && strStatus != "")
					{
						dView.RowFilter ="Name LIKE '%" + objDataValidation.FilterInput(SearchValue.Replace("'","''")) +  "%' AND RDSTATUS = " + strStatus;
					}
					else
					{
						if(SearchValue !="")
							dView.RowFilter ="Name LIKE '%" + objDataValidation.FilterInput(SearchValue.Replace("'","''")) + "%'";

						if(!strStatus.Equals(""))
							dView.RowFilter = "RDSTATUS = " + strStatus;			
					}
				
					if(!SearchValue.Equals("") || !strStatus.Equals(""))
					{
						if(dView.Count >0)
						{				
							objGenericGridView.DataSource=dView;
							int i;
							if(objGenericGridView.CurrentPageIndex == 0)
							{
								i=1;
							}
							else
							{
								i=objGenericGridView.CurrentPageIndex + 1;
							}
							if(dView.Count < i * (objGenericGridView.PageSize))
							{
								objGenericGridView.CurrentPageIndex = 0;
							}
							objRow.Visible = false;
							objGenericGridView.DataBind();
						}
						else
						{
							objGenericGridView.Visible=false;
							objRow.Visible = true;
							objlblMessage.Text="No record found";
						}
					}
					else
					{
						objGenericGridView.Visible=false;		
						objRow.Visible = true;
						objlblMessage.Text="No record found";
					}
				}
				else
				{
					objGenericGridView.Visible=false;		
					objRow.Visible = true;
					objlblMessage.Text="No record found";
				}
			}
			else
			{
				objGenericGridView.Visible=false;		
				objRow.Visible = true;
				objlblMessage.Text="No record found";
			}
		}
		/// <summary>
		/// Sends only the rule id; the grid argument is not used, and exceptions are swallowed.
		/// </summary>
		public void UpdateVATRulesStatus(DataGrid objGenericGridView,string EditID)
		{
			try
			{
				objDBAccess.RunSP("teltatix_spVATRules",
					new SqlParameter("@CallType","4"),
					new SqlParameter("@EditId",EditID));
			}
			catch
			{}
		}
		/// <summary>
		/// Filters VAT rules on the client, then corrects the page with PageReset_VATRule before
		/// binding. No count message is written when rows are found.
		/// </summary>
		public void getVATRules(DataGrid objGenericGridView,string OrderBy,string searchCondition,HtmlTableRow objRow,Label objlblMessage,string strStatus)
		{
			DataSet								dsVATRules=null;

			dsVATRules=objDBAccess.RunSPReturnDataSet("teltatix_spVATRules"
				,new SqlParameter("@CallType","1"));

			if(dsVATRules.Tables.Count >0)
			{
				if(dsVATRules.Tables[0].Rows.Count >0)
				{
					objGenericGridView.Visible=true;
					DataView dView=dsVATRules.Tables[0].DefaultView;

					if(OrderBy != "")
						dView.Sort=OrderBy;

					if(searchCondition !="" && strStatus !="")
					{
						dView.RowFilter ="Name LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'","''")) + "%' AND RDSTATUS = " + strStatus;
					}
					else if (searchCondition !="") 
						dView.RowFilter = "Name LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'","''")) + "%'";

					else if (!strStatus.Equals(""))
						dView.RowFilter = " RDSTATUS = " + strStatus;

					if(dView.Count >0)
					{						
						PageReset_VATRule(objGenericGridView, dView.Count);
						objGenericGridView.DataSource=dView;
						objGenericGridView.DataBind();
						objRow.Visible = false;
					}
					else
					{
						objGenericGridView.Visible=false;		
						objRow.Visible = true;
						objlblMessage.Text="No record found";
					}
				}
				else
				{
					objRow.Visible = true;
					objlblMessage.Text="No record found";
				}
			}
		}
		/// <summary>
		/// Identical arithmetic to PageReset_Currency: with PageSize 10, index 4 and 30 rows, 30 %
		/// 10 = 0, so the index becomes 2.
		/// </summary>
		private void PageReset_VATRule(DataGrid grdVATRule,int RowCount)
		{
			if(grdVATRule.CurrentPageIndex != 0 && grdVATRule.CurrentPageIndex * grdVATRule.PageSize >= RowCount)
			{
				if((RowCount % grdVATRule.PageSize == 0))
					grdVATRule.CurrentPageIndex = (RowCount/grdVATRule.PageSize) - 1;
				else
					grdVATRule.CurrentPageIndex = (RowCount/grdVATRule.PageSize);
			}
		}

		#endregion

		#region Narration_Line_Front_End
		/// <summary>
		/// The call type goes to the procedure as an integer here, unlike the string call types
		/// elsewhere, along with the narration line id. Sorting happens on the client.
		/// </summary>
		public void getNaration_line(DataGrid objGenericGridView, string OrderBy, string strNarrationline, Label lbl)
		{

			DataSet dsNarration = objDBAccess.RunSPReturnDataSet("teltatix_spNaration_Line"
				, new SqlParameter("@CallType", 1), new SqlParameter("@Narrationline_id", strNarrationline));

			if (dsNarration.Tables.Count > 0 && dsNarration.Tables[0].Rows.Count > 0)
			{
				// The outer condition already requires at least one row, so this test and the
				// count test below always pass.
				if (dsNarration.Tables[0].Rows.Count > 0)
				{
					objGenericGridView.Visible = true;

					DataView dView = dsNarration.Tables[0].DefaultView;

					if (OrderBy != "")
						dView.Sort = OrderBy;


					if (dView.Count > 0)
					{
						// Resets to page 0 when the first row of the current page would lie past
						// the data. With PageSize 10, index 2 and 20 rows, 20 <= 20, so the grid
						// goes back to page 0.
						if (dView.Count <= objGenericGridView.CurrentPageIndex * objGenericGridView.PageSize)
						{
							objGenericGridView.CurrentPageIndex = 0;
						}
						objGenericGridView.DataSource = dView;
						objGenericGridView.DataBind();
						lbl.Text = dView.Count.ToString() + " records found";
						lbl.Visible = true;
					}
					else
					{
						objGenericGridView.Visible = false;
						lbl.Text = "No records found";
						lbl.Visible = true;

					}
				}
			}
			else
			{
				objGenericGridView.Visible = false;
				lbl.Text = "No records found";
				lbl.Visible = true;
			}
		}
		/// <summary>
		/// Returns "1" when the procedure returns at least one row, and an empty string otherwise;
		/// the row's content is not read.
		/// </summary>
		public string Add_Narration(string strNarration, string strDescription, string strNarrationId)
		{
			string result = string.Empty;

			SqlDataReader dReader = objDBAccess.RunSPReturnDR("teltatix_spNaration_Line"
				, new SqlParameter("@CallType", 2), new SqlParameter("@Narration", strNarration), new SqlParameter("@Description", strDescription), new SqlParameter("@Narration_Id", strNarrationId));

			if (dReader.Read())
			{

				result = "1";
			}
			dReader.Close();

			return result;
		}
		/// <summary>
		/// Sends only the narration id; exceptions are swallowed and the grid argument is not used.
		/// </summary>
		public void UpdateNarrationStatus(DataGrid objGenericGridView, string ID)
		{
			try
			{
				objDBAccess.RunSP("teltatix_spNaration_Line",
					new SqlParameter("@Narration_Id", ID), new SqlParameter("@CallType", 3));
			}
			catch (Exception)
			{ }
		}
		/// <summary>
		/// Returns the raw data set for one narration id.
		/// </summary>
		public DataSet ViewNaration_line(string strNarrationId)
		{

			DataSet dsNarration = objDBAccess.RunSPReturnDataSet("teltatix_spNaration_Line"
				, new SqlParameter("@CallType", 4), new SqlParameter("@Narration_Id", strNarrationId));



			return dsNarration;
		}

		#endregion

		#region Starter_Pack_Front_End
		/// <summary>
		/// Same binding flow as getNaration_line, but the label's visibility is not changed here.
		/// </summary>
		public void getStarter_Pack(DataGrid objGenericGridView, string OrderBy, string strStarterPack, Label lbl)
		{

			DataSet dsStarterPack = objDBAccess.RunSPReturnDataSet("teltatix_spStarter_Pack"
				, new SqlParameter("@CallType", 1), new SqlParameter("@StarterPack_id", strStarterPack));

			if (dsStarterPack.Tables.Count > 0 && dsStarterPack.Tables[0].Rows.Count > 0)
			{
				if (dsStarterPack.Tables[0].Rows.Count > 0)
				{
					objGenericGridView.Visible = true;

					DataView dView = dsStarterPack.Tables[0].DefaultView;

					if (OrderBy != "")
						dView.Sort = OrderBy;


					if (dView.Count > 0)
					{
						// With PageSize 15, index 1 and 15 rows, 15 <= 15, so the grid goes back
						// to page 0.
						if (dView.Count <= objGenericGridView.CurrentPageIndex * objGenericGridView.PageSize)
						{
							objGenericGridView.CurrentPageIndex = 0;
						}
						objGenericGridView.DataSource = dView;
						objGenericGridView.DataBind();
						lbl.Text = dView.Count.ToString() + " records found";

					}
					else
					{
						objGenericGridView.Visible = false;
						lbl.Text = "No records found";
					}
				}
			}
			else
			{
				objGenericGridView.Visible = false;
				lbl.Text = "No records found";
			}
		}
		public DataSet getToken()
		{
			DataSet dsToken = null;

			// Calls the starter-pack procedure with no id and returns its data set as it comes.
			dsToken = objDBAccess.RunSPReturnDataSet("teltatix_spStarter_Pack",
				new SqlParameter("@CallType", 2));

			return dsToken;
		}
		/// <summary>
		/// Sends the document name, description, body, type and id; returns "1" when any row comes
		/// back, otherwise "".
		/// </summary>
		public string Add_Starter(string strDocName, string strDescription, string strBody, string strType, string strStarterId)
		{
			string result = string.Empty;

			SqlDataReader dReader = objDBAccess.RunSPReturnDR("teltatix_spStarter_Pack"
				, new SqlParameter("@CallType", 3), new SqlParameter("@Document_name", strDocName), new SqlParameter("@Description", strDescription), new SqlParameter("@Body", strBody), new SqlParameter("@TYPE", strType), new SqlParameter("@StarterPack_id", strStarterId));

			if (dReader.Read())
			{

				result = "1";
			}
			dReader.Close();

			return result;
		}

		/// <summary>
		/// Sends the starter pack id; nothing is caught, so exceptions reach the caller.
		/// </summary>
		public void Status(DataGrid objGenericGridView, string ID)
		{

			objDBAccess.RunSP("teltatix_spStarter_Pack"
				, new SqlParameter("@StarterPack_id", ID)
				, new SqlParameter("@CallType", 4));

		}
		public DataSet ViewStarter_Pack(string strStarterPackId)
		{

			// Returns the data set for one starter pack id.
			DataSet dsStarterPack = objDBAccess.RunSPReturnDataSet("teltatix_spStarter_Pack"
				, new SqlParameter("@CallType", 5), new SqlParameter("@StarterPack_id", strStarterPackId));



			return dsStarterPack;
		}

		public DataSet ViewEmailBody(string ID, string strStarterPackId)
		{

			// Always sends TYPE "2" together with the starter pack id and the given ID.
			DataSet dsStarterPack = objDBAccess.RunSPReturnDataSet("teltatix_spStarter_Pack"
				, new SqlParameter("@CallType", 6), new SqlParameter("@TYPE", "2"), new SqlParameter("@StarterPack_id", strStarterPackId), new SqlParameter("@ID", ID));

			return dsStarterPack;
		}
		public DataTable Get_PageAddress(string ID)
		{

			// Returns the first table for the given id as a DataTable.
			DataTable dtAddress = objDBAccess.RunSPReturnDataTable("[teltatix_spStarter_Pack]"
				, new SqlParameter("@CallType", 8), new SqlParameter("@StarterPack_id", ID));



			return dtAddress;
		}

		#endregion
		#region "Expense Types"
		public DataSet getExpenseDetails()
		{
			DataSet dsExpense=null;

			// Returns all expense types as a data set.
			dsExpense=objDBAccess.RunSPReturnDataSet("teltatix_spExpenseTypes",
				new SqlParameter("@CallType","1"));
			
			return dsExpense;
		}
		/// <summary>
		/// Binds all expense types from page 0 and reports the table's row count. Any exception's
		/// full text, including its stack trace, is written into the label.
		/// </summary>
		public void getExpenseDetails(DataGrid objGenericGridView,Label objlblMessage)
		{
			DataSet dsExpense=null;
			try
			{
				dsExpense=objDBAccess.RunSPReturnDataSet("teltatix_spExpenseTypes"
					,new SqlParameter("@CallType","1"));

				if(dsExpense.Tables.Count >0)
				{
					if(dsExpense.Tables[0].Rows.Count >0)
					{
						objGenericGridView.Visible=true;
						DataView dView=dsExpense.Tables[0].DefaultView;
						objGenericGridView.CurrentPageIndex=0;
						objGenericGridView.DataSource=dView;
						objGenericGridView.DataBind();
						objlblMessage.Text=Convert.ToString(dsExpense.Tables[0].Rows.Count) + " record(s) found";
					}
					else
					{
						objGenericGridView.Visible=false;		
						objlblMessage.Text="No record found";
					}
				}
			}
			catch (Exception ex)
			{
				objlblMessage.Text = ex.ToString();
			}
			finally
			{
				dsExpense=null;
			}
		}
		public void UpdateExpenseTypeStatus(DataGrid objGenericGridView,string EditID)
		{
			try
			{
				// Sends only the expense type id; exceptions are swallowed and the grid argument
				// is not used.
				objDBAccess.RunSP("teltatix_spExpenseTypes",
					new SqlParameter("@CallType","4"),
					new SqlParameter("@EditId",EditID));
			}
			catch
			{}
		}
		public int UpdateExpenseDetails(string strExpenseId,string strExpenseName,string strShortName,string UserId,int groupId,int LedgerID,string MappingNo)
		{
			return objDBAccess.RunSPReturnValue("teltatix_spExpenseTypes"
				,"@RESULT", new SqlParameter("@EditId", strExpenseId),
				new SqlParameter("@Name", strExpenseName),
				new SqlParameter("@ShortName", strShortName),
				new SqlParameter("@UserId", UserId),
				new SqlParameter("@CallType", "2"), new SqlParameter("@GroupID", groupId), new SqlParameter("@LedgerID", LedgerID), new SqlParameter("@COA_MAPPING_NO", MappingNo));

		}
		/// <summary>
		/// Returns the reader while it is still open, so the caller must read it and close it.
		/// </summary>
		public SqlDataReader getExpenseRecord(string strExpenseId)
		{
			SqlDataReader dReader=null;
			dReader=objDBAccess.RunSPReturnDR("teltatix_spExpenseTypes",
				new SqlParameter("@EditId",strExpenseId),
				new SqlParameter("@CallType","5"));
			return dReader;
		}
		/// <summary>
		/// Filters all expense types on the client, sorts, corrects the page and binds. Any
		/// exception's text replaces the label instead of propagating.
		/// </summary>
		public void getExpenseDetails(DataGrid objGenericGridView,string OrderBy,string searchCondition,Label objlblMessage,string strStatus)
		{
			try
			{
				DataSet dsExpenseTypes=null;
				dsExpenseTypes = objDBAccess.RunSPReturnDataSet("teltatix_spExpenseTypes"
					,new SqlParameter("@CallType","1"));
				if(dsExpenseTypes.Tables[0].Rows.Count >0)
				{
					objGenericGridView.Visible=true;
					//Bind the dataview to the datagrid..
					DataView dView = dsExpenseTypes.Tables[0].DefaultView;
					
					// The combined filter is chosen only when both trimmed inputs are non-empty.
					// Otherwise the else branch compares the untrimmed values, and a status filter
					// set second would replace a name filter set first.
					if(searchCondition.Trim() !=string.Empty && strStatus.Trim()!=string.Empty)
					{
						dView.RowFilter = "Name LIKE '%"+objDataValidation.FilterInput(searchCondition.Replace("'","''"))+"%' AND RDSTATUS = " + strStatus;
					}
					else
					{
						if(searchCondition!="")
							dView.RowFilter = "Name LIKE '%"+objDataValidation.FilterInput(searchCondition.Replace("'","''"))+"%'";
						
						if(!strStatus.Equals(""))
							dView.RowFilter = " RDSTATUS = " + strStatus;
					}
					if(OrderBy!="")
						dView.Sort = OrderBy;
					
					// PageReset runs before the zero-count check, so an empty filtered view also
					// sets the page index back to 0.
					PageReset(objGenericGridView ,dView.Count);
					
					if(dView.Count>0)
					{
						objGenericGridView.DataSource = dView;
						objGenericGridView.DataBind();
						objlblMessage.Text = dView.Count + " Record(s) found";
					}
					else
					{
						objGenericGridView.Visible = false;
						objlblMessage.Text = "No record found";
					}
					
				}
				else
				{
					objGenericGridView.Visible=false;
					objlblMessage.Text= "<font color='red'>No record found</font>";
				}
				dsExpenseTypes.Dispose();
				dsExpenseTypes = null;
			}
			catch(Exception ex)
			{
				objlblMessage.Text = ex.ToString();
			}
		}
		#endregion
		public int Change_Password(string Login_id, string Password)
		{
			int result;
			// Returns whatever integer the procedure gives for this login and password; it is not
			// interpreted here.
			result = objDBAccess.RunSPReturnInteger("teltatix_spChangePassword", new SqlParameter("@Password", Password), new SqlParameter("@User_Name", Login_id), new SqlParameter("@Call_Type", "1"));
			return result;
		}
		/// <summary>
		/// Looks up the user id for the login and, when a row exists, resets that user's password
		/// and returns 1. Returns 0 when the login is not found.
		/// </summary>
		public int Forgot_Password(string Login_id)
		{
			int result = 0;
			SqlDataReader dReader = null;
			string userId="-1";
			dReader = objDBAccess.RunSPReturnDR("teltatix_spChangePassword", new SqlParameter("@User_Name", Login_id), new SqlParameter("@Call_Type", "2"));
			if (dReader.Read())
			{
				userId = dReader["USER_INFO_ID"].ToString();
				// Reset_Password runs while this reader is still open and issues its own queries.
				Reset_Password(userId);
				result = 1;
			}
			dReader.Close();
			return result;
		}
		/// <summary>
		/// Returns false and sets the label only when the first row's RESULT is "0". Any other
		/// value, or no row at all, returns true. The reader is closed on every path.
		/// </summary>
		public bool check_Login(string login_Id, Label lblmessage)
		{
			SqlDataReader dReader = null;
			dReader = objDBAccess.RunSPReturnDR("teltatix_spCheckLogin", new SqlParameter("@LOGIN_ID", mySPTrim(login_Id)));
			if (dReader.Read())
			{
				if (dReader["RESULT"].ToString() == "0")
				{
					dReader.Close();
					lblmessage.Text = "Login Id already Exist";
					return false;
				}
				else
				{
					dReader.Close();
					return true;
				}
			}
			else
			{
				dReader.Close();
				return true;
			}
		}

		/// <summary>
		/// list must hold at least 19 values (indexes 0 to 18), or an IndexOutOfRangeException is
		/// thrown. Index 16 maps to the middle name and 17 and 18 follow it, so the order is not
		/// purely sequential.
		/// </summary>
		public int save_Profile(int call_Type, string userid, params string[] list)
		{
			int result;
			result = objDBAccess.RunSPReturnInteger("[teltatix_spUserProfileInsert]",
				new SqlParameter("@_USER_ID_PK", list[0]),
				new SqlParameter("@_PASSWORD", list[1]),
				new SqlParameter("@Title", list[2]),
				new SqlParameter("@USER_INFO_FIRST_NAME", list[3]),
				new SqlParameter("@USER_INFO_LAST_NAME", list[4]),
				new SqlParameter("@USER_INFO_MIDDLE_NAME", list[16]),
				new SqlParameter("@JOB_TITLE", list[5]),
				new SqlParameter("@DATE_OF_JOIN", list[6]),
				new SqlParameter("@USER_INFO_EMAIL_ADDRESS", list[7]),
				new SqlParameter("@USER_INFO_PHONE_NUMBER", list[8]),
				new SqlParameter("@USER_INFO_MOBILE_NUMBER", list[9]),
				new SqlParameter("@USER_INFO_ADDRESS_1", list[10]),
				new SqlParameter("@USER_INFO_ADDRESS_2", list[11]),
				new SqlParameter("@USER_INFO_ADDRESS_3", list[12]),
				new SqlParameter("@USER_INFO_CITY", list[13]),
				new SqlParameter("@USER_INFO_POSTCODE", list[14]),
				new SqlParameter("@USER_INFO_COUNTRY_ID", list[15]),
				new SqlParameter("@CATEGORY_FK", list[17]),
				new SqlParameter("@Auth_Passward", list[18]),
				new SqlParameter("@CALL_TYPE", call_Type),
				new SqlParameter("@prof_id", userid));
			return result;
		}

		/// <summary>
		/// Returns an open reader for the trimmed profile id; the caller must close it.
		/// </summary>
		public System.Data.SqlClient.SqlDataReader view_Profile(string userid)
		{
			System.Data.SqlClient.SqlDataReader result;
			result = objDBAccess.RunSPReturnDR("teltatix_spUserProfileDetailsSelect", new SqlParameter("@prof_id", mySPTrim(userid)));
			return result;
		}
		


		/// <summary>
		/// Binds the repeater to the first table of the rights result. Tables[0] is read without a
		/// count check, so a result with no tables throws.
		/// </summary>
		public void Load_repeater_Rights_Desc(Repeater rptRightsDesc,string userId, string rights_No, int callType)
		{
			DataSet	dsRightDesc=objDBAccess.RunSPReturnDataSet("teltatix_spUserRightsDescSelect"
				,new SqlParameter("@USER_INFO_ID",mySPTrim(userId))
				,new SqlParameter("@RIGHT_CATEGORY",mySPTrim(rights_No))
				,new SqlParameter("@CALL_TYPE",callType));

			rptRightsDesc.DataSource=dsRightDesc.Tables[0].DefaultView;
			rptRightsDesc.DataBind();
			dsRightDesc = null;

		}
		/// <summary>
		/// Returns an open reader that the caller must read and close.
		/// </summary>
		public SqlDataReader paymentLineValue(string userId)
		{
			SqlDataReader dReader = objDBAccess.RunSPReturnDR("teltatix_spUserRightsDescSelect"
				, new SqlParameter("@USER_INFO_ID", mySPTrim(userId)), new SqlParameter("@CALL_TYPE", "7"));
			return dReader;
		}


		/// <summary>
		/// Turns each row into one string of five fields joined by underscores. For example, values
		/// 4, 12, View, 2 and 1 give "4_12_View_2_1". Each value passes through myDBNull first.
		/// </summary>
		public System.Collections.ArrayList get_Update_Rights(int callType)
		{
			SqlDataReader dReader;
			System.Collections.ArrayList arrRights = new System.Collections.ArrayList();

			dReader = objDBAccess.RunSPReturnDR("teltatix_spUserRightsDescSelect", new SqlParameter("@CALL_TYPE", callType));
			while (dReader.Read())
			{
				arrRights.Add(myDBNull(dReader["USER_ACTION_ID"]) + "_" + myDBNull(dReader["RIGHT_ID_PK"]) + "_" + myDBNull(dReader["ACTION_DESC"]) + "_" + myDBNull(dReader["RIGHT_CATEGORY"]) + "_" + myDBNull(dReader["CATEGORY_ORDER_BY_NO"]));
			}
			dReader.Close();
			dReader=null;
			return arrRights;

			
		}
		/// <summary>
		/// Sends the trimmed right-id and action-id lists along with the category and
		/// payment-company values, and names "!!!" as the delimiter parameter. Nothing is read
		/// back.
		/// </summary>
		public void get_Update_Rights(string userId, string ids, string Actionids, string strUserCategory, string cat_Id, int call, string paymentCompany, string strPaymentValue)
		{
			objDBAccess.RunSP("teltatix_spUserRightsInsert"
				, new SqlParameter("@arr_Right_IDS", mySPTrim(ids))
				, new SqlParameter("@USER_INFO_ID", userId)
				, new SqlParameter("@arr_ActionRight_IDS", mySPTrim(Actionids))
				, new SqlParameter("@CATEGORY", strUserCategory)
				, new SqlParameter("@CATEGORY_ID", cat_Id)
				, new SqlParameter("@callType", call)
				, new SqlParameter("@paymentCompany", paymentCompany)
				, new SqlParameter("@Delimiter", "!!!")
				, new SqlParameter("@strPaymentCompany", strPaymentValue));
		}

		/// <summary>
		/// Sets a new random 10-letter password for a numeric user id, stores it through
		/// EncryptedText, and emails the plain letters to the user's address. A non-numeric id
		/// returns without changing anything.
		/// </summary>
		public void Reset_Password(string user_id)
		{
			string tempPassword = "";
			long userIdValue;
			if (!long.TryParse(user_id, out userIdValue))
				return;
			StringBuilder randomDigits = new StringBuilder();
			byte[] randomByte = new byte[1];
			using (System.Security.Cryptography.RNGCryptoServiceProvider oRandom = new System.Security.Cryptography.RNGCryptoServiceProvider())
			{
				// Byte values 0 to 249 hold exactly 25 of each last digit, so dropping bytes 250
				// to 255 keeps every digit equally likely. The loop repeats until 10 digits are
				// collected.
				while (randomDigits.Length < 10)
				{
					oRandom.GetBytes(randomByte);
					if (randomByte[0] < 250)
						randomDigits.Append((char)('0' + randomByte[0] % 10));
				}
			}
			string plainPassword = randomDigits.ToString();
			for (int i = 0; i < plainPassword.Length; i++)
			{
				// Maps each digit to a fixed letter (0 to P, 1 to R, 2 to T, and so on up to 9 to
				// H). Digits 0, 1 and 9 therefore become "PRH".
				switch (Convert.ToChar(plainPassword.Substring(i, 1)))
				{
					case '0':
						tempPassword = tempPassword + "P";
						break;
					case '1':
						tempPassword = tempPassword + "R";
						break;
					case '2':
						tempPassword = tempPassword + "T";
						break;
					case '3':
						tempPassword = tempPassword + "V";
						break;
					case '4':
						tempPassword = tempPassword + "X";
						break;
					case '5':
						tempPassword = tempPassword + "Z";
						break;
					case '6':
						tempPassword = tempPassword + "B";
						break;
					case '7':
						tempPassword = tempPassword + "D";
						break;
					case '8':
						tempPassword = tempPassword + "F";
						break;
					case '9':
						tempPassword = tempPassword + "H";
						break;
				};
			}
			// Only the encrypted text is written to the database; tempPassword stays in plain
			// letters for the email.
			string encPassword = DataValidation.EncryptedText(mySPTrim(tempPassword));
			// The id in the statement is the parsed long, so only its digits reach the SQL text.
			// The encrypted password passes through mySQLTrim before being quoted.
			string strQuery = "Update USER_INFO set PASSWORD='" + mySQLTrim(encPassword) + "' WHERE USER_INFO_ID='" + userIdValue.ToString() + "'";
			objDBAccess.RunActionQuery(strQuery);

			// A new local MailComponent is built here; the sender address comes from the FromEmail
			// application setting.
			MailComponent mail = new MailComponent();
			mail.MailSubject = "Reset Password";
			mail.MailFrom = System.Configuration.ConfigurationSettings.AppSettings.Get("FromEmail");
			StringBuilder mystrb = new StringBuilder();

			mystrb.Append("<htm><head><table width=90%><tr><td>Dear User,</td></tr>");
			mystrb.Append("<tr><td>&nbsp;</td></tr>");
			// The email body carries the new plain-text password in quotes.
			mystrb.Append("<tr><td>Your password has been reset. <br>Your new password is - <strong>'" + tempPassword + "'</strong></td></tr>");
			mystrb.Append("<tr><td>&nbsp;</td></tr>");
			mystrb.Append("<tr><td><b>Regards, <br>TELTATIX Administrator</b></td></tr>");
			mystrb.Append("<tr><td>&nbsp;</td></tr></table></head></html>");
			mail.MailBody = mystrb.ToString();
			strQuery = "SELECT USER_INFO_EMAIL_ADDRESS FROM USER_INFO WHERE USER_INFO_ID = " + userIdValue.ToString();
			SqlDataReader DReader = objDBAccess.RunSQLReturnDR(strQuery);
			// Mail goes out only when the user row has an address row. A fixed copy recipient is
			// added, and the send call returns without waiting for delivery.
			if (DReader.Read())
			{
				mail.MailTo = DReader[0].ToString();
				mail.MailCc = "admin@mailhost.example";
				mail.SendAsynchronouslyEmail();
			}
			DReader.Close();
			DReader = null;
		}

		public void change_Status(string user_id)
		{
			// Sends the trimmed profile id and reads nothing back.
			objDBAccess.RunSP("teltatix_spUserProfileStatusUpdate", new SqlParameter("@prof_id", mySPTrim(user_id)));
		}

		/// <summary>
		/// Loads every user profile and filters on the client by first name, status and category,
		/// where "0" for the category means no category filter. It then corrects the page, applies
		/// the privilege check and binds.
		/// </summary>
		public void getProfile(DataGrid objGenericGridView, string OrderBy, string searchCondition, string CategorySearch, string strStatus, Label objlblMessage)
		{
			DataSet dsUserProfile = null;
			try
			{
				dsUserProfile = objDBAccess.RunSPReturnDataSet("[teltatix_spUserProfileSelect]");
				if (dsUserProfile.Tables.Count > 0)
				{
					if (dsUserProfile.Tables[0].Rows.Count > 0)
					{
						objGenericGridView.Visible = true;
						DataView dView = dsUserProfile.Tables[0].DefaultView;
						if (OrderBy != "")
							dView.Sort = OrderBy;

						// The branches run from most to fewest conditions, so the final else is
						// reached only when at most one filter is set, and its assignments never
						// replace each other.
						if (searchCondition != "" && strStatus != "" && CategorySearch != "0")
							dView.RowFilter = "F_NAME LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'", "''")) + "%' AND RDSTATUS = " + strStatus + " AND CATEGORY_FK = " + CategorySearch;
						else if (searchCondition != "" && strStatus != "")
							dView.RowFilter = "F_NAME LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'", "''")) + "%' AND RDSTATUS = " + strStatus;
						else if (searchCondition != "" && CategorySearch != "0")
							dView.RowFilter = "F_NAME LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'", "''")) + "%' AND CATEGORY_FK = " + CategorySearch;
						else if (strStatus != "" && CategorySearch != "0")
							dView.RowFilter = "RDSTATUS = " + strStatus + " AND CATEGORY_FK = " + CategorySearch;
						else
						{
							if (!searchCondition.Equals(""))
								dView.RowFilter = "F_NAME LIKE '%" + objDataValidation.FilterInput(searchCondition.Replace("'", "''")) + "%'";

							if (!strStatus.Equals(""))
								dView.RowFilter = " RDSTATUS = " + strStatus;

							if (CategorySearch != "0")
								dView.RowFilter = " CATEGORY_FK = " + CategorySearch;
						}
						if (dView.Count > 0)
						{
							// With PageSize 10, index 3 and 25 rows, 25 <= 30, so the grid goes
							// back to page 0.
							if (dView.Count <= objGenericGridView.CurrentPageIndex * objGenericGridView.PageSize)
							{
								objGenericGridView.CurrentPageIndex = 0;
							}
							// Hides column index 7 when checkPrivilegeFunctionality("53") returns
							// false, so the grid needs at least eight columns.
							if (!objDataValidation.checkPrivilegeFunctionality("53"))
								objGenericGridView.Columns[7].Visible = false;
							objGenericGridView.DataSource = dView;
							objlblMessage.Text = dView.Count + " Records found.";
							objGenericGridView.DataBind();
						}
						else
						{
							objGenericGridView.Visible = false;
							objlblMessage.Visible = true;
							objlblMessage.Text = "No record found";
						}
					}
					else
					{
						objGenericGridView.Visible = false;
						objlblMessage.Visible = true;
						objlblMessage.Text = "No record found";
					}
				}
				else
				{
					objlblMessage.Visible = true;
					objlblMessage.Text = "No record found";
				}
			}
			finally
			{
				dsUserProfile = null;
			}
		}

		public int Insert_Bank_Charges(int call_Type, int bankChargeID, string type, string desc, double value, double Max_Value, double ToBeCharge)
		{
			int result;
			// Returns the procedure's integer for the given charge values; the id and call type
			// are sent with the charge fields.
			result = objDBAccess.RunSPReturnInteger("teltatix_spBankCharges", new SqlParameter("@Call_type", call_Type), new SqlParameter("@Type", type), new SqlParameter("@Description", desc), new SqlParameter("@value", value), new SqlParameter("@Max_Value", Max_Value), new SqlParameter("@To_Be_Charge", ToBeCharge), new SqlParameter("@BANK_CHARGES_ID", bankChargeID));
			return result;
		}
		public DataTable GET_BANK_CHARGES(int call_type)
		{
			DataTable dt = new DataTable();
			// The empty DataTable created above is replaced by the procedure's result.
			dt = objDBAccess.RunSPReturnDataTable("teltatix_spBankCharges", new SqlParameter("@Call_type", call_type));
			return dt;
		}

		/// <summary>
		/// Returns true when the procedure returns at least one row for the user and right ids; the
		/// row's content is not read.
		/// </summary>
		public bool check_Auth_Rights(int uid, int rid)
		{
			SqlDataReader dReader;
			dReader = objDBAccess.RunSPReturnDR("[teltatix_spUserProfileInsert]", new SqlParameter("@CALL_TYPE", 3), new SqlParameter("@_USER_ID_PK", uid), new SqlParameter("@RightId", rid));
			if (dReader.Read())
			{
				dReader.Close();
				return true;
			}
			else
			{
				dReader.Close();
				return false;
			}
		}
		/// <summary>
		/// Sends the old and new authorisation passwords with the profile id and returns the
		/// procedure's table as is.
		/// </summary>
		public DataTable change_auth_pass(string oldPass, int id, string pass)
		{
			DataTable dt;
			dt = objDBAccess.RunSPReturnDataTable("[teltatix_spUserProfileInsert]",
				new SqlParameter("@CALL_TYPE", 4),
				new SqlParameter("@prof_id", id),
				new SqlParameter("@Auth_Passward",pass),
				new SqlParameter("@oldPass",oldPass));
			return dt;
		}

		#region Save_Uploaded_Document
		/// <summary>
		/// Returns the first row's SUCCESS value through Convert.ToInt32, which throws on a
		/// database null or non-numeric text. With no row the result is 0.
		/// </summary>
		public int Save_File_Detail(string strFileNeme,string strDiscription,string strFileName_withID,string strFilepath
			,string strIsMas_Doc,string strcontractor_id,string CallType)
		{
			int intresult = 0;

			SqlDataReader dReader;

			dReader = objDBAccess.RunSPReturnDR("teltatix_spSaveUploaded_Document",
				new SqlParameter("@FileName",strFileNeme),
				new SqlParameter("@Discription",strDiscription),
				new SqlParameter("@FileName_withID",strFileName_withID),
				new SqlParameter("@Filepath",strFilepath),
				new SqlParameter("@IsMas_Doc",strIsMas_Doc),
				new SqlParameter("@contractor_id",strcontractor_id),
				new SqlParameter("@CallType",CallType));
			if(dReader.Read())
				intresult= Convert.ToInt32(dReader["SUCCESS"]);
			// The reader is closed only if it is still open.
			if(!dReader.IsClosed)
				dReader.Close();
			
			return intresult;
		}


		#endregion
		

		/// <summary>
		/// Returns the payment-type row data for one id as a table.
		/// </summary>
		public DataTable getPaymentType_Data_Edit(int id)
		{
			DataTable dtPaymentTypes = null;
			dtPaymentTypes = objDBAccess.RunSPReturnDataTable("teltatix_spPaymentTypes",
				new SqlParameter("@CallType", "1"),
				new SqlParameter("@EditId", id));

			return dtPaymentTypes;
		}
		/// <summary>
		/// Same list flow as getPaymentDetails, but the call type is chosen by the caller and the
		/// procedure used is a different one.
		/// </summary>
		public void getPaymentTypes_Details(DataGrid objGenericGridView, string OrderBy, string searchCondition, Label objlblMessage, string strStatus, string callType)
		{
			DataTable dtPaymentTypes = null;
			dtPaymentTypes = objDBAccess.RunSPReturnDataTable("teltatix_spPaymentTypes",
				new SqlParameter("@CallType", callType),
				new SqlParameter("@SearchValue", objDataValidation.FilterInput(searchCondition)),
				new SqlParameter("@Status", strStatus));
			if (dtPaymentTypes != null && dtPaymentTypes.Rows.Count > 0)
			{
				objGenericGridView.Visible = true;

				DataView dView = dtPaymentTypes.DefaultView;

				if (OrderBy != "")
					dView.Sort = OrderBy;

				PageReset(objGenericGridView, dView.Count);

				SetDataViewToSession(dView);

				objGenericGridView.DataSource = dView;
				objGenericGridView.DataBind();
				objlblMessage.Text = dView.Count + " record(s) found.";
			}
			else
			{
				objGenericGridView.Visible = false;
				objlblMessage.Text = "<font color='red'>No record found.</font>";

				RemoveCommonDataView();
			}
			dtPaymentTypes.Dispose();
			dtPaymentTypes = null;
		}
		/// <summary>
		/// Sends the payment type id and user id; nothing is read back.
		/// </summary>
		public void UpdatePaymentType_Status(string EditID, string UserID)
		{
			objDBAccess.RunSP("teltatix_spPaymentTypes",
				new SqlParameter("@CallType", "4"),
				new SqlParameter("@EditId", EditID),
				new SqlParameter("@UserId", UserID));
		}
		/// <summary>
		/// Sends the payment type fields, including the bank type, value date and the default and
		/// maximum bank charges, and returns the procedure's integer unchanged.
		/// </summary>
		public int Save_Edit_PaymentTypes(int editId, string name, string shortName, int bankType, int valueDate, double defaultCharge, double maxCharge, int userID)
		{
			int result = 0;

			result = objDBAccess.RunSPReturnInteger("[teltatix_spPaymentTypes]",
				new SqlParameter("@CallType", 2),
				new SqlParameter("@EditId", editId),
				new SqlParameter("@Payment_Types", name),
				new SqlParameter("@ShortName", shortName),
				new SqlParameter("@uk_nonuk", bankType),
				new SqlParameter("@Value_Date", valueDate),
				new SqlParameter("@Default_Bank_Charge", defaultCharge),
				new SqlParameter("@Max_Bank_Charge", maxCharge),
				new SqlParameter("@UserId", userID));
			return result;
		}
        
    }
}
