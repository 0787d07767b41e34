/*
 * Builds an Excel .xls workbook with MyXls from a DataExchangeSet. Its one Data sheet holds a bold
 * title, a silver header row and the data rows. Dates are formatted by the current culture, and
 * operation types are translated to names. Unregistered installs get only the first 10 rows, and
 * the workbook is still saved and processed before a LicenseLimitationException reports the cut.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;

using org.in2bits.MyXls;

using Warehouse.Business;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Licensing;

using Translator = Warehouse.Business.Translator;

namespace Warehouse.Exchange.Exchangers
{
	[Mono.Addins.Extension("/Warehouse/Business/Exchange")]
	class XLSDataExporter : ExchangerBase, IDataExporter
	{
		public XLSDataExporter()
		{
		}
		
		#region IDataExchanger implementation
		public override string ExchangeId
		{
			get
			{
				return "EXCEL";
			}
		}
		
		public override string ExchangeType
		{
			get
			{
				return Warehouse.Business.Translator.GetString("EXCEL");
			}
		}
		
		/// <summary>
		/// Mask of used files
		/// </summary>
		public override string[] FileMasks
		{
			get
			{
				return new [] { "*.xls" };
			}
		}

		/// <summary>
		/// Default extension to add to selected filename
		/// </summary>
		public override string DefaultFileExtension
		{
			get
			{
				return ".xls";
			}
		}
		#endregion
		
		#region IDataExporter implementation
		public void Export(ExportSettings settings, DataExchangeSet exportData)
		{
			DisplayLicenseLimitationWarning();
			
			object item;
			int r, i;

			Worksheet sheet;
			int line;
			Cell cell;

			int columnCount = exportData.Contents.Columns.Count;
			
			XlsDocument doc = new XlsDocument();

			sheet = doc.Workbook.Worksheets.Add(Translator.GetString("Data"));

			// Layout starts at column 2: the title spans row 2 from column 2 to columnCount + 1,
			// headers sit on row 4 and data starts at row 5. With 3 columns, the title covers
			// columns 2 to 4 and the first value lands at row 5, column 2.
			sheet.Cells.Merge(2, 2, 2, columnCount + 1);
			Cell headerCell = sheet.Cells.Add(2, 2, exportData.Title);
			headerCell.Font.Bold = true;
			headerCell.Font.Italic = true;
			headerCell.Font.FontName = "Tahoma";
			headerCell.Font.Height = 8 * 60; //12 pt.

			// Assumes GetStringHeaderValues yields at least columnCount entries.
			string[] columns = exportData.GetStringHeaderValues().ToArray();
			for (i = 0; i < columnCount; i++)
			{
				Cell headerRow = sheet.Cells.Add(4, i + 2, columns[i]);
				headerRow.Font.Bold = true;
				headerRow.Pattern = FillPattern.Solid;
				headerRow.PatternColor = Colors.Silver;
			}

			line = 0;
			bool limitationReached = false;
			string shortDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
			string shortTimePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
			foreach (DataRow dr in exportData.Contents.Rows)
			{
				if ((LicenseConsumer.Current?.Status ?? LicenseConsumerStatus.Invalid) != LicenseConsumerStatus.Valid
					&& line >= 10)
				{
					limitationReached = true;
					break; // TEMP limitation for unregistered
				}
				for (r = 0; r < columnCount; r++)
				{
					item = dr[r];
					// Null and DBNull values add no cell, which leaves that spot empty.
					if (item != null && item != DBNull.Value)
					{
						if (item is ulong) //Specific hack/fix to support exports of such types that EXCEL doesn't except
						{
							// Convert.ToInt64 throws OverflowException for values above
							// Int64.MaxValue.
							item = Convert.ToInt64(item);
						}
						cell = sheet.Cells.Add((line + 5), (r + 2), item);
						// Without ColumnTypes every value is written as is; the switch only
						// adjusts the format or value of the cell already added.
						if (exportData.ColumnTypes != null)
							switch (exportData.ColumnTypes[r])
							{
								case DataType.Date:
									// DateTime.MinValue is treated as no date and blanked rather
									// than formatted.
									if (Convert.ToDateTime(item) == DateTime.MinValue)
									{
										cell.Value = string.Empty;
									}
									else
									{
										cell.Format = shortDatePattern;
									}
									break;
								
								case DataType.DateTime:
								case DataType.DateTimeLocal:
								case DataType.DateTimeUTC:
									cell.Format = shortDatePattern + " " + shortTimePattern;
									break;

								case DataType.OperationType:
									// The stored number is cast to OperationType and replaced by
									// its translated global name.
									cell.Value = Translator.GetOperationTypeGlobalName((OperationType)(int)Convert.ToInt64(item));
									break;
							}
					}
				}
				// line counts the rows written and also drives the 10-row limit check above.
				line++;
			}

			doc.FileName = settings.FileName;
			doc.Save(true);
			
			ProcessExportedFiles(settings, settings.FileName);
			if (limitationReached)
			{
				throw new LicenseLimitationException(string.Format(Translator.GetString("Maximum record count limitation has been applied since {0} is registered as demo version. Purchase the full version to get rid of limit"), DataHelper.ProductName) + LicenseHelper.GetLicenseLimitationWarningAddon());
			}
		}
		#endregion
	}
}
