/*
 * Maps each ConnectParameters key to an untyped value, as a plain Dictionary subclass.
 */
using System;
using System.Collections.Generic;
using Warehouse.Hardware;

namespace Warehouse.Business.Devices
{
public class ConnectParametersCollection : Dictionary<ConnectParameters, Object>
{}
}
