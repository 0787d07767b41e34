using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Resv;

/// <summary>
/// Settings for composing the membership expiry reminders. An empty subject or body falls back to the built-in text.
/// </summary>
public class GymReminderOptions
{
    /// <summary>How many days before the paid time runs out a member is reminded.</summary>
    public int DaysBefore { get; set; } = 3;

    /// <summary>
    /// The Subject and the Body are templates over the words {Name}, {PaidThrough}, {DaysLeft} and {Gym}, each of them
    /// filled in per member and with what the gym is called.
    /// </summary>
    public string Subject { get; set; } = string.Empty;

    /// <summary>The Subject and the Body are templates over the words {Name}, {PaidThrough}, {DaysLeft} and {Gym}.</summary>
    public string Body { get; set; } = string.Empty;
}

/// <summary>One e-mail ready to send, its words already filled in.</summary>
public class GymReminderMail
{
    public string To { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
}

/// <summary>What one run of the reminders came to, for the log and for the button that ran them.</summary>
public class GymReminderOutcome
{
    /// <summary>Why the sending stopped as a whole -- no SMTP server, no sender address, a broken port.</summary>
    public EmailResult Result { get; set; }

    /// <summary>True for the appointment reminders, false for the membership expiry reminders.</summary>
    public bool Appointments { get; set; }

    /// <summary>The number of mails handed in for sending.</summary>
    public int Recipients { get; set; }

    /// <summary>Accepted by the SMTP server.</summary>
    public int Sent { get; set; }

    /// <summary>Mails the SMTP server refused, plus those left unsent once the settings stopped the run.</summary>
    public int Failed { get; set; }

    /// <summary>The first sending error the SMTP server gave, if any.</summary>
    public string FirstError { get; set; }
}

/// <summary>
/// Composes and sends the gym's membership expiry and appointment reminders, and remembers the day each run went out last.
/// </summary>
public static class GymReminders
{
    /// <summary>The configuration entry remembering the day the expiry reminders went out last.</summary>
    public const string LastSentKey = "GymRemindersLastSent";

    /// <summary>The configuration entry remembering the day the appointment reminders went out last, kept apart from <see cref="LastSentKey"/>.</summary>
    public const string AppointmentsLastSentKey = "GymApptRemindersLastSent";

    /// <summary>The day is remembered as sortable text, so yesterday and today compare as what they are.</summary>
    private const string DateFormat = "yyyy-MM-dd";

    /// <summary>
    /// {DaysLeft} is not used here, but Fill still replaces it when a custom template uses it.
    /// </summary>
    public static string DefaultSubject => Translator.GetString("{Gym}: your membership is paid through {PaidThrough}");

    public static string DefaultBody => Translator.GetString(
        "Hello {Name},\n\nYour membership at {Gym} is paid through {PaidThrough}. Renew it at the front desk to keep training without interruption.\n\nSee you soon,\n{Gym}");

    /// <summary>{When} is the day and time of the member's own appointment, {Service} what it is booked for, {Staff} who is taking it.</summary>
    public static string DefaultAppointmentSubject => Translator.GetString("{Gym}: reminder of your appointment on {When}");

    public static string DefaultAppointmentBody => Translator.GetString(
        "Hello {Name},\n\nThis is a reminder of your appointment at {Gym} on {When}: {Service} with {Staff}.\nIf you cannot come, please let us know.\n\nSee you soon,\n{Gym}");

    /// <summary>What the gym is called: the current company's name, else the database's company name, else the product name.</summary>
    public static string GymName
    {
        get
        {
            var name = BusinessDomain.CurrentCompany?.Name;
            // A blank name counts as missing, not only null, so an unnamed company falls through
            // to the next source.
            if (string.IsNullOrWhiteSpace(name)) name = DataHelper.CompanyName;
            if (string.IsNullOrWhiteSpace(name)) name = DataHelper.ProductName;
            return name ?? string.Empty;
        }
    }

