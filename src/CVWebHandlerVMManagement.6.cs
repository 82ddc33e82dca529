using System;
using System.Collections.Generic;
using System.Linq;
using AppMsg;
using CvEntitiesMsg;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVWebHandlerVMManagement : CVWebHandlerBase
    {
        /// <summary>The CommServe setting that lets a browse discover HV servers.</summary>
        private const string HyperVDiscoveryParam = "EnableHVDiscovery";

        /// <summary>
        /// The virtualization instance of the entity (an instance, else a client) with its
        /// associated clients, the proxies; null when the CommServe knows no such instance.
        /// </summary>
        public VirtualServerInstance GetProxies(EntityType entityType, int entityId, int commCellId, bool useCurrentSessionUserInfo, int userId, int localeId)
        {
            var entity = new GenericEntity { _type_ = entityType, commCellId = commCellId };
            if (entityType == EntityType.ENTITY_INSTANCE)
            {
                entity.instanceId = entityId;
            }
            else
            {
                entity.clientId = entityId;
            }

            var req = new GetInstancePropertiesRequest()
            {
                association = new Associations() { entity = new List<GenericEntity>() { entity } },
                filterOptions = new ListOptions() { propertyLevel = ListPropertyLevels.LIST_PROPERTY_LEVEL_ASSOCIATED_CLIENTS }
            };
            var resp = ProcessMessage<GetInstancePropertiesResponse>(req, useCurrentSessionUserInfo, userId, localeId, nameof(GetProxies));
            var instance = resp?.instanceProperties?.FirstOrDefault()?.virtualServerInstance;
            if (instance == null)
            {
                Logger.Write(Severity.Warning, $"No virtualization instance found for entity [{entityType}:{entityId}]", nameof(GetProxies));
            }
            return instance;
        }

        /// <summary>
        /// Sets the CommServe's HV discovery flag and returns its earlier state, to be given
        /// back to the overload that restores it.
        /// </summary>
        private object[] __setHyperVDiscoveryFlag(int value)
        {
            var previous = CommServRef.GetGlobalParam<int?>(HyperVDiscoveryParam, null);
            CommServRef.SetGlobalParam(HyperVDiscoveryParam, value);
            Logger.Write(Severity.Debug, $"HV discovery flag set to [{value}] (was [{previous}])", nameof(__setHyperVDiscoveryFlag));
            return new object[] { previous };
        }

        /// <summary>
        /// Restores the HV discovery flag to the state the setting overload returned (an
        /// unset flag is unset again).
        /// </summary>
        private void __setHyperVDiscoveryFlag(object[] flagStates)
        {
            CommServRef.SetGlobalParam(HyperVDiscoveryParam, flagStates?.FirstOrDefault());
            Logger.Write(Severity.Debug, $"HV discovery flag restored to [{flagStates?.FirstOrDefault()}]", nameof(__setHyperVDiscoveryFlag));
        }

        /// <summary>
        /// Sorts inventory entries by name, ascending or descending, and the entries below each
        /// of them in the same order.
        /// </summary>
        private void __inventory_Sort(List<VirtualServerMsg.VMInventoryInfo> inventory, bool ascending)
        {
            if (inventory == null)
            {
                return;
            }
            inventory.Sort((a, b) => (ascending ? 1 : -1) * string.Compare(a.name, b.name, StringComparison.OrdinalIgnoreCase));
            foreach (var item in inventory)
            {
                __inventory_Sort(item.inventoryInfo, ascending);
            }
        }

        /// <summary>
        /// Sends an operation on a replication pair's monitor (start failback, ...); true when the
        /// CommServe reports no error.
        /// </summary>
        private (ProcessingInfoBase, bool) PerformReplicationMonitorOperation(BlockReplicationMsg.BLRVMOpReq req, int userId, int localeId)
        {
            var (code, resp) = CommServRef.HandleMessage(req, typeof(CVGuiMsg.GenericResp), userId, localeId, nameof(PerformReplicationMonitorOperation));
            return (resp, code == 0 && (resp as CVGuiMsg.GenericResp)?.errorCode == 0);
        }

        /// <summary>
        /// Sends the replication pairs' new monitor states; true when the CommServe reports no
        /// error. The answer is an AppMsg.GenericResp, or a CVGuiMsg.GenericResp on failure.
        /// </summary>
        private (ProcessingInfoBase, bool) UpdateContinuousReplicationMonitors(BlockReplicationMsg.SetBlockReplicationInfoReq req, int userId, int localeId)
        {
            var (code, resp) = CommServRef.HandleMessage(req, typeof(AppMsg.GenericResp), typeof(CVGuiMsg.GenericResp), userId, localeId, nameof(UpdateContinuousReplicationMonitors));
            return (resp, code == 0 && resp is AppMsg.GenericResp appResp && appResp.errorCode == 0);
        }

        /// <summary>An update of the VM group's properties, addressed to the group.</summary>
        private UpdateSubClientPropertiesRequest GenerateUpdateSubclientrequestObject(SubClientEntity vmGroup)
        {
            var request = new UpdateSubClientPropertiesRequest() { subClientProperties = new SubClientInfo() { subClientEntity = vmGroup } };
            request.association.entity[0].subclientId = vmGroup.subclientId;
            request.association.entity[0].clientId = vmGroup.clientId;
            request.association.entity[0].applicationId = 106;
            request.association.entity[0]._type_ = EntityType.ENTITY_SUBCLIENT;
            return request;
        }

        /// <summary>The creation of a VM group, with backup enabled.</summary>
        private CreateSubClientRequest GenerateCreateSubclientrequestObject(SubClientEntity vmGroup)
        {
            return new CreateSubClientRequest()
            {
                subClientProperties = new SubClientInfo()
                {
                    subClientEntity = vmGroup,
                    commonProperties = new SubClientCommonProp() { enableBackup = true }
                }
            };
        }

        /// <summary>A new VM group of the virtualization client, named from the template.</summary>
        private SubClientEntity GetNewVMGroupEntity(ClientEntity vClient)
        {
            return new SubClientEntity()
            {
                clientId = vClient?.clientId ?? 0,
                clientName = vClient?.clientName,
                applicationId = 106,
                appName = "Virtual Server",
                subclientName = VMGroupNameTemplate + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff")
            };
        }

        /// <summary>cloud director objects as VM group content entries.</summary>
        private List<VMSubClientEntity> TransformVDCContentToVMSubclientEntity(List<ApiMsg.VCDContent> content)
        {
            return (content ?? new List<ApiMsg.VCDContent>()).Select(c => new VMSubClientEntity()
            {
                name = c.contentGUID,
                displayName = c.contentDisplayName,
                type = c.contentType,
                allOrAnyChildren = true,
                equalsOrNotEquals = true
            }).ToList();
        }

        /// <summary>VM group content entries as cloud director objects.</summary>
        private List<ApiMsg.VCDContent> TransformVMSubclientEntityToVDCContent(List<VMSubClientEntity> content)
        {
            return (content ?? new List<VMSubClientEntity>()).Select(c => new ApiMsg.VCDContent()
            {
                contentGUID = c.name,
                contentDisplayName = c.displayName,
                contentType = c.type
            }).ToList();
        }

        /// <summary>
        /// Compares the requested cloud director content with the VM group's existing content.
        /// allCovered: the request names every existing entry (the whole group is concerned);
        /// then entries the group lacks are added to the existing content (added). Otherwise,
        /// when the request names some existing entries, they are to be taken out (removed).
        /// A group without content is given an empty one. No filters are collected.
        /// </summary>
        private void PerformCheckForUnprotectVCDContent(ref VMSubClientEntity existingContent, ref List<VMSubClientEntity> requestedContent,
            ref List<VMSubClientEntity> managedFilters, ref bool allCovered, ref bool added, ref bool removed)
        {
            existingContent ??= new VMSubClientEntity();
            existingContent.children ??= new List<VMSubClientEntity>();
            var existing = existingContent.children;
            var requested = requestedContent ?? new List<VMSubClientEntity>();
            Func<VMSubClientEntity, VMSubClientEntity, bool> same = (x, y) => string.Equals(x.name, y.name, StringComparison.OrdinalIgnoreCase) && x.type == y.type;

            allCovered = existing.Any() && existing.All(e => requested.Any(r => same(e, r)));
            if (allCovered)
            {
                var extra = requested.Where(r => !existing.Any(e => same(e, r))).ToList();
                if (extra.Any())
                {
                    existing.AddRange(extra);
                    added = true;
                }
            }
            else if (requested.Any(r => existing.Any(e => same(e, r))))
            {
                removed = true;
            }
        }

        /// <summary>The subclient properties of a VM group: its entity, plan, content and filters.</summary>
        private SubClientInfo copyVmGroupInfoToSubclientInfo(ApiMsg.VMGroupInfo vmGroupInfo, ListOperationType operation)
        {
            var entity = vmGroupInfo.vmGroupEntity ?? new SubClientEntity();
            if (vmGroupInfo.clientEntity != null)
            {
                entity.clientId = vmGroupInfo.clientEntity.clientId;
                entity.clientName = vmGroupInfo.clientEntity.clientName;
            }
            entity.applicationId = 106;
            var info = new SubClientInfo()
            {
                subClientEntity = entity,
                planEntity = vmGroupInfo.planEntity,
                vmContentOperationType = operation,
                vmContent = vmGroupInfo.content == null ? null : new VMSubClientEntity() { children = vmGroupInfo.content }
            };
            if (vmGroupInfo.filters != null)
            {
                info.vmFilterOperationType = operation;
                info.vmFilter = new VMSubClientEntity() { children = vmGroupInfo.filters };
            }
            return info;
        }
    }
}
