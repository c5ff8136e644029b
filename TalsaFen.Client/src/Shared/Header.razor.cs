/*
 * Code-behind for a header that shows or hides the flyout menu and the profile icon. After the
 * first render it subscribes to the refresh service's RefreshRequested event, and each event flips
 * visibility and re-renders. Dispose removes that same subscription.
 */
using Microsoft.AspNetCore.Components;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Client.Shared
{
    public partial class Header : IDisposable
    {
        [Inject] private IAppConfig _appConfig { get; set; }
        [Inject] private IContentRepository _contentRepository { get; set; }

        [Parameter]
        public bool _profileIconvisible { get; set; }

        [Inject] private IRefreshFlyoutMenuService _refreshService { get; set; }

        private bool _visible;
        private Action _refreshHandler;
       
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
           
            if (firstRender)
            {
                // The handler is kept in a field so Dispose can remove the exact delegate, and
                // subscribing only on the first render prevents duplicate subscriptions.
                _refreshHandler = async () =>
                {
                    await Refresh();
                };
                _refreshService.RefreshRequested += _refreshHandler;
            }                    
        }

        protected override async Task OnInitializedAsync()
        {
            _profileIconvisible = _appConfig.GetProfileIconState;
        }

        private async Task Refresh()
        {
            // This is a toggle, not a set: two refresh requests in a row restore the original
            // visibility.
            _visible = !_visible;
            await InvokeAsync(() => StateHasChanged());
        }

        private async void CloseFlyoutMenu()
        {           
            _visible = !_visible;
            await InvokeAsync(() => StateHasChanged());
        }

        public void Dispose()
        {
            // If disposed before the first render, the handler is null and the removal does
            // nothing.
            _refreshService.RefreshRequested -= _refreshHandler;
        }
    }
}
