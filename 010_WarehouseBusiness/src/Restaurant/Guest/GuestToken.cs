using System;
using System.Security.Cryptography;

namespace Warehouse.Business.Restaurant.Guest
{
    /// <summary>
    /// Opaque, unguessable handle stored for a floor-plan table in rt_guest_tokens.
    ///
    /// The QR a customer scans carries this token, never the table's name or position — so the owner can
    /// rename, renumber or re-lay the floor plan and every printed sticker keeps working.
    /// </summary>
    public static class GuestToken
    {
        /// <summary>32 hex chars = 128 bits from a CSPRNG.</summary>
        public const int Length = 32;
        /// <summary>
        /// Validation accepts up to 64 characters, although Mint only ever produces 32.
        /// </summary>
        public const int MaxLength = 64;

        public static string Mint()
        {
            // 16 random bytes give 32 hex characters, lowercased to pass LooksValid.
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        /// <summary>Guards the token: digits and lowercase hex letters, bounded, nothing that could carry CRLF or a path separator.</summary>
        public static bool LooksValid(string token)
        {
            if (string.IsNullOrEmpty(token) || token.Length > MaxLength)
                return false;

            foreach (char c in token)
            {
                // Uppercase hex is rejected, so a token must match exactly as minted.
                if (!(char.IsDigit(c) || (c >= 'a' && c <= 'f')))
                    return false;
            }
            return true;
        }

        /// <summary>The address a table's QR code points to.</summary>
        public static string UrlFor(string scheme, string host, string token)
        {
            // The token passes LooksValid only as hex, so it needs no URL escaping here.
            return scheme + "://" + host + "/Table/" + token;
        }
    }
}
