/*
 * A stored widget row keyed by Id, with WidgetModel's fields and ids as text. LinkedPublicationId
 * is the exception and stays a nullable Guid.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

public class Widget
{
    [PrimaryKey]
    public string Id { get; set; }
    public string ParentId { get; set; }
    public string WidgetType { get; set; }
    public string WidgetStyle { get; set; }
    public string ComponentStyles { get; set; }
    public string GeneralProperties { get; set; }
    public string Filter { get; set; }
    public Guid? LinkedPublicationId { get; set; }
    public int SkipIssues { get; set; }
    public int Skip { get; set; }
    public int Take { get; set; }
    public int Order { get; set; }
}
