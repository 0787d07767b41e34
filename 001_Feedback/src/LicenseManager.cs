/*
 * Loads signed license blobs, verifies and decodes them, and removes duplicate and expired ones
 * from both the list and the disk. It also builds a hardware fingerprint that subscription serials
 * are checked against. Parse splits each blob into a key-version byte, an RSA signature and a gzip
 * payload, checks the signature with the matching public key in KeyDefs, and then reads the
 * payload as XML or JSON according to that key's version. ValidateKey hashes hardware data
 * gathered for the current platform, which static fields cache, and compares the result with the
 * serial text. The Get*License queries return the first license that passes type, status and lock
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Tools;

using Newtonsoft.Json;


internal sealed partial class LicenseManager {

	/// <summary>
	/// Maps the first byte of a serialized license to the public key that must verify it. Each
	/// entry's Version decides whether Parse reads the payload as XML or JSON, and its
	/// ExpirationDate caps the IssuedDate a license may carry. A null ExpirationDate removes that
	/// cap. A blob whose first byte has no entry here is rejected.
	/// </summary>
	private static readonly Dictionary<Int32, RSAKeyInfo> KeyDefs = new Dictionary<Int32, RSAKeyInfo> {
		{ 0x01, new RSAKeyInfo(0x01, 0x0080, 0x0400, "<RSAKeyValue><Modulus>3O4t0DGOXw19O5vOWhA6kc2IdGsiBGLg0FNWbqGhQGs+o51VbdQLolevQ/XJ7RdXYyT/yJKWyqqjVsRamUbIKWFRk/p+kNK6gF8q6uxSKqIRKGEmitvqvIrE9jmW+b3ccXE2mfNIXz2FXoBFq0FiWwQjes89RMbbvLsF2Ru+sU8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", new DateTime(0x07DA, 0x07, 0x01)) },
		{ 0x02, new RSAKeyInfo(0x01, 0x0080, 0x0400, "<RSAKeyValue><Modulus>rToQDnCbMdaG665PJ0jnF75Cwp6iMPtiDymaAo4J1ytjYt4CV1k/1tstAIRv/zSRvIZmlviF3i5zQOTfO2KxaoU509D2EkOeUblHIg0IYkksDqo+P2M1SxSvvTxHbvPjBC2xlE7H/MlBzLTBLOBaQIlJf/FHhGNkRGrO2+4wHxU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", new DateTime(0x07DB, 0x07, 0x01)) },
		{ 0x03, new RSAKeyInfo(0x01, 0x0080, 0x0400, "<RSAKeyValue><Modulus>klLW9C/ZKbjbxxD/ylpHaqUQsrQItK+zg/CVv5qgHMj3ilwB4otah4wNAkvGqBVIZDa9tc91LNrgsoDnRb5Q9a5EIt3Y1Z930AJ8ZatR6gaf4AVOf7MSE2QdW5uywsahbHx2ha2hD3ucIEwMhYkNjPPzrJrrIK0lZypvTWzVgGM=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", new DateTime(0x07DC, 0x07, 0x01)) },
		{ 0x04, new RSAKeyInfo(0x01, 0x0080, 0x0400, "<RSAKeyValue><Modulus>0v2ORd+jXzQR3IuvHeX6iAmzjwnD8op+rvKIndjt8nU3m8vyAGW157vG3sP4FyCqGArqA+Wf+A83lCcTsm2bYMXVBTtVMgqECgG7RtV98OG32EbbqvU6G7kJK/7ObGYGw2RvTPf0/Q31NYuam69lHUU/RNWHhxlROQySzJG066c=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", new DateTime(0x07DD, 0x07, 0x01)) },
		{ 0x05, new RSAKeyInfo(0x01, 0x0080, 0x0400, "<RSAKeyValue><Modulus>xGQUGlJ42VSZ1QcI3ZQ1Pesk/4j8v9ksYHqhk+mgl27+rqgLplX0OY3EZRHnl6XHwtQ3ziciNRpNNAiz3dFY4gu9R6ynCDQMZifVdvdNbeV0C46D3R3hNXILYvHR7Q4zg1TGL333acfqvyqYxDif/SW8ZYCbVzfYQE/n6KDcl+w=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", null) },
		{ 0x06, new RSAKeyInfo(0x02, 0x0100, 0x0800, "<RSAKeyValue><Modulus>rmvtbWCGl6mf1Vr07RKY1dH1HHMwe7JEGK1yK+4BH0DWqJ9gW+9RvVwB+2/1KRq+sM2fU4go9htwShblJ/FVzCKB7xw0R90bgMPOK3q0Rdc7VFldDaIq8E1YVNUkGjrRgSmCTO7YhS4K1TDxPfDydOa/mru7vfhMvLuB/mPQ3tU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", new DateTime(0x07E2, 0x0C, 0x1F)) },
		{ 0x07, new RSAKeyInfo(0x02, 0x0100, 0x0800, "<RSAKeyValue><Modulus>3LOlBAZawR0jAuF9rZajt8a1CCn5c9lVfVshVNPW3kbSykcj7Bt2YzENs33rM1zQ4T7cN2EauRJHB7Tdiono2uanMnFmPDX3c/KhodaEjgesqj/9ExTp0v0fes5irItS2fgs9uDLW6TLCMY+XK5AoojQJZk9MZV0JIoqbKSioRU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", new DateTime(0x07E4, 0x0C, 0x1F)) },
		{ 0x08, new RSAKeyInfo(0x02, 0x0100, 0x0800, "<RSAKeyValue><Modulus>yaU6vG3Hzvpfq+Vse42eu1j6DURiIZo2fZ7g8zm4QbEa3ssUpP3b7Pv5SXgN7WYpsxLEm87H1jRFbuLaxCO6sqhBGXZfO0x+YVPqNfrBK4ftZFe+KKptkmBQQFXxQtvGMSWxp/lfA6xhdy9iPxAbRGMr08ngH1bsA13U9XHwscc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", new DateTime(0x07E6, 0x0C, 0x1F)) },
		{ 0x09, new RSAKeyInfo(0x02, 0x0100, 0x0800, "<RSAKeyValue><Modulus>oHS9ODpCqv76hRnf7POhjDG4OqkBZ/A3sx5z54KyJrG4Ry2CVSYllWSmaojsewi5FsPYw3U5RpvGFkQ9VNmeY3cvlAtvCUUGnH2GwSwG5nLD4jeN2dJLQA80l9f6gE3R/dK28l93e97k+3hFQ388VMlQtq7tcFWrnP9g57sBB0M=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", null) },
	};

	/// <summary>
	/// Holds the licenses that parsed and verified. Pruning and the lookup methods read and shrink
	/// this list in place.
	/// </summary>
	private readonly List<License> _licenseList = new List<License>();
	/// <summary>
	/// Collects only the failures from the byte-array constructor, so callers can report why an
	/// inserted license was refused.
	/// </summary>
	private readonly List<Exception> _inputExceptions = new List<Exception>();

	/// <summary>
	/// Loads license files through BusinessDomain.GetLicenseData, which yields pairs of file name
	/// and bytes. FileName and Serialized are recorded so that pruning can delete the file later.
	/// </summary>
	internal LicenseManager() {
		License license;
		foreach (KeyValuePair<String, Byte[]> serLic in BusinessDomain.GetLicenseData()) {
			try {
				license = Parse(serLic.Value);
				license.FileName = serLic.Key;
				license.Serialized = serLic.Value;
				this._licenseList.Add(license);
			} catch (InvalidLicenseException ex) {
				BusinessDomain.FeedbackProvider.TrackEvent("License", String.Format("One file has a malformed license: {0}", ex), null);

				// And delete it
				try {
					// A read-only attribute would make File.Delete fail, so that flag is cleared
					// first. Every other attribute is kept.
					var attributes = File.GetAttributes(serLic.Key);
					if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
						File.SetAttributes(serLic.Key, attributes & ~FileAttributes.ReadOnly);
					}

					// Any error during deletion is swallowed, so one unremovable file does not
					// stop the remaining licenses from loading.
					File.Delete(serLic.Key);
				} catch (Exception) {
				}
			} catch (Exception ex) {
				BusinessDomain.FeedbackProvider.TrackEvent("License", String.Format("Unknown reason of a bad license: {0}", ex), null);
			}
		}
	}

	/// <summary>
	/// Parses licenses supplied directly as bytes, with no file behind them. FileName stays unset,
	/// so a later delete attempt on such a license fails and that failure is swallowed. Each
	/// failure is stored for GetLoadErrors instead of ending the loop.
	/// </summary>
	internal LicenseManager(IEnumerable<Byte[]> serializedLicenses) {
		foreach (Byte[] serLic in serializedLicenses) {
			try {
				this._licenseList.Add(Parse(serLic));
			} catch (InvalidLicenseException ex) {
				this._inputExceptions.Add(ex);
				BusinessDomain.FeedbackProvider.TrackEvent("License", String.Format("The inserted license is malformed: {0}", ex), null);
			} catch (Exception ex) {
				this._inputExceptions.Add(ex);
				BusinessDomain.FeedbackProvider.TrackEvent("License", String.Format("Unknown reason of a bad license: {0}", ex), null);
			}
		}
	}

	/// <summary>
	/// Returns the live internal list rather than a copy. Changes made by the caller affect what
	/// pruning and the lookups see.
	/// </summary>
	internal IList<License> GetLicenses() {
		return this._licenseList;
	}

	internal IList<Exception> GetLoadErrors() {
		return this._inputExceptions;
	}

	private static String[] _productData;
	private static String _productDataHash;

	/// <summary>
	/// Gathers the hardware data once and caches it. A null or empty result is treated as missing,
	/// so an empty array triggers another probe on the next call.
	/// </summary>
	private static String[] GetProdData() {
		if (LicenseManager._productData == null || LicenseManager._productData.Length == 0) {
			LicenseManager._productData = LicenseManager.GetProcessorInfo();
		}
		return LicenseManager._productData;
	}

	/// <summary>
	/// Caches the machine fingerprint. CreateHash is called with index -1, so the XOR key comes
	/// from the first network interface's address, and the data comes from GetProdData.
	/// </summary>
	private static String GetProductDataHash() {
		if(String.IsNullOrEmpty(LicenseManager._productDataHash)) {
			LicenseManager._productDataHash = CreateHash(-1, null);
		}
		return LicenseManager._productDataHash;
	}

	/// <summary>
	/// Runs in two passes. The first removes duplicates that share a Code. The second drops
	/// licenses whose validity or updates period has lapsed. Every removal also tries to delete the
	/// backing file.
	/// </summary>
	internal void PruneLicenses() {

		// The loop walks backwards because removals shrink the list. A license with a unique Code
		// is skipped.
		for (Int32 idx2 = this._licenseList.Count - 1; idx2 >= 0; idx2--) {
			String testLicHash = this._licenseList[idx2].Code;
			List<License> equalLicenses = this._licenseList.FindAll(x => x.Code == testLicHash);
			if (equalLicenses.Count == 1) {
				continue;
			}

			// Only copies whose status is Ok compete to be kept. If none of them is Ok, every
			// duplicate is left alone.
			List<License> desktopLicenses = equalLicenses.FindAll(x => LicenseExtensions.GetLicenseStatus(x) == LicenseStatus.Ok);
			if (desktopLicenses.Count == 0) {
				continue;
			}

			// "update" the latest, the rest are deleted
			License latestDesktopLicense = null;
			// Keeps the copy with the latest UpdatesUntil, and the first one wins ties. A null
			// UpdatesUntil compares false in both directions. A null candidate therefore never
			// replaces the current pick, and a null pick is never replaced.
			foreach (License license in desktopLicenses) {
				if (latestDesktopLicense != null) {
					if (!(latestDesktopLicense.UpdatesUntil < license.UpdatesUntil)) {
						continue;
					}
				}

				latestDesktopLicense = license;
			}

			// All other copies with the same Code are removed, including those whose status is not
			// Ok.
			foreach (License license in equalLicenses) {
				if (license == latestDesktopLicense) {
					continue;
				}

				BusinessDomain.FeedbackProvider.TrackEvent("License", String.Format("Deleting repeated license {0} because is older than {1}", license.Code, latestDesktopLicense?.Code), null);

				// Delete it
				try {
					File.Delete(license.FileName);
				} catch (Exception) {
				}

				this._licenseList.Remove(license);
			}

			// Several entries may have been removed, so the index is clamped to stay inside the
			// list before the next step down.
			idx2 = Math.Min(idx2, this._licenseList.Count - 1);
		}

		// Runs backwards so that RemoveAt does not shift entries still waiting to be checked.
		for (Int32 idx = this._licenseList.Count - 1; idx >= 0; idx--) {
			License license = this._licenseList[idx];

			// Check for expiry date
			if (license.ValidUntil != null && (license.ValidUntil.Value.AddDays(7) < DateTime.UtcNow || license.ValidUntil.Value.AddDays(7) < BusinessDomain.ApplicationVersionDate)) {

				// ValidUntil gets a 7-day grace period. The license is removed when that moment is
				// earlier than either the current UTC time or the application's version date. The
				// second test drops it even if the clock is set back.
				BusinessDomain.FeedbackProvider.TrackEvent("License", String.Format("License {0} invalid for updates until {1}. UTC Current date {2}, App Published date {3}", license.Code, license.ValidUntil.Value.ToShortDateString(), DateTime.UtcNow, BusinessDomain.ApplicationVersionDate), null);

				// Delete it
				try {
					File.Delete(license.FileName);
				} catch (Exception) {
				}

				this._licenseList.RemoveAt(idx);
				continue;

			}

			// Check for updates expiry date
			if (license.UpdatesUntil != null && (license.UpdatesUntil.Value.AddMonths(18) < DateTime.UtcNow || license.UpdatesUntil.Value.AddMonths(18) < BusinessDomain.ApplicationVersionDate)) {

				// UpdatesUntil gets an 18-month grace period, checked the same way: a license
				// whose updates period ended 19 months before the current version date is removed.
				BusinessDomain.FeedbackProvider.TrackEvent("License", String.Format("License {0} invalid for updates until {1}. UTC Current date {2}, App Published date {3}", license.Code, license.UpdatesUntil.Value.ToShortDateString(), DateTime.UtcNow, BusinessDomain.ApplicationVersionDate), null);

				// Delete it
				try {
					File.Delete(license.FileName);
				} catch (Exception) {
				}

				this._licenseList.RemoveAt(idx);
			}
		}
	}

	/// <summary>
	/// Expects this layout: byte 0 is the key version, the next SignLength bytes are the signature,
	/// and the rest is the signed payload. For a 300-byte input and a SignLength of 100, the
	/// signature is bytes 1 to 100 and the payload is the remaining 199 bytes.
	/// </summary>
	private static License Parse(Byte[] serLic) {
		if (serLic == null) {
			throw new ArgumentNullException("serializedLicense");

		}
		if (serLic.Length < 0x01) {
			throw new InvalidLicenseException();
		}

		Byte keyVersion = serLic[0x00];
		if (!LicenseManager.KeyDefs.ContainsKey(keyVersion)) {
			//Bad magic!
			throw new InvalidLicenseException();
		}

		RSAKeyInfo keyInfo = LicenseManager.KeyDefs[keyVersion];

		// A blob that is exactly 1 + SignLength bytes long passes this check and yields an empty
		// payload. The signature check must then reject it.
		if ((serLic.Length) < (keyInfo.SignLength + 0x01)) {
			throw new InvalidLicenseException();
		}

		Byte[] signature = new Byte[keyInfo.SignLength];

		Byte[] licData = new Byte[serLic.Length - keyInfo.SignLength - 0x01];

		for (Int32 idx = 0x01; idx < (keyInfo.SignLength + 0x01); idx++) {
			signature[idx - 0x01] = serLic[idx];
		}

		for (Int32 idx = keyInfo.SignLength + 0x01; idx < serLic.Length; idx++) {
			licData[idx - keyInfo.SignLength - 0x01] = serLic[idx];
		}

		// The signature covers only the payload. It is verified with SHA-1 against the key chosen
		// by the version byte, and nothing is deserialized until it matches.
		using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider(keyInfo.KeySize)) {
			provider.FromXmlString(keyInfo.XmlKey);

			//Signature Verification
			if (!provider.VerifyData(licData, "SHA1", signature)) {
				throw new InvalidLicenseException();
			}
		}

		License licenseData = null;
		// Both formats gunzip the payload first. Version 1 decodes it as UTF-16 text and reads
		// XML. Version 2 decodes it as UTF-8 and reads JSON. Any other version leaves the result
		// null, which is then rejected.
		if (keyInfo.Version == 0x01) {
			XmlSerializer serializer = new XmlSerializer(typeof(License));
			using (StringReader tr = new StringReader(new UnicodeEncoding().GetString(DataHelper.GUnZip(licData)))) {
				licenseData = (License)serializer.Deserialize(tr);
			}
		} else if (keyInfo.Version == 0x02) {
			licenseData = JsonConvert.DeserializeObject<License>(Encoding.UTF8.GetString(DataHelper.GUnZip(licData)));
		}

		// A license must carry an IssuedDate. If its key has an expiration date, the license must
		// have been issued on or before that date.
		if (licenseData == null || licenseData.IssuedDate == null || (keyInfo.ExpirationDate != null && licenseData.IssuedDate > keyInfo.ExpirationDate.Value)) {
			throw new InvalidLicenseException();
		}

		return licenseData;
	}

	/// <summary>
	/// Only type 1 has a machine ID. Every other value yields an empty string.
	/// </summary>
	internal static String GetMachineIdByType(int value) {
		switch (value) {
			case 0x01:
				return LicenseManager.GetProductDataHash();
			default:
				return String.Empty;
		}
	}

	/// <summary>
	/// Type 1 joins the hardware data with " // " for display. That is a different separator from
	/// the " - " that CreateHash hashes.
	/// </summary>
	internal static String GetSystemInfoText(Int32 value) {
		switch (value) {
			case 0x00:
				return String.Empty;
			case 0x01:
				return String.Join(" // ", LicenseManager.GetProdData());
			default:
				return String.Empty;
		}
	}

	/// <summary>
	/// Tries the base name first, then the names with suffixes _1 through _99. After 100 attempts
	/// it returns the _99 path even if that file already exists.
	/// </summary>
	internal static String GetUniqueLicenseFilePath() {

		String file;
		Int32 idxAux = 0;
		do {
			file = Path.Combine(StoragePaths.CommonAppDataFolder, String.Format(Warehouse.Sync.Tools.Resources.File_Msg_LicenseFile, idxAux == 0 ? String.Empty : "_" + idxAux));
			idxAux++;
		} while (File.Exists(file) && idxAux < 100);

		return file;
	}

	/// <summary>
	/// Only an Ok response, which the OK button gives for the one product name that shows it, goes
	/// on to track the click and open the contact page. Cancel and closing the dialog simply
	/// return.
	/// </summary>
	internal static void ShowErrorDialog(String prefix) {
		using (MessageError msg = new MessageError(prefix + LicenseManager.GetTrialNotice(), ErrorSeverity.Warning)) {
			if (DataHelper.ProductName == "Warehouse Manager") {
				msg.Buttons = MessageButtons.OKCancel;
				msg.SetButtonText(MessageButtons.OK, Translator.GetString("Check Updates", null));
			} else {
				msg.Buttons = MessageButtons.Cancel;
			}

			msg.SetButtonText(MessageButtons.Cancel, Translator.GetString("Continue as demo mode", null));

			Gtk.ResponseType result = msg.Run();
			if(result != Gtk.ResponseType.Ok) {
				return;
			}

			BusinessDomain.FeedbackProvider.TrackEvent("Click link", "Contact with developer", null);

			String emailUrl = "https://support.example/en/contact";
			// The contact page's language follows the current thread culture's two-letter code.
			if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower() == "es") {
				emailUrl = emailUrl.Replace("en", "es");
			}
			ComponentHelper.OpenUrlInBrowser(emailUrl);
		}
	}

	/// <summary>
	/// Products other than the named one get no notice. For that one, the text is built from
	/// translated contact resources and starts with a blank line so it can be appended to another
	/// message.
	/// </summary>
	internal static String GetTrialNotice() {
		if(DataHelper.ProductName != "Warehouse Manager") {
			return String.Empty;
		}

		return "\n\n" + String.Format(Translator.GetString("To obtain a serial number write to {0}\nor ask it directly to {1} ({2}) at {3}.", null), " // " + Translator.GetString(Resources.Info_Contact, null), Translator.GetString(Resources.Info_ContactName, null), Resources.Info_ExtensionDet, Translator.GetString(Resources.Info_ContactPhone, null));

	}

	/// <summary>
	/// Returns nothing once the expiry date is already in the past according to BusinessDomain.Now.
	/// </summary>
	internal static String GetExpiryNotice(DateTime expDate) {
		if(DataHelper.ProductName != "Warehouse Manager" || BusinessDomain.Now > expDate) {
			return String.Empty;
		}

		return "\n\n" + String.Format(Translator.GetString("A subscription serial number expires: {0}", null), BusinessDomain.GetFormattedDate(expDate));
	}

	/// <summary>
	/// Only serials that begin with '3' are checked. Every other serial, like an empty one, counts
	/// as NoLicense.
	/// </summary>
	internal static LicenseStatus ValidateKey(String serial, String[] productData) {
		if (String.IsNullOrEmpty(serial)) {
			return LicenseStatus.NoLicense;
		}

		if (serial[0] == '3') {
			return LicenseManager.VerifySusbcriptionKey(serial, productData);
		}

		return LicenseStatus.NoLicense;
	}

	private static LicenseStatus VerifySusbcriptionKey(String serial, String[] productData) {
		// The second character's position in List_AlpNum recovers the XOR index that CreateHash
		// put into the serial. If the character is missing from the list, the index is -1, and
		// CreateHash then derives the index from the network interface instead.
		Int32 idx = Resources.List_AlpNum.IndexOf(serial.Substring(0x01, 0x01), StringComparison.Ordinal);

		try {
			// Compares first against the given data, or against the cached data when productData
			// is null. Only in the null case does it also try every candidate set from
			// GetProdList, so a match on any one disk is enough.
			if (serial == CreateHash(idx, productData)) {
				return LicenseStatus.Ok;
			}

			if (productData == null) {
				foreach (String[] data in LicenseManager.GetProdList()) {
					if (serial == CreateHash(idx, data)) {
						return LicenseStatus.Ok;
					}
				}
			}

			return LicenseStatus.MismatchSerialNo;
		} catch (Exception ex) {
			ErrorHandling.LogException(ex, severity: ErrorSeverity.Error);
			return LicenseStatus.Error;
		}
	}


	/// <summary>
	/// Builds a serial: an MD5 of the joined data, XORed with an index, rendered in the List_AlpNum
	/// alphabet, with the index's own character embedded. The same data and the same index always
	/// give the same string.
	/// </summary>
	private static String CreateHash(Int32 idx, String[] productData) {
		String data = String.Join(" - ", productData ?? LicenseManager.GetProdData());
		Byte[] result;
		using (MD5 md5Hash = MD5.Create()) {
			result = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(data));
		}
		if (idx < 0) {
			NetworkInterface[] networkInterfaces;
			try {
				networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
			} catch (Exception) {
				networkInterfaces = new NetworkInterface[] { };
			}

			if (networkInterfaces.Length == 0) {
				//This way should use a fixed value
				idx = (Byte)Resources.List_AlpNum.IndexOf(Resources.Resources_Undefined, StringComparison.Ordinal);
			} else {
				// Only the first interface counts. Its address bytes are XORed together and
				// reduced modulo 36. For example, bytes 0x12 and 0x34 give 0x26, which is 38, and
				// 38 % 36 is 2.
				Byte[] macAddress = networkInterfaces[0].GetPhysicalAddress().GetAddressBytes(); //Could be 6 or 8
				Byte xored = 0;
				foreach (Byte macBytes in macAddress) {
					xored = (Byte)(xored ^ macBytes);
				}
				idx = (Byte)(xored % 36);
			}
		}

		// Every hash byte is XORed with the index, so the index changes the whole serial and not
		// just the embedded character.
		for(Int32 idx2 = 0; idx2 < result.Length; idx2++) {
			result[idx2] = (Byte)(result[idx2] ^ idx);
		}


		// The first two characters of the formatted text are dropped before being placed into the
		// serial format.
		var presString = Str.ToFormattedStringOld(result, Resources.List_AlpNum);

		return String.Format(Resources.Format_HashCodeSerial, Resources.Resources_Zero, Resources.List_AlpNum[idx], presString.Substring(0x02));
	}


	/// <summary>
	/// Windows and Unix use their own probes. Every other platform reads /proc files and a
	/// resource-defined command.
	/// </summary>
	private static String[] GetProcessorInfo() {
		switch (PlatformHelper.Platform) {
			case PlatformTypes.Windows:
				return LicenseManager.GetProcessorInfoWindows();
			case PlatformTypes.Unix:
				return LicenseManager.GetProcessorInfoUnix();
			default:
				return LicenseManager.GetProcessorInfoInvariable();
		}
	}

	/// <summary>
	/// Uses WMI to collect the baseboard serials, without duplicates, and one record per disk drive
	/// with its size, a USB flag and its interface text. Drives that report capability value 7 are
	/// skipped, and so are drives without a Size.
	/// </summary>
	private static void GetBasicDataWindows(out List<String> listToFill, out List<Tuple<UInt64, Boolean, String>> storageToFill) {

		listToFill = new List<String>();
		storageToFill = new List<Tuple<UInt64, Boolean, String>>();

		PropertyData pd;

		ManagementObjectSearcher ms = new ManagementObjectSearcher();
		ms.Query = new ObjectQuery("SELECT BaseBoard FROM Win32_BaseBoard");

		Dictionary<String, String> serials = new Dictionary<String, String>();
		foreach (ManagementObject mo in ms.Get()) {
			pd = mo.Properties["SerialNumber"];
			if (pd.Value == null) {
				continue;
			}
			String serial = pd.Value.ToString().Trim();
			if (!serials.ContainsKey(serial)) {
				serials.Add(serial, serial);
			}
		}
		listToFill.AddRange(serials.Keys);

		ms.Query = new ObjectQuery("SELECT * FROM Win32_DiskDrive");
		foreach (ManagementObject mo in ms.Get()) {

			pd = mo.Properties["CapabilitiesEx"];
			if (pd.Value != null && ((UInt16[])pd.Value).Any(x => x == (UInt16)7)) {
				continue;
			}

			Boolean isUsb = false;
			String possInfo = null;

			pd = mo.Properties["InterfaceType"];
			if (pd.Value != null) {
				possInfo = (String)pd.Value;
				// A drive counts as USB when its interface type contains "USB". If not, its PNP
				// device ID is checked for "USB".
				if (possInfo == null || possInfo.Contains("USB")) {
					isUsb = true;
				}
			}

			if (!isUsb) {
				pd = mo.Properties["PNPDeviceID"];
				if (pd.Value != null && ((String)pd.Value).Contains("USB")) {
					isUsb = true;
				}
			}

			pd = mo.Properties["Size"];
			if (pd.Value != null) {
				storageToFill.Add(new Tuple<UInt64, Boolean, String>((UInt64)pd.Value, isUsb, possInfo ?? String.Empty));
			}
		}
	}

	/// <summary>
	/// Converts bytes to gibibytes, rounded to two decimals and written with the invariant culture
	/// so the hash does not depend on the locale. For example, 500107862016 bytes becomes "465.76".
	/// </summary>
	private static String ProcInfoStorageFromStorage(UInt64 size) {
		return Math.Round(size / Math.Pow(1024l, 0x03l), 0x02, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
	}


	/// <summary>
	/// Only Windows produces several candidate sets. On other platforms a fresh probe is returned
	/// as the single candidate.
	/// </summary>
	private static List<String[]> GetProdList() {
		if (PlatformHelper.Platform == PlatformTypes.Windows) {
			return LicenseManager.GetProdListWin();
		}

		return new List<String[]> { LicenseManager.GetProcessorInfo() };
	}

	/// <summary>
	/// Builds one candidate per disk: the baseboard serials followed by that disk's size. Any of
	/// these may match a serial. With no disks, it falls back to the regular probe.
	/// </summary>
	private static List<String[]> GetProdListWin() {
		List<String[]> storageSerialNoList = new List<String[]>();
		List<String> targetList;
		List<Tuple<UInt64, Boolean, String>> storages;

		LicenseManager.GetBasicDataWindows(out targetList, out storages);

		foreach (Tuple<UInt64, Boolean, String> storage in storages) {
			List<String> actualSerialList = new List<String>(targetList);

			actualSerialList.Add(LicenseManager.ProcInfoStorageFromStorage(storage.Item1));
			storageSerialNoList.Add(actualSerialList.ToArray());
		}

		if (storageSerialNoList.Count == 0) {
			storageSerialNoList.Add(LicenseManager.GetProcessorInfo());
		}

		return storageSerialNoList;
	}

	/// <summary>
	/// Collects the machine ID and the size of the disk that holds the home directory. Any failure
	/// is logged and the data gathered so far is returned, which can be just the machine ID or
	/// nothing at all.
	/// </summary>
	private static String[] GetProcessorInfoUnix() {
		List<String> listToFill = new List<String>();
		Process process;
		Match match;
		String temp;

		try {
			using (process = new Process()) {
				process.StartInfo.FileName = "cat";
				process.StartInfo.Arguments = "/etc/machine-id";
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardOutput = true;
				process.Start();
				String output = process.StandardOutput.ReadToEnd();
				// NUL characters are stripped, but the trailing newline stays and becomes part of
				// the hashed text. Changing this would alter every fingerprint.
				output = output.Replace(((Char)0).ToString(), String.Empty);
				process.WaitForExit(1000);
				listToFill.Add(output);
			}

			using (Process process2 = new Process()) {
				process2.StartInfo.FileName = "df";
				process2.StartInfo.Arguments = "--output=target ~/";
				process2.StartInfo.UseShellExecute = false;
				process2.StartInfo.RedirectStandardOutput = true;
				process2.Start();
				String dfOutput = process2.StandardOutput.ReadToEnd();

				process2.WaitForExit(1000);

				using (Process process3 = new Process()) {
					process3.StartInfo.FileName = "fdisk";
					// df reports the mount that holds the home directory. A resource pattern pulls
					// the device from that output, and fdisk then lists its size.
					process3.StartInfo.Arguments = "-l -o Device,Type,Size,Sectors " + Regex.Match(dfOutput, Resources.DegPat, RegexOptions.IgnoreCase).Groups[1].Value;
					process3.StartInfo.UseShellExecute = false;
					process3.StartInfo.RedirectStandardOutput = true;
					process3.Start();
					temp = process3.StandardOutput.ReadToEnd();

					process3.WaitForExit(1000);

				}
			}

			String parsedSize = null;
			// Tries two resource patterns in turn to find the size. If neither matches, no size
			// entry is added.
			match = Regex.Match(temp, Resources.RegExp1);
			if (match.Success) {
				parsedSize = match.Groups[1].Value;
			} else {
				match = Regex.Match(temp, Resources.RegExp2);
				if (match.Success) {
					parsedSize = match.Groups[1].Value;
				}
			}

			if (parsedSize != null) {

				Double sizeD = Double.Parse(parsedSize, CultureInfo.InvariantCulture);
				// Divides by 1024 cubed and rounds to two decimals, using the same rule as the
				// Windows size conversion.
				sizeD = Math.Round(sizeD / Math.Pow(1024l, 0x03), 0x02, MidpointRounding.AwayFromZero);

				listToFill.Add(sizeD.ToString(CultureInfo.InvariantCulture));
			}
		} catch (Exception ex) {
			ErrorHandling.LogException(ex, severity: ErrorSeverity.Critical);
		}

		return listToFill.ToArray();
	}

	/// <summary>
	/// Takes the serial lines from /proc/cpuinfo, or else a combination of two other cpuinfo
	/// fields. It then adds the size of a root device found by running a command, using
	/// /proc/partitions.
	/// </summary>
	private static String[] GetProcessorInfoInvariable() {

		Match match;

		List<String> listToFill = new List<String>();

		if (File.Exists("/proc/cpuinfo")) {
			String[] lines = File.ReadAllLines("/proc/cpuinfo");
			Dictionary<String, String> allSerials = new Dictionary<String, String>();
			String posMachineId = null;
			String posCpu = null;
			foreach (String line in lines) {
				Int32 idxAux = line.IndexOf(Resources.File_Proc_Serial, StringComparison.Ordinal);
				if (idxAux >= 0) {
					// Skips the whitespace and colons after the marker to find where the value
					// starts. If the line holds no such character, the value keeps the marker
					// text.
					for (Int32 iAux = idxAux + 10; iAux < line.Length; iAux++) {
						if (!Char.IsWhiteSpace(line[iAux]) && line[iAux] != ':') {
							idxAux = iAux;
							break;
						}
					}
					String possSerial = line.Substring(idxAux).Trim();
					if (!allSerials.ContainsKey(possSerial)) {
						allSerials.Add(possSerial, possSerial);
					}
				} else {
					if (posMachineId == null && line.StartsWith(Resources.File_Proc_PossSer, StringComparison.Ordinal)) {
						posMachineId = line.Substring(line.IndexOf(':') + 0x01).Trim();
					}
					if (posCpu == null && line.StartsWith(Resources.File_Proc_PossCpu, StringComparison.Ordinal)) {
						posCpu = line.Substring(line.IndexOf(':') + 0x01).Trim();
					}
				}

			}
			// Serial lines take priority. The combined fallback is used only when both fields were
			// found.
			if (allSerials.Count > 0) {
				listToFill.AddRange(allSerials.Keys);
			} else if (posMachineId != null && posCpu != null) {
				listToFill.Add(Resources.File_Proc_AppSer_1 + posMachineId + Resources.File_Proc_AppSer_2 + posCpu);
			}

		}

		// These names stay the default targets if the command fails or none of its patterns match.
		String[] target = new String[] { Resources.Device_Name, "Resource is read-only" };

		try {
			using (Process process = new Process()) {
				process.StartInfo.FileName = Resources.Info_Command;
				process.StartInfo.Arguments = Resources.Info_RootDev;
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardOutput = true;
				process.Start();
				String output = process.StandardOutput.ReadToEnd();
				process.WaitForExit(1000);

				// The patterns are tried in a fixed order, and the first match sets the single
				// device name to look for.
				match = Regex.Match(output, Resources.PattDeg2);
				if (match.Success) {
					target = new String[] { match.Groups[1].Value };
				} else {
					match = Regex.Match(output, Resources.PattDeg1);
					if (match.Success) {
						target = new String[] { match.Groups[1].Value };
					} else {
						match = Regex.Match(output, Resources.PattDeg3);
						if (match.Success) {
							target = new String[] { match.Groups[1].Value };
						}
					}

				}
			}
		} catch (Exception) {
		}

		if (File.Exists("/proc/partitions")) {
			foreach (String p in File.ReadAllLines("/proc/partitions")) {
				String[] p2 = p.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (p2.Length != 4) {
					continue;
				}

				// A line qualifies when its fourth field equals a target name. The third field, a
				// count of 1 KiB blocks, is divided by 1048576 to give gibibytes; for example,
				// 488386584 becomes 465.76. Only the first match is used.
				if (!target.All(x => x != p2[3].Trim()) && Int64.TryParse(p2[2], out Int64 size)) {
					listToFill.Add(Math.Round(size / 1048576.0D, 0x02, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture));
					break;
				}
			}
		}

		return listToFill.ToArray();
	}




	/// <summary>
	/// Conditions are evaluated in order, so a lock is attempted only on licenses that already
	/// qualify by type and status. Enumeration stops at the first lock that succeeds.
	/// </summary>
	internal License GetActiveLicense(Boolean desktop) {
		return this._licenseList.FirstOrDefault(x => (LicenseExtensions.IsSubscriptionType(x) || LicenseExtensions.IsLimitedType(x) || LicenseExtensions.CheckUsageLimits(x)) && LicenseExtensions.GetLicenseStatus(x) == LicenseStatus.Ok && LicenseExtensions.TryAcquireLicenseLock(x));
	}

	internal License GetTrialLicense() {
		return this._licenseList.FirstOrDefault(x => {
			if (LicenseExtensions.IsSubscriptionType(x) || LicenseExtensions.IsLimitedType(x)) {
				if (LicenseExtensions.GetLicenseStatus(x) == LicenseStatus.Ok) {
					return LicenseExtensions.TryAcquireLicenseLock(x);
				}
			}
			return false;
		});
	}

	internal License GetUpdateLicense() {
		return this._licenseList.FirstOrDefault(x => LicenseExtensions.IsLimitedType(x) && LicenseExtensions.GetLicenseStatus(x) == LicenseStatus.Ok && LicenseExtensions.TryAcquireLicenseLock(x));
	}

	internal License GetSubscriptionLicense() {
		return this._licenseList.FirstOrDefault(x => LicenseExtensions.IsPremiumType(x) && LicenseExtensions.GetLicenseStatus(x) == LicenseStatus.Ok && LicenseExtensions.TryAcquireLicenseLock(x));
	}

	internal License GetLifetimeLicense() {
		return this._licenseList.FirstOrDefault(x => LicenseExtensions.IsProfessionalType(x) && LicenseExtensions.GetLicenseStatus(x) == LicenseStatus.Ok && LicenseExtensions.TryAcquireLicenseLock(x));
	}

	/// <summary>
	/// Counts qualifying licenses only until the target is reached. With a count of 0, it returns
	/// true only if at least one license qualifies, since the check follows the first increment.
	/// </summary>
	internal Boolean HasMinimumLicenses(Int32 count) {

		Int32 found = 0;
		foreach (License license in this._licenseList.Where(x => LicenseExtensions.IsLimitedType(x) && LicenseExtensions.GetLicenseStatus(x) == LicenseStatus.Ok && LicenseExtensions.TryAcquireLicenseLock(x))) {
			found++;
			if (found >= count) {
				return true;
			}
		}
		return false;
	}

	internal License GetPremiumLicense() {
		return this._licenseList.FirstOrDefault(x => LicenseExtensions.CheckUsageLimits(x) && LicenseExtensions.GetLicenseStatus(x) == LicenseStatus.Ok && LicenseExtensions.TryAcquireLicenseLock(x));
	}
}
