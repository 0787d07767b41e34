using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Manufacturing;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.Labels
{
    /// <summary>
    /// Where a label gets its rows. Items and people are queried in the business
    /// layer; lines of an operation come from the operation itself, so the choice of
    /// pricing list reaches them; work orders are read here too. Anything not built
    /// in — packages, inbound units, orders — is supplied by the application, which
    /// sees both the business layer and the user interface.
    /// </summary>
    public static class LabelRowSource
    {
        /// <summary>
        /// What a printed run will take, so a printer left on "everything" cannot
        /// lock the program out. Forty thousand items is a real warehouse; nobody
        /// prints that on a four-inch label and means it.
        /// </summary>
        public const int MaxRows = 2000;

        /// <summary>A crowded label sheet cannot usefully show more.</summary>
        public const int PickLimit = 50;

        /// <summary>
        /// Copied by Fields before it is handed out, so a caller that edits the palette cannot
        /// change what every later call returns.
        /// </summary>
        private static readonly string[] ItemFields = new[]
        {
            "Code", "Name", "Name2",
            "BarCode", "BarCode2", "BarCode3",
            "Catalog", "Catalog2", "Catalog3",
            "Description", "Measure", "GroupName",
            "RetailPrice", "WholesalePrice",
            "PriceGroup1", "PriceGroup2",
            "DiscountedPrice"
        };

        /// <summary>
        /// Only the lines of an operation add these; OperationRows fills all four on every row it
        /// makes.
        /// </summary>
        private static readonly string[] LineFields = new[]
        {
            "Quantity", "Lot",
            "OperationNumber", "OperationDate"
        };

        /// <summary>The field names a source can supply — the palette of the designer.</summary>
        public static IList<string> Fields(LabelSource source)
        {
            // Each case returns a fresh array. The names are the keys the row builders below put
            // in their dictionaries, and an unknown source gets an empty palette rather than an
            // error.
            switch (source)
            {
                case LabelSource.Items:
                    return ItemFields.ToArray();
                case LabelSource.OperationLines:
                    // The item's prices and codes come first, then the line's own
                    // fields, because a sticker for received goods is made of both.
                    return ItemFields.Concat(LineFields).ToArray();
                case LabelSource.WorkOrders:
                    return new[]
                    {
                        "Code", "Name", "Measure",
                        "Quantity", "Lot", "OrderCode",
                        "ProducedOn", "LocationName", "CompanyName"
                    };
                case LabelSource.Packages:
                    return new[]
                    {
                        "ShipmentNumber", "Kind", "Destination",
                        "Sequence", "Total", "SequenceOfTotal",
                        "Date", "Barcode", "CompanyName"
                    };
                case LabelSource.InboundUnits:
                    return new[]
                    {
                        "OrderNumber", "Kind", "Code",
                        "Seal", "Supplier", "Origin",
                        "Weight", "Volume", "Contents",
                        "Barcode", "CompanyName"
                    };
                case LabelSource.Partners:
                    return new[]
                    {
                        "Code", "Name", "Contact",
                        "Address", "City", "Phone",
                        "Email", "TaxNumber", "Note"
                    };
                case LabelSource.Orders:
                    return new[]
                    {
                        "OrderNumber", "OrderDate", "Name",
                        "Contact", "Address", "City",
                        "Phone", "Email", "Lines",
                        "Note", "CompanyName"
                    };
                default:
                    return new string[0];
            }
        }

        #region Registration

        /// <summary>
        /// Written by Register and read by IsAvailable and Rows, so every access takes the lock on
        /// the dictionary itself. Registering the same source again replaces the earlier supplier.
        /// </summary>
        private static readonly Dictionary<LabelSource, Func<LabelFilter, IList<IDictionary<string, string>>>> registered =
            new Dictionary<LabelSource, Func<LabelFilter, IList<IDictionary<string, string>>>>();

        /// <summary>Supplies the rows of a source the application owns.</summary>
        public static void Register(LabelSource source, Func<LabelFilter, IList<IDictionary<string, string>>> rows)
        {
            if (rows == null) throw new ArgumentNullException("rows");
            lock (registered)
            {
                registered[source] = rows;
            }
        }

        /// <summary>Whether a source can produce anything on this installation.</summary>
        public static bool IsAvailable(LabelSource source)
        {
            // These four are built in and answer true even before anything is registered;
            // registering one of them is stored but never consulted by Rows.
            if (source == LabelSource.Items || source == LabelSource.OperationLines ||
                source == LabelSource.Partners || source == LabelSource.WorkOrders) return true;
            lock (registered)
            {
                return registered.ContainsKey(source);
            }
        }

        #endregion

        /// <summary>Rows for printing. An empty list is a valid answer.</summary>
        public static IList<IDictionary<string, string>> Rows(
            LabelSource source, LabelFilter filter, bool withDiscount = false)
        {
            filter = filter ?? new LabelFilter();
            switch (source)
            {
                case LabelSource.Items:
                    // A pricing built with -1 is used because a bare item has no document
                    // location; the operation path passes the document's own location instead.
                    return ItemRows(filter, withDiscount ? new LabelPricing(-1) : null, MaxRows);
                case LabelSource.OperationLines:
                    return OperationRows(filter, withDiscount);
                case LabelSource.WorkOrders:
                    return WorkOrderRows(filter);
                case LabelSource.Partners:
                    return PartnerRows(filter);
                default:
                    // The supplier is taken out under the lock but called outside it, so a slow
                    // supplier does not block registration or availability checks.
                    Func<LabelFilter, IList<IDictionary<string, string>>> supplier;
                    lock (registered)
                    {
                        registered.TryGetValue(source, out supplier);
                    }
                    return supplier == null
                        ? new List<IDictionary<string, string>>()
                        : supplier(filter);
            }
        }

        #region Items

        /// <summary>
        /// One row per chosen item. Pricing is added when asked for, along with
        /// DiscountedPrice; an empty filter with nothing picked yields nothing, so a
        /// mis-clicked print cannot print forty thousand labels.
        /// </summary>
        public static IList<IDictionary<string, string>> ItemRows(LabelFilter filter, LabelPricing pricing, int limit)
        {
            var rows = new List<IDictionary<string, string>>();
            filter = filter ?? new LabelFilter();
            // Clamped to 1..MaxRows, so a limit of 0 or a negative one still yields at most one
            // row, and 5000 yields 2000.
            limit = Math.Max(1, Math.Min(limit, MaxRows));

            // Picked ids win over any other criteria in the filter and keep the order they were
            // picked in. Ids that no longer resolve to an item are skipped, so fewer rows than ids
            // may come back.
            var picked = filter.PickedIds();
            if (picked.Count > 0)
            {
                foreach (var id in picked.Take(limit))
                {
                    var item = Item.GetById(id);
                    if (item == null) continue;
                    rows.Add(ItemRow(item, pricing));
                }
                return rows;
            }

            // Checked only after the picked ids, so a filter that is empty apart from its picks
            // still prints them.
            if (filter.IsEmpty) return rows; // nothing chosen — make nothing

            // This walks the whole catalogue and stops early only once the limit is reached, so a
            // narrow filter over a large catalogue reads every item.
            foreach (var item in Item.GetAll(null, false, false, true, true))
            {
                // Built without pricing so that items the filter rejects never have a discount
                // computed; the discount is added only to rows that are kept.
                var row = ItemRow(item);
                if (!filter.Matches(row, item.GroupId)) continue;

                if (pricing != null)
                {
                    row["DiscountedPrice"] = Number(pricing.Discounted(item));
                }

                rows.Add(row);
                if (rows.Count >= limit) break;
            }
            return rows;
        }

        /// <summary>
        /// The item's own fields, formatted the way a label shows them. Measure and
        /// its alias MUnit are the same thing, so labels written with either name
        /// show the unit of measure.
        /// </summary>
        public static IDictionary<string, string> ItemRow(Item item, LabelPricing pricing = null)
        {
            var row = new Dictionary<string, string>
            {
                { "Code", item.Code ?? string.Empty },
                { "Name", item.Name ?? string.Empty },
                { "Name2", item.Name2 ?? string.Empty },
                { "BarCode", item.BarCode ?? string.Empty },
                { "BarCode2", item.BarCode2 ?? string.Empty },
                { "BarCode3", item.BarCode3 ?? string.Empty },
                { "Catalog", item.Catalog ?? string.Empty },
                { "Catalog2", item.Catalog2 ?? string.Empty },
                { "Catalog3", item.Catalog3 ?? string.Empty },
                { "Description", item.Description ?? string.Empty },
                { "Measure", item.MUnit ?? string.Empty },
                { "MUnit", item.MUnit ?? string.Empty },
                { "GroupName", item.GroupName ?? string.Empty },
                { "RetailPrice", Number(item.RetailPrice) },
                { "WholesalePrice", Number(item.WholesalePrice) },
                { "PriceGroup1", Number(item.PriceGroup1) },
                { "PriceGroup2", Number(item.PriceGroup2) }
            };

            if (pricing != null)
            {
                row["DiscountedPrice"] = Number(pricing.Discounted(item));
            }

            return row;
        }

        #endregion

        #region Operations

        private static IList<IDictionary<string, string>> OperationRows(LabelFilter filter, bool withDiscount)
        {
            if (filter.OperationId <= 0 || !Enum.IsDefined(typeof(OperationType), filter.OperationType))
            {
                return new List<IDictionary<string, string>>();
            }

            Operation operation;
            try
            {
                // Addins may not register an operation type; that is a user's choice
                // in the designer, not an error, so it is an empty result.
                operation = Operation.GetById((OperationType)filter.OperationType, filter.OperationId);
            }
            catch
            {
                return new List<IDictionary<string, string>>();
            }
            if (operation == null) return new List<IDictionary<string, string>>();

            operation.LoadDetails();
            // Discounted is computed against the document's own location, so the
            // labels of a sale agree with the lines they were taken from.
            return OperationRows(operation, withDiscount ? new LabelPricing(operation.LocationId) : null, MaxRows);
        }

        /// <summary>
        /// Lines of an operation. The operation already knows which lines it has,
        /// because <see cref="Operation.LoadDetails"/> populates <c>DetailsBase</c>.
        /// </summary>
        public static IList<IDictionary<string, string>> OperationRows(Operation operation, LabelPricing pricing, int limit)
        {
            var rows = new List<IDictionary<string, string>>();
            if (operation?.DetailsBase == null) return rows;

            limit = Math.Max(1, Math.Min(limit, MaxRows));
            string number = operation.FormattedOperationNumber ?? string.Empty;
            string date = operation.Date.ToString("d", CultureInfo.CurrentCulture);

            foreach (var detail in operation.DetailsBase)
            {
                if (detail == null || detail.ItemId <= 0) continue;
                var item = Item.GetById(detail.ItemId);

                // A line whose item has since disappeared still prints, using the text stored on
                // the line itself.
                var row = item != null ? ItemRow(item, pricing) : new Dictionary<string, string>();

                // A received line carries what the receiver typed on it; the item's
                // own text is the right answer only when the line has none.
                string measure = Prefer(detail.MUnitName, item?.MUnit);
                // Every one of these overwrites a value that ItemRow set. Measure and MUnit are
                // written together so the alias keeps matching.
                row["Code"] = Prefer(detail.ItemCode, item?.Code);
                row["Name"] = Prefer(detail.ItemName, item?.Name);
                row["Measure"] = measure;
                row["MUnit"] = measure;
                row["Quantity"] = Number(detail.Quantity);
                row["Lot"] = detail.Lot ?? string.Empty;
                row["OperationNumber"] = number;
                row["OperationDate"] = date;

                rows.Add(row);
                // Counted after adding, so the limit is the exact number of rows returned. Skipped
                // null or item-less lines do not count.
                if (rows.Count >= limit) break;
            }
            return rows;
        }

        #endregion

        #region Partners and production

        private static IList<IDictionary<string, string>> PartnerRows(LabelFilter filter)
        {
            var rows = new List<IDictionary<string, string>>();

            // Follows the same rules as ItemRows: picks first, then an empty filter yields
            // nothing, then a matched scan capped at MaxRows.
            var picked = filter.PickedIds();
            if (picked.Count > 0)
            {
                foreach (var id in picked.Take(MaxRows))
                {
                    var partner = Partner.GetById(id);
                    if (partner != null) rows.Add(PartnerRow(partner));
                }
                return rows;
            }

            if (filter.IsEmpty) return rows;

            foreach (var partner in Partner.GetAll(null))
            {
                var row = PartnerRow(partner);
                if (!filter.Matches(row, partner.GroupId)) continue;

                rows.Add(row);
                if (rows.Count >= MaxRows) break;
            }
            return rows;
        }

        /// <summary>A business partner, for addresses, packaging and introduction cards.</summary>
        public static IDictionary<string, string> PartnerRow(Partner partner)
        {
            return new Dictionary<string, string>
            {
                { "Code", partner.Code ?? string.Empty },
                { "Name", partner.Name ?? string.Empty },
                { "Contact", partner.LiablePerson ?? string.Empty },
                { "Address", partner.Address ?? string.Empty },
                { "City", partner.City ?? string.Empty },
                { "Phone", partner.Telephone ?? string.Empty },
                { "Email", partner.Email ?? string.Empty },
                { "TaxNumber", partner.TaxNumber ?? string.Empty },
                // Trimmed here so a note of an empty line does not print as one.
                { "Note", (partner.Note ?? string.Empty).Trim() }
            };
        }

        /// <summary>
        /// One choice of the explicit-row picker.
        /// </summary>
        public sealed class Choice
        {
            public long Id { get; set; }
            public string Code { get; set; }
            public string Name { get; set; }
            public string BarCode { get; set; }
        }

        /// <summary>
        /// Candidates for the explicit-row picker. Held rather than yielded, because
        /// the picker is built on the user interface thread and the source of a
        /// forty-thousand item catalogue lazily enumerates one result at a time.
        /// </summary>
        public static IList<Choice> Pick(LabelSource source, string text, IEnumerable<long> resolve = null, int limit = PickLimit)
        {
            var result = new List<Choice>();
            // Clamped to 1..PickLimit, so the shortlist never grows past 50 whatever the caller
            // asks for.
            limit = Math.Max(1, Math.Min(limit, PickLimit));

            if (source != LabelSource.Items && source != LabelSource.OperationLines && source != LabelSource.Partners)
            {
                return result;
            }
            // An operation's lines are picked by choosing items, so OperationLines searches items
            // too.
            bool items = source != LabelSource.Partners;

            // Given ids, the text is ignored and only those ids are described, for example to
            // redisplay an earlier selection.
            if (resolve != null)
            {
                foreach (long id in resolve.Take(limit))
                {
                    if (items)
                    {
                        var item = Item.GetById(id);
                        if (item != null) result.Add(Describe(item));
                    }
                    else
                    {
                        var partner = Partner.GetById(id);
                        if (partner != null) result.Add(Describe(partner));
                    }
                }
                return result;
            }

            // Only the text criterion applies here. A null or empty text then relies on
            // LabelFilter.Matches to decide whether everything matches.
            var matcher = new LabelFilter { Text = text };
            if (items)
            {
                foreach (var item in Item.GetAll(null, false, false, true, true))
                {
                    if (!matcher.Matches(ItemRow(item), item.GroupId)) continue;
                    result.Add(Describe(item));
                    if (result.Count >= limit) break;
                }
            }
            else
            {
                foreach (var partner in Partner.GetAll(null))
                {
                    if (!matcher.Matches(PartnerRow(partner), partner.GroupId)) continue;
                    result.Add(Describe(partner));
                    if (result.Count >= limit) break;
                }
            }
            return result;
        }

        private static Choice Describe(Partner partner)
        {
            return new Choice
            {
                Id = partner.Id,
                Code = partner.Code ?? string.Empty,
                // A partner has no barcode; the city makes a shortlist legible when
                // two partners share a name.
                Name = string.IsNullOrWhiteSpace(partner.City)
                    ? (partner.Name ?? string.Empty)
                    : (partner.Name ?? string.Empty) + " — " + partner.City,
                BarCode = string.Empty,
            };
        }

        private static Choice Describe(Item item)
        {
            return new Choice
            {
                Id = item.Id,
                Code = item.Code ?? string.Empty,
                Name = item.Name ?? string.Empty,
                BarCode = item.BarCode ?? string.Empty,
            };
        }

        /// <summary>
        /// Units of finished goods or intermediate products registered by a work order.
        /// </summary>
        private static IList<IDictionary<string, string>> WorkOrderRows(LabelFilter filter)
        {
            var rows = new List<IDictionary<string, string>>();

            // A single order chosen as the operation takes precedence over any picked ids.
            IList<long> orderIds = filter.OperationId > 0
                ? new[] { filter.OperationId }
                : filter.PickedIds().Take(MaxRows).ToArray();

            foreach (long id in orderIds)
            {
                var order = WorkOrder.GetById(id);
                if (order == null) continue;

                // A register with nothing produced yet would label stock that does
                // not exist.
                if (!order.ProductionAcct.HasValue || order.ProducedQuantity <= 0) continue;

                var item = Item.GetById(order.ItemId);
                if (item == null) continue;

                rows.Add(new Dictionary<string, string>
                {
                    { "Code", item.Code ?? string.Empty },
                    { "Name", item.Name ?? string.Empty },
                    { "Measure", item.MUnit ?? string.Empty },
                    { "Quantity", Quantity.ToString(order.ProducedQuantity) },
                    { "Lot", ProducedLot(order) },
                    { "OrderCode", order.Code ?? string.Empty },
                    // Today, not the order date: this is what is printed at the line.
                    { "ProducedOn", DateTime.Now.ToString("d", CultureInfo.CurrentCulture) },
                    { "LocationName", LocationName(order.LocationId) },
                    { "CompanyName", CompanyName() }
                });
            }

            return rows;
        }

        /// <summary>
        /// The lot a finished unit is stamped with — the current production batch —
        /// wherever the installation works by batches.
        /// </summary>
        private static string ProducedLot(WorkOrder order)
        {
            try
            {
                // Under these price-based management types stock carries no lots, so the lot is
                // left blank without querying it.
                var management = BusinessDomain.DataAccessProvider.GetItemsManagementType();
                if (management == ItemsManagementType.AveragePrice
                    || management == ItemsManagementType.LastPurchasePrice
                    || management == ItemsManagementType.LastQuickPrice
                    || management == ItemsManagementType.QuickAveragePrice)
                {
                    return string.Empty;
                }

                string lot = BusinessDomain.DataAccessProvider.GetProducedLot(order.ProductionAcct.Value, order.ItemId);
                // A literal "NA" from storage is printed as blank, the same as having no lot.
                return string.IsNullOrWhiteSpace(lot) || lot.Trim() == "NA"
                    ? string.Empty
                    : lot.Trim();
            }
            catch
            {
                // No batch or workplace assigned; an unlotted label is honest.
                return string.Empty;
            }
        }

        private static string LocationName(long? locationId)
        {
            if (!locationId.HasValue || locationId.Value <= 0) return string.Empty;
            Location location = Location.Cache.GetById(locationId.Value);
            return location == null ? string.Empty : location.Name;
        }

        public static string CompanyName()
        {
            try
            {
                var company = BusinessDomain.CurrentCompany;
                return company == null ? string.Empty : company.Name;
            }
            catch
            {
                // No company is open.
                return string.Empty;
            }
        }

        #endregion

        private static string Number(double value)
        {
            // Invariant culture, so a price prints as 12.5 whatever the user's locale, and the
            // same text round-trips through number formatting later.
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static string Prefer(string own, string fallback)
        {
            // Only null or empty defers to the fallback. A line text of spaces is kept as it is.
            return string.IsNullOrEmpty(own) ? (fallback ?? string.Empty) : own;
        }
    }
}
