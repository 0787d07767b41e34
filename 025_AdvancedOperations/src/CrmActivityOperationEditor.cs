using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;

/// <summary>
/// Provides an editor for the operation 'CRM Activity'.
/// </summary>
[Mono.Addins.Extension( "/Warehouse/Presentation/OperationEditor" )]
internal sealed class CrmActivityOperationEditor : IOperationEditor
{
	/// <summary>
	/// Numeric operation type of CRM activities, which is not a named member of OperationType.
	/// </summary>
	private const int CrmActivityOperationType = 108;

	/// <summary>Returns the type of supported operations.</summary>
	public OperationType SupportedType => (OperationType)CrmActivityOperationType;

	/// <summary>
	/// Checks whether CRM activities are enabled and the user has access to edit them.
	/// </summary>
	public bool CanEditOperation( long id )
	{
		if( !CrmActivityTypeManager.EnableCrmActivities )
			return false;

		return BusinessDomain.RestrictionTree.HasAccess( StringResolver.ResolveString( -1290954624 ) );
	}

	/// <summary>
	/// Opens the page for editing the CRM activity.
	/// Always returns null as the page is added to the main form directly.
	/// </summary>
	public WbpOperationBase GetEditorPage( object selected )
	{
		// Check for access to CRM activities:
		// The check is performed here as well as in CanEditOperation
		// because this method should also check if the user has required rights when it is called directly.
		if( !CrmActivityTypeManager.EnableCrmActivities ||
			!BusinessDomain.RestrictionTree.HasAccess( StringResolver.ResolveString( -1290954624 ) ) )
			return null;

		// When the activity no longer exists, nothing is opened and null is returned as in the
		// other cases.
		try {
			// The selection is expected to be the activity id as a long; any other type throws
			// here.
			var page = new CrmActivityPage( (long)selected );
			PresentationDomain.MainForm.AddNewPage( page, false );
		}
		catch( OperationNotFoundException ) {
		}

		return null;
	}
}
