using Warehouse.Data;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;

namespace Warehouse.Business
{
	/// <summary>
	/// Takes part in the program's work on operations (BusinessDomain asks each one): whether an
	/// operation may use a location, the waits for operations another site still has to save, and
	/// the requests that hand an operation's edit or annulment to the site that manages it.
	/// </summary>
	public interface IDataWorkflowExtender
	{
		/// <summary>Binds the extender to the database the program has opened.</summary>
		void Initialize (DataProvider dataProvider);

		void Deinitialize ();

		/// <summary>False with one of the messages: the first refuses the location, the second lets the operation go on as pending.</summary>
		bool CanUseLocationInOperation (Operation operation, long locationId, out string unavailableTextMessage, out string pendingTextMessage);

		/// <summary>Whether the operation is saved (Ready) within the time, in milliseconds.</summary>
		bool WaitForPendingOperationToComplete (Operation operation, int waitSecondCount);

		bool RequestOperationEdit (Operation operation);

		void RequestOperationAnnul (Operation operation);

		void OnDocumentAdded (InvoiceBase invoice, Operation operation);

		void OnTransformationAdded (Transformation transformation, Operation operation, Operation recosumationOperation);

		/// <summary>The locations the operations may be worked on in; empty when there is no such limit.</summary>
		HashSet<long> GetAllLocationsWithOperationsAccess ();

		/// <summary>Whether a transfer (the context) brings its goods into its target location here.</summary>
		bool CanIncreaseStoreAvailabilityOnTransfer (object context);
	}
}
