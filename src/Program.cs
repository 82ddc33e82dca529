/*
 * Builds the web host, registers the session, logger, CommServe and database-context services as
 * singletons, and serves one POST route that reaches handler methods by reflection. A request
 * needs a session user, then names a handler type and a method. Values from the query string and
 * the JSON body are gathered into one object and matched to parameters by name, and the best
 * fitting overload runs on a new handler instance. A HandlerException from the method becomes its
 * own status and error body, and other exceptions become 500. Results go out as a stream, as XML
 * or as JSON.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GALLANIX.WebServer.CommServe;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton<IWebSessionInfoService, WebSessionInfoService>();
builder.Services.AddSingleton<ICVManagedLoggerService, CVManagedLoggerService>();
builder.Services.AddSingleton(CommServ.Instance);
builder.Services.AddSingleton<IDistributedSystemDbContext, DistributedSystemDbContext>();
builder.Services.AddSingleton<ICommServeRESTApiDBContext, CommServeRESTApiDBContext>();
builder.Services.AddSingleton<ICometDbContext, CometDbContext>();
builder.Services.AddSingleton<IJobManagerDbContext, JobManagerDbContext>();
builder.Services.AddSingleton<IBrowseDBContext, BrowseDBContext>();
builder.Services.AddSingleton<IWorkflowDbContext, WorkflowDbContext>();
builder.Services.AddSingleton<ISyncUploadDownloadDbContext, SyncUploadDownloadDbContext>();
builder.Services.AddSingleton<ICVEdgePlanDbContext, EdgePlanDbContext>();
builder.Services.AddSingleton<ICVIDAEntityDbContext, CVIDAEntityDbContext>();
builder.Services.AddSingleton<IShareDBContext, ShareDBContext>();
builder.Services.AddSingleton<IBackendProcessorService, BackendProcessorService>();
builder.Services.AddSingleton<ICVCloudConnectorDbContext, CloudConnectorDbContext>();
builder.Services.AddSingleton<ILaptopClientDbContext, LaptopClientDbContext>();
// Two separate singleton registrations, so ILaptopClientDbContext and ICVClientDbContext each get
// their own LaptopClientDbContext instance.
builder.Services.AddSingleton<ICVClientDbContext, LaptopClientDbContext>();
builder.Services.AddSingleton<ICVAuthDbContext, AuthDbContext>();
builder.Services.AddSingleton<IVirtualizationDbContext, VirtualizationDbContext>();
builder.Services.AddSingleton<ICVMongoDBContext, MongoDBContext>();
builder.Services.AddSingleton<IIntelliSnapDbContext, IntelliSnapDbContext>();
builder.Services.AddSingleton<IPlanDbContext, PlanDbContext>();
builder.Services.AddSingleton<ICVMCCDbContext, MCCDbContext>();
builder.Services.AddSingleton<ICVReplicationDbContext, ReplicationDbContext>();
builder.Services.AddSingleton<ICVUsersDbContext, UsersDbContext>();

var app = builder.Build();
// Handlers and helpers read services through this static, as XMLHelper does for its logger, so it
// has to be set before app.Run starts serving.
CVWebHandlerBase.HostServices = app.Services;

// POST /api/{handler}/{method}: the handler's public method of that name, its parameters bound by
// name from the query and the JSON body (or its one message parameter from an XML body).
app.MapPost("/api/{handler}/{method}", async (HttpContext context, string handler, string method) =>
{
    // Runs before the handler lookup, so a caller without a session user gets 401 even for a
    // handler or method that does not exist.
    if (context.RequestServices.GetRequiredService<IWebSessionInfoService>().User == null)
    {
        return Results.Json(new { errorCode = 401, errorMessage = "Unknown or missing Authtoken" }, statusCode: 401);
    }
    // Handler names match case-sensitively, and only public concrete CVWebHandlerBase subclasses
    // under a Handlers namespace qualify, so /api/Region/GetRegions finds Region; no match leaves
    // handlerType null, which ends in the 404 below.
    var handlerType = typeof(CVWebHandlerBase).Assembly.GetTypes().FirstOrDefault(t => t.IsPublic && !t.IsAbstract && t.Name == handler
        && (t.Namespace ?? "").StartsWith("GALLANIX.WebServer.Handlers") && typeof(CVWebHandlerBase).IsAssignableFrom(t));
    string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
    bool xmlBody = context.Request.ContentType?.Contains("xml") == true;
    // Query values become JSON strings, with repeated keys joined by commas, and are converted to
    // each parameter's type later.
    var given = new JObject(context.Request.Query.Select(q => new JProperty(q.Key, q.Value.ToString())));
    if (!xmlBody && body.Trim().Length > 0)
    {
        // Body properties replace query properties of the same name; a body that is not a JSON
        // object throws here, before the try below.
        given.Merge(JObject.Parse(body));
    }
    // Parameter names match without regard to case; in an XML request any message-typed parameter
    // counts as given because it is read from the body.
    bool IsGiven(ParameterInfo p) => given.GetValue(p.Name, StringComparison.OrdinalIgnoreCase) != null || (xmlBody && typeof(ProcessingInfoBase).IsAssignableFrom(p.ParameterType));
    // Keeps overloads whose every parameter is given or defaulted, then prefers the one using the
    // most given values, then the shortest. With only regionId=5 sent, GetRegions(int regionId)
    // beats GetRegions(int regionId, int page = 0), since both use one value.
    var target = handlerType?.GetMethods(BindingFlags.Public | BindingFlags.Instance)
        .Where(m => m.Name == method && !m.IsGenericMethodDefinition && m.DeclaringType != typeof(object))
        .Where(m => m.GetParameters().All(p => IsGiven(p) || p.HasDefaultValue))
        .OrderByDescending(m => m.GetParameters().Count(IsGiven)).ThenBy(m => m.GetParameters().Length).FirstOrDefault();
    if (target == null)
    {
        return Results.Json(new { errorCode = 404, errorMessage = $"No method {handler}.{method} takes these parameters" }, statusCode: 404);
    }
    // Every message-typed parameter of an XML request is decoded from the same body into a new
    // instance; a JSON value that cannot convert to its parameter type throws here, outside the
    // try.
    var values = target.GetParameters().Select(p =>
        xmlBody && typeof(ProcessingInfoBase).IsAssignableFrom(p.ParameterType) ? XmlManagedMsg.XMLDecoder.ReadXml(body, Activator.CreateInstance(p.ParameterType))
        : given.GetValue(p.Name, StringComparison.OrdinalIgnoreCase) is JToken value ? value.ToObject(p.ParameterType)
        : p.DefaultValue).ToArray();
    object result;
    try
    {
        // A fresh handler, built with its parameterless constructor, serves each request.
        result = target.Invoke(Activator.CreateInstance(handlerType), values);
    }
    catch (TargetInvocationException e) when (e.InnerException is HandlerException error)
    {
        // An exception with an empty message that carries an XML message takes its code and text
        // from that message through CommServ.GetError.
        var (errorCode, errorMessage) = error.Message == "" && error.xmlMessage != null ? CommServ.GetError(error.xmlMessage) : (error.ErrorCode, error.Message);
        return Results.Json(new { errorCode, errorMessage }, statusCode: (int)error.StatusCode);
    }
    catch (TargetInvocationException e)
    {
        // Any other exception from the method answers 500 with the inner exception's message.
        return Results.Json(new { errorCode = 500, errorMessage = e.InnerException.Message }, statusCode: 500);
    }
    if (result is Stream stream)
    {
        return Results.Stream(stream, "application/octet-stream");
    }
    // Streams go out as bytes whatever Accept says; XML is chosen only when Accept mentions xml
    // and the result is a message, and everything else, a null result included, is serialized as
    // JSON.
    if (context.Request.Headers.Accept.ToString().Contains("xml") && result is ProcessingInfoBase message)
    {
        return Results.Content(message.ToXML(), "application/xml");
    }
    return Results.Content(JsonConvert.SerializeObject(result), "application/json");
});

app.Run();

public partial class Program
{
}
