using Mono.Addins;
using Gtk;

namespace Warehouse.Presentation.Widgets
{
    /// <summary>
    /// Pages for the partner editor come in through this extension point; each subclass supplies a
    /// tab label and a sort priority.
    /// </summary>
    [TypeExtensionPoint("/Warehouse/Presentation/EditNewPartnerPage")]
    public abstract partial class EditNewPartnerPage : EventBox
    {
        /// <summary>
        /// Init EditNewPartnerPage.
        /// </summary>
        protected EditNewPartnerPage()
        {
        }

        #region Properties

        public abstract Widget PageLabel
        {
            get;
        }
        public abstract int Priority
        {
            get;
        }

        /// <summary>
        /// Position of the page among the editor's pages; set from outside.
        /// </summary>
        public int Index
        {
            get;
            set;
        }
        #endregion

        #region Publics Methods

        public abstract void LoadSettings(Business.Entities.Partner item);
        public abstract bool SaveSettings(Business.Entities.Partner item);

        #endregion
    }
}
