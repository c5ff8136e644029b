/*
 * Relays two refresh signals: CallRequestRefresh raises RefreshRequested, and
 * CallRefreshBurgerRequested passes its bool to RefreshBurgerRequested subscribers; either call
 * does nothing when no handler is attached.
 */
using TalsaFen.Core.RefreshServices.Interfaces;
using System;

namespace TalsaFen.Core.RefreshServices.Logic
{
    public class RefreshFlyoutMenuService : IRefreshFlyoutMenuService
    {
        public event Action RefreshRequested;
        public event Action<bool> RefreshBurgerRequested;

        public void CallRequestRefresh()
        {
            RefreshRequested?.Invoke();
        }

        public void CallRefreshBurgerRequested(bool refresh)
        {
            RefreshBurgerRequested?.Invoke(refresh);
        }
    }
}
