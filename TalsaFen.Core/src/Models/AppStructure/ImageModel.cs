/*
 * An image record under a parent: its source, caption and location, with timestamps that stay null
 * until they are set.
 */
namespace TalsaFen.Core.Models.AppStructure;

public class ImageModel
{
    public Guid Id { get; set; }
    public Guid ParentId { get; set; }
    public string Source { get; set; }
    public string Caption { get; set; }
    public string Location { get; set; }
    public DateTime? DeletedTimeStamp { get; set; }
    public DateTime? UpdatedTimeStamp { get; set; }
}
