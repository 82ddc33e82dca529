// Stand-in for the CommServe database's agent (iDataAgent) procedures (host): the agents and SLA
// figures of commserve.json's "agents" and "sla".
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    public class IDAEntityDbContext : ICVIDAEntityDbContext
    {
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
