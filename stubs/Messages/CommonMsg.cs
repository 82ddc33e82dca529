// Stand-in for the product's common message library CommonMsg (outside code): the types the
// handlers use.
namespace CommonMsg
{
    /// <summary>The CommServe's exit codes of a processed message; 0 is success.</summary>
    public enum ExitCode
    {
        kSystemError = 1,
        kRequestError = 2,
        kRequestConflict = 3,
        kRequestNotFound = 4,
        kRequestForbidden = 5,
        kRequestInvalid = 6,
        kSystemFatal = 7,
        kUnknow = 8
    }

    /// <summary>An operation on CommCell entities, as the entity cache is told of it.</summary>
    public enum OperationType
    {
        ADD_OPERATION = 1,
        ePurge = 2, DELETE_OPERATION = 2,
        OPERATION_ENTITY_MODIFIED = 3
    }
}
