/*
 * Drives the gg site's record dialog winOpreator.aspx through WebForm: the defaults for a new
 * record, saving with a picture upload, field and picture validation, updates, deletion, quitting,
 * the date picker and the windialog frame. The tests share the database and the upload folder
 * named in Web.config, and they rely on records 1, 2 and 3 being present. Post takes no URL, so
 * each one follows a Get of the page whose form it sends back. AssertOneConnectionPerSite runs
 * after an update, a delete and an upload to check that the page released its database connection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class GgTests
{
	const string Page = "/gg/winOpreator.aspx";
	/// <summary>
	/// The script the page writes when it hands control back to its opener; the tests look for it
	/// to tell a finished dialog from one that stays open.
	/// </summary>
	const string ReturnScript = "ReturnValue(\"yes\");";
	/// <summary>
	/// The uploaded bytes; a save is checked by comparing the stored file with them byte for byte.
	/// </summary>
	static readonly byte[] Gif = Encoding.ASCII.GetBytes("GIF89a test picture");

	static string Day(DateTime date)
	{
		// Month and day have no leading zeros, the form the date boxes show and accept.
		return date.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
	}

	static string UploadPath()
	{
		string config = File.ReadAllText(WebForm.Root("002_gg", "src", "Web.config"));
		// Reads the UploadPath setting out of the site's Web.config with a regex, so that the
		// tests look in the folder where the site saves.
		return Regex.Match(config, "key=\"UploadPath\" value=\"([^\"]*)\"").Groups[1].Value;
	}

	static string[] Uploads()
	{
		string dir = UploadPath();
		// Names are sorted so that the before and after lists compare equal with Assert.Equal; a
		// missing folder counts as no uploads.
		return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
	}

	static Dictionary<string, string> NewRecord(string caption, string uploader)
	{
		// __EVENTTARGET names lnkSave as the control that posted the form, as a link button's
		// postback does.
		return new Dictionary<string, string> { { "__EVENTTARGET", "lnkSave" }, { "txtCaption", caption }, { "txtUploader", uploader }, { "txtMemo", "memo" } };
	}

	// Pages that close their connections leave one pooled connection a site; a page that leaves
	// its connection open makes the pool open another one for the next page.
	static void AssertOneConnectionPerSite()
	{
		new WebForm().Get("/cominterop/WebForm1.aspx");
		new WebForm().Get(Page + "?id=1");
		int open = File.ReadAllLines("/proc/net/tcp").Count(line => Regex.IsMatch(line, "^\\s*\\d+: 0100007F:0599 \\S+ 01 "));
		Assert.Equal(2, open);
	}

	[Fact]
	public void NewRecordFormDefaults()
	{
		WebForm page = new WebForm();
		page.Get(Page);
		Assert.Equal("AutoNumber", page.Value("txtID"));
		Assert.Equal(Day(DateTime.Now), page.Value("txtUploadDate_Text1"));
		Assert.Equal(Day(DateTime.Now), page.Value("txtFromDate_Text1"));
		Assert.Equal(Day(DateTime.Now.AddDays(7)), page.Value("txtToDate_Text1"));
		Assert.Contains("id=\"txtToDate_Text1\" type=\"text\" value=\"" + Day(DateTime.Now.AddDays(7)) + "\" style=\"Width:110px;Height:22px;\"", page.Html);
		Assert.Equal("您當前操作的是一條新記錄!", page.Span("lblCurrMsg"));
	}

	[Fact]
	public void SavesPictureAsDayNumber_AndInsertsTheRow()
	{
		string today = DateTime.Now.ToString("yyyyMMdd");
		WebForm page = new WebForm();
		page.Get(Page);
		page.Post(NewRecord("First", "tester"), "txtPicture$txtFile", "first.gif", Gif);
		Assert.Contains("alert(\"記錄新增成功﹗\");", page.Html);
		Assert.Contains(ReturnScript, page.Html);
		// Saved under the day's date and a two-digit number, 01 for the first picture of the day,
		// keeping the file's extension.
		Assert.Equal(Gif, File.ReadAllBytes(Path.Combine(UploadPath(), today + "01.gif")));

		// the row holds the saved name, so the next picture of the day takes the next number
		page.Get(Page);
		page.Post(NewRecord("Second", "tester"), "txtPicture$txtFile", "second.JPG", Gif);
		Assert.Contains(ReturnScript, page.Html);
		// The extension is lowercased: second.JPG is stored with .jpg.
		Assert.True(File.Exists(Path.Combine(UploadPath(), today + "02.jpg")));
	}

	[Fact]
	public void EmptyFieldsAlertEachError_AndSaveNothing()
	{
		string[] before = Uploads();
		WebForm page = new WebForm();
		page.Get(Page);
		page.Post(new Dictionary<string, string> { { "__EVENTTARGET", "lnkSave" }, { "txtCaption", "" }, { "txtUploader", "" }, { "txtFromDate$Text1", "" } }, "txtPicture$txtFile", "a.gif", Gif);
		// All three missing fields are reported in one alert, each followed by a JavaScript \n
		// escape, which is why the expected text holds doubled backslashes.
		Assert.Contains("alert(\"標題不能為空! \\n上傳者不能為空! \\n開始顯示日期不能為空! \\n\");", page.Html);
		Assert.DoesNotContain(ReturnScript, page.Html);
		// An unchanged upload list shows that validation stopped the save before the picture was
		// stored.
		Assert.Equal(before, Uploads());
	}

	[Fact]
	public void MissingOrWrongPictureShowsUploadMessage_AndSavesNothing()
	{
		string[] before = Uploads();
		WebForm page = new WebForm();
		page.Get(Page);
		page.Post(NewRecord("No picture", "tester"));
		Assert.Equal("請先選擇上傳的文件!", page.Span("txtPicture_lblMsg"));
		Assert.DoesNotContain(ReturnScript, page.Html);

		page.Get(Page);
		// A .txt name with GIF bytes is still refused, so the name, not the content, decides.
		page.Post(NewRecord("Text file", "tester"), "txtPicture$txtFile", "notes.txt", Gif);
		Assert.Equal("文件必須是GIF或JPG圖像文件!", page.Span("txtPicture_lblMsg"));
		Assert.DoesNotContain(ReturnScript, page.Html);
		Assert.Equal(before, Uploads());
	}

	[Fact]
	public void ShowsRecordN_AndSaveUpdatesIt()
	{
		WebForm page = new WebForm();
		page.Get(Page + "?id=1");
		Assert.Equal("1", page.Value("txtID"));
		Assert.Equal("Year-end party", page.Value("txtCaption"));
		// The stored dates of record 1 come back in M/d/yyyy form.
		Assert.Equal("12/1/2026", page.Value("txtUploadDate_Text1"));
		Assert.Equal("12/31/2026", page.Value("txtToDate_Text1"));
		Assert.Equal("您當前操作的是﹕第 1 條記錄!", page.Span("lblCurrMsg"));

		// Only the changed fields are posted; the others keep the values of the form loaded by the
		// Get above, as the uploader check below shows.
		page.Post(new Dictionary<string, string> { { "__EVENTTARGET", "lnkSave" }, { "txtCaption", "Party moved" }, { "txtToDate$Text1", "1/5/2027" } });
		Assert.Contains("alert(\"記錄修改成功﹗\");", page.Html);
		Assert.Equal("記錄修改成功﹗", page.Span("lblMsg"));
		Assert.Contains(ReturnScript, page.Html);

		page.Get(Page + "?id=1");
		Assert.Equal("Party moved", page.Value("txtCaption"));
		Assert.Equal("1/5/2027", page.Value("txtToDate_Text1"));
		Assert.Equal("admin", page.Value("txtUploader"));
		// Run after an update to show that saving released the page's connection.
		AssertOneConnectionPerSite();
	}

	[Fact]
	public void ImpossibleDateFailsTheSave_AndKeepsTheDialogOpen()
	{
		WebForm page = new WebForm();
		page.Get(Page);
		Dictionary<string, string> record = NewRecord("Drill", "tester");
		// Month 13 gets past the form but fails the database's date conversion, so the insert must
		// report failure and leave the dialog open.
		record["txtToDate$Text1"] = "13/45/2026";
		page.Post(record, "txtPicture$txtFile", "drill.gif", Gif);
		Assert.StartsWith("記錄新增失敗! 原因: Conversion failed", page.Span("lblMsg"));
		Assert.DoesNotContain("成功﹗\");", page.Html);
		Assert.DoesNotContain(ReturnScript, page.Html);

		// Record 3 is then updated with the same bad date; reloading it shows that the failed
		// statement changed neither the caption nor the date.
		page.Get(Page + "?id=3");
		Assert.Equal("12/10/2026", page.Value("txtToDate_Text1"));
		page.Post(new Dictionary<string, string> { { "__EVENTTARGET", "lnkSave" }, { "txtCaption", "Drill moved" }, { "txtToDate$Text1", "13/45/2026" } });
		Assert.StartsWith("記錄修改失敗! 原因: Conversion failed when converting date and/or time from character string.", page.Span("lblMsg"));
		Assert.DoesNotContain("成功﹗\");", page.Html);
		Assert.DoesNotContain(ReturnScript, page.Html);

		page.Get(Page + "?id=3");
		Assert.Equal("Fire drill", page.Value("txtCaption"));
		Assert.Equal("12/10/2026", page.Value("txtToDate_Text1"));
	}

	[Fact]
	public void DeletesRecordN()
	{
		WebForm page = new WebForm();
		page.Get(Page + "?id=2");
		Assert.Equal("Office closed", page.Value("txtCaption"));
		page.Post(new Dictionary<string, string> { { "__EVENTTARGET", "lnkDelete" } });
		Assert.Contains("alert(\"記錄已刪除﹗\");", page.Html);
		Assert.Contains(ReturnScript, page.Html);

		page.Get(Page + "?id=2");
		// Loading a deleted id makes the page fail with status 500 instead of showing an empty
		// form.
		Assert.Equal(System.Net.HttpStatusCode.InternalServerError, page.Status);
		AssertOneConnectionPerSite();
	}

	[Fact]
	public void QuitReturnsToTheOpener()
	{
		WebForm page = new WebForm();
		page.Get(Page);
		page.Post(new Dictionary<string, string> { { "__EVENTTARGET", "lnkQuit" } });
		Assert.Contains(ReturnScript, page.Html);
		// Quitting closes the dialog without any alert.
		Assert.DoesNotContain("alert(", page.Html);
	}

	[Fact]
	public void UploadButtonSavesThePicture()
	{
		string[] before = Uploads();
		WebForm page = new WebForm();
		page.Get(Page);
		// The file name is sent with a Windows path; the message shows only its last part, and the
		// stored name still follows the date-and-number scheme.
		page.Post(new Dictionary<string, string> { { "txtPicture$btnUpload", "上傳" } }, "txtPicture$txtFile", "C:\\pictures\\photo.jpg", Gif);
		Assert.Equal("\"photo.jpg\" 文件上傳成功!", page.Span("txtPicture_lblMsg"));
		string saved = Uploads().Except(before).Single();
		Assert.Matches("^" + DateTime.Now.ToString("yyyyMMdd") + "\\d\\d\\.jpg$", saved);
		File.Delete(Path.Combine(UploadPath(), saved));
		AssertOneConnectionPerSite();
	}

	[Fact]
	public void DateBoxOpensThePickerAndTakesItsDate()
	{
		WebForm page = new WebForm();
		page.Get(Page);
		Assert.Contains("window.showModalDialog(\"date.htm\"", page.Html);
		// The picker's date goes to the Text1 box next to the clicked button, which is found by
		// rewriting the button's id.
		Assert.Contains("self.event.srcElement.id.replace(re,\"Text1\")", page.Html);
		Assert.Matches("<input onclick=\"doClick\\(\\);[^\"]*\"[^>]*id=\"txtFromDate_Button1\" type=\"button\"", page.Html);
		string picker = new WebForm().Get("/gg/date.htm");
		Assert.Contains("window.returnValue = ", picker);
		Assert.Contains("window.close()", picker);
	}

	[Fact]
	public void DialogFramesLocalPagesOnly()
	{
		WebForm page = new WebForm();
		page.Get("/gg/windialog.aspx?pageUrl=winOpreator.aspx%3Fid%3D1");
		Assert.Contains("<frame name=\"main\" src=\"winOpreator.aspx?id=1\">", page.Html);
		// Absolute, protocol-relative and javascript: URLs all give an empty frame source, while a
		// relative page name is kept.
		foreach (string url in new[] { "http://example.com/", "//example.com/", "javascript:alert(1)" })
		{
			page.Get("/gg/windialog.aspx?pageUrl=" + Uri.EscapeDataString(url));
			Assert.Contains("<frame name=\"main\" src=\"\">", page.Html);
		}
	}
}
