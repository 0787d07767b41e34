using Warehouse.Business.Entities;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Mono.Addins;

namespace Warehouse.Business
{
	/// <summary>
	/// The program's settings. Each one is a property marked with [ConfigurationMember]: the
	/// constructor sets the defaults and then LoadConfigSettings reads what is stored.
	/// </summary>
	public abstract partial class ConfigurationHolder
	{
		#region Settings

		[ConfigurationMember ("")]
		public string Localization { get; set; }

		[ConfigurationMember ("", DbKey = "LocalizationCode")]
		public string LocalizationCode { get; set; }

		[ConfigurationMember ("warehouse")]
		public string LocalePackageFileName { get; set; }

		[ConfigurationMember ("false")]
		public bool UseSystemLocalization { get; set; }

		[ConfigurationMember ("true")]
		public bool Mode24Hours { get; set; }

		/// <summary>The operation pages show the count and sums of their lines under their grids.</summary>
		[ConfigurationMember ("false")]
		public bool ShowOperationStatistics { get; set; }

		[ConfigurationMember ("Warehouse.Data.SQLite.DataProvider")]
		public string DbProvider { get; set; }

		[ConfigurationMember ("localhost")]
		public string DbServer { get; set; }

		[ConfigurationMember ("3306")]
		public uint DbServerPort { get; set; }

		[ConfigurationMember ("root")]
		public string DbUser { get; set; }

		[ConfigurationMember ("")]
		public string DbPassword { get; set; }

		[ConfigurationMember ("")]
		public string DbDatabase { get; set; }

		[ConfigurationMember ("20")]
		public int DbConnectTimeout { get; set; }

		[ConfigurationMember ("100")]
		public int DbCommandTimeout { get; set; }

		/// <summary>The time of day when one business day ends and the next starts (the date is not used).</summary>
		[ConfigurationMember ("00:00:00", DbKey = "BusinessDayStartEndTime")]
		public DateTime BusinessDayStartEndTime { get; set; }

		/// <summary>The vehicle, driver and main waybill of the last RS.GE waybill sent, offered on the next one.</summary>
		[ConfigurationMember ("")]
		public string RsGeLastVehicleId { get; set; }

		[ConfigurationMember ("")]
		public string RsGeLastDriverName { get; set; }

		[ConfigurationMember ("")]
		public string RsGeLastDriverId { get; set; }

		[ConfigurationMember ("")]
		public string RsGeLastMainWaybill { get; set; }

		/// <summary>The currency the accounting exports name when the default currency has no name.</summary>
		[ConfigurationMember ("")]
		public string AccountingMainCurrency { get; set; }

		[ConfigurationMember ("false", DbKey = "VATIncluded")]
		public bool VATIncluded { get; set; }

		/// <summary>Whether prices carry a sales tax rather than a VAT (the words the program uses for the tax).</summary>
		[ConfigurationMember ("false", DbKey = "UseSalesTaxInsteadOfVAT")]
		public bool UseSalesTaxInsteadOfVAT { get; set; }

		[ConfigurationMember ("false", DbKey = "RoundedPrices")]
		public bool RoundedPrices { get; set; }

		/// <summary>Operations produce what they lack from the items' recipes (Operation.AutomaticProduction).</summary>
		[ConfigurationMember ("false", DbKey = "AutoProduction")]
		public bool AutoProduction { get; set; }

		/// <summary>How a distributed charge on a purchase is spread over its lines (DistributedChargeMethods; 0 by the lines' totals).</summary>
		[ConfigurationMember ("0")]
		public int DistributedChargeMethod { get; set; }

		[ConfigurationMember ("2", DbKey = "CurrencyPrecision")]
		public int CurrencyPrecision { get; set; }

		[ConfigurationMember ("3", DbKey = "PurchaseCurrencyPrecision")]
		public int PurchaseCurrencyPrecision { get; set; }

		/// <summary>How the goods' stock is valued (the key the data layer reads it under too).</summary>
		[ConfigurationMember ("AveragePrice", DbKey = "ItemsManagementType")]
		public Warehouse.Data.ItemsManagementType ItemsManagementType { get; set; }

