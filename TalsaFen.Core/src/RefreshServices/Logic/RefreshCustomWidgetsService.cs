/*
 * Raises RefreshRequested to every subscriber when CallRequestRefresh is called; with no
 * subscriber attached the call does nothing.
 */
using TalsaFen.Core.RefreshServices.Interfaces;
using System;

namespace TalsaFen.Core.RefreshServices.Logic
{
    public class RefreshCustomWidgetsService : IRefreshCustomWidgetsService
    {
        public event Action RefreshRequested;

        public void CallRequestRefresh()
        {
            RefreshRequested?.Invoke();
        }
    }
}
