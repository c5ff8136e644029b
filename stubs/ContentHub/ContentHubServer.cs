// Stand-in for the content hub server: builds the web application and maps the content endpoints
// that ContentService, ContactService and the app's pages call (packets, layouts, images, pages).
using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.FileProviders;

namespace ContentHub;

public static class ContentHubServer
{
    private static readonly Lock OutboxLock = new();

    /// <summary>
    /// Builds the hub from settings given as "--Name=value" (or CONTENTHUB_Name variables): Port (http,
    /// default 5100) and HttpsPort (default 5101; 0 takes a free port, read from app.Urls once started),
    /// DataFolder, CertificateFile, TrustCertificate (default true), SearchKey, OpenAIKey, SearchIndexName.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Configuration.Sources.Clear();
        builder.Configuration.AddEnvironmentVariables("CONTENTHUB_").AddCommandLine(args);
        var config = builder.Configuration;
        var certificate = HubCertificate.Load(config["CertificateFile"] ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ContentHub", "contenthub-localhost.pfx"),
            config["TrustCertificate"] != "false");
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.Listen(IPAddress.Loopback, int.Parse(config["Port"] ?? "5100"));
            kestrel.Listen(IPAddress.Loopback, int.Parse(config["HttpsPort"] ?? "5101"), listen => listen.UseHttps(certificate));
        });
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

        var store = new HubStore(config["DataFolder"] ?? Path.Combine(AppContext.BaseDirectory, "ContentHubData"));
        var app = builder.Build();
        MapContent(app, store);
        HubAuth.Map(app, store);
        HubSearch.Map(app, store, config);
        return app;
    }

    private static string HubAddress(HttpRequest request) => $"{request.Scheme}://{request.Host}/";

    private static IResult Packet(HttpRequest request, string name, JsonNode packet) =>
        Results.File(HubStore.Zip(name + ".json", packet, HubAddress(request)), "application/zip", name + ".zip");

    private static IResult Json(HttpRequest request, JsonNode node) => Results.Content(HubStore.Resolve(node, HubAddress(request)), "application/json");

    internal static async Task<JsonNode> ReadJson(HttpRequest request)
    {
        var text = await new StreamReader(request.Body).ReadToEndAsync();
        try
        {
            return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static DateTime? ParseDate(string text) =>
        DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date) ||
        DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date)
            ? date : null;

    private static IResult Folders(HttpRequest request, HubStore store, string name, string id)
    {
        var packet = store.IssuePacket(new Dictionary<string, DateTime?> { [id] = null });
        return packet["Sections"]!.AsArray().Count == 0 ? Results.NotFound() : Packet(request, name, packet);
    }

    private static void MapContent(WebApplication app, HubStore store)
    {
        var images = Path.Combine(store.DataFolder, "images");
        if (Directory.Exists(images))
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(images), RequestPath = "/images" });
        // Assets the app names by their path on the hub, e.g. the header's menu icon.
        var assets = Path.Combine(store.DataFolder, "DataStore");
        if (Directory.Exists(assets))
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(assets), RequestPath = "/DataStore" });

        app.MapGet("/", () => store.Publications().Select(p => new { p.Id, p.Name, p.ParentPublicationId }));

        // A publication's whole content, by its id or its pin.
        app.MapGet("/api/app/getMajorCacheContentV3/{id}", (string id, HttpRequest request, ILogger<HubStore> log) =>
        {
            if (store.Find(id) is not { } p)
                return Results.NotFound();
            log.LogInformation("Major cache of {Name}", p.Name);
            return Packet(request, "majorcache", store.Cache(p, HubStore.Major));
        });

        // Packets are composed on each request, so a rebuild only checks that the publication composes.
        app.MapGet("/api/app/rebuildMajorCacheContentV3/{id}", (string id, ILogger<HubStore> log) =>
        {
            if (store.Find(id) is not { } p)
                return Results.NotFound();
            var packet = store.Cache(p, HubStore.Major);
            log.LogInformation("Rebuilt {Name}: {Count} articles", p.Name, packet["Articles"]!.AsArray().Count);
            return Results.Json((int)HttpStatusCode.OK);
        });

        // Body { cacheDate, IsPinApp }: what changed after cacheDate (CacheModel, Minor). Body [{ Key: folder id,
        // Value: its UpdatedDate }] (the app's folder versions): those folders' changed articles (IssuePacketModel).
        app.MapPost("/api/app/getMinorCacheContentV3/{id}", async (string id, HttpRequest request) =>
        {
            if (store.Find(id) is not { } p)
                return Results.NotFound();
            var body = await ReadJson(request);
            if (body is JsonArray versions)
                return Packet(request, "content", store.IssuePacket(versions.Where(v => v?["Key"] != null)
                    .ToDictionary(v => v["Key"].ToString(), v => ParseDate(v["Value"]?.ToString()) ?? DateTime.MinValue as DateTime?)));
            var since = ParseDate(body?["cacheDate"]?.ToString()) ?? DateTime.MinValue;
            return Packet(request, "minorcache", store.Cache(p, HubStore.Minor, since));
        });

        app.MapGet("/api/layout/getapplayoutsbypublicationidasync/{id}", (string id, HttpRequest request) =>
            store.Find(id) is { } p ? Json(request, store.Layouts(p)) : Results.NotFound());

        app.MapGet("/api/app/getByPin/{pin}", (string pin) =>
            store.Publications().FirstOrDefault(p => p.Pin == pin) is { } p ? Results.Content(store.AppInfo(p).ToJsonString(), "application/json") : Results.NotFound());

        app.MapGet("/api/ContentEntity/getContentZipByFolderId/{id}", (string id, HttpRequest request) => Folders(request, store, "folder", id));

        app.MapGet("/api/App/getIssueById/{id}", (string id, HttpRequest request) => Folders(request, store, "issue", id));

        app.MapGet("/api/App/getStructureCache/{id}", (string id, HttpRequest request) =>
            store.Find(id) is { } p ? Packet(request, "structure", store.AppStructure(p)) : Results.NotFound());

        // Body AppStructureRequestModel { Id, ContentType, ContentRecieved }; the structure is small, so it is sent whole.
        app.MapPost("/api/App/getStructureCacheV2/{id}", async (string id, HttpRequest request) =>
        {
            await ReadJson(request);
            return store.Find(id) is { } p ? Packet(request, "structure", store.AppStructure(p)) : Results.NotFound();
        });

        // Body UpdateRequestModel { Id, ContentRecieved, ContentType, IssueIdList: "id1,id2" } (UpdateArticleModel).
        app.MapPost("/api/App/getUpdatedArticles/{parentId}", async (string parentId, HttpRequest request) =>
        {
            var body = await ReadJson(request);
            var issues = (body?["IssueIdList"]?.ToString() ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var since = ParseDate(body?["ContentRecieved"]?.ToString()) ?? DateTime.MinValue;
            return Packet(request, "articles", store.UpdatedArticles(issues, since));
        });

        // Body: the date of the newest folder the app has, as plain text; answers the issues published after it.
        app.MapPost("/services/ContentEndpoint/GetNewAppContentPack/{id}", async (string id, HttpRequest request) =>
        {
            if (store.Find(id) is not { } p)
                return Results.NotFound();
            var text = (await new StreamReader(request.Body).ReadToEndAsync()).Trim('"', ' ');
            if (ParseDate(text) is not { } after)
                return Results.BadRequest();
            return Packet(request, "minorcache", store.Cache(p, HubStore.Minor, null, i => i.PublishedDate.ToUniversalTime() > after));
        });

        // ContactFormModel { Name, Email, Message }: appended to sent-messages.jsonl in the data folder.
        app.MapPost("/api/App/SendEmail/{publicationId}", async (string publicationId, HttpRequest request, ILogger<HubStore> log) =>
        {
            var body = await ReadJson(request) as JsonObject;
            var email = body?["Email"]?.ToString();
            var message = body?["Message"]?.ToString();
            if (store.Find(publicationId) is not { } p || string.IsNullOrWhiteSpace(email) || !email.Contains('@') || string.IsNullOrWhiteSpace(message))
                return Results.BadRequest();
            var line = new JsonObject { ["Received"] = DateTime.UtcNow, ["PublicationId"] = p.Id, ["Name"] = body["Name"]?.ToString(), ["Email"] = email, ["Message"] = message };
            lock (OutboxLock)
                File.AppendAllText(Path.Combine(store.DataFolder, "sent-messages.jsonl"), line.ToJsonString() + Environment.NewLine);
            log.LogInformation("Message for {Publication} from {Email}: {Message}", p.Name, email, message);
            return Results.Json(true);
        });

        // Pages that the settings point at (privacy policy, terms, contact).
        app.MapGet("/pages/{name}", (string name) =>
        {
            var file = Path.Combine(store.DataFolder, "pages", Path.GetFileName(name) + ".html");
            return File.Exists(file) ? Results.Content(File.ReadAllText(file), "text/html") : Results.NotFound();
        });

        // An article's web link (the WebLink of its packet).
        app.MapGet("/web/articles/{id}", (string id) =>
        {
            foreach (var p in store.Publications())
                if (store.Articles(p).FirstOrDefault(a => string.Equals(a.Id, id, StringComparison.OrdinalIgnoreCase)) is { } a)
                    return Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><base href=\"/\"><title>{WebUtility.HtmlEncode(a.Name)}</title></head>" +
                        $"<body><h1>{WebUtility.HtmlEncode(a.Name)}</h1>{store.ArticleBody(p, a)}</body></html>", "text/html");
            return Results.NotFound();
        });
    }
}
