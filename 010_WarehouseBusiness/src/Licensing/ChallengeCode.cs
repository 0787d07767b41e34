/*
 * Builds a machine-bound challenge code and checks or decodes 20-digit licence keys, all as
 * strings of decimal digits. BaseCode joins six fingerprint digits, a dongle flag, a random
 * number, the product and the version day count, then appends two checksum digits. Code adds a
 * salt digit, ArrangeCode interleaves and shifts the digits, and Format splits them into four
 * groups of five. Validate and Describe pass a key through ArrangeLicense, then read the issue day
 * count at indexes 7–10, the type at 12 and the version days at 13–16.
 */
using System;
using System.Globalization;
using System.Text;

namespace Warehouse.Business.Licensing
{
    /// <summary>
    /// The challenge/activation code exchange: building a machine-bound challenge
    /// code and checking a licence key against it.
    /// </summary>
    public sealed class ChallengeCode
    {
        /// <summary>
        /// Type digits as found at index 12 of an arranged key; DaysOf, IsValidTime and
        /// LicenseTypeName switch on them.
        /// </summary>
        public const string LICENSE_MONTH    = "1";
        public const string LICENSE_3MONTH   = "2";
        public const string LICENSE_6MONTH   = "3";
        public const string LICENSE_YEAR     = "4";
        public const string LICENSE_LONG     = "5";
        public const string LICENSE_INTERNET = "6";

        /// <summary>
        /// Day zero for both the version day count and the issue day count carried in a key.
        /// </summary>
        private static readonly DateTime DateIni = new DateTime(2020, 1, 1);

        private readonly string product;
        private readonly string version;
        private readonly IFingerprintSource fingerprint;
        private readonly Func<int> random;

        public ChallengeCode(string product, string version, IFingerprintSource fingerprint,
                             Func<int> random = null)
        {
            this.product = product;
            this.version = version;
            this.fingerprint = fingerprint;
            // The default yields 10000 to 99998, always five digits, which keeps BaseCode's layout
            // fixed.
            this.random = random ?? (() => new Random().Next(10000, 99999));
        }

        public string VersionDays()
        {
            return VersionDays(version);
        }

        /// <summary>
        /// The days between the version date and <see cref="DateIni"/>, as four digits.
        /// </summary>
        public static string VersionDays(string version)
        {
            var format = new DateTimeFormatInfo { ShortDatePattern = "yyyy-MM-dd" };
            // Math.Abs counts a date before the base date forward too; "2020-02-01" gives 31,
            // padded to "0031". Text that does not parse throws.
            var days = Math.Abs((DateTime.Parse(version, format) - DateIni).Days);
            return days.ToString().PadLeft(4, '0');
        }

        /// <summary>Generate a random 20-char challenge code (the user's machine-binding code).</summary>
        public string Code()
        {
            // Next(1, 9) yields 1 to 8, so this salt digit is never 0.
            string code = BaseCode() + new Random().Next(1, 9);
            return Format(ArrangeCode(code));
        }

        /// <summary>
        /// Generate a challenge code deterministically at the given step; the step is
        /// appended as the trailing salt in place of a random digit.
        /// </summary>
        public string Code(int step)
        {
            // The step is appended as text, so a step of 10 or more adds two digits; ArrangeCode
            // reads only indexes 0 to 19.
            string code = BaseCode() + step;
            return Format(ArrangeCode(code));
        }

        public static string Format(string twenty)
        {
            var buf = new StringBuilder();
            buf.Append(twenty.Substring(0, 5)).Append("-")
               .Append(twenty.Substring(5, 5)).Append("-")
               .Append(twenty.Substring(10, 5)).Append("-")
               .Append(twenty.Substring(15, 5));
            return buf.ToString();
        }

        /// <summary>Fingerprint + dongle + random + product + days, with its checksum, before final arrangement.</summary>
        public string BaseCode()
        {
            string f = (fingerprint.Value() ?? string.Empty).Replace("-", "");
            bool dongle = fingerprint.IsDongle();
            // Every part must be decimal digits, since the checksum and ArrangeCode parse each
            // character as one; fewer than six fingerprint characters after hyphens go makes
            // Substring throw.
            string code = f.Substring(0, 6) + (dongle ? "1" : "0") + random().ToString() + product + VersionDays();
            return AddCalculateCheckSum(code);
        }

        public bool Validate(string license, DateTime now)
        {
            license = (license ?? string.Empty).Replace("-", "");
            if (license.Length != 20) return false;
            foreach (char c in license)
                if (!char.IsDigit(c)) return false;

            string license2 = ArrangeLicense(license);
            // Recomputes the two checksum digits over the first 17 arranged digits and compares
            // them with indexes 17 and 18.
            string checksum = AddCalculateCheckSum(license2.Substring(0, 17));
            if (!license2.Substring(17, 2).Equals(checksum.Substring(17, 2))) return false;

            // Only the first seven digits, fingerprint and dongle flag, are compared, so the
            // random part of this fresh base code has no effect.
            string basecode = BaseCode();
            string code = license2;
            return basecode.Substring(0, 7).Equals(code.Substring(0, 7))
                && VersionDays().Equals(code.Substring(13, 4))
                && IsValidTime(code, now);
        }

