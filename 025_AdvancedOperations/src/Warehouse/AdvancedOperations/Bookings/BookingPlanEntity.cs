using System;
using System.Collections.Generic;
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
		static readonly BookingPlanEntity staticEntity = new BookingPlanEntity ();

		protected override BookingPlanEntity [] EntityCache
		{
			get { lock (syncRoot) return GetEntityCache (entityCache, entityCacheRefresh); }
			set { lock (syncRoot) { entityCache = value; entityCacheRefresh = GetNextCacheRefresh (); } }
		}

		protected override object WriteLock => writeLock;

		protected override string DatabaseCategory => "BookingPlan";

		protected override string LastDatabaseProfile
		{
			get => lastDatabaseProfile;
			set => lastDatabaseProfile = value;
		}

		public static IEnumerable<BookingPlanEntity> Get (bool clone = true)
		{
			return staticEntity.GetAllEntities (clone);
		}

		public static void Delete (long id)
		{
			staticEntity.DeleteEntity (id);
		}
	}
}
