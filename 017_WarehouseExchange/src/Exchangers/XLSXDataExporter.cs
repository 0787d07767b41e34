/*
 * Writes a DataExchangeSet to a new .xlsx workbook through EPPlus. The workbook has one sheet,
 * "data", with a merged and styled title, a silver header row, and one worksheet row per data row.
 * Each column is formatted according to the set's ColumnTypes. Without a valid Exchange license
 * only the first ArticleBalanceReport.MaxOutputRecordsNr rows are written, but the file is still
 * saved and passed to ProcessExportedFiles. Only after that is a LicenseLimitationException
 * thrown, so the caller learns of the truncation.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Licensing;

using Mono.Addins;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace Warehouse.Exchange.Exchangers
{
	[Extension("/Warehouse/Business/Exchange")]
	class XLSXDataExporter : ExchangerBase, IDataExporter
	{
		public override string ExchangeId { get { return "XLSX"; } }
		public override string ExchangeType { get { return Translator.GetString("XLSX"); } }
		public override string[] FileMasks { get { return new[] { "*.xlsx" }; } }
		public override string DefaultFileExtension { get { return ".xlsx"; } }

		#region IDataExporter Members

		public void Export(ExportSettings settings, DataExchangeSet exportData)
		{
			DisplayLicenseLimitationWarning();

			int columnsCount = exportData.Contents.Columns.Count;

			var outFile = new FileInfo(settings.FileName);

			// An existing file is deleted first because EPPlus opens an existing file as a package
			// to edit rather than starting a blank one. The FileInfo is rebuilt so its cached
			// state no longer reports the deleted file.
			if (outFile.Exists)
			{
				outFile.Delete();
				outFile = new FileInfo(settings.FileName);
			}

			bool limitExceeded = false;
			using (ExcelPackage p = new ExcelPackage(new FileInfo(outFile.FullName)))
			{
				p.Workbook.Properties.SetCustomPropertyValue("Created by", $"{DataHelper.ProductFullName}, Special export");

				var sheet = p.Workbook.Worksheets.Add("data");
				// The title spans columns B through columnsCount+1 in row 2, the same width as the
				// header row; with 3 columns the merge is B2:D2.
				sheet.Cells[2, 2, 2, columnsCount + 1].Merge = true;
				var title = sheet.Cells[2, 2];
				title.Value = exportData.Title;
				title.Style.Font.Bold = true;
				title.Style.Font.Italic = true;
				title.Style.Font.Name = "Times New Roman";
				title.Style.Font.Size = 24;

				var headers = exportData.GetStringHeaderValues().ToArray();
				// Headers go in row 4 from column B, one per content column, so the header array
				// must hold at least columnsCount entries.
				for (int j = 0; j < columnsCount; j++)
				{
					var header = sheet.Cells[4, j + 2];
					header.Value = headers[j];
					header.Style.Font.Bold = true;
					header.Style.Fill.PatternType = ExcelFillStyle.Solid;
					header.Style.Fill.BackgroundColor.SetColor(Color.Silver);
				}

				int rowNumber = 0;

				string shortDatePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
				string shortTimePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
				foreach (DataRow row in exportData.Contents.Rows)
				{
					// rowNumber counts rows already written, so without a valid license the loop
					// stops just before writing row MaxOutputRecordsNr+1.
					if (LicenseConsumer.Current?.Status != LicenseConsumerStatus.Valid && rowNumber >= ArticleBalanceReport.MaxOutputRecordsNr)
					{
						limitExceeded = true;
						break;
					}
					object valueToSet;
					for (int j = 0; j < columnsCount; j++)
					{
						valueToSet = row[j];
						// Empty cells stay blank unless the column type is known and is AutoInc or
						// lies between Int8 and UInt64 in the DataType ordering. In that case 0.0
						// is written, so integer columns show zero.
						if (valueToSet == null || valueToSet == DBNull.Value)
						{
							if (exportData.ColumnTypes == null)
							{
								continue;
							}
							DataType curType = exportData.ColumnTypes[j];
							if ((DataType.Int8 > curType || curType > DataType.UInt64) && curType != DataType.AutoInc)
							{
								continue;
							}
							valueToSet = 0.0;
						}

						// Unsigned 64-bit values are stored as Int64; Convert.ToInt64 throws
						// OverflowException for values above Int64.MaxValue.
						if (valueToSet is ulong)
						{
							valueToSet = Convert.ToInt64(valueToSet);
						}

						// Data row rowNumber lands on sheet row rowNumber+5, so the first data row
						// sits at B5 directly under the headers.
						var cell = sheet.Cells[rowNumber + 5, j + 2];
						cell.Value = valueToSet;
						if (exportData.ColumnTypes == null)
						{
							continue;
						}

						// Blank strings keep their written value but skip the type handling below,
						// which would otherwise pass them to the numeric and date conversions.
						if (valueToSet is string && String.IsNullOrWhiteSpace(valueToSet.ToString()))
						{ continue; }

						DataType columnType = exportData.ColumnTypes[j];
						switch (columnType)
						{
							case DataType.Datetime:
								try
								{
									// DateTime.MinValue means no date and is blanked, as is any
									// value that cannot convert; real dates get the culture's
									// short date plus short time pattern.
									if (Convert.ToDateTime(valueToSet) == DateTime.MinValue)
									{
										cell.Value = null;
									}
									else
									{
										cell.Style.Numberformat.Format = shortDatePattern + " " + shortTimePattern;
									}
								}
								catch (Exception)
								{
									cell.Value = null;
								}
								break;
							case DataType.Date:
								// Date columns get the date pattern, Time columns the time pattern,
								// while Datetime gets date plus time formatting.
								cell.Style.Numberformat.Format = shortDatePattern;
								break;
							case DataType.Time:
								cell.Style.Numberformat.Format = shortTimePattern;
								break;
							case DataType.Money:
								// The cell is overwritten with the value rounded as a sale total,
								// so it holds the rounded number rather than the raw one.
								cell.Value = Currency.Round(Convert.ToDouble(valueToSet), PriceType.SaleTotal);
								break;
							case DataType.Quantity:
								cell.Value = Quantity.Round(Convert.ToDouble(valueToSet));
								break;
							case DataType.ExchangeRate:
							case DataType.BCExchangeRate:
								cell.Value = Convert.ToDouble(valueToSet);
								break;
							case DataType.FloatPercent:
								// The percentage is replaced by its edit-string text, so this cell
								// holds text rather than a number.
								cell.Value = Percent.ToEditString(Convert.ToDouble(valueToSet));
								break;
							case DataType.OperationType:
								string stringVal = valueToSet as string;
								if (stringVal != null)
								{
									cell.Value = stringVal;
								}
								else
								{
									// A numeric operation type is cast to OperationType and
									// replaced by its translated global name.
									cell.Value = Translator.GetOperationTypeGlobalName((OperationType)Convert.ToInt64(valueToSet));
								}
								break;
						}
					}

					rowNumber++;
				}

				// Column widths are fitted over rows 2 to 2+rowNumber, capped at row 100, with 40
				// passed as the minimum width.
				sheet.Cells[2, 2, Math.Min(100, 2 + rowNumber), columnsCount + 1].AutoFitColumns(40);

				p.Save();
			}

			// Runs after the using block has disposed the package, so the saved file is closed
			// when it is processed.
			ProcessExportedFiles(settings, new[] { settings.FileName });

			if (limitExceeded)
			{
				throw new LicenseLimitationException(String.Format(Translator.GetString("Because your {0} was not activated you can see first {1} records."), DataHelper.ProductName, ArticleBalanceReport.MaxOutputRecordsNr)
					+ LicenseHelper.GetLicenseLimitationWarningAddon());
			}
		}

		#endregion
	}
}
