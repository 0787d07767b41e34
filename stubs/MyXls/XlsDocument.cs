// Stand-in for the org.in2bits.MyXls library (an Excel 97-2003 .xls writer), which no package
// registry serves. Only the members the XLS exporter calls are here; they hand the work on to
// NPOI's HSSF workbook, which writes the real .xls file. Rows and columns are counted from 1, as
// the exporter counts them.
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace org.in2bits.MyXls
{
	public enum FillPattern
	{
		None,
		Solid
	}

	public enum Colors
	{
		Default,
		Silver
	}

	public class Font
	{
		public bool Bold { get; set; }
		public bool Italic { get; set; }
		public string FontName { get; set; }
		/// <summary>The height in twentieths of a point.</summary>
		public ushort Height { get; set; }
	}

	public class Cell
	{
		internal readonly int Row, Column;

		internal Cell (int row, int column, object value)
		{
			Row = row;
			Column = column;
			Value = value;
		}

		public object Value { get; set; }
		public Font Font { get; } = new Font ();
		public FillPattern Pattern { get; set; }
		public Colors PatternColor { get; set; }
		/// <summary>The number format ("dd.MM.yyyy" ...), or null for the general one.</summary>
		public string Format { get; set; }
	}

	public class Cells
	{
		internal readonly List<Cell> Added = new List<Cell> ();
		internal readonly List<CellRangeAddress> Merged = new List<CellRangeAddress> ();

		public Cell Add (int row, int column, object value)
		{
			var cell = new Cell (row, column, value);
			Added.Add (cell);
			return cell;
		}

		public void Merge (int rowMin, int rowMax, int columnMin, int columnMax)
		{
			Merged.Add (new CellRangeAddress (rowMin - 1, rowMax - 1, columnMin - 1, columnMax - 1));
		}
	}

	public class Worksheet
	{
		public string Name { get; }
		public Cells Cells { get; } = new Cells ();

		internal Worksheet (string name)
		{
			Name = name;
		}
	}

	public class Worksheets : List<Worksheet>
	{
		public Worksheet Add (string name)
		{
			var sheet = new Worksheet (name);
			Add (sheet);
			return sheet;
		}
	}

	public class Workbook
	{
		public Worksheets Worksheets { get; } = new Worksheets ();
	}

	public class XlsDocument
	{
		public Workbook Workbook { get; } = new Workbook ();
		public string FileName { get; set; }

		/// <summary>Writes the workbook to FileName; an existing file is replaced only when <paramref name="overwrite"/>.</summary>
		public void Save (bool overwrite)
		{
			if (!overwrite && File.Exists (FileName))
				throw new IOException ("The file already exists: " + FileName);

			var book = new HSSFWorkbook ();
			var styles = new Dictionary<string, ICellStyle> ();
			foreach (Worksheet worksheet in Workbook.Worksheets) {
				ISheet sheet = book.CreateSheet (worksheet.Name);
				foreach (CellRangeAddress range in worksheet.Cells.Merged)
					sheet.AddMergedRegion (range);
				foreach (Cell cell in worksheet.Cells.Added) {
					IRow row = sheet.GetRow (cell.Row - 1) ?? sheet.CreateRow (cell.Row - 1);
					ICell target = row.CreateCell (cell.Column - 1);
					SetValue (target, cell.Value);
					target.CellStyle = GetStyle (book, styles, cell);
				}
			}

			using (var stream = new FileStream (FileName, FileMode.Create, FileAccess.Write))
				book.Write (stream);
		}

		static void SetValue (ICell target, object value)
		{
			switch (value) {
			case null:
				break;
			case DateTime date:
				target.SetCellValue (date);
				break;
			case bool flag:
				target.SetCellValue (flag);
				break;
			case string text:
				target.SetCellValue (text);
				break;
			default:
				if (value is IConvertible && double.TryParse (Convert.ToString (value, System.Globalization.CultureInfo.InvariantCulture),
					System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number))
					target.SetCellValue (number);
				else
					target.SetCellValue (value.ToString ());
				break;
			}
		}

		/// <summary>One style per distinct look, as an .xls file holds a limited number of them.</summary>
		static ICellStyle GetStyle (HSSFWorkbook book, Dictionary<string, ICellStyle> styles, Cell cell)
		{
			Font font = cell.Font;
			string key = string.Join ("|", font.Bold, font.Italic, font.FontName, font.Height, cell.Pattern, cell.PatternColor, cell.Format);
			if (styles.TryGetValue (key, out ICellStyle style))
				return style;

			style = book.CreateCellStyle ();
			IFont cellFont = book.CreateFont ();
			cellFont.IsBold = font.Bold;
			cellFont.IsItalic = font.Italic;
			if (!string.IsNullOrEmpty (font.FontName))
				cellFont.FontName = font.FontName;
			if (font.Height > 0)
				cellFont.FontHeight = font.Height;
			style.SetFont (cellFont);
			if (cell.Pattern == FillPattern.Solid) {
				style.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
				style.FillForegroundColor = cell.PatternColor == Colors.Silver ? HSSFColor.Grey25Percent.Index : HSSFColor.Automatic.Index;
			}
			if (!string.IsNullOrEmpty (cell.Format))
				style.DataFormat = book.CreateDataFormat ().GetFormat (cell.Format);
			styles.Add (key, style);
			return style;
		}
	}
}
