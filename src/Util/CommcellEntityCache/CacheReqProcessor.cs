using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace GALLANIX.Util.CommcellEntityCache
{
    /// <summary>
    /// The kinds of entity lists the cache holds.
    /// </summary>
    public enum CacheType
    {
        eLaptopClient = 1,
        Client = 2,
        ADVANCED_SEARCH = 3,
        ADVSEARCH_ARCHIVE = 4,
        ADVSEARCH_EPIC_CLIENT = 5,
        ADVSEARCH_MEDIAAGENT = 6,
        ADVSEARCH_CLIENTGROUP = 7
    }

    /// <summary>
    /// The web server's in-memory cache of CommCell entities: each user's list of a kind is read
    /// from the CommServe once, then list requests are answered from it (filtered, sorted, paged),
    /// until an entity operation purges the lists that hold the entities it names (an added entity
    /// purges every list of the given kinds, as any of them may now hold it). Client lists hold
    /// each client as {"clientProperties": ...}, so filters name paths from there.
    /// </summary>
    public class CacheReqProcessor
    {
        public static CacheReqProcessor Instance { get; } = new CacheReqProcessor();

        /// <summary>Where a cached entity names its client.</summary>
        private const string ClientIdPath = "client.clientId";

        /// <summary>Where a cached client list entry names its client.</summary>
        private const string ClientPropertiesIdPath = "clientProperties.client.clientId";

        private readonly Dictionary<(CacheType, int), List<JObject>> lists = new Dictionary<(CacheType, int), List<JObject>>();

        /// <summary>
        /// Answers a list request of the user from the cache, reading the list first if it is not
        /// held; null when the list cannot be read.
        /// </summary>
        public object ProcessGETEntityReq(CacheType cacheType, int userId, ApiMsg.CommcellEntityListReq req)
        {
            List<JObject> entities;
            lock (lists)
            {
                if (!lists.TryGetValue((cacheType, userId), out entities))
                {
                    IEnumerable loaded = Load(cacheType, userId);
                    if (loaded == null)
                    {
                        return null;
                    }
                    entities = loaded.Cast<object>().Select(e => IsClientList(cacheType) ? new JObject(new JProperty("clientProperties", JObject.FromObject(e))) : JObject.FromObject(e)).ToList();
                    lists[(cacheType, userId)] = entities;
                }
            }

            IEnumerable<JObject> found = entities.Where(e => req?.rowFilter?.attrFilter == null || req.rowFilter.attrFilter.All(f => Matches(e, f)));
            if (!string.IsNullOrEmpty(req?.sort?.attrPath))
            {
                found = req.sort.descending ? found.OrderByDescending(e => SortKey(e, req.sort.attrPath), KeyComparer.Instance)
                    : found.OrderBy(e => SortKey(e, req.sort.attrPath), KeyComparer.Instance);
            }
            var matching = found.ToList();
            var page = matching.Skip(req?.paging?.start ?? 0).Take(req?.paging == null || req.paging.limit <= 0 ? matching.Count : req.paging.limit);
            return Answer(cacheType, page, matching.Count);
        }

        /// <summary>
        /// Takes note of an operation on entities: a purge drops every cached list (of the given
        /// kinds, else of all) that holds one of the entities' clients, so it is read again.
        /// </summary>
        public void ProcessEntityOperation(int userId, CommonMsg.OperationType operation, List<CvEntitiesMsg.GenericEntity> entities, List<CacheType> cacheTypes = null)
        {
            if ((operation != CommonMsg.OperationType.ePurge && operation != CommonMsg.OperationType.ADD_OPERATION) || entities == null)
            {
                return;
            }
            var clientIds = entities.Select(e => (e.clientId > 0 ? e.clientId : e.entityId).ToString(CultureInfo.InvariantCulture)).ToList();
            lock (lists)
            {
                foreach (var key in lists.Keys.ToList())
                {
                    if ((cacheTypes == null || cacheTypes.Contains(key.Item1))
                        && (operation == CommonMsg.OperationType.ADD_OPERATION
                            || lists[key].Any(e => Values(e, ClientIdPath).Concat(Values(e, ClientPropertiesIdPath)).Any(clientIds.Contains))))
                    {
                        lists.Remove(key);
                    }
                }
            }
        }

        /// <summary>The user's entities of that kind, from the CommServe; null on failure.</summary>
        private static IEnumerable Load(CacheType cacheType, int userId)
        {
            switch (cacheType)
            {
                case CacheType.eLaptopClient:
                    int errorCode = 0;
                    string errorString = string.Empty;
                    var request = new AppMsg.LapTopClientListReq { user = new CvEntitiesMsg.UserEntity { userId = userId } };
                    return CVWebHandlerBase.HostServices.GetRequiredService<ICVClientDbContext>()
                        .AppGetDeviceList(XmlManagedMsg.XMLEncoder.encode(request), ref errorCode, ref errorString)?.clientsFileSystem;
                case CacheType.ADVSEARCH_CLIENTGROUP:
                    return (CVWebHandlerBase.HostServices.GetRequiredService<CommServ>().HandleMessage(new AppMsg.GetServerListReq(), typeof(AppMsg.GetServerListResp), userId, 0).response as AppMsg.GetServerListResp)?.groups;
                case CacheType.Client:
                case CacheType.ADVANCED_SEARCH:
                case CacheType.ADVSEARCH_ARCHIVE:
                case CacheType.ADVSEARCH_EPIC_CLIENT:
                case CacheType.ADVSEARCH_MEDIAAGENT:
                    var clientsRequest = new AppMsg.GetClientPropertiesRequest
                    {
                        filterOptions = new AppMsg.ListOptions
                        {
                            getArchiverClients = cacheType == CacheType.ADVSEARCH_ARCHIVE,
                            epicClientFilter = cacheType == CacheType.ADVSEARCH_EPIC_CLIENT ? AppMsg.EpicClientFilter.epicClients : AppMsg.EpicClientFilter.allClients,
                            ChildrenEntity = cacheType == CacheType.ADVSEARCH_MEDIAAGENT ? new List<CvEntitiesMsg.GenericEntity> { new CvEntitiesMsg.GenericEntity { appGroupId = MediaAgentAppGroupId } } : null
                        }
                    };
                    return (CVWebHandlerBase.HostServices.GetRequiredService<CommServ>().HandleMessage(clientsRequest, typeof(AppMsg.GetClientPropertiesResponse), userId, 0).response as AppMsg.GetClientPropertiesResponse)?.clientProperties;
                default:
                    return null;
            }
        }

        /// <summary>The agent group of media agents.</summary>
        private const int MediaAgentAppGroupId = 35;

        private static bool IsClientList(CacheType cacheType)
        {
            return cacheType != CacheType.eLaptopClient && cacheType != CacheType.ADVSEARCH_CLIENTGROUP;
        }

        private static object Answer(CacheType cacheType, IEnumerable<JObject> page, int count)
        {
            switch (cacheType)
            {
                case CacheType.eLaptopClient:
                    return new AppMsg.LapTopClientLstResp { clientsFileSystem = page.Select(e => e.ToObject<AppMsg.LapTopClientInfo>()).ToList(), filterQueryCount = count };
                case CacheType.ADVSEARCH_CLIENTGROUP:
                    return new AppMsg.GetServerListResp { groups = page.Select(e => e.ToObject<CvEntitiesMsg.ClientGroupEntity>()).ToList() };
                default:
                    return new AppMsg.GetClientPropertiesResponse { clientProperties = page.Select(e => e["clientProperties"].ToObject<AppMsg.ClientProperties>()).ToList() };
            }
        }

        private static bool Matches(JObject entity, ApiMsg.CommcellEntityAttributeFilter filter)
        {
            var wanted = filter.filterValue ?? new List<string>();
            var values = Values(entity, filter.attrPath);
            switch (filter.filterOp)
            {
                case ApiMsg.FilterOperator.EQ:
                    return wanted.Count > 0 && values.Any(v => string.Equals(v, wanted[0], StringComparison.OrdinalIgnoreCase));
                case ApiMsg.FilterOperator.OR:
                    return values.Any(v => wanted.Contains(v, StringComparer.OrdinalIgnoreCase));
                case ApiMsg.FilterOperator.CONTAINS:
                    return values.Any(v => wanted.Any(w => v.Contains(w, StringComparison.OrdinalIgnoreCase)));
                default:
                    return false;
            }
        }

        /// <summary>The values at a dotted path of the entity, through lists, as text.</summary>
        private static List<string> Values(JToken entity, string attrPath)
        {
            IEnumerable<JToken> tokens = new[] { entity };
            foreach (string name in (attrPath ?? string.Empty).Split('.', StringSplitOptions.RemoveEmptyEntries))
            {
                tokens = tokens.SelectMany(t => t is JArray array ? array.Children() : (IEnumerable<JToken>)new[] { t })
                    .Select(t => (t as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase))
                    .Where(t => t != null);
            }
            return tokens.SelectMany(t => t is JArray array ? array.Children() : (IEnumerable<JToken>)new[] { t })
                .OfType<JValue>().Where(v => v.Value != null).Select(v => Convert.ToString(v.Value, CultureInfo.InvariantCulture)).ToList();
        }

        private static string SortKey(JObject entity, string attrPath)
        {
            return Values(entity, attrPath).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>Numbers by value, other text without regard to case.</summary>
        private class KeyComparer : IComparer<string>
        {
            public static readonly KeyComparer Instance = new KeyComparer();

            public int Compare(string x, string y)
            {
                if (double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out double a) && double.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out double b))
                {
                    return a.CompareTo(b);
                }
                return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
