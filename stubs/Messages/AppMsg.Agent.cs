// Stand-in for the product's application message library AppMsg (outside code): the agent
// requests and responses.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace AppMsg
{
    public class Associations : ProcessingInfoBase
    {
        public List<GenericEntity> entity { get; set; }
    }

    public class ListOptions : ProcessingInfoBase
    {
        public ListPropertyLevels propertyLevel { get; set; }
        public bool getArchiverClients { get; set; }
        public List<GenericEntity> ChildrenEntity { get; set; }
        public InfrastructureMachineFilter infrastructureMachineFilter { get; set; }
        public InstallOperationType installTypeFilter { get; set; }
        public EpicClientFilter epicClientFilter { get; set; }
    }

    public class AgentProperties : ProcessingInfoBase
    {
        public IDAEntity idaEntity { get; set; }
        public bool isArchiverClient { get; set; }
    }

    public class GetAgentPropertiesRequest : ProcessingInfoBase
    {
        public Associations association { get; set; }
        public ListOptions filterOptions { get; set; }
    }

    public class GetAgentPropertiesResponse : ProcessingInfoBase
    {
        public List<AgentProperties> agentProperties { get; set; }
    }

    public class SetAgentPropertiesRequest : ProcessingInfoBase
    {
        public Associations association { get; set; }
        public AgentProperties agentProperties { get; set; }
    }

    /// <summary>The outcome for one entity of a request.</summary>
    public class EntityResponse : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorString { get; set; }
        public GenericEntity entity { get; set; }
    }

    public class SetAgentPropertiesResponse : ProcessingInfoBase
    {
        public List<EntityResponse> response { get; set; }
    }

    public class GetAgentsListReq : ProcessingInfoBase
    {
        public int clientId { get; set; }
        public bool getArchiverClients { get; set; }
    }

    public class GetAgentsListRes : ProcessingInfoBase
    {
        public List<AgentProperties> agents { get; set; }
    }

    public class RetireAgentRequest : ProcessingInfoBase
    {
        public IDAEntity idaEntity { get; set; }
    }

    public class RetireAgentResponse : ProcessingInfoBase
    {
        public EntityResponse response { get; set; }
    }
}
