/*
 * Adjusts how a receipt detail displays its discount and VAT code. A zero discount gives a blank
 * label and amount, an empty VAT code shows as "E", and both discount setters ignore what is
 * assigned.
 */
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Hardware.Obrarix
{
	sealed class ReceiptLine : ReceiptDetail
	{
		public override string DiscountValueLabel {
			get {
				if(Number.IsZero(DiscountObject))
				{
					return string.Empty;
				}
				return "Discount";
			}
			set {
			}
		}

		public override string Discount {
			get {
				double discountObject = DiscountObject;
				if(Number.IsZero(discountObject))
				{
					return string.Empty;
				}
				// Price 20, discount 10, quantity 3 gives 20 × 10 / 100 × 3 = 6, and a markup of
				// -10 also shows 6 because of Math.Abs.
				return Currency.ToString(System.Math.Abs(Currency.Round(PriceObject * discountObject / 100.0 * QuantityObject, PriceType.Wholesale)), PriceType.Wholesale);
			}
			set {
			}
		}

		public override string VATGroupCode {
			get {
				string vatgroupCode = base.VATGroupCode;
				if(!string.IsNullOrWhiteSpace(vatgroupCode))
				{
					return vatgroupCode;
				}
				return "E";
			}
			set {
				base.VATGroupCode = value;
			}
		}
	}
}
