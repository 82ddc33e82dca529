/*
 * Builds the locale list for the API by sending a GetLocaleListReq through ProcessMessage for the
 * given user and locale, then turning each returned locale into a LocaleEntity. Language, country
 * and display text come from .NET CultureInfo and RegionInfo, and fixed labels override the
 * display text for some locale ids. Entries whose cvLocaleId was already added are dropped, so the
 * first occurrence wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using CvEntitiesMsg;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Logger and ProcessMessage come from CVWebHandlerBase.
    /// </summary>
    public class CVWebHandlerCommon : CVWebHandlerBase
    {

        /// <summary>
        /// Gets locale list filtering out duplicate locales.
        /// </summary>
        /// <returns>Response with list of locales</returns>
        public ApiMsg.GetLocalesResponse GetLocaleList(int userId, int localeId)
        {

            Logger.Write(GALLANIX.WebServer.Services.Severity.DEBUG, string.Format("Getting locales for userId {0} and localeId {1}", userId, localeId), "GetLocaleList");

            var req = new TMMsgMsg.GetLocaleListReq();
            // The userId and localeId are passed through with the request, and the method name is
            // used as the log context.
            var resp = this.ProcessMessage<TMMsgMsg.GetLocaleListResp>(req, true, userId, localeId, "GetLocaleList");

            var response = new ApiMsg.GetLocalesResponse();
            var locales = new List<LocaleEntity>();
            
            foreach (var locale in resp.localeList)
            {
                // 4 is Keys to enter display in English.
                if (locale.cvLocaleId == 4) continue;

                // Culture lookups need hyphens, so "en_US" becomes "en-US". The comparison below
                // still uses the raw displayLocaleName.
                string localeName = locale.displayLocaleName.Replace("_", "-");
                string locDisplayString = string.Empty;
                string country = string.Empty;
                string language = string.Empty;

                try
                {
                    var culture = CultureInfo.GetCultureInfo(localeName);
                    Logger.Write(GALLANIX.WebServer.Services.Severity.DEBUG, string.Format("{0} : {1} : {2} : {3} : {4} : {5}", culture.DisplayName, culture.EnglishName, culture.IetfLanguageTag, culture.LCID, culture.Name, culture.NativeName), "GetLocaleList");
                    // Language is set before RegionInfo is built. If RegionInfo throws, language
                    // keeps its value while country and the display string stay empty.
                    language = culture.EnglishName;


                    // A neutral culture such as "es" gives "EnglishName-NativeName" with no
                    // country. Plain "en" gives only the English name.
                    if (culture.IsNeutralCulture)
                    {
                        // locale.displayLocaleName will be "en" or "es" 
                        if (locale.displayLocaleName == "en")
                            locDisplayString = culture.EnglishName;
                        else
                            locDisplayString = culture.EnglishName + "-" + culture.NativeName;

                    }
                    else
                    {
                        // RegionInfo needs a specific culture name, which is why this path only
                        // runs for non-neutral cultures. For example, "fr-FR" gives the display
                        // string "EnglishName - NativeName" and the region's English name as the
                        // country.
                        var region = new RegionInfo(culture.Name);
                        locDisplayString = string.Format("{0} - {1}", culture.EnglishName, culture.NativeName);
                        country = region.EnglishName;
                    }
                }
                catch (Exception e)
                {
                    // A name the runtime cannot resolve is only logged. The entity is still added
                    // with empty fields unless a fixed label below applies.
                    Logger.Write(GALLANIX.WebServer.Services.Severity.DEBUG, string.Format("Cuture or Region could not be ascertained for cvLocaleId : {0} Error: {1}"
                        , locale.cvLocaleId, e.Message), "GetLocaleList");
                }

                // These fixed labels replace whatever display string culture data produced,
                // including empty strings left by a failed lookup.
                if (locale.cvLocaleId == 1)
                    locDisplayString = "Chinese (Simplified)";
                else if (locale.cvLocaleId == 3)
                    locDisplayString = "Spanish (Mexico)";
                else if (locale.cvLocaleId == 6)
                    locDisplayString = "French (France)";
                else if (locale.cvLocaleId == 8)
                    locDisplayString = "Spanish (Spain)";
                else if(locale.cvLocaleId == 13)
                    locDisplayString = "Chinese (Traditional)";

                var locEntity = new LocaleEntity();
                locEntity.language = language;
                locEntity.country = country;
                locEntity.displayString = locDisplayString;
                locEntity.locale = locale.locale;
                locEntity.localeName = locale.displayLocaleName;
                locEntity.LCID = (int)locale.LCID;
                locEntity.localeId = (int)locale.cvLocaleId;


                // trying to get rid of a weird bug of duplicate locales without supporting dlls.
                if (!locales.Any(loc => loc.localeId == locEntity.localeId))
                {
                    // The Any scan makes de-duplication linear per item, which is quadratic over
                    // the whole list.
                    locales.Add(locEntity);
                    Logger.Write(GALLANIX.WebServer.Services.Severity.DEBUG, string.Format("Added locale {0}", locEntity.displayString), "GetLocaleList");
                }
                else
                {
                    Logger.Write(GALLANIX.WebServer.Services.Severity.DEBUG, string.Format("locale {0} is already present", locEntity.displayString), "GetLocaleList");
                }


            }

            // The list keeps the order in which the server returned the locales.
            response.localeList = locales;
            return response;
        }
    }
}
