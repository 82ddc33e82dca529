/*
 * Collects request parameter key strings in Parameter, plus enums for preview outcomes, trash
 * operations and event identifiers. For each key, the string a lookup must match is the constant's
 * value, not its field name, and several values differ from their names. Every member of the three
 * enums has an explicit number, so reordering members keeps their integer values. Renaming a field
 * breaks callers at compile time, but editing a value can quietly stop matching text already
 * stored or sent elsewhere.
 */
using System;

namespace GALLANIX.WebServer.Handlers.Edge.Constants
{
    /// <summary>
    /// representa a request parameter.
    /// </summary>
    public static class Parameter
    {
        /// <summary>
        /// These are public const fields, so C# copies each value into every assembly that uses it
        /// at compile time. Changing a value therefore requires recompiling those assemblies, or
        /// they keep the old text.
        /// </summary>
        public const string RESULTOFFSET = "RESULTOFFSET";
        public const string HITS = "HITS";
        public const string SORTFIELD = "SORTFIELD";
        public const string SORT_STYLE = "SORT_STYLE";
        public const string GROUP_FOLDERS_FIRST = "GROUP_FOLDERS_FIRST";
        public const string ENABLE_SYNONYM = "ENABLE_SYNONYM";
        public const string ENABLE_LEMMATIZATION = "ENABLE_LEMMATIZATION";
        public const string ENABLE_NAVIGATION = "ENABLE_NAVIGATION";
        public const string SIMILARITY = "SIMILARITY";
        public const string DOCVECTOR = "DOCVECTOR";
        public const string LANGUAGE = "LANGUAGE";
        /// <summary>
        /// QUERY_TIMEOUT and QUERY_TIMEOUT_MS further down are two separate keys with different
        /// text, so setting one does not set the other.
        /// </summary>
        public const string QUERY_TIMEOUT = "QUERY_TIMEOUT";
        public const string ENABLE_QUERYFILTER = "ENABLE_QUERYFILTER";
        public const string GENERICDUPLICATEITEMREMOVAL = "GENERICDUPLICATEITEMREMOVAL";
        public const string ENABLEDUPLICATEITEMREMOVAL = "ENABLEDUPLICATEITEMREMOVAL";
        /// <summary>
        /// Unlike most keys here, the value is a phrase with a space and mixed case rather than a
        /// copy of the field name, so any lookup must use exactly "Mailbox ownership".
        /// </summary>
        public const string MAILBOXOWNERSHIP = "Mailbox ownership";
        public const string ENABLE_HIGHLIGHTING = "ENABLE_HIGHLIGHTING";
        public const string ENABLE_CONVERSATIONVIEW = "ENABLE_CONVERSATIONVIEW";
        public const string ENABLE_SPELLCHECKING = "ENABLE_SPELLCHECKING";
        public const string ENABLE_HEALTHCHECK = "ENABLE_HEALTHCHECK";
        public const string ENABLE_FOLDERBROWSE = "ENABLE_FOLDERBROWSE";
        public const string ENABLE_SYNCBROWSE = "ENABLE_SYNCBROWSE";
        public const string EXCLUDE_SYNC_ROOT_FOLDER = "EXCLUDE_SYNC_ROOT_FOLDER";
        public const string ENABLE_MIXEDVIEW = "ENABLE_MIXEDVIEW";
        public const string ENABLE_MIXEDVIEWSEARCH = "ENABLE_MIXEDVIEWSEARCH";
        public const string ENABLE_ALL_VERSIONS = "ENABLE_ALL_VERSIONS";
        public const string ENABLE_EXTENT_SEARCH = "ENABLE_EXTENT_SEARCH";
        public const string ENABLE_DATACUBE_SEARCH = "ENABLE_DATACUBE_SEARCH";
        public const string ENABLE_REPORTING = "ENABLE_REPORTING";
        /// <summary>
        /// The key text is the phrase "Sampling Rate", not ENABLE_SAMPLING, so a caller that sends
        /// the field name as text would not match this key.
        /// </summary>
        public const string ENABLE_SAMPLING = "Sampling Rate";
        public const string ENABLE_DOWNLOADCENTER = "ENABLE_DOWNLOADCENTER";
        /// <summary>
        /// The key text is shortened to SEARCH_PKG_STATUS and does not match the field name.
        /// </summary>
        public const string DC_SEARCH_PACKAGE_STATUS = "SEARCH_PKG_STATUS";
        public const string SHOW_FULLY_VISIBLE_PKGS_ONLY = "SHOW_FULLY_VISIBLE_PKGS_ONLY";
        public const string SHOW_EARLY_PREVIEW_PKGS_ONLY = "SHOW_EARLY_PREVIEW_PKGS_ONLY";
        public const string SHOW_DELETED_PKGS_ONLY = "SHOW_DELETED_PKGS_ONLY";
        public const string SKIP_EARLY_PREVIEW_TIME_VALIDITY_CHECK = "SKIP_EARLY_PREVIEW_TIME_VALIDITY_CHECK";
        public const string POPULATE_SECURITY_FIELDS = "POPULATE_SECURITY_FIELDS";
        public const string ENABLE_ERASEDOCS = "ENABLE_ERASEDOCS";
        public const string ENABLE_DELETEDOCS = "ENABLE_DELETEDOCS";
        public const string SHOW_EMAILS_ONLY = "SHOW_EMAILS_ONLY";
        public const string SHOW_FILES_ONLY = "SHOW_FILES_ONLY";
        public const string SHOW_FOLDERS = "SHOW_FOLDERS";
        public const string NONWINDOWS_PLATFORM = "NONWINDOWS_PLATFORM";
        public const string ENABLE_DEFAULTFACETS = "ENABLE_DEFAULTFACETS";        
        /// <summary>
        /// The key text is ENABLE_ENTITY_EXTRACTION_FACETS, which is different from the field name
        /// ENTITY_EXTRACTION_FACET_REQUEST.
        /// </summary>
        public const string ENTITY_EXTRACTION_FACET_REQUEST = "ENABLE_ENTITY_EXTRACTION_FACETS";
        public const string EXCLUDE_DEFAULT_FACET_QUERIES_FOR_FIELDS = "EXCLUDE_DEFAULT_FACET_QUERIES_FOR_FIELDS";        
        public const string FACETMETADATA_FIELD = "FACETMETADATA_FIELD";
        /// <summary>
        /// The key text is the shorter ENABLE_OVERALLSTATS, without the ISTICS ending of the field
        /// name.
        /// </summary>
        public const string ENABLE_OVERALLSTATISTICS = "ENABLE_OVERALLSTATS";
        public const string DISABLE_RESPONSEHEADER =  "DISABLE_RESPONSEHEADER";
        public const string RSS_PREVIEW_URL_PREFIX = "RSS_PREVIEW_URL_PREFIX";
        public const string LOAD_TAG_HISTORY = "LOAD_TAG_HISTORY";
        public const string RESPONSE_FIELD_LIST = "RESPONSE_FIELD_LIST";
        public const string RESPONSE_FIELD_DISP_NAME_LIST = "RESPONSE_FIELD_DISP_NAME_LIST";
        public const string DISABLE_SORT = "DISABLE_SORT";
        public const string NO_SOLR_CACHING = "NO_SOLR_CACHING";
        public const string QUERY_TIMEOUT_MS = "QUERY_TIMEOUT_MS";
        public const string FLA_SEARCH_REQUEST = "FLA_SEARCH_REQUEST";
        public const string ENABLE_ALL_DELEGATE_SEARCH = "ENABLE_ALL_DELEGATE_SEARCH";
        public const string ENABLE_DYNAMIC_SEARCH_RESULT_FIELDS = "ENABLE_DYNAMIC_SEARCH_RESULT_FIELDS";
        public const string REMOVE_OWNER_IN_DELEGATE_SEARCH = "REMOVE_OWNER_IN_DELEGATE_SEARCH";
        public const string ENABLE_ARCHIVING_RULE = "ENABLE_ARCHIVING_RULE";
        public const string GROUP_RESULTS_BY = "GROUP_RESULTS_BY";
        public const string SORT_GROUPS_BY = "SORT_GROUPS_BY";
        public const string SORT_ORDER_GROUPS_BY = "SORT_ORDER_GROUPS_BY";
        public const string GROUP_MIN_COUNT = "GROUP_MIN_COUNT";
        public const string GROUP_LIMIT = "GROUP_LIMIT";
        public const string GROUP_FACETS = "GROUP_FACETS";
        public const string GROUP_FLAT_RESULTS = "GROUP_FLAT_RESULTS";
        public const string COLLAPSE_FIELD = "COLLAPSE_FIELD";
        public const string COLLAPSE_SORT = "COLLAPSE_SORT";
        public const string ENABLE_REVIEWSET = "ENABLE_REVIEWSET";
        public const string ENABLE_NOTIFICATION = "ENABLE_NOTIFICATION";
        public const string INCLUDE_PWD_PROTECTED_ENCRYPTED_DOCUMENTS = "INCLUDE_PWD_PROTECTED_ENCRYPTED_DOCUMENTS";
        public const string JAVA_CLIENT_TIMEZONE_ID = "JAVA_CLIENT_TIMEZONE_ID";
        public const string INTEGER_TO_YES_NO_FIELDS = "INTEGER_TO_YES_NO_FIELDS";
        public const string MATHANALYTICS_SEARCH_REQUEST = "MATHANALYTICS_SEARCH_REQUEST";
        public const string RETURN_LATEST_INCREMENTAL_FILES = "RETURN_LATEST_INCREMENTAL_FILES";
        public const string ENABLE_SHARE_BROWSE = "ENABLE_SHARE_BROWSE";
        public const string RETURN_DYNAMIC_PROPERTIES = "RETURN_DYNAMIC_PROPERTIES";
        /// <summary>
        /// The field name starts with SHOW, but the key text starts with RETURN
        /// (RETURN_UNIQUE_RESULTS_BY_FIELD).
        /// </summary>
        public const string SHOW_UNIQUE_RESULTS_BY_FIELD = "RETURN_UNIQUE_RESULTS_BY_FIELD";
        public const string UNIQUE_RESULTS_MODE = "UNIQUE_RESULTS_MODE";
        public const string FETCH_TOTAL_SIZE = "FETCH_TOTAL_SIZE";
        public const string INCLUDE_SEARCH_ENGINE = "INCLUDE_SEARCH_ENGINE";
        public const string ENABLE_DUPLICATE_FILE_STATS = "ENABLE_DUPLICATE_FILE_STATS";
        public const string RETURN_CLIENT_FIELDS_IN_RAW_STREAM = "RETURN_CLIENT_FIELDS_IN_RAW_STREAM";
        public const string FLA_AGGREGATE_VIEW = "FLA_AGGREGATE_VIEW";
        public const string FLA_AGGREGATE_CLIENT_GROUP = "FLA_AGGREGATE_CLIENT_GROUP";
        public const string INDEX_ROUTING_KEY = "INDEX_ROUTING_KEY";
        public const string USE_STREAMING_API = "USE_STREAMING_API";
        public const string HIGH_CARDINALITY_FIELDS = "HIGH_CARDINALITY_FIELDS";
        public const string STREAM_ITEMS_PER_BATCH = "STREAM_ITEMS_PER_BATCH";
        public const string FILTERED_BROWSE = "FILTERED_BROWSE";
        public const string COMPUTE_FOLDER_SIZE = "COMPUTE_FOLDER_SIZE";
        public const string RETURN_FULL_FOLDER_PATH = "RETURN_FULL_FOLDER_PATH";
        /// <summary>
        /// String and string name the same System.String type, so the change of spelling from here
        /// on makes no difference to these constants. The key text here is ALT_KEY, not the field
        /// name.
        /// </summary>
        public const String ALTERNATE_KEYWORD = "ALT_KEY";
        public const String RETURN_CURRENT_ITEM = "RETURN_CURRENT_ITEM";
        public const String FL_NEW_TAG_VERSION_2 = "FL_NEW_TAG_VERSION_2";
        public const String OUTLOOK_CONTENTSTORE_SYNC_VERSION = "OUTLOOK_CONTENTSTORE_SYNC_VERSION";
        public const String RETURN_HIDDEN_FIELDS = "RETURN_HIDDEN_FIELDS";
        public const String COMPRESS_BODY = "COMPRESS_BODY";
        public const String ENABLE_DEFAULT_VISIBLE_QUERY = "ENABLE_DEFAULT_VISIBLE_QUERY";
        public const String RETURN_EXCH_RETENTION_DETAILS = "RETURN_EXCH_RETENTION_DETAILS";
    }

