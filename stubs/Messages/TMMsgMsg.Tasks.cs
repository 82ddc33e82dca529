// Stand-in for the product's message library TMMsgMsg (outside code): the task types the job
// handler uses.
using System.Collections.Generic;

namespace TMMsgMsg
{
    public class TaskInfo : ProcessingInfoBase
    {
        private List<CvEntitiesMsg.GenericEntity> associationsValue;
        public int taskId { get; set; }
        public string taskName { get; set; }
        public int subtaskCount { get; set; }
        public CvEntitiesMsg.TaskEntity task { get; set; }
        public List<CvEntitiesMsg.GenericEntity> associations { get => associationsValue; set { associationsValue = value; isassociationsSet = true; } }
        public bool isassociationsSet { get; private set; }
        public List<SubTaskInfo> subTasks { get; set; }
    }

    public class GetTaskDetailByJobReq : ProcessingInfoBase
    {
        public int jobId { get; set; }
    }

    public class GetTaskDetailResp : ProcessingInfoBase
    {
        public TaskInfo taskInfo { get; set; }
    }

    public class CreateTaskReq : ProcessingInfoBase
    {
        public uint submitJobId { get; set; }
        public TaskInfo taskInfo { get; set; }
    }

    public class CreateTaskResp : ProcessingInfoBase
    {
        private int taskIdValue;
        public int taskId { get => taskIdValue; set { taskIdValue = value; istaskIdSet = true; } }
        public bool istaskIdSet { get; private set; }
        public List<string> jobIds { get; set; }
    }
}
