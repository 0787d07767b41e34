/*
 * An exception type with no message or data of its own; only its type distinguishes it.
 */
using System;
using Warehouse.Payments.Processors.Sybedor;

namespace Warehouse.Payments.Processors.Sybedor
{
    public class DeviceException : Exception
    {
        public DeviceException()
        {
        }
    }
}