		/// <summary>Whether what the open restaurant orders hold counts as taken when the availability of a write-off or return is checked.</summary>
		[ConfigurationMember ("false", DbKey = "SubtractRestaurantOrdersFromAvailability")]
		public bool SubtractRestaurantOrdersFromAvailability { get; set; }

		/// <summary>Whether an item typed in a grid's cell is offered from a list of the items its text matches.</summary>
		[ConfigurationMember ("false", DbKey = "ShowAutoCompleteForItems")]
		public bool ShowAutoCompleteForItems { get; set; }

		/// <summary>The hours a table reservation lasts unless it says otherwise.</summary>
		[ConfigurationMember ("2", DbKey = "DefaultReservationStay")]
		public int DefaultReservationStay { get; set; }

		/// <summary>Whether the touch screen starts the fiscal shift when a sale is made with none open.</summary>
		[ConfigurationMember ("false", DbKey = "AutoStartShift")]
		public bool AutoStartShift { get; set; }

		/// <summary>Whether every change to an operation is logged, also when it is saved unchanged.</summary>
		[ConfigurationMember ("false", DbKey = "LogAllChangesInOperations")]
		public bool LogAllChangesInOperations { get; set; }

		/// <summary>Whether a sale added to a booking is read again from the database first, with the changes other stations made.</summary>
		[ConfigurationMember ("false", DbKey = "CheckForExternalModificationBeforeSave")]
		public bool CheckForExternalModificationBeforeSave { get; set; }

		/// <summary>Whether operation totals are shown in the secondary currency too.</summary>
		[ConfigurationMember ("false", DbKey = "ShowOperationTotalsInSecondaryCurrencyToo")]
		public bool ShowOperationTotalsInSecondaryCurrencyToo { get; set; }

		[ConfigurationMember ("3", DbKey = "QuantityPrecision")]
		public int QuantityPrecision { get; set; }

		[ConfigurationMember ("2", DbKey = "PercentPrecision")]
		public int PercentPrecision { get; set; }

		/// <summary>Whether the last import of operations made them drafts; the next import starts from it.</summary>
		[ConfigurationMember ("false")]
		public bool LastImportOperationsAsDrafts { get; set; }

		/// <summary>The folder of the last file the setup assistant's import pages chose.</summary>
		public string LastImportFolder { get; set; }

		/// <summary>Whether the last transformation of operations kept the source's date, and its prices; the next one starts from them.</summary>
		[ConfigurationMember ("false")]
		public bool LastUseSourceDocumentDate { get; set; }

		[ConfigurationMember ("false")]
		public bool LastUseSourcePrices { get; set; }

		/// <summary>Whether the counted-money panel of the cash dialogs was shown when one was last closed.</summary>
		[ConfigurationMember ("false")]
		public bool LastChooseMoneyVisible { get; set; }

		/// <summary>The digits of a document's number, as the invoices and operations number theirs.</summary>
		[ConfigurationMember ("10", DbKey = "DocumentNumberLength")]
		public int DocumentNumberLength { get; set; }

		/// <summary>Whether the documents are numbered per main location rather than in one sequence.</summary>
		[ConfigurationMember ("false", DbKey = "DocumentNumbersPerLocation")]
		public bool DocumentNumbersPerLocation { get; set; }

		[ConfigurationMember ("false", DbKey = "AllowNegativeAvailability")]
		public bool AllowNegativeAvailability { get; set; }

		/// <summary>Whether a purchase line starts at the item's last purchase price and discount at the location.</summary>
		[ConfigurationMember ("false", DbKey = "UseLastPurchasePriceByDefaultInPurchases")]
		public bool UseLastPurchasePriceByDefaultInPurchases { get; set; }

		/// <summary>Whether the lines of a document keep the storage place of their items.</summary>
		[ConfigurationMember ("false", DbKey = "AllowItemLocation")]
		public bool AllowItemLocation { get; set; }

		[ConfigurationMember ("false", DbKey = "ItemsManagementUseLots")]
		public bool ItemsManagementUseLots { get; set; }

		/// <summary>Whether a line may name its item's lot itself (then the add-ins' own lot column is not offered).</summary>
		[ConfigurationMember ("false", DbKey = "AllowItemLotName")]
		public bool AllowItemLotName { get; set; }

