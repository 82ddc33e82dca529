/*
 * Tests the configuration policy endpoints. Each test posts through Server.Ok or Server.Call, then
 * checks the answer or the request the handler built, read back with Server.LastRequest. The
 * string policyType is mapped to a policy enum and an app type id, and a nonzero configurationId
 * selects a single policy. An unknown id is refused with HTTP 500 and errorCode 2.
 */
using System.Net;
using IdaMsg;
using Xunit;

namespace Backend.Tests
{
    public class ConfigurationPoliciesTests
    {
        [Fact]
        public async Task CreateConfigurationPoliciesSendsTheCallersRequest()
        {
            var answer = await Server.Ok("CVConfigurationPolicies/CreateConfigurationPolicies",
                new { authorId = 1, localeId = 0, request = new { policy = new { policyEntity = new { policyName = "mail-journal" } } } });
            // The answer echoes the policy name taken from the request body.
            Assert.Equal("mail-journal", (string)answer["policy"]["policyEntity"]["policyName"]);
        }

        [Theory]
        [InlineData("email", ConfigurationPolicyType.EMAIL, 137)]
        [InlineData("Windows", ConfigurationPolicyType.FILESYSTEM, 33)]
        [InlineData("LINUX", ConfigurationPolicyType.FILESYSTEM, 29)]
        [InlineData("other", ConfigurationPolicyType.EMAIL, 137)]
        public async Task SetConfigurationPolicyMapsThePolicyType(string policyType, ConfigurationPolicyType type, int appTypeId)
        {
            // The request object is empty, so the policy type, agent app type and policy id seen
            // below must come from policyType and configurationId. The rows show "email" and the
            // unknown "other" both mapping to EMAIL with app type 137, and "Windows" and "LINUX"
            // both mapping to FILESYSTEM, with app types 33 and 29.
            await Server.Ok("CVConfigurationPolicies/SetConfigurationPolicy", new { authorId = 1, localeId = 0, request = new { }, configurationId = 21, policyType });
            var policy = Server.LastRequest<SetConfigurationPolicyReq>().policy;
            Assert.Equal((type, appTypeId, 21), (policy.policyType, policy.agentType.appTypeId, policy.policyEntity.policyId));
        }

        [Theory]
        [InlineData(21, "email", ConfigurationPolicyType.EMAIL, ListPropertyLevels.VERYDETAIL | ListPropertyLevels.POLICY_ASSOCIATIONS, new[] { 21 })]
        [InlineData(22, "filesystem", ConfigurationPolicyType.EMAIL, ListPropertyLevels.VERYDETAIL | ListPropertyLevels.POLICY_ASSOCIATIONS, new[] { 22 })]
        [InlineData(0, "email", ConfigurationPolicyType.EMAIL, ListPropertyLevels.DETAIL, new[] { 21 })]
        [InlineData(0, "filesystem", ConfigurationPolicyType.FILESYSTEM, ListPropertyLevels.DETAIL, new[] { 22, 23 })]
        [InlineData(0, "other", (ConfigurationPolicyType)0, ListPropertyLevels.DETAIL, new[] { 21, 22, 23 })]
        public async Task GetConfigurationPoliciesAsksByIdOrByType(int configurationId, string policyType, ConfigurationPolicyType type, ListPropertyLevels level, int[] policyIds)
        {
            // A nonzero id wins over the type: id 22 with "filesystem" still sends EMAIL at
            // VERYDETAIL plus POLICY_ASSOCIATIONS. With id 0 the type filters at DETAIL, and
            // "other" sends type 0, which brings back all three policies.
            var answer = await Server.Ok("CVConfigurationPolicies/GetConfigurationPolicies", new { authorId = 1, localeId = 0, configurationId, policyType });
            Assert.Equal(policyIds, answer["policies"].Select(p => (int)p["policyEntity"]["policyId"]));
            var request = Server.LastRequest<GetConfigurationPolicyReq>();
            Assert.Equal((type, level), (request.policy.policyType, request.propertyLevel));
        }

        [Fact]
        public async Task DeleteConfigurationPolicySendsThePolicy()
        {
            await Server.Ok("CVConfigurationPolicies/DeleteConfigurationPolicy", new { authorId = 1, localeId = 0, configurationId = 21 });
            Assert.Equal(21, Server.LastRequest<DeleteConfigurationPolicyReq>().policyEntity.policyId);
        }

        [Theory]
        [InlineData("DeleteConfigurationPolicy", "The CommServe holds no configuration policy of that id")]
        [InlineData("SetConfigurationPolicy", "The CommServe holds no configuration policy of that id")]
        [InlineData("GetConfigurationPolicies", "Get configuration policy request processing failed")]
        public async Task AnUnknownPolicyIsRefused(string method, string message)
        {
            // For id 9999, Delete and Set report that the policy is unknown, while Get reports a
            // processing failure. All three return HTTP 500 with errorCode 2.
            var (status, answer) = await Server.Call("CVConfigurationPolicies/" + method, new { authorId = 1, localeId = 0, request = new { }, configurationId = 9999 });
            Assert.Equal((HttpStatusCode.InternalServerError, 2, message), (status, (int)answer["errorCode"], (string)answer["errorMessage"]));
        }
    }
}
