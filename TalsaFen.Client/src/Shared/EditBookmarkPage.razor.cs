/*
 * Drives the bookmark editor. After the first render it reads the title and note from local
 * storage, asks the repository whether the article already has a bookmark, and picks insert or
 * update mode with a matching button label. The component switches between a view state and an
 * edit state through EditBookmark: NavigateToEditPage opens one field, and SaveBookmarkDetails
 * writes the edited text back into ArticleTitle or Note. SaveBookmark stores the result, then
 * returns either to the article carousel or to the bookmark list depending on FromArticle.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using TalsaFen.Core.Languages;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services;
using TalsaFen.Core.Services.Interfaces;
using TalsaFen.Core.ViewModel;

namespace TalsaFen.Client.Shared
{
    public partial class EditBookmarkPage : ComponentBase
    {
        [Inject] private ILocalStorageService _localStorage { get; set; }
        [Inject] private IAptabaseAnalyticsService _aptabaseAnalyticsService { get; set; }
        [Inject] private IAppConfig _appConfig { get; set; }
        [Inject] IStringLocalizer<Language> _myResource { get; set; }
        [Inject] private IRefreshFlyoutMenuService _refreshFlyoutMenuService { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] IContentService _contentService { get; set; }
        [Inject] private IContentRepository _contentRepository { get; set; }
        [Parameter] public string ArticleId { get; set; }
        [Parameter] public string IssueId { get; set; }
        [Parameter] public string SectionId { get; set; }
        [Parameter] public string ArticleTitle { get; set; }
        [Parameter] public string Note { get; set; }
        [Parameter] public string FromArticle { get; set; }
        /// <summary>
        /// True shows the bookmark view; false shows the single-field editor that
        /// NavigateToEditPage opens.
        /// </summary>
        public bool EditBookmark { get; set; } = true;
        public string editTypeText { get; set; }
        public string EditText { get; set; }
        private MarkupString editNoteMarkup { get; set; }
        public string saveEditText { get; set; }
        /// <summary>
        /// Decides between insert and update in SaveBookmark; it is set by the repository lookup on
        /// first render.
        /// </summary>
        public bool isNewBookmark {  get; set; } = true;
        public ElementReference textArearef { get; set; }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                ArticleTitle = await _localStorage.GetItemAsync<string>("BookmarkTitle");
                Note = await _localStorage.GetItemAsync<string>("BookmarkNote");
                if (!string.IsNullOrEmpty(Note))
                {
                    // Stored notes encode line breaks as "|||", and this restores them, so "a|||b"
                    // becomes "a" and "b" on two lines; SaveBookmark applies the reverse mapping.
                    Note = Note.Replace("|||", "\n");
                }
                var saveObjecrt = await _contentRepository.GetBookmarksByArticleId(ArticleId);
                // A record with a non-empty ArticleId counts as an existing bookmark; a null
                // result or an empty id keeps insert mode.
                if (saveObjecrt != null && !string.IsNullOrEmpty(saveObjecrt.ArticleId) )
                {
                    isNewBookmark = false;
                    saveEditText = "Update";
                }
                else
                {
                    isNewBookmark = true;
                    saveEditText = "Save";
                }
                // A re-render is needed because these values were loaded after the first render
                // had already drawn the component without them.
                await InvokeAsync(StateHasChanged);
                TrackEvent(nameof(AnalyticClientEvent.completed_user_content), nameof(ContentType.bookmark));
            }
        }
        private async void NavigateToEditPage(string editEntityType, string editEntityText)
        {
            editTypeText = editEntityType;
            EditText = editEntityText;
            EditBookmark = false;
            await InvokeAsync(StateHasChanged);
        }
        private async void SaveBookmark()
        {
            var bookmark = new BookMark
            {
                ArticleTitle = ArticleTitle,
                SavedDate = "Saved on " + DateTime.Now.ToString("dd/MM/yyyy"),
                ArticleId = ArticleId,
                SectionId = SectionId,
                ParentId = IssueId,
                Note = !string.IsNullOrEmpty(Note) ? Note.Replace("\n", "|||") : string.Empty
            };
            if (isNewBookmark)
            {
                await _contentRepository.InsertBookmarksByArticleId(bookmark);
            }
            else
            {
                await _contentRepository.UpdateBookmarkByArticleId(bookmark);
            }
            NavigateBackToPage();
        }
        public void NavigateBackToPage()
        {
            // Case-insensitive match against "true"; any other value sends the user to the
            // bookmark list instead of back to the article.
            if (FromArticle.ToLower() == "True".ToLower())
            {
                _navigationManager.NavigateTo(
                    $"/content-carousel/{ContentType.Issue}/{ArticleId}/{IssueId}/{SectionId}",
                    false, false);
            }
            else
            {
                _navigationManager.NavigateTo(
                    $"/bookmarks",
                    false, false);
            }

        }

        public async void SaveBookmarkDetails()
        {
            // Any edit type other than "Title" is treated as the note.
            if (editTypeText == "Title")
            {
                ArticleTitle = EditText;
            }
            else
            {
                Note = EditText;
                if (!string.IsNullOrEmpty(Note))
                { editNoteMarkup = (MarkupString)Note.Replace("\n", "<br />"); }
            }
            textArearef.FocusAsync();
            EditBookmark = true;
            await InvokeAsync(StateHasChanged);
        }

        public async void GoToArticle()
        {
            _navigationManager.NavigateTo(
                $"bookmarkcarousal/{ArticleId}",
                false, false);
        }

        private async void TrackEvent(string key, string value)
        {
            _aptabaseAnalyticsService.TrackEventObject(key, value);
        }
    }
}
