/*
 * Caches the identity provider commcell, read from commcell row 2 on first use of
 * IDPCommcellEntity; constructing a CometUtil with true reloads it for every later reader.
 */
using System.Linq;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GALLANIX.WebServer.Handlers.Comet
{
    public class CometUtil
    {
        /// <summary>
        /// Static, so shared by all instances; null until first read or reload.
        /// </summary>
        private static CvEntitiesMsg.CommCellEntity idpCommcellEntity;

        /// <summary>The identity provider commcell (commcell id 2 of the CommServe database).</summary>
        public static CvEntitiesMsg.CommCellEntity IDPCommcellEntity => idpCommcellEntity ??= LoadIDPCommcellEntity();

        public CometUtil(bool reloadIDPCommcell)
        {
            if (reloadIDPCommcell)
            {
                idpCommcellEntity = LoadIDPCommcellEntity();
            }
        }

        private static CvEntitiesMsg.CommCellEntity LoadIDPCommcellEntity()
        {
            // FirstOrDefault gives null when row 2 is absent, so the lazy getter retries the load
            // on the next read.
            return CVWebHandlerBase.HostServices.GetRequiredService<ICometDbContext>().AppCommCell.Where(x => x.Id == 2)
                .Select(x => new CvEntitiesMsg.CommCellEntity { commCellName = x.AliasName, commCellId = x.Id, _type_ = CvEntitiesMsg.EntityType.COMMCELL })
                .FirstOrDefault();
        }
    }
}
