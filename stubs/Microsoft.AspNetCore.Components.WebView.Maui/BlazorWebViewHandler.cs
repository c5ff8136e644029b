// Stands in for the platform web view: serves the BlazorWebView's host page and root components
// through ASP.NET Core Blazor Server on 127.0.0.1 (port: setting "MauiLinux:Port", default 5080),
// with the components' services taken from the MAUI app's own service collection and provider.
using System.Net;
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Maui;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>The MAUI app's service collection, kept so the web host can offer the same services.</summary>
public sealed record BlazorWebViewServices(IServiceCollection Services);

public class BlazorWebViewHandler : ViewHandler<BlazorWebView, object>
{
    public static IPropertyMapper<BlazorWebView, BlazorWebViewHandler> Mapper = new PropertyMapper<BlazorWebView, BlazorWebViewHandler>(ViewMapper);

    static readonly string ServerScript = ReadServerScript();

    WebApplication web;

    public BlazorWebViewHandler() : base(Mapper) { }

    /// <summary>The address the web view is served at.</summary>
    public string Url { get; private set; }

    protected override object CreatePlatformView() => new();

    protected override void ConnectHandler(object platformView)
    {
        base.ConnectHandler(platformView);
        web = BuildHost(VirtualView, MauiContext!.Services);
        Task.Run(() => web.StartAsync()).GetAwaiter().GetResult();
        Url = web.Urls.First();
    }

    protected override void DisconnectHandler(object platformView)
    {
        Task.Run(async () => { await web.StopAsync(); await web.DisposeAsync(); }).GetAwaiter().GetResult();
        base.DisconnectHandler(platformView);
    }

    static WebApplication BuildHost(BlazorWebView view, IServiceProvider maui)
    {
        var hostPage = (view.HostPage ?? "wwwroot/index.html").Replace('\\', '/');
        var webRoot = Path.GetDirectoryName(hostPage) ?? "";
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            // its static web assets manifest (<name>.staticwebassets.runtime.json) maps wwwroot and _content/<Library>/
            ApplicationName = (view.RootComponents.FirstOrDefault()?.ComponentType.Assembly ?? Assembly.GetEntryAssembly())?.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory,
            WebRootPath = Path.Combine(AppContext.BaseDirectory, webRoot),
        });
        var mauiConfig = maui.GetService<IConfiguration>();
        var port = int.Parse(builder.Configuration["MauiLinux:Port"] ?? mauiConfig?["MauiLinux:Port"] ?? "5080");
        builder.Host.UseDefaultServiceProvider(o => { o.ValidateScopes = false; o.ValidateOnBuild = false; });
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.WebHost.UseStaticWebAssets();
        builder.WebHost.UseKestrel(k => k.Listen(IPAddress.Loopback, port));

        var roots = view.RootComponents.Select((c, i) => (c.Selector, c.ComponentType, Id: "root" + i)).ToList();
        builder.Services.AddServerSideBlazor(o =>
        {
            o.DetailedErrors = maui.GetService<BlazorWebViewDeveloperTools>()?.Enabled == true;
            foreach (var root in roots)
                o.RootComponents.RegisterForJavaScript(typeof(BrowserRoot<>).MakeGenericType(root.ComponentType), root.Id);
        }).AddHubOptions(o => o.ClientTimeoutInterval = TimeSpan.FromMinutes(10));
        builder.Services.AddDataProtection().UseEphemeralDataProtectionProvider();
        AddAppServices(maui.GetRequiredService<BlazorWebViewServices>().Services, builder.Services, maui);

        var app = builder.Build();
        app.UseStaticFiles();
        // Like the web view's own script: Blazor starts, then the root components are added at their selectors.
        var webViewScript = "document.currentScript && document.currentScript.setAttribute('autostart', 'false');\n" + ServerScript +
            "\n;(() => { const go = () => Blazor.start().then(() => " + JsonSerializer.Serialize(roots.Select(r => new { selector = r.Selector, id = r.Id })) +
            ".forEach(r => { const e = document.querySelector(r.selector); if (e) { e.replaceChildren(); Blazor.rootComponents.add(e, r.id, {}); } }));" +
            " document.readyState === 'loading' ? document.addEventListener('DOMContentLoaded', go) : go(); })();";
        app.MapGet("/_framework/blazor.server.js", () => Results.Text(ServerScript, "text/javascript"));
        app.MapGet("/_framework/blazor.webview.js", () => Results.Text(webViewScript, "text/javascript"));
        app.MapGet("/favicon.ico", () => Results.NoContent()); // a browser asks for it, a web view does not
        // the phone's network switch for runs here: POST /_device/network/None (or Internet) sets what Connectivity reports
        app.MapPost("/_device/network/{access}", (Microsoft.Maui.Networking.NetworkAccess access) => MauiLinux.LinuxEssentials.Connectivity.NetworkAccess = access);
        app.MapBlazorHub();
        app.MapFallbackToFile(Path.GetFileName(hostPage));
        return app;
    }

    /// <summary>
    /// Offers the MAUI app's registrations to the circuits: singletons are the MAUI provider's own instances,
    /// scoped and transient ones are made per circuit as the real web view's scope does.
    /// Logging, hosting and metrics stay the web host's, and each circuit has its own JS runtime and navigation.
    /// </summary>
    static void AddAppServices(IServiceCollection app, IServiceCollection web, IServiceProvider maui)
    {
        var seen = new Dictionary<(Type, object), int>();
        foreach (var d in app.ToList())
        {
            var type = d.ServiceType;
            if (IsHostInfrastructure(type) || type == typeof(IJSRuntime) || type == typeof(NavigationManager))
                continue;
            if (type.IsGenericTypeDefinition)
            {
                if (!web.Any(w => w.ServiceType == type))
                    web.Add(d);
                continue;
            }
            if (d.Lifetime != ServiceLifetime.Singleton)
            {
                web.Add(d);
                continue;
            }
            var index = seen[(type, d.ServiceKey)] = seen.GetValueOrDefault((type, d.ServiceKey), -1) + 1;
            web.Add(d.IsKeyedService
                ? new ServiceDescriptor(type, d.ServiceKey, (_, key) => maui.GetKeyedServices(type, key).ElementAt(index), ServiceLifetime.Singleton)
                : new ServiceDescriptor(type, _ => maui.GetServices(type).ElementAt(index), ServiceLifetime.Singleton));
        }
    }

    static bool IsHostInfrastructure(Type type) =>
        HostNamespaces.Any(n => type.Namespace?.StartsWith(n) == true) || type.GenericTypeArguments.Any(IsHostInfrastructure);

    static readonly string[] HostNamespaces = ["Microsoft.Extensions.Logging", "Microsoft.Extensions.Hosting", "Microsoft.Extensions.Diagnostics"];

    static string ReadServerScript()
    {
        using var stream = typeof(BlazorWebViewHandler).Assembly.GetManifestResourceStream("blazor.server.js")!;
        return new StreamReader(stream).ReadToEnd();
    }
}

