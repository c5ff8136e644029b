/*
 * An article row in the ArticleHtml table, keyed by Id. Unlike ArticleModel it keeps ids as text,
 * and it adds a BaseUrl.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

[Table("ArticleHtml")]
public class Article
{
    [PrimaryKey]
    public string Id { get; set; }
    public string ParentId { get; set; }
    public string Name { get; set; }
    public string Summary { get; set; }
    public string Content { get; set; }
    public string BaseUrl { get; set; }
    public string ExternalId { get; set; }
    public string ImageId { get; set; }
    public string WebLink { get; set; }
    public DateTime PublishedDate { get; set; }
    public int Level { get; set; }
    public int Order { get; set; }
}
