/*
 * Turns one terminal reading into a punch or a gym movement and stores what happened. Apply calls
 * Route, which checks the device and identity, limits how far in the future the time may be, and
 * hands off by device purpose to Punch or GymMovement. Each of these sets an outcome, a message
 * and, on success, a movement. Apply then always saves the result on the reading and raises
 * Recorded for recent successful movements. Retry sends waiting readings back through Apply.
 */
using System;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Hr;
using Warehouse.Business.Resv;
using Warehouse.Data;

namespace Warehouse.Business.Biometrics
{
    /// <summary>
    /// Decides what a terminal reading becomes: a punch for an employee or a
    /// gym entry or exit for a member.
    /// </summary>
    public static class BiometricRouter
    {
        /// <summary>
        /// Space between two readings of the same person that are taken as the same pass.
        /// </summary>
        private static readonly TimeSpan Debounce = TimeSpan.FromSeconds(60);

        /// <summary>
        /// How far ahead of the server a reading may be. Beyond that, the reading is
        /// recorded with the server time.
        /// </summary>
        private static readonly TimeSpan FutureTolerance = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Raised with a null sender, only from Apply, and only for Recorded results whose movement
        /// is within LiveWindow of the current time. Exceptions thrown by handlers are logged and
        /// swallowed.
        /// </summary>
        public static event EventHandler<BiometricMovement> Recorded;

        /// <summary>
        /// Interpret a reading.
        /// </summary>
        public static BiometricEventResult Apply(BiometricEvent reading, BiometricDevice device, long userId)
        {
            // Stays null unless Route builds a movement. Even if it was set before an exception,
            // the Error result keeps the event from firing.
            BiometricMovement movement = null;
            BiometricEventResult result;
            string message;

            try
            {
                // Route sets message and movement through out parameters. A thrown exception turns
                // into an Error result carrying the exception text.
                result = Route(reading, device, userId, out message, out movement);
            }
            catch (Exception ex)
            {
                // A failing reading is stored as an error instead of staying unanswered.
                ErrorHandling.LogException(ex, ErrorSeverity.Error);
                result = BiometricEventResult.Error;
                message = ex.Message;
            }

            // Runs for every outcome, Error included, so each reading ends with a saved result. A
            // null message is saved as an empty string.
            reading.SaveResult(result, message ?? string.Empty);

            // Example: a reading at 10:00 that is processed at 10:01 is announced. If it is
            // retried at 10:05, it is four minutes old, past the two-minute window, so it is saved
            // but not announced.
            if (result == BiometricEventResult.Recorded && movement != null && DateTime.Now - movement.Moment < LiveWindow)
            {
                try
                {
                    Recorded?.Invoke(null, movement);
                }
                catch (Exception ex)
                {
                    // A failing subscriber must not prevent an entry from being recorded.
                    ErrorHandling.LogException(ex, ErrorSeverity.Error);
                }
            }
            return result;
        }

        /// <summary>
        /// How recent a reading must be to be announced. Older readings are
        /// recorded but not announced.
        /// </summary>
        private static readonly TimeSpan LiveWindow = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Reinterpret the readings that were left waiting, on active terminals,
        /// and return how many got recorded.
        /// </summary>
        public static int Retry(long userId, long? deviceId = null, string deviceUserId = null, DateTime? since = null)
        {
            // Devices are loaded once per call and keyed by Id, so each reading looks up its
            // device without another query.
            var devices = BiometricDevice.GetAll().ToDictionary(d => d.Id);
            int resolved = 0;
            foreach (BiometricEvent reading in BiometricEvent.GetRetryable(deviceId, deviceUserId, since))
            {
                // Readings on an unknown or inactive device are skipped before Apply, so their
                // saved result is left as it was.
                if (devices.TryGetValue(reading.DeviceId, out BiometricDevice device) == false || device.IsActive == false)
                {
                    continue;
                }
                // Only Recorded counts toward the return value. Ignored, UnknownUser, Pending and
                // Error outcomes are still saved by Apply.
                if (Apply(reading, device, userId) == BiometricEventResult.Recorded)
                {
                    resolved++;
                }
            }
            return resolved;
        }

