/*
 * Lets a detail tell whether it depends on a line not yet saved.
 */
namespace Warehouse.Data {
    public interface IDependentDetail {
        bool DependsOnUnsavedLine { get; }
    }
}
