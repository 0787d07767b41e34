/*
 * Holds one sale line as a plain data object whose properties Json.NET writes under the short
 * names dep, qty, price, dp, productName and productCode; no setter checks or converts its value.
 */
using Newtonsoft.Json;

namespace Warehouse.Hardware.Obrarix
{
	sealed class FiscalItem
	{
		private double quantity;
		private double price;
		private double discount;
		private string itemName;
		private string itemCode;
		/// <summary>
		/// Starts at 1, so an item serializes with dep 1 unless Department is set.
		/// </summary>
		private int department = 1;
		
		public FiscalItem()
		{
		}

		[JsonProperty("dep")]
		public int Department {
			get {
				return this.department;
			}
			set {
				this.department = value;
			}
		}

		[JsonProperty("qty")]
		public double Quantity {
			get {
				return this.quantity;
			}
			set {
				this.quantity = value;
			}
		}

		[JsonProperty("price")]
		public double Price {
			get {
				return this.price;
			}
			set {
				this.price = value;
			}
		}

		[JsonProperty("dp")]
		public double Discount {
			get {
				return this.discount;
			}
			set {
				this.discount = value;
			}
		}

		[JsonProperty("productName")]
		public string ItemName {
			get {
				return this.itemName;
			}
			set {
				this.itemName = value;
			}
		}

		[JsonProperty("productCode")]
		public string ItemCode {
			get {
				return this.itemCode;
			}
			set {
				this.itemCode = value;
			}
		}
	}
}