		/// <summary>Whether the lines of a document keep the expiration date of their items (then the add-ins' own expiry columns are not offered).</summary>
		[ConfigurationMember ("false", DbKey = "AllowItemExpirationDate")]
		public bool AllowItemExpirationDate { get; set; }

		[ConfigurationMember ("true", DbKey = "AutoGenerateItemCodes")]
		public bool AutoGenerateItemCodes { get; set; }

		[ConfigurationMember ("true", DbKey = "AutoGeneratePartnerCodes")]
		public bool AutoGeneratePartnerCodes { get; set; }

		[ConfigurationMember ("true", DbKey = "AutoGenerateLocationCodes")]
		public bool AutoGenerateLocationCodes { get; set; }

		[ConfigurationMember ("true", DbKey = "AutoGenerateUserCodes")]
		public bool AutoGenerateUserCodes { get; set; }

		[ConfigurationMember ("#", DbKey = "ItemCodePattern")]
		public string ItemCodePattern { get; set; }

		[ConfigurationMember ("#", DbKey = "PartnerCodePattern")]
		public string PartnerCodePattern { get; set; }

		[ConfigurationMember ("#", DbKey = "LocationCodePattern")]
		public string LocationCodePattern { get; set; }

		[ConfigurationMember ("#", DbKey = "UserCodePattern")]
		public string UserCodePattern { get; set; }

		[ConfigurationMember ("")]
		public string DocumentTemplatesFolder { get; set; }

		/// <summary>The feature words this installation was given; none is given here, so the features they open stay off.</summary>
		public string [] Spell { get; set; } = new string [0];

		[ConfigurationMember ("")]
		public string BackupFolder { get; set; }

		[ConfigurationMember ("")]
		public string SmtpServer { get; set; }

		[ConfigurationMember ("25")]
		public int SmtpPort { get; set; }

		/// <summary>The address e-mail is sent from.</summary>
		[ConfigurationMember ("")]
		public string EmailSender { get; set; }

		/// <summary>The currency and language the sale, purchase and transfer receipts were last printed in together (-1, "": the operations' own).</summary>
		[ConfigurationMember ("-1", PerWorkstation = true)]
		public long PrintMultipleReceiptsDefaultCurrencyId { get; set; }

		/// <summary>The user who logged in last on this computer, whom the next login offers first.</summary>
		[ConfigurationMember ("-1")]
		public long LastLoggedInUserId { get; set; }

		[ConfigurationMember ("", PerWorkstation = true)]
		public string PrintMultipleReceiptsDefaultLocaleId { get; set; }

		/// <summary>Whether the document printer on the system printer prints through Windows' own printing (Win32 only) instead of GTK's.</summary>
		[ConfigurationMember ("false", PerWorkstation = true)]
		public bool UseNativeReceiptPrinting { get; set; }

		#endregion

		/// <summary>Whether an enabled device (Edit > Devices) serves each purpose.</summary>
		public bool CashReceiptPrinterEnabled => DeviceEnabled (Devices.DevicePurpose.CashReceiptPrinter);

		public bool SalesDataControllerEnabled => DeviceEnabled (Devices.DevicePurpose.SalesDataController);

		public bool CustomerOrdersPrinterEnabled => DeviceEnabled (Devices.DevicePurpose.CustomerOrderPrinter);

		public bool ElectronicScaleEnabled => DeviceEnabled (Devices.DevicePurpose.ElectronicScale);

		static bool DeviceEnabled (Devices.DevicePurpose purpose)
		{
			return BusinessDomain.DataAccessProvider != null && Entities.Device.GetAll ().Any (d => d.IsActive && (d.Purpose & purpose) != 0);
		}

		protected ConfigurationHolder ()
		{
			foreach (var member in Members)
				SetText (member.Key, member.Value.DefaultValue);

			LoadConfigSettings ();
		}

		/// <summary>
		/// Reads the stored settings over the defaults.
		/// </summary>
		protected abstract void LoadConfigSettings ();

		/// <summary>
		/// Every setting of this holder with its attribute.
		/// </summary>
		protected IEnumerable<KeyValuePair<PropertyInfo, ConfigurationMemberAttribute>> Members =>
			GetType ().GetProperties (BindingFlags.Public | BindingFlags.Instance)
				.Select (p => new KeyValuePair<PropertyInfo, ConfigurationMemberAttribute> (p, p.GetCustomAttribute<ConfigurationMemberAttribute> ()))
				.Where (p => p.Value != null && p.Key.CanWrite);

