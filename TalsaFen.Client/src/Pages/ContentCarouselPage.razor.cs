/*
 * Shows a swipeable carousel of articles: either one article followed by articles picked by a
 * widget's filter, or every article found by walking a folder tree. Each parameter set, each
 * "RefreshIssueContent" message and each true RefreshHomePageAfterUpdateContent event clears the
 * list and fragment and reruns OnInitializedAsyncPage. That method loads the articles, picks the
 * selected one, and updates the bookmark, header, submenu message, stored "Widget" key and current
 * URI before building the carousel fragment. Swiping calls HandleSelectedIndexChanged, which
 * repeats those updates for the new article, and Dispose removes both subscriptions.
 */
using Blazored.LocalStorage;
using CommunityToolkit.Mvvm.Messaging;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using MudBlazor;
using Plugin.InAppBilling;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.Models.WeakReferenceMessenger;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages
{
    public class ContentCarouselPage : ComponentBase, IDisposable
    {
        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        [Inject]
        private NavigationManager navigationManager { get; set; }
        [Inject]
        private IAptabaseAnalyticsService _aptabaseAnalyticsService { get; set; }

        [Inject]
        private GlobalModel _global { get; set; }

        [Inject]
        private IRefreshInstallProgressService _refreshService { get; set; }

        [Inject]
        private IAppConfig _appConfig { get; set; }

        [Inject]
        private ILocalStorageService _localStorage { get; set; }

        [Inject]
        private IConfiguration _configuration { get; set; }

        [Inject]
        private IContentRepository _contentRepository { get; set; }

        [Inject]
        private IContentService _contentService { get; set; }
        /// <summary>
        /// Carousel items in display order. The list is replaced by a new one rather than cleared
        /// before each reload, and the fragment reads it through the component at render time.
        /// </summary>
        List<Article> articles = new List<Article>();

        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public string WidgetId { get; set; }

        [Parameter]
        public string ContentType { get; set; }

        /// <summary>
        /// Index of the visible item: recomputed from ArticleId on folder loads and set by
        /// HandleSelectedIndexChanged when the user swipes.
        /// </summary>
        [Parameter]
        public int SelectedIndex { get; set; }

        [Parameter]
        public string ArticleId { get; set; }

        public Article SelectedArticle { get; set; }

        [Parameter]
        public string SectionId { get; set; }

        public RenderFragment RenderFragment { get; set; }

        [Parameter]
        public string SearchedText { get; set; }

        /// <summary>
        /// Chooses the item component in BuildCarouselItems: "true" gives WebContentContainer,
        /// "false" gives ContentContainer, and any other value, including the initial empty string,
        /// gives an empty item; each load sets it to "false".
        /// </summary>
        string isWebComponent = "";
        protected override async Task OnInitializedAsync()
        {

            // Registered by this instance and removed in Dispose. On "RefreshIssueContent" the
            // list and fragment are cleared before reloading so items are not appended twice; the
            // message comes from the download's thread, so the reload runs on the dispatcher.
            WeakReferenceMessenger.Default.Register<string>(this, async (recipient, message) =>
            {
                if (message == "RefreshIssueContent")
                {
                    await InvokeAsync(async () =>
                    {
                        RenderFragment = null;
                        articles = new List<Article>();
                        await OnInitializedAsyncPage();
                    });
                    await InvokeAsync(StateHasChanged);
                }
            });
        }
        /// <summary>
        /// Runs on first load and whenever route parameters change; clearing first keeps items from
        /// a previous Id out of the new carousel.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            RenderFragment = null;
            articles = new List<Article>();
            await OnInitializedAsyncPage();
        }
        protected async Task OnInitializedAsyncPage()
        {
            // Article mode: Id names one article, and with a WidgetId the widget's articles are
            // appended after it, so the opened article comes first in the list.
            if (ContentTypes.Article.ToString() == this.ContentType)
            {
                Article getArticle = await _contentRepository.GetArticleByIdAsync(this.Id);
                articles.Add(getArticle);
                SelectedArticle = getArticle;
                if (!string.IsNullOrEmpty(this.WidgetId))
                {
                    await GetArticlesBySelection();
                }
                // The folder name for the header is fetched only when the
                // UpdateHeaderWithSectionName flag is on.
                if (this.SelectedArticle != null)
                {
                    if (_appConfig.GetConfigurationValue<bool>("UpdateHeaderWithSectionName"))
                        _contentService.UpdateHeader("ContentCarousel", SelectedArticle.Id, SelectedArticle.ParentId, Id, await _contentRepository.GetFolderName(SelectedArticle.ParentId));
                    _contentService.UpdateBookmark(SelectedArticle.Id, SelectedArticle.ParentId, SelectedArticle.ParentId, SelectedArticle.Name);
                    if (!string.IsNullOrEmpty(WidgetId))
                    {
                        // The URI keeps the widget segment only when one was given, e.g.
                        // Article/w1/a5 rather than Article/a5.
                        _global.CurrentUri = $"/content-carousel/{this.ContentType}/{this.WidgetId}/{this.Id}";
                    }
                    else
                    {
                        _global.CurrentUri = $"/content-carousel/{this.ContentType}/{this.Id}";
                    }
                }
            }
            else
            {
                // Folder mode: Id names a folder, and all articles below it are collected
                // depth-first before one is selected.
                await RecursivelyFetchContent(Id);
                if (articles != null)
                {
                    // Find position of ArticleId
                    if (articles.Count > 0)
                    {
                        SelectedArticle = articles.FirstOrDefault(x => x.Id == this.ArticleId);
                        if (SelectedArticle == null)
                        {
                            SelectedArticle = articles.FirstOrDefault();
                        }
                        // Example: with items [a1, a2, a3] and ArticleId a3, SelectedIndex becomes
                        // 2; an unknown ArticleId falls back to a1, giving 0.
                        this.SelectedIndex = articles.IndexOf(SelectedArticle);
                        // Add Bookmart and Header Section Name
                        string issueName = await _contentRepository.GetFolderName(SelectedArticle.ParentId);
                        _contentService.UpdateBookmark(SelectedArticle.Id, SelectedArticle.ParentId, Id, SelectedArticle.Name);
                        if (_appConfig.GetConfigurationValue<bool>("UpdateHeaderWithSectionName"))
                        {
                            _contentService.UpdateHeader("ContentCarousel", SelectedArticle.Id, SelectedArticle.ParentId, Id, issueName);
                        }
                    }
                    if (this.SelectedArticle != null)
                    {
                        // Tells listeners to open the submenu panel at the selected article's
                        // parent folder.
                        WeakReferenceModel data = new WeakReferenceModel() { ShowSubMenu = false, OpenSubMenuPanel = true, ParentId = SelectedArticle.ParentId, ArticalId = SelectedArticle.Id };
                        WeakReferenceMessenger.Default.Send(new WeakReferenceMessage(data));
                        _global.CurrentUri = $"/content-carousel/{this.ContentType}/{this.SelectedArticle.Id}/{this.SelectedArticle.ParentId}/{this.Id}";
                    }
                }
            }

            // With the back option on, the "Widget" key is rewritten as WidgetId/Id; an empty
            // WidgetId still stores "/Id".
            if (_appConfig.IsBackOptionOnArticlePage)
            {
                _contentService.CallBackButtonForArticlePage(true, true, "", "");
                if (await _localStorage.ContainKeyAsync("Widget"))
                {
                    await _localStorage.RemoveItemAsync("Widget");
                    await _localStorage.SetItemAsync("Widget", this.WidgetId + "/" + Id);
                }
                else
                {
                    await _localStorage.SetItemAsync("Widget", this.WidgetId + "/" + Id);
                }
            }
            // The fragment is built only after the list is complete, and the render is requested
            // once the display flags are set.
            BuildCarouselItems();
            showArrows = false;
            isWebComponent = "false";
            await InvokeAsync(StateHasChanged);
            if (this.SelectedArticle != null)
            {
                // Analytics records the article's HTML title under open_issue when the page loads.
                string htmlTitle = await _contentRepository.GetTitleForArticleHtml(SelectedArticle.Id);
                TrackEvent($"open_issue", htmlTitle);
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Removing before adding keeps exactly one handler attached even if this runs more
                // than once.
                this._contentService.RefreshHomePageAfterUpdateContent -= _contentService_RefreshHomePageAfterUpdateContent;
                this._contentService.RefreshHomePageAfterUpdateContent += _contentService_RefreshHomePageAfterUpdateContent;
            }
        }

        /// <summary>
        /// async void event handler: exceptions from the reload are not observed by the caller. The
        /// list and fragment are cleared first, and the reload runs on the renderer's dispatcher.
        /// </summary>
        private async void _contentService_RefreshHomePageAfterUpdateContent(bool obj)
        {
            if (obj)
            {
                await InvokeAsync(async () =>
                {
                    RenderFragment = null;
                    articles = new List<Article>();
                    await OnInitializedAsyncPage();
                });
            }
        }

        /// <summary>
        /// If folder Id exists and is not yet downloaded, runs GetDownloadIssue on a worker thread
        /// and polls every 50 ms until the task completes. It then marks the folder downloaded and
        /// requests a render.
        /// </summary>
        private async Task LoadSectionData()
        {
            Core.Models.Database.Folder foundSection = await _contentRepository.CheckFolderAvailableAsync(Id);
            if (foundSection != null)
            {
                if (!foundSection.IsDownloaded)
                {
                    var downloadTask = Task.Run(() => this._contentService.GetDownloadIssue(Id));
                    while (!downloadTask.IsCompleted)
                    {
                        // Pause/delay between checks (to keep the variable updated, 50 milliseconds in this case)
                        await Task.Delay(50);
                    }
                    await _contentRepository.UpdateFolderDownloadedAsync(Id);
                }
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task GetArticlesBySelection()
        {
            Widget widget = await _contentRepository.GetWidgetById(WidgetId);
            // Passes the widget's filter, 10, the ids already in the list and false; results are
            // sorted by Level, then Order, before being appended.
            var getArticles = await _contentRepository.GetArticlesByWidgetIdAsync(widget.Filter, 10, articles.Select(x => x.Id).ToList(), false);
            List<Article> articleList = getArticles.OrderBy(x => x.Level).ThenBy(x => x.Order).ToList();
            articles.AddRange(articleList);
        }

        /// <summary>
        /// Depth-first walk: a folder's own articles (by Level, then Order) come first, then each
        /// distinct subfolder by Order, then Level. Subfolders that have children recurse, and leaf
        /// subfolders add their articles by Order, then Level. Example: F holds a1 and subfolders
        /// S1 (leaf with b1) and S2 (with child folder C holding c1), giving a1, b1, c1.
        /// </summary>
        private async Task RecursivelyFetchContent(string folderId)
        {
            articles.AddRange((await _contentRepository.GetAllChildArticlesAsync(folderId)).OrderBy(x => x.Level).ThenBy(x => x.Order).ToList());
            var subFolders = await _contentRepository.GetFoldersByParentId(folderId);

            foreach (var subFolder in subFolders.DistinctBy(x => x.Id).OrderBy(x => x.Order).ThenBy(x => x.Level)) // Sort by ItemOrder
            {
                if ((await _contentRepository.GetFoldersByParentId(subFolder.Id)).Count > 0)
                {
                    await RecursivelyFetchContent(subFolder.Id);
                }
                else
                {
                    articles.AddRange((await _contentRepository.GetAllChildArticlesAsync(subFolder.Id)).OrderBy(x => x.Order).ThenBy(x => x.Level).ToList());
                }
            }
        }
        /// <summary>
        /// With more than two items, a jump between first and last index is ignored and nothing
        /// changes. For example, with 5 items a move from 4 to 0 or 0 to 4 returns early, while
        /// with 2 items a move from 1 to 0 goes through.
        /// </summary>
        private async Task HandleSelectedIndexChanged(int newIndex)
        {
            if (articles.Count > 2)
            {
                if ((SelectedIndex == articles.Count - 1 && newIndex == 0)
                    || (SelectedIndex == 0 && newIndex == articles.Count - 1))
                {
                    return;
                }
            }
            SelectedIndex = newIndex;
            SelectedArticle = articles[SelectedIndex];
            // The third bookmark argument is the parent folder in Article mode and the page's
            // folder Id otherwise, matching the two load paths.
            _contentService.UpdateBookmark(SelectedArticle.Id, SelectedArticle.ParentId, ContentType == ContentTypes.Article.ToString() ? SelectedArticle.ParentId : Id, SelectedArticle.Name);
            string issueName = await _contentRepository.GetFolderName(SelectedArticle.ParentId);
            if (_appConfig.GetConfigurationValue<bool>("UpdateHeaderWithSectionName"))
            {
                _contentService.UpdateHeader("ContentCarousel", SelectedArticle.Id, SelectedArticle.ParentId, Id, issueName);
            }
            WeakReferenceModel data = new WeakReferenceModel()
            {
                ShowSubMenu = false,
                OpenSubMenuPanel = true,
                ParentId = SelectedArticle.ParentId,
                ArticalId = SelectedArticle.Id
            };

            WeakReferenceMessenger.Default.Send(new WeakReferenceMessage(data));
            if (await _localStorage.ContainKeyAsync("Widget"))
            {
                await _localStorage.RemoveItemAsync("Widget");
                await _localStorage.SetItemAsync("Widget", this.WidgetId + "/" + SelectedArticle.Id);
            }
            else
            {
                await _localStorage.SetItemAsync("Widget", this.WidgetId + "/" + SelectedArticle.Id);
            }

            // The URI always uses the Issue form with article, parent and page Id, whatever
            // ContentType is.
            _global.CurrentUri = $"/content-carousel/{ContentTypes.Issue.ToString()}/{this.SelectedArticle.Id}/{this.SelectedArticle.ParentId}/{this.Id}";
            string htmlTitle = await _contentRepository.GetTitleForArticleHtml(SelectedArticle.Id);
            // Each accepted swipe is tracked as open_article with the new article's HTML title.
            TrackEvent($"open_article", htmlTitle);
        }

        /// <summary>
        /// Forwards key and value to the analytics service.
        /// </summary>
        private async void TrackEvent(string key, string value)
        {
            _aptabaseAnalyticsService.TrackEventObject(key, value);
        }

        /// <summary>
        /// Detaches the content-service event and the messenger registration so no reload targets a
        /// disposed component.
        /// </summary>
        public void Dispose()
        {
            _contentService.RefreshHomePageAfterUpdateContent -= _contentService_RefreshHomePageAfterUpdateContent;
            WeakReferenceMessenger.Default.Unregister<string>(this);
        }

        /// <summary>
        /// Renders only the stored fragment; while it is null, as during a reload, nothing is
        /// drawn.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, RenderFragment);
        }

        private bool showArrows = false;

        /// <summary>
        /// Adds the carousel to RenderFragment; since every reload nulls the fragment first, it
        /// holds one carousel at a time.
        /// </summary>
        void BuildCarouselItems()
        {
            RenderFragment += (carouselBuilder) =>
            {
                carouselBuilder.OpenComponent<MudCarousel<object>>(1);
                // SelectedIndex plus its change callback make the carousel two-way, so each swipe
                // goes through HandleSelectedIndexChanged.
                carouselBuilder.AddComponentParameter(2, "SelectedIndex", SelectedIndex);
                carouselBuilder.AddComponentParameter(3, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, HandleSelectedIndexChanged));
                carouselBuilder.AddComponentParameter(4, "EnableSwipeGesture", true);
                carouselBuilder.AddComponentParameter(5, "AutoCycle", false);
                carouselBuilder.AddComponentParameter(6, "ShowArrows", showArrows);
                carouselBuilder.AddComponentParameter(7, "ShowBullets", false);
                carouselBuilder.AddComponentParameter(8, "style", "height: 100%");
                carouselBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(itemsBuilder =>
                {
                    // Each article gets its own carousel item with a slide transition and a
                    // transparent background.
                    foreach (var item in articles)
                    {
                        itemsBuilder.OpenComponent<MudCarouselItem>(10);
                        itemsBuilder.AddComponentParameter(11, "Transition", Transition.Slide);
                        itemsBuilder.AddComponentParameter(12, "Color", Color.Transparent);
                        itemsBuilder.AddAttribute(13, "ChildContent", (RenderFragment)(contentBuilder =>
                        {
                            if (isWebComponent == "true")
                            {
                                contentBuilder.OpenComponent<WebContentContainer>(14);
                                contentBuilder.AddComponentParameter(15, "ContentItem", item);
                                contentBuilder.AddComponentParameter(16, "SearchedText", SearchedText);
                                contentBuilder.CloseComponent();
                            }
                            else if (isWebComponent == "false")
                            {
                                contentBuilder.OpenComponent<ContentContainer>(17);
                                contentBuilder.AddComponentParameter(18, "ContentItem", item);
                                contentBuilder.AddComponentParameter(19, "SectionId", Id);
                                contentBuilder.AddComponentParameter(20, "SearchedText", SearchedText);
                                contentBuilder.CloseComponent();
                            }
                        }));
                        itemsBuilder.CloseComponent();
                    }
                }));
                carouselBuilder.CloseComponent();
            };
            StateHasChanged();
        }
    }
}
