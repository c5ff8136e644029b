/*
 * Shows an onboarding walkthrough whose slides come from a JSON list stored under the "Onboarding"
 * settings key. OnInitializedAsync loads that JSON, and only when it is non-empty does AddData
 * build the carousel settings and the slide list that BuildRenderTree renders. Each slide's button
 * either advances the carousel through the reference captured at render time or, on the last slide
 * and for Skip, leaves the page through NextSlide(false). A local-storage flag decides whether
 * leaving goes to the home page on first run or back to the stored previous URI.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using TalsaFen.Core.Models.Onboarding;
using TalsaFen.Core.Services.Interfaces;
using WMBlazorSlickCarousel.WMBSC;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using TalsaFen.Core.Languages;
using TalsaFen.Core.Models.AppStructure;
using Microsoft.Extensions.Configuration;
using System.Text.Json;
using TalsaFen.Core.Services;
using Blazored.LocalStorage;

namespace TalsaFen.Client.Pages.Components
{
    public class Onboarding : ComponentBase, IDisposable
    {
        [Inject] IStringLocalizer<Language> _myResource { get; set; }
        [Inject] GlobalModel _global { get; set; }
        /// <summary>
        /// Defaults to true, so AddExtraBottomMargin assumes the help-page layout unless a parent
        /// passes false.
        /// </summary>
        [Parameter] public bool IsFromHelpPage { get; set; } = true;
        [Inject] IAppConfig _appConfig { get; set; }
        [Inject] IConfiguration _configuration { get; set; }
        [Inject] IContentRepository _contentRepository { get; set; }
        [Inject] IContentService _contentService { get; set; }
        [Inject] IJSRuntime _jsRuntime { get; set; }
        [Inject] ILocalStorageService _localStorage { get; set; }
        [Inject] NavigationManager navigationManager { get; set; }
        /// <summary>
        /// Set by the component reference capture in BuildRenderTree and null until the carousel
        /// has rendered, which is why NextSlide calls Next through a null-conditional.
        /// </summary>
        public BlazorSlickCarousel theCarousel;
        private List<OnBoardingModel> items = new List<OnBoardingModel>();
        public WMBSCInitialSettings configurations;
        public bool isDownloadedProcessCompleted;
       public string onboardingDetailsJson;
        protected override async Task OnInitializedAsync()
        {
            onboardingDetailsJson = await _contentRepository.GetSettingsForKeyAsync("Onboarding");

            // When the setting is null or empty AddData is skipped, so items stays an empty list,
            // configurations stays null and the carousel renders no slides.
            if (!string.IsNullOrEmpty(onboardingDetailsJson))
            {
                AddData();
            }
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Subscribing only on the first render keeps a single handler attached across
            // re-renders; Dispose removes that same handler so the service stops calling into this
            // component.
            if (firstRender)
            {
                _contentService.ChangeInitialDownloadDataState += changeInitialDownloadDataState;

            }
        }

        public void Dispose()
        {
            _contentService.ChangeInitialDownloadDataState -= changeInitialDownloadDataState;
        }

        private async void changeInitialDownloadDataState(bool isComplated)
        {
            // Only a true notification sets the flag; a false one leaves it unchanged, so once set
            // it is never cleared here.
            if (isComplated)
            {
                isDownloadedProcessCompleted = true;
            }
        }
        public void AddData()
        {
            var isItArabicLanguage = false;
          
            // rtl follows this value so the carousel is laid out right to left when the app
            // language is Arabic.
            isItArabicLanguage = _appConfig.IsItArabicLanguage;

            // One slide is shown and scrolled at a time, with dots instead of arrows and no
            // wraparound, so the last slide is a real end point.
            this.configurations = new WMBSCInitialSettings
            {
                arrows = false,
                dots = true,
                dotsClass = "onboarding-slick-dots-custom",
                slidesToShow = 1,
                slidesToScroll = 1,
                infinite = false,
                rtl = isItArabicLanguage,
            };
          

            // Malformed JSON throws here, and nothing in AddData or OnInitializedAsync catches it.
            items = JsonSerializer.Deserialize<List<OnBoardingModel>>(onboardingDetailsJson);
        }
        /// <summary>
        /// true moves the carousel one slide; false leaves onboarding. On leaving, a missing
        /// "IsAppOpened" key marks the first launch: the user is sent to "home" and the key is then
        /// written as true, so every later exit goes back to _global.PreviousUri instead.
        /// </summary>
        public async void NextSlide(bool goToNextSlide)
        {
            if (goToNextSlide)
            {
                theCarousel?.Next();
            }
            else
            {
                var isAppOpened = await _localStorage.ContainKeyAsync("IsAppOpened");
                if (!isAppOpened)
                {
                    navigationManager.NavigateTo("home");
                    await _localStorage.SetItemAsync("IsAppOpened", true);
                }
                else
                {
                    navigationManager.NavigateTo(_global.PreviousUri);
                }
            }
        }

        /// <summary>
        /// Chooses the extra class for each slide button: a help page with thumb navigation on the
        /// home screen gives "adjust-next-button", any non-help use gives
        /// "next-button-margin-bottom", and a help page without thumb navigation gives an empty
        /// string, leaving the class as " next-button text-info".
        /// </summary>
        private string AddExtraBottomMargin()
        {
            var IsThumbNavOnHomeScreen = _appConfig.IsThumbNavOnHomeScreen;
            if (IsFromHelpPage && IsThumbNavOnHomeScreen)
            {
                return "adjust-next-button";
            }
            if (!IsFromHelpPage)
            {
                return "next-button-margin-bottom";
            }
            else
            {
                return string.Empty;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "onboarding-main");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex justify-content-end");
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "skip-button theme-font-color");
            // Skip takes the same exit path as the last slide's Close button instead of advancing.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NextSlide(false)));
            builder.AddContent(7, _myResource["Lbl_Skip"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<BlazorSlickCarousel>(9);
            builder.AddComponentParameter(10, "Configurations", configurations);
            // Emits one div per slide, reusing sequence numbers 12 to 32 on every pass of the
            // loop, which is how repeated markup is built with a RenderTreeBuilder.
            builder.AddAttribute(11, "BlazorSlickCarouselContent", (RenderFragment)(content =>
            {
                foreach (var item in items)
                {
                    content.OpenElement(12, "div");
                    content.AddAttribute(13, "class", "content-div");

                    content.OpenElement(14, "h1");
                    content.AddAttribute(15, "class", "content-header theme-font-color");
                    content.AddContent(16, item.Header);
                    content.CloseElement();

                    content.OpenElement(18, "h4");
                    content.AddAttribute(19, "class", "fw-5 theme-font-color");
                    content.AddContent(20, item.Text);
                    content.CloseElement();

                    content.OpenElement(22, "img");
                    content.AddAttribute(23, "src", item.URL);
                    content.AddAttribute(24, "class", "carousal-image");
                    content.CloseElement();

                    // ReferenceEquals against items.Last() singles out the final slide instance,
                    // so only it gets Close wired to NextSlide(false) while every other slide gets
                    // Next wired to NextSlide(true). With three slides, the first two show Next
                    // and the third shows Close.
                    if (ReferenceEquals(item, items.Last()))
                    {
                        content.OpenElement(25, "button");
                        content.AddAttribute(26, "class", AddExtraBottomMargin() + " next-button text-info");
                        content.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NextSlide(false)));
                        content.AddContent(28, _myResource["Lbl_Close"].Value);
                        content.CloseElement();
                    }
                    else
                    {
                        content.OpenElement(29, "button");
                        content.AddAttribute(30, "class", AddExtraBottomMargin() + " next-button text-info");
                        content.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NextSlide(true)));
                        content.AddContent(32, _myResource["Lbl_Next"].Value);
                        content.CloseElement();
                    }

                    content.CloseElement();
                }
            }));
            // Skeleton placeholders mirror the slide layout: a circle for the image, a text bar
            // for the header, a rectangle for the body and five circles for the controls.
            builder.AddAttribute(33, "BlazorSlickCarouselLoading", (RenderFragment)(loading =>
            {
                loading.OpenElement(34, "div");
                loading.AddAttribute(35, "class", "onboarding-container");

                loading.OpenElement(36, "div");
                loading.AddAttribute(37, "class", "onboarding-image");
                AddSkeleton(loading, 38, MudBlazor.SkeletonType.Circle);
                loading.CloseElement();

                loading.OpenElement(42, "div");
                loading.AddAttribute(43, "class", "onboarding-header");
                AddSkeleton(loading, 44, MudBlazor.SkeletonType.Text);
                loading.CloseElement();

                loading.OpenElement(48, "div");
                loading.AddAttribute(49, "class", "onboarding-content");
                AddSkeleton(loading, 50, MudBlazor.SkeletonType.Rectangle);
                loading.CloseElement();

                loading.OpenElement(54, "div");
                loading.AddAttribute(55, "class", "onboarding-controls");
                // Each AddSkeleton call uses its sequence plus the next two numbers, so these
                // calls are spaced four apart to keep sequence numbers unique within this
                // fragment.
                AddSkeleton(loading, 56, MudBlazor.SkeletonType.Circle);
                AddSkeleton(loading, 60, MudBlazor.SkeletonType.Circle);
                AddSkeleton(loading, 64, MudBlazor.SkeletonType.Circle);
                AddSkeleton(loading, 68, MudBlazor.SkeletonType.Circle);
                AddSkeleton(loading, 72, MudBlazor.SkeletonType.Circle);
                loading.CloseElement();

                loading.CloseElement();
            }));
            // Stores the rendered carousel so NextSlide(true) can call its Next method.
            builder.AddComponentReferenceCapture(75, reference => theCarousel = (BlazorSlickCarousel)reference);
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Opens a MudSkeleton with the given shape and a wave animation, taking three consecutive
        /// sequence numbers starting at sequence.
        /// </summary>
        private static void AddSkeleton(RenderTreeBuilder builder, int sequence, MudBlazor.SkeletonType skeletonType)
        {
            builder.OpenComponent<MudBlazor.MudSkeleton>(sequence);
            builder.AddComponentParameter(sequence + 1, "SkeletonType", skeletonType);
            builder.AddComponentParameter(sequence + 2, "Animation", MudBlazor.Animation.Wave);
            builder.CloseComponent();
        }
    }
}
