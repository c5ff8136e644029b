/*
 * Single-field editor for a bookmark's title or note. It sets its heading from EditType, focuses
 * the text area once after the first render and records an analytics event. On save it navigates
 * to the edit-bookmark route, carrying the field type and the escaped text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using TalsaFen.Core.ViewModel;
using HtmlAgilityPack;
using classesBlazor = MudBlazor;
using Newtonsoft.Json;
using TalsaFen.Core.Services;
using WMBlazorSlickCarousel;
using Microsoft.AspNetCore.Components.Web;

namespace TalsaFen.Client.Shared
{
    public partial class EditBookmarkTitlePage : ComponentBase
    {
        [Inject] private IAptabaseAnalyticsService _aptabaseAnalyticsService { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] IContentRepository _contentRepository { get; set; }

        [Parameter] public string EditType { get; set; }
        [Parameter] public string EditTypeText { get; set; }
        [Parameter] public string ArticleId { get; set; }
        private string editTypeText;

        protected override async Task OnInitializedAsync()
        {
            // Only the exact string "Title" selects the title heading; any other value, or null,
            // shows the note heading.
            editTypeText = (EditType == "Title") ? "Bookmark" : "Add a Note(Optional)";
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                textArearef.FocusAsync();
                TrackEvent(nameof(AnalyticClientEvent.completed_user_content), nameof(ContentType.bookmark));
            }
        }
        public async void SaveText()
        {
            _navigationManager.NavigateTo(
                  $"/editBookmark" + "/" + EditType + "/" + Uri.EscapeDataString(EditTypeText ?? string.Empty),
                    false, false);
        }

        private async void TrackEvent(string key, string value)
        {
            _aptabaseAnalyticsService.TrackEventObject(key, value);
        }
        public ElementReference textArearef { get; set; }
    }
}
