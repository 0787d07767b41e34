using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.ReportDesigner
{
	public class CustomReportGroup : GroupBase<CustomReportGroup>
	{
		#region [ Private static members ]

		private static bool DefaultGroupChecked;

		#endregion

		// The groups are kept as reports of the group kind (CustomReport), in no table of their own.
		protected override string TableName => null;

		public CustomReportGroup()
		{ }

		private CustomReportGroup(CustomReport entity)
		{
			Id = entity.Id;
			Name = entity.Name;
			Code = entity.Code;
		}

		public override CustomReportGroup CommitChanges()
		{
			// The parent is known by its code; it is stored as the id of the group of that code.
			var entity = new CustomReport(this) {
				GroupId = GetAll().FirstOrDefault(g => g.Code == ParentCode && ParentCode != string.Empty)?.Id ?? -1
			};
			entity.CommitChanges();
			Id = entity.Id;
			return this;
		}

		public void Delete()
		{
			if (Id <= 0) return;

			CustomReport.Delete(Id);
		}

		public static new CustomReportGroup[] GetAll()
		{
			var groups = CustomReport.GetAll().Where(e => e.EntityType == CustomReportEntityType.Group).ToList();
			return groups.Select(e => new CustomReportGroup(e) { ParentCode = groups.FirstOrDefault(p => p.Id == e.GroupId)?.Code ?? string.Empty }).ToArray();
		}

		public static void EnsureDefaultGroup()
		{
			// The flag only blocks re-entry while the check runs: committing the default group
			// calls back into EnsureDefaultGroup via CustomReport.CommitChanges and GetAll. It is
			// cleared in finally, so every later call checks again.
			if (DefaultGroupChecked) return;
			try
			{
				DefaultGroupChecked = true;
				if (CustomReport.GetAll().FirstOrDefault(r => r.Id == 1) == null)
				{
					new CustomReportGroup {
						Id = 1,
						Name = Translator.GetString("Custom Reports"),
						Code = "CustomReports"
					}.CommitChanges();
				}
			}
			finally
			{
				DefaultGroupChecked = false;
			}
		}

		public static DeletePermission RequestDelete(long id)
		{
			var groupId = id;

			// Group 1 is the default group created by EnsureDefaultGroup.
			if (groupId == 1) // default report group cannot be deleted
				return DeletePermission.Forbidden;

			// Deleting a group that still holds reports is allowed but flagged, since those
			// reports would point at a missing group.
			if (CustomReport.GetAll().Any(report => report.GroupId == groupId))
				return DeletePermission.Inconvenient;

			return DeletePermission.Allowed;
		}
	}
}
