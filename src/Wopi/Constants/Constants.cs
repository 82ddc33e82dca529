/*
 * Enumerates WOPI request kinds and drive kinds, whose members take implicit values from 0 in
 * declared order.
 */
namespace GALLANIX.WebServer.Handlers.Wopi.Constants
{
    public enum WOPIRequestType
    {
        GET_FILE_INFO,
        RENAME_FILE,
        DELETE_FILE,
        GET_FILE_CONTENT,
        POST_FILE_CONTENT
    }

    public enum WOPIDriveType
    {
        REGULAR,
        SHARE,
        PUBLIC_SHARE
    }
}
