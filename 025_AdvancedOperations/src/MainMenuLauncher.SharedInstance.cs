/*
 * Gives the menu launcher class a public parameterless constructor and a static manager field.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Gtk;
using Warehouse.Presentation;
using System.Collections.Generic;

    using TreeView = Gtk.TreeView;

    internal sealed partial class AdvancedOperationsMainMenuLauncher : IMenuLauncher
    {
        public AdvancedOperationsMainMenuLauncher() { }

        /// <summary>
        /// Static, so every launcher instance shares one reference, which starts as null.
        /// </summary>
        static LicensedItemTypeManager sharedInstance;
    }
