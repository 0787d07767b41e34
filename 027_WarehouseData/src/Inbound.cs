/*
 * Numbered stages of an inbound delivery, from Shipped to Arrived, and its unit kinds.
 */
namespace Warehouse.Data {
    public enum InboundState { Shipped = 1, AtPort = 2, AtCustoms = 3, Cleared = 4, OnTheWay = 5, Arrived = 6 }
    public enum InboundUnitKind { Container = 1, Pallet = 2, Box = 3 }
}
