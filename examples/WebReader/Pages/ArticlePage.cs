/*
 * Maps an article route to the shared content container. The article is loaded by ArticleId
 * whenever parameters change, then handed over with the optional search text.
 */
using Microsoft.AspNetCore.Components;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;

namespace WebReader.Pages;

/// <summary>
/// One article of an issue, as the section menus and search open it (the search text is highlighted).
/// </summary>
[
    Route("/content-carousel/Issue/{ArticleId}/{ParentId}/{SectionParentId}"),
    Route("/content-carousel/Issue/{ArticleId}/{ParentId}/{SectionParentId}/{SearchedText}"),
]
public class ArticlePage : ComponentBase
{
    [Parameter] public string ArticleId { get; set; }
    [Parameter] public string ParentId { get; set; }
    [Parameter] public string SectionParentId { get; set; }
    [Parameter] public string SearchedText { get; set; }
    [Inject] IContentRepository _contentRepository { get; set; }

    Article article;

    /// <summary>
    /// Runs on every parameter change, so moving to another article route reloads it.
    /// </summary>
    protected override async Task OnParametersSetAsync() => article = await _contentRepository.GetArticleByIdAsync(ArticleId);

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Renders nothing while no article is loaded.
        if (article == null)
            return;
        builder.OpenComponent<TalsaFen.Client.Pages.Components.WebContentContainer>(0);
        builder.AddComponentParameter(1, "ContentItem", article);
        builder.AddComponentParameter(2, "SearchedText", SearchedText);
        // The key changes with the article or the search text, so the container is rebuilt rather
        // than reused. For example, id a1 with text tide gives a1tide; with no text the key is
        // just a1.
        builder.SetKey(article.Id + SearchedText);
        builder.CloseComponent();
    }
}
