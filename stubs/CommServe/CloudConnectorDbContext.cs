// Stand-in for the CommServe database's commcell details for the cloud registration (host): the
// "commCells" of commserve.json.
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    public class CommCellRecord
    {
        public int commCellId { get; set; }
        public string commCellGuid { get; set; }
        public string commCellInfo { get; set; }
        public int installTime { get; set; }
        public int majorBrandId { get; set; }
        public int miniBrandId { get; set; }
    }

    public class CloudConnectorDbContext : ICVCloudConnectorDbContext
    {
        public bool GetCommCellInfoForRegistration(int commCellId, out string commCellGuid, out string commCellInfo, out int installTime, out int majorBrandId, out int miniBrandId)
        {
            var commCell = CommServ.Instance.Data<List<CommCellRecord>>("commCells")?.FirstOrDefault(c => c.commCellId == commCellId);
            commCellGuid = commCell?.commCellGuid;
            commCellInfo = commCell?.commCellInfo;
            installTime = commCell?.installTime ?? 0;
            majorBrandId = commCell?.majorBrandId ?? 0;
            miniBrandId = commCell?.miniBrandId ?? 0;
            return commCell != null;
        }
    }
}
