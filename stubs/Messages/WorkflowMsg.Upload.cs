// Stand-in for the product's workflow message library WorkflowMsg (outside code): the workflow
// query the workflow file upload holds.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace WorkflowMsg
{
    public class GetWorkflowRequest : ProcessingInfoBase
    {
        public WorkflowEntity workflow { get; set; }
    }

    public class WorkflowInputForm : ProcessingInfoBase
    {
        public string destPath { get; set; }
    }

    public class WorkflowDeployment : ProcessingInfoBase
    {
        public ClientEntity client { get; set; }
        public WorkflowInputForm inputForm { get; set; }
    }

    public class WorkflowContainer : ProcessingInfoBase
    {
        public List<WorkflowDeployment> deployments { get; set; }
    }

    public class GetWorkflowResponse : ProcessingInfoBase
    {
        public WorkflowContainer container { get; set; }
    }
}
