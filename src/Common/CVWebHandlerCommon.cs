/*
 * Provides shared helpers for the web handlers and the multi-commcell "Comet" merge layer. Util
 * covers several jobs: looking up users through ProcessMessage, encrypting and decrypting
 * passwords through native wrappers, turning named date ranges into epoch seconds, reading paging
 * and sorting request headers, reading and writing platform settings, and hashing. The Comet
 * namespace keeps a fixed static set of intercepted REST calls, each keyed by "METHOD:path" and
 * carrying merge, paging and sort settings. CometInterceptApiList finds a registered entry, and
 * CometInterceptMergeFactory uses that entry and the session's method and URI to pick a merge
 * handler. CometInterceptUtil sorts merged lists by a dotted property path using reflection.
 * CvWebHandlerAnomalyCount adds the anomaly counts from the local commcell and every service
 * commcell into one response.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;


namespace GALLANIX.WebServer.Handlers.Common
{
    using AppMgrCppSharp;
    using AppMsg;
    using CvEntitiesMsg;
    using GALLANIX.WebServer.Services;
    using System.Security.Cryptography;
    using QSDKApiCsWrapper.QSDKApi;
    using XmlManagedMsg;
    using System.ComponentModel;

    /// <summary>
    /// Instance members call ProcessMessage, GetService, Logger and WebSessionUser, which this
    /// class inherits from CVWebHandlerBase, so they need a live handler instance. The static
    /// members have no such need and can be called from anywhere.
    /// </summary>
    public class Util : CVWebHandlerBase
    {
        /// <summary>
        /// Returns null both when the lookup fails and when the first returned user carries no
        /// userEntity, so callers cannot tell these two cases apart.
        /// </summary>
        public UserEntity GetUserEntity(int userId)
        {
            UserInfo userInfo = GetUserInfo(userId);
            return userInfo?.userEntity;
        }

        public UserInfo GetUserInfo(int userId)
        {
            string errorMessage = string.Empty;
            UserInfo userInfo = null;
            // The level flags are OR-ed together so that one round trip asks for the summary, user
            // properties, security associations, parent and user group associations at once.
            GetUserPropertiesRequest request = new GetUserPropertiesRequest
            {
                level = ListPropertyLevels.SUMMARY |
                        ListPropertyLevels.USER_PROPERTIES |
                        ListPropertyLevels.SUMMARY_SECURITY_ASSOCIATIONS |
                        ListPropertyLevels.SUMMARY_PARENT |
                        ListPropertyLevels.SUMMARY_USERGROUP_ASSOCIATIONS,
                user = new UserEntity { userId = userId }
            };
            var response = ProcessMessage<GetUserPropertiesResponse>(request, true, userId);

            // Only the first user in the response is used. A null response, a null users list and
            // an empty list all end at the warning and a null return.
            if (response?.users?.FirstOrDefault() != null)
            {
                userInfo = response.users[0];
            }
            else
            {
                // The request is XML-encoded into the log so the user id and levels that were
                // asked for can be seen. errorMessage is never assigned in this method, so it
                // shows as empty.
                Logger.Write(Services.Severity.Warning, $"Error : Failed to get user info [{userId}] with Xml request [{XMLEncoder.encode(request)}] with error [{errorMessage}].");
            }
            return userInfo;
        }
        /// <summary>
        /// Null or empty input logs a warning and returns null without calling the native
        /// decryption.
        /// </summary>
        public string GetDecryptedPassword(string serviceEncryptedPassword)
        {
            if (string.IsNullOrEmpty(serviceEncryptedPassword))
            {
                string operation = "Input is blank.";
                Logger.Write(Services.Severity.Warning, operation);
                return null;
            }

            // The native call fills a buffer with a capacity of 1024 characters. That capacity is
            // passed by reference as the size, so the wrapper knows the limit and may write a size
            // back.
            StringBuilder plainPassword = new StringBuilder(1024);
            int plainPasswordSize = plainPassword.Capacity;
            int retVal = -1;
            retVal = QsdkApiWrapper.QDecryptPasswordAnsi(serviceEncryptedPassword, plainPassword, ref plainPasswordSize);
            // Any nonzero return code from the native decryption counts as failure and yields
            // null, and nothing is logged on this path.
            if (retVal != 0)
            {
                return null;
            }

            return plainPassword.ToString();
        }

        /// <summary>
        /// Decodes the bytes as UTF-8, with a null buffer treated as an empty password, and hands
        /// the text to the string overload. The encrypted text is then encoded back to UTF-8 bytes.
        /// The method returns false and leaves encPwdBuff null when the string overload reports
        /// false or produces blank or whitespace text.
        /// </summary>
        public static bool EncryptPasswordForDBStorage(byte[] plainPwdBuff, out byte[] encPwdBuff)
        {
            encPwdBuff = null;
            string encPwd = string.Empty;
            string strPlainPwd = string.Empty;

            // Convert password to string
            if (plainPwdBuff != null)
                strPlainPwd = Encoding.UTF8.GetString(plainPwdBuff);

            if (!EncryptPasswordForDBStorage(strPlainPwd, out encPwd)
                || string.IsNullOrWhiteSpace(encPwd) == true)
            {
                return false;
            }

            encPwdBuff = Encoding.UTF8.GetBytes(encPwd);

            return true;
        }

        /// <summary>
        /// A null password is encrypted as an empty string. encPwd is preset to empty before the
        /// native call. The method reports success when encryptStrong returns any nonzero value.
        /// </summary>
        public static bool EncryptPasswordForDBStorage(string plainPwd, out string encPwd)
        {
            if (plainPwd == null) plainPwd = string.Empty;
            encPwd = string.Empty;
            CVPasswordCppSharp pwdEncryption = new CVPasswordCppSharp(false);
            int retVal = pwdEncryption.encryptStrong(plainPwd, ref encPwd);
            return retVal != 0;
        }




        /// <summary>
        /// Steps back to the most recent startOfWeek and drops the time of day. Example with Monday
        /// as the start: a Sunday gives DayOfWeek 0 minus 1 = -1, plus 7 = 6, so six days back to
        /// the Monday before. A Monday gives diff 0 and returns the same day at midnight.
        /// </summary>
        public static DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek)
        {
            int diff = dt.DayOfWeek - startOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }

            return dt.AddDays(-1 * diff).Date;
        }

        /// <summary>
        /// Returns the start of a named range as Unix seconds, beginning from local midnight today.
        /// The names are matched case-sensitively, and an unknown or null name returns 0. Every
        /// branch except Today and Yesterday builds its start from the first day of a week, month
        /// or year.
        /// </summary>
        public static long getFromTime(string type)
        {
            DateTime datetime;
            datetime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, DateTimeKind.Local);
            // UtcNow minus Now gives the local offset with its sign flipped. For example, in UTC+2
            // it is -7200. GetUnixTime counts local wall-clock time as if it were UTC, and adding
            // this offset turns the count into true epoch seconds. The offset is taken from the
            // current moment, not from the target day.
            long timezone_offset = (long)(DateTime.UtcNow - DateTime.Now).TotalSeconds;
            long ret = 0;

            if (String.Compare(type, "Yesterday") == 0)
            {
                datetime = datetime.AddDays(-1);
            }
            else if (String.Compare(type, "ThisWeek") == 0)
            {
                // Weeks start on Monday for both this range and LastWeek.
                datetime = StartOfWeek(datetime, DayOfWeek.Monday);
            }
            else if (String.Compare(type, "ThisMonth") == 0)
            {
                datetime = new DateTime(datetime.Year, datetime.Month, 1);
            }
            else if (String.Compare(type, "ThisYear") == 0)
            {
                datetime = new DateTime(datetime.Year, 1, 1);
            }
            else if (String.Compare(type, "LastWeek") == 0)
            {
                datetime = StartOfWeek(datetime, DayOfWeek.Monday);
                // LastWeek starts on the Monday seven days before this week's Monday.
                datetime = datetime.AddDays(-7);
            }
            else if (String.Compare(type, "LastMonth") == 0)
            {
                // AddMonths(-1) handles the roll over the year boundary, so in January this gives
                // the first of December of the year before.
                DateTime lastmonth = datetime.AddMonths(-1);
                datetime = new DateTime(lastmonth.Year, lastmonth.Month, 1);
            }
            else if (String.Compare(type, "LastYear") == 0)
            {
                // The year ranges are calendar-based rather than rolling. LastYear, Last2Years and
                // Last5Years all start on the first of January that many years back.
                datetime = new DateTime(datetime.Year - 1, 1, 1);
            }
            else if (String.Compare(type, "Last2Years") == 0)
            {
                datetime = new DateTime(datetime.Year - 2, 1, 1);
            }
            else if (String.Compare(type, "Last5Years") == 0)
            {
                datetime = new DateTime(datetime.Year - 5, 1, 1);
            }
            else if (String.Compare(type, "Today") == 0)
            {
                //don't do anything
            }
            else
            {
                return 0;
            }
            // Fractional seconds are cut off by the cast to long before the offset is added.
            ret = (long)GetUnixTime(datetime);
            ret += timezone_offset;
            return ret;
        }

        /// <summary>
        /// The epoch is built with an unspecified Kind, and DateTime subtraction ignores Kind. The
        /// result is therefore the wall-clock seconds of date, counted as if date were UTC. Dates
        /// before the epoch give negative values.
        /// </summary>
        public static double GetUnixTime(DateTime date)
        {
            DateTime OrigDT = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return (date - OrigDT).TotalSeconds;
        }

        /// <summary>
        /// Mirrors getFromTime for the end of a range, using the same offset correction, the same
        /// case-sensitive names and the same 0 for unknown names, but returns a double. Today and
        /// Yesterday end at 23:59:59. Branches that build a new DateTime from year, month and day,
        /// or that go through StartOfWeek, land on midnight because those calls drop the time.
        /// </summary>
        public static double getToTime(string type)
        {
            DateTime datetime;
            datetime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59, DateTimeKind.Local);
            long timezone_offset = (long)(DateTime.UtcNow - DateTime.Now).TotalSeconds;
            long ret = 0;

            if (String.Compare(type, "Yesterday") == 0)
            {
                datetime = datetime.AddDays(-1);
            }
            else if (String.Compare(type, "ThisWeek") == 0)
            {
                datetime = StartOfWeek(datetime, DayOfWeek.Monday);
                // StartOfWeek returns Monday at midnight, and adding 7 days gives the following
                // Monday at midnight.
                datetime = datetime.AddDays(7);
            }
            else if (String.Compare(type, "ThisMonth") == 0)
            {
                // DaysInMonth chooses the last day of the month, including the 29th of February in
                // leap years.
                datetime = new DateTime(datetime.Year, datetime.Month, DateTime.DaysInMonth(datetime.Year, datetime.Month));
            }
            else if (String.Compare(type, "ThisYear") == 0)
            {
                datetime = new DateTime(datetime.Year, 12, DateTime.DaysInMonth(datetime.Year, 12));
            }
            else if (String.Compare(type, "LastWeek") == 0)
            {
                datetime = StartOfWeek(datetime, DayOfWeek.Monday);
                // The day before this week's Monday is the previous Sunday, at midnight.
                datetime = datetime.AddDays(-1);
            }
            else if (String.Compare(type, "LastMonth") == 0)
            {
                DateTime lastmonth = datetime.AddMonths(-1);
                // Uses the same AddMonths(-1) rollover as getFromTime, then takes the last day of
                // that month.
                datetime = new DateTime(lastmonth.Year, lastmonth.Month, DateTime.DaysInMonth(lastmonth.Year, lastmonth.Month));
            }
            else if (String.Compare(type, "LastYear") == 0)
            {
                datetime = new DateTime(datetime.Year - 1, 12, DateTime.DaysInMonth(datetime.Year - 1, 12));
            }
            else if (String.Compare(type, "Last2Years") == 0)
            {
                datetime = new DateTime(datetime.Year - 2, 12, DateTime.DaysInMonth(datetime.Year - 2, 12));
            }
            else if (String.Compare(type, "Last5Years") == 0)
            {
                datetime = new DateTime(datetime.Year - 5, 12, DateTime.DaysInMonth(datetime.Year - 5, 12));
            }
            else if (String.Compare(type, "Today") == 0)
            {
                //don't do anything
            }
            else
            {
                return 0;
            }
            ret = (long)GetUnixTime(datetime);
            ret += timezone_offset;
            return ret;
        }

        /// <summary>
        /// On a match, removes the prefix from path in place and returns true. Otherwise path is
        /// left untouched and the method returns false. StartsWith(string) uses a culture-sensitive
        /// comparison, and an empty prefix always matches while removing nothing.
        /// </summary>
        public bool RemovePrefixForPath(string prefix, ref string path)
        {
            if (path.StartsWith(prefix))
            {
                path = path.Remove(0, prefix.Length);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Return error from the request by setting errorCode and Message.
        /// </summary>
        /// <param name="errorCode">Error code for webconsole to process</param>
        /// <param name="errorMessage">Informative error message.</param>
        public static GenericResp GetGenericErrorMessage(int errorCode, string errorMessage)
        {
            var resp = new GenericResp();
            resp.errorCode = errorCode;
            resp.errorMessage = errorMessage;
            return resp;
        }

        /// <summary>
        /// BRS will use this for db operations.
        /// http://www.epochconverter.com/epoch/timezones.php?epoch=-62135596800&day=27&month=3&year=0001&hour=16&min=0
        /// </summary>
        /// <seealso cref="http://www.epochconverter.com/epoch/daynumbers.php?day=01&month=01&year=0001&hour=04&min=05&sec=09"/>
        public static DateTime MinimumUnixTime { get { return new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc); } }

        /// <summary>
        /// ToUniversalTime treats Local and Unspecified values as local time and leaves Utc values
        /// as they are. The int cast drops fractional seconds.
        /// </summary>
        public static int DateTimeToUnixTime(DateTime argTime)
        {
            // Convert to UTC in case if it is not.
            DateTime unixEpoch = MinimumUnixTime;
            return (int)((argTime.ToUniversalTime() - unixEpoch).TotalSeconds);
        }

        /// <summary>
        /// Uses only the Minutes, Seconds and Milliseconds parts of the TimeSpan, so hours are not
        /// shown. Milliseconds divided by 10 gives hundredths. Example: 1h 2m 3.456s formats as
        /// "02m:03s:45ms".
        /// </summary>
        public static string ComputeElapsedTime(Stopwatch stopWatch)
        {
            // Get the elapsed time as a TimeSpan value.
            TimeSpan ts = stopWatch.Elapsed;

            // Format and display the TimeSpan value.
            string elapsedTime = String.Format("{0:00}m:{1:00}s:{2:00}ms",
                ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
            return elapsedTime;
        }

        /// <summary>
        /// Reads the header named by key, in the form "pageNo" or "pageNo,pageSz" with spaces
        /// allowed. For example, " 2 , 50 " gives (2, 50) and "2" gives (2, defaultPageSz). A
        /// missing header logs at Info level and returns both defaults. There is no range check, so
        /// zero or negative values pass through.
        /// </summary>
        public Tuple<int, int> GetConvertPagingInfo(int defaultPageNo = 0, int defaultPageSz = 100, string key = "paginginfo")
        {
            // Initializing with default
            int pageNo = defaultPageNo;
            int pageSz = defaultPageSz;

            IWebSessionInfoService webSession = GetService<IWebSessionInfoService>();

            string pagingInfo = webSession.GetWebRequestHeaderValue(key);
            if (pagingInfo != null)
            {
                string[] pagingInfoSplit = pagingInfo.Split(new char[] { ',' });
                // An empty header value splits into one empty token, which fails to parse and is
                // rejected with 400 BadRequest.
                if (pagingInfoSplit.Length == 1)
                {
                    if (!int.TryParse(pagingInfoSplit[0].Trim(), out pageNo))
                    {
                        throw new HandlerException(HttpStatusCode.BadRequest, "Paging info definition error." + "Cannot convert [" + pagingInfoSplit[0].Trim() + "] to integer(page)");
                    }
                }
                else if (pagingInfoSplit.Length == 2)
                {
                    if (!int.TryParse(pagingInfoSplit[0].Trim(), out pageNo))
                        throw new HandlerException(HttpStatusCode.BadRequest, "Paging info definition error. Cannot parse [" + pagingInfoSplit[0].Trim() + "] to pageNo");
                    if (!int.TryParse(pagingInfoSplit[1].Trim(), out pageSz))
                        throw new HandlerException(HttpStatusCode.BadRequest, "Paging info definition error. Cannot parse  [" + pagingInfoSplit[1].Trim() + "] to pageSz");
                }
                else
                {
                    // Three or more comma-separated parts, such as "1,2,3", are rejected rather
                    // than cut down to the first two.
                    throw new HandlerException(HttpStatusCode.BadRequest, "Paging info definition error. Cannot parse " + pagingInfo + ". Expected format is 'pageNo,pageSz'");
                }
            }
            else
            {
                Logger.Write(Severity.Info, String.Format("Paging defintion is not found. Default values(pageNo =[{0}], pageSz =[{1}]) will be used.", defaultPageNo, defaultPageSz));
            }
            return new Tuple<int, int>(pageNo, pageSz);
        }

        /// <summary>
        /// Reads a header such as "desc:name,date", which gives (false, [name, date]), or "name",
        /// which gives (true, [name]). When a colon is present, the first token decides the order,
        /// and anything not starting with "asc" (any case) means descending. A missing header
        /// returns ascending with an empty list.
        /// </summary>
        public Tuple<bool, List<T>> GetConvertSortingInfo<T>(string key = "sortingInfo")
        {
            bool asc = true;    //default to ascending.
            var sortingInfoList = new List<T>();

            IWebSessionInfoService webSession = GetService<IWebSessionInfoService>();

            var sortingInfo = webSession.GetWebRequestHeaderValue(key);
            if (sortingInfo != null)
            {
                bool isAscSpecified = sortingInfo.IndexOf(':') == -1 ? false : true;
                // The header is split on both ':' and ',', so a second colon simply starts another
                // value token.
                string[] sortingInfoSplit = sortingInfo.Split(new char[] { ':', ',' });

                if (isAscSpecified)
                {
                    asc = sortingInfoSplit[0].Trim().StartsWith("asc", StringComparison.InvariantCultureIgnoreCase);
                }

                for (int i = isAscSpecified ? 1 : 0; i < sortingInfoSplit.Length; ++i)
                {
                    try
                    {
                        // Each token is converted with the TypeDescriptor converter for T. Any
                        // failure is turned into a 400 that names the token that could not be
                        // converted.
                        sortingInfoList.Add((T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(sortingInfoSplit[i].Trim()));
                    }
                    catch
                    {
                        throw new HandlerException(HttpStatusCode.BadRequest, "Sorting info definition error. Cannot parse [" + sortingInfo + "]. Cannot convert [" + sortingInfoSplit[i].Trim() + "] to [" + typeof(T).Name + "].");
                    }
                }
            }
            return new Tuple<bool, List<T>>(asc, sortingInfoList);
        }

        /// <summary>
        /// Writes val through the platform info setValue, using section and regKey. Any exception
        /// is swallowed, so the caller gets no sign that the write failed.
        /// </summary>
        public static void WriteRegistry(string instanceName, string section, string regKey, string val)
        {
            CVPlatformInfoCppSharp platInfo = new CVPlatformInfoCppSharp();
            string errorMessage = string.Empty;

            try
            {
                string basePath = "SOFTWARE";
                string vendor = "PelveVel Systems";
                string product = "Galaxy";
                string fullsection = basePath + "\\" + vendor + "\\" + product + "\\" + instanceName + "\\" + section;

                platInfo.setValue(section, regKey, val);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as the string overload but writes an unsigned integer, and it also swallows all
        /// exceptions.
        /// </summary>
        public static void WriteRegistry(string instanceName, string section, string regKey, uint val)
        {
            CVPlatformInfoCppSharp platInfo = new CVPlatformInfoCppSharp();
            string errorMessage = string.Empty;

            try
            {
                string basePath = "SOFTWARE";
                string vendor = "PelveVel Systems";
                string product = "Galaxy";
                string fullsection = basePath + "\\" + vendor + "\\" + product + "\\" + instanceName + "\\" + section;

                platInfo.setValue(section, regKey, val);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// value starts as an empty string and exceptions are swallowed, so a read that throws
        /// usually gives the caller an empty string.
        /// </summary>
        internal static string ReadRegistry(string _instanceName, string _sectionName, string _regKey)
        {
            CVPlatformInfoCppSharp platInfo = new CVPlatformInfoCppSharp();
            string errorMessage = string.Empty;
            string value = string.Empty;

            try
            {
                string basePath = "SOFTWARE";
                string vendor = "PelveVel Systems";
                string product = "Galaxy";
                string fullsection = basePath + "\\" + vendor + "\\" + product + "\\" + _instanceName + "\\" + _sectionName;

                platInfo.getValue(_sectionName, _regKey, ref value);
            }
            catch (Exception)
            {
            }
            return value;
        }

        /// <summary>
        /// Expects validateReq.setPasskeyRequest and its currentPasskey bytes to be set already. A
        /// client entity is attached as a GenericEntity and a company as a ProviderEntity; any
        /// other entity type attaches neither.
        /// </summary>
        public static void formulatePasskeyReq(ref ValidateDataSecurityRequest validateReq, CvEntitiesMsg.EntityType entityType, int entityId, int value)
        {
            if (entityType == CvEntitiesMsg.EntityType.CLIENT_ENTITY__)
            {
                GenericEntity entity = new GenericEntity();
                entity.clientId = entityId;
                entity._type_ = entityType;
                validateReq.setPasskeyRequest.entity = entity;
            }
            else if (entityType == CvEntitiesMsg.EntityType.COMPANY_ENTITY__)
            {
                ProviderEntity company = new ProviderEntity();
                company.providerId = entityId;
                validateReq.setPasskeyRequest.company = company;
            }

            //Encrypt user provided passkey string
            string encPasskey = string.Empty;
            string plainPasskey = string.Empty;
            // Convert password to string
            plainPasskey = System.Text.Encoding.UTF8.GetString(validateReq.setPasskeyRequest.currentPasskey);
            EncryptPasswordForDBStorage(plainPasskey, out encPasskey);
            // The plain passkey bytes are replaced in place by the UTF-8 bytes of their encrypted
            // form. Calling this method twice on one request would encrypt text that is already
            // encrypted.
            validateReq.setPasskeyRequest.currentPasskey = System.Text.Encoding.UTF8.GetBytes(encPasskey);
            validateReq.setPasskeyRequest.currentPasskeyEncryptionType = 5;

            // A value of 1 sets the passkey and 0 removes it temporarily. Any other value leaves
            // passkeyOpType as it was.
            if (value == 1)
                validateReq.setPasskeyRequest.passkeyOpType = PasskeyOpType.SET_PASSKEY;
            else if (value == 0)
                validateReq.setPasskeyRequest.passkeyOpType = PasskeyOpType.REMOVE_PASSKEY_TEMPORARILY;
        }
        /// <summary>
        /// returns true if filename does not contain invalid file name chars
        /// </summary>
        public static bool IsValidFilename(string fileName)
        {
            // Regex for checking invalid file name chars
            Regex containsABadCharacter = new Regex("[" 
                                                    + Regex.Escape(new string(Path.GetInvalidFileNameChars())) 
                                                    + "]");
            // If file name has invalid char , Error
            if (containsABadCharacter.IsMatch(fileName))
            {
                // The regex is a character class made from Path.GetInvalidFileNameChars for the
                // running platform, escaped with Regex.Escape. One such character anywhere rejects
                // the whole name. A null fileName makes IsMatch throw.
                return false;
            }
            // else valid filename
            return true;
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits. For example, {0x0A, 0xFF} gives "0aff",
        /// and an empty array gives "".
        /// </summary>
        public static string ByteArrayToHexString(byte[] msgKey)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in msgKey)
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// The 32-byte SHA-256 digest comes back as 64 lowercase hex characters.
        /// </summary>
        public static string GetSHA256Hash(byte[] data)
        {
            //initialize the string that will hold the result
            string result = "";

            using (var cryptoServiceProvider = SHA256.Create())
            {
                byte[] hash = cryptoServiceProvider.ComputeHash(data);
                result = ByteArrayToHexString(hash);
            }

            return result;
        }
        /// <summary>
        /// This overload hashes the contents of the file at the given path, not the text of the
        /// string, so passing a string value selects file hashing. Errors from opening or reading
        /// the file propagate to the caller.
        /// </summary>
        public static string GetSHA256Hash(string fullFilePath)
        {
            //initialize the string that will hold the result
            string result = "";

            //Compute the hash on the form for the given file name
            using (var cryptoServiceProvider = SHA256.Create())
            {
                using (FileStream fileStream = File.OpenRead(fullFilePath))
                {
                    byte[] hash = cryptoServiceProvider.ComputeHash(fileStream);
                    result = ByteArrayToHexString(hash);
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves the name through DNS and returns the first IPv4 address as text. It returns
        /// null when the host has only IPv6 addresses, and DNS lookup failures propagate as
        /// exceptions.
        /// </summary>
        public static string getHostIPList(string hostName)
        {
            System.Net.IPHostEntry host = Dns.GetHostEntry(hostName);
            System.Net.IPAddress[] hostAddrList = host.AddressList;
            IPAddress ipObj = hostAddrList.Where(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).FirstOrDefault();
            return ipObj?.ToString();
        }
        /// <summary>
        /// Passes the entity type as its integer value, together with the current session user's id
        /// and the optional where clause, to the DB context and returns its result unchanged.
        /// </summary>
        public EntityDetails GetNameIds(CvEntitiesMsg.EntityType entityType, string whereClause = "")
        {
            var BRSDB = GetService<ICommServeRESTApiDBContext>();

            return BRSDB.GetNameIdEntity((int)entityType, this.WebSessionUser.userId, whereClause);

        }
    }

    /// <summary>
    /// Audit report related param names. Created as new class to ease passing name with case sensitivity check.
    /// </summary>
    public class AuditReportParam
    {
        /// <summary>
        /// The values are exact-case keys. Note that shareType's value starts with a lowercase
        /// letter, unlike the others.
        /// </summary>
        public static readonly string filename = "FileName";
        public static readonly string fileSize = "FileSize";
        public static readonly string fileList = "FileList";
        public static readonly string folderList = "FolderList";
        public static readonly string foldername = "FolderName";
        public static readonly string shareName = "ShareName";
        public static readonly string sharePath = "SharePath";
        public static readonly string shareType = "shareType";
        public static readonly string sharedWith = "SharedWith";
        public static readonly string shareExpiry = "ShareExpiry";
        public static readonly string canReshare = "CanReshare";
        public static readonly string oldFilename = "OldFilename";
        public static readonly string newFilename = "NewFilename";
        public static readonly string oldpath = "Oldpath";
        public static readonly string newpath = "Newpath";
        public static readonly string totalCount = "TotalCount";
        public static readonly string restoreType = "RestoreType";
        public static readonly string restoreJobId = "RestoreJobId";
        public static readonly string restoreItems = "RestoreItems";
        public static readonly string destinationPath = "DestinationPath";
        public static readonly string destinationClient = "DestinationClient";
    }



}

namespace GALLANIX.WebServer.Handlers.Comet
{
    using AppMsg;
    using CvEntitiesMsg;
    using GALLANIX.WebServer.Services;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Primitives;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using XmlManagedMsg;



    /// <summary>
    /// Identifies an intercepted call by its "METHOD:path" key. The two-argument constructor builds
    /// a lookup probe. The longer constructor builds a registered entry that also carries merge,
    /// sort, paging and count-property names.
    /// </summary>
    public class RestApiType
    {
        private string _restAPI;
        private string _operationType;
        private int _apiHashCode;
        private bool isListTypeMerge;
        /// <summary>
        /// Public so that the factory and merge handlers can read the settings. The two-argument
        /// constructor never fills it, so probes hold its default.
        /// </summary>
        public ApiQueryParamName _queryParamName;
        private void setApiProperties(ApiQueryParamName apiQueryparamName) 
        {
            _queryParamName = apiQueryparamName;
        }

        public RestApiType(string restAPI, string operationType)   //call for specific API vs.no merge req
        {
            _restAPI = restAPI;
            _operationType = operationType;
            // The hash must be taken after both fields are assigned, because ApiHashString
            // concatenates them. Taken earlier, it would hash only ":". In .NET Core, string hash
            // codes are randomized per process, so this code is only valid within the running
            // process.
            string apikey = ApiHashString;
            _apiHashCode = apikey.GetHashCode();
        }
        public RestApiType(string restAPI, string operationType, string mergeOperationPropertyName, string sortingParameterName = "", string pagestart = "", string pageEnd = "", bool isGenericOnlyAPI = false, string filterQueryCountString = "filterQueryCount")
        {
            _restAPI = restAPI;
            _operationType = operationType;
            string apikey = ApiHashString;
            _apiHashCode = apikey.GetHashCode();
            // Copies the caller's names into the query settings, for example "start" and "limit"
            // as the paging parameter names and "sort" as the sort parameter name.
            _queryParamName.pageProp.start = pagestart;
            _queryParamName.pageProp.end = pageEnd;
            _queryParamName.sort = sortingParameterName;
            _queryParamName.mergeListpropertyName = mergeOperationPropertyName;
            _queryParamName.isGenericOnlyApi = isGenericOnlyAPI;
            _queryParamName.filterQueryCountString = filterQueryCountString;
        }
        /// <summary>
        /// For example, "GET" and "/Client" give "GET:/Client", the same format the merge factory's
        /// constants use.
        /// </summary>
        public string ApiHashString
        {
            get { return _operationType + ":" + _restAPI; }
        }
        public int ApiHashCode
        {
            get { return _apiHashCode; }
        }
    }
    /// <summary>
    /// Treats two entries as equal when their ApiHashCode values match and uses that code as the
    /// hash. A probe built with only method and path therefore finds the registered entry no matter
    /// what query settings it holds.
    /// </summary>
    class ApiComparer : IEqualityComparer<RestApiType>
    {
        public bool Equals(RestApiType api1, RestApiType api2)
        {
            if (api1.ApiHashCode == api2.ApiHashCode)
                return true;
            else
                return false;
        }

        public int GetHashCode(RestApiType api)
        {
            return api.ApiHashCode;
        }
    }
    public static class CometInterceptApiList
    {
        /// <summary>
        /// Filled once by the static constructor and only read after that.
        /// </summary>
        static HashSet<RestApiType> ApiList;


        /// <summary>
        /// The runtime runs this once, before the first member is used, so the set is complete
        /// before any lookup.
        /// </summary>
        static CometInterceptApiList()
        {
            if (ApiList == null)
            {
                ApiList = new HashSet<RestApiType>(new ApiComparer());
                setCometApiList();
            }
        }
        /// <summary>
        /// Method and path must match exactly and case-sensitively, so "/Client" and
        /// "/clients/count" are separate entries. Entries registered with isGenericOnlyAPI true are
        /// sent to the generic merge object by the factory. "/VM" names its count property
        /// "totalRecords"; the others use "filterQueryCount".
        /// </summary>
        private static void setCometApiList()
        {
            ApiList.Add(new RestApiType("/clients/count", "GET"));
            ApiList.Add(new RestApiType("/CommServ/Anomaly/Entity/Count", "GET"));
            ApiList.Add(new RestApiType("/Client", "GET", "clientProperties", "sort", "start", "limit", false, "filterQueryCount"));
            ApiList.Add(new RestApiType("/Exchange/Clients", "GET", "exchangeClientList", "sort", "start", "limit", true, "filterQueryCount"));
            ApiList.Add(new RestApiType("/Office365/entities", "GET", "o365Client", "sort", "start", "limit", true, "filterQueryCount"));
            ApiList.Add(new RestApiType("/CommServ/Anomaly/Jobs", "GET"));
            ApiList.Add(new RestApiType("/VM", "GET", "vmStatusInfoList", "sort", "start", "limit", true, "totalRecords"));
            //Intermediate list fix enablement.
            ApiList.Add(new RestApiType("/Subclient", "GET", "subClientProperties", "sort", "start", "limit", true, "filterQueryCount"));
            //Filesystem Clients
            ApiList.Add(new RestApiType("/Device", "GET", "clientsFileSystem", "sort", "start", "limit", true, "filterQueryCount"));
        }
        public static bool isRestAPIPresent(string restAPI, string operation)
        {
            // Builds a probe from method and path alone. Only the key matters for Contains because
            // of ApiComparer.
            RestApiType apiInfo = new RestApiType(restAPI, operation);
            if (ApiList.Contains(apiInfo))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// TryGetValue returns the stored registered instance, with its query settings, rather than
        /// the probe. When the call is not registered, the method returns null.
        /// </summary>
        public static RestApiType getRestAPIDetails(string restAPI, string operation)
        {
            RestApiType apiInfo = new RestApiType(restAPI, operation);
            if (ApiList.TryGetValue(apiInfo, out apiInfo))
                return apiInfo;
            else
                return null;
        }
    }

    public static class CometInterceptMergeFactory
    {
        const string Get_ClientCount = "GET:/clients/count";
        const string Get_AnomalyCount = "GET:/CommServ/Anomaly/Entity/Count";
        const string Get_ClientList = "GET:/Client";
        const string Get_AnomalousJobs = "GET:/CommServ/Anomaly/Jobs";

        public static CvWebHandlerCometMerge GetCommetMergeObject(string requestId, IWebSessionInfoService websession, RestApiType apiInfo)
        {
            CvWebHandlerCometMerge obj = null;

            // The generic-only flag is checked before the switch, so an entry such as "/VM" or
            // "/Device" always gets the generic object. Entries such as "/Client", whose flag is
            // false, fall through to the switch.
            if (apiInfo._queryParamName.isGenericOnlyApi)
            {
                obj = new CvWebHandlerCometGenericObject(requestId, websession, apiInfo);
                return obj;
            }
            // The switch key is rebuilt from the session's method and URI in the same
            // "METHOD:path" format. A key with no matching case returns null, and the count
            // handlers do not receive apiInfo.
            switch (websession.HttpMethod + ":" + websession.RequestUri)
            {

                case (Get_ClientCount):
                    obj = new CvWebHandlerClientMerge(requestId, websession);
                    break;
                case (Get_AnomalyCount):
                    obj = new CvWebHandlerAnomalyCount(requestId, websession);
                    break;
                case (Get_ClientList):
                    obj = new CVWebHandlerCometClientList(requestId, websession, apiInfo);
                    break;
                case (Get_AnomalousJobs):
                    obj = new CvWebHandlerAnomalousJobs(requestId, websession, apiInfo);
                    break;
            }
            return obj;
        }
    }
    static class CometInterceptUtil
    {
        /// <summary>
        /// Sorts the specified list based on the specified criteria
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="sortyBy">The field name to sort the list by</param>
        /// <param name="asc">if set to <c>true</c> [asc].</param>
        public static void Sort<T>(List<T> list, string sortyBy, bool asc)
        {
            // Sorts the list in place with List.Sort, which is not stable, so items that compare
            // as equal may change order.
            list.Sort((x, y) => Sort(x, y, sortyBy, asc));
        }
        /// <summary>
        /// Compares the specified x and y.
        /// </summary>
        /// <param name="x">The x param.</param>
        /// <param name="y">The y param.</param>
        /// <param name="sortBy">The compare field.</param>
        /// <param name="asc">if set to <c>true</c> [asc].</param>
        private static int Sort(object x, object y, string sortBy, bool asc)
        {
            // Cuts any index suffix from each path segment. For example,
            // "cube.workspaceInfo[0].name" becomes [cube, workspaceInfo, name]. Any list along the
            // way is always read at its first element, whatever index was written.
            List<string> arraysUsed = new List<string>();
            string[] splitted = (sortBy).Split(".");
            foreach (string spl in splitted)
            {
                int ind = spl.IndexOf("[");
                if (ind > -1)
                {
                    arraysUsed.Add(spl.Substring(0, ind));
                }
                else
                {
                    arraysUsed.Add(spl);
                }
            }
            object a = GetFieldValue(x, arraysUsed);
            object b = GetFieldValue(y, arraysUsed);

            // If either value is null, the pair compares as equal.
            if (a == null || b == null)
            {
                return 0;
            }

            // The runtime type of the first value chooses the branch. Strings are compared
            // lowercased with the culture-sensitive CompareTo, and a descending sort just swaps
            // the operands.
            if (a.GetType() == typeof(string))
            {
                if (asc)
                {
                    return ((string)a).ToLower().CompareTo(((string)b).ToLower());
                }
                else
                {
                    return ((string)b).ToLower().CompareTo(((string)a).ToLower());
                }
            }
            else if (a is IComparable)
            {
                // Any other IComparable value, such as a number or a date, uses its own CompareTo,
                // with the operands swapped for descending order.
                if (asc)
                {
                    return ((IComparable)a).CompareTo((IComparable)b);
                }
                else
                {
                    return ((IComparable)b).CompareTo((IComparable)a);
                }
            }
            // Values that are neither strings nor IComparable compare as equal, so they keep no
            // defined order.
            return 0;
        }

        /// <summary>
        /// Gets the field value from the specified object 
        /// </summary>
        /// <param name="o">The supplied object.</param>
        /// <param name="sortOn">The field name as a heirarchy representation. For example, sortOn = workspaceId will get the value of o.workspaceId.
        /// sortOn = cube.workspceInfo.name will get o.cube.workspaceInfo[0].name</param>
        private static object GetFieldValue(object o, List<string> sortOn)
        {
            // Walks one public property per segment, starting from the object itself.
            object result = o;
            foreach (string s in sortOn)
            {
                // GetProperty needs an exact public property name. For an unknown name it returns
                // null, and the following GetValue call then throws inside the comparer, which
                // List.Sort reports as an InvalidOperationException.
                result = result.GetType().GetProperty(s).GetValue(result);
                if (result == null)
                {
                    return null;
                }
                // A List value is replaced by its first element before the next segment is read.
                // An empty list ends the walk with null.
                if (IsList(result))
                {
                    IList astemp = (IList)result;
                    if (astemp.Count > 0)
                    {
                        result = astemp[0];
                    }
                    else
                        return null;
                }
            }
            return result;
        }

        /// <summary>
        /// Determines whether the specified object is a list.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns>
        ///   <c>true</c> if the specified object is a list; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsList(object o)
        {
            // The open List<> type is assignable only from itself, so only List<T> instances count
            // as lists here. Arrays and other collections are not unwrapped.
            return o.GetType().IsGenericType && o.GetType().GetGenericTypeDefinition().IsAssignableFrom(typeof(List<>));
        }

    }

    class CvWebHandlerAnomalyCount : CvWebHandlerCometMerge
    {
        public CvWebHandlerAnomalyCount(string requestId, IWebSessionInfoService websession)
            : base(requestId, websession)
        {

        }
        public override void MergeAndSort(object serviceCommcellResult)
        {
            // Merges only when the URI matches this exact, case-sensitive path. Any other URI
            // leaves mergedResultSet untouched.
            if (websession.RequestUri.Equals("/CommServ/Anomaly/Entity/Count"))
            {
                AggregateAnomalyCount(serviceCommcellResult);
            }
        }
        /// <summary>
        /// Builds one combined response. The local commcell's own result goes first in
        /// commcellEntityRespList, followed by one entry for each service commcell that answered
        /// successfully. totalCountResp holds the sums.
        /// </summary>
        private void AggregateAnomalyCount(object serviceCommcellResult)
        {
            try
            {
                GetCometAnomalousEntityCountResp CCGetCometAnomalousEntityCountResp = new GetCometAnomalousEntityCountResp();
                GetAnomalousEntityCountResp CCGetAnomalousEntityCntResp = new GetAnomalousEntityCountResp();

                CCGetCometAnomalousEntityCountResp.totalCountResp = new GetAnomalousEntityCountResp();
                CCGetCometAnomalousEntityCountResp.commcellEntityRespList = new List<GetAnomalousEntityCountResp>();

                ObjectResult mergeResult;
                // mergedResultSet holds the local commcell's response on entry. When that response
                // is a GetAnomalousEntityCountResp, it is tagged with CometUtil.IDPCommcellEntity
                // and becomes the first list entry.
                mergeResult = mergedResultSet;   //On CC results
                if (mergeResult != null && mergeResult.Value != null)
                {
                    if (mergeResult.Value is GetAnomalousEntityCountResp)
                    {
                        CCGetAnomalousEntityCntResp = (GetAnomalousEntityCountResp)mergeResult.Value;

                        //Add CC details
                        CCGetAnomalousEntityCntResp.commcell = CometUtil.IDPCommcellEntity;
                        CCGetCometAnomalousEntityCountResp.commcellEntityRespList.Add(CCGetAnomalousEntityCntResp);
                    }
                }
                // The totals are seeded from local counts that are both set and positive, while
                // unset or non-positive counts start at 0. For example, local servers = 3, service
                // A = 2 and service B unset give 5 servers in total.
                int nAggAnomalousServers = 0, nAggAnomalousInfraServers = 0, nAggAnomalousJobs = 0, nAggAnomalousEvents = 0;
                if (CCGetAnomalousEntityCntResp.isCountOfAnomalousServersSet && CCGetAnomalousEntityCntResp.CountOfAnomalousServers > 0)
                    nAggAnomalousServers = CCGetAnomalousEntityCntResp.CountOfAnomalousServers;
                if (CCGetAnomalousEntityCntResp.isCountOfAnomalousInfrastructureServersSet && CCGetAnomalousEntityCntResp.CountOfAnomalousInfrastructureServers > 0)
                    nAggAnomalousInfraServers = CCGetAnomalousEntityCntResp.CountOfAnomalousInfrastructureServers;
                if (CCGetAnomalousEntityCntResp.isCountOfAnomalousJobsSet && CCGetAnomalousEntityCntResp.CountOfAnomalousJobs > 0)
                    nAggAnomalousJobs = CCGetAnomalousEntityCntResp.CountOfAnomalousJobs;
                if (CCGetAnomalousEntityCntResp.isCountOfAnomalousEventsSet && CCGetAnomalousEntityCntResp.CountOfAnomalousEvents > 0)
                    nAggAnomalousEvents = CCGetAnomalousEntityCntResp.CountOfAnomalousEvents;

                CCGetCometAnomalousEntityCountResp.totalCountResp.CountOfAnomalousServers = nAggAnomalousServers;
                CCGetCometAnomalousEntityCountResp.totalCountResp.CountOfAnomalousInfrastructureServers = nAggAnomalousInfraServers;
                CCGetCometAnomalousEntityCountResp.totalCountResp.CountOfAnomalousJobs = nAggAnomalousJobs;
                CCGetCometAnomalousEntityCountResp.totalCountResp.CountOfAnomalousEvents = nAggAnomalousEvents;

                // A serviceCommcellResult of any other type makes this cast throw, and the catch
                // below then logs the exception.
                CometServiceCCWebOperationList mergeingServicecommcellsresult = (CometServiceCCWebOperationList)serviceCommcellResult;

                //Iterating through service commcell results
                foreach (CometServiceCCWebOperationInfo cvWebOperationInfo in mergeingServicecommcellsresult.serviceCommcells)
                {
                    // Only HTTP 200 answers with a body are merged. Other service commcells add
                    // nothing to the totals or the list.
                    if (cvWebOperationInfo.httpStatusCode == 200 && cvWebOperationInfo.response != null)
                    {
                        this.Logger.Write(Services.Severity.Info, "RequestId [" + this.requestid + "] :[" + cvWebOperationInfo.serviceCommcell.webUrl + "]  [" + cvWebOperationInfo.response + "]");
                        object svcCCResponse = null;

                        // XMLDecoder chooses the object type from the XML itself, so the two
                        // response shapes are told apart below by their type.
                        svcCCResponse = XMLDecoder.ReadXml(cvWebOperationInfo.response, svcCCResponse);
                        GetAnomalousEntityCountResp SvcCC_GetAnomalousEntityCountResp = new GetAnomalousEntityCountResp();
                        if (svcCCResponse != null)
                        {

                            // For the wrapper form, only the first entry of its
                            // commcellEntityRespList is taken and added. Its totalCountResp and
                            // any further entries are ignored.
                            if (svcCCResponse is GetCometAnomalousEntityCountResp)
                            {
                                GetCometAnomalousEntityCountResp svcCCGetCometAnomalousEntityCountResp = (svcCCResponse as GetCometAnomalousEntityCountResp);
                                if (svcCCGetCometAnomalousEntityCountResp != null && svcCCGetCometAnomalousEntityCountResp.commcellEntityRespList != null && svcCCGetCometAnomalousEntityCountResp.commcellEntityRespList.Count > 0)
                                {
                                    SvcCC_GetAnomalousEntityCountResp = svcCCGetCometAnomalousEntityCountResp.commcellEntityRespList[0];
                                    CCGetCometAnomalousEntityCountResp.commcellEntityRespList.Add(SvcCC_GetAnomalousEntityCountResp);
                                }
                            }
                            else if (svcCCResponse is GetAnomalousEntityCountResp)
                            {
                                // For the plain form, the response is added as it is, with its
                                // commcell set to the service commcell from the operation info.
                                GetAnomalousEntityCountResp svcCCGetAnomalousEntityCountCountResp = (svcCCResponse as GetAnomalousEntityCountResp);
                                if (svcCCGetAnomalousEntityCountCountResp != null)
                                {
                                    SvcCC_GetAnomalousEntityCountResp = svcCCGetAnomalousEntityCountCountResp;
                                    SvcCC_GetAnomalousEntityCountResp.commcell = new CommCellEntity();
                                    SvcCC_GetAnomalousEntityCountResp.commcell = cvWebOperationInfo?.serviceCommcell?.commcell;
                                    CCGetCometAnomalousEntityCountResp.commcellEntityRespList.Add(SvcCC_GetAnomalousEntityCountResp);
                                }
                            }
                            else
                                this.Logger.Write(Services.Severity.Error, "Response from service commcell does not have proper datacontract:");

                            // As with the seed, each service count is added only when it is set
                            // and positive.
                            if (SvcCC_GetAnomalousEntityCountResp.isCountOfAnomalousServersSet && SvcCC_GetAnomalousEntityCountResp.CountOfAnomalousServers > 0)
                                CCGetCometAnomalousEntityCountResp.totalCountResp.CountOfAnomalousServers += SvcCC_GetAnomalousEntityCountResp.CountOfAnomalousServers;
                            if (SvcCC_GetAnomalousEntityCountResp.isCountOfAnomalousInfrastructureServersSet && SvcCC_GetAnomalousEntityCountResp.CountOfAnomalousInfrastructureServers > 0)
                                CCGetCometAnomalousEntityCountResp.totalCountResp.CountOfAnomalousInfrastructureServers += SvcCC_GetAnomalousEntityCountResp.CountOfAnomalousInfrastructureServers;
                            if (SvcCC_GetAnomalousEntityCountResp.isCountOfAnomalousJobsSet && SvcCC_GetAnomalousEntityCountResp.CountOfAnomalousJobs > 0)
                                CCGetCometAnomalousEntityCountResp.totalCountResp.CountOfAnomalousJobs += SvcCC_GetAnomalousEntityCountResp.CountOfAnomalousJobs;
                            if (SvcCC_GetAnomalousEntityCountResp.isCountOfAnomalousEventsSet && SvcCC_GetAnomalousEntityCountResp.CountOfAnomalousEvents > 0)
                                CCGetCometAnomalousEntityCountResp.totalCountResp.CountOfAnomalousEvents += SvcCC_GetAnomalousEntityCountResp.CountOfAnomalousEvents;
                        }
                    }
                }

                //set merge and sort
                ObjectResult result = mergedResultSet;
                // Only Value is replaced; the existing ObjectResult is kept. Any exception before
                // this step leaves mergedResultSet as it was on entry.
                result.Value = CCGetCometAnomalousEntityCountResp;
                mergedResultSet = result;

            }
            catch (Exception ex)
            {
                // Every exception, including a failed cast or a null mergedResultSet at the final
                // step, is logged as a warning and not rethrown.
                Logger.Write(Services.Severity.Warning, "Exception in comet anomaly count API: " + ex.ToString());
            }
        }
    }

}
