/*
 * Content store contract covering bulk cache loads, lookups for folders, articles, widgets,
 * layouts and images, and topics, bookmarks, downloads, key-value settings and user records. All
 * five BulkInsertUpdate methods take a payload and a rootParentId, and raiseProgressChangedEvents
 * defaults to true.
 */
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Database.Helpers;
using TalsaFen.Core.Models.UI;

namespace TalsaFen.Core.Services.Interfaces;

public interface IContentRepository
{
    Task<bool> AddTopicAsync(Topic topic);

    /// <summary>
    /// Only the major cache load offers clearAllData, and it defaults to false.
    /// </summary>
    Task<bool> BulkInsertUpdateMajorCache(CacheModel item, string rootParentId, bool raiseProgressChangedEvents = true, bool clearAllData = false);

    Task<bool> BulkInsertUpdateMinorCache(CacheModel item, string rootParentId, bool raiseProgressChangedEvents = true);

    Task<bool> BulkInsertUpdateStructureCache(AppStructureModel item, string rootParentId, bool raiseProgressChangedEvents = true);

    Task<bool> BulkInsertUpdateContentCache(IssuePacketModel item, string rootParentId, bool raiseProgressChangedEvents = true);

    Task<bool> BulkInsertUpdateArticleCache(Models.Account.UpdateArticleModel item, string rootParentId, bool raiseProgressChangedEvents = true);

    /// <summary>
    /// Unlike the bulk loads, raiseProgressChangedEvents has no default here, so every caller must
    /// choose a value along with index and total.
    /// </summary>
    Task<bool> ClearAllDataAsync(int index, int total, bool raiseProgressChangedEvents);

    Task<bool> CleaDataAsyncForReset();

    Task<bool> ValidateAuthentication();

    Task<bool> WebValidateAuthentication();

    Task<AppUser> GetCurrentWebUser();

    Task<MergedPublications> GetMergedPublicationAsync(string publicationId);

    Task<bool> ExecuteSQLCommandAsync(string command);

    Task<List<Article>> GetAllArticlesAsync();

    Task<List<Article>> GetAllChildArticlesAsync(string parentId);

    /// <summary>
    /// There are four overloads: all folders, a skip/take page, a lazy skip/take variant and a
    /// take-only limit. Overloads scoped by publication appear further down.
    /// </summary>
    Task<List<Folder>> GetAllMasterFoldersAsync();
    Task<List<Folder>> GetAllMasterFoldersAsync(int skip, int take);
    Task<List<Folder>> GetAllLazyMasterFoldersAsync(int skip, int take);
    Task<List<Folder>> GetAllMasterFoldersAsync(int take);

    Task<List<Topic>> GetAllSelectedTagTopicsAsync();

    Task<Article> GetArticleByIdAsync(string itemId);
    /// <summary>
    /// The single-article and list variants take the same filter arguments: a where string, a take
    /// limit, a removeItems sequence and an isHomePage flag.
    /// </summary>
    Task<Article> GetArticleByWidgetIdAsync(string where, int take, IEnumerable<string> removeItems, bool isHomePage);
    Task<List<Article>> GetArticlesByWidgetIdAsync(string where, int take, IEnumerable<string> removeItems, bool isHomePage);

    Task<Article> GetArticleTitleAndShareLinkAsync(string articleId);
    Task<AppSettingsDTO> GetBasicAppInfoAsync();
    Task<Folder> GetFolderIdAndNameAsync(string folderId);

    Task<string> GetFolderName(string folderId);

    Task<List<Folder>> GetFoldersByParentId(string parentId);

    Task<List<Folder>> GetFoldersList();

    /// <summary>
    /// Three folder state updates by id, each reporting success as a bool.
    /// </summary>
    Task<bool> UpdateFolderDownloadedAsync(string id);
    Task<bool> UpdateFolderIsDownloadingAsync(string id);
    Task<bool> UpdateFolderIsDownloadingQueueAsync(string id);
    Task<Folder> CheckFolderAvailableAsync(string id);

