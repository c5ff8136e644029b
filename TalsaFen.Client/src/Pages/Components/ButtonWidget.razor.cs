/*
 * Renders the bound Widget as a styled div wrapping one button. Initialization derives the outer
 * style, the component styles and the general properties from Widget through base-class helpers
 * and stores them in fields, which the render tree then reads.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages.Components
{
    public class ButtonWidget : BaseWidgetViewModel
    {
        // Properties
        [Parameter]
        public List<WidgetContentModel> Items { get; set; }
        [Parameter]
        public Widget Widget { get; set; }
        // Injected services
        [Inject]
        private IAppConfig _appConfig { get; set; }
        [Inject]
        private IContentRepository _contentRepository { get; set; }
        // Private properties
        private WidgetStyleModel widgetStyle;
        private WidgetStyleModel[] componentStyles;
        private WidgetGeneralPropertiesModel componentProperties;
        // Initialize Async
        protected override async Task OnInitializedAsync()
        {
            // Nothing is awaited before these assignments, so the fields are already set when the
            // first render reads them.
            widgetStyle = GetWidgetStyling(Widget);
            componentStyles = GetComponentStyling(Widget);
            componentProperties = GetComponentProperties(Widget);
        }
        // Markup
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so Blazor's diffing can match each position
            // across renders.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", GenerateStyleSheet(widgetStyle));
            builder.AddAttribute(2, "class", "rt-button-widget");
            builder.OpenElement(3, "button");
            // Only the first component style applies; an empty array throws here.
            builder.AddAttribute(4, "style", GenerateStyleSheet(componentStyles[0]));
            builder.AddContent(5, componentProperties.Text);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
