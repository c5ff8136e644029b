namespace TalsaFen.Core.Models;

/// <summary>
/// CSS of a widget or of one of its parts, read from the widget's style JSON.
/// </summary>
public class WidgetStyleModel
{
    public string Label { get; set; }
    public bool IsVisible { get; set; } = true;
    public string BackgroundColor { get; set; }
    public string Color { get; set; }
    public string FontSize { get; set; }
    public string FontFamily { get; set; }
    public string FontWeight { get; set; }
    public string FontStyle { get; set; }
    public string TextDecoration { get; set; }
    public string Margin { get; set; }
    public string Height { get; set; }
    public string TextAlign { get; set; }
    public string Padding { get; set; }
    public string Width { get; set; }
    public string BorderColor { get; set; }
    public string BorderRadius { get; set; }
    public string BorderWidth { get; set; }
    public string BoxShadow { get; set; }
    public string MinHeight { get; set; }
    public string BackgroundImage { get; set; }
}

/// <summary>
/// One tile of a home widget: an article or an issue with its cover.
/// </summary>
public class WidgetContentModel
{
    public string WidgetId { get; set; }
    public string ArticleId { get; set; }
    public string ArticleName { get; set; }
    public string ArticleSummary { get; set; }
    public string ImageSource { get; set; }
    public bool IsDownloaded { get; set; }
}

/// <summary>
/// A widget's general properties JSON (rich text body, image source, button captions).
/// </summary>
public class WidgetGeneralPropertiesModel
{
    public string htmlBody { get; set; }
    public string Src { get; set; }
    public string Text { get; set; }
    public string ButtonText { get; set; }
}
