using System;

namespace Warehouse.Licensing
{
    /// <summary>
    /// License validity result.
    /// </summary>
    internal enum LicenseValidity
    {
        /// <summary>
		/// Valid state
		/// </summary>
        Valid = 0,
        /// <summary>
		/// Version mismatch
		/// </summary>
        VersionMismatch,
        /// <summary>
		/// Invalid challenge code type
		/// </summary>
        InvalidChallengeCodeType,
        /// <summary>
        /// The connected device is different from the one, particular license
        /// is issued for.
        /// </summary>
        FiscalPrinterDisconnected,
        /// <summary>
        /// Fiscal printer isn't verified
        /// </summary>
        FiscalPrinterNotVerifying,
        /// <summary>
        /// Challenge code and license don't match
        /// </summary>
        ChallengeCodeMismatch,
		/// <summary>
        /// Challenge code is empty/whitespace
        /// </summary>
        ChallengeCodeEmpty,
        /// <summary>
		/// Challenge code is not available
		/// </summary>
		ChallengeCodeNotAvailable,
        /// <summary>
		/// Invalid product
		/// </summary>
        InvalidProduct,
		/// <summary>
		/// Expired
		/// </summary>
        Expired,
		/// <summary>
		/// Not valid yet
		/// </summary>
        NotValidYet,
    }
}
