/*
 * Loads signed license blobs, verifies them, prunes them and picks one, and builds hardware-bound
 * activation codes. Each blob's first byte selects a KeyInfos entry, which sets the signature
 * length, the RSA key, the payload format (XML or JSON) and a cap on the issue date. Instances
 * hold the parsed licenses. ClearRedundantLicenses then drops duplicates and stale ones, and the
 * Get*License methods return the first valid license of a tier that SetLicenseInUse accepts. The
 * static side collects platform hardware strings into a cache, hashes them with MD5 and XORs the
 * hash with a shake byte to form an activation code. CheckHardwareCC rebuilds that code from
 * current or alternative hardware and compares it with a challenge.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Licensing
{
	internal class LicenseHelper
	{
		/// <summary>
		/// Parsed licenses in load order; the Get*License methods scan it front to back, so an
		/// earlier entry wins over a later one of the same tier.
		/// </summary>
		private readonly List<License> _licenses = new List<License>();
		/// <summary>
		/// Filled only by the byte-array constructor; the file-based constructor reports failures
		/// through TrackEvent instead.
		/// </summary>
		private readonly List<Exception> _errors = new List<Exception>();
		/// <summary>
		/// Keyed by the first byte of a serialized license; a byte with no entry makes GetLicense
		/// reject the blob.
		/// </summary>
		private static readonly Dictionary<int, RSAKeyInfo> KeyInfos;
		/// <summary>
		/// Cached per process; the cache is refilled whenever it is null or empty, so a platform
		/// query that returned nothing is retried on the next call.
		/// </summary>
		private static string[] _hardware;
		/// <summary>
		/// Cached result of GetActivationCode(-1, null), where the shake byte comes from the first
		/// network interface.
		/// </summary>
		private static string _activationCode;

		static LicenseHelper()
		{
			// Entries with Version 1 carry XML payloads and entries with Version 2 carry JSON. An
			// RSA signature is as long as the key's modulus, so 1024-bit keys go with 128-byte
			// signatures and 2048-bit keys with 256-byte ones. A null expiration places no limit
			// on IssuedDate.
			KeyInfos = new Dictionary<int, RSAKeyInfo>
			{
				{1, new RSAKeyInfo(1, 128, 1024, t.eo(1045604323), new DateTime(2010, 7, 1))},
				{2, new RSAKeyInfo(1, 128, 1024, t.eo(1045604089), new DateTime(2011, 7, 1))},
				{3, new RSAKeyInfo(1, 128, 1024, t.eo(1045603839), new DateTime(2012, 7, 1))},
				{4, new RSAKeyInfo(1, 128, 1024, t.eo(1045603573), new DateTime(2013, 7, 1))},
				{5, new RSAKeyInfo(1, 128, 1024, t.eo(1045603211), null)},
				{6, new RSAKeyInfo(2, 256, 2048, t.eo(1045602945), new DateTime(2018, 12, 31))},
				{7, new RSAKeyInfo(2, 256, 2048, t.eo(1045602411), new DateTime(2020, 12, 31))},
				{8, new RSAKeyInfo(2, 256, 2048, t.eo(1045601845), new DateTime(2022, 12, 31))},
				{9, new RSAKeyInfo(2, 256, 2048, t.eo(1045601695), null)},
			};
		}

		internal LicenseHelper()
		{
			// Keys are used as file paths below, both for FileName and for deleting a rejected
			// file.
			IDictionary<string, byte[]> licData = BusinessDomain.GetLicenseData().ToDictionary(kv => kv.Key, kv => kv.Value);
			foreach (var kv in licData)
			{
				try
				{
					// GetLicense throws InvalidLicenseException for a bad layout, a bad signature
					// or a bad payload. FileName and Serialized are set only in this constructor.
					License lic = GetLicense(kv.Value);
					lic.FileName = kv.Key;
					lic.Serialized = kv.Value;
					_licenses.Add(lic);
				}
				catch (InvalidLicenseException ex)
				{
					BusinessDomain.FeedbackProvider.TrackEvent(t.eo(1045601145), string.Format(t.eo(1045601104), ex), null);
					// dump license file
					try
					{
						// File.Delete throws on a read-only file, so the read-only attribute is
						// cleared first; any failure is swallowed and the file stays.
						FileAttributes attributes = File.GetAttributes(kv.Key);
						if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
						{
							File.SetAttributes(kv.Key, attributes & ~FileAttributes.ReadOnly);
						}
						File.Delete(kv.Key);
					}
					catch (Exception)
					{
					}
				}
				catch (Exception ex)
				{
					// Other exceptions, such as ArgumentNullException for a null blob, are only
					// tracked, and the file is kept.
					BusinessDomain.FeedbackProvider.TrackEvent(t.eo(1045601145), string.Format(t.eo(1045601195), ex), null);
				}
			}
		}

		/// <summary>
		/// Parses in-memory blobs without touching the disk, so FileName stays unset and each
		/// failure is kept in ParsingErrors for the caller.
		/// </summary>
		internal LicenseHelper(IEnumerable<byte[]> licFiles)
		{
			foreach (byte[] licSerialized in licFiles)
			{
				try
				{
					_licenses.Add(GetLicense(licSerialized));
				}
				catch (InvalidLicenseException ex)
				{
					_errors.Add(ex);
					BusinessDomain.FeedbackProvider.TrackEvent(t.eo(1045601145), string.Format(t.eo(1045601264), ex), null);
				}
				catch (Exception ex)
				{
					_errors.Add(ex);
					BusinessDomain.FeedbackProvider.TrackEvent(t.eo(1045601145), string.Format(t.eo(1045601195), ex), null);
				}
			}
		}

		internal IList<License> Licenses { get { return _licenses; } }

		internal IList<Exception> ParsingErrors { get { return _errors; } }

		private static string[] GetHardware()
		{
			if (_hardware == null || _hardware.Length == 0)
			{
				_hardware = GetHardwarePartialInfo();
			}
			return _hardware;
		}

		private static string GetActivationCodeInternal()
		{
			if (string.IsNullOrEmpty(_activationCode))
			{
				_activationCode = GetActivationCode(-1, null);
			}
			return _activationCode;
		}

		/// <summary>
		/// Runs two passes: the first keeps one valid license per Code, and the second removes
		/// licenses past their grace periods. Each removed license also has its file deleted, and
		/// deletion errors are ignored.
		/// </summary>
		internal void ClearRedundantLicenses()
		{
			// remove redundant
			for (int i = _licenses.Count - 1; i >= 0; i--)
			{
				// All licenses that share the Code at index i, including the one at i itself.
				List<License> redundant = _licenses.FindAll(delegate (License lic)
				{
					return lic.Code == _licenses[i].Code;
				});
				if (redundant.Count == 1)
				{
					continue;
				}
				List<License> valids = redundant.FindAll(lic => lic.GetLicenseValidity() == LicenseValidity.Valid);
				// A group with no valid member is left whole, so invalid duplicates are not pruned
				// on their own.
				if (valids.Count == 0)
				{
					continue;
				}
				License max = null;
				foreach (License lic in valids)
				{
					// The lifted comparison is false when either UpdatesUntil is null. For
					// example, valid copies with UpdatesUntil values of A and then B, where A < B,
					// keep B; a first valid copy with a null value is never replaced.
					if (max == null || (max.UpdatesUntil < lic.UpdatesUntil))
					{
						max = lic;
					}
				}
				foreach (License lic in redundant)
				{
					// Invalid members of the group are removed too, not only the weaker valid
					// ones.
					if (lic != max)
					{
						BusinessDomain.FeedbackProvider.TrackEvent(t.eo(1045601145), string.Format(t.eo(1045600819), lic.Code, max.Code), null);
						//dump
						try
						{
							File.Delete(lic.FileName);
						}
						catch (Exception)
						{
						}
						_licenses.Remove(lic);
					}
				}
				// Removals shrink the list, so i is clamped to keep _licenses[i] in range on the
				// next iteration.
				i = Math.Min(i, _licenses.Count - 1);
			}
			// dump expired licenses
			for (int i = _licenses.Count - 1; i >= 0; i--)
			{
				License lic = _licenses[i];
				// A license survives for seven days past ValidUntil, measured against both the
				// clock and the application's version date. Either check alone removes it.
				if (lic.ValidUntil != null &&
				    (lic.ValidUntil.Value.AddDays(7.0) < DateTime.UtcNow ||
				     lic.ValidUntil.Value.AddDays(7.0) <
				     BusinessDomain.ApplicationVersionDate))
				{
					BusinessDomain.FeedbackProvider.TrackEvent(t.eo(1045601145),
					                                           string.Format(t.eo(1045600868), lic.Code,
					                                                         lic.ValidUntil.Value.ToShortDateString(),
					                                                         DateTime.UtcNow, BusinessDomain.ApplicationVersionDate), null);
					//dump
					try
					{
						File.Delete(lic.FileName);
					}
					catch (Exception)
					{
					}
					_licenses.RemoveAt(i);
					continue;
				}
				// Updates get an 18-month grace period. For example, UpdatesUntil 19 months ago is
				// removed even when the version date is older, and 17 months ago is kept unless
				// the version date is more than 18 months past UpdatesUntil.
				if (lic.UpdatesUntil != null &&
				    (lic.UpdatesUntil.Value.AddMonths(18) < DateTime.UtcNow ||
				     lic.UpdatesUntil.Value.AddMonths(18) < BusinessDomain.ApplicationVersionDate))
				{
					BusinessDomain.FeedbackProvider.TrackEvent(t.eo(1045601145),
					                                           string.Format(t.eo(1045600924), lic.Code,
					                                                         lic.UpdatesUntil.Value.ToShortDateString(),
					                                                         DateTime.UtcNow, BusinessDomain.ApplicationVersionDate), null);
					//dump
					try
					{
						File.Delete(lic.FileName);
					}
					catch (Exception)
					{
					}
					_licenses.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Blob layout: byte 0 is the key id, the next SignLength bytes are the signature, and the
		/// rest is the gzipped payload. For example, a 300-byte blob with id 6 (SignLength 256)
		/// yields signature bytes 1–256 and a 43-byte payload from bytes 257–299.
		/// </summary>
		private static License GetLicense(byte[] licSerialized)
		{
			if (licSerialized == null)
			{
				throw new ArgumentNullException(t.eo(1045600560));
			}
			if (licSerialized.Length < 1)
			{
				throw new InvalidLicenseException();
			}
			int ver = licSerialized[0];
			if (!KeyInfos.ContainsKey(ver))
			{
				throw new InvalidLicenseException();
			}
			RSAKeyInfo info = KeyInfos[ver];
			byte[] sign = new byte[info.SignLength];
			// This guarantees that at least the signature follows the id byte; an empty payload
			// passes here and fails later at decompression or deserialization.
			if (licSerialized.Length < info.SignLength + 1)
			{
				throw new InvalidLicenseException();
			}
			byte[] toVerify = new byte[licSerialized.Length - info.SignLength - 1];
			for (int i = 1; i < info.SignLength + 1; i++)
			{
				sign[i - 1] = licSerialized[i];
			}
			for (int i = info.SignLength + 1; i < licSerialized.Length; i++)
			{
				toVerify[i - info.SignLength - 1] = licSerialized[i];
			}
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(info.KeySize))
			{
				rsa.FromXmlString(info.XmlKey);
				// The signature is checked over the still-compressed payload before any
				// decompression or deserialization takes place; the second argument names the hash
				// algorithm.
				if (!rsa.VerifyData(toVerify, t.eo(1045600549), sign))
				{
					throw new InvalidLicenseException();
				}
			}
			License license = null;
			if (info.Version == 1)
			{
				XmlSerializer xs = new XmlSerializer(typeof(License));
				// Version-1 payloads decode as UTF-16 (UnicodeEncoding) XML after gunzip, while
				// version-2 payloads below decode as UTF-8 JSON.
				using (StringReader sr = new StringReader((new UnicodeEncoding()).GetString(DataHelper.GUnZip(toVerify))))
				{
					license = (License)xs.Deserialize(sr);
				}
			}
			else if (info.Version == 2)
			{
				license = JsonConvert.DeserializeObject<License>((Encoding.UTF8.GetString(DataHelper.GUnZip(toVerify))));
			}
			// This also covers a Version with no branch above, which leaves license null. A key's
			// ExpirationDate retires it: a license issued after that date is refused even when its
			// signature verifies.
			if ((license == null) || (license.IssuedDate == null) || (info.ExpirationDate != null && license.IssuedDate > info.ExpirationDate.Value))
			{
				throw new InvalidLicenseException();
			}
			return license;
		}

		/// <summary>
		/// Hardware activation code.
		/// </summary>
		internal static string GetActivationCode(int challengeCodeType)
		{
			// Only type 1 is supported; the result is cached after the first call, so hardware
			// changes during a run do not show up.
			if (challengeCodeType == 1)
			{
				return GetActivationCodeInternal();
			}
			return string.Empty;
		}

		/// <summary>
		/// Activation code description.
		/// </summary>
		internal static string GetActivationDescription(int challengeCodeType)
		{
			if (challengeCodeType == 1)
			{
				// Returns the raw hardware strings that feed the hash, joined with a separator, so
				// they can be shown alongside the code.
				return string.Join(t.eo(1045606817), GetHardware());
			}
			return string.Empty;
		}

		/// <summary>
		/// Tries the bare name first and then names with a numbered suffix. For example, if the
		/// bare name and suffix 1 exist, suffix 2 is returned. After 100 attempts the last
		/// candidate is returned even if it exists.
		/// </summary>
		internal static string GetNewLicenseFileName()
		{
			string result;
			int i = 0;
			do
			{
				result =
					Path.Combine(
						StoragePaths.CommonAppDataFolder,
						string.Format(t.eo(1045600554), i == 0 ? string.Empty : (t.eo(1045600517) + i)));
				i++;
			} while (File.Exists(result) && i < 100);
			return result;
		}

		internal static void ShowLicenseLimitationWarning(string message)
		{
			using (MessageError mes = new MessageError((message + GetLicenseLimitationWarningAddon()), ErrorSeverity.Warning))
			{
				// The OK button and the link that follows are offered for only one product name;
				// other products get only Cancel.
				if (DataHelper.ProductName == t.eo(1045600525))
				{
					mes.Buttons = MessageButtons.OK | MessageButtons.Cancel;
					mes.SetButtonText(MessageButtons.OK, Translator.GetString(t.eo(1045600639)));
				}
				else
				{
					mes.Buttons = MessageButtons.Cancel;
				}
				mes.SetButtonText(MessageButtons.Cancel, Translator.GetString(t.eo(1045600621)));
				if (mes.Run() != Gtk.ResponseType.Ok)
				{
					return;
				}
				BusinessDomain.FeedbackProvider.TrackEvent(t.eo(1045600593), t.eo(1045600577), null);
				string url = t.eo(1045600684);
				// For one two-letter language, part of the URL is replaced before the browser
				// opens it.
				if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower() == t.eo(1045600756))
				{
					url = url.Replace(t.eo(1045600763), t.eo(1045600736));
				}
				ComponentHelper.OpenUrlInBrowser(url);
			}
		}

		internal static string GetLicenseLimitationWarningAddon()
		{
			// Other product names get no add-on, so the message passed to
			// ShowLicenseLimitationWarning stays unchanged.
			if (DataHelper.ProductName != t.eo(1045600525))
			{
				return string.Empty;
			}
			return t.eo(1045600725) + string.Format(Translator.GetString(t.eo(1045600732)),
								 t.eo(1045606817) + Translator.GetString(t.eo(1045600376)),
								 Translator.GetString(t.eo(1045600365)), t.eo(1045600344), Translator.GetString(t.eo(1045600437)));
		}

		internal static string GetBasicLicensePromotionMessage(DateTime promotionEnd)
		{
			// An empty string means no promotion: either the product differs or promotionEnd has
			// passed by BusinessDomain.Now.
			if (DataHelper.ProductName != t.eo(1045600525) || BusinessDomain.Now > promotionEnd)
			{
				return string.Empty;
			}
			return t.eo(1045600725) + string.Format(Translator.GetString(t.eo(1045600419)),
			                     BusinessDomain.GetFormattedDate(promotionEnd));
		}

		internal static LicenseValidity CheckHardwareCC(string challenge, string[] hwInfo = null)
		{
			if (string.IsNullOrEmpty(challenge))
			{
				return LicenseValidity.InvalidChallengeCodeType;
			}
			// Only challenges whose first character is '3' are checked; anything else is reported
			// as an invalid type rather than a mismatch.
			switch (challenge[0])
			{
				case '3':
					return CheckHardwareCC3(challenge, hwInfo);
				default:
					return LicenseValidity.InvalidChallengeCodeType;
			}
		}

		private static LicenseValidity CheckHardwareCC3(string challenge, string[] hwInfo)
		{
			// The second character is looked up in the same alphabet that GetActivationCode uses
			// to embed the shake byte, so the same XOR can be reproduced. The challenge needs at
			// least two characters, or Substring throws before the try block. A character not in
			// the alphabet gives -1, which GetActivationCode treats as "derive from the network
			// interface".
			int shakeVersion = t.eo(1045600484).IndexOf(challenge.Substring(1, 1), StringComparison.Ordinal);
			try
			{
				//use current hw
				if (challenge == GetActivationCode(shakeVersion, hwInfo))
				{
					return LicenseValidity.Valid;
				}
				if (hwInfo == null)
				{
					// With no caller-supplied hardware, alternative hardware sets are tried as
					// well. On Windows that means one set per adapter, so a code built with a
					// different adapter still matches.
					List<string[]> hwChanged = GetVirtualHw();
					foreach (var hwVariant in hwChanged)
					{
						if (challenge == GetActivationCode(shakeVersion, hwVariant))
						{
							return LicenseValidity.Valid;
						}
					}
				}
				return LicenseValidity.ChallengeCodeMismatch;
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex, null, ErrorSeverity.Fatal);
				return LicenseValidity.ChallengeCodeNotAvailable;
			}
		}

		private static string GetActivationCode(int shakeVersion, string[] hw)
		{
			// A copy is made so the cached _hardware array is never changed here.
			List<string> hardwares = new List<string>(hw ?? GetHardware());
			string s = string.Join(t.eo(1045600457), hardwares);
			byte[] bHash;
			using (MD5 md5Hash = MD5.Create())
			{
				bHash = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(s));
			}

			// A negative shakeVersion means one must be derived. It is the XOR of all bytes of the
			// first interface's physical address, modulo 36. For example, the bytes 00, 1A and 2B
			// XOR to 0x31 (49), and 49 % 36 is 13. With no interfaces, the index of a fixed
			// character in the alphabet is used instead.
			if (shakeVersion < 0)
			{
				NetworkInterface[] nis;
				try
				{
					nis = NetworkInterface.GetAllNetworkInterfaces();
				}
				catch (Exception)
				{
					nis = new NetworkInterface[0];
				}
				if (nis.Length == 0)
				{
					shakeVersion = (byte)t.eo(1045600484).IndexOf(t.eo(1045577745), StringComparison.Ordinal);
				}
				else
				{
					byte[] ba = nis[0].GetPhysicalAddress().GetAddressBytes();
					byte result = 0;
					foreach (byte b in ba)
					{
						result ^= b;
					}
					shakeVersion = (byte)(result % 36);
				}
			}
			for (int i = 0; i < bHash.Length; i++)
			{
				// Each of the 16 MD5 bytes is XORed with the same shake byte; with shake 13, a
				// hash byte of 0x20 becomes 0x2D.
				bHash[i] ^= (byte)shakeVersion;
			}
			string hash = Str.ToFormattedStringOld(bHash, t.eo(1045600484));
			// The shake byte goes into the result as the alphabet character at its index; this is
			// what CheckHardwareCC3 looks up to recover it. The first two characters of the
			// formatted hash are dropped.
			return string.Format(t.eo(1045600049), t.eo(1045576200), t.eo(1045600484)[shakeVersion],
			                     hash.Substring(2));
		}

		private static string[] GetHardwarePartialInfo()
		{
			// Any platform other than macOS and Windows is handled by the Linux reader.
			switch (PlatformHelper.Platform)
			{
				case PlatformTypes.MacOS:
					return GetHardwareOsx();
				case PlatformTypes.Windows:
					return GetHardwareWindows();
				default:
					return GetHardwareLinux();
			}
		}

		#region Win32

		/// <summary>
		/// The disk serials and the value of the first physical adapter (else of the first one), as
		/// GetVirtualHw32 builds each of its candidates.
		/// </summary>
		private static string[] GetHardwareWindows()
		{
			List<string> hdds;
			List<Tuple<ulong, bool, string>> nics;
			GetWin32Info(out hdds, out nics);
			// Prefers the first adapter flagged as physical and falls back to the first one
			// listed; with no adapter, only the disk serials remain.
			var nic = nics.FirstOrDefault(n => n.Item2) ?? nics.FirstOrDefault();
			if (nic != null)
			{
				hdds.Add(FormatSize(nic.Item1));
			}
			return hdds.ToArray();
		}

		/// <summary>
		/// Runs two WMI queries on one searcher. The first collects trimmed serials without
		/// duplicates. The second returns one tuple per adapter: its value, a physical flag and a
		/// device id. Casts of property values throw on unexpected types, and callers see the
		/// exception.
		/// </summary>
		private static void GetWin32Info(out List<string> hdds, out List<Tuple<ulong, bool, string>> nics)
		{
			hdds = new List<string>();
			nics = new List<Tuple<ulong, bool, string>>();
			PropertyData data;

			ManagementObjectSearcher searcher = new ManagementObjectSearcher();

			searcher.Query = new ObjectQuery(t.eo(1045600033));

			Dictionary<string, string> hdds32e = new Dictionary<string, string>();
			foreach (ManagementObject physicalMedia in searcher.Get())
			{
				data = physicalMedia.Properties[t.eo(1045581818)];
				if (data.Value != null)
				{
					string serial;
					if (!hdds32e.ContainsKey((serial = data.Value.ToString().Trim())))
					{
						hdds32e.Add(serial, serial);
					}
				}
			}
			hdds.AddRange(hdds32e.Keys);

			searcher.Query = new ObjectQuery(t.eo(1045600010));
			foreach (ManagementObject mo in searcher.Get())
			{
				data = mo.Properties[t.eo(1045600177)];
				if (data.Value != null)
				{
					// Objects whose ushort array contains 7 are skipped entirely.
					if (((ushort[])data.Value).Any(w => w == 7))
					{
						continue;
					}
				}
				bool isPhysical = false;
				string devId3 = null;
				data = mo.Properties[t.eo(1045600174)];
				if (data.Value != null)
				{
					devId3 = (string)data.Value;
					if (devId3 == null || devId3.Contains(t.eo(1045600144)))
					{
						isPhysical = true;
					}
				}
				// When the first property does not contain the marker, a second property is
				// checked for the same marker.
				if (!isPhysical)
				{
					data = mo.Properties[t.eo(1045600129)];
					if (data.Value != null && ((string)data.Value).Contains(t.eo(1045600144)))
					{
						isPhysical = true;
					}
				}
				data = mo.Properties[t.eo(1045600241)];
				// Adapters without this value are left out, so they never become candidates in
				// GetVirtualHw32.
				if (data.Value != null)
				{
					nics.Add(new Tuple<ulong, bool, string>((UInt64)data.Value, isPhysical, devId3 ?? string.Empty));
				}
			}
		}

		private static string FormatSize(UInt64 size)
		{
			// Divides by 1024³ and rounds to two decimals away from zero. For example,
			// 1,610,612,736 becomes "1.5". The invariant culture keeps the decimal point, and so
			// the hash, the same in every locale.
			string result = (Math.Round(size / Math.Pow(1024, 3), 2, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
			return result;
		}

		private static List<string[]> GetVirtualHw()
		{
			if (PlatformHelper.Platform != PlatformTypes.Windows)
			{
				// Outside Windows there is a single candidate: the freshly read hardware, not the
				// cached copy.
				return new List<string[]> { GetHardwarePartialInfo() };
			}
			return GetVirtualHw32();
		}

		private static List<string[]> GetVirtualHw32()
		{
			List<string[]> result = new List<string[]>();
			// Shadows the class named t inside this method.
			List<string> t;
			List<string> hdds;
			List<Tuple<ulong, bool, string>> nics;
			GetWin32Info(out hdds, out nics);
			// Each candidate pairs the full disk list with one adapter's formatted value, in the
			// same shape GetHardwareWindows builds.
			foreach (var nic in nics)
			{
				t = new List<string>(hdds);
				t.Add(FormatSize(nic.Item1));
				result.Add(t.ToArray());
			}
			if (result.Count == 0)
			{
				result.Add(GetHardwarePartialInfo());
			}
			return result;
		}

		#endregion

		#region Osx

		/// <summary>
		/// Runs three external commands. The first command's output, with NUL characters removed,
		/// becomes one entry. The second command's output supplies a regex group used as an
		/// argument to the third. A number from the third output is divided by 2³⁰ and rounded to
		/// two decimals. Any failure is logged, and whatever was collected so far is returned.
		/// </summary>
		private static string[] GetHardwareOsx()
		{
			List<string> hardwares = new List<string>();
			try
			{
				using (Process firstProcess = new Process())
				{
					firstProcess.StartInfo.FileName = t.eo(1045600230);
					firstProcess.StartInfo.Arguments = t.eo(1045600233);
					firstProcess.StartInfo.UseShellExecute = false;
					firstProcess.StartInfo.RedirectStandardOutput = true;
					firstProcess.Start();
					string result = firstProcess.StandardOutput.ReadToEnd();
					result = result.Replace('\0'.ToString(), string.Empty);
					// Output has already been read to the end, so this wait only bounds how long
					// to wait for the process to exit.
					firstProcess.WaitForExit(1000);
					hardwares.Add(result);
				}

				using (Process listProcess = new Process())
				{
					listProcess.StartInfo.FileName = t.eo(1045599798);
					listProcess.StartInfo.Arguments = t.eo(1045599783);
					listProcess.StartInfo.UseShellExecute = false;
					listProcess.StartInfo.RedirectStandardOutput = true;
					listProcess.Start();
					string listOutput = listProcess.StandardOutput.ReadToEnd();
					listProcess.WaitForExit(1000);

					using (Process detailProcess = new Process())
					{
						detailProcess.StartInfo.FileName = t.eo(1045599798);
						detailProcess.StartInfo.Arguments = t.eo(1045599786)
							+ Regex.Match(listOutput, t.eo(1045599774),
														RegexOptions.IgnoreCase).Groups[1].Value;
						detailProcess.StartInfo.UseShellExecute = false;
						detailProcess.StartInfo.RedirectStandardOutput = true;
						detailProcess.Start();
						string detailOutput = detailProcess.StandardOutput.ReadToEnd();
						detailProcess.WaitForExit(1000);

						string val = null;
						Match m = Regex.Match(detailOutput, t.eo(1045599870));
						if (m.Success)
						{
							val = m.Groups[1].Value;
						}
						else
						{
							m = Regex.Match(detailOutput, t.eo(1045599814));
							if (m.Success)
							{
								val = m.Groups[1].Value;
							}
						}
						if (val != null)
						{
							// Parsed with the invariant culture, so the result does not depend on
							// the user's decimal separator.
							double result = double.Parse(val, CultureInfo.InvariantCulture);
							result = Math.Round(result / Math.Pow(2, 30), 2, MidpointRounding.AwayFromZero);
							hardwares.Add(result.ToString(CultureInfo.InvariantCulture));
						}

					}
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex, null, ErrorSeverity.ShowStopper);
			}

			return hardwares.ToArray();
		}

		#endregion

		#region Linux

		private static string[] GetHardwareLinux()
		{
			List<string> hardwares = new List<string>();
			// Lines containing the marker contribute the text after it, with spaces and colons
			// skipped from ten characters on, and duplicates are dropped. The first vendor and
			// model lines are used only when no marker line was found.
			if (File.Exists(t.eo(1045599919)))
			{
				string[] scsiDevices = File.ReadAllLines(t.eo(1045599919));
				Dictionary<string, string> htd = new Dictionary<string, string>();
				string vendor = null;
				string model = null;
				foreach (string row in scsiDevices)
				{
					int model_at = row.IndexOf(t.eo(1045599899), StringComparison.Ordinal);
					if (model_at >= 0)
					{
						for (int i = model_at + 10; i < row.Length; i++)
						{
							if (!char.IsWhiteSpace(row[i]) && row[i] != ':')
							{
								model_at = i;
								break;
							}
						}
						string entry = row.Substring(model_at).Trim();
						if (!htd.ContainsKey(entry))
						{
							htd.Add(entry, entry);
						}
					}
					else
					{
						if (vendor == null && row.StartsWith(t.eo(1045599882), StringComparison.Ordinal))
						{
							vendor = row.Substring(row.IndexOf(':') + 1).Trim();
						}
						if (model == null && row.StartsWith(t.eo(1045599972), StringComparison.Ordinal))
						{
							model = row.Substring(row.IndexOf(':') + 1).Trim();
						}
					}
				}
				if (htd.Count > 0)
				{
					hardwares.AddRange(htd.Keys);
				}
				else if (vendor != null && model != null)
				{
					hardwares.Add(t.eo(1045599957) + vendor + t.eo(1045575424) + model);
				}
			}
			// Default drive names, which are replaced by the first of three regex patterns that
			// matches the command output; a command failure keeps the defaults.
			string[] drives = new string[] { t.eo(1045599962), t.eo(1045599936) };
			try
			{
				using (Process p = new Process())
				{
					p.StartInfo.FileName = t.eo(1045599542);
					p.StartInfo.Arguments = t.eo(1045599549);
					p.StartInfo.UseShellExecute = false;
					p.StartInfo.RedirectStandardOutput = true;
					p.Start();
					string r = p.StandardOutput.ReadToEnd();
					p.WaitForExit(1000);
					Match m = Regex.Match(r, t.eo(1045599525));
					if (m.Success)
					{
						drives = new string[] { m.Groups[1].Value };
					}
					else
					{
						m = Regex.Match(r, t.eo(1045599516));
						if (m.Success)
						{
							drives = new string[] { m.Groups[1].Value };
						}
						else
						{
							m = Regex.Match(r, t.eo(1045599603));
							if (m.Success)
							{
								drives = new string[] { m.Groups[1].Value };
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}

			if (File.Exists(t.eo(1045599575)))
			{
				// Reads lines with exactly four space-separated fields. The first line whose
				// fourth field names one of the drives adds its third field divided by 1024², so
				// 2,097,152 becomes "2". Only one such value is added.
				foreach (string line in File.ReadAllLines(t.eo(1045599575)))
				{
					string[] dvr = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (dvr.Length == 4)
					{
						string dv = dvr[3].Trim();
						if (!drives.All(w => w != dv))
						{
							long b;
							if (long.TryParse(dvr[2], out b))
							{
								hardwares.Add(Math.Round(b / (1024.0 * 1024.0), 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture));
								break;
							}
						}
					}
				}
			}

			return hardwares.ToArray();
		}

		#endregion

		internal License GetAnyLicense(bool requireOnAllPlatforms = false)
		{
			// The && order matters: SetLicenseInUse runs only on licenses that already pass the
			// tier and validity tests, and FirstOrDefault stops at the first one it accepts, so
			// later licenses are never marked.
			return _licenses.FirstOrDefault(lic =>
				(lic.IsBasic() || lic.IsPro() || lic.IsValidStarter()) &&
				lic.GetLicenseValidity() == LicenseValidity.Valid && lic.SetLicenseInUse());
		}

		internal License GetBasicLicense()
		{
			// Pro licenses also satisfy the Basic request, and whichever qualifying license comes
			// first in the list is used.
			return _licenses.FirstOrDefault(
				lic => (lic.IsBasic() || lic.IsPro()) && lic.GetLicenseValidity() == LicenseValidity.Valid &&
					lic.SetLicenseInUse());
		}

		internal License GetProLicense()
		{
			return _licenses.FirstOrDefault(
				lic => lic.IsPro() && lic.GetLicenseValidity() == LicenseValidity.Valid && lic.SetLicenseInUse());
		}

		internal License GetProTrialLicense()
		{
			return _licenses.FirstOrDefault(lic => lic.IsProTrial() && lic.GetLicenseValidity() == LicenseValidity.Valid && lic.SetLicenseInUse());
		}

		internal License GetProNotForResellLicense()
		{
			return _licenses.FirstOrDefault(
				lic => lic.IsProNotForResell() && lic.GetLicenseValidity() == LicenseValidity.Valid && lic.SetLicenseInUse());
		}

		/// <summary>
		/// Where is lazy, so SetLicenseInUse runs only until enough licenses have been accepted.
		/// For example, with number 2 it returns true right after the second accepted Pro license,
		/// and it returns false when fewer qualify.
		/// </summary>
		internal bool GetMultiProLicense(int number = 1)
		{
			int count = 0;
			foreach (var lic in _licenses.Where(
					lic => lic.IsPro() && lic.GetLicenseValidity() == LicenseValidity.Valid && lic.SetLicenseInUse()))
			{
				 count++;
				 if (count >= number)
				 {
					 return true;
				 }
			}

			return false;
		}

		internal License GetStarterLicense()
		{
			// IsValidStarter is checked before the general validity test, so the validity test and
			// SetLicenseInUse run only for licenses that pass it.
			return _licenses.FirstOrDefault(
				lic => lic.IsValidStarter() && lic.GetLicenseValidity() == LicenseValidity.Valid && lic.SetLicenseInUse());
		}
	}
}
