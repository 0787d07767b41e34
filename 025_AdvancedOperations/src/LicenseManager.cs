/*
 * Loads signed license blobs, checks them, and decides which of them the program can use.
 * Deserialize reads the key index in the first byte and verifies an RSA/SHA1 signature over a gzip
 * payload. That payload is XML for version 1 keys and JSON for version 2. PruneLicenses deletes
 * duplicate and expired licenses together with their files. Hardware ids hash machine fingerprint
 * strings with MD5 and XOR them with a base-36 variant, which comes either from the id itself or
 * from the first network interface's MAC. The fingerprint and the current id are cached in static
 * fields on first use. The Find methods return the first license in load order whose type and
 * status pass and whose lock can be acquired.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Linq;

using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

using Warehouse.Business.Licensing;

/// <summary>
/// Gestisce le licenze
/// </summary>
internal sealed partial class LicenseManager
{
	/// <summary>
	/// Holds the licenses whose signature verified, in load order. The Find methods return the
	/// first match, so this order decides which license wins.
	/// </summary>
	private readonly List<License> _licenses = new List<License>();
	/// <summary>
	/// Only the byte-array constructor fills this list. The default constructor logs errors without
	/// keeping them.
	/// </summary>
	private readonly List<Exception> _exceptions = new List<Exception>();
	
	/// <summary>
	/// Keyed by the first byte of a license blob. Deserialize reads each entry's Version,
	/// SignLength, KeySize, XmlKey and ExpirationDate. A license issued after ExpirationDate is
	/// rejected, and a missing ExpirationDate sets no cutoff.
	/// </summary>
	private static readonly Dictionary<int, RSAKeyInfo> _keyInfos = new Dictionary<int, RSAKeyInfo>
	{
		{1, new RSAKeyInfo(1, 128, 1024, "RSA_KEY_1_XML_PLACEHOLDER", new DateTime(2010, 7, 1))},
		{2, new RSAKeyInfo(1, 128, 1024, "RSA_KEY_2_XML_PLACEHOLDER", new DateTime(2011, 7, 1))},
		{3, new RSAKeyInfo(1, 128, 1024, "RSA_KEY_3_XML_PLACEHOLDER", new DateTime(2012, 7, 1))},
		{4, new RSAKeyInfo(1, 128, 1024, "RSA_KEY_4_XML_PLACEHOLDER", new DateTime(2013, 7, 1))},
		{5, new RSAKeyInfo(1, 128, 1024, "RSA_KEY_5_XML_PLACEHOLDER", null)},
		{6, new RSAKeyInfo(2, 256, 2048, "RSA_KEY_6_XML_PLACEHOLDER", new DateTime(2018, 12, 31))},
		{7, new RSAKeyInfo(2, 256, 2048, "RSA_KEY_7_XML_PLACEHOLDER", new DateTime(2020, 12, 31))},
		{8, new RSAKeyInfo(2, 256, 2048, "RSA_KEY_8_XML_PLACEHOLDER", new DateTime(2022, 12, 31))},
		{9, new RSAKeyInfo(2, 256, 2048, "RSA_KEY_9_XML_PLACEHOLDER", null)}
	};
	/// <summary>
	/// Filled lazily by GetHardwareData. An empty array counts as not built and is rebuilt on the
	/// next call.
	/// </summary>
	static private string[] _hardwareData;
	static private string _currentHardwareId;

	#region Constructors
	/// <summary>
	/// Each pair is a file path and its bytes. A signature or format failure deletes the file. Any
	/// other exception is only tracked, and the file stays on disk.
	/// </summary>
	internal LicenseManager()
	{
		foreach (KeyValuePair<string, byte[]> kvp in BusinessDomain.GetLicenseData())
		{
			try
			{
				License l = Deserialize(kvp.Value);
				l.FileName = kvp.Key;
				l.Serialized = kvp.Value;
				this._licenses.Add(l);
			}
			catch (InvalidLicenseException err)
			{
				// se invalido, rimuovo il file
				BusinessDomain.FeedbackProvider.TrackEvent("Licensing", String.Format("Deleted invalid license: {0}", err), null);
				try
				{
					// File.Delete refuses read-only files, so the flag is cleared first.
					FileAttributes attributes = File.GetAttributes(kvp.Key);
					if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						// toglie l'attributo di sola lettura
						File.SetAttributes(kvp.Key, attributes ^ FileAttributes.ReadOnly);
					}
					
					// Delete failures are swallowed so one bad file cannot stop the rest from
					// loading.
					File.Delete(kvp.Key);
				}
				catch (Exception)
				{}
			}
			catch (Exception err)
			{
				BusinessDomain.FeedbackProvider.TrackEvent("Licensing", String.Format("Error loading license: {0}", err), null);
			}
		}
	}

	/// <summary>
	/// Works on raw blobs with no file behind them. FileName and Serialized stay unset, nothing is
	/// deleted, and every failure is kept for GetErrors.
	/// </summary>
	internal LicenseManager(IEnumerable<byte[]> licenses)
	{
		foreach (byte[] bytes in licenses)
		{
			try
			{
				this._licenses.Add(Deserialize(bytes));
			}
			catch (InvalidLicenseException err)
			{
				this._exceptions.Add(err);
				BusinessDomain.FeedbackProvider.TrackEvent("Licensing", String.Format("Error loading license: {0}", err), null);
			}
			catch (Exception err)
			{
				this._exceptions.Add(err);
				BusinessDomain.FeedbackProvider.TrackEvent("Licensing", String.Format("Error loading license: {0}", err), null);
			}
		}
	}
	#endregion
	
	#region Metodi
	/// <summary>
	/// Returns the live list rather than a copy. Its entries passed signature checks only, and
	/// their status is not checked here.
	/// </summary>
	internal IList<License> GetValidateLicenses()
	{
		return this._licenses;
	}
	
	internal IList<Exception> GetErrors()
	{
		return this._exceptions;
	}
	
	/// <summary>
	/// When the platform probe returns nothing, the probe runs again on every call.
	/// </summary>
	private static string[] GetHardwareData()
	{
		if (_hardwareData == null || _hardwareData.Length == 0)
			_hardwareData = BuildHardwareData();
		return _hardwareData;
	}
	
	/// <summary>
	/// Passing -1 makes BuildHardwareId take the variant from the first network interface.
	/// </summary>
	private static string GetCurrentHardwareId()
	{
		if (String.IsNullOrEmpty(_currentHardwareId))
			_currentHardwareId = BuildHardwareId(-1, null);
		return _currentHardwareId;
	}
	
	/// <summary>
	/// Runs two passes. The first keeps one license per Code: the Valid one with the latest
	/// UpdatesUntil. If no duplicate is Valid, all copies stay. The second pass deletes licenses
	/// past their ValidUntil or UpdatesUntil grace periods.
	/// </summary>
	internal void PruneLicenses()
	{
		for (int i = this._licenses.Count - 1; i >= 0; i--)
		{
			// toglie le licenze duplicate
			string code = this._licenses[i].Code;
			// The result includes the current license, so a count of 1 means the Code is unique.
			List<License> duplicates = this._licenses.FindAll(delegate (License l) { return l.Code == code; });
			if (duplicates.Count != 1)
			{
				// ce n'è più di una, verifica anche che sia abilitata
				List<License> enabled = duplicates.FindAll(delegate (License l) { return LicenseExtensions.GetLicenseStatus(l) == LicenseCheckResult.Valid; });
				if (enabled.Count == 0)
					continue;
					
				// fra quelle abilitate, prende quella con il valore updatesUntil superiore
				License valid = null;
				// Comparing nullable dates with < yields false when either side is null. If the
				// first enabled license has a null UpdatesUntil, it is kept against every later
				// one.
				foreach (License l in enabled)
					if (valid == null || valid.UpdatesUntil < l.UpdatesUntil)
						valid = l;
					
				// rimuove le altre
				foreach (License l in duplicates)
				{
					if (l == valid)
						continue;

					BusinessDomain.FeedbackProvider.TrackEvent("Licensing", String.Format("Deleted duplicated license: {0}, replaced by: {1}.", l.Code, valid.Code), null);
					try
					{
						File.Delete(l.FileName);
					}
					catch (Exception)
					{}
					this._licenses.Remove(l);
				}
				// Removed duplicates may sit before or after i. Clamping keeps the index in range,
				// and any revisited entry is now unique and gets skipped.
				i = Math.Min(i, this._licenses.Count - 1);
			}
		}
			
		// Walks backwards so RemoveAt does not shift entries that are still unvisited.
		for (int i = this._licenses.Count - 1; i >= 0; i--)
		{
			// togli le licenze scadute e che non danno l'aggiornamento
			License lic = this._licenses[i];
			DateTime? validUntil = lic.ValidUntil;
			bool needDelete = false;
			
			// Allows a 7-day grace after ValidUntil, measured against both the current UTC time
			// and the application's version date. For a license valid until day D, it is deleted
			// once either date passes D plus 7 days.
			if (validUntil != null && (validUntil.Value.AddDays(7) < DateTime.UtcNow || validUntil.Value.AddDays(7) < BusinessDomain.ApplicationVersionDate))
			{
				BusinessDomain.FeedbackProvider.TrackEvent("Licensing", String.Format("Deleted expired license: {0}, valid until: {1}, product date: {2}.", lic.Code, validUntil.Value.ToShortDateString(), DateTime.UtcNow, BusinessDomain.ApplicationVersionDate), null);
				needDelete = true;
			}
			else
			{
				// Only reached when ValidUntil did not trigger. A license with a null UpdatesUntil
				// is never deleted by this branch.
				DateTime? updatesUntil = lic.UpdatesUntil;
				if (updatesUntil != null)
				{
					// Allows 18 months of grace after UpdatesUntil, with the same two reference
					// dates as above.
					if (updatesUntil.Value.AddMonths(18) < DateTime.UtcNow || updatesUntil.Value.AddMonths(18) < BusinessDomain.ApplicationVersionDate)
					{
						BusinessDomain.FeedbackProvider.TrackEvent("Licensing", String.Format("Deleted license without updates: {0}, with updates until: {1}, product date: {2}.", lic.Code, updatesUntil.Value.ToShortDateString(), DateTime.UtcNow, BusinessDomain.ApplicationVersionDate), null);
						needDelete = true;
					}
				}
			}
			
			if (needDelete)
			{
				try
				{
					// Blob-built licenses have no FileName. The exception that File.Delete throws
					// then is swallowed, and the entry is still removed from the list.
					File.Delete(lic.FileName);
				}
				catch (Exception)
				{}
				this._licenses.RemoveAt(i);
			}
		}
	}

	#region Inizializzazioni e chiamate gestite da altre classi
	/// <summary>
	/// The blob layout is [key index byte][SignLength signature bytes][gzip payload]. For example,
	/// with SignLength 128 and a 500-byte blob, the signature is bytes 1 to 128 and the payload is
	/// the remaining 371 bytes.
	/// </summary>
	private static License Deserialize(byte[] bytes)
	{
		if (bytes == null)
			throw new ArgumentNullException("bytes");
			
		if (bytes.Length < 1)
			throw new InvalidLicenseException();

		// One byte, so the index is 0–255. Indices missing from _keyInfos are rejected.
		int kvIndex = bytes[0];
		if (!_keyInfos.ContainsKey(kvIndex))
			throw new InvalidLicenseException();
		RSAKeyInfo keyInfo = _keyInfos[kvIndex];

		// The blob must hold at least the index and the full signature. The payload may be empty
		// and is then left to verification.
		if (bytes.Length < keyInfo.SignLength + 1)
			throw new InvalidLicenseException();

		byte[] sign = new byte[keyInfo.SignLength];
		byte[] data = new byte[bytes.Length - keyInfo.SignLength - 1];

		for (int i = 1; i < keyInfo.SignLength + 1; i++)
			sign[i - 1] = bytes[i];
		for (int i = keyInfo.SignLength + 1; i < bytes.Length; i++)
			data[i - keyInfo.SignLength - 1] = bytes[i];

		using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(keyInfo.KeySize))
		{
			rsa.FromXmlString(keyInfo.XmlKey);
			// The signature covers the compressed payload exactly as stored, before GUnZip runs.
			if (!rsa.VerifyData(data, "SHA1", sign))
				throw new InvalidLicenseException();
		}
		
		License license = null;

		// Version 1 payloads decompress to UTF-16 XML and version 2 payloads to UTF-8 JSON. Any
		// other version leaves license null, and the check below rejects it.
		if (keyInfo.Version == 1)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(License));
			using (StringReader sr = new StringReader(new UnicodeEncoding().GetString(DataHelper.GUnZip(data))))
				license = (License)serializer.Deserialize(sr);
		}
		else if (keyInfo.Version == 2)
		{
			license = JsonConvert.DeserializeObject<License>(System.Text.Encoding.UTF8.GetString(DataHelper.GUnZip(data)));
		}
		
		// An IssuedDate is mandatory. It also must not be later than the signing key's cutoff.
		if (license == null || license.IssuedDate == null || (keyInfo.ExpirationDate.HasValue && license.IssuedDate.Value > keyInfo.ExpirationDate.Value))
			throw new InvalidLicenseException();
		
		return license;
	}

	/// <summary>
	/// Only version 1 has a machine key. Every other version gets an empty string.
	/// </summary>
	internal static string GetMachineKeyOrEmpty(int version)
	{
		if (version == 1)
			return GetCurrentHardwareId();
		return String.Empty;
	}

	/// <summary>
	/// Uses the same " - " separator that BuildHardwareId hashes.
	/// </summary>
	internal static string GetFingerprintText(int version)
	{
		if (version == 1)
			return string.Join(" - ", GetHardwareData());
		return String.Empty;
	}

	/// <summary>
	/// Ritorna il primo percorso libero per un nuovo file di licenza
	/// </summary>
	internal static string GetNextLicenseFilePath()
	{
		// cerca il primo nome di file non ancora usato
		string serialized, path;
		// Tries license.pwl, then license_1.pwl, license_2.pwl and so on, stopping at the first
		// free name. Once i reaches 99 it returns license_99.pwl whether or not that file exists.
		for (int i = 0; ; i++)
		{
			serialized = string.Format(@"license{0}.pwl", i == 0 ? string.Empty : "_" + i.ToString());
			path = Path.Combine(StoragePaths.CommonAppDataFolder, serialized);
			if (!File.Exists(path) || i >= 99)
				break;
		}
		return path;
	}
	
	internal static void ShowErrorDialog(string messageIntro)
	{
		// se l'utente annulla, non fare nulla
		MessageError message = new MessageError(messageIntro + GetEditionNotice(), Warehouse.Data.ErrorSeverity.Critical);
		try
		{
			// When the product name matches the resolved name, an extra Yes button labelled
			// Activate is shown.
			if (DataHelper.ProductName == StringResolver.ResolveString(-1290981532))
			{
				message.Buttons = MessageButtons.Yes | MessageButtons.Ok;
				message.SetButtonText(MessageButtons.Yes, Translator.GetString("Activate"));
			}
			else
				message.Buttons = MessageButtons.Ok;
			// The Ok button is relabelled Buy. Only that response opens the purchase page, so
			// Activate and closing the dialog both just return here.
			message.SetButtonText(MessageButtons.Ok, Translator.GetString("Buy"));
			if (message.Run() != Gtk.ResponseType.Ok)
				return;

			BusinessDomain.FeedbackProvider.TrackEvent("UI.Licensing", "Buy Software", null);
			string url = "http://www.vendor.example/{0}/buy.aspx";
			// A German UI culture inserts a locale segment into the URL path.
			if (System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower() == "de")
				url = url.Replace("vendor.example/", "vendor.example/de-DE/");
			ComponentHelper.OpenUrlInBrowser(url);
		}
		finally
		{
			// Runs on every path, including the early return.
			message.Dispose();
		}
	}
	#endregion
	
	#region Helpers
	/// <summary>
	/// Returns an empty string unless the product name matches the resolved name. Otherwise it
	/// returns two line breaks followed by the translated privacy notice.
	/// </summary>
	internal static string GetEditionNotice()
	{
		if (DataHelper.ProductName != StringResolver.ResolveString(-1290981532))
			return string.Empty;
			
		return Environment.NewLine + Environment.NewLine + String.Format(Translator.GetString("If you have concerns about our privacy policies you can get a fully functional version that guarantees you absolute control of your data. Visit our web site at {0} or get in touch with us at {1}."), "http://www.vendor.example/" + Translator.GetString("legal-direct.aspx"), Translator.GetString("feedback@vendor.example"), StringResolver.ResolveString(-1291053419), Translator.GetString(StringResolver.ResolveString(-1291053344)));
	}

	internal static string GetExpiryNotice(DateTime licenseExpirationDate)
	{
		// Returns an empty string for other products, or once BusinessDomain.Now is past the
		// expiry date.
		if (DataHelper.ProductName != StringResolver.ResolveString(-1290981532) || BusinessDomain.Now > licenseExpirationDate)
			return string.Empty;

		return Environment.NewLine + Environment.NewLine + String.Format(Translator.GetString("Your direct support licenses expired on {0}, but you can continue using Magazzino until that date."), BusinessDomain.GetFormattedDate(licenseExpirationDate));
	}

	/// <summary>
	/// The leading '3' selects the only supported id scheme. An id with any other first character
	/// is Invalid.
	/// </summary>
	internal static LicenseCheckResult ValidateCode(string hardwareId, string[] key)
	{
		if (String.IsNullOrEmpty(hardwareId))
			return LicenseCheckResult.Invalid;

		if (hardwareId[0] == '3')
			return ValidateHardwareId3(hardwareId, key);
		return LicenseCheckResult.Invalid;
	}

	private static LicenseCheckResult ValidateHardwareId3(string hardwareId, string[] key)
	{
		// The second character is read back as a base-36 variant. An unknown character gives -1,
		// and BuildHardwareId then recomputes the variant from the network interface.
		int b = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".IndexOf(hardwareId.Substring(1, 1), StringComparison.Ordinal);
		try
		{
			// A null key means the cached fingerprint of this machine is used.
			if (hardwareId == BuildHardwareId(b, key))
				return LicenseCheckResult.Valid;
			// Alternates are tried only when the caller gave no key. On Windows there is one
			// candidate per disk, so an id built from any single disk's size still matches.
			if (key == null)
			{
				foreach (string[] withoutNetworkCard in GetAlternateHardwareData())
				{
					if (hardwareId == BuildHardwareId(b, withoutNetworkCard))
						return LicenseCheckResult.Valid;
				}
			}
			return LicenseCheckResult.HardwareMismatch;
		}
		catch (Exception err)
		{
			ErrorHandling.LogException(err, null, Warehouse.Data.ErrorSeverity.Error);
			// Probe failures such as WMI or process errors give Unknown rather than
			// HardwareMismatch.
			return LicenseCheckResult.Unknown;
		}
	}

	/// <summary>
	/// Hashes the " - "-joined data with MD5, XORs every byte with vN and formats the result in
	/// base 36. The id is then "3", the variant character, and the formatted text without its first
	/// two characters. For example, vN 10 gives 'A' and XORs each byte with 0x0A.
	/// </summary>
	private static string BuildHardwareId(int vN, string[] key)
	{
		string data = string.Join(" - ", key ?? GetHardwareData());
		byte[] hash;
		using (MD5 md5 = MD5.Create())
			hash = md5.ComputeHash(Encoding.UTF8.GetBytes(data));

		if (vN < 0)
		{
			// Ricerca il primo indirizzo fisico disponibile della rete
			NetworkInterface[] interfaces;
			try
			{
				interfaces = NetworkInterface.GetAllNetworkInterfaces();
			}
			catch (Exception)
			{
				// con Mono può generante un'eccezione
				interfaces = new NetworkInterface[0];
			}
			// With no interfaces the variant is the index of "Z", which is 35.
			if (interfaces.Length == 0)
				vN = (byte) "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".IndexOf("Z", StringComparison.Ordinal);
			else
			{
				// base su quello, il risultato è la versione algoritmo di generazione del codice da usare
				byte[] addr = interfaces[0].GetPhysicalAddress().GetAddressBytes();
				byte xored = 0;
				foreach (byte b in addr)
					xored ^= b;
				vN = (byte) (xored % 36);
			}
		}
		
		for (int i = 0; i < hash.Length; i++)
			hash[i] ^= (byte) vN;
		
		string withoutPrefix = Str.ToFormattedStringOld(hash, "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ");
		// vN indexes the alphabet directly, so it must be in 0–35. A value decoded from an id, or
		// one computed above, stays in that range.
		return String.Format("{0}{1}{2}", "3", "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ"[vN], withoutPrefix.Substring(2));
	}

	private static string[] BuildHardwareData()
	{
		switch (PlatformHelper.Platform)
		{
			case PlatformTypes.Windows:
				return GetWindowsHardwareData();
			case PlatformTypes.Linux:
				return GetLinuxHardwareData();
			default:
				return GetDefaultHardwareData();
		}
	}
	
	/// <summary>
	/// Uses WMI to collect the distinct system UUIDs, plus a (size in bytes, IDE flag, interface
	/// type) tuple for each non-removable drive that reports a Size.
	/// </summary>
	private static void GetWindowsSystemData(out List<string> productData, out List<Tuple<ulong, bool, string>> diskData)
	{
		productData = new List<string>();
		diskData = new List<Tuple<ulong, bool, string>>();

		// Used only as a set, so a UUID repeated across results is added once.
		Dictionary<string, string> addedGuids = new Dictionary<string, string>();

		ManagementObjectSearcher moSearcher = new ManagementObjectSearcher();
		moSearcher.Query = new ObjectQuery("SELECT UUID FROM Win32_ComputerSystemProduct");
		foreach(ManagementObject mo in moSearcher.Get())
		{
			// ricerca il BIOS GUID
			PropertyData prop = mo.Properties["UUID"];
			if (prop.Value != null)
			{
				string guid = prop.Value.ToString().Trim();
				if (!addedGuids.ContainsKey(guid))
					addedGuids.Add(guid, guid);
			}
		}
		productData.AddRange(addedGuids.Keys);

		moSearcher.Query = new ObjectQuery("SELECT * FROM Win32_DiskDrive");
		foreach(ManagementObject mo in moSearcher.Get())
		{
			// non considera i dischi rimovibili
			PropertyData propC = mo.Properties["Capabilities"];
			if (propC.Value != null)
			{
				bool found = false;
				foreach (ushort capability in (ushort[]) propC.Value)
				{
					// removable
					if (capability == 7)
					{
						found = true;
						break;
					}
				}
				if (found)
					continue;
			}
			
			// aggiunge i dischi interni allo array
			bool isPhysical = false;
			string interfaceType = null;
			propC = mo.Properties["InterfaceType"];
			if (propC.Value != null)
			{
				interfaceType = (string) propC.Value;
				// The drive is flagged physical when its interface type or, failing that, its
				// model contains "IDE".
				if (interfaceType == null || interfaceType.Contains("IDE"))
					isPhysical = true;
			}
			if (!isPhysical)
			{
				propC = mo.Properties["Model"];
				if (propC.Value != null && ((string) propC.Value).Contains("IDE"))
					isPhysical = true;
			}
				
			propC = mo.Properties["Size"];
			if (propC.Value != null)
				diskData.Add(new Tuple<ulong, bool, string>((ulong) propC.Value, isPhysical, interfaceType ?? String.Empty));
		}
	}

	private static string FromBytesToGB(ulong size)
	{
		// Converts bytes to GiB, rounded half away from zero to two decimals in invariant format.
		// For example, 500107862016 bytes gives "465.76".
		return Math.Round(size/ Math.Pow(1024, 3), 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Windows gets one candidate per disk. Other platforms get a single freshly rebuilt
	/// fingerprint.
	/// </summary>
	private static List<string[]> GetAlternateHardwareData()
	{
		if (PlatformHelper.Platform == PlatformTypes.Windows)
			return GetWindowsAlternateHardwareData();

		return new List<string[]> { BuildHardwareData() };
	}
	
	/// <summary>
	/// Each candidate is every system UUID plus one disk's size. With no qualifying disks it falls
	/// back to the full fingerprint.
	/// </summary>
	private static List<string[]> GetWindowsAlternateHardwareData()
	{
		List<string[]> list = new List<string[]>();

		List<string> productData;
		List<Tuple<ulong, bool, string>> diskData;
		GetWindowsSystemData(out productData, out diskData);

		foreach (Tuple<ulong, bool, string> t in diskData)
		{
			List<string> key = new List<string>(productData);
			key.Add(FromBytesToGB(t.Item1));
			list.Add(key.ToArray());
		}

		if (list.Count == 0)
			list.Add(BuildHardwareData());

		return list;
	}

	/// <summary>
	/// Combines the dmidecode system section with the root disk size in GiB. Any failure logs a
	/// warning and returns what was collected so far, possibly nothing.
	/// </summary>
	private static string[] GetLinuxHardwareData()
	{
		Match match;

		List<string> specsList = new List<string>();

		try
		{
			// Ottengo Product UUID e Serial BIOS e li inserisco nello specsArray
			string test;
			using (Process p = new Process())
			{
				// This relative path is resolved against the process working directory.
				p.StartInfo.FileName = "../bin/dmidecode";
				p.StartInfo.Arguments = "-t1 -ss";
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.RedirectStandardOutput = true;
				p.Start();
				test = p.StandardOutput.ReadToEnd();
				// NUL characters are stripped so the text hashes the same each time it is read.
				test = test.Replace("\0", string.Empty);
				// Output is read before waiting, so a full pipe buffer cannot block the child
				// while this process waits on it.
				p.WaitForExit(1000);
			}
			specsList.Add(test);

			// Ottengo gli identificativi dei dischi interni in uso

			// 1: ricerco il mount point della root
			string mounted;
			using (Process p0 = new Process())
			{
				p0.StartInfo.FileName = "mount";
				p0.StartInfo.Arguments = "-t ext2,ext3,ext4,ext4dev,xfs,iso9660 -l";
				p0.StartInfo.UseShellExecute = false;
				p0.StartInfo.RedirectStandardOutput = true;
				p0.Start();
				mounted = p0.StandardOutput.ReadToEnd();
				p0.WaitForExit(1000);
			}

			// 2: recupero le informazioni del device montato
			string fdiskOutput;
			using (Process p1 = new Process())
			{
				p1.StartInfo.FileName = "mount";
				// Takes the characters after /dev/ up to the first digit, so "/dev/sda1" becomes
				// "sda".
				p1.StartInfo.Arguments = "-l " + Regex.Match(mounted, @"/dev/([^\d]*)", RegexOptions.IgnoreCase).Groups[1].Value;
				p1.StartInfo.UseShellExecute = false;
				p1.StartInfo.RedirectStandardOutput = true;
				p1.Start();
				fdiskOutput = p1.StandardOutput.ReadToEnd();
				p1.WaitForExit(1000);
			}

			string rootDiskSize = null;
			match = Regex.Match(fdiskOutput, @"Disk.*\d+ bytes");
			if (match.Success)
				rootDiskSize = match.Groups[1].Value;
			else
			{
				match = Regex.Match(fdiskOutput, @"(\d+) bytes");
				if (match.Success)
					rootDiskSize = match.Groups[1].Value;
			}
			
			if (rootDiskSize != null)
			{
				double size = Double.Parse(rootDiskSize, CultureInfo.InvariantCulture);
				// Converts bytes to GiB with two decimals, like FromBytesToGB. For example,
				// 256060514304 gives 238.47.
				size = Math.Round(size / Math.Pow(2, 30), 2, MidpointRounding.AwayFromZero);
				specsList.Add(size.ToString(CultureInfo.InvariantCulture)); // dimensione
			}
		}
		catch (Exception err)
		{
			ErrorHandling.LogException(err, null, Warehouse.Data.ErrorSeverity.Warning);
		}
		
		return specsList.ToArray();
	}

	/// <summary>
	/// Builds the fingerprint from ids in the machine-id file, or a processor/system serial pair,
	/// followed by one disk size taken from /proc/partitions.
	/// </summary>
	private static string[] GetDefaultHardwareData()
	{
		Match match;
		int pos;

		List<string> specsList = new List<string>();

		if (File.Exists("/var/lib/dbus/machine-id"))
		{
			string[] lines = File.ReadAllLines("/var/lib/dbus/machine-id");
			Dictionary<string, string> addedMachineIds = new Dictionary<string, string>();
			string processorSerial = null;
			string systemSerial = null;
			foreach (string s in lines)
			{
				pos = s.IndexOf("machine-id", StringComparison.Ordinal);
				if (pos >= 0)
				{
					// Skips the 10 characters of "machine-id" and any following spaces or colon.
					// If nothing follows, pos stays at the keyword and the whole remainder is
					// kept.
					for (int i = pos + 10; i < s.Length; i++)
					{
						if (!char.IsWhiteSpace(s[i]) && s[i] != ':')
						{
							pos = i;
							break;
						}
					}
					string machineId = s.Substring(pos).Trim();
					if (!addedMachineIds.ContainsKey(machineId))
						addedMachineIds.Add(machineId, machineId);
				}
				else
				{
					if (processorSerial == null && s.StartsWith("Processor Serial Number", StringComparison.Ordinal))
						processorSerial = s.Substring(s.IndexOf(':') + 1).Trim();
					if (systemSerial == null && s.StartsWith("System Serial Number", StringComparison.Ordinal))
						systemSerial = s.Substring(s.IndexOf(':') + 1).Trim();
				}
			}
			// Machine ids take priority. The serial pair is used only when both serials were
			// found.
			if (addedMachineIds.Count > 0)
				specsList.AddRange(addedMachineIds.Keys);
			else if (processorSerial != null && systemSerial != null)
				specsList.Add("Processor Serial Number: " + processorSerial + " - System Serial Number: " + systemSerial);
		}

		// Recupero i nomi dei dischi da considerare
		string[] fdiskSearchString = { "Disk .+ ([1-9][0-9]*) bytes", "^Disk.*:\\s*([0-9]+)\\s*GB.*" };
		try
		{
			string stdout;
			using (Process p = new Process())
			{
				p.StartInfo.FileName = "fdisk";
				p.StartInfo.Arguments = "-l";
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.RedirectStandardOutput = true;
				p.Start();
				stdout = p.StandardOutput.ReadToEnd();
				p.WaitForExit(1000);
			}

			// Tries three resolved patterns in order. The first one that matches replaces the name
			// list with its captured group.
			match = Regex.Match(stdout, StringResolver.ResolveString(-1291053968));
			if (match.Success)
				fdiskSearchString = new string[] { match.Groups[1].Value };
			else
			{
				match = Regex.Match(stdout, StringResolver.ResolveString(-1291053991));
				if (match.Success)
					fdiskSearchString = new string[] { match.Groups[1].Value };
				else
				{
					match = Regex.Match(stdout, StringResolver.ResolveString(-1291053662));
					if (match.Success)
						fdiskSearchString = new string[] { match.Groups[1].Value };
				}
			}
		}
		catch (Exception)
		{}

		if (File.Exists("/proc/partitions"))
		{
			foreach (string s in File.ReadAllLines("/proc/partitions"))
			{
				string[] diskData = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				// Only four-column lines are considered: major, minor, blocks and name.
				if (diskData.Length == 4)
				{
					string blockName = diskData[3].Trim();
					if (fdiskSearchString.All(p0 => p0 != blockName))
						continue;
				
					// aggiunge i dischi interni allo string[] in numero di blocchi di 1024 byte
					long size;
					if (long.TryParse(diskData[2], out size))
					{
						// Sizes are counted in 1024-byte blocks, so dividing by 1048576 gives GiB.
						// For example, 488386584 blocks gives 465.76. Only the first matching disk
						// is added.
						specsList.Add(Math.Round(size / 1048576.0, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture));
						break;
					}
				}
			}
		}

		return specsList.ToArray();
	}
	#endregion

	#region Metodi di servizio per le query con LINQ
	internal License FindActiveLicense(bool subscriptions)
	{
		// Lock acquisition is tried last, and only for licenses whose type and status pass. A
		// license whose lock fails is passed over.
		return (this._licenses.FirstOrDefault(delegate (License l)
		{
			if (LicenseExtensions.HasExtendedType(l) || LicenseExtensions.HasLimitedType(l) || LicenseExtensions.IsWithinUsageLimits(l))
			{
				if (LicenseExtensions.GetLicenseStatus(l) == LicenseCheckResult.Valid)
					return LicenseExtensions.TryAcquireLicenseLock(l);
			}
			return false;
		}));
	}

	internal License FindFirstUsableLicense()
	{
		// Unlike FindActiveLicense, this ignores the usage-limit condition.
		return (this._licenses.FirstOrDefault(delegate (License l)
		{
			if (LicenseExtensions.HasExtendedType(l) || LicenseExtensions.HasLimitedType(l))
			{
				if (LicenseExtensions.GetLicenseStatus(l) == LicenseCheckResult.Valid)
					return LicenseExtensions.TryAcquireLicenseLock(l);
			}
			return false;
		}));
	}

	internal License FindSecondUsableLicense()
	{
		return (this._licenses.FirstOrDefault(delegate (License l)
		{
			return LicenseExtensions.HasLimitedType(l) && LicenseExtensions.GetLicenseStatus(l) == LicenseCheckResult.Valid && LicenseExtensions.TryAcquireLicenseLock(l);
		}));
	}

	internal License FindLicenseKindL()
	{
		return (this._licenses.FirstOrDefault(delegate (License l)
		{
			return LicenseExtensions.IsOptionalType(l) && LicenseExtensions.GetLicenseStatus(l) == LicenseCheckResult.Valid && LicenseExtensions.TryAcquireLicenseLock(l);
		}));
	}

	internal License FindLicenseKindK()
	{
		return (this._licenses.FirstOrDefault(delegate (License l)
		{
			return LicenseExtensions.IsBundledType(l) && LicenseExtensions.GetLicenseStatus(l) == LicenseCheckResult.Valid && LicenseExtensions.TryAcquireLicenseLock(l);
		}));
	}

	internal bool HasEnoughValidLicenses(int count)
	{
		int n = 0;
		// Attempts the lock on each qualifying license until count is reached. If nothing
		// qualifies, the result is false even for a count of zero.
		foreach (License l in this._licenses.Where(delegate (License l2) { return LicenseExtensions.HasLimitedType(l2) && LicenseExtensions.GetLicenseStatus(l2) == LicenseCheckResult.Valid && LicenseExtensions.TryAcquireLicenseLock(l2); }))
		{
			n++;
			if (n >= count)
				return true;
		}
		return false;
	}

	internal License FindLicenseKindH()
	{
		return (this._licenses.FirstOrDefault(delegate (License o)
		{
			return LicenseExtensions.IsWithinUsageLimits(o) && LicenseExtensions.GetLicenseStatus(o) == LicenseCheckResult.Valid && LicenseExtensions.TryAcquireLicenseLock(o);
		}));
	}
	#endregion
	#endregion
}
