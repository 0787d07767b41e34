/*
 * Adds a startup page to the WorkBook extension point, titled with the translated "Protocols" plus
 * a resolved text, whose InstanceType points to BookingSheetPage.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;

namespace Warehouse.AdvancedOperations.Presentation.Pages
{
    [Extension("/Warehouse/Presentation/WorkBook")]
    sealed class WorkBookStartupPage7 : StartupPage
    {
        public WorkBookStartupPage7()
            : base(Translator.GetString("Protocols"), StringResolver.ResolveString(-1290995430)) { }
        
        protected override System.Type InstanceType
        {
            get { return typeof(BookingSheetPage); }
        }
    }
}
