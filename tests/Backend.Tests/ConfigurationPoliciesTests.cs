using System.Net;
using GALLANIX.WebServer.CommServe;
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
            Assert.Equal("mail-journal", (string)answer["policy"]["policyEntity"]["policyName"]);
        }

        [Theory]
        [InlineData("email", ConfigurationPolicyType.EMAIL, 137)]
        [InlineData("Windows", ConfigurationPolicyType.FILESYSTEM, 33)]
        [InlineData("LINUX", ConfigurationPolicyType.FILESYSTEM, 29)]
        [InlineData("other", ConfigurationPolicyType.EMAIL, 137)]
        public async Task SetConfigurationPolicyMapsThePolicyType(string policyType, ConfigurationPolicyType type, int appTypeId)
        {
            await Server.Ok("CVConfigurationPolicies/SetConfigurationPolicy", new { authorId = 1, localeId = 0, request = new { }, configurationId = 21, policyType });
            var policy = Server.LastRequest<SetConfigurationPolicyReq>().policy;
            Assert.Equal((type, appTypeId, 21), (policy.policyType, policy.agentType.appTypeId, policy.policyEntity.policyId));
        }

        [Theory]
        [InlineData(21, "email", ConfigurationPolicyType.EMAIL, ListPropertyLevels.VERYDETAIL | ListPropertyLevels.POLICY_ASSOCIATIONS)]
        [InlineData(0, "email", ConfigurationPolicyType.EMAIL, ListPropertyLevels.DETAIL)]
        [InlineData(0, "filesystem", ConfigurationPolicyType.FILESYSTEM, ListPropertyLevels.DETAIL)]
        [InlineData(0, "other", (ConfigurationPolicyType)0, ListPropertyLevels.DETAIL)]
        public async Task GetConfigurationPoliciesAsksByIdOrByType(int configurationId, string policyType, ConfigurationPolicyType type, ListPropertyLevels level)
        {
            var answer = await Server.Ok("CVConfigurationPolicies/GetConfigurationPolicies", new { authorId = 1, localeId = 0, configurationId, policyType });
            Assert.Equal("mailbox-archive", (string)answer["policies"][0]["policyEntity"]["policyName"]);
            var request = Server.LastRequest<GetConfigurationPolicyReq>();
            Assert.Equal((type, level), (request.policy.policyType, request.propertyLevel));
        }

        [Fact]
        public async Task DeleteConfigurationPolicySendsThePolicy()
        {
            await Server.Ok("CVConfigurationPolicies/DeleteConfigurationPolicy", new { authorId = 1, localeId = 0, configurationId = 21 });
            Assert.Equal(21, Server.LastRequest<DeleteConfigurationPolicyReq>().policyEntity.policyId);
        }

        [Fact]
        public async Task NonZeroTaskIdIsAHandlerException()
        {
            CommServ.Instance.SetRecord("IdaMsg.GenericResp", new GenericResp { errorCode = 44, errorMessage = "Policy in use" });
            CommServ.Instance.SetRecord("IdaMsg.ConfigurationPolicyResp", new ConfigurationPolicyResp { resp = new GenericResp { errorCode = 45, errorMessage = "Name taken" } });
            try
            {
                var (status, answer) = await Server.Call("CVConfigurationPolicies/DeleteConfigurationPolicy", new { authorId = 1, localeId = 0, configurationId = 21 });
                Assert.Equal((HttpStatusCode.InternalServerError, 44, "Policy in use"), (status, (int)answer["errorCode"], (string)answer["errorMessage"]));
                (status, answer) = await Server.Call("CVConfigurationPolicies/SetConfigurationPolicy", new { authorId = 1, localeId = 0, request = new { }, configurationId = 21 });
                Assert.Equal((HttpStatusCode.InternalServerError, 45, "Name taken"), (status, (int)answer["errorCode"], (string)answer["errorMessage"]));
            }
            finally
            {
                CommServ.Instance.SetRecord("IdaMsg.GenericResp", null);
                CommServ.Instance.SetRecord("IdaMsg.ConfigurationPolicyResp", null);
            }
        }
    }
}
