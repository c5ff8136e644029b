/*
 * A widget placed under a parent. It has a type, style and property strings, a filter, an optional
 * linked publication, skip and take counts, and an order.
 */
namespace TalsaFen.Core.Models.AppStructure;

public class WidgetModel
{
    public Guid Id { get; set; }
    public Guid ParentId { get; set; }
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
