using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using Warehouse.Data;
using Warehouse.Business.Entities;
using Warehouse.Business.Restaurant.Guest;

namespace Warehouse.Business.PriceCheck
{
    /// <summary>
    /// Read-only result of a price lookup. First unit is <see cref="Price"/>/<see cref="PriceText"/>
    /// (current price group, gross of VAT); a second unit is present only when the item really
    /// has one — there is never a made-up fallback.
    /// </summary>
    public sealed class PriceCheckResult
    {
        public bool Found { get; set; }
        public long Id { get; set; }
        public string Name { get; set; } = string.Empty;

        public string Name2 { get; set; } = string.Empty;

        public string Code { get; set; } = string.Empty;

        public string MUnit { get; set; } = string.Empty;

        public double Price { get; set; }

        public string PriceText { get; set; } = string.Empty;

        /// <summary>Quantity resolved together with the code, rounded to 3 decimals; 0 when none.</summary>
        public double Quantity { get; set; }

        public string MUnit2 { get; set; } = string.Empty;

        public double Ratio { get; set; }

        public double Price2 { get; set; }

        public string Price2Text { get; set; } = string.Empty;

        public List<PriceCheckPresentation> Presentations { get; set; } = new List<PriceCheckPresentation>();

        public bool HasImage { get; set; }
    }

    /// <summary>
    /// Read-only price lookup and customer screen configuration. Never writes.
    /// </summary>
    public static class PriceCheckService
    {
        // Tolerant reflection over the customer-screen addin: a missing or unexpected
        // value just falls back to the default, so turning a feature off never breaks the screen.
        private static object? CustomerScreenSettings()
            => BusinessDomain.AppConfiguration?.Addins?
                .FirstOrDefault(pair => pair.Key.Name == "CustomerScreenSettings").Value;

        /// <summary>
        /// Only these two reflection exceptions become the fallback; any other exception reaches
        /// the caller.
        /// </summary>
        [SuppressMessage("Reliability", "REL004:Exceptions should explicitly preserve the original exception.", Justification = "Reflection exceptions (including TargetInvocationException) are deliberately replaced by the fallback.")]
        private static T Setting<T>(object? settings, string name, T fallback)
        {
            try
            {
                // Properties are looked up as "CustomerScreen" + name. A null settings object, a
                // missing property, a null value or a value of another type all yield the
                // fallback.
                var property = settings?.GetType().GetProperty("CustomerScreen" + name);
                return property != null && property.GetValue(settings) is T value ? value : fallback;
            }
            catch (Exception ex) when (ex is System.Reflection.TargetInvocationException || ex is InvalidCastException)
            {
                return fallback;
            }
        }

        /// <summary>Folder with the rotating promotion images, null when not configured or missing.</summary>
        public static string? AdsFolder()
        {
            var folder = Setting(CustomerScreenSettings(), "ImagesFolder", string.Empty);
            // Existence is rechecked on every call, so a removed folder turns the ads off rather
            // than failing.
            return string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder) ? null : folder;
        }

        /// <summary>Configured shop logo, null when none is set.</summary>
        public static string? LogoPath()
        {
            var logo = Setting(CustomerScreenSettings(), "Logo", string.Empty);
            return string.IsNullOrWhiteSpace(logo) || !File.Exists(logo) ? null : logo;
        }

