using System.ComponentModel;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.DataBinding;

namespace Warehouse.Business.Operations
{
	public enum SaveState
	{
		/// <summary>Not saved yet.</summary>
		New,
		/// <summary>Kept as a draft that is not saved yet.</summary>
		TemporaryNew,
		Saved
	}

	/// <summary>
	/// A document that moves goods or money: a sale, a purchase, a transfer. It is stored as one
	/// row of the operations table for each of its details, all with the operation's type and
	/// number (Acct); the number is its Id.
	/// </summary>
	public abstract partial class Operation
	{
		protected long id = -1;
		protected OperationType operationType;
		protected DateTime date = BusinessDomain.Today;
		protected long partnerId = Partner.DefaultId;
		protected string partnerName;
		protected string partnerName2;
		protected long locationId = Entities.Location.DefaultId;
		protected string location;
		protected string location2;
		protected long userId = User.DefaultId;
		protected string userName;
		protected string userName2;
		protected long loggedUserId = User.DefaultId;
		protected string loggedUserName;
		protected string loggedUserName2;

		// The fields the reports of operations filter and order by.
		/// <summary>The kinds of operation that are paid for, for a report's filter, after the entry (-1) that lets every kind through.</summary>
		public static KeyValuePair<int, string> [] GetAllWithPaymentFilters ()
		{
			return new [] { new KeyValuePair<int, string> (-1, Translator.GetString ("All")) }
				.Concat (new [] { OperationType.Purchase, OperationType.Sale, OperationType.Return, OperationType.PurchaseReturn, OperationType.ConsignmentSale,
					OperationType.CreditNote, OperationType.DebitNote }.Select (type => new KeyValuePair<int, string> ((int) type, Translator.GetOperationTypeGlobalName (type)))).ToArray ();
		}

		public static DbField NumberField { get; } = DataField.OperationNumber;
		/// <summary>The property lists of operations are filtered and sorted by for the operation's number.</summary>
		public const string NUMBER_COLUMN_NAME = nameof (FormattedOperationNumber);
		/// <summary>The property for the number of the document issued for the operation, where it has one.</summary>
		public const string RELATED_NUMBER_COLUMN_NAME = "NumberString";
		public static DbField DateField { get; } = DataField.OperationDate;
		public static DbField TypeField { get; } = DataField.OperationType;
		public static DbField IsCancelledField { get; } = DataField.OperationIsAnnulled;
		public static DbField StatusField { get; } = DataField.OperationStatus;
		public static DbField DescriptionField { get; } = DataField.OperationNote;

		public long Id { get => id; set => id = value; }
		public OperationType OperationType { get => operationType; set => operationType = value; }
		public DateTime Date { get => date; set => date = value; }
		public DateTime TimeStamp { get; set; }
		public string Note { get; set; }

		public long PartnerId
		{
			get => partnerId;
			set { partnerId = value; partnerName = null; }
		}

		public string PartnerName
		{
			get => partnerName ??= Partner.Cache.GetById (partnerId)?.Name;
			set => partnerName = value;
		}

		public string PartnerName2
		{
			get => partnerName2 ?? PartnerName;
			set => partnerName2 = value;
		}

		public long LocationId
		{
			get => locationId;
			set { locationId = value; location = null; }
		}

		public string Location
		{
			get => location ??= Entities.Location.Cache.GetById (locationId)?.Name;
			set => location = value;
		}

		public string Location2
		{
			get => location2 ?? Location;
			set => location2 = value;
		}

		public long UserId
		{
			get => userId;
			set { userId = value; userName = null; }
		}

		public string UserName
		{
			get => userName ??= User.Cache.GetById (userId)?.Name;
			set => userName = value;
		}

		public string UserName2
		{
			get => userName2 ?? UserName;
			set => userName2 = value;
		}

		/// <summary>The user who allowed the operation on the logged user's behalf; null when none did.</summary>
		public long? ImpersonatedUserId { get; set; }

		/// <summary>The workstation the operation was made on.</summary>
		public long WorkstationId { get; set; }

		/// <summary>The root location of a restaurant table the operation is made at, whose stock its lines take.</summary>
		public virtual long ChildLocationId { get; set; }

		/// <summary>The names of the operation's child location, as the location's are kept (Location, Location2).</summary>
		public string ChildLocation { get; set; }
		public string ChildLocation2 { get; set; }

		/// <summary>The booking's name of the user logged in when the operation was made (LoggedUserId).</summary>
		public long LoggedInUserId { get => loggedUserId; set => loggedUserId = value; }

		public long LoggedUserId
		{
			get => loggedUserId;
			set { loggedUserId = value; loggedUserName = null; }
		}

		public string LoggedUserName
		{
			get => loggedUserName ??= User.Cache.GetById (loggedUserId)?.Name;
			set => loggedUserName = value;
		}

		public string LoggedUserName2
		{
			get => loggedUserName2 ?? LoggedUserName;
			set => loggedUserName2 = value;
		}

		public SaveState State => id < 0 ? SaveState.New : SaveState.Saved;

		/// <summary>The state the operation is numbered in (SetState).</summary>
		public OperationState OperationState { get; private set; }

		public void SetState (OperationState state)
		{
			OperationState = state;
		}

