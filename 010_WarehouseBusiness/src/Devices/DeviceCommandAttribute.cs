using System;
using Warehouse.Data;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// Marks the device interface method that carries out a command; the program runs a command
    /// by finding the method with it. A command that drivers list under two names has both.
    /// </summary>
    [AttributeUsage (AttributeTargets.Method, AllowMultiple = true)]
    public class DeviceCommandAttribute : Attribute
    {
        public DeviceCommands Command { get; }

        public DeviceCommandAttribute (DeviceCommands command)
        {
            Command = command;
        }
    }
}
