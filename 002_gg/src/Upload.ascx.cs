/*
 * Handles picture uploads for the page that hosts this control. funUpload runs from the control's
 * own button or from the host page. It checks that the chosen client path ends in .GIF or .JPG,
 * asks GetFileName for a new name built from the date and the callboard table, and saves the
 * posted file under the UploadPath app setting. The result goes to lblMsg and is also returned.
 * GetFile and GetSaveFile hold values only after funUpload has passed both checks.
 */
namespace gg
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	using System.Configuration;

	/// <summary>
	///		Upload 的摘要說明。
	/// </summary>
	public class Upload : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Button btnUpload;
		protected System.Web.UI.WebControls.Label lblMsg;
		protected System.Web.UI.HtmlControls.HtmlInputFile txtFile;
		// === combind file path,no contain file name ===
		private string logFileName;
		/// <summary>
		/// Client file name: the part of the chosen path after its last backslash.
		/// </summary>
		private string shtFileName;
		/// <summary>
		/// Name generated by GetFileName, used both on disk and in the FileName column.
		/// </summary>
		private string saveFileName;

		#region 屬性
		public string GetFile
		{
			get{return shtFileName;}
		}
		public string GetSaveFile
		{
			get{return saveFileName;}
		}
		#endregion
	


		#region VS自動添加的代碼
		private void Page_Load(object sender, System.EventArgs e)
		{		}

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
			this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
		#endregion

		#region 用戶自定義函數
		private void btnUpload_Click(object sender, System.EventArgs e)
		{
			funUpload();
		}

		public bool funUpload()
		{
			if (txtFile.Value.Trim()=="")
			{
				lblMsg.Text="請先選擇上傳的文件!";
				return false;
			}
			int dotPos=txtFile.Value.LastIndexOf(".");
			// For a path like C:\p\a.b.jpg, the last dot gives ".jpg", which becomes ".JPG". A
			// path with no dot gives "", which the next check rejects.
			string tmpSuffix=dotPos<0 ? "" : txtFile.Value.Substring(dotPos).ToUpper();
			if (tmpSuffix!=".GIF" && tmpSuffix!=".JPG" )
			{
				lblMsg.Text="文件必須是GIF或JPG圖像文件!";
				return false;
			}

			logFileName=txtFile.Value;	// === combind file path,no contain file name ===
			// When the path has no backslash, LastIndexOf returns -1, so +1 starts at 0 and the
			// whole value is kept.
			shtFileName=logFileName.Substring(logFileName.LastIndexOf("\\")+1);
			saveFileName=GetFileName(tmpSuffix);
			if(System.IO.File.Exists(logFileName))
			{}
			try
			{
				// Any exception from the save, including a missing UploadPath setting, is reported
				// in lblMsg and returns false.
				txtFile.PostedFile.SaveAs(ConfigurationSettings.AppSettings["UploadPath"] + @"\" + saveFileName);
				lblMsg.Text="\""+shtFileName+"\" 文件上傳成功!";
				return true;
			}
			catch(Exception  e1)
			{
				lblMsg.Text="\"" + shtFileName+"\" 文件上傳不成功!\n錯誤:"+e1.Message;
				return false;
			}
		}

		/// <summary>
		/// The query takes the first 10 characters of today's filenames, which begin with the date
		/// as YYYYMMDD (style 112), and adds 1 to the largest. For example, YYYYMMDD03 gives
		/// YYYYMMDD04. With no rows, MAX returns NULL, so ExecuteScalar's value has an empty
		/// ToString and the name falls back to YYYYMMDD01. The lowercased suffix then gives names
		/// like YYYYMMDD04.jpg.
		/// </summary>
		private string GetFileName(string strSuffix)
		{
			SqlConnection SqlConn = new SqlConnection(ConfigurationSettings.AppSettings["misConn"]);
			if (SqlConn.State.ToString().ToUpper() == "CLOSED") 
				SqlConn.Open();
			string sqlText="select max(left(filename,10)+1) as cname  from callboard where left(filename,8)=convert(varchar(8),getdate(),112)";
			SqlCommand myCmd = new SqlCommand(sqlText,SqlConn);
			string cnameStr=myCmd.ExecuteScalar().ToString();
			if(cnameStr=="")
			{
				myCmd.CommandText="select convert(varchar(8),getdate(),112)+'01'";
				cnameStr=myCmd.ExecuteScalar().ToString();
			}
			SqlConn.Close();
			cnameStr+=strSuffix.ToLower();
			return cnameStr;
		}
		#endregion


	}
}
