/*
 * Settings for one Getti connector: partner and retailer ids, a technical code, and endpoints held
 * as strings keyed by long values.
 */
using System.Collections.Generic;

namespace Warehouse.Sync.Common.Getti
{
    public class GettiConnectorDescription
    {
        public long PartnerId { get; set; }

        public string RetailerId { get; set; }

        public string TechnicalCode { get; set; }

        public KeyValuePair<long, string>[] Endpoints { get; set; }
    }
}
