// Stand-in for the CommServe database's REST API procedures (host): names and ids of the entities
// of a type, from the "nameIds" section of commserve.json.
using System.Collections.Generic;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    public partial class CommServeRESTApiDBContext : ICommServeRESTApiDBContext
    {
        public AppMsg.EntityDetails GetNameIdEntity(int entityType, int userId, string whereClause)
        {
            var nameIds = CommServ.Instance.Data<Dictionary<string, List<AppMsg.EntityIdName>>>("nameIds");
            return new AppMsg.EntityDetails { entities = nameIds.TryGetValue(entityType.ToString(), out var entities) ? entities : new List<AppMsg.EntityIdName>() };
        }
    }
}
