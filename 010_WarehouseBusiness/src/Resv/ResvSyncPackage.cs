using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business.Entities;

namespace Warehouse.Business.Resv
{
    /// <summary>
    /// Wire format of one resv_sync data package.
    /// The empty package (a record count of zero) carries no changes.
    /// </summary>
    public class ResvSyncPackage
    {
        /// <summary>
        /// Result of the request - "ok" or an error description.
        /// </summary>
        public string status { get; set; } = "ok";

        /// <summary>
        /// Ignored in JSON so the flag is never sent, only worked out from the lists.
        /// </summary>
        [JsonIgnore]
        public bool IsEmpty
        {
            get
            {
                // Status, Skipped and SkippedKeys are left out of the test, so a package carrying
                // only those still counts as empty.
                return Resources.Count == 0 && Schedules.Count == 0 && Memberships.Count == 0 &&
                    Passes.Count == 0 && Bookings.Count == 0 && FolioCharges.Count == 0 && Checkins.Count == 0 &&
                    DeletedSchedules.Count == 0 && DeletedFolioCharges.Count == 0 &&
                    Equipment.Count == 0 && Exercises.Count == 0 && MemberPhotos.Count == 0 &&
                    Programs.Count == 0 && DeletedPrograms.Count == 0;
            }
        }

        public List<ResvResourceSync> Resources { get; set; } = new List<ResvResourceSync>();
        public List<ResvScheduleSync> Schedules { get; set; } = new List<ResvScheduleSync>();
        public List<ResvMembershipSync> Memberships { get; set; } = new List<ResvMembershipSync>();
        public List<ResvPassSync> Passes { get; set; } = new List<ResvPassSync>();
        public List<ResvBookingSync> Bookings { get; set; } = new List<ResvBookingSync>();
        public List<ResvFolioChargeSync> FolioCharges { get; set; } = new List<ResvFolioChargeSync>();
        public List<ResvCheckinSync> Checkins { get; set; } = new List<ResvCheckinSync>();
        public List<ResvEquipmentSync> Equipment { get; set; } = new List<ResvEquipmentSync>();
        public List<ResvExerciseSync> Exercises { get; set; } = new List<ResvExerciseSync>();
        public List<ResvMemberPhotoSync> MemberPhotos { get; set; } = new List<ResvMemberPhotoSync>();

        /// <summary>
        /// Training plans, with the routines in them.
        /// </summary>
        public List<ResvProgramSync> Programs { get; set; } = new List<ResvProgramSync>();
        /// <summary>
        /// Removed training plans.
        /// </summary>
        public List<ResvProgramSync> DeletedPrograms { get; set; } = new List<ResvProgramSync>();

        // Soft deletions.
        public List<ResvScheduleSync> DeletedSchedules { get; set; } = new List<ResvScheduleSync>();
        /// <summary>
        /// Deleted rows travel in the same row shape, so their Key finds the row to remove.
        /// </summary>
        public List<ResvFolioChargeSync> DeletedFolioCharges { get; set; } = new List<ResvFolioChargeSync>();

        /// <summary>
        /// Human-readable identifiers of the rows the applying device kept instead of
        /// taking the incoming version.
        /// </summary>
        public List<string> Skipped { get; set; } = new List<string>();
        /// <summary>
        /// The same rows, as changelog keys - see <see cref="ResvSyncMerge.Forget"/>.
        /// </summary>
        public List<string> SkippedKeys { get; set; } = new List<string>();
    }

    /// <summary>
    /// One row of resv_Resource, keyed by its device-independent identity.
    /// </summary>
    public class ResvResourceSync
    {
        /// <summary>
        /// Code alone is the identity; see Key.
        /// </summary>
        public string Code { get; set; }
        public string Name { get; set; }
        public int Kind { get; set; }
        public int Capacity { get; set; }
        public string LocationCode { get; set; }
        public string EmployeeCode { get; set; }
        public string Color { get; set; }
        public int Ordinal { get; set; }
        public string Note { get; set; }
        public bool IsActive { get; set; }
        public double CommissionPercent { get; set; }
        public int CleanState { get; set; }

