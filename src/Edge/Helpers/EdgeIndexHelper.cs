using System;
using System.Collections.Generic;
using System.Linq;
using CVInfoRetrivalService;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.Edge.Helpers
{
    /// <summary>
    /// Items found in an edge drive's index, the ones not found, and the counts per value of the
    /// field asked to facet by.
    /// </summary>
    public class EdgeSearchResponse
    {
        public RetStatus status { get; set; }
        public List<DM2ContentIndexingMsg.GResultItem> resultItemList { get; set; }
        public ErrorList searchErrorList { get; set; }
        public Dictionary<string, int> facetResults { get; set; }
    }

    /// <summary>
    /// Looks items up in an edge drive's index (one per subclient) by GUID or by path ('\'-separated,
    /// from the drive's root).
    /// </summary>
    public class EdgeIndexHelper : CVWebHandlerBase
    {
        private readonly dmClient client = new dmClient();
        private readonly Helper edgeHelper = new Helper();

        /// <summary>
        /// The display path of the item at path (or with that GUID) and, with getParentPath, the
        /// folder that holds it. False, with evServerError set, when the index has no such item.
        /// </summary>
        public bool GetEdgeItemInfo(int subclientId, string path, int userId, string userName, ref string displayPath, ref string parentFolderPath, ref int evServerError, bool getParentPath)
        {
            var item = client.GetIndexItems(subclientId).FirstOrDefault(i => string.Equals(i.filePath, path, StringComparison.OrdinalIgnoreCase) || i.documentId == path);
            if (item == null)
            {
                evServerError = SEARCH_ERROR_CODES.CONTAINER_NOT_FOUND;
                Logger.Write(Severity.Information, $"Item [{path}] not found in the index of subclient [{subclientId}] for user [{userId}:{userName}].", nameof(GetEdgeItemInfo));
                return false;
            }
            displayPath = item.filePath;
            if (getParentPath)
            {
                parentFolderPath = item.folderPath;
            }
            return true;
        }

        public EdgeSearchResponse SearchByPath(int subclientId, List<string> pathList, string underFolderPath, EdgeSearchOptions searchOptions, CvEntitiesMsg.UserEntity user, string customMetaDataFilter = "")
        {
            return Search(subclientId, pathList, true, underFolderPath, searchOptions, user, customMetaDataFilter);
        }

        public EdgeSearchResponse SearchById(int subclientId, List<string> guidList, string underFolderPath, EdgeSearchOptions searchOptions, CvEntitiesMsg.UserEntity user, string customMetaDataFilter = "")
        {
            return Search(subclientId, guidList, false, underFolderPath, searchOptions, user, customMetaDataFilter);
        }

        /// <summary>
        /// Each id (path or GUID) found is answered with the item; one not found (or not under
        /// underFolderPath, when given) with a 404 in searchErrorList. The items carry their share
        /// permissions only when customMetaDataFilter names IProfileFields.permissionResponseList.
        /// </summary>
        private EdgeSearchResponse Search(int subclientId, List<string> idList, bool byPath, string underFolderPath, EdgeSearchOptions searchOptions, CvEntitiesMsg.UserEntity user, string customMetaDataFilter)
        {
            var items = client.GetIndexItems(subclientId);
            bool withPermissions = (customMetaDataFilter ?? "").Split(',').Select(f => f.Trim()).Contains(Constants.IProfileFields.permissionResponseList);
            var resp = new EdgeSearchResponse { resultItemList = new List<DM2ContentIndexingMsg.GResultItem>(), searchErrorList = new ErrorList { error = new List<Error>() } };
            Logger.Write(Severity.Debug, $"Searching [{idList.Count}] items by {(byPath ? "path" : "GUID")} in subclient [{subclientId}] as user [{user?.userId}].", nameof(Search));
            foreach (var id in idList)
            {
                var item = items.FirstOrDefault(i => byPath ? string.Equals(i.filePath, id, StringComparison.OrdinalIgnoreCase) : (i.documentId == id || i.turboGuid == id));
                if (item == null || (underFolderPath != null && !edgeHelper.isChildPath(underFolderPath, item.filePath)))
                {
                    resp.searchErrorList.error.Add(new Error { itemId = id, error = new AppMsg.GenericResp { errorCode = (int)Constants.Common.HttpStatusCode.NotFound, errorMessage = "Item not found." } });
                    continue;
                }
                resp.resultItemList.Add(new DM2ContentIndexingMsg.GResultItem
                {
                    documentId = item.documentId,
                    turboGuid = item.turboGuid,
                    filePath = item.filePath,
                    folderPath = item.folderPath,
                    ownerId = item.ownerId,
                    shareDetails = withPermissions ? item.shareDetails : null
                });
            }
            resp.status = resp.searchErrorList.error.Count == 0 ? RetStatus.Complete : resp.resultItemList.Count > 0 ? RetStatus.Partial : RetStatus.Error;
            var facetField = string.IsNullOrEmpty(searchOptions.facetBy) ? null : typeof(DM2ContentIndexingMsg.GResultItem).GetProperty(searchOptions.facetBy);
            if (facetField != null)
            {
                resp.facetResults = resp.resultItemList.GroupBy(i => Convert.ToString(facetField.GetValue(i)) ?? "").ToDictionary(g => g.Key, g => g.Count());
            }
            return resp;
        }

        /// <summary>
        /// The folders that hold the item with that GUID (else at that path), nearest first; false
        /// when the index has no such item.
        /// </summary>
        public bool GetAllParents(string path, string guid, int subClientId, out List<AppMsg.CVCentralIndexItem> parents)
        {
            parents = new List<AppMsg.CVCentralIndexItem>();
            var items = client.GetIndexItems(subClientId);
            var item = items.FirstOrDefault(i => string.IsNullOrEmpty(guid) ? string.Equals(i.filePath, path, StringComparison.OrdinalIgnoreCase) : i.documentId == guid);
            if (item == null)
            {
                return false;
            }
            var folder = items.FirstOrDefault(i => string.Equals(i.filePath, item.folderPath, StringComparison.OrdinalIgnoreCase));
            while (folder != null && !parents.Any(p => p.guid == folder.documentId))
            {
                parents.Add(new AppMsg.CVCentralIndexItem { guid = folder.documentId });
                folder = items.FirstOrDefault(i => string.Equals(i.filePath, folder.folderPath, StringComparison.OrdinalIgnoreCase));
            }
            return true;
        }
    }
}
