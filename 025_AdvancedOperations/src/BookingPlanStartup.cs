/*
 * Registered as a startup extension, it waits until the workstation is initialized and then points
 * the booking plan entity at the add-in's booking plan layout profile.
 */
using System;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.AdvancedOperations.Bookings;

[Extension("/Warehouse/Presentation/StartUp")]
internal sealed class BookingPlanStartup : IStartupLauncher
{
    public void Launch(Action<string> startupAssistant)
    {
        BusinessDomain.WorkstationInitialized +=(_,__)=>
        {
            BookingPlanEntity.StaticEntity.DatabaseProfile = BookingConfiguration.Addin.BookingPlanLayoutProfile;
        };
    }
}
