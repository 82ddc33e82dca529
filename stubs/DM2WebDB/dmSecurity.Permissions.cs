// Stand-in for the web database library's security calls (DM2WebDB.dmSecurity, outside code): a
// user's rights on an entity, from commserve.json's administrators and the users listed for a
// hypervisor ("virtualization").
using GALLANIX.WebServer.CommServe;

namespace DM2WebDB
{
    public partial class dmSecurity
    {
        public bool CheckPermissionOnEntity(int userId, int permissionId, CvEntitiesMsg.EntityType entityType, int entityId)
        {
            return VirtualizationData.Instance.MayUse(userId, entityId);
        }
    }
}