        /// <summary>
        /// A null code gives an empty key instead of null, so dictionary lookups never get a null
        /// key.
        /// </summary>
        [JsonIgnore]
        public string Key { get { return Code ?? string.Empty; } }

        /// <summary>
        /// The joined form of every synced field is what the sync state compares, so a change to
        /// any field here makes the row count as changed; Key is not joined again because Code is
        /// already in it.
        /// </summary>
        public string Canon()
        {
            return ResvSync.Join(Code, Name, Kind, Capacity, LocationCode, EmployeeCode, Color,
                Ordinal, Note, IsActive, CommissionPercent, CleanState);
        }
    }

    /// <summary>
    /// One row of resv_Schedule. A schedule repeats weekly, so its identity is the resource,
    /// the item, the weekday and the start.
    /// </summary>
    public class ResvScheduleSync
    {
        public string ResourceCode { get; set; }
        public string ItemCode { get; set; }
        /// <summary>
        /// The .NET DayOfWeek value, 0..6 from sunday. The index is part of the identity
        /// of a weekly schedule, so it is sent as is and never renumbered.
        /// </summary>
        public int DayOfWeek { get; set; }
        /// <summary>
        /// Minutes from midnight, so a 7:30 start is 450.
        /// </summary>
        public int StartMinutes { get; set; }
        public int DurationMinutes { get; set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// Duration and IsActive are not part of the identity; changing them changes the same
        /// schedule row, while changing the start makes a new one.
        /// </summary>
        [JsonIgnore]
        public string Key { get { return ResvSync.Join(ResourceCode, ItemCode, DayOfWeek, StartMinutes); } }

        public string Canon()
        {
            // Key already holds the identity fields, so the canon adds only what can change.
            return ResvSync.Join(Key, DurationMinutes, IsActive);
        }
    }

    /// <summary>
    /// A membership card of a partner for one item, with dates sent as strings.
    /// </summary>
    public class ResvMembershipSync
    {
        public string PartnerCode { get; set; }
        public string ItemCode { get; set; }
        public int Periodicity { get; set; }
        public string StartDate { get; set; }
        public string PaidThrough { get; set; }
        public int Status { get; set; }
        public string Note { get; set; }
        public string UserCode { get; set; }
        public string CreatedAt { get; set; }
        public string FrozenAt { get; set; }

        // Created-at keeps two cards of one kind, months apart, as two rows.
        [JsonIgnore]
        public string Key { get { return ResvSync.Join(PartnerCode, ItemCode, CreatedAt); } }

        public string Canon()
        {
            // UserCode is not in the canon, so a change of the user alone is not sent as a change.
            return ResvSync.Join(PartnerCode, ItemCode, Periodicity, StartDate, PaidThrough, Status,
                Note, CreatedAt, FrozenAt);
        }
    }

    /// <summary>
    /// A session pass; UsedSessions counts down the TotalSessions bought.
    /// </summary>
    public class ResvPassSync
    {
        public string PartnerCode { get; set; }
        public string ItemCode { get; set; }
        public int TotalSessions { get; set; }
        public int UsedSessions { get; set; }
        public string PurchasedAt { get; set; }
        public string ExpiresAt { get; set; }
        public int Status { get; set; }
        public bool Charged { get; set; }
        public string UserCode { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// The purchase moment separates two passes of one item bought by the same partner.
        /// </summary>
        [JsonIgnore]
        public string Key { get { return ResvSync.Join(PartnerCode, ItemCode, PurchasedAt); } }

        public string Canon()
        {
            // UserCode is not compared, as with memberships.
            return ResvSync.Join(Key, TotalSessions, UsedSessions, ExpiresAt, Status, Charged, Note);
        }
    }

