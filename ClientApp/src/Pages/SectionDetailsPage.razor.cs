/*
 * Links must use the path /SelectionDetails/{ArticleId} to reach this page. The segment goes
 * unparsed, as a string, to the shared SectionDetailsPage as ArticleId.
 */
using Microsoft.AspNetCore.Components;

namespace ClientApp.Pages;

[Route("/SelectionDetails/{ArticleId}")]
public class SectionDetailsPage:ComponentBase
{
    [Parameter] public string ArticleId { get; set; }
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.SectionDetailsPage>(0);
        builder.AddComponentParameter(1, "ArticleId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ArticleId));
        builder.CloseComponent();
    }
}
