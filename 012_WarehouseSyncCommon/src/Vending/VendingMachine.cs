/*
 * Data for one vending machine: its Guid, the ZPartnerId and TPartnerId values, a location, the
 * machine and fiscal device types, a machine id string, its items, the last communication time and
 * a temporary off switch.
 */
using System;

namespace Warehouse.Sync.Common.Vending
{
    public class VendingMachine
    {
        public Guid Id { get; set; }

        public long ZPartnerId { get; set; }

        public long TPartnerId { get; set; }

        public long LocationId { get; set; }

        public VendingMachineType MachineType { get; set; }

        public FiscalDeviceType DeviceType { get; set; }

        public string MachineId { get; set; }

        public VendingItem[] Items { get; set; }

        /// <summary>
        /// Null when no communication time is recorded.
        /// </summary>
        public DateTime? LastCommunication { get; set; }

        public bool TemporarilyTurnedOff { get; set; }

    }
}
