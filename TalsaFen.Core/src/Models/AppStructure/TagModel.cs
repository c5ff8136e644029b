/*
 * A named tag on an article, with an order.
 */
namespace TalsaFen.Core.Models.AppStructure;

public class TagModel
{
    public Guid ArticleId { get; set; }
    public string Name { get; set; }
    public int Order { get; set; }
}
