/*
 * Device contracts: a barcode printer that prints labels and returns warnings, drivers that yield
 * output bytes or text, and an add-in extension point that collects and signs operations with
 * their final payments.
 */
using System;
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business.Entities;
using Warehouse.Business.Labels;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// It also extends IDisposable, so a holder can release the printer with a using block.
    /// </summary>
    public interface IBarcodePrinterController : IConnectableDevice, IDisposable
    {
        [DeviceCommand( DeviceCommands.PrintLabel )]
        IEnumerable<LabelPrintWarning> PrintLabel( LabelDefinition label, int gap, int copies );
    }

    public interface IBrowserOutputDriver
    {
        byte[] TakeOutput();

        int OutputBaudRate { get; }
    }

    public interface IBrowserPrintDriver
    {
        string TakeText();

        int CharsPerLine { get; }
    }

    /// <summary>
    /// Extension point at the given Mono.Addins path; IsEnable reports whether the add-in is
    /// switched on.
    /// </summary>
    [TypeExtensionPoint( "/Warehouse/Business/Devices/CollectOperationData" )]
    public interface ICollectOperationData
    {
        void CollectAndSignOperations( Operation sale, BindList<Payment> finalPayments );

        bool IsEnable();
    }
}
