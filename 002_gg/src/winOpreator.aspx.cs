/*
 * Edits one callboard record in a dialog window. On the first request, an id in the query string
 * loads that row into the fields and marks the session as notCreate. Without an id, it fills
 * defaults and sets FormStatus to Create with ID 0. Save validates with CheckDataIsOk. In Create
 * mode it uploads the picture through the Upload control and inserts; otherwise it updates by
 * txtID, running both through RecOper. Delete uses the session ID. Save, delete and quit all
 * finish by registering a script that calls the client function ReturnValue with "yes". FormStatus
 * and ID carry the mode across postbacks.
 */
namespace gg
{
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


	/// <summary>
	/// WebForm2 的摘要說明。
	/// </summary>
	public class winOpreator : System.Web.UI.Page
	{
		protected gg.date1 txtUploadDate;
		protected gg.date1 txtFromDate;
		protected gg.date1 txtToDate;
		protected gg.Upload txtPicture;
		protected System.Web.UI.WebControls.LinkButton lnkHelp;
		protected System.Web.UI.WebControls.LinkButton lnkQuit;
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.WebControls.TextBox txtMemo;
		protected System.Web.UI.WebControls.TextBox txtUploader;
		protected System.Web.UI.WebControls.TextBox txtCaption;
		protected System.Web.UI.WebControls.TextBox txtID;
		/// <summary>
		/// Created anew in Page_Load on every request. Event handlers run after Load, so they
		/// always find it set.
		/// </summary>
		protected System.Data.SqlClient.SqlConnection SqlConn;
		protected System.Web.UI.WebControls.LinkButton lnkSave;
		protected System.Web.UI.WebControls.LinkButton lnkDelete;
		protected System.Web.UI.WebControls.Label lblCurrMsg;

	

		#region VS自動添加的代碼
		private void Page_Load(object sender, System.EventArgs e)
		{
			SqlConn = new SqlConnection(ConfigurationSettings.AppSettings["misConn"]);
			// Only the first request fills the fields. On postbacks, the session values set here
			// decide whether save inserts or updates.
			if( !Page.IsPostBack)
				if(Request.QueryString["id"]!=null)
				{
					//===Current operation is Update ===
					Session["FormStatus"]="notCreate";
					// A non-numeric id throws FormatException here, before any query runs.
					Session["ID"]=Convert.ToInt32(Request.QueryString["id"]);
					Session["title"]="操作窗口";
					string IDStr=Session["ID"].ToString();
					DataRow row=GetOneRec(IDStr);
					txtID.Text = row["id"].ToString();
					txtCaption.Text = row["caption"].ToString();
					txtUploader.Text = row["uploader"].ToString();
					// Each date is parsed from its string and shown as a short date in the
					// server's culture.
					txtUploadDate.GetDate = Convert.ToDateTime(row["uploaddate"].ToString()).ToShortDateString();
					txtFromDate.GetDate = Convert.ToDateTime(row["fromdate"].ToString()).ToShortDateString();
					txtToDate.GetDate = Convert.ToDateTime(row["todate"].ToString()).ToShortDateString();
					txtMemo.Text = row["memo"].ToString();
					txtFromDate.SetTextProperty("110px","22px","22px");
					txtToDate.SetTextProperty("110px","22px","22px");
					txtUploadDate.SetTextProperty("110px","22px","22px");
					lblCurrMsg.Text="您當前操作的是﹕第 "+Session["ID"].ToString()+" 條記錄!";
				}
				else
				{
					Session["FormStatus"]="Create";
					Session["ID"]=0;
					Session["title"]="操作窗口";
					txtID.Text = "AutoNumber";
					txtCaption.Text = "";
					txtUploader.Text = "";
					txtUploadDate.GetDate= System.DateTime.Now.ToShortDateString();
					txtFromDate.GetDate = System.DateTime.Now.ToShortDateString();
					// The display period defaults to run from today to seven days later.
					txtToDate.GetDate =System.DateTime.Now.AddDays(7).ToShortDateString();
					txtMemo.Text = "";
					txtFromDate.SetTextProperty("110px","22px","22px");
					txtToDate.SetTextProperty("110px","22px","22px");
					txtUploadDate.SetTextProperty("110px","22px","22px");
					lblCurrMsg.Text="您當前操作的是一條新記錄!";
				}
		}

