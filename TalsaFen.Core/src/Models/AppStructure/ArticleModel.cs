/*
 * An article of the app structure, placed under its parent by ParentId, with a level and an order.
 * Image carries the image record, and ImageId holds its id as text.
 */
namespace TalsaFen.Core.Models.AppStructure;

public class ArticleModel
{
    public Guid Id { get; set; }
    public Guid ParentId { get; set; }
    public string Name { get; set; }
    public string Summary { get; set; }
    public string Content { get; set; }
    public string ExternalId { get; set; }
    public string ImageId { get; set; }
    public string WebLink { get; set; }
    public DateTime PublishedDate { get; set; }
    public int Level { get; set; }
    public int Order { get; set; }
    public ImageModel Image { get; set; }
}
