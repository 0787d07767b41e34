using System;
using System.Text.RegularExpressions;

namespace Warehouse.Business.Restaurant.Guest
{
    public static class GuestRequestRules
    {
        /// <summary>How long a request stays open in a room nobody answered (§7) — past this it is expired.</summary>
        public static readonly TimeSpan Expiry = TimeSpan.FromHours(3);

        /// <summary>How long a handled request (bill, call) is still shown to the guest and to staff.</summary>
        public static readonly TimeSpan HandledWindow = TimeSpan.FromHours(2);

        /// <summary>How far back a device looks for "one already on its way" / "one pending".</summary>
        public static readonly TimeSpan ClientWindow = TimeSpan.FromHours(3);

        /// <summary>Days a closed request is kept before the upkeep prunes it.</summary>
        public const int RetentionDays = 30;

        /// <summary>How long an online request may sit open before the loop ages it out.</summary>
        public static readonly TimeSpan OnlineExpiry = TimeSpan.FromDays(2);

        /// <summary>At most this many open orders per table (§7/§9).</summary>
        public const int MaxPendingOrdersPerTable = 5;

        /// <summary>At most this many open requests per device and kind.</summary>
        public const int MaxPendingPerClient = 3;

        public const int MaxClientRefLength = 64;
        public const int MaxNoteLength = 255;

        /// <summary>
        /// 8..64 characters of letters, digits, '_' or '-'; the upper bound matches
        /// MaxClientRefLength.
        /// </summary>
        private static readonly Regex ClientRefShape = new Regex("^[A-Za-z0-9_-]{8,64}$", RegexOptions.Compiled);

        public static bool IsExpired(DateTime createdAt, DateTime now)
        {
            // The limit is inclusive: a request exactly three hours old is already expired.
            return now - createdAt >= Expiry;
        }

        public static bool IsValidClientRef(string clientRef)
        {
            return !string.IsNullOrEmpty(clientRef) && ClientRefShape.IsMatch(clientRef);
        }

        /// <summary>The lowercase tag the API wire format uses — never the enum name, which is Pascal.</summary>
        public static string KindName(GuestRequestKind kind)
        {
            switch (kind)
            {
                case GuestRequestKind.Call: return "call";
                case GuestRequestKind.Bill: return "bill";
                case GuestRequestKind.Order: return "order";
                case GuestRequestKind.Payment: return "payment";
                case GuestRequestKind.Online: return "online";
                // Values outside the switch map to "unknown" rather than throwing.
                default: return "unknown";
            }
        }

        public static string StateName(GuestRequestState state)
        {
            switch (state)
            {
                case GuestRequestState.Pending: return "pending";
                case GuestRequestState.Handled: return "handled";
                case GuestRequestState.Rejected: return "rejected";
                case GuestRequestState.Withdrawn: return "withdrawn";
                case GuestRequestState.Expired: return "expired";
                default: return "unknown";
            }
        }

        /// <summary>
        /// What a table closing does to an open request of each kind. A bill or a call is satisfied by the
        /// table being settled; an order nobody marked is expired.
        /// </summary>
        public static GuestRequestState StateWhenTableCloses(GuestRequestKind kind)
        {
            // Every kind but Order is treated as satisfied when the table closes.
            return kind == GuestRequestKind.Order ? GuestRequestState.Expired : GuestRequestState.Handled;
        }
    }
}