    /// <summary>The day the reminders went out last; none until the first run.</summary>
    public static DateTime? GetLastSent(string key)
    {
        var entry = ConfigEntry.GetByName(key);
        if (entry == null || string.IsNullOrWhiteSpace(entry.Value)) return null;
        // Only the exact yyyy-MM-dd form parses; anything else reads as never sent, so the run
        // becomes due again.
        return DateTime.TryParseExact(entry.Value.Trim(), DateFormat, CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var day) ? day : (DateTime?)null;
    }

    public static void MarkSent(string key, DateTime day)
    {
        // Stored in the invariant culture so GetLastSent can read it back under any UI culture.
        ConfigEntry.SaveValue(key, day.ToString(DateFormat, CultureInfo.InvariantCulture), -1L);
    }

    /// <summary>
    /// True when the run is due: at or after the given hour, and not yet done today. A run missed on an earlier day
    /// becomes due on the next day the check is made.
    /// </summary>
    public static bool IsDue(string key, int hour, DateTime now)
    {
        // An hour outside 0..23 is clamped, so 30 means 23 and -5 means midnight.
        if (now.Hour < Math.Max(0, Math.Min(23, hour))) return false;
        var last = GetLastSent(key);
        // Only the date part counts, so a run marked today is not due again until tomorrow,
        // whatever the hour.
        return last == null || last.Value.Date < now.Date;
    }

    /// <summary>Checks that the e-mail settings hold an SMTP server, a sender address and a valid port.</summary>
    public static EmailResult CheckSmtp()
    {
        var app = BusinessDomain.AppConfiguration;
        if (app == null || string.IsNullOrEmpty(app.SmtpServer)) return EmailResult.NoSmtpServer;
        if (string.IsNullOrEmpty(app.EmailSender)) return EmailResult.NoSender;
        if (app.SmtpPort <= 0) return EmailResult.InvalidPort;
        return EmailResult.Success;
    }

    /// <summary>A readable description of a sending result.</summary>
    public static string Describe(EmailResult result)
    {
        switch (result)
        {
            case EmailResult.NoSmtpServer: return Translator.GetString("No SMTP server is configured. Fill in the SMTP section of the e-mail settings before sending reminders.");
            case EmailResult.NoSender: return Translator.GetString("No e-mail sender is configured. Fill in the sender address in the e-mail settings before sending reminders.");
            case EmailResult.InvalidPort: return Translator.GetString("The SMTP port in the e-mail settings is not valid.");
            case EmailResult.SmtpError: return Translator.GetString("The SMTP server rejected the e-mail. Check the e-mail settings.");
            default: return string.Empty;
        }
    }

    /// <summary>
    /// The members to remind: those whose membership is current and runs out within the given number of days, and those
    /// whose membership ran out yesterday, as long as they have a valid e-mail address. The soonest to run out come first.
    /// </summary>
    public static IList<MemberStatus> GetRecipients(int daysBefore, DateTime asOf)
    {
        // A negative day count is treated as zero, so only members whose time ends today are
        // picked, besides yesterday's.
        var within = Math.Max(0, daysBefore);
        return GymService.GetAllStatuses(asOf)
            .Where(s => (s.Kind == MemberStatusKind.Current && s.DaysLeft <= within)
                        || (s.Kind == MemberStatusKind.Overdue && s.DaysLeft == -1))
            .Where(s => s.Partner != null && Validator.IsValidEmail(s.Partner.Email))
            .OrderBy(s => s.DaysLeft)
            .ThenBy(s => s.Partner.Name)
            .ToList();
    }

