// Stand-in for the CommServe database's commcell table and service commcell list (host): read
// from commserve.json.
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    public class CometDbContext : ICometDbContext
    {
        public IQueryable<AppCommCell> AppCommCell => CommServ.Instance.Data<List<AppCommCell>>("AppCommCell").AsQueryable();

        public AppMsg.CometIDPCommcellInfo GetServiceCommcellList(int userId)
        {
            return CommServ.Instance.Answer<AppMsg.CometIDPCommcellInfo>();
        }
    }
}
