using Microsoft.AspNetCore.Components;
using TalsaFen.Client.Pages.Components;

namespace ClientApp.Pages;

/// <summary>
/// Four segments come from the header's bookmark button (FromArticle "True") or the bookmark list
/// ("False"). The two-segment shape is the title page's return: EditType "Title" hands its text on
/// as the title, any other type as the note, as EditBookmarkPage's own edit view does.
/// </summary>
[
    Route("/editBookmark/{ArticleId}/{IssueId}/{SectionId}/{FromArticle}"),
    Route("/editBookmark/{EditType}/{EditTypeText}"),
]
public class EditBookmarkPage : ComponentBase
{
    [Parameter] public string ArticleId { get; set; }
    [Parameter] public string IssueId { get; set; }
    [Parameter] public string SectionId { get; set; }
    [Parameter] public string FromArticle { get; set; }
    [Parameter] public string EditType { get; set; }
    [Parameter] public string EditTypeText { get; set; }
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Both components read FromArticle as text; the short shape has none and counts as not from an article.
        var fromArticle = FromArticle ?? false.ToString();
        builder.OpenComponent<CloseHeader>(0);
        builder.AddComponentParameter(1, "previousNavigationPage", "editBookmark");
        builder.AddComponentParameter(2, "ArticleId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ArticleId));
        builder.AddComponentParameter(3, "ParentId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(IssueId));
        builder.AddComponentParameter(4, "SectionId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SectionId));
        builder.AddComponentParameter(5, "FromArticle", fromArticle);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n");
        builder.OpenComponent<TalsaFen.Client.Shared.EditBookmarkPage>(7);
        builder.AddComponentParameter(8, "ArticleId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ArticleId));
        builder.AddComponentParameter(9, "IssueId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(IssueId));
        builder.AddComponentParameter(10, "SectionId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SectionId));
        builder.AddComponentParameter(11, "FromArticle", fromArticle);
        if (EditType != null)
        {
            builder.AddComponentParameter(12, EditType == "Title" ? "ArticleTitle" : "Note", EditTypeText);
        }
        builder.CloseComponent();
    }
}
