/*
 * Adapts the generic group editing panel to custom report groups. It loads groups with
 * CustomReportGroup.GetAll and treats the group with Id 1 as the root of all groups. It asks
 * CustomReportGroup for permission before deleting, and rebuilds the reports menu structure after
 * each create or delete.
 */
using System.Linq;

using Gtk;

using Warehouse.Data;
using Warehouse.Presentation.Widgets;
using Warehouse.ReportDesigner;

internal sealed class CustomReportGroupsPanel : GroupsEditPanel < CustomReportGroup >
{

	public CustomReportGroupsPanel (bool sortTreeGroups = false) : base (sortTreeGroups)
	{
	}

	protected override CustomReportGroup CreateNewGroup ()
	{
		return new CustomReportGroup ();
	}

	protected override void OnGroupCreated ()
	{
		base.OnGroupCreated ();
		MenuIntegration.ReinitializeReportsStructure ();
	}

	protected override CustomReportGroup[] GetAllRootGroups ()
	{
		return CustomReportGroup.GetAll ();
	}

	protected override CustomReportGroup GetAllGroupsRoot (CustomReportGroup[] groups)
	{
		// Returns null when no loaded group has Id 1.
		return groups.FirstOrDefault (child => child.Id == 1L);
	}

	protected override DeletePermission GetDeletePermission (CustomReportGroup group)
	{
		return CustomReportGroup.RequestDelete (group.Id);
	}

	protected override void DeleteGroup (CustomReportGroup group)
	{
		group.Delete ();
	}

	protected override void OnGroupDeleted ()
	{
		base.OnGroupDeleted ();
		MenuIntegration.ReinitializeReportsStructure ();
	}

}
