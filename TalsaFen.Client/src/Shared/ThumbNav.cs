/*
 * Renders the widget named Thumb Nav from the Main Layout through DynamicWidget, and adds no
 * markup or state of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TalsaFen.Client.Pages.Components;

namespace TalsaFen.Client.Shared
{
    public class ThumbNav : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DynamicWidget>(0);
            builder.AddComponentParameter(1, "WidgetName", "Thumb Nav");
            builder.AddComponentParameter(2, "LayoutName", "Main Layout");
            builder.CloseComponent();
        }
    }
}
