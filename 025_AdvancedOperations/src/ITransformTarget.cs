using System;
using Warehouse.Presentation;

/// <summary>
/// A page a transformed document opens in; the transformation's follow-up work waits for its save.
/// </summary>
internal interface ITransformTarget
{
    event EventHandler<OperationSavedEventArgs> OperationSaved;
}
