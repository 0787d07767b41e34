/// <summary>
/// The restriction names of the CRM activity types' list, in the style of the activities' own (CrmActivities.Edit).
/// </summary>
internal static class OperationRestrictions
{
	public const string CrmActivityTypeNew = "CrmActivityTypes.New";
	public const string CrmActivityTypeEdit = "CrmActivityTypes.Edit";
	public const string CrmActivityTypeDelete = "CrmActivityTypes.Delete";
	public const string CrmActivityTypeImport = "CrmActivityTypes.Import";
	public const string CrmActivityTypeExport = "CrmActivityTypes.Export";
}
