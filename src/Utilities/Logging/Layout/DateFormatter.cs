/*
 * Writes only the time of day as zero-padded 24-hour text and drops the date.
 */
using System;
using System.Globalization;
using System.IO;

namespace SelleVan.Utilities.Logging.Layout
{
	public static class DateFormatter
	{
		public static void Format(TextWriter writer, DateTime dateToFormat)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			// The invariant culture gives the same text on every machine; 9:05:03 plus 7 ms prints
			// 09:05:03.007.
			var result = string.Format(CultureInfo.InvariantCulture, "{0:D2}:{1:D2}:{2:D2}.{3:D3}", 
				dateToFormat.Hour, dateToFormat.Minute, dateToFormat.Second, dateToFormat.Millisecond);
			writer.Write(result);
		}
	}
}
