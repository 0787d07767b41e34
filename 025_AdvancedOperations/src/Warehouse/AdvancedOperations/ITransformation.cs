/*
 * Declares the add-in extension point for transformations, each giving its operation type, a work
 * page and a save flag.
 */
using Warehouse.Data;
using Warehouse.Presentation;
using Mono.Addins;

namespace Warehouse.AdvancedOperations
{
	[TypeExtensionPoint("/Warehouse/AdvancedOperations/Transformation")]
	public interface ITransformation
	{
		OperationType OperationType { get; }
		
		WbpOperationBase GetWorkPage ();
        
		bool Save { get; }
	}
}
