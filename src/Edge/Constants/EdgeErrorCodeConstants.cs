namespace GALLANIX.WebServer.Handlers.Edge.Constants
{
  public class EdgeErrorCodeConstants
  {

    /// <summary>
    /// This is a different value from the -40 that EdgeUserContext checks.
    /// </summary>
    public static int SHARE_PUBLIC_USER_ID => -20;
    public static string SHARE_PUBLIC_USER_NAME => "_+_PublicSharingUser_"; //This user name is used for sharing and internal restore operations

    /// <summary>
    /// 2001–2010 overlap across these structs with different meanings, so a bare code is only
    /// meaningful together with the set it came from.
    /// </summary>
    public struct REST_ERROR_CODES
    {
      public const int SUCCESS = 0;
      public const int GENERIC_ERROR = 2000;
      public const int DUPLICATE_ITEM_FOUND = 2001;
      public const int SECURITY_CHECK_FAILED = 2002;
      public const int ITEM_NOT_FOUND = 2003;
      public const int SHARE_EXPIRED = 2004;
      public const int USER_MISSING_CAPABILITY = 2005;
      public const int CLIENT_NOT_LICENSED = 2006;
      public const int SYSTEM_EXCEPTION = 2007;
      public const int INVALID_REQUEST = 2008; // for missing mandatory params
      public const int ENCRYPT_PASSWORD_FAILED = 2009;
      public const int CLIENT_USER_PROFILE_NOT_MAPPED_FOR_USER = 2010;

    }

    public struct SyncUploadErrorCodes
    {
      public const int Success = 0;
      public const int DuplicateFoundInCache = 2001;
      public const int SecurityCheckFailed = 2002;
      public const int ExtensionNotAllowed = 2003;
      public const int DataExceedsFileSize = 2010;
      public const int InvalidChunkSize = 2011;
      public const int ChunkHashVerificationFailed = 2012;
      public const int FileHashVerificationFailed = 2013;
    }

    /// <summary>
    /// Each code is one higher than in SyncUploadErrorCodes for the same meaning. For example, 2001
    /// is UnknownSystemError here but DuplicateFoundInCache there.
    /// </summary>
    public struct SyncUploadErrors
    {
      public const int Success = 0;
      public const int UnknownSystemError = 2001;
      public const int DuplicateFoundInCache = 2002;
      public const int SecurityCheckFailed = 2003;
      public const int NoDestinationPathobtained = 2004;
      public const int NoDestinationPath = 2005;
      public const int FileWriteFailed = 2006;
      public const int UpdateFlagFailed = 2007;
      public const int FileTransferFailed = 2008;
      public const int CacheDirectoryCreationFailed = 2009;
    }


    /// <summary>
    /// EdgeDriveQuotaExceeded uses 413, the same number as the HTTP status for an oversized
    /// payload, outside the 1000s range of the others.
    /// </summary>
    public struct EdgeDriveErrorCodes
    {
      /** All calls returned errorcode 0 except for delete, download , getlist and rename.*/
      public const int Success = 0;
      /** Backup activity disabled cache key for the client / subclient encountered */
      public const int BkpActvityDisabled = 1001;
      /** Invalid characters in file name or path*/
      public const int InvalidCharactersInFilePath = 1002;
      /** Invalid Upload Path provided in the  Upload Request*/
      public const int InvalidUploadPath = 1003;
      /** Invalid file modified time provided in the  Upload Request*/
      public const int InvalidFileModifiedTime = 1004;
      /** Calculated Edge Drive avaialble capcity is less than new file size being uploaeded*/
      public const int EdgeDriveQuotaExceeded = 413;
      /** Item exists at the same path */
      public const int ExistingItemFound = 3020;
    }

  }

}
