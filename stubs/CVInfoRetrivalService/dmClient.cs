// Stand-in for the product's data management client CVInfoRetrivalService (outside code): the
// edge drives' object store types and their index items, from commserve.json ("edgeDrives",
// "edgeIndex").
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.CommServe;

namespace CVInfoRetrivalService
{
    public class dmClient
    {
        /// <summary>The drive type of the object store the subclient holds; 0 when it is none.</summary>
        public AppMsg.EdgeSystemDriveTypes GetObjectStoreType(int subclientId)
        {
            return EdgeData.Drives.FirstOrDefault(d => d.entity?.subclientId == subclientId)?.driveType ?? 0;
        }

        /// <summary>Every item the subclient's index holds.</summary>
        public List<DM2ContentIndexingMsg.GResultItem> GetIndexItems(int subclientId)
        {
            return EdgeData.Index.FirstOrDefault(i => i.subclientId == subclientId)?.items ?? new List<DM2ContentIndexingMsg.GResultItem>();
        }
    }
}
