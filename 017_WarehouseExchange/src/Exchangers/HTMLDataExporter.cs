/*
 * Writes the export data as a UTF-8 HTML table: an optional title, a header row, then content rows
 * with alternating backgrounds, and the last row in bold when the data has a footer. Without a
 * valid license only the first 10 rows are written. The file is still saved and processed, and a
 * LicenseLimitationException is thrown afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Licensing;

namespace Warehouse.Exchange.Exchangers
{
	[Extension ("/Warehouse/Business/Exchange")]
	class HTMLDataExporter : ExchangerBase, IDataExporter
	{
		enum RowType
		{
			Regular,
			Header,
			Footer
		}

		public HTMLDataExporter ()
		{
		}

		public override string ExchangeId => "HTML";
		public override string ExchangeType => Translator.GetString ("HTML");
		public override string[] FileMasks => new string[] { "*.html", "*.htm" };
		public override string DefaultFileExtension => ".html";

		public void Export (ExportSettings settings, DataExchangeSet exportData)
		{
			int cols = exportData.Contents.Columns.Count;

			// Doubled braces in the CSS stop string.Format from reading them as placeholders. {0}
			// takes the h4 heading and {1} the title element.
			string buffer = @"<html>
<head>
{1}
<style type=""text/css"">
<!--
.Naslov	{{ background-color: #dddddd }}
-->
</style>
</head>
<body>
{0}
<table width=""100%"">";

			//Document title
			if (string.IsNullOrEmpty (exportData.Title)) {
				buffer = string.Format (buffer, string.Empty, string.Empty);
			} else {
				buffer = string.Format (buffer, string.Format ("<h4>{0}</h4>", exportData.Title), string.Format ("<title>{0}</title>", exportData.Title));
			}

			var data = new List<string> ();
			// The template is split on newlines so File.WriteAllLines writes it back line by line.
			data.AddRange (buffer.Split ('\n'));

			//Header
			data.Add (GetRow (exportData.GetStringHeaderValues ().Select (EncodeValue).ToArray (), false, RowType.Header));

			//Content
			int currentRow = 0;
			bool licenseLimitationReached = false;

			//Render the content
			RowType type;
			foreach (DataRow row in exportData.Contents.Rows) {
				// Rows 0 to 9 are written, and reaching the 11th row stops the loop when the
				// license is not valid.
				if (LicenseConsumer.Current?.Status != LicenseConsumerStatus.Valid && currentRow >= 10) {
					licenseLimitationReached = true;
					break;
				}

				type = RowType.Regular;

				//Set the footer
				if (exportData.HasFooter && currentRow >= exportData.Contents.Rows.Count - 1) {
					// With a footer, the row at index Count - 1 gets the bold footer style.
					type = RowType.Footer;
				}

				// Even row indexes (0, 2, 4, ...) get the highlight background, and the header row
				// never does.
				data.Add (GetRow (exportData.GetStringRowValues (row).Select (EncodeValue).ToArray (), (currentRow % 2) == 0, type));
				currentRow++;
			}

			//Final
			data.AddRange ("</table>\n</body>\n</html>".Split ('\n'));
			File.WriteAllLines (settings.FileName, data.ToArray (), Encoding.UTF8);

			ProcessExportedFiles (settings, settings.FileName);

			if (licenseLimitationReached){
				throw new LicenseLimitationException (string.Format (Translator.GetString ("The trial version only allows exporting {0} up to 10 lines per document."), DataHelper.ProductName) + LicenseHelper.GetLicenseLimitationWarningAddon ());
			}
		}

		static string GetRow (string[] values, bool highlight, RowType type)
		{
			string @class;
			switch (type) {
			case RowType.Header:
				@class = " class=\"Naslov\"";
				break;
			case RowType.Footer:
				@class = " style=\"font-weight: bold\"";
				break;
			default:
				@class = " class=\"Normalno\"";
				break;
			}

			// Joining with closing and opening cell tags gives every cell the same attribute as
			// the first one.
			string sv = string.Join (string.Format ("</td><td{0}>", @class), values);

			// An empty values array still produces one cell holding &nbsp;.
			return string.Format ("<tr{0}><td{1}>{2}</td></tr>", highlight ? " bgcolor=\"#F4F8FF\"" : string.Empty, @class, string.IsNullOrEmpty (sv) ? "&nbsp;" : sv);
		}

		static string EncodeValue (string value)
		{
			// Empty or null values become &nbsp; so the cell still renders.
			if (string.IsNullOrEmpty (value)) {
				return "&nbsp;";
			}
			// Double spaces become a space plus &nbsp;, so browsers keep the runs of spaces.
			// Ampersands are not escaped.
			return value.Replace ("<", "&lt;").Replace (">", "&gt;").Replace ("\r\n", "<br />").Replace ("\n", "<br />").Replace ("  ", " &nbsp;");
		}
	}
}
