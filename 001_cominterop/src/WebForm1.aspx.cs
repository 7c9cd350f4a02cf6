/*
 * Shows every row of the products table in a grid on each load, and on export re-runs the same
 * query into an Office Web Components spreadsheet saved as an .xls beside the page. Export reuses
 * the connection and command fields set by the grid binding, so Page_Load must run first in the
 * same request.
 */
namespace cominterop
{
	using System;
	using System.Data;
	using System.IO;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient ; 

	

	public class WebForm1 : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		private SqlCommand sql ; 
		protected System.Web.UI.WebControls.Button export2excel;
		protected System.Web.UI.WebControls.TextBox xlfile;
		private SqlConnection cnn ; 
		

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Runs on postbacks too, which sets cnn and sql before the click handler needs them.
			BindDataGrid() ; 
		}

		private void BindDataGrid()
		{
			cnn = new SqlConnection("Initial Catalog=Northwind;"+
				"Data Source=localhost;uid=sa;pwd=<password>" ) ; 
			sql = new SqlCommand("select * from products" , cnn) ; 
			cnn.Open() ; 
			SqlDataReader dr = sql.ExecuteReader() ; 
			DataGrid1.DataSource = dr ; 
			DataGrid1.DataBind() ; 
			dr.Close() ; 
			cnn.Close() ; 
		}

		private void WriteDataGrid2Excel() 
		{
			OWC.SpreadsheetClass excelSheet ; 
			excelSheet = new OWC.SpreadsheetClass() ; 
			cnn.Open() ; 
			SqlDataReader dr = sql.ExecuteReader() ; 
			int iFields = dr.FieldCount ; 
			// Spreadsheet cells are 1-based, so rows start at 1 and column i maps to i+1.
			int iRow =1 ; 
			while ( dr.Read() )
			{
				for (int i=0; i< iFields; i++)
					excelSheet.ActiveSheet.Cells[iRow,i+1] = dr.GetValue(i).ToString() ; 
				iRow++ ; 
			}

			dr.Close() ; 
			cnn.Close() ; 
			// Only the file name is kept and its extension swapped, so "C:\tmp\report.csv" becomes
			// "report.xls" in the page's folder.
			excelSheet.ActiveSheet.Export( Server.MapPath(".")+"\\" +Path.ChangeExtension(Path.GetFileName(xlfile.Text),".xls"),OWC.SheetExportActionEnum.ssExportActionNone) ;

			
		}

		private void export2excel_Click(object sender, System.EventArgs e)
		{
			if ( xlfile.Text.Trim() != "")
				WriteDataGrid2Excel() ; 
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.export2excel.Click += new System.EventHandler(this.export2excel_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

	}
}
