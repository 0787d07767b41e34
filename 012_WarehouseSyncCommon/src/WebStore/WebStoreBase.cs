/*
 * Holds the saved settings of one web store connection and builds the concrete store class for a
 * WebStoreType value. The settings cover identity, location, price group and sync timing. They
 * also set the fields used to match items and partners, the action taken when one is missing, and
 * the maps used when receiving them. The settings serialize through Newtonsoft.Json. The abstract
 * type and field-list members are skipped in JSON, so each subclass supplies them in code rather
 * than from stored data. GetWebStoreByType is the factory that turns a stored type back into the
 * right subclass.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.WebStore
{
    public abstract class WebStoreBase
    {
        protected WebStoreBase()
        {
            // Every subclass must call this only constructor, so each store starts with PriceGroup
            // 1 until it is set otherwise.
            this.PriceGroup = 1;
        }

        public Guid Id { get; set; }
        public Guid ReplicaId { get; set; }
        public long LocationId { get; set; }
        public int PriceGroup { get; set; }
        public int AutoSyncInterval { get; set; }
        public DateTime? LastSyncTimestamp { get; set; }
        public string MatchSeldaNexItemsBy { get; set; }
        public string MatchWebStoreItemsBy { get; set; }
        public MissingEntityAction MissingItemsAction { get; set; }
        public long? DefaultItemId { get; set; }
        public Dictionary<string, string> ReceivingItemMap { get; set; }
        public DateTime LastOrderUpdate { get; set; }
        public string MatchSeldaNexPartnersBy { get; set; }
        public string MatchWebStorePartnersBy { get; set; }
        public MissingEntityAction MissingPartnersAction { get; set; }
        public long? DefaultPartnerId { get; set; }
        public Dictionary<string, string> ReceivingPartnerMap { get; set; }
        public string Status { get; set; }
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Kept out of JSON so the store type always comes from the concrete class, never from the
        /// stored data.
        /// </summary>
        [JsonIgnore]
        public abstract WebStoreType WebStoreType { get; }

        [JsonIgnore]
        public abstract string[] WebStoreItemMatchFields { get; }

        [JsonIgnore]
        public abstract string[] WebStoreItemFields { get; }

        [JsonIgnore]
        public abstract string[] WebStorePartnerMatchFields { get; }

        [JsonIgnore]
        public abstract string[] WebStorePartnerFields { get; }

        /// <summary>
        /// Returns a new instance of the subclass for each listed WebStoreType. Any other value,
        /// including one outside the enum, throws ArgumentOutOfRangeException naming the parameter.
        /// </summary>
        public static WebStoreBase GetWebStoreByType(WebStoreType webStoreType)
        {
            switch (webStoreType)
            {
                case WebStoreType.Amazon:
                    return new AmazonWebStore();
                case WebStoreType.AmazonCOUK:
                    return new AmazonCOUKWebStore();
                case WebStoreType.AmazonDE:
                    return new AmazonDEWebStore();
                case WebStoreType.AmazonFR:
                    return new AmazonFRWebStore();
                case WebStoreType.AmazonJP:
                    return new AmazonJPWebStore();
                case WebStoreType.AmazonCN:
                    return new AmazonCNWebStore();
                case WebStoreType.AmazonCA:
                    return new AmazonCAWebStore();
                case WebStoreType.AmazonIT:
                    return new AmazonITWebStore();
                case WebStoreType.OpenCart:
                    return new OpenCartWebStore();
                case WebStoreType.Magento:
                    return new MagentoWebStore();
                default:
                    throw new ArgumentOutOfRangeException("webStoreType");
            }
        }
    }
}
