/*
 * Blazor page at /account/profile2 that builds its markup by hand in BuildRenderTree and offers
 * two buttons: one refreshes the user's content while a progress overlay is shown, the other
 * returns to the app root. UpdateContent raises the UpdatingContent flag and starts three pieces
 * of work at once: a progress refresh, a custom-widget refresh and content instantiation. It
 * awaits them, then hands the same Refresh callback to the content service. Refresh copies the
 * shared refresh service's Percentage into the page, maps it to a status text through GetLoadText
 * and re-renders. A confirmation modal, shown while ShowConfirmationModal is set, sends the user
 * to the PIN-code settings page when confirmed.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using TalsaFen.Core;
using TalsaFen.Core.Models;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Pages.Account
{
    [Route("/account/profile2")]
    public class Profile : ComponentBase
    {
        [Inject]
        IRefreshCustomWidgetsService _refreshCustomWidgetService { get; set; }

        [Inject]
        IRefreshInstallProgressService _refreshService { get; set; }

        [Inject]
        IContentService _contentService { get; set; }

        [Inject]
        ISnackbar _snackbar { get; set; }

        [Inject]
        ILocalStorageService localStorage { get; set; }
        
        [Inject]
        NavigationManager _navigationManager { get; set; }
        private bool ShowConfirmationModal { get; set; }
        private bool IsAuthenticated { get; set; }
        /// <summary>
        /// While true, BuildRenderTree appends the progress overlay; UpdateContent clears it in its
        /// finally block.
        /// </summary>
        private bool UpdatingContent = false;
        /// <summary>
        /// Fraction of progress read from the refresh service; the progress bar is given Max 1, so
        /// 0 is empty and 1 is full.
        /// </summary>
        private double percentage = 0;
        private string loadingText = "Loading...";

        /// <summary>
        /// Sequence numbers are fixed literals, 0 to 39, each unique to its source position, so
        /// Blazor's diff can match elements between renders, including the optional modal and
        /// overlay blocks.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "profile-Container");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "profile-items");
            builder.AddMarkupContent(4, "<div class=\"application-intro\"><h1>My Profile</h1>\r\n            <hr class=\"rounded-short\"></div>\r\n        ");

            builder.OpenComponent<TalsaFen.Client.Shared.Components.FlyoutProfile>(5);
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n        ");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "center-align");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "redirectLinks");
            builder.AddMarkupContent(11, "<p>\r\n                    To see the latest changes made to your design, click the refresh button below\r\n                </p>\r\n                ");

            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "btn-primary ");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateContent));
            builder.AddContent(15, "Refresh");
            builder.CloseElement();

            builder.AddMarkupContent(16, "\r\n                ");
            builder.AddMarkupContent(17, "<p>\r\n                    Return to Harbor's Preview App to view more projects\r\n                </p>\r\n                ");

            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "class", "btn-primary");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToMyApplications));
            builder.AddContent(21, "Harbor App");
            builder.CloseElement();

            // These four calls close, in order, the redirectLinks, center-align, profile-items and
            // profile-Container divs, so the modal and the overlay below render as siblings after
            // the whole profile container.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (ShowConfirmationModal)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "changeContent-modal");
                builder.OpenComponent<Common.ConfirmationModal>(24);
                builder.AddComponentParameter(25, "ConfirmationTitle", "Changing Content");
                builder.AddComponentParameter(26, "ConfirmationMessage", "You are about to change your content. Are you sure?");
                // Confirming only navigates away; ShowConfirmationModal is not reset here, while
                // the Toggle callback flips it.
                builder.AddComponentParameter(27, "ConfirmationTask", EventCallback.Factory.Create(this, () => RedirectToPinCode()));
                builder.AddComponentParameter(28, "Toggle", EventCallback.Factory.Create(this, ToggleModal));
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (UpdatingContent)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "loading-content loading-content-shadow");
                builder.OpenComponent<MudProgressLinear>(31);
                builder.AddComponentParameter(32, "Color", Color.Primary);
                builder.AddComponentParameter(33, "Value", percentage);
                builder.AddComponentParameter(34, "Max", 1d);
                builder.AddComponentParameter(35, "Class", "my-7");
                builder.CloseComponent();
                builder.AddMarkupContent(36, "\r\n        ");
                builder.OpenElement(37, "p");
                builder.AddAttribute(38, "class", "loading-content-text");
                builder.AddContent(39, loadingText);
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        private async Task RedirectToPinCode()
        {
            _navigationManager.NavigateTo("/settings/pincode");
        }

        /// <summary>
        /// Removes the stored "AuthToken" entry, shows a snackbar and re-renders through
        /// InvokeAsync, so the call is also valid off the renderer's thread.
        /// </summary>
        private async Task Logout()
        {
            await localStorage.RemoveItemAsync("AuthToken");
            _snackbar.Add("Logged out.", Severity.Info);
            IsAuthenticated = false;
            await InvokeAsync(StateHasChanged);
        }
        private async Task BackToMyApplications()
        {
            // forceLoad is false, so this is client-side routing to "/" without reloading the
            // application.
            _navigationManager.NavigateTo("/", false);
        }

        private async Task ConfirmNewPin()
        {
            ToggleModal();
        }
        private void ToggleModal()
        {
            ShowConfirmationModal = !ShowConfirmationModal;
        }

        private async Task UpdateContent()
        {
            // Setting the flag before the first await lets the render Blazor performs when the
            // handler yields show the overlay during the work.
            UpdatingContent = true;

            try
            {
                // When MyServices.RefreshService is null, Refresh runs once on the thread pool
                // instead, so the bar shows whatever Percentage the refresh service currently
                // holds.
                Task refreshTask = MyServices.RefreshService != null ? MyServices.RefreshService.RefreshAsync(_refreshService, Refresh, default) : Task.Run(() => Refresh());

                List<Task> tasks = new()
                {
                    Task.Run(_refreshCustomWidgetService.RefreshCustomWidgetsAsync),
                    Task.Run(async () => await _contentService.InstantiateContentAsync(true))
                };

                // The widget and content tasks are awaited together, then the progress task; if
                // any of them throws, the exception leaves the method, the snackbar is skipped and
                // only the finally block runs.
                await Task.WhenAll(tasks);
                await refreshTask;

                // Runs after all three tasks finish and receives Refresh as its callback.
                _contentService.Refresh(true, Refresh);

                _snackbar.Add("Content updated.", Severity.Info);
            }
            finally
            {
                // The overlay disappears on the render Blazor performs after the click handler's
                // task completes, and a failed refresh still clears the flag.
                UpdatingContent = false;
            }
        }
        private async Task Refresh()
        {
            // Refresh can be invoked from thread-pool code, so StateHasChanged is marshalled
            // through InvokeAsync rather than called directly.
            percentage = _refreshService.Percentage;
            GetLoadText();

            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Strict comparisons: 0.6 gives "Nearly done...", exactly 0.75 also gives "Nearly
        /// done...", and 0.25 or less gives "Loading...". Only exactly 1 gives "Finished..."; a
        /// value above 1 would give "Finalizing...".
        /// </summary>
        private void GetLoadText()
        {
            if (percentage == 1)
            {
                loadingText = "Finished...";
                return;
            }
            else if (percentage > 0.75)
            {
                loadingText = "Finalizing...";
                return;
            }
            else if (percentage > 0.5)
            {
                loadingText = "Nearly done...";
                return;
            }
            else if(percentage > 0.25)
            {
                loadingText = "Fetching content..";
                return;
            }

            loadingText = "Loading...";
        }

    }
}
