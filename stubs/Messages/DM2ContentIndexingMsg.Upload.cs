// Stand-in for the product's content-indexing message library DM2ContentIndexingMsg (outside
// code): the file upload requests.
using CvEntitiesMsg;

namespace DM2ContentIndexingMsg
{
    public class FileContent : ProcessingInfoBase
    {
        public string fileName { get; set; }
    }

    public class FileMetaData : ProcessingInfoBase
    {
    }

    public class UploadFileReq : ProcessingInfoBase
    {
        public GenericEntity destEntity { get; set; }
        public string destFilePath { get; set; }
        public FileContent fileContent { get; set; }
        public FileMetaData fileMetaData { get; set; }
    }

    public class WorkflowUploadFileReq : ProcessingInfoBase
    {
        public WorkflowEntity entity { get; set; }
        public int wfEngineClientId { get; set; }
        public int jobId { get; set; }
        public string folderName { get; set; }
        public FileContent fileContent { get; set; }
        public FileMetaData fileMetaData { get; set; }
    }
}
