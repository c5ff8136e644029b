/*
 * Renders a page of content widgets in Blazor and pages in more issues when script asks for them.
 * After the first render, or when IsRerender is set, OnAfterRenderAsync clears the duplicate list.
 * It then either builds one large collection from the first widget, when no PublicationId is given
 * and merged publications exist, or builds one fragment per widget. Each content widget's items
 * come from LoadContent, which picks issues or articles by the configured content type and turns
 * each image location into a URL. LoadIssues leaves the page size in take, the next offset in
 * taken and the publication in takenPublicationId. ShowComponent reads that state when the
 * registered script callback fires and appends to the items list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using TalsaFen.Client.Shared;

namespace TalsaFen.Client.Pages.Components
{
    /// <summary>
    /// Implements IDisposable so the object reference handed to script is released together with
    /// the component.
    /// </summary>
    public class WebWidgetContainer : ComponentBase, IDisposable
    {
        /// <summary>
        /// An image location that contains any of these four hosts is used as it is; every other
        /// location gets ReptileCMSDomain put in front.
        /// </summary>
        private const string ImageBlobStoreUrl = "https://imagestore.example";
        private const string AppDomainUrl = "https://app.example/";
        private const string AdminDomainUrl = "https://admin.example/";
        private const string NewsStaticDomainUrl = "https://static.news.example/";

        [Inject]
        private IJSRuntime _jsRuntime { get; set; }
        [Inject]
        private IRefreshWebHeaderService _refreshWebHeaderService { get; set; }
        [Inject]
        private IDeduplicationService _deplicationService { get; set; }
        [Inject]
        private IAppConfig _appConfig { get; set; }
        [Inject]
        private IContentRepository _contentRepository { get; set; }

        [Parameter]
        public List<Widget> Widgets { get; set; }
        [Parameter]
        public Guid? PublicationId { get; set; }
        /// <summary>
        /// When true, the next OnAfterRenderAsync reloads everything as on the first render; it is
        /// cleared there, so a parent must set it again for another reload.
        /// </summary>
        [Parameter]
        public bool IsRerender { get; set; }

        /// <summary>
        /// Holds the list of the last widget loaded, or of the first widget on the merged path;
        /// ShowComponent appends lazy pages to this same list object, so they show up in whichever
        /// widget received it.
        /// </summary>
        private List<WidgetContentModel> items = new List<WidgetContentModel>();
        /// <summary>
        /// Not changed anywhere in this class, so collection widgets always get true.
        /// </summary>
        private bool showSingleItem = true;
        /// <summary>
        /// Page size for the lazy loads in ShowComponent; LoadIssues sets it, and
        /// GenerateAllPublicationFragment primes it with the sum of all widgets' Take.
        /// </summary>
        private int take;
        /// <summary>
        /// Count of issues already fetched, used as the skip offset of the next lazy page.
        /// </summary>
        private int taken;
        /// <summary>
        /// Publication that LoadIssues last fetched from, or null when none is known; ShowComponent
        /// pages on from it.
        /// </summary>
        private Guid? takenPublicationId;
        /// <summary>
        /// Reference given to script through registerLazyLoad so it can call ShowComponent; it is
        /// replaced on each reload and released in Dispose.
        /// </summary>
        private DotNetObjectReference<WebWidgetContainer> objectReference;
        /// <summary>
        /// Chooses the loader by the configured content type: Issue goes to LoadIssues, and Article
        /// or any other value goes to LoadArticles. Each loader gets a fresh list to fill and
        /// return.
        /// </summary>
        public async Task<List<WidgetContentModel>> LoadContent(Widget widget)
        {
            var _items = new List<WidgetContentModel>();

            switch (_appConfig.GetContentType)
            {
                case ContentTypes.Issue:

                    return await LoadIssues(widget, _items);
                case ContentTypes.Article:
                default:
                    return await LoadArticles(widget, _items);
            }
        }

        /// <summary>
        /// Asks the repository for up to widget.Take articles matching widget.Filter, passing the
        /// current duplicate list. If nothing comes back it returns an empty list. Otherwise it
        /// records the new IDs as duplicates before building one model per article, so the next
        /// widget excludes them.
        /// </summary>
        private async Task<List<WidgetContentModel>> LoadArticles(Widget widget, List<WidgetContentModel> Items)
        {
            var articles = await _contentRepository.GetArticlesByWidgetIdAsync(widget.Filter, widget.Take, _deplicationService.DuplicateItems, true) ?? new List<Article>();
            if (articles.Count() < 1)
                return new List<WidgetContentModel>();
            _deplicationService.UpdateDuplicationList(articles.Select(x => x.Id));

            foreach (var article in articles)
            {
                // A missing image is replaced by an empty Image rather than left null.
                var image = await _contentRepository.GetImageLocationByIdAsync(article.ImageId) ?? new Image();
                if (image is not null)
                {
                    string imageSource;
                    // Contains matches anywhere in the location, not only at the start. For
                    // example, a relative path such as /media/a.jpg matches none of the hosts and
                    // becomes ReptileCMSDomain followed by /media/a.jpg. A location already on the
                    // image store is kept as it is.
                    if (!image.Location.Contains(ImageBlobStoreUrl) && !image.Location.Contains(AppDomainUrl) && !image.Location.Contains(AdminDomainUrl) && !image.Location.Contains(NewsStaticDomainUrl))
                    {
                        imageSource = _appConfig.ReptileCMSDomain + image.Location;
                    }
                    else
                    {
                        imageSource = image.Location;
                    }

                    Items.Add(new WidgetContentModel
                    {
                        ArticleId = article.Id,
                        ArticleSummary = article.Summary,
                        ArticleName = article.Name,
                        ImageSource = imageSource
                    });
                }
            }
            // Returns the same list object that was passed in, now filled.
            return Items;
        }

        /// <summary>
        /// Fetches one page of issue folders for the widget and sets the paging state that
        /// ShowComponent continues from. Unlike article models, issue models carry the widget's Id.
        /// </summary>
        private async Task<List<WidgetContentModel>> LoadIssues(Widget widget, List<WidgetContentModel> Items)
        {
            var _publicationId = PublicationId;
            // A widget linked to a publication overrides the component's PublicationId parameter.
            if (widget.LinkedPublicationId.HasValue)
            {
                _publicationId = widget.LinkedPublicationId;
            }
            // ShowComponent pages on from the same publication.
            takenPublicationId = _publicationId;
            List<Folder> issues;
            // A null Guid? gives an empty string from ToString, so this branch runs exactly when
            // no publication is known.
            if (string.IsNullOrEmpty(_publicationId.ToString()))
            {
                // When OnAfterRenderAsync goes through GenerateAllPublicationFragment, take
                // already holds the sum of all widgets' Take, so that sum is the first page size.
                // Otherwise take is 0, as GenerateFragment clears it for each widget, and the
                // widget's own Take is used. For the sum, widgets with Take 4 and 6 give a first
                // fetch of 10.
                issues = await _contentRepository.GetAllMasterFoldersAsync(take == 0 ? widget.Take : take) ?? new List<Folder>();
                take = take == 0 ? widget.Take : take;
                taken = take;
            }
            else
            {
                // With a publication, the widget's SkipIssues is the offset. For example,
                // SkipIssues 2 and Take 5 fetch issues 3 to 7 and leave taken at 7, so the first
                // lazy page starts after them.
                issues = await _contentRepository.GetAllMasterFoldersAsync(_publicationId.ToString(), widget.SkipIssues, widget.Take) ?? new List<Folder>();
                take = widget.Take;
                taken = widget.SkipIssues + take;
            }

            foreach (var issue in issues)
            {
                var image = await _contentRepository.GetImageLocationByIdAsync(issue.ImageId) ?? new Image();
                if (image is not null)
                {
                    string imageSource;
                    if (!image.Location.Contains(ImageBlobStoreUrl) && !image.Location.Contains(AppDomainUrl) && !image.Location.Contains(AdminDomainUrl) && !image.Location.Contains(NewsStaticDomainUrl))
                    {
                        imageSource = _appConfig.ReptileCMSDomain + image.Location;
                    }
                    else
                    {
                        imageSource = image.Location;
                    }

                    Items.Add(new WidgetContentModel
                    {
                        ArticleId = issue.Id,
                        ArticleSummary = issue.Subtitle,
                        ArticleName = issue.Name,
                        ImageSource = imageSource,
                        WidgetId = widget.Id
                    });
                }
            }
            return Items;
        }
        /// <summary>
        /// Releases the reference that script holds, when the component is disposed.
        /// </summary>
        public void Dispose()
        {
            objectReference?.Dispose();
        }
        /// <summary>
        /// Called from script through the reference registered in OnAfterRenderAsync, to append the
        /// next page of issues. It reads take and taken, fetches from takenPublicationId or else
        /// PublicationId, and re-renders.
        /// </summary>
        [JSInvokable]
        public async Task ShowComponent()
        {
            var _publicationId = takenPublicationId ?? PublicationId;
            List<Folder> issues;
            // The offset is read before the fetch, and taken then moves on by the full page size
            // whether or not the page came back full. For example, take 5 and taken 7 fetch issues
            // 8 to 12 and leave taken at 12.
            var _taken = taken;
            var takeLazy = take;

            // Same null-Guid test as in LoadIssues, on the publication LoadIssues last paged, so a
            // linked widget's later pages come from its linked publication.
            if (string.IsNullOrEmpty(_publicationId.ToString()))
            {
                // With no publication, the lazy repository call pages over all master folders.
                issues = await _contentRepository.GetAllLazyMasterFoldersAsync(_taken, takeLazy) ?? new List<Folder>();
            }
            else
            {
                issues = await _contentRepository.GetAllMasterFoldersAsync(_publicationId.ToString(), _taken, takeLazy) ?? new List<Folder>();
            }

            taken = taken + takeLazy;

            foreach (var issue in issues)
            {
                var image = await _contentRepository.GetImageLocationByIdAsync(issue.ImageId) ?? new Image();
                if (image is not null)
                {
                    string imageSource;
                    if (!image.Location.Contains(ImageBlobStoreUrl) && !image.Location.Contains(AppDomainUrl) && !image.Location.Contains(AdminDomainUrl) && !image.Location.Contains(NewsStaticDomainUrl))
                    {
                        imageSource = _appConfig.ReptileCMSDomain + image.Location;
                    }
                    else
                    {
                        imageSource = image.Location;
                    }

                    // Appends to the items field, which is the list a rendered widget already
                    // holds, so the new issues appear in that widget on the next render. Each
                    // appended issue gets the first widget's Id.
                    items.Add(new WidgetContentModel
                    {
                        ArticleId = issue.Id,
                        ArticleSummary = issue.Subtitle,
                        ArticleName = issue.Name,
                        ImageSource = imageSource,
                        WidgetId = Widgets.FirstOrDefault().Id
                    });
                }
            }
            StateHasChanged();
        }

        /// <summary>
        /// Multicast delegate built up one widget at a time; while it is null, loading is still
        /// under way and the spinner is shown.
        /// </summary>
        RenderFragment? renderFragment;

        /// <summary>
        /// Once renderFragment exists, wraps all widget fragments, followed by a WebFooter, in one
        /// carousel div; otherwise it draws the loading plane. Invoking the multicast fragment
        /// renders the widgets in the order they were added.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (renderFragment != null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "id", "template-carousel-1");
                __builder.AddAttribute(2, "class", "template-carousel");
                __builder.AddContent(3, renderFragment);
                __builder.AddMarkupContent(4, "\r\n\r\n        ");
                __builder.OpenComponent<WebFooter>(5);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(6, "<div class=\"loading-content-plane\"><div class=\"blueRoundLoader\"></div></div>");
            }
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender || IsRerender)
            {
                // Cleared first so that later renders don't repeat the load unless a parent sets
                // it again.
                IsRerender = false;
                // The duplicate list starts empty for each load, so articles from the previous
                // load are not kept out.
                _deplicationService.Reset();

                var publicationId = _appConfig.GetConfigurationValue<string>("PublicationId");
                // Merged publications are looked up for the configured PublicationId setting,
                // which is read apart from the PublicationId parameter.
                var mergedPublications = await _contentRepository.GetMergedPublicationsAsync(publicationId);
                // Paging restarts at zero for the new load.
                taken = 0;

                // The merged path runs only when the PublicationId parameter is null and the
                // configured publication has at least one merged publication.
                if (string.IsNullOrEmpty(PublicationId.ToString()) && mergedPublications.Count() > 0)
                {
                    await GenerateAllPublicationFragment();
                }
                else
                {
                    await GenerateFragment();
                }
                // The earlier reference is disposed before a new one replaces it, so repeated
                // reloads do not leave older references alive; registerLazyLoad then receives the
                // current one.
                objectReference?.Dispose();
                objectReference = DotNetObjectReference.Create(this);
                await _jsRuntime.InvokeVoidAsync("registerLazyLoad", objectReference);
            }
        }

        /// <summary>
        /// Renders the whole page as one WebLargeCollectionWidget fed by the first widget's
        /// content. take is set to the sum of all widgets' Take before loading, and LoadIssues uses
        /// that sum as the first page size when no publication is known. The fragment reads the
        /// items field at render time, so issues that ShowComponent appends appear too.
        /// </summary>
        private async Task GenerateAllPublicationFragment()
        {
            renderFragment = null;

            take = Widgets.Sum(x => x.Take);
            items = await LoadContent(Widgets.FirstOrDefault());
            renderFragment += (__builder2) =>
            {
                __builder2.OpenComponent<WebLargeCollectionWidget>(7);
                __builder2.AddComponentParameter(8, "Widget", Widgets.FirstOrDefault());
                __builder2.AddComponentParameter(9, "Items", items);
                __builder2.AddComponentParameter(10, "ShowSingleItem", showSingleItem);
                __builder2.CloseComponent();
            };
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Builds one fragment per widget in list order, choosing the child component by
        /// WidgetType; a type not named here adds nothing. It re-renders after each widget, so
        /// widgets show up one by one as their content loads.
        /// </summary>
        private async Task GenerateFragment()
        {
            renderFragment = null;
            foreach (var widget in Widgets ?? new List<Widget>())
            {
                // A widget that loads content fetches its own Take, not the one of the widget
                // before; a rich text widget keeps the last one for lazy paging.
                if (widget.WidgetType != "AppRichTextViewModel")
                    take = 0;
                if (widget.WidgetType == "AppRichTextViewModel")
                {
                    renderFragment += (__builder2) =>
                    {
                        __builder2.OpenComponent<RichTextWidget>(11);
                        __builder2.AddComponentParameter(12, "Widget", widget);
                        __builder2.CloseComponent();
                    };
                }
                else if (widget.WidgetType == "TopStoryViewModel")
                {
                    // widgetItems keeps this widget's own list for the closure. The items field is
                    // overwritten by each later widget and ends as the last one's list, which is
                    // the list ShowComponent appends to.
                    var widgetItems = items = await LoadContent(widget);
                    renderFragment += (__builder2) =>
                    {
                        __builder2.OpenComponent<WebTopStoryWidget>(13);
                        __builder2.AddComponentParameter(14, "Widget", widget);
                        // Only the first loaded item is shown; it is null when nothing was loaded.
                        __builder2.AddComponentParameter(15, "Item", widgetItems.FirstOrDefault());
                        __builder2.CloseComponent();
                    };
                }
                else if (widget.WidgetType == "ArticleCollectionTwoItemsViewModel")
                {
                    var widgetItems = items = await LoadContent(widget);
                    renderFragment += (__builder2) =>
                    {
                        __builder2.OpenComponent<WebLargeCollectionWidget>(16);
                        __builder2.AddComponentParameter(17, "Widget", widget);
                        __builder2.AddComponentParameter(18, "Items", widgetItems);
                        __builder2.CloseComponent();
                    };
                }
                else if (widget.WidgetType == "AppArticleCollectionColumnViewModel")
                {
                    var widgetItems = items = await LoadContent(widget);
                    renderFragment += (__builder2) =>
                    {
                        __builder2.OpenComponent<SingleColumnWidget>(19);
                        __builder2.AddComponentParameter(20, "Widget", widget);
                        __builder2.AddComponentParameter(21, "Items", widgetItems);
                        __builder2.CloseComponent();
                    };
                }
                else if (widget.WidgetType == "AppArticleCarouselViewModel")
                {
                    var widgetItems = items = await LoadContent(widget);
                    renderFragment += (__builder2) =>
                    {
                        __builder2.OpenComponent<SmallCarouselWidget>(22);
                        __builder2.AddComponentParameter(23, "Widget", widget);
                        __builder2.AddComponentParameter(24, "Items", widgetItems);
                        __builder2.CloseComponent();
                    };
                }
                else if (widget.WidgetType == "AppArticleCarouselSimpleViewModel")
                {
                    var widgetItems = items = await LoadContent(widget);
                    renderFragment += (__builder2) =>
                    {
                        __builder2.OpenComponent<LargeCarouselWidget>(25);
                        __builder2.AddComponentParameter(26, "Widget", widget);
                        __builder2.AddComponentParameter(27, "Items", widgetItems);
                        __builder2.CloseComponent();
                    };
                }
                else if (widget.WidgetType == "ArticleCollectionViewModel")
                {
                    var widgetItems = items = await LoadContent(widget);
                    renderFragment += (__builder2) =>
                    {
                        __builder2.OpenComponent<WebLargeCollectionWidget>(28);
                        __builder2.AddComponentParameter(29, "Widget", widget);
                        __builder2.AddComponentParameter(30, "Items", widgetItems);
                        __builder2.AddComponentParameter(31, "ShowSingleItem", showSingleItem);
                        __builder2.CloseComponent();
                    };
                }
                else if (widget.WidgetType == "AppButtonViewModel")
                {
                    var widgetItems = items = await LoadContent(widget);
                    renderFragment += (__builder2) =>
                    {
                        __builder2.OpenComponent<ButtonWidget>(32);
                        __builder2.AddComponentParameter(33, "Widget", widget);
                        __builder2.AddComponentParameter(34, "Items", widgetItems);
                        __builder2.CloseComponent();
                    };
                }
                else if (widget.WidgetType == "AppImageViewModel")
                {
                    var widgetItems = items = await LoadContent(widget);
                    renderFragment += (__builder2) =>
                    {
                        __builder2.OpenComponent<ImageWidget>(35);
                        __builder2.AddComponentParameter(36, "Widget", widget);
                        __builder2.AddComponentParameter(37, "Items", widgetItems);
                        __builder2.CloseComponent();
                    };
                }
                // Renders the fragments gathered so far before the next widget's content is
                // fetched.
                await InvokeAsync(StateHasChanged);
            }
        }

    }
}
