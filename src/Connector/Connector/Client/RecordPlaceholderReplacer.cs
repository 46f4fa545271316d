using PriraTor.Connectors.Sdk.Common;
using System;
using System.Text.RegularExpressions;

namespace PriraTor.Connectors.VelviNix.Financials.Client
{
	/// <summary>
	/// Class that replaces tokens in text strings that match the property names on the specified Record
	/// </summary>
	internal static class RecordPlaceholderReplacer
	{
		private static readonly Regex _regex = new Regex(@"\{(?<name>[^\}]+)\}");

		/// <summary>
		/// The method that replaces in input text, a pattern(in format {fieldname}) in the input text, with the corresponding field value of the record
		/// </summary>
		public static string Replace(string input_text, object record)
		{
			if (string.IsNullOrEmpty(input_text))
			{
				return input_text;
			}

			return _regex.Replace(input_text, match => GetPlaceholderValue(match, record));
		}

		private static string GetPlaceholderValue(Match match, object record)
		{
			var field_name = match.Groups["name"].Value;

			var value = CommonFunctions.GetPropertyValue(record, field_name, '.');

			if (value is bool b) { return b ? "True" : "False"; }
			if (value is DateTime dt) { return dt.ToString(@"yyyy'-'MM'-'dd' 'HH':'mm':'ss"); }
			if (value == null) { return null; }

			return value.ToString();
		}
	}
}
