/*
 * Handles client lifecycle requests for the web server. RetireClient and RetireClients send retire
 * messages through CommServRef and turn failures into HandlerException. CreateClient can first
 * replace the hypervisor credentials with impersonation credentials, then passes the request to
 * CreateVirtualClient. CreateVirtualClient checks SQL cloud or hypervisor credentials by trying a
 * list of proxy clients, sends the creation message, then adds the new client (and, for
 * virtualization clients, its default subclient) to the entity cache and queues a search insert on
 * a background task. Errors are raised as HandlerException, not returned, except where
 * CreateClient returns a GUI error reply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;

using XmlManagedMsg;

using CommonMsg;
using CvEntitiesMsg;
using ApiMsg;
using CVGuiMsg;
using GALLANIX.Util.CommcellEntityCache;
using GALLANIX.WebServer.Services;
using AppMsg;
using GenericResp = AppMsg.GenericResp;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVClient : CVWebHandlerBase
    {
        /// <summary>
        /// Marks a client for retire.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="localeId"></param>
        /// <param name="inClientId"></param>
        /// <returns></returns>
        public RetireClientResponse RetireClient(int userId, int localeId, int inClientId)
        {
            // Construct client entity for message
            var clientEntityMsg = new ClientEntity
            {
                clientId = inClientId
            };

            // Construct and set properties for the request
            var request = new RetireClientRequest
            {
                client = clientEntityMsg
            };

            // Only a starting value; it is replaced by the reply payload below and is never
            // returned itself.
            RetireClientResponse response = new RetireClientResponse();
            // The code reads the result as a pair: Item1 is a channel-level code, where a positive
            // value is treated as failure, and Item2 is the reply object cast to the requested
            // response type.
            var res = CommServRef.HandleMessage(request,
                            typeof(RetireClientResponse),
                            false,
                            userId,
                            localeId);
            // The first of two error checks: the channel code or a missing payload. A zero or
            // negative Item1 with a payload passes here, and the reply's own error is checked
            // next.
            if (res.Item1 > 0 || res.Item2 == null)
            {
                // The channel code is passed through as the exception's error code, so callers see
                // the CommServRef value and not a local one.
                throw new HandlerException(HandlerError.HandlerError_UI, res.Item1,
                    "Error retiring client",
                    null);
            }

            // Reached only when a payload exists; its embedded response carries the server-side
            // result.
            response = res.Item2 as RetireClientResponse;
            // A missing inner response or an errorCode of 0 counts as success. When the server
            // supplies errorString it is used in place of the generic text.
            if (response.response != null && response.response.errorCode > 0)
            {
                throw new HandlerException(HandlerError.HandlerError_UI, (int)response.response.errorCode,
                    response.response.errorString ?? "Error retiring client",
                    null);
            }

            //Update the entity cache
            var creationList = new List<GenericEntity>();
            // The cache entry uses the client id as both entityId and clientId, the same shape
            // CreateVirtualClient uses when it adds clients with ADD_OPERATION.
            creationList.Add(new GenericEntity
            {
                _type_ = EntityType.ENTITY_CLIENT,
                entityType = (int)EntityType.ENTITY_CLIENT,
                entityId = inClientId,
                clientId = inClientId
            });
            // The cache is changed only after both error checks pass, so a failed retire leaves
            // the cached client in place. The cache call takes the session user's id from
            // WebSessionUser, not the userId parameter.
            CacheReqProcessor.Instance.ProcessEntityOperation(WebSessionUser.userId, OperationType.DELETE_OPERATION, creationList);

            // Returns the server reply unchanged to the caller.
            return response;
        }

        /// <summary>
        /// Marks a collection of clients for retire.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="userId"></param>
        /// <param name="localeId"></param>
        /// <returns></returns>
        public RetireClientResponse RetireClients(RetireClientRequest request, int userId, int localeId)
        {
            // Only a null request is rejected here. A request with an empty client list is sent to
            // the server as it is.
            if (request == null)
            {
                // Error code 1 with a fixed message marks the missing request.
                throw new HandlerException(HandlerError.HandlerError_UI, 1,
                    "No clients to be retired",
                    null);
            }

            RetireClientResponse response = new RetireClientResponse();
            // Uses the same two-stage error handling as RetireClient. Unlike RetireClient, it
            // makes no entity cache update for the retired clients.
            var res = CommServRef.HandleMessage(request,
                            typeof(RetireClientResponse),
                            false,
                            userId,
                            localeId);
            // A positive channel code or an empty payload fails the whole batch with the channel
            // code.
            if (res.Item1 > 0 || res.Item2 == null)
            {
                throw new HandlerException(HandlerError.HandlerError_UI, res.Item1,
                    "Error retiring client",
                    null);
            }

            response = res.Item2 as RetireClientResponse;
            // A non-zero server errorCode in the reply fails the call; server text is preferred
            // over the generic message.
            if (response.response != null && response.response.errorCode > 0)
            {
                throw new HandlerException(HandlerError.HandlerError_UI, (int)response.response.errorCode,
                    response.response.errorString ?? "Error retiring client",
                    null);
            }

            // The reply is returned as the server produced it.
            return response;
        }

        /// <summary>
        /// sends request to add a new virtual client
        /// </summary>
        /// <param name="createReq"></param>
        /// <returns></returns>
        public ProcessingInfoBase CreateVirtualClient(CreatePseudoClientRequest createReq)
        {
            // These are filled by GetLoggedInUserInfo. Only userId is used afterwards: for proxy
            // lookups, the creation message and the background search insert.
            Guid requestId = Guid.Empty;
            string loginName = null;
            int userId = 0;
            // Reset for each proxy attempt and included in the retry log text. After validation it
            // holds the generic creation-failure message.
            string responseString = string.Empty;

            WebSessionInfo.GetLoggedInUserInfo(ref requestId, ref userId, ref loginName);

            // Invoke API Call
            uint localeId = (uint)0;
            // Holds the result of the Populate* helpers; 0 means the validation request was built.
            int errorCode = 0;
            // Declared but not assigned later in this method.
            string clientGUID = string.Empty;
            // Holds the Azure Stack admin instance's host name, which becomes the serverName of
            // the validation request.
            string hostName = string.Empty;
            // Set only for Azure Stack proxy instances that ask to skip validation. When true,
            // both credential-validation branches are bypassed. Cloud apps and SharePoint clients
            // bypass them in any case.
            bool skipCredentialValidation = false;

            // Handling Amazon instances. the admin EC2 instance information for cloud generic proxyVM admin instance.
            if (createReq.clientInfo.clientType == ClientType.VIRTUAL_SERVER_CLIENT &&
                createReq.clientInfo?.virtualServerClientProperties?.virtualServerInstanceInfo?.vsInstanceType ==
                VSVendor.VS_AMAZON &&
                createReq.clientInfo.virtualServerClientProperties?.virtualServerInstanceInfo?.amazonInstanceInfo
                    ?.enableAdminAccount == true &&
                (createReq.clientInfo.virtualServerClientProperties?.virtualServerInstanceInfo?.amazonInstanceInfo
                    ?.adminInstanceId ?? 0) != 0)
            {
                // For an Amazon instance with an enabled admin account and a non-zero
                // adminInstanceId, the caller's proxy list is cleared. The creation message then
                // carries no associated clients, and validation takes its proxies from the admin
                // instance.
                createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.associatedClients = null;
            }

            // Handling Azure Stack instances. the admin VM information for cloud generic proxyVM admin instance.
            if (createReq.clientInfo.clientType == ClientType.VIRTUAL_SERVER_CLIENT &&
                createReq.clientInfo?.virtualServerClientProperties?.virtualServerInstanceInfo?.vsInstanceType ==
                VSVendor.VS_AZURE_STACK_PROXY &&
                createReq.clientInfo.virtualServerClientProperties?.virtualServerInstanceInfo?.adminInstanceInfo
                    ?.enableAdminAccount == true &&
                (createReq.clientInfo.virtualServerClientProperties?.virtualServerInstanceInfo?.adminInstanceInfo
                    ?.adminInstanceId ?? 0) != 0)
            {
                // The same clearing for Azure Stack proxy instances whose adminInstanceInfo has an
                // enabled admin account and a non-zero admin instance id.
                createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.associatedClients = null;
            }

            // A local reply that only receives error fields before the throws below. It is
            // replaced by the server's reply once creation is sent, so those fields are not part
            // of what this method returns.
            AppMsg.CreatePseudoClientResponse createClientResp = new CreatePseudoClientResponse();
            createClientResp.response = new GenericEntityResponse();
            createClientResp.response.entity = new GenericEntity();
            // Every link uses null-propagation, so a request without instance info leaves
            // skipCredentialValidation false instead of throwing here.
            if (createReq?.clientInfo?.virtualServerClientProperties?.virtualServerInstanceInfo?.vsInstanceType == CommonMsg.VSVendor.VS_AZURE_STACK_PROXY
                && createReq?.clientInfo?.virtualServerClientProperties?.virtualServerInstanceInfo?.skipCredentialValidation == true)
            {
                // The skip is logged so the missing validation shows up in the log.
                Logger.Write(Severity.Info, "Request to skip credential validation is set to true. Will skip the same.");
                skipCredentialValidation = true;
            }

            // Deciding if the CreatePseudoClientRequest is for a 'MSSQL Cloud' instance. For SQL Cloud we have to validate the credentials
            // first and continue with creating the pseudo client only if validation is successful.
            if (createReq.clientInfo.clientType == ClientType.CLOUD_APPS_CLIENT)
            {
                // Cloud apps clients are only logged; no credentials are validated before
                // creation.
                Logger.Write(Severity.Audit, "Request to save the pseudo client of type cloud apps");
            }
            else if (createReq.clientInfo.clientType == ClientType.SHAREPOINT_CLIENT)
            {
                // SharePoint clients are also only logged and go straight to creation.
                Logger.Write(Severity.Audit, "Request to save the pseudo client of type SharePoint Farm");
            }
            else if (!skipCredentialValidation && IsCreateSQLPseudoClientRequest(createReq))
            {
                // SQL cloud path, taken when IsCreateSQLPseudoClientRequest returns true and
                // validation is not skipped. It builds a validation request, picks proxies, and
                // must succeed before the client is created.
                ValidateSQLCloudCredentialsReq request = new ValidateSQLCloudCredentialsReq();
                if (createReq == null || request == null)
                {
                    // The error code is copied to the local reply before the throw, as on the
                    // other failure paths.
                    createClientResp.response.errorCode = errorCode;
                    throw new HandlerException(HandlerError.HandlerError_UI, 0, "System error to create object.", null);
                }

                // Populate ValidateSQLCloudCredentialsReq from the CreatePseudoClientReq
                errorCode = PopulateValidateSQLCloudCredentialsReq(ref request, ref createReq);
                // A non-zero code from the populate helper aborts the request. The code is turned
                // into text through VSCredentialsErrorMapping, with a generic text when no mapping
                // exists, and the request fails as BadRequest.
                if (errorCode != 0)
                {
                    createClientResp.response.errorCode = errorCode;
                    string err;
                    // TryGetValue leaves err null for an unknown code, which selects the fallback
                    // text on the next line.
                    VSCredentialsErrorMapping.TryGetValue(errorCode, out err);
                    createClientResp.response.errorString = err ?? "Error validating SQL Cloud credentials";
                    throw new HandlerException(System.Net.HttpStatusCode.BadRequest, "Error generating AppMsg.ValidateSQLCloudCredentialsReq request.");
                }

                // Clients to try for validation, in order; the first one whose reply is not the
                // retry code decides the result.
                var proxies = new List<ClientEntity>();
                // True when proxies should come from an admin instance instead of the request's
                // own member servers.
                bool isProxyVM = false;
                // Populating proxy list (either loaded from list or using generic proxyVM admin instance associated EC2 proxies)
                if (request.vsInstanceType == VSVendor.VS_AMAZON && (createReq.clientInfo.virtualServerClientProperties?.virtualServerInstanceInfo?.amazonInstanceInfo?.adminInstanceId ?? 0) != 0)
                {
                    // Only an Amazon instance with a non-zero admin instance id uses the admin
                    // instance's proxies here; every other vendor uses the request's member
                    // servers.
                    isProxyVM = true;
                }
                if (isProxyVM)
                {
                    // Looks up the proxies linked to the admin instance entity. Only their client
                    // ids are kept, with no names.
                    var result = new CVWebHandlerVMManagement().GetProxies(EntityType.ENTITY_INSTANCE,
                        (int)createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.amazonInstanceInfo.adminInstanceId, 0, true, userId, (int)localeId);

                    // The loop bound becomes 0 when the result or any nested list is null, so a
                    // failed lookup gives an empty proxy list instead of an exception.
                    for (int i = 0; i < (result?.associatedClients?.memberServers?.Count ?? 0); i++)
                    {
                        // Entries with a missing client or a non-positive id count as 0 and are
                        // skipped by the next check.
                        int clientId = result.associatedClients.memberServers[i]?.client?.clientId ?? 0;
                        if (clientId > 0)
                            proxies.Add(new ClientEntity
                            {
                                clientId = clientId
                            });
                    }
                }
                else
                {
                    // The bound is 0 when any part of the chain is null, so a request without
                    // member servers yields no proxies.
                    for (int i = 0; i < (createReq.clientInfo?.virtualServerClientProperties?.virtualServerInstanceInfo?.associatedClients?.memberServers?.Count ?? 0); i++)
                    {
                        // Reached only when the chain in the loop bound is non-null, so this
                        // access does not hit a null list.
                        var memberServer = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.associatedClients.memberServers[i];
                        // Entries without a client object are skipped.
                        if (memberServer?.client != null)
                        {
                            var memberClient = new ClientEntity
                            {
                                clientName = memberServer.client.clientName,
                                clientId = memberServer.client.clientId
                            };

                            // A member is kept if it has a non-blank name or a positive id. For
                            // example, name "" with id 0 is dropped, while name "px1" with id 0 is
                            // kept.
                            if (!string.IsNullOrWhiteSpace(memberClient.clientName) || memberClient.clientId > 0)
                                proxies.Add(memberClient);
                        }
                    }
                }

                // With no proxy the credentials cannot be checked, so creation is refused as
                // Forbidden.
                if (proxies.Count == 0)
                {
                    createClientResp.response.errorCode = errorCode;
                    createClientResp.response.errorString = "SQL cloud credentials validation proxy list is empty. SQL cloud credentials cannot be validated.";
                    throw new HandlerException(System.Net.HttpStatusCode.Forbidden, "Failed to validate SQL cloud credentials");
                }

                // Holds the reply from the last proxy tried; it stays null if no reply came back.
                GenericResp resp = null;
                // Tries proxies in order. A reply with error code 105 moves on to the next proxy;
                // any other reply, including success, another error or null, stops the loop. If
                // every proxy returns 105, resp keeps the last 105 reply, and the check after the
                // loop counts a null reply as error -1.
                for (int idx = 0; idx < proxies.Count; ++idx)
                {
                    // The same request object is reused for each attempt; only its proxy entity
                    // changes.
                    request.proxyClientEntity = proxies[idx];
                    responseString = string.Empty;
                    Logger.Write(Severity.Info, string.Format("sending request to validate SQL Cloud credentials, proxy [{0}:{1}].",
                        request.proxyClientEntity.clientId, request.proxyClientEntity.clientName));
                    // The reply comes back as AppMsg.GenericResp through the GenericResp alias.
                    resp = ProcessMessage<GenericResp>(request, isEventViewer: true);
                    if (resp != null && resp.errorCode == 105)
                    {
                        // The log says a next proxy will be tried only when at least one is left.
                        Logger.Write(Severity.Info, string.Format("unable to verify credentials using proxy client {0} : {1}. {2} ",
                            proxies[idx].clientId, responseString, ((idx + 1) < proxies.Count) ? "trying next proxy in the list." : string.Empty));
                        continue;
                    }
                    else break;
                }

                // Checking if the response is null or non-zero error code
                if ((resp?.errorCode ?? -1) != 0)
                    throw new HandlerException(HandlerError.HandlerError_Http, resp?.errorCode ?? -1,
                        string.Format("Validate SQL credentials failed. Error [{0}:{1}]", resp?.errorCode ?? -1, resp?.errorMessage ?? string.Empty), null);
                else
                    Logger.Write(Severity.Error, "SQL cloud credentials validated successfully. Creating pseudo client.");
            }
            else if (!skipCredentialValidation)
            {
                // Hypervisor credential path for every other client type when validation is not
                // skipped. It follows the same steps as the SQL path but can also use Azure Stack
                // admin instances.
                ValidateVSCredentialsReq request = new ValidateVSCredentialsReq();
                if (createReq == null || request == null)
                {
                    createClientResp.response.errorCode = errorCode;
                    throw new HandlerException(HandlerError.HandlerError_UI, 0, "System error to create object.", null);
                }
                // Saves the Google Cloud project ID, held in credentials.userName, before the
                // populate step. It is written back after validation so the creation message
                // carries the saved value.
                string googleCloudProjectID = "";
                if (createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo?.vsInstanceType == VSVendor.VS_GOOGLE_CLOUD)
                {
                    googleCloudProjectID = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.googleCloud.credentials.userName;
                }
                // Populate ValidateVSCredentialsReq from the CreatePseudoClientReq
                errorCode = PopulateValidateVSCredentialsReq(ref request, ref createReq);
                // Same error mapping and BadRequest failure as the SQL path.
                if (errorCode != 0)
                {
                    createClientResp.response.errorCode = errorCode;
                    string err;
                    VSCredentialsErrorMapping.TryGetValue(errorCode, out err);
                    createClientResp.response.errorString = err ?? "Error validating VS credentials";
                    throw new HandlerException(System.Net.HttpStatusCode.BadRequest, "Error generating AppMsg.ValidateVSCredentialsReq request.");
                }

                var proxies = new List<ClientEntity>();
                bool isProxyVM = false;

                // Amazon with a non-zero admin instance id takes its proxies from that admin
                // instance.
                if (request.vsInstanceType == VSVendor.VS_AMAZON &&
                    (createReq.clientInfo.virtualServerClientProperties?.virtualServerInstanceInfo?.amazonInstanceInfo?.adminInstanceId ?? 0) != 0)
                {
                    isProxyVM = true;
                }

                // for ComponentAzureStack, both admin association is supported. so check for both opotions.
                if (request.vsInstanceType == VSVendor.VS_AZURE_STACK_PROXY &&
                    (createReq.clientInfo.virtualServerClientProperties?.virtualServerInstanceInfo?.adminInstanceInfo?.adminInstanceId ?? 0) != 0)
                {
                    // Both vendor checks can set the flag; the branches below select by vendor
                    // again.
                    isProxyVM = true;
                }

                // The Amazon admin-instance branch works like the SQL path: only proxies with a
                // positive client id are kept.
                if (isProxyVM && request.vsInstanceType == VSVendor.VS_AMAZON)
                {
                    var result = new CVWebHandlerVMManagement().GetProxies(EntityType.ENTITY_INSTANCE,
                        (int)createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.amazonInstanceInfo.adminInstanceId, 0, true, userId, (int)localeId);

                    for (int i = 0; i < (result?.associatedClients?.memberServers?.Count ?? 0); i++)
                    {
                        int clientId = result.associatedClients.memberServers[i]?.client?.clientId ?? 0;
                        if (clientId > 0)
                            proxies.Add(new ClientEntity { clientId = clientId });
                    }
                }
                else if (isProxyVM && request.vsInstanceType == VSVendor.VS_AZURE_STACK_PROXY) // for AzureStack ComponentAzureStack instance
                {
                    // The Azure Stack admin instance id is used twice: for the host-name property
                    // lookup and for the proxy lookup.
                    var instanceId = (int)createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.adminInstanceInfo.adminInstanceId;
                    // Works like GetHostName, inline: the first property whose name matches
                    // "Virtual Server Host", ignoring case, gives the host.
                    List<VSInstanceProperty> properties = GetService<IVirtualizationDbContext>().GetVSInstanceProperties(instanceId);
                    // A null property list fails the request with InternalServerError.
                    if (properties == null)
                    {
                        var err = string.Format("Retrieve instance information for instance {0} failed.", instanceId);
                        throw new HandlerException(HttpStatusCode.InternalServerError, err);
                    }

                    foreach (var property in properties)
                    {
                        // The case-insensitive compare means "virtual server host" also matches;
                        // the loop stops at the first match.
                        if (string.Compare(property.PropertyName, "Virtual Server Host", true) == 0)
                        {
                            hostName = property.PropertyValue;
                            break;
                        }
                    }

                    // No matching property, or one with an empty or null value, also fails with
                    // InternalServerError.
                    if (hostName == string.Empty || hostName == null)
                    {
                        var err = string.Format("Retrieve server information for instance {0} failed.",
                                        (int)createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.adminInstanceInfo.adminInstanceId);
                        throw new HandlerException(HttpStatusCode.InternalServerError, err);
                    }

                    // Replaces whatever serverName the populate step set, so validation targets
                    // the admin instance's host.
                    request.serverName = hostName;
                    // Proxies come from the same admin instance; non-positive client ids are
                    // dropped.
                    var result = new CVWebHandlerVMManagement().GetProxies(EntityType.ENTITY_INSTANCE,
                        (int)createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.adminInstanceInfo.adminInstanceId, 0, true, userId, (int)localeId);

                    for (int i = 0; i < (result?.associatedClients?.memberServers?.Count ?? 0); i++)
                    {
                        var clientId = result.associatedClients.memberServers[i]?.client?.clientId ?? 0;
                        if (clientId > 0)
                            proxies.Add(new ClientEntity { clientId = clientId });
                    }
                }
                else
                {
                    // In every other case the request's own member servers are the proxies; an
                    // entry is kept if it has a name or a positive id.
                    for (int i = 0; i < (createReq.clientInfo?.virtualServerClientProperties?.virtualServerInstanceInfo?.associatedClients?.memberServers?.Count ?? 0); i++)
                    {
                        var memberServer = createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.associatedClients.memberServers[i];
                        if (memberServer?.client != null)
                        {
                            var memberClient = new ClientEntity
                            {
                                clientName = memberServer.client.clientName,
                                clientId = memberServer.client.clientId
                            };

                            if (!string.IsNullOrWhiteSpace(memberClient.clientName) || memberClient.clientId > 0)
                                proxies.Add(memberClient);
                        }
                    }
                }

                // An empty proxy list refuses creation as Forbidden, as in the SQL path.
                if (proxies.Count == 0)
                {
                    createClientResp.response.errorCode = errorCode;
                    createClientResp.response.errorString = "VS credentials validation proxy list is empty. VS credentials cannot be validated.";
                    throw new HandlerException(System.Net.HttpStatusCode.Forbidden, "Failed to validate VS credentials");
                }

                GenericResp resp = null;
                // Same retry rule as the SQL path: error code 105 moves to the next proxy, and
                // anything else ends the loop.
                for (int idx = 0; idx < proxies.Count; ++idx)
                {
                    request.proxyClientEntity = proxies[idx];
                    responseString = string.Empty;
                    // Amazon and Google Cloud log lines leave out the user name; other vendors
                    // include request.userPassword.userName.
                    if (request.vsInstanceType == VSVendor.VS_AMAZON || request.vsInstanceType == VSVendor.VS_GOOGLE_CLOUD)
                        Logger.Write(Severity.Info, string.Format("sending request to validate VS [{0}] credentials, proxy [{1}:{2}].",
                        request.serverName, request.proxyClientEntity.clientId, request.proxyClientEntity.clientName));
                    else
                        Logger.Write(Severity.Info, string.Format("sending request to validate VS [{0}] credentials for user [{1}], proxy [{2}:{3}].",
                        request.serverName, request.userPassword.userName, request.proxyClientEntity.clientId, request.proxyClientEntity.clientName));
                    // Each attempt sends the full validation request with the current proxy set.
                    resp = ProcessMessage<GenericResp>(request, isEventViewer: true);
                    if (resp != null && resp.errorCode == 105)
                    {
                        Logger.Write(Severity.Info, string.Format("unable to verify credentials using proxy client {0} : {1}. {2} ",
                            proxies[idx].clientId, responseString, ((idx + 1) < proxies.Count) ? "trying next proxy in the list." : string.Empty));
                        continue;
                    }
                    else break;
                }

                // Checking if the response is null or non-zero error code
                if ((resp?.errorCode ?? -1) != 0)
                    throw new HandlerException(HttpStatusCode.InternalServerError, resp?.errorCode ?? -1,
                        string.Format("Validate VS credentials failed. Error [{0}:{1}]", resp?.errorCode ?? -1, resp?.errorMessage ?? string.Empty), null);
                else
                    Logger.Write(Severity.Error, "VS credentials validated successfully. Creating pseudo client.");

                // Populating original GoogleCloud project ID
                if (request.vsInstanceType == VSVendor.VS_GOOGLE_CLOUD)
                {
                    // Puts back the project ID saved before the populate step, so the
                    // pseudo-client request keeps the value the caller sent.
                    createReq.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo.googleCloud.credentials.userName = googleCloudProjectID;
                }
            }

            // Generic message used when creation fails without a usable server error text.
            responseString = "Error creating Pseudo Client";

            // send the message to CreatePseudoClient() method for actual creation of pseudo client
            var creationResult = CommServRef.HandleMessage(createReq, false, userId, (int)localeId);
            // This HandleMessage overload takes no response type. The payload is cast, and
            // anything other than CreatePseudoClientResponse becomes null and is rejected next.
            createClientResp = creationResult.Item2 as CreatePseudoClientResponse;

            // A null or non-matching payload throws here, before createClientResp is dereferenced
            // below.
            if (createClientResp == null)
            {
                // Error code 0 with the generic message.
                throw new HandlerException(HandlerError.HandlerError_UI, 0, responseString, null);
            }
            // A non-zero channel code or a non-zero server errorCode fails the creation.
            if (creationResult.Item1 != 0 || ((creationResult.Item2 as CreatePseudoClientResponse)?.response?.errorCode ?? 0) != 0)
            {
                if (createClientResp.response.errorCode != 0)
                {
                    // A server error whose text contains "already exist" becomes a Conflict
                    // carrying the server's code. Any other server error becomes BadRequest with
                    // code -1 and the text prefixed "Invalid Parameter : ". A null errorString
                    // counts as not containing it. For example, "Client already exists" gives
                    // Conflict.
                    throw ((createClientResp.response.errorString?.IndexOf("already exist") ?? -1) == -1)
                        ? new HandlerException(HttpStatusCode.BadRequest, -1,
                        "Invalid Parameter : " + createClientResp.response.errorString, null)
                        : new HandlerException(HandlerError.HandlerError_Conflict, (int)createClientResp.response.errorCode, createClientResp.response.errorString, null);

                }
                else
                    throw new HandlerException(HandlerError.HandlerError_UI, 0, responseString, null);
            }

            // The cache and search updates run only when the reply carries a positive client id;
            // otherwise the reply is returned without them.
            GenericEntityResponse response = (creationResult.Item2 as CreatePseudoClientResponse).response;
            if (response != null && response.entity?.clientId > 0)
            {
                // genEntity supplies the new client id for the cache entry, the subclient lookup
                // and the background search insert.
                var genEntity = (creationResult.Item2 as CreatePseudoClientResponse).response.entity;
                var creationList = new List<GenericEntity>();

                //Update the client entity cache.
                creationList.Add(new GenericEntity
                {
                    _type_ = EntityType.ENTITY_CLIENT,
                    entityType = (int)EntityType.ENTITY_CLIENT,
                    clientId = genEntity.clientId,
                    entityId = genEntity.clientId
                });

                // Only virtualization clients add a default subclient to the cache, found by
                // client id and the value 106.
                if (createReq.clientInfo.clientType == ClientType.VIRTUAL_SERVER_CLIENT)
                {
                    //Get default subclient details.
                    var subclientEntity = GetService<ICVClientDbContext>().GetSubclientEntity(genEntity.clientId, 106);

                    // A missing or non-positive subclient only logs a warning; the client itself
                    // is still added to the cache.
                    if (subclientEntity?.subclientId > 0)
                    {
                        //Update the subclient entity cache.
                        creationList.Add(new GenericEntity
                        {
                            _type_ = EntityType.ENTITY_SUBCLIENT,
                            entityType = (int)EntityType.ENTITY_SUBCLIENT,
                            subclientId = subclientEntity.subclientId,
                            entityId = subclientEntity.subclientId
                        });
                    }
                    else
                    {
                        // The warning names the client id so the missing subclient can be traced.
                        Logger.Write(Severity.Warning, $"Could not locate default subclient for virtualization client : [{genEntity.clientId}]");
                    }
                }
                else
                {
                    Logger.Write(Severity.Debug, $"Skipping subclient check as client : [{genEntity.clientId}] is not a [Virtualization] client.");
                }

                // All entries are sent in one ADD operation under the session user's id.
                CacheReqProcessor.Instance.ProcessEntityOperation(WebSessionUser.userId, OperationType.ADD_OPERATION, creationList);

                // The search insert runs on a background task that is not awaited. The method may
                // return before it finishes, and a failure there does not change the returned
                // reply.
                Task.Factory.StartNew(() =>
                {
                    // The service is resolved inside the task, and the captured userId and
                    // genEntity are used when it runs.
                    ICommServeRESTApiDBContext cmsrestDbContext = GetService<ICommServeRESTApiDBContext>();
                    cmsrestDbContext.cvEntitySearchInsertSearchEntity(userId, (int)EntityType.ENTITY_CLIENT, genEntity.clientId);
                });
            }
            // Returns the raw server reply, which the earlier cast showed to be a
            // CreatePseudoClientResponse.
            return creationResult.Item2;
        }

        /// <summary>
        /// Evaluate createevaluates the create request and decides what action to take
        /// </summary>
        /// <param name="requestObj"></param>
        /// <returns></returns>
        public object CreateClient(CreatePseudoClientRequest requestObj)
        {
            // Stays null unless an impersonation step fails. Any non-null value is returned in
            // place of creating the client.
            object retVal = null;
            string sourceStr = string.Empty;
            Logger.Write(Severity.Debug, "Creating Virtual client...");

            // A request without clientInfo is rejected as BadRequest before any attribute is read.
            if (requestObj?.clientInfo == null)
            {
                Logger.Write(Severity.Error, "Unsupported input xml passed to create a client.");
                throw new HandlerException(HttpStatusCode.BadRequest, "Unsupported input xml passed to create a client.");
            }

            if (requestObj?.clientInfo?.customAttributes != null)
            {
                // Only the first custom attribute of type 3001 is used; the loop breaks after it
                // whether or not its value is "true".
                foreach (var custAttr in requestObj.clientInfo.customAttributes)
                {
                    if (custAttr.clientCustomAttributeType == 3001)
                    {
                        // The value must equal "true", ignoring case; any other value leaves the
                        // request unchanged.
                        if (custAttr.attributeValue != null && string.Compare(custAttr.attributeValue, "true", true) == 0)
                        {
                            Logger.Write(Severity.Debug, "Quamelia impersonation requested. Quering impersonation credentials and modify the request.");
                            if (requestObj.clientInfo.virtualServerClientProperties != null && requestObj.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo != null)
                            {
                                VirtualServerInstance instanceInfo = requestObj.clientInfo.virtualServerClientProperties.virtualServerInstanceInfo;
                                string userName = string.Empty;
                                string password = string.Empty;
                                // Fills the impersonation user name and plain password.
                                IDADataContext.GetElteraImpersonationCredentials(ref userName, ref password);

                                // For HyperV, VMware and Azure instances, the vendor credential is
                                // replaced by the impersonation user name with an empty password
                                // byte array. The real password is put in afterwards through the
                                // XML rewrite below.
                                if (instanceInfo.vsInstanceType == VSVendor.VS_HyperV)
                                {
                                    instanceInfo.hyperV.credentials = new UserPassword();
                                    instanceInfo.hyperV.credentials.userName = userName;
                                    instanceInfo.hyperV.credentials.password = new byte[0];
                                }
                                else if (instanceInfo.vsInstanceType == VSVendor.VS_VMWare)
                                {
                                    instanceInfo.vmwareVendor.virtualCenter = new UserPassword();
                                    instanceInfo.vmwareVendor.virtualCenter.userName = userName;
                                    instanceInfo.vmwareVendor.virtualCenter.password = new byte[0];
                                }
                                else if (instanceInfo.vsInstanceType == VSVendor.VSAzure)
                                {
                                    instanceInfo.azure.credentials = new UserPassword();
                                    instanceInfo.azure.credentials.userName = userName;
                                    instanceInfo.azure.credentials.password = new byte[0];
                                }
                                else
                                {
                                    // Other vendors get an error reply with code 1. The rewrite
                                    // below still runs, but the non-null retVal stops creation, so
                                    // the error reply is returned.
                                    Logger.Write(Severity.Error, string.Format("Unsupported input xml passed to create a client with impersonation : {0} instance type unsupported.",
                                        instanceInfo.vsInstanceType));
                                    retVal = GetGenericCVGuiMsg(1, string.Format("Unsupported input xml passed to create a client with impersonation: {0} instance type unsupported.",
                                        instanceInfo.vsInstanceType));
                                }

                                // Replace the password with the readable pass word.
                                string requestObjXML = XmlManagedMsg.XMLEncoder.encode(requestObj);
                                // The request is encoded to XML. The value of the first password="
                                // attribute is cut out, the escaped plain password is inserted,
                                // and the XML is decoded into a new request. For example,
                                // password="xyz" with password p&q becomes password="p&amp;q".
                                // Only the first such attribute changes.
                                int idx = -1;
                                int posn = requestObjXML.IndexOf("password=\"");
                                if (posn != -1)
                                {
                                    // posn moves past the opening quote and idx is the closing
                                    // quote, so Remove drops exactly the old value.
                                    posn += "password=\"".Length;
                                    idx = requestObjXML.IndexOf("\"", posn);

                                    // Remove encrypted password 
                                    requestObjXML = requestObjXML.Remove(posn, idx - posn);

                                    // Insert readable text, escaped as the attribute's value
                                    requestObjXML = requestObjXML.Insert(posn, System.Security.SecurityElement.Escape(password));
                                    // requestObj now points to the decoded copy, and that copy is
                                    // what CreateVirtualClient receives.
                                    requestObj = XmlManagedMsg.XMLDecoder.ReadXml(requestObjXML, new CreatePseudoClientRequest()) as CreatePseudoClientRequest;
                                    // Logs only that credentials changed, never the values.
                                    Logger.Write(Severity.Debug, "Credentials were modified due to impersonation request.");
                                }
                                else
                                {
                                    // With no password attribute the request is not rewritten; an
                                    // error reply with code 1 is returned instead of creating the
                                    // client.
                                    Logger.Write(Severity.Error, "XML manipulation error property 'password' not found in the request.");
                                    retVal = GetGenericCVGuiMsg(1, "XML manipulation error property 'password' not found");
                                }
                            }
                            else
                            {
                                // Impersonation needs instance info; without it an error reply
                                // with code 1 ends the request.
                                Logger.Write(Severity.Error, "Unsupported input xml passed to create a client : virtualServerClientProperties.virtualServerInstanceInfo field expected to be exist.");
                                retVal = GetGenericCVGuiMsg(1, "Unsupported input xml passed to create a client : virtualServerClientProperties.virtualServerInstanceInfo field expected to be exist.");
                            }

                        }
                        // Stops after the first attribute of type 3001, so later attributes of
                        // that type are ignored.
                        break;
                    }
                }
            }
            // The client is created only when no impersonation step produced an error reply.
            if (retVal == null)
            {
                // CreateVirtualClient runs validation and creation, and may throw
                // HandlerException.
                retVal = CreateVirtualClient(requestObj);
            }
            return retVal;
        }

        /// <summary>
        /// Gets the host name from the database.
        /// </summary>
        /// <param name="instanceId"></param>
        /// <returns></returns>
        public string GetHostName(int instanceId)
        {
            // Get server name from the DB.
            string hostName = string.Empty;
            // Reads the instance's properties and returns the value of the first one named
            // "Virtual Server Host", ignoring case. It is the same lookup the Azure Stack branch
            // performs inline.
            List<VSInstanceProperty> props = GetService<IVirtualizationDbContext>().GetVSInstanceProperties(
            instanceId);

            // Check for Null 
            if (props == null)
            {
                // A null property list is reported as InternalServerError, naming the instance id.
                var err = string.Format("Retrieve instance information for instance {0} failed.", instanceId);
                throw new HandlerException(HttpStatusCode.InternalServerError, err);
            }

            foreach (var prop in props)
            {
                // The compare ignores case, and the first match wins.
                if (string.Compare(prop.PropertyName, "Virtual Server Host", true) == 0)
                {
                    hostName = prop.PropertyValue;
                    break;
                }
            }

            // Check if the hostname is blank or not
            if (hostName == string.Empty || hostName == null)
            {
                // No match, or an empty or null value, also throws, so this method never returns
                // an empty host name.
                var err = string.Format("Retrieve server information for instance {0} failed.", instanceId);
                throw new HandlerException(HttpStatusCode.InternalServerError, err);
            }

            // Always a non-empty string on return.
            return hostName;
        }

        /// <summary>
        /// Fill generic response.
        /// </summary>
        /// <param name="errorCode">Error code</param>
        /// <param name="errorMessage">error message</param>
        /// <returns>GALLANIX GUI message response structure</returns>
        public CVGuiMsg.GenericResp GetGenericCVGuiMsg(int errorCode, string errorMessage)
        {
            // Builds the GUI generic reply that CreateClient returns in place of a creation reply;
            // CreateClient always calls it with code 1.
            CVGuiMsg.GenericResp guiMsg = new CVGuiMsg.GenericResp();
            guiMsg.errorCode = errorCode;
            guiMsg.errorMessage = errorMessage;
            return guiMsg;
        }


    }
}