    /// <summary>
    /// The reminders of the day's appointments: one for every confirmed appointment booking with lines on that day
    /// whose member has a valid e-mail address.
    /// </summary>
    public static IList<GymReminderMail> ComposeAppointments(DateTime day, string subject, string body)
    {
        var gym = GymName;
        var subjectTemplate = string.IsNullOrWhiteSpace(subject) ? DefaultAppointmentSubject : subject;
        var bodyTemplate = string.IsNullOrWhiteSpace(body) ? DefaultAppointmentBody : body;

        var from = day.Date;
        // The range ends at the start of the next day, covering exactly one calendar day.
        var before = day.Date.AddDays(1);
        var bookings = Booking.GetInRange(from, before)
            .Where(b => b.Kind == BookingKind.Appointment && b.Status == BookingStatus.Confirmed)
            .ToDictionary(b => b.Id);
        var mails = new List<GymReminderMail>();
        // With no matching bookings the lines and resources are never loaded.
        if (bookings.Count == 0) return mails;

        var resources = Resource.GetAll().ToDictionary(r => r.Id);
        foreach (var group in BookingLine.GetInRange(from, before)
                     .Where(l => bookings.ContainsKey(l.BookingId) && l.StartDate.Date == day.Date)
                     .GroupBy(l => l.BookingId))
        {
            var booking = bookings[group.Key];
            var partner = Partner.Cache.GetById(booking.PartnerId) ?? Partner.GetById(booking.PartnerId);
            if (partner == null || !Validator.IsValidEmail(partner.Email)) continue;

            // Ordered so the earliest line gives the appointment time; Id breaks ties so the order
            // stays the same from run to run.
            var lines = group.OrderBy(l => l.StartDate).ThenBy(l => l.Id).ToList();
            var start = lines[0].StartDate;
            var when = Translator.GetDayOfWeek(start.DayOfWeek) + " "
                       + BusinessDomain.GetFormattedDate(start) + " " + start.ToString("HH:mm", CultureInfo.InvariantCulture);
            var service = string.Join(", ", lines.Select(l => Item.Cache.GetById(l.ItemId)?.Name)
                .Where(n => !string.IsNullOrEmpty(n)).Distinct());
            var chosen = lines.Select(l => resources.TryGetValue(l.ResourceId, out var r) ? r : null)
                .Where(r => r != null).ToList();
            var staff = chosen.Where(r => r.Kind == ResourceKind.Staff).Select(r => r.Name).Distinct().ToList();
            // When no staff resource is booked, every booked resource is named instead, so {Staff}
            // is filled when anything is booked.
            if (staff.Count == 0) staff = chosen.Select(r => r.Name).Distinct().ToList();

            string Fill(string template)
            {
                return Replace(Replace(Replace(Replace(Replace(template,
                    "{Name}", partner.Name ?? string.Empty),
                    "{When}", when),
                    "{Service}", service),
                    "{Staff}", string.Join(", ", staff)),
                    "{Gym}", gym);
            }

            mails.Add(new GymReminderMail { To = partner.Email, Subject = Fill(subjectTemplate), Body = Fill(bodyTemplate) });
        }
        return mails;
    }

    /// <summary>Fills in a template for one member: name, end of the paid time in the shop's date format, days left and the gym's name.</summary>
    public static string Fill(string template, MemberStatus status, string gym)
    {
        if (string.IsNullOrEmpty(template)) return string.Empty;
        var paidThrough = status.Membership != null
            ? BusinessDomain.GetFormattedDate(status.Membership.PaidThrough) : string.Empty;
        return Replace(
            Replace(
                Replace(
                    Replace(template, "{Name}", status.Partner?.Name ?? string.Empty),
                    "{PaidThrough}", paidThrough),
                "{DaysLeft}", status.DaysLeft.ToString(CultureInfo.CurrentCulture)),
            "{Gym}", gym ?? string.Empty);
    }

