using TalsaFen.Core.Models.Database;

namespace TalsaFen.Core.Models.AppStructure;

/// <summary>
/// One home tab: the widgets of a publication or of a selected topic folder.
/// </summary>
public class ContentTemplate
{
    public string ParentId { get; set; }
    public string Name { get; set; }
    public List<Widget> Widgets { get; set; } = [];
    public bool IsSelected { get; set; }
}