    /// <summary>
    /// Specifies various preview error codes.
    /// </summary>
    public enum PreviewErrorCodes
    {
        /// <summary>
        /// Supported is 0, so a default-initialized PreviewErrorCodes field, or a cast from 0,
        /// reads as Supported.
        /// </summary>
        Supported = 0,
        UnsupportedExtension = 1,
        MaxAllowedSizeExceeded = 2
    }

    /// <summary>
    /// Specifies various trash operations
    /// </summary>
    public enum TrashOperation
    {
        /// <summary>
        /// Zero is the enum's default value, so an unset TrashOperation field or a cast from 0
        /// gives UnkownTrashOperation rather than one of the three real operations.
        /// </summary>
        UnkownTrashOperation = 0,
        EmptyTrash = 1,
        RecoverFromTrash = 2,
        DeleteFromTrash = 3
    }

    /// <summary>
    /// Specifies events to be raised.
    /// </summary>
    public enum WebServerEvents
    {
        /// <summary>
        /// The values are explicit and not consecutive. Casting an int that matches none of them
        /// still produces a WebServerEvents value, so a switch over this enum can reach its default
        /// case.
        /// </summary>
        GUI_MSG_CANNOT_VIEW_SHARE = 587204731,
        GUI_MSG_SHARE_FOLDER_NAME_EXISTS = 587204831,
        GUI_MSG_SHARE_FOLDER_NAME_NOT_EXISTS = 587204832,
        GUI_MSG_SHARE_FOLDER_USER_CANT_EDIT = 587204833,
        GUI_MSG_ITEM_ALREADY_SHARED = 587204906,
        GUI_MSG_SHARE_FOLDER_EXPIRED = 587205067,
        GUI_MSG_SHARE_FOLDER_USER_EXCLUDED = 587205305
    }
}
