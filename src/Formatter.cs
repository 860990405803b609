using System;
using System.Net;
using System.Text.RegularExpressions;

namespace FuriganaReader
{
	public static class Formatter
	{
		// Turns a page into plain text: head, script and style go with their content, tags that break a line
		// become line breaks, other tags go, entities are decoded and spaces and blank lines folded.
		public static string UnHtml (string html)
		{
			if (html.IndexOf ('<') < 0)
				return html.Trim ();

			string text = Regex.Replace (html, @"<(head|script|style)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			text = Regex.Replace (text, @"<(br|/?(p|div|li|h[1-6]|tr))\b[^>]*>", "\n", RegexOptions.IgnoreCase);
			text = WebUtility.HtmlDecode (Regex.Replace (text, @"<[^>]*>", ""));
			text = Regex.Replace (text, @"[^\S\n]+", " ");
			text = Regex.Replace (text, @" ?\n ?", "\n");
			text = Regex.Replace (text, @"\n{3,}", "\n\n");
			return text.Trim ();
		}
	}
}
