/*
 * Holds a contract sweep's result: two lists of contract codes, created empty and never replaced,
 * plus two settable counts.
 */
using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Business.Contracts
{
    public sealed class ContractSweepOutcome
    {
        public List<string> RenewedCodes { get; } = new List<string>();
        public List<string> ExpiredCodes { get; } = new List<string>();

        /// <summary>
        /// Nothing here ties these counts to the code lists' lengths.
        /// </summary>
        public int Expired { get; set; }
        public int Renewed { get; set; }
    }
}
