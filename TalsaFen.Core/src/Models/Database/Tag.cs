/*
 * A row of the Tags table: a named, ordered tag on an article.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

[Table("Tags")]
public class Tag
{
    [PrimaryKey]
    public string Id { get; set; }
    public string ArticleId { get; set; }
    public string Name { get; set; }
    public int Order { get; set; }
}
