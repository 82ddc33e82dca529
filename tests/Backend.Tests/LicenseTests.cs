/*
 * Checks that the license list reports consumed counts and that invoice generation answers billing
 * items only for the session user's data. The admin gets one 250.0 item for month 11, while the
 * tenant token for that month, or the admin for month 10, gets none.
 */
using Xunit;

namespace Backend.Tests
{
    public class LicenseTests
    {
        [Fact]
        public async Task GetLicenseListAnswersTheConsumedLicences()
        {
            var answer = await Server.Ok("CVWebHandlerLicense/GetLicenseList", new { request = new { }, userId = 1, localeId = 0 });
            Assert.Equal(3, (int)answer["licenses"][0]["consumed"]);
        }

        [Fact]
        public async Task GenerateInvoiceAnswersTheSessionUsersPeriodOnly()
        {
            var period = new { clientGroupId = 0, month = 11, year = 2026, quarter = 0, culture = "en", aggregatorId = 0, detailedReport = 0 };
            var invoice = await Server.Ok("CVWebHandlerLicense/GenerateInvoice", period);
            Assert.Equal(250.0, (double)invoice["billingItems"][0]["amount"]);

            Assert.Empty((await Server.Ok("CVWebHandlerLicense/GenerateInvoice", period, Server.TenantToken))["billingItems"]);
            Assert.Empty((await Server.Ok("CVWebHandlerLicense/GenerateInvoice", new { clientGroupId = 0, month = 10, year = 2026, quarter = 0, culture = "en", aggregatorId = 0, detailedReport = 0 }))["billingItems"]);
        }
    }
}
