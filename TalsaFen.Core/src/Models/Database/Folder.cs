/*
 * A folder row in SQLite, keyed by Id. It mirrors FolderModel with ids as text and non-nullable
 * flags, and adds download-queue and selection flags.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

public class Folder
{
    [PrimaryKey]
    public string Id { get; set; }
    public string ParentId { get; set; }
    public string Name { get; set; }
    public string Subtitle { get; set; }
    public string ImageId { get; set; }
    public string WidgetLayoutId { get; set; }
    public string ContentPublishingType { get; set; }
    public string Group { get; set; }
    public bool IsMasterFolder { get; set; }
    public bool IsDownloaded { get; set; }
    public bool IsDownloading { get; set; }
    public bool IsDownloadInQueue { get; set; }
    public bool IsSelected { get; set; }
    public DateTime PublishedDate { get; set; }
    public string UpdatedDate { get; set; }
    public int Level { get; set; }
    public int Order { get; set; }
}
