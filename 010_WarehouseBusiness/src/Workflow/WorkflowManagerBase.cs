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

		/// <summary>Whether a sale may be closed without a fiscal receipt, such as with an invoice alone.</summary>
		public virtual bool AllowSaleWithoutReceipt => true;

		/// <summary>
		/// Whether a custom document's template is one this workflow can print: a form read from
		/// its XML. A template that is not is reported to the callback with the state.
		/// </summary>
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
