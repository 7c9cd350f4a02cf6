/*
 * Drives a Web Forms page over HTTP for the tests. Get fetches a page and remembers its URL, and
 * Post sends the fetched form back to that URL as multipart data. Both calls store the response's
 * status and HTML, which Value and Span then read with regular expressions. Because the cookie
 * container is kept, one instance holds a single session across requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A browser's part for the tests: gets a Web Forms page and posts it back with its fields.
class WebForm
{
	/// <summary>
	/// The SITE_URL environment variable takes precedence over the local default address.
	/// </summary>
	public static readonly string Site = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";

	/// <summary>
	/// The cookie container keeps session cookies from each response and sends them with later
	/// requests from this same instance.
	/// </summary>
	private readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
	private string url;
	public string Html;
	public HttpStatusCode Status;

	// The folder of the repository, found from the test's own folder.
	public static string Root(params string[] parts)
	{
		string dir = AppContext.BaseDirectory;
		// Walks up from the test's output folder until a parent contains a 002_gg folder.
		while (!Directory.Exists(Path.Combine(dir, "002_gg")))
			dir = Path.GetDirectoryName(dir);
		return Path.Combine(dir, Path.Combine(parts));
	}

	public string Get(string path)
	{
		// Post sends to this stored URL, so Get must be called first, which also fills Html.
		url = Site + path;
		return Answer(http.GetAsync(url).Result);
	}

	// Posts the form back as a browser does: its hidden and text fields, changed by the given ones.
	public string Post(Dictionary<string, string> changes, string fileField = null, string fileName = null, byte[] file = null)
	{
		Dictionary<string, string> fields = new Dictionary<string, string>();
		// Only hidden and text inputs are collected. A value that is missing becomes an empty
		// string.
		foreach (Match input in Regex.Matches(Html, "<input[^>]*>"))
		{
			string type = Attribute(input.Value, "type");
			if (type == "hidden" || type == "text")
				fields[Attribute(input.Value, "name")] = WebUtility.HtmlDecode(Attribute(input.Value, "value") ?? "");
		}
		// Skips one newline directly after the opening tag, as HTML parsing drops it from a
		// textarea's content.
		foreach (Match area in Regex.Matches(Html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>\r?\n?(.*?)</textarea>", RegexOptions.Singleline))
			fields[area.Groups[1].Value] = WebUtility.HtmlDecode(area.Groups[2].Value);
		// Given changes replace collected fields with the same name or add new ones.
		foreach (KeyValuePair<string, string> change in changes)
			fields[change.Key] = change.Value;
		// A GUID formatted with "N" gives 32 hex digits with no hyphens, which serves as the
		// multipart boundary.
		string boundary = Guid.NewGuid().ToString("N");
		MemoryStream body = new MemoryStream();
		foreach (KeyValuePair<string, string> field in fields)
			Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
		// The file part is written after all text fields. When file is null, an empty body is sent
		// under the given name.
		if (fileField != null)
		{
			Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
			body.Write(file ?? new byte[0]);
			Write(body, "\r\n");
		}
		Write(body, "--" + boundary + "--\r\n");
		ByteArrayContent content = new ByteArrayContent(body.ToArray());
		content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
		return Answer(http.PostAsync(url, content).Result);
	}

	// The value of the input with this id.
	public string Value(string id)
	{
		// The id is put into the pattern unescaped, and a missing input fails the test.
		Match input = Regex.Match(Html, "<input[^>]*\\bid=\"" + id + "\"[^>]*>");
		Assert.True(input.Success, "no input " + id);
		return WebUtility.HtmlDecode(Attribute(input.Value, "value") ?? "");
	}

	public string Span(string id)
	{
		// If no span matches, the group value is an empty string.
		return WebUtility.HtmlDecode(Regex.Match(Html, "<span id=\"" + id + "\">(.*?)</span>", RegexOptions.Singleline).Groups[1].Value);
	}

	public static string Attribute(string tag, string name)
	{
		// The \b keeps the name from matching at the end of a longer word. Only the first
		// occurrence is returned.
		Match m = Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"");
		return m.Success ? m.Groups[1].Value : null;
	}

	private string Answer(HttpResponseMessage response)
	{
		Status = response.StatusCode;
		// .Result blocks until the body has been read.
		Html = response.Content.ReadAsStringAsync().Result;
		return Html;
	}

	private static void Write(Stream stream, string text)
	{
		stream.Write(Encoding.UTF8.GetBytes(text));
	}
}
