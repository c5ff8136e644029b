/*
 * Turns a widget's stored JSON into style, property and data models, renders a style model as
 * inline CSS declarations, and fills layout HTML templates. The template steps each take and
 * return HTML, so they chain: placeholders get content property values, elements with a content's
 * class get its style, and the container style wraps the result in a div. The Task-returning
 * methods finish synchronously.
 */
using System.Text.Json;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Components;
using TalsaFen.Client.Models;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.ViewModels.Base
{
    /// <summary>
    /// Base of the widgets: reads a widget's style and property JSON and turns styles into inline
    /// CSS; fills the HTML templates of layout widgets.
    /// </summary>
    public class BaseWidgetViewModel : ComponentBase
    {
        [Inject] private IAppConfig _widgetAppConfig { get; set; }

        /// <summary>
        /// Property names bind regardless of case, so "backgroundColor" and "BackgroundColor" both
        /// fill the same property.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new() { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// Null, blank or literal "null" JSON yields a fresh T rather than null; malformed JSON
        /// throws JsonException to the caller.
        /// </summary>
        private static T Read<T>(string json) where T : new()
            => string.IsNullOrWhiteSpace(json) ? new T() : JsonSerializer.Deserialize<T>(json, jsonOptions) ?? new T();

        protected WidgetStyleModel GetWidgetStyling(Widget widget) => Read<WidgetStyleModel>(widget?.WidgetStyle);

        /// <summary>
        /// ComponentStyles holds a JSON array; blank input yields an empty array, so callers can
        /// index or loop without a null check.
        /// </summary>
        protected WidgetStyleModel[] GetComponentStyling(Widget widget)
            => string.IsNullOrWhiteSpace(widget?.ComponentStyles) ? [] : JsonSerializer.Deserialize<WidgetStyleModel[]>(widget.ComponentStyles, jsonOptions) ?? [];

        protected WidgetGeneralPropertiesModel GetComponentProperties(Widget widget) => Read<WidgetGeneralPropertiesModel>(widget?.GeneralProperties);

        protected WidgetDataModel GetWidgetData(LayoutWidget widget) => Read<WidgetDataModel>(widget?.Json);

        /// <summary>
        /// Inline CSS of the set values only, e.g. "color: #fff; font-size: 12px; ".
        /// </summary>
        protected string GenerateStyleSheet(WidgetStyleModel style)
        {
            if (style == null)
                return string.Empty;
            (string Name, string Value)[] rules =
            [
                ("background-color", style.BackgroundColor), ("color", style.Color), ("font-size", style.FontSize),
                ("font-family", style.FontFamily), ("font-weight", style.FontWeight), ("font-style", style.FontStyle),
                ("text-decoration", style.TextDecoration), ("margin", style.Margin), ("height", style.Height),
                ("text-align", style.TextAlign), ("padding", style.Padding), ("width", style.Width),
                ("border-color", style.BorderColor), ("border-radius", style.BorderRadius), ("border-width", style.BorderWidth),
                ("box-shadow", style.BoxShadow), ("min-height", style.MinHeight), ("background-image", style.BackgroundImage),
            ];
            // Only non-empty values are emitted, in the list's fixed order, each ending in "; ".
            // For example, a style whose only value is BackgroundImage "url(a.png)" gives
            // "background-image: url(a.png); ".
            return string.Concat(rules.Where(x => !string.IsNullOrEmpty(x.Value)).Select(x => $"{x.Name}: {x.Value}; "));
        }

        /// <summary>
        /// Absolute addresses and data URIs stay; a relative path is put under the CMS domain.
        /// </summary>
        protected string GetImageSource(string src, string domain)
        {
            // The "http" test ignores case and also matches https; the "data:" test is
            // case-sensitive.
            if (string.IsNullOrEmpty(src) || src.StartsWith("http", StringComparison.OrdinalIgnoreCase) || src.StartsWith("data:"))
                return src;
            return (domain ?? string.Empty).TrimEnd('/') + "/" + src.TrimStart('/');
        }

        protected string GetOverlayIcon() => _widgetAppConfig.GetConfigurationValue<string>("DownloadOverlayIcon");

        /// <summary>
        /// Each content property fills the next free {{name}} placeholder, so repeated placeholders
        /// take the values of successive contents.
        /// </summary>
        protected Task<string> FetchAndReplaceContentProperties(List<WidgetDataContentModel> contents, string html)
        {
            html ??= string.Empty;
            foreach (var property in (contents ?? []).SelectMany(x => x.Properties ?? []))
            {
                var token = "{{" + property.Key + "}}";
                // An ordinal search finds the first occurrence still present. With html
                // "{{t}}|{{t}}" and contents giving t="A" then t="B", the result is "A|B"; a key
                // with no placeholder left is skipped.
                var index = html.IndexOf(token, StringComparison.Ordinal);
                if (index >= 0)
                    html = html.Remove(index, token.Length).Insert(index, property.Value ?? string.Empty);
            }
            return Task.FromResult(html);
        }

        /// <summary>
        /// Adds each content's style inline to the elements that carry its class name.
        /// </summary>
        protected Task<string> FetchContentStyles(string html, List<WidgetDataContentModel> contents)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html ?? string.Empty);
            foreach (var content in (contents ?? []).Where(x => !string.IsNullOrEmpty(x.ClassName) && x.Styles != null))
            {
                // The class attribute is padded with spaces, so "card" matches class="big card"
                // but not class="cardx".
                var nodes = document.DocumentNode.SelectNodes($"//*[contains(concat(' ', normalize-space(@class), ' '), ' {content.ClassName} ')]");
                // SelectNodes returns null when nothing matches. New declarations go after any
                // existing inline style, so the content style wins for a repeated property.
                foreach (var node in nodes ?? Enumerable.Empty<HtmlNode>())
                    node.SetAttributeValue("style", node.GetAttributeValue("style", string.Empty) + GenerateStyleSheet(content.Styles));
            }
            return Task.FromResult(document.DocumentNode.OuterHtml);
        }

        /// <summary>
        /// Null styles pass the HTML through unchanged; any other style model wraps it in a div,
        /// even when the generated sheet is empty.
        /// </summary>
        protected Task<string> FetchContainerStyles(string html, WidgetStyleModel styles)
            => Task.FromResult(styles == null ? html : $"<div style=\"{GenerateStyleSheet(styles)}\">{html}</div>");
    }
}
