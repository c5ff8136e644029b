using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using TalsaFen.Client.Pages.Components;

namespace ClientApp.Pages;

/// <summary>
/// Four segments come from the header's bookmark button (FromArticle "True") or the bookmark list
/// ("False"). The two-segment shape is the title page's return: EditType "Title" hands its text on
/// as the title, any other type as the note; the edit page that opened the title page opens again
/// at its stored address and reads the field from local storage, as it reads both fields on open.
/// </summary>
[
    Route("/editBookmark/{ArticleId}/{IssueId}/{SectionId}/{FromArticle}"),
    Route("/editBookmark/{EditType}/{EditTypeText?}"),
]
public class EditBookmarkPage : ComponentBase
{
    [Inject] private ILocalStorageService LocalStorage { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Parameter] public string ArticleId { get; set; }
    [Parameter] public string IssueId { get; set; }
    [Parameter] public string SectionId { get; set; }
    [Parameter] public string FromArticle { get; set; }
    [Parameter] public string EditType { get; set; }
    [Parameter] public string EditTypeText { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        if (EditType != null)
        {
            await LocalStorage.SetItemAsync(EditType == "Title" ? "BookmarkTitle" : "BookmarkNote", EditTypeText ?? string.Empty);
            Navigation.NavigateTo(await LocalStorage.GetItemAsync<string>("BookmarkEditUri"), false, true);
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        if (EditType != null)
        {
            return;
        }
        builder.OpenComponent<CloseHeader>(0);
        builder.AddComponentParameter(1, "previousNavigationPage", "editBookmark");
        builder.AddComponentParameter(2, "ArticleId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ArticleId));
        builder.AddComponentParameter(3, "ParentId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(IssueId));
        builder.AddComponentParameter(4, "SectionId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SectionId));
        builder.AddComponentParameter(5, "FromArticle", FromArticle);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n");
        builder.OpenComponent<TalsaFen.Client.Shared.EditBookmarkPage>(7);
        builder.AddComponentParameter(8, "ArticleId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ArticleId));
        builder.AddComponentParameter(9, "IssueId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(IssueId));
        builder.AddComponentParameter(10, "SectionId", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SectionId));
        builder.AddComponentParameter(11, "FromArticle", FromArticle);
        builder.CloseComponent();
    }
}
