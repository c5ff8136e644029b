/*
 * Downloads content packs from the server, unpacks them and installs them into the local content
 * repository, and relays UI events such as header, bookmark and download changes to whoever
 * subscribes. Each download builds a URL from configuration or IAppConfig, fetches bytes through
 * IHttpService and passes them to HandleRetrievedData, which extracts the zip and picks one
 * installer by CacheType; each installer calls a bulk insert on IContentRepository. The
 * _appSettings field is shared state: InitializeAppSettings, UpdateContantV2 and RefreshCache
 * replace it, and every installer reads its PublicationId, so it must be set before content is
 * installed. Template downloads run on their own thread through WebClient and report progress and
 * completion through events. The class also forwards authentication calls to IHttpService and
 * checks a publication against the current user's permission list.
 */
using System.IO.Compression;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Blazored.LocalStorage;
using HtmlAgilityPack;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Networking;
using TalsaFen.Core.FileIO;
using TalsaFen.Core.Models.Account;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Auth;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Database.Helpers;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.RefreshServices.Interfaces;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Core.Services.Logic
{
	/// <inheritdoc/>
	public class ContentService : IContentService
	{
		#region Fields

		/// <summary>
		/// Holds the same IHttpService instance as _httpService, since the constructor assigns both
		/// from one argument; UpdateContent and CheckForNewContent call through this field.
		/// </summary>
		private IHttpService _httpClientService;
		private readonly IHttpService _httpService;
		private readonly IFileManager _fileManager;
		private readonly IContentRepository _contentRepository;
		private readonly IAppConfig _appConfig;
		private readonly IConfiguration _configuration;
		private readonly ILocalStorageService _localStorage;
		private readonly IRefreshInstallProgressService _refreshInstallProgressService;

		private EventHandler<ConnectivityChangedEventArgs> _connectivityHandler;
		/// <summary>
		/// Last progress value of a template download, scaled to the range 0 to 0.2 by
		/// Client_DownloadProgressChanged and passed on to the install progress service.
		/// </summary>
		public double percentage;

		/// <summary>
		/// Active application, publication, AI model and content type. Whole new instances replace
		/// it rather than edits, and the repository installers pass its PublicationId with every
		/// bulk insert.
		/// </summary>
		private AppSettingsModel _appSettings = new AppSettingsModel();
		#endregion

		#region Constructor

		/// <summary>
		/// Responsible for this repo.
		/// </summary>
		/// <param name="httpService">IHttpService is responsible for handling Http requests.</param>
		/// <param name="fileManager">IFileManager Interface is responsible for handling file management</param>
		public ContentService(IHttpService httpService, IFileManager fileManager, IContentRepository contentRepository, IAppConfig appConfig, ILocalStorageService localStorage,IConfiguration configuration, IRefreshInstallProgressService refreshInstallProgressService)
		{
			// Both HTTP fields end up pointing at the one injected service.
			_httpClientService = httpService;
			_httpService = _httpClientService;
			_fileManager = fileManager;
			_contentRepository = contentRepository;
			_appConfig = appConfig;
			_configuration = configuration;
			_localStorage = localStorage;
			_refreshInstallProgressService = refreshInstallProgressService;
			// App's own instance never runs InstantiateContentAsync, so it starts from the configured publication.
			_appSettings.PublicationId = configuration.GetValue<string>("PublicationId");
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised with the template id and whether its install succeeded, once a WebClient template
		/// download finishes or fails.
		/// </summary>
		public event Action<string, bool> CompleteRequested;
		/// <summary>
		/// Raised by UpdateDownloads with the id the caller passes; the service itself never
		/// computes it.
		/// </summary>
		public event Action<string> DownloadCompleted;
		public event Action<string> DownloadDeleted;
		public event Action<string> DownloadCancelled;
        /// <summary>
        /// Arguments reach subscribers in the order screen name, article id, issue id, section id,
        /// article title.
        /// </summary>
        public event Action<string, string,string, string, string> ChangeHeader;
        public event Action<string, string, string, string> HandleBookmark;
        /// <summary>
        /// Raised with true at the end of InstantiateContentAsync, and with the caller's value
        /// through UpdateIntialDownloadState.
        /// </summary>
        public event Action<bool> ChangeInitialDownloadDataState;
        public event Action<bool> CallOnboardingVisitCompleted;
        public event Action<bool, bool, string, string> HandleBackButtonForArticlePage;
        public event Action<bool> RefreshHomePageAfterUpdateContent;
        public event Action<string> RefreshHomePageAfterPublicationChange;

		/// <summary>
		/// Every optional argument defaults to an empty string, so callers can send only a screen
		/// name; with no subscriber the call does nothing.
		/// </summary>
		public void UpdateHeader(string screenName, string articleId = "", string issueId = "", string sectionId = "", string articleTitle = "")
		{
			ChangeHeader?.Invoke(screenName, articleId,issueId, sectionId, articleTitle);
        }

        public void UpdateBookmark(string articleId = "", string issueId = "", string sectionId = "", string articleTitle = "")
        {
			HandleBookmark?.Invoke(articleId,issueId, sectionId, articleTitle);
        }

		/// <summary>
		/// Lets other components raise the same event InstantiateContentAsync raises, with any
		/// value.
		/// </summary>
		public void UpdateIntialDownloadState(bool isCompleted)
		{
			ChangeInitialDownloadDataState?.Invoke(isCompleted);
		}
		public void CallOnboardingVisitCompletedCalled(bool isCompleted)
		{
			CallOnboardingVisitCompleted?.Invoke(isCompleted);
		}
		/// <summary>
		/// Widget and article ids default to empty strings when only the visibility flags matter.
		/// </summary>
		public void CallBackButtonForArticlePage(bool isBackVisible, bool isArticle, string widgetId = "", string articleId = "")
		{
            HandleBackButtonForArticlePage?.Invoke(isBackVisible, isArticle,widgetId, articleId);
        }

        public void CallBackRefreshContentAfterUpdateContent(bool forceLoad)
        {
            RefreshHomePageAfterUpdateContent?.Invoke(forceLoad);
        }

        #endregion

        #region Content Loading from API

        /// <summary>
        /// Sets up the app settings and, when the app is empty, downloads the initial content.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> InstantiateContentAsync(bool isAppEmpty = false)
        {
            // Settings come first because GetInitialAppContent branches on
            // _appSettings.ContentType and the installers read _appSettings.PublicationId.
            await InitializeAppSettings();
			
            var getInitialAppContent = await GetInitialAppContent(isAppEmpty);

			// Raised with true whatever the download returned, including the offline false, so
			// listeners learn only that the attempt has ended.
			ChangeInitialDownloadDataState?.Invoke(true);
			return getInitialAppContent;
        }

        /// <summary>
        /// Reloads the app settings from configuration, gets the initial content and, for non stream based content, the updated articles
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UpdateContantV2(bool isAppEmpty = false)
        {
            // Settings are taken straight from configuration here, replacing whatever
            // InitializeAppSettings loaded from local storage for a pin app.
            _appSettings = new AppSettingsModel
            {
                ApplicationId = _configuration.GetValue<string>("ApplicationId"),
                PublicationId = _configuration.GetValue<string>("PublicationId"),
                AIModel = _configuration.GetValue<string>("AIModel"),
                ContentType = _appConfig.GetContentType
            };

           var didGetData = await GetInitialAppContent(isAppEmpty);

            // Every content type except StreamBased also pulls changed articles for downloaded
            // issues and then asks the home page to reload with forceLoad true.
            if (_appSettings.ContentType != ContentTypes.StreamBased)
            {
                await GetUpdatedArticle();
                RefreshHomePageAfterUpdateContent?.Invoke(true);
            }

            // The result is that of the initial content step alone; the outcome of
            // GetUpdatedArticle does not change it.
            return didGetData; 
        }

        /// <summary>
        /// Update already downloaded issues
        /// </summary>
        /// <returns></returns>
        public async Task RefreshDownloadedIssues()
        {
            // Issues are fetched one after another by id from the Domain endpoint and each reply
            // goes through the Content installer; the install results are not collected.
            var lstFolders = await _contentRepository.GetDownloads();
            foreach (var item in lstFolders.Where(x => x.IsDownloaded))
            {
                var getIssueUrl = _configuration.GetValue<string>("Domain") + "api/App/getIssueById/" + item.Id;

                var bytes = await _httpService.GetFileAsync(getIssueUrl);
                await PersistData(bytes, CacheType.Content);
            }

        }

        /// <summary>
        /// Set up main document for the app
        /// </summary>
        /// <returns></returns>
        private async Task InitializeAppSettings()
        {
            // Pin apps keep their chosen publication in local storage under AppSettings; other
            // apps rebuild the settings from configuration on every call.
            if (_configuration.GetValue<bool>("IsPinApp"))
            {
                if (await _localStorage.ContainKeyAsync("AppSettings"))
                {
                    // A stored copy wins over configuration; if it reads back null, empty settings
                    // are used and PublicationId stays unset.
                    var appSettings = await _localStorage.GetItemAsync<AppSettingsModel>("AppSettings");
                    _appSettings = appSettings ?? new AppSettingsModel();
                }
                else
                {
                    // First start of a pin app: settings come from the repository's basic app info
                    // and are stored, so later starts take the branch above. When that info is
                    // null, _appSettings keeps its previous value and nothing is stored.
                    var publicationInfo = await _contentRepository.GetBasicAppInfoAsync();
                    if (publicationInfo != null)
                    {
                        _appSettings = new AppSettingsModel
                        {
                            PublicationId = publicationInfo.RootParentId,
                            ApplicationId = publicationInfo.AppId,
                            AIModel = publicationInfo.AiModel,
                            ContentType = _appConfig.GetContentType
                        };

                        await _localStorage.SetItemAsync("AppSettings", _appSettings);
                    }
                }
            }
            else
            {
                _appSettings = new AppSettingsModel
                {
                    ApplicationId = _configuration.GetValue<string>("ApplicationId"),
                    PublicationId = _configuration.GetValue<string>("PublicationId"), 
                    AIModel = _configuration.GetValue<string>("AIModel"),
                    ContentType = _appConfig.GetContentType
                };
                // Written through UpdateStorageValue, which removes an existing entry before
                // setting the new one.
                await UpdateStorageValue("AppSettings", _appSettings);
            }
        }

        /// <summary>
        /// Get major cache data
        /// </summary>
        /// <param name="isAppEmpty"></param>
        /// <returns></returns>
        private async Task<bool> GetInitialAppContent(bool isAppEmpty = false)
        {
            // Without internet access no request is made and the caller gets false, the same value
            // as a failed download.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return false;
            }

            // The merged publications come only with the structure, so a stream-based app asks for
            // it on every start, with the version it last stored, whether or not the app is empty.
            if (_appSettings.ContentType == ContentTypes.StreamBased)
                await GetAppStrctureCacheV2();

            // When the app already has content nothing more is downloaded here and the call counts
            // as success. Only an empty app pulls the initial pack.
            if (!isAppEmpty)
            {
                return true;
            }

            // A content type other than StreamBased or StructureBased leaves the result false.
            var result = false;           
            if (_appSettings.ContentType == ContentTypes.StreamBased)
            {
                // Stream-based apps start from the major cache of the active publication.
                result = await GetMajorCacheContentAsync(true);
            }
            else if (_appSettings.ContentType == ContentTypes.StructureBased)
            {
                // Structure-based apps start from the full structure cache, fetched without a
                // version date.
                result = await GetAppStrctureCache();
            }

            return result;
        }

        /// <summary>
        /// Sends the stored folder timestamps to the minor cache endpoint and installs the reply
        /// through the Content installer; with checkForNewContentWhenDone it then starts
        /// CheckForNewContent.
        /// </summary>
        public async Task<bool> UpdateContent(bool checkForNewContentWhenDone = false)
        {
            var publicationId = (await _contentRepository.GetBasicAppInfoAsync()).RootParentId;
            var contentIsUpdated = false;

            // An exception from the request or the install ends this block with contentIsUpdated
            // still false, and the method goes on to the new-content check.
            try
            {
                var versions = await _contentRepository.GetFoldersWithTimeStampsByParent();
                // When the repository returns no versions, no request is sent and the result stays
                // false.
                if (versions != null)
                {
                    // The IAppConfig format string takes the active publication id in its first
                    // slot, so settings must be loaded before this call.
                    var url = string.Format(_appConfig.ContentApiMinorCacheDataUrl, _appSettings.PublicationId);
                    var post = string.Empty;

                    if (versions != null)
                    {
                        post = System.Text.Json.JsonSerializer.Serialize(versions);
                    }
                    
                    var bytes = await _httpClientService.GetFileWithPostAsync(url, post);
                    contentIsUpdated = await HandleRetrievedData(bytes, CacheType.Content);
                }
            }
            catch (Exception exception)
            {
            }
            

            if (checkForNewContentWhenDone)
            {
                // Started without waiting: CheckForNewContent is async void, so this method
                // returns before that check ends and the check's exceptions never reach this
                // caller.
                CheckForNewContent();
            }
            
            return contentIsUpdated;
        }

        /// <summary>
        /// Check for new content from the server. This is called after finishing current content update.
        /// </summary>
        public async void CheckForNewContent()
        {
            // The newest folder date is the cut-off sent to the server; without one there is
            // nothing to compare against and no request is made.
            var latestFolderPublishedDate = await _contentRepository.GetDateForLatestFolderByParent();

            if (string.IsNullOrWhiteSpace(latestFolderPublishedDate))
            {
                return;
            }

            // The publication here comes from the repository's basic app info, not from
            // _appSettings.
            var rootParentId = (await _contentRepository.GetBasicAppInfoAsync()).RootParentId;
            var getIssueUrl = "/services/ContentEndpoint/GetNewAppContentPack/" + rootParentId;

            // The date string itself is the POST body, and the reply is installed through the
            // Minor branch.
            var bytes = await _httpClientService.GetFileWithPostAsync(getIssueUrl, latestFolderPublishedDate);

            await HandleRetrievedData(bytes, CacheType.Minor);
        }

        /// <summary>
        /// Asks for articles changed since the last stored version date, one request per parent
        /// publication that has downloads, and installs each reply as Article data.
        /// </summary>
        public async Task<bool> GetUpdatedArticle()
        {
            var didPersistData = false;
            var lstFolders = await _contentRepository.GetDownloads();
            // No downloads means nothing to bring up to date, which counts as success.
            if (lstFolders == null || lstFolders.Count == 0)
                return true;
            // Grouping by ParentId gives one request per publication listing all its downloaded
            // issues. Example: issues A and B under P1 and C under P2 give two requests, with
            // IssueIdList "A,B" and "C".
            var downloadPBasedOnPublication = lstFolders.GroupBy(x => x.ParentId).ToDictionary(g => g.Key, g => g.ToList());
            var lastDownloadedtime = await _contentRepository.GetVersionDateByIdAsync();
            foreach (var item in downloadPBasedOnPublication)
            {
                var uri = _configuration.GetValue<string>("Domain") + "api/App/getUpdatedArticles/" + item.Key;
                // The cut-off is the stored version date moved back one minute, so items changed
                // close to the last download are fetched again.
                var post = JsonSerializer.Serialize(new UpdateRequestModel { Id = item.Key, ContentRecieved = lastDownloadedtime.Value.Subtract(new TimeSpan(0,1,0)), ContentType = CacheType.Structure,IssueIdList = string.Join(",", item.Value.Select(x => x.Id)) });
                var bytes = await _httpService.GetFileWithPostAsync(uri, post);
                // A null reply ends the whole loop with true, so the remaining publications are
                // not requested.
                if (bytes == null)
                    return true;
                // Each pass overwrites the flag, so the method returns the result of the last
                // publication handled.
                didPersistData = await PersistData(bytes, CacheType.Article);
            }
            return didPersistData;
        }

        /// <summary>
        /// A non-empty pin chooses the publication to download in place of
        /// _appSettings.PublicationId; when both are blank nothing is requested and the result is
        /// false.
        /// </summary>
        public async Task<bool> GetMajorCacheContentAsync(bool isDownloadingInitialContent = false, string pin = "")
        {
            if (string.IsNullOrWhiteSpace(pin) && string.IsNullOrWhiteSpace(_appSettings.PublicationId))
            {
                return false;
            }

            var getAppInfoUrl = string.Format(_appConfig.ContentApiMajorCacheDataUrl, string.IsNullOrEmpty(pin) ? _appSettings.PublicationId : pin);

            var bytes = await _httpService.GetFileAsync(getAppInfoUrl);

            return await PersistData(bytes, CacheType.Major);
        }

        public async Task<bool> GetMinorCacheContentAsync(bool isDownloadingInitialContent = false)
        {
            if (string.IsNullOrWhiteSpace(_appSettings.PublicationId))
            {
                return false;
            }

            // The stored cache version goes in the body so the server can send only what changed
            // since then, along with the IsPinApp flag from configuration.
            var cacheDate = await _contentRepository.GetVersionAsync();

            var getAppInfoUrl = string.Format(_appConfig.ContentApiMinorCacheDataUrl, _appSettings.PublicationId);

            var minorCache = new MinorCacheAPIBody { cacheDate = cacheDate, IsPinApp = _configuration.GetValue<bool>("IsPinApp") }; ;

            var bytes = await _httpService.GetFileWithPostAsync(getAppInfoUrl, System.Text.Json.JsonSerializer.Serialize(minorCache));

            return await PersistData(bytes, CacheType.Minor);
        }

        /// <summary>
        /// Refresh Cache in server
        /// </summary>
        /// <returns></returns>
        public async Task<bool> RefreshCache()
        {

            // Settings are reset from configuration first, so every later download in this
            // instance also uses the configured publication.
            _appSettings = new AppSettingsModel
            {
                ApplicationId = _configuration.GetValue<string>("ApplicationId"),
                PublicationId = _configuration.GetValue<string>("PublicationId"),
                AIModel = _configuration.GetValue<string>("AIModel"),
                ContentType = _appConfig.GetContentType
            };
            var getAppInfoUrl = string.Format(_appConfig.ContentApiRefreshCacheDataUrl, _appSettings.PublicationId);

            // Only HTTP 200 counts as success; any other status, other 2xx codes included, gives
            // false.
            var statusCode = await _httpService.Get<HttpStatusCode>(getAppInfoUrl);

            return statusCode == HttpStatusCode.OK;
        }
        /// <summary>
        /// Refresh Cache in server based on the publication Id
        /// </summary>
        /// <param name="publication"></param>
        /// <returns></returns>
        public async Task<bool> RefreshCacheBasedOnPublication(string publication)
        {
            // Same request as RefreshCache for a given publication, leaving _appSettings
            // untouched.
            var getAppInfoUrl = string.Format(_appConfig.ContentApiRefreshCacheDataUrl, publication);

            var statusCode = await _httpService.Get<HttpStatusCode>(getAppInfoUrl);

            return statusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Update major chache based on publication Id
        /// </summary>
        /// <param name="publication"></param>
        /// <returns></returns>
        public async Task<bool> UpdateMajorCacheBasedOnPublication(string publication)
        {
            // The guard checks the active publication, not the argument, so this returns false
            // until settings are loaded; InstallCache then stores the result under
            // _appSettings.PublicationId as well.
            if (string.IsNullOrWhiteSpace(_appSettings.PublicationId))
            {
                return false;
            }

            var getAppInfoUrl = string.Format(_appConfig.ContentApiMajorCacheDataUrl, publication);

            var bytes = await _httpService.GetFileAsync(getAppInfoUrl);

            return await PersistData(bytes, CacheType.Major);
        }

        /// <summary>
        /// Remove all data based on publication ID
        /// </summary>
        /// <param name="publication"></param>
        /// <returns></returns>
        public async Task<bool> RemoveArticleBasedOnPublication(string publication)
        {
            return await _contentRepository.DeleteAllArticleBasedOnPublication(publication);
        }

        /// <summary>
        /// Download Structure cache data from cloud from v2
        /// </summary>
        /// <returns></returns>
        private async Task<bool> GetAppStrctureCacheV2()
        {
            // The configured PublicationId is used directly rather than _appSettings, so a pin
            // app's stored publication does not change this request.
            var publicationId = _configuration.GetValue<string>("PublicationId");
            var getAppInfoUrl = _configuration.GetValue<string>("Domain") + "api/App/getStructureCacheV2/" + publicationId;
            var lastDownloadedtime = await _contentRepository.GetVersionDateByIdAsync();
            // The last version date travels in the body, letting the server reply with structure
            // changes since then; ContentType comes from IAppConfig.
            var content = JsonSerializer.Serialize(new AppStructureRequestModel { Id = publicationId, ContentType = _appConfig.GetContentType, ContentRecieved = lastDownloadedtime });
            var bytes = await _httpService.GetFileWithPostAsync(getAppInfoUrl, content);
            
            return await PersistData(bytes, CacheType.Structure);
        }
        /// <summary>
        /// Download Structure cache data from cloud
        /// </summary>
        /// <returns></returns>
        private async Task<bool> GetAppStrctureCache()
        {
            // Full structure of the active publication, requested with a plain GET and no version
            // date.
            var getAppInfoUrl = _configuration.GetValue<string>("Domain") + "api/App/getStructureCache/" + _appSettings.PublicationId;

            var bytes = await _httpService.GetFileAsync(getAppInfoUrl);
            return await PersistData(bytes, CacheType.Structure);
        }
        /// <summary>
        /// Download ISSUE/ISSUE Content cloud
        /// </summary>
        /// <param name="templateId"></param>
        /// <returns></returns>
        public async Task<bool> GetDownloadIssue(string templateId)
        {

            // Same endpoint RefreshDownloadedIssues uses; the reply is installed through the
            // Content installer.
            var getAppInfoUrl = _configuration.GetValue<string>("Domain") + "api/App/getIssueById/" + templateId;

            var bytes = await _httpService.GetFileAsync(getAppInfoUrl);
            return await PersistData(bytes, CacheType.Content);
        }

        /// <summary>
        /// Starts the download on a new thread and returns at once, so the value returned is the
        /// flag left by the previous completed download; the result of this one arrives through
        /// CompleteRequested.
        /// </summary>
        public async Task<bool> GetDownloadTemplate(string templateId)
        {
            var getAppInfoUrl = new Uri(_configuration.GetValue<string>("Domain") + "api/App/getIssueById/" + templateId);
            // The field keeps the latest template id; each download carries its own id as the
            // WebClient's user state, which its completion reports.
            this.templateId = templateId;

            var thread = new Thread(() =>
            {
                // Each call gets its own WebClient, so overlapping downloads keep separate
                // handlers and user state.
                var webClient = new WebClient();

                webClient.DownloadProgressChanged += Client_DownloadProgressChanged;
                webClient.DownloadDataCompleted += Client_DownloadDataCompleted;
                webClient.DownloadDataAsync(getAppInfoUrl, templateId);
            });
            thread.Start();
            return isDownloadTemplateComplated;
        }

        /// <summary>
        /// Passes the id to DownloadCompleted subscribers; nothing is awaited, so they run
        /// synchronously on the caller's thread.
        /// </summary>
        public async void UpdateDownloads(string id)
        {
            DownloadCompleted?.Invoke(id);
        }
        /// <summary>
        /// Passes the id to DownloadCancelled subscribers synchronously.
        /// </summary>
        public async void UpdateCancelledDownloads(string id)
        {
            DownloadCancelled?.Invoke(id);
        }
        /// <summary>
        /// Passes the id to DownloadDeleted subscribers synchronously.
        /// </summary>
        public async void UpdateDeleteDownloads(string id)
        {
            DownloadDeleted?.Invoke(id);
        }
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Progress is reported as a share of 0.2 rather than of 1. Example: 5,000,000 of
            // 10,000,000 bytes gives 0.5 * 0.2 = 0.1.
            double bytesIn = double.Parse(e.BytesReceived.ToString());
            double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
            percentage = bytesIn / totalBytes * 0.2;
            _refreshInstallProgressService.CallRequestRefresh(percentage);
        }

        protected string templateId = string.Empty;
        /// <summary>
        /// Result of the most recent template install, written in Client_DownloadDataCompleted and
        /// read back by GetDownloadTemplate.
        /// </summary>
        public bool isDownloadTemplateComplated = false;
        private async void Client_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            var templateId = (string)e.UserState;
            // A download error reports failure for this id and skips the install.
            if (!string.IsNullOrEmpty(e.Error?.Message))
            {
                CompleteRequested?.Invoke(templateId, false);
                return;
            }
                

            var bytes = e.Result;
            // The stored bytes go through the same extract and install path as a Content download.
            // The flag reads false when the zip holds nothing or its install fails, and the
            // completion reports it.
            isDownloadTemplateComplated = await PersistData(bytes, CacheType.Content);
            CompleteRequested?.Invoke(templateId, isDownloadTemplateComplated);
        }


        #endregion

        #region Helpers

        /// <summary>
        /// Entry point for most downloads here; UpdateContent and CheckForNewContent call
        /// HandleRetrievedData directly instead.
        /// </summary>
        private async Task<bool> PersistData(byte[] contentFile, CacheType appContentInstallType)
        {
            return await HandleRetrievedData(contentFile, appContentInstallType);
        }

        private async Task<bool> HandleRetrievedData(byte[] contentFile, CacheType appContentInstallType)
        {
            // An empty extraction means the pack holds nothing to install, so false comes back
            // before any parsing.
            var extractedFile = _fileManager.ExtractZipFile(contentFile);

            if (extractedFile.Length == 0)
            {
                return false;
            }

            // Major and Minor share one installer, and InstallCache chooses by the CacheType
            // inside the payload, not by this argument. An unknown type throws. A failed install
            // returns false.
            bool installed;
            switch (appContentInstallType)
            {
                case CacheType.Major:
                    installed = await InstallCache(extractedFile);
                    break;
                case CacheType.Minor:
                    installed = await InstallCache(extractedFile);
                    break;
                case CacheType.Structure:
                    installed = await InstallCacheStructure(extractedFile);
                    break;
                case CacheType.Content:
                    installed = await InstallCacheContent(extractedFile);
                    break;
                case CacheType.Article:
                    installed = await InstallArticleContent(extractedFile);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(appContentInstallType), appContentInstallType, null);
            }

            return installed;
        }

        /// <summary>
        /// Deserializes the text of the extracted pack as a cache model and hands it to the major
        /// or the minor bulk insert.
        /// </summary>
        private async Task<bool> InstallCache(byte[] extractedFile)
        {
            var retrievedData = JsonSerializer.Deserialize<CacheModel>(_fileManager.ReadTextFromBytes(extractedFile));

            // The payload's own CacheType chooses the bulk insert, whichever CacheType the caller
            // passed.
            if (retrievedData.CacheType == CacheType.Major)
            {
                // The last argument is true only when the configured content type is StreamBased;
                // minor installs below always pass true.
                return await _contentRepository.BulkInsertUpdateMajorCache(retrievedData, _appSettings.PublicationId, _appConfig.GetContentType == ContentTypes.StreamBased);
            }
            else
            {
                return await _contentRepository.BulkInsertUpdateMinorCache(retrievedData, _appSettings.PublicationId,true);
            }
        }
        /// <summary>
        /// Parses the structure pack and, when UseStaticHomeWidget is on, changes its widgets
        /// before writing it to the repository.
        /// </summary>
        private async Task<bool> InstallCacheStructure(byte[] extractedFile)
        {
            var getTextContent = _fileManager.ReadTextFromBytes(extractedFile);
            var cache = JsonSerializer.Deserialize<AppStructureModel>(getTextContent);

            if (_appConfig.GetConfigurationValue<bool>("UseStaticHomeWidget") && cache.Widgets != null)
            {
                // With the static home widget setting on, every incoming widget gets SkipIssues 1.
                cache.Widgets.ForEach(x => x.SkipIssues = 1);
                var lstWidgets = await _contentRepository.GetAllWidgetsList();
                // The two fixed widgets are added only while no stored widget has type
                // TopStoryViewModel, so a later structure install does not add them again.
                if (!lstWidgets.Any(x => x.WidgetType == "TopStoryViewModel"))
                {
					// Fixed top-story widget with Take 1 and Order 3; its style and property JSON
					// strings are stored as given.
					cache.Widgets.Add(new WidgetModel()
					{
                        Id = Guid.NewGuid(),
						ParentId = Guid.Parse("366d49e4-e8db-476a-b739-9168578bd452"),
						WidgetType = "TopStoryViewModel",
                        ComponentStyles = "[{\"backgroundColor\":\"#fff\",\"color\":\"\",\"fontSize\":\"\",\"fontFamily\":\"\",\"fontWeight\":\"\",\"fontStyle\":\"\",\"textDecoration\":\"\",\"margin\":\"2px 0px 0px 0px\",\"height\":\"\",\"textAlign\":\"\",\"padding\":\"\",\"width\":\"\",\"borderColor\":\"\",\"borderRadius\":\"0px\",\"borderWidth\":\"\",\"boxShadow\":\"0px 0px 0px 0px rgba(0,0,0,1)\",\"minHeight\":\"\",\"backgroundImage\":\"\",\"isVisible\":false,\"label\":\"\",\"radius\":null},{\"backgroundColor\":\"\",\"color\":\"\",\"fontSize\":\"\",\"fontFamily\":\"\",\"fontWeight\":\"\",\"fontStyle\":\"\",\"textDecoration\":\"\",\"margin\":\"6px 0px 0px 0px\",\"height\":\"450px\",\"textAlign\":\"\",\"padding\":\"\",\"width\":\"\",\"borderColor\":\"\",\"borderRadius\":\"0px\",\"borderWidth\":\"\",\"boxShadow\":\"\",\"minHeight\":\"\",\"backgroundImage\":\"\",\"isVisible\":false,\"label\":\"\",\"radius\":null},{\"backgroundColor\":\"transparent\",\"color\":\"#000000\",\"fontSize\":\"16px\",\"fontFamily\":\"''Open Sans'', sans-serif\",\"fontWeight\":\"bold\",\"fontStyle\":\"unset\",\"textDecoration\":\"unset\",\"margin\":\"\",\"height\":\"\",\"textAlign\":\"left\",\"padding\":\"10px 0px 0px 0px\",\"width\":\"\",\"borderColor\":\"\",\"borderRadius\":\"\",\"borderWidth\":\"\",\"boxShadow\":\"\",\"minHeight\":\"\",\"backgroundImage\":\"\",\"isVisible\":true,\"label\":\"\",\"radius\":null},{\"backgroundColor\":\"transparent\",\"color\":\"#000000\",\"fontSize\":\"14px\",\"fontFamily\":\"''Open Sans'', sans-serif\",\"fontWeight\":\"unset\",\"fontStyle\":\"unset\",\"textDecoration\":\"unset\",\"margin\":\"\",\"height\":\"\",\"textAlign\":\"left\",\"margin\":\"0px 0px 10px 0px\",\"width\":\"\",\"borderColor\":\"\",\"borderRadius\":\"\",\"borderWidth\":\"\",\"boxShadow\":\"\",\"minHeight\":\"\",\"backgroundImage\":\"\",\"isVisible\":true,\"label\":\"\",\"radius\":null},{\"backgroundColor\":\"transparent\",\"color\":\"#000000\",\"fontSize\":\"14px\",\"fontFamily\":\"Arial, Helvetica, sans-serif\",\"fontWeight\":\"unset\",\"fontStyle\":\"unset\",\"textDecoration\":\"unset\",\"margin\":\"\",\"height\":\"\",\"textAlign\":\"left\",\"padding\":\"0px\",\"width\":\"\",\"borderColor\":\"\",\"borderRadius\":\"\",\"borderWidth\":\"\",\"boxShadow\":\"\",\"minHeight\":\"\",\"backgroundImage\":\"\",\"isVisible\":false,\"label\":\"\",\"radius\":null}]",
                        WidgetStyle = "{\"backgroundColor\":\"transparent\",\"color\":\"\",\"fontSize\":\"\",\"fontFamily\":\"\",\"fontWeight\":\"\",\"fontStyle\":\"\",\"textDecoration\":\"\",\"margin\":\"\",\"height\":\"\",\"textAlign\":\"\",\"padding\":\"6px 6px 0px 6px\",\"width\":\"\",\"borderColor\":\"\",\"borderRadius\":\"\",\"borderWidth\":\"\",\"boxShadow\":\"\",\"minHeight\":\"\",\"backgroundImage\":\"none\",\"isVisible\":false,\"label\":null,\"radius\":null}",
                        GeneralProperties = "{\"skipIssues\":0,\"skipSections\":0,\"skipArticles\":0,\"visibleItems\":9,\"itemsPerRow\":3,\"htmlBody\":\"\",\"isActive\":false,\"label\":\"\",\"text\":\"\",\"prioritizeArticle\":false,\"ImagePosition\":null,\"link\":null,\"src\":null,\"linkedPublicationId\":null,\"linkedTo\":\"\",\"radius\":null,\"ButtonText\":null,\"ButtonLink\":null,\"tagQuery\":{\"selected\":false,\"query\":[{\"tagId\":\"dae3a7ef-dcef-4c94-8269-e5ee07828dc1\",\"tagName\":null,\"operation\":\"exclude\"}]},\"ignoreSections\":false,\"isVideo\":false,\"contentFlow\":null}", 
                        Take = 1,
                        Order = 3
					});
					// Fixed carousel widget with Take 10 and Order 2; its Filter is a query
					// fragment on a.ParentId and its JSON strings are stored as given.
					cache.Widgets.Add(new WidgetModel()
					{
                        Id = Guid.NewGuid(), 
                        WidgetType = "AppArticleCarouselViewModel",
						ParentId = Guid.Parse("49a54485-4041-42ba-b034-250484be6b61"),
						Filter = "a.ParentId in ('f93f3056-4d19-4fa4-a890-45c53af93bc1')",
						ComponentStyles = "[{\"backgroundColor\":\"#e4f5ff\",\"color\":\"\",\"fontSize\":\"\",\"fontFamily\":\"''Open Sans'', sans-serif\",\"fontWeight\":\"\",\"fontStyle\":\"\",\"textDecoration\":\"\",\"margin\":\"2px 0px 0px 0px\",\"height\":\"\",\"textAlign\":\"\",\"padding\":\"\",\"width\":\"\",\"borderColor\":\"\",\"borderRadius\":\"0px\",\"borderWidth\":\"\",\"boxShadow\":\"0px 0px 0px 0px rgba(0,0,0,1)\",\"minHeight\":\"\",\"backgroundImage\":\"\",\"isVisible\":false,\"label\":\"Insight Blogs\",\"radius\":null},{\"backgroundColor\":\"#e4f5ff !important\",\"color\":\"\",\"fontSize\":\"\",\"fontFamily\":\"\",\"fontWeight\":\"\",\"fontStyle\":\"\",\"textDecoration\":\"\",\"margin\":\"6px 0px 0px 0px\",\"height\":\"\",\"textAlign\":\"\",\"padding\":\"\",\"width\":\"\",\"borderColor\":\"\",\"borderRadius\":\"0px\",\"borderWidth\":\"\",\"boxShadow\":\"\",\"minHeight\":\"\",\"backgroundImage\":\"\",\"isVisible\":false,\"label\":\"\",\"radius\":null},{\"backgroundColor\":\"transparent\",\"color\":\"#000000\",\"fontSize\":\"16px\",\"fontFamily\":\"''Open Sans'', sans-serif\",\"fontWeight\":\"bold\",\"fontStyle\":\"unset\",\"textDecoration\":\"unset\",\"margin\":\"\",\"height\":\"\",\"textAlign\":\"left\",\"padding\":\"10px 0px 0px 0px\",\"width\":\"\",\"borderColor\":\"\",\"borderRadius\":\"\",\"borderWidth\":\"\",\"boxShadow\":\"\",\"minHeight\":\"\",\"backgroundImage\":\"\",\"isVisible\":true,\"label\":\"\",\"radius\":null},{\"backgroundColor\":\"transparent\",\"color\":\"#000000\",\"fontSize\":\"14px\",\"fontFamily\":\"''Open Sans'', sans-serif\",\"fontWeight\":\"unset\",\"fontStyle\":\"unset\",\"textDecoration\":\"unset\",\"margin\":\"\",\"height\":\"\",\"textAlign\":\"left\",\"padding\":\"0px 0px 10px 0px\",\"width\":\"\",\"borderColor\":\"\",\"borderRadius\":\"\",\"borderWidth\":\"\",\"boxShadow\":\"\",\"minHeight\":\"\",\"backgroundImage\":\"\",\"isVisible\":true,\"label\":\"\",\"radius\":null},{\"backgroundColor\":\"transparent\",\"color\":\"#000000\",\"fontSize\":\"14px\",\"fontFamily\":\"Arial, Helvetica, sans-serif\",\"fontWeight\":\"unset\",\"fontStyle\":\"unset\",\"textDecoration\":\"unset\",\"margin\":\"\",\"height\":\"\",\"textAlign\":\"left\",\"padding\":\"0px\",\"width\":\"\",\"borderColor\":\"\",\"borderRadius\":\"\",\"borderWidth\":\"\",\"boxShadow\":\"\",\"minHeight\":\"\",\"backgroundImage\":\"\",\"isVisible\":false,\"label\":\"\",\"radius\":null}]",
                        WidgetStyle = "{\"backgroundColor\":\"#e4f5ff\",\"color\":\"\",\"fontSize\":\"\",\"fontFamily\":\"\",\"fontWeight\":\"\",\"fontStyle\":\"\",\"textDecoration\":\"\",\"margin\":\"\",\"height\":\"\",\"textAlign\":\"\",\"padding\":\"6px 6px 0px 6px\",\"width\":\"\",\"borderColor\":\"\",\"borderRadius\":\"\",\"borderWidth\":\"\",\"boxShadow\":\"\",\"minHeight\":\"\",\"backgroundImage\":\"none\",\"isVisible\":false,\"label\":null,\"radius\":null}",
						GeneralProperties = "{\"skipIssues\":0,\"skipSections\":0,\"skipArticles\":0,\"visibleItems\":9,\"itemsPerRow\":3,\"htmlBody\":\"\",\"isActive\":false,\"label\":\"\",\"text\":\"\",\"prioritizeArticle\":false,\"ImagePosition\":null,\"link\":null,\"src\":null,\"linkedPublicationId\":null,\"linkedTo\":\"\",\"radius\":null,\"ButtonText\":null,\"ButtonLink\":null,\"tagQuery\":{\"selected\":false,\"query\":[{\"tagId\":\"dae3a7ef-dcef-4c94-8269-e5ee07828dc1\",\"tagName\":null,\"operation\":\"exclude\"}]},\"ignoreSections\":false,\"isVideo\":false,\"contentFlow\":null}",
                        Take = 10,
						Order = 2
					});
				}
            }

			// Written under the active publication id with the last flag set to true.
			return await _contentRepository.BulkInsertUpdateStructureCache(cache, _appSettings.PublicationId,true);
		}

        private async Task<bool> InstallCacheContent(byte[] extractedFile)
        {
            var retrievedData = JsonSerializer.Deserialize<IssuePacketModel>(_fileManager.ReadTextFromBytes(extractedFile));

            // Image saving starts without being awaited, so the insert below runs while images
            // download and image errors do not change the result.
            SaveArticleContentImage(retrievedData.Articles);
            
            return await _contentRepository.BulkInsertUpdateContentCache(retrievedData, _appSettings.PublicationId,true);
        }

        private async Task<bool> InstallArticleContent(byte[] extractedFile)
        {
            var retrievedData = JsonSerializer.Deserialize<UpdateArticleModel>(_fileManager.ReadTextFromBytes(extractedFile));

            // A null parse counts as success with nothing written.
            if (retrievedData == null)
            {
                return true;
            }
            
            return await _contentRepository.BulkInsertUpdateArticleCache(retrievedData, _appSettings.PublicationId,true);
        }
        
        /// <summary>
        /// Parses each article's HTML with HtmlAgilityPack, finds every img tag and saves its image
        /// into app data, one image at a time.
        /// </summary>
        public async Task SaveArticleContentImage(IEnumerable<ArticleModel> items)
        {
            // An exception on any article or image ends the whole loop here, and the images not
            // reached yet are not saved.
            try
            {
                foreach (var item in items)
                {
                    HtmlDocument htmlDoc = new HtmlDocument();
                    htmlDoc.LoadHtml(item.Content);
                    // SelectNodes returns null rather than an empty collection when nothing
                    // matches, which the next check handles.
                    HtmlNodeCollection imageTags = htmlDoc.DocumentNode.SelectNodes("//img");

                    if (imageTags != null)
                    {
                        foreach (HtmlNode imgTag in imageTags)
                        {
                            string imgUrl = imgTag.Attributes["src"].Value;
                            // A src that does not start with one of the listed hosts is treated as
                            // relative and given the content hub address (Domain) as a prefix.
                            if ((!imgUrl.Contains("https://imagestore.example")) && (!imgUrl.Contains("https://app.publisher.example/")) && (!imgUrl.Contains("https://admin.publisher.example/")) && (!imgUrl.Contains("https://cms.partner.example/")) && (!imgUrl.Contains("https://static.newsfeed.example/")))
                            {
                                // Example: a src of "/media/a.jpg" becomes ReptileCMSDomain
                                // followed by "/media/a.jpg".
                                imgUrl = _appConfig.ReptileCMSDomain + imgUrl;
                            }

                            await SaveImageToAppDataAsync(imgUrl);

                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
            }
            
        }
        
        /// <summary>
        /// Files are keyed by file name alone, so two URLs ending in the same name share one file
        /// and the second is skipped as present. Example: .../a/logo.png and .../b/logo.png both
        /// map to logo.png.
        /// </summary>
        public async Task SaveImageToAppDataAsync(string imageUrl)
        {
            // Get the app data directory
            string appDataDirectory = Microsoft.Maui.Storage.FileSystem.AppDataDirectory;

            // Create the file path
            string filePath = Path.Combine(appDataDirectory, Path.GetFileName(new Uri(imageUrl).LocalPath));

            // Check if the file already exists
            if (File.Exists(filePath))
            {
                // A file already on disk is reused and no request is made.
                return;
            }

            // Download the image data from the URL
            var imageData = await _httpService.GetByteAsync(imageUrl);

            // A null download writes nothing, and the next call tries that image again.
            if (imageData == null)
            {
                return;
            }
            // Save the image to the app data directory
            await File.WriteAllBytesAsync(filePath, imageData);
        }

        #endregion

        #region External auth

        /// <summary>
        /// Passes the caller's URL and object straight to IHttpService.PostAsync; no domain or
        /// settings are added here.
        /// </summary>
        public async Task<AuthResponse> AuthUser(string URL, object jsonObject)
        {
            return await _httpService.PostAsync<AuthResponse>(URL, jsonObject);
        }

		/// <summary>
		/// Same pass-through as AuthUser, with a boolean response.
		/// </summary>
		public async Task<bool> SendEmail(string URL, object model)
		{
			return await _httpService.PostAsync<bool>(URL, model);
        }

        /// <summary>
        /// The form pairs go to PostSOAPAsync unchanged with the caller's URL.
        /// </summary>
        public async Task<AuthSOAPResponse> AuthSOAPUser(string url, IEnumerable<KeyValuePair<string, string>> keyValuePairs)
        {
            return await _httpService.PostSOAPAsync<AuthSOAPResponse> (url, keyValuePairs);
        }

        /// <summary>
        /// Pass-through POST of the status request to the caller's URL.
        /// </summary>
        public async Task<UserStatusResponse> CheckUserStatus(string URL, UserStatusRequest jsonObject)
        {
            return await _httpService.PostAsync<UserStatusResponse>(URL, jsonObject);
        }

        /// <summary>
        /// Same SOAP pass-through as AuthSOAPUser, with a permissions response.
        /// </summary>
        public async Task<AccessPermissionResponse> GetUserPermissions(string url, IEnumerable<KeyValuePair<string, string>> keyValuePairs)
        {
            return await _httpService.PostSOAPAsync<AccessPermissionResponse>(url, keyValuePairs);
        }

        #endregion

        #region Helpers
        /// <summary>
        /// UpdateStorageValue 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private async Task UpdateStorageValue(string key, object value)
        {
            // Any existing value is removed before the new one is written.
            if (await _localStorage.ContainKeyAsync(key))
            {
                await _localStorage.RemoveItemAsync(key);
            }
            await _localStorage.SetItemAsync(key, value);

        }
        #endregion

        #region Permissions

        /// <summary>
        /// Passes the string on as given to RefreshHomePageAfterPublicationChange subscribers.
        /// </summary>
        public void CallRefreshHomePageAfterPublicationChange(string forceLoad)
        {
            RefreshHomePageAfterPublicationChange?.Invoke(forceLoad);
        }
        /// <summary>
        /// Grants access when the publication's name, reduced by CreateAbbreviation, is one entry
        /// of the current user's comma-separated permission list.
        /// </summary>
        public async Task<bool> ValidatePermission(string publicationId)
        {
            bool isAuthenticated = false;
            // With NeedPermissionValidation off, every publication is allowed without reading the
            // user.
            if (!_appConfig.GetConfigurationValue<bool>("NeedPermissionValidation"))
            {
               return true;
            }
			var currentUser = await _contentRepository.GetCurrentUser();
			// A missing user or an empty permission list leaves the result false.
			if (currentUser != null && !string.IsNullOrEmpty(currentUser.PermissionLists))
			{
				// The name comes from the merged publication when it is found, otherwise from
				// publicationName in the stored Settings JSON.
				var publicationIn = await _contentRepository.GetMergedPublicationAsync(publicationId);
				var publicationName = "";
				if (publicationIn != null)
				{
					publicationName = publicationIn.Name;
				}
				else
				{
					var settings = await _contentRepository.GetSettingsForKeyAsync("Settings");
					if (!string.IsNullOrEmpty(settings))
					{
						var settingsObj = System.Text.Json.JsonSerializer.Deserialize<Root>(settings);
						publicationName = settingsObj.configuration.publicationName;
					}
				}
				// The abbreviation must be one entry of the comma-separated list; an empty name
				// gives an empty abbreviation, which is never granted.
				var abbreviation = CreateAbbreviation(publicationName);
				// Example: "Daily Trade News" gives DTN, granted for the list "ABC,DTN"; entries
				// are not trimmed, so "ABC, DTN" would not match.
				isAuthenticated = abbreviation != "" && currentUser.PermissionLists.Split(',').Contains(abbreviation);
			}

			return isAuthenticated;
        }
        /// <summary>
        /// Example: "Rock &amp; Roll Weekly 7" keeps only letters and spaces, splits into Rock,
        /// Roll, Weekly and gives RRW; a word made only of digits or symbols drops out.
        /// </summary>
        private static string CreateAbbreviation(string fullName)
        {
            // Exclude special characters and split the name into words
            string[] words = Regex.Replace(fullName, @"[^a-zA-Z\s]", "").Split(' ', StringSplitOptions.RemoveEmptyEntries);

            // Take the first letter of each word and join them together
            return string.Concat(words.Select(word => word[0])).ToUpper();
        }

        #endregion
    }
}
