using TalsaFen.Core.Models;

namespace TalsaFen.Client.Models;

/// <summary>
/// The JSON of a layout widget: the container style and the contents whose properties fill the
/// {{name}} placeholders of the widget HTML and whose styles apply to the elements of ClassName.
/// </summary>
public class WidgetDataModel
{
    public WidgetDataPropertiesModel Properties { get; set; } = new();
    public List<WidgetDataContentModel> Contents { get; set; } = [];
}

public class WidgetDataPropertiesModel
{
    public WidgetStyleModel Styles { get; set; }
}

public class WidgetDataContentModel
{
    public string ClassName { get; set; }
    public Dictionary<string, string> Properties { get; set; } = [];
    public WidgetStyleModel Styles { get; set; }
}
