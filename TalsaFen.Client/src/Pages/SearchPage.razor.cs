/*
 * A Blazor search page that runs either a local article search through the content repository or a
 * streamed AI chat answer, chosen by a toggle that only appears when configuration allows it.
 * Start-up reads configuration into fields and may ask JavaScript to show the header. Typing
 * updates the query and the clear button, and the search button runs Search, which can first send
 * the user to login. BuildRenderTree draws everything from shared fields such as loading,
 * responseMessage, errorMessage and localSearchResult. Clicking a result sends two messenger
 * messages, in order, and then navigates to the content carousel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using TalsaFen.Core.Models.Database;
using Microsoft.Maui.Networking;
using TalsaFen.Core.Services.Interfaces;
using CommunityToolkit.Mvvm.Messaging;
using TalsaFen.Core.Models.AI_Search;
using Microsoft.AspNetCore.Components.Web;
using Blazored.LocalStorage;
using TalsaFen.Core.Services;
using TalsaFen.Core.Models.WeakReferenceMessenger;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Languages;
using TalsaFen.Core.Models.UI;
using TalsaFen.Client.Pages.Components;
using static TalsaFen.Client.Pages.AccordionPage;
namespace TalsaFen.Client.Pages
{
    /// <summary>
    /// Markup is built by hand in BuildRenderTree rather than from a template, so every value shown
    /// comes from the private fields below and changes only appear after a render.
    /// </summary>
    public class SearchPage : ComponentBase
    {
        [Inject]
        private IAptabaseAnalyticsService _aptabaseAnalyticsService { get; set; } = default!;
        [Inject]
        private GlobalModel _global { get; set; } = default!;

        [Inject]
        private ILocalStorageService localStorage { get; set; }

        [Inject]
        private IStringLocalizer<Language> _myResource { get; set; }

        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        [Inject]
        private IAppConfig _appConfig { get; set; }

        [Inject]
        private IContentRepository _contentRepository { get; set; }
        [Inject]
        private IAzureSearchService AzureSearchService { get; set; }

        [Inject]
        private IConfiguration _configuration { get; set; } = default!;

        [Inject]
        private NavigationManager navigation { get; set; }

        /// <summary>
        /// Current query text, written on each keystroke by HandleInputChange, by the onchange
        /// binder, and emptied by Clear; it also feeds the last route segment in OnArticleClick.
        /// </summary>
        private string _search = string.Empty;

        private string _answer = string.Empty;

        /// <summary>
        /// Copy of the query taken when a local search finishes, so the count line keeps naming the
        /// searched text while the user edits the box.
        /// </summary>
        private string afterSearchedText = string.Empty;

        private List<string> _articleResults = new List<string>();

        /// <summary>
        /// Shows the count line; only read in local mode.
        /// </summary>
        private bool showSearchResultText = false;

        /// <summary>
        /// Default icon path, replaced at start-up when the SearchPageIcon setting is non-empty.
        /// </summary>
        private string searchIcon = "Images/Default/search.svg";

        /// <summary>
        /// From the AllowAIsearch setting; when false the toggle is not rendered, so isAISearch
        /// stays false.
        /// </summary>
        private bool allowAIsearch;

        /// <summary>
        /// Set by the toggle through HandleCheck; picks the branch in both Search and the result
        /// area of the markup.
        /// </summary>
        private bool isAISearch;

        /// <summary>
        /// Guards Search against overlapping runs and, in AI mode, shows the spinner instead of
        /// text.
        /// </summary>
        private bool loading = false;

        private bool showCloseHeader = false;

        private SearchResultModel searchResultModel;

        /// <summary>
        /// Streamed answer, grown one chunk at a time during an AI search.
        /// </summary>
        private string responseMessage;

        /// <summary>
        /// Exception message from a failed AI search; when non-empty it is shown in place of
        /// responseMessage.
        /// </summary>
        private string errorMessage;

        /// <summary>
        /// Source of both the result count and the clickable list; the list renders in either mode,
        /// so it must be emptied when switching modes.
        /// </summary>
        private List<SearchResultItem> localSearchResult = new List<SearchResultItem>();

        private bool isClearButtonVisible;

        /// <summary>
        /// on initialz
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Clears the return marker that Search sets before sending the user to login.
            _global.CurrentUri = null;
            this.showCloseHeader = this._appConfig.ShowCloseHeader;
            allowAIsearch = _appConfig.GetConfigurationValue<bool>("AllowAIsearch");
            // An empty or missing setting keeps the default icon path set on the field.
            searchIcon = string.IsNullOrEmpty(_appConfig.GetConfigurationValue<string>("SearchPageIcon")) ? searchIcon : _appConfig.GetConfigurationValue<string>("SearchPageIcon");
            if (!showCloseHeader)
            {
                // Only when this page draws no close header of its own, ask the page script to
                // show the shared header.
                await _jsRuntime.InvokeVoidAsyncWithErrorHandling("showHeaderIfMissing");
            }
            // _search is always empty at this point, so the event is recorded with an empty value.
            TrackEvent("search", _search);
        }
        /// <summary>
        /// on search
        /// </summary>
        /// <returns></returns>

        private async Task Search()
        {
            // The login check runs before the loading guard, so each click with login required
            // asks the repository to validate first; on failure the marker "search2" is stored and
            // the user is sent to /ClientLogin.
            if (_appConfig.LoginRequire && !await ValidateAuthentication())
            {
                _global.CurrentUri = "search2";
                navigation.NavigateTo("/ClientLogin", false);
                return;
            }
            // A click while a search is running is dropped rather than queued.
            if (loading)
                return;

            loading = true;
            responseMessage = string.Empty;
            errorMessage = string.Empty;

            // Render now so the spinner appears before the slow call starts.
            await InvokeAsync(StateHasChanged);

            _articleResults.Clear();

            // IsNullOrWhiteSpace already covers the empty case; a blank query resets the results
            // and returns, and the button's event callback renders again once this Task completes.
            if (string.IsNullOrEmpty(_search) || string.IsNullOrWhiteSpace(_search))
            {
                _articleResults = new List<string>();
                localSearchResult.Clear();
                showSearchResultText = false;
                loading = false;
                return;
            }

            if (isAISearch)
            {
                searchResultModel = null;
                responseMessage = string.Empty;
                try
                {
                    if (AzureSearchService != null)
                    {
                        // The service builds the chat request from the query, and its client
                        // streams the answer back in pieces.
                        var completion = AzureSearchService.ChatQueryConfiguration(_search);
                        await foreach (var chatUpdate in AzureSearchService.OpenAIClient.GetChatCompletionsStreaming(completion))
                        {
                            // Empty updates are skipped; each non-empty piece is appended and a
                            // render is requested, e.g. pieces "Rep" then "lace" leave
                            // responseMessage as "Replace".
                            if (!string.IsNullOrEmpty(chatUpdate.ContentUpdate))
                            {
                                responseMessage += chatUpdate.ContentUpdate;
                                await InvokeAsync(StateHasChanged);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // The error text is kept for the markup, which shows it instead of the answer.
                    errorMessage = ex.Message;
                    loading = false;
                }
                finally
                {
                    // Runs on success and failure alike, so the spinner is removed and the final
                    // answer or error is drawn.
                    loading = false;
                    await InvokeAsync(StateHasChanged);
                }
            }
            else
            {
                // Replaces the result list with the repository's matches; the titles are also
                // collected into _articleResults.
                localSearchResult = await _contentRepository.SearchLocalArticlesAsync(_search);

                foreach (var item in localSearchResult)
                {
                    this._articleResults.Add(item.Title);
                }
                afterSearchedText = _search;
                showSearchResultText = true;
            }

            // Reached by both branches; the render that follows the button's callback shows the
            // outcome.
            loading = false;
        }
        private async Task<bool> ValidateAuthentication()
        {
            return await _contentRepository.ValidateAuthentication();
        }
        /// <summary>
        /// handle change event
        /// </summary>
        /// <param name="e"></param>
        public void HandleInputChange(ChangeEventArgs e)
        {
            // Runs on every keystroke, so the clear button follows the text exactly.
            this._search = e.Value.ToString();
            isClearButtonVisible = !string.IsNullOrEmpty(e.Value.ToString());
            if (!isClearButtonVisible)
            {
                // When the box becomes empty, e.g. after deleting the last letter of "a", all
                // results and answers are reset too.
                Clear();
            }
        }
        /// <summary>
        /// clear search
        /// </summary>
        public async void Clear()
        {
            this._search = string.Empty;
            _articleResults.Clear();
            localSearchResult.Clear();
            _answer = string.Empty;
            isClearButtonVisible = false;
            showSearchResultText = false;
            responseMessage = string.Empty;
            errorMessage = string.Empty;
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// onarticle click
        /// </summary>
        /// <param name="article"></param>
        public async void OnArticleClick(SearchResultItem article)
        {
            // Opening a result needs network access; when offline an alert is shown and nothing is
            // sent or navigated.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Offline", "You appear to be offline, please connect to the internet to login", "Close");
                return;
            }
            // The folder lookup's ParentId is used as the section id, both in the messages and in
            // the route below; with no folder it is left empty.
            var sectionFolder = await _contentRepository.CheckFolderAvailableAsync(article.ParentId);
            // The first message asks for the sub menu with its panel closed, keyed by the section
            // id.
            var weakModel = new WeakReferenceModel
            {
                ShowSubMenu = true,
                OpenSubMenuPanel = false,
                ParentId = sectionFolder?.ParentId
            };
            WeakReferenceMessenger.Default.Send(new WeakReferenceMessage(weakModel));
            // The second message follows and asks for the panel to open and its content to reload,
            // carrying the article, its parent and its section.
            var weakReferenceModel = new WeakReferenceModel
            {
                ShowSubMenu = false,
                OpenSubMenuPanel = true,
                NeedToLoadContainAgain = true,
                ParentId = article.ParentId,
                SectionParentId = sectionFolder?.ParentId,
                ArticalId = article.Id
            };
            WeakReferenceMessenger.Default.Send(new WeakReferenceMessage(weakReferenceModel));
            // Route segments are article id, parent id, section id and then the current query,
            // escaped so that a slash, question mark or hash stays in its segment.
            navigation.NavigateTo($"content-carousel/Issue/{article.Id}/{article.ParentId}/{sectionFolder?.ParentId}/{Uri.EscapeDataString(_search)}", false);
        }

        private async void HandleCheck(ChangeEventArgs e)
        {
            // The checkbox change carries a bool; switching modes then clears everything so
            // results from one mode are not shown in the other.
            isAISearch = (bool)e.Value;
            Clear();
        }

        private async void TrackEvent(string key, string value)
        {
            // Passed straight to the analytics service; nothing here awaits it.
            _aptabaseAnalyticsService.TrackEventObject(key, value);
        }

        /// <summary>
        /// page markup
        /// </summary>
        /// <param name="builder"></param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed literals, so the renderer can match elements between
            // renders even when conditional blocks are skipped.
            if (showCloseHeader)
            {
                builder.OpenComponent<CloseHeader>(0);
                // The close header is told to go back to the settings page.
                builder.AddComponentParameter(1, "previousNavigationPage", "settings");
                builder.CloseComponent();
            }

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "search-main");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "search-inner-block");

            builder.OpenElement(6, "h3");
            builder.AddAttribute(7, "class", "search-header theme-font-color");
            builder.AddContent(8, _myResource["SearchPageTitle"].Value);
            builder.CloseElement();

            // The toggle is drawn only when AI search is allowed by configuration.
            if (allowAIsearch)
            {
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "ai-search-block");

                builder.OpenElement(11, "label");
                builder.AddAttribute(12, "class", "switch");
                builder.OpenElement(13, "input");
                builder.AddAttribute(14, "type", "checkbox");
                builder.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => HandleCheck(e)));
                builder.CloseElement();
                builder.AddMarkupContent(16, "\r\n                    <span class=\"slider round\"></span>");
                builder.CloseElement();

                builder.AddMarkupContent(17, "\r\n                ");
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "ai-search-text theme-font-color");
                builder.AddContent(20, _myResource["Lbl_AISearch"].Value);
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "searchdiv");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "subsearchdiv");

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "search-icon");
            builder.OpenElement(27, "img");
            builder.AddAttribute(28, "src", searchIcon);
            builder.AddAttribute(29, "class", "searchicon");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(30, "\r\n                ");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "input-with-cancle");

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "inputwithicon");
            builder.OpenElement(35, "input");
            builder.AddAttribute(36, "type", "input");
            builder.AddAttribute(37, "class", "searchbox ");
            builder.AddAttribute(38, "placeholder", _myResource["SearchBoxPlaceholderText"].Value);
            // oninput fires on every keystroke, while the onchange binder writes _search again
            // when the edit is committed.
            builder.AddAttribute(39, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => HandleInputChange(e)));
            // The box shows _search, so Clear empties it on the next render.
            builder.AddAttribute(40, "value", BindConverter.FormatValue(_search));
            builder.AddAttribute(41, "onchange", EventCallback.Factory.CreateBinder(this, value => _search = value, _search));
            // Marks value as changed by the browser, so the renderer keeps its copy in step with
            // what the user typed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // The close icon appears only while the box holds text and calls Clear when clicked.
            if (isClearButtonVisible)
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "search-icon");
                builder.OpenElement(44, "img");
                builder.AddAttribute(45, "src", "Images/Default/close.svg");
                builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Clear()));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(47, "\r\n            ");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "searchbtndiv");
            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "class", "searchbtn settingspage-font");
            // The button is the only trigger for Search; typing alone never starts one.
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Search()));
            builder.AddContent(53, _myResource["SearchButtonText"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // In AI mode the area shows the spinner while loading, otherwise the answer, or the
            // error when one was stored.
            if (isAISearch)
            {
                if (loading)
                {
                    builder.AddMarkupContent(54, "<div class=\"loading-content-search\"><div class=\"search-loader\"></div></div>");
                }
                else if (string.IsNullOrEmpty(errorMessage))
                {
                    builder.OpenElement(55, "p");
                    builder.AddAttribute(56, "class", "y-scrollable ai-search-response-block theme-font-color");
                    builder.AddContent(57, responseMessage);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(58, "p");
                    builder.AddAttribute(59, "class", "y-scrollable ai-search-response-block theme-font-color");
                    builder.AddContent(60, errorMessage);
                    builder.CloseElement();
                }
            }
            else if (showSearchResultText)
            {
                builder.OpenElement(61, "p");
                builder.AddAttribute(62, "class", "y-scrollable m-20 theme-font-color");
                builder.OpenElement(63, "b");
                builder.AddContent(64, localSearchResult.Count);
                builder.CloseElement();
                builder.AddContent(65, " ");
                builder.AddContent(66, _myResource["Lbl_ResultsFor"].Value);
                builder.AddContent(67, " ");
                builder.OpenElement(68, "b");
                builder.AddContent(69, afterSearchedText);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The list is drawn in both modes from localSearchResult.
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "y-scrollable search-response-block");
            foreach (var item in localSearchResult)
            {
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "search-item theme-font-color");
                // Each lambda captures its own item, so a click opens the article that was drawn
                // in that row.
                builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnArticleClick(item)));
                builder.OpenElement(75, "p");
                builder.AddContent(76, item.Title);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Closes the outer search-main container opened after the optional close header.
            builder.CloseElement();
        }
    }
}
