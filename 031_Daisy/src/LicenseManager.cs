/*
 * Loads signed license blobs, checks them against this machine or an attached cash receipt
 * printer, and builds the challenge codes that licenses are matched against. Either constructor
 * passes each blob to DeserializeLicense, which picks an RSA public key by the blob's first byte,
 * verifies the signature, then decompresses and XML-deserializes the payload. ValidateLicense
 * checks product, dates and challenge code, comparing the code either with the printer's own code
 * or with one recomputed from hardware identifiers (network addresses and disk size, gathered per
 * platform). Static fields cache the hardware list, the machine code, the product count and the
 * sync status provider for the life of the process. PruneLicenses then drops duplicate codes and
 * deletes expired files, and TryAcquireLicenseLock holds an exclusive temp file for each license
 * code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

#pragma warning disable 219, 162

internal sealed class LicenseManager
{
    /// <summary>
    /// Public keys indexed by the number stored in the first byte of a serialized license; filled
    /// once by the static constructor and only read afterwards.
    /// </summary>
    private static readonly Dictionary<int, RSAKeyInfo> rsaKeyInfos;

    /// <summary>
    /// Cached result of GetHardwareIdentifiers(true), which reports disk size in rounded gigabytes
    /// rather than raw bytes.
    /// </summary>
    private static string[] hardwareComponents;

    private static string machineCode;

    /// <summary>
    /// Product count, the time it was read and the database it came from, which together form a
    /// four-hour cache for GetProductCount.
    /// </summary>
    private static long productCount;

    private static DateTime? productCountTime;

    private static string productCountDatabase;

    private static ISyncStatusProvider syncStatusProvider;

    /// <summary>
    /// Registers key numbers 1 to 5. Key 5 has no expiration date, so DeserializeLicense puts no
    /// cap on the issue date of licenses signed with it, while licenses signed with keys 1 to 4 are
    /// rejected if issued after that key's date.
    /// </summary>
    static LicenseManager()
    {
        var rsaKeys = new Dictionary<int, RSAKeyInfo>();

        rsaKeys.Add(1, new RSAKeyInfo(128, 
                                      string.Format("{0}{1}{2}{3}{4}{5}", "<RSAKeyValue><Modulus>xSeX8d3dD0", 
                                                    "J3EFz5M6FMcrxqyfIyW3PCgi8iTF3BSJjvN0", 
                                                    "sUcD/yxTBs7MuEJlaD0GC/Ha+5G+v39yRQ", 
                                                    "Mnvf9hXc4d0DgPNBT/BVrSJxJa", "MWVpwP4FudYt2kAc=</Modulus><Exponent>", "AQAB</Exponent></RSAKeyValue>"), 
                                      new DateTime(2010, 7, 1)));
        rsaKeys.Add(2, new RSAKeyInfo(128, 
                                      string.Format("{0}{1}{2}{3}{4}", "<RSAKeyValue><Modulus>", "6iv203D7CEMwa4ngSRZ5PCizXwes4WalIRLw", 
                                                    "q+jRvfH+cgqo5rDd04zqobZsvCnSYjhzMZXj", "amSfCXCtMegtr8Kf6RcCG95zflwDE1Dsd32fQwO4",
                                                    "0D9NGbQun6s=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"), 
                                      new DateTime(2011, 7, 1)));
        rsaKeys.Add(3, new RSAKeyInfo(128, 
                                      string.Format("{0}{1}{2}{3}{4}{5}", "<RSAKeyValue><Modulus>mO8F69mo35Z9dkTmsaeut4HGqgJwJ7rDjmSkr8+", 
                                                    "8Kgk8WS9rwdh4PU/blgm0zib/442L+eRGkwFs", 
                                                    "eckROQ9WUCcNtI4ZUcEXluBBk7iONPeaoeFd6", 
                                                    "+1BETr9w0vZC0NPqROKMK1PU923Hjd/CLFeh1", "KIV3t9HwsihPfk5aIZ0U=</Modulus><Exponent>", "AQAB</Exponent></RSAKeyValue>"), 
                                      new DateTime(2012, 7, 1)));
        rsaKeys.Add(4, new RSAKeyInfo(128, 
                                      string.Format("{0}{1}{2}{3}{4}{5}", "<RSAKeyValue><Modulus>quyvS7tasqYBjHXrn6i7iEDCB9JB1DGYN+0qvKfGlyun3", 
                                                    "DyDfgMSSrQxbAr6k9yeXJOvc/C6bEDVBgrk4", "9yHVECov0ii4wdJkRAmaxbv9Y4T8I/OI+cQsED+Y65", 
                                                    "BwXDv81mT70D6IZbJAAVZ1tiUPYTJDIeMQAG2R3gaQE", "6SwmPpLM=</Modulus><Exponent>", "AQAB</Exponent></RSAKeyValue>"), 
                                      new DateTime(2013, 7, 1)));
        rsaKeys.Add(5, new RSAKeyInfo(128, 
                                      String.Format("{0}{1}{2}{3}{4}{5}", "<RSAKeyValue><Modulus>qppgzdziKRqi3kjY8SHsSdNevMcaOh", 
                                                    "xPUkmkHd47qm8by6JMCZ3qlj43nWD6CkPt5gu", 
                                                    "EuRWZLj6bXnTH4KvIXRDky+yxmVxGJNPd9dlu0", 
                                                    "X7tAkNnpXniAPpkzOtLTPIjiIV2KPuNGxyzJ8hXd0B2q", "61CM4F0gItZPQM=</Modulus><Exponent>", "AQAB</Exponent></RSAKeyValue>"),
                                      null));


        rsaKeyInfos = rsaKeys;
    }


    private readonly List<License> licenses = new List<License>();

    /// <summary>
    /// Keys are file paths. A blob that fails signature or format checks has its file deleted, and
    /// a failed delete is ignored so loading goes on. A null blob raises ArgumentNullException,
    /// which is not caught here.
    /// </summary>
    internal LicenseManager(Dictionary<string, byte[]> licenses)
    {
        foreach (var license in licenses)
        {
            try
            {
                License parsed = DeserializeLicense(license.Value);
                parsed.FileName = license.Key;
                parsed.Serialized = license.Value;

                this.licenses.Add(parsed);
            }
            catch (InvalidLicenseException)
            {
                try { File.Delete(license.Key); }
                catch (Exception) { }
            }
        }
    }

    /// <summary>
    /// Raw blobs with no file behind them: invalid ones are skipped silently and FileName stays
    /// unset, so PruneLicenses cannot delete anything for these entries.
    /// </summary>
    internal LicenseManager(IEnumerable<byte[]> licenses)
    {
        foreach (var license in licenses)
        {
            try
            {
                License parsed = DeserializeLicense(license);
                this.licenses.Add(parsed);
            }
            catch (InvalidLicenseException)
            {
            }
        }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so PruneLicenses' removals show through it.
    /// </summary>
    internal IList<License> GetLicenses() { return this.licenses; }

    #region Challange code calculation
    private static string[] GetHardwareComponents()
    {
        // An empty array is treated like a missing one, so a failed hardware query is retried on
        // the next call instead of being cached.
        if (hardwareComponents == null || hardwareComponents.Length == 0) hardwareComponents = GetHardwareIdentifiers(true);
        return hardwareComponents;
    }

    internal static string GetMachineCode()
    {
        if (string.IsNullOrEmpty(machineCode))
        {
            // Shift -1 derives the shift from the first network interface, and null components
            // with the "co" prefix make ComputeShiftedCode read fresh identifiers with disk size
            // in bytes, not the cached gigabyte list.
            machineCode = ComputeShiftedCode(-1, "co",  
                      null);
        }
        return machineCode;
    }
    #endregion

    private static long GetProductCount()
    {
        DataProvider dataProvider = BusinessDomain.DataAccessProvider;
        if (dataProvider == null) return 0;

        // Re-queries when nothing is cached, the cache is older than four hours, or the active
        // database has changed since the last read. A null provider returns 0 above without
        // touching the cache.
        if (!productCountTime.HasValue || productCountTime.Value.AddHours(4) < DateTime.Now || dataProvider.Database != productCountDatabase)
        {
            productCount = dataProvider.ExecuteScalar<long>("SELECT [dbo].[fProductQty_Snt] ()");
            productCountTime = DateTime.Now;
            productCountDatabase = dataProvider.Database;
        }
        
        return productCount;
    }


    private static bool IsSyncProvisioned()
    {
        if (syncStatusProvider == null)
        {
            // Instantiates extension nodes lazily and in order until one yields an
            // ISyncStatusProvider. If none does, the field stays null and the lookup runs again on
            // the next call.
            IEnumerable<TypeExtensionNode> syncNodes = AddinManager.GetExtensionNodes(
                "/Warehouse/Business/SyncStatusProvider").Cast<TypeExtensionNode>();
            syncStatusProvider = syncNodes.Select(static node => node.CreateInstance()).OfType<ISyncStatusProvider>().FirstOrDefault();
        }

        return syncStatusProvider != null && syncStatusProvider.IsProvisioned;
    }
    /// <summary>
    /// Check if product count exceeds the limit
    /// </summary>
    /// <returns>Result of check</returns>
    internal static bool ExceedsUsageThreshold() { return (IsSyncProvisioned() ? GetProductCount() > 1000 : GetProductCount() > 100); }

    /// <summary>
    /// First pass: for each license code held by more than one license, keeps the fully valid copy
    /// with the latest UpdatesUntil, removes the other copies from the list and deletes their
    /// files. Codes with no valid copy are left as they are. Second pass: deletes the files of
    /// expired licenses but leaves their entries in the list.
    /// </summary>
    internal void PruneLicenses()
    {
        for (int index = this.licenses.Count - 1; index >= 0; index--)
        {
            License license = this.licenses[index];

            var collision = licenses.FindAll(x => x.Code == license.Code);
            if (collision.Count != 1)
            {
                // Only licenses that pass every ValidateLicense check, challenge code included,
                // qualify to be kept.
                var withChallangeCode = collision.FindAll(x => ValidateLicense(x) == LicenseStatus.Valid);

                if (withChallangeCode.Count != 0)
                {
             
                    License toSave = null;
                    foreach (License addLicense in withChallangeCode)
                    {
                        if (toSave != null)
                        {
                            if (toSave.UpdatesUntil < addLicense.UpdatesUntil)
                                toSave = addLicense;
                        }
                        else
                            toSave = addLicense;
                    }

                    foreach (License remLicense in collision)
                    {
                        if (!ReferenceEquals(remLicense, toSave))
                        {
                            licenses.Remove(remLicense);
                            try
                            {
                                File.Delete(remLicense.FileName);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // Removing several entries can leave index past the new end. Clamping keeps
                    // the next decrement inside the list.
                    index = Math.Min(index, this.licenses.Count - 1);
                }
            }
        }

        for (int index = this.licenses.Count - 1; index >= 0; index--)
        {
            License license = this.licenses[index];
            if(!license.ValidUntil.HasValue) continue;
            
            // Expired means ValidUntil is in the past or earlier than the application version
            // date, the same test ValidateLicense uses for LicenseStatus.Expired.
            if (license.ValidUntil.Value < DateTime.UtcNow || license.ValidUntil.Value < BusinessDomain.ApplicationVersionDate)
            {
                // license expired
                try
                {
                    File.Delete(licenses[index].FileName);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Layout: byte 0 is the key number, the next SignLength bytes are the signature, and the rest
    /// is the gzip payload. For example, with a SignLength of 128, a 300-byte blob gives a
    /// signature at indexes 1 to 128 and a 171-byte payload starting at index 129.
    /// </summary>
    private static License DeserializeLicense(byte[] serialized)
    {
        #region Precondition checks
        if (serialized == null)
        {
            throw new ArgumentNullException("ch");
        }
        if (serialized.Length < 1)
        {
            throw new InvalidLicenseException();
        }
        int drvNumber = serialized[0];

        if (rsaKeyInfos.ContainsKey(drvNumber) == false)
        {
            throw new InvalidLicenseException();
        }
        RSAKeyInfo keyInfo = rsaKeyInfos[drvNumber];
        #endregion
        // Needs at least the key byte plus a full signature. A blob of exactly that length yields
        // an empty payload, which then fails verification or deserialization.
        if (serialized.Length < keyInfo.SignLength + 1)
        {
            throw new InvalidLicenseException();
        }
        var signature = new byte[keyInfo.SignLength];
        var payload = new byte[serialized.Length - keyInfo.SignLength - 1];
        for (var i = 1; i < keyInfo.SignLength + 1; i++)
        {
            signature[i - 1] = serialized[i];
        }

        for (var i = keyInfo.SignLength + 1; i < serialized.Length; i++)
        {
            payload[i - keyInfo.SignLength - 1] = serialized[i];
        }

        var provider = new RSACryptoServiceProvider();
        provider.FromXmlString(keyInfo.XmlKey);

        // Verifies an RSA signature over a SHA-256 hash of the payload, so any change to the
        // compressed bytes rejects the license.
        var verified = provider.VerifyData(payload, "SHA256", signature);

        if (verified == false)
        {
            throw new InvalidLicenseException();
        }

        var memStream = new MemoryStream(payload);
        GZipStream gzipStream = new GZipStream(memStream, CompressionMode.Decompress);

        // Reads the decompressed stream in 100-byte chunks until Read returns 0.
        var tempData = new byte[100];
        List<byte> data = new List<byte>();
        while (true)
        {
            var count = gzipStream.Read(tempData, 0, tempData.Length);
            if (count == 0)
            {
                break;
            }

            for (var i = 0; i < count; i++)
            {
                data.Add(tempData[i]);
            }
        }

        gzipStream.Close();

        try
        {
            var xmlSerializer = new XmlSerializer(typeof(License));
            var unicodeEncoding = new UnicodeEncoding();
            // UnicodeEncoding decodes the bytes as UTF-16 little-endian, so the XML must have been
            // written in that encoding.
            var stringReader = new StringReader(unicodeEncoding.GetString(data.ToArray()));
            License result = (License)xmlSerializer.Deserialize(stringReader);
            // A license without an issue date, or one issued after its signing key's expiration
            // date, counts as invalid.
            if (result.IssuedDate.HasValue == false || (keyInfo.ExpirationDate.HasValue && result.IssuedDate.Value > keyInfo.ExpirationDate.Value))
            {
                throw new InvalidLicenseException();
            }

            return result;
        }
        catch (Exception ex)
        {
            // Every failure in this block, the issue-date check above included, reaches callers as
            // InvalidLicenseException wrapping the cause.
            throw new InvalidLicenseException(ex);
        }
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure is returned, so a wrong-product license
    /// reports WrongProduct even if it has also expired.
    /// </summary>
    internal static LicenseStatus ValidateLicense(License license)
    {
        if (license.Product != DataHelper.ProductFullName)
        {
            return LicenseStatus.WrongProduct;
        }

        if (license.UpdatesUntil < BusinessDomain.ApplicationVersionDate)
        {
            return LicenseStatus.UpdatesExpired;
        }

        if (license.ValidFrom != null && license.ValidFrom > DateTime.UtcNow)
        {
            return LicenseStatus.NotYetValid;
        }

        if (license.ValidUntil != null && (license.ValidUntil < DateTime.UtcNow || license.ValidUntil.Value < BusinessDomain.ApplicationVersionDate))
        {
            return LicenseStatus.Expired;
        }

        if (string.IsNullOrWhiteSpace(license.ChallengeCode))
        {
            return LicenseStatus.MissingChallengeCode;
        }

        // Type 0 matches against the cash receipt printer's code, and type 1 against a code
        // recomputed from this machine's hardware.
        switch (license.ChallengeCodeType)
        {
            case 0:
                return ValidateDeviceChallenge(license.ChallengeCode);
            case 1:
                return ValidateChallenge(license.ChallengeCode, null);
            default:
                return LicenseStatus.InvalidChallengeCode;
        }
    }

    /// <summary>
    /// Returns the current code for the given challenge type, matching ValidateLicense's numbering.
    /// Type 0 throws ApplicationException when the printer cannot supply a code, and unknown types
    /// give an empty string.
    /// </summary>
    internal static string GetCodeByMode(int strategy)
    {
        string challangeCode;
        switch (strategy)
        {
            case 0:
                if (GetDeviceChallengeCode(out challangeCode) != LicenseStatus.Valid)
                {
                    throw new ApplicationException();
                }

                return challangeCode;
            case 1:
                return GetMachineCode();
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Same dispatch as GetCodeByMode, except type 1 gives the raw concatenated hardware
    /// identifiers instead of the derived machine code.
    /// </summary>
    internal static string GetIdentifierText(int strategy)
    {
        string challangeCode;
        switch (strategy)
        {
            case 0:
                if (GetDeviceChallengeCode(out challangeCode) != LicenseStatus.Valid)
                {
                    throw new ApplicationException();
                }

                return challangeCode;
            case 1:
                return string.Join(string.Empty, GetHardwareComponents());
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Tries License.wg, then License_1.wg, License_2.wg and so on, stopping at the first name that
    /// does not exist. After License_99.wg the loop stops anyway, so that path is returned even if
    /// the file is already there.
    /// </summary>
    internal static string GetAvailableFilePath()
    {
        string fileName;
        var i = 0;
        do
        {
            fileName = Path.Combine(StoragePaths.CommonAppDataFolder, string.Format("License{0}.wg", i == 0 ? string.Empty : ("_" + i)));
            i++;
        }
        while (File.Exists(fileName) && i < 100);

        return fileName;
    }

    internal static string GetTranslatedTitle() { return "License requirement for " + Translator.GetString("TXT_PRODUCT_FULL_NAME"); }

    private static LicenseStatus ValidateDeviceChallenge(string challangeCode)
    {
        if (string.IsNullOrEmpty(challangeCode))
        {
            return LicenseStatus.InvalidChallengeCode;
        }

        string deviceCode;
        LicenseStatus status = GetDeviceChallengeCode(out deviceCode);
        if (status != LicenseStatus.Valid)
        {
            return status;
        }

        // Compared with ordinal string equality, so any difference in case or whitespace is a
        // mismatch.
        return deviceCode != challangeCode ? LicenseStatus.ChallengeCodeMismatch : LicenseStatus.Valid;
    }

    private static LicenseStatus GetDeviceChallengeCode(out string code)
    {
        code = null;

        ICashReceiptPrinterController cashRegisterDriver = BusinessDomain.DeviceManager.CashReceiptPrinterDriver;
        // A driver whose last error state reports a fiscal printer problem counts as unavailable,
        // like a missing driver.
        if (cashRegisterDriver == null || cashRegisterDriver.LastErrorState.Check("FiscalPrinter") == true)
        {
            return LicenseStatus.DeviceUnavailable;
        }

        ILicenseConsumer licenseConsumer = cashRegisterDriver as ILicenseConsumer;
        if (licenseConsumer == null)
        {
            return LicenseStatus.DeviceNotSupported;
        }

        code = licenseConsumer.ChallengeCode;
        if (!string.IsNullOrWhiteSpace(code))
        {
            return LicenseStatus.Valid;
        }

        return LicenseStatus.EmptyDeviceChallengeCode;
    }

    internal static LicenseStatus ValidateChallenge(string challengeCode, string[] components)
    {
        if (string.IsNullOrEmpty(challengeCode)) return LicenseStatus.InvalidChallengeCode;

        // The first character selects the scheme: '1' for a plain hash, and '2' or '3' for the
        // shifted code.
        switch (challengeCode[0])
        {
            case '1':
                return ValidateHashChallenge(challengeCode, components);
            case '2':
                return ValidateMachineChallenge(challengeCode, components);
            case '3':
                return ValidateShiftChallenge(challengeCode, components);
        }

        return LicenseStatus.InvalidChallengeCode;
    }

    private static LicenseStatus ValidateHashChallenge(string challengeCode, string[] components)
    {
        return (challengeCode != ComputeHashChallenge(components) ? LicenseStatus.ChallengeCodeMismatch : LicenseStatus.Valid);
    }

    private static string ComputeHashChallenge(string[] components)
    {
        // Null components means the current machine's cached identifiers, with disk size in
        // gigabytes.
        string s = string.Join(string.Empty, components ?? GetHardwareComponents());
        var md5 = new MD5CryptoServiceProvider();
        byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s));
        string hex = hash.ToFormatedStringOld("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789");

        // Overwrites the first formatted character with '1' so the result routes back to this
        // scheme in ValidateChallenge.
        return '1' + hex.Substring(1);
    }

    private static LicenseStatus ValidateMachineChallenge(string challengeCode, string[] components)
    {
        // The second character's position in the alphabet is the shift. A character outside the
        // alphabet gives -1, which makes ComputeShiftedCode derive the shift from the network
        // interface instead.
        int shiftStep = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".IndexOf(challengeCode.Substring(1, 1), StringComparison.Ordinal);
        return challengeCode != ComputeShiftedCode(shiftStep, "co", components) ? LicenseStatus.ChallengeCodeMismatch : LicenseStatus.Valid;
    }

    private static LicenseStatus ValidateShiftChallenge(string challengeCode, string[] components)
    {
        int shiftStep = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".IndexOf(challengeCode.Substring(1, 1), StringComparison.Ordinal);
        return challengeCode != ComputeShiftedCode(shiftStep, "co", components) ? LicenseStatus.ChallengeCodeMismatch : LicenseStatus.Valid;
    }

    /// <summary>
    /// Takes the MD5 of the concatenated identifiers, XORs every byte with the shift, formats the
    /// result with the 36-character alphabet and replaces its first two characters with the prefix
    /// and the shift's own letter, so the code carries its shift for ValidateMachineChallenge to
    /// read back.
    /// </summary>
    private static string ComputeShiftedCode(int shift, string prefix, string[] components)
    {
        string s = string.Join(string.Empty, components ?? (prefix == "co" ? GetHardwareIdentifiers(false) : GetHardwareComponents()));
        var md5 = new MD5CryptoServiceProvider();
        byte[] k = md5.ComputeHash(Encoding.UTF8.GetBytes(s));
        if (shift < 0)
        {
            NetworkInterface[] interfaces;
            try
            {
                interfaces = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (Exception)
            {
                interfaces = new NetworkInterface[0];
            }

            // With no interfaces the shift falls back to the index of "7", which is 33 (A to Z
            // take 0 to 25 and the digits 26 to 35).
            if (interfaces.Length == 0)
                shift = (byte)"ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".IndexOf("7", StringComparison.Ordinal);
            else
            {
                // XORs the first interface's address bytes together and takes the result mod 36.
                // Example: bytes 00 1A 2B give 0x31 = 49, and 49 mod 36 = 13, the letter 'N'.
                byte[] addressBytes = interfaces[0].GetPhysicalAddress().GetAddressBytes();
                byte counter = 0;
                foreach (byte b in addressBytes)
                    counter = (byte)(counter ^ b);
                shift = (byte)(counter%36);
            }
        }
        for (int i = 0; i < k.Length; i++)
        {
            k[i] = (byte)(k[i] ^ shift);
        }

        string code = k.ToFormatedStringOld("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789");
        return string.Format("{0}{1}{2}", prefix, "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"[shift], code.Substring(2));
    }

    /// <summary>
    /// computeAsRam reports disk size in gigabytes rounded to two decimals instead of in bytes.
    /// Linux is also used for any unrecognized platform.
    /// </summary>
    private static string[] GetHardwareIdentifiers(bool computeAsRam = false)
    {
        switch (PlatformHelper.Platform)
        {
            case PlatformTypes.Windows:
                return GetWindowsIdentifiers(computeAsRam);
            case PlatformTypes.MacOSX:
                return GetMacIdentifiers();
            case PlatformTypes.Linux:
            default:
                return GetLinuxIdentifiers(computeAsRam);
        }
    }
    #region Hardware identifier helpers
    private static string[] GetWindowsIdentifiers(bool computeAsRam = false)
    {
        // adapter serial number
        var searcher = new System.Management.ManagementObjectSearcher
        {
            Query = new System.Management.ObjectQuery("select * from Win32_NetworkAdapter")
        };

        // Network adapter addresses come first, with duplicates collapsed through the map,
        // followed by at most one disk size.
        var addrList = new List<string>();
        var map = new Dictionary<string, string>();

        foreach (var obj in searcher.Get())
        {
            var prop = obj.Properties["PermanentAddress"];
            if (prop.Value == null)
                continue;
            var val = prop.Value.ToString().Trim();
            if (!map.ContainsKey(val))
                map.Add(val, val);
        }
        addrList.AddRange(map.Keys);

        searcher.Query = new System.Management.ObjectQuery("select * from Win32_LogicalDisk");

        // Uses only the first logical disk that is not removable and reports a size. Example in
        // gigabyte mode: 500107862016 bytes / 1024^3 = 465.76.
        foreach (var obj in searcher.Get())
        {
            var prop = obj.Properties["DriveType"];
            if (prop.Value != null)
            {
                var type = (ushort[])prop.Value;
                // skip removable disks
                if (type.Any(driveType => driveType == 7))
                    continue;
            }
            prop = obj.Properties["Size"];
            if (prop.Value != null)
            {
                var size = (ulong)prop.Value;
                addrList.Add(computeAsRam ? Math.Round(size/Math.Pow(1024, 3), 2, MidpointRounding.AwayFromZero).ToString(System.Globalization.CultureInfo.InvariantCulture) : prop.Value.ToString());
                break;
            }
        }

        return addrList.ToArray();
    }
    /// <summary>
    /// Ignores computeAsRam and always reports the system disk in gigabytes. Any failure is logged
    /// as a warning and the identifiers gathered so far are returned.
    /// </summary>
    private static string[] GetMacIdentifiers()
    {
        var addrList = new List<string>();

        try
        {
            string hardwareInfo;
            using (var processStartInfo = new System.Diagnostics.Process { StartInfo = { FileName = "/usr/sbin/system_profiler", Arguments = "SPHardwareDataType -detailLevel mini", UseShellExecute = false, RedirectStandardOutput = true } })
            {
                processStartInfo.Start();
                hardwareInfo = processStartInfo.StandardOutput.ReadToEnd();
                // NUL characters are removed so they do not end up in the identifier string that
                // is hashed.
                hardwareInfo = hardwareInfo.Replace(((char)0).ToString(), string.Empty);

                processStartInfo.WaitForExit(1000);
            }

            addrList.Add(hardwareInfo);

            string disk_list;
            using (var processStartDiskList = new System.Diagnostics.Process { StartInfo = { FileName = "/usr/sbin/diskutil", Arguments = "", UseShellExecute = false, RedirectStandardOutput = true } })
            {
                processStartDiskList.Start();
                disk_list = processStartDiskList.StandardOutput.ReadToEnd();
                processStartDiskList.WaitForExit(1000);
            }

            string disk_info;
            // Asks diskutil for details on the device the regex finds mounted on "/".
            using (var processStartDiskInfo = new System.Diagnostics.Process { StartInfo = { FileName = "/usr/sbin/diskutil", Arguments = "info " + Regex.Match(disk_list, "^/dev/(\\w+) on /\\s", RegexOptions.IgnoreCase).Groups[1].Value, UseShellExecute = false, RedirectStandardOutput = true } })
            {
                processStartDiskInfo.Start();
                disk_info = processStartDiskInfo.StandardOutput.ReadToEnd();
                processStartDiskInfo.WaitForExit(1000);
            }
            // Takes the exact byte count shown in parentheses after "Total Size:".
            Match totalSizeMatch = Regex.Match(disk_info, "(?<=Total Size:).+\\((\\d+) Bytes\\)");
            if (totalSizeMatch.Success == true)
            {
                double size = double.Parse(totalSizeMatch.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                size = Math.Round(size / Math.Pow(1024, 3), 2, MidpointRounding.AwayFromZero);
                addrList.Add(size.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, ErrorSeverity.Warning);
        }

        return addrList.ToArray();
    }
    private static string[] GetLinuxIdentifiers(bool computeAsRam = false)
    {
        var addrList = new List<string>();

        // adapter serial number
        if (File.Exists("/proc/cpuinfo"))
        {
            string[] lines = File.ReadAllLines("/proc/cpuinfo");
            var map = new Dictionary<string, string>();

            foreach (string line in lines)
            {
                // Any line containing "ddress" counts. Scanning starts ten characters past the
                // match and stops at the first character that is neither whitespace nor a colon.
                // If there is none, the value starts at the match itself.
                int position = line.IndexOf("ddress");
                if (position >= 0)
                {
                    for (int i = position + 10; i < line.Length; i++)
                    {
                        if (!char.IsWhiteSpace(line[i]) && line[i] != ':')
                        {
                            position = i;
                            break;
                        }
                    }
                    string val = line.Substring(position).Trim();
                    if (!map.ContainsKey(val))
                        map.Add(val, val);
                }
            }

            addrList.AddRange(map.Keys);
        }

        if (File.Exists("/proc/partitions"))
        {
            // Only the whole-disk entries named sda or hda are used, and only the first one that
            // parses is taken. Lines with other names that merely contain these letters are
            // skipped by the four-field name check below.
            string[] lines = File.ReadAllLines("/proc/partitions");
            string pName = "sda";

            foreach (var line in lines)
            {
                if (line.Contains(pName) || line.Contains("hda"))
                {
                    string[] splittedLine = line.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);

                    if (splittedLine.Length == 4)
                    {
                        if (splittedLine[3].Trim() != pName && splittedLine[3].Trim() != "hda")
                        {
                            continue;
                        }

                        long size;
                        if (long.TryParse(splittedLine[2], out size))
                        {
                            // The block count is in 1 KiB units, so dividing by 1048576 gives
                            // gigabytes and multiplying by 1024 gives bytes. Example: 488386584
                            // blocks gives 465.76.
                            addrList.Add(computeAsRam ? Math.Round(size / 1048576.0, 2, MidpointRounding.AwayFromZero).ToString(System.Globalization.CultureInfo.InvariantCulture) : (size * 1024).ToString(System.Globalization.CultureInfo.InvariantCulture));
                            break;
                        }
                    }
                }
            }
        }

        return addrList.ToArray();
    }
    #endregion

    /// <summary>
    /// Returns true if this process already holds the code's lock. Otherwise it opens a temp file
    /// named after the code with no sharing and keeps the stream in LicenseUsers so the file stays
    /// locked. If another holder makes the open fail, it returns false.
    /// </summary>
    internal static bool TryAcquireLicenseLock(License license)
    {
        var statusDictionary = BusinessDomain.LicenseUsers;
        lock (statusDictionary)
        {
            if (statusDictionary.TryGetValue(license.Code, out _)) 
                return true;
            
            var lockPath = Path.Combine(Path.GetTempPath(), "Hw" + license.Code);
            try
            {
                statusDictionary[license.Code] = File.Open(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
