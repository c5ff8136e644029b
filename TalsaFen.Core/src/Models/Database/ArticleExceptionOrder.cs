/*
 * Stored order of an article for one reference id, under its own key.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

public class ArticleExceptionOrder
{
    [PrimaryKey]
    public string Id { get; set; }
    public string ArticleId { get; set; }
    public string ReferenceId { get; set; }
    public int Order { get; set; }
}
