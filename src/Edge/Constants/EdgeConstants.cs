namespace GALLANIX.WebServer.Handlers.Edge.Constants
{
  public class EdgeConstants
  {
    /// <summary>
    /// 240 seconds is four minutes.
    /// </summary>
    public const int DEFAULT_SESSION_CHECK_TIME = 240; //seconds
    public const string TAGS_CUSTOM_PROPERTY_NAME = "CUSTOM_TAGS";
    public const string CUSTOM_PROPERTY_SUFFIX = "_custom";
    public const string UPLOADEXCLUSIONLIST = "ExclusionsForUpload";
    public const string EDGEDRIVEUPLOADEXCLUSIONLIST = "EdgeDriveExclusionsForUpload";
    /// <summary>
    /// These are string.Format templates; EdgeClientId_{0} with 3 gives "EdgeClientId_3".
    /// </summary>
    public const string EDGE_CLIENT_ID = "EdgeClientId_{0}"; //key to retrieve edge drive client id for a client
    public const string EDGE_UPLOADEDBY_USER_ID = "EdgeUploadedByUserID_{0}"; //key to retrieve user id for uplaoded by user under a edge client.    
    public const string EDGE_ISLICENSED_CLIENT_ID = "EdgeIsLicensedClientId_{0}";//key to retrieve value indicating whether client is licensed.

    /// <summary>
    /// EdgeUserContext builds this key inline as userId then subclientId, so any change here must
    /// also be made there.
    /// </summary>
    public const string OBJECTSTORE_OWNER_SUBCLIENT_ID = "ObjectStoreOwnerSubclient_{0}_{1}";

    public const string OBJECTSTORE_BKUP_ACTIVITY_CLIENT_SUBCLIENT_ID = "ObjectStoreBackupActivityClientSubclient_{0}_{1}";//edge API backup activity enable ope

    public const string OBJECTSTORE_QUOTA_OWNER_SUBCLIENT_ID = "ObjectStoreQuotaOwnerSubclient_{0}_{1}";//edge Quota for client and subclient   
    


  }
}
