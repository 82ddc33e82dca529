// Stand-in for the CommServe database's agent entity procedures (host): the users' pending web
// edits, seeded from commserve.json ("pendingEdits") and kept in memory.
using System.Collections.Concurrent;
using System.Collections.Generic;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    public class CVIDAEntityDbContext : ICVIDAEntityDbContext
    {
        private readonly ConcurrentDictionary<int, ApiMsg.EdgeWebEditFileInfo> pendingEdits = new ConcurrentDictionary<int, ApiMsg.EdgeWebEditFileInfo>();

        public CVIDAEntityDbContext()
        {
            foreach (var edit in CommServ.Instance.Data<List<ApiMsg.EdgeWebEditFileInfo>>("pendingEdits") ?? new List<ApiMsg.EdgeWebEditFileInfo>())
            {
                pendingEdits[edit.userId] = edit;
            }
        }

        /// <summary>Records the user's pending edit, in place of an earlier one.</summary>
        public (int, string) AppWebEditPendingFileSet(ApiMsg.EdgeWebEditFileInfo fileInfo)
        {
            if (fileInfo.userId <= 0 || string.IsNullOrEmpty(fileInfo.fileGUID))
            {
                return (1, "A user and a file GUID are required.");
            }
            pendingEdits[fileInfo.userId] = fileInfo;
            return (0, "Pending edit recorded.");
        }

        public (ApiMsg.EdgeWebEditFileInfo, int, string) AppWebEditPendingFileGet(int userId)
        {
            return pendingEdits.TryGetValue(userId, out var fileInfo) ? (fileInfo, 0, "Pending edit found.") : (null, 1, "No file pending for edit.");
        }
    }
}
