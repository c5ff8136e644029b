/*
 * Renders a slide-out navigation panel with a close header, an "All Publications" row, optional
 * bookmark and membership-card rows, and one WebFlyoutMenuBody per publication. OnInitializedAsync
 * fills the fields from local storage, configuration and the content repository, and
 * BuildRenderTree reads those fields. The submenu state in showSubmenu and parentId changes in two
 * ways: child bodies call back through ChangeFlyoutMenuBody, and WeakReferenceMessenger messages
 * arrive. Both paths then request a re-render. A click on the outer container closes the menu,
 * while the inner panel stops propagation so that clicks inside it do not.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using MudBlazor;
using TalsaFen.Client.Shared.Components;
using TalsaFen.Core.Constants;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.WeakReferenceMessenger;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using System.Text.Json;

namespace TalsaFen.Client.Shared
{
    public class WebFlyoutMenu : ComponentBase
    {
        [Inject]
        NavigationManager NavigationManager { get; set; }

        [Inject]
        IRefreshFlyoutMenuService _refreshFlyoutMenuService { get; set; }

        [Inject]
        Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; }

        [Inject]
        IContentService _contentService { get; set; }

        [Inject]
        IAppConfig _appConfig { get; set; }

        [Inject]
        Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }

        [Inject]
        IContentRepository _contentRepository { get; set; }

        [Inject]
        IAppConfig AppConfig { get; set; }

        [Inject]
        Microsoft.Extensions.Configuration.IConfiguration Configuration { get; set; }

        [Parameter]
        public Action CloseFlyoutMenu { get; set; }

        [Parameter]
        public string Active { get; set; }

        [Parameter]
        public bool IsThumbNav { get; set; }


        string parentPublicationName;
        string parentPublicationId;

        string parentId = string.Empty;
        string bgColor = "white";
        string bookmarkIcon;
        string membershipIcon;

        bool showSubmenu = false;
        bool showMambershipCard = false;

        IEnumerable<MergedPublications> mergedPublications = new List<MergedPublications>();


        protected override async Task OnInitializedAsync()
        {
            // Restores the submenu from the "SubmenuId" key. showSubmenu follows whether the key
            // exists, not what it holds, so a stored empty string still opens the submenu.
            var submenuIdExists = await LocalStorage.ContainKeyAsync("SubmenuId");

            if (submenuIdExists)
            {
                parentId = await LocalStorage.GetItemAsync<string>("SubmenuId");
            }

            showSubmenu = submenuIdExists;

            // The configured value replaces whatever the parent passed for this parameter during
            // initialization.
            IsThumbNav = AppConfig.GetCurrentThumbNav;

            parentPublicationId = Configuration.GetValue<string>("PublicationId");
            // Each merged publication becomes one body component in BuildRenderTree, sorted by
            // Order.
            mergedPublications = await _contentRepository.GetMergedPublicationsAsync(parentPublicationId);

            // Falls back to "white" only when the configured colour is null; an empty string is
            // kept.
            bgColor = _appConfig.FlyoutMenuHeaderBgColor ?? bgColor;
            bookmarkIcon = _appConfig.GetConfigurationValue<string>("FlyoutBookmarkIcon");

            membershipIcon = _appConfig.GetConfigurationValue<string>("MembershipIcon");
            showMambershipCard = _appConfig.GetConfigurationValue<Boolean>("HasMembershipCard");


            // When the stored settings are null or empty, parentPublicationName stays null and the
            // primary body gets a null Name. Malformed JSON makes JsonSerializer throw out of
            // initialization.
            var settingsJsonString = await _contentRepository.GetSettingsForKeyAsync("Settings");
            if(!string.IsNullOrEmpty(settingsJsonString))
            {
                var settings = JsonSerializer.Deserialize<Root>(settingsJsonString);
                parentPublicationName = settings.configuration.publicationName;
            }


            // Registers this instance as the recipient. Messages with ShowSubMenu false are
            // ignored, so this path can only open a submenu, never close it. InvokeAsync moves the
            // re-render onto the component's dispatcher, because the message may be sent from
            // outside it.
            WeakReferenceMessenger.Default.Register<WeakReferenceMessage>(this, async (r, m) =>
            {
                if (m.Value.ShowSubMenu)
                {
                    showSubmenu = true;
                    parentId = m.Value.ParentId;
                    await InvokeAsync(StateHasChanged);
                }
            });

        }


        /// <summary>
        /// Only a right-to-left swipe closes the menu; swipes in every other direction do nothing.
        /// </summary>
        void HandleSwipeEnd(SwipeEventArgs args)
        {
            if (args.SwipeDirection == SwipeDirection.RightToLeft)
            {
                InvokeCloseFlyoutMenu();
            }
        }


        private void InvokeCloseFlyoutMenu()
        {
           // Does nothing when the parent supplied no CloseFlyoutMenu callback.
           CloseFlyoutMenu?.Invoke();
           
        }

        /// <summary>
        /// Passed to every body component as a callback, and toggles rather than sets the submenu.
        /// Example: with showSubmenu false, a call with "42" gives true and parentId "42" with no
        /// navigation. A second call gives false and navigates to "home". parentId is overwritten
        /// even when the submenu closes.
        /// </summary>
        private async void ChangeFlyoutMenuBody(string id)
        {

            showSubmenu = !showSubmenu;
            parentId = id;

            if (!showSubmenu)
            {
                NavigationManager.NavigateTo(nameof(FlyoutPageType.HOME).ToLower(), false, false);
            }

            await InvokeAsync(StateHasChanged);

        }

        /// <summary>
        /// forceLoad true makes the browser do a full page load. A null page becomes "", which
        /// resolves to the base URI. The close callback runs after navigation starts.
        /// </summary>
        private async void RedirectWithParamters(string page)
        {
            NavigationManager.NavigateTo(page ?? "",true);
            InvokeCloseFlyoutMenu();
        }

        /// <summary>
        /// Checks authentication first and sends unauthenticated users to /ClientLogin. The menu is
        /// not closed here.
        /// </summary>
        private async void OpenBookmarks()
        {
            var isAuthenticated = await _contentRepository.ValidateAuthentication();
            if (isAuthenticated)
            {
                NavigationManager.NavigateTo("/bookmarks", false, false);
            }
            else
            {
                NavigationManager.NavigateTo("/ClientLogin", false, false);
            }
        }

        private async void OpenMembershipCard()
        {
            var isAuthenticated = await _contentRepository.ValidateAuthentication();
            if (isAuthenticated)
            {
                // This path has no leading slash, so NavigationManager resolves it against the
                // base URI rather than the current page.
                NavigationManager.NavigateTo("MembershipCardPage", false, false);
            }
            else
            {
                NavigationManager.NavigateTo("/ClientLogin", false, false);
            }
        }

        /// <summary>
        /// Refreshes the home page with a null publication first, then asks the flyout refresh
        /// service to refresh.
        /// </summary>
        private async void BackToParent()
        {
            _contentService.CallRefreshHomePageAfterPublicationChange(null);
            _refreshFlyoutMenuService.CallRequestRefresh();
        }

        /// <summary>
        /// The sequence numbers are fixed per source location, which Blazor's diffing relies on.
        /// Gaps such as the missing 13 are allowed as long as the numbers increase through the
        /// code.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flyout-container " + Active);
            // Clicking the dimmed area outside the panel closes the menu.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InvokeCloseFlyoutMenu));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "flyout-menu");
            // Stops clicks inside the panel, including on the close button, from bubbling to the
            // container handler, so the close button closes the menu only once.
            builder.AddEventStopPropagationAttribute(5, "onclick", true);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "web-close-header-container");
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "close-section");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InvokeCloseFlyoutMenu));
            builder.AddMarkupContent(11, "<img class=\"close-header-icon\" src=\"/Images/Default/close-white.png\">");
            builder.AddMarkupContent(12, "<p>Close</p>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "flyout-menu-panel-header flyout-menu-item flyout-menu-panel");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToParent));
            builder.AddMarkupContent(17, "<p>All Publications</p>");
            builder.CloseElement();

            // The bookmark row appears only when the config flag is set. The icon image is added
            // only for a non-empty path, and the heading is always shown.
            if (_appConfig.IsBookmarkAvailable)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "flyout-menu-bookmark");
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenBookmarks));
                if (!string.IsNullOrEmpty(bookmarkIcon))
                {
                    builder.OpenElement(21, "img");
                    builder.AddAttribute(22, "class", "flyout-bookmark-img");
                    builder.AddAttribute(23, "src", bookmarkIcon);
                    builder.CloseElement();
                }
                builder.AddMarkupContent(24, "<h2 class=\"bookmark-text\">My Bookmarks</h2>");
                builder.CloseElement();
            }

            // The membership row follows the same pattern, gated by HasMembershipCard from
            // configuration.
            if (showMambershipCard)
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "flyout-menu-membership");
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMembershipCard));
                if (!string.IsNullOrEmpty(membershipIcon))
                {
                    builder.OpenElement(28, "img");
                    builder.AddAttribute(29, "class", "flyout-membership-img");
                    builder.AddAttribute(30, "src", membershipIcon);
                    builder.CloseElement();
                }
                builder.AddMarkupContent(31, "<h2 class=\"memberhip-text\">Membership Card</h2>");
                builder.CloseElement();
            }

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "flyout-menu-body");

            // The configured parent publication comes first, with a fixed white colour, and is
            // skipped when PublicationId is missing or empty.
            if (!string.IsNullOrEmpty(parentPublicationId))
            {
                builder.OpenComponent<WebFlyoutMenuBody>(34);
                builder.AddComponentParameter(35, "ChangeFlyoutMenuBody", (Action<string>)ChangeFlyoutMenuBody);
                builder.AddComponentParameter(36, "PublicationId", parentPublicationId);
                builder.AddComponentParameter(37, "Name", parentPublicationName);
                builder.AddComponentParameter(38, "HexColor", "#ffffff");
                builder.CloseComponent();
            }

            // OrderBy is stable, so publications with equal Order keep the repository's order.
            // Every iteration reuses sequence numbers 39 to 43 with no key, so Blazor matches
            // these children by position.
            foreach (var publication in mergedPublications.OrderBy(x => x.Order))
            {
                builder.OpenComponent<WebFlyoutMenuBody>(39);
                builder.AddComponentParameter(40, "ChangeFlyoutMenuBody", (Action<string>)ChangeFlyoutMenuBody);
                builder.AddComponentParameter(41, "PublicationId", publication.PublicationId.ToString());
                builder.AddComponentParameter(42, "Name", publication.Name);
                builder.AddComponentParameter(43, "HexColor", publication.HexColor);
                builder.CloseComponent();
            }

            // Closes, in order, the body div, the panel div and the outer container opened
            // earlier.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

    }
}
