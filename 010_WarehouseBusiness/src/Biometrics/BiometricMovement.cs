using System;
using Warehouse.Business.Entities;
using Warehouse.Business.Hr;
using Warehouse.Business.Resv;

namespace Warehouse.Business.Biometrics
{
    /// <summary>
    /// What a reading has generated: who crossed, by which terminal, and whether it
    /// was an entry or an exit.
    /// </summary>
    public sealed class BiometricMovement
    {
        /// <summary>
        /// Set by the router when a reading is recorded; null is never produced by the shown code.
        /// </summary>
        public BiometricDevice Device { get; set; }

        public BiometricEvent Reading { get; set; }

        public BiometricPersonKind PersonKind { get; set; }

        /// <summary>
        /// Employee's id, or the member's partner id.
        /// </summary>
        public long PersonId { get; set; }

        /// <summary>
        /// Always false for a gym entry, because the entry branch never sets it.
        /// </summary>
        public bool IsExit { get; set; }

        /// <summary>
        /// Server time stands in for the reading time when the reading was too far ahead.
        /// </summary>
        public DateTime Moment { get; set; }

        /// <summary>
        /// What to tell the person at the door when something keeps them
        /// from entering.
        /// </summary>
        public string Note { get; set; }
    }
}
