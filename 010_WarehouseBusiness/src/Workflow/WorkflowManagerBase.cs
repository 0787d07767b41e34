namespace Warehouse.Business
{
	/// <summary>
	/// The business rules of one country's workflow. A database names its workflow by the
	/// LocalizationCode it stores; this base class is the general workflow, for a database that
	/// stores no code.
	/// </summary>
	public partial class WorkflowManagerBase
	{
		/// <summary>
		/// When set before start, only this workflow is used, whatever the database stores.
		/// </summary>
		public static Type LockedWorkflowManagerType { get; set; }

		public virtual string LocalizationCode => string.Empty;

		/// <summary>
		/// One instance of every workflow this program holds.
		/// </summary>
		public static IEnumerable<WorkflowManagerBase> AllWorkflowManagers =>
			typeof (WorkflowManagerBase).Assembly.GetTypes ()
				.Where (t => typeof (WorkflowManagerBase).IsAssignableFrom (t) && !t.IsAbstract && t.GetConstructor (Type.EmptyTypes) != null)
				.Select (t => (WorkflowManagerBase) Activator.CreateInstance (t));

		/// <summary>
		/// The locked workflow, else the one whose code the database stores, else the general one.
		/// </summary>
		public static WorkflowManagerBase Create (string localizationCode)
		{
			if (LockedWorkflowManagerType != null)
				return (WorkflowManagerBase) Activator.CreateInstance (LockedWorkflowManagerType);

			return AllWorkflowManagers.FirstOrDefault (m => m.GetType () != typeof (WorkflowManagerBase) && m.LocalizationCode == localizationCode) ??
				new WorkflowManagerBase ();
		}

		/// <summary>What the partners' company identifier (their Bulstat) and tax number are called here.</summary>
		public virtual string CompanyIdName => Translator.GetString ("UIC");
		public virtual string CompanyTaxIdName => Translator.GetString ("Tax number");

		/// <summary>Whether a sale may be closed without a fiscal receipt, such as with an invoice alone.</summary>
		public virtual bool AllowSaleWithoutReceipt => true;

		/// <summary>Whether sales may be entered while no cash receipt printer, or no external display, is connected.</summary>
		public virtual bool AllowSaleWithoutCashReceiptPrinter => true;
		public virtual bool AllowSaleWithoutDisplay => true;

		/// <summary>Whether saved operations may be deleted for good (the owner's delete-period tool).</summary>
		public virtual bool AllowPermanentOperationsDeletion => true;

		/// <summary>Whether receipts that another program hands in (a hotel program's cash receipts) may be printed with no sale made here.</summary>
		public virtual bool AllowCashReceiptWithoutSale => true;

		/// <summary>Gets the copy of a sale charged to a hotel room ready to print; false stops it.</summary>
		public virtual bool PrepareTransferToHotelReceipt (Operations.FinalizeOperationOptions options)
		{
			return true;
		}

		/// <summary>Whether orders may be placed by themselves (order requests taken automatically).</summary>
		public virtual bool AllowAutomaticOrders => true;

		/// <summary>Whether non-fiscal receipts may be printed for a whole sale, and for a part of it.</summary>
		public virtual bool AllowNonFiscalCashReceipts => true;
		public virtual bool AllowNonFiscalPartialReceipts => true;

		/// <summary>Whether every change to an operation is logged, whatever the setting says.</summary>
		public virtual bool AlwaysLogAllChangesInOperations => false;

		/// <summary>Called before an order is saved, for the workflow to complete it; the general one leaves it as it is.</summary>
		public virtual void OnPrepareOrderForSave (Operations.Operation order)
		{
		}

		/// <summary>Whether an item may be added to the sale (or order) now; the general workflow always allows it.</summary>
		public virtual bool OnSaleItemEvaluating<T> (T operation) where T : Operations.Operation
		{
			return true;
		}

		/// <summary>
		/// Whether a custom document's template is one this workflow can print: a form read from
		/// its XML. A template that is not is reported to the callback with the state.
		/// </summary>
		public virtual bool BeforeOperationImported (Operations.Operation operation)
		{
			return true;
		}

		public virtual bool CustomDocumentValidate (string xml, Entities.ValidateCallback callback, Entities.StateHolder state)
		{
			string error;
			try {
				System.Xml.Linq.XElement root = System.Xml.Linq.XDocument.Parse (xml).Root;
				if (root?.Name.LocalName == "Form")
					return true;
				error = "The template is not a form: " + root?.Name;
			} catch (System.Xml.XmlException ex) {
				error = ex.Message;
			}
			callback?.Invoke (new Entities.ValidationErrorArgs (error, Warehouse.Data.ErrorSeverity.Error, -1, state));
			return false;
		}
	}
}