		/// <summary>
		/// Produces, at the context's location (or the operation's), what the lines lack of an item
		/// that a recipe makes: one production of the item's first recipe for each such line, sized
		/// to the shortage, handed to the context's BeforeProductionCommit before it is saved.
		/// </summary>
		public void AutomaticProduction (AutoProductionContext context = null)
		{
			long at = context?.LocationId ?? locationId;
			foreach (OperationDetail detail in DetailsBase.ToList ()) {
				double missing = detail.Quantity - (context?.GetItemAvailability?.Invoke (detail) ?? Item.GetAvailability (detail.ItemId, at));
				ComplexRecipe recipe = missing > 0 ? ComplexRecipe.GetAllByProductId (detail.ItemId).FirstOrDefault () : null;
				if (recipe == null)
					continue;

				var production = new ComplexProduction { LocationId = at, PartnerId = partnerId, UserId = userId, LoggedUserId = loggedUserId };
				production.AddRecipe (recipe, GetPriceGroup (), -1);
				ComplexProductionDetail product = production.DetailsProd.FirstOrDefault (d => d.ItemId == detail.ItemId);
				if (product == null)
					continue;
				product.QuantityEvaluate (missing, production);
				if (context?.PriceInRecalculate ?? true)
					production.RecalculatePrices ();
				context?.BeforeProductionCommit?.Invoke (production);
				production.Commit ();
			}
		}

		/// <summary>The details, whatever their type; set, they become the operation's own lines (a transformation's).</summary>
		public abstract IEnumerable<OperationDetail> DetailsBase { get; set; }

		private IEnumerable<OperationDetail> additionalDetails = Enumerable.Empty<OperationDetail> ();

		/// <summary>The second list of lines (a production's products); an operation with one list keeps the lines set here for the operation made from it.</summary>
		public virtual IEnumerable<OperationDetail> AdditionalDetailsBase
		{
			get => additionalDetails;
			set => additionalDetails = value;
		}

		/// <summary>
		/// Whether another operation may be made from this one: it needs lines with an item. Else
		/// <paramref name="error"/> is told why.
		/// </summary>
		public bool CheckCanTransform (Action<string> error = null)
		{
			if (DetailsBase.Concat (AdditionalDetailsBase).Any (d => d.ItemId > 0))
				return true;
			error?.Invoke (Translator.GetString ("The operation has no lines to transform."));
			return false;
		}

		public abstract double Total { get; }

		public abstract double VAT { get; }

		public double TotalPlusVAT => Total + VAT;

		/// <summary>The total with VAT in the base currency.</summary>
		public virtual double TotalPlusVATInBaseCurrency => TotalPlusVAT;

		/// <summary>Puts the operation's prices in the currency whose rate is given; one without lines has none to put.</summary>
		public virtual void SetCurrency (long currencyId, double currencyRate)
		{
			this.currencyId = currencyId;
		}

		/// <summary>Puts the operation's prices in the currency at the rate given, as its printed documents are put (Receipt.SetLocalization); the language is the documents' own.</summary>
		public void SetLocalization (long currencyId, double currencyRate, string localization = null)
		{
			SetCurrency (currencyId, currencyRate);
		}

		private long currencyId = 1;
		/// <summary>The currency SetCurrency put the operation's prices in; the first (base) one until then.</summary>
		public long GetCurrencyId ()
		{
			return currencyId;
		}

		/// <summary>Set where the operation is valued at purchase or sale prices by choice; else its kind decides.</summary>
		protected bool? usePriceIn;

		public virtual bool GetUsePriceIn ()
		{
			return usePriceIn ?? false;
		}

		/// <summary>When the operation was first saved.</summary>
		public virtual DateTime CreatedAt => TimeStamp;

		public virtual PriceType TotalsPriceType => PriceType.SaleTotal;

		/// <summary>
		/// 1 when the operation brings goods into its location, -1 when it takes them out.
		/// </summary>
		protected virtual int Sign => -1;

		public abstract void Commit ();

		public abstract void LoadDetails ();

		/// <summary>Annuls the operation.</summary>
		public abstract void Annul ();

		/// <summary>Reads the details, and the values kept beside the operation when asked, for the kinds that keep them.</summary>
		public virtual void LoadDetails (bool loadProperties)
		{
			LoadDetails ();
		}

		/// <summary>The values kept beside the operation (its operation properties).</summary>
		public List<OperationProperty> Properties => OperationProperty.GetAll (operationType, id);

		/// <summary>Reads the values kept beside the operation; this one reads them on each request.</summary>
		public virtual void LoadAllProperties ()
		{
		}

		/// <summary>The value the operation keeps under the key (its operation properties), or null.</summary>
		public virtual string GetStringPropertyValue (string key)
		{
			return OperationProperty.GetAll (operationType, id, key: key).FirstOrDefault ()?.StringValue;
		}

		/// <summary>
		/// Keeps the value under the key with the operation's properties; an operation that keeps none
		/// keeps nothing (false), unless it is saved and <paramref name="save"/> writes the value at once.
		/// </summary>
		public virtual bool SetPropertyValue (string key, object value, bool logChange = true, bool save = false)
		{
			if (!save || id < 0)
				return false;

			OperationProperty property = OperationProperty.GetAll (operationType, id, key: key).FirstOrDefault ()
				?? new OperationProperty { OperationType = operationType, OperationNumber = id, Key = key };
			property.StringValue = OperationProperty.ToStringValue (value);
			property.CommitChanges ();
			return true;
		}

		public long? GetIntPropertyValue (string key)
		{
			return new OperationProperty { StringValue = GetStringPropertyValue (key) }.IntValue;
		}

		public DateTime? GetDateTimePropertyValue (string key)
		{
			return new OperationProperty { StringValue = GetStringPropertyValue (key) }.DateValue;
		}

