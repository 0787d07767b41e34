using Mono.Addins;
using Gtk;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Widgets
{
    /// <summary>
    /// Pages for the partner editor come in through this extension point; each subclass supplies a
    /// tab label and a sort priority.
    /// </summary>
    [TypeExtensionPoint("/Warehouse/Presentation/EditNewPartnerPage")]
    public abstract partial class EditNewPartnerPage : EventBox, IEditNewPartnerPage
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

        // The pages derived from the extension point's base load and store through its settings methods.
        Widget IEditNewPartnerPage.VisibilityWidget => null;

        void IEditNewPartnerPage.Load (Partner partner) => LoadSettings (partner);

        bool IEditNewPartnerPage.Validate () => true;

        void IEditNewPartnerPage.CommitChanges (Partner partner) => SaveSettings (partner);
    }

    /// <summary>
    /// A page of the partner editor, registered at /Warehouse/Presentation/EditNewPartnerPage: its
    /// tab label, the check box that shows or hides it (or null), its place among the pages, and
    /// how it loads, checks and stores the partner. The editor stores a page after the partner, so
    /// a new partner has its id by then.
    /// </summary>
    public interface IEditNewPartnerPage
    {
        Widget PageLabel { get; }
        Widget VisibilityWidget { get; }
        int Priority { get; }
        /// <summary>The page's tab number in the editor; set by the editor.</summary>
        int Index { get; set; }
        void Load (Partner partner);
        bool Validate ();
        void CommitChanges (Partner partner);
    }
}