    /// <summary>
    /// A booking with its lines nested, so header and lines travel and compare as one record.
    /// </summary>
    public class ResvBookingSync
    {
        public string Code { get; set; }
        public string PartnerCode { get; set; }
        public int Kind { get; set; }
        public int Status { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public int Persons { get; set; }
        public bool Charged { get; set; }
        public double AdvanceAmount { get; set; }
        public string Note { get; set; }
        public string UserCode { get; set; }
        public string CreatedAt { get; set; }
        public string ModifiedAt { get; set; }
        public List<ResvBookingLineSync> Lines { get; set; } = new List<ResvBookingLineSync>();

        // By partner, the creation instant and the code.
        [JsonIgnore]
        public string Key { get { return ResvSync.Join(PartnerCode, CreatedAt, Code); } }

        public string Canon()
        {
            // Lines are folded in by their order, so the same lines in a different order read as a
            // changed booking; ModifiedAt and UserCode are not compared.
            return ResvSync.Join(Code, PartnerCode, Kind, Status, StartDate, EndDate, Persons, Charged,
                AdvanceAmount, Note, CreatedAt, string.Join("|", Lines.Select(l => l.Canon())));
        }
    }

    /// <summary>
    /// A line has no Key of its own; it is only identified through its booking.
    /// </summary>
    public class ResvBookingLineSync
    {
        public string ResourceCode { get; set; }
        public string ItemCode { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public double Qty { get; set; }
        public double Price { get; set; }
        public string Note { get; set; }

        public string Canon()
        {
            return ResvSync.Join(ResourceCode, ItemCode, StartDate, EndDate, Qty, Price, Note);
        }
    }

    /// <summary>
    /// A charge posted against a booking, tied to it by the booking's key rather than a local id.
    /// </summary>
    public class ResvFolioChargeSync
    {
        public string BookingKey { get; set; }
        public string ItemCode { get; set; }
        public double Qty { get; set; }
        public double Price { get; set; }
        public string At { get; set; }
        public string UserCode { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// Booking, moment and item make the identity, so two charges of the same item at the same
        /// moment are one row.
        /// </summary>
        [JsonIgnore]
        public string Key { get { return ResvSync.Join(BookingKey, At, ItemCode); } }

        /// <summary>
        /// Key already holds the identity, so only the amounts and the note are added.
        /// </summary>
        public string Canon()
        {
            return ResvSync.Join(Key, Qty, Price, Note);
        }
    }

    /// <summary>
    /// One row of resv_Checkin - an arrival at the door. Identified by who, when and
    /// whether it closed a visit, so the same moment recorded twice is the same row.
    /// </summary>
    public class ResvCheckinSync
    {
        /// <summary>
        /// Check-ins have no canon and no entry in the sync state, so a row is only added, never
        /// compared for changes.
        /// </summary>
        public string PartnerCode { get; set; }
        /// <summary>
        /// Moment of the check-in.
        /// </summary>
        public string At { get; set; }
        /// <summary>
        /// The membership used is named by item and creation moment, matching the membership Key.
        /// </summary>
        public string MembershipItemCode { get; set; }
        public string MembershipCreatedAt { get; set; }
        public string UserCode { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// Whether the note marks a check-out is part of the identity, so an arrival and a leaving
        /// at the same moment stay two rows.
        /// </summary>
        [JsonIgnore]
        public string Key { get { return ResvSync.Join(PartnerCode, At, ResvSync.IsCheckOutNote(Note)); } }
    }

    /// <summary>
    /// A photo and its storage form.
    /// </summary>
    public class ResvPhoto
    {
        /// <summary>
        /// Photo bytes.
        /// </summary>
        public byte[] Data { get; set; }
        /// <summary>
        /// Storage form of the photo.
        /// </summary>
        public string Type { get; set; }
    }

