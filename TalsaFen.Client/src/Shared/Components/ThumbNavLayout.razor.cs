/*
 * Wraps child content in a fixed div, nav and div structure for thumb navigation. It adds a flyout
 * class to the inner menu div when IsFlyout is true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TalsaFen.Client.Shared.Components;

public class ThumbNavLayout : ComponentBase
{
    [Parameter]
    public RenderFragment ChildContent { get; set; }
    [Parameter]
    public bool IsFlyout { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With IsFlyout false the class is "nav__menu " with a trailing space, which the browser
        // ignores.
        var menuClass = "nav__menu " + (IsFlyout ? "flyout-thumb-nav" : string.Empty);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "thumb-nav-v2");

        builder.OpenElement(2, "nav");
        builder.AddAttribute(3, "class", "nav");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", menuClass);
        builder.AddContent(6, ChildContent);
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }
}
