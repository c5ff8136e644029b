/*
 * Renders one article's stored HTML as raw markup inside a styled container. On initialization it
 * reads the text-size setting and the parent theme CSS, and injects a zoom rule, the theme and a
 * font into every <style> tag. It then moves the body into a .subcontent div, strips the first
 * meta tag and highlight scripts, and makes image sources absolute. When a search term is set, a
 * JavaScript function marks matches in the resulting string. It then tells the header refresh
 * service that zoom options are available, and withdraws that signal on disposal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TalsaFen.Client.ViewModels.Base;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using Blazored.LocalStorage;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components.Forms;
using HtmlAgilityPack;

namespace TalsaFen.Client.Pages.Components
{
    public class WebContentContainer : ComponentBase, IDisposable
    {
        [Parameter]
        public Article ContentItem { get; set; }
        [Parameter]
        public string SearchedText { get; set; }
        /// <summary>
        /// Holds the HTML being built; each step of InstantiateContent overwrites it, and
        /// BuildRenderTree renders whatever it holds at that moment.
        /// </summary>
        public string content;

        [Inject]
        private IRefreshWebHeaderService _refreshWebHeaderService { get; set; }
        [Inject]
        private ILocalStorageService _localStorage { get; set; }
        [Inject]
        private IJSRuntime JS { get; set; }
        [Inject]
        private NavigationManager navigation { get; set; }
        [Inject]
        private IContentRepository _contentRepository { get; set; }
        [Inject]
        private IAppConfig _appConfig { get; set; }


        /// <summary>
        /// Order matters: styles are injected while the raw article text still has its own
        /// &lt;style&gt; tags, sanitizing then rewrites that result, and highlighting runs last so
        /// it sees the final markup.
        /// </summary>
        private async Task InstantiateContent()
        {
            double textZoomFactor = await CalculateZoomFactor();

            var themeCSS = await _contentRepository.GetParentTheme(ContentItem.Id);
            content = InitializeContent(ContentItem.Content, themeCSS, textZoomFactor);
            // SanitizeHTML reads the content field set on the line above rather than taking a
            // parameter, so these two lines cannot be swapped.
            content = SanitizeHTML();
            if (!string.IsNullOrEmpty(SearchedText))
            {
                // The JavaScript function receives the whole HTML string, and its return value
                // replaces content.
                content = await JS.InvokeAsync<string>("highlightBodyContent", content, SearchedText);
            }
            // Both signals go out only after content is ready; Dispose sends the matching false
            // values.
            _refreshWebHeaderService.CallRefreshZoomOptionRequested(true);
            _refreshWebHeaderService.CallRequestRefresh(true);
        }

        /// <summary>
        /// Works on the content field and returns new HTML; the caller stores the result.
        /// </summary>
        private string SanitizeHTML()
        {

            string pattern = "<body>(.*?)</body>";
            // Singleline lets the dot cross newlines, so a multi-line body is wrapped, and the
            // lazy .*? stops at the first </body>. Example: <body><p>a</p></body> becomes
            // <body><div class="subcontent"><p>a</p></div></body>.
            var basicHtml = Regex.Replace(content, pattern, "<body><div class=\"subcontent\">$1</div></body>", RegexOptions.Singleline);

            // Renames CSS rules aimed at body to the wrapper class, so article styles apply to the
            // inner div instead of the page body.
            content = basicHtml.Replace("body {", ".subcontent {");
            // Catches body selectors the literal replace misses, such as body{ or body with a
            // newline before the brace. The lookbehind requires the start of the string or
            // whitespace before body. Example: a line break, then body, then { becomes .subcontent
            // {.
            content = Regex.Replace(content, @"(?<=^|\s)body(?=\s*\{)", ".subcontent");

            // Parse the HTML content using HtmlAgilityPack
            var htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(content);

            //Remove unwanted html tags
            var metaNode = htmlDocument.DocumentNode.SelectSingleNode("//meta");
            // HtmlAgilityPack's SelectNodes returns null, not an empty collection, when nothing
            // matches, hence the null check below.
            var scriptNodes = htmlDocument.DocumentNode.SelectNodes("//script");

            // Any exception while removing nodes is swallowed, and image rewriting and
            // serialization still run on the document as it stands.
            try
            {
                // Only the first meta tag found is removed; any others stay.
                metaNode?.Remove();
                if (scriptNodes != null)
                {
                    foreach (var scriptNode in scriptNodes)
                    {
                        // Only scripts whose text mentions highlightTerm are removed; other
                        // scripts stay in the rendered markup.
                        if (scriptNode.InnerHtml.Contains("highlightTerm"))
                        {
                            scriptNode.Remove();
                        }
                    }
                }
            }
            catch
            { }

            SanitizeImages(htmlDocument);

            // InnerHtml of the document node serializes the whole edited tree back to a string.
            return htmlDocument.DocumentNode.InnerHtml;
        }

        private void SanitizeImages(HtmlDocument htmlDocument)
        {
            var imageTags = htmlDocument.DocumentNode.SelectNodes("//img");

            // With no img tags SelectNodes gives null, so there is nothing to rewrite.
            if (imageTags == null)
                return;

            // An img with no src is left as it is.
            foreach (var link in imageTags.Where(i => i.Attributes["src"] != null))
            {
                var link_url = link.Attributes["src"].Value;
                // Sources already containing one of the three listed host prefixes are kept. Any
                // other value, relative or absolute, gets the configured ReptileCMSDomain in
                // front. Example: /media/a.jpg becomes ReptileCMSDomain followed by /media/a.jpg.
                if (!link_url.Contains("https://imagestore.mediasite.example") &&
                    !link_url.Contains("https://web.mediasite.example/") &&
                    !link_url.Contains("https://backoffice.mediasite.example/"))
                {
                    link_url = _appConfig.ReptileCMSDomain + link_url;
                }
                // The attribute is written back even when the value is unchanged.
                link.SetAttributeValue("src", link_url);
            }
        }

        /// <summary>
        /// A missing or blank TextSize setting leaves the factor at 1.0. Otherwise the stored
        /// string is parsed with invariant culture, so 1.25 reads as 1.25 whatever the device
        /// locale.
        /// </summary>
        private async Task<double> CalculateZoomFactor()
        {
            double textZoomFactor = 1.0;
            var textSize = await _contentRepository.GetSettingsForKeyAsync("TextSize");
            if (!string.IsNullOrWhiteSpace(textSize))
            {
                double.TryParse(textSize, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out textZoomFactor);
            }
            return textZoomFactor;
        }

        /// <summary>
        /// Zoom goes in first and theme second. Both insert right after each &lt;style&gt;, so the
        /// later insert lands ahead of the earlier one.
        /// </summary>
        private string InitializeContent(string content, string themeCSS, double textZoomFactor)
        {
            content = ApplyCurrentZoom(content, textZoomFactor);
            content = SetThemeCss(content, themeCSS);

            return content;
        }

        private string SetThemeCss(string content, string themeCSS)
        {
            // Every <style> tag gets the theme wrapped in @scope, so it applies within that style
            // element's parent. Doubled single quotes in the stored theme are collapsed to one.
            content = content.Replace("<style>", @"<style>
            @scope {
                " + (themeCSS.Replace("''", "'")) + @"
            }");
            // Trace for <style>X after both helpers: <style> @font-face{...} @scope{theme}
            // .web-content-item{zoom} X. Content without a <style> tag receives none of these
            // rules.
            content = content.Replace("<style>", "<style> @font-face { font-family: \"Proxima Nova\"; src: url(\"Fonts/proxima-nova-regular.ttf\")}");
            return content;
        }

        private string ApplyCurrentZoom(string content, double textZoomFactor)
        {
            // Empty or whitespace-only article text yields an empty string, and SetThemeCss then
            // finds no <style> to change.
            if (string.IsNullOrWhiteSpace(content))
            {
                return string.Empty;
            }
            // ToString uses the current culture, which may write a comma; swapping it for a dot
            // keeps the CSS valid. Example: 1,25 in a comma-decimal locale becomes zoom: 1.25.
            var factor = textZoomFactor.ToString().Replace(",", ".");
            // The rule targets the .web-content-item div that BuildRenderTree wraps around the
            // content.
            content = content.Replace("<style>", @$"<style>
                                                        .web-content-item {{
                                                            zoom: {factor};
                                                        }}
                                                    ");
            return content;
        }

        /// <summary>
        /// Turns off the header's zoom option, zoom control and refresh flag when the component
        /// leaves the page.
        /// </summary>
        public void Dispose()
        {
            _refreshWebHeaderService.CallRefreshZoomOptionRequested(false);
            _refreshWebHeaderService.CallRefreshZoomControlRequested(false);
            _refreshWebHeaderService.CallRequestRefresh(false);
        }

        /// <summary>
        /// Sequence numbers are fixed per source position so Blazor can diff renders; they must
        /// stay literal constants.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "web-content-item-container");
            builder.AddAttribute(2, "id", "web-content-item-container-id");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "web-content-item");
            builder.AddAttribute(5, "id", "content-item-id");
            // MarkupString inserts content as raw HTML without encoding; until InstantiateContent
            // has set content, nothing is shown here.
            builder.AddContent(6, new MarkupString(content));
            builder.AddMarkupContent(7, "\r\n        ");

            // Hidden input whose click handler navigates to the gallery carousel for this article.
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "id", "input_file");
            builder.AddAttribute(10, "style", "display: none; height: 0px;");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToArticle(ContentItem.Id)));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// A first render can occur while this await is pending; Blazor renders again once it
        /// completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await InstantiateContent();
        }

        private void NavigateToArticle(string aticleId) =>
            navigation.NavigateTo($"Gallery-Carousel/{ContentItem.Id}");
        

    }
}
