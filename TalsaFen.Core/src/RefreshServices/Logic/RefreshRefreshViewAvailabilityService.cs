/*
 * Stores whether the refresh view is enabled, then raises RefreshRequested, so handlers read the
 * updated IsEnabled.
 */
using TalsaFen.Core.RefreshServices.Interfaces;
using System;

namespace TalsaFen.Core.RefreshServices.Logic
{
    public class RefreshRefreshViewAvailabilityService : IRefreshRefreshViewAvailabilityService
    {
        public event Action RefreshRequested;

        public bool IsEnabled { get; set; }

        public void CallRequestRefresh(bool isEnabled)
        {
            IsEnabled = isEnabled;
            RefreshRequested?.Invoke();
        }
    }
}
