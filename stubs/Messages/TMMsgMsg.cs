// Stand-in for the product's message library TMMsgMsg (outside code): the types and members the
// handlers use.
using System.Collections.Generic;

namespace TMMsgMsg
{
    public class GetLocaleListReq : ProcessingInfoBase
    {
    }

    public class LocaleInfo : ProcessingInfoBase
    {
        public int cvLocaleId { get; set; }
        public string displayLocaleName { get; set; }
        public string locale { get; set; }
        public uint LCID { get; set; }
    }

    public class GetLocaleListResp : ProcessingInfoBase
    {
        public List<LocaleInfo> localeList { get; set; }
    }

    public class GetConsumedLicenseReq : ProcessingInfoBase
    {
    }

    public class ConsumedLicense : ProcessingInfoBase
    {
        public string licenseName { get; set; }
        public int consumed { get; set; }
        public int purchased { get; set; }
    }

    public class GetConsumedLicenseResp : ProcessingInfoBase
    {
        public List<ConsumedLicense> licenses { get; set; }
    }
}
