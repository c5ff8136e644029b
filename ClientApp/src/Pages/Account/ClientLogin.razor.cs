/*
 * Maps /ClientLogin, with optional ArticleId and WidgetId segments, onto the shared TalsaFen login
 * component and forwards both segments under the same parameter names. The three routes let one
 * page serve the bare URL, an article, or an article plus a widget.
 */
using Microsoft.AspNetCore.Components;

namespace ClientApp.Pages.Account;

[
    Route("/ClientLogin"),
    Route("/ClientLogin/{ArticleId}"),
    Route("/ClientLogin/{ArticleId}/{WidgetId}")
]
public class ClientLogin:ComponentBase
{
    [Parameter] public string ArticleId { get; set; }
    [Parameter] public string WidgetId { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TalsaFen.Client.Pages.Account.ClientLogin>(0);
        // TypeCheck only fixes the argument's type as string at compile time and returns the value
        // unchanged.
        builder.AddComponentParameter(1, "ArticleId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ArticleId));
        builder.AddComponentParameter(2, "WidgetId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(WidgetId));
        builder.CloseComponent();
    }
}
