// Stand-in for the product's roles message library RolesMsg (outside code): the permissions the
// handlers check.
namespace RolesMsg
{
    public enum PermissionType
    {
        BROWSE = 4
    }
}
