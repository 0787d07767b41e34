/*
 * Holds one row of operation change history: operation id, type, location, creation and user
 * times, and user name. Each property is tied to its data field by a DbColumn attribute.
 */
using Warehouse.Data;

#pragma warning disable CS1591
namespace Warehouse.AdvancedOperations.Business.Entities
{
    public class OperationChangeEntry
    {
        /// <summary>
        /// Filled from the operation id column, despite the property name.
        /// </summary>
        [DbColumn(DataField.OperationId)]
        public long DetailId { get; set; }

        [DbColumn(DataField.OperationType)]
        public int OperType { get; set; }

        /// <summary>
        /// Nullable, so an entry can have no second location.
        /// </summary>
        [DbColumn(DataField.OperationLocation2Id)]
        public long? LocationId { get; set; }

        [DbColumn(DataField.OperationLocationName)]
        public string LocationName { get; set; }

        [DbColumn(DataField.OperationCreatedAt)]
        public System.DateTime CreatedAt { get; set; }

        [DbColumn(DataField.OperationUserRealTime)]
        public System.DateTime UserRealTime { get; set; }

        [DbColumn(DataField.OperationPropertyUserName)]
        public string UserName { get; set; }
    }
}
