/*
 * Loads signed license blobs and checks each one against a table of RSA public keys chosen by the
 * blob's first byte, then deserializes the payload as XML or JSON depending on that key's version.
 * The parameterless constructor reads stored license files and deletes those that fail
 * verification. The other constructor keeps its failures in an error list instead.
 * RemoveDuplicateAndExpiredLicenses prunes both the in-memory list and the files, and the Find
 * methods return the first license that passes type, status and user-slot checks. Separately,
 * static methods build a hardware-bound host code from platform-specific identifiers, and
 * ValidateHostId compares a serial against such codes; identifiers and the host code are cached in
 * static fields.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Globalization;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Presentation.Dialogs;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal sealed partial class LicenseManager
{
	/// <summary>
	/// Successfully loaded licenses in load order; the Find methods take the first match, so this
	/// order decides which license wins.
	/// </summary>
	private readonly List<Warehouse.Business.Licensing.License> licenses = new List<Warehouse.Business.Licensing.License>();

	/// <summary>
	/// Filled only by the byte-array constructor, so it stays empty after loading from stored
	/// files.
	/// </summary>
	private readonly List<Exception> exceptions = new List<Exception>();

	/// <summary>
	/// Keyed by the first byte of a serialized license; each entry supplies the payload format
	/// version, signature length, key size, XML public key and an optional cut-off for the
	/// license's issue date.
	/// </summary>
	private static readonly Dictionary<int, Warehouse.Business.Licensing.RSAKeyInfo> RSAKeyInfos;

	/// <summary>
	/// Cached identifier array; it is recomputed while null or empty, so an empty result from a
	/// failed probe is retried on the next call.
	/// </summary>
	private static string[] hardwareInfo;

	/// <summary>
	/// Cached host code computed with a negative key index; it is recomputed while null or empty.
	/// </summary>
	private static string fileSystemAccessTestResult;

	static LicenseManager()
	{
		// Entries with a null expiration accept a license of any issue date; for the others,
		// LoadLicense rejects licenses issued after that date.
		RSAKeyInfos = new Dictionary<int, Warehouse.Business.Licensing.RSAKeyInfo>
		{
			{ 1, new Warehouse.Business.Licensing.RSAKeyInfo(1, 128, 1024, StringDecoder.Decode(-653580177), new DateTime(2010, 7, 1)) },
			{ 2, new Warehouse.Business.Licensing.RSAKeyInfo(1, 128, 1024, StringDecoder.Decode(-653580439), new DateTime(2011, 7, 1)) },
			{ 3, new Warehouse.Business.Licensing.RSAKeyInfo(1, 128, 1024, StringDecoder.Decode(-653580717), new DateTime(2012, 7, 1)) },
			{ 4, new Warehouse.Business.Licensing.RSAKeyInfo(1, 128, 1024, StringDecoder.Decode(-653580963), new DateTime(2013, 7, 1)) },
			{ 5, new Warehouse.Business.Licensing.RSAKeyInfo(1, 128, 1024, StringDecoder.Decode(-653581241), null) },
			{ 6, new Warehouse.Business.Licensing.RSAKeyInfo(2, 256, 2048, StringDecoder.Decode(-653581503), new DateTime(2018, 12, 31)) },
			{ 7, new Warehouse.Business.Licensing.RSAKeyInfo(2, 256, 2048, StringDecoder.Decode(-653581849), new DateTime(2020, 12, 31)) },
			{ 8, new Warehouse.Business.Licensing.RSAKeyInfo(2, 256, 2048, StringDecoder.Decode(-653582307), new DateTime(2022, 12, 31)) },
			{ 9, new Warehouse.Business.Licensing.RSAKeyInfo(2, 256, 2048, StringDecoder.Decode(-653574477), null) }
		};
	}

	internal LicenseManager()
	{
		// Each pair holds a file path and its raw bytes; the path becomes FileName so that pruning
		// can later delete the file.
		foreach (KeyValuePair<string, byte[]> item in BusinessDomain.GetLicenseData())
		{
			try
			{
				Warehouse.Business.Licensing.License license = LoadLicense(item.Value);
				license.FileName = item.Key;
				license.Serialized = item.Value;
				licenses.Add(license);
				continue;
			}
			catch (InvalidLicenseException ex)
			{
				// A blob that fails format or signature checks is logged and its file removed from
				// disk.
				BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-653574935), string.Format(StringDecoder.Decode(-653574928), ex));
				try
				{
					FileAttributes fileAttributes = File.GetAttributes(item.Key);
					// The ReadOnly flag is cleared first, because File.Delete refuses read-only
					// files.
					if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						File.SetAttributes(item.Key, fileAttributes & ~ FileAttributes.ReadOnly);
					}
					File.Delete(item.Key);
					continue;
				}
				catch (Exception)
				{
					// If deletion fails, the file stays and the license is simply not loaded.
					continue;
				}
			}
			catch (Exception ex2)
			{
				// Any other failure, such as a payload that cannot be parsed, is only tracked and
				// the file is kept.
				BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-653574935), string.Format(StringDecoder.Decode(-653575001), ex2));
				continue;
			}
		}
	}

	internal LicenseManager(IEnumerable<byte[]> serializedLicense)
	{
		foreach (byte[] item in serializedLicense)
		{
			try
			{
				licenses.Add(LoadLicense(item));
				continue;
			}
			catch (InvalidLicenseException ex)
			{
				// Errors are kept so the caller can report them through GetLoadErrors; the blob is
				// skipped and loading continues with the next one.
				exceptions.Add(ex);
				BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-653574935), string.Format(StringDecoder.Decode(-653575088), ex));
				continue;
			}
			catch (Exception ex2)
			{
				exceptions.Add(ex2);
				BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-653574935), string.Format(StringDecoder.Decode(-653575001), ex2));
				continue;
			}
		}
	}

	internal IList<Warehouse.Business.Licensing.License> GetLicenses()
	{
		// Returns the live list rather than a copy, so changes made by callers affect later Find
		// and pruning calls.
		return licenses;
	}

	internal IList<Exception> GetLoadErrors()
	{
		return exceptions;
	}

	private static string[] GetHardwareIdentifiers()
	{
		if (hardwareInfo == null || hardwareInfo.Length == 0)
		{
			hardwareInfo = GetHardwareIdentifiersInternal();
		}
		return hardwareInfo;
	}

	private static string GetFileSystemAccessTestResult()
	{
		if (string.IsNullOrEmpty(fileSystemAccessTestResult))
		{
			fileSystemAccessTestResult = GetHardwareIdentifierInternal(-1);
		}
		return fileSystemAccessTestResult;
	}

	/// <summary>
	/// First pass: for each code shared by several licenses, keeps the valid one with the latest
	/// UpdatesUntil and deletes the others, including invalid ones. Codes with no valid copy are
	/// left alone. Second pass: drops licenses past their validity or update grace periods.
	/// </summary>
	internal void RemoveDuplicateAndExpiredLicenses()
	{
		// Walks backwards so that RemoveAt and Remove do not shift the indices still to be
		// visited.
		for (int num = licenses.Count - 1; num >= 0; num--)
		{
			string code = licenses[num].Code;
			List<Warehouse.Business.Licensing.License> list = licenses.FindAll((Warehouse.Business.Licensing.License e) => e.Code == code);
			if (list.Count == 1)
			{
				continue;
			}
			// Example: three licenses share a code and two are Valid; only those two compete, and
			// the third is removed along with the loser.
			List<Warehouse.Business.Licensing.License> validList = list.FindAll((Warehouse.Business.Licensing.License e) => LicenseExtensions.GetLicenseStatus(e) == ValidationResult.Valid);
			if (validList.Count == 0)
			{
				continue;
			}
			Warehouse.Business.Licensing.License license = null;
			foreach (Warehouse.Business.Licensing.License item in validList)
			{
				// A comparison involving a null UpdatesUntil is false, so a candidate with no date
				// is never replaced, and on ties the earlier license is kept.
				if (license == null || license.UpdatesUntil < item.UpdatesUntil)
				{
					license = item;
				}
			}
			foreach (Warehouse.Business.Licensing.License item2 in list)
			{
				if (item2 != license)
				{
					BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-653574935), string.Format("Remove license {0} because version {1} will be used", item2.Code, license.Code));
					try
					{
						File.Delete(item2.FileName);
					}
					catch (Exception)
					{
					}
					// Removes by reference, so only the exact duplicate objects go, not other
					// licenses with equal data.
					licenses.Remove(item2);
				}
			}
			// A group can remove items below the current index, so the index is clamped back into
			// range before the loop decrements it.
			num = Math.Min(num, licenses.Count - 1);
		}
		for (int num = licenses.Count - 1; num >= 0; num--)
		{
			Warehouse.Business.Licensing.License license = licenses[num];
			DateTime? validUntil = license.ValidUntil;
			// Seven days of grace after ValidUntil, checked against both the clock and the
			// application version date. A license valid until day D is removed once either of them
			// passes D plus seven days.
			if (validUntil.HasValue && (validUntil.Value.AddDays(7.0) < DateTime.UtcNow || validUntil.Value.AddDays(7.0) < BusinessDomain.ApplicationVersionDate))
			{
				BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-653574935), string.Format("Remove license {0} because it expired on {1}. DateTime.UtcNow = {2}, BusinessDomain.ApplicationVersionDate = {3}", license.Code, validUntil.Value.ToShortDateString(), DateTime.UtcNow, BusinessDomain.ApplicationVersionDate));
				try
				{
					File.Delete(license.FileName);
				}
				catch (Exception)
				{
				}
				licenses.RemoveAt(num);
				// Skips the updates check for a license that was just removed.
				continue;
			}
			DateTime? updatesUntil = license.UpdatesUntil;
			// Update rights get an 18-month grace period, checked against both the clock and the
			// application version date in the same way.
			if (updatesUntil.HasValue && (updatesUntil.Value.AddMonths(18) < DateTime.UtcNow || updatesUntil.Value.AddMonths(18) < BusinessDomain.ApplicationVersionDate))
			{
				BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-653574935), string.Format("Remove license {0} because updates expired on {1}. DateTime.UtcNow = {2}, BusinessDomain.ApplicationVersionDate = {3}", license.Code, updatesUntil.Value.ToShortDateString(), DateTime.UtcNow, BusinessDomain.ApplicationVersionDate));
				try
				{
					File.Delete(license.FileName);
				}
				catch (Exception)
				{
				}
				licenses.RemoveAt(num);
			}
		}
	}

	/// <summary>
	/// Layout: byte 0 selects the key, the next SignLength bytes are the signature, and the rest is
	/// the gzipped payload. Example: with SignLength 256, a 1000-byte blob gives signature bytes 1
	/// to 256 and a 743-byte payload.
	/// </summary>
	private static Warehouse.Business.Licensing.License LoadLicense(byte[] serialized)
	{
		if (serialized == null)
		{
			throw new ArgumentNullException("serialized");
		}
		// An empty array has no key byte to read.
		if (serialized.Length < 1)
		{
			throw new InvalidLicenseException();
		}
		int num = serialized[0];
		if (!RSAKeyInfos.ContainsKey(num))
		{
			throw new InvalidLicenseException();
		}
		Warehouse.Business.Licensing.RSAKeyInfo rSAKeyInfo = RSAKeyInfos[num];
		// A blob of exactly SignLength+1 bytes passes this check with an empty payload and is left
		// to signature verification.
		if (serialized.Length < rSAKeyInfo.SignLength + 1)
		{
			throw new InvalidLicenseException();
		}
		byte[] array = new byte[rSAKeyInfo.SignLength];
		byte[] array2 = new byte[serialized.Length - rSAKeyInfo.SignLength - 1];
		for (int i = 1; i < rSAKeyInfo.SignLength + 1; i++)
		{
			array[i - 1] = serialized[i];
		}
		for (int j = rSAKeyInfo.SignLength + 1; j < serialized.Length; j++)
		{
			array2[j - rSAKeyInfo.SignLength - 1] = serialized[j];
		}
		using (RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider(rSAKeyInfo.KeySize))
		{
			rSACryptoServiceProvider.FromXmlString(rSAKeyInfo.XmlKey);
			// VerifyData hashes the still-compressed payload with SHA1 and checks the signature
			// against the public key, so the signature covers the gzipped bytes.
			if (!rSACryptoServiceProvider.VerifyData(array2, "SHA1", array))
			{
				throw new InvalidLicenseException();
			}
		}
		Warehouse.Business.Licensing.License license = null;
		if (rSAKeyInfo.Version == 1)
		{
			// Version-1 payloads are UTF-16 XML; DTDs are prohibited and no resolver is set, so
			// external entities are never fetched.
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(Warehouse.Business.Licensing.License));
			using (StringReader textReader = new StringReader(new UnicodeEncoding().GetString(DataHelper.GUnZip(array2))))
			using (XmlReader xmlReader = XmlReader.Create(textReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
			{
				license = (Warehouse.Business.Licensing.License)xmlSerializer.Deserialize(xmlReader);
			}
		}
		else if (rSAKeyInfo.Version == 2)
		{
			// Version-2 payloads are UTF-8 JSON.
			license = JsonConvert.DeserializeObject<Warehouse.Business.Licensing.License>(Encoding.UTF8.GetString(DataHelper.GUnZip(array2)));
		}
		// A key version other than 1 or 2 leaves license null, which ends up here as invalid, just
		// like a missing IssuedDate.
		if (license == null || !license.IssuedDate.HasValue || (rSAKeyInfo.ExpirationDate.HasValue && license.IssuedDate.Value > rSAKeyInfo.ExpirationDate.Value))
		{
			throw new InvalidLicenseException();
		}
		return license;
	}

	internal static string GetHostIdForPlatform(int hardwareRestriction)
	{
		// Only restriction value 1 produces a host code; any other value gives an empty string.
		if (hardwareRestriction == 1)
		{
			return GetFileSystemAccessTestResult();
		}
		return string.Empty;
	}

	internal static string GetSystemInfoText(int hardwareRestriction)
	{
		if (hardwareRestriction == 1)
		{
			// Joined with "|" for display, whereas the hash input joins the same values with "_".
			return string.Join("|", GetHardwareIdentifiers());
		}
		return string.Empty;
	}

	/// <summary>
	/// Tries designer.dds.lic, then designer_1.dds.lic and so on. If all 100 names exist, the loop
	/// stops and returns the designer_99 path even though that file exists.
	/// </summary>
	internal static string GetAvailableLicenseFilePath()
	{
		string text;
		int num = 0;
		do
		{
			text = Path.Combine(StoragePaths.CommonAppDataFolder, string.Format("{0}{1}.dds.lic", "designer", (num != 0) ? ("_" + num) : string.Empty));
			num++;
		}
		while (File.Exists(text) && num < 100);
		return text;
	}

	internal static void ShowErrorDialog(string message)
	{
		MessageError messageError = new MessageError(message + GetErrorFooter(), ErrorSeverity.Warning);
		try
		{
			// The purchase button is offered only when the product name matches this string;
			// otherwise the dialog has only the Continue button.
			if (DataHelper.ProductName == "Document Designer")
			{
				messageError.Buttons = MessageButtons.Cancel | MessageButtons.OK;
				messageError.SetButtonText(MessageButtons.OK, Translator.GetString("Get license"));
			}
			else
			{
				messageError.Buttons = MessageButtons.Cancel;
			}
			messageError.SetButtonText(MessageButtons.Cancel, Translator.GetString("Continue"));
			// Cancel, which is labelled Continue, or closing the dialog, returns without opening
			// the browser.
			if (messageError.Run() != Gtk.ResponseType.Ok)
			{
				return;
			}
			BusinessDomain.FeedbackProvider.TrackEvent("License", "User redirected to the license purchase site");
			string text = "http://shop.example/purchase/document-designer";
			// For Russian UI culture, one path segment of the purchase link is swapped.
			if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower() == "ru")
			{
				text = text.Replace("purchase", "buy");
			}
			ComponentHelper.OpenUrlInBrowser(text);
		}
		finally
		{
			((IDisposable)messageError)?.Dispose();
		}
	}

	internal static string GetErrorFooter()
	{
		// The footer is empty for other products; otherwise four translated pieces are formatted
		// into a translated template, the first one prefixed with "|".
		if (DataHelper.ProductName != "Document Designer")
		{
			return string.Empty;
		}
		return "\n\n" + string.Format(Translator.GetString(StringDecoder.Decode(-653575568)), "|" + Translator.GetString(StringDecoder.Decode(-653590205)), Translator.GetString(StringDecoder.Decode(-653575724)), StringDecoder.Decode(-653575685), Translator.GetString(StringDecoder.Decode(-653575796)));
	}

	internal static string GetExpirationWarning(DateTime expirationDate)
	{
		// Returns an empty string when the product differs or the date has already passed, so
		// callers can append the result unconditionally.
		if (DataHelper.ProductName != "Document Designer" || BusinessDomain.Now > expirationDate)
		{
			return string.Empty;
		}
		return "\n\n" + string.Format(Translator.GetString("Updates for the currently installed version are available until {0}."), BusinessDomain.GetFormattedDate(expirationDate));
	}

	internal static ValidationResult ValidateHostId(string serialCode, string[] performedCC)
	{
		if (string.IsNullOrEmpty(serialCode))
		{
			return ValidationResult.IncorrectSerial;
		}
		// Only serials starting with '3' are supported; any other prefix is reported as an
		// incorrect serial.
		if (serialCode[0] == '3')
		{
			return IsValidCcFunctionV3(serialCode, performedCC);
		}
		return ValidationResult.IncorrectSerial;
	}

	private static ValidationResult IsValidCcFunctionV3(string serialCode, string[] performedCC)
	{
		// The serial's second character is looked up in the 32-character alphabet, and its index
		// is the XOR key the code was built with. An unknown character gives -1, which makes
		// GetHardwareIdentifierInternal derive the key from the local network adapter. A
		// one-character serial makes Substring throw before the try block.
		int num = "w6hd9fsn4m8gjlra37t1qzv25ke0cyxp".IndexOf(serialCode.Substring(1, 1), StringComparison.Ordinal);
		try
		{
			// Compares first against the code built from performedCC, or from the cached local
			// identifiers when performedCC is null.
			if (serialCode == GetHardwareIdentifierInternal(num, performedCC))
			{
				return ValidationResult.Valid;
			}
			// Only when the caller supplied no identifiers are alternative sets tried; on Windows
			// there is one set per reported disk.
			if (performedCC == null)
			{
				List<string[]> hardwareIdentifierSets = GetHardwareIdentifierSets();
				foreach (string[] array in hardwareIdentifierSets)
				{
					if (serialCode == GetHardwareIdentifierInternal(num, array))
					{
						return ValidationResult.Valid;
					}
				}
			}
			return ValidationResult.NotApplicableToCurrentComputer;
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
			return ValidationResult.ErrorInPerformingValidation;
		}
	}

	private static string GetHardwareIdentifierInternal(int encKeyIndex = -1, string[] hwParams = null)
	{
		// The identifiers are joined with "_" and hashed with MD5 into 16 bytes.
		string s = string.Join("_", hwParams ?? GetHardwareIdentifiers());
		byte[] array;
		using (MD5 mD = MD5.Create())
		{
			array = mD.ComputeHash(Encoding.UTF8.GetBytes(s));
		}
		// With a negative index, the key comes from XORing all bytes of the first adapter's MAC
		// and taking the result mod 36. For 00-1A-2B-3C-4D-5E the XOR is 30, so the index is 30
		// and the alphabet character is 'x'.
		if (encKeyIndex < 0)
		{
			NetworkInterface[] allNetworkInterfaces;
			try
			{
				allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
			}
			catch (Exception)
			{
				allNetworkInterfaces = new NetworkInterface[0];
			}
			if (allNetworkInterfaces.Length == 0)
			{
				// With no adapters, the index is the alphabet position of a fixed character.
				encKeyIndex = (byte)"w6hd9fsn4m8gjlra37t1qzv25ke0cyxp".IndexOf(StringDecoder.Decode(-653575936), StringComparison.Ordinal);
			}
			else
			{
				byte[] addressBytes = allNetworkInterfaces[0].GetPhysicalAddress().GetAddressBytes();
				byte b = 0;
				byte[] array2 = addressBytes;
				foreach (byte b2 in array2)
				{
					b = (byte)(b ^ b2);
				}
				encKeyIndex = (byte)(b % 36);
			}
		}
		for (int j = 0; j < array.Length; j++)
		{
			// Only the low byte of the index is used as the XOR mask for every hash byte.
			array[j] = (byte)(array[j] ^ (byte)encKeyIndex);
		}
		// The code is "3", then the alphabet character at the key index, then the encoded hash
		// without its first two characters; this lets IsValidCcFunctionV3 recover the key index
		// from character 1.
		string formattedStringOld = array.ToFormattedStringOld("w6hd9fsn4m8gjlra37t1qzv25ke0cyxp");
		return string.Format("{0}{1}{2}", "3", "w6hd9fsn4m8gjlra37t1qzv25ke0cyxp"[encKeyIndex], formattedStringOld.Substring(2));
	}

	private static string[] GetHardwareIdentifiersInternal()
	{
		switch (PlatformHelper.Platform)
		{
		case PlatformTypes.Windows:
			return GetHardwareIdentifiersWindows();
		case PlatformTypes.Mac:
			return GetHardwareIdentifiersMac();
		// Every non-Windows, non-Mac platform uses the /proc, ifconfig and HAL probing path.
		default:
			return GetHardwareIdentifiersUnix();
		}
	}

	private static void CollectHardwareAttributes(out List<string> commonParams, out List<Tuple<ulong, bool, string>> deviceInfo)
	{
		// Fills commonParams with distinct, trimmed SoftwareLicensingService serial numbers, and
		// deviceInfo with one entry per qualifying disk: size in bytes, a flag, and the interface
		// type.
		commonParams = new List<string>();
		deviceInfo = new List<Tuple<ulong, bool, string>>();
		ManagementObjectCollection objectCollection = new ManagementObjectSearcher
		{
			Query = new ObjectQuery("SELECT SerialNumber FROM SoftwareLicensingService")
		}.Get();
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		foreach (ManagementBaseObject item in objectCollection)
		{
			PropertyData propertyData = item.Properties["SerialNumber"];
			if (propertyData.Value != null)
			{
				string text = propertyData.Value.ToString().Trim();
				if (!dictionary.ContainsKey(text))
				{
					dictionary.Add(text, text);
				}
			}
		}
		commonParams.AddRange(dictionary.Keys);
		objectCollection = new ManagementObjectSearcher
		{
			Query = new ObjectQuery("SELECT Capabilities, InterfaceType, Model, Size FROM Win32_DiskDrive")
		}.Get();
		foreach (ManagementBaseObject item2 in objectCollection)
		{
			PropertyData propertyData2 = item2.Properties["Capabilities"];
			// Drives whose Capabilities array contains 7 are skipped entirely.
			if (propertyData2.Value != null && ((ushort[])propertyData2.Value).Any((ushort e) => e == 7))
			{
				continue;
			}
			bool item = false;
			string item3 = null;
			propertyData2 = item2.Properties["InterfaceType"];
			if (propertyData2.Value != null)
			{
				item3 = (string)propertyData2.Value;
				// The flag is set when the interface type or the model contains "1394"; a missing
				// interface type is stored as an empty string.
				if (item3 == null || item3.Contains("1394"))
				{
					item = true;
				}
			}
			if (!item)
			{
				propertyData2 = item2.Properties["Model"];
				if (propertyData2.Value != null && ((string)propertyData2.Value).Contains("1394"))
				{
					item = true;
				}
			}
			propertyData2 = item2.Properties["Size"];
			if (propertyData2.Value != null)
			{
				// Drives without a Size value are left out; the value is cast directly to ulong.
				deviceInfo.Add(new Tuple<ulong, bool, string>((ulong)propertyData2.Value, item, item3 ?? string.Empty));
			}
		}
	}

	private static string RemoveWmicExceptions(ulong size)
	{
		// Converts bytes to GiB rounded to two decimals in invariant culture. For example,
		// 500107862016 bytes becomes "465.76".
		return Math.Round((double)size / Math.Pow(1024.0, 3.0), 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
	}

	private static List<string[]> GetHardwareIdentifierSets()
	{
		if (PlatformHelper.Platform == PlatformTypes.Windows)
		{
			return GetHardwareIdentifierSetsWindows();
		}
		return new List<string[]>
		{
			GetHardwareIdentifiersInternal()
		};
	}

	private static List<string[]> GetHardwareIdentifierSetsWindows()
	{
		List<string[]> list = new List<string[]>();
		// Each disk yields its own set: the shared serial numbers followed by that disk's rounded
		// size.
		CollectHardwareAttributes(out List<string> commonParams, out List<Tuple<ulong, bool, string>> deviceInfo);
		foreach (Tuple<ulong, bool, string> item in deviceInfo)
		{
			List<string> list2 = new List<string>(commonParams);
			list2.Add(RemoveWmicExceptions(item.Item1));
			list.Add(list2.ToArray());
		}
		// If WMI reports no disks, a single set from the default identifier probe is used instead.
		if (list.Count == 0)
		{
			list.Add(GetHardwareIdentifiersInternal());
		}
		return list;
	}

	private static string[] GetHardwareIdentifiersMac()
	{
		// Collects the full system_profiler text with NULs stripped, then a disk size. The second
		// command's output, matched by a regex, supplies the argument of the third, whose output
		// gives a byte count that is converted to GiB with two decimals.
		List<string> list = new List<string>();
		try
		{
			string line1;
			using (Process process2 = new Process())
			{
				process2.StartInfo.FileName = "/usr/sbin/system_profiler";
				process2.StartInfo.Arguments = "SPStorageDataType SPHardwareDataType";
				process2.StartInfo.UseShellExecute = false;
				process2.StartInfo.RedirectStandardOutput = true;
				process2.Start();
				line1 = process2.StandardOutput.ReadToEnd();
				line1 = line1.Replace('\0'.ToString(), string.Empty);
				// Output is read to the end before waiting, so the child cannot block on a full
				// pipe; the wait is capped at one second.
				process2.WaitForExit(1000);
			}
			list.Add(line1);
			string text;
			using (Process process3 = new Process())
			{
				process3.StartInfo.FileName = StringDecoder.Decode(-653576170);
				process3.StartInfo.Arguments = StringDecoder.Decode(-653576153);
				process3.StartInfo.UseShellExecute = false;
				process3.StartInfo.RedirectStandardOutput = true;
				process3.Start();
				text = process3.StandardOutput.ReadToEnd();
				process3.WaitForExit(1000);
			}
			string input;
			using (Process process = new Process())
			{
				process.StartInfo.FileName = StringDecoder.Decode(-653576170);
				process.StartInfo.Arguments = StringDecoder.Decode(-653576142) + Regex.Match(text, StringDecoder.Decode(-653576242), RegexOptions.IgnoreCase).Groups[1].Value;
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardOutput = true;
				process.Start();
				input = process.StandardOutput.ReadToEnd();
				process.WaitForExit(1000);
			}
			string value = null;
			Match match = Regex.Match(input, StringDecoder.Decode(-653576210));
			// The second pattern is tried only when the first finds nothing; if neither matches,
			// no size is added.
			if (match.Success)
			{
				value = match.Groups[1].Value;
			}
			else
			{
				match = Regex.Match(input, StringDecoder.Decode(-653576314));
				if (match.Success)
				{
					value = match.Groups[1].Value;
				}
			}
			if (value != null)
			{
				// A value that does not parse throws, and the exception is logged below; the list
				// keeps whatever was added before it.
				double size = double.Parse(value, CultureInfo.InvariantCulture);
				size = Math.Round(size / Math.Pow(2.0, 30.0), 2, MidpointRounding.AwayFromZero);
				list.Add(size.ToString(CultureInfo.InvariantCulture));
			}
		}
		catch (Exception ex)
		{
			// Any failure is logged and the partial list is returned, which may be empty and will
			// then be recomputed on the next call.
			ErrorHandling.LogException(ex, null, ErrorSeverity.FatalError);
		}
		return list.ToArray();
	}

	private static string[] GetHardwareIdentifiersUnix()
	{
		List<string> list = new List<string>();
		if (File.Exists("/proc/cpuinfo"))
		{
			string[] array = File.ReadAllLines("/proc/cpuinfo");
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			string text = null;
			string text2 = null;
			string[] array2 = array;
			foreach (string text3 in array2)
			{
				// Matches any line containing "processor", then skips whitespace and colons from
				// ten characters past the match. For "processor\t: 0" the scan stops at '0', so
				// each processor number is recorded once.
				int num = text3.IndexOf("processor", StringComparison.Ordinal);
				if (num >= 0)
				{
					for (int j = num + 10; j < text3.Length; j++)
					{
						if (!char.IsWhiteSpace(text3[j]) && text3[j] != ':')
						{
							num = j;
							break;
						}
					}
					string text4 = text3.Substring(num).Trim();
					if (!dictionary.ContainsKey(text4))
					{
						dictionary.Add(text4, text4);
					}
				}
				else
				{
					// Model name and vendor are taken from their first occurrence and used only
					// when no processor lines were found.
					if (text == null && text3.StartsWith("model name", StringComparison.Ordinal))
					{
						text = text3.Substring(text3.IndexOf(':') + 1).Trim();
					}
					if (text2 == null && text3.StartsWith("vendor_id", StringComparison.Ordinal))
					{
						text2 = text3.Substring(text3.IndexOf(':') + 1).Trim();
					}
				}
			}
			if (dictionary.Count > 0)
			{
				list.AddRange(dictionary.Keys);
			}
			else if (text != null && text2 != null)
			{
				list.Add("PU" + text + StringDecoder.Decode(-653588048) + text2);
			}
		}
		// These default candidates are used for matching storage.xml entries when ifconfig yields
		// no address.
		string[] array3 = new string[2]
		{
			StringDecoder.Decode(-653576446),
			StringDecoder.Decode(-653576420)
		};
		try
		{
			using (Process process = new Process())
			{
				process.StartInfo.FileName = "/sbin/ifconfig";
				process.StartInfo.Arguments = "-a";
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardOutput = true;
				process.Start();
				string input = process.StandardOutput.ReadToEnd();
				process.WaitForExit(1000);
				// Three patterns are tried in order, and the first group of the first match
				// becomes the only candidate address.
				Match match = Regex.Match(input, "(?:HWaddr|\\s*ether)\\s([^\\s]*)");
				if (match.Success)
				{
					array3 = new string[1]
					{
						match.Groups[1].Value
					};
				}
				else
				{
					match = Regex.Match(input, "addr:([^\\s].*)\\s");
					if (match.Success)
					{
						array3 = new string[1]
						{
							match.Groups[1].Value
						};
					}
					else
					{
						match = Regex.Match(input, "lladdr\\s([^\\s]*)");
						if (match.Success)
						{
							array3 = new string[1]
							{
								match.Groups[1].Value
							};
						}
					}
				}
			}
		}
		catch (Exception)
		{
		}
		if (File.Exists("/var/lib/hal/storage.xml"))
		{
			string[] array4 = File.ReadAllLines("/var/lib/hal/storage.xml");
			foreach (string input2 in array4)
			{
				string[] array5 = input2.Split(new char[1]
				{
					' '
				}, StringSplitOptions.RemoveEmptyEntries);
				// Only four-token lines count: the fourth token must equal a candidate and the
				// third must parse as a long. The first hit is divided by 1048576 and rounded; for
				// example, 1073741824 gives "1024".
				if (array5.Length == 4)
				{
					string s = array5[3].Trim();
					if (array3.All((string e) => e != s) || !long.TryParse(array5[2], out long result))
					{
						continue;
					}
					list.Add(Math.Round((double)result / 1048576.0, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture));
					break;
				}
			}
		}
		return list.ToArray();
	}

	internal Warehouse.Business.Licensing.License FindActiveLicense(bool considerTrialLicenses)
	{
		// Because && short-circuits, TryAcquireUserSlot runs only for licenses that passed the
		// type and status checks, and the first one it accepts is returned.
		return licenses.FirstOrDefault((Warehouse.Business.Licensing.License e) => (LicenseExtensions.IsSubscriptionLicense(e) || LicenseExtensions.IsFloatingLicense(e) || LicenseExtensions.IsWithinUsageLimits(e)) && LicenseExtensions.GetLicenseStatus(e) == ValidationResult.Valid && LicenseExtensions.TryAcquireUserSlot(e));
	}

	internal Warehouse.Business.Licensing.License FindSupportedLicense()
	{
		// Accepts subscription or floating licenses, but not those admitted only by being within
		// usage limits.
		return licenses.FirstOrDefault((Warehouse.Business.Licensing.License e) => (LicenseExtensions.IsSubscriptionLicense(e) || LicenseExtensions.IsFloatingLicense(e)) && LicenseExtensions.GetLicenseStatus(e) == ValidationResult.Valid && LicenseExtensions.TryAcquireUserSlot(e));
	}

	internal Warehouse.Business.Licensing.License FindUpdatableLicense()
	{
		// Only floating licenses that are Valid and obtain a user slot qualify.
		return licenses.FirstOrDefault((Warehouse.Business.Licensing.License e) => LicenseExtensions.IsFloatingLicense(e) && LicenseExtensions.GetLicenseStatus(e) == ValidationResult.Valid && LicenseExtensions.TryAcquireUserSlot(e));
	}

	internal Warehouse.Business.Licensing.License FindRecentlyUpdatedLicense()
	{
		// Only server licenses that are Valid and obtain a user slot qualify.
		return licenses.FirstOrDefault((Warehouse.Business.Licensing.License e) => LicenseExtensions.IsServerLicense(e) && LicenseExtensions.GetLicenseStatus(e) == ValidationResult.Valid && LicenseExtensions.TryAcquireUserSlot(e));
	}

	internal Warehouse.Business.Licensing.License FindDatedLicense()
	{
		// Only network licenses that are Valid and obtain a user slot qualify.
		return licenses.FirstOrDefault((Warehouse.Business.Licensing.License e) => LicenseExtensions.IsNetworkLicense(e) && LicenseExtensions.GetLicenseStatus(e) == ValidationResult.Valid && LicenseExtensions.TryAcquireUserSlot(e));
	}

	internal bool HasAtLeastLicenses(int multipleUsersUsersmax)
	{
		int num = 0;
		// Stops at the threshold, so TryAcquireUserSlot is called only on licenses up to that
		// point. A threshold of 0 or less returns true once any license matches, and false when
		// none do.
		foreach (Warehouse.Business.Licensing.License item in licenses.Where((Warehouse.Business.Licensing.License e) => LicenseExtensions.IsFloatingLicense(e) && LicenseExtensions.GetLicenseStatus(e) == ValidationResult.Valid && LicenseExtensions.TryAcquireUserSlot(e)))
		{
			num++;
			if (num >= multipleUsersUsersmax)
			{
				return true;
			}
		}
		return false;
	}

	internal Warehouse.Business.Licensing.License FindTrialLicense()
	{
		// Selects by usage limits alone, without the subscription or floating alternatives.
		return licenses.FirstOrDefault((Warehouse.Business.Licensing.License e) => LicenseExtensions.IsWithinUsageLimits(e) && LicenseExtensions.GetLicenseStatus(e) == ValidationResult.Valid && LicenseExtensions.TryAcquireUserSlot(e));
	}
}
