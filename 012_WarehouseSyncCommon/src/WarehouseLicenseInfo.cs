using System;

namespace Warehouse.Sync.Common
{
    /// <summary>
    /// The warehouse license information.
    /// </summary>
    public class WarehouseLicenseInfo
    {
        /// <summary>
        /// Gets or sets the type of the license.
        /// </summary>
        /// <value>
        /// The type of the license.
        /// </value>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the license user.
        /// </summary>
        /// <value>
        /// The license user.
        /// </value>
        public string User { get; set; }

        /// <summary>
        /// Gets or sets the valid from.
        /// </summary>
        /// <value>
        /// The valid from.
        /// </value>
        public DateTime? ValidFrom { get; set; }

        /// <summary>
        /// Gets or sets the valid until.
        /// </summary>
        /// <value>
        /// The valid until.
        /// </value>
        public DateTime? ValidUntil { get; set; }

        /// <summary>
        /// Gets or sets the code of the license.
        /// </summary>
        /// <value>
        /// The license code.
        /// </value>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the challenge code.
        /// </summary>
        /// <value>
        /// The challenge code.
        /// </value>
        public string ChallengeCode { get; set; }

        /// <summary>
        /// Gets or sets the type of the challenge code.
        /// </summary>
        /// <value>
        /// The type of the challenge code.
        /// </value>
        public int ChallengeCodeType { get; set; }

        /// <summary>
        /// Gets or sets the number of remaining activations.
        /// Returns null if license type does not allow it.
        /// </summary>
        /// <value>
        /// The number of remaining activations.
        /// </value>
        public int? ActivationsLeft { get; set; }
    }
}
