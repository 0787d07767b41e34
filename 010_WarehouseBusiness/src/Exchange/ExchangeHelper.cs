using System.Globalization;
using System.Reflection;
using Warehouse.Business.Licensing;

namespace Warehouse.Business.Exchange
{
	/// <summary>An object read from a row of an imported file.</summary>
	public class ImportEventArgs<T> : EventArgs
	{
		public T Entity { get; }

		public ImportEventArgs (T entity)
		{
			Entity = entity;
		}
	}

	/// <summary>
	/// Reads the rows of a file through an importer into objects, matching the file's column
	/// headers to the properties marked with [ExchangeProperty].
	/// </summary>
	public static class ExchangeHelper
	{
		/// <summary>Whether the exchanger is offered; one whose add-in fails to tell is logged and left out, as the host does with an add-in's failure.</summary>
		public static bool IsAvailable (IDataExchanger exchanger)
		{
			try {
				return exchanger.IsAvailable;
			} catch (Exception ex) {
				ex.LogException ();
				return false;
			}
		}

		/// <summary>
		/// Hands each row of the file as a new <typeparamref name="T"/> to <paramref name="imported"/>.
		/// A file without a column that an import needs is refused before any row is read; when the
		/// licence cuts the rows short, the rows read are handed on and the limitation is thrown then.
		/// </summary>
		public static void ImportObjects<T> (IDataImporter importer, ImportSettings settings, Action<T> imported) where T : new ()
		{
			string [] headers = importer.GetDataHeaders (settings) ?? new string [0];
			var columns = new List<KeyValuePair<PropertyInfo, int>> ();
			foreach (var property in ExchangePropertyAttribute.GetProperties (typeof (T))) {
				int index = Array.FindIndex (headers, h => string.Equals (h?.Trim (), property.Value.Name, StringComparison.OrdinalIgnoreCase) ||
					string.Equals (h?.Trim (), Translator.GetString (property.Value.Name), StringComparison.OrdinalIgnoreCase));
				if (index >= 0)
					columns.Add (new KeyValuePair<PropertyInfo, int> (property.Key, index));
				else if (property.Value.Required)
					throw new FormatException (string.Format (Translator.GetString ("The file has no column \"{0}\"."), Translator.GetString (property.Value.Name)));
			}

			string [] [] rows = null;
			LicenseLimitationException limitation = null;
			try {
				importer.ImportWithPropertyMap (settings, out rows);
			} catch (LicenseLimitationException ex) {
				limitation = ex;
			}

			foreach (string [] row in rows ?? new string [0] []) {
				var entity = new T ();
				foreach (var column in columns)
					if (column.Value < row.Length && !string.IsNullOrWhiteSpace (row [column.Value]))
						column.Key.SetValue (entity, Parse (row [column.Value].Trim (), column.Key.PropertyType));
				imported (entity);
			}

			if (limitation != null)
				throw limitation;
		}

		/// <summary>
		/// Hands each row of <paramref name="fileName"/> as a new <typeparamref name="T"/>, filled from
		/// the columns <paramref name="propertyMap"/> gives, to <paramref name="callback"/>, which may stop the import;
		/// when the licence cuts the rows short, the rows read are handed on and the limitation is thrown then.
		/// </summary>
		public static void ImportObjects<T> (IDataImporter importer, string fileName, PropertyMap propertyMap, ImportObjectCallback<T> callback) where T : new ()
		{
			string [] [] rows = null;
			LicenseLimitationException limitation = null;
			try {
				importer.ImportWithPropertyMap (new ImportSettings { FileName = fileName }, out rows);
			} catch (LicenseLimitationException ex) {
				limitation = ex;
			}
			rows = rows ?? new string [0] [];
			for (int i = 0; i < rows.Length; i++) {
				var entity = new T ();
				foreach (var column in propertyMap)
					if (column.Value < rows [i].Length && !string.IsNullOrWhiteSpace (rows [i] [column.Value]))
						column.Key.SetValue (entity, Parse (rows [i] [column.Value].Trim (), column.Key.PropertyType));
				callback (entity, i + 1, i, rows.Length, out bool cancel);
				if (cancel)
					return;
			}
			if (limitation != null)
				throw limitation;
		}

		/// <summary>The text as a value of the type: numbers and dates in the current culture, else the invariant one.</summary>
		static object Parse (string text, Type type)
		{
			type = Nullable.GetUnderlyingType (type) ?? type;
			if (type == typeof (string))
				return text;
			if (type == typeof (DateTime))
				return DateTime.TryParse (text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date) ? date :
					DateTime.Parse (text, CultureInfo.InvariantCulture);
			if (type.IsEnum)
				return Enum.Parse (type, text, true);
			if (type == typeof (bool))
				return bool.Parse (text);
			double number;
			if (!double.TryParse (text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
				number = double.Parse (text, NumberStyles.Float, CultureInfo.InvariantCulture);
			return Convert.ChangeType (number, type, CultureInfo.InvariantCulture);
		}
	}
}
