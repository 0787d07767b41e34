using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// An operation that keeps values under keys beside it (OperationProperty) and has the states of
	/// a document that can be kept pending before it gets its number.
	/// </summary>
	public abstract class OperationWithPropertiesBase<T> : Operation<T> where T : OperationDetail, new ()
	{
		/// <summary>Set on an operation whose changes another site manages: they are handed to it on Commit.</summary>
		protected bool isPendingEdit;

		/// <summary>Such a document moves stock only by the lines whose kind gives them a sign.</summary>
		protected override int Sign => 0;

		/// <summary>The values kept beside the operation, saved under its type and number on Commit.</summary>
		public List<OperationProperty> Properties { get; private set; } = new List<OperationProperty> ();

		/// <summary>New until the operation has its number; an operation read back pending (not numbered) is Pending.</summary>
		public new OperationState State => id < 0 ? OperationState.New : id == 0 ? OperationState.Pending : OperationState.Active;

		/// <summary>
		/// Records the operation as it stands in its change log (operationchanges, read back by the
		/// change history) as an edit, or a cancellation: its header, values, lines (those not saved
		/// yet only with <paramref name="logNewDetailChanges"/>), payments and invoices. Before its
		/// first record the operation as it was stored is recorded as its creation. An operation with
		/// no number yet has nothing to be recorded under.
		/// </summary>
		public virtual void LogChanges (bool cancellingOperation = false, bool logNewDetailChanges = true)
		{
			if (id <= 0)
				return;

			DataProvider provider = BusinessDomain.DataAccessProvider;
			var number = new DbParam ("id", id);
			var storedType = new DbParam ("operType", operationType);
			var user = new DbParam ("user", BusinessDomain.LoggedUser?.Id ?? loggedUserId);
			if (provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM operationchanges WHERE Kind = 0 AND OperType % 1000 = @operType AND Acct = @id", storedType, number) == 0) {
				DateTime created = provider.ExecuteScalar<DateTime?> ("SELECT MIN(UserRealTime) FROM operations WHERE OperType = @operType AND Acct = @id", storedType, number) ??
					(TimeStamp != DateTime.MinValue ? TimeStamp : BusinessDomain.Now);
				var createdAt = new DbParam ("time", new DateTime (created.Ticks - created.Ticks % TimeSpan.TicksPerSecond));
				var creation = new DbParam ("type", operationType);
				long storedLocation = provider.ExecuteScalar<long?> ("SELECT MIN(ObjectID) FROM operations WHERE OperType = @operType AND Acct = @id", storedType, number) ?? locationId;
				LogCopy (provider, creation, number, storedType, user, createdAt, storedLocation, OperationProperty.GetAll (operationType, id), null);
			}
			var type = new DbParam ("type", (int) operationType + (cancellingOperation ? 2000 : 1000));
			LogCopy (provider, type, number, storedType, user, new DbParam ("time", BusinessDomain.Now), locationId, Properties,
				details.Where (d => logNewDetailChanges || d.Id >= 0));
		}

		/// <summary>One record of the change log: the header at the location, the values and lines given (the stored lines without), the stored payments and invoices.</summary>
		private static void LogCopy (DataProvider provider, DbParam type, DbParam number, DbParam storedType, DbParam user, DbParam time, long location,
			IEnumerable<OperationProperty> properties, IEnumerable<T> lines)
		{
			provider.ExecuteNonQuery (@"INSERT INTO operationchanges (Kind, OperType, Acct, ObjectID, UserID, CreatedAt, UserRealTime)
VALUES (0, @type, @id, @location, @user, @time, @time)", type, number, new DbParam ("location", location), user, time);
			foreach (OperationProperty property in properties)
				provider.ExecuteNonQuery (@"INSERT INTO operationchanges (Kind, OperType, Acct, DetailID, PropertyKey, IntValue, StringValue, DateValue, UserID, CreatedAt, UserRealTime)
VALUES (1, @type, @id, @id, @key, @int, @string, @date, @user, @time, @time)", type, number,
					new DbParam ("key", property.Key), new DbParam ("int", property.IntValue), new DbParam ("string", property.StringValue),
					new DbParam ("date", property.DateValue), user, time);
			if (lines == null)
				provider.ExecuteNonQuery (@"INSERT INTO operationchanges (Kind, OperType, Acct, DetailID, GoodID, Qtty, PriceIn, PriceOut, Discount, UserID, CreatedAt, UserRealTime)
SELECT 2, @type, @id, ID, GoodID, Qtty, PriceIn, PriceOut, Discount, @user, @time, @time FROM operations WHERE OperType = @operType AND Acct = @id",
					type, number, storedType, user, time);
			else
				foreach (T detail in lines)
					provider.ExecuteNonQuery (@"INSERT INTO operationchanges (Kind, OperType, Acct, DetailID, GoodID, Qtty, PriceIn, PriceOut, Discount, UserID, CreatedAt, UserRealTime)
VALUES (2, @type, @id, @detail, @item, @quantity, @priceIn, @priceOut, @discount, @user, @time, @time)", type, number,
						new DbParam ("detail", detail.Id), new DbParam ("item", detail.ItemId), new DbParam ("quantity", detail.Quantity),
						new DbParam ("priceIn", detail.PriceIn), new DbParam ("priceOut", detail.PriceOut), new DbParam ("discount", detail.Discount), user, time);
			provider.ExecuteNonQuery (@"INSERT INTO operationchanges (Kind, OperType, Acct, DetailID, Qtty, Mode, TypeID, UserID, CreatedAt, UserRealTime)
SELECT 3, @type, @id, ID, Qtty, Mode, Type, @user, UserRealTime, @time FROM payments WHERE OperType = @operType AND Acct = @id",
				type, number, storedType, user, time);
			provider.ExecuteNonQuery (@"INSERT INTO operationchanges (Kind, OperType, Acct, DetailID, StringValue, Mode, TypeID, DateValue,
  Recipient, RecipientEGN, Provider, Reason, Description, Location, UserID, CreatedAt, UserRealTime)
SELECT 4, @type, @id, ID, InvoiceNumber, DocumentType, PaymentMethodID, TaxDate,
  Recipient, RecipientEGN, Provider, Reason, Description, Location, @user, @time, @time FROM invoices WHERE OperationType = @operType AND OperationID = @id",
				type, number, storedType, user, time);
		}

		/// <summary>Reads the values kept beside the operation, keeping those given here under keys not stored yet.</summary>
		public override void LoadAllProperties ()
		{
			List<OperationProperty> stored = OperationProperty.GetAll (operationType, id);
			Properties = stored.Concat (Properties.Where (p => p.Id < 0 && stored.All (s => s.Key != p.Key))).ToList ();
		}

		/// <summary>The value kept under the key: the one given to the operation, else the stored one.</summary>
		public override string GetStringPropertyValue (string key)
		{
			OperationProperty property = Properties.FirstOrDefault (p => p.Key == key);
			return property != null ? property.StringValue : base.GetStringPropertyValue (key);
		}

		/// <summary>
		/// Keeps the value under the key beside the operation, saved on Commit; true when the value
		/// changed. The change history is kept by the kinds that log changes (<paramref name="logChange"/>);
		/// <paramref name="save"/> saves it at once, as the base does.
		/// </summary>
		public override bool SetPropertyValue (string key, object value, bool logChange = true, bool save = false)
		{
			if (save)
				return base.SetPropertyValue (key, value, logChange, true);

			string text = OperationProperty.ToStringValue (value);
			OperationProperty property = Properties.FirstOrDefault (p => p.Key == key);
			if (property == null) {
				if (id >= 0 && text == base.GetStringPropertyValue (key))
					return false;
				Properties.Add (property = new OperationProperty { Key = key });
			} else if (property.StringValue == text)
				return false;

			property.StringValue = text;
			IsDirty = true;
			return true;
		}

		/// <summary>Saves the values kept beside the operation under its type and number; whether it existed, and the locations, change nothing here.</summary>
		protected void CommitPropertiesAndFinalize (bool operationExisted, bool autoManageLocations = false)
		{
			CommitPropertiesAndFinalize (operationExisted, null, autoManageLocations);
		}

		/// <summary>Saves the values kept beside the operation under its number and the type given, else its own.</summary>
		protected void CommitPropertiesAndFinalize (bool operationExisted, OperationType? propertiesType, bool autoManageLocations)
		{
			foreach (OperationProperty property in Properties) {
				property.OperationType = propertiesType ?? operationType;
				property.OperationNumber = id;
				property.CommitChanges ();
			}
		}

		/// <summary>Saves the values kept beside the operation (CommitPropertiesAndFinalize), as a hotel link does after it sets them on a saved sale.</summary>
		public void CommitProperties (bool operationExisted)
		{
			CommitPropertiesAndFinalize (operationExisted);
		}

		/// <summary>Saves the values kept beside the operation (CommitPropertiesAndFinalize); a return whose lines all went back changes nothing more here.</summary>
		protected void CommitProperties (bool operationExisted, bool completelyReturned)
		{
			CommitPropertiesAndFinalize (operationExisted);
		}

		/// <summary>
		/// Saves the operation with its lines (refused beyond the stock unless negative availability
		/// is allowed), its values and its payments in one transaction; a new one gets its number.
		/// An operation whose edit another site takes is not saved here.
		/// </summary>
		protected void CommitWithPayments (Payment [] owedPayments, Payment [] paidPayments)
		{
			if (isPendingEdit && BusinessDomain.RequestOperationEdit (this))
				return;

			using (var transaction = new DbTransaction (BusinessDomain.DataAccessProvider)) {
				transaction.SnapshotObject (this);
				bool existed = id >= 0;
				if (existed)
					LoadAllProperties ();
				else
					id = CreateNewId ();

				BusinessDomain.DataAccessProvider.AddUpdateOperation (this, details, BusinessDomain.AppConfiguration.SubtractRestaurantOrdersFromAvailability,
					BusinessDomain.AppConfiguration.ItemsManagementType, BusinessDomain.AppConfiguration.AllowNegativeAvailability);
				InvalidateItemsCache ();
				CommitPropertiesAndFinalize (existed);
				CommitPayments (owedPayments, paidPayments, existed, false);
				AfterOperationSaved (existed);
				transaction.Complete ();
			}
		}

		public override void LoadDetails (bool loadProperties)
		{
			LoadDetails (loadProperties, null);
		}

		/// <summary>Reads the lines, and the properties when asked; a pending operation's lines are all read whatever document (<paramref name="refDocId"/>) it was made from.</summary>
		public void LoadDetails (bool loadProperties = false, long? refDocId = null)
		{
			base.LoadDetails ();
			if (loadProperties)
				LoadAllProperties ();
		}

		/// <summary>Adds a line with the item, quantity and prices of another operation's line.</summary>
		public virtual void AppendDetail (OperationDetail detail, bool fullCopy)
		{
			var line = new T ();
			line.PopulateFrom (detail, fullCopy);
			details.Add (line);
		}
	}
}
