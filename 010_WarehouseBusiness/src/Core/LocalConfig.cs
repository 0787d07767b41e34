using System.Globalization;
using System.Xml.Linq;
using Warehouse.Data;

namespace Warehouse.Business
{
	/// <summary>
	/// Values this computer keeps for itself, outside the database: a work in progress that a
	/// later start goes on with. They are kept in LocalConfig.xml in the user's data folder.
	/// </summary>
	public static class LocalConfig
	{
		private static readonly object fileLock = new object ();

		private static string FilePath => Path.Combine (StoragePaths.UserAppDataFolder, "LocalConfig.xml");

		private static Dictionary<string, string> Load ()
		{
			return File.Exists (FilePath) ?
				XElement.Load (FilePath).Elements ("value").ToDictionary (e => (string) e.Attribute ("key"), e => e.Value) :
				new Dictionary<string, string> ();
		}

		private static void Store (Dictionary<string, string> values)
		{
			Directory.CreateDirectory (Path.GetDirectoryName (FilePath));
			new XElement ("values", values.Select (v => new XElement ("value", new XAttribute ("key", v.Key), v.Value))).Save (FilePath);
		}

		public static string GetStringValue (string key, string defaultValue)
		{
			lock (fileLock)
				return Load ().TryGetValue (key, out string value) ? value : defaultValue;
		}

		public static bool GetBoolValue (string key, bool defaultValue)
		{
			return bool.TryParse (GetStringValue (key, null), out bool value) ? value : defaultValue;
		}

		public static long GetLongValue (string key, long defaultValue)
		{
			return long.TryParse (GetStringValue (key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : defaultValue;
		}

		public static double GetDoubleValue (string key, double defaultValue)
		{
			return double.TryParse (GetStringValue (key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : defaultValue;
		}

		public static void SaveValue (string key, object value)
		{
			lock (fileLock) {
				Dictionary<string, string> values = Load ();
				values [key] = Convert.ToString (value, CultureInfo.InvariantCulture);
				Store (values);
			}
		}

		public static void Delete (string key)
		{
			lock (fileLock) {
				Dictionary<string, string> values = Load ();
				if (values.Remove (key))
					Store (values);
			}
		}
	}
}
