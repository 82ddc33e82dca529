// Stand-in for the CommServe (host program): it is not rebuilt. Requests are answered from the
// records of stubs/CommServe/commserve.json, and sign-in from its sessions.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.CommServe
{
    public class SessionRecord
    {
        public string token { get; set; }
        public CvEntitiesMsg.UserEntity user { get; set; }
        public CvEntitiesMsg.LocaleEntity locale { get; set; }
        public string passwordShareToken { get; set; }
    }

    public class CommServ
    {
        public static CommServ Instance { get; } = new CommServ(Path.Combine(AppContext.BaseDirectory, "stubs", "CommServe", "commserve.json"));

        private readonly JObject data;

        /// <summary>The last id given to a record the CommServe made; the data's own ids lie below.</summary>
        private int lastNewId = 9000;

        /// <summary>The requests received, in order, with the user each was sent as.</summary>
        public List<(ProcessingInfoBase request, int userId)> Received { get; } = new List<(ProcessingInfoBase, int)>();

        /// <summary>The requests answered from a record, with the record's answer: what the CommServe made is held in it.</summary>
        public ConcurrentQueue<(ProcessingInfoBase request, JToken answer)> Answered { get; } = new ConcurrentQueue<(ProcessingInfoBase, JToken)>();

        public CommServ(string dataFile)
        {
            data = JObject.Parse(File.ReadAllText(dataFile));
        }

        /// <summary>A section of the data file, or null.</summary>
        public T Data<T>(string name)
        {
            return data[name] is JToken section ? section.ToObject<T>() : default;
        }

        /// <summary>Sign-in stand-in: the session an Authtoken names, or null.</summary>
        public SessionRecord GetSession(string token)
        {
            return Data<List<SessionRecord>>("sessions").FirstOrDefault(s => token != null && s.token == token);
        }

        /// <summary>The record of that type, or null.</summary>
        public T Record<T>(string name)
        {
            return data["records"][name] is JToken record ? record.ToObject<T>() : default;
        }

        /// <summary>Sets the record of that type (null: takes it away).</summary>
        public void SetRecord(string name, object record)
        {
            ((JObject)data["records"]).Remove(name);
            if (record != null)
            {
                data["records"][name] = JToken.FromObject(record);
            }
        }

        /// <summary>The record of the response type, or an empty (successful) response.</summary>
        public T Answer<T>() where T : new()
        {
            return Answer<T>(new { });
        }

        /// <summary>
        /// The answer of the response type's record for a database procedure called with these
        /// fields (a record given as a list answers by its matches), or an empty response.
        /// </summary>
        public T Answer<T>(object fields) where T : new()
        {
            return RecordFor(typeof(T), fields).answer is JToken answer ? answer.ToObject<T>() : new T();
        }

        public T GetGlobalParam<T>(string name, T defaultValue, string processedFromFunctionName = "", int processedFromLineNumber = 0)
        {
            return data["globalParams"][name] is JToken value ? value.ToObject<T>() : defaultValue;
        }

        /// <summary>Sets a global parameter (null: unset).</summary>
        public void SetGlobalParam(string name, object value)
        {
            ((JObject)data["globalParams"]).Remove(name);
            if (value != null)
            {
                data["globalParams"][name] = JToken.FromObject(value);
            }
        }

        public (int exitCode, ProcessingInfoBase response) HandleMessage(ProcessingInfoBase req, bool useCurrentSessionUserInfo, int userId, int localeId, string processedFromFunctionName = "")
        {
            return HandleMessage(req, null, null, userId, localeId, processedFromFunctionName);
        }

        public (int exitCode, ProcessingInfoBase response) HandleMessage(ProcessingInfoBase req, Type responseType, bool useCurrentSessionUserInfo, int userId, int localeId, string processedFromFunctionName = "")
        {
            return HandleMessage(req, responseType, null, userId, localeId, processedFromFunctionName);
        }

        public (int exitCode, ProcessingInfoBase response) HandleMessage(ProcessingInfoBase req, Type responseType, int userId, int localeId, string processedFromFunctionName = "")
        {
            return HandleMessage(req, responseType, null, userId, localeId, processedFromFunctionName);
        }

        public (int exitCode, ProcessingInfoBase response) HandleMessageAppManager(ProcessingInfoBase req, bool useCurrentSessionUserInfo, int userId, int localeId, string processedFromFunctionName = "")
        {
            return HandleMessage(req, null, null, userId, localeId, processedFromFunctionName);
        }

        public (int exitCode, ProcessingInfoBase response) HandleMessageAppManager(ProcessingInfoBase req, Type responseType, bool useCurrentSessionUserInfo, int userId, int localeId, string processedFromFunctionName = "")
        {
            return HandleMessage(req, responseType, null, userId, localeId, processedFromFunctionName);
        }

        public (int exitCode, ProcessingInfoBase response) HandleMessageAppManager(ProcessingInfoBase req, Type responseType, Type errorType, bool useCurrentSessionUserInfo, int userId, int localeId)
        {
            return HandleMessage(req, responseType, errorType, userId, localeId);
        }

        /// <summary>
        /// Answers with the record of the response type (else of the error type, else an empty,
        /// successful answer); what the record leaves empty and the request holds under the same
        /// name is answered from the request. The exit code is the one the answer's entry names,
        /// else the one the data file's exitCodes names for the request's type, else the answer's
        /// error code.
        /// </summary>
        public (int exitCode, ProcessingInfoBase response) HandleMessage(ProcessingInfoBase req, Type responseType, Type errorType, int userId, int localeId, string processedFromFunctionName = "")
        {
            lock (Received)
            {
                Received.Add((req, userId));
            }
            responseType ??= ResponseTypeOf(req.GetType());
            var found = RecordFor(responseType, req);
            if (found.answer == null && errorType != null && RecordFor(errorType, req) is var error && error.answer != null)
            {
                found = error;
            }
            if (found.answer != null)
            {
                Answered.Enqueue((req, found.answer));
            }
            var response = (ProcessingInfoBase)(found.answer?.ToObject(found.type) ?? Activator.CreateInstance(found.type));
            foreach (var property in response.GetType().GetProperties().Where(p => p.CanWrite && !p.PropertyType.IsValueType && p.GetValue(response) == null))
            {
                var fromRequest = req.GetType().GetProperty(property.Name)?.GetValue(req);
                if (fromRequest != null && property.PropertyType.IsInstanceOfType(fromRequest))
                {
                    property.SetValue(response, fromRequest);
                }
            }
            return (found.exitCode ?? (data["exitCodes"]?[req.GetType().FullName] is JToken exitCode ? exitCode.Value<int>() : GetError(response).errorCode), response);
        }

        /// <summary>Sets the exit code the CommServe gives for requests of that type (null: the answer's error code).</summary>
        public void SetExitCode(string requestType, int? exitCode)
        {
            var exitCodes = (JObject)(data["exitCodes"] ??= new JObject());
            exitCodes.Remove(requestType);
            if (exitCode != null)
            {
                exitCodes[requestType] = exitCode.Value;
            }
        }

        /// <summary>
        /// The record of a type, with the type it answers as and the exit code it names. A record
        /// given as a list holds answers for particular requests: the first entry whose
        /// "requestType" (if it names one) is the request's and whose "match" (if any) the
        /// request's fields meet is answered, as its "answerType" (a refusal of another type) and
        /// with its "exitCode" where it names them. Every "$new" of the answer is one id that the
        /// CommServe has not given before (a record it makes), and a "$req.path" is the request's
        /// field at that path.
        /// </summary>
        private (JToken answer, Type type, int? exitCode) RecordFor(Type type, object req)
        {
            var record = data["records"][type.FullName];
            var request = JObject.FromObject(req);
            int? exitCode = null;
            if (record is JArray answers)
            {
                var entry = answers.FirstOrDefault(a => (a["requestType"] == null || (string)a["requestType"] == req.GetType().FullName)
                    && (a["match"] == null || Matches(a["match"], request)));
                record = entry?["answer"];
                type = entry?["answerType"] is JToken answerType ? typeof(ProcessingInfoBase).Assembly.GetType((string)answerType, true) : type;
                exitCode = (int?)entry?["exitCode"];
            }
            var answer = record?.DeepClone();
            int id = 0;
            foreach (var value in answer?.SelectTokens("$..*").OfType<JValue>().Where(v => ((string)v)?.StartsWith("$") == true).ToList() ?? new List<JValue>())
            {
                if ((string)value == "$new")
                {
                    value.Value = id = id > 0 ? id : Interlocked.Increment(ref lastNewId);
                }
                else if (((string)value).StartsWith("$req."))
                {
                    value.Replace(request.SelectToken(((string)value)[5..])?.DeepClone() ?? JValue.CreateNull());
                }
            }
            return (answer, type, exitCode);
        }

        /// <summary>
        /// Whether a request's field meets a match: {"$in": [...]} is met by a value that meets
        /// one of the list's, an object's named fields meet its own (the others are not looked
        /// at), a list's items meet its items in order, a value is equal.
        /// </summary>
        private static bool Matches(JToken match, JToken value)
        {
            return match is JObject options && options.Count == 1 && options["$in"] is JArray any ? any.Any(o => Matches(o, value))
                : match is JObject fields ? value is JObject && fields.Properties().All(m => Matches(m.Value, value[m.Name]))
                : match is JArray items ? value is JArray list && items.Count == list.Count && items.Zip(list).All(i => Matches(i.First, i.Second))
                : JToken.DeepEquals(match, value);
        }

        /// <summary>Has the CommServe answer requests of one type with another response type.</summary>
        public void SetResponseType(string requestType, string responseType)
        {
            data["responseTypes"][requestType] = responseType;
        }

        /// <summary>
        /// The response type the CommServe answers a request with: the one the data file names,
        /// else the request's name with Req/Request turned into Resp/Response, else GenericResp.
        /// </summary>
        private Type ResponseTypeOf(Type requestType)
        {
            string name = (string)data["responseTypes"][requestType.FullName];
            if (name == null)
            {
                name = requestType.FullName.EndsWith("Request") ? requestType.FullName[..^7] + "Response"
                    : requestType.FullName.EndsWith("Req") ? requestType.FullName[..^3] + "Resp" : "";
            }
            return requestType.Assembly.GetType(name)
                ?? requestType.Assembly.GetType(requestType.Namespace + ".GenericResp")
                ?? typeof(AppMsg.GenericResp);
        }

        /// <summary>
        /// The error code and message of a response: its own errorCode, else that of its first
        /// member message that carries a nonzero one.
        /// </summary>
        public static (int errorCode, string errorMessage) GetError(object response)
        {
            if (response == null)
            {
                return (0, null);
            }
            var type = response.GetType();
            if (type.GetProperty("errorCode")?.GetValue(response) is int code)
            {
                return (code, (string)(type.GetProperty("errorMessage") ?? type.GetProperty("errorString"))?.GetValue(response));
            }
            return type.GetProperties()
                .Where(p => typeof(ProcessingInfoBase).IsAssignableFrom(p.PropertyType))
                .Select(p => GetError(p.GetValue(response)))
                .FirstOrDefault(e => e.errorCode != 0);
        }
    }
}