		protected string GetText (PropertyInfo property)
		{
			return Convert.ToString (property.GetValue (this), CultureInfo.InvariantCulture);
		}

		protected void SetText (PropertyInfo property, string text)
		{
			Type type = Nullable.GetUnderlyingType (property.PropertyType) ?? property.PropertyType;
			object value;
			if (type == typeof (string))
				value = text;
			else if (string.IsNullOrEmpty (text))
				return;
			else if (type.IsEnum)
				value = Enum.Parse (type, text);
			else
				value = Convert.ChangeType (text, type, CultureInfo.InvariantCulture);
			property.SetValue (this, value);
		}

		private static PropertyInfo GetProperty<T> (Expression<Func<T>> setting)
		{
			if (setting.Body is MemberExpression member && member.Member is PropertyInfo property)
				return property;

			throw new ArgumentException ("The expression must name a setting property.", nameof (setting));
		}

		/// <summary>
		/// Reads one database setting again from the connected database.
		/// </summary>
		public void ReloadDatabaseSetting<T> (Expression<Func<T>> setting)
		{
			PropertyInfo property = GetProperty (setting);
			LoadDatabaseSetting (property, property.GetCustomAttribute<ConfigurationMemberAttribute> ());
		}

		/// <summary>
		/// Reads every database setting from the connected database; a setting it does not hold
		/// gets its default.
		/// </summary>
		public void DatabaseLoad ()
		{
			foreach (var member in Members)
				LoadDatabaseSetting (member.Key, member.Value);
		}

		private void LoadDatabaseSetting (PropertyInfo property, ConfigurationMemberAttribute member)
		{
			if (member?.DbKey == null)
				return;

			string text = BusinessDomain.DataAccessProvider.GetConfigurationByKey (member.DbKey);
			SetText (property, text ?? member.DefaultValue);
		}

		/// <summary>
		/// Stores one setting: a database setting in the connected database, the others in the
		/// configuration file.
		/// </summary>
		public void SaveSetting<T> (Expression<Func<T>> setting)
		{
			PropertyInfo property = GetProperty (setting);
			var member = property.GetCustomAttribute<ConfigurationMemberAttribute> ();
			if (member?.DbKey == null)
				SaveConfigSetting (property);
			else
				BusinessDomain.DataAccessProvider.SetConfiguration (member.DbKey, null, GetText (property));
		}

		/// <summary>Stores one setting of an add-in's settings (a ConfigurationBase in Addins).</summary>
		public void SaveSetting<T> (Expression<Func<T>> setting, ConfigurationBase addin)
		{
			addin.Save (GetProperty (setting).Name);
		}

		/// <summary>
		/// Stores a setting that is not kept in the database; a holder without a file keeps it
		/// in memory only.
		/// </summary>
		protected virtual void SaveConfigSetting (PropertyInfo property)
		{
			SaveConfigSetting (property.Name, GetText (property));
		}

		/// <summary>Stores the text of a setting kept outside the database under <paramref name="key"/>.</summary>
		protected internal virtual void SaveConfigSetting (string key, string text)
		{
		}

		/// <summary>The stored text of a setting kept outside the database, or null.</summary>
		protected internal virtual string ReadConfigSetting (string key)
		{
			return null;
		}

		/// <summary>
		/// Stores every setting: those kept outside the database, and with
		/// <paramref name="saveDatabase"/> the database ones too. The settings are kept once per
		/// database, for every workstation, so <paramref name="workstation"/> changes nothing.
		/// </summary>
		public void Save (bool saveDatabase, Workstation workstation = null)
		{
			foreach (var member in Members)
				if (member.Value.DbKey == null)
					SaveConfigSetting (member.Key);
				else if (saveDatabase)
					BusinessDomain.DataAccessProvider.SetConfiguration (member.Value.DbKey, null, GetText (member.Key));
		}

		/// <summary>Stores every setting of an add-in's settings, the database ones with <paramref name="saveDatabase"/>; the workstation changes nothing here either.</summary>
		public void Save (ConfigurationBase addin, bool saveDatabase, Workstation workstation = null)
		{
			addin.Save (saveDatabase);
		}