		public double? GetDoublePropertyValue (string key)
		{
			return double.TryParse (GetStringPropertyValue (key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value) ? value : (double?) null;
		}

		/// <summary>
		/// Called once the operation is saved, or its changes are handed on to the site that manages
		/// it: what it holds is no longer an unsaved change.
		/// </summary>
		public virtual void AfterOperationSaved (bool changesHandedOn)
		{
			IsDirty = false;
		}

		/// <summary>
		/// The readers of the kinds of operation that can be kept pending (not committed yet), each
		/// reading the one kept at a location (by the location's id); the parts that have such operations register theirs.
		/// </summary>
		public static Dictionary<OperationType, Func<long, Operation>> GetPendingHandlers { get; } = new Dictionary<OperationType, Func<long, Operation>> ();

		/// <summary>The operations table's columns, as the sync names the values of an operation's row.</summary>
		public const string LocationIdField = "ObjectID";
		public const string OperationTypeField = "OperType";
		public const string AcctField = "Acct";
		public const string UsrIdField = "UserID";

		/// <summary>
		/// The keys of the values an operation keeps of the outside system it was sent to (a hotel
		/// reservation's description, guest, folio and extra id), and of the title printed over it.
		/// </summary>
		public const string SYNC_ID_COLUMN_NAME = "SyncId";
		public const string SYNC_CUSTOM_DATA_COLUMN_NAME = "SyncCustomData";
		public const string SYNC_FOLIO_COLUMN_NAME = "SyncFolio";
		public const string SYNC_EXTRA_ID_COLUMN_NAME = "SyncExtraId";
		public const string TITLE_COLUMN_NAME = "Title";

		/// <summary>A copy of the operation.</summary>
		public virtual object Clone ()
		{
			return MemberwiseClone ();
		}

		/// <summary>The assemblies the operations were kept in before (the business layers), named in the type names of serialized operations.</summary>
		public const string LegacyAssemblyName = "Warehouse.Business";
		public const string OldAssemblyName = "Warehouse.AdvancedOperations.Business";

		/// <summary>The number pending operations are kept under (not committed yet) in the sync's rows.</summary>
		public const long PendingId = -3;

		/// <summary>
		/// When an operation of the types was last saved, and how many there are, counting those
		/// saved after <paramref name="since"/> (all of them without it) and those of
		/// <paramref name="ids"/>: what a poll compares to see that operations changed.
		/// </summary>
		public static ObjectsContainer<DateTime, long> GetLastUpdate (OperationType [] types, long [] ids, DateTime? since)
		{
			var parameters = new List<DbParam> { new DbParam ("since", since) };
			string typeList = GetParameterList ("type", types.Cast<object> (), parameters);
			string idList = GetParameterList ("id", ids.Cast<object> (), parameters);
			ObjectsContainer<DateTime?, long> last = BusinessDomain.DataAccessProvider.ExecuteList<ObjectsContainer<DateTime?, long>> (
				$"SELECT MAX(UserRealTime), COUNT(DISTINCT Acct) FROM operations WHERE OperType IN ({typeList}) AND (@since IS NULL OR UserRealTime > @since OR Acct IN ({idList}))",
				parameters.ToArray ()).FirstOrDefault ();
			return new ObjectsContainer<DateTime, long> (last?.Value1 ?? DateTime.MinValue, last?.Value2 ?? 0);
		}

		/// <summary>Whether what a poll read (GetLastUpdate) differs from what it read before (nothing read before counts as a change).</summary>
		public static bool CheckChangeOccurred (ObjectsContainer<DateTime, long> current, ObjectsContainer<DateTime, long> before)
		{
			return before == null || current.Value1 != before.Value1 || current.Value2 != before.Value2;
		}

		/// <summary>The parameters of a SQL IN list of the values ("NULL" for none, which matches nothing), added to <paramref name="parameters"/>.</summary>
		internal static string GetParameterList (string name, IEnumerable<object> values, List<DbParam> parameters)
		{
			var names = new List<string> ();
			foreach (object value in values) {
				names.Add ("@" + name + names.Count);
				parameters.Add (new DbParam (name + (names.Count - 1), value));
			}
			return names.Count == 0 ? "NULL" : string.Join (", ", names);
		}

		/// <summary>The next number of a fiscal receipt on the online fiscal device of that serial: one past the highest it gave.</summary>
		public static long CreateNewFiscalSaleId (string deviceSerial)
		{
			return ECRReceipt.Get (null, null, deviceSerial, null, null, null, null).Select (r => r.ReceiptId).DefaultIfEmpty (0).Max () + 1;
		}

		/// <summary>The type, user and location of each pending operation.</summary>
		public static List<ObjectsContainer<OperationType, long, long>> GetAllPending ()
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<ObjectsContainer<OperationType, long, long>> (
				"SELECT OperType, UserID, ObjectID FROM operations WHERE Acct = @pending GROUP BY OperType, UserID, ObjectID", new DbParam ("pending", PendingId));
		}

		/// <summary>The pending operation of the type that the user keeps at the location, read by its kind's pending handler; null when there is none.</summary>
		public static Operation GetPending (OperationType type, long userId, long locationId)
		{
			return GetPendingHandlers.TryGetValue (type, out Func<long, Operation> read) && GetAllPending ()
				.Any (p => p.Value1 == type && p.Value2 == userId && p.Value3 == locationId) ? read (locationId) : null;
		}

		/// <summary>Saves the pending operation under a number of its own: it is no longer pending.</summary>
		public void CommitPendingAsSaved ()
		{
			id = -1;
			Commit ();
			BusinessDomain.DataAccessProvider.ExecuteNonQuery ("DELETE FROM operations WHERE OperType = @type AND Acct = @pending AND ObjectID = @location AND UserID = @user",
				new DbParam ("type", operationType), new DbParam ("pending", PendingId), new DbParam ("location", locationId), new DbParam ("user", userId));
		}

