/*
 * Renders the app header bar and keeps it in step with page changes by reacting to events from the
 * content service and the flyout refresh service. After the first render the component subscribes
 * its handlers. Each handler writes into the public fields and then asks for a re-render through
 * InvokeAsync. BuildRenderTree reads those fields to choose between the flyout toggle and the back
 * button, between a header image and header text, and whether to show the bookmark and share
 * icons. Settings JSON from the content repository supplies the screen styles and title, and
 * Dispose removes the same handlers the first render added.
 */
using Blazored.LocalStorage;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using TalsaFen.Client.Shared.Components;
using TalsaFen.Core.Models.Account;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using static MudBlazor.IIJSRuntimeExtentions;

namespace TalsaFen.Client.Shared
{
    /// <summary>
    /// Implements IDisposable so the renderer's disposal drops the event subscriptions; otherwise
    /// the services would keep referencing this instance and keep invoking its handlers.
    /// </summary>
    public class HeaderStatic:ComponentBase, IDisposable
    {
        #region Inject Services

        [Inject]
        private IAptabaseAnalyticsService _aptabaseAnalyticsService { get; set; }

        [Inject]
        private GlobalModel _global { get; set; }

        [Inject]
        private ILocalStorageService _localStorage { get; set; }
        [Inject]
        private IConfiguration _configuration { get; set; }

        [Inject]
        private IRefreshFlyoutMenuService _refreshFlyoutMenuService { get; set; }
        [Inject]
        private IAppConfig _appConfig { get; set; }

        [Inject]
        private NavigationManager _navigation { get; set; }

        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        [Inject]
        private IContentService _contentService { get; set; }

        [Inject]
        private IContentRepository _contentRepository { get; set; }
        [Inject]
        private IRefreshFlyoutMenuService _refreshService { get; set; }

        /// <summary>
        /// OnInitializedAsync replaces any value a parent passed with the app config's profile-icon
        /// state, and that value decides whether HeaderProfile is rendered.
        /// </summary>
        [Parameter]
        public bool _profileIconvisible { get; set; }

        #endregion Inject Services

        #region Public Parameters

        public string backgroundcolor;
        public string textColor;
        public bool bookmarkIconVisible { get; set; }
        public bool shareIconVisible { get; set; }
        public string imgUrl;
        public string headerText;
        public string articleId;
        public string issueId;
        public string sectionId;
        public string articleTitle;
        public string articleNote;
        /// <summary>
        /// Set together with articleBookmarkedImage by changeBookmarkFlag; the image is either the
        /// filled or the plain bookmark icon URL from config.
        /// </summary>
        public bool articleBookmarked;
        public string articleBookmarkedImage;
        public bool backButtonVisible { get; set; } = false;
        public bool isArticle = false;
        public string widgetId = string.Empty;
        public bool showFlyoutMenu { get; set; } = false;
        public bool hasHomeHeaderImage = false;
        /// <summary>
        /// Flyout open state that feeds the menu's "active" value. Refresh and CloseFlyoutMenu both
        /// flip it, so opening and closing are the same toggle.
        /// </summary>
        private bool _visible;
        /// <summary>
        /// Keeps the exact delegate subscribed to RefreshRequested so Dispose can remove that same
        /// instance; a new lambda would not match and would stay subscribed.
        /// </summary>
        private Action _refreshRequested;

        #endregion Public Parameters

        #region Lifecycle Methods

