/*
 * Reads SubRip subtitle text into SrtSubtitleEntry lists, and writes such lists back out either as
 * full SRT or as plain text. ParseFile decodes the file with ReadFileText and passes the string to
 * ParseContent. ParseContent splits the text into blocks at blank lines, reads each block's
 * timecode with ToTimeSpan and cleans its text with StripMarkup. FormatSrt and FormatText go the
 * other way and write CRLF line ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace SelleVan.Editing
{
	/// <summary>
	/// Reader/writer for standard SubRip (.srt) subtitle files.
	/// Format: each block is
	///   &lt;index&gt;
	///   HH:mm:ss,mmm --> HH:mm:ss,mmm
	///   &lt;text, one or more lines&gt;
	/// separated by a blank line.
	/// </summary>
	public static class SrtSubtitleParser
	{
		/// <summary>
		/// Groups 1 to 4 hold the start time and groups 5 to 8 the end time, which is what
		/// ToTimeSpan's offsets of 1 and 5 rely on.
		/// </summary>
		private static readonly Regex TimecodeLinePattern = new Regex(
			@"(\d{1,2}):(\d{2}):(\d{2})[,.](\d{1,3})\s*-->\s*(\d{1,2}):(\d{2}):(\d{2})[,.](\d{1,3})",
			RegexOptions.Compiled);

		private static readonly Regex HtmlTagPattern = new Regex(@"<[^>]*>", RegexOptions.Compiled);

		private static readonly Regex AssOverrideTagPattern = new Regex(@"\{\\[^}]*\}", RegexOptions.Compiled);

		private static readonly byte[] Utf8Bom = { 0xEF, 0xBB, 0xBF };
		private static readonly byte[] Utf16LeBom = { 0xFF, 0xFE };
		private static readonly byte[] Utf16BeBom = { 0xFE, 0xFF };

		public static List<SrtSubtitleEntry> ParseFile(string filePath)
		{
			return ParseContent(ReadFileText(filePath));
		}

		private static string ReadFileText(string filePath)
		{
			byte[] rawBytes = File.ReadAllBytes(filePath);

			if (HasBom(rawBytes, Utf8Bom) || HasBom(rawBytes, Utf16LeBom) || HasBom(rawBytes, Utf16BeBom))
				return File.ReadAllText(filePath);

			// No BOM: try UTF-8 strictly, then fall back to GB18030, then to system ANSI.
			try
			{
				// The second argument makes invalid byte sequences throw instead of becoming
				// replacement characters, which is how a file that is not UTF-8 reaches the
				// fallbacks.
				return new UTF8Encoding(false, true).GetString(rawBytes);
			}
			catch (DecoderFallbackException)
			{
				// not valid UTF-8, try legacy encodings
			}

			try
			{
				// GB18030 code page
				return Encoding.GetEncoding(54936).GetString(rawBytes);
			}
			catch (Exception)
			{
				return Encoding.Default.GetString(rawBytes);
			}
		}

		private static bool HasBom(byte[] bytes, byte[] bom)
		{
			if (bytes.Length < bom.Length)
				return false;

			for (int i = 0; i < bom.Length; i++)
			{
				if (bytes[i] != bom[i])
					return false;
			}

			return true;
		}

		public static List<SrtSubtitleEntry> ParseContent(string content)
		{
			List<SrtSubtitleEntry> entries = new List<SrtSubtitleEntry>();

			if (string.IsNullOrEmpty(content))
				throw new FormatException("The subtitle file is empty.");

			// Line ends are made LF first, so the two splits below work the same for CRLF, LF and
			// CR files.
			string normalized = content.Replace("\r\n", "\n").Replace("\r", "\n");
			// A line holding only whitespace also separates blocks. A blank line inside a
			// subtitle's text therefore ends its block, and the lines after it form a block with
			// no timecode.
			string[] blocks = Regex.Split(normalized, @"\n\s*\n");

			foreach (string rawBlock in blocks)
			{
				string block = rawBlock.Trim();
				if (block.Length == 0)
					continue;

				string[] lines = block.Split('\n');

				int timecodeLineIndex = -1;
				Match timecodeMatch = null;

				// The timecode line is searched for, so any lines before it are dropped and the
				// index is never read. For example, "3", "00:00:01,5 --> 00:00:03,000", "Hi" gives
				// 1.5 s, 3 s and "Hi".
				for (int i = 0; i < lines.Length; i++)
				{
					Match match = TimecodeLinePattern.Match(lines[i]);
					if (match.Success)
					{
						timecodeLineIndex = i;
						timecodeMatch = match;
						break;
					}
				}

				// A block without a timecode is skipped. Only a file with no valid block at all
				// throws below.
				if (timecodeMatch == null)
					continue;

				TimeSpan startTime = ToTimeSpan(timecodeMatch, 1);
				TimeSpan endTime = ToTimeSpan(timecodeMatch, 5);

				List<string> textLines = new List<string>();
				for (int i = timecodeLineIndex + 1; i < lines.Length; i++)
					textLines.Add(lines[i]);

				entries.Add(new SrtSubtitleEntry
				{
					StartTime = startTime,
					EndTime = endTime,
					Text = StripMarkup(string.Join(Environment.NewLine, textLines.ToArray()).Trim())
				});
			}

			if (entries.Count == 0)
				throw new FormatException("The subtitle file does not contain any valid SRT entries.");

			return entries;
		}

		/// <summary>
		/// Removes HTML-like tags (&lt;i&gt;, &lt;b&gt;, &lt;font ...&gt;) and ASS override
		/// blocks ({\b1}, {\an8}, ...) sometimes created by SRT converters.
		/// </summary>
		private static string StripMarkup(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			string result = HtmlTagPattern.Replace(text, string.Empty);
			result = AssOverrideTagPattern.Replace(result, string.Empty);
			// Entities are decoded after the tags are removed, so an encoded tag survives as
			// literal text.
			result = WebUtility.HtmlDecode(result);
			return result;
		}

		private static TimeSpan ToTimeSpan(Match match, int groupOffset)
		{
			int hours = int.Parse(match.Groups[groupOffset].Value, CultureInfo.InvariantCulture);
			int minutes = int.Parse(match.Groups[groupOffset + 1].Value, CultureInfo.InvariantCulture);
			int seconds = int.Parse(match.Groups[groupOffset + 2].Value, CultureInfo.InvariantCulture);
			// The fraction is right-padded to three digits, so "5" means 500 ms and "05" means 50
			// ms.
			int millis = int.Parse(match.Groups[groupOffset + 3].Value.PadRight(3, '0').Substring(0, 3), CultureInfo.InvariantCulture);

			return new TimeSpan(0, hours, minutes, seconds, millis);
		}

		/// <summary>
		/// Entries are written in list order and renumbered from 1. Text line ends become CRLF
		/// whether the text used CRLF or LF.
		/// </summary>
		public static string FormatSrt(List<SrtSubtitleEntry> entries)
		{
			StringBuilder sb = new StringBuilder();
			int index = 1;

			foreach (SrtSubtitleEntry entry in entries)
			{
				sb.Append(index.ToString(CultureInfo.InvariantCulture));
				sb.Append("\r\n");
				sb.Append(ToTimecode(entry.StartTime));
				sb.Append(" --> ");
				sb.Append(ToTimecode(entry.EndTime));
				sb.Append("\r\n");
				sb.Append((entry.Text ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\r\n"));
				sb.Append("\r\n\r\n");
				index++;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Formats the subtitle text only, without indexes or timecodes,
		/// each entry followed by a blank line.
		/// </summary>
		public static string FormatText(List<SrtSubtitleEntry> entries)
		{
			StringBuilder sb = new StringBuilder();

			foreach (SrtSubtitleEntry entry in entries)
			{
				sb.Append((entry.Text ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\r\n"));
				sb.Append("\r\n\r\n");
			}

			return sb.ToString();
		}

		private static string ToTimecode(TimeSpan time)
		{
			// Negative times are clamped to zero. Hours come from TotalHours, so they do not wrap
			// at a day: 25 h 3 min 4.005 s is written 25:03:04,005.
			if (time < TimeSpan.Zero)
				time = TimeSpan.Zero;

			return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00},{3:000}",
				(int)time.TotalHours, time.Minutes, time.Seconds, time.Milliseconds);
		}
	}
}
