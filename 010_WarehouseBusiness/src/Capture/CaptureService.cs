/*
 * Serves a device that captures warehouse documents. Bootstrap gives the client its allowed kinds,
 * locations, default location and partner, and settings. Scan and SearchItems turn catalogue items
 * into CaptureItem rows priced for a location and partner. Save checks a CaptureSaveRequest, has
 * Build and Fill turn it into an operation, commits it and logs it. Save runs under one static
 * lock. That lock covers the stock check, the commit and the map of recent request ids, so a retry
 * with the same RequestId within thirty minutes gets its earlier result back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Restaurant.Guest;
using Warehouse.Data;

namespace Warehouse.Business.Capture
{
    // The document-capture service: records stock-taking, purchases, sales and waste
    // captured on a device.
    //
    // It sits entirely on the operations the desktop uses: Operation/OperationDetail with
    // their commit, and ApplicationLogEntry for the audit, so a captured document is
    // calculated, priced, logged and stock-checked like a desktop one.
    public static class CaptureService
    {
        /// <summary>
        /// Save enforces these limits. CaptureSettings repeats the same three numbers as its
        /// defaults, so a change here needs the same change there.
        /// </summary>
        public const int MaxLines = 200;
        /// <summary>
        /// Fill checks a line's quantity against this bound. The lower bound is 0 for stock-taking
        /// and above 0 for every other kind.
        /// </summary>
        public const double MaxQuantity = 1000000;
        /// <summary>
        /// Fill cuts a longer note to this length instead of refusing it.
        /// </summary>
        public const int MaxNoteLength = 255;

        // A retried submission returns the document it already made. Entries are kept for
        // thirty minutes, comfortably past any retry.
        static readonly ConcurrentDictionary<string, Done> recent =
            new ConcurrentDictionary<string, Done>();
        /// <summary>
        /// Save holds this from the duplicate lookup through the commit, so this process checks and
        /// writes one document at a time.
        /// </summary>
        static readonly object saving = new object();

        /// <summary>
        /// Read on each use, so it follows whatever provider BusinessDomain holds at that moment.
        /// </summary>
        static DataProvider Db => BusinessDomain.DataAccessProvider;

        /// <summary>
        /// Builds a fresh list on every call, with names translated at call time. Save finds its
        /// kind here by the enum name with First, which throws if the kind has no entry.
        /// </summary>
        public static List<CaptureKindInfo> Kinds()
        {
            return new List<CaptureKindInfo>
            {
                new CaptureKindInfo
                {
                    // The enum name is what clients send back in CaptureSaveRequest.Kind, and Save
                    // parses it case-insensitively.
                    Kind = CaptureKind.StockTaking.ToString(),
                    Name = Translator.GetString("Stock-taking"),
                    Restriction = "mnuEditAdminRevision",
                    Counted = true
                },
                new CaptureKindInfo
                {
                    Kind = CaptureKind.Purchase.ToString(),
                    Name = Translator.GetString("Purchase"),
                    Restriction = "mnuOperDeliveries",
                    UsesPartner = true,
                    EditablePrice = true
                },
                new CaptureKindInfo
                {
                    Kind = CaptureKind.Sale.ToString(),
                    Name = Translator.GetString("Sale"),
                    Restriction = "mnuOperSales",
                    UsesPartner = true,
                    EditablePrice = true,
                    TakesStock = true
                },
                new CaptureKindInfo
                {
                    Kind = CaptureKind.Waste.ToString(),
                    Name = Translator.GetString("Waste"),
                    Restriction = "mnuOperWaste",
                    TakesStock = true
                }
            };
        }

        /// <summary>
        /// The allowed callback judges each kind's Restriction, and kinds it refuses are left out
        /// of the list.
        /// </summary>
        public static CaptureBootstrap Bootstrap(long userId, Func<string, bool> allowed)
        {
            var user = User.Cache.GetById(userId);
            var locations = LoadLocations(userId);
            // Partner 1 is also the fallback Save uses when no partner is given or the kind takes
            // none.
            var partner = Partner.Cache.GetById(1);

            return new CaptureBootstrap
            {
                UserId = userId,
                UserName = user?.Name ?? string.Empty,
                Kinds = Kinds().Where(k => allowed(k.Restriction)).ToList(),
                Locations = locations,
                DefaultLocationId = DefaultLocation(user, locations),
                DefaultPartner = partner == null
                    ? null
                    : new CapturePartner { Id = partner.Id, Name = partner.Name },
                Settings = new CaptureSettings
                {
                    VatIncluded = VatIncluded,
                    LotsEnabled = LotsEnabled,
                    HideCost = HidesCost(userId)
                }
            };
        }

        /// <summary>
        /// Reads every non-deleted location with a positive id, in name order. A user locked to one
        /// location gets only that one, or an empty list when it is deleted.
        /// </summary>
        static List<CaptureLocation> LoadLocations(long userId)
        {
            long locked = User.Cache.GetById(userId)?.LockedLocationId ?? 0;
            var list = new List<CaptureLocation>();
            using (var rows = Db.ExecuteReader(
                "SELECT ID, COALESCE(Name, '') AS Name FROM objects WHERE ID > 0 AND Deleted = 0 ORDER BY Name"))
            {
                while (rows.Read())
                {
                    long id = GuestDb.Long(rows, "ID");
                    if (locked > 0 && id != locked) continue;
                    list.Add(new CaptureLocation { Id = id, Name = GuestDb.Text(rows, "Name") });
                }
            }
            return list;
        }

        /// <summary>
        /// Prefers the user's locked location, then location 1, then the first in the list, and
        /// returns 0 for an empty list. For example, locations 3 and 5 with no lock give 3.
        /// </summary>
        static long DefaultLocation(User user, List<CaptureLocation> locations)
        {
            long locked = user?.LockedLocationId ?? 0;
            if (locked > 0 && locations.Any(l => l.Id == locked)) return locked;
            if (!locations.Any(l => l.Id == 1)) return locations.FirstOrDefault()?.Id ?? 0;
            return 1;
        }

        // A barcode read, or typed exactly. Carries the price the location and partner earn it.
        public static CaptureItem Scan(string code, long locationId, long partnerId, long userId = 0)
        {
            // Blank input yields null, the same as an unknown or deleted item.
            code = (code ?? string.Empty).Trim();
            if (code.Length == 0) return null;

            bool isParent;
            double quantity;
            string unit;
            long packageId;
            // GetByAny resolves the code in any of its forms. Its reported quantity is copied onto
            // the result so the line can start from it.
            Item item = Item.GetByAny(code, out isParent, out quantity, out unit, out packageId, null);
            if (item == null || item.Deleted) return null;

            var result = ToItem(item, locationId, partnerId, HidesCost(userId));
            result.Quantity = quantity;
            return result;
        }

        // A catalogue search by name, code or barcode.
        public static List<CaptureItem> SearchItems(string text, long locationId, long partnerId,
                                                    int limit = 40, long userId = 0)
        {
            text = (text ?? string.Empty).Trim();
            var result = new List<CaptureItem>();
            if (text.Length == 0) return result;

            // Percent and underscore are stripped so they cannot act as LIKE wildcards, then the
            // text is wrapped to match anywhere. For example, a_b% becomes %ab%.
            string like = "%" + text.Replace("%", string.Empty).Replace("_", string.Empty) + "%";
            var ids = new List<long>();
            // ID > 1 leaves out item 1. Only ids are read here, at most limit of them, and the
            // items come from the cache after the reader is closed.
            using (var rows = Db.ExecuteReader(
                @"
                SELECT ID
                  FROM goods
                 WHERE ID > 1 AND Deleted <> -1
                   AND (Name LIKE @like OR Code LIKE @like OR Barcode1 LIKE @like OR Barcode2 LIKE @like OR Barcode3 LIKE @like)
                 ORDER BY Name",
                new DbParam("like", like)))
            {
                while (rows.Read() && ids.Count < limit) ids.Add(GuestDb.Long(rows, "ID"));
            }

            bool hideCost = HidesCost(userId);
            foreach (long id in ids)
            {
                Item item = Item.Cache.GetById(id);
                // Rows the cache lacks or marks deleted are dropped, so fewer than limit results
                // can return even when more rows matched.
                if (item == null || item.Deleted) continue;
                result.Add(ToItem(item, locationId, partnerId, hideCost));
            }
            return result;
        }

        /// <summary>
        /// Filters in memory, not in SQL. Every non-deleted partner is read in company order and
        /// kept when its lowercased name contains the lowercased text. Empty text keeps the first
        /// limit partners.
        /// </summary>
        public static List<CapturePartner> SearchPartners(string text, int limit = 40)
        {
            text = (text ?? string.Empty).Trim().ToLowerInvariant();
            var result = new List<CapturePartner>();
            using (var rows = Db.ExecuteReader(
                @"SELECT ID, COALESCE(Company, '') AS Company
                    FROM partners
                   WHERE ID > 0 AND Deleted = 0
                   ORDER BY Company"))
            {
                while (rows.Read() && result.Count < limit)
                {
                    string name = GuestDb.Text(rows, "Company");
                    if (text.Length > 0 && !name.ToLowerInvariant().Contains(text)) continue;
                    result.Add(new CapturePartner { Id = GuestDb.Long(rows, "ID"), Name = name });
                }
            }
            return result;
        }

        /// <summary>
        /// A userId of 0, the default in Scan and SearchItems, never hides cost, and neither does
        /// an unknown user.
        /// </summary>
        static bool HidesCost(long userId)
        {
            return userId > 0 && (User.Cache.GetById(userId)?.HideItemsPurchasePrice ?? false);
        }

        static CaptureItem ToItem(Item item, long locationId, long partnerId, bool hideCost)
        {
            // A partner or location id of 0 or less falls back to 1 when the price group is
            // chosen.
            PriceGroup group = Operation.GetPriceGroup(partnerId > 0 ? partnerId : 1, locationId > 0 ? locationId : 1);
            // An item without a VAT group is priced at a rate of 0.
            double rate = item.GetVATGroup()?.VatValue ?? 0;

            // Cost and stock are rounded to four decimal places before they are sent.
            return new CaptureItem
            {
                Id = item.Id,
                Code = item.Code ?? string.Empty,
                Barcode = item.BarCode ?? string.Empty,
                Name = item.Name ?? string.Empty,
                MUnit = item.MUnit ?? string.Empty,
                // Hidden cost is sent as 0.
                PriceIn = hideCost ? 0 : Math.Round(item.Cost, 4),
                // The price the location charges for the group, with VAT applied according
                // to the "prices include VAT" setting.
                PriceOut = GuestCatalog.GrossPrice(item.GetPriceGroupPrice(group), rate, VatIncluded),
                Stock = (item.Type & ItemType.Service) == ItemType.Service || locationId <= 0
                    ? (double?)null
                    : Math.Round(Item.GetAvailability(item.Id, locationId, -1), 4)
            };
        }

        /// <summary>
        /// Checks run in this order: request shape and line count, kind, lots setting, location,
        /// user and the user's location lock, then partner. Each failure is a CaptureException with
        /// a translated message. Only after that does Save take the lock for duplicates,
        /// availability, build, commit, audit entry and recording the result.
        /// </summary>
        public static CaptureSaveResult Save(long userId, CaptureSaveRequest request)
        {
            if (request == null || request.Lines == null || request.Lines.Count == 0)
                throw new CaptureException(Translator.GetString("There is nothing to save."));
            // A request with 201 lines fails here, before any item is looked up.
            if (request.Lines.Count > MaxLines)
                throw new CaptureException(string.Format(Translator.GetString("A document can have up to {0} lines."), MaxLines));

            CaptureKind kind;
            // TryParse also accepts numeric strings such as "7", so IsDefined is what refuses
            // numbers outside the enum. Names match case-insensitively.
            if (!Enum.TryParse(request.Kind, true, out kind) || !Enum.IsDefined(typeof(CaptureKind), kind))
                throw new CaptureException(Translator.GetString("This kind of document cannot be captured."));

            // A lot tracked document carries chosen lots and serials. That detail is not
            // captured here yet, so such documents are refused rather than written wrong.
            if (LotsEnabled)
                throw new CaptureException(Translator.GetString("Documents with lots are not supported on the web yet."));

            // Supplies the translated name for the log and the UsesPartner and TakesStock flags
            // used below.
            CaptureKindInfo info = Kinds().First(k => k.Kind == kind.ToString());

            Location location = Location.Cache.GetById(request.LocationId);
            if (location == null || location.Deleted)
                throw new CaptureException(Translator.GetString("The location does not exist."));

            User user = User.Cache.GetById(userId);
            if (user == null)
                throw new CaptureException(Translator.GetString("The user does not exist."));
            if (user.LockedLocationId > 0 && user.LockedLocationId != location.Id)
                throw new CaptureException(Translator.GetString("This user cannot work in that location."));

            // Only kinds that use a partner honour the requested one, and a PartnerId of 0 or less
            // means partner 1. Stock-taking and waste always go to partner 1.
            Partner partner = info.UsesPartner
                ? Partner.Cache.GetById(request.PartnerId > 0 ? request.PartnerId : 1)
                : Partner.Cache.GetById(1);
            if (partner == null)
                throw new CaptureException(Translator.GetString("The customer does not exist."));

            // One document at a time, so the availability check is atomic with the write.
            lock (saving)
            {
                // Old entries are purged on every save before the lookup, so an id older than
                // thirty minutes counts as new.
                Forget(DateTime.UtcNow.AddMinutes(-30));

                Done done;
                // Only requests with a RequestId are deduplicated. A repeat returns the stored
                // result even if its lines differ.
                if (!string.IsNullOrEmpty(request.RequestId) && recent.TryGetValue(request.RequestId, out done))
                    return done.Result;

                // Availability must be checked inside the same lock the write takes, or two
                // documents could race each other down to a negative stock that the setting forbids.
                if (info.TakesStock && !BusinessDomain.AppConfiguration.AllowNegativeAvailability)
                {
                    // Lines for the same item are summed before the check. Two lines of 3 against
                    // 5 in stock fail together because 6 exceeds 5. Null lines are skipped here
                    // and refused later by Fill.
                    foreach (var group in request.Lines.Where(l => l != null).GroupBy(l => l.ItemId))
                    {
                        // Unknown items and services pass this check, and Fill refuses unknown
                        // items afterwards.
                        Item item = Item.Cache.GetById(group.Key);
                        if (item == null || (item.Type & ItemType.Service) == ItemType.Service) continue;

                        double available = Item.GetAvailability(item.Id, location.Id, -1);
                        double total = group.Sum(l => l.Quantity);
                        // The 1e-9 tolerance stops rounding from refusing an exact match.
                        // Available 2.9999999999 against a need of 3 passes, since 3.0000000009 is
                        // not less than 3.
                        if (available + 1e-9 < total)
                            throw new CaptureException(string.Format(
                                Translator.GetString("There is not enough of {0} in {1}: {2} available."),
                                item.Name, location.Name, Math.Round(available, 4)));
                    }
                }

                // Save makes the same GetPriceGroup call that ToItem makes for display, here with
                // the resolved partner and location.
                PriceGroup priceGroup = Operation.GetPriceGroup(partner.Id, location.Id);
                Operation operation;
                try
                {
                    operation = Build(kind, request, user, location, partner, priceGroup);
                    operation.Commit();
                }
                catch (InsufficientItemAvailabilityException ex)
                {
                    // The exception's message is put into the operator's text as it stands.
                    throw new CaptureException(string.Format(
                        Translator.GetString("There is not enough of {0}."), ex.Message));
                }

                // The entry is written only after a successful commit, so a refused document
                // leaves no entry.
                ApplicationLogEntry.AddNew(string.Format(
                    Translator.GetString("{0} {1} was captured from the web by {2}."),
                    info.Name, Operation.GetFormattedOperationNumber(operation.Id), user.Name));

                // Lines counts the request's lines, and Total is the operation's total with VAT
                // rounded to two places.
                var saved = new CaptureSaveResult
                {
                    Id = operation.Id,
                    Number = Operation.GetFormattedOperationNumber(operation.Id),
                    Lines = request.Lines.Count,
                    Total = Math.Round(Total(operation), 2)
                };
                if (!string.IsNullOrEmpty(request.RequestId))
                    recent[request.RequestId] = new Done { At = DateTime.UtcNow, Result = saved };
                return saved;
            }
        }

        static double Total(Operation operation)
        {
            return operation.TotalPlusVAT;
        }

        /// <summary>
        /// StockTaking reaches the default branch, along with any other defined kind not listed.
        /// </summary>
        static Operation Build(CaptureKind kind, CaptureSaveRequest request, User user, Location location, Partner partner, PriceGroup priceGroup)
        {
            switch (kind)
            {
                case CaptureKind.Purchase: return Fill(new Purchase(), request, user, location, partner, priceGroup, kind);
                case CaptureKind.Sale: return Fill(CreateSale(), request, user, location, partner, priceGroup, kind);
                case CaptureKind.Waste: return Fill(new Waste(), request, user, location, partner, priceGroup, kind);
                default: return Fill(new StockTakingOperation(), request, user, location, partner, priceGroup, kind);
            }
        }

        // Sale's constructor is not public, so the object is created through reflection.
        static Sale CreateSale()
        {
            return (Sale)Activator.CreateInstance(typeof(Sale), true);
        }

        // Everything an operation needs beyond its own detail type: who made it and where, on
        // which dates, the price basis, the note, and the lines.
        static Operation Fill<TDetail>(Operation<TDetail> operation, CaptureSaveRequest request,
                                       User user, Location location, Partner partner,
                                       PriceGroup priceGroup, CaptureKind kind) where TDetail : OperationDetail, new()
        {
            // Lines are added in request order, and the first bad line throws. Save commits only
            // after Fill returns, so a thrown document is never committed.
            operation.LocationId = location.Id;
            operation.Location = location.Name;
            operation.LocationCode = location.Code;

            operation.PartnerId = partner.Id;
            operation.PartnerName = partner.Name;
            operation.PartnerName2 = partner.Name2;
            operation.PartnerCode = partner.Code;

            // Both the document's user and the logged user are the capturing user.
            operation.UserId = operation.LoggedUserId = user.Id;
            operation.UserName = operation.LoggedUserName = user.Name;
            operation.UserName2 = operation.LoggedUserName2 = user.Name2;

            // The date and timestamp come from the business clock, not from the device.
            operation.Date = BusinessDomain.Today;
            operation.TimeStamp = BusinessDomain.Now;
            // Fill uses the same setting that decides whether ToItem's PriceOut includes VAT.
            operation.BasePricesOnPricePlusVAT = VatIncluded;

            string note = (request.Note ?? string.Empty).Trim();
            // The note is trimmed and then cut, so a 300-character note keeps its first 255. An
            // empty note leaves Note unset.
            if (note.Length > MaxNoteLength) note = note.Substring(0, MaxNoteLength);
            if (note.Length > 0) operation.Note = note;

            foreach (CaptureLineInput line in request.Lines)
            {
                Item item = line == null ? null : Item.Cache.GetById(line.ItemId);
                if (item == null || item.Deleted)
                    throw new CaptureException(Translator.GetString("An item of the document does not exist any more."));

                double quantity = line.Quantity;
                bool counted = kind == CaptureKind.StockTaking;
                // Stock-taking may count 0, while other kinds need more than 0. NaN fails every
                // comparison, so it is tested on its own, and positive infinity exceeds
                // MaxQuantity.
                if (double.IsNaN(quantity) || quantity > MaxQuantity || quantity < 0 || (!counted && quantity <= 0))
                    throw new CaptureException(string.Format(
                        Translator.GetString("The quantity of {0} is not valid."), item.Name));

                TDetail detail = operation.AddNewDetail();
                // Fills the detail's prices from the item and the price group before any captured
                // price is applied.
                if (!detail.ItemEvaluate(item, priceGroup, true))
                    throw new CaptureException(string.Format(
                        Translator.GetString("{0} cannot be added."), item.Name));

                // The expected quantity is availability at the timestamp in 24-hour mode and at
                // the date otherwise. The count is stored beside it with no price or total step.
                // The cast goes through object because TDetail is not statically a
                // StockTakingDetail.
                if (kind == CaptureKind.StockTaking)
                {
                    ((StockTakingDetail)(object)detail).ExpectedQuantity = Item.GetAvailabilityAtDate(
                        item.Id, location.Id,
                        BusinessDomain.AppConfiguration.Mode24Hours ? operation.TimeStamp : operation.Date);
                    ((StockTakingDetail)(object)detail).EnteredQuantity = quantity;
                    continue;
                }

                detail.Quantity = quantity;

                // A captured price wins. Omitted, the location's price for the group stays.
                if (line.Price.HasValue && line.Price.Value >= 0)
                {
                    // A captured price of 0 or more counts. A purchase takes it as the incoming
                    // price, and a sale takes it as the selling price and re-evaluates from it.
                    // Waste ignores it.
                    if (kind == CaptureKind.Purchase)
                        detail.OriginalPriceInEvaluate(line.Price.Value, null);
                    else if (kind == CaptureKind.Sale)
                    {
                        detail.PriceOut = line.Price.Value;
                        detail.PriceOutEvaluate();
                    }
                }
                // Recomputes the line total from the final quantity and prices.
                detail.TotalEvaluate();
            }
            return operation;
        }

        /// <summary>
        /// Removing entries from a ConcurrentDictionary while enumerating it does not throw, so one
        /// pass both scans and prunes.
        /// </summary>
        static void Forget(DateTime olderThan)
        {
            foreach (var pair in recent)
                if (pair.Value.At < olderThan)
                {
                    Done gone;
                    recent.TryRemove(pair.Key, out gone);
                }
        }

        static bool VatIncluded
        {
            get
            {
                // The configuration is absent in some entry points; absence means prices do
                // not include VAT.
                try { return BusinessDomain.AppConfiguration.VATIncluded; }
                catch (Exception ex) when (ex is NullReferenceException || ex is InvalidOperationException) { return false; }
            }
        }

        /// <summary>
        /// Uses the same fallback as VatIncluded: missing configuration reads as lots off, which
        /// lets Save go ahead.
        /// </summary>
        static bool LotsEnabled
        {
            get
            {
                try { return BusinessDomain.AppConfiguration.ItemsManagementUseLots; }
                catch (Exception ex) when (ex is NullReferenceException || ex is InvalidOperationException) { return false; }
            }
        }

        /// <summary>
        /// At holds the UTC time of the save, which Forget compares against the thirty-minute
        /// cutoff.
        /// </summary>
        sealed class Done
        {
            public DateTime At;
            public CaptureSaveResult Result;
        }
    }
}
