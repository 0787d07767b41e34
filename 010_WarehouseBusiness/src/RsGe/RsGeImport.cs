/*
 * Turns an incoming service waybill into a Purchase for a chosen location. The seller is matched
 * to an existing partner and each line to an existing item, and a new partner or item is saved
 * where none matches. BuildPurchase resolves the supplier once, then for each line with a positive
 * quantity it finds or creates the item. It evaluates that item against the price group for this
 * supplier and location, then sets quantity and price. The purchase is returned in a Result
 * together with what was created, and it is not saved here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.RsGe
{
	public static class RsGeImport
	{
		/// <summary>
		/// An incoming waybill turned into a purchase. Suppliers and items unknown to the
		/// account are created from the waybill's own details.
		/// </summary>
		public static Result BuildPurchase(RsGeIncomingWaybill waybill, long locationId)
		{
			// Zero-quantity and negative lines are skipped further down, so a waybill with only
			// such lines yields a purchase with no details.
			if (waybill.Lines.Count == 0)
			{
				throw new RsGeException(0, Translator.GetString("The waybill has no lines."));
			}

			var result = new Result();
			var supplier = FindOrCreatePartner(waybill, out var supplierCreated);
			result.PartnerCreated = supplierCreated;

			// The location is checked after the supplier is resolved, so an error here can still
			// leave a newly saved partner behind.
			var location = Location.Cache.GetById(locationId) ?? throw new RsGeException(0, Translator.GetString("Choose a location."));
			var purchase = new Purchase
			{
				LocationId = location.Id,
				Location = location.Name,
				PartnerId = supplier.Id,
				PartnerName = supplier.Name,
				UserId = BusinessDomain.LoggedUser.Id,
				LoggedUserId = BusinessDomain.LoggedUser.Id,
				UserName = BusinessDomain.LoggedUser.Name,
				Date = waybill.Date?.Date ?? BusinessDomain.Today,
				TimeStamp = waybill.Date ?? BusinessDomain.Now,
				BasePricesOnPricePlusVAT = BusinessDomain.AppConfiguration.VATIncluded,
				Note = string.Format(Translator.GetString("RS.GE waybill {0}"), waybill.Number)
			};

			var priceGroup = Operation.GetPriceGroup(supplier.Id, location.Id);

			foreach (var line in waybill.Lines.Where(l => l.Quantity > 0))
			{
				var item = FindOrCreateItem(line, out var itemCreated);
				if (itemCreated)
				{
					result.ItemsCreated.Add(item.Name);
				}

				var detail = purchase.AddNewDetail();
				if (!detail.ItemEvaluate(item, priceGroup))
				{
					throw new RsGeException(0, string.Format(Translator.GetString("{0} cannot be added."), item.Name));
				}

				detail.Quantity = line.Quantity;
				// For VatType 0 the detail's own VAT rate applies, otherwise the rate is 0. When
				// prices exclude VAT, a price of 118 at rate 18 becomes 100, while a non-zero
				// VatType leaves the price unchanged.
				var vatRate = line.VatType == 0 ? detail.VatRate : 0;
				detail.OriginalPriceInEvaluate(
					BusinessDomain.AppConfiguration.VATIncluded
						? line.Price
						: line.Price / (1 + vatRate / 100),
					null);
				detail.TotalEvaluate();
			}

			result.Purchase = purchase;
			return result;
		}

		private static Partner FindOrCreatePartner(RsGeIncomingWaybill waybill, out bool created)
		{
			created = false;
			var tin = (waybill.SellerTin ?? string.Empty).Trim();
			// Lookup by TIN comes first, and an empty TIN skips it.
			var partner = tin.Length > 0 ? Partner.GetByBulstat(tin) : null;
			if (partner != null)
			{
				return partner;
			}

			var name = string.IsNullOrWhiteSpace(waybill.SellerName) ? tin : waybill.SellerName.Trim();
			if (name.Length == 0)
			{
				throw new RsGeException(0, Translator.GetString("The waybill does not say who the supplier is."));
			}

			// a partner with the same name exists – attach this waybill's TIN to it rather
			// than create a second, identically named one
			partner = Partner.GetByName(name);
			// A partner found by name is reused only when it has no TIN, and it receives this one.
			// If it already has a TIN, a new partner named "N (tin)" is created so the two can be
			// told apart.
			if (partner != null && string.IsNullOrWhiteSpace(partner.Bulstat))
			{
				partner.Bulstat = tin;
				partner.CommitChanges();
				return partner;
			}

			partner = new Partner
			{
				Name = partner == null ? name : name + " (" + tin + ")",
				Bulstat = tin,
				Address = waybill.StartAddress ?? string.Empty
			};
			partner.CommitChanges();
			created = true;
			return partner;
		}

		private static Item FindOrCreateItem(RsGeIncomingLine line, out bool created)
		{
			created = false;
			var barCode = (line.Barcode ?? string.Empty).Trim();
			var name = (line.Name ?? string.Empty).Trim();

			// Barcode lookup comes first, then name. Deleted items are never reused, so a deleted
			// match leads to creating a new item.
			var item = barCode.Length > 0 ? Item.GetByBarCode(barCode) : null;
			if ((item == null || item.Deleted) && name.Length > 0)
			{
				item = Item.GetByName(name);
			}

			if (item != null && !item.Deleted)
			{
				return item;
			}

			if (name.Length == 0)
			{
				name = barCode;
			}

			if (name.Length == 0)
			{
				throw new RsGeException(0, Translator.GetString("A line of the waybill has no name."));
			}

			if (name.Length > 255)
			{
				name = name.Substring(0, 255);
			}

			item = new Item
			{
				GroupId = 1,
				VatGroupId = VatGroupFor(line.VatType),
				Name = name,
				BarCode = barCode.Length <= 255 && Item.GetByBarCode(barCode) == null ? barCode : string.Empty,
				MUnit = UnitName(line)
			};

			// When prices exclude VAT, cost is made net using the new item's VAT group, then
			// rounded as a purchase price.
			var vat = item.GetVATGroup()?.VatValue ?? 0;
			item.Cost = Currency.Round(
				BusinessDomain.AppConfiguration.VATIncluded ? line.Price : line.Price / (1 + vat / 100),
				PriceType.Purchase);
			item.CommitChanges();
			created = true;
			return item;
		}

		/// <summary>
		/// The local VAT group for a service VAT type – VAT exempt goods need a VAT exempt
		/// group, otherwise the purchase line is misrated.
		/// </summary>
		private static long VatGroupFor(int vatType)
		{
			// A non-zero VatType takes the first VAT group with a zero rate, and if none exists it
			// falls back to the default group.
			if (vatType != 0)
			{
				var exemptGroup = VATGroup.GetAll().FirstOrDefault(g => Number.IsZero(g.VatValue));
				if (exemptGroup != null)
				{
					return exemptGroup.Id;
				}
			}

			return VATGroup.DefaultVATGroupId;
		}

		private static string UnitName(RsGeIncomingLine line)
		{
			// Order of sources: the line's unit text, then the downloaded service unit name for
			// its id, then the translated "pcs.". The result is cut to 64 characters.
			var unit = (line.UnitText ?? string.Empty).Trim();
			if (unit.Length == 0)
			{
				unit = RsGeConfig.Current.GetServiceUnits()
					.FirstOrDefault(u => u.Key == line.UnitId).Value?.Trim() ?? string.Empty;
			}

			if (unit.Length == 0)
			{
				unit = Translator.GetString("pcs.");
			}

			return unit.Length <= 64 ? unit : unit.Substring(0, 64);
		}

		/// <summary>
		/// PartnerCreated and ItemsCreated report what BuildPurchase saved while building the
		/// purchase.
		/// </summary>
		public class Result
		{
			public Purchase Purchase { get; set; }
			public bool PartnerCreated { get; set; }
			public List<string> ItemsCreated { get; } = new List<string>();
		}
	}
}
