using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Warehouse.Business.Entities;

namespace Warehouse.Business.Resv;

/// <summary>
/// How long an entry with no exit after it keeps a member inside; kept in the custom
/// configuration (category "gym", key "exit"), the default when nothing is stored.
/// </summary>
public class GymExitPolicy
{
    public const string Category = "gym";
    public const string Key = "exit";

    /// <summary>Hours after an entry that the member counts as gone; 0 keeps them inside until the day ends.</summary>
    public double MaxStayHours { get; set; }

    /// <summary>Whether the entry still keeps the member inside at the moment.</summary>
    public bool StillInside(CheckIn entry, DateTime at) =>
        entry.At.Date == at.Date && (MaxStayHours <= 0 || at - entry.At < TimeSpan.FromHours(MaxStayHours));

    public static GymExitPolicy Load()
    {
        CustomConfig config = CustomConfig.Get(Category, string.Empty, Key, string.Empty, null, false).FirstOrDefault();
        return config?.Data == null ? new GymExitPolicy() :
            JsonConvert.DeserializeObject<GymExitPolicy>(Encoding.UTF8.GetString(config.Data)) ?? new GymExitPolicy();
    }
}

/// <summary>
/// The gym's door: what the records say about a member, and their entries and exits. An exit is
/// a movement whose note is "out"; any other movement is an entry.
/// </summary>
public static class GymService
{
    public const string CheckOutNote = "out";

    /// <summary>The end an open-ended locker booking is given.</summary>
    public static readonly DateTime LockerOpenEnd = DateTime.MaxValue.Date;

    public static bool IsCheckOut(CheckIn movement) => string.Equals(movement?.Note, CheckOutNote, StringComparison.OrdinalIgnoreCase);

    /// <summary>The member's status on the day; null when the partner does not exist.</summary>
    public static MemberStatus GetStatus(long partnerId, DateTime asOf)
    {
        Partner partner = Partner.GetById(partnerId);
        if (partner == null)
            return null;
        return StatusOf(partner, Membership.GetAll().Where(m => m.PartnerId == partnerId), SessionPass.GetAll().Where(p => p.PartnerId == partnerId), asOf);
    }

    /// <summary>The status on the day of every member who has a membership or a session pass.</summary>
    public static IEnumerable<MemberStatus> GetAllStatuses(DateTime asOf)
    {
        ILookup<long, Membership> memberships = Membership.GetAll().ToLookup(m => m.PartnerId);
        ILookup<long, SessionPass> passes = SessionPass.GetAll().ToLookup(p => p.PartnerId);
        foreach (long partnerId in memberships.Select(m => m.Key).Union(passes.Select(p => p.Key)).OrderBy(id => id)) {
            Partner partner = Partner.GetById(partnerId);
            if (partner != null)
                yield return StatusOf(partner, memberships[partnerId], passes[partnerId], asOf);
        }
    }

    /// <summary>
    /// The membership that governs (the latest that has not ended) and the pass the member would
    /// enter on (the usable one that expires first).
    /// </summary>
    private static MemberStatus StatusOf(Partner partner, IEnumerable<Membership> memberships, IEnumerable<SessionPass> passes, DateTime asOf)
    {
        return new MemberStatus {
            Partner = partner,
            Membership = memberships.Where(m => m.Status != MembershipStatus.Ended)
                .OrderByDescending(m => m.StartDate).ThenByDescending(m => m.Id).FirstOrDefault(),
            Pass = passes.Where(p => p.IsUsable(asOf))
                .OrderBy(p => p.ExpiresAt ?? DateTime.MaxValue).ThenBy(p => p.PurchasedAt).FirstOrDefault(),
            AsOf = asOf
        };
    }

    /// <summary>The member's last movement of today, null when there is none.</summary>
    public static CheckIn LastMovementToday(long partnerId) => LastMovement(partnerId, DateTime.Now);

    /// <summary>The member's last movement up to the moment on its own day, null when there is none.</summary>
    public static CheckIn LastMovement(long partnerId, DateTime at) =>
        CheckIn.GetInRange(at.Date, at.Date.AddDays(1)).Where(c => c.PartnerId == partnerId && c.At <= at)
            .OrderBy(c => c.At).ThenBy(c => c.Id).LastOrDefault();

    /// <summary>Whether the member entered today and has not left since.</summary>
    public static bool HasOpenEntry(long partnerId)
    {
        CheckIn last = LastMovementToday(partnerId);
        return last != null && !IsCheckOut(last);
    }

    /// <summary>Whether the member's last movement up to the moment is an entry the policy still counts.</summary>
    public static bool IsInside(long partnerId, GymExitPolicy policy, DateTime at)
    {
        CheckIn last = LastMovement(partnerId, at);
        return last != null && !IsCheckOut(last) && (policy ?? new GymExitPolicy()).StillInside(last, at);
    }

    /// <summary>
    /// Records an entry on the member's current membership; a member who may not enter is recorded
    /// too, with the reason as the note.
    /// </summary>
    public static CheckIn RegisterCheckIn(MemberStatus status, long userId, string source, DateTime at)
    {
        return new CheckIn {
            PartnerId = status.Partner.Id,
            MembershipId = status.IsCurrent ? status.Membership.Id : (long?) null,
            At = at,
            UserId = userId,
            Note = status.MayEnter ? source : CheckInNote(status)
        }.CommitChanges();
    }

    public static CheckIn RegisterCheckOut(long partnerId, long userId, DateTime at) =>
        new CheckIn { PartnerId = partnerId, At = at, UserId = userId, Note = CheckOutNote }.CommitChanges();

    /// <summary>Why the member should not enter, or null when they may.</summary>
    public static string CheckInNote(MemberStatus status)
    {
        switch (status.Kind) {
            case MemberStatusKind.Current:
            case MemberStatusKind.PassOnly:
                return null;
            case MemberStatusKind.Frozen:
                return Translator.GetString("The membership is frozen.");
            case MemberStatusKind.Overdue:
                return string.Format(Translator.GetString("The membership is {0} days overdue."), status.DaysOverdue);
            default:
                return Translator.GetString("No current membership or pass.");
        }
    }
}
