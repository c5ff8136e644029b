namespace TalsaFen.Core.Models.AppStructure;

/// <summary>
/// The structure packet: settings, look and issue list, without article content. Any part may be absent.
/// </summary>
public class AppStructureModel
{
    public ContentVersionModel StructureVersion { get; set; }
    public List<ApplicationSettingsModel> ApplicationSettings { get; set; }
    public List<ThemeModel> Themes { get; set; }
    public List<WidgetModel> Widgets { get; set; }
    public List<IssueModel> Issues { get; set; }
    public List<LayoutModel> Layouts { get; set; }
    public List<MergedPublicationModel> MergedPublications { get; set; }
}