		/// <summary>
		/// Gives the settings named, that hold no stored value, their custom defaults
		/// (ConfigurationProvider.CustomDefaults) and stores them.
		/// </summary>
		public void SaveCustomDefaults (ICollection<string> names)
		{
			foreach (var member in Members.Where (m => m.Value.DbKey == null && names.Contains (m.Key.Name) && ReadConfigSetting (m.Key.Name) == null).ToList ()) {
				SetText (member.Key, ConfigurationProvider.CustomDefaults [member.Key.Name]);
				SaveConfigSetting (member.Key);
			}
		}

		/// <summary>Whether the error log keeps the details of every error.</summary>
		[ConfigurationMember ("false")]
		public bool VerboseErrorLogging { get; set; }

		/// <summary>Whether the Tanzanian online fiscal device (TanzaniaVfdDriver) works with the tax service's test hosts.</summary>
		[ConfigurationMember ("false")]
		public bool TanzaniaVFDTestMode { get; set; }

		/// <summary>The address (scheme, host and port) that the Tanzanian online fiscal device's calls go to in place of the service's own host; empty for the service's.</summary>
		[ConfigurationMember ("")]
		public string TanzaniaVFDServiceUrl { get; set; }

		/// <summary>The address of the revenue service's waybill web service.</summary>
		[ConfigurationMember ("https://services.rs.ge/WayBillService/WayBillService.asmx")]
		public string RsGeServiceUrl { get; set; }

		[ConfigurationMember ("", DbKey = "RetailPriceGroupName")]
		public string RetailPriceGroupName { get; set; }

