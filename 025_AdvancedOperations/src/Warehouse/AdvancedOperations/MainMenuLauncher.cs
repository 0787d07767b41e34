using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Gtk;
using Warehouse.Presentation;
using Statistics = Warehouse.Business.Statistics;
using System.Collections.Generic;
using Warehouse.Utility;

namespace Warehouse.AdvancedOperations
{
    using TreeView = Gtk.TreeView;

    [Mono.Addins.Extension("/Warehouse/Presentation/Menu")]
    internal sealed partial class AdvancedOperationsMainMenuLauncher : IMenuLauncher
    {
        public AdvancedOperationsMainMenuLauncher() { }

        /// <summary>
        /// Static, so every launcher sees the same instance.
        /// </summary>
        static LicensedItemTypeManager sharedInstance;
        FrmMain mainForm;
        /// <summary>
        /// Static, so all launcher instances share one set of names, and a HashSet stores each name
        /// only once.
        /// </summary>
        static readonly HashSet<string> itemNames = new HashSet<string>();
    }
}
