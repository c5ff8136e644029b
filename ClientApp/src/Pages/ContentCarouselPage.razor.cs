using Microsoft.AspNetCore.Components;
using TalsaFen.Core.Models.Enums;

namespace ClientApp.Pages;

/// <summary>
/// Stream links (Stream, StreamBased or Article, then [WidgetId/]article id) open that article,
/// followed by the widget's articles, so they reach the shared page as an Article with Id = the
/// article. Issue links (Issue or IssueBased, then the article, its parent and the issue or section
/// id, optionally the searched text) load the whole folder Id and select ArticleId; a lone id after
/// IssueBased opens that issue at its first article. The parent segment is read again from the article.
/// </summary>
[
    Route("/content-carousel/{ContentType}/{Id}"),
    Route("/content-carousel/{ContentType}/{WidgetId}/{Id}"),
    Route("/content-carousel/{ContentType}/{ArticleId}/{ParentId}/{Id}"),
    Route("/content-carousel/{ContentType}/{ArticleId}/{ParentId}/{Id}/{SearchedText}"),
]
public class ContentCarouselPage : ComponentBase
{
    [Parameter] public string ContentType { get; set; }
    [Parameter] public string Id { get; set; }
    [Parameter] public string WidgetId { get; set; }
    [Parameter] public string ArticleId { get; set; }
    [Parameter] public string ParentId { get; set; }
    [Parameter] public string SearchedText { get; set; }
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        var contentType = ContentType == nameof(ContentTypes.StreamBased) || ContentType == nameof(ContentTypes.Stream) ? nameof(ContentTypes.Article) : ContentType;
        builder.OpenComponent<TalsaFen.Client.Pages.ContentCarouselPage>(0);
        builder.AddComponentParameter(1, "ContentType", contentType);
        builder.AddComponentParameter(2, "Id", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Id));
        builder.AddComponentParameter(3, "WidgetId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(WidgetId));
        builder.AddComponentParameter(4, "ArticleId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ArticleId));
        builder.AddComponentParameter(5, "SearchedText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SearchedText));
        builder.CloseComponent();
    }
}
