using Xunit;

namespace Backend.Tests
{
    public class LocaleTests
    {
        [Fact]
        public async Task GetLocaleListAnswersOneEntryPerLocaleWithoutLocaleFour()
        {
            var answer = await Server.Ok("CVWebHandlerCommon/GetLocaleList", new { userId = 1, localeId = 0 });
            Assert.Equal(new[] { 0, 2, 8, 21 }, answer["localeList"].Select(l => (int)l["localeId"]));
        }

        [Fact]
        public async Task LocaleRulesNameCultureRegionAndFixedLabels()
        {
            var locales = (await Server.Ok("CVWebHandlerCommon/GetLocaleList", new { userId = 1, localeId = 0 }))["localeList"]
                .ToDictionary(l => (int)l["localeId"]);

            // A neutral culture has no country; "en" shows its English name alone.
            Assert.Equal(("English", "", "English"), ((string)locales[0]["language"], (string)locales[0]["country"], (string)locales[0]["displayString"]));
            // A specific culture joins its names with " - " and has its region's country; the
            // first entry of a locale id is kept (de_DE, not the later de_AT).
            Assert.Equal("German (Germany) - Deutsch (Deutschland)", (string)locales[2]["displayString"]);
            Assert.Equal("Germany", (string)locales[2]["country"]);
            Assert.Equal("de_DE", (string)locales[2]["localeName"]);
            // A fixed label replaces what the culture gave.
            Assert.Equal("Spanish", (string)locales[8]["language"]);
            Assert.Equal("Spanish (Spain)", (string)locales[8]["displayString"]);
            // An unknown name is still listed, with nothing from a culture.
            Assert.Equal(("", ""), ((string)locales[21]["language"], (string)locales[21]["displayString"]));
        }
    }
}
