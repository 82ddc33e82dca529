// Stand-in for the CommServe database's agent entity procedures (host): the users' pending web
// edits, seeded from commserve.json ("pendingEdits") and kept in memory, and the agents and SLA
// figures of its "agents" and "sla".
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    public partial class CVIDAEntityDbContext : ICVIDAEntityDbContext
    {
        private readonly ConcurrentDictionary<int, ApiMsg.EdgeWebEditFileInfo> pendingEdits = new ConcurrentDictionary<int, ApiMsg.EdgeWebEditFileInfo>();

        public CVIDAEntityDbContext()
        {
            foreach (var edit in CommServ.Instance.Data<List<ApiMsg.EdgeWebEditFileInfo>>("pendingEdits") ?? new List<ApiMsg.EdgeWebEditFileInfo>())
            {
                pendingEdits[edit.userId] = edit;
            }
        }

        /// <summary>Records the user's pending edit, in place of an earlier one.</summary>
        public (int, string) AppWebEditPendingFileSet(ApiMsg.EdgeWebEditFileInfo fileInfo)
        {
            if (fileInfo.userId <= 0 || string.IsNullOrEmpty(fileInfo.fileGUID))
            {
                return (1, "A user and a file GUID are required.");
            }
            pendingEdits[fileInfo.userId] = fileInfo;
            return (0, "Pending edit recorded.");
        }

        public (ApiMsg.EdgeWebEditFileInfo, int, string) AppWebEditPendingFileGet(int userId)
        {
            return pendingEdits.TryGetValue(userId, out var fileInfo) ? (fileInfo, 0, "Pending edit found.") : (null, 1, "No file pending for edit.");
        }

        public AppMsg.GetAgentsListRes GetAgentsList(AppMsg.GetAgentsListReq req)
        {
            var agents = CommServ.Instance.Data<List<AppMsg.AgentProperties>>("agents") ?? new List<AppMsg.AgentProperties>();
            return new AppMsg.GetAgentsListRes
            {
                agents = agents.Where(a => (req.clientId <= 0 || a.idaEntity?.clientId == req.clientId) && (req.getArchiverClients || !a.isArchiverClient)).ToList()
            };
        }

        public CVGuiMsg.SLA_Entity RptGetSLAByVSAWrapper(int userId, int appId, int clientId)
        {
            return Sum(appId, clientId, Sla().Where(s => s.appId == appId && s.clientId == clientId));
        }

        public CVGuiMsg.SLA_Entity RptGetSLAByDBAgentWrapper(int userId, int appId)
        {
            return Sum(appId, 0, Sla().Where(s => s.appId == appId));
        }

        private static List<CVGuiMsg.SLA_Entity> Sla()
        {
            return CommServ.Instance.Data<List<CVGuiMsg.SLA_Entity>>("sla") ?? new List<CVGuiMsg.SLA_Entity>();
        }

        /// <summary>The figures added up; the percentage is of the entities that met their SLA.</summary>
        private static CVGuiMsg.SLA_Entity Sum(int appId, int clientId, IEnumerable<CVGuiMsg.SLA_Entity> rows)
        {
            var sla = new CVGuiMsg.SLA_Entity { appId = appId, clientId = clientId, metSLA = rows.Sum(s => s.metSLA), missedSLA = rows.Sum(s => s.missedSLA) };
            int total = sla.metSLA + sla.missedSLA;
            sla.slaPercentage = total == 0 ? 0 : 100.0 * sla.metSLA / total;
            return sla;
        }
    }
}
