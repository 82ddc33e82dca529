// Stand-in for the product's REST message library ApiMsg (outside code): the types and members
// the handlers use.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace ApiMsg
{
    public class GetLocalesResponse : ProcessingInfoBase
    {
        public List<LocaleEntity> localeList { get; set; }
    }
}
