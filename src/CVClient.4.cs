/*
 * Handles client software and lookup requests. AddSoftwareToClient validates the request and
 * creates pseudo clients for new entries. It then decides whether file-system packages still need
 * installing, and either reports success at once or submits an admin install task built by
 * GetCreateTaskReqForInstallPackage. After a job starts, it records the job id as a client
 * property and pushes an entity-change event per client through PushClientCTPayloadToMQ.
 * GetMachineBrowseDetailsForClient sends a browse request to the CommServ and hands a successful
 * reply to AttachClientEntityToMachineBrowseResp, which matches Cassandra node IP addresses to
 * client records from the database. The remaining methods wrap database-context calls, run a QAPI
 * read for log requests and build a client-properties request from comma-separated id lists,
 * turning failures into HandlerException or an error response object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using AppMsg;
using CvEntitiesMsg;
using System.Net;
using System.Xml.Linq;
using ApiMsg;
using TMMsgMsg;
using QAPICsWrapper;
using System.Net.Http.Headers;
using XmlManagedMsg;
using System.Net.Http;
using System.Diagnostics;
using Newtonsoft.Json;
using MongoDB.Bson;
using Newtonsoft.Json.Serialization;
using MongoDB.Bson.Serialization;
using System.Reflection;
using System.Resources;
using GALLANIX.MQ.Base;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVClient : CVWebHandlerBase
    {
        /// <summary>
        /// AddSoftwareToClient
        /// </summary>
        /// <param name="request"></param>
        /// <param name="userId"></param>
        /// <param name="localeId"></param>
        /// <returns>Tuple<HttpStatusCode, AddSoftwarePackageResponse></returns>
        public Tuple<HttpStatusCode, AddSoftwarePackageResponse> AddSoftwareToClient(AddSoftwarePackageRequest request, int userId, int localeId)
        {
            AddSoftwarePackageResponse response = new AddSoftwarePackageResponse();
            HttpStatusCode statusCode = HttpStatusCode.OK;
            // Zero means no SSH port was given; GetCreateTaskReqForInstallPackage then sends
            // sshPortNumber as null instead of "0".
            uint sshPortNumber = 0;
            if (request.issshPortNumberSet)
                sshPortNumber = request.sshPortNumber;
            // Only HandlerException escapes to the caller; any other exception is turned into a
            // 500 response with errorCode -1 in the last catch.
            try
            {
                // pseudoClientsList collects the entities returned by AddPseudoClient for new
                // clients, while pseudoClients collects clients that already have an id; both are
                // merged back into clientsToDeploy, existing ones first.
                var pseudoClientsList = new List<ClientEntity>();
                var pseudoClients = new List<ClientEntity>();
                // packagesToDeploy decides whether file-system packages stay in the request; it
                // becomes true as soon as any new client is created.
                var packagesToDeploy = false;
                var supportRequest = false;
                // supportRequest is set only for AWS or Azure pseudo clients whose idaInfo carries
                // turboNas properties; such requests always go through ProcessRequestForFSPackage
                // and never keep file-system packages in the install.
                if ((request?.clientInfo?.clientType == ClientType.eCVPseudoAWS || request?.clientInfo?.clientType == ClientType.eCVPseudoAzure) && (request?.clientInfo?.isidaInfoSet == true && request?.clientInfo?.idaInfo?.isturboNasPropertiesSet == true))
                {
                    if (request?.clientInfo?.clientType == ClientType.eCVPseudoAWS || request?.clientInfo?.clientType == ClientType.eCVPseudoAzure)
                    {
                        supportRequest = true;
                        if (request?.clientInfo?.clientType == ClientType.eCVPseudoAzure)
                        {
                            // For Azure the OS type is copied from the turboNas properties, or 0
                            // when absent, replacing any nonNDMPClientProperties already in the
                            // request.
                            request.clientInfo.nonNDMPClientProperties = new NonNDMPClientProperties { osType = request?.clientInfo?.idaInfo?.turboNasProperties?.osType ?? 0 };
                        }
                    }
                }
                // In the returned list, clients with clientId 0 are still to be created and
                // clients with a positive id already exist.
                var clientsToDeploy = ValidateRequestAndGetClientList(request, userId);
                // isFsEnabled makes the turboNas defaults below get filled in only once, on the
                // first new client, because they live on the shared request and not on each
                // client.
                var isFsEnabled = false;
                // ToArray takes a snapshot of the new clients before the loop, so the list itself
                // is not enumerated while pseudo clients are created.
                foreach (var client in clientsToDeploy.Where(x => x.clientId == 0).ToArray())
                {
                    if ((request?.clientInfo?.clientType == ClientType.eCVPseudoAWS || request?.clientInfo?.clientType == ClientType.eCVPseudoAzure)
                        && !isFsEnabled)
                    {
                        // Without an explicit primary client, the first backup data access node of
                        // the file-system subclient is used; if any step of that chain is null,
                        // the id falls back to 0 and the name to an empty string.
                        if (!request.clientInfo.idaInfo.turboNasProperties.isprimaryClientSet)
                        {
                            request.clientInfo.idaInfo.turboNasProperties.primaryClient = new ClientEntity
                            {
                                clientId = request.clientInfo?.subclientInfo?.fsSubClientProp?.backupConfiguration?.backupDataAccessNodes?.First().clientId ?? 0,
                                clientName = request.clientInfo?.subclientInfo?.fsSubClientProp?.backupConfiguration?.backupDataAccessNodes?.First().clientName ?? ""
                            };
                        }
                        if (!request.clientInfo.idaInfo.turboNasProperties.isnas_http_portSet)
                        {
                            // The HTTP port default is applied only when the caller did not set
                            // one.
                            request.clientInfo.idaInfo.turboNasProperties.nas_http_port = 5080;
                        }
                        if (!request.clientInfo.idaInfo.turboNasProperties.ishttp_cifs_addrSet)
                        {
                            string addr = "";
                            // The CIFS address comes from the WebConsoleURL global parameter; if
                            // that value is empty, the address stays unset.
                            addr = GetGlobalParam("WebConsoleURL", "AddSoftwareToClient");
                            if (!string.IsNullOrEmpty(addr))
                            {
                                addr = addr.IndexOf("webconsole/") < 0 ? addr : addr.Substring(0, addr.IndexOf("webconsole/") + "webconsole/".Length);
                                request.clientInfo.idaInfo.turboNasProperties.http_cifs_addr = addr;
                            }
                        }
                        isFsEnabled = true;
                    }
                    // Each new client is created as a pseudo client from the shared clientInfo,
                    // and the entity returned is what goes into the install task.
                    pseudoClientsList.Add(AddPseudoClient(request.clientInfo, client));
                    packagesToDeploy = true;
                }
                // Clients with a positive id are kept as they are; clearing clientsToDeploy lets
                // it be refilled below with existing and new clients together.
                pseudoClients.AddRange(clientsToDeploy.Where(x => x.clientId > 0));
                clientsToDeploy.Clear();
                // Check whether the FS package is present in the list of services to be installed
                if ((request.packages?.Exists(x => IsFileSystemPackage(x.packageId)) ?? false) || supportRequest)
                {
                    // A false result from ProcessRequestForFSPackage for the existing clients
                    // makes packagesToDeploy true; for a supportRequest the call still runs, but
                    // its result is overridden to false right after.
                    packagesToDeploy |= !ProcessRequestForFSPackage(pseudoClients, request.clientInfo);
                    if (supportRequest)
                    {
                        packagesToDeploy = false;
                    }
                }
                // When no file-system install is needed, those packages are dropped so only the
                // others are installed; if nothing is left, the early return below is taken.
                if (!packagesToDeploy)
                    request.packages?.RemoveAll(x => IsFileSystemPackage(x.packageId));
                // Merge the clients and the physicalClientList
                clientsToDeploy.AddRange(pseudoClients.Concat(pseudoClientsList));

                // A null or empty package list means there is nothing to install: the call
                // succeeds with 201 Created and no job, but each client still gets a cache-update
                // event.
                if (!(request.packages?.Any() ?? false))
                {
                    Logger.Write(Severity.Info, "All packages are already installed.", MethodBase.GetCurrentMethod().Name);
                    response.response = new GenericEntityResponse
                    {
                        errorCode = 0,
                        errorString = String.Empty
                    };
                    foreach (var client in clientsToDeploy.Select(x => x.clientId))
                    {
                        Logger.Write(Severity.Debug, $"Sending a message to MQ to update the Client's Cache.  Client ID: [{client}]",
                            MethodBase.GetCurrentMethod().Name);
                        PushClientCTPayloadToMQ(client);
                    }

                    statusCode = HttpStatusCode.Created;
                    return new Tuple<HttpStatusCode, AddSoftwarePackageResponse>(statusCode, response);
                }

                // The reboot flag is honoured only when the caller set it, otherwise false is
                // used.
                var taskReqForInstallPackage = GetCreateTaskReqForInstallPackage(clientsToDeploy, request.isrebootClientSet ? request.rebootClient : false, userId, sshPortNumber, request.installDirectory, request.notifyUserOnJobCompletion);
                List<PackageInformation> componentInfo = new List<PackageInformation>();
                // Each remaining package becomes one component whose OS type comes from its id
                // range, e.g. 702 gives "Windows" and 1101 gives "Unix".
                request.packages.ForEach(x =>
                    componentInfo.Add(
                        new PackageInformation()
                        {
                            osType = GetOsTypeForPackage(x.packageId),
                            ComponentId = x.packageId
                        }));
                // These indexes rely on GetCreateTaskReqForInstallPackage building exactly one
                // subtask with one client composition; the single component list applies to every
                // client in the task.
                taskReqForInstallPackage.taskInfo.subTasks[0].options.adminOpts.clientInstallOption.installerOption
                    .clientComposition[0].components.componentInfo = componentInfo;
                if (request?.userPassword != null)
                {
                    // The caller's credentials for the job are set only when supplied.
                    taskReqForInstallPackage.taskInfo.subTasks[0].options.adminOpts.clientInstallOption.clientAuthForJob = request.userPassword;
                }
                                
                // The task is created through the task handler with the caller's user and locale;
                // success is judged only by whether at least one job id comes back.
                var createTaskResponse = new CVWebHandlerTask().CreateTask(taskReqForInstallPackage, userId, localeId);

                if (createTaskResponse?.jobIds?.Count > 0)
                {
                    // Only the first job id is used; if it is not a valid long, installJobId stays
                    // 0 and 0 is what gets recorded on the clients.
                    long.TryParse(createTaskResponse.jobIds[0], out var installJobId);
                    response.jobId = installJobId;

                    // 202 Accepted is returned because the install runs as a job after this call
                    // returns.
                    statusCode = HttpStatusCode.Accepted;
                    if (createTaskResponse.istaskIdSet)
                        response.taskId = createTaskResponse.taskId;
                    // Set GenericEntityResponse
                    response.response = new GenericEntityResponse
                    {
                        errorCode = 0,
                    };

                    // update client properties 'Install Job Id'
                    foreach (var client in clientsToDeploy.Select(x => x.clientId))
                    {
                        Logger.Write(Severity.Debug, $"Add software job started for client [{client}] with job ID [{installJobId}]", MethodBase.GetCurrentMethod().Name);
                        Logger.Write(Severity.Debug, $"Setting Client property [Install Job Id] with value [{installJobId}]", MethodBase.GetCurrentMethod().Name);
                        // The job id is stored as a client property on every targeted client,
                        // existing and new, before that client's cache-update event is pushed.
                        InsertClientProperties(client, 0, 0, "Install Job Id", 2, installJobId.ToString());

                        Logger.Write(Severity.Debug, $"Sending a message to MQ to update the Client's Cache.  Client ID: [{client}]",
                            MethodBase.GetCurrentMethod().Name);
                        PushClientCTPayloadToMQ(client);
                    }

                    // The pseudo-client app type property is written only for clients that already
                    // existed; newly created pseudo clients are in pseudoClientsList, not
                    // pseudoClients.
                    if (request?.clientInfo?.clientAppType == ClientAppType.ClientAppType_PseudoClient)
                    {
                        foreach (var client in pseudoClients.Select(x => x.clientId))
                        {
                            Logger.Write(Severity.Debug, $"Setting Client property [Client App Type] with value [{(int)ClientAppType.ClientAppType_PseudoClient}]",
                            MethodBase.GetCurrentMethod().Name);
                            InsertClientProperties(client, 0, 0, "Client App Type", 2, ((int)ClientAppType.ClientAppType_PseudoClient).ToString());
                        }
                    }
                }
                else
                {
                    // A task response without job ids becomes a HandlerException, which the first
                    // catch passes on unchanged.
                    throw new HandlerException(HttpStatusCode.InternalServerError, 10, "Failed to start install job.", null, MethodBase.GetCurrentMethod().Name);
                }
            }
            catch (HandlerException)
            {
                // HandlerExceptions carry their own status and message, so they bypass the generic
                // 500 handling below.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is returned, not thrown: status 500 with errorCode -1 and the
                // exception message.
                Logger.Write(Severity.Fatal, e, MethodBase.GetCurrentMethod().Name);
                statusCode = HttpStatusCode.InternalServerError;
                response.response = new GenericEntityResponse()
                {
                    errorCode = -1,
                    errorString = e.Message
                };
            }
            return new Tuple<HttpStatusCode, AddSoftwarePackageResponse>(statusCode, response);
        }

        /// <summary>
        /// Exactly two package ids count as file-system packages; AddSoftwareToClient uses this
        /// both to detect them in the request and to remove them from it.
        /// </summary>
        private bool IsFileSystemPackage(int packageId)
        {
            return packageId == 1101 ||
                   packageId == 702;
        }

        #region Util Methods

        /// <summary>
        /// Maps a package id to an OS type by range: below 1001 gives "Windows", 1001 to 1999 gives
        /// "Unix", and 2000 or above gives "Any".
        /// </summary>
        private string GetOsTypeForPackage(int packageId)
        {
            if (packageId < 1001)
            {
                return "Windows";
            }
            else if (packageId < 2000)
            {
                return "Unix";
            }
            return "Any";
        }

        /// <summary>
        /// GetCreateTaskReqForInstallPackage
        /// </summary>
        /// <param name="clients"></param>
        /// <param name="rebootClient"></param>
        /// <param name="userId"></param>
        /// <param name="sshPortNumber"></param>
        /// <param name="installDirectory"></param>
        /// <param name="notifyUserOnJobCompletion"></param>
        /// <returns>CreateTaskReq</returns>
        private CreateTaskReq GetCreateTaskReqForInstallPackage(List<ClientEntity>clients, bool rebootClient, int userId, uint sshPortNumber = 0, string installDirectory = null, bool notifyUserOnJobCompletion = false)
        {
            // Builds one admin task with one subtask and one client composition, whose
            // componentInfo AddSoftwareToClient fills in afterwards at subTasks[0] and
            // clientComposition[0]; the association names a client only when exactly one client is
            // targeted, otherwise clientId is 0.
            return new CreateTaskReq
            {
                taskInfo = new TaskInfo
                {
                    task = new Task
                    {
                        taskType = TaskType.ADMIN_TASK,
                        initiatedFrom = InitFromType.INIT_FROM_COMMSERV,
                        taskFlags = new TaskFlags
                        {
                            disabled = false
                        }
                    },
                    associations = new List<GenericEntity>
                    {
                        new GenericEntity
                        {
                            //for admin job.. association is at commcell level
                            commCellId = 2,
                            clientId = (clients.Count == 1) ? clients.First().clientId : 0,
                        }
                    },
                    subTasks = new List<SubTaskInfo>
                    {
                        // Client Installation SubTask
                        new SubTaskInfo
                        {
                            // The subtask is an admin setup operation, and clientDetails below
                            // lists every client by id and name, so one job covers all of them.
                            subTask = new SubTask
                            {
                                subTaskType = SubTaskType.ADMIN,
                                operationType = TaskOperationType.eCVModeSetup,
                            },
                            options = new JobOption
                            {
                                commonOpts = new CommonOption
                                {
                                    notifyUserOnJobCompletion = notifyUserOnJobCompletion,
                                },
                                adminOpts = new AdminOption
                                {
                                    updateOption = new UpdateOption
                                    {
                                        rebootClient = rebootClient,
                                    },

                                    clientInstallOption = new ClientInstallOption
                                    {
                                        discoveryType = ClientDiscoveryType.DISCOVERY_NONE,
                                        reuseADCredentials = false,
                                        sshPortNumber = sshPortNumber == (uint)0 ? null : sshPortNumber.ToString(),
                                        clientDetails = clients.Select(q => new TMMsgMsg.ClientInfo()
                                        {
                                            clientEntity = new GenericEntity()
                                            {
                                                clientId = q.clientId,
                                                clientName = q.clientName,
                                                commCellId = 2,
                                                _type_ = EntityType.CLIENT,
                                            }
                                        }).ToList(),
                                        // Install a package on the client
                                        installerOption = new ClientSetup
                                        {
                                            RemoteClient = false,
                                            requestType = RequestType.AUTO_DOWNLOAD_INSTALL,
                                            Operationtype = SIMOperationType.OPERATION_ADD_PACKAGE,
                                            User = new UserEntity()
                                            {
                                                userId = userId,
                                                _type_ = EntityType.USER,
                                            },
                                           
                                            clientComposition = new List<ClientsComposition>
                                            {
                                                new ClientsComposition
                                                {
                                                    // installDirectory is passed through unchanged, so
                                                    // it is null when the caller gave none.
                                                    overrideSoftwareCache = false,
                                                    packageDeliveryOption = PackageDelivery.Package_Delivery_OPtion_Bits,
                                                    clientInfo = new AppMsg.ClientInfo()
                                                    {
                                                        client = new Client()
                                                        {
                                                            cvdPort = 0,
                                                            installDirectory = installDirectory

                                                        }
                                                    },
                                                    components = new Components
                                                    {
                                                        commonInfo = new CommonInfoForComponents
                                                        {
                                                            globalFilters = GlobalFilter.CV_GLOBAL_SYSTEM_STATE_ONLY
                                                        },
                                                        
                                                        fileSystem = new FileSystem
                                                        {
                                                            configureForLaptopBackups = false
                                                        }
                                                    }
                                                }
                                            },
                                            installFlags = new InstallerFlags
                                            {
                                                install32Base = false,
                                                allowMultipleInstances = false,
                                                disableOSFirewall = false,
                                                addToFirewallExclusion = true,
                                                forceReboot = false,
                                                killBrowserProcesses = true,
                                                ignoreJobsRunning = false,
                                                stopOracleServices = false,
                                                skipClientsOfCS = false,
                                                restoreOnlyAgents = false,
                                                overrideClientInfo = true,
                                                firewallInstall = new FirewallInstall
                                                {
                                                    enableFirewallConfig = false,
                                                    firewallConnectionType = 0,
                                                    portNumber = 0,
                                                }
                                            }
                                        }
                                    }
                                },
                            }
                        },
                    },
                }
            };
        }

        #endregion

        /// <summary>
        /// This method will iterate through each and every machine browse item in the response, look for the nodeid of the item in the CassandraNode items within the response. 
        /// </summary>
        /// <param name="machineBrowseResp"></param>
        public void AttachClientEntityToMachineBrowseResp(ref AppMsg.MachineBrowseResp machineBrowseResp)
        {
            // i is shared by both loops below; in the first loop it is the node index stored in
            // the map.
            int i = 0;
            ICVClientDbContext dbContext = GetService<ICVClientDbContext>();
            // nodes maps each node's IP address to its index in cassandraNodesList; with a
            // duplicate address the later index wins, although the address is added to the request
            // twice.
            Dictionary<string, Int32> nodes = new Dictionary<string, Int32>();

            AppMsg.GetClientsForIPAddressRequest getClientsForIPAddressRequest = new AppMsg.GetClientsForIPAddressRequest();
            // Only the first browse item's Cassandra nodes are examined; with no items or no
            // nodes, the response is left untouched.
            var cassandraNodesList = machineBrowseResp?.browseItems?.FirstOrDefault()?.cassandraItem?.nodes;
            if (cassandraNodesList != null && cassandraNodesList.Count > 0)
            {
                getClientsForIPAddressRequest.ipAddress = new List<string>();
                try
                {
                    for (i = 0; i < cassandraNodesList.Count; i++)
                    {
                        var item = cassandraNodesList[i];
                        // Nodes without a set, non-blank IP address are neither queried nor
                        // matched.
                        if (item.isipAddressSet && !string.IsNullOrWhiteSpace(item.ipAddress))
                        {
                            getClientsForIPAddressRequest.ipAddress.Add(item.ipAddress);
                            nodes[item.ipAddress] = i;
                        }

                    }

                }
                catch (Exception e)
                {

                    // The message keeps the exception text plus the first 13 characters of the
                    // stack trace, with newlines turned into spaces; failures while collecting
                    // addresses are reported as 400.
                    string error = String.Format(
                        "Unexpected error : {0} at {1}",
                        e.Message,
                        e.StackTrace.Replace('\n', ' ').Remove(13)
                    );
                    throw new HandlerException(HttpStatusCode.BadRequest, error);
                }
                try
                {
                    // Clients are fetched by the collected IP addresses, and each returned client
                    // is matched back to its node by hostName, so hostName has to equal one of the
                    // requested address strings for the lookup to find it.
                    var tmp = dbContext.FetchClientsForIPAddressesFromDB(getClientsForIPAddressRequest);
                    var clients = tmp?.clients;
                    for (i = 0; clients != null && i < clients.Count; i++)
                    {
                        var clientEntity = clients[i];
                        if (clientEntity.ishostNameSet && !string.IsNullOrWhiteSpace(clientEntity.hostName))
                        {
                            // The client entity is attached to the matching node in place;
                            // returned clients without a host name are skipped.
                            cassandraNodesList[nodes[clientEntity.hostName]].clientNode = clientEntity;
                        }
                    }
                    // The list is the same one read above, so the nodes are already updated; the
                    // assignment just writes it back through the ref parameter.
                    machineBrowseResp.browseItems[0].cassandraItem.nodes = cassandraNodesList;
                }
                catch (Exception e)
                {
                    string error = String.Format(
                        "Unexpected error : {0} at {1}",
                        e.Message,
                        e.StackTrace.Replace('\n', ' ').Remove(13)
                    );
                    // Failures in the database call or in matching are reported as 500.
                    throw new HandlerException(HttpStatusCode.InternalServerError, error);
                }
            }

        }

        /// <summary>
        /// This method will call the GetMachineBrowseDetailsForClient data server API, and attach the clientEntity object within the cassandraNode object within the response for GetMachineBrowseDetailsForClient API
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public AppMsg.MachineBrowseResp GetMachineBrowseDetailsForClient(int clientId, AppMsg.MachineBrowseReq request)
        {
            var machineBrowseResp = new AppMsg.MachineBrowseResp();
            try
            {
                // Any clientEntity already in the request is replaced by one that carries only the
                // given clientId.
                request.clientEntity = new ClientEntity()
                {
                    clientId = clientId
                };
                // The CommServ reply is decoded as either a MachineBrowseResp or a GenericResp; a
                // non-zero Item1 is handed to _processResponse, and Item2 holds the decoded
                // object.
                var resp = CommServRef.HandleMessage(
                    request,
                    typeof(AppMsg.MachineBrowseResp),
                    typeof(AppMsg.GenericResp),
                    WebSessionUser.userId,
                    WebSessionLocale.localeId,
                    MethodBase.GetCurrentMethod().Name
                );

                if (resp.Item1 != 0)
                {
                    _processResponse(resp, $"CVWebSvc.{MethodBase.GetCurrentMethod().Name}");
                }
                // A GenericResp with errorCode 0 leads to returning the empty MachineBrowseResp
                // created above.
                if (resp.Item2 is AppMsg.GenericResp)
                {
                    var genericResp = (AppMsg.GenericResp)resp.Item2;
                    Logger.Write(Severity.Info, $"Error code [{genericResp.errorCode}] and error [{genericResp.errorMessage}] in retrieving detail resp", MethodBase.GetCurrentMethod().Name

                    );
                    if (genericResp.errorCode != 0)
                    {
                        throw new HandlerException(HttpStatusCode.InternalServerError, genericResp.errorCode, genericResp.errorMessage, null, MethodBase.GetCurrentMethod().Name);
                    }
                }
                else
                {
                    // On success the response is logged at Trace level before and after client
                    // entities are attached, so the two entries show what the attach step changed.
                    machineBrowseResp = resp.Item2 as AppMsg.MachineBrowseResp;
                    Logger.Write(Severity.Trace, "response XML for MachineBrowseReq request: [" + XmlManagedMsg.XMLEncoder.encode(machineBrowseResp) + "]",
                        MethodBase.GetCurrentMethod().Name);
                    AttachClientEntityToMachineBrowseResp(ref machineBrowseResp);
                    Logger.Write(Severity.Trace, "response XML for MachineBrowseReq request: [" + XmlManagedMsg.XMLEncoder.encode(machineBrowseResp) + "]",
                        MethodBase.GetCurrentMethod().Name);

                }

            }
            catch (Exception e)
            {
                string error = "";
                // Only a HandlerException whose xmlMessage is an ApiMsg.GenericResp is rethrown as
                // is; every other exception is rewrapped as a 500 with a shortened message,
                // including the HandlerException thrown above when it carries no such payload.
                if (e is HandlerException)
                {
                    HandlerException h1 = (HandlerException)e;
                    if (h1.xmlMessage is ApiMsg.GenericResp) { throw e; }

                }
                error = String.Format(
                    "Unexpected error : {0} at {1}",
                    e.Message,
                    e.StackTrace.Replace('\n', ' ').Remove(13)
                );
                throw new HandlerException(HttpStatusCode.InternalServerError, error);

            }
            return machineBrowseResp;
        }

        public void PushClientCTPayloadToMQ(int clientId)
        {
            // The connection string is looked up through the MQ server's client id; without one,
            // nothing is sent and only a fatal log entry is written.
            var connServerId = GALLANIX.MQ.Client.PushMessageCommunicator.GetMQServerClientId();
            var topicAddr = MQInfo.Instance.GetQConnectionString(connServerId);
            var topicName = "VirtualTopic.EntityChange";

            if (string.IsNullOrWhiteSpace(topicAddr))
            {
                Logger.Write(Severity.Fatal, "Could not find ActiveMQ topic address to send entity tracking notifications. Aborting", MethodBase.GetCurrentMethod().Name);
                return;
            }

            try
            {
                // The event marks the client entity as modified by the current session user; time
                // is whole seconds since 1970-01-01 UTC, truncated by the cast, so 90.7 seconds
                // after the epoch gives 90.
                ApiMsg.EntityChangeTrackingEvent eventPayload = new ApiMsg.EntityChangeTrackingEvent()
                {
                    entityId = clientId,
                    entityType = 3,
                    operation = CommonMsg.OperationType.OPERATION_ENTITY_MODIFIED,
                    userId = base.WebSessionUser.userId,
                    time = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds
                };

                // The payload is sent as XML, and an empty encoding aborts without sending.
                string payloadXmlstr = XmlManagedMsg.XMLEncoder.encode(eventPayload);

                if (string.IsNullOrWhiteSpace(payloadXmlstr))
                {
                    Logger.Write(Severity.Fatal, "Failed to serialize message of type [EntityTracking]. Aborting", MethodBase.GetCurrentMethod().Name);
                    return;
                }

                // The send is synchronous with a timeout of 10, so the calling request waits for
                // it to finish.
                GALLANIX.MQ.Client.PushMessageCommunicator.SendPushMessage(topicAddr,
                    topicName, payloadXmlstr, asyncSend: false, timeout: 10);
                Logger.Write(Severity.Debug, "Change tracking XML [" + payloadXmlstr + "] is pushed to topic address: [" + topicAddr +
                       "] with topic name: [" + topicName + "]", MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception exp)
            {
                // Send failures are only logged; callers such as AddSoftwareToClient carry on as
                // if the event had gone out.
                Logger.Write(Severity.Error, "Error in sending message to topic:[" + topicName + "] at:[" + topicAddr + "]",
                       MethodBase.GetCurrentMethod().Name);
                Logger.Write(Severity.Error, exp.ToString(), MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Passes straight through to the database context; AddSoftwareToClient calls it with isPIT
        /// 0, createdTime 0 and attrType 2.
        /// </summary>
        public void InsertClientProperties(int clientId, int isPIT, long createdTime, string attrName, int attrType, string newAttrval)
        {
            ICVClientDbContext dbContext = GetService<ICVClientDbContext>();
            dbContext.InsertClientProperties(clientId, isPIT, createdTime, attrName, attrType, newAttrval);
        }

        #region  Restore 
        public ApiMsg.GetClientsForRestoreResponse GetDestinationsToRestore(int clientId, int appId, int flag, string instanceName, int instanceId)
        {
            ApiMsg.GetClientsForRestoreResponse response;
            try
            {
                // The session user's id is passed along with the client, application, flag and
                // instance filters.
                ICVClientDbContext dbContext = base.GetService<ICVClientDbContext>();
                response = dbContext.GetDestinationsToRestore(base.WebSessionUser.userId, clientId, appId, flag, instanceName, instanceId);
            }
            catch (Exception ex)
            {
                // Any database failure becomes a 500 with the exception text and a 13-character
                // stack trace prefix.
                string error = String.Format("Unexpected error : {0} at {1}", ex.Message, ex.StackTrace.Replace('\n', ' ').Remove(13));
                throw new HandlerException(HttpStatusCode.InternalServerError, error);
            }

            return response;
        }
        #endregion

        #region Logging
        /// <summary>
        /// Unified point to process all the vs logs requests
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="request"></param>
        /// <returns></returns>
        public object ProcessLogsRequest<T>(T request) where T : ProcessingInfoBase, new()
        {
            // The typed request is encoded to XML and sent as a QAPI read data request tagged with
            // the request's class id; the XML answer is decoded into an object whose type the
            // caller must check.
            string xmlReq = XmlManagedMsg.XMLEncoder.encode(request);
            object resp;
            try
            {
                // Both enum values are sent as their integer values in string form.
                string operationType = Convert.ToInt32(QAPICsWrapper.CVQAPIRequest.QCOMMANDS.COMMAND_READ_OPERATION).ToString();
                string subType = Convert.ToInt32(QAPICsWrapper.CVQAPIRequest.QAPI_OperationSubType.eQAPI_OperationSubType_DataRequest).ToString();
                xmlReq = new CVWebHandlerQAPI().ExecuteQAPIReqXMLResult(xmlReq, operationType, subType, (uint)request.getClassDef().ClassId);
            }
            catch (Exception e)
            {
                // A QAPI failure is returned as an AppMsg.GenericResp with errorCode 1 instead of
                // being thrown.
                Logger.Write(Severity.Fatal, e, MethodBase.GetCurrentMethod().Name);
                return new AppMsg.GenericResp() { errorCode = 1, errorMessage = e.Message };
            }
            // Decoding runs outside the try, so a decode failure propagates to the caller.
            resp = XmlManagedMsg.XMLDecoder.ReadXml(xmlReq);
            return resp;
        }
        #endregion

        public AppMsg.GetClientPropertiesRequest GetClientPropertiesRequestObj(AppMsg.Associations association, AppMsg.ListPropertyLevels lstPropertyLevel, string appGroupIds = null, string applicationdIds = null)
        {
            // Builds a filter request from an optional association, a property level, and child
            // entities taken from the two id lists, application groups first.
            AppMsg.GetClientPropertiesRequest request = new AppMsg.GetClientPropertiesRequest();
            if (association != null)
            {
                request.association = association;
            }

            AppMsg.ListOptions lstOptions = new AppMsg.ListOptions();
            lstOptions.ChildrenEntity = new List<GenericEntity>();

            if (!string.IsNullOrEmpty(appGroupIds))
            {
                // Pieces that do not parse as unsigned integers, such as "x", "-1" or the empty
                // piece in ",,", are skipped, so "3,x,7" yields two entities with appGroupId 3 and
                // 7; a value above int.MaxValue passes TryParse but makes Convert.ToInt32 throw
                // OverflowException.
                string[] strAppGrpIds = appGroupIds.Split(',');
                for (int i = 0; i < strAppGrpIds.Length; i++)
                {
                    uint appGroup;

                    if (uint.TryParse(strAppGrpIds[i], out appGroup))
                    {
                        GenericEntity appGroupObj = new GenericEntity();
                        appGroupObj.appGroupId = Convert.ToInt32(appGroup);
                        lstOptions.ChildrenEntity.Add(appGroupObj);
                    }

                }
            }

            if (!string.IsNullOrEmpty(applicationdIds))
            {
                // Application ids follow the same parsing rules and go into the same
                // ChildrenEntity list, each entity setting only applicationId.
                string[] strAppIds = applicationdIds.Split(',');
                for (int i = 0; i < strAppIds.Length; i++)
                {
                    uint appIds;
                    if (uint.TryParse(strAppIds[i], out appIds))
                    {
                        GenericEntity appObj = new GenericEntity();
                        appObj.applicationId = Convert.ToInt32(appIds);
                        lstOptions.ChildrenEntity.Add(appObj);
                    }
                }

            }

            lstOptions.propertyLevel = lstPropertyLevel;
            request.filterOptions = lstOptions;
            return request;
        }

        /// <summary>
        /// Get the consumedQuota for the client group
        /// </summary>
        /// <param name="clientGroupId">clientgroup Id</param>
        /// <param name="userId">userId</param>
        /// <param name="localeId">localeId</param>
        /// <returns></returns>
        public AppMsg.GetClientGroupQuotaResp GetClientGroupQuota(Int32 clientGroupId, Int32 userId, Int32 localeId)
        {
            AppMsg.GetClientGroupQuotaResp response = new AppMsg.GetClientGroupQuotaResp();
            ICVClientDbContext dbCtx = GetService<ICVClientDbContext>();
            // A consumed quota of -1 means quota consumption is off for the group and becomes a
            // HandlerException with errorCode 101 and status 500; any other value, including 0, is
            // returned as is.
            Int64 consumedQuota = dbCtx.GetClientGroupQuota(clientGroupId, userId, localeId);
            if (consumedQuota == -1)
            {
                ApiMsg.GenericResp genericResp = new ApiMsg.GenericResp();
                genericResp.errorCode = 101;
                genericResp.errorMessage = "Quota consumption not enabled for the clientGroup.";
              
                throw new HandlerException(HttpStatusCode.InternalServerError, genericResp, "", MethodBase.GetCurrentMethod().Name);
            }
            response.ConsumedQuota = consumedQuota;
            return response;
        }

    }
}