    Task<Image> GetImageLocationByIdAsync(string imageId);
    Task<Image> GetImageLocationByIssueIdAsync(string imageId);
    /// <summary>
    /// orderByDateDesc defaults to true; pass false to opt out of newest-first ordering.
    /// </summary>
    Task<List<Article>> GetListOfArticlesAsync(List<string> itemIds, bool orderByDateDesc = true);

    Task<string> GetMasterFolder(string selectedItemId);

    Task<Folder> GetParentFolderForNodeIdAsync(string carouselNodeId);

    Task<string> GetParentMasterFolderForNodeIdAsync(string selectedItemId);

    Task<string> GetParentTheme(string itemId);

    Task<string> GetRootParentIdAsync();

    /// <summary>
    /// Settings are string pairs: this method reads a value by key, and SetSettingsForKeyAsync
    /// writes one.
    /// </summary>
    Task<string> GetSettingsForKeyAsync(string key);

    Task<Topic> GetTopicById(string id);

    Task<int> GetTopicsBiggestOrderNumber();

    /// <summary>
    /// The three version queries differ in result: a DateTime, a string for a given id, and a
    /// nullable DateTime that callers must check for null.
    /// </summary>
    Task<DateTime> GetVersionAsync();
    Task<string> GetVersionAsync(string id);
    Task<DateTime?> GetVersionDateByIdAsync();
    Task<List<Widget>> GetWidgetsList(string parentId);
    Task<List<Widget>> GetAllWidgetsList();
    Task<bool> RemoveTopicAsync(Topic topic);
    Task<List<SearchResultItem>> SearchLocalArticlesAsync(string searchTerm);
    Task<bool> DeleteAllArticleBasedOnPublication(string publicationId);

    Task SetSettingsForKeyAsync(string key, string value);

    Task<bool> UpdateTopicAsync(Topic topic);

    Task<List<Article>> GetAllTempArticlesAsync();

    Task<Widget> GetWidgetById(string id);

    Task<Layout> GetLayout(string name);

    Task<IEnumerable<LayoutWidget>> GetLayoutWidgets(Guid id);

    Task<List<Folder>> GetDownloads();

    Task<Folder> GetFolderAsync(string aticleId);

    Task DeleteDownload(string Id);

    Task<string> GetHelpText();
    
    Task<string> GetEmail();

    /// <summary>
    /// Bookmarks are read, updated, inserted and deleted by article id; insert and update are
    /// separate calls, so the caller picks one.
    /// </summary>
    Task<List<BookMark>> GetAllBookmarks();

    Task<BookMark> GetBookmarksByArticleId(string articleId);

    Task UpdateBookmarkByArticleId(BookMark bookMark);

    Task InsertBookmarksByArticleId(BookMark bookMark);

    Task DeleteBookmarksByArticleId(string articleId);

    /// <summary>
    /// Lookups scoped by publication: merged publications under a parent id, and master folder
    /// overloads filtered by publicationId with optional skip/take paging.
    /// </summary>
    Task<IEnumerable<MergedPublications>> GetMergedPublicationsAsync(string parentPublicationId);

    Task<List<Folder>> GetAllMasterFoldersAsync(string publicationId);

    Task<List<Folder>> GetAllMasterFoldersAsync(string publicationId, int skip, int take);

    /// <summary>
    /// referenceIds is a single string, so several ids travel in one value whose format this
    /// signature does not fix.
    /// </summary>
    Task<List<string>> GetReferenceContentByArticleIdAndReferenceId(string articleId, string referenceIds);

    Task<List<KeyValuePair<string, string>>> GetFoldersWithTimeStampsByParent();

    Task<string> GetDateForLatestFolderByParent();

    Task<int> GetCurrentDBVersion();

    /// <summary>
    /// Takes a whole list of users, while GetCurrentUser and GetCurrentUserId each return a single
    /// one.
    /// </summary>
    Task SaveUserInfo(List<AppUser> result);

    Task<AppUser> GetCurrentUser();
    Task<string> GetCurrentUserId();

    Task<string> GetTitleForArticleHtml(string articleId);

    Task<AppUser> GetInAppPurchaseUser(string inAppPurchaseToken);
}
