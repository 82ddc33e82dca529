using System;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Plan associations of the entities a plan protects.
    /// </summary>
    public class CVWebHandlerEdgePlan : CVWebHandlerBase
    {
        /// <summary>
        /// After clients were mapped to a snap array, sets the plan of their subclients (given as
        /// comma-separated ids), or removes it. errorCode is the CommServe's, 0 on success.
        /// </summary>
        public CVGuiMsg.GenericResp UpdateSubclientsPostArrayMapping(int planId, bool removePlan, string subclientIds, int userId, int localeId, out int errorCode)
        {
            var req = new AppMsg.UpdateSubclientsPlanAssociationReq
            {
                planId = planId,
                removePlan = removePlan,
                subclients = (subclientIds ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(id => new CvEntitiesMsg.SubClientEntity { subclientId = int.Parse(id) }).ToList()
            };
            var (exitCode, answer) = CommServRef.HandleMessage(req, typeof(AppMsg.GenericResp), userId, localeId, nameof(UpdateSubclientsPostArrayMapping));
            var (code, message) = CommServ.GetError(answer);
            errorCode = exitCode != 0 ? exitCode : code;
            if (errorCode != 0)
            {
                Logger.Write(Severity.Error, $"Plan [{planId}] association of subclients [{subclientIds}] failed: [{errorCode}:{message}]", nameof(UpdateSubclientsPostArrayMapping));
            }
            return new CVGuiMsg.GenericResp { errorCode = errorCode, errorMessage = message ?? string.Empty };
        }
    }
}
