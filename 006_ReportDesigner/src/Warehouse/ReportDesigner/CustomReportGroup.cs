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

		public CustomReportGroup()
		{ }

		private CustomReportGroup(CustomReport entity)
		{
			id = entity.Id;
			name = entity.Name;
			code = entity.Code;
		}

		public override void CommitChanges(bool checkCode = true)
		{
			// A negative id marks a group that has never been saved, which decides whether the log
			// entry says created or changed.
			bool created = id < 0;
			var entity = new CustomReport(this) {
				GroupId = parent == null ? -1 : parent.Id
			};
			// The id assigned when the wrapper is saved is copied back so children are committed
			// under the right parent.
			entity.CommitChanges();
			id = entity.Id;
			LogCommitted(Translator.GetString("Designed Reports"), created);
			CommitChildrenChanges(checkCode);
		}

		public override void Delete()
		{
			if (id <= 0) return;

			CustomReport.Delete(id);
			LogDelete(Translator.GetString("Designed Reports"));
		}

		public static CustomReportGroup[] GetAll()
		{
			var all = CustomReport.GetAll().Where(e => e.EntityType == CustomReportEntityType.Group).Select(e => new CustomReportGroup(e)).ToList();
			MakeGroupTree(all);
			return all.ToArray();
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
