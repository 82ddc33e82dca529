using System.Collections.Generic;
using System.Linq;
using System.Net;
using AppMsg;
using CvEntitiesMsg;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVClient : CVWebHandlerBase
    {
        /// <summary>The agents that are the file system agent (Windows, Unix).</summary>
        private static readonly int[] FileSystemApplicationIds = { 33, 29 };

        /// <summary>The agent of virtualization clients' default subclient.</summary>
        private const int VirtualServerApplicationId = 106;

        /// <summary>
        /// Checks a software install request and gives its clients, once each: clients with an id,
        /// and new clients (id 0) by name, which need the request's client information to be made.
        /// </summary>
        private List<ClientEntity> ValidateRequestAndGetClientList(AddSoftwarePackageRequest request, int userId)
        {
            if (request == null || !(request.clients?.Count > 0))
            {
                throw new HandlerException(HttpStatusCode.BadRequest, (int)HttpStatusCode.BadRequest, "No clients to install software on.", null, nameof(ValidateRequestAndGetClientList));
            }

            var clients = new List<ClientEntity>();
            foreach (var client in request.clients)
            {
                if (client == null)
                {
                    continue;
                }
                if (client.clientId == 0)
                {
                    if (string.IsNullOrWhiteSpace(client.clientName) || request.clientInfo == null)
                    {
                        throw new HandlerException(HttpStatusCode.BadRequest, (int)HttpStatusCode.BadRequest, "A new client needs a name and client information.", null, nameof(ValidateRequestAndGetClientList));
                    }
                    if (clients.Exists(c => c.clientId == 0 && string.Equals(c.clientName, client.clientName, System.StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                }
                else if (clients.Exists(c => c.clientId == client.clientId))
                {
                    continue;
                }
                clients.Add(new ClientEntity { clientId = client.clientId, clientName = client.clientName });
            }
            Logger.Write(Severity.Debug, $"User [{userId}] installs software on [{clients.Count}] clients", nameof(ValidateRequestAndGetClientList));
            return clients;
        }

        /// <summary>
        /// Creates the new client of a software install as a pseudo client with the request's
        /// client information, and gives it with its id.
        /// </summary>
        private ClientEntity AddPseudoClient(PseudoClientsInfo clientInfo, ClientEntity client)
        {
            var request = new CreatePseudoClientRequest
            {
                entity = new GenericEntity { clientName = client.clientName },
                clientInfo = clientInfo
            };
            var result = CommServRef.HandleMessage(request, typeof(CreatePseudoClientResponse), WebSessionUser.userId, WebSessionLocale.localeId, nameof(AddPseudoClient));
            var created = (result.Item2 as CreatePseudoClientResponse)?.response;
            if (result.Item1 != 0 || created == null || created.errorCode != 0 || (created.entity?.clientId ?? 0) <= 0)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, created?.errorCode ?? result.Item1,
                    $"Failed to create client [{client.clientName}]: {created?.errorString}", null, nameof(AddPseudoClient));
            }
            Logger.Write(Severity.Info, $"Client [{created.entity.clientId}:{client.clientName}] created", nameof(AddPseudoClient));
            return new ClientEntity { clientId = created.entity.clientId, clientName = created.entity.clientName ?? client.clientName };
        }

        /// <summary>
        /// True when every client already has the file system agent, so the file system package
        /// need not be installed. Clients that have it get the request's agent information, when it
        /// carries some.
        /// </summary>
        private bool ProcessRequestForFSPackage(List<ClientEntity> clients, PseudoClientsInfo clientInfo)
        {
            if (clients.Count == 0)
            {
                return false;
            }

            var association = new Associations { entity = clients.Select(c => new GenericEntity { clientId = c.clientId }).ToList() };
            var request = GetClientPropertiesRequestObj(association, ListPropertyLevels.full, null, string.Join(",", FileSystemApplicationIds));
            var properties = ProcessMessage<GetClientPropertiesResponse>(request, true, WebSessionUser.userId, WebSessionLocale.localeId, nameof(ProcessRequestForFSPackage));

            bool allHaveFileSystem = true;
            foreach (var client in clients)
            {
                bool hasFileSystem = properties?.clientProperties?.Any(p => p.client?.clientId == client.clientId
                    && p.client.idaList?.Any(i => FileSystemApplicationIds.Contains(i.idaEntity?.applicationId ?? 0)) == true) == true;
                if (!hasFileSystem)
                {
                    allHaveFileSystem = false;
                    continue;
                }
                if (clientInfo?.isidaInfoSet == true)
                {
                    var update = new UpdatePseudoClientRequest { entity = new ClientEntity { clientId = client.clientId, clientName = client.clientName }, clientInfo = clientInfo };
                    _processResponse(CommServRef.HandleMessage(update, typeof(GenericResp), WebSessionUser.userId, WebSessionLocale.localeId, nameof(ProcessRequestForFSPackage)), nameof(ProcessRequestForFSPackage));
                }
            }
            return allHaveFileSystem;
        }

        /// <summary>The default subclient of a virtualization client, 0 when it has none.</summary>
        public int getDefaultSubclient(int clientId)
        {
            return GetService<ICVClientDbContext>().GetSubclientEntity(clientId, VirtualServerApplicationId)?.subclientId ?? 0;
        }
    }
}
