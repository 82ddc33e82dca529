/*
 * Converts a typed browse request to XML, calls the base class Browse with it, and decodes the XML
 * response into a typed response list. For a shared-folder browse it first rebuilds the request
 * through the browse DB context and rewrites the extra paths to match it. Each call logs its
 * timing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppMgrCppSharp;
using databrowseMsg;
using System.Xml.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public class IdxBrowseClientCacheManagedEx : IdxBrowseClientCacheCppSharp
    {
        private IBrowseDBContext browseDB;
        private ICVManagedLoggerService logger;


        /// <summary>
        /// Init
        /// </summary>
        /// <param name="browseDBContext"></param>
        /// <param name="loggerService"></param>
        public IdxBrowseClientCacheManagedEx(IBrowseDBContext browseDBContext, ICVManagedLoggerService loggerService)
        {
            browseDB = browseDBContext;
            logger = loggerService;
        }

        /// <summary>
        /// Browse interface
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="browseRequest"></param>
        /// <param name="browseResponseList"></param>
        /// <returns></returns>
        public int Browse(int userId, ref BrowseRequest browseRequest, ref databrowseMsg.BrowseResponseList browseResponseList)
        {
            int errorCode = 0;
            uint appFolderId = 0;
            string browseRequestString = string.Empty, browseResponseString = string.Empty;

            // A null request returns -1 without calling the base browse and leaves the response
            // list untouched.
            if (browseRequest == null)
            {
                logger.Write(Severity.Exception, string.Format("Request is null."), GetType().Name + ".Browse", 1398);
                return -1;
            }

            // A shared folder is used only when the whole options chain is present; an id of 0 is
            // treated as no shared folder.
            if (browseRequest.advOptions != null && browseRequest.advOptions.advConfig != null && browseRequest.advOptions.advConfig.sharedFolderInfo != null)
            {
                appFolderId = browseRequest.advOptions.advConfig.sharedFolderInfo.sharedFolderId;

                if (browseRequest.options == null)
                    browseRequest.options = new BrowseOptions();

                browseRequest.options.sharedFolderBrowse = true;
                browseRequest.authToken = "";
            }

            if (appFolderId != 0)
            {
                logger.Write(Severity.Verbose, string.Format("Doing browse for share folder id [{0}].", appFolderId), GetType().Name + ".Browse", 1413);
                List<BrowsePath> browsePaths = browseRequest.paths.ToList<BrowsePath>();
                int countPaths = browseRequest.paths.Count;
                bool isMorethan1Path = countPaths > 1;
                // Only the first path goes into the rebuilt request; the full list is kept in
                // browsePaths to be added back afterwards.
                if (isMorethan1Path) browseRequest.paths.RemoveRange(1, browseRequest.paths.Count - 1);
                string requestString = XmlManagedMsg.XMLEncoder.encode(browseRequest);
                XElement requestXml = XElement.Parse(requestString);
                // Because browseRequest is passed by ref, the caller sees the rebuilt request.
                browseRequest = browseDB.CreateBrowseRequest(userId, requestXml);
                if (isMorethan1Path)
                {
                    // The rebuilt first path minus the original one gives a prefix, for example
                    // "/root/a" minus "/a" gives "/root", so "/b" becomes "/root/b"; Replace
                    // removes every occurrence of the original path.
                    string tempStr = browseRequest.paths[0].path.Replace(browsePaths[0].path, "");
                    for (int i = 1; i < countPaths; i++)
                        browseRequest.paths.Add(new BrowsePath() { path = tempStr + browsePaths[i].path});
                }

                browseRequestString = XmlManagedMsg.XMLEncoder.encode(browseRequest);

                logger.Write(Severity.Verbose, string.Format("AppSharingCreateBrowseRequest [{0}].", browseRequestString), GetType().Name + ".Browse", 1433);
            }
            else
            {
                browseRequestString = XmlManagedMsg.XMLEncoder.encode(browseRequest);
            }

            DateTime startTime = DateTime.Now;
            // The base call fills the response XML through its ref argument and returns the error
            // code passed back to the caller.
            errorCode = base.Browse(browseRequestString, ref browseResponseString);
            DateTime endTime = DateTime.Now;

            logger.Write(Severity.Debug, string.Format("Browse time from [{0}] to [{1}]. Total processing time :[{2}]ms", startTime, endTime, (endTime - startTime).TotalMilliseconds), GetType().Name + ".Browse", 1446);

            // An empty response leaves the caller's list as it was, and the error code is returned
            // either way.
            if (!string.IsNullOrEmpty(browseResponseString))
            {
                browseResponseList = new BrowseResponseList();
                XmlManagedMsg.XMLDecoder.ReadXml(browseResponseString, browseResponseList);
            }

            return errorCode;
        }
    }
}