        private static BiometricEventResult Route(BiometricEvent reading, BiometricDevice device, long userId,
            out string message, out BiometricMovement movement)
        {
            message = null;
            movement = null;
            // With no device or an inactive one, the result is Pending and the identity is not
            // looked up.
            if (device == null || device.IsActive == false)
            {
                return BiometricEventResult.Pending;
            }

            // The identity is found by the enrollment id that the terminal reported. Without one,
            // the reading is UnknownUser.
            BiometricIdentity identity = BiometricIdentity.GetByUser(reading.DeviceUserId);
            if (identity == null)
            {
                return BiometricEventResult.UnknownUser;
            }

            // A reading too far in the future takes the server time.
            DateTime now = DateTime.Now;
            // Example: the server time is 12:00. A reading stamped 12:04 keeps its own time. One
            // stamped 12:06 is past the five-minute tolerance and is recorded at 12:00. Past times
            // are never changed.
            DateTime at = reading.At > now + FutureTolerance ? now : reading.At;

            // The device purpose decides which person kind is accepted. A mismatch is Ignored with
            // an explanation, and a purpose not handled here leaves the reading Pending.
            switch (device.Purpose)
            {
                case BiometricPurpose.TimeClock:
                    if (identity.PersonKind != BiometricPersonKind.Employee)
                    {
                        message = Translator.GetString("This terminal is for employees.");
                        return BiometricEventResult.Ignored;
                    }
                    return Punch(reading, device, identity.PersonId, at, out message, out movement);

                case BiometricPurpose.Gym:
                    if (identity.PersonKind != BiometricPersonKind.Partner)
                    {
                        message = Translator.GetString("This terminal is for members.");
                        return BiometricEventResult.Ignored;
                    }
                    return GymMovement(reading, device, identity.PersonId, at, userId, out message, out movement);

                default:
                    return BiometricEventResult.Pending;
            }
        }

        private static BiometricEventResult Punch(BiometricEvent reading, BiometricDevice device, long employeeId, DateTime at,
            out string message, out BiometricMovement movement)
        {
            message = null;
            movement = null;
            // A missing or inactive punch point is a terminal setup problem, so it is reported as
            // Error. An inactive employee is only Ignored.
            PunchPoint point = PunchPoint.GetAll().FirstOrDefault(p => p.Id == device.PointId);
            if (point == null || point.IsActive == false)
            {
                message = Translator.GetString("Choose an active punch point for the terminal.");
                return BiometricEventResult.Error;
            }
            Employee employee = Employee.GetById(employeeId);
            if (employee == null || employee.IsActive == false)
            {
                message = Translator.GetString("The employee is not active.");
                return BiometricEventResult.Ignored;
            }

            // A reading right after the previous one is a repeat, not entry and exit.
            Hr.Punch last = Hr.Punch.GetForEmployee(employeeId, at.AddHours(-16), at)
                .Where(p => p.Moment <= at)
                .OrderBy(p => p.Moment)
                .ThenBy(p => p.Id)
                .LastOrDefault();
            // The previous punch is searched only in the 16 hours up to the reading. Punches after
            // it are excluded, so a retried old reading is compared with earlier ones. Example:
            // the last punch is at 08:00:30 and the reading at 08:01:10, a 40-second gap under 60,
            // so it is ignored.
            if (last != null && at - last.Moment < Debounce)
            {
                message = Translator.GetString("Repeated reading.");
                return BiometricEventResult.Ignored;
            }

            PunchDirection direction;
            // An entry-only point forces In, whatever the device's direction mode says.
            if (point.EntryOnly)
            {
                direction = PunchDirection.In;
            }
            else
            {
                switch (device.DirectionMode)
                {
                    case BiometricDirectionMode.AlwaysIn:
                        direction = PunchDirection.In;
                        break;
                    case BiometricDirectionMode.AlwaysOut:
                        direction = PunchDirection.Out;
                        break;
                    case BiometricDirectionMode.TerminalKey:
                        direction = reading.IsOutKey ? PunchDirection.Out : PunchDirection.In;
                        break;
                    // Toggle: when the last punch was In, this one is Out. When there is no punch
                    // in the 16-hour window, or the last was Out, it is In.
                    default:
                        // The most frequent: the one that toggles according to the last punch.
                        direction = last != null && last.Direction == PunchDirection.In ? PunchDirection.Out : PunchDirection.In;
                        break;
                }
            }

            // The punch is stored with the device's last IP and the Source text. The movement is
            // built only after Record returns.
            Hr.Punch.Record(employeeId, point.Id, direction, device.LastIp, Source(device, reading), null, null, at);
            movement = new BiometricMovement
            {
                Device = device,
                Reading = reading,
                PersonKind = BiometricPersonKind.Employee,
                PersonId = employeeId,
                IsExit = direction == PunchDirection.Out,
                Moment = at
            };
            message = direction == PunchDirection.In ? Translator.GetString("Entry recorded") : Translator.GetString("Exit recorded");
            return BiometricEventResult.Recorded;
        }

