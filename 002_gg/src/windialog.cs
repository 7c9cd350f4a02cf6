/*
 * On the first request, reads pageUrl from the request parameters. It keeps the value only if
 * IsLocalUrl accepts it, otherwise sets it to empty, then calls DataBind so markup binding
 * expressions can read PageUrl.
 */
namespace gg
{
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

	/// <summary>
	/// Used to sole the frame fresh problem
	/// </summary>
	public class windialog : System.Web.UI.Page
	{
		#region private members
		private string pageUrl;

		#endregion

		#region properties
		public string PageUrl
		{
			get
			{
				return pageUrl;
			}
		}
		#endregion
		#region VSdesgin code
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				pageUrl=Request.Params["pageUrl"];
				if (!IsLocalUrl(pageUrl))
					pageUrl="";
				this.DataBind();
			}
		}

		/// <summary>
		/// Rejects values that start with //, /\ or \. It also rejects a colon before the first /,
		/// ? or #, as in javascript:x, and any quote or angle bracket. For example, list.aspx?a=b:c
		/// passes because ? comes before the colon. A missing parameter arrives as null, and Trim
		/// then throws.
		/// </summary>
		private static bool IsLocalUrl(string url)
		{
			string u=url.Trim();
			if (u.StartsWith("//") || u.StartsWith("/\\") || u.StartsWith("\\"))
				return false;
			int colon=u.IndexOf(':');
			int stop=u.IndexOfAny(new char[] {'/','?','#'});
			if (colon>=0 && (stop<0 || colon<stop))
				return false;
			return u.IndexOfAny(new char[] {'"','\'','<','>'})<0;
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#endregion


	}
}
