using System.Collections.Generic;
using System.Data.SqlClient;

namespace GALLANIX.WebServer.Services
{
    /// <summary>The CommServe database's snap array procedures.</summary>
    public interface IIntelliSnapDbContext
    {
        /// <summary>
        /// Runs the array association of the request XML: responseXml gets the answer's XML,
        /// clientIds the clients changed, errorCode and errorMessage the outcome.
        /// </summary>
        void ExecuteAppSetArrayAssociationToClient(string requestXml, int userId, ref SqlParameter responseXml, ref SqlParameter clientIds, ref SqlParameter errorCode, ref SqlParameter errorMessage);
        List<int> GetApplicableSubclientsForAssociation(ApiMsg.UpdateClientAssociationToSnapPlan request, string clientIds);
    }
}
