/*
 * Declares two enumerations, actions to take and numbered states, with state None explicitly zero.
 */
namespace Warehouse.Business.RsGe;

public enum RsGeAction { Nothing, Send, Cancel, Resend, Confirm }
public enum RsGeState { None = 0, Saved = 1, Active = 2, Closed = 3, Cancelled = 4 }
