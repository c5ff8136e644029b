using Microsoft.AspNetCore.Components;

namespace WebReader.Pages;

/// <summary>
/// The web sign-in, where the widgets, the flyout and the header send a signed-out reader.
/// </summary>
[
    Route("/ClientLogin"),
    Route("/ClientLogin/{ArticleId}"),
    Route("/ClientLogin/{ArticleId}/{WidgetId}"),
]
public class LoginPage : ComponentBase
{
    [Parameter] public string ArticleId { get; set; }
    [Parameter] public string WidgetId { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.WebClientLogin>(0);
        builder.AddComponentParameter(1, "ArticleId", ArticleId);
        builder.CloseComponent();
    }
}
