/*
 * Maps a bookable resource to database columns through DbColumn attributes, with a number after
 * the field on the text columns. Saving, listing and deleting all go through the shared data
 * access provider. Deletion comes as two calls: RequestDelete returns the provider's
 * DeletePermission for an id, and Delete asks the provider to remove it. The clean state is stored
 * as a plain integer, and GetAllCleanStates supplies the readable label for each value.
 */
using System.Collections.Generic;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Resv
{
	public class Resource
	{
		[DbColumn(DataField.ResvResourceId)]
		public long Id { get; set; } = -1;

		[DbColumn(DataField.ResvResourceCode, 50)]
		public string Code { get; set; } = string.Empty;

		[DbColumn(DataField.ResvResourceName, 255)]
		public string Name { get; set; } = string.Empty;

		[DbColumn(DataField.ResvResourceKind)]
		public ResourceKind Kind { get; set; }

		[DbColumn(DataField.ResvResourceCapacity)]
		public int Capacity { get; set; } = 1;

		[DbColumn(DataField.ResvResourceLocationId)]
		public long? LocationId { get; set; }

		[DbColumn(DataField.ResvResourceEmployeeId)]
		public long? EmployeeId { get; set; }

		[DbColumn(DataField.ResvResourceColor, 20)]
		public string Color { get; set; }

		[DbColumn(DataField.ResvResourceOrdinal)]
		public int Ordinal { get; set; }

		[DbColumn(DataField.ResvResourceNote, 1000)]
		public string Note { get; set; }

		[DbColumn(DataField.ResvResourceIsActive)]
		public bool IsActive { get; set; } = true;

		[DbColumn(DataField.ResvResourceCommissionPercent)]
		public double CommissionPercent { get; set; } = 0;

		/// <summary>
		/// Starts at 1, which GetAllCleanStates labels as clean; 2 is dirty and 3 is being cleaned.
		/// </summary>
		[DbColumn(DataField.ResvResourceCleanState)]
		public int CleanState { get; set; } = 1;

		public Resource CommitChanges()
		{
			BusinessDomain.DataAccessProvider.AddUpdateResvResource(this);
			return this;
		}

		/// <summary>
		/// Builds a new array on each call, with the labels taken from Translator.GetString at call
		/// time.
		/// </summary>
		public static KeyValuePair<int, string>[] GetAllCleanStates()
		{
			return new KeyValuePair<int, string>[] {
				new KeyValuePair<int, string>(1, Translator.GetString("Clean")),
				new KeyValuePair<int, string>(2, Translator.GetString("Dirty")),
				new KeyValuePair<int, string>(3, Translator.GetString("Being cleaned"))
			};
		}

		public static LazyListModel<Resource> GetAll()
		{
			return BusinessDomain.DataAccessProvider.GetAllResvResources<Resource>();
		}

		/// <summary>
		/// Only returns the provider's DeletePermission for the id; it removes nothing by itself.
		/// </summary>
		public static DeletePermission RequestDelete(long id)
		{
			return BusinessDomain.DataAccessProvider.CanDeleteResvResource(id);
		}

		public static void Delete(long id)
		{
			BusinessDomain.DataAccessProvider.DeleteResvResource(id);
		}
	}
}
