/*
 * Replaces br and closing p, div and li tags with newlines, strips all other tags, then decodes
 * entities and trims. Null input returns null.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace Torleren.Vellelia.General.Common.Helper
{
	/// <summary>
	/// Turns HTML text into plain text.
	/// </summary>
	public static class HtmlFormatterHelper
	{
		public static string HtmlToPlainText(string html)
		{
			if (html == null)
			{
				return null;
			}
			string text = Regex.Replace(html, @"<\s*(br|/p|/div|/li)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, "<[^>]*>", string.Empty);
			return WebUtility.HtmlDecode(text).Trim();
		}
	}
}
