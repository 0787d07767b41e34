using Mono.Addins;
using Warehouse.Data;
using Warehouse.Presentation;

namespace Warehouse.AdvancedOperations
{
    /// <summary>
    /// Creator of a WbpOperationBase subclass instance appropriate for a given
    /// OperationType. Implementations are registered under the addin extension
    /// point "/Warehouse/AdvancedOperations/OperationPageCreator".
    /// </summary>
    [TypeExtensionPoint("/Warehouse/AdvancedOperations/OperationPageCreator")]
    public interface IOperationPageCreator
    {
        /// <summary>
        /// Operation type for which this creator produces a page.
        /// </summary>
        OperationType OperationType { get; }

        /// <summary>
        /// Creates a Wbp page for the operation type.
        /// </summary>
        WbpOperationBase GetWorkPage();

        /// <summary>
        /// Returns whether the Wbp can save
        /// the operation.
        /// </summary>
        bool CanSave { get; }
    }
}