		/// <summary>Whether the stored operation was annulled (it has no rows left) or, with <paramref name="changed"/>, saved again after this copy's time stamp.</summary>
		public bool CheckForSavedModification (bool annulled, bool changed)
		{
			var stored = BusinessDomain.DataAccessProvider.ExecuteObject<ObjectsContainer<long, DateTime?>> (
				"SELECT COUNT(*), MAX(UserRealTime) FROM operations WHERE OperType = @type AND Acct = @id", new DbParam ("type", operationType), new DbParam ("id", id));
			return annulled && stored.Value1 == 0 || changed && stored.Value2 > TimeStamp;
		}

		/// <summary>Raised when operations of some kinds were changed outside this program (the sync wrote what other sites did).</summary>
		public static event EventHandler<OperationExternalChangeEventArgs> ExternalChange;

		public static void OnExternalChange (HashSet<OperationType> changedOperationTypes)
		{
			ExternalChange?.Invoke (null, new OperationExternalChangeEventArgs (changedOperationTypes));
		}

		/// <summary>The number of the operation that holds the detail (of the type, when one is given), or null.</summary>
		public static long? GetIdByDetailId (long detailId, OperationType? operationType = null)
		{
			return BusinessDomain.DataAccessProvider.ExecuteScalar<long?> (
				"SELECT Acct FROM operations WHERE ID = @detail" + (operationType.HasValue ? " AND OperType = @type" : string.Empty),
				new DbParam ("detail", detailId), new DbParam ("type", (int) operationType.GetValueOrDefault ()));
		}

		/// <summary>
		/// Takes the number the stored operation has now, found by its first line's row (a pending
		/// operation gets one when the site that manages it saves it); false when the lookup fails.
		/// </summary>
		public bool RefreshIDByDetail ()
		{
			OperationDetail first = DetailsBase.FirstOrDefault ();
			if (first == null)
				return false;

			long? stored;
			try {
				stored = GetIdByDetailId (first.DetailId, operationType);
			} catch (Exception ex) {
				ErrorHandling.LogException (ex, ErrorSeverity.Warning);
				return false;
			}
			if (stored == null)
				return false;

			id = stored.Value;
			return true;
		}

		/// <summary>The price group the operation is priced at: the partner's, or else the location's.</summary>
		public PriceGroup GetPriceGroup ()
		{
			return GetPriceGroup (partnerId, locationId);
		}

		/// <summary>The price group of the partner, or else of the location, that a sale is priced at.</summary>
		public static PriceGroup GetPriceGroup (long partnerId, long locationId)
		{
			return GetPriceGroup (Partner.Cache.GetById (partnerId)?.PriceGroup ?? PriceGroup.RetailPrice,
				Entities.Location.Cache.GetById (locationId)?.PriceGroup ?? PriceGroup.RetailPrice);
		}

		/// <summary>A partner's own price group wins; at retail prices the location's applies.</summary>
		public static PriceGroup GetPriceGroup (PriceGroup partnerGroup, PriceGroup locationGroup)
		{
			return partnerGroup != PriceGroup.RetailPrice ? partnerGroup : locationGroup;
		}

		/// <summary>
		/// The documents drawn up for the operation in the invoices table, the first first: of every
		/// kind (invoices and the notes that correct them), or with <paramref name="allTypes"/> false the invoices only.
		/// </summary>
		public virtual List<Documents.DocumentDescription> GetAllChildDocuments (bool allTypes)
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<Documents.DocumentDescription> (
				"SELECT DocumentType AS Type, InvoiceNumber AS Number, InvoiceDate AS Date FROM invoices WHERE OperationID = @id AND OperationType = @type AND (@all = 1 OR DocumentType = @invoice) ORDER BY ID",
				new DbParam ("id", id), new DbParam ("type", operationType), new DbParam ("all", allTypes ? 1 : 0), new DbParam ("invoice", DocumentType.Invoice)).ToList ();
		}

		/// <summary>
		/// After the partner changed from <paramref name="oldPartner"/>: when the operation is now
		/// priced at another price group, <paramref name="askToFixPrices"/> is told so in a line and
		/// handed the action that prices the lines at that group.
		/// </summary>
		public void ReapplyPriceRulesOnPartnerChanged (Partner oldPartner, Action<string, Action> askToFixPrices)
		{
			PriceGroup newGroup = GetPriceGroup ();
			if (newGroup == GetPriceGroup (oldPartner?.PriceGroup ?? PriceGroup.RetailPrice, Entities.Location.Cache.GetById (locationId)?.PriceGroup ?? PriceGroup.RetailPrice))
				return;

			askToFixPrices (string.Format (Translator.GetString ("{0} is priced at {1}."), PartnerName, Currency.GetPriceGroupName (newGroup)), () => {
				foreach (OperationDetail detail in DetailsBase)
					if (Item.Cache.GetById (detail.ItemId) is Item item) {
						detail.PriceOut = item.GetPriceGroupPrice (newGroup);
						detail.VATEvaluate ();
					}
			});
		}

		public string GetFormattedOperationNumber ()
		{
			return GetFormattedOperationNumber (id);
		}

		/// <summary>The number zero-padded to ten digits, as documents print it.</summary>
		public static string GetFormattedOperationNumber (long number)
		{
			return GetFormattedOperationNumber (number, 10);
		}

		/// <summary>The number zero-padded to the given count of digits.</summary>
		public static string GetFormattedOperationNumber (long number, int length)
		{
			return number.ToString ("D" + length);
		}

