// Stand-in for the product's security message library SecurityMsg (outside code): the members
// the handlers use.
namespace SecurityMsg
{
    public enum SecurityRole : uint
    {
        ROLE_ID_CUSTOM_BACKUP = 150
    }
}