        private static BiometricEventResult GymMovement(BiometricEvent reading, BiometricDevice device, long partnerId, DateTime at,
            long userId, out string message, out BiometricMovement movement)
        {
            message = null;
            movement = null;
            // Status is taken for the reading's date, not today, so a retried old reading is
            // judged by that day's membership.
            MemberStatus status = GymService.GetStatus(partnerId, at.Date);
            if (status?.Partner == null || status.Partner.Deleted)
            {
                message = Translator.GetString("The member no longer exists.");
                return BiometricEventResult.Ignored;
            }

            // Same debounce as the rest: a bounce should not read as entrance and exit.
            // The last movement up to the reading on the reading's own day, so a retried old
            // reading is compared with that day's movements and not with today's.
            CheckIn last = GymService.LastMovement(partnerId, at);
            // Only a movement at or before the reading counts as a repeat. Example: last check-in
            // at 18:00:00 and reading at 18:00:45 gives 45 seconds, under 60, so it is ignored.
            if (last != null && last.At <= at && at - last.At < Debounce)
            {
                message = Translator.GetString("Repeated reading.");
                return BiometricEventResult.Ignored;
            }

            // The policy is used only in toggle mode, where IsInside decides whether this pass is
            // an exit.
            GymExitPolicy policy = GymExitPolicy.Load();
            bool exit;
            switch (device.DirectionMode)
            {
                case BiometricDirectionMode.AlwaysIn:
                    exit = false;
                    break;
                case BiometricDirectionMode.AlwaysOut:
                    exit = true;
                    break;
                case BiometricDirectionMode.TerminalKey:
                    exit = reading.IsOutKey;
                    break;
                default:
                    // Toggle mode: decided from whether the member is inside.
                    exit = GymService.IsInside(partnerId, policy, at);
                    break;
            }

            // An exit without an open entry is ignored.
            if (exit)
            {
                // In every direction mode, an exit needs a last movement that is not a check-out.
                // Otherwise it is Ignored and nothing is registered.
                if (last == null || GymService.IsCheckOut(last))
                {
                    message = Translator.GetString("The member has not entered today, or already left.");
                    return BiometricEventResult.Ignored;
                }
                GymService.RegisterCheckOut(partnerId, userId, at);
                movement = new BiometricMovement
                {
                    Device = device,
                    Reading = reading,
                    PersonKind = BiometricPersonKind.Partner,
                    PersonId = partnerId,
                    IsExit = true,
                    Moment = at
                };
                message = Translator.GetString("Exit recorded");
                return BiometricEventResult.Recorded;
            }

            // The check-in is registered even when status.MayEnter is false. The result is still
            // Recorded, but the movement carries the note from CheckInNote and the message is the
            // note stored on the inserted check-in.
            CheckIn inserted = GymService.RegisterCheckIn(status, userId, Source(device, reading), at);
            movement = new BiometricMovement
            {
                Device = device,
                Reading = reading,
                PersonKind = BiometricPersonKind.Partner,
                PersonId = partnerId,
                Moment = at,
                Note = status.MayEnter ? null : GymService.CheckInNote(status)
            };
            message = status.MayEnter ? Translator.GetString("Entry recorded") : inserted.Note;
            return BiometricEventResult.Recorded;
        }

        /// <summary>
        /// Builds the source text saved with punches and check-ins: the terminal's display name
        /// plus the name of the verification method.
        /// </summary>
        public static string Source(BiometricDevice device, BiometricEvent reading)
        {
            return string.Format(Translator.GetString("Terminal {0} ({1})"),
                device.DisplayName, VerifyModeName(reading.VerifyMode));
        }

        /// <summary>
        /// Codes 2 and 4 both read as card. Codes not listed fall back to fingerprint, the same as
        /// code 1.
        /// </summary>
        public static string VerifyModeName(int verifyMode)
        {
            switch (verifyMode)
            {
                case 0:
                    return Translator.GetString("password");
                case 1:
                    return Translator.GetString("fingerprint");
                case 2:
                case 4:
                    return Translator.GetString("card");
                case 15:
                    return Translator.GetString("face");
                default:
                    return Translator.GetString("fingerprint");
            }
        }
    }
}
