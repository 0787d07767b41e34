using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Entities
{
	public partial class Item
	{
		/// <summary>The third measure, <see cref="MUnitRatio2"/> of the first.</summary>
		public string MUnit3 { get; set; } = string.Empty;
		public double MUnitRatio2 { get; set; } = 1;
		/// <summary>The code that scales label the item by when it is sold by weight.</summary>
		public int CodVes { get; set; }
		/// <summary>1 when the item may be sold in parts of its measure.</summary>
		public byte Delim { get; set; }
		/// <summary>The project (Proekt) the item belongs to.</summary>
		public int ProektId { get; set; } = Proekt.DefaultProektId;

		/// <summary>The planned wholesale and retail prices and the date they take effect (cenagoods), as GetAllByCena reads them.</summary>
		public double TradeCena { get; set; }
		public double RegularCena { get; set; }
		public DateTime PlanDate { get; set; }

		/// <summary>
		/// The items of the group (all groups when null), with their planned prices, by code.
		/// </summary>
		public static BindingListModel<Item> GetAllByCena (int? groupId, bool includeDeleted)
		{
			return new BindingListModel<Item> (BusinessDomain.DataAccessProvider.ExecuteList<Item> (
				"SELECT g.ID AS Id, g.Code, g.Name, g.Measure1 AS MUnit, g.PriceIn AS Cost, g.PriceOut1 AS WholesalePrice, g.PriceOut2 AS RetailPrice, " +
				"g.GroupID AS GroupId, g.Deleted, COALESCE(c.TradePrice, 0) AS TradeCena, COALESCE(c.RegularPrice, 0) AS RegularCena, c.PlanDate " +
				"FROM goods g LEFT JOIN cenagoods c ON c.ID = g.ID WHERE (@group IS NULL OR g.GroupID = @group) AND (@deleted = 1 OR g.Deleted = 0) ORDER BY g.Code, g.ID",
				new DbParam ("group", groupId), new DbParam ("deleted", includeDeleted ? 1 : 0)));
		}

		public enum ErrorCodes
		{
			NameIsEmpty,
			NameAlreadyExists,
			IdIsEmpty,
			BarcodeDuplication,
			BarcodeLength,
			MeasureIsEmpty
		}

		/// <summary>Told of each rule an item breaks; false stops the checks.</summary>
		public delegate bool ValidateCallback (string message, ErrorSeverity severity, ErrorCodes code, object state);

		/// <summary>The most characters the barcodes of one barcode field take, commas included.</summary>
		public const int MaxBarcodesLength = 254;

		/// <summary>
		/// Gives the item the first code of the item code pattern (its '#' standing for a number)
		/// that no item has yet.
		/// </summary>
		public void AutoGenerateCode ()
		{
			string pattern = BusinessDomain.AppConfiguration.ItemCodePattern;
			if (string.IsNullOrEmpty (pattern) || !pattern.Contains ('#'))
				pattern += "#";
			long number = BusinessDomain.DataAccessProvider.ExecuteScalar<long> ("SELECT COUNT(*) FROM goods") + 1;
			string code;
			while (table.GetFirst ("Code = @code AND ID <> @id", new DbParam ("code", code = pattern.Replace ("#", number.ToString ())), new DbParam ("id", Id)) != null)
				number++;
			Code = code;
		}

		/// <summary>Gives the item the weight code after the highest one the items have.</summary>
		public void AutoGetCodVes ()
		{
			CodVes = BusinessDomain.DataAccessProvider.ExecuteScalar<int> ("SELECT COALESCE(MAX(CodVes), 0) + 1 FROM goods WHERE ID <> @id", new DbParam ("id", Id));
		}

		/// <summary>The kinds of item the item editor offers, by their <see cref="Type"/>.</summary>
		public static List<KeyValuePair<ItemType, string>> GetAllTypes ()
		{
			return new List<KeyValuePair<ItemType, string>> {
				new KeyValuePair<ItemType, string> (ItemType.None, Translator.GetString ("Goods")),
				new KeyValuePair<ItemType, string> (ItemType.Service, Translator.GetString ("Service"))
			};
		}

		/// <summary>
		/// Checks the item before it is saved: a name no other item has, a code, a first measure,
		/// barcodes no other item has and that fit their fields. Each broken rule is told to
		/// <paramref name="callback"/>; false when one of them stops the save.
		/// </summary>
		public bool Validate (ValidateCallback callback, object state = null)
		{
			if (callback == null)
				throw new ArgumentNullException (nameof (callback));

			if (Str.IsEmpty (Name)) {
				if (!callback (Translator.GetString ("Item name cannot be empty!"), ErrorSeverity.Error, ErrorCodes.NameIsEmpty, state))
					return false;
			} else if (table.GetFirst ("Name = @name AND ID <> @id AND Deleted = 0", new DbParam ("name", Name), new DbParam ("id", Id)) != null) {
				if (!callback (string.Format (Translator.GetString ("Item with the name \"{0}\" already exists!"), Name),
					ErrorSeverity.Warning, ErrorCodes.NameAlreadyExists, state))
					return false;
			}

			if (Str.IsEmpty (Code) && !callback (Translator.GetString ("Item code cannot be empty!"), ErrorSeverity.Error, ErrorCodes.IdIsEmpty, state))
				return false;

			if (Str.IsEmpty (MUnit) && !callback (Translator.GetString ("Measure cannot be empty!"), ErrorSeverity.Error, ErrorCodes.MeasureIsEmpty, state))
				return false;

			foreach (string barcodes in new [] { BarCode, BarCode2, BarCode3 }) {
				if ((barcodes ?? string.Empty).Length > MaxBarcodesLength &&
					!callback (string.Format (Translator.GetString ("The barcodes of one field cannot be longer than {0} characters!"), MaxBarcodesLength),
						ErrorSeverity.Error, ErrorCodes.BarcodeLength, state))
					return false;

				foreach (string barcode in (barcodes ?? string.Empty).Split (new [] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
					Item other = table.GetFirst ("ID <> @id AND Deleted = 0 AND (BarCode1 = @code OR BarCode2 = @code OR BarCode3 = @code OR BarCode1 LIKE @first OR BarCode1 LIKE @middle OR BarCode1 LIKE @last OR BarCode2 LIKE @first OR BarCode2 LIKE @middle OR BarCode2 LIKE @last OR BarCode3 LIKE @first OR BarCode3 LIKE @middle OR BarCode3 LIKE @last)",
						new DbParam ("id", Id), new DbParam ("code", barcode), new DbParam ("first", barcode + ",%"), new DbParam ("middle", "%," + barcode + ",%"), new DbParam ("last", "%," + barcode));
					if (other != null && !callback (string.Format (Translator.GetString ("Barcode \"{0}\" is already used by item \"{1}\"!"), barcode, other.Name),
						ErrorSeverity.Error, ErrorCodes.BarcodeDuplication, state))
						return false;
				}
			}

			return true;
		}
	}
}
