using System.Linq;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// A row of the CommServe database's commcell table.
    /// </summary>
    public class AppCommCell
    {
        public int Id { get; set; }
        public string AliasName { get; set; }
    }

    /// <summary>
    /// The CommServe database's commcell table and the service commcells a user reaches.
    /// </summary>
    public interface ICometDbContext
    {
        IQueryable<AppCommCell> AppCommCell { get; }
        AppMsg.CometIDPCommcellInfo GetServiceCommcellList(int userId);
    }
}
