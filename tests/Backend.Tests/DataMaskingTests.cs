/*
 * Tests the data masking policy endpoints by posting through Server.Ok, then checking both the
 * policies answered and the request the handler sent on.
 */
using Xunit;

namespace Backend.Tests
{
    public class DataMaskingTests
    {
        [Fact]
        public async Task DataMaskingPolicyOpAnswersTheResult()
        {
            // The request's policy id of 2 is passed through unchanged, and a successful call
            // answers errorCode 0.
            var answer = await Server.Ok("CVDataMaskingPolicies/DataMaskingPolicyOp", new { request = new { policy = new { policyId = 2 } }, userId = 1, localeId = 0 });
            Assert.Equal(0, (int)answer["errorCode"]);
            Assert.Equal(2, Server.LastRequest<AppMsg.DataMaskingPolicyOpReq>().policy.policyId);
        }

        [Theory]
        [InlineData("GetDataMaskingPolicies", null, null, 0, 0, new[] { 1, 2, 3 })]
        [InlineData("GetDataMaskingPoliciesByInstance", 4, null, 4, 0, new[] { 1, 2 })]
        [InlineData("GetDataMaskingPoliciesByInstance", 6, null, 6, 0, new[] { 3 })]
        [InlineData("GetDataMaskingPoliciesByInstance", 9, null, 9, 0, new int[0])]
        [InlineData("GetDataMaskingPolicyDetails", null, 2, 0, 2, new[] { 2 })]
        [InlineData("GetDataMaskingPolicyDetails", null, 3, 0, 3, new[] { 3 })]
        [InlineData("GetDataMaskingPolicyDetails", null, 77, 0, 77, new int[0])]
        [InlineData("GetDataMaskingPolicyDetails", 4, 2, 4, 2, new[] { 2 })]
        [InlineData("GetDataMaskingPolicyDetails", 4, 3, 4, 3, new int[0])]
        public async Task GetPoliciesAsksForTheInstanceAndPolicy(string method, int? instanceId, int? policyId, int sentInstance, int sentPolicy, int[] policyIds)
        {
            // Only ids that are set go into the body, so the rows without one show that 0 is sent
            // on by default.
            var body = new Dictionary<string, object> { ["userId"] = 1, ["localeId"] = 0 };
            if (instanceId.HasValue) body["instanceId"] = instanceId;
            if (policyId.HasValue) body["policyId"] = policyId;
            var answer = await Server.Ok("CVDataMaskingPolicies/" + method, body);
            // Instance 4 holds policies 1 and 2, and instance 6 holds policy 3. Asking for policy
            // 3 in instance 4 returns nothing, so both filters apply together.
            Assert.Equal(policyIds, answer["policies"].Select(p => (int)p["policyId"]));
            var request = Server.LastRequest<AppMsg.GetDataMaskingPoliciesReq>();
            Assert.Equal((sentInstance, sentPolicy), (request.association.instanceId, request.policy.policyId));
        }
    }
}
