/*
 * Abstract base holding the settings that accounting connectors share: a location and price group,
 * inventory tracking, the auto-sync interval and sync timestamps, how items and partners are
 * matched on each side and what to do when a match is missing, the candidate lists with default
 * ids, and a status with an error text. It holds no logic, and subclasses such as the QuickBooks
 * description add provider-specific fields.
 */
using System;

namespace Warehouse.Sync.Common.Accounting
{
    public abstract class AccountingConnectorDescription
    {
        /// <summary>
        /// Nullable, so an unset location stays distinct from an id of zero.
        /// </summary>
        public long? LocationId { get; set; }

        public int PriceGroup { get; set; }

        public bool TrackInventory { get; set; }

        public int AutoSyncInterval { get; set; }

        /// <summary>
        /// Nullable, unlike LastOrderUpdate, which always holds a value and defaults to
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? LastSyncTimestamp { get; set; }
        public DateTime LastOrderUpdate { get; set; }

        public string MatchSeldaNexItemsBy { get; set; }
        public string MatchExternalItemsBy { get; set; }
        public MissingEntityAction MissingItemsAction { get; set; }
        public ItemDescription[] AllItems { get; set; }
        public string DefaultItemId { get; set; }

        public string MatchSeldaNexPartnersBy { get; set; }
        public string MatchExternalPartnersBy { get; set; }
        public MissingEntityAction MissingCustomersAction { get; set; }
        public PartnerDescription[] AllCustomers { get; set; }
        public string DefaultCustomerId { get; set; }
        public MissingEntityAction MissingVendorsAction { get; set; }
        public PartnerDescription[] AllVendors { get; set; }
        public string DefaultVendorId { get; set; }

        public string Status { get; set; }
        public string ErrorDescription { get; set; }
    }
}