        /// <summary>
        /// Reads the config flags once, before the first render; later config changes are not
        /// picked up by this instance.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _profileIconvisible = _appConfig.GetProfileIconState;
            showFlyoutMenu = _appConfig.ShowFlyoutMenu;
            // True renders the header image from the "HeaderImage" setting; false renders
            // headerText in a paragraph.
            hasHomeHeaderImage = _appConfig.GetConfigurationValue<bool>("HasHomeHeaderImage");
        }
        /// <summary>
        /// Subscriptions are made only on the first render, so each instance subscribes once.
        /// Dispose removes them.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                _contentService.ChangeHeader += changeHeader;
                _contentService.HandleBookmark += changeBookmarkFlag;
                _contentService.HandleBackButtonForArticlePage += ShowkButtonForArticlePage;
                _refreshRequested = async () =>
                {
                    await Refresh();
                };
                _refreshService.RefreshRequested += _refreshRequested;
            }
        }
        /// <summary>
        /// Back-button event handler. It records whether the page is an article and which widget
        /// and article are shown; GoBack later uses isArticle to pick its destination.
        /// </summary>
        private async void ShowkButtonForArticlePage(bool isBackButtonVisible, bool isArticle, string widgetId, string articleId)
        {
            backButtonVisible = isBackButtonVisible;
            this.isArticle = isArticle;
            this.articleId = articleId;
            this.widgetId = widgetId;
            // Events can arrive off the renderer's synchronization context, so the re-render is
            // marshalled through InvokeAsync.
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Bookmark event handler. It only ever turns the icons on; changeHeader turns them off for
        /// any screen other than ContentCarousel.
        /// </summary>
        private async void changeBookmarkFlag(string articleId, string issueId, string sectionId, string articleTitle)
        {
            if (_appConfig.IsBookmarkAvailable)
            {
                bookmarkIconVisible = true;
            }
            if (_appConfig.GetConfigurationValue<bool>("HasShareOption"))
            {
                shareIconVisible = true;
            }
            BookMark bookmark = await _contentRepository.GetBookmarksByArticleId(articleId);
            // A stored bookmark counts only when it has a non-empty ArticleId. In that case its
            // saved parent, section, title and note replace the event's values, so editing opens
            // with the saved data.
            if (bookmark != null && !string.IsNullOrEmpty(bookmark.ArticleId))
            {
                articleBookmarked = true;
                articleBookmarkedImage = _appConfig.GetConfigurationValue<string>("BookmarkIconFilled");
                this.articleId = articleId ?? string.Empty;
                this.issueId = bookmark.ParentId ?? string.Empty;
                this.sectionId = bookmark.SectionId ?? string.Empty;
                this.articleTitle = bookmark.ArticleTitle ?? string.Empty;
                this.articleNote = bookmark.Note ?? string.Empty;
            }
            else
            {
                // With no saved bookmark, the event's ids and title are used and the note is
                // cleared, so a note from a previous article does not carry over.
                articleBookmarked = false;
                articleBookmarkedImage = _appConfig.GetConfigurationValue<string>("BookmarkIcon");
                this.articleId = articleId ?? string.Empty;
                this.issueId = issueId ?? string.Empty;
                this.sectionId = sectionId ?? string.Empty;
                this.articleTitle = articleTitle ?? string.Empty;
                this.articleNote = string.Empty;
            }
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Only asks the flyout refresh service for a refresh and changes no state itself; _visible
        /// is flipped by Refresh when a RefreshRequested event arrives.
        /// </summary>
        public async Task ToggleFlyoutMenuAsync()
        {
            _refreshFlyoutMenuService.CallRequestRefresh();
        }

        /// <summary>
        /// To navigate to home screen while clicking on back button
        /// </summary>
        public async Task GoBack()
        {
            //turn off the back button visiblity from header sub content page
            if (isArticle)
            {
                // The back button is hidden before navigating home, so the home header does not
                // show it.
                backButtonVisible = false;
                _navigation.NavigateTo("home");
            }
            else
            {
                // For non-article pages, a widget id saved under "Widget" leads back to that
                // carousel. For example, a stored "w7" navigates to
                // content-carousel/StreamBased/w7; with no key the user goes home.
                if (await _localStorage.ContainKeyAsync("Widget"))
                {
                    string Widgetid = await _localStorage.GetItemAsync<string>("Widget");
                    _navigation.NavigateTo("content-carousel/StreamBased/" + Widgetid);
                }
                else
                {
                    backButtonVisible = false;
                    _navigation.NavigateTo("home");
                }
            }
        }

        /// <summary>
        /// Header event handler. It picks styles and a title from the stored settings JSON for the
        /// given screen type, then applies the header colours and image from app config.
        /// </summary>
        private async void changeHeader(string screenName, string articleId, string issueId, string sectionId, string articleTitle)
        {
            string jsonFileContent = await _contentRepository.GetSettingsForKeyAsync("Settings");
            if (!string.IsNullOrEmpty(jsonFileContent))
            {
                // Deserialize JSON to Root instance
                Root result = JsonSerializer.Deserialize<Root>(jsonFileContent);
                Styles? styles = new();
                // The comparison with false holds only when the screens list exists and has no
                // entry of this type. A null appDesign or screens yields null, the else branch
                // runs, its null-conditional chain short-circuits, and styles ends up null.
                if (result.appDesign?.screens?.Any(x => x.type == screenName) == false)
                {
                    // Falls back to the default styles: the primary colour becomes the background
                    // and the secondary colour the font colour.
                    styles.logo = result.appDesign.defaultStyles.logo;
                    styles.backgroundPrimaryColor = result.appDesign.defaultStyles.primaryColor;
                    styles.fontPrimaryColor = result.appDesign.defaultStyles.secondaryColor;
                }
                else
                {
                    styles = result.appDesign?.screens?.Where(x => x.type == screenName).FirstOrDefault().settings.styles;
                }

                backgroundcolor = styles?.backgroundPrimaryColor;
                // When returning from a flyout submenu the settings title is skipped; on the home
                // screen the title is set further down from _global.HeaderName instead.
                if (_global.PreviousUri != "FlyoutSubMenu")
                {
                    if (screenName == "app-home-screen")
                    {
                        headerText = result.configuration?.name;
                    }
                    else
                    {
                        // An article title from the event wins; a null title falls back to the
                        // app's configured name.
                        headerText = articleTitle ?? result.configuration?.name;
                    }
                }
            }
            // The header colours come from app config, not from the settings JSON, and are pushed
            // to the page as CSS custom properties on the body.
            string headerBgColor = _appConfig.GetConfigurationValue<string>("HeaderBgColor");
            string headerFontColor = _appConfig.GetConfigurationValue<string>("HeaderFontColor");
            await _jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", "document.body.style.setProperty('--app-header-bg-color', '" + headerBgColor + "');");
            await _jsRuntime.InvokeVoidAsyncWithErrorHandling("eval", "document.body.style.setProperty('--app-header-font-color', '" + headerFontColor + "');");
            imgUrl = _appConfig.GetConfigurationValue<string>("HeaderImage");
            // The flyout-submenu marker is consumed once. After the home screen takes
            // _global.HeaderName, PreviousUri is cleared so later header changes use the settings
            // title again.
            if (_global.PreviousUri == "FlyoutSubMenu" && screenName == "app-home-screen")
            {
                headerText = _global.HeaderName;
                _global.PreviousUri = string.Empty;
                await InvokeAsync(StateHasChanged);
            }
            // Only the ContentCarousel screen keeps the bookmark and share icons;
            // changeBookmarkFlag is what turns them on there.
            if (screenName != "ContentCarousel")
            {
                bookmarkIconVisible = false;
                shareIconVisible = false;
            }
            await InvokeAsync(StateHasChanged);
        }

        private async Task Refresh()
        {
            _visible = !_visible;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Removes exactly the handlers added on first render. If the component is disposed before
        /// its first render, removing handlers that were never added, or a null delegate, does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            _contentService.ChangeHeader -= changeHeader;
            _contentService.HandleBookmark -= changeBookmarkFlag;
            _contentService.HandleBackButtonForArticlePage -= ShowkButtonForArticlePage;
            _refreshService.RefreshRequested -= _refreshRequested;
        }

        #endregion Lifecycle Methods

        #region Public Methods

        /// <summary>
        /// Passed to FlyoutMenu as its close callback; it flips the same _visible flag as Refresh.
        /// </summary>
        private async void CloseFlyoutMenu()
        {
            _visible = !_visible;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Title and note travel through local storage rather than the route. The route carries the
        /// ids plus a bool formatted by interpolation; for example, ids a1, i2 and s3 give
        /// /editBookmark/a1/i2/s3/True.
        /// </summary>
        private async void AddBookmark()
        {
            await _localStorage.SetItemAsync("BookmarkTitle", articleTitle);
            await _localStorage.SetItemAsync("BookmarkNote", articleNote);
            _navigation.NavigateTo($"/editBookmark/{articleId}/{issueId}/{sectionId}/{true}");
        }

        /// <summary>
        /// Header text is centred only when no flyout toggle button occupies the left side.
        /// </summary>
        private string CenterHeader()
        {
            if (showFlyoutMenu)
            {
                return string.Empty;
            }
            else
            {
                return "text-center";
            }
        }

        #endregion Public Methods
        /// <summary>
        /// Loads the current article, takes a DOI link text from its HTML, hands it to the platform
        /// share sheet, and then records a "share" analytics event with the article name.
        /// </summary>
        public async Task ShareUri()
        {
            var loadedItemInstance = await _contentRepository.GetArticleByIdAsync(articleId);
            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(loadedItemInstance.Content);
            // When several DOI spans are present, the last link text found wins. If none are
            // found, the share request goes out with an empty Uri.
            HtmlNodeCollection linkNodes = htmlDoc.DocumentNode.SelectNodes("//span[contains(@class, 'highwire-cite-doi')]");
            var href = "";
            if (linkNodes != null)
            {
                foreach (HtmlNode linkNode in linkNodes)
                {
                    // A span with no anchor leaves the link found so far.
                    href = linkNode.SelectSingleNode(".//a")?.InnerText ?? href;
                }
            }
            // The share text comes from the "SharText" config key, and the title from the article
            // name.
            var shareuribody = new ShareTextRequest
            {
                Uri = href,
                Title = loadedItemInstance.Name,
                Text = _appConfig.GetConfigurationValue<string>("SharText")
            };
            await Share.RequestAsync(shareuribody);
            TrackEvent("share", loadedItemInstance.Name);
        }
        private async void TrackEvent(string key, string value)
        {
            _aptabaseAnalyticsService.TrackEventObject(key, value);
        }

        #region Rendering

        /// <summary>
        /// Sequence numbers are fixed per source position, as Blazor's diffing expects; conditional
        /// blocks keep their numbers whether or not they render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "header header-style");
            builder.AddAttribute(2, "id", "headerContent");
            if (showFlyoutMenu)
            {
                builder.OpenComponent<FlyoutMenu>(3);
                builder.AddComponentParameter(4, "Active", _visible ? "active" : string.Empty);
                builder.AddComponentParameter(5, "CloseFlyoutMenu", new Action(CloseFlyoutMenu));
                builder.CloseComponent();
            }

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "widget-container main-header-div");
            // The flyout toggle and the back button are mutually exclusive. With the flyout
            // enabled, the back button never renders even when backButtonVisible is true.
            if (showFlyoutMenu)
            {
                builder.OpenElement(8, "button");
                builder.AddAttribute(9, "class", "header-button toggle-button");
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFlyoutMenuAsync));
                builder.AddMarkupContent(11, "<img src=\"" + _appConfig.ReptileCMSDomain + "DataStore/News App-Template/Assets/04969a5c-f26c-492a-ae7b-110f391842fa.png\">");
                builder.CloseElement();
            }
            else if (backButtonVisible)
            {
                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "class", "header-button back-button");
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
                builder.AddMarkupContent(15, "<img src=\"Images/back.svg\">");
                builder.CloseElement();
            }

            if (hasHomeHeaderImage)
            {
                builder.OpenElement(16, "img");
                builder.AddAttribute(17, "class", "header-image");
                builder.AddAttribute(18, "src", imgUrl);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(19, "p");
                builder.AddAttribute(20, "class", CenterHeader() + " header-text");
                builder.AddContent(21, headerText);
                builder.CloseElement();
            }
            // Closes the main header row; the profile component and the icon group follow as
            // siblings inside the outer header div.
            builder.CloseElement();

            if (_profileIconvisible)
            {
                builder.OpenComponent<HeaderProfile>(22);
                builder.CloseComponent();
            }

            // The icon group is always emitted, even when both icons are hidden, so the header
            // layout keeps the same elements.
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "header-bookmark-group");
            if (bookmarkIconVisible)
            {
                builder.OpenElement(25, "img");
                builder.AddAttribute(26, "class", "bookmark-img");
                builder.AddAttribute(27, "src", articleBookmarkedImage);
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddBookmark));
                builder.CloseElement();
            }
            if (shareIconVisible)
            {
                builder.OpenElement(29, "img");
                builder.AddAttribute(30, "class", "share-img");
                builder.AddAttribute(31, "src", "Images/share.png");
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShareUri));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        #endregion Rendering
    }
}
