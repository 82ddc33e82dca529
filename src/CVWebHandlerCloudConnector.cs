/*
 * Builds a cloud registration request for a CommCell and sends it through the base handler's
 * message processing. The database service supplies the CommCell's GUID, install time and brand
 * ids, and the caller supplies the email, password, registration flag and activation code. A
 * request is created and processed only when the database lookup succeeds; otherwise the failure
 * is logged and thrown.
 */
using System;
using System.Text;
using GALLANIX.WebServer.Services;
using EVGuiMsg;
using CvEntitiesMsg;

namespace GALLANIX.WebServer.Handlers
{
    public class CVWebHandlerCloudConnector : CVWebHandlerBase
    {
        public ProcessingInfoBase SetCloudRegistartion(int commCellId,string email, string password, bool regiser, int userId, int localeId, string activationCode)
        {
            SetRegistrationInfoReq req = null;
            ICVCloudConnectorDbContext db = GetService<ICVCloudConnectorDbContext>();
            string commCellGuid;
            string commCellInfo;
            int installTime;
            int majorBrandId;
            int miniBrandId;
            // The lookup returns its values through out parameters, and they are used only when it
            // reports true.
            if (db.GetCommCellInfoForRegistration(commCellId, out commCellGuid, out commCellInfo, out installTime, out majorBrandId, out miniBrandId) == true)
            {
                // Install time and brand ids are cast to uint for the message, and the password is
                // sent as its ASCII bytes.
                req = new SetRegistrationInfoReq
                {
                    commCell = new CommCellEntity
                    {                        
                        commCellId = commCellId
                    },
                    registrationInformation = new RegistrationInformation
                    {                       
                        ccguid = commCellGuid,
                        ccinstalltime = (uint)installTime,
                        majorbrandid = (uint)majorBrandId,
                        minibrandid = (uint)miniBrandId,                       
                        password = Encoding.ASCII.GetBytes(password),
                        emailAddress = email,
                        isRegistered = regiser,
                        activationCode = activationCode
                    }
                };
            }
            string log = string.Empty;
            string procFunc = "SetCloudRegistartion";

            // req is still null here only when the lookup returned false.
            if (req != null)
            {
                // The message runs under the current web session's user and locale, and its
                // processing result is returned unchanged.
                ProcessingInfoBase procInfo = ProcessMessage(req, useCurrentSessionUserInfo: true, callingUserId: base.WebSessionUser.userId, callingLocaleId: base.WebSessionLocale.localeId, processedFromFunctionName: "SetCloudRegistartion", processedFromLineNumber: 45);
                return procInfo;
             }
            else
            {
                // Handle error
                log = string.Format("Failure : EVGuiMsg.SetRegistrationInfoReq could not be processed. Database query failed.");
                Logger.Write(Severity.LOG_SEVERITY_ERROR, log, procFunc, 53);
                // The exception carries the same text that was logged.
                throw new Exception(log);
            }
            
        }
    }
}