    /// <summary>
    /// One row of resv_Equipment, identified by its public token.
    /// </summary>
    public class ResvEquipmentSync : IResvPhotoRow
    {
        /// <summary>
        /// The token alone is the identity; see Key.
        /// </summary>
        public string PublicToken { get; set; }
        public string Name { get; set; }
        public string TypeKey { get; set; }
        public string Zone { get; set; }
        public int Status { get; set; }
        public string StatusNote { get; set; }
        public string StatusAt { get; set; }
        public string Note { get; set; }
        public int SortOrder { get; set; }
        public bool IsActive { get; set; }
        public string CreatedAt { get; set; }
        /// <summary>
        /// Content identity of the photo.
        /// </summary>
        public string PhotoHash { get; set; }
        /// <summary>
        /// Bytes travel only alongside PhotoHash; the canon compares the hash, so unchanged photo
        /// bytes are not a change.
        /// </summary>
        public byte[] Photo { get; set; }
        public string PhotoType { get; set; }
        /// <summary>
        /// Local database id, never serialized.
        /// </summary>
        [JsonIgnore]
        public long LocalId { get; set; }

        [JsonIgnore]
        public string Key { get { return PublicToken ?? string.Empty; } }

        /// <summary>
        /// PhotoHash stands in for the photo bytes, so a new photo is a change and resending the
        /// same one is not.
        /// </summary>
        public string Canon()
        {
            return ResvSync.Join(PublicToken, Name, TypeKey, Zone, Status, StatusNote, StatusAt,
                Note, SortOrder, IsActive, PhotoHash);
        }
    }

    /// <summary>
    /// One row of resv_Exercise. Identified by seed, else by its own stamp.
    /// </summary>
    public class ResvExerciseSync : IResvPhotoRow
    {
        /// <summary>
        /// A seeded exercise is matched by its seed on every device; otherwise its creation moment
        /// is used.
        /// </summary>
        public string SeedKey { get; set; }
        public string Name { get; set; }
        public string MuscleGroup { get; set; }
        public string SecondaryMuscles { get; set; }
        public string EquipmentTypeKey { get; set; }
        public int MeasureKind { get; set; }
        public string DefaultUnit { get; set; }
        public int Level { get; set; }
        public string Instructions { get; set; }
        public string VideoUrl { get; set; }
        public bool IsActive { get; set; }
        public string CreatedAt { get; set; }
        /// <summary>
        /// Content identity; see ResvEquipmentSync.PhotoHash.
        /// </summary>
        public string PhotoHash { get; set; }
        public byte[] Photo { get; set; }
        public string PhotoType { get; set; }
        [JsonIgnore]
        public long LocalId { get; set; }

        [JsonIgnore]
        public string Key
        {
            get
            {
                // The prefixes keep a seed key from ever equalling a creation moment.
                if (!string.IsNullOrEmpty(SeedKey))
                    return "seed:" + SeedKey;
                return "at:" + CreatedAt;
            }
        }

        /// <summary>
        /// Photo bytes are compared through PhotoHash, as for equipment.
        /// </summary>
        public string Canon()
        {
            return ResvSync.Join(Key, Name, MuscleGroup,
                SecondaryMuscles, EquipmentTypeKey, MeasureKind, DefaultUnit, Level,
                Instructions, VideoUrl, IsActive, PhotoHash);
        }
    }

    /// <summary>
    /// A member's picture, keyed by the partner.
    /// </summary>
    public class ResvMemberPhotoSync : IResvPhotoRow
    {
        /// <summary>
        /// One photo per partner, since the partner code is the whole identity.
        /// </summary>
        public string PartnerCode { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string PhotoHash { get; set; }
        public byte[] Photo { get; set; }
        public string PhotoType { get; set; }
        [JsonIgnore]
        public long LocalId { get; set; }

        [JsonIgnore]
        public string Key { get { return PartnerCode ?? string.Empty; } }

        /// <summary>
        /// Only the hash is compared, so a change of Width or Height alone is not seen as a change.
        /// </summary>
        public string Canon()
        {
            return ResvSync.Join(PartnerCode, PhotoHash);
        }
    }

