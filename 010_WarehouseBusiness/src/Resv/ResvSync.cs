/*
 * Synchronises this device's reservation and gym data with a peer through JSON packages that name
 * every related record by a code or other natural key instead of a local id. Export reads the
 * local tables into a ResvSyncPackage. Merge compares a local and a remote package against the
 * per-row stamps stored after the last exchange, and splits the rows into what to push, what to
 * apply and the new state. ImportWithReport writes an applied package back inside one
 * DbTransaction and logs the rows it cannot resolve. Rows carry a SHA-1 hash of their photo, and
 * the bytes are attached only where the other side lacks that hash, within a per-round byte
 * budget. Keys and stamps are built with Join and the second-precision DateFormat, so the same
 * record gives the same strings on every machine.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Resv {

    /// <summary>
    /// Builds and applies sync packages: exports the local Resv database into a portable
    /// package (natural keys only — partners by code, resources by code, items by code,
    /// users by code), and folds a remote package into the local tables.
    /// </summary>
    public static class ResvSync {

        /// <summary>Past window: bookings older than this are not exported (see CrossSync.md).</summary>
        public const int BookingWindowDays = 60;

        /// <summary>Past window for attendance history.</summary>
        public const int CheckinWindowDays = 31;

        /// <summary>
        /// Fixed-width, most-significant-first layout: two stamps in this format compare with
        /// string.CompareOrdinal in the same order as the instants they stand for, which the
        /// booking, membership and equipment-status merges rely on. Parse accepts only this exact
        /// layout, so a stamp written any other way throws on import.
        /// </summary>
        const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>Separates composite key values — never occurs in real data.</summary>
        public const char TableSeparator = '\u001E';

        /// <summary>Upper bound on photo bytes carried in one exchange round. Photos ride separately from the
        /// JSON table; while the budget is untouched any photo is accepted, so no single image is ever refused
        /// for its own size.</summary>
        public const long PhotoBudgetBytes = 3L * 1024 * 1024;

        /// <summary>JSON of exported rows limited to the inclusive date range, for pushing to the server.</summary>
        public static string ExportJson(DateTime now) {
            // Serializes the package as Export built it, with photo hashes on the rows but no
            // photo bytes attached.
            return JsonConvert.SerializeObject(Export(now));
        }

        /// <summary>
        /// JSON export, honouring the client's declared state (see <see cref="ResvExportRequest"/>): a row whose
        /// PHOTO the client already holds — its hash matches — is sent WITHOUT the bytes, and the rest carry at
        /// most <see cref="PhotoBudgetBytes"/>. An empty or unreadable request degrades to a full export, which is
        /// how old clients keep working.
        /// </summary>
        public static string ExportJson(DateTime now, string requestJson) {
            // Stays null for a blank or malformed request; a JsonException is swallowed, so a bad
            // request never fails the export itself.
            ResvExportRequest request = null;
            if (!string.IsNullOrWhiteSpace(requestJson))
                try {
                    request = JsonConvert.DeserializeObject<ResvExportRequest>(requestJson);
                } catch (JsonException) { }

            // The package is built in full first, with hashes only; bytes are added afterwards per
            // row.
            ResvSyncPackage package = Export(now);

            // Bytes are attached only when the request lists hashes; with no request, or one
            // without PhotoHashes, the package goes out with photo hashes but no bytes.
            if (request?.PhotoHashes != null) {
                // One budget is shared by the three tables in this order, so equipment photos are
                // served first and member photos get whatever room is left.
                long budget = PhotoBudgetBytes;
                AttachPhotos(package.Equipment, "Equipment", request.PhotoHashes, ref budget);
                AttachPhotos(package.Exercises, "Exercises", request.PhotoHashes, ref budget);
                AttachPhotos(package.MemberPhotos, "MemberPhotos", request.PhotoHashes, ref budget);
            }

            return JsonConvert.SerializeObject(package);
        }

        /// <summary>The request a device sends: the photo hash of every row state it holds locally.</summary>
        public static string ExportRequestJson(ResvSyncPackage local) {
            // Each key is the table name, TableSeparator and the row key, the same shape
            // AttachPhotos looks up, so a hash listed here suppresses the bytes of exactly that
            // row on the exporting side.
            Dictionary<string, string> hashes = new Dictionary<string, string>();
            void Add(IEnumerable<IResvPhotoRow> rows, string table) {
                // Rows with an empty hash hold no photo and are left out; if two rows share a
                // composite key, the later one's hash replaces the earlier one.
                foreach (IResvPhotoRow row in rows.Where(r => !string.IsNullOrEmpty(r.PhotoHash)))
                    hashes[table + TableSeparator + row.Key] = row.PhotoHash;
            }
            Add(local.Equipment, "Equipment");
            Add(local.Exercises, "Exercises");
            Add(local.MemberPhotos, "MemberPhotos");

            return JsonConvert.SerializeObject(new ResvExportRequest {PhotoHashes = hashes});
        }

        /// <summary>Attaches row photos the client does not already hold, until the budget is spent.</summary>
        static void AttachPhotos<T>(List<T> rows, string table, Dictionary<string, string> theirs, ref long budget) where T : IResvPhotoRow {
            foreach (T row in rows) {
                if (string.IsNullOrEmpty(row.PhotoHash))
                    continue;

                // The bytes are skipped only when the client holds this exact hash; a missing
                // entry or a different hash means the bytes are sent.
                if (theirs.TryGetValue(table + TableSeparator + row.Key, out string held) && held == row.PhotoHash)
                    continue;

                // The bytes are read from the database again by the row's local id; Export kept
                // only the hash.
                ResvPhoto photo = LoadPhoto(table, row.LocalId);
                // A photo that no longer exists, or that does not fit the remaining budget, leaves
                // the row with its hash but no bytes.
                if (photo != null && Fits(photo, ref budget)) {
                    row.Photo = photo.Data;
                    row.PhotoType = photo.Type;
                }
            }
        }

        /// <summary>
        /// The budget starts at 3 MiB (3145728 bytes) and may go negative. Example: photos of 1 MiB
        /// then 2.5 MiB. The first passes and leaves 2097152. The second is larger than that and
        /// the budget is no longer full, so it is refused. A 5 MiB photo arriving first passes
        /// because the budget is untouched; it drives the budget below zero, and every later photo
        /// is refused.
        /// </summary>
        static bool Fits(ResvPhoto photo, ref long budget) {
            // A photo larger than the WHOLE budget would never travel at all, so one is always let through
            // while the budget is still untouched.
            if (budget < photo.Data.Length && budget < PhotoBudgetBytes)
                return false;

            // The size is deducted only when the photo is accepted, so a refused photo leaves room
            // for smaller ones that follow it.
            budget -= photo.Data.Length;
            return true;
        }

        /// <summary>Exports bookings from BookingWindowDays and check-ins from CheckinWindowDays before today's
        /// midnight onwards, together with all current records.</summary>
        public static ResvSyncPackage Export(DateTime now) {
            ResvSyncPackage package = new ResvSyncPackage();

            // Resources, schedules, memberships and passes are exported in full; only bookings and
            // check-ins are limited by date.
            List<Resource> resources = Resource.GetAll().ToList();
            List<ClassSchedule> schedules = ClassSchedule.GetAll().ToList();
            List<Membership> memberships = Membership.GetAll().ToList();
            List<SessionPass> passes = SessionPass.GetAll().ToList();

            // Example: whatever the hour of now, bookingFrom is midnight 60 days before today. The
            // upper bound is the last date DateTime can represent, so future bookings are all
            // included.
            DateTime bookingFrom = now.Date.AddDays(-BookingWindowDays);
            List<Booking> bookings = Booking.GetInRange(bookingFrom, DateTime.MaxValue.Date).ToList();
            // Check-ins use the shorter 31-day window, counted from the same midnight.
            List<CheckIn> checkins = CheckIn.GetInRange(now.Date.AddDays(-CheckinWindowDays), DateTime.MaxValue.Date).ToList();

            // Catalogue & routines travel even with no operational rows — ExportGymCatalogue returns a
            // complete, empty-safe package on its own, so bailing out before running it would silently
            // stall exercise/program sync on every device forever.
            if (resources.Count == 0 && schedules.Count == 0 && memberships.Count == 0 && passes.Count == 0
                    && bookings.Count == 0 && checkins.Count == 0) {
                // ExportPrograms resolves exercise keys from package.Exercises, so the catalogue
                // must be exported first. No member photo rows are produced on this early path.
                ExportGymCatalogue(package);
                ExportPrograms(package, new CodeLookup());
                return package;
            }

            // One lookup serves the whole export, so the partner, user and location tables are
            // each loaded once and every item code is cached after its first query.
            CodeLookup codes = new CodeLookup();

            // A resource without a code has no identity on another machine and is left out. A
            // location or employee without a code travels as null.
            foreach (Resource resource in resources.Where(r => !string.IsNullOrEmpty(r.Code)))
                package.Resources.Add(new ResvResourceSync {
                    Code = resource.Code,
                    Name = resource.Name,
                    Kind = (int) resource.Kind,
                    Capacity = resource.Capacity,
                    LocationCode = resource.LocationId.HasValue ? codes.LocationCode(resource.LocationId.Value) : null,
                    EmployeeCode = resource.EmployeeId.HasValue ? codes.UserCode(resource.EmployeeId.Value) : null,
                    Color = resource.Color,
                    Ordinal = resource.Ordinal,
                    Note = resource.Note,
                    IsActive = resource.IsActive,
                    CommissionPercent = resource.CommissionPercent,
                    CleanState = resource.CleanState
                });

            // Same filter as above, so a schedule or booking line that points at a resource
            // without a code finds no entry here.
            Dictionary<long, string> resourceCodes = new Dictionary<long, string>();
            foreach (Resource resource in resources.Where(r => !string.IsNullOrEmpty(r.Code)))
                resourceCodes[resource.Id] = resource.Code;

            foreach (ClassSchedule schedule in schedules) {
                string item = codes.ItemCode(schedule.ItemId);
                // A schedule is dropped when either its resource or its item has no code, because
                // both are part of its key.
                if (!resourceCodes.TryGetValue(schedule.ResourceId, out string resource) || string.IsNullOrEmpty(item))
                    continue;

                package.Schedules.Add(new ResvScheduleSync {
                    ResourceCode = resource,
                    ItemCode = item,
                    DayOfWeek = schedule.DayOfWeek,
                    StartMinutes = schedule.StartMinutes,
                    DurationMinutes = schedule.DurationMinutes,
                    IsActive = schedule.IsActive
                });
            }

            // Indexed by local membership id so the check-in loop below can replace a check-in's
            // membership id with that membership's natural key.
            Dictionary<long, ResvMembershipSync> membershipRows = new Dictionary<long, ResvMembershipSync>();
            foreach (Membership membership in memberships) {
                string partner = codes.PartnerCode(membership.PartnerId);
                string item = codes.ItemCode(membership.ItemId);
                // Partner and item codes are part of the membership key, so a row missing either
                // is left out. Check-ins that refer to such a membership then travel without a
                // membership reference.
                if (string.IsNullOrEmpty(partner) || string.IsNullOrEmpty(item)) continue;

                ResvMembershipSync row = new ResvMembershipSync {
                    PartnerCode = partner,
                    ItemCode = item,
                    Periodicity = (int) membership.Periodicity,
                    StartDate = Format(membership.StartDate),
                    PaidThrough = Format(membership.PaidThrough),
                    Status = (int) membership.Status,
                    Note = membership.Note,
                    UserCode = codes.UserCode(membership.UserId),
                    CreatedAt = Format(membership.CreatedAt),
                    FrozenAt = Format(membership.FrozenAt)
                };
                membershipRows[membership.Id] = row;
                package.Memberships.Add(row);
            }

            foreach (SessionPass pass in passes) {
                string partner = codes.PartnerCode(pass.PartnerId);
                string item = codes.ItemCode(pass.ItemId);
                // Passes follow the same rule: no partner or item code, no row.
                if (string.IsNullOrEmpty(partner) || string.IsNullOrEmpty(item)) continue;

                package.Passes.Add(new ResvPassSync {
                    PartnerCode = partner,
                    ItemCode = item,
                    TotalSessions = pass.TotalSessions,
                    UsedSessions = pass.UsedSessions,
                    PurchasedAt = Format(pass.PurchasedAt),
                    ExpiresAt = Format(pass.ExpiresAt),
                    Status = (int) pass.Status,
                    Charged = pass.SaleId.HasValue,
                    UserCode = codes.UserCode(pass.UserId),
                    Note = pass.Note
                });
            }

            // Lines are fetched once for the whole window and grouped by booking id, rather than
            // with one query per booking.
            Dictionary<long, List<BookingLine>> lines = BookingLine.GetInRange(bookingFrom, DateTime.MaxValue.Date)
                .GroupBy(l => l.BookingId).ToDictionary(g => g.Key, g => g.ToList());

            foreach (Booking booking in bookings) {
                string partner = codes.PartnerCode(booking.PartnerId);
                if (string.IsNullOrEmpty(partner)) continue;

                // A booking in the window whose lines all fall outside it is absent from the
                // grouped map, so its lines are loaded for that booking alone.
                if (!lines.TryGetValue(booking.Id, out List<BookingLine> bookingLines))
                    bookingLines = BookingLine.GetForBooking(booking.Id).ToList();

                // Charged only records whether a local sale id exists; the sale id itself never
                // travels.
                ResvBookingSync row = new ResvBookingSync {
                    Code = booking.Code,
                    PartnerCode = partner,
                    Kind = (int) booking.Kind,
                    Status = (int) booking.Status,
                    StartDate = Format(booking.StartDate),
                    EndDate = Format(booking.EndDate),
                    Persons = booking.Persons,
                    Charged = booking.SaleId.HasValue,
                    AdvanceAmount = booking.AdvanceAmount,
                    Note = booking.Note,
                    UserCode = codes.UserCode(booking.UserId),
                    CreatedAt = Format(booking.CreatedAt),
                    ModifiedAt = Format(booking.ModifiedAt)
                };

                // Lines are sorted by start and then local id, so the concatenated Canon, and with
                // it the booking hash, does not depend on the order the database returns them in.
                foreach (BookingLine line in bookingLines.OrderBy(l => l.StartDate).ThenBy(l => l.Id))
                    row.Lines.Add(new ResvBookingLineSync {
                        ResourceCode = resourceCodes.TryGetValue(line.ResourceId, out string resourceCode) ? resourceCode : null,
                        ItemCode = codes.ItemCode(line.ItemId),
                        StartDate = Format(line.StartDate),
                        EndDate = Format(line.EndDate),
                        Qty = line.Qty,
                        Price = line.Price,
                        Note = line.Note
                    });

                package.Bookings.Add(row);

                // Folio charges are exported only for stays. A charge whose item has no code is
                // dropped, and each charge refers to its booking through row.Key, not a local id.
                if (booking.Kind == BookingKind.Stay)
                    foreach (FolioCharge charge in FolioCharge.GetForBooking(booking.Id)) {
                        string item = codes.ItemCode(charge.ItemId);
                        if (string.IsNullOrEmpty(item)) continue;

                        package.FolioCharges.Add(new ResvFolioChargeSync {
                            BookingKey = row.Key,
                            ItemCode = item,
                            Qty = charge.Qty,
                            Price = charge.Price,
                            At = Format(charge.At),
                            UserCode = codes.UserCode(charge.UserId),
                            Note = charge.Note
                        });
                    }
            }

            foreach (CheckIn checkin in checkins) {
                string partner = codes.PartnerCode(checkin.PartnerId);
                if (string.IsNullOrEmpty(partner)) continue;

                // The membership reference resolves only to a membership exported above. Otherwise
                // MembershipItemCode and MembershipCreatedAt stay null and the check-in travels
                // without a source.
                ResvMembershipSync membership = checkin.MembershipId.HasValue
                    && membershipRows.TryGetValue(checkin.MembershipId.Value, out ResvMembershipSync found) ? found : null;

                package.Checkins.Add(new ResvCheckinSync {
                    PartnerCode = partner,
                    At = Format(checkin.At),
                    MembershipItemCode = membership?.ItemCode,
                    MembershipCreatedAt = membership?.CreatedAt,
                    UserCode = codes.UserCode(checkin.UserId),
                    Note = checkin.Note
                });
            }

            // ExportGymCatalogue must run before ExportPrograms, which reads the exercise keys
            // that the catalogue export added to the package.
            ExportGymCatalogue(package);
            ExportPrograms(package, codes);
            // Only partners that own a membership or a pass get a photo row; ExportMemberPhotos
            // removes the duplicates.
            ExportMemberPhotos(package, memberships.Select(m => m.PartnerId).Concat(passes.Select(p => p.PartnerId)), codes);

            return package;
        }

        /// <summary>Resv-private catalogue: equipment and exercises with the hashes of their photos.</summary>
        static void ExportGymCatalogue(ResvSyncPackage package) {
            DataProvider db = BusinessDomain.DataAccessProvider;

            // The LEFT JOIN keeps equipment without a photo. Photo is then DBNull, `as byte[]`
            // yields null and PhotoHash returns the empty string. The bytes themselves are not
            // kept here; only their hash is.
            using (IDataReader reader = db.ExecuteReader(
                    @"SELECT e.ID, e.Name, e.TypeKey, e.Zone, e.Status, e.StatusNote,
                    e.StatusAt, e.Note, e.SortOrder, e.PublicToken, e.IsActive, e.CreatedAt, p.Photo, p.ContentType
                FROM resv_equipment e LEFT JOIN resv_equipment_photos p ON p.EquipmentID = e.ID")) {
                while (reader.Read()) {
                    string token = Text(reader["PublicToken"]);
                    // PublicToken is the equipment's key across machines, so rows without one are
                    // not exported.
                    if (string.IsNullOrEmpty(token)) continue;
                    package.Equipment.Add(new ResvEquipmentSync {
                        PublicToken = token,
                        Name = Text(reader["Name"]),
                        TypeKey = Text(reader["TypeKey"]),
                        Zone = Text(reader["Zone"]),
                        Status = Convert.ToInt32(reader["Status"]),
                        StatusNote = Text(reader["StatusNote"]),
                        StatusAt = FormatDb(reader["StatusAt"]),
                        Note = Text(reader["Note"]),
                        SortOrder = Convert.ToInt32(reader["SortOrder"]),
                        IsActive = Convert.ToInt32(reader["IsActive"]) != 0,
                        CreatedAt = FormatDb(reader["CreatedAt"]),
                        PhotoHash = PhotoHash(reader["Photo"] as byte[]),
                        LocalId = Convert.ToInt64(reader["ID"])
                    });
                }
            }

            using (IDataReader reader = db.ExecuteReader(
                    @"SELECT x.ID, x.Name, x.MuscleGroup, x.SecondaryMuscles,
                    x.EquipmentTypeKey, x.MeasureKind, x.DefaultUnit, x.Level, x.Instructions, x.VideoUrl, x.SeedKey,
                    x.IsActive, x.CreatedAt, p.Photo, p.ContentType
                FROM resv_exercises x LEFT JOIN resv_exercise_photos p ON p.ExerciseID = x.ID")) {
                while (reader.Read()) {
                    // LocalId is ignored by JSON. It serves only this device, for LoadPhoto and
                    // for the exercise-key map in ExportPrograms.
                    ResvExerciseSync row = new ResvExerciseSync {
                        SeedKey = Text(reader["SeedKey"]),
                        Name = Text(reader["Name"]),
                        MuscleGroup = Text(reader["MuscleGroup"]),
                        SecondaryMuscles = Text(reader["SecondaryMuscles"]),
                        EquipmentTypeKey = Text(reader["EquipmentTypeKey"]),
                        MeasureKind = Convert.ToInt32(reader["MeasureKind"]),
                        DefaultUnit = Text(reader["DefaultUnit"]),
                        Level = Convert.ToInt32(reader["Level"]),
                        Instructions = Text(reader["Instructions"]),
                        VideoUrl = Text(reader["VideoUrl"]),
                        IsActive = Convert.ToInt32(reader["IsActive"]) != 0,
                        CreatedAt = FormatDb(reader["CreatedAt"]),
                        PhotoHash = PhotoHash(reader["Photo"] as byte[]),
                        LocalId = Convert.ToInt64(reader["ID"])
                    };
                    // An exercise with neither a seed key nor a creation stamp has no usable Key
                    // and is left out.
                    if (!string.IsNullOrEmpty(row.SeedKey) || !string.IsNullOrEmpty(row.CreatedAt))
                        package.Exercises.Add(row);
                }
            }
        }

        /// <summary>Programs with their routine blocks and sets, translating ids to sync keys —
        /// exercises resolve through the exported catalogue's natural key; a routine exercise whose
        /// exercise is not in the catalogue travels without a key.</summary>
        static void ExportPrograms(ResvSyncPackage package, CodeLookup codes) {
            DataProvider db = BusinessDomain.DataAccessProvider;
            // Maps this device's exercise ids to their sync keys. Exercises left out of the
            // catalogue have no entry, so the routine exercises that use them get a null
            // ExerciseKey.
            Dictionary<long, string> exerciseKeys = package.Exercises.ToDictionary(x => x.LocalId, x => x.Key);

            // All program rows are buffered, and the reader is disposed, before any partner or
            // user code is looked up in the loop below.
            List<(long Id, long PartnerId, long Trainer, ResvProgramSync Sync)> raw = new List<(long, long, long, ResvProgramSync)>();
            using (IDataReader r = db.ExecuteReader(
                    @"SELECT ID, PartnerID, TrainerUserID, Name, Weeks, DaysPerWeek,
                    StartDate, Status, Note, CreatedAt FROM resv_programs ORDER BY ID")) {
                while (r.Read())
                    raw.Add((Convert.ToInt64(r["ID"]), Convert.ToInt64(r["PartnerID"]), Convert.ToInt64(r["TrainerUserID"]), new ResvProgramSync {
                        Name = Text(r["Name"]),
                        Weeks = Convert.ToInt32(r["Weeks"]),
                        DaysPerWeek = Convert.ToInt32(r["DaysPerWeek"]),
                        StartDate = FormatDb(r["StartDate"]),
                        Status = Convert.ToInt32(r["Status"]),
                        Note = Text(r["Note"]),
                        CreatedAt = FormatDb(r["CreatedAt"])
                    }));
            }

            Dictionary<long, ResvProgramSync> programs = new Dictionary<long, ResvProgramSync>();
            foreach ((long id, long partnerId, long trainer, ResvProgramSync sync) in raw) {
                // A program without a member (PartnerID 0) gets an empty PartnerCode, which is a
                // valid key part. A member without a code yields null, and the program is dropped,
                // as is a program with no creation stamp.
                sync.PartnerCode = partnerId > 0 ? codes.PartnerCode(partnerId) : string.Empty;
                if (sync.PartnerCode == null || sync.CreatedAt == null) continue;

                // A trainer id of 0, or a trainer without a code, travels as null.
                sync.TrainerCode = trainer > 0 ? codes.UserCode(trainer) : null;
                programs[id] = sync;
                package.Programs.Add(sync);
            }
            // With no exported program, no routine or set could find a parent, so those queries
            // are skipped.
            if (programs.Count == 0) return;

            Dictionary<long, ResvRoutineSync> routines = new Dictionary<long, ResvRoutineSync>();
            using (IDataReader r = db.ExecuteReader(
                    @"SELECT ID, ProgramID, Week, Day, Title, PlannedDate, Note, SortOrder
                FROM resv_routines ORDER BY ProgramID, Week, Day, ID"))
                while (r.Read()) {
                    // Routines of dropped programs are skipped. Ordering by program, week, day and
                    // id fixes the list order, which feeds into the program's Canon and so its
                    // hash.
                    if (!programs.TryGetValue(Convert.ToInt64(r["ProgramID"]), out ResvProgramSync program)) continue;

                    ResvRoutineSync row = new ResvRoutineSync {
                        Week = Convert.ToInt32(r["Week"]),
                        Day = Convert.ToInt32(r["Day"]),
                        Title = Text(r["Title"]),
                        PlannedDate = FormatDb(r["PlannedDate"]),
                        Note = Text(r["Note"]),
                        SortOrder = Convert.ToInt32(r["SortOrder"])
                    };
                    // Indexed by local routine id so the routine-exercise query below can attach
                    // its rows.
                    routines[Convert.ToInt64(r["ID"])] = row;
                    program.Routines.Add(row);
                }

            Dictionary<long, ResvRoutineExerciseSync> routineExercises = new Dictionary<long, ResvRoutineExerciseSync>();
            using (IDataReader r = db.ExecuteReader(
                    @"SELECT ID, RoutineID, ExerciseID, GroupNo, Setup, Unit, RestSec, Note
                FROM resv_routine_exercises ORDER BY RoutineID, SortOrder, ID"))
                while (r.Read()) {
                    if (!routines.TryGetValue(Convert.ToInt64(r["RoutineID"]), out ResvRoutineSync routine)) continue;

                    // An exercise missing from the catalogue leaves exerciseKey null. On the
                    // receiving side, ImportPrograms skips any program that contains such a key.
                    exerciseKeys.TryGetValue(Convert.ToInt64(r["ExerciseID"]), out string exerciseKey);
                    ResvRoutineExerciseSync row = new ResvRoutineExerciseSync {
                        ExerciseKey = exerciseKey,
                        GroupNo = Convert.ToInt32(r["GroupNo"]),
                        Setup = Text(r["Setup"]),
                        Unit = Text(r["Unit"]),
                        RestSec = Convert.ToInt32(r["RestSec"]),
                        Note = Text(r["Note"])
                    };
                    routineExercises[Convert.ToInt64(r["ID"])] = row;
                    routine.Exercises.Add(row);
                }

            // Sets attach in SortOrder order. Only routine exercises of exported routines have an
            // entry; the sets of the rest are skipped.
            using (IDataReader r = db.ExecuteReader(
                    @"SELECT RoutineExerciseID, Kind, Weight, RepsMin, RepsMax, DurationSec,
                    DistanceM FROM resv_routine_sets ORDER BY RoutineExerciseID, SortOrder, ID"))
                while (r.Read()) {
                    if (!routineExercises.TryGetValue(Convert.ToInt64(r["RoutineExerciseID"]), out ResvRoutineExerciseSync routineExercise)) continue;
                    // NULL numeric columns stay null in the set rather than turning into zero.
                    routineExercise.Sets.Add(new ResvRoutineSetSync {
                        Kind = Convert.ToInt32(r["Kind"]),
                        Weight = NullableDouble(r["Weight"]),
                        RepsMin = NullableInt(r["RepsMin"]),
                        RepsMax = NullableInt(r["RepsMax"]),
                        DurationSec = NullableInt(r["DurationSec"]),
                        DistanceM = NullableDouble(r["DistanceM"])
                    });
                }
        }

        static void ExportMemberPhotos(ResvSyncPackage package, IEnumerable<long> partnerIds, CodeLookup codes) {
            // Distinct, because one partner may hold several memberships and passes.
            foreach (long partnerId in partnerIds.Distinct()) {
                string partner = codes.PartnerCode(partnerId);
                if (string.IsNullOrEmpty(partner)) continue;

                // A partner with no usable image still gets a row, with an empty hash and zero
                // size. ImportMemberPhotos treats such a row as clearing the member's photo.
                PartnerImage image = MemberPhoto(partnerId);
                package.MemberPhotos.Add(new ResvMemberPhotoSync {
                    PartnerCode = partner,
                    Width = image?.Width ?? 0,
                    Height = image?.Height ?? 0,
                    PhotoHash = PhotoHash(image?.Data),
                    LocalId = partnerId
                });
            }
        }

        /// <summary>The bytes behind one row's photo hash (CrossSync.md: a row references a photo by hash, its
        /// bytes travel separately). Located again by key — an exchange round can run minutes after it was built.
        /// Null when the row has none or it can no longer be found.</summary>
        public static ResvPhoto LoadPhoto(string table, long id) {
            // LocalId is ignored by JSON, so rows that came from another device carry 0 here and
            // have no photo on this device.
            if (id <= 0)
                return null;

            // Member photos live in PartnerImage rather than in a resv table; their content type
            // comes from the image's Format.
            if (table == "MemberPhotos") {
                PartnerImage image = MemberPhoto(id);
                return image == null ? null : new ResvPhoto {Data = image.Data, Type = image.Format};
            }

            string sql;
            // Only the two catalogue tables are served from SQL; any other table name yields null.
            switch (table) {
                case "Equipment": sql = "SELECT Photo, ContentType FROM resv_equipment_photos WHERE EquipmentID = @id"; break;
                case "Exercises": sql = "SELECT Photo, ContentType FROM resv_exercise_photos WHERE ExerciseID = @id"; break;
                default: return null;
            }

            using (IDataReader reader = BusinessDomain.DataAccessProvider.ExecuteReader(sql, new DbParam("id", id))) {
                // Returns null when no photo row exists, when its column is not a byte array (for
                // instance DBNull), or when the array is empty.
                if (!reader.Read() || reader["Photo"] is not byte[] bytes || bytes.Length == 0)
                    return null;

                return new ResvPhoto {Data = bytes, Type = Text(reader["ContentType"])};
            }
        }

        /// <summary>Richest image of a member: full detail first, thumbnail as a fallback (there is
        /// one of each per partner — PartnerImage.Get).</summary>
        static PartnerImage MemberPhoto(long partnerId) {
            // An image that exists but has no bytes counts as absent, both for the fallback and in
            // the final check.
            PartnerImage image = PartnerImage.Get(partnerId, 0, true);
            if (image == null || image.Data == null || image.Data.Length == 0)
                image = PartnerImage.Get(partnerId, 0, false);

            return image == null || image.Data == null || image.Data.Length == 0 ? null : image;
        }

        /// <summary>Apply a package from the server locally. Returns natural keys that
        /// could not be applied (unknown partner / item / resource); the rest land.</summary>
        public static string ImportJson(string json) {
            // A null deserialization result is replaced by an empty package, which
            // ImportWithReport answers with an empty report.
            ResvSyncPackage package = JsonConvert.DeserializeObject<ResvSyncPackage>(json) ?? new ResvSyncPackage();
            // The serialized report carries only Skipped and SkippedKeys; its data lists stay
            // empty.
            ResvSyncPackage report = ImportWithReport(package);
            return JsonConvert.SerializeObject(report);
        }

        /// <summary>Apply a package locally. Returns the rows that could not be applied (unknown
        /// partner / item / resource etc.) for the exchange to report.</summary>
        public static List<string> Import(ResvSyncPackage package) {
            return ImportWithReport(package).Skipped;
        }

        public static ResvSyncPackage ImportWithReport(ResvSyncPackage package) {
            // The skip log is created before the empty check, so even an empty package returns a
            // valid, empty report.
            SkipLog skipped = new SkipLog();
            // An empty package returns at once, without opening a transaction or loading any
            // lookup.
            if (package == null || package.IsEmpty) return skipped.Report;

            CodeLookup codes = new CodeLookup();

            // All writes below share this transaction; Complete is reached only when every step
            // ran without throwing.
            using (DbTransaction tx = new DbTransaction(BusinessDomain.DataAccessProvider)) {
                Dictionary<string, Resource> resources = new Dictionary<string, Resource>();
                // Existing resources are keyed by code, with a null code stored under the empty
                // key. Incoming rows with an empty code are ignored, so they never match that
                // entry.
                foreach (Resource resource in Resource.GetAll())
                    resources[resource.Code ?? string.Empty] = resource;

                foreach (ResvResourceSync row in package.Resources) {
                    if (string.IsNullOrEmpty(row.Code)) continue;

                    // Newly created resources go into the same dictionary, so schedules and
                    // booking lines later in this package can resolve their codes.
                    if (!resources.TryGetValue(row.Code, out Resource resource))
                        resources[row.Code] = resource = new Resource {Code = row.Code};

                    resource.Name = row.Name ?? string.Empty;
                    resource.Kind = (ResourceKind) row.Kind;
                    resource.Capacity = row.Capacity;
                    // An unknown or empty location or employee code clears the link rather than
                    // keeping the old id.
                    resource.LocationId = codes.LocationId(row.LocationCode);
                    resource.EmployeeId = codes.UserId(row.EmployeeCode);
                    resource.Color = row.Color;
                    resource.Ordinal = row.Ordinal;
                    resource.Note = row.Note;
                    resource.IsActive = row.IsActive;
                    resource.CommissionPercent = row.CommissionPercent;
                    resource.CleanState = row.CleanState;
                    resource.CommitChanges();
                }

                // Resources are committed first, because schedules look up their resource by code
                // and need it to have a positive id.
                if (package.Schedules.Count > 0 || package.DeletedSchedules.Count > 0)
                    ImportSchedules(package, resources, codes, skipped);

                Dictionary<string, Membership> memberships = new Dictionary<string, Membership>();
                // The index is also built when only check-ins arrive, because ImportCheckins
                // resolves its membership through it. Keys join local partner and item ids with
                // the formatted stamp, the same identity built for each incoming row below.
                if (package.Memberships.Count > 0 || package.Checkins.Count > 0)
                    foreach (Membership membership in Membership.GetAll())
                        memberships[Join(membership.PartnerId, membership.ItemId, Format(membership.CreatedAt))] = membership;

                foreach (ResvMembershipSync row in package.Memberships) {
                    long? partner = codes.PartnerId(row.PartnerCode);
                    long? item = codes.ItemId(row.ItemCode);
                    // Either unresolved code skips the row and records it under Memberships, so
                    // the exchange can drop it from its stored state.
                    if (partner == null || item == null) {
                        skipped.Add("Memberships", row.Key, $"membership {row.Key}: {(partner == null ? "unknown partner " + row.PartnerCode : "unknown item " + row.ItemCode)}");
                        continue;
                    }

                    string identity = Join(partner.Value, item.Value, row.CreatedAt);
                    // Partner, item and creation stamp are set only when the membership is
                    // created. For an existing one they are its identity and stay untouched.
                    if (!memberships.TryGetValue(identity, out Membership membership))
                        memberships[identity] = membership = new Membership {PartnerId = partner.Value, ItemId = item.Value, CreatedAt = Parse(row.CreatedAt)};

                    membership.Periodicity = (MembershipPeriodicity) row.Periodicity;
                    membership.StartDate = Parse(row.StartDate);
                    membership.PaidThrough = Parse(row.PaidThrough);
                    membership.Status = (MembershipStatus) row.Status;
                    membership.Note = row.Note;
                    membership.FrozenAt = ParseNullable(row.FrozenAt);
                    // When the user code is unknown, the user falls back to the stored
                    // membership's user, or to id 1 for a new membership.
                    membership.UserId = codes.UserId(row.UserCode) ?? (membership.Id > 0 ? membership.UserId : 1L);
                    membership.CommitChanges();
                }

                if (package.Passes.Count > 0)
                    ImportPasses(package.Passes, codes, skipped);

                // Bookings are indexed once and shared. ImportBookings adds every booking it
                // creates to this index, so folio charges in the same package can find a stay
                // created just before them.
                if (package.Bookings.Count > 0 || package.FolioCharges.Count > 0 || package.DeletedFolioCharges.Count > 0) {
                    Dictionary<string, Booking> existing = IndexBookings(package, codes);
                    if (package.Bookings.Count > 0)
                        ImportBookings(package.Bookings, existing, resources, codes, skipped);
                    if (package.FolioCharges.Count > 0 || package.DeletedFolioCharges.Count > 0)
                        ImportFolioCharges(package, existing, codes, skipped);
                }

                // Runs after memberships, so a check-in can point at a membership created from
                // this same package.
                if (package.Checkins.Count > 0)
                    ImportCheckins(package.Checkins, memberships, codes, skipped);

                // The catalogue goes through raw SQL keyed by natural keys, not through entity
                // objects.
                if (package.Equipment.Count > 0)
                    ImportEquipment(package.Equipment);

                // Exercises are written before programs, because ImportPrograms reads exercise ids
                // back from the table.
                if (package.Exercises.Count > 0)
                    ImportExercises(package.Exercises);

                if (package.MemberPhotos.Count > 0)
                    ImportMemberPhotos(package.MemberPhotos, codes, skipped);

                // Programs come last, since they depend on partners, trainers and the exercise
                // catalogue written above.
                if (package.Programs.Count > 0 || package.DeletedPrograms.Count > 0)
                    ImportPrograms(package, codes, skipped);

                tx.Complete();

                return skipped.Report;
            }
        }

        static void ImportSchedules(ResvSyncPackage package, Dictionary<string, Resource> resources, CodeLookup codes, SkipLog skipped) {
            // Only resources with a positive id can own stored schedules. This reverse map turns a
            // schedule's resource id back into the code used in its key.
            Dictionary<long, string> resourceCodes = new Dictionary<long, string>();
            foreach (Resource resource in resources.Values.Where(r => r.Id > 0))
                resourceCodes[resource.Id] = resource.Code;

            Dictionary<string, ClassSchedule> schedules = new Dictionary<string, ClassSchedule>();
            foreach (ClassSchedule schedule in ClassSchedule.GetAll()) {
                if (!resourceCodes.TryGetValue(schedule.ResourceId, out string resourceCode)) continue;
                // Stored schedules are indexed by the same parts, in the same order, as
                // ResvScheduleSync.Key. A schedule whose resource has no code is left out of the
                // index, so it can be neither matched nor deleted.
                schedules[Join(resourceCode, codes.ItemCode(schedule.ItemId), schedule.DayOfWeek, schedule.StartMinutes)] = schedule;
            }

            // Deletions run before upserts, and a deleted key also leaves the index, so a row
            // deleted and re-added in one package is created anew.
            foreach (ResvScheduleSync deleted in package.DeletedSchedules) {
                if (!schedules.TryGetValue(deleted.Key, out ClassSchedule schedule)) continue;
                ClassSchedule.Delete(schedule.Id);
                schedules.Remove(deleted.Key);
            }

            foreach (ResvScheduleSync row in package.Schedules) {
                long? item = codes.ItemId(row.ItemCode);
                // A missing resource, one without a positive id, or an unknown item skips the row.
                // The message names the item when the item is unknown, and otherwise the resource.
                if (!resources.TryGetValue(row.ResourceCode ?? string.Empty, out Resource resource) || resource.Id <= 0 || item == null) {
                    skipped.Add("Schedules", row.Key, $"schedule {row.Key}: unknown {(item == null ? "item " + row.ItemCode : "resource " + row.ResourceCode)}");
                    continue;
                }

                // Resource, item, weekday and start form the key, so they are written only on
                // creation; an update touches just the duration and the active flag.
                if (!schedules.TryGetValue(row.Key, out ClassSchedule schedule))
                    schedules[row.Key] = schedule = new ClassSchedule {ResourceId = resource.Id, ItemId = item.Value, DayOfWeek = row.DayOfWeek, StartMinutes = row.StartMinutes};

                schedule.DurationMinutes = row.DurationMinutes;
                schedule.IsActive = row.IsActive;
                schedule.CommitChanges();
            }
        }

        static void ImportPasses(List<ResvPassSync> incoming, CodeLookup codes, SkipLog skipped) {
            // A pass carries no stable code, so it is matched by what identifies it in practice: the member, the
            // product and when it was bought. Two passes bought for the same product in the same second would
            // collide; that is accepted rather than inventing a code persisted for every pass.
            Dictionary<string, SessionPass> existing = new Dictionary<string, SessionPass>();
            // If two stored passes share a key, the later one replaces the earlier in this index,
            // so only one of them can be updated.
            foreach (SessionPass pass in SessionPass.GetAll())
                existing[Join(pass.PartnerId, pass.ItemId, Format(pass.PurchasedAt))] = pass;

            foreach (ResvPassSync row in incoming) {
                long? partner = codes.PartnerId(row.PartnerCode);
                long? item = codes.ItemId(row.ItemCode);
                if (partner == null || item == null) {
                    skipped.Add("Passes", row.Key, $"pass {row.Key}: {(partner == null ? "unknown partner " + row.PartnerCode : "unknown item " + row.ItemCode)}");
                    continue;
                }

                string identity = Join(partner.Value, item.Value, row.PurchasedAt);
                // Member, product and purchase stamp are set only on creation; the remaining
                // fields are overwritten from the row.
                if (!existing.TryGetValue(identity, out SessionPass pass))
                    existing[identity] = pass = new SessionPass {PartnerId = partner.Value, ItemId = item.Value, PurchasedAt = Parse(row.PurchasedAt)};

                pass.TotalSessions = row.TotalSessions;
                pass.UsedSessions = row.UsedSessions;
                pass.ExpiresAt = ParseNullable(row.ExpiresAt);
                pass.Status = (PassStatus) row.Status;
                pass.Note = row.Note;
                pass.UserId = codes.UserId(row.UserCode) ?? (pass.Id > 0 ? pass.UserId : 1L);
                // A charged remote pass gets SaleId 0 when none is stored, so the next export
                // reports Charged again. An existing sale id is never replaced or cleared from
                // here.
                if (row.Charged && pass.SaleId == null)
                    pass.SaleId = 0;
                pass.CommitChanges();
            }
        }

        /// <summary>Local bookings keyed by owner code, creation stamp and code — sync identity,
        /// not the local row id (which another machine or an older schema never shared).</summary>
        static Dictionary<string, Booking> IndexBookings(ResvSyncPackage package, CodeLookup codes) {
            // Example: if the earliest incoming booking starts 90 days ago, from moves from 60 to
            // 90 days back, and then to 455 days back once the year below is subtracted.
            DateTime from = DateTime.Now.Date.AddDays(-BookingWindowDays);
            if (package.Bookings.Count > 0)
                from = new DateTime(Math.Min(from.Ticks, package.Bookings.Min(b => Parse(b.StartDate)).Date.Ticks));

            // A stay keeps accruing folio charges after its check-out, so the index reaches a year further back.
            from = from.AddDays(-365);

            Dictionary<string, Booking> existing = new Dictionary<string, Booking>();
            foreach (Booking booking in Booking.GetInRange(from, DateTime.MaxValue.Date)) {
                string partner = codes.PartnerCode(booking.PartnerId);
                if (string.IsNullOrEmpty(partner)) continue;
                // Bookings whose partner has no code cannot be keyed and are left out. The parts
                // and their order match ResvBookingSync.Key, so an incoming row finds its stored
                // booking.
                existing[Join(partner, Format(booking.CreatedAt), booking.Code)] = booking;
            }
            return existing;
        }

        static void ImportBookings(List<ResvBookingSync> incoming, Dictionary<string, Booking> existing,
                Dictionary<string, Resource> resources, CodeLookup codes, SkipLog skipped) {
            foreach (ResvBookingSync row in incoming) {
                long? partner = codes.PartnerId(row.PartnerCode);
                if (partner == null) {
                    skipped.Add("Bookings", row.Key, $"booking {row.Code}: unknown partner {row.PartnerCode}");
                    continue;
                }

                // All lines are resolved before anything is written, so a booking with one
                // unresolvable line is skipped whole and its stored version stays as it was.
                List<BookingLine> lines = new List<BookingLine>();
                string unresolved = null;
                foreach (ResvBookingLineSync line in row.Lines) {
                    long? item = codes.ItemId(line.ItemCode);
                    // A line without a resource code gets resource id 0; a code that does not
                    // resolve marks the booking unresolved.
                    long resourceId = 0;
                    if (!string.IsNullOrEmpty(line.ResourceCode)) {
                        if (resources.TryGetValue(line.ResourceCode, out Resource found) && found.Id > 0)
                            resourceId = found.Id;
                        else
                            unresolved = "unknown resource " + line.ResourceCode;
                    }
                    // An empty item code is allowed and yields item id 0; only a non-empty unknown
                    // code blocks the booking. When several lines fail, the message names the last
                    // one.
                    if (item == null && !string.IsNullOrEmpty(line.ItemCode))
                        unresolved = "unknown item " + line.ItemCode;

                    lines.Add(new BookingLine {
                        ResourceId = resourceId,
                        ItemId = item ?? 0,
                        StartDate = Parse(line.StartDate),
                        EndDate = Parse(line.EndDate),
                        Qty = line.Qty,
                        Price = line.Price,
                        Note = line.Note
                    });
                }

                if (unresolved != null) {
                    skipped.Add("Bookings", row.Key, $"booking {row.Code}: {unresolved}");
                    continue;
                }

                // Code, partner and creation stamp form the key and are set only on creation.
                if (!existing.TryGetValue(row.Key, out Booking booking))
                    existing[row.Key] = booking = new Booking {Code = row.Code, PartnerId = partner.Value, CreatedAt = Parse(row.CreatedAt)};

                booking.Kind = (BookingKind) row.Kind;
                booking.Status = (BookingStatus) row.Status;
                booking.StartDate = Parse(row.StartDate);
                booking.EndDate = Parse(row.EndDate);
                booking.Persons = row.Persons;
                booking.AdvanceAmount = row.AdvanceAmount;
                booking.Note = row.Note;
                // Taken from the row rather than set to the current time, so the stamp the booking
                // merge compares stays the same on both devices.
                booking.ModifiedAt = ParseNullable(row.ModifiedAt);
                booking.UserId = codes.UserId(row.UserCode) ?? (booking.Id > 0 ? booking.UserId : 1L);
                // Same rule as for passes: a charged booking without a local sale gets SaleId 0,
                // and an existing sale id is kept.
                if (row.Charged && booking.SaleId == null)
                    booking.SaleId = 0;
                booking.CommitChanges();

                // Lines are replaced, not matched: every stored line of the booking is deleted and
                // the incoming ones are inserted under the booking's id after CommitChanges.
                BookingLine.DeleteForBooking(booking.Id);
                foreach (BookingLine line in lines) {
                    line.BookingId = booking.Id;
                    line.CommitChanges();
                }
            }
        }

        static void ImportFolioCharges(ResvSyncPackage package, Dictionary<string, Booking> bookings, CodeLookup codes, SkipLog skipped) {
            // A charge has no stable local identity: matched by what identifies it in practice — stay, item, moment.
            Dictionary<long, Dictionary<string, FolioCharge>> chargesOf = new Dictionary<long, Dictionary<string, FolioCharge>>();
            // Each booking's charges are loaded at most once. They are keyed by the same parts as
            // ResvFolioChargeSync.Key, with the booking's sync key standing in for its local id.
            Dictionary<string, FolioCharge> ChargesOf(Booking booking, string bookingKey) {
                if (!chargesOf.TryGetValue(booking.Id, out Dictionary<string, FolioCharge> charges)) {
                    charges = chargesOf[booking.Id] = new Dictionary<string, FolioCharge>();
                    foreach (FolioCharge charge in FolioCharge.GetForBooking(booking.Id))
                        charges[Join(bookingKey, Format(charge.At), codes.ItemCode(charge.ItemId))] = charge;
                }
                return charges;
            }

            // Deletions first.
            foreach (ResvFolioChargeSync deleted in package.DeletedFolioCharges) {
                // A deletion for a booking that is not in the index, or for a charge that is not
                // found, is ignored without a report.
                if (!bookings.TryGetValue(deleted.BookingKey ?? string.Empty, out Booking booking)) continue;
                Dictionary<string, FolioCharge> charges = ChargesOf(booking, deleted.BookingKey);
                if (!charges.TryGetValue(deleted.Key, out FolioCharge charge)) continue;
                FolioCharge.Delete(charge.Id);
                // Removes the entry from the same cached dictionary, so a later upsert with that
                // key in this package creates a new charge.
                chargesOf[booking.Id].Remove(deleted.Key);
            }

            foreach (ResvFolioChargeSync row in package.FolioCharges) {
                long? item = codes.ItemId(row.ItemCode);
                // The message blames an unknown item first; only when the item is known does it
                // report the booking as unknown.
                if (!bookings.TryGetValue(row.BookingKey ?? string.Empty, out Booking booking) || item == null) {
                    skipped.Add("FolioCharges", row.Key, $"folio charge {row.Key}: {(item == null ? "unknown item " + row.ItemCode : "unknown booking")}");
                    continue;
                }

                Dictionary<string, FolioCharge> charges = ChargesOf(booking, row.BookingKey);
                // Booking, item and moment are the charge's identity and are set only on creation;
                // quantity, price, note and user are overwritten.
                if (!charges.TryGetValue(row.Key, out FolioCharge charge))
                    charges[row.Key] = charge = new FolioCharge {BookingId = booking.Id, ItemId = item.Value, At = Parse(row.At)};

                charge.Qty = row.Qty;
                charge.Price = row.Price;
                charge.Note = row.Note;
                charge.UserId = codes.UserId(row.UserCode) ?? (charge.Id > 0 ? charge.UserId : 1L);
                charge.CommitChanges();
            }
        }

        static void ImportCheckins(List<ResvCheckinSync> incoming, Dictionary<string, Membership> memberships,
                CodeLookup codes, SkipLog skipped) {
            // Attendance is append-only, so the incoming rows need nothing but an existence test: identity
            // is partner + instant + direction, and a row that is already there is left alone.
            List<DateTime> times = incoming.Select(c => Parse(c.At)).ToList();
            HashSet<string> existing = new HashSet<string>();
            // ImportWithReport calls this only with at least one row, so Min and Max have values.
            // Stored check-ins are loaded from midnight of the day before the earliest incoming
            // row up to midnight two days after the latest row's date.
            foreach (CheckIn checkin in CheckIn.GetInRange(times.Min().Date.AddDays(-1), times.Max().Date.AddDays(2))) {
                string partner = codes.PartnerCode(checkin.PartnerId);
                // The key parts match ResvCheckinSync.Key: partner code, the instant formatted to
                // the second, and the check-out flag. Rows whose partner has no code cannot match.
                if (!string.IsNullOrEmpty(partner))
                    existing.Add(Join(partner, Format(checkin.At), IsCheckOutNote(checkin.Note)));
            }

            foreach (ResvCheckinSync row in incoming) {
                if (existing.Contains(row.Key))
                    continue;

                // The existence test comes first, so a row already present is skipped even if its
                // partner code is unknown here.
                long? partner = codes.PartnerId(row.PartnerCode);
                if (partner == null) {
                    skipped.Add("Checkins", row.Key, $"checkin {row.Key}: unknown partner {row.PartnerCode}");
                    continue;
                }

                // A missing or unrecognizable membership leaves the event unsourced rather than rejecting it:
                // attendance is what the member lived, and it must not vanish with a dangling reference.
                long? membershipId = null;
                // The membership is matched by local partner and item ids plus its creation stamp,
                // the same identity the membership index uses.
                long? item = codes.ItemId(row.MembershipItemCode);
                if (item != null && !string.IsNullOrEmpty(row.MembershipCreatedAt)
                        && memberships.TryGetValue(Join(partner.Value, item.Value, row.MembershipCreatedAt), out Membership membership))
                    membershipId = membership.Id;

                // An unknown user code falls back to user id 1.
                new CheckIn {
                    PartnerId = partner.Value,
                    MembershipId = membershipId,
                    At = Parse(row.At),
                    UserId = codes.UserId(row.UserCode) ?? 1,
                    Note = row.Note
                }.CommitChanges();

                // Recording the key turns a second copy of the same check-in within this package
                // into a no-op.
                existing.Add(row.Key);
            }
        }

        /// <summary>Catalogue upsert keyed by PublicToken (equipment) / SeedKey (exercises) —
        /// natural keys that travel, never the local ids, which differ across machines.</summary>
        static void ImportEquipment(List<ResvEquipmentSync> incoming) {
            // Catalogue rows are written with SQL against the provider directly, inside the
            // caller's transaction.
            DataProvider db = BusinessDomain.DataAccessProvider;
            // Stored equipment by token. A row without a token is indexed under the empty string,
            // which the incoming filter below never looks up.
            Dictionary<string, long> localIds = new Dictionary<string, long>();
            using (IDataReader reader = db.ExecuteReader("SELECT ID, PublicToken FROM resv_equipment"))
                while (reader.Read())
                    localIds[Text(reader["PublicToken"])] = Convert.ToInt64(reader["ID"]);

            foreach (ResvEquipmentSync row in incoming) {
                if (string.IsNullOrEmpty(row.PublicToken)) continue;

                // One parameter set serves both statements. The UPDATE matches by token and leaves
                // CreatedAt as stored; the INSERT uses every parameter.
                DbParam[] values = [
                    new DbParam("name", row.Name ?? string.Empty),
                    new DbParam("type", row.TypeKey ?? string.Empty),
                    new DbParam("zone", row.Zone ?? string.Empty),
                    new DbParam("status", row.Status),
                    new DbParam("statusNote", row.StatusNote ?? string.Empty),
                    new DbParam("statusAt", (object) ParseNullable(row.StatusAt) ?? DBNull.Value),
                    new DbParam("note", row.Note ?? string.Empty),
                    new DbParam("order", row.SortOrder),
                    new DbParam("active", row.IsActive ? 1 : 0),
                    new DbParam("token", row.PublicToken),
                    new DbParam("createdAt", (object) ParseNullable(row.CreatedAt) ?? DBNull.Value)];

                if (localIds.TryGetValue(row.PublicToken, out long id)) {
                    db.ExecuteNonQuery(
                        @"UPDATE resv_equipment SET Name = @name, TypeKey = @type, Zone = @zone,
                        Status = @status, StatusNote = @statusNote, StatusAt = @statusAt, Note = @note, SortOrder = @order,
                        IsActive = @active WHERE PublicToken = @token", values);
                } else {
                    db.ExecuteNonQuery(
                        @"INSERT INTO resv_equipment (Name, TypeKey, Zone, Status, StatusNote, StatusAt, Note,
                            SortOrder, PublicToken, IsActive, CreatedAt)
                        VALUES (@name, @type, @zone, @status, @statusNote, @statusAt, @note, @order, @token, @active, @createdAt)",
                        values);
                    // The new id is read back by token and cached, so a second row with the same
                    // token in this package updates instead of inserting again.
                    id = localIds[row.PublicToken] = Convert.ToInt64(db.ExecuteScalar(
                        "SELECT ID FROM resv_equipment WHERE PublicToken = @token", new DbParam("token", row.PublicToken)));
                }

                // The photo is applied after the row exists, using this device's id.
                ImportPhoto(db, row, "resv_equipment_photos", "EquipmentID", id);
            }
        }

        static void ImportExercises(List<ResvExerciseSync> incoming) {
            DataProvider db = BusinessDomain.DataAccessProvider;
            Dictionary<string, long> localIds = new Dictionary<string, long>();
            using (IDataReader reader = db.ExecuteReader("SELECT ID, SeedKey, CreatedAt FROM resv_exercises"))
                while (reader.Read()) {
                    // A bare ResvExerciseSync is built only to compute the same Key as the
                    // incoming rows: the seed key when present, otherwise the creation stamp.
                    ResvExerciseSync natural = new ResvExerciseSync {SeedKey = Text(reader["SeedKey"]),
                        CreatedAt = FormatDb(reader["CreatedAt"])};
                    localIds[natural.Key] = Convert.ToInt64(reader["ID"]);
                }

            foreach (ResvExerciseSync row in incoming) {
                // Same filter as the export: a row with neither a seed key nor a stamp has no key.
                if (string.IsNullOrEmpty(row.SeedKey) && string.IsNullOrEmpty(row.CreatedAt)) continue;

                DbParam[] values = [
                    new DbParam("name", row.Name ?? string.Empty),
                    new DbParam("muscle", row.MuscleGroup ?? string.Empty),
                    new DbParam("secondary", row.SecondaryMuscles ?? string.Empty),
                    new DbParam("equipment", row.EquipmentTypeKey ?? string.Empty),
                    new DbParam("measure", row.MeasureKind),
                    new DbParam("unit", row.DefaultUnit ?? string.Empty),
                    new DbParam("level", row.Level),
                    new DbParam("steps", row.Instructions ?? string.Empty),
                    new DbParam("video", row.VideoUrl ?? string.Empty),
                    new DbParam("active", row.IsActive ? 1 : 0),
                    new DbParam("seed", row.SeedKey ?? string.Empty),
                    new DbParam("createdAt", (object) ParseNullable(row.CreatedAt) ?? DBNull.Value)];

                long id;
                // Updates go by local id; SeedKey and CreatedAt, which make up the key, are not
                // rewritten.
                if (localIds.TryGetValue(row.Key, out id)) {
                    db.ExecuteNonQuery(
                        @"UPDATE resv_exercises SET Name = @name, MuscleGroup = @muscle,
                        SecondaryMuscles = @secondary, EquipmentTypeKey = @equipment, MeasureKind = @measure,
                        DefaultUnit = @unit, Level = @level, Instructions = @steps, VideoUrl = @video, IsActive = @active
                        WHERE ID = @id", [.. values, new DbParam("id", id)]);
                } else {
                    db.ExecuteNonQuery(
                        @"INSERT INTO resv_exercises (Name, MuscleGroup, SecondaryMuscles, EquipmentTypeKey,
                            MeasureKind, DefaultUnit, Level, Instructions, VideoUrl, SeedKey, IsActive, CreatedAt)
                        VALUES (@name, @muscle, @secondary, @equipment, @measure, @unit, @level, @steps, @video, @seed,
                            @active, @createdAt)",
                        values);
                    // Without a seed key, the new row is found by an empty seed and its creation
                    // stamp; MAX(ID) picks the newest when several share them. Both parameters are
                    // passed whichever query runs.
                    id = localIds[row.Key] = Convert.ToInt64(db.ExecuteScalar(
                        string.IsNullOrEmpty(row.SeedKey)
                            ? "SELECT MAX(ID) FROM resv_exercises WHERE SeedKey = '' AND CreatedAt = @createdAt"
                            : "SELECT MAX(ID) FROM resv_exercises WHERE SeedKey = @seed",
                        new DbParam("seed", row.SeedKey ?? string.Empty),
                        new DbParam("createdAt", (object) ParseNullable(row.CreatedAt) ?? DBNull.Value)));
                }

                ImportPhoto(db, row, "resv_exercise_photos", "ExerciseID", id);
            }
        }

        /// <summary>Photo follows its row (inline photos policy, CrossSync.md): empty photo clears
        /// it. Only rows this device BUILT carry the bytes — the push side attaches a photo only where the
        /// client's declared hash differs from the row's own (see ExportJson(now, request)). A settled photo
        /// therefore arrives WITHOUT bytes and must not be treated as "no photo": that would strip every image
        /// the moment its hash matched.</summary>
        static void ImportPhoto(DataProvider db, IResvPhotoRow sync, string table, string idColumn, long id) {
            // Returns without touching the stored photo when the row has no local id, or when it
            // carries a hash but no bytes; such a photo is left as stored.
            if (id <= 0 || (!string.IsNullOrEmpty(sync.PhotoHash) && sync.Photo == null))
                return;

            // Otherwise the stored photo is deleted first, so a row with an empty hash clears it
            // and a row with bytes replaces it.
            db.ExecuteNonQuery($"DELETE FROM {table} WHERE {idColumn} = @id", new DbParam("id", id));
            // UpdatedAt is cut to whole seconds before it is written.
            if (sync.Photo != null && sync.Photo.Length > 0)
                db.ExecuteNonQuery(
                    $"INSERT INTO {table} ({idColumn}, Photo, ContentType, UpdatedAt) VALUES (@id, @photo, @type, @now)",
                    new DbParam("id", id), new DbParam("photo", sync.Photo),
                    new DbParam("type", sync.PhotoType ?? string.Empty), new DbParam("now", Truncate(DateTime.Now)));
        }

        /// <summary>Programs keyed by partner + creation stamp, routine strands by week/day and sets by
        /// position — identity across machines (local ids never travel). Exercises are resolved
        /// through the catalogue's natural key, and a program referencing an exercise unknown to this
        /// device is skipped with a report.</summary>
        static void ImportPrograms(ResvSyncPackage package, CodeLookup codes, SkipLog skipped) {
            DataProvider db = BusinessDomain.DataAccessProvider;

            // Local programs keyed by partner code and creation stamp.
            List<(long Id, long PartnerId, long Trainer, string CreatedAt)> rows = new List<(long, long, long, string)>();
            // Only ids, owners and stamps are read; content is not compared, because an incoming
            // program overwrites the whole row.
            using (IDataReader r = db.ExecuteReader("SELECT ID, PartnerID, TrainerUserID, CreatedAt FROM resv_programs"))
                while (r.Read())
                    rows.Add((Convert.ToInt64(r["ID"]), Convert.ToInt64(r["PartnerID"]), Convert.ToInt64(r["TrainerUserID"]), FormatDb(r["CreatedAt"])));

            // Stored programs are indexed by Join of partner code and creation stamp, with the
            // empty string for a program without a member, matching ResvProgramSync.Key. Programs
            // whose member has no code are left out.
            Dictionary<string, (long Id, long Trainer)> programs = new Dictionary<string, (long, long)>();
            foreach ((long id, long partnerId, long trainer, string createdAt) in rows) {
                string partner = partnerId > 0 ? codes.PartnerCode(partnerId) : string.Empty;
                if (partner != null && createdAt != null)
                    programs[Join(partner, createdAt)] = (id, trainer);
            }

            // Deletions cascade through routines, routine exercises and sets before any upsert.
            // The key also leaves the index, so the same key in Programs inserts a new program.
            foreach (ResvProgramSync row in package.DeletedPrograms) {
                if (!programs.TryGetValue(row.Key, out (long Id, long Trainer) found)) continue;
                DeleteProgramRows(db, found.Id);
                programs.Remove(row.Key);
            }

            // Read from the table after ImportExercises has run, so exercises arriving in this
            // same package are already known.
            Dictionary<string, long> exerciseIds = new Dictionary<string, long>();
            using (IDataReader r = db.ExecuteReader("SELECT ID, SeedKey, CreatedAt FROM resv_exercises"))
                while (r.Read()) {
                    ResvExerciseSync natural = new ResvExerciseSync {SeedKey = Text(r["SeedKey"]),
                        CreatedAt = FormatDb(r["CreatedAt"])};
                    exerciseIds[natural.Key] = Convert.ToInt64(r["ID"]);
                }

            foreach (ResvProgramSync row in package.Programs) {
                long partnerId = 0;
                // An empty PartnerCode means a program without a member and keeps partner id 0; a
                // non-empty unknown code skips the program with a report.
                if (!string.IsNullOrEmpty(row.PartnerCode)) {
                    long? resolved = codes.PartnerId(row.PartnerCode);
                    if (resolved == null) {
                        skipped.Add("Programs", row.Key, $"program {row.Name}: unknown partner {row.PartnerCode}");
                        continue;
                    }
                    partnerId = resolved.Value;
                }

                // A program without a creation stamp has no key and is skipped without a report.
                if (string.IsNullOrEmpty(row.CreatedAt)) continue;

                // A program whose routines reference an exercise not (yet) catalogued on this device is skipped whole.
                string unknown = row.Routines.SelectMany(r => r.Exercises).Select(e => e.ExerciseKey)
                    .FirstOrDefault(k => k == null || !exerciseIds.ContainsKey(k));
                // Any routine exercise with a null or unknown key skips the whole program, so
                // ImportRoutineExercises never meets an unresolved key.
                if (row.Routines.SelectMany(r => r.Exercises).Any(e => e.ExerciseKey == null || !exerciseIds.ContainsKey(e.ExerciseKey))) {
                    skipped.Add("Programs", row.Key, $"program {row.Name}: unknown exercise {unknown ?? "(no key)"}");
                    continue;
                }

                // When the key is unknown, existing is the default tuple: Id 0 selects the insert,
                // and Trainer 0 becomes the fallback trainer.
                programs.TryGetValue(row.Key, out (long Id, long Trainer) existing);
                long trainerId = codes.UserId(row.TrainerCode) ?? existing.Trainer;

                // One parameter set serves the UPDATE, the INSERT and the id lookup. The UPDATE
                // leaves PartnerID and CreatedAt, the program's identity, as stored.
                DbParam[] values = [
                    new DbParam("partner", partnerId),
                    new DbParam("trainer", trainerId),
                    new DbParam("name", row.Name ?? string.Empty),
                    new DbParam("weeks", row.Weeks),
                    new DbParam("days", row.DaysPerWeek),
                    new DbParam("start", (object) ParseNullable(row.StartDate)?.Date ?? DBNull.Value),
                    new DbParam("status", row.Status),
                    new DbParam("note", row.Note ?? string.Empty),
                    new DbParam("createdAt", Parse(row.CreatedAt)),
                    new DbParam("id", existing.Id)];

                long programId = existing.Id;
                if (programId > 0) {
                    db.ExecuteNonQuery(
                        @"UPDATE resv_programs SET TrainerUserID = @trainer, Name = @name, Weeks = @weeks,
                        DaysPerWeek = @days, StartDate = @start, Status = @status, Note = @note WHERE ID = @id",
                        values);
                } else {
                    db.ExecuteNonQuery(
                        @"INSERT INTO resv_programs (PartnerID, TrainerUserID, Name, Weeks, DaysPerWeek, StartDate,
                            Status, Note, CreatedAt)
                        VALUES (@partner, @trainer, @name, @weeks, @days, @start, @status, @note, @createdAt)",
                        values);
                    // The new id is found by member and creation stamp, taking the highest when
                    // several match, and is cached under the key.
                    programId = Convert.ToInt64(db.ExecuteScalar(
                        "SELECT MAX(ID) FROM resv_programs WHERE PartnerID = @partner AND CreatedAt = @createdAt",
                        values));
                    programs[row.Key] = (programId, trainerId);
                }

                // Routines are synced for updated and new programs alike; a new program simply has
                // no stored routines to match.
                ImportRoutines(db, programId, row.Routines, exerciseIds);
            }
        }

        static void ImportRoutines(DataProvider db, long programId, List<ResvRoutineSync> incoming, Dictionary<string, long> exerciseIds) {
            // A strand is located by week/day: existing ones are updated, new ones inserted, local ones gone.
            Dictionary<string, Queue<long>> byStrand = new Dictionary<string, Queue<long>>();
            // Stored routines are grouped by week and day, each group a queue in id order, because
            // one program can hold several routines on the same week and day.
            using (IDataReader r = db.ExecuteReader("SELECT ID, Week, Day FROM resv_routines WHERE ProgramID = @program ORDER BY Week, Day, ID", new DbParam("program", programId)))
                while (r.Read()) {
                    string key = Join(r["Week"], r["Day"]);
                    if (!byStrand.TryGetValue(key, out Queue<long> queue))
                        byStrand[key] = queue = new Queue<long>();
                    queue.Enqueue(Convert.ToInt64(r["ID"]));
                }

            foreach (ResvRoutineSync row in incoming) {
                // Example: stored routines 10 and 11 on week 1 day 2, and one incoming routine for
                // that day. The incoming one updates 10, and 11 stays queued to be deleted below.
                // An incoming routine without a stored match gets id 0 and is inserted.
                long id = byStrand.TryGetValue(Join(row.Week, row.Day), out Queue<long> queue) && queue.Count > 0 ? queue.Dequeue() : 0;
                DbParam[] values = [
                    new DbParam("program", programId),
                    new DbParam("week", row.Week),
                    new DbParam("day", row.Day),
                    new DbParam("title", row.Title ?? string.Empty),
                    new DbParam("date", (object) ParseNullable(row.PlannedDate)?.Date ?? DBNull.Value),
                    new DbParam("note", row.Note ?? string.Empty),
                    new DbParam("sort", row.SortOrder),
                    new DbParam("id", id)];

                if (id > 0)
                    db.ExecuteNonQuery(
                        @"UPDATE resv_routines SET Week = @week, Day = @day, Title = @title, PlannedDate = @date,
                        Note = @note, SortOrder = @sort WHERE ID = @id", values);
                else {
                    db.ExecuteNonQuery(
                        @"INSERT INTO resv_routines (ProgramID, Week, Day, Title, PlannedDate, Note, SortOrder)
                        VALUES (@program, @week, @day, @title, @date, @note, @sort)", values);
                    // The routine just inserted is taken to be the program's highest routine id.
                    id = MaxId(db, "resv_routines", "ProgramID", programId);
                }

                // Exercises are synced under the routine whether it was updated or inserted.
                ImportRoutineExercises(db, id, row.Exercises, exerciseIds);
            }

            // Whatever remains in the queues had no incoming counterpart and is deleted together
            // with its exercises and sets.
            foreach (long id in byStrand.Values.SelectMany(q => q))
                DeleteRoutineRows(db, id);
        }

        static void ImportRoutineExercises(DataProvider db, long routineId, List<ResvRoutineExerciseSync> incoming, Dictionary<string, long> exerciseIds) {
            // Routine exercises are matched by position, not by content: the i-th stored one, in
            // SortOrder then ID order, is overwritten by the i-th incoming one.
            List<long> existing = ChildIds(db, "resv_routine_exercises", "RoutineID", routineId);

            for (int i = 0; i < incoming.Count; i++) {
                ResvRoutineExerciseSync row = incoming[i];
                long id = i < existing.Count ? existing[i] : 0;
                // SortOrder is rewritten to the list index, so the order read back next time is
                // the incoming order. exerciseIds holds every key here, because ImportPrograms
                // rejected programs with unknown keys.
                DbParam[] values = [
                    new DbParam("routine", routineId),
                    new DbParam("sort", i),
                    new DbParam("exercise", exerciseIds[row.ExerciseKey]),
                    new DbParam("group", row.GroupNo),
                    new DbParam("setup", row.Setup ?? string.Empty),
                    new DbParam("unit", row.Unit ?? string.Empty),
                    new DbParam("rest", row.RestSec),
                    new DbParam("note", row.Note ?? string.Empty),
                    new DbParam("id", id)];

                if (id > 0)
                    db.ExecuteNonQuery(
                        @"UPDATE resv_routine_exercises SET SortOrder = @sort, ExerciseID = @exercise,
                        GroupNo = @group, Setup = @setup, Unit = @unit, RestSec = @rest, Note = @note WHERE ID = @id", values);
                else {
                    db.ExecuteNonQuery(
                        @"INSERT INTO resv_routine_exercises (RoutineID, SortOrder, ExerciseID, GroupNo, Setup, Unit,
                            RestSec, Note)
                        VALUES (@routine, @sort, @exercise, @group, @setup, @unit, @rest, @note)", values);
                    // The exercise just inserted is taken to be the routine's highest child id.
                    id = MaxId(db, "resv_routine_exercises", "RoutineID", routineId);
                }

                // Sets follow the same positional rule under each routine exercise; a newly
                // inserted exercise has no sets yet, so all of its sets are inserted.
                List<long> sets = ChildIds(db, "resv_routine_sets", "RoutineExerciseID", id);
                for (int j = 0; j < row.Sets.Count; j++) {
                    ResvRoutineSetSync set = row.Sets[j];
                    long setId = j < sets.Count ? sets[j] : 0;
                    DbParam[] setValues = [
                        new DbParam("parent", id),
                        new DbParam("sort", j),
                        new DbParam("kind", set.Kind),
                        new DbParam("weight", (object) set.Weight ?? DBNull.Value),
                        new DbParam("min", (object) set.RepsMin ?? DBNull.Value),
                        new DbParam("max", (object) set.RepsMax ?? DBNull.Value),
                        new DbParam("duration", (object) set.DurationSec ?? DBNull.Value),
                        new DbParam("distance", (object) set.DistanceM ?? DBNull.Value),
                        new DbParam("id", setId)];

                    if (setId > 0)
                        db.ExecuteNonQuery(
                            @"UPDATE resv_routine_sets SET SortOrder = @sort, Kind = @kind, Weight = @weight,
                            RepsMin = @min, RepsMax = @max, DurationSec = @duration, DistanceM = @distance WHERE ID = @id", setValues);
                    else
                        db.ExecuteNonQuery(
                            @"INSERT INTO resv_routine_sets (RoutineExerciseID, SortOrder, Kind, Weight, RepsMin,
                                RepsMax, DurationSec, DistanceM)
                            VALUES (@parent, @sort, @kind, @weight, @min, @max, @duration, @distance)", setValues);
                }
                // Stored sets beyond the incoming count are deleted: three stored sets and two
                // incoming ones leave the third deleted.
                foreach (long removed in sets.Skip(row.Sets.Count))
                    db.ExecuteNonQuery("DELETE FROM resv_routine_sets WHERE ID = @id", new DbParam("id", removed));
            }

            // Stored exercises beyond the incoming count are deleted together with their sets.
            foreach (long removed in existing.Skip(incoming.Count))
                DeleteRoutineExerciseRows(db, removed);
        }

        /// <summary>
        /// Children are removed before their parents: sets, then routine exercises, then routines,
        /// then the program.
        /// </summary>
        static void DeleteProgramRows(DataProvider db, long programId) {
            foreach (long routineId in ChildIds(db, "resv_routines", "ProgramID", programId))
                DeleteRoutineRows(db, routineId);
            db.ExecuteNonQuery("DELETE FROM resv_programs WHERE ID = @id", new DbParam("id", programId));
        }
        static void DeleteRoutineRows(DataProvider db, long routineId) {
            foreach (long childId in ChildIds(db, "resv_routine_exercises", "RoutineID", routineId))
                DeleteRoutineExerciseRows(db, childId);
            db.ExecuteNonQuery("DELETE FROM resv_routines WHERE ID = @id", new DbParam("id", routineId));
        }
        static void DeleteRoutineExerciseRows(DataProvider db, long exerciseId) {
            db.ExecuteNonQuery("DELETE FROM resv_routine_sets WHERE RoutineExerciseID = @id", new DbParam("id", exerciseId));
            db.ExecuteNonQuery("DELETE FROM resv_routine_exercises WHERE ID = @id", new DbParam("id", exerciseId));
        }

        /// <summary>
        /// Ordered by SortOrder then ID, the order that the positional matching above depends on.
        /// Table and column names are interpolated into the SQL, and every caller passes fixed
        /// names.
        /// </summary>
        static List<long> ChildIds(DataProvider db, string table, string parentColumn, long parentId) {
            List<long> ids = new List<long>();
            using (IDataReader r = db.ExecuteReader($"SELECT ID FROM {table} WHERE {parentColumn} = @parent ORDER BY SortOrder, ID", new DbParam("parent", parentId)))
                while (r.Read())
                    ids.Add(Convert.ToInt64(r["ID"]));
            return ids;
        }

        /// <summary>
        /// Returns 0 when the parent has no children, because MAX over no rows yields NULL.
        /// </summary>
        static long MaxId(DataProvider db, string table, string parentColumn, long parentId) {
            object v = db.ExecuteScalar($"SELECT MAX(ID) FROM {table} WHERE {parentColumn} = @parent", new DbParam("parent", parentId));
            return v == null || v == DBNull.Value ? 0L : Convert.ToInt64(v);
        }

        static void ImportMemberPhotos(List<ResvMemberPhotoSync> incoming, CodeLookup codes, SkipLog skipped) {
            foreach (ResvMemberPhotoSync row in incoming) {
                long? partner = codes.PartnerId(row.PartnerCode);
                // An unknown partner code skips the row with a report; there is no member to
                // attach a photo to.
                if (partner == null) {
                    skipped.Add("MemberPhotos", row.Key, $"member photo {row.PartnerCode}: unknown partner");
                    continue;
                }

                // A member has at most one detail image and one thumbnail (PartnerImage.Get). Only rows that
                // CARRY a photo are rebuilt: a settled photo arrives without bytes and must not strip theirs.
                if (string.IsNullOrEmpty(row.PhotoHash) || row.Photo != null) {
                    // Both kinds are removed, so only one image of the member remains.
                    foreach (bool detail in new[] {true, false}) {
                        // Both the detail image and the thumbnail at position 0 are removed before
                        // anything is written.
                        PartnerImage current = PartnerImage.Get(partner.Value, 0, detail);
                        if (current != null) PartnerImage.Delete(current.Id);
                    }

                    // A row with bytes is stored as a single thumbnail; a row with an empty hash
                    // leaves the member with no image at all.
                    if (row.Photo != null && row.Photo.Length > 0)
                        new PartnerImage {
                            // Negative sizes from the package are clamped to zero.
                            ItemId = partner.Value, Position = 0, IsThumbnail = true,
                            Width = Math.Max(0, row.Width), Height = Math.Max(0, row.Height),
                            Format = row.PhotoType, Data = row.Photo
                        }.CommitChanges();
                }
            }
        }

        /// <summary>Three-way merge of the local and the remote package against the state of the last exchange:
        /// yields the rows to push, the rows to apply locally and the new state.</summary>
        public static ResvSyncMerge Merge(ResvSyncPackage local, ResvSyncPackage remote, ResvSyncState state,
                                Func<string, long, ResvPhoto> loadPhoto = null) {
            // Rows added to push or apply are the package objects themselves unless a resolver
            // builds a copy, so bytes that SettlePhotos attaches to a pushed row also appear on
            // that row in the local package.
            ResvSyncMerge result = new ResvSyncMerge();
            ResvSyncPackage push = result.ToPush;
            ResvSyncPackage apply = result.ToApply;

            // Resources: when both sides changed a row, the remote row wins whole.
            new Table<ResvResourceSync>(r => r.Key, r => Hash(r.Canon()), (l, r, last) => r)
                .Merge(local.Resources, remote.Resources, state.Resources, push.Resources, apply.Resources, result.NewState.Resources);

            // Both deletion lists are passed, so schedule deletions travel in either direction.
            new Table<ResvScheduleSync>(s => s.Key, s => Hash(s.Canon()), (l, r, last) => r) {
                // Schedule rows are hard-deleted: a row known at the last exchange that has since vanished
                // from one side is a deletion, not something to resurrect from the other side's copy.
                Deletable = s => true
            }.Merge(local.Schedules, remote.Schedules, state.Schedules, push.Schedules, apply.Schedules, result.NewState.Schedules,
                push.DeletedSchedules, apply.DeletedSchedules);

            // Memberships: a conflict goes through MergeMembership, which keeps the later
            // paid-through date.
            new Table<ResvMembershipSync>(m => m.Key, m => Hash(m.Canon()), (l, r, last) => MergeMembership(l, r))
                .Merge(local.Memberships, remote.Memberships, state.Memberships, push.Memberships, apply.Memberships, result.NewState.Memberships);

            // Additive: sessions used on both sides since the last exchange are summed, never last-write-wins.
            new Table<ResvPassSync>(p => p.Key, p => Hash(p.Canon()) + "|" + p.UsedSessions,
                    MergePass) { Additive = true }
                .Merge(local.Passes, remote.Passes, state.Passes, push.Passes, apply.Passes, result.NewState.Passes);

            // Bookings: on a conflict the side with the later ModifiedAt, or CreatedAt when never
            // modified, wins, and a tie goes to the remote. The fixed-width stamp format makes the
            // ordinal comparison chronological.
            new Table<ResvBookingSync>(b => b.Key, b => Hash(b.Canon()),
                    (l, r, last) => string.CompareOrdinal(l.ModifiedAt ?? l.CreatedAt, r.ModifiedAt ?? r.CreatedAt) > 0 ? l : r)
                .Merge(local.Bookings, remote.Bookings, state.Bookings, push.Bookings, apply.Bookings, result.NewState.Bookings);

            // A folio charge's key moves with its booking, so a missing charge counts as deleted only where
            // both sides hold its booking.
            HashSet<string> bothBookings = new HashSet<string>(local.Bookings.Select(b => b.Key));
            // Only bookings held on both sides make their charges deletable; a charge whose
            // booking exists on one side only is never counted as deleted.
            bothBookings.IntersectWith(remote.Bookings.Select(b => b.Key));
            new Table<ResvFolioChargeSync>(c => c.Key, c => Hash(c.Canon()), (l, r, last) => r) {
                Deletable = c => bothBookings.Contains(c.BookingKey ?? string.Empty)
            }.Merge(local.FolioCharges, remote.FolioCharges, state.FolioCharges, push.FolioCharges, apply.FolioCharges, result.NewState.FolioCharges,
                push.DeletedFolioCharges, apply.DeletedFolioCharges);

            // Append-only attendance: no base, no last-write-wins. A row either exists on a side or it does not,
            // and the union is the truth — the same row arriving twice (once per exchange direction) is the same
            // instant, and the second copy simply finds it already present.
            HashSet<string> remoteCheckins = new HashSet<string>(remote.Checkins.Select(c => c.Key));
            // Check-ins bypass Table and the stored state entirely.
            HashSet<string> localCheckins = new HashSet<string>(local.Checkins.Select(c => c.Key));
            // Each side receives, by key, only the check-ins it lacks.
            push.Checkins.AddRange(local.Checkins.Where(c => !remoteCheckins.Contains(c.Key)));
            apply.Checkins.AddRange(remote.Checkins.Where(c => !localCheckins.Contains(c.Key)));

            // Catalogue: on conflict the remote row wins, except equipment status, where the later status stamp wins.
            new Table<ResvEquipmentSync>(e => e.Key, e => Hash(e.Canon()),
                    (l, r, last) => ResolvePhoto(l, r, last, (winner, mine) => {
                        // Example: if the local StatusAt is later, the local status, status note
                        // and stamp replace the remote's in the winning copy. A null stamp
                        // compares lowest, so a row without one never overrides.
                        if (string.CompareOrdinal(mine.StatusAt, winner.StatusAt) > 0) {
                            winner.Status = mine.Status;
                            winner.StatusNote = mine.StatusNote;
                            winner.StatusAt = mine.StatusAt;
                        }
                    }))
                .Merge(local.Equipment, remote.Equipment, state.Equipment, push.Equipment, apply.Equipment, result.NewState.Equipment);

            // Exercises and member photos use only the photo rule; the remote copy wins on every
            // other field.
            new Table<ResvExerciseSync>(x => x.Key, x => Hash(x.Canon()),
                    (l, r, last) => ResolvePhoto(l, r, last, null))
                .Merge(local.Exercises, remote.Exercises, state.Exercises, push.Exercises, apply.Exercises, result.NewState.Exercises);
            new Table<ResvMemberPhotoSync>(p => p.Key, p => Hash(p.Canon()),
                    (l, r, last) => ResolvePhoto(l, r, last, null))
                .Merge(local.MemberPhotos, remote.MemberPhotos, state.MemberPhotos, push.MemberPhotos, apply.MemberPhotos, result.NewState.MemberPhotos);

            // A program carries its whole delivered content (notes, exercises, sets): last-write-wins as a
            // whole, no field merge.
            // A deletion is a delete wherever both sides KNEW the program and the key has since vanished:
            // resurrecting it from the peer's stale copy would bring back a program its trainer removed.
            new Table<ResvProgramSync>(p => p.Key, p => Hash(p.Canon()), (l, r, last) => r) {
                // Programs are deletable in both directions, like schedules.
                Deletable = p => true
            }.Merge(local.Programs, remote.Programs, state.Programs, push.Programs, apply.Programs, result.NewState.Programs,
                push.DeletedPrograms, apply.DeletedPrograms);

            // Photos settle LAST, when both rows' hashes are final. The budget caps the bytes settled in one round.
            long budget = PhotoBudgetBytes;
            // loadPhoto can be supplied by the caller; by default LoadPhoto reads the bytes from
            // this device's tables.
            if (loadPhoto == null) loadPhoto = LoadPhoto;
            // One budget covers all three tables, in the order equipment, exercises, member
            // photos.
            SettlePhotos(push.Equipment, apply.Equipment, local.Equipment, remote.Equipment, state.Equipment, result.NewState.Equipment, "Equipment", loadPhoto, ref budget);
            SettlePhotos(push.Exercises, apply.Exercises, local.Exercises, remote.Exercises, state.Exercises, result.NewState.Exercises, "Exercises", loadPhoto, ref budget);
            SettlePhotos(push.MemberPhotos, apply.MemberPhotos, local.MemberPhotos, remote.MemberPhotos, state.MemberPhotos, result.NewState.MemberPhotos, "MemberPhotos", loadPhoto, ref budget);

            return result;
        }

        /// <summary>Conflict resolution for a photo row: a copy of the remote row wins, keeping this device's
        /// local id; where the row was never synced and only the local side has a photo, the local photo hash
        /// is kept (without its bytes).</summary>
        static T ResolvePhoto<T>(T local, T remote, string last, Action<T, T> fields = null) where T : class, IResvPhotoRow {
            // The copy goes through JSON, so LocalId, which JSON ignores, is lost and restored
            // from the local row below.
            T winner = Copy(remote);
            fields?.Invoke(winner, local); // the scalar rule still applies to the non-photo columns
            winner.LocalId = local.LocalId; // photos are loaded by this device's local id
            // Example: a row first seen on both sides, the remote without a photo and the local
            // with one. The merged row keeps the local hash and type but no bytes, and
            // SettlePhotos then loads the bytes for the push.
            if (last == null && string.IsNullOrEmpty(remote.PhotoHash) && !string.IsNullOrEmpty(local.PhotoHash)) {
                winner.PhotoHash = local.PhotoHash;
                winner.Photo = null;
                winner.PhotoType = local.PhotoType;
            }
            return winner;
        }

        /// <summary>Attaches photo bytes to pushed rows whose photo the remote side lacks, within the budget.
        /// A row whose photo cannot travel this round is withheld whole and keeps its previous state.</summary>
        static void SettlePhotos<T>(List<T> push, List<T> apply, List<T> local, List<T> remote, Dictionary<string, string> state, Dictionary<string, string> newState,
                string table, Func<string, long, ResvPhoto> loadPhoto, ref long budget) where T : class, IResvPhotoRow {
            // The hashes each side held before the merge, by key, to tell which side a settled
            // row's hash came from.
            Dictionary<string, string> localHashes = new Dictionary<string, string>();
            foreach (T row in local) localHashes[row.Key] = row.PhotoHash;
            Dictionary<string, string> remoteHashes = new Dictionary<string, string>();
            foreach (T row in remote) remoteHashes[row.Key] = row.PhotoHash;

            // Apply first: a row withheld here is withheld from the push below as well.
            foreach (T row in apply.ToList()) {
                if (string.IsNullOrEmpty(row.PhotoHash) || row.Photo != null) continue; // already in the payload
                if (localHashes.TryGetValue(row.Key, out string mine) && mine == row.PhotoHash) continue;   // already here
                // The row is kept when the remote holds a different hash, since the settled hash
                // then came from this side. When the remote holds this very hash, or lacks the
                // row, the bytes are not at hand and the row is withheld.
                if (remoteHashes.TryGetValue(row.Key, out string theirs) && theirs != row.PhotoHash) continue;
                Withhold(push, apply, state, newState, row);
            }

            // A pushed row whose hash the remote already holds needs no bytes.
            foreach (T row in push.ToList()) {
                if (string.IsNullOrEmpty(row.PhotoHash) || row.Photo != null) continue;
                if (remoteHashes.TryGetValue(row.Key, out string theirs) && theirs == row.PhotoHash) continue;
                ResvPhoto photo = loadPhoto(table, row.LocalId);
                // A photo that cannot be loaded or does not fit withholds the whole row, so its
                // hash never reaches the remote without bytes.
                if (photo == null || photo.Data == null || photo.Data.Length == 0 || !Fits(photo, ref budget)) {
                    Withhold(push, apply, state, newState, row);
                    continue;
                }
                row.Photo = photo.Data;
                row.PhotoType = photo.Type;
            }
        }

        /// <summary>Drops a row from this round and restores its previous state, so it is retried next time.</summary>
        static void Withhold<T>(List<T> push, List<T> apply, Dictionary<string, string> state, Dictionary<string, string> newState, T row) where T : class, IResvPhotoRow {
            // Removing the row from both lists covers a row settled as both pushed and applied.
            push.Remove(row);
            apply.Remove(row);
            if (state.TryGetValue(row.Key, out string last))
                newState[row.Key] = last;
            else
                newState.Remove(row.Key);
        }

        /// <summary>The remote row wins, but a paid period never shrinks: the later PaidThrough is kept.</summary>
        static ResvMembershipSync MergeMembership(ResvMembershipSync local, ResvMembershipSync remote) {
            // Example: a local PaidThrough later than the remote one gives a copy of the remote
            // row with the local PaidThrough. An equal or earlier local date returns the remote
            // row itself. A null date compares lowest.
            if (string.CompareOrdinal(local.PaidThrough, remote.PaidThrough) <= 0)
                return remote;

            ResvMembershipSync result = Copy(remote);
            result.PaidThrough = local.PaidThrough;
            return result;
        }

        static ResvPassSync MergePass(ResvPassSync local, ResvPassSync remote, string last) {
            int merged;
            // last is the stored stamp, the row hash plus '|' and UsedSessions, so the text after
            // the final '|' is the used count at the last exchange.
            int lastIndex = last == null ? -1 : last.LastIndexOf('|');
            // Example: used count 3 at the last exchange, 5 locally and 4 remotely. Each side
            // added its own sessions, so the merged count is 5 + 4 - 3 = 6. With no stored count,
            // min(5, 4) = 4 counts as shared and the result is 5.
            if (lastIndex < 0 || !int.TryParse(last.Substring(lastIndex + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out merged))
                merged = Math.Min(local.UsedSessions, remote.UsedSessions); // never synced: count the common part once

            ResvPassSync result = Copy(remote);
            // The count is clamped at zero. Reaching a positive total marks the pass used up, and
            // Charged on either side keeps it charged.
            result.UsedSessions = Math.Max(0, local.UsedSessions + remote.UsedSessions - merged);
            if (result.TotalSessions > 0 && result.UsedSessions >= result.TotalSessions) result.Status = (int) PassStatus.UsedUp;
            result.Charged = local.Charged || remote.Charged;
            return result;
        }

        /// <summary>
        /// A deep copy made through JSON; members marked JsonIgnore, such as LocalId, come back at
        /// their defaults.
        /// </summary>
        static T Copy<T>(T row) {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(row));
        }

        /// <summary>Composite key readable across machines: values joined unambiguously.</summary>
        internal static string Join(params object[] values) {
            // Parts are separated by \x1F. A null becomes an empty string, so null and empty parts
            // give the same key. Doubles use the round-trip format and other values the invariant
            // culture, so equal values give equal keys on every machine. Example: Join("A", 2,
            // true) gives "A", "2" and "True" separated by \x1F.
            StringBuilder str = new StringBuilder();
            foreach (object value in values) {
                if (str.Length > 0) str.Append('\x1F');
                str.Append(value is double d ? d.ToString("R", CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            return str.ToString();
        }

        /// <summary>Whether a check-in note marks a check-out.</summary>
        internal static bool IsCheckOutNote(string note) {
            // Only a note equal to "out", in any letter case, marks a check-out. The flag is part
            // of a check-in's key, so an arrival and a departure in the same second stay two rows.
            return string.Equals(note, "out", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A row's stamp is the SHA-1 of its canonical text in UTF-8, as Base64. Base64 contains no
        /// '|', so the pass stamp can split off its used count at the last '|'.
        /// </summary>
        static string Hash(string canon) {
            using (SHA1 sha = SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(canon)));
        }

        /// <summary>
        /// Hash of the raw photo bytes, in the same Base64 SHA-1 form as row stamps.
        /// </summary>
        static string PhotoHash(byte[] photo) {
            if (photo == null || photo.Length == 0) return string.Empty; // the conventional empty: no photo
            using (SHA1 sha = SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(photo));
        }

        /// <summary>
        /// NULL numeric columns become null instead of zero.
        /// </summary>
        static double? NullableDouble(object value) {
            return value == null || value == DBNull.Value ? (double?) null : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
        static int? NullableInt(object value) {
            return value == null || value == DBNull.Value ? (int?) null : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// NULL text columns become empty strings, not null.
        /// </summary>
        static string Text(object value) {
            return value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Accepts a DateTime or its text. NULL and empty text give null, which callers test in
        /// order to drop rows without a stamp.
        /// </summary>
        static string FormatDb(object value) {
            if (value == null || value == DBNull.Value) return null;
            if (value is DateTime timestamp) return Format(timestamp);
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return string.IsNullOrEmpty(text) ? (string) null : Format(DateTime.Parse(text, CultureInfo.InvariantCulture));
        }

        /// <summary>Drops sub-second precision, so a stamp written back and read again compares equal and a row
        /// does not look perpetually changed.</summary>
        static DateTime Truncate(DateTime value) {
            // Example: 12:00:00.750 becomes 12:00:00.000, and the Kind is kept.
            return new DateTime(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond, value.Kind);
        }

        /// <summary>
        /// Format truncates first. Parse throws on null or on any other layout; ParseNullable turns
        /// null or empty into null instead.
        /// </summary>
        static string Format(DateTime value) { return Truncate(value).ToString(DateFormat, CultureInfo.InvariantCulture); }
        static string Format(DateTime? value) { return value == null ? null : Format(value.Value); }
        static DateTime Parse(string value) { return DateTime.ParseExact(value, DateFormat, CultureInfo.InvariantCulture); }
        static DateTime? ParseNullable(string value) { return string.IsNullOrEmpty(value) ? (DateTime?) null : Parse(value); }

        /// <summary>Skipped rows, both as messages and addressable by table and key, so the exchange can tell
        /// a skipped row apart from a transport failure without parsing the prose.</summary>
        sealed class SkipLog {
            /// <summary>
            /// Only Skipped and SkippedKeys of this package are ever filled.
            /// </summary>
            public ResvSyncPackage Report { get; } = new ResvSyncPackage();

            /// <summary>
            /// Each SkippedKeys entry is the table name, TableSeparator and the row key, the shape
            /// that ResvSyncMerge.Forget splits.
            /// </summary>
            public void Add(string table, string key, string message) {
                Report.Skipped.Add(message);
                Report.SkippedKeys.Add(table + TableSeparator + key);
            }
        }

        /// <summary>
        /// Three-way merge of one table: key identifies a row, stamp fingerprints its content, and
        /// resolve settles a row changed on both sides, given both rows and the base stamp.
        /// </summary>
        sealed class Table<T> where T : class {
            readonly Func<T, string> key, stamp;
            readonly Func<T, T, string, T> resolve;
            /// <summary>
            /// With no Deletable, or when the deletion lists are not passed, a row missing on one
            /// side is never treated as deleted.
            /// </summary>
            public Func<T, bool> Deletable { get; set; }

            /// <summary>Rows equal on both sides but changed since the last exchange still go through the
            /// resolver: the same change made on both sides counts twice.</summary>
            public bool Additive { get; set; }

            public Table(Func<T, string> key, Func<T, string> stamp, Func<T, T, string, T> resolve) {
                this.key = key;
                this.stamp = stamp;
                this.resolve = resolve;
            }

            /// <param name="toDeleteRemote">Rows the remote side still holds unchanged since the last exchange
            /// but the local side no longer has: the local device deleted them, and the deletion goes up.</param>
            /// <param name="toDeleteLocal">The same seen from the other side: rows the remote side deleted,
            /// to be deleted locally. Only rows accepted by <see cref="Deletable"/> count as deleted.</param>
            public void Merge(List<T> local, List<T> remote, Dictionary<string, string> state,
                    List<T> toPush, List<T> toApply, Dictionary<string, string> newState,
                    List<T> toDeleteRemote = null, List<T> toDeleteLocal = null) {
                Dictionary<string, T> localRows = Index(local);
                Dictionary<string, T> remoteRows = Index(remote);

                // Each key on either side is visited once. Keys present only in the old state,
                // gone from both sides, are not carried into the new state.
                foreach (string k in localRows.Keys.Union(remoteRows.Keys)) {
                    localRows.TryGetValue(k, out T l);
                    remoteRows.TryGetValue(k, out T r);
                    state.TryGetValue(k, out string last); // 3-way base; absent = not synced since upgrade
                    string localHash = l == null ? null : stamp(l);
                    string remoteHash = r == null ? null : stamp(r);

                    if (l != null && r != null) {
                        // Equal stamps end the row, unless Additive is set and both sides moved
                        // away from the base; the resolver then counts the same change from both
                        // sides.
                        if (localHash == remoteHash && !(Additive && last != null && localHash != last)) {
                            newState[k] = localHash;
                            continue;
                        }

                        // Only the local side changed: push it. Only the remote changed: apply it.
                        // Both changed: resolve, then push or apply the settled row only to a side
                        // whose stamp differs from it.
                        if (remoteHash == last) {
                            toPush.Add(l);
                            newState[k] = localHash;
                        } else if (localHash == last) {
                            toApply.Add(r);
                            newState[k] = remoteHash;
                        } else {
                            T settled = resolve(l, r, last);
                            string settledHash = stamp(settled);
                            if (settledHash != remoteHash) toPush.Add(settled);
                            if (settledHash != localHash) toApply.Add(settled);
                            newState[k] = settledHash;
                        }
                        continue;
                    }

                    if (l != null) { // remote does not have it
                        // A local row that is missing remotely and unchanged since the base was
                        // deleted on the remote side; it is deleted here when the table allows it.
                        if (last != null && localHash == last && toDeleteLocal != null && (Deletable?.Invoke(l) ?? false)) {
                            toDeleteLocal.Add(l);
                            continue;
                        }
                        // New or changed locally: push it.
                        if (last == null || localHash != last)
                            toPush.Add(l);
                        // A row known at the base, unchanged and not deletable, is neither pushed
                        // nor deleted; only its stamp is kept.
                        newState[k] = localHash;
                        continue;
                    }

                    // Only the remote has it.
                    if (last != null && remoteHash == last && toDeleteRemote != null && (Deletable?.Invoke(r) ?? false)) {
                        toDeleteRemote.Add(r);
                        continue;
                    }
                    // A remote-only row is applied when the base did not know it, or, in a
                    // deletable table, when it changed since the base. In other tables a known row
                    // missing locally is not applied again.
                    if (last == null || (toDeleteRemote != null && (Deletable?.Invoke(r) ?? false)))
                        toApply.Add(r);
                    newState[k] = remoteHash;
                }
            }

            /// <summary>
            /// If two rows share a key, the later one replaces the earlier.
            /// </summary>
            Dictionary<string, T> Index(List<T> rows) {
                Dictionary<string, T> map = new Dictionary<string, T>();
                foreach (T row in rows) map[key(row)] = row;
                return map;
            }
        }

        /// <summary>Codes of partners, items, users and locations, cached per package application.</summary>
        sealed class CodeLookup {
            /// <summary>
            /// The partner, user and location maps are loaded in full on first use and kept for
            /// this lookup's lifetime. Entries without a code are skipped, and when codes repeat,
            /// the last id wins in the reverse map.
            /// </summary>
            Dictionary<long, string> partnerCodes, userCodes, locationCodes;
            Dictionary<string, long> partnerIds, userIds, locationIds;

            /// <summary>
            /// Returns null for an id whose partner has no code or does not exist.
            /// </summary>
            public string PartnerCode(long id) {
                LoadPartners();
                return partnerCodes.TryGetValue(id, out string code) ? code : null;
            }

            public long? PartnerId(string code) {
                if (string.IsNullOrEmpty(code)) return null;
                LoadPartners();
                return partnerIds.TryGetValue(code, out long id) ? id : (long?) null;
            }

            void LoadPartners() {
                if (partnerCodes != null) return;
                partnerCodes = new Dictionary<long, string>();
                partnerIds = new Dictionary<string, long>();
                foreach (Partner partner in Partner.GetAll()) {
                    if (string.IsNullOrEmpty(partner.Code)) continue;
                    partnerCodes[partner.Id] = partner.Code;
                    partnerIds[partner.Code] = partner.Id;
                }
            }

            /// <summary>
            /// Items are cached by id and by code, misses included, so an unknown code costs one
            /// query per lookup object.
            /// </summary>
            readonly Dictionary<long, string> itemCodes = new Dictionary<long, string>();
            readonly Dictionary<string, long?> itemIds = new Dictionary<string, long?>();

            // Items are looked up one at a time and each answer is cached.
            public string ItemCode(long id) {
                // Ids of 0 or below are not queried and give null.
                if (!itemCodes.TryGetValue(id, out string code))
                    itemCodes[id] = code = id <= 0 ? null : Item.GetById(id)?.Code;
                return code;
            }

            public long? ItemId(string code) {
                if (string.IsNullOrEmpty(code)) return null;
                // An empty code returns null without a query; a null answer is cached like a found
                // id.
                if (!itemIds.TryGetValue(code, out long? id))
                    itemIds[code] = id = Item.GetByCode(code, false)?.Id;
                return id;
            }

            public string UserCode(long id) {
                LoadUsers();
                return userCodes.TryGetValue(id, out string code) ? code : null;
            }

            public long? UserId(string code) {
                if (string.IsNullOrEmpty(code)) return null;
                LoadUsers();
                return userIds.TryGetValue(code, out long id) ? id : (long?) null;
            }

            void LoadUsers() {
                if (userCodes != null) return;
                userCodes = new Dictionary<long, string>();
                userIds = new Dictionary<string, long>();
                foreach (User user in User.GetAll()) {
                    if (string.IsNullOrEmpty(user.Code)) continue;
                    userCodes[user.Id] = user.Code;
                    userIds[user.Code] = user.Id;
                }
            }

            public string LocationCode(long id) {
                LoadLocations();
                return locationCodes.TryGetValue(id, out string code) ? code : null;
            }

            public long? LocationId(string code) {
                if (string.IsNullOrEmpty(code)) return null;
                LoadLocations();
                return locationIds.TryGetValue(code, out long id) ? id : (long?) null;
            }

            void LoadLocations() {
                if (locationCodes != null) return;
                locationCodes = new Dictionary<long, string>();
                locationIds = new Dictionary<string, long>();
                foreach (Location location in Location.GetAll()) {
                    if (string.IsNullOrEmpty(location.Code)) continue;
                    locationCodes[location.Id] = location.Code;
                    locationIds[location.Code] = location.Id;
                }
            }
        }
    }
}
