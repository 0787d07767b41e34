/*
 * Loads signed license blobs, checks each against a table of RSA public keys chosen by the blob's
 * first byte, and turns the payload into License objects kept in the licenses list. Each key entry
 * fixes the signature length, the key size, the payload format (XML for version 1, JSON for
 * version 2) and an optional latest issue date. PruneLicenses then drops duplicate codes and
 * expired entries, deleting their files, and the Find methods pick a usable license by edition
 * checks, status and a user slot. Separately, a machine code is built by hashing per-platform
 * hardware identifiers, cached in static fields, and ValidateMachineCode recomputes it to compare.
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

internal sealed partial class LicenseManager
{
	/// <summary>
	/// Fills the key table. GetLicenseFromByteArray reads Version, SignLength, KeySize, XmlKey and
	/// ExpirationDate from each entry. Entries 1 to 5 share the numbers 1/128/1024 and entries 6 to
	/// 9 share 2/256/2048. The last argument is an optional date, null for entries 5 and 9.
	/// </summary>
	static LicenseManager()
	{
		LicenseManager.keyInfos = new Dictionary<int, RSAKeyInfo>
		{
			{
				1,
				new RSAKeyInfo(1, 128, 1024, "<RSAKeyValue><Modulus>wr9F/YR/dGFzVZ7icLxRIw8+TXqsChr9MAiZpLVmpxt4nU/KSLMCdmXk5Z6fa3oQBaXkqEYzQbjHhiNcJH/kR6PJZMrlcUun8kvf3OA3D0kyLJxSJHW5gd2UoeZQ+DDXZ3yw+Dbt9baMlg1z1FeUMNshL/GkIYNKY4I1A8bMCXE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", new DateTime?(new DateTime(2010, 7, 1)))
			},
			{
				2,
				new RSAKeyInfo(1, 128, 1024, "<RSAKeyValue><Modulus>xKbsW4LgLHIOj+v3HcdkbuOkPq2og1yfUsozyVVdwJiPRE3HH5cXxuUrkCu9ZbLYnox0EWR259VEfyzm3CahtPh9zCojpCrSx41ed8WIKDXR5VJktU74Yfl7Hms+CdFNO1Pu0bprMvRna1rM9N6IRR1ra7IdZVLr2Dlrs6ry3rs=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", new DateTime?(new DateTime(2011, 7, 1)))
			},
			{
				3,
				new RSAKeyInfo(1, 128, 1024, "<RSAKeyValue><Modulus>9nrFS9cki3yvWIU2iOmgr5ANcbR5vkKEh+DA3CkOzPuNdLKAEB8h3F0ojeabvHA8bE1FmZcdbxkcBo6jfKwy24YZxRFlU3c/3iYE4neq/nYKa6EL24+tE9Yggg2AzvfQt1to/N5yGzyPQTMuCcR3FLXRd8hBHnRfjB/VAX1CTbU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", new DateTime?(new DateTime(2012, 7, 1)))
			},
			{
				4,
				new RSAKeyInfo(1, 128, 1024, "<RSAKeyValue><Modulus>6aI3A5VMFx3TQJw3/nJeQsEX6HyP5dFFKzBIXMOK7n1BUkDY6Hd8HcS/Rd9u6qcXGtBVH4dPx6FqXt69BfsKJCA9f2bkG8H0VZIV3zrIq8UKW4Ox3y+WbnQJ5VtEn7YQfgTmYypR2w+fKKwk/XBjI//a5brsjSwY4qF2RHSSbJc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", new DateTime?(new DateTime(2013, 7, 1)))
			},
			{
				5,
				new RSAKeyInfo(1, 128, 1024, "<RSAKeyValue><Modulus>lYixSuXGgEXvqoDnxl/IssrF2VXJvel6saNXUSJsawEwwuOFSqwlYA87kqK5+IxvpT9RkA9Ywn5mO292hjAQ/rJdqusjKSo5qUXGdL8FoKvpU+0MkfituXEgD68IjEQ303wPFo6/iFoy32h26Fmo/VE9rvn52GBewk7Xl6kM2MU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", null)
			},
			{
				6,
				new RSAKeyInfo(2, 256, 2048, "<RSAKeyValue><Modulus>ihgTbmciurZstCN+ImgEWBTRV/K1g9f+ApA88bU+79pVBOLT7d51bx7UidSXNSU3sv+GgvtK/0ftjH9ijiOQps95NbMPk2sZiJjUEoh9SbfRae1pK0QZDptkCV04PjnvM1Qain4t8mIXp+TWgym1KrmDfRYO6WrWyOUdxAHkPn8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", new DateTime?(new DateTime(2018, 12, 31)))
			},
			{
				7,
				new RSAKeyInfo(2, 256, 2048, "<RSAKeyValue><Modulus>gB4mYFG4odkjyG1fwLf/YGF9h1F+KGR7DtA45J6j9xtcld9HhzNvXhncFgatSz3D6MJ3qYTOi2/YcpLcdlFRGTLwMCpaZeoy44fIxa+bsZ1BE9OF0U9QtNnQ/gIHa5iV2jvW98uPuyEgQ06CQEeCjlC7+p3S7mT4eeXZGzXjiGc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", new DateTime?(new DateTime(2020, 12, 31)))
			},
			{
				8,
				new RSAKeyInfo(2, 256, 2048, "<RSAKeyValue><Modulus>ijgk3FytzTObax9oMbayVPhLlFocHZS2I28osJlfcEYX1jhJNqG0dpqBXrP9Oo57K5QlnN5RXIfQUWePRhE5XK5l54V/iG4K2Y/TM61pQWKeZ34LL6G3WMmIdOwiVNQ2dAQSegR8R4rvwtU9REAVOVXLrCprBB3GAyxlp2aMAoE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", new DateTime?(new DateTime(2022, 12, 31)))
			},
			{
				9,
				new RSAKeyInfo(2, 256, 2048, "<RSAKeyValue><Modulus>trbHNQ04Q6uVeS7TzXQRsZETiyKSG206Aj7SYifsTh5jmkMaWEqLGpLSqZ9CqX0XO4FXVRmotWZn/F+7+Zp3H43lbb8uID/aeBYlkLUGmpyxY6AkjwsqEz1JIDrCPP2q/3Kdwci7sBk+5+YMc+96Fqrxu/iqs5RJfuVM/7rK6js=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>", null)
			}
		};
	}

	/// <summary>
	/// Loads every blob that BusinessDomain supplies, keyed by file path. If a blob throws
	/// InvalidLicenseException, it is logged and its file is deleted. Any other exception is only
	/// logged and the file stays. This constructor never adds to fileExceptions, so GetLoadErrors
	/// stays empty.
	/// </summary>
	internal LicenseManager()
	{
		foreach (KeyValuePair<string, byte[]> licenseData in BusinessDomain.GetLicenseData())
		{
			try
			{
				License license = LicenseManager.GetLicenseFromByteArray(licenseData.Value);
				// PruneLicenses needs FileName to delete superseded or expired files.
				license.FileName = licenseData.Key;
				license.Serialized = licenseData.Value;
				this.licenses.Add(license);
			}
			catch (InvalidLicenseException ex)
			{
				BusinessDomain.FeedbackProvider.TrackEvent("Licensing", string.Format("Load license from file failed with message: {0}", ex), null);
				// The read-only bit is cleared first because File.Delete does not remove read-only
				// files. Errors are swallowed so one bad file cannot stop the loop.
				try
				{
					FileAttributes attributes = File.GetAttributes(licenseData.Key);
					if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						File.SetAttributes(licenseData.Key, attributes & ~FileAttributes.ReadOnly);
					}
					File.Delete(licenseData.Key);
				}
				catch (Exception)
				{
				}
			}
			catch (Exception ex2)
			{
				BusinessDomain.FeedbackProvider.TrackEvent("Licensing", string.Format("Loading license results in unexpected exception: {0}", ex2), null);
			}
		}
	}

	/// <summary>
	/// Builds licenses from raw bytes with no file path, so FileName stays unset. Every failure,
	/// expected or not, is kept for GetLoadErrors as well as logged.
	/// </summary>
	internal LicenseManager(IEnumerable<byte[]> serializedLicenses)
	{
		foreach (byte[] byteArray in serializedLicenses)
		{
			try
			{
				this.licenses.Add(LicenseManager.GetLicenseFromByteArray(byteArray));
			}
			catch (InvalidLicenseException ex)
			{
				this.fileExceptions.Add(ex);
				BusinessDomain.FeedbackProvider.TrackEvent("Licensing", string.Format("Load license from Binary data failed with message: {0}", ex), null);
			}
			catch (Exception ex2)
			{
				this.fileExceptions.Add(ex2);
				BusinessDomain.FeedbackProvider.TrackEvent("Licensing", string.Format("Loading license results in unexpected exception: {0}", ex2), null);
			}
		}
	}

	/// <summary>
	/// Returns the internal list itself, so changes made by the caller change this manager's state.
	/// </summary>
	internal IList<License> GetLicenses()
	{
		return this.licenses;
	}

	internal IList<Exception> GetLoadErrors()
	{
		return this.fileExceptions;
	}

	/// <summary>
	/// Runs detection once. A null or empty result is not treated as cached, so on a machine that
	/// yields no identifiers detection runs again on every call.
	/// </summary>
	private static string[] GetHardwareInfoArray()
	{
		if (LicenseManager.hardwareInfoArray == null || LicenseManager.hardwareInfoArray.Length == 0)
		{
			LicenseManager.hardwareInfoArray = LicenseManager.GetHardwareInfo();
		}
		return LicenseManager.hardwareInfoArray;
	}

	/// <summary>
	/// Caches the code built with prefixIndex -1, which makes the prefix come from the first
	/// network interface. An empty cached value triggers recomputation.
	/// </summary>
	private static string GetHardwareInfoHashData()
	{
		if (string.IsNullOrEmpty(LicenseManager.hardwareInfoHashData))
		{
			LicenseManager.hardwareInfoHashData = LicenseManager.GetHardwareInfoHashData(-1, null);
		}
		return LicenseManager.hardwareInfoHashData;
	}

	/// <summary>
	/// Runs two passes. In the first, for each code that occurs more than once, only the Valid copy
	/// with the latest UpdatesUntil is kept and the others' files are deleted; if no copy is Valid,
	/// all copies stay. In the second, a license is removed if ValidUntil plus 7 days, or
	/// UpdatesUntil plus 18 months, falls before the current UTC time or before the application
	/// version date.
	/// </summary>
	internal void PruneLicenses()
	{
		for (int i = this.licenses.Count - 1; i >= 0; i--)
		{
			string code = this.licenses[i].Code;
			List<License> list = this.licenses.FindAll((License lic) => lic.Code == code);
			if (list.Count != 1)
			{
				List<License> list2 = list.FindAll((License lic) => LicenseExtensions.GetLicenseStatus(lic) == LicenseStatus.Valid);
				if (list2.Count > 0)
				{
					License license = null;
					foreach (License license2 in list2)
					{
						// With nullable operands, < is false whenever either side is null. So the
						// first Valid copy is kept unless a later one has a strictly greater
						// non-null UpdatesUntil, and ties keep the earlier one.
						if (license == null || license.UpdatesUntil < license2.UpdatesUntil)
						{
							license = license2;
						}
					}
					using (List<License>.Enumerator enumerator2 = list.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							License license3 = enumerator2.Current;
							if (license3 != license)
							{
								BusinessDomain.FeedbackProvider.TrackEvent("Licensing", string.Format("Removing license {0}. Newer version with updates until {1} available.", license3.Code, license.Code), null);
								try
								{
									File.Delete(license3.FileName);
								}
								catch (Exception)
								{
								}
								this.licenses.Remove(license3);
							}
						}
					}
					// Removals can take entries at or below i, so i is clamped to the new last
					// index. Visiting a code again does no harm, because a code that now occurs
					// once fails the Count check.
					i = Math.Min(i, this.licenses.Count - 1);
				}
			}
		}
		for (int j = this.licenses.Count - 1; j >= 0; j--)
		{
			License license4 = this.licenses[j];
			DateTime? validUntil = license4.ValidUntil;
			// A null ValidUntil skips this check. Example: ValidUntil on the 1st of a month is
			// removed once UtcNow passes the 8th. It is also removed if the application version is
			// dated after the 8th, even while the clock is earlier.
			if (validUntil != null && (validUntil.Value.AddDays(7.0) < DateTime.UtcNow || validUntil.Value.AddDays(7.0) < BusinessDomain.ApplicationVersionDate))
			{
				BusinessDomain.FeedbackProvider.TrackEvent("Licensing", string.Format("Removing license {0} because is expired with ValidUntil = {1} at {2}, but application version is dated {3}.", new object[]
				{
					license4.Code,
					validUntil.Value.ToShortDateString(),
					DateTime.UtcNow,
					BusinessDomain.ApplicationVersionDate
				}), null);
				try
				{
					File.Delete(license4.FileName);
				}
				catch (Exception)
				{
				}
				this.licenses.RemoveAt(j);
			}
			else
			{
				// This check runs only when the expiry check kept the license, so each index is
				// removed at most once.
				DateTime? updatesUntil = license4.UpdatesUntil;
				// Example: UpdatesUntil at the start of January is removed once either the clock
				// or the version date passes the start of July in the following year.
				if (updatesUntil != null && (updatesUntil.Value.AddMonths(18) < DateTime.UtcNow || updatesUntil.Value.AddMonths(18) < BusinessDomain.ApplicationVersionDate))
				{
					BusinessDomain.FeedbackProvider.TrackEvent("Licensing", string.Format("Removing license {0} because updates are expired with UpdatesUntil = {1} at {2}, but application version is dated {3}.", new object[]
					{
						license4.Code,
						updatesUntil.Value.ToShortDateString(),
						DateTime.UtcNow,
						BusinessDomain.ApplicationVersionDate
					}), null);
					try
					{
						File.Delete(license4.FileName);
					}
					catch (Exception)
					{
					}
					this.licenses.RemoveAt(j);
				}
			}
		}
	}

	/// <summary>
	/// Blob layout: byte 0 is the key-table index, the next SignLength bytes are the signature, and
	/// the rest is a gzip payload. Example: with SignLength 256, a 1,000-byte blob gives a
	/// signature from bytes 1 to 256 and a 743-byte payload. The signature is verified over the
	/// compressed payload with SHA-256 before anything is decompressed or deserialized.
	/// </summary>
	private static License GetLicenseFromByteArray(byte[] licenseFileContent)
	{
		if (licenseFileContent == null)
		{
			// This exception is not InvalidLicenseException, so the file-loading constructor logs
			// it and keeps the file.
			throw new ArgumentNullException("licenseFileContent");
		}
		if (licenseFileContent.Length < 1)
		{
			throw new InvalidLicenseException();
		}
		int num = (int)licenseFileContent[0];
		if (!LicenseManager.keyInfos.ContainsKey(num))
		{
			throw new InvalidLicenseException();
		}
		RSAKeyInfo rsakeyInfo = LicenseManager.keyInfos[num];
		// A blob of exactly SignLength + 1 bytes passes this check and leaves an empty payload for
		// the later steps.
		if (licenseFileContent.Length < rsakeyInfo.SignLength + 1)
		{
			throw new InvalidLicenseException();
		}
		byte[] array = new byte[rsakeyInfo.SignLength];
		byte[] array2 = new byte[licenseFileContent.Length - rsakeyInfo.SignLength - 1];
		for (int i = 1; i < rsakeyInfo.SignLength + 1; i++)
		{
			array[i - 1] = licenseFileContent[i];
		}
		for (int j = rsakeyInfo.SignLength + 1; j < licenseFileContent.Length; j++)
		{
			array2[j - rsakeyInfo.SignLength - 1] = licenseFileContent[j];
		}
		// KeySize only sizes the new provider. FromXmlString then loads the public key from the
		// table.
		using (RSACryptoServiceProvider rsacryptoServiceProvider = new RSACryptoServiceProvider(rsakeyInfo.KeySize))
		{
			rsacryptoServiceProvider.FromXmlString(rsakeyInfo.XmlKey);
			if (!rsacryptoServiceProvider.VerifyData(array2, "SHA256", array))
			{
				throw new InvalidLicenseException();
			}
		}
		License license = null;
		// Version 1 payloads are decoded as UTF-16 (UnicodeEncoding is little-endian by default)
		// and read as XML. Version 2 payloads are decoded as UTF-8 JSON. Any other version leaves
		// license null, and it is rejected below.
		if (rsakeyInfo.Version == 1)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(License));
			using (StringReader stringReader = new StringReader(new UnicodeEncoding().GetString(DataHelper.GUnZip(array2))))
			{
				license = (License)xmlSerializer.Deserialize(stringReader);
			}
		}
		else if (rsakeyInfo.Version == 2)
		{
			license = JsonConvert.DeserializeObject<License>(Encoding.UTF8.GetString(DataHelper.GUnZip(array2)));
		}
		// Rejects a missing IssuedDate. When the key has an ExpirationDate, it also rejects an
		// issue date after it; a license issued exactly at that instant is accepted.
		if (license == null || !(license.IssuedDate != null) || (!(rsakeyInfo.ExpirationDate == null) && !(license.IssuedDate.Value <= rsakeyInfo.ExpirationDate.Value)))
		{
			throw new InvalidLicenseException();
		}
		return license;
	}

	/// <summary>
	/// Only hardware version 1 has a machine code; every other version returns an empty string.
	/// </summary>
	internal static string FormatMachineCode(int hardwareVersion)
	{
		if (hardwareVersion == 1)
		{
			return LicenseManager.GetHardwareInfoHashData();
		}
		return string.Empty;
	}

	/// <summary>
	/// Lists the cached identifiers one per line. GetHardwareInfoHashData hashes the same
	/// identifiers, joined with "\n".
	/// </summary>
	internal static string JoinHardwareIds(int hardwareVersion)
	{
		if (hardwareVersion == 1)
		{
			return string.Join(Environment.NewLine, LicenseManager.GetHardwareInfoArray());
		}
		return string.Empty;
	}

	/// <summary>
	/// Tries the base name first, then numbered names, and stops at the first path not on disk.
	/// After 100 tries it returns the last candidate whether or not that file exists.
	/// </summary>
	internal static string FindFreeLicensePath()
	{
		int num = 0;
		string fileName;
		do
		{
			fileName = Path.Combine(StoragePaths.CommonAppDataFolder, string.Format("License{0}.data", (num == 0) ? string.Empty : ("(" + num.ToString())));
			num++;
		}
		while (File.Exists(fileName) && num < 100);
		return fileName;
	}

	/// <summary>
	/// The contact text is appended to msg. For the product name it checks, the dialog gets Yes/No
	/// buttons with Yes relabelled; otherwise only Ok. The Ok label is set in both branches. The
	/// web page opens only when Run returns Ok, and a Portuguese UI culture swaps a path segment of
	/// the URL.
	/// </summary>
	internal static void ShowErrorDialog(string msg)
	{
		MessageError messageError = new MessageError(msg + LicenseManager.GetContactInfo(), ErrorSeverity.Info, null);
		try
		{
			if (DataHelper.ProductName == "Kudzu")
			{
				messageError.Buttons = MessageButtons.YesNo;
				messageError.SetButtonText(MessageButtons.Yes, Translator.GetString("Download"));
			}
			else
			{
				messageError.Buttons = MessageButtons.Ok;
			}
			messageError.SetButtonText(MessageButtons.Ok, Translator.GetString("_Continue"));
			if (messageError.Run() == Gtk.ResponseType.Ok)
			{
				BusinessDomain.FeedbackProvider.TrackEvent("Licensing", "Downloading license from online activation page", null);
				string url = "https://www.vendor.example/products/4955/index.php";
				if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower() == "pt")
				{
					url = url.Replace("products/4955", "produtos/4950");
				}
				ComponentHelper.OpenUrlInBrowser(url);
			}
		}
		finally
		{
			// Disposal sits in finally, so the dialog is released even if Run or the browser
			// launch throws.
			messageError.Dispose();
		}
	}

	/// <summary>
	/// Returns an empty string for any other product name, so ShowErrorDialog shows msg alone.
	/// </summary>
	internal static string GetContactInfo()
	{
		if (DataHelper.ProductName != "Kudzu")
		{
			return string.Empty;
		}
		return Environment.NewLine + string.Format(Translator.GetString("You can download a {0} license for this computer by purchasing a new license for your licensee name, {1}, at {2}."), new object[]
		{
			Environment.NewLine + Translator.GetString("Professional"),
			Translator.GetString("Licensee"),
			"https://www.vendor.example/index.php?route=downloads/purchase",
			Translator.GetString("Purchase")
		});
	}

	/// <summary>
	/// Returns empty for other products, and once BusinessDomain.Now is past validUntil. At exactly
	/// validUntil the notice still appears.
	/// </summary>
	internal static string GetExpirationNotice(DateTime validUntil)
	{
		if (DataHelper.ProductName != "Kudzu" || BusinessDomain.Now > validUntil)
		{
			return string.Empty;
		}
		return Environment.NewLine + string.Format(Translator.GetString("Your license will expire on {0}. Make sure you have final backups of your database before that date."), BusinessDomain.GetFormattedDate(validUntil));
	}

	/// <summary>
	/// Only codes starting with '3' are understood; null, empty or other codes are InvalidCode. A
	/// non-null hardwareInfoArrayCheck replaces this machine's identifiers in the comparison.
	/// </summary>
	internal static LicenseStatus ValidateMachineCode(string hardwareInfoHashCode, string[] hardwareInfoArrayCheck)
	{
		if (string.IsNullOrEmpty(hardwareInfoHashCode))
		{
			return LicenseStatus.InvalidCode;
		}
		if (hardwareInfoHashCode[0] == '3')
		{
			return LicenseManager.Validate3HardwareInfoHashCode(hardwareInfoHashCode, hardwareInfoArrayCheck);
		}
		return LicenseStatus.InvalidCode;
	}

	/// <summary>
	/// The index of the code's second character in hardwarePrefixes is reused as the XOR mask, so
	/// the recomputed hash is masked the same way as the stored one. The code is compared first
	/// against the local identifiers or the given array. When no array is given, it is also
	/// compared against each set from GetNetworkHardwareInfoCollection. An exception during the
	/// comparison is logged and gives ValidationError.
	/// </summary>
	private static LicenseStatus Validate3HardwareInfoHashCode(string hardwareInfoHashCode, string[] hardwareInfoArrayCheck)
	{
		int prefixIndex = LicenseManager.hardwarePrefixes.IndexOf(hardwareInfoHashCode.Substring(1, 1), StringComparison.Ordinal);
		try
		{
			if (hardwareInfoHashCode == LicenseManager.GetHardwareInfoHashData(prefixIndex, hardwareInfoArrayCheck))
			{
				return LicenseStatus.Valid;
			}
			if (hardwareInfoArrayCheck == null)
			{
				foreach (string[] hardwareInfoArray in LicenseManager.GetNetworkHardwareInfoCollection())
				{
					if (hardwareInfoHashCode == LicenseManager.GetHardwareInfoHashData(prefixIndex, hardwareInfoArray))
					{
						return LicenseStatus.Valid;
					}
				}
			}
			return LicenseStatus.HardwareMismatch;
		}
		catch (Exception exception)
		{
			ErrorHandling.LogException(exception, null, ErrorSeverity.Major);
		}
		return LicenseStatus.ValidationError;
	}

	/// <summary>
	/// Joins the identifiers with "\n", hashes them with MD5, and XORs each hash byte with
	/// prefixIndex. A negative prefixIndex is derived here: the XOR of every byte of the first
	/// interface's physical address, modulo 36. With no interface it is the index of 'X', which is
	/// 33. Example: address bytes 0x01 and 0x02 XOR to 3, giving prefix '3' and a mask of 3.
	/// </summary>
	private static string GetHardwareInfoHashData(int prefixIndex, string[] hardwareInfoArray)
	{
		string s = string.Join("\n", hardwareInfoArray ?? LicenseManager.GetHardwareInfoArray());
		byte[] array;
		using (MD5 md = MD5.Create())
		{
			array = md.ComputeHash(Encoding.UTF8.GetBytes(s));
		}
		if (prefixIndex < 0)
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
				prefixIndex = (int)((byte)"0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".IndexOf("X", StringComparison.Ordinal));
			}
			else
			{
				byte[] addressBytes = allNetworkInterfaces[0].GetPhysicalAddress().GetAddressBytes();
				byte b = 0;
				foreach (byte b2 in addressBytes)
				{
					b ^= b2;
				}
				prefixIndex = (int)(b % 36);
			}
		}
		for (int j = 0; j < array.Length; j++)
		{
			array[j] ^= (byte)prefixIndex;
		}
		// The result is '3', then the prefix character, then the encoded hash with its first two
		// characters dropped.
		string formattedStringOld = Str.ToFormattedStringOld(array, "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ");
		return string.Format("{0}{1}{2}", "3", "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ"[prefixIndex], formattedStringOld.Substring(2));
	}

	/// <summary>
	/// Every platform other than Windows and OS X goes to the Linux collector.
	/// </summary>
	private static string[] GetHardwareInfo()
	{
		switch (PlatformHelper.Platform)
		{
		case PlatformTypes.Windows:
			return LicenseManager.GetHardwareInfo3Windows();
		case PlatformTypes.OsX:
			return LicenseManager.GetHardwareInfo3Mac();
		default:
			return LicenseManager.GetHardwareInfo3Linux();
		}
	}

	/// <summary>
	/// Reuses one searcher for two WMI queries. Processor IDs are trimmed and de-duplicated. Drives
	/// whose Capabilities contain 7 are skipped. A drive counts as removable when Model or
	/// MediaType contains "Removable". Only drives that report a Size are added, as size, removable
	/// flag, and model or empty.
	/// </summary>
	private static void GetHardwareInfoWindowsManagementObjects(out List<string> cpuIds, out List<Tuple<ulong, bool, string>> deviceSizes)
	{
		cpuIds = new List<string>();
		deviceSizes = new List<Tuple<ulong, bool, string>>();
		ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher();
		managementObjectSearcher.Query = new ObjectQuery("select * from Win32_Processor");
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		foreach (ManagementBaseObject mbo in managementObjectSearcher.Get())
		{
			PropertyData propertyData = mbo.Properties["ProcessorId"];
			if (propertyData.Value != null)
			{
				string text = propertyData.Value.ToString().Trim();
				if (!dictionary.ContainsKey(text))
				{
					dictionary.Add(text, text);
				}
			}
		}
		cpuIds.AddRange(dictionary.Keys);
		managementObjectSearcher.Query = new ObjectQuery("select * from Win32_DiskDrive");
		foreach (ManagementBaseObject mbo2 in managementObjectSearcher.Get())
		{
			PropertyData propertyData2 = mbo2.Properties["Capabilities"];
			if (propertyData2.Value != null && ((ushort[])propertyData2.Value).Any((ushort v) => v == 7))
			{
				continue;
			}
			bool item = false;
			string item2 = null;
			propertyData2 = mbo2.Properties["Model"];
			if (propertyData2.Value != null)
			{
				item2 = (string)propertyData2.Value;
				if (item2 == null || item2.Contains("Removable"))
				{
					item = true;
				}
			}
			if (!item)
			{
				propertyData2 = mbo2.Properties["MediaType"];
				if (propertyData2.Value != null && ((string)propertyData2.Value).Contains("Removable"))
				{
					item = true;
				}
			}
			propertyData2 = mbo2.Properties["Size"];
			if (propertyData2.Value != null)
			{
				deviceSizes.Add(new Tuple<ulong, bool, string>((ulong)propertyData2.Value, item, item2 ?? string.Empty));
			}
		}
	}

	/// <summary>
	/// Converts bytes to GiB, rounds to two decimals away from zero, and prints with the invariant
	/// culture so the hashed text does not depend on locale. Example: 500,107,862,016 bytes gives
	/// "465.76".
	/// </summary>
	private static string FormatSize(ulong size)
	{
		return Math.Round((double)size / Math.Pow(1024.0, 3.0), 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Other platforms get just the one primary identifier set. Windows gets one set per disk.
	/// </summary>
	private static List<string[]> GetNetworkHardwareInfoCollection()
	{
		if (PlatformHelper.Platform != PlatformTypes.Windows)
		{
			return new List<string[]>
			{
				LicenseManager.GetHardwareInfo()
			};
		}
		return LicenseManager.GetHardwareInfoWindowsNetworkInfoCollection();
	}

	/// <summary>
	/// Each set is every processor ID plus one disk's size, so a code built from any single sized
	/// disk can still match. The removable flag and the model are ignored here. When no disk
	/// reports a size, it falls back to GetHardwareInfo.
	/// </summary>
	private static List<string[]> GetHardwareInfoWindowsNetworkInfoCollection()
	{
		List<string[]> list = new List<string[]>();
		List<string> collection;
		List<Tuple<ulong, bool, string>> list2;
		LicenseManager.GetHardwareInfoWindowsManagementObjects(out collection, out list2);
		foreach (Tuple<ulong, bool, string> tuple in list2)
		{
			List<string> list3 = new List<string>(collection);
			list3.Add(LicenseManager.FormatSize(tuple.Item1));
			list.Add(list3.ToArray());
		}
		if (list.Count == 0)
		{
			list.Add(LicenseManager.GetHardwareInfo());
		}
		return list;
	}

	/// <summary>
	/// Collects the uname machine and version text, then reads the uuid from the ioreg root entry
	/// and uses it to find a block storage device. That device's size is added in GiB, parsed first
	/// from plist XML and then from the text form. Any failure is logged and returns what was
	/// gathered so far, possibly nothing.
	/// </summary>
	private static string[] GetHardwareInfo3Mac()
	{
		List<string> list = new List<string>();
		try
		{
			string str;
			using (Process process = new Process())
			{
				process.StartInfo.FileName = "uname";
				process.StartInfo.Arguments = "-mv";
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardOutput = true;
				process.Start();
				str = process.StandardOutput.ReadToEnd();
				str = str.Replace('\0'.ToString(), string.Empty);
				// Standard output is read to the end before waiting, so a child that fills the
				// redirected pipe cannot block. The wait is capped at one second.
				process.WaitForExit(1000);
			}
			list.Add(str);
			string str2;
			using (Process process2 = new Process())
			{
				process2.StartInfo.FileName = "ioreg";
				process2.StartInfo.Arguments = "-l -n Root -d1";
				process2.StartInfo.UseShellExecute = false;
				process2.StartInfo.RedirectStandardOutput = true;
				process2.Start();
				str2 = process2.StandardOutput.ReadToEnd();
				process2.WaitForExit(1000);
			}
			string text2;
			using (Process process3 = new Process())
			{
				process3.StartInfo.FileName = "ioreg";
				process3.StartInfo.Arguments = "-l -n blockstorageservices -d0 -w0 -r -c \"IOBlockStorageServices\" -a -b -S -f \"" + Regex.Match(str2, "\"uuid\"\\s*=\\s*\"(.*?)\"", RegexOptions.IgnoreCase).Groups[1].Value.Replace("\"", string.Empty) + "\"";
				process3.StartInfo.UseShellExecute = false;
				process3.StartInfo.RedirectStandardOutput = true;
				process3.Start();
				text2 = process3.StandardOutput.ReadToEnd();
				process3.WaitForExit(1000);
			}
			string value = null;
			Match match = Regex.Match(text2, "<key>Size</key>\\s*<integer>(\\d+)?</integer>");
			if (match.Success)
			{
				value = match.Groups[1].Value;
			}
			else
			{
				match = Regex.Match(text2, "\"Size\"\\s*=\\s*(\\d+)");
				if (match.Success)
				{
					value = match.Groups[1].Value;
				}
			}
			if (value != null)
			{
				double num = double.Parse(value, CultureInfo.InvariantCulture);
				// Dividing by 2^30 and rounding matches FormatSize. Example: 500107862016 gives
				// 465.76.
				num = Math.Round(num / Math.Pow(2.0, 30.0), 2, MidpointRounding.AwayFromZero);
				list.Add(num.ToString(CultureInfo.InvariantCulture));
			}
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex, null, ErrorSeverity.Critical);
		}
		return list.ToArray();
	}

	/// <summary>
	/// From /proc/cpuinfo it keeps the distinct "physical id" lines. When there are none, it adds
	/// one string joining the first vendor_id and model name. It then asks dmidecode for a UUID or
	/// serial number, and adds the size of the first /proc/partitions entry whose name is in that
	/// list. If dmidecode fails, the list keeps its two default labels.
	/// </summary>
	private static string[] GetHardwareInfo3Linux()
	{
		List<string> list = new List<string>();
		if (File.Exists("/proc/cpuinfo"))
		{
			string[] array = File.ReadAllLines("/proc/cpuinfo");
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			string text = null;
			string text2 = null;
			foreach (string text3 in array)
			{
				int num = text3.IndexOf("physical id", StringComparison.Ordinal);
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
					string key = text3.Substring(num).Trim();
					if (!dictionary.ContainsKey(key))
					{
						dictionary.Add(key, key);
					}
				}
				else
				{
					if (text == null && text3.StartsWith("vendor_id", StringComparison.Ordinal))
					{
						text = text3.Substring(text3.IndexOf(':') + 1).Trim();
					}
					if (text2 == null && text3.StartsWith("model name", StringComparison.Ordinal))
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
				list.Add("BIOSMANUFACTURER" + text + "BIOSVERSION" + text2);
			}
		}
		string[] cpuProductIdItems = new string[]
		{
			"System uuid",
			"system serial number"
		};
		try
		{
			Match match;
			using (Process process = new Process())
			{
				process.StartInfo.FileName = "dmidecode";
				process.StartInfo.Arguments = "--type 1";
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardOutput = true;
				process.Start();
				string text4 = process.StandardOutput.ReadToEnd();
				process.WaitForExit(1000);
				// The first pattern that matches wins: UUID, then "Serial Number", then "Serial
				// number". Each captures the rest of its line.
				match = Regex.Match(text4, "UUID:\\s+(.*)");
				if (match.Success)
				{
					cpuProductIdItems = new string[]
					{
						match.Groups[1].Value
					};
				}
				else
				{
					match = Regex.Match(text4, "Serial Number:\\s+(.*)");
					if (match.Success)
					{
						cpuProductIdItems = new string[]
						{
							match.Groups[1].Value
						};
					}
					else
					{
						match = Regex.Match(text4, "Serial number:\\s+(.*)");
						if (match.Success)
						{
							cpuProductIdItems = new string[]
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
		string[] array3;
		if (File.Exists("/proc/partitions"))
		{
			foreach (string text5 in File.ReadAllLines("/proc/partitions"))
			{
				array3 = text5.Split(new char[]
				{
					' '
				}, StringSplitOptions.RemoveEmptyEntries);
				if (array3.Length == 4)
				{
					string driveName = array3[3].Trim();
					long value;
					// !All(!=) is true when driveName equals an item in cpuProductIdItems. The
					// size column is in 1 KiB blocks, so dividing by 1048576 gives GiB, and only
					// the first match is added.
					if (!cpuProductIdItems.All((string drive) => drive != driveName) && long.TryParse(array3[2], out value))
					{
						list.Add(Math.Round((double)value / 1048576.0, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture));
						break;
					}
				}
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Conditions short-circuit from left to right, so TryAcquireUserSlot is called only for
	/// licenses that already passed the edition and status checks. The first license that passes
	/// all of them is returned, or null.
	/// </summary>
	internal License FindActiveLicense(bool hardwareMismatchDetected)
	{
		return this.licenses.FirstOrDefault((License l) => (LicenseExtensions.IsEditionLicense(l) || LicenseExtensions.IsExtendedEdition(l) || LicenseExtensions.IsWithinLimits(l)) && LicenseExtensions.GetLicenseStatus(l) == LicenseStatus.Valid && LicenseExtensions.TryAcquireUserSlot(l));
	}

	/// <summary>
	/// Same as FindActiveLicense without the IsWithinLimits alternative.
	/// </summary>
	internal License FindUpdatableLicense()
	{
		return this.licenses.FirstOrDefault((License l) => (LicenseExtensions.IsEditionLicense(l) || LicenseExtensions.IsExtendedEdition(l)) && LicenseExtensions.GetLicenseStatus(l) == LicenseStatus.Valid && LicenseExtensions.TryAcquireUserSlot(l));
	}

	/// <summary>
	/// Requires IsExtendedEdition, a Valid status and a slot.
	/// </summary>
	internal License FindStandardLicense()
	{
		return this.licenses.FirstOrDefault((License lx) => LicenseExtensions.IsExtendedEdition(lx) && LicenseExtensions.GetLicenseStatus(lx) == LicenseStatus.Valid && LicenseExtensions.TryAcquireUserSlot(lx));
	}

	internal License FindLegacyLicense()
	{
		// Requires IsAlternateEdition, a Valid status and a slot.
		return this.licenses.FirstOrDefault((License lx) => LicenseExtensions.IsAlternateEdition(lx) && LicenseExtensions.GetLicenseStatus(lx) == LicenseStatus.Valid && LicenseExtensions.TryAcquireUserSlot(lx));
	}

	internal License FindTrialLicense()
	{
		// Requires IsNetworkEdition, a Valid status and a slot.
		return this.licenses.FirstOrDefault((License lx) => LicenseExtensions.IsNetworkEdition(lx) && LicenseExtensions.GetLicenseStatus(lx) == LicenseStatus.Valid && LicenseExtensions.TryAcquireUserSlot(lx));
	}

	/// <summary>
	/// The query is lazy, so enumeration stops as soon as the count reaches minimumLicenses, and
	/// slots are tried only on the licenses needed to get there. Returns false when fewer qualify.
	/// </summary>
	internal bool HasAtLeast(int minimumLicenses)
	{
		int num = 0;
		var enumerable = from lx in this.licenses
		where LicenseExtensions.IsExtendedEdition(lx) && LicenseExtensions.GetLicenseStatus(lx) == LicenseStatus.Valid && LicenseExtensions.TryAcquireUserSlot(lx)
		select lx;
		using (var enumerator = enumerable.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				var _ = enumerator.Current;
				num++;
				if (num >= minimumLicenses)
				{
					return true;
				}
			}
		}
		return false;
	}

	internal License FindEvaluationLicense()
	{
		// Requires IsWithinLimits, a Valid status and a slot.
		return this.licenses.FirstOrDefault((License lx) => LicenseExtensions.IsWithinLimits(lx) && LicenseExtensions.GetLicenseStatus(lx) == LicenseStatus.Valid && LicenseExtensions.TryAcquireUserSlot(lx));
	}

	/// <summary>
	/// Keyed by a blob's first byte; set once by the static constructor.
	/// </summary>
	private static readonly Dictionary<int, RSAKeyInfo> keyInfos;

	/// <summary>
	/// Alphabet for the prefix character and for encoding the hash. The index of a code's second
	/// character here is its XOR mask.
	/// </summary>
	private const string hardwarePrefixes = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

	/// <summary>
	/// Static, so every instance shares one identifier cache.
	/// </summary>
	private static string[] hardwareInfoArray;

	/// <summary>
	/// Machine code for this computer, using the prefix derived from its network interface.
	/// </summary>
	private static string hardwareInfoHashData;

	/// <summary>
	/// Filled by the constructors, pruned by PruneLicenses and returned as-is by GetLicenses.
	/// </summary>
	private readonly List<License> licenses = new List<License>();

	/// <summary>
	/// Filled only by the constructor that takes raw bytes.
	/// </summary>
	private readonly List<Exception> fileExceptions = new List<Exception>();
}
