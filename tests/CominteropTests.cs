/*
 * Checks the cominterop page end to end through WebForm: its DataGrid must list the five product
 * rows, and its Export button must write those rows as a UTF-8 file with a byte-order mark in the
 * site's src folder. A name ending in .aspx must still give an .xls file, and a blank name must
 * write nothing and still answer OK.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class CominteropTests
{
	/// <summary>
	/// The expected rows in order; Pâté chinois checks that non-ASCII text comes through both the
	/// page and the export intact.
	/// </summary>
	static readonly string[] Products = { "Chai", "Chang", "Pâté chinois", "Chef Anton's Cajun Seasoning", "Chef Anton's Gumbo Mix" };

	[Fact]
	public void ListsEveryProductRow()
	{
		WebForm page = new WebForm();
		string html = page.Get("/cominterop/WebForm1.aspx");
		Assert.Contains("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">", html);
		string grid = Regex.Match(html, "<table[^>]*id=\"DataGrid1\".*?</table>", RegexOptions.Singleline).Value;
		// One header row plus one row per product, so a missing or extra row fails the test.
		Assert.Equal(Products.Length + 1, Regex.Matches(grid, "<tr>").Count);
		foreach (string product in Products)
			Assert.Contains("<td>" + product + "</td>", grid);
		Assert.Contains("<td>21.3500</td>", grid);
	}

	[Fact]
	public void ExportsEveryRowToTheNamedFile_AndNothingWithoutAName()
	{
		string file = WebForm.Root("001_cominterop", "src", "export-test.xls");
		// Deleted first, so that the read below can only see what this post wrote.
		File.Delete(file);
		WebForm page = new WebForm();
		page.Get("/cominterop/WebForm1.aspx");
		page.Post(new Dictionary<string, string> { { "xlfile", "export-test.xls" }, { "export2excel", "Export" } });
		string[] lines = File.ReadAllLines(file);
		byte[] bytes = File.ReadAllBytes(file);
		File.Delete(file);
		Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes[..3]);
		Assert.Equal(Products.Length, lines.Length);
		Assert.Equal("1\tChai\t1\t1\t10 boxes x 20 bags\t18.0000\t39\t0\t10\tFalse", lines[0]);
		Assert.StartsWith("3\tPâté chinois\t25\t6\t", lines[2]);
		Assert.StartsWith("5\tChef Anton's Gumbo Mix\t", lines[4]);

		// the export is always an Excel file, never a page or a setting of the site
		string served = WebForm.Root("001_cominterop", "src", "export-test.aspx");
		page.Get("/cominterop/WebForm1.aspx");
		page.Post(new Dictionary<string, string> { { "xlfile", "export-test.aspx" }, { "export2excel", "Export" } });
		bool written = File.Exists(served);
		File.Delete(served);
		Assert.False(written);
		// The .xls file was deleted above, so finding the same lines in it again shows that the
		// post naming export-test.aspx wrote export-test.xls instead.
		Assert.Equal(lines, File.ReadAllLines(file));
		File.Delete(file);

		// A name of only spaces must answer OK and add no file to the folder.
		int before = Directory.GetFiles(WebForm.Root("001_cominterop", "src")).Length;
		page.Get("/cominterop/WebForm1.aspx");
		page.Post(new Dictionary<string, string> { { "xlfile", "  " }, { "export2excel", "Export" } });
		Assert.Equal(System.Net.HttpStatusCode.OK, page.Status);
		Assert.Equal(before, Directory.GetFiles(WebForm.Root("001_cominterop", "src")).Length);
	}
}
