/*
 * Renders a static Features Overview page: a CloseHeader given "featuresOverview" as the previous
 * page, then a scrollable settings container holding only the heading.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TalsaFen.Client.Pages.Components;

namespace TalsaFen.Client.Pages
{
    public class FeaturesOverview : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CloseHeader>(0);
            builder.AddComponentParameter(1, "previousNavigationPage", "featuresOverview");
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\r\n\r\n");
            builder.AddMarkupContent(3, "<div class=\"col-container settingspage-container y-scrollable\"><h2 class=\"settings-header\">Features Overview</h2></div>");
        }
    }
}
