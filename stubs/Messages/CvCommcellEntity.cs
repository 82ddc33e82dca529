// Stand-in for the product's commcell entity library CvCommcellEntity (outside code): the members
// the handlers use.
namespace CvCommcellEntity
{
    /// <summary>The OEM ids a CommServe can run as.</summary>
    public enum CommcellID : uint
    {
        CloudOEM2 = 119
    }
}
