/*
 * Renders a search panel by hand through the render tree builder and runs one of two searches over
 * the same query text: a local title search through the content repository, or an Azure OpenAI
 * chat completion whose streamed text is shown as it arrives. Typing updates the query and the
 * Cancel button, and the Search button runs the search in whichever mode the AI toggle has set.
 * Each local result row, when clicked, sends two messenger messages and navigates to the article.
 * The fields below hold all the state the render reads, and clearing resets them as a group.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Azure.AI.OpenAI;
using Blazored.LocalStorage;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TalsaFen.Core.Models.AI_Search;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.UI;
using TalsaFen.Core.Models.WeakReferenceMessenger;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;


namespace TalsaFen.Client.Pages
{
    public class WebSearchPage : ComponentBase
    {
        #region Private Property

        /// <summary>
        /// _search is the query shared by typing, both search modes and the article route; _answer
        /// is the summary line shown in local mode.
        /// </summary>
        string _search = string.Empty, _answer = string.Empty;
        /// <summary>
        /// Holds only result titles copied from localSearchResult; the rendered rows come from
        /// localSearchResult itself.
        /// </summary>
        List<string> _articleResults = new List<string>();
        /// <summary>
        /// Every item becomes one clickable row in the render, bound to that item for navigation.
        /// </summary>
        List<SearchResultItem> localSearchResult = new List<SearchResultItem>();

        /// <summary>
        /// Shows _answer only in local mode; AI mode renders its own paragraph instead.
        /// </summary>
        bool showSearchResultText = false;
        /// <summary>
        /// Only HandleCheck sets this flag, and it clears all results whenever the flag changes.
        /// </summary>
        bool isAISearch = false;
        /// <summary>
        /// True while the input holds text, which renders the Cancel button.
        /// </summary>
        bool isClearButtonVisible;
        SearchResultModel searchResultModel = null;
        /// <summary>
        /// responseMessage grows piece by piece while the stream runs; a non-empty errorMessage is
        /// rendered in place of it.
        /// </summary>
        string responseMessage = null;
        string errorMessage = null;
        #endregion

        #region Inject
        [Inject] IAppConfig _appConfig { get; set; }
        [Inject] ILocalStorageService localStorage { get; set; }
        [Inject] IRefreshWebHeaderService _refreshWebHeaderService { get; set; }
        [Inject] ILocalStorageService _localStorage { get; set; }
        [Inject] IContentRepository _contentRepository { get; set; }
        [Inject] IAzureSearchService AzureSearchService { get; set; }
        [Inject] NavigationManager navigation { get; set; }
        #endregion

        /// <summary>
        /// Appended to the CSS classes of both the container and the panel.
        /// </summary>
        [Parameter]
        public string Active { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// A blank query only resets the local results and the summary. Otherwise AI mode streams
        /// an answer and local mode lists matching titles.
        /// </summary>
        private async Task Search()
        {
            // Emptied first so titles from an earlier search never mix with the new ones.
            _articleResults.Clear();

            // IsNullOrWhiteSpace also covers null and empty, so a query of only spaces ends here.
            if (string.IsNullOrEmpty(_search) || string.IsNullOrWhiteSpace(_search))
            {
                _articleResults = new List<string>();
                localSearchResult.Clear();

                showSearchResultText = false;
                return;
            }
            if (isAISearch)
            {
                // The AI answer and any earlier error are rebuilt from empty on every search, so text
                // from an earlier query never prefixes or hides the new one.
                searchResultModel = null;
                responseMessage = string.Empty;
                errorMessage = string.Empty;
                try
                {
                    // With no service, nothing is streamed and the finally block still renders the
                    // emptied text.
                    if (AzureSearchService != null)
                    {
                        // The service turns the raw query into the chat request options.
                        ChatCompletionsOptions searchChatParameters = AzureSearchService.ChatQueryConfiguration(_search);

                        await foreach (StreamingChatCompletionsUpdate choice in AzureSearchService.OpenAIClient.GetChatCompletionsStreaming(searchChatParameters))
                        {
                            // Updates without text are skipped, so only real content is appended.
                            if (!string.IsNullOrEmpty(choice.ContentUpdate))
                            {
                                responseMessage += choice.ContentUpdate;
                                // Rendering after each piece makes the answer grow on screen as it
                                // streams.
                                await InvokeAsync(StateHasChanged);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is kept, and the render shows it instead of the partial
                    // answer.
                    errorMessage = ex.Message;
                }
                finally
                {
                    // One last render after the stream ends or fails, so the final state is always
                    // drawn.
                    await InvokeAsync(StateHasChanged);
                }
            }
            else
            {

                // Replacing the list also replaces the rendered rows on the next render.
                localSearchResult = await _contentRepository.SearchLocalArticlesAsync(_search);

                foreach (var item in localSearchResult)
                {
                    _articleResults.Add(item.Title);
                }

                // For example, three matches for gecko give the text: 3 Results for "gecko".
                _answer = _articleResults.Count.ToString() + " Results for \"" + _search + "\"";
                showSearchResultText = true;
            }
        }

        #region Public Methods

        /// <summary>
        /// Runs on every keystroke through oninput, so the Cancel button follows the text as it is
        /// typed. Emptying the box calls Clear, which also drops results from either mode.
        /// </summary>
        public void HandleInputChange(ChangeEventArgs e)
        {
            _search = e.Value.ToString();
            isClearButtonVisible = !string.IsNullOrEmpty(e.Value.ToString());
            if (!isClearButtonVisible)
            {
                Clear();
            }
        }
        /// <summary>
        /// Resets the query, results, messages and flags but leaves isAISearch alone, so the chosen
        /// mode survives. Called when the input is emptied, when Cancel is clicked and when the
        /// mode is toggled.
        /// </summary>
        public async void Clear()
        {
            _search = string.Empty;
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
        /// The steps run in order: folder lookup, section message, header service signal, article
        /// message, then navigation.
        /// </summary>
        public async void OnArticleClick(SearchResultItem article)
        {
            // The article's parent folder supplies its own ParentId, which serves as the section
            // id in both messages and in the route; with no folder the section id is left empty.
            Folder? sectionFolder = await _contentRepository.CheckFolderAvailableAsync(article.ParentId);

            // The first message carries only the section id, with the sub menu shown and the panel
            // closed.
            WeakReferenceModel sectionHideMessage = new WeakReferenceModel
            {
                ShowSubMenu = true,
                OpenSubMenuPanel = false,
                ParentId = sectionFolder?.ParentId,
            };
            WeakReferenceMessenger.Default.Send(new WeakReferenceMessage(sectionHideMessage));

            // The second message opens the panel, asks for content to be loaded again, and carries
            // the folder, section and article ids.
            WeakReferenceModel message = new WeakReferenceModel
            {
                ShowSubMenu = false,
                OpenSubMenuPanel = true,
                NeedToLoadContainAgain = true,
                ParentId = article.ParentId,
                SectionParentId = sectionFolder?.ParentId,
                ArticalId = article.Id
            };

            // The same call, with false, that HandleClick makes when the container or Close is
            // clicked.
            _refreshWebHeaderService.CallRefreshSearchRequested(false);
            WeakReferenceMessenger.Default.Send(new WeakReferenceMessage(message));
            // Route segments are article id, folder id, section id, then the escaped query text. For
            // example, article 7 in folder 3 of section 1, searched as "gecko", gives
            // content-carousel/Issue/7/3/1/gecko; the router unescapes the text.
            navigation.NavigateTo($"content-carousel/Issue/{article.Id}/{article.ParentId}/{sectionFolder?.ParentId}/{Uri.EscapeDataString(_search)}", false, false);
        }

        /// <summary>
        /// Clearing on every toggle stops results from one mode lingering while the other mode is
        /// active.
        /// </summary>
        private async void HandleCheck(ChangeEventArgs e)
        {
            isAISearch = Convert.ToBoolean(e.Value);
            Clear();
        }

        /// <summary>
        /// Bound both to the outer container and to the Close button. The panel stops click
        /// propagation, so clicks inside it never reach the container's handler.
        /// </summary>
        public async void HandleClick()
        {
            _refreshWebHeaderService.CallRefreshSearchRequested(false);
        }
        #endregion

        #region Render

        /// <summary>
        /// Sequence numbers are fixed per position in the markup, and each conditional block keeps
        /// its own numbers so the diff lines up between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "search-container " + Active);
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "search-panel " + Active);
            // Stops clicks inside the panel from bubbling to the container's onclick.
            builder.AddEventStopPropagationAttribute(5, "onclick", true);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "web-close-header-container");
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "close-section");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            builder.AddMarkupContent(11, "<img class=\"close-header-icon\" src=\"/Images/Default/close-white.png\">\r\n                ");
            builder.AddMarkupContent(12, "<p>Close</p>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n        ");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "search-box-nav");
            builder.AddMarkupContent(16, "<h3 class=\"search-header\"> Search</h3>");

            // Without this setting the checkbox is never rendered, so HandleCheck cannot run and
            // only local search is reachable.
            if (_appConfig.GetConfigurationValue<bool>("AllowAIsearch"))
            {
                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "ai-search-block");
                builder.OpenElement(19, "label");
                builder.AddAttribute(20, "class", "search-switch");
                builder.OpenElement(21, "input");
                builder.AddAttribute(22, "type", "checkbox");
                builder.AddAttribute(23, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => HandleCheck(e)));
                builder.CloseElement();
                builder.AddMarkupContent(24, "\r\n                        <span class=\"slider round\"></span>");
                builder.CloseElement();
                builder.AddMarkupContent(25, "\r\n                    ");
                builder.AddMarkupContent(26, "<span style=\"align-self:center;\">\r\n                        AI search\r\n                    </span>");
                builder.CloseElement();
            }

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "searchdiv");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "subsearchdiv");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "inputwithicon");
            builder.AddMarkupContent(33, "<img src=\"Images/Default/search.svg\" class=\"searchicon\">\r\n                        ");
            builder.OpenElement(34, "input");
            builder.AddAttribute(35, "type", "search");
            builder.AddAttribute(36, "class", "searchbox");
            builder.AddAttribute(37, "placeholder", "Search downloaded content");
            // oninput keeps _search and the Cancel button current while typing; the onchange
            // binder below writes the same field when the input commits.
            builder.AddAttribute(38, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => HandleInputChange(e)));
            builder.AddAttribute(39, "value", BindConverter.FormatValue(_search));
            builder.AddAttribute(40, "onchange", EventCallback.Factory.CreateBinder(this, value => _search = value, _search));
            // Marks value as the attribute the binder updates, so the renderer keeps the input's
            // value in step with _search.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // The Cancel button exists only while the input holds text.
            if (isClearButtonVisible)
            {
                builder.OpenElement(41, "div");
                builder.OpenElement(42, "button");
                builder.AddAttribute(43, "style", "height:100%; width:100%;");
                builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Clear()));
                builder.AddMarkupContent(45, "\r\n                                Cancel\r\n                            ");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(46, "\r\n                ");

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "searchbtndiv");
            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "class", "searchbtn");
            // The button is the only trigger for Search; typing alone never searches.
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Search));
            builder.AddMarkupContent(52, "\r\n                        Search\r\n                    ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // In AI mode a paragraph is always rendered, and it stays empty until the first piece
            // of the answer arrives.
            if (isAISearch)
            {
                if (string.IsNullOrEmpty(errorMessage))
                {
                    builder.OpenElement(53, "p");
                    builder.AddAttribute(54, "style", "margin:20px");
                    builder.AddContent(55, responseMessage);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(56, "p");
                    builder.AddAttribute(57, "style", "margin:20px");
                    builder.AddContent(58, errorMessage);
                    builder.CloseElement();
                }
            }
            else if (showSearchResultText)
            {
                builder.OpenElement(59, "p");
                builder.AddAttribute(60, "style", "margin:20px");
                builder.AddContent(61, _answer);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n        ");

            builder.OpenElement(63, "div");
            // The list scrolls on its own, with its height set as the panel height minus a fixed
            // offset.
            builder.AddAttribute(64, "style", "overflow-y:auto; height:calc(100% - 333px)");
            // In AI mode this list is normally empty, since toggling the mode clears it and AI
            // searches never fill it.
            foreach (var item in localSearchResult)
            {
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "style", "padding: 0 40px 0px 40px; border-bottom: 1px solid #ebebeb");
                // Each lambda captures that iteration's item, so a click opens the row's own
                // article.
                builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnArticleClick(item)));
                builder.OpenElement(68, "p");
                builder.AddAttribute(69, "style", "margin:20px;");
                builder.AddContent(70, item.Title);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion
    }
}
