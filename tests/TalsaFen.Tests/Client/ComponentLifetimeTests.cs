/*
 * Renders the header, a ThumbNavV2 widget and the web footer with one fake object standing in for
 * both refresh services, waits until their parts have subscribed, then disposes every component
 * and expects no handler left, so each part must unsubscribe when it goes away.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Client.Shared;
using TalsaFen.Core.RefreshServices.Interfaces;

namespace TalsaFen.Tests.Client;

public class ComponentLifetimeTests(HubFixture hub) : AppTest(hub)
{
    /// <summary>
    /// The refresh services of the layout parts, keeping the handlers subscribed to them.
    /// </summary>
    sealed class RefreshServices : IRefreshCustomWidgetsService, IRefreshFlyoutMenuService
    {
        public readonly List<Action> Handlers = [];
        /// <summary>
        /// Both interfaces' RefreshRequested events feed the one Handlers list, so a part
        /// subscribing to both shows up twice in Subscribers.
        /// </summary>
        event Action IRefreshCustomWidgetsService.RefreshRequested { add { lock (Handlers) Handlers.Add(value); } remove { lock (Handlers) Handlers.Remove(value); } }
        event Action IRefreshFlyoutMenuService.RefreshRequested { add { lock (Handlers) Handlers.Add(value); } remove { lock (Handlers) Handlers.Remove(value); } }
        public event Action<bool> RefreshBurgerRequested;
        /// <summary>
        /// A copy is walked, so a handler that unsubscribes while running leaves the loop intact.
        /// </summary>
        public void CallRequestRefresh() => Array.ForEach(Handlers.ToArray(), h => h());
        public void CallRefreshBurgerRequested(bool refresh) => RefreshBurgerRequested?.Invoke(refresh);
        /// <summary>
        /// A handler whose method is declared in a nested type is named after the enclosing type,
        /// so handlers defined inside a component read as that component; sorting fixes the order
        /// compared.
        /// </summary>
        public string[] Subscribers() { lock (Handlers) return Handlers.Select(h => (h.Method.DeclaringType.DeclaringType ?? h.Method.DeclaringType).Name).Order().ToArray(); }
    }

    [Fact]
    public async Task RemovedLayoutPartsLeaveNoRefreshHandlers()
    {
        var refresh = new RefreshServices();
        Services.AddSingleton<IRefreshCustomWidgetsService>(refresh);
        Services.AddSingleton<IRefreshFlyoutMenuService>(refresh);
        await InstallContent();

        Render<Header>();
        Render<ThumbNavV2>(p => p.Add(c => c.LayoutName, "Main Layout").Add(c => c.WidgetName, "Thumb Nav"));
        Render<WebFooter>();
        await Eventually(() => Assert.Equal(["DynamicWidget", "Header", "ThumbNavStatic", "ThumbNavV2", "WebFooter"], refresh.Subscribers()));

        await DisposeComponentsAsync();

        Assert.Empty(refresh.Subscribers());
    }
}
