/*
 * Relays install progress to subscribers. CallRequestRefresh stores a percentage, then raises
 * RefreshRequested, and CallRefreshUpdateRequested raises the second event.
 */
using TalsaFen.Core.RefreshServices.Interfaces;
using System;

namespace TalsaFen.Core.RefreshServices.Logic
{
    public class RefreshInstallProgressService : IRefreshInstallProgressService
    {
        public event Action RefreshRequested;
        public event Action RefreshUpdateRequested;

        public double Percentage { get; set; }

        public void CallRequestRefresh(double percentage)
        {
            // Set before the event fires, so handlers read the new percentage.
            Percentage = percentage;
            RefreshRequested?.Invoke();
        }

        public void CallRefreshUpdateRequested(bool forceUpdate)
        {
            RefreshUpdateRequested?.Invoke();
        }
    }
}
