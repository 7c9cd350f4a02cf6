namespace gg
{
	using System.Web;
	using System.Web.UI;

	/// <summary>
	/// Client-side script helpers for the pages.
	/// </summary>
	public class JScript
	{
		/// <summary>
		/// Shows the message with alert() in the page being answered;
		/// the message may hold escapes such as \n meant for a JavaScript string.
		/// </summary>
		public static void Alert(string message)
		{
			Page page = (Page)HttpContext.Current.Handler;
			page.ClientScript.RegisterStartupScript(typeof(JScript), message, "alert(\"" + message + "\");", true);
		}
	}
}
