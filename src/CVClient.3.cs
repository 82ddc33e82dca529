/*
 * Serves client-related requests for the web handler. Some methods answer client and client-group
 * listings from the entity cache and return null so the caller falls back to its regular flow.
 * Others check access or status, build task, refresh or association messages and pass them to
 * ProcessMessage or CommServRef, or hand the work to database contexts obtained through
 * GetService. GetMongoDBConnectionStatus probes each matching MongoDB client in parallel with a
 * timed MongoClient call, collects one result per client in a concurrent bag and stores each
 * status back through the MongoDB context. Several methods read WebSessionUser and
 * WebSessionLocale instead of parameters, so they depend on a live session.
 */
using CvEntitiesMsg;
using CV = GALLANIX;
using MongoDB.Driver;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace GALLANIX.WebServer.Handlers
{
    using GALLANIX.WebServer.Services;
    public partial class CVClient : CVWebHandlerBase
    {
        /// <summary>
        /// Answers a client-group listing from the advanced-search client-group cache, but only
        /// when query arguments are present; a null return, both for no arguments and for a cache
        /// reply of another type, tells the caller to run its regular flow.
        /// </summary>
        public AppMsg.GetServerListResp GetClientGroups(AppMsg.GetServerListReq req, int userId, Dictionary<string, object> args = null)
        {
            // args?.Count > 0 is false for a null dictionary, because a lifted comparison against
            // null yields false, so a null args skips the cache.
            if (args?.Count > 0)
            {
                // QueryParser converts the argument dictionary into the cache request object sent
                // on the next lines.
                var parser = new CV.Util.CommcellEntityCache.Query.QueryParser(args);
                var clientGroupReq = parser.Build();

                var resp = CV.Util.CommcellEntityCache.CacheReqProcessor.Instance.ProcessGETEntityReq(CV.Util.CommcellEntityCache.CacheType.ADVSEARCH_CLIENTGROUP, userId, clientGroupReq);
                // A reply of any other type, including null, counts as a cache miss and is only
                // logged.
                if (resp is AppMsg.GetServerListResp)
                {
                    return resp as AppMsg.GetServerListResp;
                }
                else
                    Logger.Write(Severity.warning, "Cache failed to return data. Letting regular flow handle the request");
            }
            return null;
        }
        /// <summary>
        /// Checks that the user holds ClientView on the client, then reports through errorCode
        /// whether the client needs a critical update: 1 with "Needs Update", 0 otherwise.
        /// </summary>
        public ApiMsg.GenericResp GetCriticalUpdatesListIfRequired(int clientId, int userId, int localId)
        {
            bool bNeedsUpdate = false;
            ApiMsg.GenericResp retVal = new ApiMsg.GenericResp();
            Logger.Write(Severity.verbose, string.Format("Verify users [{0}] has view capability on client [{1}]", userId, clientId));
            // The capability check runs before any client data is read, so an unauthorized user
            // gets a 403 HandlerException and no update state.
            if (!GetService<ICVAuthDbContext>().UserHasCapabilitiesOnEntity(userId, CvEntitiesMsg.EntityType.Client, clientId, new Services.Capabilities[] { Services.Capabilities.ClientView }, true))
            {
                throw new HandlerException(HttpStatusCode.Forbidden, string.Format("User [{0}] has no capabilities on client [{1}]", userId, clientId));
            }

            bNeedsUpdate = GetService<ICVClientDbContext>().DoesClientNeedCriticalUpdate(clientId);
            if (bNeedsUpdate)
            {
                retVal.errorCode = 1;
                retVal.errorMessage = "Needs Update";
            }
            else
            {
                retVal.errorCode = 0;
                retVal.errorMessage = "No update is required";
            }

            return retVal;
        }

        /// <summary>
        /// Builds a cache query for server clients from the query arguments and request filters,
        /// picks which advanced-search cache to ask, and returns its reply; null means no request,
        /// no arguments or a cache miss, and the caller then handles the request normally.
        /// </summary>
        public AppMsg.GetClientPropertiesResponse GetAllServerClientList(AppMsg.GetClientPropertiesRequest request, int userId, int localeId, Dictionary<string, object> args)
        {
            // retVal stays null unless both a request and at least one argument exist.
            AppMsg.GetClientPropertiesResponse retVal = null;

            if (request!= null && args?.Count > 0)
            {
                retVal = new AppMsg.GetClientPropertiesResponse();
                var parser = new CV.Util.CommcellEntityCache.Query.QueryParser(args);
                var getClientsReq = parser.Build();
                bool getMediaAgents = false;
                bool getEpicClients = false;
                bool getArchiveClients = false;

                CV.Util.CommcellEntityCache.CacheType reqType;
                // filterOptions is created when missing so the filter checks below can read its
                // members; this changes the caller's request object.
                if (request.filterOptions == null) request.filterOptions = new AppMsg.ListOptions();
                var cacheReq = request?.filterOptions?.ChildrenEntity?.Count > 0;

                if (cacheReq)
                {
                    // Any child entity with appGroupId 35 switches the lookup to the media agent
                    // cache, unless archive or epic clients were asked for.
                    if (request.filterOptions.ChildrenEntity.Exists(x => x.appGroupId == 35)) getMediaAgents = true;

                    // Pass details of IDA the client must support
                    List<int> reqAppIds = request.filterOptions.ChildrenEntity.Where(x => x.applicationId > 0).Select(y => y.applicationId).Distinct().ToList();
                    // Example: child application ids 33, 92 and 33 become the distinct strings
                    // "33" and "92", added as one OR filter so a client matches if its idaList
                    // holds either id.
                    if(reqAppIds?.Count > 0)
                    {
                        List<string> appIdsStr = new List<string>();
                        reqAppIds.ForEach(appId =>
                        {
                            appIdsStr.Add(appId.ToString());
                        });
                        getClientsReq.rowFilter.attrFilter.Add(new ApiMsg.CommcellEntityAttributeFilter
                        {
                            attrPath = "clientProperties.client.idaList.idaEntity.applicationId",
                            filterOp = ApiMsg.FilterOperator.OR,
                            filterValue = appIdsStr // Condition is like clientProperties.client.idaList.idaEntity.applicationId in (33 or 92)
                        });
                    }
                }

                // Filter clients to be only infrastructure clients
                if (request?.filterOptions?.infrastructureMachineFilter != AppMsg.InfrastructureMachineFilter.none)
                {
                    // Any value other than none adds an equality filter: true_filter becomes
                    // "true" and every other value becomes "false".
                    getClientsReq.rowFilter.attrFilter.Add(new ApiMsg.CommcellEntityAttributeFilter
                    {
                        attrPath = "clientProperties.clientProps.isInfrastructure",
                        filterOp = ApiMsg.FilterOperator.EQ,
                        filterValue = new List<string>(){
                            request.filterOptions.infrastructureMachineFilter == AppMsg.InfrastructureMachineFilter.true_filter ? "true" : "false"
                        }
                    });
                }

                // Add filter for ServerInstallType
                if (request?.filterOptions?.installTypeFilter != AppMsg.InstallOperationType.INSTALL_UNKNOWN)
                {
                    // The enum member name of installTypeFilter is the filter value;
                    // INSTALL_UNKNOWN means no install-type filter is added.
                    getClientsReq.rowFilter.attrFilter.Add(new ApiMsg.CommcellEntityAttributeFilter
                    {
                        attrPath = "clientProperties.clientProps.supportedInstallType",
                        filterOp = ApiMsg.FilterOperator.OR,
                        filterValue = new List<string>(){ // This filter goes like %vsi% or %spLaptop%
                            request.filterOptions.installTypeFilter.ToString()
                        }
                    });
                }

                // Both flags feed the cache choice below; a missing archive flag counts as false.
                getEpicClients = request?.filterOptions?.epicClientFilter == AppMsg.EpicClientFilter.epicClients;
                getArchiveClients = request?.filterOptions?.getArchiverClients ?? false;

                // Cache precedence is archive, then epic, then media agents, then general advanced
                // search; for example a request for archive clients that also has a media-agent
                // child entity still goes to ADVSEARCH_ARCHIVE.
                reqType = CV.Util.CommcellEntityCache.CacheType.Client;
                if (getArchiveClients)
                    reqType = CV.Util.CommcellEntityCache.CacheType.ADVSEARCH_ARCHIVE;
                else if (getEpicClients)
                    reqType = CV.Util.CommcellEntityCache.CacheType.ADVSEARCH_EPIC_CLIENT;
                else if (getMediaAgents)
                    reqType = CV.Util.CommcellEntityCache.CacheType.ADVSEARCH_MEDIAAGENT;
                else
                    reqType = CV.Util.CommcellEntityCache.CacheType.ADVANCED_SEARCH;

                // All attribute filters added above travel inside getClientsReq; the chosen cache
                // type selects which cache answers.
                var resp = CV.Util.CommcellEntityCache.CacheReqProcessor.Instance.ProcessGETEntityReq(reqType, userId, getClientsReq);
                if (resp is AppMsg.GetClientPropertiesResponse)
                {
                    return resp as AppMsg.GetClientPropertiesResponse;
                }
                else
                {
                    Logger.Write(Severity.warning, "Cache failed to return data. Letting regular flow handle the request");
                }
                // Reached only on a cache miss, so the method returns null.
                retVal = null;
            }
            return retVal;
        }

        /// <summary>
        /// Common method to process MongoDB connection status
        /// </summary>
        /// <param name="_userId">UserId from WebSessionUser</param>
        /// <param name="mongoClients">List of MongoDB clients for user</param>
        /// <returns>List of clients with success/error codes and strings</returns>
        public AppMsg.GenericResponse GetMongoDBConnectionStatus(int _userId, List<CvEntitiesMsg.ClientEntity> mongoClients)
        {
            // The response starts with an empty list, so the early return and the no-clients case
            // still yield a non-null response list.
            var retVal = new AppMsg.GenericResponse
            {
                response = new List<AppMsg.GenericEntityResponse>()
            };

            // List of MongoDB ClientIDs passed in request
            List<int> mongoClientIds = new List<int>();

            // Filter clients if passed in request
            if (mongoClients?.Count > 0)
            {
                // Duplicate client ids in the request are collapsed so each client is probed once;
                // a null or empty input list instead means every MongoDB client the user's list
                // contains.
                mongoClientIds = mongoClients.Select(y => y.clientId).Distinct().ToList();

                if (mongoClientIds?.Count > 0)
                {
                    Logger.Write(Severity.verbose, string.Format("Processing request to fetch mongodb connection status for [{0}] clients", mongoClientIds.Count));
                }
                else
                {
                    Logger.Write(Severity.warning, "Request to fetch mongodb connection status does not contain any client entities. Please check request");
                    return retVal;
                }
            }
            else
            {
                Logger.Write(Severity.verbose, "Processing request to fetch mongodb connection status for all applicable clients in current commcell");
            }

            // Get list of all MongoDB clients from CommServ
            var mongoDBRefList = GetService<ICVMongoDBContext>().GetMongoDBClientList(_userId);

            // Filter clients only if clientIds were part of request
            if (mongoClientIds?.Count > 0)
            {
                // The user's full list is narrowed in place to the requested ids; requested ids
                // missing from that list are dropped without a result entry.
                mongoDBRefList.RemoveAll(c => !mongoClientIds.Contains(c.clientId));
            }

            // Proceed only if any MongoDB clients are available
            if (mongoDBRefList?.Count > 0)
            {
                // List to check the connection status of each client
                var errList = new ConcurrentBag<AppMsg.GenericEntityResponse>();

                // Results go into a ConcurrentBag because the probes below run on several threads
                // at once; the bag keeps no order, so the response order need not match the client
                // list.
                Logger.Write(Severity.verbose, string.Format("Found [{0}] MongoDB clients for user [{1}]. Preparing to check connection status.", mongoDBRefList.Count, _userId));

                // Get connection string timeout value from GlobalParam table
                int mongoConnectionTimeoutInSecs = CommServRef.GetGlobalParam<int>("MongoDBConnectionTimeoutSecs", 5);
                // The timeout is read once and shared by every parallel probe; it is 5 seconds
                // when the global parameter is absent.
                Logger.Write(Severity.debug, string.Format("MongoDB connection timeout : [{0}] seconds", mongoConnectionTimeoutInSecs));

                // Verify each client's connection status to MongoDB
                Parallel.ForEach(mongoDBRefList, (mongoClient) =>
                {
                    // Get MongoDB connection string from stored procedure [GetMongoDBConnectionString]. Use default login credentials
                    int appId = 2;
                    // appId and checkInfra are fixed arguments to the connection string lookup and
                    // are the same for every client.
                    int checkInfra = 5;
                    Logger.Write(Severity.verbose, string.Format("Fetching MongoDB connection string from CommServ DB; MongoDB clientID: [{0}]; clientName : [{1}]", mongoClient.clientId, mongoClient.clientName));
                    // Each parallel iteration gets its context through GetService and fetches its
                    // own connection string.
                    var connectionString = GetService<ICVMongoDBContext>().GetMongoDBConnectionString(mongoClient.clientId, appId, checkInfra);

                    // DataCareResp to return client connection status
                    AppMsg.GenericEntityResponse connectionResp = new AppMsg.GenericEntityResponse
                    {
                        errorCode = 0,
                        errorString = string.Empty,
                        entity = new CvEntitiesMsg.GenericEntity
                        {
                            _type_ = CvEntitiesMsg.EntityType.Client,
                            clientId = mongoClient.clientId,
                            clientName = mongoClient.clientName,
                            displayName = mongoClient.displayName
                        }
                    };

                    // Log connection info in DEBUG mode
                    Logger.Write(Severity.debug, $"MongoDB connection info => clientId : [{mongoClient.clientId}]; clientName : [{mongoClient.clientName}]");

                    // Proceed only if connection string could be fetched
                    if (!string.IsNullOrWhiteSpace(connectionString))
                    {
                        // errorCode starts at 0, so a probe that throws nothing reports success.
                        // Example: the default 5 seconds gives a 5000 ms token, and a
                        // ListDatabaseNames call that outlasts it raises
                        // OperationCanceledException. Exception types other than the four caught
                        // ones leave the loop body after finally runs, so that client's status is
                        // not saved, and Parallel.ForEach rethrows them as an AggregateException.
                        try
                        {
                            // New MongoDB connection logic
                            using (CancellationTokenSource cTokenSrc = new CancellationTokenSource(TimeSpan.FromMilliseconds(mongoConnectionTimeoutInSecs * 1000)))
                            {
                                // Create client instance
                                MongoClient client = new MongoClient(connectionString);

                                // Check connection against primary DB
                                var nameCursor = client.ListDatabaseNames(cTokenSrc.Token);
                            }
                        }
                        catch (MongoAuthenticationException ex)
                        {
                            // Each catch logs a short message at error level and the full
                            // exception at a lower level, then stores the matching
                            // DataCareConstErrorCodes value and a message naming the client's
                            // display name.
                            Logger.Write(Severity.error, "[MONGO ERROR] Failed to authenticate to MongoDB server. Summary : [" + ex.Message + "]");
                            Logger.Write(Severity.verbose, "MongoDB server authentication exception. Exception : [" + ex.ToString() + "]");
                            connectionResp.errorCode = (int)DataCareConstErrorCodes.MONGO_AUTHENTICATION_ERROR;
                            connectionResp.errorString = string.Format("Failed to establish authenticated connection to MongoDB on client [{0}]", mongoClient.displayName);
                        }
                        catch (MongoConfigurationException ex)
                        {
                            Logger.Write(Severity.error, "[MONGO ERROR] Configuration issues found for MongoDB server. Summary : [" + ex.Message + "]");
                            Logger.Write(Severity.verbose, "MongoDB server configuration exception. Exception : [" + ex.ToString() + "]");
                            connectionResp.errorCode = (int)DataCareConstErrorCodes.MONGO_CONFIGURATION_ERROR;
                            connectionResp.errorString = string.Format("Configuration issues found for MongoDB on client [{0}]", mongoClient.displayName);
                        }
                        catch (MongoConnectionException ex)
                        {
                            Logger.Write(Severity.error, "[MONGO ERROR] Failed to connect to MongoDB server. Summary : [" + ex.Message + "]");
                            Logger.Write(Severity.verbose, "MongoDB server connection exception. Exception : [" + ex.ToString() + "]");
                            connectionResp.errorCode = (int)DataCareConstErrorCodes.MONGO_CONNECTION_ERROR;
                            connectionResp.errorString = string.Format("Failed to establish connection to MongoDB on client [{0}]", mongoClient.displayName);
                        }
                        catch (OperationCanceledException ex)
                        {
                            // A cancelled token is reported with CONNREFUSED_MONGO, and only the
                            // stack trace is logged, at trace level.
                            Logger.Write(Severity.error, "[MONGO ERROR] MongoDB connection timed out. Summary : [" + ex.Message + "]");
                            Logger.Write(Severity.trace, "Exception strack trace : [" + ex.StackTrace + "]");
                            connectionResp.errorCode = (int)DataCareConstErrorCodes.CONNREFUSED_MONGO;
                            connectionResp.errorString = string.Format("MongoDB connection timed out on client [{0}]", mongoClient.displayName);
                        }
                        finally
                        {
                            // finally adds the entry whether the probe succeeded or one of the
                            // catches ran, so each probed client with a connection string gets one
                            // result.
                            errList.Add(connectionResp);
                        }
                    }
                    else
                    {
                        Logger.Write(Severity.warning, "Failed to fetch valid MongoDB connection string for  from stored proc [GetMongoDBConnectionString]");
                        // A blank connection string is reported with the plain code 1 instead of
                        // an enum value, and no connection is attempted.
                        connectionResp.errorCode = 1;
                        connectionResp.errorString = string.Format("Failed to fetch mongodb connection string for [{0}]", mongoClient.displayName);
                        errList.Add(connectionResp);
                    }

                    // Save MongoDB connection status in database
                    Logger.Write(Severity.info, $"Preparing to set mongodb connection status to [{connectionResp.errorCode}] for clientId : [{mongoClient.clientId}]; userId : [{_userId}]");
                    // Status is saved for each client that reaches here, success or failure; a
                    // failed save is only logged and does not change the returned entry.
                    if (!GetService<ICVMongoDBContext>().SetMongoDBConnectionStatus(mongoClient.clientId, (int)connectionResp.errorCode))
                    {
                        Logger.Write(Severity.notice, string.Format("[WARN] Failed to set mognodb connection status in Commserv DB. clientId : [{0}]", mongoClient.clientId));
                    }

                });

                // Post process after all clients have been checked
                retVal.response = errList.ToList();
            }
            else
            {
                Logger.Write(Severity.info, string.Format("No mongodb clients found for user : [{0}]", _userId));
            }

            return retVal;
        }

        /// <summary>
        /// Fills mailBoxGuid from the user's id only when a user and filter exist and the filter
        /// asks for mailbox clients or all properties; otherwise it is set to null, so a
        /// caller-supplied value never reaches the context.
        /// </summary>
        public AppMsg.LapTopClientLstResp GetFLAClientList(AppMsg.LapTopClientListReq req)
        {
            if (req.user != null && req.filter != null && (req.filter.getMailBoxClients || req.filter.getAllProperties))
                req.mailBoxGuid = com.pelvevel.biz.search.BaseSearchCriteria.GetMailBoxGuid(req.user.userId);
            else
                req.mailBoxGuid = null;

            var dbContext = GetService<ICVIDAEntityDbContext>();
            return dbContext.GetFLAClientList(req);
        }

        /// <summary>
        /// The context call takes userId before apptypeId, the reverse of this method's parameter
        /// order.
        /// </summary>
        public AppMsg.AppGetADClientsResp GetADClients(int apptypeId, int userId)
        {
            var dbContext = GetService<ICVIDAEntityDbContext>();
            return dbContext.AppGetADClients(userId, apptypeId);
        }

        public AppMsg.GetAzureADMemberServersResponse GetAzureADMemberServers(int userId)
        {
            var dbContext = GetService<ICVIDAEntityDbContext>();
            return dbContext.AppGetAzureADMemberServers(userId);
        }

        /// <summary>
        /// Forwarded through ProcessMessage; a reply of another type comes back as null because of
        /// the as cast.
        /// </summary>
        public EVGuiMsg.UMDSProviderOpsResp HandleUMDSProvider(EVGuiMsg.UMDSProviderOpsReq req, int userId, int localeId)
        {
            return ProcessMessage(req, true, userId, localeId) as EVGuiMsg.UMDSProviderOpsResp;
        }

        /// <summary>
        /// Same forwarding pattern as HandleUMDSProvider, so a reply of another type also becomes
        /// null.
        /// </summary>
        public AppMsg.ArchViewCloudSnapsResp BrowseRDSBackups(AppMsg.ArchViewCloudSnapsReq req, int userId, int localeId)
        {
            return ProcessMessage(req, true, userId, localeId) as AppMsg.ArchViewCloudSnapsResp;
        }

        /// <summary>
        /// Sends a content discovery message for the path on the client through the native bridge
        /// and decodes the XML reply into AdContentBrowse. The client id is cast to uint, so a
        /// negative id such as -1 wraps to 4294967295.
        /// </summary>
        public IdaMsg.AdContentBrowse DiscoverSubClientContents(int clientId, string path)
        {
            string respXMLStr = string.Empty;
            uint sleepTimeSecs = 0;
            respXMLStr = AppMgrCppSharp.CVClientCppSharp.SendADContentDiscoveryMessage((uint)clientId, path, out sleepTimeSecs);
            return XmlManagedMsg.XMLDecoder.ReadXml(respXMLStr, new IdaMsg.AdContentBrowse()) as IdaMsg.AdContentBrowse;
        }

        /// <summary>
        /// Disables schedules for one client by sending a task operation with a single operation
        /// entity whose only association is the client id; the session user and locale are used for
        /// the request.
        /// </summary>
        public ProcessingInfoBase DisableSchedulesForClient(int ClientId)
        {
            var operationentities = new TMMsgMsg.OperationEntity();
            var associations = new CvEntitiesMsg.GenericEntity();
            associations.clientId = ClientId;
            operationentities.associations = new List<CvEntitiesMsg.GenericEntity>();
            operationentities.associations.Add(associations);
            var taskOperation = new TMMsgMsg.TaskOperationReq();
            taskOperation.operationEntities = new List<TMMsgMsg.OperationEntity>();
            taskOperation.operationEntities.Add(operationentities);
            taskOperation.opType = TMMsgMsg.TaskOpType.CV_TaskOp_Disable;
            var respx = ProcessMessage(taskOperation, true, WebSessionUser.userId, WebSessionLocale.localeId);
            return respx;
        }

        /// <summary>
        /// Mirror of DisableSchedulesForClient that differs only in opType CV_TaskOp_Enable.
        /// </summary>
        public object EnableSchedulesForClient(int ClientId)
        {
            var operationentities = new TMMsgMsg.OperationEntity();
            var associations = new CvEntitiesMsg.GenericEntity();
            associations.clientId = ClientId;
            operationentities.associations = new List<CvEntitiesMsg.GenericEntity>();
            operationentities.associations.Add(associations);
            var taskOperation = new TMMsgMsg.TaskOperationReq();
            taskOperation.operationEntities = new List<TMMsgMsg.OperationEntity>();
            taskOperation.operationEntities.Add(operationentities);
            taskOperation.opType = TMMsgMsg.TaskOpType.CV_TaskOp_Enable;
            var respx = ProcessMessage(taskOperation, true, WebSessionUser.userId, WebSessionLocale.localeId);
            return respx;
        }

        /// <summary>
        /// Maps the two booleans to a refresh flag, resolves the instance when none is given, and
        /// sends a RefreshTemplateInformationReq. Neither flag leaves REFRESH_ALL, refreshVMs alone
        /// gives REFRESH_VM, discoverVMs alone gives REFRESH_OPERATION_WINDOW, and both give
        /// REFRESH_NONE.
        /// </summary>
        public object PerformDatacenterRefresh(int serverId, bool refreshVMs, bool discoverVMs, int instanceId)
        {
            Logger.Write(Severity.verbose, "Starting PerformDatacenterRefresh");
            string clientName = string.Empty;
            string appType = string.Empty;
            int flags = (int)EVGuiMsg.CTPReqFlags.CVCLOUD_REFRESH_TEMPLATE_INFORMATION_REQ_FLAGS_REFRESH_ALL;
            if (refreshVMs && discoverVMs)
            {
                flags = (int)EVGuiMsg.CTPReqFlags.CVCLOUD_REFRESH_TEMPLATE_INFORMATION_REQ_FLAGS_REFRESH_NONE;
            }
            else
            {
                if (refreshVMs)
                {
                    flags = (int)EVGuiMsg.CTPReqFlags.CVCLOUD_REFRESH_TEMPLATE_INFORMATION_REQ_FLAGS_REFRESH_VM;
                }
                else if (discoverVMs)
                {
                    flags = (int)EVGuiMsg.CTPReqFlags.CVCLOUD_REFRESH_TEMPLATE_INFORMATION_REQ_FLAGS_REFRESH_OPERATION_WINDOW;
                }
            }

            // Example: instanceId 0 with serverId 12 triggers a lookup; a lookup result of 0
            // returns a GenericResp with errorCode -1 and "Server Id [12] not found" without
            // sending any request.
            if (instanceId <= 0)
            {
                // Get Instance
                var dbContext = GetService<ICVClientDbContext>();
                int resp = dbContext.GetInstance(serverId);
                if (resp == 0)
                {
                    string respString = $"Server Id [{serverId}] not found";
                    CVGuiMsg.GenericResp respx = new CVGuiMsg.GenericResp()
                    {
                        errorCode = -1,
                        errorMessage = respString
                    };
                    return respx;
                }

                instanceId = resp;
            }

            EVGuiMsg.RefreshTemplateInformationReq reqst = new EVGuiMsg.RefreshTemplateInformationReq
            {
                instanceId = instanceId,
                flags = flags,
            };

            // Request and reply are XML-encoded for the verbose log lines, so both are serialized
            // on every call.
            Logger.Write(Severity.verbose, "PerformDatacenterRefresh req: [" + XmlManagedMsg.XMLEncoder.encode(reqst) + "]");
            ProcessingInfoBase respt = ProcessMessage(reqst, true, WebSessionUser.userId, WebSessionLocale.localeId);
            Logger.Write(Severity.verbose, "Resp: [" + XmlManagedMsg.XMLEncoder.encode(respt) + "]");
            return respt;
        }
        /// <summary>
        /// Each password arrives base64-encoded; it is decoded as UTF-8 and replaced by its
        /// database-storage encryption before the context call. Convert.FromBase64String throws
        /// FormatException on malformed input, so a bad value fails before any database work.
        /// </summary>
        public CVGuiMsg.GenericResp SetUserCredentialsForClient(int ClientId, string userName, string userCurrentPassword, string userNewPassword)
        {
            // First decode the passwords
            byte[] data = Convert.FromBase64String(userCurrentPassword);
            string encPassword = string.Empty;

            if (data != null)
            {
                userCurrentPassword = System.Text.Encoding.UTF8.GetString(data);
                // Now munge it.
                GALLANIX.WebServer.Handlers.Common.Util.EncryptPasswordForDBStorage(userCurrentPassword, out encPassword);
                userCurrentPassword = encPassword;
            }

            encPassword = string.Empty;
            data = Convert.FromBase64String(userNewPassword);
            if (data != null)
            {
                userNewPassword = System.Text.Encoding.UTF8.GetString(data);
                // Now munge it.
                GALLANIX.WebServer.Handlers.Common.Util.EncryptPasswordForDBStorage(userNewPassword, out encPassword);
                userNewPassword = encPassword;
            }

            var dbContext = GetService<ICVClientDbContext>();
            // A null context raises LOAD_DB_FAILED; the credentials are set on behalf of the
            // session user, not a parameter.
            if (dbContext == null)
            {
                throw new HandlerException(HandlerError.SqlStoreProcError, (int)ErrorCodes.LOAD_DB_FAILED, "Failed to load DB components.");
            }

            return dbContext.SetUserCredentialsForClient(WebSessionUser.userId, ClientId, userName, userCurrentPassword, userNewPassword);
        }

        /// <summary>
        /// Sends the association request XML to a stored procedure. On success, and when a plan
        /// with app types or a removal is involved, it updates associations for the applicable
        /// subclients. Any non-success code ends in a HandlerException carrying the response's
        /// error message.
        /// </summary>
        public CVGuiMsg.GenericResp UpdateSnapArrayAssociation(int userId, int locale, ApiMsg.UpdateClientAssociationToSnapPlan request)
        {
            string requestedXML = string.Empty;
            int respErrorCode = (int)ErrorCodes.ReturnValueSuccess_NO_MSG;
            CVGuiMsg.GenericResp respx = new CVGuiMsg.GenericResp() { errorCode = 0};
            // Proceeds when a client list is present or the array id is positive; otherwise the
            // request is marked failed and the final check throws.
            if (request.clients != null || request.arrayId > 0)
            {
                requestedXML = XmlManagedMsg.XMLEncoder.encode(request);
                Logger.Write(Severity.debug, string.Format("UpdateSnapArrayAssociation request recieved - {0}", requestedXML));
                SqlParameter arg1 = new SqlParameter();
                SqlParameter arg2 = new SqlParameter();
                SqlParameter arg3 = new SqlParameter();
                SqlParameter arg4 = new SqlParameter();

                var dbContext = GetService<IIntelliSnapDbContext>();
                // The call fills the four SqlParameter objects: arg1 holds the response XML
                // decoded below and arg3 the return code compared with success.
                dbContext.ExecuteAppSetArrayAssociationToClient(requestedXML, userId, ref arg1, ref arg2, ref arg3, ref arg4);

                respx = XmlManagedMsg.XMLDecoder.ReadXml(arg1.Value.ToString(), new CVGuiMsg.GenericResp()) as CVGuiMsg.GenericResp;

                if ((int)arg3.Value == (int)ErrorCodes.ReturnValueSuccess_NO_MSG)
                {
                    Logger.Write(Severity.debug, "Snap Association/Disassociation processing succeeded.");
                    // && binds tighter than ||, so this reads (planId > 0 and (all app types or
                    // app ids given)) or a remove operation; a remove proceeds even without a
                    // plan.
                    if ((request.planId > 0) && (request.includeAllAppTypes || request.appIds != null) || AppMsg.ListOperationType.LOPT_REMOVE == request.opType)
                    {
                        Logger.Write(Severity.debug, $"Will now try to update Subclients associations for the provided clients {arg2} as per the case.");
                        string clientIds1Ststring = string.Empty;
                        string clientIds2Ndstring = string.Empty;
                        // Builds a comma list of client ids; example: clients 4 and 7 give "4,7",
                        // and a null client list gives an empty string.
                        for (int i = 0; i < (request.clients?.Count ?? 0); i++)
                        {
                            clientIds2Ndstring += i == 0 ? request.clients[i].clientId.ToString() : "," + request.clients[i].clientId.ToString();
                        }

                        Logger.Write(Severity.debug, $"All Applicable Clientd Ids' Are - {clientIds2Ndstring}");

                        var applicableSubclientIDs = dbContext.GetApplicableSubclientsForAssociation(request, clientIds2Ndstring);

                        if (applicableSubclientIDs != null)
                        {
                            List<string> lstStr = new List<string>();
                            foreach (var val in applicableSubclientIDs)
                            {
                                lstStr.Add(val.ToString());
                            }

                            // Example: subclient ids 10 and 11 join to "10,11".
                            clientIds1Ststring = string.Empty;
                            clientIds1Ststring = string.Join(",", lstStr);
                            // A non-remove operation maps the subclients to the plan even when the
                            // list is empty; a remove uses plan 0 with the removal flag and runs
                            // only when at least one subclient id exists.
                            if (AppMsg.ListOperationType.LOPT_REMOVE != request.opType)
                            {
                                respx = new CVWebHandlerEdgePlan().UpdateSubclientsPostArrayMapping(request.planId, false, clientIds1Ststring, userId, locale, out respErrorCode);
                            }
                            else if (clientIds1Ststring.Length > 0)
                            {
                                respx = new CVWebHandlerEdgePlan().UpdateSubclientsPostArrayMapping(0, true, clientIds1Ststring, userId, locale, out respErrorCode);
                            }
                        }
                        else
                        {
                            Logger.Write(Severity.verbose, "No applicable subclients present for further action of mapping/removal of Snap engine.");
                        }
                    }
                    else
                    {
                        Logger.Write(Severity.verbose, "No Subclients associations for the provided clients will be updated.");
                    }
                }
                else
                {
                    // The stored procedure's code is kept so the final check throws; the decoded
                    // response supplies the error message.
                    respErrorCode = (int)arg3.Value;
                    Logger.Write(Severity.warning, $"UpdateSnapArrayAssociation request processing failed due to Error Code {arg3} with Error Message {arg4}.");
                    respx = XmlManagedMsg.XMLDecoder.ReadXml(arg1.Value.ToString(), new CVGuiMsg.GenericResp()) as CVGuiMsg.GenericResp;
                }
            }
            else
            {
                respErrorCode = (int)ErrorCodes.ReturnValueFailure_SEE_MSG;
                Logger.Write(Severity.verbose, "Invalid input param receieved. Marking request as Failed.");
            }

            // Any failure code, from invalid input, the stored procedure or the subclient update,
            // becomes a HandlerException with respx's errorMessage.
            if (respErrorCode != (int)ErrorCodes.ReturnValueSuccess_NO_MSG)
            {
                throw new HandlerException(HandlerError.SqlStoreProcError, -1, respx.errorMessage);
            }

            return respx;
        }

        /// <summary>
        /// Rejects a null request with 400, otherwise hands it to CommServRef.HandleMessage
        /// expecting a GenericResp. A non-success code goes to _processResponse with the function
        /// name before the reply is returned cast to GenericResp.
        /// </summary>
        public ApiMsg.GenericResp SetClientEncryptionSettings(ApiMsg.SetEncryptionInfoReq request)
        {
            string functionName = "SetClientEncryptionSettings";
            int respCode = 0;
            global::ProcessingInfoBase resp;
            if(null == request) 
            {
                Logger.Write(Severity.warning, "Unsupported input passed.");
                throw new HandlerException(HttpStatusCode.BadRequest, -1, "Invalid payload is passed");
            }

            (respCode, resp) = CommServRef.HandleMessage(request,typeof(ApiMsg.GenericResp) , WebSessionUser.userId, WebSessionLocale.localeId);
            if (respCode != (int)ErrorCodes.ReturnValueSuccess_NO_MSG)
            {
                _processResponse((respCode,resp), functionName);
            }
            return resp as ApiMsg.GenericResp;
        }
    }


}

/// <summary>
/// Error codes that GetMongoDBConnectionStatus stores in GenericEntityResponse.errorCode and passes
/// to SetMongoDBConnectionStatus; CONNREFUSED_MONGO is the one used for a timed-out probe.
/// </summary>
internal enum DataCareConstErrorCodes
{
    // Generic constant error codes for MongoDB connection
    MONGO_AUTHENTICATION_ERROR = 587207202,
    CONNREFUSED_MONGO = 587207203,
    MONGO_CONNECTION_ERROR = 587207204,
    MONGO_CONFIGURATION_ERROR = 587207205,
}
