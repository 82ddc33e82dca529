// Stand-in for the product's browse library (CVBrowse, outside code): a laptop's cloud backup
// details, read from the cloud's backups (commserve.json's "cloudBackups") into the laptop table.
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.CommServe;

namespace CVBrowse
{
    public class CloudBackupRecord
    {
        public int clientId { get; set; }
        public long backupTime { get; set; }
        public long size { get; set; }
    }

    public class CVBrowse
    {
        /// <summary>Sets the laptop's last cloud backup time and the size of its cloud backups.</summary>
        public void UpdateCloudLaptopClientDetails(int clientId)
        {
            var backups = (CommServ.Instance.Data<List<CloudBackupRecord>>("cloudBackups") ?? new List<CloudBackupRecord>()).Where(b => b.clientId == clientId).ToList();
            lock (LaptopClientDbContext.Laptops)
            {
                foreach (var laptop in LaptopClientDbContext.Laptops.Where(l => l.client?.clientId == clientId && backups.Count > 0))
                {
                    laptop.lastCloudBackupTime = backups.Max(b => b.backupTime);
                    laptop.cloudBackupSize = backups.Sum(b => b.size);
                }
            }
        }
    }
}