		[ConfigurationMember ("", DbKey = "WholesalePriceGroupName")]
		public string WholesalePriceGroupName { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup1Name")]
		public string PriceGroup1Name { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup2Name")]
		public string PriceGroup2Name { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup3Name")]
		public string PriceGroup3Name { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup4Name")]
		public string PriceGroup4Name { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup5Name")]
		public string PriceGroup5Name { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup6Name")]
		public string PriceGroup6Name { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup7Name")]
		public string PriceGroup7Name { get; set; }

		[ConfigurationMember ("", DbKey = "PriceGroup8Name")]
		public string PriceGroup8Name { get; set; }

		/// <summary>The kind of business the program is used for; the setup cards are offered by it.</summary>
		[ConfigurationMember ("None")]
		public BusinessType BusinessType { get; set; }

		/// <summary>Whether the setup assistant was finished; until then it opens at each start.</summary>
		[ConfigurationMember ("false")]
		public bool AppSetupFinished { get; set; }

		/// <summary>Whether a report's result page opens with the view it was last shown in, rather than anew.</summary>
		[ConfigurationMember ("false")]
		public bool PreserveLastReportResultView { get; set; }

		/// <summary>The kind of barcode made for the items that have none when their labels are printed.</summary>
		[ConfigurationMember ("Ean13")]
		public Warehouse.Component.BarCodeType GeneratedBarcodeType { get; set; }

		/// <summary>The class name of the page the main window opens at the start, as a setup purpose chose it.</summary>
		[ConfigurationMember ("")]
		public string StartupPageClass { get; set; }

		Dictionary<Type, IConfigurationAddin> addins;

		/// <summary>
		/// The settings of the add-ins, by the type of each: one of each registered at
		/// /Warehouse/Business/Config, made and loaded at the first read once the add-ins are up;
		/// one that fails to load is logged and left out.
		/// </summary>
		public Dictionary<Type, IConfigurationAddin> Addins
		{
			get
			{
				if (addins != null || !AddinManager.IsInitialized)
					return addins ?? new Dictionary<Type, IConfigurationAddin> ();

				addins = new Dictionary<Type, IConfigurationAddin> ();
				foreach (IConfigurationAddin addin in AddinManager.GetExtensionObjects<IConfigurationAddin> ("/Warehouse/Business/Config", false)) {
					try {
						(addin as ConfigurationBase)?.Load (this);
					} catch (Exception ex) {
						ErrorHandling.LogException (ex);
						continue;
					}
					addins [addin.GetType ()] = addin;
				}
				return addins;
			}
		}

		/// <summary>Whether the partner editor shows the tab of the partner's last operations.</summary>
		[ConfigurationMember ("true")]
		public bool ShowInPartnerLastOperations { get; set; }

		/// <summary>Whether the item editor shows the tab of the item's prices and quantities per location.</summary>
		[ConfigurationMember ("true")]
		public bool ShowInItemLocationSettings { get; set; }

		/// <summary>Whether the item editor shows the tab of the item's codes, names and prices with partners.</summary>
		[ConfigurationMember ("true")]
		public bool ShowInItemPartnerSettings { get; set; }

		/// <summary>Whether the item editor shows the tab of the item's lots.</summary>
		[ConfigurationMember ("true")]
		public bool ShowInItemLots { get; set; }

		/// <summary>The prices a stock taking is valued at; at purchase prices its protocol is not printed for a user who may not see them.</summary>
		[ConfigurationMember ("PurchasePrice")]
		public PriceType StockTakingPrice { get; set; }

		/// <summary>Whether the item editor shows the tab of the item's last operations.</summary>
		[ConfigurationMember ("true")]
		public bool ShowInItemLastOperations { get; set; }

		/// <summary>How many of the last operations the editors' last-operations tabs list.</summary>
		[ConfigurationMember ("10")]
		public int LastOperationsMaxCount { get; set; }

		/// <summary>The kinds of operations those tabs list, as their numbers joined by commas; empty for invoices and sales.</summary>
		[ConfigurationMember ("")]
		public string LastOperationsTypes { get; set; }

		[ConfigurationMember ("true")]
		public bool EnablePercentDiscounts { get; set; }

		/// <summary>The ids of the setup cards the user dismissed, joined by semicolons (DismissedSetupCards).</summary>
		[ConfigurationMember ("", DbKey = "DismissedSetupCards")]
		public string DismissedSetupCardIds { get; set; }

		/// <summary>The setup cards the search overview no longer offers; a set assigned back is saved.</summary>
		public HashSet<string> DismissedSetupCards
		{
			get { return new HashSet<string> ((DismissedSetupCardIds ?? string.Empty).Split (new [] { ';' }, StringSplitOptions.RemoveEmptyEntries)); }
			set
			{
				DismissedSetupCardIds = string.Join (";", value);
				SaveSetting (() => DismissedSetupCardIds);
			}
		}

		/// <summary>Whether each kind of document is printed after its operation is saved, as "Kind=State" pairs joined by semicolons.</summary>
		[ConfigurationMember ("")]
		public string PrintDocumentStates { get; set; }

		/// <summary>Whether the document of type T is printed after its operation is saved: asked, or the choice the user kept.</summary>
		public AskDialogState GetPrintDocument<T> ()
		{
			string pair = (PrintDocumentStates ?? string.Empty).Split (';').FirstOrDefault (p => p.StartsWith (typeof (T).Name + "=", StringComparison.Ordinal));
			return pair != null && Enum.TryParse (pair.Substring (typeof (T).Name.Length + 1), out AskDialogState state) ? state : AskDialogState.NotSaved;
		}

		public void SetPrintDocument<T> (AskDialogState state)
		{
			PrintDocumentStates = string.Join (";", (PrintDocumentStates ?? string.Empty).Split (new [] { ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Where (p => !p.StartsWith (typeof (T).Name + "=", StringComparison.Ordinal)).Concat (new [] { typeof (T).Name + "=" + state }));
			SaveSetting (() => PrintDocumentStates);
		}

		[ConfigurationMember ("false")]
		public bool EnableValueDiscounts { get; set; }

		/// <summary>The TCP port the exchange with the POS terminals listens on.</summary>
		[ConfigurationMember ("5000")]
		public int PosPort { get; set; }

		/// <summary>How many lines the exchange's log keeps in view, for all terminals and for each one.</summary>
		[ConfigurationMember ("1000")]
		public int PosKvstring { get; set; }

		/// <summary>Whether saving an item asks before a sale price lower than its purchase price.</summary>
		[ConfigurationMember ("true", DbKey = "WarnPricesSaleLowerThanPurchase")]
		public bool WarnPricesSaleLowerThanPurchase { get; set; }

		/// <summary>Whether discounts may be given on operations, in percent and as a value: the Enable* settings under other names.</summary>
		public bool AllowPercentDiscounts { get { return EnablePercentDiscounts; } set { EnablePercentDiscounts = value; } }

		public bool AllowValueDiscounts { get { return EnableValueDiscounts; } set { EnableValueDiscounts = value; } }

		/// <summary>Whether the sales overview shows the items' codes and the lines' markup beside their prices.</summary>
		[ConfigurationMember ("true")]
		public bool EnableItemCode { get; set; }

		[ConfigurationMember ("false")]
		public bool EnableMarkup { get; set; }

		/// <summary>Whether documents such as invoices are printed on a document printer.</summary>
		[ConfigurationMember ("false", DbKey = "DocumentPrinterEnabled")]
		public bool DocumentPrinterEnabled { get; set; }

		/// <summary>Whether a fiscal printer is in use.</summary>
		[ConfigurationMember ("false", DbKey = "FiscalPrinterEnabled")]
		public bool FiscalPrinterEnabled { get; set; }

		/// <summary>What an issued invoice is printed as, as the invoice dialog was last left: the original, copies and how many, a fiscal receipt.</summary>
		[ConfigurationMember ("true", DbKey = "InvoicePrintOriginal")]
		public bool InvoicePrintOriginal { get; set; }

		[ConfigurationMember ("false", DbKey = "InvoicePrintCopy")]
		public bool InvoicePrintCopy { get; set; }

		[ConfigurationMember ("1", DbKey = "InvoicePrintCopyNumber")]
		public int InvoicePrintCopyNumber { get; set; }

		[ConfigurationMember ("false", DbKey = "InvoicePrintFiscal")]
		public bool InvoicePrintFiscal { get; set; }

		/// <summary>The invoice dialogs' print options, as they were last left: each copy printed separately, like lines combined (by lots and prices), a cash receipt printed with the invoice.</summary>
		[ConfigurationMember ("false")]
		public bool InvoicePrintSeparately { get; set; }

		[ConfigurationMember ("false")]
		public bool InvoiceCombineItems { get; set; }

		[ConfigurationMember ("false")]
		public bool InvoiceCombineLots { get; set; }

		[ConfigurationMember ("false")]
		public bool InvoiceCombinePrices { get; set; }

		[ConfigurationMember ("false")]
		public bool InvoicePrintCashReceipt { get; set; }

		/// <summary>The currency and language debit notes were last printed in together (-1, "": the notes' own).</summary>
		[ConfigurationMember ("-1", PerWorkstation = true)]
		public long PrintMultipleDebitNotesDefaultCurrencyId { get; set; }

		[ConfigurationMember ("", PerWorkstation = true)]
		public string PrintMultipleDebitNotesDefaultLocaleId { get; set; }

		/// <summary>The currency and language credit notes were last printed in together (-1, "": the notes' own).</summary>
		[ConfigurationMember ("-1", PerWorkstation = true)]
		public long PrintMultipleCreditNotesDefaultCurrencyId { get; set; }

		[ConfigurationMember ("", PerWorkstation = true)]
		public string PrintMultipleCreditNotesDefaultLocaleId { get; set; }

		/// <summary>Whether a received invoice is created with each purchase, so annulling one asks about its purchase.</summary>
		[ConfigurationMember ("false")]
		public bool AutoCreateInvoiceOnPurchase { get; set; }

		/// <summary>The currency and language invoices were last printed in together (-1, "": the invoices' own).</summary>
		[ConfigurationMember ("-1", PerWorkstation = true)]
		public long PrintMultipleInvoicesDefaultCurrencyId { get; set; }

		[ConfigurationMember ("", PerWorkstation = true)]
		public string PrintMultipleInvoicesDefaultLocaleId { get; set; }

		/// <summary>Whether saving a sale also issues its invoice (a setup purpose makes it a custom default).</summary>
		[ConfigurationMember ("false")]
		public bool AutoCreateInvoiceOnSale { get; set; }

		/// <summary>The payment window's invoice receipt options, as it was last left: the receipt printed, an internal copy and how many.</summary>
		[ConfigurationMember ("false")]
		public bool ShowInPaymentPrintInvoiceReceipt { get; set; }

		[ConfigurationMember ("false")]
		public bool ShowInPaymentPrintInvoiceCopy { get; set; }

		[ConfigurationMember ("1")]
		public int ShowInPaymentPrintInvoiceCopyCount { get; set; }
	}
}