    /// <summary>
    /// A training plan of a member, with its routines.
    /// </summary>
    public class ResvProgramSync
    {
        /// <summary>
        /// A null partner code becomes empty so the key still joins.
        /// </summary>
        public string PartnerCode { get; set; }
        public string TrainerCode { get; set; }
        public string Name { get; set; }
        public int Weeks { get; set; }
        public int DaysPerWeek { get; set; }
        public string StartDate { get; set; }
        public int Status { get; set; }
        public string Note { get; set; }
        public string CreatedAt { get; set; }
        public List<ResvRoutineSync> Routines { get; set; } = new List<ResvRoutineSync>();

        // CreatedAt disambiguates two plans of one member drawn the same day.
        [JsonIgnore]
        public string Key { get { return ResvSync.Join(PartnerCode ?? string.Empty, CreatedAt); } }

        public string Canon()
        {
            // Routines are folded in order with their own separators, so reordering them is a
            // change.
            return ResvSync.Join(Key, Name, Weeks, DaysPerWeek, StartDate, Status, Note, string.Join("|", Routines.Select(r => r.Canon())));
        }
    }

    public class ResvRoutineSync
    {
        /// <summary>
        /// Week and Day place the routine in the plan, within Weeks and DaysPerWeek.
        /// </summary>
        public int Week { get; set; }
        public int Day { get; set; }
        public string Title { get; set; }
        public string PlannedDate { get; set; }
        public string Note { get; set; }
        public int SortOrder { get; set; }
        public List<ResvRoutineExerciseSync> Exercises { get; set; } = new List<ResvRoutineExerciseSync>();

        public string Canon()
        {
            // Exercises use "^" and their sets "~", so each level of nesting has its own separator
            // apart from "|".
            return ResvSync.Join(Week, Day, Title, PlannedDate, Note, SortOrder, string.Join("^", Exercises.Select(e => e.Canon())));
        }
    }

    public class ResvRoutineExerciseSync
    {
        // The exercise travels under its device-independent key.
        public string ExerciseKey { get; set; }
        /// <summary>
        /// Exercises with the same group number are grouped together within the routine.
        /// </summary>
        public int GroupNo { get; set; }
        public string Setup { get; set; }
        public string Unit { get; set; }
        public int RestSec { get; set; }
        public string Note { get; set; }
        public List<ResvRoutineSetSync> Sets { get; set; } = new List<ResvRoutineSetSync>();

        public string Canon()
        {
            return ResvSync.Join(ExerciseKey, GroupNo, Setup, Unit, RestSec, Note, string.Join("~", Sets.Select(x => x.Canon())));
        }
    }

    public class ResvRoutineSetSync
    {
        /// <summary>
        /// Nullable measures go into the canon as they are, so an unset value and a zero stay
        /// apart.
        /// </summary>
        public int Kind { get; set; }
        public double? Weight { get; set; }
        public int? RepsMin { get; set; }
        public int? RepsMax { get; set; }
        public int? DurationSec { get; set; }
        public double? DistanceM { get; set; }

        public string Canon()
        {
            return ResvSync.Join(Kind, Weight, RepsMin, RepsMax, DurationSec, DistanceM);
        }
    }

    /// <summary>
    /// What a producing device wants from its host's export.
    /// </summary>
    public class ResvExportRequest
    {
        /// <summary>
        /// Photos the requester already stores, by the row's key, with their hashes.
        /// </summary>
        public Dictionary<string, string> PhotoHashes { get; set; }
    }

