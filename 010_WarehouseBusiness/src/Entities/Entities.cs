using ValtaTro.Addins;

namespace Warehouse.Business.Entities
{
    /// <summary>
    /// How a combo component's price is counted: included, charged extra, or at its catalog price.
    /// </summary>
    public enum ComboPriceMode
    {
        Included = 0,
        Surcharge = 1,
        CatalogPrice = 2
    }

    /// <summary>
    /// Add-in called when a bottle is opened.
    /// </summary>
    [TypeExtensionPoint( "/Warehouse/Business/BottleOpeningExtenderAddin" )]
    public interface IBottleOpeningExtenderAddin
    {
        void BottleOpening();
    }
}
