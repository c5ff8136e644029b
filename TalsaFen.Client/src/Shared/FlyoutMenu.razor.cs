/*
 * Code-behind for a flyout menu that shows either the main menu or a submenu under a parent id. On
 * init it restores submenu state from local storage and reads settings from configuration. It also
 * loads the merged publications for the configured publication id and the publication name from
 * the "Settings" JSON. Messages from the default weak-reference messenger can open the submenu at
 * any time. Navigation handlers route to pages, sending unauthenticated users to login for
 * bookmarks and the membership card, and closing always goes through the parent's CloseFlyoutMenu
 * callback.
 */
using Blazored.LocalStorage;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using MudBlazor;
using TalsaFen.Client.Shared.Components;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.WeakReferenceMessenger;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using System.Text.Json;

namespace TalsaFen.Client.Shared
{
    public partial class FlyoutMenu
    {
        [Inject] private IRefreshFlyoutMenuService _refreshFlyoutMenuService { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        private string parentId = string.Empty;
        [Inject] private ILocalStorageService LocalStorage { get; set; }
        [Inject] private IAppConfig AppConfig { get; set; }
        [Inject] private IContentService _contentService { get; set; }
        [Inject] private IAppConfig _appConfig { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Parameter] public Action CloseFlyoutMenu { get; set; }
        [Parameter] public string Active { get; set; }
        [Inject] private IContentRepository _contentRepository { get; set; }
        private string bgColor = "white";
        private IEnumerable<Core.Models.Database.MergedPublications> mergedPublications = [];
        private bool showSubmenu = false;
        private bool showMambershipCard = false;
        private string parentPublicationId;
        private string parentPublicationName;
        private string bookmarkIcon;
        private string membershipIcon;
        [Inject] private IConfiguration Configuration { get; set; }
        [Parameter] public bool IsThumbNav { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // The submenu is restored only when the "SubmenuId" key exists; otherwise parentId
            // stays empty and the main menu shows.
            var isSubmenu = await LocalStorage.ContainKeyAsync("SubmenuId");
            if (isSubmenu)
            {
                parentId = await LocalStorage.GetItemAsync<string>("SubmenuId");
            }
            
            showSubmenu = isSubmenu;
            // This replaces whatever IsThumbNav value the parent passed in with the configured
            // value.
            IsThumbNav = AppConfig.GetCurrentThumbNav;
            parentPublicationId = Configuration.GetValue<string>("PublicationId");
            mergedPublications = await _contentRepository.GetMergedPublicationsAsync(parentPublicationId);
            // The header colour falls back to "white" when the configured value is null.
            bgColor = _appConfig.FlyoutMenuHeaderBgColor ?? bgColor;
            bookmarkIcon = _appConfig.GetConfigurationValue<string>("FlyoutBookmarkIcon");
            membershipIcon = _appConfig.GetConfigurationValue<string>("MembershipIcon");
            showMambershipCard = _appConfig.GetConfigurationValue<bool>("HasMembershipCard");
          
            var response = await _contentRepository.GetSettingsForKeyAsync("Settings");

            // A null or empty settings string skips deserialization, leaving parentPublicationName
            // null.
            if (!string.IsNullOrEmpty(response))
            {
                
                Root? result = JsonSerializer.Deserialize<Root>(response);

                // Deserialize returns null for a JSON "null", so both the result and its
                // configuration are checked.
                if(result != null && result.configuration != null)
                {
                    parentPublicationName = result.configuration.publicationName;
                }               
            }

            // The handler may run outside the renderer's context, so StateHasChanged goes through
            // InvokeAsync. Messages with ShowSubMenu false are ignored, so messages can open the
            // submenu but never close it.
            WeakReferenceMessenger.Default.Register<WeakReferenceMessage>(this, async (r, m) =>
            {
                if (m.Value.ShowSubMenu)
                {
                    showSubmenu = true;
                    parentId = m.Value.ParentId;
                    await InvokeAsync(() => StateHasChanged());
                }
            });
        }

        void HandleSwipeEnd(SwipeEventArgs args)
        {
            // Only a right-to-left swipe closes the menu; other directions do nothing.
            if(args.SwipeDirection == SwipeDirection.RightToLeft)
            {
                InvokeCloseFlyoutMenu();
            }            
        }

        private void InvokeCloseFlyoutMenu()
        {
            // This does nothing when the parent bound no callback.
            CloseFlyoutMenu?.Invoke();
        }     

        private async void ChangeFlyoutMenuBody(string id)
        {
            // The submenu toggles: from the main menu with id "x", the submenu opens for "x"; from
            // a submenu, it closes and navigates home, though parentId is still overwritten.
            showSubmenu = !showSubmenu;
            parentId = id;
            if (!showSubmenu)
            {
                NavigationManager.NavigateTo("home");
            }
            await InvokeAsync(() => StateHasChanged());
        }

        private async void RedirectWithParamters(string page)
        {             
            // A null page becomes "", which navigates to the app's base URI.
            NavigationManager.NavigateTo(page ?? "");
            InvokeCloseFlyoutMenu();              
        }

        private async void OpenBookmarks()
        {
            // Authentication is checked on each open; unlike RedirectWithParamters, the flyout is
            // not closed here.
            if (await _contentRepository.ValidateAuthentication())
            {
                NavigationManager.NavigateTo("/bookmarks");
            }
            else
            {
                NavigationManager.NavigateTo("/ClientLogin");
            }
        }
        private async void OpenMembershipCard()
        {
            if (await _contentRepository.ValidateAuthentication())
            {
                NavigationManager.NavigateTo("MembershipCardPage");              
            }
            else
            {
                NavigationManager.NavigateTo("/ClientLogin");
            }
        }

        private async void BackToHome()
        {
            // The submenu is hidden and re-rendered before navigating home and closing, then the
            // home page is asked to refresh with a null argument.
            showSubmenu = false;
            await InvokeAsync(() => StateHasChanged());
            RedirectWithParamters("home");
            _contentService.CallRefreshHomePageAfterPublicationChange(null);

        }
    }
}
