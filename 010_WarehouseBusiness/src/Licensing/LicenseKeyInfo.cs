using System;

namespace Warehouse.Business.Licensing
{
    /// <summary>
    /// The three fields a 20-character licence key carries once
    /// <see cref="ChallengeCode.ArrangeLicense"/> has put them back in place.
    /// </summary>
    public sealed class LicenseKeyInfo
    {
        /// <summary>
        /// Version of the software the key purchased (the date).
        /// </summary>
        public DateTime Version { get; }

        /// <summary>
        /// Licence type code (<see cref="ChallengeCode.LICENSE_MONTH"/> etc.).
        /// </summary>
        public string Type { get; }

        /// <summary>
        /// Date of issue of the code.
        /// </summary>
        public DateTime IssuedOn { get; }

        public LicenseKeyInfo(DateTime version, string type, DateTime issuedOn)
        {
            Version = version;
            Type = type;
            IssuedOn = issuedOn;
        }

        /// <summary>
        /// Unknown types show as Demo.
        /// </summary>
        public string TypeName => ChallengeCode.LicenseTypeName(Type);
    }
}
