// The rows of the tables that DatabaseRegistry catalogues for synchronization. The catalogue names
// the tables and their fields by these classes (nameof), so each holds only the fields it names.
namespace Warehouse.Data.View
{
    public class ACRec
    {
        public object FIdRel { get; set; }
        public object FReservedId { get; set; }
    }

    public class ACRecRel
    {
        public object FReservedId { get; set; }
    }

    public class ACRecRelSet
    {
        public object FReservedId { get; set; }
    }

    public class ACRecSet
    {
        public object FReservedId { get; set; }
    }

    public class ACRecSetSub
    {
        public object FReservedId { get; set; }
    }

    public class ActionReplenishment
    {
        public object FReservedId { get; set; }
    }

    public class ActionReplenishmentCalc
    {
        public object FReservedId { get; set; }
    }

    public class ActionReplenishmentValue
    {
        public object FReservedId { get; set; }
    }

    public class Contact
    {
        public object FFK_Accountant { get; set; }
        public object FFK_Manager { get; set; }
        public object FFK_Supervisor { get; set; }
        public object FPattern { get; set; }
        public object FReservedId { get; set; }
    }

    public class ContactAlternateControl
    {
        public object FReservedId { get; set; }
    }

    public class ContactAlternateName
    {
        public object FContactCode { get; set; }
        public object FContactCodeSet { get; set; }
        public object FDateStart { get; set; }
        public object FId { get; set; }
        public object FReservedId { get; set; }
    }

    public class ContactGroup
    {
        public object FReservedId { get; set; }
    }

    public class ContactRelationship
    {
        public object FReservedId { get; set; }
    }

    public class ContactReservedId
    {
        public object FDateTime { get; set; }
        public object FReservedId { get; set; }
    }

    public class ContactSyncDestinationInfo
    {
        public object FReservedId { get; set; }
    }

    public class ContactTransferControl
    {
        public object FDateTime { get; set; }
        public object FDateTimeSys { get; set; }
        public object FReservedId { get; set; }
    }

    public class ContactTransferInfo
    {
        public object FBlob { get; set; }
        public object FReservedId { get; set; }
    }

    public class Currency
    {
        public object FCurrencyCode { get; set; }
        public object FCurrencyCodeSet { get; set; }
        public object FReservedId { get; set; }
    }

    public class CustomScript
    {
        public object FId { get; set; }
        public object FReservedId { get; set; }
    }

    public class CustomScriptSet
    {
        public object FId { get; set; }
        public object FReservedId { get; set; }
        public object FSetId { get; set; }
    }

    public class CustomScriptSetScript
    {
        public object FReservedId { get; set; }
    }

    public class CustomScriptSetScriptLink
    {
        public object FReservedId { get; set; }
    }

    public class Datebase
    {
        public object FDateTime { get; set; }
        public object FDefRecId { get; set; }
        public object FId { get; set; }
        public object FReservedId { get; set; }
    }

    public class DeviceType
    {
        public object FId { get; set; }
    }

    public class Dim
    {
        public object FId { get; set; }
        public object FIdAlternate { get; set; }
        public object FIdParent { get; set; }
        public object FReservedId { get; set; }
    }

    public class DimSubItem
    {
        public object FDateTimeExpire { get; set; }
        public object FDateTimeModify { get; set; }
        public object FId { get; set; }
        public object FReservedId { get; set; }
        public object FSystemDateTime { get; set; }
    }

    public class DimSubItem2Contact
    {
        public object FIdCurrent { get; set; }
        public object FIdCurrentData { get; set; }
        public object FIdSource { get; set; }
        public object FIdSourceData { get; set; }
        public object FIdTarget { get; set; }
        public object FIdTargetData { get; set; }
        public object FReservedId { get; set; }
    }

    public class DimSubItemBinding
    {
        public object FReservedId { get; set; }
    }

    public class DimSubItemBindingPropAttribute
    {
        public object FIdObject { get; set; }
        public object FReservedId { get; set; }
    }

