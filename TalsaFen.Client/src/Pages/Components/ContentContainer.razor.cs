/*
 * Shows one article's HTML inside a Blazor component and links it to page scripts.
 * InstantiateContent reads the text-size setting and the parent theme CSS, puts the theme and a
 * font-face rule into the article's style block, moves body rules and markup under a subcontent
 * wrapper, removes some meta and script tags, resolves image sources, optionally highlights the
 * search text through JavaScript, and stores the result in contentFinal, which BuildRenderTree
 * emits as raw markup. Each load also subscribes to the content service's refresh event, and after
 * the first render the component hands JavaScript a DotNetObjectReference so page scripts can call
 * OpenSpecialLinks and OpenSpecialImageLinks. String messages and refresh events rebuild the
 * content, and Dispose removes both subscriptions.
 */
using HtmlAgilityPack;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Text.RegularExpressions;
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.Services.Interfaces;
using Plugin.InAppBilling;
using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Mvvm.Messaging;
using System.Globalization;

namespace TalsaFen.Client.Pages.Components
{
    public class ContentContainer : ComponentBase, IDisposable
    {
        // Injected Services
        [Inject] private IHelper _iHelper { get; set; }
        [Inject] private IContentService _contentService { get; set; }
        [Inject] private GlobalModel _global { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private IAppConfig _appConfig { get; set; }
        [Inject] private NavigationManager navigation { get; set; }
        [Inject] private IContentRepository _contentRepository { get; set; }

        // Parameters
        [Parameter] public Article ContentItem { get; set; }
        [Parameter] public string SectionId { get; set; }
        [Parameter] public string SearchedText { get; set; }

        [Parameter] public bool IsBookmarkCarousal { get; set; }

        // Public Fields
        public string content;
        /// <summary>
        /// Only this copy is rendered; content is the working buffer that the load steps and
        /// OpenSpecialLinks read, and contentFinal takes its value once every step has finished.
        /// </summary>
        public string contentFinal;

        /// <summary>
        /// Set by OpenSpecialLinks from a localReference_ link and compared against anchor ids
        /// inside the reference list.
        /// </summary>
        public string? referenceId;

        /// <summary>
        /// Holds the matched reference entry's HTML, prefixed with its label; the popup shows it
        /// and CopyToClipBoard strips its tags.
        /// </summary>
        public string plainReferenceText;

        /// <summary>
        /// Set by ApplyCurrentZoom and written into the --app-article-zoom-factor CSS variable; it
        /// keeps its earlier value (0 before any load) when the article body is blank.
        /// </summary>
        public double zoomFactor;

        /// <summary>
        /// Controls whether BuildRenderTree emits the popup block; OpenSpecialLinks sets it and
        /// CloseModel clears it.
        /// </summary>
        public bool ShowReferencePopup;

        // Private Fields
        private DotNetObjectReference<ContentContainer> dotNetHelper;

        /// <summary>
        /// Instance method to InstantiateContent
        /// Update HighLighted Text Content 
        /// Apply Font And Text, Zoom Size
        /// </summary>
        /// <returns></returns>
        private async Task InstantiateContent()
        {
            // Yields 1 when no TextSize setting is stored.
            double textZoomFactor = await CalculateZoomFactor();

            // Theme CSS of the article's parent, injected into the article's own style element.
            string themeCSS = await _contentRepository.GetParentTheme(ContentItem.Id);

            // Theme and font are added before SanitizeHTML, so its rewrite of body selectors also
            // reaches the injected theme CSS.
            content = InitializeContent(ContentItem.Content, themeCSS, textZoomFactor);

            content = SanitizeHTML();

            if (!string.IsNullOrEmpty(SearchedText))
            {
                // The script receives the sanitized HTML and returns the highlighted version; this
                // step is skipped for null or empty search text.
                content = await JS.InvokeAsync<string>("highlightBodyContent", content, SearchedText);
            }

            // Formats the double with the invariant culture, so CSS gets 1.2 in every locale.
            await JS.InvokeVoidAsyncWithErrorHandling("eval", $"document.body.style.setProperty('--app-article-zoom-factor', '{zoomFactor.ToString(CultureInfo.InvariantCulture)}');");
            await JS.InvokeVoidAsync("attachTableSwipeProtection");

            // Assigned only after all steps, so a render during the awaits shows the previous
            // result instead of a half-processed buffer.
            contentFinal = content;

            // Refresh HTML for CSS changes
            await InvokeAsync(StateHasChanged);

            // Runs on every call, including refreshes; the removal first keeps one handler, and
            // Dispose removes it.
            _contentService.RefreshHomePageAfterUpdateContent -= RefreshContent;
            _contentService.RefreshHomePageAfterUpdateContent += RefreshContent;
        }

        /// <summary>
        /// Instance method to RefreshContent
        /// Calls InstantiateContent method to refresh current page
        /// </summary>
        /// <param name="forcrLoad"></param>
        public async void RefreshContent(bool forcrLoad)
        {
            // A false flag makes the refresh event do nothing.
            if (forcrLoad)
            {
                // The task is not awaited, so RefreshContent returns before the reload completes.
                InstantiateContent();
            }
        }

        /// <summary>
        /// Instance method to SanitizeHTML
        /// Sanitize Content Structure and Images
        /// </summary>
        /// <returns></returns>
        private string SanitizeHTML()
        {

            // Regular expression to find the body tag and its content
            string bodyPattern = @"<body>(.*?)</body>";

            // Replace the content inside the body tag
            string processedContent = Regex.Replace(content, bodyPattern, "<body><div class=\"subcontent\">$1</div></body>", RegexOptions.Singleline);

            // Replace CSS selectors
            content = processedContent.Replace("body {", ".subcontent {");
            // The plain Replace above only catches "body {" with exactly one space; this pattern
            // also matches other spacing when body starts the string or follows whitespace, e.g.
            // "h1, body{" becomes "h1, .subcontent{", while "div.body {" is left alone.
            content = Regex.Replace(content, @"(?<=^|\s)body(?=\s*\{)", ".subcontent");

            // Preventing conflict with swipe when in the case of a full screen table
            content = content.Replace("class=\"table-wrap", "ontouchstart=\"event.stopPropagation()\" class=\"table-wrap");
            // Covers single-quoted class attributes; both forms add a touchstart handler that
            // stops the event from reaching the page's swipe handling.
            content = content.Replace("class='table-wrap", "ontouchstart=\"event.stopPropagation()\" class='table-wrap");

            var htmlDocument = new HtmlDocument();

            // Parsing happens after the string rewrites, so the wrapper div, renamed selectors and
            // touch handlers are all in the parsed tree.
            htmlDocument.LoadHtml(content);

            try
            {
                // Only the first meta element is found and removed.
                HtmlNode metaNode = htmlDocument.DocumentNode.SelectSingleNode("//meta");
                HtmlNodeCollection scriptNodes = htmlDocument.DocumentNode.SelectNodes("//script");

                metaNode?.Remove();

                if (scriptNodes != null)
                {
                    foreach (var node in scriptNodes)
                    {
                        // Scripts that mention highlightTerm, and scripts with no inner text, are
                        // removed; all other scripts stay in the rendered HTML.
                        if (node.InnerHtml.Contains("highlightTerm"))
                        {
                            node.Remove();
                        }

                        if (string.IsNullOrEmpty(node.InnerHtml))
                        {
                            node.Remove();
                        }
                    }
                }

                // Image rewriting runs inside the same try, so an exception there or in the script
                // pass is swallowed and the document is returned as changed up to that point.
                SanitizeImages(htmlDocument);
            }
            catch
            {

            }

            // Returns the markup of the whole document, head and style included, not just the
            // body.
            return htmlDocument.DocumentNode.InnerHtml;
        }

        /// <summary>
        /// Instance method to SanitizeImages
        /// Replace Image Source with current link
        /// </summary>
        /// <param name="htmlDocument"></param>
        private void SanitizeImages(HtmlDocument htmlDocument)
        {
            HtmlNodeCollection imageNodes = htmlDocument.DocumentNode.SelectNodes("//img");

            if (imageNodes is null)
            {
                return;
            }

            // An img with no src is left as it is.
            foreach (var node in imageNodes.Where(n => n.Attributes["src"] != null))
            {
                string src = node.Attributes["src"].Value;

                // Strips a stored path prefix so the remainder can be joined to the configured
                // domain.
                src = src.Replace("datastore\\plzcmsdata\\", "");

                // Sources that already contain one of the listed hosts keep their address; any
                // other source is treated as relative and prefixed with ReptileCMSDomain, e.g.
                // "images/a.png" becomes ReptileCMSDomain followed by "images/a.png".
                if (!src.Contains("https://media-store.example") &&
                    !src.Contains("https://app.vendor-site.example/") &&
                    !src.Contains("https://admin.vendor-site.example/") &&
                    !src.Contains("https://adminstaging.vendor-site.example") &&
                    !src.Contains("https://cms.publisher-cms.example/") &&
                    !src.Contains("https://static.zawya.com/"))
                {
                    src = _appConfig.ReptileCMSDomain + src;
                }
                // With internet access the resolved address is written back; offline, the node
                // keeps its original src unless a cached copy is found.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    node.SetAttributeValue("src", src);
                }
                else
                {
                    // Any failure here, such as a src that new Uri cannot parse as an absolute
                    // address, leaves the node's src as it was.
                    try
                    {
                        // The cache lookup uses only the file name of the URL path, e.g. a path
                        // ending in /media/pic.jpg looks for pic.jpg in the app data directory.
                        var imageName = Path.GetFileName(new Uri(src).LocalPath);

                        var savingPath = Path.Combine(FileSystem.AppDataDirectory, imageName);

                        if (File.Exists(savingPath))
                        {
                            byte[] imageArray = File.ReadAllBytes(savingPath);
                            // The MIME subtype comes from the file extension, e.g. pic.jpg gives
                            // "data:image/jpg;base64," followed by the file bytes.
                            var base64Image = "data:image/" + Path.GetExtension(new Uri(src).LocalPath).TrimStart('.') + ";base64," + Convert.ToBase64String(imageArray);
                            node.SetAttributeValue("src", base64Image);
                        }

                    }
                    catch (Exception e)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Instance method to CalculateZoomFactor
        /// Calculates current Zoom Factor to Apply on Zoom
        /// </summary>
        /// <returns></returns>
        private async Task<double> CalculateZoomFactor()
        {
            // Default used when the setting is missing or blank.
            double textZoomFactor = 1f;

            // Calculate Zoom
            string zoomTextScale = await _contentRepository.GetSettingsForKeyAsync("TextSize");

            if (!string.IsNullOrWhiteSpace(zoomTextScale))
            {
                // Invariant culture with only a decimal point allowed, so "1.2" gives 1.2 in every
                // locale; "1,2" or "-1" fail, and a failed TryParse sets the out value to 0,
                // replacing the default of 1.
                double.TryParse(zoomTextScale, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out textZoomFactor);
            }

            return textZoomFactor;
        }

        /// <summary>
        /// Instance method to InitializeContent
        /// Apply Font And Text, Zoom Size
        /// </summary>
        /// <param name="content"></param>
        /// <param name="themeCSS"></param>
        /// <param name="textZoomFactor"></param>
        /// <returns></returns>
        private string InitializeContent(string content, string themeCSS, double textZoomFactor)
        {

            // Setting Font and Style
            content = ApplyCurrentZoom(content, textZoomFactor);

            // Zoom runs first; for a blank body it returns an empty string, so the theme step
            // finds no style tag and adds nothing.
            content = SetThemeCss(content, themeCSS);

            return content;
        }

        /// <summary>
        /// Instance method to SetThemeCss
        /// Apply CSS
        /// </summary>
        /// <param name="content"></param>
        /// <param name="themeCSS"></param>
        /// <returns></returns>
        private string SetThemeCss(string content, string themeCSS)
        {
            #region Initialize Content
            // Every "<style>" tag gets the theme wrapped in an @scope block; doubled single quotes
            // become single and -pljs-font-family becomes font-family. Content without a style tag
            // receives no theme and no font rule.
            content = content.Replace("<style>",
            "<style>\r\n            @scope {\r\n                " +
            themeCSS.Replace("''", "'").Replace("-pljs-font-family", "font-family") + "\r\n            }");

            // Applying Font
            content = content.Replace("<style>", "<style> @font-face { font-family: \"Proxima Nova\"; src: url(\"Fonts/proxima-nova-regular.ttf\")}");

            #endregion

            return content;
        }

        /// <summary>
        /// Instance method to ApplyCurrentZoom
        /// Apply Zoom Factor
        /// </summary>
        /// <param name="content"></param>
        /// <param name="textZoomFactor"></param>
        /// <returns></returns>
        private string ApplyCurrentZoom(string content, double textZoomFactor)
        {
            // Blank bodies return before zoomFactor is touched.
            if (string.IsNullOrWhiteSpace(content))
            {
                return string.Empty;
            }

            // Stored for the CSS variable set in InstantiateContent; the content is returned
            // unchanged.
            this.zoomFactor = textZoomFactor;

            return content;
        }

        /// <summary>
        /// Instance method to Dispose
        /// Dispose Content and resets height the container
        /// </summary>
        public async void Dispose()
        {
            // Removes the handler InstantiateContent attached and the message registration made
            // after the first render.
            _contentService.RefreshHomePageAfterUpdateContent -= RefreshContent;
            WeakReferenceMessenger.Default.Unregister<string>(this);
            // Because Dispose is async void, this script call can still be running after Dispose
            // has returned.
            await JS.InvokeVoidAsync("makeMainContainerHeightNormal");
        }

        /// <summary>
        /// Instance method to OpenSpecialLinks
        /// Navigate to special Navigation by sending navigation links
        /// </summary>
        /// <param name="link"></param>
        [JSInvokable]
        public async void OpenSpecialLinks(string link)
        {
            if (string.IsNullOrEmpty(link))
            {
                return;
            }

            if (link.Contains("localReference_"))
            {
                // Takes the text after the 15-character marker localReference_, e.g.
                // "...localReference_ref3" gives "ref3", which the next line turns into "ref-3".
                referenceId = link.Substring(link.IndexOf("localReference_") + 15);

                referenceId = referenceId.Replace("ref", "ref-");

                // Drops the four characters "ref-", so "ref-3" gives the label "3".
                string referenceLetter = referenceId.Substring(4);

                var htmlDocument = new HtmlDocument();

                // Parses content, the processed article, not the raw ContentItem text.
                htmlDocument.LoadHtml(content);

                HtmlNodeCollection referenceNodes = htmlDocument.DocumentNode.SelectNodes("//div[contains(@class, 'ref-list')]");

                // A ref-list div, li, anchor or div that is missing matches no entry.
                foreach (var node in referenceNodes ?? Enumerable.Empty<HtmlNode>())
                {
                    foreach (var innerNode in node.SelectNodes(".//li") ?? Enumerable.Empty<HtmlNode>())
                    {
                        // Matches an li whose first anchor id equals referenceId; if several
                        // match, the last one sets the text.
                        if (innerNode.SelectSingleNode(".//a")?.Id == referenceId)
                        {
                            var divNode = innerNode.SelectSingleNode(".//div");
                            // With no div in the entry the text is just the label and ". ", e.g.
                            // "3. ".
                            plainReferenceText = referenceLetter + ". " + divNode?.InnerHtml;
                        }
                    }
                }

                // The popup opens whether or not an entry matched; with no match
                // plainReferenceText keeps its earlier value.
                ShowReferencePopup = true;

                await InvokeAsync(StateHasChanged);

            }
            else if (!link.Contains("0.0.0.0"))
            {
                if (link.Contains("https://") || link.Contains("http://"))
                {
                    _global.SpecialUri = link; // Setting External Link

                    if (string.IsNullOrEmpty(link))
                    {
                        return;
                    }
                    // Hands the link to IHelper to open outside the app.
                    _iHelper.RedirectToExternalBrowser(link);
                }
            }
        }

        [JSInvokable]
        public async void OpenSpecialImageLinks(string link, string src)
        {
            // An empty link opens the gallery without a final segment; the literal "undefined"
            // from JavaScript is ignored; any other value becomes the last route segment, e.g.
            // "Gallery-Carousel/False/{Id}/{ParentId}/{SectionId}/{link}".
            if (string.IsNullOrEmpty(link))
            {

                navigation.NavigateTo($"Gallery-Carousel/{IsBookmarkCarousal}/{ContentItem.Id}/{ContentItem.ParentId}/{SectionId}", false, false);
            }
            else if (link != "undefined")
            {
                navigation.NavigateTo($"Gallery-Carousel/{IsBookmarkCarousal}/{ContentItem.Id}/{ContentItem.ParentId}/{SectionId}/{link}", false, false);

            }
        }

        private void CopyToClipBoard()
        {
          
              // Clipboard access is dispatched to the main thread; the regex removes tags, so "3.
              // <b>Text</b>" is copied as "3. Text".
              MainThread.BeginInvokeOnMainThread(() =>
              {
                 Clipboard.Default.SetTextAsync(Regex.Replace(plainReferenceText, "<[^>]*>", string.Empty));
              });
        }

        private async Task CloseModel()
        {
            // Clearing the flag removes the popup block on the next render.
            ShowReferencePopup = false;
            await InvokeAsync(StateHasChanged);
        }

        // Builds the component's render tree
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", "all: unset;");

            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "content-item y-scrollable");
            __builder.AddAttribute(4, "id", "content-item-id");
            // contentFinal is inserted as raw markup without encoding; it is null until the first
            // load finishes.
            __builder.AddContent(5, (MarkupString)contentFinal);
            __builder.AddMarkupContent(6, "\r\n        ");

            // Hidden input with a fixed id; a click on it navigates to this article's gallery
            // route.
            __builder.OpenElement(7, "input");
            __builder.AddAttribute(8, "id", "input_file");
            __builder.AddAttribute(9, "style", "visibility:hidden");
            __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToArticle(ContentItem.Id)));
            __builder.CloseElement();

