/*
 * Relays header refresh requests. Each Call method raises one matching event and passes its bool
 * to the handlers; the auth-validation call passes nothing. Nothing is stored, so only handlers
 * attached at the time of a call hear it. With no handlers, the null-conditional invoke makes the
 * call do nothing.
 */
using TalsaFen.Core.RefreshServices.Interfaces;
using System;

namespace TalsaFen.Core.RefreshServices.Logic
{
    public class RefreshWebHeaderService : IRefreshWebHeaderService
    {
        public event Action<bool> RefreshRequested;
        public event Action<bool> RefreshThumbNavRequested;
        public event Action<bool> RefreshContentRequested;
        public event Action<bool> RefreshSearchRequested;
        public event Action RefreshAuthValidationRequested;
        public event Action<bool> RefreshZoomControlRequested;
        public event Action<bool> RefreshZoomOptionRequested;
        public event Action<bool> RefreshAllPublocationOptionRequested;

        public void CallRequestRefresh(bool refresh) => RefreshRequested?.Invoke(refresh);

        public void CallRequestContentRefresh(bool refresh) => RefreshContentRequested?.Invoke(refresh);

        /// <summary>
        /// The only event here without an argument, so its handlers take none.
        /// </summary>
        public void CallRefreshAuthValidationRequested() => RefreshAuthValidationRequested?.Invoke();

        public void CallRefreshSearchRequested(bool refresh) => RefreshSearchRequested?.Invoke(refresh);

        public void CallRefreshThumbNavRequested(bool refresh) => RefreshThumbNavRequested?.Invoke(refresh);

        public void CallRefreshZoomControlRequested(bool refresh) => RefreshZoomControlRequested?.Invoke(refresh);

        public void CallRefreshZoomOptionRequested(bool refresh) => RefreshZoomOptionRequested?.Invoke(refresh);

        public void CallRefreshAllPublocationOptionRequested(bool refresh) => RefreshAllPublocationOptionRequested?.Invoke(refresh);
    }
}
