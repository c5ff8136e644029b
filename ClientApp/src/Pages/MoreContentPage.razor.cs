/*
 * Routes the navigate-to-parent URL to the shared MoreContentPage and forwards the route's Id
 * value unchanged as that component's Id parameter.
 */
using Microsoft.AspNetCore.Components;

namespace ClientApp.Pages;

[Route("/talsafen-navigate-to-parent_{Id}")]
public class MoreContentPage : ComponentBase
{
    [Parameter]
    public string Id { get; set; }
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.MoreContentPage>(0);
        builder.AddComponentParameter(1, "Id", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Id));
        builder.CloseComponent();
    }
}
