using System.Collections.Generic;
using System.Net;
using CommonMsg;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public class CVWebHandlerAgent : CVWebHandlerBase
    {

        /// <summary>
        /// Gets all agents.
        /// </summary>
        /// <param name="associations">The associations.</param>
        /// <param name="propertyLevel">The property level.</param>
        /// <param name="isArchiverClient">true if this request is for an Archiver client; false otherwise.</param>
        /// <returns>Returns all agents with the specified property level</returns>
        public AppMsg.GetAgentPropertiesResponse GetAllAgents(AppMsg.Associations associations, int propertyLevel, bool isArchiverClient, int userId, int localeId)
        {
            AppMsg.GetAgentPropertiesRequest req = new AppMsg.GetAgentPropertiesRequest();
            req.association = associations;
            req.filterOptions = new AppMsg.ListOptions();
            // The int is cast without range checks, so a value outside the enum's members is
            // passed to the backend unchanged.
            req.filterOptions.propertyLevel = (AppMsg.ListPropertyLevels)propertyLevel;
            req.filterOptions.getArchiverClients = isArchiverClient;

            string errString = string.Empty;
            // The as-cast yields null if the reply is not a GetAgentPropertiesResponse. Callers
            // receive that null rather than an exception.
            AppMsg.GetAgentPropertiesResponse resp = ProcessMessage(req, true, userId, localeId, nameof(GetAllAgents)) as AppMsg.GetAgentPropertiesResponse;
            return resp;
        }

        /// <summary>
        /// Updates the agent's properties based on the messaging sent by front end
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public AppMsg.SetAgentPropertiesResponse UpdateAgentProperties(AppMsg.SetAgentPropertiesRequest req, int userId, int localeId)
        {
            AppMsg.SetAgentPropertiesResponse resp = null;
            string errString = string.Empty;
            var commServResults = CommServRef.HandleMessageAppManager(req, typeof(AppMsg.SetAgentPropertiesResponse), false, userId, localeId, nameof(UpdateAgentProperties));
            resp = commServResults.response as AppMsg.SetAgentPropertiesResponse;
            // Any nonzero exit code fails the update. The first entry's error string and code are
            // reported; with no entries, or an answer of another type, a fixed message and
            // sub-error 0 are used.
            if (commServResults.exitCode != 0)
            {
                long subError = 0;
                if (resp?.response != null && resp.response.Count > 0)
                {
                    errString = resp.response[0].errorString;
                    subError = resp.response[0].errorCode;
                }
                else
                    errString = "Update Agent properties request processing failed";
                throw new HandlerException(GetHttpStatusCodeFromExitCode(commServResults.exitCode), (int)subError, errString);
            }
            return resp;
        }

        /// <summary>
        /// Gets agents list among which some archiver claients are present.
        /// </summary>
        /// <param name="req">Request object.</param>
        /// <returns>Returns agents list</returns>
        public AppMsg.GetAgentsListRes GetAgentsList(AppMsg.GetAgentsListReq req)
        {
            GALLANIX.WebServer.Services.ICVIDAEntityDbContext idaEntityDbContext = GetService<GALLANIX.WebServer.Services.ICVIDAEntityDbContext>();
            // The list is read straight from the database context, with no CommServ message
            // exchange.
            return idaEntityDbContext.GetAgentsList(req);
        }

        /// <summary>
        /// This function retires the given agent
        /// </summary>
        /// <param name="inClientId">Client Id of the agent to be retired</param>
        /// <param name="inAppTypeId">App type of the agent</param>
        /// <returns></returns>
        /// <exception cref="HandlerException">If the api fails to retire the agent</exception>
        public global::ProcessingInfoBase RetireAgent(int inClientId, int inAppTypeId, int userId, int localeId)
        {
            AppMsg.RetireAgentRequest req = new AppMsg.RetireAgentRequest();
            req.idaEntity = new CvEntitiesMsg.IDAEntity();
            req.idaEntity.clientId = inClientId;
            req.idaEntity.applicationId = inAppTypeId;
            AppMsg.RetireAgentResponse resp = new AppMsg.RetireAgentResponse();

            var commServResults = CommServRef.HandleMessage(req, typeof(AppMsg.RetireAgentResponse), false, userId, localeId, nameof(RetireAgent));

            // API failure 
            if (commServResults.exitCode > 0 || commServResults.response == null)
                throw new HandlerException(HandlerError.InfoRetrieval, commServResults.exitCode, "Error retiring agent");

            resp =  commServResults.response as AppMsg.RetireAgentResponse;

            // pg failure
            if (resp.response != null && resp.response.errorCode > 0)
                throw new HandlerException(HandlerError.InfoRetrieval, (int)resp.response.errorCode, resp.response.errorString ?? "Error retiring agent");

            // send cache invalidation event -Start
            List<CvEntitiesMsg.GenericEntity> entities = new List<CvEntitiesMsg.GenericEntity>();
            CvEntitiesMsg.GenericEntity gEntity = new CvEntitiesMsg.GenericEntity();
            gEntity._type_ = CvEntitiesMsg.EntityType.agentEntity;
            gEntity.entityType = (uint)CvEntitiesMsg.EntityType.agentEntity;
            gEntity.entityId = inClientId;
            gEntity.clientId = inClientId;
            entities.Add(gEntity);

            // Cache Invalidation Event Processing start
            GALLANIX.Util.CommcellEntityCache.CacheReqProcessor.Instance.ProcessEntityOperation(WebSessionUser.userId, CommonMsg.OperationType.ePurge, entities, null);
            return resp;
        }

        /// <summary>
        /// This function gets SLA Forecast details from DB
        /// </summary>
        /// <param name="userId"> userId</param>
        /// <param name="agentType"> agent type</param>
        /// <param name="appId"> app id</param>
        /// <param name="clientId"> client id</param>
        /// <returns>The SLA entity</returns>
        /// <exception cref="HandlerException">If the db fails to fetch the sla as expected</exception>
        public CVGuiMsg.SLA_Entity  FetchSLAFromDB(int userId, int agentType, int appId, int clientId)
        {
            CVGuiMsg.SLA_Entity slaEntity;
            GALLANIX.WebServer.Services.ICVIDAEntityDbContext idaEntityDbContext = GetService<GALLANIX.WebServer.Services.ICVIDAEntityDbContext>();
            // Only agent type 106 goes through the per-client wrapper. Every other type is looked
            // up by app id alone, so clientId has no effect for them.
            if (agentType == 106)
            {
                slaEntity = idaEntityDbContext.RptGetSLAByVSAWrapper(userId, appId, clientId);
            }
            else
            {
                slaEntity = idaEntityDbContext.RptGetSLAByDBAgentWrapper(userId, appId);
            }
            return slaEntity;
        }

        /// <summary>
        /// This method gets the equivalent HTTP status code based on exit code.
        /// </summary>
        /// <param name="exitCode">The exit code.</param>
        /// <returns>Returns an equivalent HTTP status code for the given exit code.</returns>
        protected static HttpStatusCode GetHttpStatusCodeFromExitCode(int exitCode)
        {
            HttpStatusCode result = HttpStatusCode.OK;
            // Both system and request errors map to 500. Any value not listed, kSystemFatal and
            // kUnknow included, falls to the default and also yields 500. The OK set above never
            // survives the switch.
            switch (exitCode)
            {
                case (int)ExitCode.kSystemError:
                case (int)ExitCode.kRequestError:
                    result = HttpStatusCode.InternalServerError;
                    break;
                case (int)ExitCode.kRequestConflict:
                    result = HttpStatusCode.Conflict;
                    break;
                case (int)ExitCode.kRequestNotFound:
                    result = HttpStatusCode.NotFound;
                    break;
                case (int)ExitCode.kRequestForbidden:
                    result = HttpStatusCode.Forbidden;
                    break;
                case (int)ExitCode.kRequestInvalid:
                    result = HttpStatusCode.BadRequest;
                    break;
                case (int)ExitCode.kSystemFatal:
                case (int)ExitCode.kUnknow:
                default:
                    result = HttpStatusCode.InternalServerError;
                    break;
            }

            return result;
        }
    }
}