		/// <summary>The next free operation number.</summary>
		protected virtual long CreateNewId ()
		{
			return BusinessDomain.DataAccessProvider.ExecuteScalar<long> ("SELECT COALESCE(MAX(Acct), 0) + 1 FROM operations");
		}

		public override string ToString ()
		{
			return $"{operationType} {GetFormattedOperationNumber ()}";
		}

		/// <summary>The number of the document this operation belongs to, such as the production of its expenses.</summary>
		protected long referenceDocumentId;
		public virtual long ReferenceDocumentId { get => referenceDocumentId; set => referenceDocumentId = value; }

		public string FormattedOperationNumber => GetFormattedOperationNumber ();

		/// <summary>
		/// The operation of the type and number with its lines, or null: read by the kind an add-in
		/// registers for the type at /Warehouse/Business/Operations (such as the fuller returns),
		/// else by the core's own; a type neither reads is refused.
		/// </summary>
		public static Operation GetById (OperationType operationType, long id)
		{
			IAdditionalOperation additional = Mono.Addins.AddinManager.IsInitialized ? Mono.Addins.AddinManager
				.GetExtensionObjects<IAdditionalOperation> ("/Warehouse/Business/Operations", false).FirstOrDefault (o => o.Type == operationType) : null;
			if (additional != null)
				return additional.GetByOperationId (id);

			switch (operationType) {
			case OperationType.Sale: return Sale.GetById (id);
			case OperationType.Purchase: return Purchase.GetById (id);
			case OperationType.Waste: return Waste.GetById (id);
			case OperationType.Transfer: return Transfer.GetById (id);
			case OperationType.Return: return RetSale.GetById (id);
			case OperationType.PurchaseReturn: return RetPurchase.GetById (id);
			case OperationType.StockTaking: return StockTakingOperation.GetById (id);
			case OperationType.RestaurantOrder: return RestaurantOrder.GetById (id);
			default:
				throw new ArgumentException ("No operation of the type " + operationType + " is read here.", nameof (operationType));
			}
		}

		/// <summary>Whether the operation was changed since it was read or saved.</summary>
		public bool IsDirty { get; set; }

		/// <summary>Checks the operation before it is saved; an operation has no rule of its own, the kinds that do check theirs.</summary>
		public virtual bool Validate (ValidateCallback callback, StateHolder state)
		{
			return true;
		}

		public string LocationCode { get; set; }
		public string PartnerCode { get; set; }
		/// <summary>Whether the prices the operation was given include their VAT.</summary>
		public bool BasePricesOnPricePlusVAT { get; set; }

		/// <summary>The fields that report queries on operations filter and show.</summary>
		public static class Fields
		{
			public static readonly DbField PaymentDate = DataField.PaymentDate;
			public static readonly DbField LocationId = DataField.OperationLocationId;
			public static readonly DbField UserId = DataField.OperationUserId;
		}

		/// <summary>
		/// Keeps a list of operations to what the logged user may see: a user locked to a location
		/// sees that location's operations only. No partner is locked to a user.
		/// </summary>
		public static void AddPartnerLocationFilters (ref DataQuery dataQuery, bool filterPartners = true, bool filterLocations = true)
		{
			long lockedLocationId = BusinessDomain.LoggedUser?.LockedLocationId ?? -1;
			if (filterLocations && lockedLocationId > 0)
				dataQuery.Filters.Add (new DataFilter (DataFilterLogic.Equal, DataField.OperationLocationId) { Values = new object [] { lockedLocationId }, IsValid = true });
		}

		/// <summary>The payments saved with the operation by CommitChanges.</summary>
		public BindList<Payment> Payments { get; } = new BindList<Payment> ();

		// Which payments the kind of operation may be settled with and which cash moves it may make;
		// an operation takes none of them, the kinds that do say so.
		public virtual bool CanUseAdvancePayments => false;
		public virtual bool CanUsePaymentsOwedToUs => false;
		public virtual bool CanUsePaymentsOwedByUs => false;
		public virtual bool AllowCashReceipt => false;
		public virtual bool AllowCashReceiptReturn => false;
		public virtual bool AllowRegisterCashExpense => false;

		/// <summary>Whether the prices of the lines may be changed by hand.</summary>
		public virtual bool PricesEditable => true;

		/// <summary>
		/// The payments given to the operation that are paid, and (<paramref name="receivedPayments"/>)
		/// those still owed; an annulment pays nothing, so both are empty.
		/// </summary>
		protected Payment [] PreparePaymentsData (bool annulling, out Payment [] receivedPayments)
		{
			receivedPayments = annulling ? new Payment [0] : Payments.Where (p => p.Mode == PaymentMode.Due).ToArray ();
			return annulling ? new Payment [0] : Payments.Where (p => p.Mode == PaymentMode.Paid).ToArray ();
		}

		/// <summary>
		/// Saves the payments under the operation's number, partner and location, the paid ones
		/// booked in the cash book first (UpdateCashBook); an operation whose lines were all
		/// returned keeps no new payment.
		/// </summary>
		protected void CommitPayments (Payment [] receivedPayments, Payment [] paidPayments, bool operationExisted, bool completelyReturned)
		{
			if (completelyReturned)
				return;

			UpdateCashBook (paidPayments);
			SavePayments (receivedPayments.Concat (paidPayments));
		}

		/// <summary>Books the paid payments in the cash book; an operation books none, the kinds that move cash do.</summary>
		protected virtual void UpdateCashBook (IEnumerable<Payment> paidPayments)
		{
		}

		/// <summary>Saves the cash book's entries for the operation, under the document's number when it has one.</summary>
		protected void UpdateCashBook (IEnumerable<CashBookEntry> entries, long documentNumber = 0)
		{
			foreach (CashBookEntry entry in entries) {
				entry.OperationNumber = documentNumber > 0 ? documentNumber : id;
				entry.PartnerId = partnerId;
				entry.CommitChanges ();
			}
		}

