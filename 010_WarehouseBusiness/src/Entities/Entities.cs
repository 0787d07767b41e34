/*
 * Declares a Mono.Addins extension point for add-ins with a parameterless BottleOpening hook.
 */
using Mono.Addins;

namespace Warehouse.Business.Entities
{
    [TypeExtensionPoint( "/Warehouse/Business/BottleOpeningExtenderAddin" )]
    public interface IBottleOpeningExtenderAddin
    {
        void BottleOpening();
    }
}
