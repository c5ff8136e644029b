/*
 * Exposes an Active parameter and, on click, has IRefreshWebHeaderService signal a zoom control
 * refresh with false.
 */
using TalsaFen.Core.RefreshServices.Interfaces;
using Microsoft.AspNetCore.Components;

namespace TalsaFen.Client.Shared
{
    public partial class ZoomControl
    {
        [Inject]
        private IRefreshWebHeaderService _refreshWebHeaderService { get; set; }

        [Parameter]
        public string Active { get; set; }

        public async void HandleClick()
        {
            _refreshWebHeaderService.CallRefreshZoomControlRequested(false);
        }
    }
}
