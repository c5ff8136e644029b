/*
 * A layout with its JSON and the widgets it holds; Widgets starts empty rather than null.
 */
namespace TalsaFen.Core.Models.AppStructure;

public class LayoutModel
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Json { get; set; }
    public List<LayoutWidgetModel> Widgets { get; set; } = [];
}

/// <summary>
/// One widget of a layout, with its HTML and JSON.
/// </summary>
public class LayoutWidgetModel
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string HTML { get; set; }
    public string Json { get; set; }
}