        /// <summary>File names of the promo images in the configured folder (empty = none).</summary>
        public static List<string> Ads()
        {
            var folder = AdsFolder();
            if (folder == null)
            {
                return new List<string>();
            }
            try
            {
                // Only listed extensions count, compared in lower case, and dot-files are skipped.
                // The case-insensitive ordinal sort keeps the slide order the same across calls.
                return Directory.EnumerateFiles(folder)
                    .Where(f => imageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())
                                && !Path.GetFileName(f).StartsWith(".", StringComparison.Ordinal))
                    .Select(Path.GetFileName)
                    .Select(f => f!)
                    .OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Logged, and the screen simply gets no ads.
                ErrorHandling.LogException(ex, ErrorSeverity.Error);
                return new List<string>();
            }
        }

        /// <summary>
        /// Full path of one promo image, restricted to the configured folder and to image
        /// files only, so the name can never escape the folder.
        /// </summary>
        public static string? AdPath(string name)
        {
            var folder = AdsFolder();
            // A name that differs from its own file name carries a directory or root part and is
            // refused. Together with the dot and extension rules, this lets only plain image names
            // in the folder through.
            if (folder == null || string.IsNullOrEmpty(name) || name != Path.GetFileName(name) || name.StartsWith(".", StringComparison.Ordinal)
                || !imageExtensions.Contains(Path.GetExtension(name).ToLowerInvariant()))
            {
                return null;
            }
            var fullPath = Path.Combine(folder, name);
            return File.Exists(fullPath) ? fullPath : null;
        }

        /// <summary>Display configuration for the customer screen.</summary>
        public static PriceCheckBootstrap Bootstrap(bool secondUnit, int showSeconds)
        {
            var settings = CustomerScreenSettings();
            // Defaults are dark theme and 8-second slides. Both durations are floored at 3
            // seconds, so a configured 1 becomes 3.
            return new PriceCheckBootstrap
            {
                Company = DataHelper.CompanyName ?? string.Empty,
                Dark = Setting(settings, "Dark", true),
                SlideSeconds = Math.Max(3, Setting(settings, "SlideSeconds", 8)),
                ShowSeconds = Math.Max(3, showSeconds),
                SecondUnit = secondUnit,
                HasLogo = LogoPath() != null,
                Welcome = Setting(settings, "Welcome", string.Empty) ?? string.Empty,
                Facebook = Setting(settings, "Facebook", string.Empty) ?? string.Empty,
                Instagram = Setting(settings, "Instagram", string.Empty) ?? string.Empty,
                WhatsApp = Setting(settings, "WhatsApp", string.Empty) ?? string.Empty,
                Ads = Ads()
            };
        }

        private static readonly string[] imageExtensions = new[] { ".png", ".jpg", ".jpeg", ".gif", ".webp", ".bmp" };

        /// <summary>
        /// Resolves the code to an item and prices it on the current price group, gross of VAT.
        /// A second unit and the presentations (packing units) are included only when
        /// <paramref name="secondUnit"/> is on.
        /// </summary>
        public static PriceCheckResult Lookup(string code, bool secondUnit)
        {
            // Null or whitespace codes return an empty result with Found false.
            code = (code ?? string.Empty).Trim();
            if (code.Length == 0)
            {
                return new PriceCheckResult();
            }

            // Only the item and the quantity resolved with the code are used; the other outputs
            // are discarded.
            var item = Warehouse.Business.Entities.Item.GetByAny(code, out _, out var quantity, out _, out _);
            // Deleted items are excluded, and so is any type with the Service flag set, even when
            // other flags are set as well.
            if (item == null || item.Deleted || (item.Type & Warehouse.Business.Entities.ItemType.Service) != 0)
            {
                return new PriceCheckResult();
            }

            var priceGroup = Business.Operations.Operation.GetPriceGroup(Partner.DefaultId, Location.DefaultId);
            // An item without a VAT group is priced with a VAT rate of 0.
            var gross = GuestCatalog.GrossPrice(item.GetPriceGroupPrice(priceGroup), item.GetVATGroup()?.VatValue ?? 0, BusinessDomain.AppConfiguration.VATIncluded);
            var result = new PriceCheckResult
            {
                Found = true,
                Id = item.Id,
                Name = item.Name ?? string.Empty,
                Name2 = item.Name2 ?? string.Empty,
                Code = item.Code ?? string.Empty,
                MUnit = item.MUnit ?? string.Empty,
                Price = gross,
                PriceText = Currency.ToString(gross, PriceType.Sale),
                Quantity = quantity > 0 ? Math.Round(quantity, 3) : 0,
                HasImage = Warehouse.Business.Entities.ItemImage.Get(item.Id, 0, true) != null
                           || Warehouse.Business.Entities.ItemImage.Get(item.Id, 0, false) != null
            };

            var second = (item.MUnit2 ?? string.Empty).Trim();
            if (secondUnit && second.Length > 0)
            {
                // A second unit is shown only when it differs from the first (trimmed,
                // case-insensitive) and the ratio is positive. Otherwise MUnit2 stays empty and
                // Ratio stays 0.
                if (!string.Equals(second, (item.MUnit ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase)
                    && item.MUnitRatio > 0)
                {
                    result.MUnit2 = second;
                    result.Ratio = item.MUnitRatio;
                    // Only the product is rounded: a gross of 1.25 with ratio 12 gives 15.00.
                    result.Price2 = Math.Round(gross * item.MUnitRatio, 2);
                    result.Price2Text = Currency.ToString(result.Price2, PriceType.Sale);
                }
            }

            // Presentations depend only on the flag, not on whether a second unit was shown.
            if (secondUnit)
            {
                foreach (var p in item.GetPresentations())
                {
                    // Presentations are priced with the item's VAT group.
                    var presentationPrice = GuestCatalog.GrossPrice(p.GetPriceGroupPrice(priceGroup), item.GetVATGroup()?.VatValue ?? 0, BusinessDomain.AppConfiguration.VATIncluded);
                    result.Presentations.Add(new PriceCheckPresentation
                    {
                        Name = p.Name ?? string.Empty,
                        MUnit = p.MUnit ?? string.Empty,
                        Ratio = p.PresentationRatio,
                        Price = presentationPrice,
                        PriceText = Currency.ToString(presentationPrice, PriceType.Sale)
                    });
                }
            }
            return result;
        }
    }
}
