/*
 * Provides a date text box (Text1) with a picker button (Button1). On load it adds a client script
 * that opens date.htm as a modal dialog and writes the returned value into the matching text box.
 * GetDate reads and sets the text value. SetTextProperty sizes both elements.
 */
namespace gg
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	///		date 的摘要說明。
	///	使用方法：先定義控件 如 <UC1:SelectDate id="date1" width="80px" runat="server"></UC1:SelectDate>
	///			  獲取值：date1.GetDate
	///			  設置值：date1.GetDate = '表達式'
	///			  設置屬性 date1.SetTextProperty("cWidth","cHeight","cBtnWidth");
	///			  cWidth -- 輸入框的寬度
	///			  cHeight-- 輸入框的高度
	///			  cBtnWidth -- 選擇按鈕的寬度
	///			  注意不要輕易取 name 值，為名的為name+"Text1" 和 name+"Button1" 
	/// </summary>
	public class date1 : System.Web.UI.UserControl
	{

		protected System.Web.UI.HtmlControls.HtmlInputText Text1;
		protected System.Web.UI.HtmlControls.HtmlInputButton Button1;

		#region VS自動添加的設計類
			private void Page_Load(object sender, System.EventArgs e)
			{
				// The key clientscript is the same for every instance, so only the first date1 on
				// a page registers the script. That one doClick serves them all, because it finds
				// its target from the clicked element.
				if(!this.Page.IsClientScriptBlockRegistered("clientscript"))
				{
					string txtid=Text1.ClientID;
					string sStr = "<script language=\"javascript\">\n";
					sStr += "function doClick(){\n";
					sStr += "var retValue =  window.showModalDialog(\"date.htm\",null,\"dialogWidth:305px; dialogHeight:202px; center:yes; resizable:no; ";
					sStr += "scroll:no; status:no;\"); \n";
					sStr += "if(retValue!=\"\" && retValue !=null){ \n";
					sStr += "var re = /Button1/g \n";   
					// Gets the text box id by swapping Button1 for Text1 in the clicked button's
					// client id. This works because the two ids differ only in that suffix within
					// the same naming container.
					sStr += "var txtID = self.event.srcElement.id.replace(re,\"Text1\"); \n";   
					sStr += "document.all(txtID).value = retValue ;\n";
					sStr += "}\n";
					sStr += "}\n";
					sStr += "</script>";
					Page.RegisterClientScriptBlock("clientscript",sStr);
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
				this.Button1.ServerClick += new EventHandler(this.Button1_ServerClick);
				this.Load += new System.EventHandler(this.Page_Load);
			}
		#endregion
		#endregion

		#region 屬性
		public string GetDate
		{
			set
			{
				Text1.Value=value;
			}
			get
			{
				return Text1.Value;
			}
		}
		/// <summary>
		/// cHeight sets the height of both the text box and the button, so they line up.
		/// </summary>
		public void SetTextProperty(string cWidth,string cHeight,string cBtnWidth)
		{
			Text1.Style["Width"] = cWidth;
			Text1.Style["Height"] =  cHeight;
			Button1.Style["Width"] = cBtnWidth;
			Button1.Style["Height"] =  cHeight;
		}
		#endregion

		private void Button1_ServerClick(object sender, System.EventArgs e)
		{
		}
	}
}
