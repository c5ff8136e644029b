/*
 * A stored widget of a layout, tied to it by LayoutId, with its HTML and JSON.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

public class LayoutWidget
{
    [PrimaryKey]
    public Guid Id { get; set; }
    public Guid LayoutId { get; set; }
    public string Name { get; set; }
    public string HTML { get; set; }
    public string Json { get; set; }
}
