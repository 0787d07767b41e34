/*
 * Declares a Mono.Addins extension point exposing a validation check, a license dialog and three
 * boolean mode queries.
 */
using Mono.Addins;

namespace Warehouse.Presentation
{
    [TypeExtensionPoint(Path = "/Warehouse/Presentation/Validate")]
    public interface ILValidator 
    {
        bool Validate();
        void ShowLicenseDialog();
        bool IsFrontOffice();
        bool IsBackOffice();
        bool IsPro();
    }
}
