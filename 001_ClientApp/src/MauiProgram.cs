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
        builder.Services.AddMudServices();
        builder.Services.AddBlazoredLocalStorage();
        builder.Services.AddLocalization();
        builder.Services.AddAuthorizationCore(options =>
            options.AddPolicy(Constants.SubscriptionPolicy, policy => policy.AddRequirements(new SubscriptionRequirement())));
        builder.Services.AddScoped<IAuthorizationHandler, SubscriptionRequirementHandler>();
        builder.Services.AddScoped<AuthenticationStateProvider, DeviceAuthenticationStateProvider>();
        builder.Services.AddCascadingAuthenticationState();

        builder.Services.AddSingleton<IAppConfig, AppConfig>();
        builder.Services.AddSingleton<IBaseRepositoryAsync, BaseRepositoryAsync>();
        builder.Services.AddSingleton<IFileManager, FileManager>();
        builder.Services.AddSingleton<IDeduplicationService, DeduplicationService>();
        builder.Services.AddSingleton<IAzureSearchService, AzureSearchService>();
        builder.Services.AddSingleton<IInAppPurchaseService, InAppPurchaseService>();
        builder.Services.AddSingleton<IAptabaseAnalyticsService, AptabaseAnalyticsService>();
        builder.Services.AddSingleton<RefreshViewState>();
        builder.Services.AddSingleton<GlobalModel>();
        builder.Services.AddSingleton<IRefreshInstallProgressService, RefreshInstallProgressService>();
        builder.Services.AddSingleton<IRefreshFlyoutMenuService, RefreshFlyoutMenuService>();
        builder.Services.AddSingleton<IRefreshCustomWidgetsService, RefreshCustomWidgetsService>();
        builder.Services.AddSingleton<IRefreshProfileService, RefreshProfileService>();
        builder.Services.AddSingleton<IRefreshRefreshViewAvailabilityService, RefreshRefreshViewAvailabilityService>();
        builder.Services.AddSingleton<IRefreshWebHeaderService, RefreshWebHeaderService>();

        builder.Services.AddScoped<WebLocalStorageService>();
        builder.Services.AddScoped<IContentRepository, ContentRepository>();
        builder.Services.AddScoped<IHttpService, HttpService>();
        builder.Services.AddScoped<IContentService, ContentService>();
        builder.Services.AddScoped<IAuthService, AuthService>();
        builder.Services.AddScoped<IContactService, ContactService>();
        builder.Services.AddScoped<IHelper, Helper>();
        builder.Services.AddScoped<MigrationManager>();

        builder.Services.AddNotifications<NotificationDelegate>();
        builder.Services.AddPush<PushDelegate>();
        builder.Services.AddJob(typeof(SyncJobDelegate));

#if DEBUG
        builder.Logging.AddDebug();
#endif
        return builder.Build();
    }
}
