// Stand-in for the product's REST API message library ApiMsg (outside code): the snap array
// association, restore destination and entity change messages the client handler uses.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace ApiMsg
{
    public class UpdateClientAssociationToSnapPlan : ProcessingInfoBase
    {
        public List<ClientEntity> clients { get; set; }
        public int arrayId { get; set; }
        public int planId { get; set; }
        public bool includeAllAppTypes { get; set; }
        public List<int> appIds { get; set; }
        public AppMsg.ListOperationType opType { get; set; }
    }

    public class GetClientsForRestoreResponse : ProcessingInfoBase
    {
        public List<ClientEntity> clients { get; set; }
    }

    public class EntityChangeTrackingEvent : ProcessingInfoBase
    {
        public int entityId { get; set; }
        public int entityType { get; set; }
        public CommonMsg.OperationType operation { get; set; }
        public int userId { get; set; }
        public long time { get; set; }
    }
}
