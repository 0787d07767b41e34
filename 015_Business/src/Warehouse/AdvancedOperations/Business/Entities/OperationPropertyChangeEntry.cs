/*
 * Holds one row of operation property history. It records a key, its value in integer, string or
 * date form, and timestamps and user name, each mapped to a data field by DbColumn.
 */
using System;
using Warehouse.Data;

#pragma warning disable CS1591
namespace Warehouse.AdvancedOperations.Business.Entities
{
    public class OperationPropertyChangeEntry
    {
        /// <summary>
        /// Nullable, so an entry may have no operation id.
        /// </summary>
        [DbColumn(DataField.OperationPropertyOperationId)]
        public long? DetailId { get; set; }

        [DbColumn(DataField.OperationPropertyOperationType)]
        public int OperType { get; set; }

        [DbColumn(DataField.OperationPropertyKey)]
        public string Key { get; set; }

        /// <summary>
        /// Every value column is nullable or a string, so an entry can leave any of the three
        /// values empty.
        /// </summary>
        [DbColumn(DataField.OperationPropertyIntValue)]
        public long? IntValue { get; set; }

        [DbColumn(DataField.OperationPropertyStringValue)]
        public string StringValue { get; set; }

        [DbColumn(DataField.OperationPropertyDateValue)]
        public DateTime? DateValue { get; set; }

        [DbColumn(DataField.OperationPropertyCreatedAt)]
        public DateTime CreatedAt { get; set; }

        [DbColumn(DataField.OperationPropertyUserRealTime)]
        public DateTime UserRealTime { get; set; }

        [DbColumn(DataField.OperationPropertyUserName)]
        public string UserName { get; set; }
    }
}
