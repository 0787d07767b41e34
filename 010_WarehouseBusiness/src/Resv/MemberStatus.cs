using System;

using Warehouse.Business.Entities;

namespace Warehouse.Business.Resv;

/// <summary>
/// What the gym's records say about one member at a moment: the member, their membership, their session pass if there
/// is one, and what the clock says about them.
/// </summary>
public class MemberStatus
{
    public Partner Partner { get; set; }
    /// <summary>The member's membership, if any.</summary>
    public Membership Membership { get; set; }
    /// <summary>The member's session pass, if any.</summary>
    public SessionPass Pass { get; set; }
    public DateTime AsOf { get; set; }

    public bool HasMembership => Membership != null;
    /// <summary>
    /// Suspended only counts as frozen when a freeze time is recorded; otherwise the member falls
    /// to the checks that follow.
    /// </summary>
    public bool IsFrozen => Membership != null && Membership.Status == MembershipStatus.Suspended
        && Membership.FrozenAt != null;
    public bool IsCurrent => Membership != null && Membership.IsCurrent(AsOf);
    public int DaysOverdue => Membership?.DaysOverdue(AsOf) ?? 0;
    public int PassRemaining => Pass?.Remaining ?? 0;
    public bool HasUsablePass => Pass != null && Pass.IsUsable(AsOf);

    /// <summary>
    /// Days that are left of the paid time, negative once it has run out; zero when there is no membership at all.
    /// </summary>
    public int DaysLeft => Membership != null ? (int)(Membership.PaidThrough.Date - AsOf.Date).TotalDays : 0;

    public MemberStatusKind Kind
    {
        get
        {
            // The order matters: a frozen membership wins over a current one, and a current
            // membership over a pass, so each member gets a single kind.
            if (IsFrozen) return MemberStatusKind.Frozen;
            if (IsCurrent) return MemberStatusKind.Current;
            if (HasUsablePass) return MemberStatusKind.PassOnly;
            // Only an active membership past its paid time counts as overdue; any other status
            // with no usable pass is None.
            if (HasMembership && Membership.Status == MembershipStatus.Active) return MemberStatusKind.Overdue;
            return MemberStatusKind.None;
        }
    }

    /// <summary>The member may enter with a current membership or a usable session pass.</summary>
    public bool MayEnter => Kind == MemberStatusKind.Current || Kind == MemberStatusKind.PassOnly;
}
