using Microsoft.AspNetCore.Components;

namespace WebReader.Pages;

/// <summary>
/// An issue's cover: the widgets and the flyout open an issue here. Keyed by the id, so another issue
/// loads afresh.
/// </summary>
[Route("/SelectionDetails/{ArticleId}")]
public class IssueCoverPage : ComponentBase
{
    [Parameter] public string ArticleId { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.WebIssueCoverPage>(0);
        builder.AddComponentParameter(1, "ArticleId", ArticleId);
        builder.SetKey(ArticleId);
        builder.CloseComponent();
    }
}