    public class DimSubItemBindingPropCalc
    {
        public object FDateTimeFrom { get; set; }
        public object FDateTimeTo { get; set; }
        public object FIdUnitFrom { get; set; }
        public object FIdUnitTo { get; set; }
        public object FReservedId { get; set; }
    }

    public class DimSubItemBindingPropRuleUnit
    {
        public object FReservedId { get; set; }
    }

    public class DimSubItemBindingPropUnit
    {
        public object FRefId { get; set; }
        public object FRefTable { get; set; }
        public object FReservedId { get; set; }
    }

    public class DimSubItemPropRule
    {
        public object FReservedId { get; set; }
    }

    public class DimSubItemType
    {
        public object FReservedId { get; set; }
    }

    public class FiscalPeriod
    {
        public object FFPNumber { get; set; }
        public object FFPYear { get; set; }
        public object FId { get; set; }
        public object FReservedId { get; set; }
    }

    public class InventAssemble
    {
        public object FReservedId { get; set; }
    }

    public class Location
    {
        public object FId { get; set; }
        public object FReservedId { get; set; }
    }

    public class Rec
    {
        public object FId { get; set; }
        public object FReservedId { get; set; }
    }

    public class RecFieldInfo
    {
        public object FId { get; set; }
        public object FReservedId { get; set; }
        public object FSetId { get; set; }
    }

    public class RecFieldInfoType
    {
        public object FDateTimeTag { get; set; }
        public object FReservedId { get; set; }
    }

    public class RecFieldInfoValue
    {
        public object FReservedId { get; set; }
    }

    public class RecInfo
    {
        public object FReservedId { get; set; }
    }

    public class RecInfoOrganizer
    {
        public object FIdField { get; set; }
        public object FReservedId { get; set; }
    }

    public class RecInfoOrganizerField
    {
        public object FReservedId { get; set; }
    }

    public class RecInfoTask
    {
        public object FId { get; set; }
        public object FReservedId { get; set; }
    }

    public class RecInfoTaskField
    {
        public object FId { get; set; }
        public object FReservedId { get; set; }
    }

    public class RecInfoTaskType
    {
        public object FId { get; set; }
        public object FIdNextTask { get; set; }
        public object FReservedId { get; set; }
        public object FSetId { get; set; }
    }

    public class RecInfoTaskTypeWf
    {
        public object FReservedId { get; set; }
    }

    public class RecInfoType
    {
        public object FReservedId { get; set; }
    }

    public class RecLink
    {
        public object FReservedId { get; set; }
    }

    public class RecLinkInfo
    {
        public object FId { get; set; }
        public object FReservedId { get; set; }
    }

    public class Reference
    {
        public object FReservedId { get; set; }
    }

    public class ReferenceRel
    {
        public object FId { get; set; }
        public object FReservedId { get; set; }
    }

    public class ReferenceRelSet
    {
        public object FReservedId { get; set; }
    }

    public class ReferenceRelSetSub
    {
        public object FId { get; set; }
        public object FReservedId { get; set; }
        public object FSetId { get; set; }
    }

    public class ReferenceRelType
    {
        public object FReservedId { get; set; }
    }

    public class ReferenceType
    {
        public object FId { get; set; }
        public object FReservedId { get; set; }
    }

    public class ReplenishmentJournal
    {
        public object FReservedId { get; set; }
    }

    public class Sync
    {
    }

    public class SyncLog
    {
        public object DongleLogID { get; set; }
    }

    public class SyncLogRec
    {
    }

    public class SyncLogTasks
    {
    }

    public class SyncRequest
    {
        public object FId { get; set; }
        public object FReservedId { get; set; }
    }

    public class TaskComponent
    {
        public object FReservedId { get; set; }
    }

    public class TaskComponentData
    {
        public object FDateTimeEvent { get; set; }
        public object FId { get; set; }
        public object FReservedId { get; set; }
    }

    public class TaskComponentGroup
    {
        public object FDateTimeStart { get; set; }
        public object FReservedId { get; set; }
    }

    public class Unit
    {
        public object FId { get; set; }
        public object FReservedId { get; set; }
    }
}
