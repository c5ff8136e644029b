namespace TalsaFen.Core.Models.Menu;

/// <summary>
/// An issue (or article) row of a publication in the flyout, with its download state.
/// </summary>
public class FlyoutMenuModel
{
    public string Id { get; set; }
    public string ParentId { get; set; }
    public string Name { get; set; }
    public bool IsDownloaded { get; set; }
    public bool IsDownloading { get; set; }
    public bool IsDownloadWaiting { get; set; }
    public double ProgressBarValue { get; set; }
}

/// <summary>
/// A folder (HasChildren) or article row of an issue's contents menu.
/// </summary>
public class FlyoutSubmenuModel
{
    public string Id { get; set; }
    public string ParentId { get; set; }
    public string Name { get; set; }
    public bool HasChildren { get; set; }
    public bool PanelOpened { get; set; }
    public bool IsArticalSelected { get; set; }
    public string BgColor { get; set; }
    public string BorderColor { get; set; }
}