    /// <summary>
    /// Every recipient must have a Partner; GetRecipients only returns ones that do, with a valid
    /// e-mail.
    /// </summary>
    public static IList<GymReminderMail> ComposeExpiry(IList<MemberStatus> recipients, GymReminderOptions options)
    {
        var mails = new List<GymReminderMail>();
        if (recipients == null) return mails;
        options = options ?? new GymReminderOptions();
        var gym = GymName;
        var subject = string.IsNullOrWhiteSpace(options.Subject) ? DefaultSubject : options.Subject;
        var body = string.IsNullOrWhiteSpace(options.Body) ? DefaultBody : options.Body;
        foreach (var status in recipients)
        {
            mails.Add(new GymReminderMail
            {
                To = status.Partner.Email,
                Subject = Fill(subject, status, gym),
                Body = Fill(body, status, gym),
            });
        }
        return mails;
    }

    /// <summary>
    /// Sends the composed reminders one by one. A mail the SMTP server refuses counts as failed without stopping the
    /// run; any other error stops it, and the mails not yet sent count as failed.
    /// </summary>
    public static GymReminderOutcome Send(IList<GymReminderMail> mails, bool appointments)
    {
        var outcome = new GymReminderOutcome { Recipients = mails?.Count ?? 0, Appointments = appointments };
        if (mails == null || mails.Count == 0) return outcome;

        foreach (var mail in mails)
        {
            var result = EmailServer.SendEmail(mail.To, mail.Subject, mail.Body, out var error);
            switch (result)
            {
                case EmailResult.Success:
                    outcome.Sent++;
                    break;
                case EmailResult.SmtpError:
                    outcome.Failed++;
                    if (outcome.FirstError == null) outcome.FirstError = error;
                    break;
                default:
                    outcome.Result = result;
                    // Marks every mail not yet accepted or refused as failed, including the one
                    // just tried, so Sent plus Failed equals Recipients.
                    outcome.Failed += mails.Count - (outcome.Sent + outcome.Failed);
                    return outcome;
            }
        }
        return outcome;
    }

    public static string Summarize(GymReminderOutcome outcome)
    {
        // A settings failure is reported on its own, without the counts.
        if (outcome.Result != EmailResult.Success)
        {
            return Describe(outcome.Result);
        }
        var summary = string.Format(outcome.Appointments
            ? Translator.GetString("Appointment reminders sent: {0}.")
            : Translator.GetString("Expiry reminders sent: {0}."), outcome.Sent);
        if (outcome.Failed == 0)
        {
            return summary;
        }
        var issues = string.Format(Translator.GetString("Not sent: {0}."), outcome.Failed);
        if (!string.IsNullOrWhiteSpace(outcome.FirstError))
        {
            issues += Environment.NewLine + outcome.FirstError;
        }
        return summary + " " + issues;
    }

    public static void Log(GymReminderOutcome outcome)
    {
        // Logging never lets an exception escape, so a failing log does not undo a run that
        // already sent its mails.
        try
        {
            var summary = Summarize(outcome);
            ApplicationLogEntry.AddNew(string.Format(Translator.GetString("Gym: {0}"), summary));
            if (outcome.Failed > 0 || outcome.Result != EmailResult.Success)
            {
                ErrorHandling.LogError((outcome.Appointments ? "Gym appointment reminders: " : "Gym expiry reminders: ") + summary, ErrorSeverity.Error);
            }
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, ErrorSeverity.Error);
        }
    }

    private static string Replace(string text, string placeholder, string value)
    {
        // Placeholders match in any letter case, so {name} and {NAME} are filled as well.
        return System.Text.RegularExpressions.Regex.Replace(text, System.Text.RegularExpressions.Regex.Escape(placeholder), (value ?? string.Empty).Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }
}

/// <summary>A locker booked out for a member.</summary>
public class LockerAssignment
{
    public Booking Booking { get; set; }
    /// <summary>The locker resource.</summary>
    public Resource Locker { get; set; }

    /// <summary>False for an open-ended booking.</summary>
    public bool HasEnd => Booking != null && Booking.EndDate < GymService.LockerOpenEnd;

    /// <summary>The last day the locker is booked for: the day before the booking's end.</summary>
    public DateTime Until => Booking.EndDate.AddDays(-1).Date;
}