		#region Web 窗體設計器生成的代碼
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 該調用是 ASP.NET Web 窗體設計器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// 設計器支持所需的方法 - 不要使用代碼編輯器修改
		/// 此方法的內容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.lnkSave.Click += new System.EventHandler(this.lnkSave_Click);
			this.lnkDelete.Click += new System.EventHandler(this.lnkDelete_Click);
			this.lnkQuit.Click += new System.EventHandler(this.lnkQuit_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		#endregion

		//以上為WEB表單設計器自動生成
		#region private procedure
		private DataView CreateData(string strCmd)
		{
			DataSet ds=new DataSet();
			SqlDataAdapter cmd=new SqlDataAdapter(strCmd,this.SqlConn);
			// Fill opens the connection when it is closed and closes it again afterwards.
			cmd.Fill(ds,"CallBoard");
			return ds.Tables["CallBoard"].DefaultView;
		}
		private DataRow GetOneRec(string strID)
		{
			//*** 測試是否關閉，如是則打開 ***
			if (SqlConn.State.ToString().ToUpper() == "CLOSED") 
				SqlConn.Open();
			// The id goes in as a string parameter. When no row matches, Rows[0] throws
			// IndexOutOfRangeException.
			string sqlstr="select * from callboard where id=@ID";
			SqlDataAdapter cmd=new SqlDataAdapter(sqlstr,this.SqlConn);
			cmd.SelectCommand.Parameters.Add(new SqlParameter("@ID",strID));
			DataSet ds=new DataSet();
			cmd.Fill(ds);
			SqlConn.Close();
			return ds.Tables[0].Rows[0];
		}
		private string CheckDataIsOk()
		{
			// An empty result means every field passed. Each message ends with a doubled
			// backslash, so the text holds a backslash and n rather than a newline character.
			// Dates are only checked for being empty, not for format.
			string ErrorMsg="";
			if (txtCaption.Text=="")
				ErrorMsg+="標題不能為空! \\n";
			if (txtUploader.Text=="")
				ErrorMsg+="上傳者不能為空! \\n";
			if (txtUploadDate.GetDate=="")
				ErrorMsg+="上傳日期不能為空! \\n";
			if (txtFromDate.GetDate=="")
				ErrorMsg+="開始顯示日期不能為空! \\n";
			if (txtToDate.GetDate=="")
				ErrorMsg+="最后顯示日期不能為空! \\n";
			return ErrorMsg;
		}
		// === Recoper ===
		private bool RecOper(string strCmd,string strAction,SqlParameter[] cmdParams)
		{
			try
			{
				//*** 測試是否關閉，如是則打開 ***
				if (SqlConn.State.ToString().ToUpper() == "CLOSED") 
					SqlConn.Open();
				SqlCommand myCmd = new SqlCommand(strCmd,SqlConn);
				if (cmdParams!=null)
					foreach (SqlParameter cmdParam in cmdParams)
						myCmd.Parameters.Add(cmdParam);
				/*** Execute our DELETE/INSERT/UPDATE/SELECT command ***/
				myCmd.ExecuteNonQuery();

				/*** Print out success message ***/
				this.lblMsg.Text= "記錄"+strAction+"成功﹗";
				return true;
			}
			catch (System.Exception e1)
			{
				/*** Print out error message ***/
				this.lblMsg.Text= "記錄"+strAction+"失敗! 原因: " + e1.Message;
				return false;
			}
			finally
			{
				SqlConn.Close();
			}
		}
		#endregion

		#region event
		private void lnkDelete_Click(object sender, System.EventArgs e)
		{
			//===Exec delete operation record when currency operation is Update===
			try
			{
				// ID 0 marks create mode, so nothing is deleted. If the session value is missing,
				// the unbox throws, and the catch below reports it.
				if((int)Session["ID"]!=0)
				{
					//*** 測試是否關閉，如是則打開 ***
					if (SqlConn.State.ToString().ToUpper() == "CLOSED") 
						SqlConn.Open();
					string strCmd="delete CallBoard where id=@ID";
					SqlCommand myCmd = new SqlCommand(strCmd,SqlConn);
					myCmd.Parameters.Add(new SqlParameter("@ID",Session["ID"]));
					myCmd.ExecuteNonQuery();
					JScript.Alert("記錄已刪除﹗");
					string strScript="<script language=JavaScript>";
					strScript+="ReturnValue(\"yes\");";
					strScript+="</script>";
					// Uses the same key as Exit_proc, so only one ReturnValue script is registered
					// per response.
					RegisterStartupScript("clientScript",strScript);
				}
			}
			catch (System.Exception e1)
			{
				this.lblMsg.Text="記錄刪除錯誤﹐原因﹕"+e1.Message;
			}
			finally
			{
				SqlConn.Close();
			}
		}
		private void lnkSave_Click(object sender, System.EventArgs e)
		{
			string strCmd;
			string chkMsg=CheckDataIsOk();
			if(chkMsg!="")
				JScript.Alert(chkMsg);
			else
			{
				// Any value other than Create, including a missing one, takes the update path.
				if((string)Session["FormStatus"]=="Create")
				{
					//===Exec Insert===
					if (!txtPicture.funUpload())
						return;
					strCmd="insert into "+
						"CallBoard (UploadDate,Caption,Uploader,Picture,FileName,FromDate,ToDate,Memo) "+
						"values(@UploadDate,@Caption,@Uploader,@Picture,@FileName,@FromDate,@ToDate,@Memo)";
					// Picture stores the client file name, and FileName stores the generated name
					// saved on disk.
					SqlParameter[] insParams=new SqlParameter[]
					{
						new SqlParameter("@UploadDate",this.txtUploadDate.GetDate),
						new SqlParameter("@Caption",this.txtCaption.Text),
						new SqlParameter("@Uploader",this.txtUploader.Text),
						new SqlParameter("@Picture",this.txtPicture.GetFile),
						new SqlParameter("@FileName",this.txtPicture.GetSaveFile),
						new SqlParameter("@FromDate",this.txtFromDate.GetDate),
						new SqlParameter("@ToDate",this.txtToDate.GetDate),
						new SqlParameter("@Memo",this.txtMemo.Text)
					};
					if (!RecOper(strCmd,"新增",insParams))
						return;
					JScript.Alert("記錄新增成功﹗");
				}
				else
				{
					//===Exec Update===
					strCmd="update CallBoard set "+
						"UploadDate = @UploadDate, Caption = @Caption, "+
						"Uploader = @Uploader, "+
						"FromDate = @FromDate, "+
						"ToDate = @ToDate, "+
						"Memo = @Memo "+
						"where id=@ID";
					SqlParameter[] updParams=new SqlParameter[]
					{
						new SqlParameter("@UploadDate",this.txtUploadDate.GetDate),
						new SqlParameter("@Caption",this.txtCaption.Text),
						new SqlParameter("@Uploader",this.txtUploader.Text),
						new SqlParameter("@FromDate",this.txtFromDate.GetDate),
						new SqlParameter("@ToDate",this.txtToDate.GetDate),
						new SqlParameter("@Memo",this.txtMemo.Text),
						new SqlParameter("@ID",this.txtID.Text)
					};
					if (!RecOper(strCmd,"修改",updParams))
						return;
					JScript.Alert("記錄修改成功﹗");
				}
				// Reached only after a successful insert or update. A validation or database
				// failure keeps the dialog open.
				this.Exit_proc();
			}
		}
		private void lnkQuit_Click(object sender, System.EventArgs e)
		{
			Exit_proc();
		}
		private void Exit_proc()
		{
			string strScript="<script language=JavaScript>";
			strScript+="ReturnValue(\"yes\");";
			strScript+="</script>";
			RegisterStartupScript("clientScript",strScript);
		}
		#endregion
	}

}
