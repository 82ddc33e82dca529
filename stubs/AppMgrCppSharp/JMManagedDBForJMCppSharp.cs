// Stand-in for the product's native job manager database access (AppMgrCppSharp): the job
// activity settings of commserve.json's "jobActivity" record.
using GALLANIX.WebServer.CommServe;

namespace AppMgrCppSharp
{
    public class JMManagedDBForJMCppSharp
    {
        private class JobActivity
        {
            public int activeStreams { get; set; }
            public int highWatermark { get; set; }
            public int controlEnabled { get; set; }
        }

        /// <summary>False when the settings cannot be read.</summary>
        public bool GetJobActivityLevelSettings(ref int activeStreams, ref int highWatermark, ref int jobActivityControlEnabled)
        {
            var settings = CommServ.Instance.Record<JobActivity>("jobActivity");
            if (settings == null)
            {
                return false;
            }
            activeStreams = settings.activeStreams;
            highWatermark = settings.highWatermark;
            jobActivityControlEnabled = settings.controlEnabled;
            return true;
        }
    }
}
