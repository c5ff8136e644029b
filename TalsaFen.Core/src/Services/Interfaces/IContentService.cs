/*
 * Content sync and app-event contract: cache download and update tasks that return bool, auth and
 * permission calls that take a URL, and events. Most events have a void Update or Call method with
 * the same parameter list, but CompleteRequested and ChangeInitialDownloadDataState have none.
 */
using TalsaFen.Core.Models.Account;
using TalsaFen.Core.Models.Auth;
using System.Collections.Generic;

namespace TalsaFen.Core.Services.Interfaces;

public interface IContentService
{
    /// <summary>
    /// Both parameters have defaults, so the method can be called with no arguments.
    /// </summary>
    Task<bool> GetMajorCacheContentAsync(bool isDownloadingInitialContent = false, string pin = "");
    Task<bool> GetMinorCacheContentAsync(bool isDownloadingInitialContent = false);
    Task<bool> InstantiateContentAsync(bool isAppEmpty = false);
    Task<bool> UpdateContantV2(bool isAppEmpty = false);
    Task RefreshDownloadedIssues();
    Task<bool> GetDownloadTemplate(string id);
    Task<bool> GetDownloadIssue(string id);
    Task<bool> RefreshCache();
    Task<bool> UpdateMajorCacheBasedOnPublication(string publication);
    Task<bool> RemoveArticleBasedOnPublication(string publication);
    Task<bool> RefreshCacheBasedOnPublication(string publication);
    event Action<string, bool> CompleteRequested;
    event Action<string> DownloadCompleted;
    event Action<string> DownloadDeleted;
    event Action<string> DownloadCancelled;
    event Action<string, string, string, string, string> ChangeHeader;
    event Action<string, string, string, string> HandleBookmark;
    event Action<bool, bool, string, string> HandleBackButtonForArticlePage;
    event Action<bool> ChangeInitialDownloadDataState;
    event Action<bool> CallOnboardingVisitCompleted;
    event Action<bool> RefreshHomePageAfterUpdateContent;
    event Action<string> RefreshHomePageAfterPublicationChange;

    void UpdateDownloads(string id);
    void UpdateCancelledDownloads(string id);
    void UpdateDeleteDownloads(string id);
    /// <summary>
    /// The ids and the title are optional, so a header change can name just the screen; the five
    /// strings line up with ChangeHeader.
    /// </summary>
    void UpdateHeader(string screeenName, string articleId = "", string issueId = "", string sectionId = "", string articleTitle = "");
    void UpdateBookmark(string articleId = "", string issueId = "", string sectionId = "", string articleTitle = "");
    void CallOnboardingVisitCompletedCalled(bool screeenName);
    void CallBackRefreshContentAfterUpdateContent(bool forceLoad);
    void CallRefreshHomePageAfterPublicationChange(string forceLoad);
    /// <summary>
    /// Argument order matches HandleBackButtonForArticlePage: two flags first, then the widget and
    /// article ids, which have defaults.
    /// </summary>
    void CallBackButtonForArticlePage(bool isBackVisible, bool isArticle, string widgetId = "", string articleId = "");
    /// <summary>
    /// Unlike UpdateContantV2 and InstantiateContentAsync, this method has no default, so every
    /// caller must pass the flag.
    /// </summary>
    Task<bool> UpdateContent(bool checkForNewContentWhenDone);
    Task<AuthResponse> AuthUser(string URL, object jsonObject);
    Task<AuthSOAPResponse> AuthSOAPUser(string url, IEnumerable<KeyValuePair<string, string>> keyValuePairs);
    Task<AccessPermissionResponse> GetUserPermissions(string url, IEnumerable<KeyValuePair<string, string>> keyValuePairs);
    Task<UserStatusResponse> CheckUserStatus(string URL, UserStatusRequest jsonObject);
    Task<bool> ValidatePermission(string publicationId);
    Task<bool> SendEmail(string url, object model);
}
