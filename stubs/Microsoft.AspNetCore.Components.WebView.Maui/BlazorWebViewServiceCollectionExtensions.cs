// Stands in for Microsoft.AspNetCore.Components.WebView.Maui's registration: the web view's handler,
// the Linux Window/ContentPage handlers, and DisplayAlert answered in the browser.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.JSInterop;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Hosting;
using MauiLinux;

namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
    {
        services.AddSingleton(new BlazorWebViewServices(services));
        // As in the real web view's registration: the app's own scope (outside any page) has a JS runtime and a
        // navigation manager that are never attached to a page; each page (circuit) gets its own.
        services.TryAddScoped<IJSRuntime, NoPageJSRuntime>();
        services.TryAddScoped<NavigationManager, NoPageNavigationManager>();
        services.AddSingleton<BrowserAlerts>();
        services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert",
            (sp, _) => (page, alert) => sp.GetRequiredService<BrowserAlerts>().ShowAsync(alert));
        services.AddLinuxPlatform();
        return services.ConfigureMauiHandlers(handlers => handlers.AddHandler<BlazorWebView, BlazorWebViewHandler>());
    }

    public static IServiceCollection AddBlazorWebViewDeveloperTools(this IServiceCollection services) =>
        services.AddSingleton(new BlazorWebViewDeveloperTools { Enabled = true });
}

sealed class NoPageJSRuntime : IJSRuntime
{
    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object[] args) => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object[] args) =>
        throw new InvalidOperationException("Cannot invoke JavaScript outside of a WebView context.");
}

sealed class NoPageNavigationManager : NavigationManager
{
}
