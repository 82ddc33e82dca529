// Stand-in for the product's browse message library databrowseMsg (outside code): the types and
// members the index-cache browse uses.
using System.Collections.Generic;

namespace databrowseMsg
{
    public class BrowsePath : ProcessingInfoBase
    {
        public string path { get; set; }
    }

    public class BrowseOptions : ProcessingInfoBase
    {
        public bool sharedFolderBrowse { get; set; }
    }

    public class SharedFolderInfo : ProcessingInfoBase
    {
        public uint sharedFolderId { get; set; }
    }

    public class BrowseAdvConfig : ProcessingInfoBase
    {
        public SharedFolderInfo sharedFolderInfo { get; set; }
    }

    public class BrowseAdvOptions : ProcessingInfoBase
    {
        public BrowseAdvConfig advConfig { get; set; }
    }

    public class BrowseRequest : ProcessingInfoBase
    {
        public BrowseOptions options { get; set; }
        public BrowseAdvOptions advOptions { get; set; }
        public string authToken { get; set; }
        public List<BrowsePath> paths { get; set; }
    }

    public class BrowseResponse : ProcessingInfoBase
    {
        public string path { get; set; }
        public List<BrowsePath> entries { get; set; }
    }

    public class BrowseResponseList : ProcessingInfoBase
    {
        public List<BrowseResponse> browseResponses { get; set; }
    }
}
