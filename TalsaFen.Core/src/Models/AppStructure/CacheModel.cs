using TalsaFen.Core.Models.Enums;

namespace TalsaFen.Core.Models.AppStructure;

/// <summary>
/// A major or minor cache packet: everything a publication needs, as the server sends it.
/// </summary>
public class CacheModel
{
    public CacheType CacheType { get; set; }
    public ContentVersionModel ContentVersion { get; set; }
    public List<ApplicationSettingsModel> ApplicationSettings { get; set; } = [];
    public List<ThemeModel> Themes { get; set; } = [];
    public List<WidgetModel> Widgets { get; set; } = [];
    public List<SectionModel> Sections { get; set; } = [];
    public List<IssueModel> Issues { get; set; } = [];
    public List<ArticleModel> Articles { get; set; } = [];
    public List<TagModel> Tags { get; set; } = [];
    public List<ArticleOrderModel> ArticleOrder { get; set; } = [];
    public List<LayoutModel> Layouts { get; set; } = [];
}
