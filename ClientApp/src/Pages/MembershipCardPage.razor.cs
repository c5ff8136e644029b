/*
 * Serves /MembershipCardPage by stacking a CloseHeader above the shared membership card component.
 */
using Microsoft.AspNetCore.Components;
using TalsaFen.Client.Pages.Components;

namespace ClientApp.Pages;

[Route("/MembershipCardPage")]
public class MembershipCardPage : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<CloseHeader>(0);
        // The key "membershipCard" tells the header which page navigation came from.
        builder.AddComponentParameter(1, "previousNavigationPage", "membershipCard");
        builder.CloseComponent();
        // The CRLF markup only separates the two components. Sequence numbers 0 to 3 are fixed
        // literals so that render diffs line up.
        builder.AddMarkupContent(2, "\r\n");
        builder.OpenComponent<TalsaFen.Client.Pages.MembershipCardPage>(3);
        builder.CloseComponent();
    }
}
