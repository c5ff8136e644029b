/*
 * Shows the user's saved bookmarks as a clickable list, or an empty-state prompt when there are
 * none. On initialization it loads the bookmarks and the stored settings, labels every bookmark
 * with the configuration name from those settings, and sets the availability flag that decides
 * which of the two layouts is built. Clicking a bookmark passes its title and note through local
 * storage and its identifiers through the route to the edit page. The render tree is built by hand
 * rather than from markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazored.LocalStorage;
using TalsaFen.Core.Languages;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using System.Text.Json;
namespace TalsaFen.Client.Shared
{
    public class BookmarksPage : ComponentBase
    {
        [Inject]
        private ILocalStorageService _localStorage { get; set; } = default!;

        [Inject]
        private IAptabaseAnalyticsService _aptabaseAnalyticsService { get; set; } = default!;

        [Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<Language> _myResource { get; set; } = default!;

        [Inject]
        private IContentService _contentService { get; set; } = default!;

        [Inject]
        private IRefreshFlyoutMenuService _refreshFlyoutMenuService { get; set; } = default!;

        [Inject]
        private NavigationManager _navigationManager { get; set; } = default!;

        [Inject]
        private IContentRepository _contentRepository { get; set; } = default!;

        /// <summary>
        /// Replaced by the repository result during initialization; the render path reads it only
        /// when the availability flag is true.
        /// </summary>
        List<BookMark> bookmarkItems = new List<BookMark>();
        /// <summary>
        /// Decides which layout is rendered. It stays false until initialization finishes, so the
        /// empty-state layout appears first.
        /// </summary>
        private bool isBookmarkAvailable { get; set; }


        protected override async Task OnInitializedAsync()
        {
            bookmarkItems = await _contentRepository.GetAllBookmarks();
            // Reads the settings stored under the "Settings" key as JSON text and deserializes it
            // into the settings model on the next line.
            var jsonContent = await _contentRepository.GetSettingsForKeyAsync("Settings");
            var settingsJson = JsonSerializer.Deserialize<Root>(jsonContent);
            // If either the settings or the bookmark list is null, the Type values from the
            // repository are left unchanged.
            if (settingsJson != null && bookmarkItems != null)
            {
                // Every bookmark gets the same label, so the type shown under each item is the
                // configuration name, not anything stored per bookmark.
                bookmarkItems.ForEach(x => x.Type = settingsJson.configuration.name);
            }
            // A null list and an empty list both select the empty-state layout.
            isBookmarkAvailable = bookmarkItems != null && bookmarkItems.Count > 0;
            TrackEvent("completed_user_content", "bookmark");
        }
        public void GoToHome()
        {
            // Requests the flyout menu refresh before navigating, so the refresh happens while
            // this page is still active.
            _refreshFlyoutMenuService.CallRequestRefresh();
            _navigationManager.NavigateTo("home", false);
        }

        /// <summary>
        /// The title and note are written to local storage before navigation, so they are already
        /// stored when the edit page loads.
        /// </summary>
        public async void GotoEditBookmark(BookMark bookmarksModel)
        {
            await _localStorage.SetItemAsync("BookmarkTitle", bookmarksModel.ArticleTitle);
            await _localStorage.SetItemAsync("BookmarkNote", bookmarksModel.Note);
            // The route carries the article, parent and section ids, then the boolean false, which
            // interpolates as the text "False".
            _navigationManager.NavigateTo($"/editBookmark/{bookmarksModel.ArticleId}/{bookmarksModel.ParentId}/{bookmarksModel.SectionId}/{false}", false);
        }

        public async void GoToArticle()
        {
            _navigationManager.NavigateTo("bookmarkcarousal", false);
        }

        private async void TrackEvent(string key, string value)
        {
            _aptabaseAnalyticsService.TrackEventObject(key, value);
        }

        /// <summary>
        /// Sequence numbers are fixed per source position so Blazor's diff can match elements
        /// between renders. Items in the loop reuse the same numbers, 18 to 35, and are matched by
        /// position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bookmark-items-main");
            if (!isBookmarkAvailable)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "no-bookmark-container");

                builder.OpenElement(4, "h4");
                builder.AddAttribute(5, "class", "no-bookmark-title");
                builder.AddContent(6, _myResource["NoBookmark"].Value);
                builder.CloseElement();
                // Whitespace-only markup that separates the elements in the output.
                builder.AddMarkupContent(7, "\r\n\r\n            ");

                builder.OpenElement(8, "p");
                builder.AddAttribute(9, "class", "no-bookmark-desc");
                builder.AddContent(10, _myResource["FindBookmarkDesc"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(11, "\r\n\r\n            ");

                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "class", "settings-button settingspage-font");
                // Clicking this button runs the home navigation, which refreshes the flyout menu
                // first.
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToHome));
                builder.AddContent(15, _myResource["Lbl_StartReading"].Value);
                builder.CloseElement();

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "bookmark-list");
                foreach (var item in bookmarkItems)
                {
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "bookmark-container");
                    // The foreach variable is a fresh copy on each iteration, so each closure
                    // passes its own bookmark. With three bookmarks, the third container opens the
                    // edit page for the third item.
                    builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GotoEditBookmark(item)));

                    builder.OpenElement(21, "p");
                    builder.AddAttribute(22, "class", "bookmark-article-title");
                    builder.AddContent(23, item.ArticleTitle);
                    builder.CloseElement();
                    builder.AddMarkupContent(24, "\r\n                    ");

                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "bookmark-details");

                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "bookmark-date-details");
                    builder.OpenElement(29, "p");
                    builder.AddAttribute(30, "class", "bookmark-saved-date");
                    // Shown as stored on the bookmark, with no date formatting applied here.
                    builder.AddContent(31, item.SavedDate);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(32, "\r\n                        ");

                    builder.OpenElement(33, "p");
                    builder.AddAttribute(34, "class", "bookmark-type-detail");
                    // This holds the configuration name assigned during initialization, or the
                    // repository value if the settings were not applied.
                    builder.AddContent(35, item.Type);
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(36, "\r\n        ");

                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "center-align goto-article-text");
                // This button navigates to the bookmark carousel route and does not pass any
                // bookmark along.
                builder.OpenElement(39, "button");
                builder.AddAttribute(40, "class", "center-align save-bookmark");
                builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToArticle));
                builder.AddContent(42, _myResource["Lbl_GotoBookmarkArticle"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