		/// <summary>The items' cached quantities and prices are read again after the operation moved them.</summary>
		protected static void InvalidateItemsCache ()
		{
			Item.Cache.Clear ();
		}

		/// <summary>Saves the operation, then its payments under its number, partner and location.</summary>
		public void CommitChanges ()
		{
			Commit ();
			SavePayments (Payments);
		}

		/// <summary>Saves the payments under the operation's number, partner, location and user.</summary>
		private void SavePayments (IEnumerable<Payment> payments)
		{
			foreach (Payment payment in payments) {
				payment.OperationId = id;
				payment.OperationType = operationType;
				payment.PartnerId = partnerId;
				payment.LocationId = locationId;
				payment.UserId = userId;
				payment.CommitChanges ();
			}
		}
	}

	/// <summary>
	/// An operation whose details are of type T.
	/// </summary>
	public abstract partial class Operation<T> : Operation where T : OperationDetail
	{
		private const string DetailColumns =
			"ID AS Id, GoodID AS ItemId, Qtty AS Quantity, PriceIn, PriceOut, VATIn, VATOut, Discount, Lot, LotID AS LotId, Note, UserRealTime AS TimeStamp, " +
			"COALESCE(ParentDetailID, 0) AS ParentDetailId, COALESCE(ComboOptionID, 0) AS ComboOptionId, COALESCE(UnitItemID, -1) AS UnitItemId, COALESCE(UnitRatio, 1) AS UnitRatio";

		protected BindingList<T> details = new BindingList<T> ();

		public BindingList<T> Details => details;

		public override IEnumerable<OperationDetail> DetailsBase
		{
			get => details;
			set => details = new BindingList<T> (value.Select (d => d as T ?? CopyDetail (d)).ToList ());
		}

		private static T CopyDetail (OperationDetail detail)
		{
			var line = (T) Activator.CreateInstance (typeof (T));
			line.PopulateFrom (detail, true);
			return line;
		}


		public override double Total => Currency.Round (details.Sum (d => d.Total), TotalsPriceType);

		public override double VAT => Currency.Round (details.Sum (d => d.TotalVAT), TotalsPriceType);

		public virtual T AddNewDetail ()
		{
			return details.AddNew ();
		}

		public virtual void ClearDetails (bool logChange = true)
		{
			details.Clear ();
		}

		/// <summary>Whether the details were read.</summary>
		protected bool detailsLoaded;

		/// <summary>Whether the details were read; an operation built with its lines in memory (a preview's) sets it, so they are not read.</summary>
		public bool DetailsLoaded
		{
			get => detailsLoaded;
			set => detailsLoaded = value;
		}

		public override void LoadDetails ()
		{
			LoadDetailsInternal (false);
		}

		/// <summary>Reads the details; the kinds that read theirs otherwise override it. The lines' corrections are not kept apart here (<paramref name="loadCorrections"/>).</summary>
		protected virtual void LoadDetailsInternal (bool loadCorrections)
		{
			details = new BindingList<T> (BusinessDomain.DataAccessProvider.ExecuteList<T> (
				$"SELECT {DetailColumns} FROM operations WHERE OperType = @type AND Acct = @id ORDER BY ID",
				new DbParam ("type", operationType), new DbParam ("id", id)));
			OnDetailsLoaded ();
			detailsLoaded = true;
		}

		/// <summary>Drops the lines read twice (a row kept pending and merged into a saved one): the first of each row stays.</summary>
		protected void RemoveMergedPendingDetail (IList<T> lines)
		{
			var seen = new HashSet<long> ();
			for (int i = 0; i < lines.Count; i++)
				if (lines [i].Id >= 0 && !seen.Add (lines [i].Id))
					lines.RemoveAt (i--);
		}

		/// <summary>Called once the details are read; the kinds that check their lines then override it.</summary>
		public virtual void OnDetailsLoaded ()
		{
		}

		/// <summary>Prices each line at the promotion running at the operation's location on its date, if any.</summary>
		public void CheckForCurrentPromotion (PriceGroup? priceGroup = null)
		{
			foreach (T detail in details)
				detail.CheckForActivePromotion (priceGroup ?? GetPriceGroup (), locationId, date);
		}

		public override void Commit ()
		{
			CommitOperation ();
		}

		/// <summary>
		/// Saves the operation with its details in one transaction; a new operation gets its number.
		/// The details' rows are written anew each time.
		/// </summary>
		protected internal void CommitOperation (IEnumerable<T> lines = null)
		{
			DataProvider provider = BusinessDomain.DataAccessProvider;
			if (TimeStamp == DateTime.MinValue)
				TimeStamp = BusinessDomain.Now;

			using (var transaction = new DbTransaction (provider)) {
				transaction.SnapshotObject (this);
				if (id < 0)
					id = CreateNewId ();

				provider.ExecuteNonQuery ("DELETE FROM operations WHERE OperType = @type AND Acct = @id",
					new DbParam ("type", operationType), new DbParam ("id", id));
				// A combo child follows its parent, whose row is new: it points at the parent's new row.
				var newIds = new Dictionary<long, long> ();
				foreach (T detail in lines ?? details) {
					if (detail.ParentDetail != null)
						detail.ParentDetailId = detail.ParentDetail.Id;
					else if (newIds.TryGetValue (detail.ParentDetailId, out long parentId))
						detail.ParentDetailId = parentId;
					provider.ExecuteNonQuery (@"INSERT INTO operations (OperType, Acct, GoodID, PartnerID, ObjectID, OperatorID, Qtty, Sign,
  PriceIn, PriceOut, VATIn, VATOut, Discount, Date, Lot, LotID, Note, UserID, UserRealTime, ParentDetailID, ComboOptionID, UnitItemID, UnitRatio)
VALUES (@type, @id, @item, @partner, @location, @operator, @quantity, @sign,
  @priceIn, @priceOut, @vatIn, @vatOut, @discount, @date, @lot, @lotId, @note, @user, @timeStamp, @parent, @option, @unitItem, @unitRatio)",
						new DbParam ("type", operationType), new DbParam ("id", id), new DbParam ("item", detail.ItemId),
						new DbParam ("partner", partnerId), new DbParam ("location", locationId), new DbParam ("operator", loggedUserId),
						new DbParam ("quantity", detail.Quantity), new DbParam ("sign", detail.DetailSign ?? Sign), new DbParam ("priceIn", detail.PriceIn),
						new DbParam ("priceOut", detail.PriceOut), new DbParam ("vatIn", detail.VATIn), new DbParam ("vatOut", detail.VATOut),
						new DbParam ("discount", detail.Discount), new DbParam ("date", date), new DbParam ("lot", detail.Lot),
						new DbParam ("lotId", detail.LotId), new DbParam ("note", detail.Note), new DbParam ("user", userId),
						new DbParam ("timeStamp", TimeStamp), new DbParam ("parent", detail.ParentDetailId), new DbParam ("option", detail.ComboOptionId),
						new DbParam ("unitItem", detail.UnitItemId), new DbParam ("unitRatio", detail.UnitRatio));
					long oldId = detail.Id;
					detail.Id = provider.GetLastAutoId ();
					newIds [oldId] = detail.Id;
					detail.CommitProperties (oldId);
				}
				transaction.Complete ();
			}
		}

		/// <summary>The lines stored under the operation's number as the given operation type.</summary>
		protected BindingList<T> LoadLines (int type)
		{
			return new BindingList<T> (BusinessDomain.DataAccessProvider.ExecuteList<T> (
				"SELECT ID AS Id, GoodID AS ItemId, Qtty AS Quantity, PriceIn, PriceOut, Note FROM operations WHERE OperType = @type AND Acct = @id ORDER BY ID",
				new DbParam ("type", type), new DbParam ("id", id)));
		}

		/// <summary>The operation of the number with the lines LoadDetails reads, or null when it has none.</summary>
		protected static TOperation LoadById<TOperation> (long id) where TOperation : Operation<T>, new ()
		{
			var operation = new TOperation { Id = id };
			operation.LoadDetails ();
			return operation.DetailsBase.Any () ? operation : null;
		}

		/// <summary>
		/// Saves two kinds of lines under the operation's number (materials and products, each kind
		/// stored as its own operation type and stock sign) in one transaction; a new operation
		/// gets its number. The lines' rows are written anew each time.
		/// </summary>
		protected void CommitLines (int firstType, int firstSign, IEnumerable<T> firstLines, int secondType, int secondSign, IEnumerable<T> secondLines)
		{
			DataProvider provider = BusinessDomain.DataAccessProvider;
			if (TimeStamp == DateTime.MinValue)
				TimeStamp = BusinessDomain.Now;

			using (var transaction = new DbTransaction (provider)) {
				if (id < 0)
					id = CreateNewId ();

				provider.ExecuteNonQuery ("DELETE FROM operations WHERE OperType IN (@first, @second) AND Acct = @id",
					new DbParam ("first", firstType), new DbParam ("second", secondType), new DbParam ("id", id));
				foreach (var (type, sign, lines) in new [] { (firstType, firstSign, firstLines), (secondType, secondSign, secondLines) })
					foreach (T detail in lines) {
						provider.ExecuteNonQuery (@"INSERT INTO operations (OperType, Acct, GoodID, PartnerID, ObjectID, OperatorID, Qtty, Sign,
  PriceIn, PriceOut, VATIn, VATOut, Date, Lot, LotID, Note, UserID, UserRealTime)
VALUES (@type, @id, @item, @partner, @location, @operator, @quantity, @sign,
  @priceIn, @priceOut, @vatIn, @vatOut, @date, @lot, @lotId, @note, @user, @timeStamp)",
							new DbParam ("type", type), new DbParam ("id", id), new DbParam ("item", detail.ItemId),
							new DbParam ("partner", partnerId), new DbParam ("location", locationId), new DbParam ("operator", loggedUserId),
							new DbParam ("quantity", detail.Quantity), new DbParam ("sign", sign), new DbParam ("priceIn", detail.PriceIn),
							new DbParam ("priceOut", detail.PriceOut), new DbParam ("vatIn", detail.VATIn), new DbParam ("vatOut", detail.VATOut),
							new DbParam ("date", date), new DbParam ("lot", detail.Lot), new DbParam ("lotId", detail.LotId),
							new DbParam ("note", detail.Note), new DbParam ("user", userId), new DbParam ("timeStamp", TimeStamp));
						detail.Id = provider.GetLastAutoId ();
					}
				transaction.Complete ();
			}
		}

		/// <summary>
		/// The operation of this type and number with its details, or null.
		/// </summary>
		protected static TOperation GetById<TOperation> (OperationType type, long id) where TOperation : Operation<T>
		{
			var operation = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<TOperation> (type, id);
			operation?.LoadDetails ();
			return operation;
		}

		/// <summary>The operations of the type that the query lets through, without their lines (LoadDetails reads them).</summary>
		protected static Warehouse.Data.Model.LazyListModel<TOperation> GetAll<TOperation> (OperationType type, DataQuery query) where TOperation : Operation<T>
		{
			return new Warehouse.Data.Model.LazyListModel<TOperation> (() => BusinessDomain.DataAccessProvider.ExecuteDataQuery<TOperation> (query ?? new DataQuery (),
				@"SELECT Acct AS Id, OperType AS OperationType, PartnerID AS PartnerId, ObjectID AS LocationId, UserID AS UserId,
  OperatorID AS LoggedUserId, Date, UserRealTime AS TimeStamp FROM operations
  WHERE ID IN (SELECT MIN(ID) FROM operations WHERE OperType = @type GROUP BY Acct)",
				new DbParam ("type", type)));
		}

		/// <summary>The lines taken out of the operation (RemoveDetail) since it was read.</summary>
		public List<T> RemovedDetails { get; } = new List<T> ();

		public void RemoveDetail (int index, bool logChange)
		{
			RemovedDetails.Add (details [index]);
			details.RemoveAt (index);
		}

		/// <summary>Puts the VAT of each line on top of its prices.</summary>
		public void AddVAT ()
		{
			foreach (T detail in details) {
				detail.PriceIn = Currency.Round (detail.PriceIn + detail.VATIn, PriceType.Purchase);
				detail.PriceOut = Currency.Round (detail.PriceOut + detail.VATOut, PriceType.Sale);
			}
		}

		/// <summary>
		/// Produces, from the first recipe of each item, what the location lacks of the items the
		/// lines take out, so that they are in stock when the operation takes them.
		/// </summary>
		public void AutomaticProduction ()
		{
			foreach (T detail in details.Where (d => d.DetailSign < 0)) {
				double missing = detail.Quantity - Item.GetAvailability (detail.ItemId, locationId);
				ComplexRecipe recipe = ComplexRecipe.GetAllByProductId (detail.ItemId).FirstOrDefault ();
				double perRecipe = recipe?.DetailsProd.Where (p => p.ItemId == detail.ItemId).Sum (p => p.Quantity) ?? 0;
				if (missing <= 0 || perRecipe <= 0)
					continue;

				var production = new ComplexProduction { LocationId = locationId, PartnerId = partnerId, UserId = userId, LoggedUserId = loggedUserId, Date = date };
				production.AddRecipe (recipe, GetPriceGroup (), -1);
				foreach (OperationDetail line in production.DetailsMat.Concat (production.DetailsProd))
					line.Quantity *= missing / perRecipe;
				production.RecalculatePrices ();
				production.Commit ();
			}
		}

		/// <summary>
		/// Where lots are kept, gives each line that takes its lot from stock and has none chosen
		/// the first of the item's lots that the location holds; with none held, the default lot.
		/// </summary>
		public void LotsEvaluate (IEnumerable<T> lines)
		{
			if (!BusinessDomain.AppConfiguration.ItemsManagementUseLots)
				return;

			foreach (T detail in lines.Where (d => d.UsesSavedLots && d.LotId == Entities.Lot.NoLotId)) {
				Lot lot = BusinessDomain.DataAccessProvider.ExecuteObject<Lot> (@"SELECT LotID AS ID, Lot AS Name FROM operations
  WHERE GoodID = @item AND ObjectID = @location GROUP BY LotID, Lot HAVING SUM(Qtty * Sign) > 0 ORDER BY LotID",
					new DbParam ("item", detail.ItemId), new DbParam ("location", locationId));
				detail.LotEvaluate (lot ?? new Lot { ID = Entities.Lot.DefaultId, Name = "NA" });
			}
		}

		private double currencyRate = 1;

		public override double TotalPlusVATInBaseCurrency => Currency.Round (TotalPlusVAT * currencyRate, TotalsPriceType);

		/// <summary>Puts the lines' prices in the currency whose rate (its value in the base currency) is given, from the one they were in.</summary>
		public override void SetCurrency (long currencyId, double currencyRate)
		{
			base.SetCurrency (currencyId, currencyRate);
			double factor = this.currencyRate / currencyRate;
			foreach (T detail in details) {
				detail.PriceIn *= factor;
				detail.PriceOut *= factor;
				detail.VATIn *= factor;
				detail.VATOut *= factor;
			}
			this.currencyRate = currencyRate;
		}

		/// <summary>Annuls the operation: it is saved with no lines.</summary>
		public override void Annul ()
		{
			ClearDetails ();
			Commit ();
		}

		/// <summary>A new operation of the kind TOperation with this one's number, partner, location, users, date and note, and no lines.</summary>
		public TOperation CloneOperationBody<TOperation> () where TOperation : Operation, new ()
		{
			return new TOperation {
				Id = id, PartnerId = partnerId, LocationId = locationId, UserId = userId, LoggedUserId = loggedUserId,
				Date = date, Note = Note, TimeStamp = TimeStamp
			};
		}

		/// <summary>The operation as another kind of operation: its number, partner, location, users, date and note, with copies of its lines of that kind.</summary>
		public TOperation Clone<TOperation, TDetail> () where TOperation : Operation<TDetail>, new () where TDetail : OperationDetail, new ()
		{
			TOperation copy = CloneOperationBody<TOperation> ();
			foreach (T detail in details) {
				var line = new TDetail ();
				line.PopulateFrom (detail, true);
				copy.details.Add (line);
			}
			return copy;
		}

		/// <summary>A copy of the operation with copies of its lines.</summary>
		public override object Clone ()
		{
			var copy = (Operation<T>) MemberwiseClone ();
			copy.details = new BindingList<T> (details.Select (d => (T) d.Clone ()).ToList ());
			return copy;
		}
	}
}
