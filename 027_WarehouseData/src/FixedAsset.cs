namespace Warehouse.Data;

/// <summary>
/// Draft is 0, so a default-initialized status reads as Draft.
/// </summary>
public enum FixedAssetStatus { Draft = 0, InService = 1, Disposed = 2 }
public enum DepreciationMethod { StraightLine = 0, DecliningBalance = 1 }
public enum AssetMovementKind { Commissioning = 1, Disposal = 2, InternalTransfer = 3, SentForRepair = 4, ReturnedFromRepair = 5, Sale = 6 }
