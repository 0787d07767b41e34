/*
 * Writes a DataExchangeSet as a DBF file: a 32-byte file header, one 32-byte descriptor per
 * column, a 0x0D terminator, then fixed-width records. Column types, widths and precisions are
 * chosen once and then decide how every cell is encoded. Header and record lengths start as zero
 * placeholders and are patched once all descriptors are known. Without a valid license only ten
 * rows are written; the file is still processed, and then an exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Licensing;

namespace Warehouse.Exchange.Exchangers
{
	[Mono.Addins.Extension("/Warehouse/Business/Exchange")]
	internal partial class DBFDataExporter : ExchangerBase, IDataExporter
	{
		public DBFDataExporter() { }

		#region Properties

		public override string ExchangeId
		{
			get { return "DBF"; }
		}

		public override string ExchangeType
		{
			get { return Translator.GetString("DBF"); }
		}

		public override string[] FileMasks
		{
			get { return new[] { "*.dbf" }; }
		}

		public override string DefaultFileExtension
		{
			get { return ".dbf"; }
		}

		#endregion

		#region IDataExporter Members

		public void Export(ExportSettings settings, DataExchangeSet exportData)
		{
			ExchangerBase.DisplayLicenseLimitationWarning();

			int columnCount = exportData.Contents.Columns.Count;

			List<byte> headerData = new List<byte>();

			// file version
			headerData.Add(0x03);
			// last update date
			DateTime date = DateTime.Now;
			// The year is stored as an offset from 1900 in one byte, as dBase keeps it, so 2024 becomes 124.
			headerData.Add((byte)(date.Year - 1900));
			headerData.Add((byte)date.Month);
			headerData.Add((byte)date.Day);

			// number of records
			headerData.AddRange(exportData.Contents.Rows.Count.ToLittleEndianByteArray());
			// header length
			headerData.Add(0x00);
			headerData.Add(0x00);
			// record length
			headerData.Add(0x00);
			headerData.Add(0x00);
			// reserved
			headerData.AddRange(Enumerable.Repeat((byte)0, 20));

			// Holds each column's type, width and decimal count; the descriptor loop fills them
			// and every record reuses them.
			CDataType[] columnTypes = new CDataType[columnCount];
			byte[] columnLength = new byte[columnCount];
			byte[] columnPresition = new byte[columnCount];
			// Code page 866 is single-byte, so each character takes exactly one byte and a field's
			// width in bytes equals its padded string length.
			Encoding encoding = Encoding.GetEncoding(866);

			for (int i = 0; i < columnCount; i++)
			{
				// The name is padded with NULs or cut to 11 characters to fill the 11-byte name
				// slot.
				headerData.AddRange(encoding.GetBytes(exportData.GetStringHeaderValues().ToArray()[i].PadOrTrimRight(11, '\0')));
				// When ColumnTypes is null, every column falls through to the default text case.
				switch ((DataType)(exportData.ColumnTypes?[i] ?? DataType.String))
				{
					case DataType.Boolean:
						// Boolean columns are written as logical fields, 1 byte wide.
						columnTypes[i] = CDataType.Logical;
						columnLength[i] = 1;
						columnPresition[i] = 0;
						break;
					case DataType.Date:
					case DataType.DateTime:
						columnTypes[i] = CDataType.Date;
						columnLength[i] = 8;
						columnPresition[i] = 0;
						break;
					case DataType.Quantity:
						columnTypes[i] = CDataType.Numeric;
						columnLength[i] = 18;
						// Math.Max keeps a negative configured precision from wrapping to a large
						// value in the byte cast.
						columnPresition[i] = (byte)Math.Max(0, BusinessDomain.AppConfiguration.QuantityPrecision);
						break;
					case DataType.Price:
					case DataType.Cost:
					case DataType.Total:
					case DataType.Currency:
						columnTypes[i] = CDataType.Numeric;
						columnLength[i] = 18;
						columnPresition[i] = (byte)Math.Max(0, BusinessDomain.AppConfiguration.CurrencyPrecision);
						break;
					case DataType.InternalId:
						columnTypes[i] = CDataType.Numeric;
						columnLength[i] = (byte)BusinessDomain.AppConfiguration.DocumentNumberLength;
						columnPresition[i] = 0;
						break;
					case DataType.Percent:
						columnTypes[i] = CDataType.Numeric;
						columnLength[i] = 18;
						columnPresition[i] = (byte)Math.Max(0, BusinessDomain.AppConfiguration.PercentPrecision);
						break;
					case DataType.CurrencyRate:
					case DataType.DecimalNumber:
					case DataType.IntegerNumber:
					case DataType.PaymentDayCount:
					case DataType.ZipCode:
					case DataType.MeasurementUnit:
					case DataType.DiscountRate:
					case DataType.Weight:
					case DataType.Volume:
					case DataType.Count:
					case DataType.Amount:
					case DataType.Points:
					case DataType.Level:
						columnTypes[i] = CDataType.Numeric;
						columnLength[i] = 15;
						columnPresition[i] = 0;
						break;
					default:
						// The text width is the longest value in the column, clamped to 1..255.
						// With no rows, DefaultIfEmpty yields a null row, which gives length 0 and
						// width 1; the values ab and abcde give width 5.
						var length = exportData.Contents.Rows.Cast<DataRow>().DefaultIfEmpty().Max(dr => (dr?[i]?.ToString() ?? String.Empty).Length);
						columnTypes[i] = CDataType.Character;
						columnLength[i] = (byte)Math.Min(Math.Max(1, length), 255);
						columnPresition[i] = 0;
						break;
				}
				// Writes the one-byte type code that follows the name; any type not listed here
				// throws.
				switch (columnTypes[i])
				{
					case CDataType.Character:
						headerData.Add(0x43);
						break;
					case CDataType.Date:
						headerData.Add(0x44);
						break;
					case CDataType.Float:
						headerData.Add(0x46);
						break;
					case CDataType.Logical:
						headerData.Add(0x4c);
						break;
					case CDataType.Numeric:
						headerData.Add(0x4e);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

				headerData.AddRange(Enumerable.Repeat((byte)0, 4));
				headerData.Add(columnLength[i]);
				headerData.Add(columnPresition[i]);
				headerData.AddRange(Enumerable.Repeat((byte)0, 14));
			}
			headerData.Add(0x0d);

			// Header length is 32 + 32 per column + 1, so three columns give 129; it is stored low
			// byte first at offsets 8 and 9, which requires the record count above to take exactly
			// four bytes.
			headerData[8] = (byte)headerData.Count;
			headerData[9] = (byte)(headerData.Count >> 8);
			// The extra byte is the flag at the start of each record, so widths 1, 8 and 18 give
			// 28.
			int recordLength = columnLength.Sum(c => c) + 1;
			headerData[10] = (byte)recordLength;
			headerData[11] = (byte)(recordLength >> 8);

			FileInfo file = new FileInfo(settings.FileName);
			// OpenWrite does not truncate, so an existing longer file is deleted first; otherwise
			// its old trailing bytes would remain.
			if (file.Exists)
			{
				file.Delete();
				file = new FileInfo(settings.FileName);
			}

			bool restricted = false;
			using (var rf = file.OpenWrite())
			{
				rf.Write(headerData.ToArray(), 0, headerData.Count);
				int rows = 0;
				foreach (DataRow line in exportData.Contents.Rows)
				{
					// A null consumer counts as unlicensed, and the check runs before each write,
					// so at most ten rows reach the file.
					if (LicenseConsumer.Current?.Status != LicenseConsumerStatus.Valid && rows >= 10)
					{
						restricted = true;
						break;
					}
					// The header list is reused as the record buffer, and each record starts with
					// a space byte.
					headerData.Clear();
					headerData.Add(0x20);
					for (int i = 0; i < columnCount; i++)
					{
						object value = line[i];
						if (value == DBNull.Value) value = null;
						// Unsigned 64-bit values are converted to long first; a value above
						// long.MaxValue makes Convert throw an OverflowException.
						if (value is ulong @ulong) value = Convert.ToInt64(@ulong);
						switch (columnTypes[i])
						{
							case CDataType.Character:
								headerData.AddRange(encoding.GetBytes(((value ?? String.Empty).ToString()).PadOrTrimRight(columnLength[i], ' ')));
								break;
							case CDataType.Date:
								// A null date is written as DateTime.MinValue, which gives
								// 00010101.
								var dateValue = Convert.ToDateTime(value ?? DateTime.MinValue);
								headerData.AddRange(encoding.GetBytes(dateValue.ToString("yyyyMMdd")));
								break;
							case CDataType.Logical:
								headerData.Add(value == null ? (byte)'?' : Convert.ToBoolean(value) ? (byte)'T' : (byte)'F');
								break;
							case CDataType.Float:
							case CDataType.Numeric:
								// The value goes through Number.Round with the column precision
								// and is then left-padded to the field width, so 3.14159 at
								// precision 2 in an 18-wide column becomes 14 spaces followed by
								// 3.14.
								double number = Number.Round(Convert.ToDouble(value ?? 0d), columnPresition[i]);
								headerData.AddRange(encoding.GetBytes(number.ToString(CultureInfo.InvariantCulture).PadOrTrimLeft(columnLength[i], ' ')));
								break;
						}
					}
					rf.Write(headerData.ToArray(), 0, headerData.Count);
					rows++;
				}
			}

			// This runs even when rows were cut off, so the shortened file is processed before the
			// exception below is thrown.
			ExchangerBase.ProcessExportedFiles(settings, new[] { settings.FileName });

			if (restricted)
				throw new LicenseLimitationException(String.Format(Translator.GetString("Для генерации больше десяти записей необходимо активировать {0}"), DataHelper.ProductName) +
													Licensing.LicenseHelper.GetLicenseLimitationWarningAddon());
		}

		#endregion
	}
}
