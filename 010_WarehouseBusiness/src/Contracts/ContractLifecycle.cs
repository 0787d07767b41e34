using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Contracts
{
    /// <summary>
    /// What the agreement itself says — which status transition is allowed and when it
    /// is in force.
    /// </summary>
    public static class ContractLifecycle
    {
        /// <summary>
        /// Which transition leads where. A terminated agreement is not reopened.
        /// </summary>
        public static bool CanMove(ContractStatus from, ContractStatus to)
        {
            // A status missing from the table has no allowed moves, so CanMove returns false.
            return Next.TryGetValue(from, out ContractStatus[] allowed) && allowed.Contains(to);
        }

        /// <summary>An agreement is only in force when it is <see cref="ContractStatus.Active"/>.</summary>
        public static bool IsInForce(ContractStatus status)
        {
            return status == ContractStatus.Active;
        }

        /// <summary>
        /// The amount the schedule brings altogether — what the agreement is worth to the
        /// side that is billed.
        /// </summary>
        public static double ApprovalAmount(Contract contract, IList<ContractLine> lines, IList<ContractScheduleEntry> milestones)
        {
            // An agreement that is not billed is worth zero, and no schedule is built for it.
            if (contract.BillingMode == ContractBillingMode.None)
            {
                return 0;
            }

            // Only the sum of the schedule entry amounts counts here, in the contract currency.
            return (double)ContractSchedule.Build(contract, lines, milestones, null).Sum(e => e.Amount);
        }

        /// <summary>
        /// Terminated has no way out. Expired and Suspended may go back to Active, and a pending
        /// approval may return to Draft.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<ContractStatus, ContractStatus[]> Next =
            new System.Collections.Generic.Dictionary<ContractStatus, ContractStatus[]>
            {
                { ContractStatus.Draft, new[] { ContractStatus.PendingApproval, ContractStatus.Active } },
                { ContractStatus.PendingApproval, new[] { ContractStatus.Active, ContractStatus.Draft } },
                { ContractStatus.Active, new[] { ContractStatus.Suspended, ContractStatus.Expired, ContractStatus.Terminated } },
                { ContractStatus.Suspended, new[] { ContractStatus.Active, ContractStatus.Terminated } },
                { ContractStatus.Expired, new[] { ContractStatus.Active, ContractStatus.Terminated } },
                { ContractStatus.Terminated, System.Array.Empty<ContractStatus>() }
            };
    }
}
