/*
 * Maps a bookable service row to database columns through DbColumn attributes and passes itself to
 * the shared data access provider to add or update it, to list all services, or to delete one by
 * id.
 */
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Resv
{
	public class BookableService
	{
		[DbColumn(DataField.ResvServiceId)]
		public long Id { get; set; } = -1;

		[DbColumn(DataField.ResvServiceItemId)]
		public long ItemId { get; set; }

		[DbColumn(DataField.ResvServiceDurationMinutes)]
		public int DurationMinutes { get; set; } = 60;

		[DbColumn(DataField.ResvServiceBufferMinutes)]
		public int BufferMinutes { get; set; } = 0;

		[DbColumn(DataField.ResvServiceRequiredKind)]
		public ResourceKind RequiredKind { get; set; }

		[DbColumn(DataField.ResvServiceDepositPercent)]
		public double DepositPercent { get; set; } = 0;

		[DbColumn(DataField.ResvServiceIsActive)]
		public bool IsActive { get; set; } = true;

		/// <summary>
		/// Hands this instance to the provider and returns the same instance, so a call can be
		/// chained after setting properties.
		/// </summary>
		public BookableService CommitChanges()
		{
			BusinessDomain.DataAccessProvider.AddUpdateResvService(this);
			return this;
		}

		public static LazyListModel<BookableService> GetAll()
		{
			return BusinessDomain.DataAccessProvider.GetAllResvServices<BookableService>();
		}

		public static void Delete(long id)
		{
			BusinessDomain.DataAccessProvider.DeleteResvService(id);
		}
	}
}
