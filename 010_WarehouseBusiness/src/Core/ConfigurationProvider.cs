using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Warehouse.Data;

namespace Warehouse.Business
{
	/// <summary>
	/// The settings of the running program, kept in the appSettings of the file named by
	/// StoragePaths.ConfigFile (in the user's data folder when the name has no folder).
	/// </summary>
	public class ConfigurationProvider : ConfigurationHolder
	{
		/// <summary>Held while the shared configuration of the database is changed as a whole (the sync's provisioning).</summary>
		public object SyncRoot { get; } = new object ();

		/// <summary>
		/// Defaults a program sets before the configuration loads, by setting name; they replace
		/// the defaults written on the settings.
		/// </summary>
		public static Dictionary<string, string> CustomDefaults { get; } = new Dictionary<string, string> ();

		public static string ConfigFilePath =>
			Path.IsPathRooted (StoragePaths.ConfigFile) ? StoragePaths.ConfigFile : Path.Combine (StoragePaths.UserAppDataFolder, StoragePaths.ConfigFile);

		protected override void LoadConfigSettings ()
		{
			var stored = ReadFile ();
			foreach (var member in Members) {
				if (CustomDefaults.TryGetValue (member.Key.Name, out string customDefault))
					SetText (member.Key, customDefault);
				if (member.Value.DbKey == null && stored.TryGetValue (member.Key.Name, out string text))
					SetText (member.Key, text);
			}
		}

		private static Dictionary<string, string> ReadFile ()
		{
			var values = new Dictionary<string, string> ();
			if (!File.Exists (ConfigFilePath))
				return values;

			foreach (XElement add in XDocument.Load (ConfigFilePath).Root?.Element ("appSettings")?.Elements ("add") ?? Enumerable.Empty<XElement> ()) {
				string key = (string) add.Attribute ("key");
				if (key != null)
					values [key] = (string) add.Attribute ("value");
			}
			return values;
		}

		protected internal override string ReadConfigSetting (string key)
		{
			return ReadFile ().TryGetValue (key, out string text) ? text : null;
		}

		protected internal override void SaveConfigSetting (string key, string text)
		{
			XDocument doc = File.Exists (ConfigFilePath) ? XDocument.Load (ConfigFilePath) : new XDocument (new XElement ("configuration"));
			XElement settings = doc.Root.Element ("appSettings");
			if (settings == null)
				doc.Root.Add (settings = new XElement ("appSettings"));

			XElement add = settings.Elements ("add").FirstOrDefault (e => (string) e.Attribute ("key") == key);
			if (add == null)
				settings.Add (add = new XElement ("add", new XAttribute ("key", key)));
			add.SetAttributeValue ("value", text);

			Directory.CreateDirectory (Path.GetDirectoryName (ConfigFilePath));
			doc.Save (ConfigFilePath);
		}
	}
}
