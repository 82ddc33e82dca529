// Stand-in for the product's application message library AppMsg (outside code): the
// content-indexing messages the queue processor reads and the indexer answers.
using System.Collections.Generic;

namespace AppMsg
{
    public class CVCentralIndexItem : ProcessingInfoBase
    {
        public string guid { get; set; }
        public string filePath { get; set; }
    }

    public class CVCentralIndexItemReq : ProcessingInfoBase
    {
        public List<CVCentralIndexItem> indexItems { get; set; }
    }

    public class IndexBasedCIResp : ProcessingInfoBase
    {
        public Error error { get; set; }
    }
}
