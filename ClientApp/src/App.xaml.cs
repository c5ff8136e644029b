/*
 * The app root puts the root publication id in the resources, sets up push notifications and shows
 * the main page. OnStart and OnResume record analytics events and refresh cached content for each
 * merged publication and then for the root publication. OnStart also subscribes to connectivity
 * changes. Whenever the network reports internet access, every article in every folder is parsed
 * for img tags, and each image is saved once into the app data directory under its file name. Most
 * of these methods are async void and are started without being awaited, so their work overlaps
 * and their exceptions never reach the caller.
 */
using Aptabase.Maui;
using HtmlAgilityPack;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Networking;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;
using TalsaFen.Core.States;
using OneSignalSDK.DotNet;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Controls.PlatformConfiguration;

namespace ClientApp;

public partial class App : Microsoft.Maui.Controls.Application
{
    private IContentService _contentService;
    private IContentRepository _contentRepository;
    private IAptabaseAnalyticsService _aptabaseAnalyticsService;
    private IConfiguration _configuration;
    private IRefreshCustomWidgetsService _refreshCustomWidgetService;
    private IHttpService _httpService;
    /// <summary>
    /// Null until StartMonitoringConnectivity assigns it.
    /// </summary>
    private EventHandler<ConnectivityChangedEventArgs> _connectivityHandler;

    public App(RefreshViewState refreshViewState, IConfiguration configuration, IContentService contentService,
        IContentRepository contentRepository, IAptabaseAnalyticsService aptabaseAnalyticsService, 
        IRefreshCustomWidgetsService refreshCustomWidgetService, IHttpService httpService)
    {
        InitializeComponent();
        // This is set before MainPage is built at the end of the constructor, so the resource is
        // already present when the page is created.
        Resources["RootParentId"] = configuration["PublicationId"];
        _contentService = contentService;
        _contentRepository = contentRepository;
        _aptabaseAnalyticsService = aptabaseAnalyticsService;
        _configuration = configuration;
        _refreshCustomWidgetService = refreshCustomWidgetService;
        _httpService = httpService;
        OneSignal.Initialize(configuration["OneSignal:AppId"]);
        // The permission task is not awaited, so the constructor carries on while the prompt may
        // still be open.
        OneSignal.Notifications.RequestPermissionAsync(true);
        MainPage = new MainPage(refreshViewState);
        // If Current is null, the Android soft-input setting is skipped.
        Current?.On<Microsoft.Maui.Controls.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
    }

    protected override async void OnStart()
    {
        base.OnStart();

        TrackUserAndDevice();
        // The same tracking method runs on resume with false, so the flag tells a fresh start
        // apart from a return.
        TrackOpenEvent(true);

        // The subscription is made only here and not in OnResume, so one start adds one handler.
        StartMonitoringConnectivity();

        DoAppSpecificOperations();
    }

    protected override async void OnResume()
    {
        base.OnResume();

        TrackOpenEvent(false);
        DoAppSpecificOperations();

    }

    private async void DoAppSpecificOperations()
    {
        // Each publication goes through its three steps in order, and each step runs on the thread
        // pool and is awaited before the next begins.
        foreach (var item in await _configuration.GetMergedPublicationsAsync())
        {
            await Task.Run(async () => await _contentService.RefreshCacheBasedOnPublication(item.PublicationId.ToString()));

            await Task.Run(async () => await _contentService.RemoveArticleBasedOnPublication(item.PublicationId.ToString()));

            await Task.Run(async () => await _contentService.UpdateMajorCacheBasedOnPublication(item.PublicationId.ToString()));
        }

        // The root publication gets only the major-cache update, with no refresh and no removal
        // step.
        await Task.Run(() => _contentService.UpdateMajorCacheBasedOnPublication(_configuration["PublicationId"].ToString()));
    }

    private async void DownloadArticleImagesInBackground()
    {
        var folders = await _contentRepository.GetFoldersList();
        foreach (var folder in folders)
        {
            var articles = await _contentRepository.GetAllChildArticlesAsync(folder.Id);
            foreach (var article in articles)
            {
                var htmlDoc = new HtmlDocument();
                htmlDoc.LoadHtml(article.Content);
                // SelectNodes returns null instead of an empty collection when nothing matches, so
                // the check is needed.
                var imageNodes = htmlDoc.DocumentNode.SelectNodes("//img");
                if (imageNodes != null)
                {
                    foreach (var imageNode in imageNodes)
                    {
                        var srcAttribute = imageNode.Attributes["src"];
                        if (srcAttribute == null)
                        {
                            continue;
                        }
                        string ImageUrl = srcAttribute.Value;
                        // A src that is no full link and contains none of the known hosts is
                        // treated as relative and prefixed with the content hub base address.
                        if (!ImageUrl.StartsWith("http://") && !ImageUrl.StartsWith("https://") &&
                            !ImageUrl.Contains("https://imagedatastore.example") &&
                            !ImageUrl.Contains("https://app.contenthub.example/") && 
                            !ImageUrl.Contains("https://admin.contenthub.example/") && 
                            !ImageUrl.Contains("https://adminstaging.contenthub.example") && 
                            !ImageUrl.Contains("https://cms.sitebuilder.example/") && 
                            !ImageUrl.Contains("https://static.newsportal.example/"))
                        {
                            ImageUrl = _configuration["Domain"] + ImageUrl;
                        }
                        // Images are fetched one at a time, in document order.
                        await SaveImageToAppDataAsync(ImageUrl);
                    }
                }
            }
        }
    }

    public async Task SaveImageToAppDataAsync(string imageUrl)
    {
        // Define the app data directory
        string appDataDirectory = FileSystem.AppDataDirectory;
        
        // Define the file path within the app data directory
        string filePath = Path.Combine(appDataDirectory, Path.GetFileName(new Uri(imageUrl).LocalPath));

        // Check if the file already exists
        if (File.Exists(filePath))
        {
            return;
        }

        // Get Data from image url
        byte[] bytes = await _httpService.GetByteAsync(imageUrl);
        // When no bytes come back, nothing is written, so a later pass will try this image again.
        if (bytes == null)
        {
            return;
        }

        // Save the byte array to the file
        await File.WriteAllBytesAsync(filePath, bytes);
    }

    public void StartMonitoringConnectivity()
    {
        _connectivityHandler = (sender, args) =>
        {
            // Each change that reports internet access starts another full pass over all folders,
            // even while an earlier pass is still running.
            if (args.NetworkAccess == NetworkAccess.Internet)
            {
                DownloadArticleImagesInBackground();
            }
        };

        Connectivity.ConnectivityChanged += _connectivityHandler;
    }

    private async void TrackOpenEvent(bool firstTimeOpen)
    {
        _aptabaseAnalyticsService.TrackEventObject("app_open", "first_time_open", "app_resume", firstTimeOpen);

    }

    private async void TrackUserAndDevice()
    {
        string modelName = DeviceInfo.Model;
        string userSetDeviceName = DeviceInfo.Name;
        // The user id is awaited first, so the device event is sent only after the lookup
        // finishes.
        string userId = await _contentRepository.GetCurrentUserId();

        _aptabaseAnalyticsService.TrackEventObject("device_model", "Model name: " + modelName + "\n User deice name: " + userSetDeviceName + "\n User Id: " + userId);
    }
}
