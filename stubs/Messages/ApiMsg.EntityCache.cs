// Stand-in for the product's REST API message library ApiMsg (outside code): the entity list
// query that the web server's entity cache answers.
using System.Collections.Generic;

namespace ApiMsg
{
    public enum FilterOperator
    {
        EQ = 0,
        OR = 1,
        CONTAINS = 2
    }

    /// <summary>Keeps entities whose value at attrPath matches filterValue (OR: any of them).</summary>
    public class CommcellEntityAttributeFilter : ProcessingInfoBase
    {
        public string attrPath { get; set; }
        public FilterOperator filterOp { get; set; }
        public List<string> filterValue { get; set; }
    }

    public class CommcellEntityRowFilter : ProcessingInfoBase
    {
        public List<CommcellEntityAttributeFilter> attrFilter { get; set; }
    }

    public class CommcellEntitySort : ProcessingInfoBase
    {
        public string attrPath { get; set; }
        public bool descending { get; set; }
    }

    public class CommcellEntityPaging : ProcessingInfoBase
    {
        public int start { get; set; }
        public int limit { get; set; }
    }

    public class CommcellEntityListReq : ProcessingInfoBase
    {
        public CommcellEntityRowFilter rowFilter { get; set; }
        public CommcellEntitySort sort { get; set; }
        public CommcellEntityPaging paging { get; set; }
    }
}
