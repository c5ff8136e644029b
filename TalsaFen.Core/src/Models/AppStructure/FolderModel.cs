/*
 * A folder in the app structure tree, linked upward by ParentId and placed by level and order. It
 * carries a publishing type, optional image and widget layout ids, and download flags.
 */
namespace TalsaFen.Core.Models.AppStructure;

public class FolderModel
{
    public Guid Id { get; set; }
    public Guid ParentId { get; set; }
    public string Name { get; set; }
    public string Subtitle { get; set; }
    public Guid? ImageId { get; set; }
    public Guid? WidgetLayoutId { get; set; }
    public string ContentPublishingType { get; set; }
    public string Group { get; set; }
    public bool IsMasterFolder { get; set; }
    public bool IsDownloaded { get; set; }
    /// <summary>
    /// Nullable, unlike IsDownloaded, so a missing value stays distinct from false.
    /// </summary>
    public bool? IsDownloading { get; set; }
    public DateTime? PublishedDate { get; set; }
    /// <summary>
    /// Kept as text, while PublishedDate is a nullable DateTime.
    /// </summary>
    public string UpdatedDate { get; set; }
    public int Level { get; set; }
    public int Order { get; set; }
}
