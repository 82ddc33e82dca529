/*
 * MongoDB client calls on the CommServe database, served by MongoDBContext; the status update
 * answers with a bool.
 */
using System.Collections.Generic;

namespace GALLANIX.WebServer.Services
{
    /// <summary>The CommServe database's procedures for MongoDB clients.</summary>
    public interface ICVMongoDBContext
    {
        List<CvEntitiesMsg.GenericEntity> GetMongoDBClientList(int userId);
        string GetMongoDBConnectionString(int clientId, int appId, int checkInfra);
        bool SetMongoDBConnectionStatus(int clientId, int status);
    }
}