    /// <summary>
    /// The outcome of one device's side of a sync exchange.
    /// </summary>
    public class ResvSyncMerge
    {
        /// <summary>
        /// Removes the skipped rows, given by their changelog keys, from the state to store.
        /// </summary>
        public void Forget(IEnumerable<string> skippedKeys)
        {
            // A null list is treated as empty, so nothing is forgotten.
            foreach (string key in skippedKeys ?? Enumerable.Empty<string>())
            {
                // A key is the list name, the record separator character, then the row identity,
                // as in "Bookings" + separator + booking key; keys without a separator are
                // skipped.
                int separator = key.IndexOf('\u001e');
                if (separator < 0)
                    continue;
                // Everything after the first separator is the identity, so the identity may
                // contain the separator again.
                string identity = key.Substring(separator + 1);
                // Unknown names fall through, so those entries stay in the state.
                switch (key.Substring(0, separator))
                {
                    case "Resources": NewState.Resources.Remove(identity); break;
                    case "Schedules": NewState.Schedules.Remove(identity); break;
                    case "Memberships": NewState.Memberships.Remove(identity); break;
                    case "Passes": NewState.Passes.Remove(identity); break;
                    case "Bookings": NewState.Bookings.Remove(identity); break;
                    case "FolioCharges": NewState.FolioCharges.Remove(identity); break;
                    case "Equipment": NewState.Equipment.Remove(identity); break;
                    case "Exercises": NewState.Exercises.Remove(identity); break;
                    case "MemberPhotos": NewState.MemberPhotos.Remove(identity); break;
                    case "Programs": NewState.Programs.Remove(identity); break;
                }
            }
        }

        /// <summary>
        /// What this device hands over as its upload.
        /// </summary>
        public ResvSyncPackage ToPush { get; } = new ResvSyncPackage();

        /// <summary>
        /// What is to be imported here.
        /// </summary>
        public ResvSyncPackage ToApply { get; } = new ResvSyncPackage();

        /// <summary>
        /// The state to store after the exchange.
        /// </summary>
        public ResvSyncState NewState { get; } = new ResvSyncState();
    }

    /// <summary>
    /// What this device already holds, so its next request transfers only the records
    /// that changed since the previous one. Stored in one CustomConfig record as one
    /// JSON object.
    /// </summary>
    public class ResvSyncState
    {
        private const string Category = "resvsync";

        /// <summary>
        /// A missing record, empty data or unreadable JSON all give an empty state, so the next
        /// exchange sends everything again.
        /// </summary>
        public static ResvSyncState Load()
        {
            CustomConfig config = Find();
            if (config?.Data == null)
                return new ResvSyncState();
            try
            {
                ResvSyncState state = JsonConvert.DeserializeObject<ResvSyncState>(Encoding.UTF8.GetString(config.Data)) ?? new ResvSyncState();
                // JSON holding null for a dictionary would leave it null; each is replaced so
                // callers never meet a null map.
                state.Resources ??= new Dictionary<string, string>();
                state.Schedules ??= new Dictionary<string, string>();
                state.Memberships ??= new Dictionary<string, string>();
                state.Passes ??= new Dictionary<string, string>();
                state.Bookings ??= new Dictionary<string, string>();
                state.FolioCharges ??= new Dictionary<string, string>();
                state.Equipment ??= new Dictionary<string, string>();
                state.Exercises ??= new Dictionary<string, string>();
                state.MemberPhotos ??= new Dictionary<string, string>();
                state.Programs ??= new Dictionary<string, string>();
                return state;
            }
            catch (JsonException)
            {
                return new ResvSyncState();
            }
        }

        public void Save()
        {
            // The first save creates the record with an empty profile, key and subkey, the same
            // values Find searches by, so later loads find it.
            CustomConfig config = Find() ?? new CustomConfig { Category = Category, Profile = string.Empty, Key = string.Empty, SubKey = string.Empty, Format = "json" };
            config.Data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
            config.CommitChanges();
        }

        private static CustomConfig Find()
        {
            // Only the first matching record is used if there are several.
            List<CustomConfig> existing = CustomConfig.Get(Category, string.Empty, string.Empty, string.Empty);
            return existing.Count > 0 ? existing[0] : null;
        }

        /// <summary>
        /// Each map goes from a row Key to that row's Canon as last exchanged; a different canon
        /// means the row changed.
        /// </summary>
        public Dictionary<string, string> Resources { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Schedules { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Memberships { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Passes { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Bookings { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> FolioCharges { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Equipment { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Exercises { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> MemberPhotos { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Programs { get; set; } = new Dictionary<string, string>();
    }
}
