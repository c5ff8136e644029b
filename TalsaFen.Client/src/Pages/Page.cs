/*
 * Routed at /page/{Name}: fetches the layout with that name from the content repository and passes
 * both the name and the layout to DynamicLayout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;
using Layout = TalsaFen.Core.Models.Database.Layout;

namespace TalsaFen.Client.Pages;

[Route("/page/{Name}")]
public class Page : ComponentBase
{
    [Parameter] public string Name { get; set; }
    [Inject] private IContentRepository _contentRepository { get; set; }

    /// <summary>
    /// Null until the first fetch finishes, so DynamicLayout first receives a null Layout.
    /// </summary>
    private Layout layout;

    protected override async Task OnParametersSetAsync()
    {
        // Runs whenever parameters are set, so moving from one /page route to another reloads the
        // layout for the new name.
        layout = await _contentRepository.GetLayout(Name);
        await InvokeAsync(() => StateHasChanged());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DynamicLayout>(0);
        builder.AddComponentParameter(1, "Name", Name);
        builder.AddComponentParameter(2, "Layout", layout);
        builder.CloseComponent();
    }
}
