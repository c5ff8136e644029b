using Microsoft.Extensions.Configuration;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Core.Services.Logic
{
    /// <summary>
    /// Provides access to application configuration settings, including endpoints, theme colors, icons, UI flags, and design options.
    /// </summary>
    /// <remarks>Use this class to centrally retrieve configuration values needed throughout the application.
    /// It abstracts dependency on IConfiguration and offers strongly-typed properties for common settings. All properties
    /// are read-only and reflect the current configuration state. This class is suitable for scenarios such as dependency
    /// injection in service or UI layers where configuration needs to be consistently accessed and injected.</remarks>
    public class AppConfig : IAppConfig
    {
        /// <summary>
        /// All reads go through this configuration on every access, so a reloaded configuration
        /// source is reflected without recreating this object.
        /// </summary>
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the AppConfig class using the specified application configuration.
        /// </summary>
        /// <param name="configuration">The configuration source that provides application settings at runtime.</param>
        public AppConfig(IConfiguration configuration)
        {
            // The configuration is stored as given; every property below dereferences it, so a
            // null here only fails on first property access.
            _configuration = configuration;
        }

        /// <summary>
        /// Gets the current domain value from the application's configuration settings.
        /// </summary>
        /// <returns>A string containing the domain value if configured; otherwise, null.</returns>
        private string GetCurrentDomain()
        {
            // The null-forgiving operator only silences the compiler; if "Domain" is absent this
            // returns null and the URL properties below start with an empty string.
            return _configuration.GetValue<string>("Domain")!;
        }

        /// <summary>
        /// Gets a value indicating whether the thumbnail navigation feature is enabled.
        /// </summary>
        bool IAppConfig.GetCurrentThumbNav => _configuration.GetValue<bool>("IsThumbNav");


        #region UrlProperties

        /// <summary>
        /// Gets the URL used to retrieve major cache content for the application from the content API.
        /// </summary>
        public string ContentApiMajorCacheDataUrl => GetCurrentDomain() + "api/app/getMajorCacheContentV3/{0}";

        /// <summary>
        /// Gets the URL used to trigger a refresh of the major cached content data.
        /// </summary>
        public string ContentApiRefreshCacheDataUrl => GetCurrentDomain() + "api/app/rebuildMajorCacheContentV3/{0}";

        /// <summary>
        /// Gets the URL used to retrieve minor cached content from the content API.
        /// </summary>
        public string ContentApiMinorCacheDataUrl => GetCurrentDomain() + "api/app/getMinorCacheContentV3/{0}";

        /// <summary>
        /// Gets the URL used to retrieve application layouts for the specified publication.
        /// </summary>
        public string ContentApiAppLayoutUrl => GetCurrentDomain() + "api/layout/getapplayoutsbypublicationidasync/{0}";

        /// <summary>
        /// Gets the URL endpoint used to retrieve application information by PIN for the configured domain.
        /// </summary>
        public string ContentApiAppInfoByPinUrl => GetCurrentDomain() + "api/app/getByPin/{0}";

        /// <summary>
        /// Gets the URL used to retrieve content as a zip file for a specified folder ID.
        /// </summary>
        public string ContentGetContentZipByFolderIdURL => GetCurrentDomain() + "api/ContentEntity/getContentZipByFolderId/{0}";
        #endregion UrlProperties

        #region ControlsVisibility

        /// <summary>
        /// Gets the base domain URL for the ReptileCMS application, as configured in the current deployment.
        /// </summary>
        public string ReptileCMSDomain => GetCurrentDomain();

        /// <summary>
        /// Gets a value indicating whether the application is configured as a "Pin App", which alters certain UI or content flows.
        /// </summary>
        public bool IsPinApp => _configuration.GetValue<bool>("IsPinApp");

        /// <summary>
        /// Gets the unique identifier for the current publication from the application's configuration settings.
        /// </summary>
        public string PublicationId => _configuration.GetValue<string>("PublicationId")!;

        /// <summary>
        /// Gets the path or URL to the logo image displayed in the header of the flyout menu.
        /// </summary>
        public string FlyoutMenuHeaderLogo => _configuration.GetValue<string>("FlyoutMenuHeaderLogo")!;

        /// <summary>
        /// Gets the file path or resource identifier for the download icon used by flyout menus.
        /// </summary>
        public string DownloadIcon => _configuration.GetValue<string>("DownloadIcon")!;

        /// <summary>
        /// Gets the URL or file path for the up arrow icon used in flyout menus.
        /// </summary>
        public string ArrowUpIcon => _configuration.GetValue<string>("ArrowUpIcon")!;

        /// <summary>
        /// Gets the URL or file path for the down arrow icon used in the application's UI.
        /// </summary>
        public string ArrowDownIcon => _configuration.GetValue<string>("ArrowDownIcon")!;

        /// <summary>
        /// Gets the URL or file path for the home icon used in the application's UI.
        /// </summary>
        public string HomeIcon => _configuration.GetValue<string>("HomeIcon")!;

        /// <summary>
        /// Gets the file path or URL to the help icon used in the flyout menu UI.
        /// </summary>
        public string HelpIcon => _configuration.GetValue<string>("HelpIcon")!;

        /// <summary>
        /// Gets the URL or file path to the settings icon used in the flyout menu UI.
        /// </summary>
        public string SettingsIcon => _configuration.GetValue<string>("SettingsIcon")!;

        /// <summary>
        /// Gets the URL or file path for the search icon used in the flyout menu UI.
        /// </summary>
        public string SearchIcon => _configuration.GetValue<string>("SearchIcon")!;

        /// <summary>
        /// Gets the URL or file path for the bookmark icon used in the flyout menu.
        /// </summary>
        public string BookmarkIcon => _configuration.GetValue<string>("BookmarkIcon")!;

        /// <summary>
        /// Gets the URL or file path for the close icon used in the flyout menu UI.
        /// </summary>
        public string CloseIcon => _configuration.GetValue<string>("CloseIcon")!;

        /// <summary>
        /// Gets the primary color used for the application's theme, as specified in the configuration.
        /// </summary>
        public string AppThemePrimaryColor => _configuration.GetValue<string>("AppPrimaryColor")!;

        /// <summary>
        /// Gets the background color configured for the flyout menu header.
        /// </summary>
        public string FlyoutMenuHeaderBgColor => _configuration.GetValue<string>("FlyoutMenuHeaderBgColor")!;

        /// <summary>
        /// Gets the font color configured for the flyout menu UI.
        /// </summary>
        public string FlyoutMenuFontColor => _configuration.GetValue<string>("FlyoutMenuFontColor")!;

        /// <summary>
        /// Gets the font color used for submenu items in the flyout menu section.
        /// </summary>
        public string FlyoutSectionSubMenuFontColor => _configuration.GetValue<string>("FlyoutSectionSubMenuFontColor")!;

        /// <summary>
        /// Gets the background color configured for the flyout menu.
        /// </summary>
        public string FlyoutMenuBgColor => _configuration.GetValue<string>("FlyoutMenuBgColor")!;

        /// <summary>
        /// Gets the background color used for the thumbnail navigation bar.
        /// </summary>
        public string ThumbNavBgColor => _configuration.GetValue<string>("ThumbNavBgColor")!;

        /// <summary>
        /// Gets the border color for buttons, as specified in the configuration.
        /// </summary>
        public string ButtonBorderColor => _configuration.GetValue<string>("ButtonBorderColor")!;

        /// <summary>
        /// Gets the font color for button labels as specified in the configuration.
        /// </summary>
        public string ButtonFontColor => _configuration.GetValue<string>("ButtonFontColor")!;

        /// <summary>
        /// Gets the background color configured for buttons in the user interface.
        /// </summary>
        public string ButtonBgColor => _configuration.GetValue<string>("ButtonBgColor")!;

        /// <summary>
        /// Gets the background color of the header section from the configuration settings.
        /// </summary>
        public string HeaderBgColor => _configuration.GetValue<string>("HeaderBgColor")!;

        /// <summary>
        /// Gets the font color of the header from the configuration.
        /// </summary>
        public string HeaderFontColor => _configuration.GetValue<string>("HeaderFontColor")!;

        /// <summary>
        /// Gets the primary color used for the application's theme, as defined in the configuration.
        /// </summary>
        public string AppThemeColor => _configuration.GetValue<string>("AppThemeColor")!;

        /// <summary>
        /// Gets the font color specified for the application's theme from the configuration settings.
        /// </summary>
        public string AppThemeFontColor => _configuration.GetValue<string>("AppThemeFontColor")!;

        /// <summary>
        /// Gets the current content type for the application, as defined in its configuration.
        /// </summary>
        public ContentTypes GetContentType
        {
            // Enum.TryParse's result is ignored: a missing, misspelled or non-matching
            // "ContentType" value silently yields default(ContentTypes), the member with value 0.
            get
            {
                // Parsing is case-sensitive here, so "article" will not match a member named
                // "Article".
                Enum.TryParse(_configuration.GetValue<string>("ContentType"), out ContentTypes result);
                // Callers cannot tell a configured zero-valued member from a failed parse.
                return result;
            }
        }

        /// <summary>
        /// Gets the configuration value for section item background colors as a string.
        /// </summary>
        public string SectionItemBgColors => _configuration.GetValue<string>("SectionItemBgColors")!;

        /// <summary>
        /// Gets the current application design configuration value.
        /// </summary>
        public object AppDesign => _configuration.GetValue<object>("AppDesign")!;

        /// <summary>
        /// Retrieves a configuration value of the specified type for the given key from the application's configuration source.
        /// </summary>
        /// <remarks>Ensure that the key exists in the configuration and that the value can be converted to
        /// the specified type. If the key is missing, the return value will be the default for
        /// type T. Use appropriate error handling or validation as needed when working with configuration data.</remarks>
        /// <typeparam name="T">The type to which the configuration value should be converted. Must be a type that can be bound from the
        /// configuration system.</typeparam>
        /// <param name="key">The configuration key whose value is to be retrieved. Cannot be null or empty.</param>
        /// <returns>The configuration value converted to type T if found; otherwise, the default value for type T.</returns>
        public T GetConfigurationValue<T>(string key)
        {
            // For a missing key this returns default(T) (null for reference types, 0 or false for
            // value types) despite the null-forgiving operator; an unconvertible value throws.
            return _configuration.GetValue<T>(key)!;
        }

        /// <summary>
        /// Gets a value indicating whether the user profile icon should be displayed.
        /// </summary>
        public bool GetProfileIconState => _configuration.GetValue<bool>("ShowProfileIcon");

        /// <summary>
        /// Gets a value indicating whether login subscription features are enabled.
        /// </summary>
        public bool GetLoginSubscriptionState => _configuration.GetValue<bool>("IsLoginSubscription");

        /// <summary>
        /// Gets a value indicating whether login authentication is required to access the application.
        /// </summary>
        public bool LoginRequire => _configuration.GetValue<bool>("HasAuthentication");

        /// <summary>
        /// Gets a value indicating whether the thumbnail navigation bar should be displayed on the home screen.
        /// </summary>
        public bool IsThumbNavOnHomeScreen => _configuration.GetValue<bool>("IsThumbNavOnHomeScreen");

        /// <summary>
        /// Gets a value indicating whether the back navigation option should be shown on the article page.
        /// </summary>
        public bool IsBackOptionOnArticlePage => _configuration.GetValue<bool>("BackOptionOnArticlePage");

        /// <summary>
        /// Gets a value indicating whether the close header is displayed within the application's UI.
        /// </summary>
        public bool ShowCloseHeader => _configuration.GetValue<bool>("ShowCloseHeader");

        /// <summary>
        /// Gets a value indicating whether the homepage is configured to use a tabbed navigation layout.
        /// </summary>
        public bool IsTabbedHomePage => _configuration.GetValue<bool>("TabbedHomePage");

        /// <summary>
        /// Gets a value indicating whether bookmarking functionality is available in the application's configuration.
        /// </summary>
        /// <returns>true if bookmarking is enabled in the current configuration; otherwise, false.</returns>
        public bool IsBookmarkAvailable => _configuration.GetValue<bool>("HasBookmark");

        /// <summary>
        /// Gets a value indicating whether the application is configured to use the dark theme.
        /// </summary>
        public bool IsDarkTheme => _configuration.GetValue<bool>("HasDarkTheme");

        /// <summary>
        /// Gets a value indicating whether the flyout menu should be displayed in the application's interface.
        /// </summary>
        public bool ShowFlyoutMenu => _configuration.GetValue<bool>("ShowFlyoutMenu");

        /// <summary>
        /// Gets a value indicating whether contact support details are shown on the settings page.
        /// </summary>
        public bool IsContactSupportDetailsOnSettingsPage => _configuration.GetValue<bool>("ContactSupportDetailsOnSettingsPage");

        /// <summary>
        /// Gets a value indicating whether section items have a designated color in the configuration.
        /// </summary>
        public bool HasSectionItemColor => _configuration.GetValue<bool>("HasSectionItemColor");

        /// <summary>
        /// Gets a value indicating whether the application is configured for Arabic language support.
        /// </summary>
        public bool IsItArabicLanguage => _configuration.GetValue<bool>("IsItArabicLanguage");

        /// <summary>
        /// Gets a value indicating whether the configuration contains a topic.
        /// </summary>
        public bool HasTopic => _configuration.GetValue<bool>("HasTopic");
        #endregion ControlsVisibility
    }
}
