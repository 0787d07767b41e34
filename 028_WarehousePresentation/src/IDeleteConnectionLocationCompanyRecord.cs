/*
 * Declares a Mono.Addins extension point whose add-ins remove the connection record of a location
 * or a company record, each returning a boolean.
 */
using Mono.Addins;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation
{
    [TypeExtensionPoint(Path = "/Warehouse/Presentation/DeleteConnectionLocationCompanyRecordAddin")]
    public interface IDeleteConnectionLocationCompanyRecord 
    {
        bool RemoveConnectionLocationCompanyRecord(Location location);
        bool RemoveConnectionLocationCompanyRecord(CompanyRecord company);
    }
}
