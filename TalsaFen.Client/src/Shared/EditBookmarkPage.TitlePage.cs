namespace TalsaFen.Client.Shared
{
    public partial class EditBookmarkPage
    {
        /// <summary>
        /// Opens EditBookmarkTitlePage for the title or the note. The fields as typed so far and this
        /// page's address wait in local storage; the title page's return comes back here through them.
        /// </summary>
        private async Task OpenTitlePage(string editType, string text)
        {
            await _localStorage.SetItemAsync("BookmarkTitle", ArticleTitle);
            await _localStorage.SetItemAsync("BookmarkNote", Note);
            await _localStorage.SetItemAsync("BookmarkEditUri", _navigationManager.Uri);
            _navigationManager.NavigateTo($"/editBookmarkTitle/{editType}" + (string.IsNullOrEmpty(text) ? "" : "/" + Uri.EscapeDataString(text)));
        }
    }
}
