/// <summary>
/// The names of the values a replica's edit, wipe and removal send to the Manage service.
/// </summary>
internal static class GroupOperations
{
	public const string GroupIdParameter = "GroupId";
	public const string GroupOperationIdParameter = "ReplicaId";
	public const string UpdateReplicaName = "Name";
	public const string UpdateMode = "Mode";
	public const string UpdateLocalDataOnly = "LocalDataOnly";
}
