/*
 * Checks the index-cache browse client. A request that names a shared folder id has each path put
 * under /sh/<id>, is marked as a shared-folder browse and has its auth token emptied. A request
 * without one keeps its paths, its token and its null options. Browse takes the request and the
 * response list by ref, so each test reads the changed request as well as the responses, which
 * come back in request order.
 */
using databrowseMsg;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests
{
    public class IndexBrowseTests
    {
        /// <summary>
        /// A new client for each call, built from the test host's registered browse database
        /// context and logger.
        /// </summary>
        private static IdxBrowseClientCacheManagedEx Browser()
            => new IdxBrowseClientCacheManagedEx(Server.Services.GetRequiredService<IBrowseDBContext>(), Server.Services.GetRequiredService<ICVManagedLoggerService>());

        /// <summary>
        /// An id of 0 leaves advOptions null, which is how a request outside shared folders is
        /// made.
        /// </summary>
        private static BrowseRequest Request(uint sharedFolderId, params string[] paths) => new BrowseRequest
        {
            authToken = "browse-token",
            advOptions = sharedFolderId == 0 ? null : new BrowseAdvOptions { advConfig = new BrowseAdvConfig { sharedFolderInfo = new SharedFolderInfo { sharedFolderId = sharedFolderId } } },
            paths = paths.Select(p => new BrowsePath { path = p }).ToList()
        };

        /// <summary>
        /// A response whose entries are null reads as an empty array.
        /// </summary>
        private static string[] Entries(BrowseResponse response) => response.entries?.Select(e => e.path).ToArray() ?? new string[0];

        [Fact]
        public void BrowseOfASharedFolderListsItFromTheIndexCache()
        {
            var request = Request(7, "/docs");
            var list = new BrowseResponseList();
            Assert.Equal(0, Browser().Browse(1, ref request, ref list));

            Assert.Equal("/sh/7/docs", list.browseResponses.Single().path);
            Assert.Equal(new[] { "/sh/7/docs/plan.txt", "/sh/7/docs/notes" }, Entries(list.browseResponses[0]));
            Assert.True(request.options.sharedFolderBrowse);
            Assert.Equal("", request.authToken);
        }

        [Fact]
        public void EveryPathGetsTheSharedFolderPrefixOfTheFirst()
        {
            var request = Request(7, "/docs", "/img", "/docs/notes");
            var list = new BrowseResponseList();
            Assert.Equal(0, Browser().Browse(1, ref request, ref list));

            // All three paths take folder 7's prefix, including the nested /docs/notes.
            Assert.Equal(new[] { "/sh/7/docs", "/sh/7/img", "/sh/7/docs/notes" }, request.paths.Select(p => p.path));
            Assert.Equal(new[] { "/sh/7/img/logo.png" }, Entries(list.browseResponses[1]));
            Assert.Equal(new[] { "/sh/7/docs/notes/monday.txt" }, Entries(list.browseResponses[2]));
        }

        [Fact]
        public void ABrowseOutsideSharedFoldersKeepsItsPathsAndToken()
        {
            var request = Request(0, "/home/admin");
            var list = new BrowseResponseList();
            Assert.Equal(0, Browser().Browse(1, ref request, ref list));

            Assert.Equal(new[] { "/home/admin/todo.txt" }, Entries(list.browseResponses.Single()));
            Assert.Equal("browse-token", request.authToken);
            Assert.Null(request.options);
        }
    }
}
