// Stand-in for the CommServe database's plan procedures (host): answers from the "planDatabase"
// section of commserve.json, and keeps the rules it is asked to make, and the plans the CommServe
// made, for as long as it runs.
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GALLANIX.WebServer.CommServe
{
    public class PlanEntityValueRecord
    {
        public int planId { get; set; }
        public ApiMsg.PlanEntities entity { get; set; }
        public string value { get; set; }
    }

    public class PlanSubclientRecord
    {
        public int planId { get; set; }
        public ApiMsg.PlanEntities entity { get; set; }
        public int subclientId { get; set; }
        public string subclientName { get; set; }
    }

    public class EdgeDriveSubclientPolicyRecord
    {
        public int planId { get; set; }
        public int clientId { get; set; }
        public int subclientPolicyId { get; set; }
    }

    public class StoragePoolRecord
    {
        public int storagePoolId { get; set; }
        public string storagePoolName { get; set; }
        public bool isDeduplicated { get; set; }
    }

    public class PlanDatabaseRecord
    {
        public uint oemId { get; set; }
        public List<ApiMsg.PlanInfo> plans { get; set; } = new List<ApiMsg.PlanInfo>();
        public List<PlanEntityValueRecord> entityValues { get; set; } = new List<PlanEntityValueRecord>();
        public List<PlanSubclientRecord> subclients { get; set; } = new List<PlanSubclientRecord>();
        public List<AppMsg.StoragePolicyInfoResp> storagePolicies { get; set; } = new List<AppMsg.StoragePolicyInfoResp>();
        public List<EdgeDriveSubclientPolicyRecord> edgeDriveSubclientPolicies { get; set; } = new List<EdgeDriveSubclientPolicyRecord>();
        public List<StoragePoolRecord> storagePools { get; set; } = new List<StoragePoolRecord>();
    }

    public class PlanDbContext : IPlanDbContext
    {
        private readonly PlanDatabaseRecord data = CommServ.Instance.Data<PlanDatabaseRecord>("planDatabase") ?? new PlanDatabaseRecord();
        private readonly Dictionary<int, List<ApiMsg.PlanRuleInfo>> storageRules = new Dictionary<int, List<ApiMsg.PlanRuleInfo>>();
        private readonly Dictionary<int, List<ApiMsg.PlanEntityRuleInfo>> entityRules = new Dictionary<int, List<ApiMsg.PlanEntityRuleInfo>>();
        private readonly HashSet<string> names = new HashSet<string>();
        private int lastRuleId = 1000;

        /// <summary>
        /// Copies only the fields a message holds: an empty field, or one whose is...Set flag is
        /// false, stays unset in the copy.
        /// </summary>
        private sealed class SetFieldsOnly : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var isSet = property.DeclaringType.GetProperty("is" + property.PropertyName + "Set");
                if (isSet != null && isSet.PropertyType == typeof(bool))
                {
                    property.ShouldSerialize = message => (bool)isSet.GetValue(message);
                }
                return property;
            }
        }

        private static readonly JsonSerializerSettings CopySettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, ContractResolver = new SetFieldsOnly() };

        /// <summary>A copy of a record; a field the record leaves unset stays unset in the copy.</summary>
        private static T Copy<T>(T value) => value == null ? default : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, CopySettings));

        /// <summary>The data's plans, and those the CommServe made (its plan creation answers) while it runs.</summary>
        private IEnumerable<ApiMsg.PlanInfo> Plans => data.plans.Concat(CommServ.Instance.Answered.Where(a => a.request is ApiMsg.CreatePlanReq)
            .Select(a => a.answer.ToObject<ApiMsg.CreatePlanResp>().plan).Where(p => p?.summary?.plan?.planId > 0));

        private ApiMsg.PlanInfo Plan(int planId) => Plans.FirstOrDefault(p => p.summary?.plan?.planId == planId);

        /// <summary>The plans derived from a plan, and theirs, at any depth.</summary>
        private IEnumerable<ApiMsg.PlanInfo> Derived(int planId)
        {
            foreach (var plan in Plans.Where(p => p.summary?.parent?.planId == planId && planId != 0))
            {
                yield return plan;
                foreach (var derived in Derived(plan.summary.plan.planId))
                {
                    yield return derived;
                }
            }
        }

        public ApiMsg.PlanInfo GetPlan(int planId, int userId, int localeId)
        {
            var plan = Copy(Plan(planId));
            if (plan != null)
            {
                var storageRules = GetPlanStorageRules(planId, userId, localeId);
                plan.storageRules = storageRules.isrulesSet ? storageRules : null;
                plan.entityRules = GetPlanEntityRules(planId, userId, localeId);
            }
            return plan;
        }

        public List<ApiMsg.PlanSummary> GetDerivedPlans(int planId, int userId, int localeId)
        {
            return Derived(planId).Select(p => Copy(p.summary)).ToList();
        }

        /// <summary>
        /// The plan's value of an entity: its own, else the one of the nearest base plan that
        /// holds one; the first item is the plan that holds it (0 for none).
        /// </summary>
        public (int sourcePlanId, ApiMsg.PlanEntities entity, int planId, int flags, string value) AppPlanGetEntityValueInfo(int planId, ApiMsg.PlanEntities entity)
        {
            for (var plan = Plan(planId); plan != null; plan = Plan(plan.summary.parent?.planId ?? 0))
            {
                var record = data.entityValues.FirstOrDefault(v => v.planId == plan.summary.plan.planId && v.entity == entity);
                if (record != null)
                {
                    return (record.planId, entity, planId, 0, record.value);
                }
            }
            return (0, entity, planId, 0, null);
        }

        /// <summary>The subclients of a plan's entity, and of the plans derived from it.</summary>
        public List<CvEntitiesMsg.SubClientEntity> GetPlansSubclients(int planId, ApiMsg.PlanEntities entity, int userId, int localeId)
        {
            var planIds = Derived(planId).Select(p => p.summary.plan.planId).Append(planId).ToHashSet();
            return data.subclients.Where(s => planIds.Contains(s.planId) && s.entity == entity)
                .Select(s => new CvEntitiesMsg.SubClientEntity { subclientId = s.subclientId, subclientName = s.subclientName }).ToList();
        }

        public ApiMsg.PlanRulesInfoResp GetPlanStorageRules(int planId, int userId, int localeId, bool withCopies = false)
        {
            var rules = (Plan(planId)?.storageRules?.rules ?? new List<ApiMsg.PlanRuleInfo>())
                .Concat(storageRules.TryGetValue(planId, out var made) ? made : new List<ApiMsg.PlanRuleInfo>()).Select(Copy).ToList();
            if (withCopies)
            {
                rules.ForEach(r => r.storage = GetStoragePolicyDetails(planId, r.storage?.storagePolicy?.storagePolicyId ?? 0) ?? r.storage);
            }
            var resp = new ApiMsg.PlanRulesInfoResp();
            if (rules.Count > 0)
            {
                resp.rules = rules;
            }
            return resp;
        }

        public AppMsg.StoragePolicyInfoResp GetStoragePolicyDetails(int planId, int storagePolicyId)
        {
            return Copy(data.storagePolicies.FirstOrDefault(s => s.storagePolicy?.storagePolicyId == storagePolicyId));
        }

        /// <summary>
        /// Makes a storage rule; a rule needs a storage policy that no other rule of the plan uses.
        /// </summary>
        public (int ruleId, ApiMsg.GenericResp error) CreatePlanStorageRule(int planId, ApiMsg.CreateUpdatePlanRuleReq request, int userId, int localeId)
        {
            int storagePolicyId = request.ruleInfo?.storage?.storagePolicy?.storagePolicyId ?? 0;
            if (storagePolicyId <= 0)
            {
                return (0, new ApiMsg.GenericResp { errorCode = 2, errorMessage = "The rule has no storage policy." });
            }
            if (GetPlanStorageRules(planId, userId, localeId).rules?.Any(r => r.storage?.storagePolicy?.storagePolicyId == storagePolicyId) == true)
            {
                return (0, new ApiMsg.GenericResp { errorCode = 3, errorMessage = $"Storage policy {storagePolicyId} is already used by a rule of the plan." });
            }
            var rule = Copy(request.ruleInfo);
            rule.rule = rule.rule ?? new CvEntitiesMsg.PlanRuleEntity();
            rule.rule.ruleId = ++lastRuleId;
            if (!storageRules.ContainsKey(planId))
            {
                storageRules[planId] = new List<ApiMsg.PlanRuleInfo>();
            }
            storageRules[planId].Add(rule);
            return (rule.rule.ruleId, new ApiMsg.GenericResp());
        }

        /// <summary>
        /// Makes an entity rule, or changes one the plan holds; a rule id the plan does not hold
        /// is refused.
        /// </summary>
        public ProcessingInfoBase CreateUpdatePlanEntityRule(int planId, ApiMsg.CreateUpdatePlanEntityRuleReq request, int userId, int localeId)
        {
            if (!entityRules.ContainsKey(planId))
            {
                entityRules[planId] = (Plan(planId)?.entityRules?.rules ?? new List<ApiMsg.PlanEntityRuleInfo>()).Select(Copy).ToList();
            }
            var rules = entityRules[planId];
            var rule = Copy(request.ruleInfo);
            int ruleId = rule?.rule?.ruleId ?? 0;
            if (ruleId > 0)
            {
                int index = rules.FindIndex(r => r.rule?.ruleId == ruleId);
                if (index < 0)
                {
                    return new ApiMsg.GenericResp { errorCode = 4, errorMessage = $"Rule {ruleId} does not exist." };
                }
                rules[index] = rule;
                return rule;
            }
            rule.rule = rule.rule ?? new CvEntitiesMsg.PlanRuleEntity();
            rule.rule.ruleId = ++lastRuleId;
            rules.Add(rule);
            return rule;
        }

        public ApiMsg.PlanEntityRulesInfoResp GetPlanEntityRules(int planId, int userId, int localeId)
        {
            var rules = entityRules.TryGetValue(planId, out var held) ? held : Plan(planId)?.entityRules?.rules ?? new List<ApiMsg.PlanEntityRuleInfo>();
            return new ApiMsg.PlanEntityRulesInfoResp { rules = rules.Select(Copy).ToList() };
        }

        public int DeletePlanEntityRules(ApiMsg.PlanEntityRulesInfoResp rules, int planId, int userId, int localeId, out string errorMessage)
        {
            var held = GetPlanEntityRules(planId, userId, localeId).rules;
            var missing = rules.rules.FirstOrDefault(r => held.All(h => h.rule?.ruleId != r.rule?.ruleId));
            if (missing != null)
            {
                errorMessage = $"Rule {missing.rule?.ruleId} does not exist.";
                return 4;
            }
            held.RemoveAll(h => rules.rules.Any(r => r.rule?.ruleId == h.rule?.ruleId));
            entityRules[planId] = held;
            errorMessage = string.Empty;
            return 0;
        }

        public uint GetOEMId()
        {
            return data.oemId;
        }

        public int GetEdgeDriveAssociatedSubclientPolicy(int planId, int clientId, int userId, int localeId)
        {
            return data.edgeDriveSubclientPolicies.FirstOrDefault(e => e.planId == planId && e.clientId == clientId)?.subclientPolicyId ?? 0;
        }

        /// <summary>The name, or with a number added when an entity already has it.</summary>
        public string GetUniqueNameForEntity(int planId, string name, CvEntitiesMsg.EntityType entityType, int userId, int localeId)
        {
            lock (names)
            {
                string unique = name;
                for (int i = 1; !names.Add($"{entityType}:{unique}"); i++)
                {
                    unique = $"{name} {i}";
                }
                return unique;
            }
        }

        /// <summary>
        /// The summaries of the plans asked for by id; without ids, those of the type and subtype
        /// asked for (ANY: all). count (when positive) plans from startIndex on.
        /// </summary>
        public ApiMsg.GetPlanSummaryResp AppPlanGetSummaryListV2(ApiMsg.PlanType planType, ApiMsg.PlanSubtype planSubtype, int userId, bool ownedOnly, bool withSummary, bool withParent, bool withDeleted, int startIndex, int count, int companyId, int localeId, List<int> planIds)
        {
            var plans = planIds != null && planIds.Count > 0
                ? Plans.Where(p => planIds.Contains(p.summary?.plan?.planId ?? 0))
                : Plans.Where(p => (planType == ApiMsg.PlanType.ANY || p.summary?.type == planType) && (planSubtype == ApiMsg.PlanSubtype.ANY || p.summary?.subtype == planSubtype));
            var summaries = plans.Select(p => Copy(p.summary)).Skip(startIndex);
            if (count > 0)
            {
                summaries = summaries.Take(count);
            }
            var resp = new ApiMsg.GetPlanSummaryResp();
            var list = summaries.ToList();
            if (list.Count > 0)
            {
                resp.plans = list;
            }
            return resp;
        }

        /// <summary>The storage pool of that id (else of that name, in any case), or null.</summary>
        public (int storagePoolId, string storagePoolName, bool isDeduplicated)? GetStoragePool(int storagePoolId, string storagePoolName)
        {
            var pool = storagePoolId > 0
                ? data.storagePools.FirstOrDefault(p => p.storagePoolId == storagePoolId)
                : string.IsNullOrEmpty(storagePoolName) ? null : data.storagePools.FirstOrDefault(p => string.Equals(p.storagePoolName, storagePoolName, System.StringComparison.OrdinalIgnoreCase));
            return pool == null ? null : (pool.storagePoolId, pool.storagePoolName, pool.isDeduplicated);
        }
    }
}
