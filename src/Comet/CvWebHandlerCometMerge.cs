using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Mvc;
using XmlManagedMsg;

namespace GALLANIX.WebServer.Handlers.Comet
{
    /// <summary>
    /// The query parameter names of a paged list: the first item and the number of items.
    /// </summary>
    public struct PageProp
    {
        public string start;
        public string end;
    }

    /// <summary>
    /// How an intercepted API's list answers are merged: the list property, the sort and paging
    /// query parameters and the count property.
    /// </summary>
    public struct ApiQueryParamName
    {
        public PageProp pageProp;
        public string sort;
        public string mergeListpropertyName;
        public bool isGenericOnlyApi;
        public string filterQueryCountString;
    }

    /// <summary>
    /// Merges the service commcells' answers to an intercepted API into the local result.
    /// </summary>
    public abstract class CvWebHandlerCometMerge : CVWebHandlerBase
    {
        protected IWebSessionInfoService websession;
        protected string requestid;

        /// <summary>The local result, replaced by the merged one.</summary>
        public ObjectResult mergedResultSet { get; set; }

        protected CvWebHandlerCometMerge(string requestId, IWebSessionInfoService websession)
        {
            this.requestid = requestId;
            this.websession = websession;
        }

        public virtual void MergeAndSort(object serviceCommcellResult)
        {
        }

        /// <summary>The answers of the service commcells that answered 200, read from their XML.</summary>
        protected IEnumerable<object> ServiceAnswers(object serviceCommcellResult)
        {
            return ((AppMsg.CometServiceCCWebOperationList)serviceCommcellResult).serviceCommcells
                .Where(x => x.httpStatusCode == 200 && x.response != null)
                .Select(x => XMLDecoder.ReadXml(x.response, null));
        }
    }

    /// <summary>
    /// Appends the list named by the API's mergeListpropertyName from each service answer of the
    /// local result's type, adds up its filterQueryCountString count, then sorts by the sort query
    /// parameter ("property" or "property:desc") and keeps the page its start and end query
    /// parameters name.
    /// </summary>
    class CvWebHandlerCometGenericObject : CvWebHandlerCometMerge
    {
        protected ApiQueryParamName queryParamName;

        public CvWebHandlerCometGenericObject(string requestId, IWebSessionInfoService websession, RestApiType apiInfo)
            : base(requestId, websession)
        {
            queryParamName = apiInfo._queryParamName;
        }

        public override void MergeAndSort(object serviceCommcellResult)
        {
            object local = mergedResultSet?.Value;
            var listProperty = local?.GetType().GetProperty(queryParamName.mergeListpropertyName ?? string.Empty);
            if (listProperty == null)
            {
                return;
            }
            var countProperty = local.GetType().GetProperty(queryParamName.filterQueryCountString ?? string.Empty);
            var list = (IList)listProperty.GetValue(local) ?? (IList)Activator.CreateInstance(listProperty.PropertyType);
            foreach (object answer in ServiceAnswers(serviceCommcellResult).Where(a => a.GetType() == local.GetType()))
            {
                foreach (object item in (IList)listProperty.GetValue(answer) ?? new List<object>())
                {
                    list.Add(item);
                }
                if (countProperty?.PropertyType == typeof(int))
                {
                    countProperty.SetValue(local, (int)countProperty.GetValue(local) + (int)countProperty.GetValue(answer));
                }
            }

            var query = HttpUtility.ParseQueryString(websession.QueryString ?? string.Empty);
            string[] sort = (query[queryParamName.sort ?? string.Empty] ?? string.Empty).Split(':');
            if (sort[0].Length > 0)
            {
                typeof(CometInterceptUtil).GetMethod("Sort").MakeGenericMethod(listProperty.PropertyType.GetGenericArguments()[0])
                    .Invoke(null, new object[] { list, sort[0], sort.Length < 2 || !sort[1].Equals("desc", StringComparison.OrdinalIgnoreCase) });
            }
            int.TryParse(query[queryParamName.pageProp.start ?? string.Empty], out int start);
            int limit = int.TryParse(query[queryParamName.pageProp.end ?? string.Empty], out int end) ? end : list.Count;
            var page = (IList)Activator.CreateInstance(listProperty.PropertyType);
            foreach (object item in list.Cast<object>().Skip(start).Take(limit))
            {
                page.Add(item);
            }
            listProperty.SetValue(local, page);
        }
    }

    /// <summary>
    /// The client list, merged as its API's settings say.
    /// </summary>
    class CVWebHandlerCometClientList : CvWebHandlerCometGenericObject
    {
        public CVWebHandlerCometClientList(string requestId, IWebSessionInfoService websession, RestApiType apiInfo)
            : base(requestId, websession, apiInfo)
        {
        }
    }

    /// <summary>
    /// Anomalous jobs: the service commcells' job lists appended, their totals added.
    /// </summary>
    class CvWebHandlerAnomalousJobs : CvWebHandlerCometGenericObject
    {
        public CvWebHandlerAnomalousJobs(string requestId, IWebSessionInfoService websession, RestApiType apiInfo)
            : base(requestId, websession, apiInfo)
        {
            queryParamName.mergeListpropertyName ??= "jobs";
            queryParamName.filterQueryCountString ??= "totalRecordsWithoutPaging";
        }
    }

    /// <summary>
    /// Client counts: each count of the service answers of the local result's type is added to
    /// the local one.
    /// </summary>
    class CvWebHandlerClientMerge : CvWebHandlerCometMerge
    {
        public CvWebHandlerClientMerge(string requestId, IWebSessionInfoService websession)
            : base(requestId, websession)
        {
        }

        public override void MergeAndSort(object serviceCommcellResult)
        {
            object local = mergedResultSet?.Value;
            if (local == null)
            {
                return;
            }
            var counts = local.GetType().GetProperties().Where(p => p.PropertyType == typeof(int) && p.CanWrite).ToList();
            foreach (object answer in ServiceAnswers(serviceCommcellResult).Where(a => a.GetType() == local.GetType()))
            {
                counts.ForEach(p => p.SetValue(local, (int)p.GetValue(local) + (int)p.GetValue(answer)));
            }
        }
    }
}
