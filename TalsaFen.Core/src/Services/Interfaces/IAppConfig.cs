/*
 * Read-only application configuration: service URLs, icon references, colour strings and feature
 * flags, plus a generic lookup by key for values that have no named property. Every named member
 * is get-only, so consumers can read settings but cannot change them through this contract.
 */
using TalsaFen.Core.Models.Enums;

namespace TalsaFen.Core.Services.Interfaces;

public interface IAppConfig
{
    string ReptileCMSDomain { get; }
    string ContentApiAppInfoByPinUrl { get; }
    string ContentGetContentZipByFolderIdURL { get; }
    string ContentApiMajorCacheDataUrl { get; }
    bool GetCurrentThumbNav { get; }
    string ContentApiMinorCacheDataUrl { get; }
    string ContentApiRefreshCacheDataUrl { get; }
    string ContentApiAppLayoutUrl { get; }
    string FlyoutMenuHeaderLogo { get; }
    string DownloadIcon { get; }
    string ArrowUpIcon { get; }
    string ArrowDownIcon { get; }
    string BookmarkIcon { get; }
    string CloseIcon { get; }
    string SearchIcon { get; }
    string HelpIcon { get; }
    string SettingsIcon { get; }
    string HomeIcon { get; }
    string FlyoutMenuHeaderBgColor { get; }
    string FlyoutMenuBgColor { get; }
    string ThumbNavBgColor { get; }
    string FlyoutMenuFontColor { get; }
    string FlyoutSectionSubMenuFontColor { get; }
    string ButtonBgColor { get; }
    string ButtonFontColor { get; }
    string ButtonBorderColor { get; }
    string HeaderBgColor { get; }
    string HeaderFontColor { get; }
    string AppThemeColor { get; }
    string AppThemePrimaryColor { get; }
    string AppThemeFontColor { get; }
    bool IsPinApp { get; }
    string PublicationId { get; }
    /// <summary>
    /// Returns the ContentTypes enum rather than a string, so callers compare against enum members.
    /// </summary>
    ContentTypes GetContentType { get; }
    string SectionItemBgColors { get; }
    bool GetProfileIconState { get; }
    bool GetLoginSubscriptionState { get; }
    bool IsBackOptionOnArticlePage { get; }
    bool ShowCloseHeader { get; }
    bool IsTabbedHomePage { get; }
    bool IsContactSupportDetailsOnSettingsPage { get; }
    bool LoginRequire { get; }
    bool IsItArabicLanguage { get; }
    bool ShowFlyoutMenu { get; }
    bool IsThumbNavOnHomeScreen { get; }
    bool IsBookmarkAvailable { get; }
    bool HasSectionItemColor { get; }
    bool IsDarkTheme { get; }
    bool HasTopic { get; }
    /// <summary>
    /// Typed only as object, so callers must cast it to the design model they expect.
    /// </summary>
    object AppDesign { get; }
    /// <summary>
    /// Generic lookup for settings reached by key; the caller chooses T, and it has no constraint.
    /// </summary>
    public T GetConfigurationValue<T>(string key);
}
