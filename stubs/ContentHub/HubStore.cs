// Stand-in for the content hub's publication store: reads the sample publications from the data
// folder on every request and composes the packets the app installs (CacheModel, AppStructureModel,
// IssuePacketModel, UpdateArticleModel) with the app's property names, zipped as one JSON entry.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ContentHub;

public record Publication(string Id, string Name, string Folder, string Pin, string HexColor, string ParentPublicationId, int Order, int ContentType);
public record SectionData(string Id, string Name, string Cover);
public record IssueData(string Id, string Name, string Subtitle, DateTime PublishedDate, string Cover, string Theme, List<SectionData> Sections);
public record ArticleData(string Id, string Section, string Name, string Summary, DateTime PublishedDate, DateTime? UpdatedDate, string Image, string Body, List<string> Tags, int Order, int? Pin);

public class HubStore(string dataFolder)
{
    // Values of the app's CacheType enum: Major, Minor, Structure, Content, Article.
    public const int Major = 0, Minor = 1, Structure = 2;

    /// <summary>Stands for the hub's own address in data values, e.g. "{hub}images/logo.png".</summary>
    public const string HubToken = "{hub}";

    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip };

    public string DataFolder { get; } = dataFolder;

    /// <summary>A stable id for something the data names without one (settings, images, layout widgets).</summary>
    public static Guid IdFor(string text) => new(MD5.HashData(Encoding.UTF8.GetBytes(text)));

    private T Read<T>(params string[] path)
    {
        var file = Path.Combine([DataFolder, .. path]);
        return File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file), Options) : default;
    }

    public List<Publication> Publications() => Read<List<Publication>>("publications.json") ?? [];

    /// <summary>A publication by its id or its pin.</summary>
    public Publication Find(string idOrPin) => Publications().FirstOrDefault(p =>
        string.Equals(p.Id, idOrPin, StringComparison.OrdinalIgnoreCase) || (!string.IsNullOrEmpty(p.Pin) && p.Pin == idOrPin));

    public List<IssueData> Issues(Publication p) => Read<List<IssueData>>(p.Folder, "issues.json") ?? [];
    public List<ArticleData> Articles(Publication p) => Read<List<ArticleData>>(p.Folder, "articles.json") ?? [];
    private JsonArray List(Publication p, string file) => Read<JsonArray>(p.Folder, file) ?? [];

    public string ArticleBody(Publication p, ArticleData a) => File.ReadAllText(Path.Combine(DataFolder, p.Folder, a.Body));

    /// <summary>When an article last changed: its dates in the data or the last edit of its body file.</summary>
    public DateTime Updated(Publication p, ArticleData a)
    {
        var edited = File.GetLastWriteTimeUtc(Path.Combine(DataFolder, p.Folder, a.Body));
        return new[] { a.PublishedDate.ToUniversalTime(), a.UpdatedDate?.ToUniversalTime() ?? DateTime.MinValue, edited }.Max();
    }

    private DateTime? FileTime(string location)
    {
        var file = location == null ? null : Path.Combine(DataFolder, location);
        return file != null && File.Exists(file) ? File.GetLastWriteTimeUtc(file) : null;
    }

    #region Packet parts

    private JsonObject Image(string parentId, string location, string caption) => new()
    {
        ["Id"] = IdFor(parentId + "/" + location),
        ["ParentId"] = parentId,
        ["Source"] = Path.GetFileName(location),
        ["Caption"] = caption,
        ["Location"] = location,
        ["DeletedTimeStamp"] = null,
        ["UpdatedTimeStamp"] = FileTime(location),
    };

    /// <summary>When a folder last changed: the newest change of an article in its sections.</summary>
    private DateTime FolderUpdated(Publication p, IEnumerable<SectionData> sections, DateTime published)
    {
        var ids = sections.Select(s => s.Id).ToHashSet();
        return Articles(p).Where(a => ids.Contains(a.Section)).Select(a => Updated(p, a)).DefaultIfEmpty(published.ToUniversalTime()).Max();
    }

    private JsonObject Folder(string id, string parentId, string name, string subtitle, string cover, bool master, DateTime published, DateTime updated, int level, int order, string group) => new()
    {
        ["Id"] = id,
        ["ParentId"] = parentId,
        ["Name"] = name,
        ["Subtitle"] = subtitle,
        ["ImageId"] = IdFor(id + "/" + cover),
        ["WidgetLayoutId"] = null,
        ["ContentPublishingType"] = "StreamBased",
        ["Group"] = group,
        ["IsMasterFolder"] = master,
        ["IsDownloaded"] = false,
        ["IsDownloading"] = false,
        ["PublishedDate"] = published,
        ["UpdatedDate"] = updated.ToString("o"),
        ["Level"] = level,
        ["Order"] = order,
    };

    private JsonObject Issue(Publication p, IssueData issue, int order) => new()
    {
        ["Folder"] = Folder(issue.Id, p.Id, issue.Name, issue.Subtitle, issue.Cover, true, issue.PublishedDate, FolderUpdated(p, issue.Sections, issue.PublishedDate), 0, order, p.Name),
        ["Image"] = Image(issue.Id, issue.Cover, issue.Name),
        ["ThemeToIssue"] = new JsonObject { ["IssueId"] = issue.Id, ["ThemeId"] = issue.Theme ?? Guid.Empty.ToString() },
    };

    private JsonObject Section(Publication p, IssueData issue, SectionData section, int order) => new()
    {
        ["Folder"] = Folder(section.Id, issue.Id, section.Name, issue.Name, section.Cover ?? issue.Cover, false, issue.PublishedDate, FolderUpdated(p, [section], issue.PublishedDate), 1, order, p.Name),
        ["Image"] = Image(section.Id, section.Cover ?? issue.Cover, section.Name),
    };

    private JsonObject Article(Publication p, ArticleData a) => new()
    {
        ["Id"] = a.Id,
        ["ParentId"] = a.Section,
        ["Name"] = a.Name,
        ["Summary"] = a.Summary,
        // As a whole page with a style element, where the app puts the issue's theme.
        ["Content"] = $"<html><head><meta charset=\"utf-8\"><style></style></head><body>{ArticleBody(p, a)}</body></html>",
        ["ExternalId"] = Path.GetFileNameWithoutExtension(a.Body),
        ["ImageId"] = IdFor(a.Id + "/" + a.Image).ToString(),
        ["WebLink"] = HubToken + "web/articles/" + a.Id,
        ["PublishedDate"] = a.PublishedDate,
        ["Level"] = 0,
        ["Order"] = a.Order,
        ["Image"] = Image(a.Id, a.Image, a.Name),
    };

    private static JsonArray Tags(IEnumerable<ArticleData> articles) =>
        [.. articles.SelectMany(a => (a.Tags ?? []).Select((t, i) => new JsonObject { ["ArticleId"] = a.Id, ["Name"] = t, ["Order"] = i + 1 }))];

    private static JsonObject Version(Publication p, int cacheType) =>
        new() { ["Id"] = IdFor(p.Id + "/version/" + cacheType), ["ContentRecieved"] = DateTime.UtcNow, ["ContentType"] = cacheType };

    /// <summary>The app settings, each object value sent as its JSON text; the publication id goes as RelatedEntityId.</summary>
    private JsonArray Settings(Publication p)
    {
        var settings = Read<JsonObject>(p.Folder, "settings.json");
        if (settings == null)
            return [];
        settings["RelatedEntityId"] = p.Id;
        return [.. settings.Select(s => new JsonObject
        {
            ["Id"] = IdFor(p.Id + "/setting/" + s.Key),
            ["Key"] = s.Key,
            ["Value"] = s.Value is JsonValue v ? v.ToString() : s.Value?.ToJsonString(),
        })];
    }

    /// <summary>
    /// A widget with its article filter (SQL over ArticleHtml a and Tags t: its sections, else all of the
    /// publication's, and its tag) and its style and property JSON as text, with at least six part styles.
    /// </summary>
    private JsonArray Widgets(Publication p)
    {
        var issues = Issues(p);
        var all = issues.SelectMany(i => i.Sections).Select(s => s.Id).ToList();
        return [.. List(p, "widgets.json").Select(node =>
        {
            var w = node.AsObject();
            var sections = w["Sections"]?.AsArray().Select(x => x.ToString()).ToList() ?? all;
            var filter = $"a.ParentId in ('{string.Join("', '", sections.Select(Quote))}')" + (w["Tag"] is JsonNode tag ? $" AND t.Name = '{Quote(tag.ToString())}'" : "");
            var styles = w["ComponentStyles"]?.AsArray().Select(x => x.DeepClone()).ToList() ?? [];
            while (styles.Count < 6)
                styles.Add(new JsonObject { ["isVisible"] = true });
            return new JsonObject
            {
                ["Id"] = w["Id"]?.ToString(),
                ["ParentId"] = p.Id,
                ["WidgetType"] = w["WidgetType"]?.ToString(),
                ["WidgetStyle"] = w["WidgetStyle"]?.ToJsonString() ?? "{}",
                ["ComponentStyles"] = new JsonArray([.. styles]).ToJsonString(),
                ["GeneralProperties"] = w["GeneralProperties"]?.ToJsonString() ?? "{}",
                ["Filter"] = filter,
                ["LinkedPublicationId"] = w["LinkedPublicationId"]?.ToString(),
                ["SkipIssues"] = (int?)w["SkipIssues"] ?? 0,
                ["Skip"] = 0,
                ["Take"] = (int?)w["Take"] ?? 0,
                ["Order"] = (int?)w["Order"] ?? 0,
            };
        })];
    }

    private static string Quote(string value) => value.Replace("'", "''");

    /// <summary>Layouts with their widgets; a widget's JSON object is sent as text.</summary>
    public JsonArray Layouts(Publication p) => [.. List(p, "layouts.json").Select(node => new JsonObject
    {
        ["Id"] = node["Id"]?.ToString(),
        ["Name"] = node["Name"]?.ToString(),
        ["Json"] = node["Json"]?.ToJsonString() ?? "{}",
        ["Widgets"] = new JsonArray([.. (node["Widgets"]?.AsArray() ?? []).Select(w => new JsonObject
        {
            ["Id"] = IdFor(node["Id"] + "/" + w["Name"]),
            ["Name"] = w["Name"]?.ToString(),
            ["HTML"] = w["HTML"]?.ToString(),
            ["Json"] = w["Json"]?.ToJsonString() ?? "{}",
        })]),
    })];

    private JsonArray Themes(Publication p) => [.. List(p, "themes.json").Select(t => new JsonObject { ["Id"] = t["Id"]?.ToString(), ["Css"] = t["Css"]?.ToString() })];

    private JsonArray Merged(Publication p) => [.. Publications()
        .Where(m => string.Equals(m.ParentPublicationId, p.Id, StringComparison.OrdinalIgnoreCase))
        .Select(m => new JsonObject
        {
            ["Id"] = IdFor(p.Id + "/merged/" + m.Id),
            ["ParentPublicationId"] = p.Id,
            ["PublicationId"] = m.Id,
            ["Name"] = m.Name,
            ["HexColor"] = m.HexColor,
            ["Order"] = m.Order,
            ["ContentType"] = m.ContentType,
        })];

    #endregion

    #region Packets

    /// <summary>A CacheModel: the whole publication (Major), or only what changed after a time (Minor).</summary>
    public JsonObject Cache(Publication p, int cacheType, DateTime? changedAfter = null, Func<IssueData, bool> issueFilter = null)
    {
        var issues = Issues(p).Where(issueFilter ?? (_ => true)).ToList();
        var sectionIds = issues.SelectMany(i => i.Sections).Select(s => s.Id).ToHashSet();
        var articles = Articles(p).Where(a => sectionIds.Contains(a.Section) && (changedAfter == null || Updated(p, a) > changedAfter)).ToList();
        if (changedAfter != null && issueFilter == null)
        {
            var touched = articles.Select(a => a.Section).ToHashSet();
            issues = issues.Where(i => i.Sections.Any(s => touched.Contains(s.Id))).ToList();
        }
        var major = cacheType == Major;
        return new JsonObject
        {
            ["CacheType"] = cacheType,
            ["ContentVersion"] = Version(p, cacheType),
            ["ApplicationSettings"] = major ? Settings(p) : new JsonArray(),
            ["Themes"] = major ? Themes(p) : new JsonArray(),
            ["Widgets"] = Widgets(p),
            ["Sections"] = new JsonArray([.. issues.SelectMany(i => i.Sections.Select((s, n) => Section(p, i, s, n + 1)))]),
            ["Issues"] = new JsonArray([.. issues.Select((i, n) => Issue(p, i, n + 1))]),
            ["Articles"] = new JsonArray([.. articles.Select(a => Article(p, a))]),
            ["Tags"] = Tags(articles),
            ["ArticleOrder"] = new JsonArray([.. articles.Where(a => a.Pin != null).Select(a => new JsonObject { ["ArticleId"] = a.Id, ["ReferenceId"] = p.Id, ["Order"] = a.Pin })]),
            ["Layouts"] = major ? Layouts(p) : new JsonArray(),
        };
    }

    /// <summary>An AppStructureModel: settings, themes, widgets, issues (without their content), layouts, merged publications.</summary>
    public JsonObject AppStructure(Publication p) => new()
    {
        ["StructureVersion"] = Version(p, Structure),
        ["ApplicationSettings"] = Settings(p),
        ["Themes"] = Themes(p),
        ["Widgets"] = Widgets(p),
        ["Issues"] = new JsonArray([.. Issues(p).Select((i, n) => Issue(p, i, n + 1))]),
        ["Layouts"] = Layouts(p),
        ["MergedPublications"] = Merged(p),
    };

    /// <summary>
    /// An IssuePacketModel for folders (issues or sections, of any publication): their sections,
    /// articles and tags; with a time per folder only the articles changed after it.
    /// </summary>
    public JsonObject IssuePacket(IDictionary<string, DateTime?> folders)
    {
        var sections = new JsonArray();
        var articles = new JsonArray();
        var tags = new List<ArticleData>();
        foreach (var p in Publications())
        {
            var all = Articles(p);
            foreach (var issue in Issues(p))
                foreach (var (section, n) in issue.Sections.Select((s, n) => (s, n)))
                {
                    var key = folders.Keys.FirstOrDefault(k => string.Equals(k, issue.Id, StringComparison.OrdinalIgnoreCase) || string.Equals(k, section.Id, StringComparison.OrdinalIgnoreCase));
                    if (key == null)
                        continue;
                    var changed = all.Where(a => a.Section == section.Id && (folders[key] == null || Updated(p, a) > folders[key])).ToList();
                    if (folders[key] != null && changed.Count == 0)
                        continue;
                    sections.Add(Section(p, issue, section, n + 1));
                    changed.ForEach(a => articles.Add(Article(p, a)));
                    tags.AddRange(changed);
                }
        }
        return new JsonObject { ["Sections"] = sections, ["Articles"] = articles, ["Tags"] = Tags(tags) };
    }

    /// <summary>An UpdateArticleModel: the articles of the given issues changed after a time.</summary>
    public JsonObject UpdatedArticles(IEnumerable<string> issueIds, DateTime changedAfter)
    {
        var ids = issueIds.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var articles = new JsonArray();
        foreach (var p in Publications())
        {
            var sectionIds = Issues(p).Where(i => ids.Contains(i.Id)).SelectMany(i => i.Sections).Select(s => s.Id).ToHashSet();
            foreach (var a in Articles(p).Where(a => sectionIds.Contains(a.Section) && Updated(p, a) > changedAfter))
                articles.Add(Article(p, a));
        }
        return new JsonObject { ["Articles"] = articles };
    }

    /// <summary>The settings a pin app keeps for the publication its pin names (AppSettingsModel).</summary>
    public JsonObject AppInfo(Publication p)
    {
        var settings = Read<JsonObject>((p.ParentPublicationId == null ? p : Find(p.ParentPublicationId)).Folder, "settings.json");
        return new JsonObject { ["ApplicationId"] = settings?["AppId"]?.ToString(), ["PublicationId"] = p.Id, ["AIModel"] = settings?["AiModel"]?.ToString(), ["ContentType"] = 1 };
    }

    #endregion

    /// <summary>The packet's JSON with the hub's address filled in, zipped as the archive's one entry.</summary>
    public static byte[] Zip(string entryName, JsonNode packet, string hubAddress)
    {
        using var memory = new MemoryStream();
        using (var archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
        {
            using var writer = new StreamWriter(archive.CreateEntry(entryName).Open(), new UTF8Encoding(false));
            writer.Write(Resolve(packet, hubAddress));
        }
        return memory.ToArray();
    }

    public static string Resolve(JsonNode node, string hubAddress) => node.ToJsonString().Replace(HubToken, hubAddress);
}
