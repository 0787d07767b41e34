/*
 * Names the three pages a document designer can show.
 */
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Component;
using Warehouse.Business.Entities;

namespace Warehouse.DocumentDesigner
{
    /// <summary>
    /// No explicit values are set, so DesignSurface is 0, Preview 1 and XML 2.
    /// </summary>
    public enum DesignerPages {
        DesignSurface,
        Preview,
        XML
    }
}