        /// <summary>Decode a 20-char licence key into its fields, or null when it isn't one.</summary>
        public static LicenseKeyInfo Describe(string license)
        {
            license = (license ?? string.Empty).Replace("-", "");
            if (license.Length != 20) return null;
            foreach (char c in license)
                if (!char.IsDigit(c)) return null;

            string d = ArrangeLicense(license);
            return new LicenseKeyInfo(
                version: DateIni.AddDays(int.Parse(d.Substring(13, 4))),
                type: d.Substring(12, 1),
                issuedOn: DateIni.AddDays(int.Parse(d.Substring(7, 4))));
        }

        /// <summary>
        /// When a licence runs out. Null means the licence has no end: the long and
        /// internet types.
        /// </summary>
        public static DateTime? ExpiresOn(LicenseKeyInfo info)
        {
            // A negative count marks no end; any unrecognised type digit also gives null.
            int days = DaysOf(info.Type);
            return days < 0 ? (DateTime?) null : info.IssuedOn.AddDays(days);
        }

        private static int DaysOf(string type)
        {
            switch (type)
            {
                case LICENSE_MONTH:  return 30;
                case LICENSE_3MONTH: return 120;
                case LICENSE_6MONTH: return 180;
                case LICENSE_YEAR:   return 365;
                default:             return -1;
            }
        }

        public static bool IsValidTime(string key, DateTime now)
        {
            string type = key.Substring(12, 1);
            if (type.Equals(LICENSE_LONG)) return true;
            if (type.Equals(LICENSE_INTERNET)) return true;

            DateTime dt = DateIni.AddDays(int.Parse(key.Substring(7, 4)));
            TimeSpan diff = now - dt;

            // diff.Days counts whole days, so a month key issued on day 0 still passes at 29 days
            // 23 hours and fails from day 30; an unrecognised type passes.
            switch (type)
            {
                case LICENSE_MONTH:  return diff.Days < 30;
                case LICENSE_3MONTH: return diff.Days < 120;
                case LICENSE_6MONTH: return diff.Days < 180;
                case LICENSE_YEAR:   return diff.Days < 365;
                default:             return true;
            }
        }

        public static string LicenseTypeName(string type)
        {
            switch (type)
            {
                case LICENSE_MONTH:  return "1 Month";
                case LICENSE_3MONTH: return "3 Month";
                case LICENSE_6MONTH: return "6 Month";
                case LICENSE_YEAR:   return "1 Year";
                case LICENSE_LONG:   return "Long Time";
                case LICENSE_INTERNET: return "Internet";
                default:             return "Demo";
            }
        }

        private static int Sum(int d, int c)
        {
            d += c;
            return d % 10;
        }

        public static string ArrangeCode(string code)
        {
            var buffer = new StringBuilder();
            // Pairs index i with i + 9 for i from 0 to 8, giving 0,9,1,10,…,8,17, then appends 18
            // and 19 unchanged.
            for (int i = 0; i < 9; i++)
                buffer.Append(code[i]).Append(code[i + 9]);
            buffer.Append(code[18]).Append(code[19]);
            string c = buffer.ToString();

            // The last digit is the salt and stays unshifted, the position ArrangeLicense also
            // reads; 0 counts as 1 so every other digit moves.
            int salt = int.Parse(c[19].ToString());
            if (salt == 0) salt++;

            var result = new StringBuilder();
            for (int i = 0; i < 19; i++)
                result.Append(Sum(int.Parse(c[i].ToString()), salt));
            result.Append(c[19]);
            return result.ToString();
        }

        public static string ArrangeLicense(string license)
        {
            // Adds the salt from the last digit, 0 counting as 1, modulo 10 to each of the first
            // 19 digits.
            int salt = int.Parse(license[19].ToString());
            if (salt == 0) salt++;

            var modified = new StringBuilder();
            for (int i = 0; i < 19; i++)
                modified.Append(Sum(int.Parse(license[i].ToString()), salt));
            modified.Append(license[19]);
            string modified1 = modified.ToString();

            var modified2 = new StringBuilder();
            var modified3 = new StringBuilder();
            // Takes the even indexes of the first 18 digits, then the odd ones, then 18 and 19,
            // undoing the order ArrangeCode's interleave produces.
            for (int i = 0; i < 18; i = i + 2)
            {
                modified2.Append(modified1[i]);
                modified3.Append(modified1[i + 1]);
            }
            modified3.Append(modified1[18]).Append(modified1[19]);
            return modified2.Append(modified3).ToString();
        }

        public static string AddCalculateCheckSum(string code)
        {
            // Appends the digit sum modulo 10, then a position-weighted sum over the lengthened
            // string: "12" sums to 3, giving "123"; then 1·1+2·2+3·3 = 14, giving "1234".
            int sum = 0;
            for (int i = 0; i < code.Length; i++)
                sum += int.Parse(code[i].ToString());
            code = code + ((sum % 10).ToString());

            sum = 0;
            for (int i = 0; i < code.Length; i++)
                sum += int.Parse(code[i].ToString()) * (i + 1);
            code = code + ((Math.Abs(sum % 10)).ToString());
            return code;
        }
    }
}
