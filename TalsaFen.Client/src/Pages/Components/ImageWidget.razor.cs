/*
 * Renders a widget as a single styled image. OnInitializedAsync reads the widget style, the
 * component styles and the component properties from Widget through base class helpers, and
 * BuildRenderTree turns them into a wrapper div style, an img style taken from the first component
 * style, and an image source built by GetImageSource from the Src property and ReptileCMSDomain.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages.Components
{
    public class ImageWidget : BaseWidgetViewModel
    {
        // Injected Services
        [Inject] private IAppConfig _appConfig { get; set; }

        [Inject] private IContentRepository _contentRepository { get; set; }

        // Parameters
        [Parameter] public List<WidgetContentModel> Items { get; set; }
        [Parameter] public Widget Widget { get; set; }

        // Private Fields
        private WidgetStyleModel widgetStyle;
        private WidgetStyleModel[] componentStyles;
        private WidgetGeneralPropertiesModel componentProperties;

        protected override async Task OnInitializedAsync()
        {
            // Read only at initialization; later changes to the Widget parameter are not reread.
            widgetStyle = GetWidgetStyling(Widget);
            componentStyles = GetComponentStyling(Widget);
            componentProperties = GetComponentProperties(Widget);
        }

        // Builds the component's render tree
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", GenerateStyleSheet(widgetStyle));
            __builder.AddAttribute(2, "class", "rt-image-widget");
            __builder.OpenElement(3, "img");
            // Only the first entry of componentStyles is applied to the image.
            __builder.AddAttribute(4, "style", GenerateStyleSheet(componentStyles[0]));
            // The source comes from the component Src and the configured ReptileCMSDomain,
            // combined by GetImageSource.
            __builder.AddAttribute(5, "src", GetImageSource(componentProperties.Src, _appConfig.ReptileCMSDomain));
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
