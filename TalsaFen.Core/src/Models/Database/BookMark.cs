/*
 * A saved bookmark. ArticleId is the key, so there is at most one per article; title, note, type
 * and saved date are text.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

public class BookMark
{
    [PrimaryKey]
    public string ArticleId { get; set; }
    public string ArticleTitle { get; set; }
    public string ParentId { get; set; }
    public string SectionId { get; set; }
    public string SavedDate { get; set; }
    public string Note { get; set; }
    public string Type { get; set; }
}
