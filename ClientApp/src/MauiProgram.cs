using Aptabase.Maui;
using Blazored.LocalStorage;
using ClientApp.Delegates;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MudBlazor.Services;
using Shiny;
using TalsaFen.Core.FileIO;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.RefreshServices.Logic;
using TalsaFen.Core.Services;
using TalsaFen.Core.Services.Interfaces;
using TalsaFen.Core.Services.Logic;
using TalsaFen.Core.States;

namespace ClientApp;

public static class MauiProgram
{
    /// <summary>
    /// Builds the app: configuration from the embedded appsettings.json (environment variables may
    /// override a key), the web view, and every service the pages and App take.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>().UseShiny();

        using var settings = typeof(MauiProgram).Assembly.GetManifestResourceStream("ClientApp.appsettings.json");
        builder.Configuration.AddJsonStream(settings).AddEnvironmentVariables();
        builder.UseAptabase(builder.Configuration["Aptabase:AppKey"]);

        builder.Services.AddMauiBlazorWebView();
        builder.Services.AddAppServices();
        builder.Services.AddNotifications<NotificationDelegate>();
        builder.Services.AddPush<PushDelegate>();
        builder.Services.AddJob(typeof(SyncJobDelegate));

#if DEBUG
        builder.Logging.AddDebug();
#endif
        return builder.Build();
    }

    /// <summary>
    /// The services that the pages, widgets and App take, each as its real class.
    /// </summary>
    public static IServiceCollection AddAppServices(this IServiceCollection services)
    {
        services.AddMudServices();
        services.AddBlazoredLocalStorage();
        services.AddLocalization();
        services.AddAuthorizationCore(options =>
            options.AddPolicy(Constants.SubscriptionPolicy, policy => policy.AddRequirements(new SubscriptionRequirement())));
        services.AddScoped<IAuthorizationHandler, SubscriptionRequirementHandler>();
        services.AddScoped<AuthenticationStateProvider, DeviceAuthenticationStateProvider>();
        services.AddCascadingAuthenticationState();

        services.AddSingleton<IAppConfig, AppConfig>();
        services.AddSingleton<IBaseRepositoryAsync, BaseRepositoryAsync>();
        services.AddSingleton<IFileManager, FileManager>();
        services.AddSingleton<IDeduplicationService, DeduplicationService>();
        services.AddSingleton<IAzureSearchService, AzureSearchService>();
        services.AddSingleton<IInAppPurchaseService, InAppPurchaseService>();
        services.AddSingleton<IAptabaseAnalyticsService, AptabaseAnalyticsService>();
        services.AddSingleton<RefreshViewState>();
        services.AddSingleton<GlobalModel>();
        services.AddSingleton<IRefreshInstallProgressService, RefreshInstallProgressService>();
        services.AddSingleton<IRefreshFlyoutMenuService, RefreshFlyoutMenuService>();
        services.AddSingleton<IRefreshCustomWidgetsService, RefreshCustomWidgetsService>();
        // One per web view (scoped), as the components that listen to it live in one web view.
        services.AddScoped<IRefreshProfileService, RefreshProfileService>();
        services.AddSingleton<IRefreshRefreshViewAvailabilityService, RefreshRefreshViewAvailabilityService>();
        services.AddSingleton<IRefreshWebHeaderService, RefreshWebHeaderService>();

        services.AddScoped<WebLocalStorageService>();
        services.AddScoped<IContentRepository, ContentRepository>();
        services.AddScoped<IHttpService, HttpService>();
        services.AddScoped<IContentService, ContentService>();
        services.AddScoped<IAuthService, AuthService>();
        services.AddScoped<IContactService, ContactService>();
        services.AddScoped<IHelper, Helper>();
        services.AddScoped<MigrationManager>();
        return services;
    }
}
