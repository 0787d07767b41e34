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

		/// <summary>Local settings set or removed (null) since the last save, by key.</summary>
		private readonly Dictionary<string, string> pendingLocalSettings = new Dictionary<string, string> ();

		/// <summary>
		/// The settings this computer keeps in its settings file under keys of their own, beside the
		/// program's (the sync's replica ids, by the connection they belong to); a change is kept
		/// until SaveLocalSettings.
		/// </summary>
		public bool TryGetLocalSetting (string key, ref string value)
		{
			if (!pendingLocalSettings.TryGetValue (key, out string text) && !ReadFile ().TryGetValue (key, out text) || text == null)
				return false;
			value = text;
			return true;
		}

		public void SetLocalSetting (string key, string value) => pendingLocalSettings [key] = value;

		public void RemoveLocalSetting (string key) => pendingLocalSettings [key] = null;

		public IEnumerable<KeyValuePair<string, string>> GetAllLocalSettingsWithPrefix (string prefix)
		{
			var settings = ReadFile ();
			foreach (var pending in pendingLocalSettings)
				settings [pending.Key] = pending.Value;
			return settings.Where (setting => setting.Value != null && setting.Key.StartsWith (prefix, StringComparison.Ordinal)).ToList ();
		}

		public void SaveLocalSettings ()
		{
			foreach (var pending in pendingLocalSettings.Where (setting => setting.Value != null))
				SaveConfigSetting (pending.Key, pending.Value);
			if (pendingLocalSettings.ContainsValue (null) && File.Exists (ConfigFilePath)) {
				XDocument doc = XDocument.Load (ConfigFilePath);
				doc.Root.Element ("appSettings")?.Elements ("add").Where (add => pendingLocalSettings.TryGetValue ((string) add.Attribute ("key") ?? string.Empty, out string text) && text == null).Remove ();
				doc.Save (ConfigFilePath);
			}
			pendingLocalSettings.Clear ();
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
