/*
 * Builds, once per process in a static constructor, the tables the sync layer tracks and a
 * separate set of log tables. Each table is a TableDescriptor holding its id field, its outgoing
 * foreign-id references and per-table options, and two read-only properties expose the two sets. A
 * third property scans TrackedTables on first read and caches, for each table, the local field of
 * its first reference to RecInfoTaskType. Three switch-based predicates then decide per
 * OperationType whether pending creation, pending edit or unrestricted edit applies. Only the
 * creation check also looks at the location id, and two of the three consult
 * Operation.GetPendingHandlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.View;

namespace Warehouse.Sync.Common
{
    public static class DatabaseRegistry
    {
        /// <summary>
        /// Assigned once in the static constructor and never replaced; the runtime finishes that
        /// constructor before any member is read, so a lookup through TrackedTables sees every
        /// entry added there.
        /// </summary>
        readonly static DatabaseDescriptor m_DTrakedTables;
        /// <summary>
        /// Kept apart from the tracked list, so the scan behind LocationReferencingTables never
        /// visits these log entries.
        /// </summary>
        readonly static DatabaseDescriptor m_DSystemTables;

        /// <summary>
        /// Stays null until LocationReferencingTables is first read, then is filled once and reused
        /// on every later read.
        /// </summary>
        static Dictionary<string, string> m_LocationReferencingTables;

        /// <summary>
        /// metaV7 starts as a collection initializer and then grows through Add calls; both append,
        /// so list position follows source order. nameof keeps only the last identifier, so the
        /// type before the dot only has to own that member: nameof(Contact.FReservedId) and
        /// nameof(Unit.FReservedId) are the same string, FReservedId.
        /// </summary>
        static DatabaseRegistry()
        {
            // Traced case by case, every tracked entry's second argument and every
            // TrackUpdateDataField resolve to FReservedId, and every single ReservedId resolves to
            // FDefRecId. IsMandatory is set on exactly the first thirteen entries: these ten and
            // the three Add calls through ContactTransferControl.
            var metaV7 = new DatabaseDescriptor
            {
                new TableDescriptor(nameof(Datebase), nameof(Datebase.FReservedId), Array.Empty<ForeignIdDescriptor>()) { IsMandatory = true, CustomIdGeneration = true, ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(Datebase.FReservedId), DateFields = new[] { nameof(Datebase.FDateTime) } },
                new TableDescriptor(nameof(Currency), nameof(Currency.FReservedId), Array.Empty<ForeignIdDescriptor>()) { IsMandatory = true, ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(Currency.FReservedId) },
                new TableDescriptor(nameof(Unit), nameof(Unit.FReservedId), new ForeignIdDescriptor(nameof(Currency), nameof(Datebase.FId))) { IsMandatory = true },
                new TableDescriptor(nameof(FiscalPeriod), nameof(FiscalPeriod.FReservedId), Array.Empty<ForeignIdDescriptor>()) { IsMandatory = true, ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(FiscalPeriod.FReservedId) },
                new TableDescriptor(nameof(Location), nameof(Location.FReservedId), Array.Empty<ForeignIdDescriptor>()) { IsMandatory = true },

                new TableDescriptor(nameof(Contact), nameof(Contact.FReservedId), Array.Empty<ForeignIdDescriptor>()) { IsMandatory = true, ReservedIds = [nameof(Contact.FPattern), nameof(Datebase.FDefRecId), nameof(Contact.FFK_Manager), nameof(Contact.FFK_Accountant)], TrackUpdateDataField = nameof(Contact.FReservedId) },
                new TableDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FReservedId), new ForeignIdDescriptor(nameof(FiscalPeriod), nameof(FiscalPeriod.FId))) { IsMandatory = true, ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(ContactAlternateName.FReservedId) },
                new TableDescriptor(nameof(ContactAlternateControl), nameof(ContactAlternateControl.FReservedId), new ForeignIdDescriptor(nameof(Location), nameof(Location.FId)), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId))) { IsMandatory = true },
                new TableDescriptor(nameof(ContactGroup), nameof(ContactGroup.FReservedId), new ForeignIdDescriptor(nameof(Location), nameof(Location.FId)), new ForeignIdDescriptor(nameof(FiscalPeriod), nameof(FiscalPeriod.FId))) { IsMandatory = true },
                new TableDescriptor(nameof(ContactRelationship), nameof(ContactRelationship.FReservedId), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId))) { IsMandatory = true },
            };
            // The braces are an object initializer, which runs after the TableDescriptor
            // constructor, so any option set there overrides what the constructor left in place.
            metaV7.Add(new TableDescriptor(nameof(ContactReservedId), nameof(ContactReservedId.FReservedId), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId))) { IsMandatory = true, ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(ContactReservedId.FReservedId)
                , DateFields = new[] { nameof(ContactReservedId.FDateTime) } });
            // References are passed as separate arguments, from one up to Dim's thirteen, and
            // tables with none pass Array.Empty instead.
            metaV7.Add(new TableDescriptor(nameof(ContactSyncDestinationInfo), nameof(ContactSyncDestinationInfo.FReservedId), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId)), new ForeignIdDescriptor(nameof(Unit), nameof(Unit.FId))) { IsMandatory = true });
            // Only the string FBlob reaches BlobFields. The same name, taken from
            // ContactTransferInfo, is given to ActionReplenishment, ActionReplenishmentValue,
            // ContactTransferInfo and ActionReplenishmentCalc, the only other entries with
            // BlobFields.
            metaV7.Add(new TableDescriptor(nameof(ContactTransferControl), nameof(ContactTransferControl.FReservedId), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId)), new ForeignIdDescriptor(nameof(Unit), nameof(Unit.FId))) { IsMandatory = true, BlobFields = [nameof(ContactTransferInfo.FBlob)] });
            // Sync borrows names from Contact and ContactTransferControl, which resolve to
            // FReservedId, FDateTime and FDateTimeSys whatever type supplied them. It is the first
            // entry without IsMandatory.
            metaV7.Add(new TableDescriptor(nameof(Sync), nameof(Contact.FReservedId), Array.Empty<ForeignIdDescriptor>()) { ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(Contact.FReservedId)
            , DateFields = new[] { nameof(ContactTransferControl.FDateTime), nameof(ContactTransferControl.FDateTimeSys) } });
            // Contact, SyncRequest and Reference are the only tracked tables that use the
            // ReservedIds list form; every other reserved name is given through the single
            // ReservedId.
            metaV7.Add(new TableDescriptor(nameof(SyncRequest), nameof(SyncRequest.FReservedId), Array.Empty<ForeignIdDescriptor>()) { ReservedIds = [nameof(Datebase.FDefRecId), nameof(Contact.FFK_Manager), nameof(Contact.FFK_Accountant), nameof(Contact.FFK_Supervisor)], TrackUpdateDataField = nameof(SyncRequest.FReservedId) });
            // Ten names from five types, which resolve in order to FDefRecId, FFK_Manager,
            // FFK_Accountant, FFK_Supervisor, FContactCode, FCurrencyCode, FContactCodeSet,
            // FFPYear, FCurrencyCodeSet and FFPNumber.
            metaV7.Add(new TableDescriptor(nameof(Reference), nameof(Reference.FReservedId), Array.Empty<ForeignIdDescriptor>()) { ReservedIds = [nameof(Datebase.FDefRecId), nameof(Contact.FFK_Manager), nameof(Contact.FFK_Accountant), nameof(Contact.FFK_Supervisor), nameof(ContactAlternateName.FContactCode), nameof(Currency.FCurrencyCode), nameof(ContactAlternateName.FContactCodeSet), nameof(FiscalPeriod.FFPYear), nameof(Currency.FCurrencyCodeSet), nameof(FiscalPeriod.FFPNumber)], TrackUpdateDataField = nameof(Reference.FReservedId) });
            metaV7.Add(new TableDescriptor(nameof(ReferenceRel), nameof(ReferenceRel.FReservedId), Array.Empty<ForeignIdDescriptor>()) { ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(ReferenceRel.FReservedId) });
            metaV7.Add(new TableDescriptor(nameof(ReferenceRelSet), nameof(ReferenceRelSet.FReservedId), new ForeignIdDescriptor(nameof(ReferenceRel), nameof(ReferenceRel.FId))) { ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(ReferenceRelSet.FReservedId) });
            metaV7.Add(new TableDescriptor(nameof(ReferenceRelSetSub), nameof(ReferenceRelSetSub.FReservedId), Array.Empty<ForeignIdDescriptor>()) { ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(ReferenceRelSetSub.FReservedId) });
            // Both references target ReferenceRelSetSub, one through FId and one through FSetId,
            // so a target table may appear more than once in one list.
            metaV7.Add(new TableDescriptor(nameof(ReferenceRelType), nameof(ReferenceRelType.FReservedId), new ForeignIdDescriptor(nameof(ReferenceRelSetSub), nameof(ReferenceRelSetSub.FId)), new ForeignIdDescriptor(nameof(ReferenceRelSetSub), nameof(ReferenceRelSetSub.FSetId))));
            metaV7.Add(new TableDescriptor(nameof(ReferenceType), nameof(ReferenceType.FReservedId), Array.Empty<ForeignIdDescriptor>()) { ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(ReferenceType.FReservedId) });
            // Rec is one of six entries with neither references nor an initializer, along with
            // RecInfoTaskField, CustomScript, ACRecRelSet, InventAssemble and TaskComponentGroup.
            // They keep whatever defaults TableDescriptor gives.
            metaV7.Add(new TableDescriptor(nameof(Rec), nameof(Rec.FReservedId), Array.Empty<ForeignIdDescriptor>()));
            // RecFieldInfo names itself as a target through FSetId. Dim (FIdParent),
            // CustomScriptSet (FSetId) and RecInfoTaskType (FSetId) carry similar self-references.
            metaV7.Add(new TableDescriptor(nameof(RecFieldInfo), nameof(RecFieldInfo.FReservedId), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId)), new ForeignIdDescriptor(nameof(ReferenceType), nameof(ReferenceType.FId)), new ForeignIdDescriptor(nameof(RecFieldInfo), nameof(RecFieldInfo.FSetId))) { ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(RecFieldInfo.FReservedId), DateFields = [nameof(ContactReservedId.FDateTime), nameof(ContactAlternateName.FDateStart)] });
            metaV7.Add(new TableDescriptor(nameof(RecFieldInfoType), nameof(RecFieldInfoType.FReservedId), new ForeignIdDescriptor(nameof(Rec), nameof(Rec.FId)), new ForeignIdDescriptor(nameof(RecFieldInfo), nameof(RecFieldInfo.FId))));
            metaV7.Add(new TableDescriptor(nameof(RecFieldInfoValue), nameof(RecFieldInfoValue.FReservedId), new ForeignIdDescriptor(nameof(Rec), nameof(Rec.FId)), new ForeignIdDescriptor(nameof(ReferenceType), nameof(ReferenceType.FId))));
            // The FDateTimeTag name, read off RecFieldInfoType, is also a date field of
            // RecInfoOrganizer, RecLink, TaskComponent and DimSubItemType.
            metaV7.Add(new TableDescriptor(nameof(RecInfo), nameof(RecInfo.FReservedId), new ForeignIdDescriptor(nameof(RecFieldInfo), nameof(RecFieldInfo.FId))) { DateFields = [nameof(RecFieldInfoType.FDateTimeTag)] });
            // The only reference targets ContactReservedId through RecInfoOrganizer's own FIdField
            // name rather than an FId.
            metaV7.Add(new TableDescriptor(nameof(RecInfoOrganizer), nameof(RecInfoOrganizer.FReservedId), new ForeignIdDescriptor(nameof(ContactReservedId), nameof(RecInfoOrganizer.FIdField))) { DateFields = [nameof(RecFieldInfoType.FDateTimeTag)] });
            // Targets RecInfoTaskType and CustomScriptSet, both added further down, so a reference
            // may name a table placed later in the list. This table is skipped by name in
            // LocationReferencingTables.
            metaV7.Add(new TableDescriptor(nameof(RecInfoOrganizerField), nameof(RecInfoOrganizerField.FReservedId), new ForeignIdDescriptor(nameof(RecInfoTaskType), nameof(RecInfoTaskType.FId)), new ForeignIdDescriptor(nameof(CustomScriptSet), nameof(CustomScriptSet.FId)), new ForeignIdDescriptor(nameof(Sync), nameof(Datebase.FId))) { TrackUpdateDataField = nameof(RecInfoOrganizerField.FReservedId) });
            metaV7.Add(new TableDescriptor(nameof(RecInfoTask), nameof(RecInfoTask.FReservedId), Array.Empty<ForeignIdDescriptor>()) { ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(RecInfoTask.FReservedId) });
            metaV7.Add(new TableDescriptor(nameof(RecInfoTaskField), nameof(RecInfoTaskField.FReservedId), Array.Empty<ForeignIdDescriptor>()));
            // RecInfoTaskType is the target that LocationReferencingTables searches for; its own
            // entry is skipped there by name, which keeps its FSetId self-reference out of that
            // map.
            metaV7.Add(new TableDescriptor(nameof(RecInfoTaskType), nameof(RecInfoTaskType.FReservedId), new ForeignIdDescriptor(nameof(RecInfoTask), nameof(RecInfoTask.FId)), new ForeignIdDescriptor(nameof(RecInfoTaskType), nameof(RecInfoTaskType.FSetId))) { ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(RecInfoTaskType.FReservedId) });
            metaV7.Add(new TableDescriptor(nameof(RecInfoTaskTypeWf), nameof(RecInfoTaskTypeWf.FReservedId), new ForeignIdDescriptor(nameof(RecInfoTaskField), nameof(RecInfoTaskField.FId)), new ForeignIdDescriptor(nameof(RecInfoTaskType), nameof(RecInfoTaskType.FId))));
            metaV7.Add(new TableDescriptor(nameof(RecInfoType), nameof(RecInfoType.FReservedId), new ForeignIdDescriptor(nameof(RecInfoTaskField), nameof(RecInfoTaskField.FId)), new ForeignIdDescriptor(nameof(RecInfoTask), nameof(RecInfoTask.FId))));
            metaV7.Add(new TableDescriptor(nameof(RecLink), nameof(RecLink.FReservedId), new ForeignIdDescriptor(nameof(RecInfoTaskType), nameof(RecInfoTaskType.FId))) { DateFields = [nameof(RecFieldInfoType.FDateTimeTag)] });
            metaV7.Add(new TableDescriptor(nameof(RecLinkInfo), nameof(RecLinkInfo.FReservedId), Array.Empty<ForeignIdDescriptor>()) { ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(RecLinkInfo.FReservedId) });
            metaV7.Add(new TableDescriptor(nameof(CustomScript), nameof(CustomScript.FReservedId), Array.Empty<ForeignIdDescriptor>()));
            metaV7.Add(new TableDescriptor(nameof(CustomScriptSet), nameof(CustomScriptSet.FReservedId), new ForeignIdDescriptor(nameof(RecLinkInfo), nameof(RecLinkInfo.FId)), new ForeignIdDescriptor(nameof(ReferenceRelSetSub), nameof(ReferenceRelSetSub.FId)), new ForeignIdDescriptor(nameof(CustomScriptSet), nameof(CustomScriptSet.FSetId))) { ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(CustomScriptSet.FReservedId), DateFields = [nameof(ContactReservedId.FDateTime), nameof(ContactAlternateName.FDateStart)] });
            metaV7.Add(new TableDescriptor(nameof(CustomScriptSetScript), nameof(CustomScriptSetScript.FReservedId), new ForeignIdDescriptor(nameof(CustomScript), nameof(CustomScript.FId)), new ForeignIdDescriptor(nameof(CustomScriptSet), nameof(CustomScriptSet.FId))));
            metaV7.Add(new TableDescriptor(nameof(CustomScriptSetScriptLink), nameof(CustomScriptSetScriptLink.FReservedId), new ForeignIdDescriptor(nameof(CustomScript), nameof(CustomScript.FId)), new ForeignIdDescriptor(nameof(RecLinkInfo), nameof(RecLinkInfo.FId))));

            metaV7.Add(new TableDescriptor(nameof(TaskComponent), nameof(TaskComponent.FReservedId), new ForeignIdDescriptor(nameof(CustomScriptSet), nameof(CustomScriptSet.FId))) { DateFields = [nameof(RecFieldInfoType.FDateTimeTag)] });
            // Datebase and TaskComponentData are the only tracked tables that set
            // CustomIdGeneration.
            metaV7.Add(new TableDescriptor(nameof(TaskComponentData), nameof(TaskComponentData.FReservedId), Array.Empty<ForeignIdDescriptor>()) { CustomIdGeneration = true });

            // Dim has thirteen references. Two target RecInfoTaskType (FId, then FIdNextTask) and
            // two target ContactAlternateName (FIdAlternate, then FId); LocationReferencingTables
            // uses the first RecInfoTaskType entry.
            metaV7.Add(new TableDescriptor(nameof(Dim), nameof(Dim.FReservedId), new ForeignIdDescriptor(nameof(TaskComponentData), nameof(TaskComponentData.FId)), new ForeignIdDescriptor(nameof(DeviceType), nameof(DeviceType.FId)), new ForeignIdDescriptor(nameof(CustomScriptSet), nameof(CustomScriptSet.FId)), new ForeignIdDescriptor(nameof(RecFieldInfo), nameof(RecFieldInfo.FId)), new ForeignIdDescriptor(nameof(RecInfoTaskType), nameof(RecInfoTaskType.FId)), new ForeignIdDescriptor(nameof(RecInfoTaskType), nameof(RecInfoTaskType.FIdNextTask)), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(Dim.FIdAlternate)), new ForeignIdDescriptor(nameof(ReferenceRelSetSub), nameof(ReferenceRelSetSub.FId)), new ForeignIdDescriptor(nameof(DimSubItem), nameof(DimSubItem.FId)), new ForeignIdDescriptor(nameof(Sync), nameof(Datebase.FId)), new ForeignIdDescriptor(nameof(Dim), nameof(Dim.FIdParent)), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId)), new ForeignIdDescriptor(nameof(Unit), nameof(Unit.FId))) { DateFields = [nameof(TaskComponentGroup.FDateTimeStart), nameof(ContactAlternateName.FDateStart), nameof(ContactReservedId.FDateTime)] });
            metaV7.Add(new TableDescriptor(nameof(DimSubItemType), nameof(DimSubItemType.FReservedId), new ForeignIdDescriptor(nameof(DeviceType), nameof(DeviceType.FId)), new ForeignIdDescriptor(nameof(TaskComponentData), nameof(TaskComponentData.FId)), new ForeignIdDescriptor(nameof(Dim), nameof(Dim.FId))) { DateFields = [nameof(RecFieldInfoType.FDateTimeTag), nameof(ContactAlternateName.FDateStart)] });
            metaV7.Add(new TableDescriptor(nameof(ACRec), nameof(ACRec.FReservedId), new ForeignIdDescriptor(nameof(TaskComponentData), nameof(TaskComponentData.FId)), new ForeignIdDescriptor(nameof(DeviceType), nameof(DeviceType.FId)), new ForeignIdDescriptor(nameof(RecFieldInfo), nameof(RecFieldInfo.FId)), new ForeignIdDescriptor(nameof(RecInfoTaskType), nameof(RecInfoTaskType.FId)), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId)), new ForeignIdDescriptor(nameof(DimSubItem), nameof(DimSubItem.FId)), new ForeignIdDescriptor(nameof(SyncRequest), nameof(SyncRequest.FId)), new ForeignIdDescriptor(nameof(Unit), nameof(Unit.FId))) { DateFields = [nameof(TaskComponentGroup.FDateTimeStart), nameof(ContactAlternateName.FDateStart), nameof(ContactReservedId.FDateTime), nameof(ContactTransferControl.FDateTime)] });
            metaV7.Add(new TableDescriptor(nameof(ACRecRel), nameof(ACRecRel.FReservedId), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId)), new ForeignIdDescriptor(nameof(RecInfoTaskType), nameof(RecInfoTaskType.FId))) { DateFields = [nameof(TaskComponentGroup.FDateTimeStart), nameof(ContactReservedId.FDateTime)] });
            // Two references target TaskComponentData, through the FIdRel name taken from ACRec
            // and through FId. The five DateFields are gathered from three different types.
            metaV7.Add(new TableDescriptor(nameof(ACRecSet), nameof(ACRecSet.FReservedId), new ForeignIdDescriptor(nameof(TaskComponentData), nameof(ACRec.FIdRel)), new ForeignIdDescriptor(nameof(TaskComponentData), nameof(TaskComponentData.FId)), new ForeignIdDescriptor(nameof(DeviceType), nameof(DeviceType.FId)), new ForeignIdDescriptor(nameof(RecFieldInfo), nameof(RecFieldInfo.FId)), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId))) { DateFields = [nameof(DimSubItem.FDateTimeExpire), nameof(DimSubItem.FSystemDateTime), nameof(DimSubItem.FDateTimeModify), nameof(ContactReservedId.FDateTime), nameof(ContactAlternateName.FDateStart)] });
            metaV7.Add(new TableDescriptor(nameof(ACRecSetSub), nameof(ACRecSetSub.FReservedId), new ForeignIdDescriptor(nameof(SyncRequest), nameof(SyncRequest.FId))) { DateFields = [nameof(ContactAlternateName.FDateStart), nameof(ContactReservedId.FDateTime), nameof(TaskComponentData.FDateTimeEvent)] });
            metaV7.Add(new TableDescriptor(nameof(ACRecRelSet), nameof(ACRecRelSet.FReservedId), Array.Empty<ForeignIdDescriptor>()));

            metaV7.Add(new TableDescriptor(nameof(InventAssemble), nameof(InventAssemble.FReservedId), Array.Empty<ForeignIdDescriptor>()));
            metaV7.Add(new TableDescriptor(nameof(ActionReplenishment), nameof(ActionReplenishment.FReservedId), new ForeignIdDescriptor(nameof(CustomScriptSet), nameof(CustomScriptSet.FId))) { BlobFields = [nameof(ContactTransferInfo.FBlob)] });
            metaV7.Add(new TableDescriptor(nameof(ActionReplenishmentValue), nameof(ActionReplenishmentValue.FReservedId), new ForeignIdDescriptor(nameof(RecInfoTaskType), nameof(RecInfoTaskType.FId))) { BlobFields = [nameof(ContactTransferInfo.FBlob)] });
            metaV7.Add(new TableDescriptor(nameof(ContactTransferInfo), nameof(ContactTransferInfo.FReservedId), new ForeignIdDescriptor(nameof(RecFieldInfo), nameof(RecFieldInfo.FId))) { BlobFields = [nameof(ContactTransferInfo.FBlob)] });
            metaV7.Add(new TableDescriptor(nameof(ActionReplenishmentCalc), nameof(ActionReplenishmentCalc.FReservedId), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId))) { BlobFields = [nameof(ContactTransferInfo.FBlob)] });
            metaV7.Add(new TableDescriptor(nameof(DimSubItem), nameof(DimSubItem.FReservedId), Array.Empty<ForeignIdDescriptor>()) { ReservedId = nameof(Datebase.FDefRecId), TrackUpdateDataField = nameof(DimSubItem.FReservedId) });
            metaV7.Add(new TableDescriptor(nameof(DimSubItemBinding), nameof(DimSubItemBinding.FReservedId), new ForeignIdDescriptor(nameof(DimSubItem), nameof(DimSubItem.FId)), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId))));
            // Three roles (source, target and current) each pair a DeviceType field with a
            // TaskComponentData field, plus one ContactAlternateName reference.
            metaV7.Add(new TableDescriptor(nameof(DimSubItem2Contact), nameof(DimSubItem2Contact.FReservedId), new ForeignIdDescriptor(nameof(DeviceType), nameof(DimSubItem2Contact.FIdSource)), new ForeignIdDescriptor(nameof(TaskComponentData), nameof(DimSubItem2Contact.FIdSourceData)), new ForeignIdDescriptor(nameof(DeviceType), nameof(DimSubItem2Contact.FIdTarget)), new ForeignIdDescriptor(nameof(TaskComponentData), nameof(DimSubItem2Contact.FIdTargetData)), new ForeignIdDescriptor(nameof(DeviceType), nameof(DimSubItem2Contact.FIdCurrent)), new ForeignIdDescriptor(nameof(TaskComponentData), nameof(DimSubItem2Contact.FIdCurrentData)), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId))) { DateFields = [nameof(ContactReservedId.FDateTime)] });
            metaV7.Add(new TableDescriptor(nameof(DimSubItemBindingPropAttribute), nameof(DimSubItemBindingPropAttribute.FReservedId), new ForeignIdDescriptor(nameof(DeviceType), nameof(DeviceType.FId)), new ForeignIdDescriptor(nameof(TaskComponentData), nameof(TaskComponentData.FId)), new ForeignIdDescriptor(string.Empty, nameof(DimSubItemBindingPropAttribute.FIdObject)), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId))));
            metaV7.Add(new TableDescriptor(nameof(TaskComponentGroup), nameof(TaskComponentGroup.FReservedId), Array.Empty<ForeignIdDescriptor>()));
            metaV7.Add(new TableDescriptor(nameof(DimSubItemPropRule), nameof(DimSubItemPropRule.FReservedId), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId))) { DateFields = [nameof(ContactReservedId.FDateTime)] });
            // Four descriptors share the local name FRefId, each with a different target table and
            // with TableField set to FRefTable. FirstOrDefault in LocationReferencingTables would
            // reach the RecInfoTaskType one, but this table's name is among those passed to IsIn
            // there.
            metaV7.Add(new TableDescriptor(nameof(DimSubItemBindingPropUnit), nameof(DimSubItemBindingPropUnit.FReservedId), new ForeignIdDescriptor(string.Empty, nameof(DimSubItemBindingPropUnit.FRefTable)), new ForeignIdDescriptor(nameof(CustomScriptSet), nameof(DimSubItemBindingPropUnit.FRefId)) { TableField = nameof(DimSubItemBindingPropUnit.FRefTable) }, new ForeignIdDescriptor(nameof(RecInfoTaskType), nameof(DimSubItemBindingPropUnit.FRefId)) { TableField = nameof(DimSubItemBindingPropUnit.FRefTable) }, new ForeignIdDescriptor(nameof(RecFieldInfo), nameof(DimSubItemBindingPropUnit.FRefId)) { TableField = nameof(DimSubItemBindingPropUnit.FRefTable) }, new ForeignIdDescriptor(nameof(ContactReservedId), nameof(DimSubItemBindingPropUnit.FRefId)) { TableField = nameof(DimSubItemBindingPropUnit.FRefTable) }));
            metaV7.Add(new TableDescriptor(nameof(DimSubItemBindingPropRuleUnit), nameof(DimSubItemBindingPropRuleUnit.FReservedId), new ForeignIdDescriptor(nameof(CustomScriptSet), nameof(CustomScriptSet.FId)), new ForeignIdDescriptor(nameof(TaskComponentData), nameof(TaskComponentData.FId)), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId))) { DateFields = [nameof(TaskComponentGroup.FDateTimeStart), nameof(ContactReservedId.FDateTime)] });
            // Unit is referenced twice, through FIdUnitFrom and FIdUnitTo, and FDateTimeFrom and
            // FDateTimeTo are its DateFields.
            metaV7.Add(new TableDescriptor(nameof(DimSubItemBindingPropCalc), nameof(DimSubItemBindingPropCalc.FReservedId), new ForeignIdDescriptor(nameof(ContactAlternateName), nameof(ContactAlternateName.FId)), new ForeignIdDescriptor(nameof(Unit), nameof(DimSubItemBindingPropCalc.FIdUnitFrom)), new ForeignIdDescriptor(nameof(Unit), nameof(DimSubItemBindingPropCalc.FIdUnitTo))) { DateFields = [nameof(DimSubItemBindingPropCalc.FDateTimeFrom), nameof(DimSubItemBindingPropCalc.FDateTimeTo)] });

            // Published only after every Add has run, so TrackedTables never returns a partly
            // built list.
            m_DTrakedTables = metaV7;

            // Each name is a type name with Consts.ExtLog appended, and the first uses Sync. Only
            // that first entry sets CustomIdGeneration. Three entries share the id name
            // DongleLogID and the last uses FReservedId; none declares references.
            m_DSystemTables = new DatabaseDescriptor
            {
                new TableDescriptor($"{nameof(Sync)}{Consts.ExtLog}", nameof(SyncLog.DongleLogID), Array.Empty<ForeignIdDescriptor>()) { CustomIdGeneration = true },
                new TableDescriptor($"{nameof(SyncLogTasks)}{Consts.ExtLog}", nameof(SyncLog.DongleLogID), Array.Empty<ForeignIdDescriptor>()),
                new TableDescriptor($"{nameof(SyncLogRec)}{Consts.ExtLog}", nameof(SyncLog.DongleLogID), Array.Empty<ForeignIdDescriptor>()),
                new TableDescriptor($"{nameof(ReplenishmentJournal)}{Consts.ExtLog}", nameof(ReplenishmentJournal.FReservedId), Array.Empty<ForeignIdDescriptor>()),
            };
        }

        /// <summary>
        /// Both return the same instances on every read, shared by all callers of the registry.
        /// </summary>
        public static DatabaseDescriptor TrackedTables { get { return m_DTrakedTables; } }
        public static DatabaseDescriptor SystemTables { get { return m_DSystemTables; } }

        /// <summary>
        /// Maps a tracked table's name to the LocalIdField of the first reference in that table
        /// whose target is RecInfoTaskType. Tables with no such reference are left out. The map is
        /// built on first read, so later changes to TrackedTables don't reach it.
        /// </summary>
        public static Dictionary<string, string> LocationReferencingTables
        {
            get
            {
                if (m_LocationReferencingTables == null)
                {
                    m_LocationReferencingTables = [];

                    // Walks TrackedTables in list order, so entries go in that order.
                    foreach (var table in TrackedTables)
                    {
                        // RecInfoOrganizerField and ACRecRel are compared directly. Five more
                        // names go through IsIn, among them RecInfoTaskType itself and
                        // DimSubItemBindingPropUnit.
                        if (table.Table != nameof(RecInfoOrganizerField) && table.Table != nameof(ACRecRel) && !table.Table.IsIn([nameof(DimSubItemBindingPropUnit), nameof(RecInfoTaskTypeWf), nameof(RecLink), nameof(ActionReplenishmentValue), nameof(RecInfoTaskType)]))
                        {
                            // Only the first match counts. For Dim, whose FId entry comes before
                            // FIdNextTask, the stored field comes from the FId entry.
                            var fidModel = table.ForeignIds.FirstOrDefault(a => a.Table == nameof(RecInfoTaskType));
                            if (fidModel != null)
                            {
                                // Dictionary.Add throws on a repeated key, so this depends on
                                // tracked table names being unique, just as the DatabaseDescriptor
                                // name cache does.
                                m_LocationReferencingTables.Add(table.Table, fidModel.LocalIdField);
                            }
                        }
                    }
                }

                return m_LocationReferencingTables;
            }
        }

        /// <summary>
        /// STORAGE_MOVEMENT needs only a registered pending handler. The listed types also need a
        /// positive locationId, and any other type returns false, including the correction types
        /// that IsUnrestrictedEditAvailable accepts. Example: ALEVEL_PUTAWAY with locationId 0
        /// gives false even when a handler exists. With locationId 12 it gives true exactly when
        /// GetPendingHandlers has that key.
        /// </summary>
        public static bool IsPendingCreationAvailable(OperationType oper, long locationId)
        {
            switch (oper)
            {
                // locationId is not read here, so STORAGE_MOVEMENT passes with 0 or a negative id
                // whenever its handler is registered.
                case OperationType.STORAGE_MOVEMENT:
                    return Operation.GetPendingHandlers.ContainsKey(oper);
                case OperationType.STORAGE_PUT:
                case OperationType.ALEVEL_PUTAWAY:
                case OperationType.ALEVEL_PUTAWAY_TARE:
                case OperationType.ALEVEL_PUTAWAY_PALLET:
                case OperationType.ALEVEL_TRANSFER:
                case OperationType.ALEVEL_MOVE:
                case OperationType.ALEVEL_MOVE_BATCH:
                case OperationType.REPLENISHMENT_PACKAGE:
                case OperationType.REPLENISHMENT_PERIOD:
                case OperationType.REPLENISHMENT_PART:
                case OperationType.REPLENISHMENT_RQ:
                case OperationType.REPLENISHMENT_RQ_PART:
                case OperationType.ALEVEL_STORE:
                case OperationType.ALEVEL_STORE_BATCH:
                case OperationType.ALEVEL_LEFTOVER:
                case OperationType.ALEVEL_LEFTOVERSET:
                case OperationType.SHIPMENT_STOCKTAKING_LEFTOVERS:
                case OperationType.ALEVEL_MOVETRANSACTION:
                case OperationType.ALEVEL_REOPENBATCH_ADD:
                case OperationType.ALEVEL_REOPENBATCH_MOVE:
                case OperationType.ALEVEL_MOVEPENDING:
                case OperationType.INVENTORYCHECK_SERIAL:
                case OperationType.REPLENISHMENT_PACKAGE_PRODPLAN:
                    // The && short-circuits, so a locationId of zero or less returns false without
                    // querying GetPendingHandlers.
                    return locationId > 0 && Operation.GetPendingHandlers.ContainsKey(oper);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Accepts the creation list minus REPLENISHMENT_RQ, REPLENISHMENT_RQ_PART, ALEVEL_STORE
        /// and ALEVEL_STORE_BATCH, and takes no location. Only STORAGE_MOVEMENT still consults
        /// GetPendingHandlers, so ALEVEL_MOVE gives true here with no handler registered.
        /// ALEVEL_STORE can pass the creation check but gives false here.
        /// </summary>
        public static bool IsPendingEditAvailable(OperationType oper)
        {
            switch (oper)
            {
                case OperationType.STORAGE_MOVEMENT:
                    return Operation.GetPendingHandlers.ContainsKey(oper);
                case OperationType.STORAGE_PUT:
                case OperationType.ALEVEL_PUTAWAY:
                case OperationType.ALEVEL_PUTAWAY_TARE:
                case OperationType.ALEVEL_PUTAWAY_PALLET:
                case OperationType.ALEVEL_TRANSFER:
                case OperationType.ALEVEL_MOVE:
                case OperationType.ALEVEL_MOVE_BATCH:
                case OperationType.REPLENISHMENT_PERIOD:
                case OperationType.REPLENISHMENT_PACKAGE:
                case OperationType.REPLENISHMENT_PART:
                case OperationType.ALEVEL_LEFTOVER:
                case OperationType.ALEVEL_LEFTOVERSET:
                case OperationType.SHIPMENT_STOCKTAKING_LEFTOVERS:
                case OperationType.ALEVEL_MOVETRANSACTION:
                case OperationType.ALEVEL_REOPENBATCH_ADD:
                case OperationType.ALEVEL_REOPENBATCH_MOVE:
                case OperationType.ALEVEL_MOVEPENDING:
                case OperationType.INVENTORYCHECK_SERIAL:
                case OperationType.REPLENISHMENT_PACKAGE_PRODPLAN:
                    // No handler check in this branch, unlike the matching branch of
                    // IsPendingCreationAvailable.
                    return true;
                default:  
                    return false;
            }
        }

        /// <summary>
        /// True only for the four correction types. None of them appears in either pending switch,
        /// so both pending checks return false for these types.
        /// </summary>
        public static bool IsUnrestrictedEditAvailable(OperationType oper)
        {
            switch (oper)
            {
                case OperationType.ALEVEL_LEFTOVER_CORRECTION:
                case OperationType.REPLENISHMENT_PART_CORRECTION:
                case OperationType.STORAGE_CORRECTION:
                case OperationType.STORAGE_CORRECTION_PART:
                    return true;
            }

            return false;
        }
    }
}
