/*
 * A row of ContentReferences linking a parent to a reference id with text; no primary key is
 * declared.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

[Table("ContentReferences")]
public class ContentReference
{
    public string ParentId { get; set; }
    public string ReferenceId { get; set; }
    public string Text { get; set; }
}
