/*
 * Shows an article's images as a swipeable carousel that shows one slide at a time and opens at a
 * chosen image. On the first render, CollectImages parses the article HTML into the images list
 * and sets SelectedIndex. The carousel settings are then built from that index and the app's
 * language direction, and a re-render is requested; BuildRenderTree emits nothing until images
 * holds at least one entry. That render stores each slide's img element reference on its Image,
 * and these references are then passed one by one to the JavaScript function "hammerIt". Last, an
 * analytics event records the page opening together with the article title.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;
using WMBlazorSlickCarousel.WMBSC;
using Microsoft.Extensions.Configuration;
using HtmlAgilityPack;
using Microsoft.JSInterop;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TalsaFen.Client.Pages
{
    /// <summary>
    /// All output comes from the hand-written BuildRenderTree, driven by fields that
    /// OnAfterRenderAsync fills on the first render.
    /// </summary>
    public class GalleryCarouselPage : ComponentBase
    {
        /// <summary>
        /// Identifies the article whose HTML supplies the slides and whose title goes into the
        /// analytics event.
        /// </summary>
        [Parameter]
        public string ArticleId { get; set; }

        /// <summary>
        /// Defaults to 0. CollectImages overwrites it whenever it adds a preview image or meets the
        /// img whose id equals ImageId, and the result is then copied into the carousel's
        /// initialSlide.
        /// </summary>
        [Parameter]
        public int SelectedIndex { get; set; } = 0;

        /// <summary>
        /// Compared against each img element's id to decide which slide the carousel opens on.
        /// </summary>
        [Parameter]
        public string ImageId { get; set; }

        [Inject] 
        private IAptabaseAnalyticsService _aptabaseAnalyticsService { get; set; }

        [Inject] 
        private IAppConfig _appConfig { get; set; }

        [Inject]
        private Microsoft.Extensions.Configuration.IConfiguration _configuration { get; set; }

        [Inject] 
        private IJSRuntime JS { get; set; }

        [Inject]
        private IContentRepository _contentRepository { get; set; }

        /// <summary>
        /// Assigned through the component reference capture in BuildRenderTree once the carousel
        /// has been rendered.
        /// </summary>
        public BlazorSlickCarousel theCarousel;

        /// <summary>
        /// Filled once on the first render in document order, with preview-container images first
        /// and then the remaining img elements. Both BuildRenderTree and the JavaScript loop read
        /// it.
        /// </summary>
        private readonly List<Image> images = new();

        private readonly Image image;
        private readonly ElementReference imageRef;

        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Stays null until the first-render branch assigns it. No re-render is requested before
        /// that, so the carousel only ever receives the finished settings.
        /// </summary>
        public WMBSCInitialSettings configurations;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render loads data. Later renders, including the one requested below,
            // skip this block, so images is never collected twice.
            if (firstRender)
            {
                var rtlDirection = false;
                // Right-to-left sliding follows the app's Arabic-language flag.
                rtlDirection = _appConfig.IsItArabicLanguage;
                // Must finish before the settings are built, because initialSlide reads the
                // SelectedIndex that CollectImages computes.
                await CollectImages();
                // One slide per view, no arrows, custom-styled dots, and no wrap-around from the
                // last slide back to the first.
                configurations = new()
                {
                    arrows = false,
                    dots = true,
                    dotsClass = "slick-dots-custom",
                    slidesToShow = 1,
                    initialSlide = SelectedIndex,
                    slidesToScroll = 1,
                    infinite = false,
                    rtl = rtlDirection,
                };
                // The first render happened while the list was empty, so nothing was drawn. This
                // requests the render that creates the carousel and captures each slide's img
                // reference.
                await InvokeAsync(StateHasChanged);
                // images is readonly and initialized, so it is never null; the count check skips
                // the JavaScript calls when no slides were found.
                if (images != null && images.Count > 0)
                {
                    foreach (var _image in images)
                    {
                        // Uses the imageRef that AddElementReferenceCapture stored during
                        // rendering; the calls are awaited one at a time, in list order.
                        await JS.InvokeVoidAsync("hammerIt", _image.imageRef);
                    }
                }
                // The title lookup is awaited before TrackEvent runs, so the event is sent only
                // after the title has returned.
                TrackEvent("opened_page", "opened_page_imagegallery For Article Name: " + await _contentRepository.GetTitleForArticleHtml(ArticleId));
            }
        }

        /// <summary>
        /// Collects slides in two passes: first images wrapped in preview-image-container
        /// paragraphs, with the paragraph text as caption, then every img in the document, skipping
        /// one already added; a missing article leaves the list empty.
        /// </summary>
        private async Task CollectImages()
        {
            var doc = new HtmlDocument();
            // A null article skips both passes, leaving images empty and SelectedIndex unchanged.
            var article = await _contentRepository.GetArticleByIdAsync(ArticleId);
            if (article != null)
            {
                doc.LoadHtml(article.Content);
                // The XPath matches any p whose class attribute contains this text, so a class
                // such as "preview-image-container wide" also matches. SelectNodes gives null when
                // nothing matches, hence the check.
                var previewContainers = doc.DocumentNode.SelectNodes("//p[contains(@class, 'preview-image-container')]");
                if (previewContainers != null)
                {
                    foreach (var element in previewContainers)
                    {
                        // Only the first img inside each paragraph is used; a paragraph without an
                        // img adds nothing.
                        var img = element.SelectSingleNode(".//img");
                        if (img != null)
                        {
                            string src = img.GetAttributeValue("src", "");
                            // Sources already on one of the three listed hosts are kept as they
                            // are; any other source is treated as a path on the admin host.
                            if (!src.Contains("https://media-blobs.storage.example") && !src.Contains("https://app.gallery-cms.example/") && !src.Contains("https://admin.gallery-cms.example/"))
                            {
                                if (src.StartsWith(".."))
                                {
                                    // Drops a leading "..", so "../media/a.jpg" becomes
                                    // "/media/a.jpg" and is then appended to the admin host.
                                    src = src.Substring(2);
                                }
                                src = "https://admin.gallery-cms.example" + src;
                            }
                            // When offline, a file with the same name in the app data directory
                            // replaces the URL with an inline data URI.
                            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                            {
                                // Any failure leaves src as built above, and the image is still
                                // added. One example is new Uri throwing on a src that is not an
                                // absolute URL.
                                try
                                {
                                    var localPath = Path.Combine(FileSystem.AppDataDirectory, Path.GetFileName(new Uri(src).LocalPath));
                                    if (File.Exists(localPath))
                                    {
                                        var bytes = File.ReadAllBytes(localPath);
                                        var base64 = Convert.ToBase64String(bytes);
                                        // The extension without its dot becomes the MIME subtype:
                                        // "a.png" gives "data:image/png;base64," followed by the
                                        // file bytes in Base64.
                                        src = "data:image/" + Path.GetExtension(new Uri(src).LocalPath).TrimStart('.') + ";base64," + base64;
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // The paragraph's whole inner text becomes the caption, including any
                            // text around the img.
                            var caption = element.InnerText;
                            images.Add(new Image() { Id = img.Id, Source = src, Caption = caption });
                            // Recomputed after every add; this gives the first slide until an
                            // image with ImageId is present.
                            SelectedIndex = Math.Max(0, images.FindIndex(x => x.Id == ImageId));
                        }
                    }
                }
                // Selects every img in the document, including the ones the first pass already
                // handled.
                var elements = doc.DocumentNode.SelectNodes(".//img");
                if (elements != null)
                {
                    foreach (var item in elements)
                    {
                        // Checked before the skip test below, so the index is also set for an
                        // image that the first pass added.
                        if (item.Id == ImageId)
                        {
                            // The slide's position: where the first pass put it, else the end of
                            // the list, where it is added below.
                            SelectedIndex = images.Any(x => x.Id == ImageId) ? images.FindIndex(x => x.Id == ImageId) : images.Count;
                        }
                        string src = item.GetAttributeValue("src", "");
                        // Strips the fixed folder prefix from the path before the host check.
                        src = src.Replace(@"datastore\plzcmsdata\", "");
                        if (!src.Contains("https://media-blobs.storage.example") && !src.Contains("https://app.gallery-cms.example/") && !src.Contains("https://admin.gallery-cms.example/"))
                        {
                            // Unlike the first pass, this prefix comes from the ReptileCMSDomain
                            // setting, and no leading ".." is removed.
                            src = _appConfig.ReptileCMSDomain + src;
                        }
                        // Same offline data-URI substitution as in the first pass.
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            try
                            {
                                var localPath = Path.Combine(FileSystem.AppDataDirectory, Path.GetFileName(new Uri(src).LocalPath));
                                if (File.Exists(localPath))
                                {
                                    var bytes = File.ReadAllBytes(localPath);
                                    var base64 = Convert.ToBase64String(bytes);
                                    src = "data:image/" + Path.GetExtension(new Uri(src).LocalPath).TrimStart('.') + ";base64," + base64;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // An image is skipped only when the first pass already added it.
                        if (previewContainers?.Any(x => x.SelectSingleNode(".//img") == item) != true)
                        {
                            // With no preview containers, previewContainers is null and the ?.
                            // test gives null, which is not true, so every img is added. The
                            // caption here is the img element's own inner text.
                            images.Add(new Image() { Id = item.Id, Source = src, Caption = item.InnerText });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hands key and value to the analytics service without awaiting anything; callers do not
        /// await this method either.
        /// </summary>
        private async void TrackEvent(string key, string value)
        {
            _aptabaseAnalyticsService.TrackEventObject(key, value);
        }

        /// <summary>
        /// Renders nothing until images has entries, so with a missing article or no img elements
        /// the page stays blank.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (images.Count > 0)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "drag-section");
                builder.AddAttribute(2, "style", "margin-bottom:100px;");
                // Sequence numbers are fixed per source position, so the numbers inside the slide
                // loop repeat for every slide.
                builder.OpenComponent<BlazorSlickCarousel>(3);
                builder.AddComponentParameter(4, "Configurations", configurations);
                // Builds one slide per image: a full-size img inside an image container, followed
                // by a caption block when the image has a caption.
                builder.AddAttribute(5, "BlazorSlickCarouselContent", new RenderFragment(contentBuilder =>
                {
                    foreach (var item in images)
                    {
                        contentBuilder.OpenElement(6, "div");
                        contentBuilder.AddAttribute(7, "class", "gallery-carousel-container");
                        contentBuilder.OpenElement(8, "div");
                        contentBuilder.AddAttribute(9, "class", "gallery-carousel-image-container");
                        contentBuilder.AddAttribute(10, "style");
                        contentBuilder.OpenElement(11, "img");
                        contentBuilder.AddAttribute(12, "class", "gallery-carousel-image");
                        contentBuilder.AddAttribute(13, "src", item.Source);
                        contentBuilder.AddAttribute(14, "style", "height:100%; width: 100%");
                        // Stores the rendered img element on its Image so that OnAfterRenderAsync
                        // can pass it to JavaScript.
                        contentBuilder.AddElementReferenceCapture(15, value => item.imageRef = value);
                        contentBuilder.CloseElement();
                        contentBuilder.CloseElement();
                        // An empty caption produces no caption block, for example on a second-pass
                        // img that has no inner text.
                        if (!string.IsNullOrEmpty(item.Caption))
                        {
                            contentBuilder.OpenElement(16, "div");
                            contentBuilder.AddAttribute(17, "class", "gallery-carousel-caption-container");
                            contentBuilder.AddAttribute(18, "style", "align-content: center");
                            contentBuilder.OpenElement(19, "p");
                            contentBuilder.AddAttribute(20, "class", "gallery-carousel-capion");
                            contentBuilder.AddAttribute(21, "style", "color: white;padding: 3px;bottom: 10%;width:100%; background-color: rgba(0, 0, 0, 0.5)");
                            contentBuilder.AddContent(22, item.Caption);
                            contentBuilder.CloseElement();
                            contentBuilder.CloseElement();
                        }
                        contentBuilder.CloseElement();
                    }
                }));
                // Placeholder content handed to the carousel, all with wave animation: a circle, a
                // text line, a rectangle and a row of five circles.
                builder.AddAttribute(23, "BlazorSlickCarouselLoading", new RenderFragment(loadingBuilder =>
                {
                    loadingBuilder.OpenElement(24, "div");
                    loadingBuilder.AddAttribute(25, "class", "onboarding-container");
                    loadingBuilder.OpenElement(26, "div");
                    loadingBuilder.AddAttribute(27, "class", "onboarding-image");
                    loadingBuilder.OpenComponent<MudSkeleton>(28);
                    loadingBuilder.AddComponentParameter(29, "SkeletonType", SkeletonType.Circle);
                    loadingBuilder.AddComponentParameter(30, "Animation", Animation.Wave);
                    loadingBuilder.CloseComponent();
                    loadingBuilder.CloseElement();
                    loadingBuilder.AddMarkupContent(31, "\r\n                    ");
                    loadingBuilder.OpenElement(32, "div");
                    loadingBuilder.AddAttribute(33, "class", "onboarding-header");
                    loadingBuilder.OpenComponent<MudSkeleton>(34);
                    loadingBuilder.AddComponentParameter(35, "SkeletonType", SkeletonType.Text);
                    loadingBuilder.AddComponentParameter(36, "Animation", Animation.Wave);
                    loadingBuilder.CloseComponent();
                    loadingBuilder.CloseElement();
                    loadingBuilder.AddMarkupContent(37, "\r\n                    ");
                    loadingBuilder.OpenElement(38, "div");
                    loadingBuilder.AddAttribute(39, "class", "onboarding-content");
                    loadingBuilder.OpenComponent<MudSkeleton>(40);
                    loadingBuilder.AddComponentParameter(41, "SkeletonType", SkeletonType.Rectangle);
                    loadingBuilder.AddComponentParameter(42, "Animation", Animation.Wave);
                    loadingBuilder.CloseComponent();
                    loadingBuilder.CloseElement();
                    loadingBuilder.AddMarkupContent(43, "\r\n                    ");
                    loadingBuilder.OpenElement(44, "div");
                    loadingBuilder.AddAttribute(45, "class", "onboarding-controls");
                    loadingBuilder.OpenComponent<MudSkeleton>(46);
                    loadingBuilder.AddComponentParameter(47, "SkeletonType", SkeletonType.Circle);
                    loadingBuilder.AddComponentParameter(48, "Animation", Animation.Wave);
                    loadingBuilder.CloseComponent();
                    loadingBuilder.AddMarkupContent(49, "\r\n                        ");
                    loadingBuilder.OpenComponent<MudSkeleton>(50);
                    loadingBuilder.AddComponentParameter(51, "SkeletonType", SkeletonType.Circle);
                    loadingBuilder.AddComponentParameter(52, "Animation", Animation.Wave);
                    loadingBuilder.CloseComponent();
                    loadingBuilder.AddMarkupContent(53, "\r\n                        ");
                    loadingBuilder.OpenComponent<MudSkeleton>(54);
                    loadingBuilder.AddComponentParameter(55, "SkeletonType", SkeletonType.Circle);
                    loadingBuilder.AddComponentParameter(56, "Animation", Animation.Wave);
                    loadingBuilder.CloseComponent();
                    loadingBuilder.AddMarkupContent(57, "\r\n                        ");
                    loadingBuilder.OpenComponent<MudSkeleton>(58);
                    loadingBuilder.AddComponentParameter(59, "SkeletonType", SkeletonType.Circle);
                    loadingBuilder.AddComponentParameter(60, "Animation", Animation.Wave);
                    loadingBuilder.CloseComponent();
                    loadingBuilder.AddMarkupContent(61, "\r\n                        ");
                    loadingBuilder.OpenComponent<MudSkeleton>(62);
                    loadingBuilder.AddComponentParameter(63, "SkeletonType", SkeletonType.Circle);
                    loadingBuilder.AddComponentParameter(64, "Animation", Animation.Wave);
                    loadingBuilder.CloseComponent();
                    loadingBuilder.CloseElement();
                    loadingBuilder.CloseElement();
                }));
                // Keeps the rendered carousel instance in theCarousel.
                builder.AddComponentReferenceCapture(65, value => theCarousel = (BlazorSlickCarousel)value);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
    }
}