            __builder.CloseElement();
            __builder.CloseElement();

            // The popup exists only while ShowReferencePopup is true, and its fixed sequence
            // numbers let the renderer match it across renders.
            if (ShowReferencePopup)
            {
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "show-reference-modal");
                __builder.OpenComponent<ViewReferencePopupPage>(13);
                __builder.AddComponentParameter(14, "Content", plainReferenceText);
                __builder.AddComponentParameter(15, "CopyToClipBoard", EventCallback.Factory.Create(this, CopyToClipBoard));
                __builder.AddComponentParameter(16, "CloseModel", EventCallback.Factory.Create(this, CloseModel));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // Until this completes contentFinal is null, so a render during its awaits shows an
            // empty container.
            await InstantiateContent();


            await InvokeAsync(StateHasChanged);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await InvokeAsync(StateHasChanged);
                // Image and header scripts run only after the first render, once the article
                // markup is in the DOM.
                await JS.InvokeVoidAsync("getImageClickEventByClassName");

                // In bookmark carousel mode the header is hidden instead of toggled.
                if (!IsBookmarkCarousal)
                {
                    await JS.InvokeVoidAsync("showHideHeader");
                }
                else
                {
                    await JS.InvokeVoidAsync("hideHeader");
                }

                // Create a DotNetObjectReference for the current instance 
                dotNetHelper = DotNetObjectReference.Create(this);

                // Register the callback to be called from JavaScript - On the Cover Page
                await JS.InvokeVoidAsync("SpecialLinkNavigationHelper.setDotNetHelper", dotNetHelper);


                // Any string message on the default messenger, whatever its text, rebuilds the
                // content; Dispose unregisters this recipient.
                WeakReferenceMessenger.Default.Register<string>(this, async (recipient, message) =>
                {
                    await InstantiateContent();

                    await InvokeAsync(StateHasChanged);
                });
            }
        }

        private void NavigateToArticle(string aticleId)
        {
            // Builds the same gallery route that OpenSpecialImageLinks uses for an empty link,
            // from ContentItem and the component parameters.
            navigation.NavigateTo($"Gallery-Carousel/{IsBookmarkCarousal}/{ContentItem.Id}/{ContentItem.ParentId}/{SectionId}", false, false);
        }
    }
}