/// <summary>Shows DisplayAlert in the browser of the latest live circuit (alert/confirm) and returns the answer.</summary>
public class BrowserAlerts
{
    readonly List<IBrowserRoot> live = new();
    TaskCompletionSource connected = new(TaskCreationOptions.RunContinuationsAsynchronously);

    internal void Up(IBrowserRoot root)
    {
        lock (live) { live.Add(root); connected.TrySetResult(); }
    }

    internal void Down(IBrowserRoot root)
    {
        lock (live)
        {
            live.Remove(root);
            if (live.Count == 0 && connected.Task.IsCompleted)
                connected = new(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }

    public Task<bool> ShowAsync(AlertArguments alert)
    {
        var text = string.IsNullOrEmpty(alert.Title) ? alert.Message : alert.Title + "\n\n" + alert.Message;
        return InBrowser(root => root.AskAsync(text, alert.Accept is not null));
    }

    /// <summary>Asks for a line of text in the browser (prompt); null when cancelled.</summary>
    public Task<string> PromptAsync(string text) => InBrowser(root => root.PromptAsync(text));

    async Task<T> InBrowser<T>(Func<IBrowserRoot, Task<T>> ask)
    {
        while (true)
        {
            IBrowserRoot root = null;
            Task wait;
            lock (live)
            {
                wait = connected.Task;
                if (live.Count > 0) root = live[^1];
            }
            if (root is null)
            {
                await wait;
                continue;
            }
            try
            {
                return await ask(root);
            }
            catch (JSDisconnectedException)
            {
                Down(root);
            }
        }
    }
}

interface IBrowserRoot
{
    Task<bool> AskAsync(string text, bool confirm);
    Task<string> PromptAsync(string text);
}

/// <summary>Renders a root component in its browser and offers that browser to DisplayAlert while it lives.</summary>
sealed class BrowserRoot<TComponent> : ComponentBase, IBrowserRoot, IDisposable where TComponent : IComponent
{
    [Inject] IJSRuntime JS { get; set; }
    [Inject] BrowserAlerts Alerts { get; set; }

    protected override void OnInitialized() => Alerts.Up(this);

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TComponent>(0);
        builder.CloseComponent();
    }

    public async Task<bool> AskAsync(string text, bool confirm)
    {
        var answer = false;
        await InvokeAsync(async () =>
        {
            if (confirm) answer = await JS.InvokeAsync<bool>("confirm", CancellationToken.None, text);
            else await JS.InvokeVoidAsync("alert", CancellationToken.None, text);
        });
        return answer;
    }

    public async Task<string> PromptAsync(string text)
    {
        string answer = null;
        await InvokeAsync(async () => answer = await JS.InvokeAsync<string>("prompt", CancellationToken.None, text));
        return answer;
    }

    public void Dispose() => Alerts.Down(this);
}
