/*
 * Writes a table as separator-delimited text: a header line, then one line per row, each field
 * quoted when needed and joined with the Separator a subclass supplies. Unregistered installs get
 * only the first 10 rows, and the file is still written and processed before a
 * LicenseLimitationException reports the cut.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

using Warehouse.Business;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Data;

namespace Warehouse.Exchange.Exchangers
{
	abstract class SVDataExporter : ExchangerBase, IDataExporter
	{
		protected SVDataExporter()
		{
		}
		
		#region IDataExporter implementation
		public void Export(ExportSettings settings, DataExchangeSet exportData)
		{
			DisplayLicenseLimitationWarning();

			List<string> lines = new List<string>() { ContructLine(exportData.GetStringHeaderValues().Select(GetStringValue).ToArray()) };

			int count = 0;
			bool limitationReached = false;
			foreach (DataRow dr in exportData.Contents.Rows)
			{
				if ((LicenseConsumer.Current?.Status ?? LicenseConsumerStatus.Invalid) != LicenseConsumerStatus.Valid
					&& count >= 10)
				{
					limitationReached = true;
					break; // TEMP limitation for unregistered
				}
				lines.Add(ContructLine(exportData.GetStringRowValues(dr).Select(GetStringValue).ToArray()));
				count++;
			}
			
			if (settings.CustomSaveLines != null)
			{
				// CustomSaveLines replaces the file write, yet ProcessExportedFiles still runs
				// with settings.FileName.
				settings.CustomSaveLines(lines.ToArray());}
			else
			{
				File.WriteAllLines(settings.FileName, lines.ToArray(), Encoding.UTF8);
			}
			
			ProcessExportedFiles(settings, settings.FileName);
			if (limitationReached) throw new Warehouse.Business.Licensing.LicenseLimitationException(TenLinesLicenseLimitationMessage);
		}

		string ContructLine(string[] values)
		{
			return string.Join(Separator, values);
		}
		
		/// <summary>
		/// Null or empty gives an empty field; quotes are doubled and the field is wrapped when it
		/// holds a quote or the separator, so ab"c becomes "ab""c".
		/// </summary>
		string GetStringValue(string input)
		{
			if (string.IsNullOrEmpty(input))
				return string.Empty;
			bool separate = false;
			if (input.Contains("\""))
			{
				input = input.Replace("\"", "\"\"");
				separate = true;
			}
			if (input.Contains(Separator))
				separate = true;
			if (!separate) return input;
			return string.Format("\"{0}\"", input);
		}
		#endregion
	}
}
