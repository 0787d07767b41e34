using System;
using System.Linq;

namespace Warehouse.Sync.Common
{
    /// <summary>
    /// User's profile information together with the groups and replicas the user has access to.
    /// </summary>
    public class UserProfileDescription
    {
        /// <summary>Initializes a new instance of the <see cref="UserProfileDescription"/> class.</summary>
        public UserProfileDescription() { }

        /// <summary>
        /// Contains the groups the user has access to, along with information about the replicas in those groups.
        /// </summary>
        public GroupDescription[] Groups { get; set; }
        /// <summary>
        /// Contains information about the current status of the user's licensing.
        /// </summary>
        public LicensingStatus LicensingStatus { get; set; }

        /// <summary>
        /// Gets the first <see cref="GroupDescription"/> object from the <see cref="Groups"/> array.
        /// An object of that type is returned only if it has <see cref="GroupDescription.Access"/> equal to
        /// or lower than the level provided, and if a replica ID was provided, if the group also contains
        /// a replica with a matching ID.
        /// If no group fitting those criteria is found in the array, <see langword="null"/> is returned.
        /// </summary>
        /// <param name="minimumAccess">Minimum access level to the group.</param>
        /// <param name="replicaId">
        /// ID of the replica that should belong to the group. Groups that don't contain the replica
        /// will not be returned.
        /// </param>
        /// <returns><see cref="GroupDescription" /> if a group is found; otherwise, returns <see langword="null"/>.</returns>
        public GroupDescription GetGroup(
            GroupAccessLevel minimumAccess = GroupAccessLevel.ReadWrite,
            Guid? replicaId = null)
        {
            // Access compares by enum order, and a lower value means more rights (Administrator is
            // 0). With the default ReadWrite (2), groups with Administrator, Manager or ReadWrite
            // access match. A null Groups returns null instead of throwing. The first matching
            // group in array order wins.
            return Groups?.FirstOrDefault(
                g => g.Access <= minimumAccess && (!replicaId.HasValue || g.Replicas.Any(r => r.Id == replicaId)));
        }
    }
}
