/*
 * Renders a stored HTML body inside a styled container: OnInitializedAsync reads htmlBody from the
 * widget's GeneralProperties JSON and computes the container style, and BuildRenderTree writes
 * that HTML out as markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models;
using System.Text.Json;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages.Components
{
    public class RichTextWidget : BaseWidgetViewModel
    {
        WidgetStyleModel widgetStyle;
        [Parameter]
        public Widget Widget { get; set; }
        public string Text{ get; set; }
        [Inject] IAppConfig _appConfig { get; set; }
        [Inject] IContentRepository _contentRepository { get; set; }
        protected override async Task OnInitializedAsync()
        {
            // If parsing or styling throws, the exception is discarded, Text and widgetStyle keep
            // their earlier values (null on first initialisation), and rendering still goes ahead.
            try
            {
                var widgetProperties = JsonSerializer.Deserialize<WidgetGeneralPropertiesModel>(Widget.GeneralProperties);

                widgetStyle = GetWidgetStyling(Widget);
                Text = widgetProperties.htmlBody;
            }
            catch (Exception ex)
            {
                return;
            }
           
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", GenerateStyleSheet(widgetStyle));
            builder.AddAttribute(2, "class", "rt-text-editor");
            // Casting to MarkupString makes Blazor insert Text as HTML instead of encoding it as
            // plain text.
            builder.AddContent(3, (MarkupString)Text);
            builder.CloseElement();
        }
    }
}
