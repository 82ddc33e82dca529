// Stand-in for the product's agent message library IdaMsg (outside code): the directory content
// discovery answer.
using System.Collections.Generic;

namespace IdaMsg
{
    public class AdContent : ProcessingInfoBase
    {
        public string path { get; set; }
        public string name { get; set; }
    }

    public class AdContentBrowse : ProcessingInfoBase
    {
        public List<AdContent> contents { get; set; }
    }
}
