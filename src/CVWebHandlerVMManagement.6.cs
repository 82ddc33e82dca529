using System.Collections.Generic;
using System.Linq;
using AppMsg;
using CvEntitiesMsg;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVWebHandlerVMManagement : CVWebHandlerBase
    {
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
    }
}
