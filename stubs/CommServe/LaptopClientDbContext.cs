// Stand-in for the CommServe database's laptop and device-list procedures (host): the laptop table,
// loaded from commserve.json's "laptops" and held in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.CommServe
{
    public partial class LaptopClientDbContext : ILaptopClientDbContext, ICVClientDbContext
    {
        /// <summary>The laptop table.</summary>
        public static List<AppMsg.LapTopClientInfo> Laptops { get; } = CommServ.Instance.Data<List<AppMsg.LapTopClientInfo>>("laptops") ?? new List<AppMsg.LapTopClientInfo>();

        /// <summary>
        /// The laptops owned by one of the given GUIDs (a user's and its groups', comma-separated),
        /// else by the request's user, of the request's client if it names one.
        /// </summary>
        public AppMsg.LapTopClientLstResp GetClientSummary(AppMsg.LapTopClientListReq req, string userGroupGuids)
        {
            var guids = (string.IsNullOrEmpty(userGroupGuids) ? req?.user?.userGUID ?? string.Empty : userGroupGuids)
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return List(l => (req?.client == null || req.client.clientId <= 0 || l.client?.clientId == req.client.clientId)
                && (guids.Length == 0 ? l.owners?.Any(o => req?.user != null && o.userId == req.user.userId) == true
                    : l.owners?.Any(o => guids.Contains(o.userGUID, StringComparer.OrdinalIgnoreCase)) == true));
        }

        public AppMsg.LapTopClientLstResp GetDeviceProperties(int userId, int clientId)
        {
            return List(l => l.client?.clientId == clientId && l.owners?.Any(o => o.userId == userId) == true);
        }

        public AppMsg.LaptopActivatedByUserOrUserGroupResp GetActivatedLaptops(int userId, int localeId, AppMsg.LaptopActivatedByUserOrUserGroupReq req)
        {
            return new AppMsg.LaptopActivatedByUserOrUserGroupResp
            {
                laptops = List(l => (req?.user != null && l.activatedByUser?.userId == req.user.userId)
                    || (req?.userGroup != null && l.activatedByUserGroup?.userGroupId == req.userGroup.userGroupId)).clientsFileSystem
            };
        }

        /// <summary>AppGetDeviceList: the devices of the user the request XML names.</summary>
        public AppMsg.LapTopClientLstResp AppGetDeviceList(string xmlRequest, ref int errorCode, ref string errorString)
        {
            try
            {
                var req = (AppMsg.LapTopClientListReq)XmlManagedMsg.XMLDecoder.ReadXml(xmlRequest, new AppMsg.LapTopClientListReq());
                return List(l => l.owners?.Any(o => req.user != null && o.userId == req.user.userId) == true
                    && (req.client == null || req.client.clientId <= 0 || l.client?.clientId == req.client.clientId));
            }
            catch (Exception e)
            {
                errorCode = 1;
                errorString = e.Message;
                return null;
            }
        }

        private static AppMsg.LapTopClientLstResp List(Func<AppMsg.LapTopClientInfo, bool> match)
        {
            lock (Laptops)
            {
                var laptops = Laptops.Where(match).ToList();
                return new AppMsg.LapTopClientLstResp { clientsFileSystem = laptops, filterQueryCount = laptops.Count };
            }
        }
    }
}
