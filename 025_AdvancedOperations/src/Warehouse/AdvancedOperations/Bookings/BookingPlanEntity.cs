using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Business.Entities;
using Warehouse.Widgets;

namespace Warehouse.AdvancedOperations.Bookings
{
	/// <summary>
	/// An entry of the booking plan (a plan, a location's box on it, a page tab's state), kept in
	/// the database's custom configuration like the other layouts' entities.
	/// </summary>
	public class BookingPlanEntity : EntityBase<BookingPlanEntity>
	{
		static readonly object syncRoot = new object ();
		static BookingPlanEntity [] entityCache;
		static DateTime? entityCacheRefresh;
		static readonly object writeLock = new object ();
		static string lastDatabaseProfile = string.Empty;
		static string databaseProfile = string.Empty;
		static readonly BookingPlanEntity staticEntity = new BookingPlanEntity ();

		/// <summary>The entity the static helpers and the layout settings page set the profile in use on.</summary>
		public static BookingPlanEntity StaticEntity => staticEntity;

		protected override BookingPlanEntity [] EntityCache
		{
			get { lock (syncRoot) return GetEntityCache (entityCache, entityCacheRefresh); }
			set { lock (syncRoot) { entityCache = value; entityCacheRefresh = GetNextCacheRefresh (); } }
		}

		protected override object WriteLock => writeLock;

		protected override string DatabaseCategory => "BookingPlan";

		/// <summary>The plan layout profile in use (BookingConfiguration.BookingPlanLayoutProfile); "" is the default one.</summary>
		[Newtonsoft.Json.JsonIgnore]
		public override string DatabaseProfile
		{
			get => databaseProfile;
			set => databaseProfile = value;
		}

		protected override string LastDatabaseProfile
		{
			get => lastDatabaseProfile;
			set => lastDatabaseProfile = value;
		}

		public static IEnumerable<BookingPlanEntity> Get (bool clone = true)
		{
			return staticEntity.GetAllEntities (clone);
		}

		/// <summary>The names of the plan layout profiles stored in the database.</summary>
		public static string [] GetAllProfiles ()
		{
			return CustomConfig.GetAllProfiles (staticEntity.DatabaseCategory);
		}

		/// <summary>Makes a new layout profile, a copy of the one in use, and puts it in use.</summary>
		public static void CreateProfile (string profile)
		{
			staticEntity.CreateNewProfile (profile);
		}

		public static void DeleteProfile (string profile)
		{
			staticEntity.DeleteExistingProfile (profile);
		}

		/// <summary>Writes the changes still waiting and drops the cached entities (a page that shows them closes).</summary>
		public static void Flush ()
		{
			staticEntity.FlushCache ();
		}

		public static void Delete (long id)
		{
			staticEntity.DeleteEntity (id);
		}

		/// <summary>Whether the location may be booked by the operation: the program's location check, whose warning the user may accept.</summary>
		public static bool IsLocationAllowed (Operation operation, long locationId, out string error, out string warning)
		{
			return BusinessDomain.CanUseLocationInOperation (operation, locationId, out error, out warning);
		}

		const string AttachmentCategory = "BookingPlanAttachment";

		/// <summary>The entry's attachment (a plan's background picture), or a new one under its key when it has none.</summary>
		public static CustomConfig GetOrNewAttachment (long entityId)
		{
			string key = AttachmentCategory + entityId.ToString (CultureInfo.InvariantCulture);
			return GetAttachment (key) ?? new CustomConfig { Key = key };
		}

		public static CustomConfig GetAttachment (string key)
		{
			return CustomConfig.Get (AttachmentCategory, databaseProfile, key).FirstOrDefault ();
		}

		public static void SaveAttachment (CustomConfig attachment)
		{
			attachment.Category = AttachmentCategory;
			attachment.Profile = databaseProfile;
			attachment.CommitChanges ();
		}

		public static void DeleteAttachment (long entityId)
		{
			CustomConfig.Delete (AttachmentCategory, databaseProfile, AttachmentCategory + entityId.ToString (CultureInfo.InvariantCulture));
		}
	}
}
