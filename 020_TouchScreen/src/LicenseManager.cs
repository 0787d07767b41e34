/*
 * Loads signed licence blobs, checks their signatures against a fixed table of public keys, and
 * keeps the parsed License objects for the rest of the program to query. Blobs come either from
 * BusinessDomain.GetLicenseData, where bad files are deleted from disk, or from an in-memory list,
 * where failures are collected in loadErrors. ParseLicense is the single path through which every
 * blob becomes a License. PruneLicenses then removes duplicate and stale entries. A separate
 * machine-bound activation serial is built from hardware ids gathered per platform, XOR-masked and
 * formatted by ComputeSerial, and checked by ValidateSerial; the hardware ids and machine id are
 * cached in static fields shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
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
  /// Verification keys, looked up by the first byte of a licence blob. ParseLicense reads Version,
  /// SignLength, KeySize, XmlKey and ExpirationDate from each entry. An entry with an expiration
  /// date rejects licences issued after that date, while an entry with an empty date accepts any
  /// issue date. Entries 1–5 and 6–9 differ in their first three arguments, which select the
  /// payload format and the key and signature sizes.
  /// </summary>
  private static readonly Dictionary<int, RSAKeyInfo> keyInfos = new Dictionary<int, RSAKeyInfo>()
  {
    {
      1,
      new RSAKeyInfo(1, 128, 1024, StringDecoder.Decode(-56716928), new DateTime?(new DateTime(2010, 7, 1)))
    },
    {
      2,
      new RSAKeyInfo(1, 128, 1024, StringDecoder.Decode(-56715586), new DateTime?(new DateTime(2011, 7, 1)))
    },
    {
      3,
      new RSAKeyInfo(1, 128, 1024, StringDecoder.Decode(-56715340), new DateTime?(new DateTime(2012, 7, 1)))
    },
    {
      4,
      new RSAKeyInfo(1, 128, 1024, StringDecoder.Decode(-56716110), new DateTime?(new DateTime(2013, 7, 1)))
    },
    {
      5,
      new RSAKeyInfo(1, 128, 1024, StringDecoder.Decode(-56715864), new DateTime?())
    },
    {
      6,
      new RSAKeyInfo(2, 256, 2048, StringDecoder.Decode(-56714586), new DateTime?(new DateTime(2018, 12, 31)))
    },
    {
      7,
      new RSAKeyInfo(2, 256, 2048, StringDecoder.Decode(-56715256), new DateTime?(new DateTime(2020, 12, 31)))
    },
    {
      8,
      new RSAKeyInfo(2, 256, 2048, StringDecoder.Decode(-56714766), new DateTime?(new DateTime(2022, 12, 31)))
    },
    {
      9,
      new RSAKeyInfo(2, 256, 2048, StringDecoder.Decode(-56713388), new DateTime?())
    }
  };
  /// <summary>
  /// Parsed licences in load order; the Get*License queries return the first match, so this order
  /// decides which licence wins.
  /// </summary>
  private readonly List<License> licenses = new List<License>();
  /// <summary>
  /// Filled only by the constructor that takes in-memory blobs; the file-based constructor tracks
  /// failures instead and leaves this empty.
  /// </summary>
  private readonly List<Exception> loadErrors = new List<Exception>();
  /// <summary>
  /// Cached result of CollectHardwareIds. A null or empty array counts as "not cached", so an empty
  /// collection is retried on every call.
  /// </summary>
  private static string[] hardwareIds;
  /// <summary>
  /// Cached serial for mode -1, meaning the mask is derived from the first network interface's
  /// address; it is computed once per process.
  /// </summary>
  private static string machineId;

  internal LicenseManager()
  {
    // Each pair maps a licence file path to its bytes; the path is kept so PruneLicenses can later
    // delete the file.
    foreach (KeyValuePair<string, byte[]> keyValuePair in BusinessDomain.GetLicenseData())
    {
      try
      {
        // FileName and Serialized are set only after parsing succeeds, because ParseLicense builds
        // a new object and knows nothing about the source.
        License license = LicenseManager.ParseLicense(keyValuePair.Value);
        license.FileName = keyValuePair.Key;
        license.Serialized = keyValuePair.Value;
        this.licenses.Add(license);
      }
      catch (InvalidLicenseException ex)
      {
        // A blob that fails the signature, format or key-date checks is treated as permanently
        // bad: the event is tracked and the file is removed so it is not read again.
        BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-56713922), string.Format(StringDecoder.Decode(-56713963), (object) ex), (string) null);
        try
        {
          // File.Delete fails on read-only files, so the read-only flag is cleared first; any
          // failure here is ignored and the file simply stays on disk.
          FileAttributes attributes = File.GetAttributes(keyValuePair.Key);
          if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            File.SetAttributes(keyValuePair.Key, attributes & ~FileAttributes.ReadOnly);
          File.Delete(keyValuePair.Key);
        }
        catch (Exception ex1)
        {
        }
      }
      catch (Exception ex)
      {
        // Unexpected errors such as I/O or decompression failures are only tracked, and the file
        // is kept, unlike the InvalidLicenseException case above.
        BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-56713922), string.Format(StringDecoder.Decode(-56713912), (object) ex), (string) null);
      }
    }
  }

  /// <summary>
  /// Builds a manager from raw blobs with no backing files, so FileName and Serialized stay unset
  /// and no file is ever deleted; errors are kept for GetLoadErrors.
  /// </summary>
  internal LicenseManager(IEnumerable<byte[]> lics)
  {
    foreach (byte[] lic in lics)
    {
      try
      {
        this.licenses.Add(LicenseManager.ParseLicense(lic));
      }
      catch (InvalidLicenseException ex)
      {
        this.loadErrors.Add((Exception) ex);
        BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-56713922), string.Format(StringDecoder.Decode(-56713803), (object) ex), (string) null);
      }
      catch (Exception ex)
      {
        this.loadErrors.Add(ex);
        BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-56713922), string.Format(StringDecoder.Decode(-56713912), (object) ex), (string) null);
      }
    }
  }

  /// <summary>
  /// Returns the live list itself, not a copy, so callers that change it change this manager's
  /// state.
  /// </summary>
  internal IList<License> GetLicenses()
  {
    return (IList<License>) this.licenses;
  }

  internal IList<Exception> GetLoadErrors()
  {
    return (IList<Exception>) this.loadErrors;
  }

  private static string[] GetHardwareIds()
  {
    if (LicenseManager.hardwareIds == null || LicenseManager.hardwareIds.Length == 0)
      LicenseManager.hardwareIds = LicenseManager.CollectHardwareIds();
    return LicenseManager.hardwareIds;
  }

  private static string GetMachineId()
  {
    // Mode -1 makes ComputeSerial derive its XOR mask from the first network interface instead of
    // from a serial character.
    if (string.IsNullOrEmpty(LicenseManager.machineId))
      LicenseManager.machineId = LicenseManager.ComputeSerial(-1, (string[]) null);
    return LicenseManager.machineId;
  }

  /// <summary>
  /// Two passes. The first collapses licences that share a Code down to one valid licence. The
  /// second drops licences whose validity or update period ended too long ago. Every removed
  /// licence also has its file deleted, ignoring delete errors.
  /// </summary>
  internal void PruneLicenses()
  {
    for (int index = this.licenses.Count - 1; index >= 0; --index)
    {
      // All licences with the same Code as the one at index, including itself; a group of one
      // needs no pruning.
      List<License> licenseList = this.licenses.FindAll((Predicate<License>) (li => li.Code == this.licenses[index].Code));
      if (licenseList.Count != 1)
      {
        List<License> list = licenseList.FindAll((Predicate<License>) (li => LicenseExtensions.GetLicenseStatus(li) == LicenseStatus.Valid));
        // If no licence in a duplicate group is valid, the whole group is kept untouched.
        if (list.Count != 0)
        {
          License license1 = (License) null;
          foreach (License license2 in list)
          {
            // Keeps the valid licence with the latest UpdatesUntil. The comparison only switches
            // when both dates exist, so a first candidate with no date is never replaced. Example:
            // valid A (updates end in month 3) and B (month 9) give B; invalid duplicates are
            // removed as well.
            if (license1 == null || license1.UpdatesUntil.HasValue && license2.UpdatesUntil.HasValue && license1.UpdatesUntil.Value < license2.UpdatesUntil.Value)
              license1 = license2;
          }
          foreach (License license2 in licenseList)
          {
            if (license2 != license1)
            {
              BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-56713922), string.Format(StringDecoder.Decode(-56713744), (object) license2.Code, (object) license1.Code), (string) null);
              try
              {
                File.Delete(license2.FileName);
              }
              catch (Exception ex)
              {
              }
              this.licenses.Remove(license2);
            }
          }
          // Removals may have shrunk the list below index, so index is clamped before the loop's
          // decrement.
          index = Math.Min(index, this.licenses.Count - 1);
        }
      }
    }
    for (int index = this.licenses.Count - 1; index >= 0; --index)
    {
      License license = this.licenses[index];
      DateTime? validUntil = license.ValidUntil;
      if (validUntil.HasValue)
      {
        DateTime dateTime = validUntil.Value;
        // Seven days of grace after ValidUntil, measured against both the current UTC time and the
        // application build date. Example: a licence whose ValidUntil was ten days ago is removed,
        // one from five days ago stays.
        if (dateTime.AddDays(7.0) < DateTime.UtcNow || dateTime.AddDays(7.0) < BusinessDomain.ApplicationVersionDate)
        {
          BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-56713922), string.Format(StringDecoder.Decode(-56720895), (object) license.Code, (object) dateTime.ToShortDateString(), (object) DateTime.UtcNow, (object) BusinessDomain.ApplicationVersionDate), (string) null);
          try
          {
            File.Delete(license.FileName);
          }
          catch (Exception ex)
          {
          }
          this.licenses.RemoveAt(index);
          // Already removed, so the UpdatesUntil check must not read this index again.
          continue;
        }
      }
      DateTime? updatesUntil = license.UpdatesUntil;
      if (updatesUntil.HasValue)
      {
        DateTime dateTime = updatesUntil.Value;
        // Updates get eighteen months of grace against both now and the build date. Example:
        // updates that ended nineteen months ago cause removal.
        if (dateTime.AddMonths(18) < DateTime.UtcNow || dateTime.AddMonths(18) < BusinessDomain.ApplicationVersionDate)
        {
          BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-56713922), string.Format(StringDecoder.Decode(-56720807), (object) license.Code, (object) dateTime.ToShortDateString(), (object) DateTime.UtcNow, (object) BusinessDomain.ApplicationVersionDate), (string) null);
          try
          {
            File.Delete(license.FileName);
          }
          catch (Exception ex)
          {
          }
          this.licenses.RemoveAt(index);
        }
      }
    }
  }

  /// <summary>
  /// Blob layout: byte 0 selects the key, the next SignLength bytes are the signature, and the rest
  /// is the signed gzip payload. Example: a 1000-byte blob with SignLength 256 gives a 256-byte
  /// signature and a 743-byte payload.
  /// </summary>
  private static License ParseLicense(byte[] lic)
  {
    // A null blob is a caller error (ArgumentNullException); every malformed blob becomes
    // InvalidLicenseException, which the constructors treat differently.
    if (lic == null)
      throw new ArgumentNullException(StringDecoder.Decode(-56720651));
    if (lic.Length < 1)
      throw new InvalidLicenseException();
    int key = (int) lic[0];
    if (!LicenseManager.keyInfos.ContainsKey(key))
      throw new InvalidLicenseException();
    RSAKeyInfo rsaKeyInfo = LicenseManager.keyInfos[key];
    // Needs at least the key byte plus a full signature; a payload of zero bytes passes this check
    // but then fails verification or decompression.
    if (lic.Length < rsaKeyInfo.SignLength + 1)
      throw new InvalidLicenseException();
    byte[] numArray1 = new byte[rsaKeyInfo.SignLength];
    byte[] numArray2 = new byte[lic.Length - rsaKeyInfo.SignLength - 1];
    for (int index = 1; index < rsaKeyInfo.SignLength + 1; ++index)
      numArray1[index - 1] = lic[index];
    for (int index = rsaKeyInfo.SignLength + 1; index < lic.Length; ++index)
      numArray2[index - rsaKeyInfo.SignLength - 1] = lic[index];
    using (RSACryptoServiceProvider cryptoServiceProvider = new RSACryptoServiceProvider(rsaKeyInfo.KeySize))
    {
      cryptoServiceProvider.FromXmlString(rsaKeyInfo.XmlKey);
      // The signature covers the still-compressed payload, so nothing is decompressed or
      // deserialized before it is verified.
      if (!cryptoServiceProvider.VerifyData(numArray2, (object) StringDecoder.Decode(-56720702), numArray1))
        throw new InvalidLicenseException();
    }
    License license = (License) null;
    // Version 1 payloads are gzip-compressed UTF-16 XML, read with DTD processing prohibited and
    // no resolver. Version 2 payloads are gzip-compressed UTF-8 JSON. Any other version leaves
    // license null and is rejected below.
    if (rsaKeyInfo.Version == 1)
    {
      XmlSerializer xmlSerializer = new XmlSerializer(typeof (License));
      using (StringReader stringReader = new StringReader(new UnicodeEncoding().GetString(DataHelper.GUnZip(numArray2))))
      using (XmlReader xmlReader = XmlReader.Create((TextReader) stringReader, new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = (XmlResolver) null }))
        license = (License) xmlSerializer.Deserialize(xmlReader);
    }
    else if (rsaKeyInfo.Version == 2)
      license = JsonConvert.DeserializeObject<License>(Encoding.UTF8.GetString(DataHelper.GUnZip(numArray2)));
    // IssuedDate is required, because the key-expiry rule below depends on it.
    if (license == null || !license.IssuedDate.HasValue)
      throw new InvalidLicenseException();
    // A key past its expiration date still verifies licences issued on or before that date, but
    // rejects newer ones.
    if (rsaKeyInfo.ExpirationDate.HasValue && license.IssuedDate.Value > rsaKeyInfo.ExpirationDate.Value)
      throw new InvalidLicenseException();
    return license;
  }

  internal static string GetMachineIdOrEmpty(int mode)
  {
    // Any mode other than 1 reports nothing, so callers can send the result without checking the
    // mode themselves.
    return mode == 1 ? LicenseManager.GetMachineId() : string.Empty;
  }

  internal static string GetHardwareInfoOrEmpty(int mode)
  {
    return mode == 1 ? string.Join(StringDecoder.Decode(-56720689), LicenseManager.GetHardwareIds()) : string.Empty;
  }

  internal static string GetFreeLicenseFilePath()
  {
    string path;
    int index = 0;
    do
    {
      // Index 0 uses the base name with an empty suffix; later indexes add a separator and the
      // number. The loop stops at the first path that does not exist, or after index 99, in which
      // case path 99 is returned whether it exists or not.
      path = Path.Combine(StoragePaths.CommonAppDataFolder, string.Format(StringDecoder.Decode(-56720681), index == 0 ? (object) string.Empty : (object) (StringDecoder.Decode(-56720598) + index.ToString())));
      ++index;
    }
    while (File.Exists(path) && index < 100);
    return path;
  }

  internal static void ShowErrorDialog(string errorType)
  {
    // The support text is appended to the caller's message and is empty for all but one product
    // name.
    using (MessageError messageError = new MessageError(errorType + LicenseManager.GetErrorSupportText(), ErrorSeverity.Warning))
    {
      // That product also gets a Cancel button with its own label; others show only OK.
      if (DataHelper.ProductName == StringDecoder.Decode(-56720590))
      {
        messageError.Buttons = MessageButtons.Cancel | MessageButtons.OK;
        messageError.SetButtonText(MessageButtons.Cancel, Translator.GetString(StringDecoder.Decode(-56720580)));
      }
      else
        messageError.Buttons = MessageButtons.OK;
      messageError.SetButtonText(MessageButtons.OK, Translator.GetString(StringDecoder.Decode(-56720622)));
      // Only the OK response goes on to track the event and open the browser; Cancel, or closing
      // the dialog, just disposes it.
      if (messageError.Run() != Gtk.ResponseType.Ok)
        return;
      BusinessDomain.FeedbackProvider.TrackEvent(StringDecoder.Decode(-56720610), StringDecoder.Decode(-56720530), (string) null);
      string urI = StringDecoder.Decode(-56720559);
      // For one UI language the URL has one substring replaced before it is opened.
      if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower() == StringDecoder.Decode(-56720455))
        urI = urI.Replace(StringDecoder.Decode(-56720512), StringDecoder.Decode(-56720499));
      ComponentHelper.OpenUrlInBrowser(urI);
    }
  }

  internal static string GetErrorSupportText()
  {
    // Products other than the matching one get no support text, so ShowErrorDialog shows only the
    // error type for them.
    if (DataHelper.ProductName != StringDecoder.Decode(-56720590))
      return string.Empty;
    return StringDecoder.Decode(-56720486) + string.Format(Translator.GetString(StringDecoder.Decode(-56720415)), (object) (StringDecoder.Decode(-56720689) + Translator.GetString(StringDecoder.Decode(-56721403))), (object) Translator.GetString(StringDecoder.Decode(-56721390)), (object) StringDecoder.Decode(-56721307), (object) Translator.GetString(StringDecoder.Decode(-56721286)));
  }

  internal static string GetExpirationNotice(DateTime until)
  {
    // Shown only while the licence has not yet expired by BusinessDomain.Now; afterwards, or for
    // other products, the notice is empty.
    if (DataHelper.ProductName == StringDecoder.Decode(-56720590) && BusinessDomain.Now <= until)
      return StringDecoder.Decode(-56720486) + string.Format(Translator.GetString(StringDecoder.Decode(-56721336)), (object) BusinessDomain.GetFormattedDate(until));
    return string.Empty;
  }

  internal static LicenseStatus ValidateActivationCode(string serial, string[] ids)
  {
    if (string.IsNullOrEmpty(serial))
      return LicenseStatus.NonExistent;
    // Only serials whose first character is '3' are checked; anything else, like null or empty,
    // counts as NonExistent rather than a mismatch.
    return serial[0] == '3' ? LicenseManager.ValidateSerial(serial, ids) : LicenseStatus.NonExistent;
  }

  private static LicenseStatus ValidateSerial(string serial, string[] ids)
  {
    // The second character's position in the serial alphabet is the XOR mask ComputeSerial must
    // use. A character not in the alphabet gives -1, which makes ComputeSerial derive the mask
    // from the network address instead.
    int mode = StringDecoder.Decode(-56721271).IndexOf(serial.Substring(1, 1), StringComparison.Ordinal);
    try
    {
      if (serial == LicenseManager.ComputeSerial(mode, ids))
        return LicenseStatus.Valid;
      // Extra hardware candidates are tried only when the caller supplied no ids. On Windows there
      // is one candidate per disk, so a serial tied to any disk of this machine is accepted.
      if (ids == null)
      {
        foreach (string[] ids1 in LicenseManager.GetHardwareIdCandidates())
        {
          if (serial == LicenseManager.ComputeSerial(mode, ids1))
            return LicenseStatus.Valid;
        }
      }
      return LicenseStatus.SerialMismatch;
    }
    catch (Exception ex)
    {
      // Any failure while gathering hardware or hashing yields CheckFailed, which is distinct from
      // SerialMismatch.
      ErrorHandling.LogException(ex, (string) null);
      return LicenseStatus.CheckFailed;
    }
  }

  private static string ComputeSerial(int mode, string[] ids)
  {
    // With null ids the cached hardware ids of this machine are used. The join order matters,
    // since a different order gives a different hash.
    string s = string.Join(StringDecoder.Decode(-56721162), ids ?? LicenseManager.GetHardwareIds());
    byte[] hash;
    using (MD5 md5 = MD5.Create())
      hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s));
    if (mode < 0)
    {
      NetworkInterface[] networkInterfaceArray;
      try
      {
        networkInterfaceArray = NetworkInterface.GetAllNetworkInterfaces();
      }
      catch (Exception ex)
      {
        networkInterfaceArray = new NetworkInterface[0];
      }
      if (networkInterfaceArray.Length == 0)
      {
        // With no network interfaces, the mask is the position of a fixed character in the
        // alphabet.
        mode = (int) (byte) StringDecoder.Decode(-56721271).IndexOf(StringDecoder.Decode(-56721154), StringComparison.Ordinal);
      }
      else
      {
        byte[] addressBytes = networkInterfaceArray[0].GetPhysicalAddress().GetAddressBytes();
        byte num = 0;
        foreach (byte b in addressBytes)
          num ^= b;
        // The address bytes are XOR-folded into one byte and reduced mod 36, giving a mask from 0
        // to 35. Example: bytes 0x12 and 0x34 fold to 0x26 = 38, so the mask is 2.
        mode = (int) (byte) ((uint) num % 36U);
      }
    }
    for (int index = 0; index < hash.Length; ++index)
      hash[index] ^= (byte) mode;
    string s1 = Str.ToFormattedStringOld(hash, StringDecoder.Decode(-56721271));
    // The serial puts a fixed prefix first, then the alphabet character at the mask's position, so
    // ValidateSerial can recover the mask from character 1. It ends with the formatted hash minus
    // its first two characters.
    return string.Format(StringDecoder.Decode(-56721210), (object) StringDecoder.Decode(-56721194), (object) StringDecoder.Decode(-56721271)[mode], (object) s1.Substring(2));
  }

  private static string[] CollectHardwareIds()
  {
    switch (PlatformHelper.Platform)
    {
      case PlatformTypes.Windows:
        // Windows, macOS and every other platform (treated as Linux) each have their own
        // collector. Their results are not comparable, so a serial only matches on the platform it
        // was made for.
        return LicenseManager.crx();
      case PlatformTypes.MacOSX:
        return LicenseManager.GetMacHardwareIds();
      default:
        return LicenseManager.GetLinuxHardwareIds();
    }
  }

  /// <summary>
  /// Runs two WMI queries on one searcher. The first gathers distinct trimmed values of one
  /// property into cpus; a dictionary is used only to drop duplicates while keeping first-seen
  /// order of keys. The second lists disks with their size, a flag and a descriptive string.
  /// </summary>
  private static void QueryWindowsHardware(out List<string> cpus, out List<Tuple<ulong, bool, string>> disks)
  {
    cpus = new List<string>();
    disks = new List<Tuple<ulong, bool, string>>();
    ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher();
    managementObjectSearcher.Query = new ObjectQuery(StringDecoder.Decode(-56721186));
    Dictionary<string, string> dictionary = new Dictionary<string, string>();
    foreach (ManagementObject managementObject in managementObjectSearcher.Get())
    {
      PropertyData property = managementObject.Properties[StringDecoder.Decode(-56721145)];
      if (property.Value != null)
      {
        string key = property.Value.ToString().Trim();
        if (!dictionary.ContainsKey(key))
          dictionary.Add(key, key);
      }
    }
    cpus.AddRange((IEnumerable<string>) dictionary.Keys);
    managementObjectSearcher.Query = new ObjectQuery(StringDecoder.Decode(-56721140));
    foreach (ManagementObject managementObject in managementObjectSearcher.Get())
    {
      PropertyData property1 = managementObject.Properties[StringDecoder.Decode(-56721061)];
      if (property1.Value != null)
      {
        ushort[] numArray = (ushort[]) property1.Value;
        // Objects whose array property contains the value 7 are skipped entirely.
        if (((IEnumerable<ushort>) numArray).Any<ushort>((Func<ushort, bool>) (t => (int) t == 7)))
          continue;
      }
      bool flag = false;
      string str1 = (string) null;
      PropertyData property2 = managementObject.Properties[StringDecoder.Decode(-56720984)];
      if (property2.Value != null)
      {
        string str2 = (string) property2.Value;
        str1 = str2;
        // The flag is set when either of two string properties contains a fixed marker; the second
        // property is checked only if the first did not set it.
        if (str2 == null || str1.Contains(StringDecoder.Decode(-56720966)))
          flag = true;
      }
      if (!flag)
      {
        PropertyData property3 = managementObject.Properties[StringDecoder.Decode(-56721013)];
        if (property3.Value != null && ((string) property3.Value).Contains(StringDecoder.Decode(-56720966)))
          flag = true;
      }
      PropertyData property4 = managementObject.Properties[StringDecoder.Decode(-56720997)];
      // Objects without a size value add no disk entry, so the disk list may be shorter than the
      // query result.
      if (property4.Value != null)
        disks.Add(new Tuple<ulong, bool, string>((ulong) property4.Value, flag, str1 ?? string.Empty));
    }
  }

  private static string FormatGigabytes(ulong bytes)
  {
    // Divides bytes by 1024^3 and rounds to two decimals with invariant culture, so every locale
    // gives the same text. Example: 500107862016 gives "465.76".
    return Math.Round((double) bytes / Math.Pow(1024.0, 3.0), 2, MidpointRounding.AwayFromZero).ToString((IFormatProvider) CultureInfo.InvariantCulture);
  }

  private static List<string[]> GetHardwareIdCandidates()
  {
    if (PlatformHelper.Platform == PlatformTypes.Windows)
      return LicenseManager.GetWindowsHardwareIdCandidates();
    return new List<string[]>()
    {
      LicenseManager.CollectHardwareIds()
    };
  }

  private static List<string[]> GetWindowsHardwareIdCandidates()
  {
    List<string[]> stringArrayList = new List<string[]>();
    List<string> cpus;
    List<Tuple<ulong, bool, string>> disks;
    LicenseManager.QueryWindowsHardware(out cpus, out disks);
    foreach (Tuple<ulong, bool, string> tuple in disks)
    {
      // Each candidate is the full CPU list plus the size of one disk, so the ids change if the
      // CPUs change but survive swapping among the listed disks.
      List<string> stringList = new List<string>((IEnumerable<string>) cpus);
      stringList.Add(LicenseManager.FormatGigabytes(tuple.Item1));
      stringArrayList.Add(stringList.ToArray());
    }
    if (stringArrayList.Count == 0)
      stringArrayList.Add(LicenseManager.CollectHardwareIds());
    return stringArrayList;
  }

  private static string[] GetMacHardwareIds()
  {
    List<string> stringList = new List<string>();
    try
    {
      using (Process process = new Process())
      {
        process.StartInfo.FileName = StringDecoder.Decode(-56720928);
        process.StartInfo.Arguments = StringDecoder.Decode(-56720909);
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardOutput = true;
        process.Start();
        // The first tool's output, with NUL characters removed, becomes the first id as-is.
        string str = process.StandardOutput.ReadToEnd().Replace(char.MinValue.ToString(), string.Empty);
        // Output is read to the end before the one-second wait, so the wait does not block on a
        // full output pipe; its timeout is not checked.
        process.WaitForExit(1000);
        stringList.Add(str);
      }
      string input;
      using (Process process = new Process())
      {
        process.StartInfo.FileName = StringDecoder.Decode(-56720944);
        process.StartInfo.Arguments = StringDecoder.Decode(-56719839);
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardOutput = true;
        process.Start();
        input = process.StandardOutput.ReadToEnd();
        process.WaitForExit(1000);
      }
      string m;
      using (Process process = new Process())
      {
        process.StartInfo.FileName = StringDecoder.Decode(-56720944);
        // The second tool's output is searched for a value (regex group 1) that becomes part of
        // the third tool's arguments; with no match, an empty group value is appended.
        process.StartInfo.Arguments = StringDecoder.Decode(-56719828) + Regex.Match(input, StringDecoder.Decode(-56719816), RegexOptions.IgnoreCase).Groups[1].Value;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardOutput = true;
        process.Start();
        m = process.StandardOutput.ReadToEnd();
        process.WaitForExit(1000);
      }
      string s = (string) null;
      // Two patterns are tried in turn for a numeric size; with neither matching, no size id is
      // added.
      System.Text.RegularExpressions.Match match = Regex.Match(m, StringDecoder.Decode(-56719848));
      if (match.Success)
      {
        s = match.Groups[1].Value;
      }
      else
      {
        match = Regex.Match(m, StringDecoder.Decode(-56719808));
        if (match.Success)
          s = match.Groups[1].Value;
      }
      if (s != null)
      {
        double num = double.Parse(s, (IFormatProvider) CultureInfo.InvariantCulture);
        // The number is parsed with invariant culture and converted to units of 2^30, rounded to
        // two decimals, so it is on the same scale as FormatGigabytes.
        double bytes = Math.Round(num / Math.Pow(2.0, 30.0), 2, MidpointRounding.AwayFromZero);
        stringList.Add(bytes.ToString((IFormatProvider) CultureInfo.InvariantCulture));
      }
    }
    catch (Exception ex)
    {
      // Any failure is logged and whatever ids were gathered so far are still returned, possibly
      // none.
      ErrorHandling.LogException(ex, (string) null, ErrorSeverity.Violation);
    }
    return stringList.ToArray();
  }

  private static string[] GetLinuxHardwareIds()
  {
    List<string> stringList = new List<string>();
    if (File.Exists(StringDecoder.Decode(-56719703)))
    {
      string[] strArray = File.ReadAllLines(StringDecoder.Decode(-56719703));
      Dictionary<string, string> dictionary = new Dictionary<string, string>();
      string str1 = (string) null;
      string str2 = (string) null;
      foreach (string str3 in strArray)
      {
        // On lines that contain the marker, scanning starts 10 characters later and skips
        // whitespace and ':' to find the value. If no such character is found, num stays at the
        // marker and the whole rest of the line is taken.
        int num = str3.IndexOf(StringDecoder.Decode(-56719683), StringComparison.Ordinal);
        if (num >= 0)
        {
          for (int index = num + 10; index < str3.Length; ++index)
          {
            if (!char.IsWhiteSpace(str3[index]) && str3[index] != ':')
            {
              num = index;
              break;
            }
          }
          string key = str3.Substring(num).Trim();
          if (!dictionary.ContainsKey(key))
            dictionary.Add(key, key);
        }
        else
        {
          // Only the first line with each prefix is kept; everything after the first ':' is the
          // value.
          if (str1 == null && str3.StartsWith(StringDecoder.Decode(-56719732), StringComparison.Ordinal))
            str1 = str3.Substring(str3.IndexOf(':') + 1).Trim();
          if (str2 == null && str3.StartsWith(StringDecoder.Decode(-56719642), StringComparison.Ordinal))
            str2 = str3.Substring(str3.IndexOf(':') + 1).Trim();
        }
      }
      // Values from marker lines win. Only when there are none, and both prefixed values were
      // found, are those two combined into one id.
      if (dictionary.Count > 0)
        stringList.AddRange((IEnumerable<string>) dictionary.Keys);
      else if (str1 != null && str2 != null)
        stringList.Add(StringDecoder.Decode(-56719625) + str1 + StringDecoder.Decode(-56719620) + str2);
    }
    // Default device names, used when the tool output below matches none of the patterns or the
    // tool cannot be run.
    string[] col = new string[2]
    {
      StringDecoder.Decode(-56719676),
      StringDecoder.Decode(-56719662)
    };
    try
    {
      using (Process process = new Process())
      {
        process.StartInfo.FileName = StringDecoder.Decode(-56719656);
        process.StartInfo.Arguments = StringDecoder.Decode(-56719577);
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardOutput = true;
        process.Start();
        string input = process.StandardOutput.ReadToEnd();
        process.WaitForExit(1000);
        // The first of three patterns that matches decides the single device name; a failure to
        // run the tool is ignored and the defaults stay.
        System.Text.RegularExpressions.Match match = Regex.Match(input, StringDecoder.Decode(-56719569));
        if (match.Success)
        {
          col = new string[1]{ match.Groups[1].Value };
        }
        else
        {
          match = Regex.Match(input, StringDecoder.Decode(-56719610));
          if (match.Success)
          {
            col = new string[1]{ match.Groups[1].Value };
          }
          else
          {
            match = Regex.Match(input, StringDecoder.Decode(-56719587));
            if (match.Success)
              col = new string[1]{ match.Groups[1].Value };
          }
        }
      }
    }
    catch (Exception ex)
    {
    }
    if (File.Exists(StringDecoder.Decode(-56719495)))
    {
      foreach (string line in File.ReadAllLines(StringDecoder.Decode(-56719495)))
      {
        string[] strArray = line.Split(new char[1]{ ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (strArray.Length == 4)
        {
          string s = strArray[3].Trim();
          // The double negation means "some entry in col equals the fourth field".
          if (!((IEnumerable<string>) col).All<string>((Func<string, bool>) (d => d != s)))
          {
            long result;
            if (long.TryParse(strArray[2], out result))
            {
              // The third field is divided by 1048576 (2^20) and rounded to two decimals. Example:
              // 488386584 gives "465.76". Only the first matching line is used.
              stringList.Add(Math.Round((double) result / 1048576.0, 2, MidpointRounding.AwayFromZero).ToString((IFormatProvider) CultureInfo.InvariantCulture));
              break;
            }
          }
        }
      }
    }
    return stringList.ToArray();
  }

  internal License GetActiveLicense(bool warehouseEnabled)
  {
    // Picks the first licence that is Valid and is of limited or mixed type, or else within its
    // limits. RegisterLicenseUser is called on each such candidate in list order until one returns
    // true, so earlier candidates may be registered before a later one is chosen.
    return this.licenses.FirstOrDefault<License>((Func<License, bool>) (l =>
    {
      if (!LicenseExtensions.IsLimitedType(l) && !LicenseExtensions.IsMixedType(l) && !LicenseExtensions.IsWithinLimits(l) || LicenseExtensions.GetLicenseStatus(l) != LicenseStatus.Valid)
        return false;
      return LicenseExtensions.RegisterLicenseUser(l);
    }));
  }

  internal License GetUpdatableLicense()
  {
    return this.licenses.FirstOrDefault<License>((Func<License, bool>) (l =>
    {
      // Same as GetActiveLicense but without the within-limits alternative, so only limited or
      // mixed types qualify.
      if (!LicenseExtensions.IsLimitedType(l) && !LicenseExtensions.IsMixedType(l) || LicenseExtensions.GetLicenseStatus(l) != LicenseStatus.Valid)
        return false;
      return LicenseExtensions.RegisterLicenseUser(l);
    }));
  }

  internal License GetTrialLicense()
  {
    // First valid mixed-type licence that RegisterLicenseUser accepts; it is never called on
    // licences that fail the earlier checks.
    return this.licenses.FirstOrDefault<License>((Func<License, bool>) (l => LicenseExtensions.IsMixedType(l) && LicenseExtensions.GetLicenseStatus(l) == LicenseStatus.Valid && LicenseExtensions.RegisterLicenseUser(l)));
  }

  internal License GetSubscriptionLicense()
  {
    return this.licenses.FirstOrDefault<License>((Func<License, bool>) (l => LicenseExtensions.IsServerType(l) && LicenseExtensions.GetLicenseStatus(l) == LicenseStatus.Valid && LicenseExtensions.RegisterLicenseUser(l)));
  }

  internal License GetCurrentLicense()
  {
    return this.licenses.FirstOrDefault<License>((Func<License, bool>) (l => LicenseExtensions.IsTerminalType(l) && LicenseExtensions.GetLicenseStatus(l) == LicenseStatus.Valid && LicenseExtensions.RegisterLicenseUser(l)));
  }

  /// <summary>
  /// Counts valid, registered mixed-type licences and stops as soon as the count reaches ndocsLics.
  /// Example: with ndocsLics 2 and three qualifying licences, it returns true after the second and
  /// never registers the third. A count of 0 or less returns true only if at least one licence
  /// qualifies.
  /// </summary>
  internal bool HasLicenseCount(int ndocsLics)
  {
    int num = 0;
    foreach (License license in this.licenses.Where<License>((Func<License, bool>) (l => LicenseExtensions.IsMixedType(l) && LicenseExtensions.GetLicenseStatus(l) == LicenseStatus.Valid && LicenseExtensions.RegisterLicenseUser(l))))
    {
      ++num;
      if (num >= ndocsLics)
        return true;
    }
    return false;
  }

  internal License GetValidLicense()
  {
    // Unlike GetActiveLicense, type does not matter here: any valid licence within its limits that
    // RegisterLicenseUser accepts.
    return this.licenses.FirstOrDefault<License>((Func<License, bool>) (l => LicenseExtensions.IsWithinLimits(l) && LicenseExtensions.GetLicenseStatus(l) == LicenseStatus.Valid && LicenseExtensions.RegisterLicenseUser(l)));
  }
}
