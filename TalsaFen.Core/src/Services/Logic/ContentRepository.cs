/*
 * Keeps a local SQL store of downloaded content and user data in step with what the app shows, by
 * building SQL text and handing it to the injected base repository, with quotes in values doubled
 * by EscapeSqlValue first. The bulk install methods map each downloaded package into row objects
 * and write them in a fixed sequence. Each step reports index/total to the progress service
 * through SetProgress, and every run starts and ends with a direct refresh call. The clear and
 * reset methods empty tables before or between installs, and reset also wipes preferences and
 * selected local-storage keys. Most single-row readers return the first row, or an empty object
 * when nothing matches.
 */
namespace TalsaFen.Core.Services.Logic;
/// <summary>
/// Two storage services are injected: the ILocalStorageService is used here only to remove keys
/// during reset, and the WebLocalStorageService only to read the logged-in web user.
/// </summary>
public class ContentRepository(IBaseRepositoryAsync baseRepoAsync, IRefreshInstallProgressService refreshInstallProgressService, ILocalStorageService localStorage, WebLocalStorageService localStorageService) : IContentRepository
{
    #region Private Fields
    private readonly IBaseRepositoryAsync _baseRepoAsync = baseRepoAsync;
    private readonly IRefreshInstallProgressService _refreshInstallProgressService = refreshInstallProgressService;
    private readonly ILocalStorageService _localStorage = localStorage;
    private readonly WebLocalStorageService _localStorageService = localStorageService;
    #endregion

    #region public functions

    /// <summary>
    /// Every DELETE and UPDATE in this class goes through here. The bool comes straight from
    /// ExecuteScalarCommand; most callers here discard it, while the folder-flag updaters pass it
    /// back to their caller.
    /// </summary>
    public Task<bool> ExecuteSQLCommandAsync(string command)
    {
        return _baseRepoAsync.ExecuteScalarCommand(command);
    }
    /// <summary>
    /// index and total only feed SetProgress; BulkInsertUpdateMajorCache passes 1 of 17, which
    /// reports 0.06. The statements are awaited one at a time and their results are ignored, so the
    /// method returns true whenever no exception escapes.
    /// </summary>
    public async Task<bool> ClearAllDataAsync(int index, int total, bool raiseProgressChangedEvents)
    {
        // Bookmark, Topic, User and ContentReferences are not in this list, so bookmarks, topics,
        // users and references outlive a full clear.
        var sqlCommands = new List<string> {"DELETE FROM ArticleHTML", "DELETE FROM Layout", "DELETE FROM LayoutWidget", "DELETE FROM ContentVersion", "DELETE FROM Folder", "DELETE FROM Image", "DELETE FROM Settings", "DELETE FROM Widget", "DELETE FROM Tags", "DELETE FROM Themes", "DELETE FROM ThemeToIssue", "DELETE FROM ArticleExceptionOrder", "DELETE FROM MergedPublications", };
        foreach (var item in sqlCommands)
        {
            await ExecuteSQLCommandAsync(item);
        }
     
        SetProgress(index, total, raiseProgressChangedEvents);
        return true; 
    }

    /// <summary>
    /// Keeps master folders and the images attached to them, and drops everything that hangs below
    /// them: non-master folders, articles, tags and bookmarks. The UPDATE resets the download flags
    /// on the master folders that remain, so they show as not downloaded again.
    /// </summary>
    public async Task ClearRestAppData()
    {
        // The image delete keeps only rows whose ParentId is a master folder id. Article and
        // section images are removed together with their parents.
        var sqlCommands = new List<string> {"DELETE FROM Folder where IsMasterFolder = 0", "DELETE FROM Bookmark", "DELETE FROM ArticleHTML", "DELETE FROM Tags", "UPDATE Folder SET IsDownloading = 0, IsDownloaded=0, IsDownloadInQueue=0", "DELETE FROM Image WHERE ParentId NOT IN (SELECT Id FROM Folder WHERE IsMasterFolder = 1)" };
        foreach (var item in sqlCommands)
        {
            await ExecuteSQLCommandAsync(item);
        }
    }

    public async Task<bool> ClearStructureDataAsync(int index, int total, bool raiseProgressChangedEvents)
    {
        var sqlCommands = new List<string> {"DELETE FROM Layout", "DELETE FROM LayoutWidget", "DELETE FROM ContentVersion", "DELETE FROM Settings", "DELETE FROM ThemeToIssue", "DELETE FROM MergedPublications", };
        foreach (var item in sqlCommands)
        {
        }

        SetProgress(index, total, raiseProgressChangedEvents);
        return true;
    }

    /// <summary>
    /// Empties the article, folder, image and tag tables completely, with no filter, and leaves
    /// settings, widgets, layouts, themes and the version row in place.
    /// </summary>
    public async Task<bool> CleaDataAsyncForIssue(int index, int total, bool raiseProgressChangedEvents)
    {
        var sqlCommands = new List<string> {"DELETE FROM ArticleHTML", "DELETE FROM Folder", "DELETE FROM Image", "DELETE FROM Tags",};
        foreach (var item in sqlCommands)
        {
            await ExecuteSQLCommandAsync(item);
        }

        SetProgress(index, total, raiseProgressChangedEvents);
        return true;
    }

    /// <summary>
    /// The steps run in a fixed order: cached content first, then the version row, then stored
    /// preferences, then the listed local-storage keys including both auth tokens. After this,
    /// GetVersionAsync() falls back to the current UTC time and GetVersionAsync(id) returns "-1".
    /// </summary>
    public async Task<bool> CleaDataAsyncForReset()
    {
        await ClearRestAppData();
        await ExecuteSQLCommandAsync("DELETE FROM ContentVersion");
        var manager = new PreferencesStoreClone();
        manager.ClearAll();

        var removeItems = new List<string> { "AppSettings", "SubmenuId", "IsAppOpened", "AuthToken", "ClientAuthToken" };
        await _localStorage.RemoveItemsAsync(removeItems);
                
        return true;
    }

    /// <summary>
    /// Returns true only when the User table has a row flagged IsCurrentUser and that user's
    /// IsAuthorized is set. A missing row and an unauthorized user both give false.
    /// </summary>
    public async Task<bool> ValidateAuthentication()
    {
        var isAuthenticated = true;
        var user = await GetCurrentUser();
        if (user == null || !user.IsAuthorized)
        {
            isAuthenticated = false;
        }
        return isAuthenticated;
    }

    /// <summary>
    /// Same rule as ValidateAuthentication, but the user is read from browser local storage through
    /// GetCurrentWebUser instead of the User table.
    /// </summary>
    public async Task<bool> WebValidateAuthentication()
    {
        var isAuthenticated = true;
        var user = await GetCurrentWebUser();
        if (user == null || !user.IsAuthorized)
        {
            isAuthenticated = false;
        }
        return isAuthenticated;
    }

    /// <summary>
    /// The key is quoted after escaping, so a key such as O'Brien is sent as 'O''Brien'. A missing
    /// key gives string.Empty, never null. If several rows share the key, the first row returned
    /// wins.
    /// </summary>
    public async Task<string?> GetSettingsForKeyAsync(string key)
    {
        var sqlQuery = "SELECT * FROM Settings a WHERE a.Key = '" + EscapeSqlValue(key) + "'";
        var settings = await _baseRepoAsync.GetQueryAsync<Settings>(sqlQuery) ?? new List<Settings>();
        return settings.Count < 1 ? string.Empty : settings.FirstOrDefault()?.Value ?? string.Empty;
    }

    /// <summary>
    /// Delete-then-insert keeps one row per key, and each call gives the row a fresh Guid id. Both
    /// key and value are escaped because both are embedded in the SQL text.
    /// </summary>
    public async Task SetSettingsForKeyAsync(string key, string value)
    {
        await ExecuteSQLCommandAsync("DELETE FROM Settings WHERE [Key] = '" + EscapeSqlValue(key) + "'");
        var query = $@"INSERT INTO Settings ([Id], [Key], [Value])
VALUES('{Guid.NewGuid()}', '{EscapeSqlValue(key)}', '{EscapeSqlValue(value)}')";
        await ExecuteSQLCommandAsync(query);
    }

    /// <summary>
    /// A single query fetches the three keys, and each property is picked by matching Key in
    /// memory. The result is null only when none of the three rows exist. If just one key is
    /// missing, that property is null. RelatedEntityId is exposed as RootParentId, which the
    /// master-folder and download queries use as the parent filter.
    /// </summary>
    public async Task<AppSettingsDTO?> GetBasicAppInfoAsync()
    {
        var selectQuery = "SELECT * FROM Settings WHERE [Key] = 'AppId' OR [Key] = 'RelatedEntityId' OR [Key] = 'AiModel'";
        var basicAppInfo = await _baseRepoAsync.GetQueryAsync<Settings>(selectQuery);
        AppSettingsDTO? basicAppInformation = null;
        if (basicAppInfo != null && basicAppInfo.Count > 0)
        {
            basicAppInformation = new AppSettingsDTO()
            {
                AppId = basicAppInfo.FirstOrDefault(x => x.Key == "AppId")?.Value,
                RootParentId = basicAppInfo.FirstOrDefault(x => x.Key == "RelatedEntityId")?.Value,
                AiModel = basicAppInfo.FirstOrDefault(x => x.Key == "AiModel")?.Value
            };
        }
        return basicAppInformation;
    }

    public async Task<string?> GetRootParentIdAsync()
    {
        // Only Value is selected, so the other Settings properties on the mapped row stay at their
        // defaults. A missing key yields string.Empty.
        var sqlQuery = @"SELECT Value
FROM Settings a
WHERE a.Key = 'RelatedEntityId'";
        var settings = await _baseRepoAsync.GetQueryAsync<Settings>(sqlQuery) ?? new List<Settings>();
        return settings.Count == 0 ? string.Empty : settings.FirstOrDefault()?.Value ?? string.Empty;
    }

    /// <summary>
    /// InsertContentVersion stores the root parent id as EntityId, so a match here means content
    /// was installed for that root. The date is formatted with the invariant culture so the string
    /// is the same on every device locale. No row gives "-1".
    /// </summary>
    public async Task<string> GetVersionAsync(string id)
    {
        var sqlQuery = "SELECT *  FROM ContentVersion WHERE EntityId = '" + EscapeSqlValue(id) + "'";
        var result = await _baseRepoAsync.GetQueryAsync<ContentVersion>(sqlQuery) ?? new List<ContentVersion>();
        return result.Count == 0 ? "-1" : result.FirstOrDefault()?.ContentRecieved.ToString(CultureInfo.InvariantCulture) ?? "-1";
    }

    /// <summary>
    /// InsertContentVersion deletes all rows before inserting one, so after any install the table
    /// holds at most one row, and the first row is that install's. An empty table returns
    /// DateTime.UtcNow, which makes "no version" look like the current time.
    /// </summary>
    public async Task<DateTime> GetVersionAsync()
    {
        var sqlQuery = "SELECT * FROM ContentVersion";
        var result = await _baseRepoAsync.GetQueryAsync<ContentVersion>(sqlQuery) ?? new List<ContentVersion>();
        return result.Count == 0 ? DateTime.UtcNow : result.FirstOrDefault()?.ContentRecieved ?? DateTime.UtcNow;
    }

    /// <summary>
    /// Same single-row read as GetVersionAsync(), but an empty table gives null so callers can tell
    /// that nothing has been installed.
    /// </summary>
    public async Task<DateTime?> GetVersionDateByIdAsync()
    {
        var sqlQuery = "SELECT * FROM ContentVersion";
        var result = await _baseRepoAsync.GetQueryAsync<ContentVersion>(sqlQuery) ?? new List<ContentVersion>();
        return result.Count == 0 ? null : result.FirstOrDefault()?.ContentRecieved;
    }

    public async Task<IEnumerable<MergedPublications>> GetMergedPublicationsAsync(string parentPublicationId)
    {
        var sqlQuery = "SELECT * FROM MergedPublications WHERE ParentPublicationId = '" + EscapeSqlValue(parentPublicationId) + "'";
        return await _baseRepoAsync.GetQueryAsync<MergedPublications>(sqlQuery) ?? new List<MergedPublications>();
    }

    /// <summary>
    /// The null-forgiving FirstOrDefault returns null at runtime when no row has this
    /// PublicationId, even though the declared type is not nullable.
    /// </summary>
    public async Task<MergedPublications> GetMergedPublicationAsync(string publicationId)
    {
        var sqlQuery = "SELECT * FROM MergedPublications WHERE PublicationId = '" + EscapeSqlValue(publicationId) + "'";
        return (await _baseRepoAsync.GetQueryAsync<MergedPublications>(sqlQuery)).FirstOrDefault()!;
    }

    /// <summary>
    /// referenceIds is split on single spaces, so "r1 r12 r1" becomes IN ('r1','r12','r1'), with
    /// each part escaped. Rows are then de-duplicated by ReferenceId, keeping the first row seen.
    /// Each label keeps only the digits of the id, so ReferenceId "r12" with Text "Source" becomes
    /// "12. Source". No match, or a null result, gives an empty list.
    /// </summary>
    public async Task<List<string>> GetReferenceContentByArticleIdAndReferenceId(string articleId, string referenceIds)
    {
        var articleReferences = referenceIds.Split(' ');
        var articleReferencesString = string.Join("','", articleReferences.Select(EscapeSqlValue));
        var sqlQury = string.Format($"SELECT ReferenceId, Text FROM ContentReferences WHERE ParentId = '{EscapeSqlValue(articleId)}' AND ReferenceId IN ('{articleReferencesString}')");
        var referenceLinks = await _baseRepoAsync.GetQueryAsync<ContentReference>(sqlQury);

        if (referenceLinks != null && referenceLinks.Count > 0)
        {
            var referenceLinksUnikList = new List<ContentReference>();
            foreach (var item in referenceLinks)
            {
                if (!referenceLinksUnikList.Any(x => x.ReferenceId == item.ReferenceId))
                {
                    referenceLinksUnikList.Add(item);
                }
            }
            return referenceLinksUnikList.Select(x => Regex.Replace(x.ReferenceId, "[^\\d]", "") + ". " + x.Text).ToList();
        }
        return new List<string>();
    }

    public async Task<List<Widget>?> GetAllWidgetsList()
    {
        // Widgets come back in their stored Order. GetWidgetsList applies the same ordering within
        // one parent.
        var sqlQuery = "SELECT * FROM Widget ORDER BY [Order] ";
        return await _baseRepoAsync.GetQueryAsync<Widget>(sqlQuery);
    }

    public async Task<List<Widget>?> GetWidgetsList(string parentId)
    {
        var sqlQuery = "SELECT * FROM Widget WHERE ParentId = '" + EscapeSqlValue(parentId) + "' ORDER BY [Order] ";
        return await _baseRepoAsync.GetQueryAsync<Widget>(sqlQuery);
    }

    /// <summary>
    /// A missing id gives a new, empty Widget rather than null, so callers must check its fields to
    /// detect absence.
    /// </summary>
    public async Task<Widget> GetWidgetById(string id)
    {
        var sqlQuery = "SELECT * FROM Widget WHERE Id = '" + EscapeSqlValue(id) + "'";
        return (await _baseRepoAsync.GetQueryAsync<Widget>(sqlQuery)).FirstOrDefault() ?? new Widget();
    }

    /// <summary>
    /// A limit of zero or below leaves the query unbounded; limit 5 appends " LIMIT 5". The
    /// parameterless overload passes 0 to read every article.
    /// </summary>
    public async Task<List<Article>?> GetAllArticlesAsync(int limit)
    {
        var sqlQuery = "SELECT * FROM ArticleHtml";
        if (limit > 0)
        {
            sqlQuery += $" LIMIT {limit}";
        }
        return await _baseRepoAsync.GetQueryAsync<Article>(sqlQuery);
    }

    public async Task<List<Article>?> GetAllArticlesAsync()
    {
        return await GetAllArticlesAsync(0);
    }

    [Obsolete]
    public async Task<List<Article>?> GetAllTempArticlesAsync()
    {
        var sqlQuery = "SELECT * FROM ArticleHtml LIMIT 10";
        return await _baseRepoAsync.GetQueryAsync<Article>(sqlQuery);
    }

    public async Task<string?> GetTitleForArticleHtml(string articleId)
    {
        // Only Name is selected. A missing article gives null through the null-conditional access.
        var query = string.Format("SELECT a.Name FROM ArticleHtml a WHERE a.Id = '{0}'", EscapeSqlValue(articleId));
        var result = await _baseRepoAsync.GetQueryAsync<Article>(query);
        return result.FirstOrDefault()?.Name;
    }

    public async Task<Article?> GetArticleByIdAsync(string itemId)
    {
        var sqlQuery = "SELECT * FROM ArticleHtml WHERE Id = '" + EscapeSqlValue(itemId) + "'";
        var ret = await _baseRepoAsync.GetQueryAsync<Article>(sqlQuery);
        // Returns null when no row matches, unlike the widget and image readers, which return
        // empty objects.
        return ret.Count < 1 ? null : ret.FirstOrDefault();
    }

    public async Task<List<Article>> GetAllChildArticlesAsync(string parentId)
    {
        // Children come newest first by PublishedDate. An empty or null result becomes a new empty
        // list, so callers never receive null.
        var sqlQuery = "SELECT * FROM ArticleHtml WHERE ParentId = '" + EscapeSqlValue(parentId) + "' ORDER BY PublishedDate DESC ";
        var ret = await _baseRepoAsync.GetQueryAsync<Article>(sqlQuery) ?? new List<Article>();
        return ret.Count < 1 ? new List<Article>() : ret;
    }

    public async Task<List<Article>?> GetListOfArticlesAsync(List<string> itemIds, bool orderByDateDesc = true)
    {
        // Every id is escaped and quoted into the IN list. An empty list produces IN ( '' ), which
        // matches only an article whose Id is the empty string.
        var sqlQuery = " SELECT * FROM ArticleHtml WHERE Id IN ( '" + string.Join("', '", itemIds.Select(EscapeSqlValue)) + "' )";
        if (orderByDateDesc)
        {
            // The text is appended directly after the closing parenthesis, which SQL accepts
            // without a space.
            sqlQuery += "ORDER BY PublishedDate DESC";
        }
        return await _baseRepoAsync.GetQueryAsync<Article>(sqlQuery);
    }

    /// <summary>
    /// The where text is placed into the query exactly as given and may refer to the aliases a, t
    /// and aeo. Ids in removeItems are escaped and excluded. take caps the rows, but only the first
    /// row is returned, or a new empty Article when none match.
    /// </summary>
    public async Task<Article?> GetArticleByWidgetIdAsync(string where, int take, IEnumerable<string> removeItems, bool isHomePage)
    {
        var removeItemsScript = string.Empty;
        var homePageOrderBy = string.Empty;
        if (removeItems.Any())
        {
            removeItemsScript = "AND a.Id NOT IN( '" + string.Join("', '", removeItems.Select(EscapeSqlValue)) + "' )";
        }
        // On the home page, articles with an ArticleExceptionOrder row sort first by that order,
        // NULLS LAST. The CASE then falls back to the tag's Order for articles without one, and
        // the publish date breaks ties.
        if (isHomePage)
        {
            homePageOrderBy = @"aeo.[Order] NULLS LAST,
 CASE WHEN aeo.ArticleId IS NULL
 THEN t.[Order]
 ELSE aeo.[Order]
 END ASC,";
        }
        // DISTINCT a.* is needed because the tag join yields one row per tag, so an article with
        // three tags would otherwise appear three times.
        var sqlQuery = $@"SELECT DISTINCT a.*
   FROM ArticleHtml a
       LEFT OUTER JOIN Tags t ON t.ArticleId = a.Id
       LEFT OUTER JOIN ArticleExceptionOrder aeo ON a.Id = aeo.ArticleId
   WHERE {where} {removeItemsScript}
   ORDER BY {homePageOrderBy} a.PublishedDate DESC
   LIMIT {take}";
        var ret = await _baseRepoAsync.GetQueryAsync<Article>(sqlQuery) ?? new List<Article>();
        return ret.FirstOrDefault() ?? new Article();
    }

    /// <summary>
    /// Same filtering, exclusion and home-page ordering as GetArticleByWidgetIdAsync, but every row
    /// up to take is returned. Non-home ordering is by Level, then article order, then newest
    /// PublishedDate.
    /// </summary>
    public async Task<List<Article>?> GetArticlesByWidgetIdAsync(string where, int take, IEnumerable<string> removeItems, bool isHomePage)
    {
        var removeItemsScript = string.Empty;
        var homePageOrderBy = string.Empty;
        if (removeItems.Any())
        {
            removeItemsScript = "AND a.Id NOT IN( '" + string.Join("', '", removeItems.Select(EscapeSqlValue)) + "' )";
        }

        if (isHomePage)
        {
            homePageOrderBy = @"aeo.[Order] NULLS LAST,
	CASE WHEN aeo.ArticleId IS NULL
	THEN t.[Order]
	ELSE aeo.[Order]
END ASC,";
        }
        var sqlQuery = $@"   SELECT DISTINCT a.* 
   FROM ArticleHtml a 
       LEFT OUTER JOIN Tags t ON t.ArticleId = a.Id 
       LEFT OUTER JOIN ArticleExceptionOrder aeo ON a.Id = aeo.ArticleId 
   WHERE {where} {removeItemsScript} 
   ORDER BY {homePageOrderBy} a.Level ASC, a.[order] ASC, a.PublishedDate 
   DESC LIMIT {take}";
        return await _baseRepoAsync.GetQueryAsync<Article>(sqlQuery);
    }

    /// <summary>
    /// Only Name and WebLink are read, enough to build a share entry. A missing article yields a
    /// new empty Article.
    /// </summary>
    public async Task<Article> GetArticleTitleAndShareLinkAsync(string articleId)
    {
        var sqlQuery = "SELECT Name, WebLink  FROM ArticleHtml WHERE Id = '" + EscapeSqlValue(articleId) + "'";
        var item = await _baseRepoAsync.GetQueryAsync<Article>(sqlQuery) ?? new List<Article>();
        return item.FirstOrDefault() ?? new Article();
    }

    /// <summary>
    /// The term is matched anywhere in the stored Content, not the title. Only quotes are escaped,
    /// so % or _ in the term act as LIKE wildcards. Name is aliased to Title to fill
    /// SearchResultItem.
    /// </summary>
    public async Task<List<SearchResultItem>> SearchLocalArticlesAsync(string searchTerm)
    {
        var sqlQuery = @"    SELECT a.Id,
    a.Name as Title,
    a.Summary,
    a.ParentId as ParentId
    FROM ArticleHtml a
       
    WHERE a.Content like '%" + EscapeSqlValue(searchTerm) + @"%'
    ORDER BY a.PublishedDate DESC";

        return await _baseRepoAsync.GetQueryAsync<SearchResultItem>(sqlQuery);
    }

    /// <summary>
    /// Removes the articles whose parent is a direct child folder of the publication. Articles
    /// parented directly to the publication, and deeper levels, are not touched. Always returns
    /// true once the loop finishes.
    /// </summary>
    public async Task<bool> DeleteAllArticleBasedOnPublication(string publicationId)
    {
        var folders = await GetFoldersByParentId(publicationId);

        foreach (var item in folders)
        {
            await ExecuteSQLCommandAsync("DELETE FROM ArticleHtml WHERE [ParentId] = '" + EscapeSqlValue(item.Id) + "'");
        }
        return true;
    }

    public async Task<List<Folder>?> GetFoldersList()
    {
        // Only Id and Name are selected, so the other Folder properties on each result stay at
        // their defaults.
        var sqlQuery = "SELECT Id, Name FROM Folder WHERE IsMasterFolder = 0";
        return await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery);
    }

    /// <summary>
    /// The parent filter comes from the stored RelatedEntityId. When no settings exist,
    /// EscapeSqlValue(null) concatenates as nothing and the query becomes ParentId = '', which
    /// returns no folders unless some have an empty ParentId.
    /// </summary>
    public async Task<List<Folder>?> GetAllMasterFoldersAsync()
    {
        var settings = await GetBasicAppInfoAsync();
        var sqlQuery = @"SELECT * 
                FROM Folder 
                WHERE IsMasterFolder = 1 AND ParentId = '" + EscapeSqlValue(settings?.RootParentId) + @"'
                ORDER BY PublishedDate DESC";

        return await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery);
    }

    /// <summary>
    /// Same as the parameterless overload, but the publication id is given by the caller instead of
    /// read from settings.
    /// </summary>
    public async Task<List<Folder>?> GetAllMasterFoldersAsync(string publicationId)
    {
        var settings = await GetBasicAppInfoAsync();

        var sqlQuery = @"SELECT * 
                FROM Folder 
                WHERE IsMasterFolder = 1 AND ParentId = '" + EscapeSqlValue(publicationId) + @"'
                ORDER BY PublishedDate DESC";

        return await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery);
    }

    /// <summary>
    /// Pages all master folders regardless of parent. ROW_NUMBER counts from 1 in PublishedDate
    /// DESC order, so skip 10, take 5 returns rows 11 to 15.
    /// </summary>
    public async Task<List<Folder>?> GetAllMasterFoldersAsync(int skip, int take)
    {
        var settings = await GetBasicAppInfoAsync();

        var sqlQuery = $@"SELECT * FROM (
                            SELECT DISTINCT *, ROW_NUMBER() OVER (ORDER BY PublishedDate DESC) AS RowNum
                            FROM Folder
                            WHERE IsMasterFolder = 1
                        ) t
                        WHERE RowNum > {skip} AND RowNum <= {skip + take}";

        return await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery);
    }

    /// <summary>
    /// LIMIT/OFFSET paging over all master folders: skip 10, take 5 returns rows 11 to 15 of the
    /// newest-first order, the same window as the ROW_NUMBER overload.
    /// </summary>
    public async Task<List<Folder>?> GetAllLazyMasterFoldersAsync(int skip, int take)
    {
        var settings = await GetBasicAppInfoAsync();

        var sqlQuery = $@"SELECT DISTINCT * 
                FROM Folder 
                WHERE IsMasterFolder = 1
                ORDER BY PublishedDate DESC
                LIMIT {take}
                OFFSET {skip}";
        return await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery);
    }

    /// <summary>
    /// Returns the newest take master folders from every parent.
    /// </summary>
    public async Task<List<Folder>?> GetAllMasterFoldersAsync(int take)
    {
        var settings = await GetBasicAppInfoAsync();

        var sqlQuery = $@"SELECT DISTINCT * 
                FROM Folder 
                WHERE IsMasterFolder = 1
                ORDER BY PublishedDate DESC
                LIMIT {take}";
        return await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery);
    }

    /// <summary>
    /// ROW_NUMBER paging restricted to one publication's master folders; skip 0, take 20 returns
    /// rows 1 to 20 of that publication.
    /// </summary>
    public async Task<List<Folder>?> GetAllMasterFoldersAsync(string publicationId, int skip, int take)
    {

        var sqlQuery = $@"SELECT * FROM (
                            SELECT DISTINCT *, ROW_NUMBER() OVER (ORDER BY PublishedDate DESC) AS RowNum
                            FROM Folder
                            WHERE IsMasterFolder = 1 AND 
                            ParentId = '{EscapeSqlValue(publicationId)}'
                        ) t
                        WHERE RowNum > {skip} AND RowNum <= {skip + take}";
        return await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery);
    }

    public async Task<List<Folder>?> GetFoldersByParentId(string parentId)
    {
        // Returns only the direct children of parentId, with all columns.
        var sqlQuery = @"    SELECT *  FROM Folder WHERE ParentId = '" + EscapeSqlValue(parentId) + "'";
        return await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery);
    }

    /// <summary>
    /// Finds the folder that holds the article. If that folder is a master folder its id is
    /// returned, otherwise GetMasterFolder climbs exactly one level. The walk covers article →
    /// section → master; a deeper section yields its immediate parent's id.
    /// </summary>
    public async Task<string?> GetParentMasterFolderForNodeIdAsync(string selectedItemId)
    {
         try
         {
            var sqlQuery = @"SELECT f1.*
                    FROM ArticleHtml a
                    INNER JOIN Folder f1 ON a.ParentId = f1.Id
                    WHERE a.Id = '" + EscapeSqlValue(selectedItemId) + "'";

            var rootFolder = await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery) ?? new List<Folder>();

            // No joined row means the article id is unknown or its parent folder is not stored,
            // and null is returned.
            if (rootFolder.FirstOrDefault() == null)
            {
                return null;
            }
            else
            {
                if (rootFolder.FirstOrDefault()?.IsMasterFolder ?? false)
                {
                    return rootFolder.FirstOrDefault()?.Id;
                }
                else
                {
                    return await GetMasterFolder(rootFolder.FirstOrDefault()?.Id!);
                }
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Joins a folder to its parent row and returns the parent's id. The result is null when the
    /// folder is missing or its parent is not stored. The parent's IsMasterFolder flag is not
    /// checked.
    /// </summary>
    public async Task<string?> GetMasterFolder(string selectedItemId)
    {
        var sqlQuery = @"SELECT f2.*
                    FROM Folder f1
                    INNER JOIN Folder f2 ON f1.ParentId = f2.Id
                    WHERE f1.Id = '" + EscapeSqlValue(selectedItemId) + "'";

        var rootFolder = await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery) ?? new List<Folder>();

        return rootFolder.FirstOrDefault() == null ? null : rootFolder.FirstOrDefault()!.Id;
    }

    public async Task<Folder?> GetParentFolderForNodeIdAsync(string carouselNodeId)
    {
        // Returns the full Folder row that directly contains the article, or null when the article
        // or its folder is not stored.
        var sqlQuery = @"SELECT f.*
                FROM ArticleHtml a
                INNER JOIN Folder f ON a.ParentId = f.Id
                WHERE a.Id = '" + EscapeSqlValue(carouselNodeId) + "'";

        var rootFolder = await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery) ?? new List<Folder>();
        return rootFolder is not null && rootFolder.Count() > 0 ? rootFolder.FirstOrDefault() : null;
    }

    public async Task<string?> GetFolderName(string folderId)
    {
        // Only Name is read; a missing folder gives null.
        var sqlQuery = @"SELECT Name
                FROM Folder
                WHERE Id = '" + EscapeSqlValue(folderId) + "'";
        var folder = await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery) ?? new List<Folder>();
        return folder.FirstOrDefault()?.Name;
    }

    public async Task<Folder?> GetFolderIdAndNameAsync(string folderId)
    {
        // Reads only Id and Name, so the remaining Folder properties stay at their defaults; null
        // when no row matches.
        var sqlQuery = @"SELECT Id,
                    Name
                FROM Folder
                WHERE Id = '" + EscapeSqlValue(folderId) + "'";
        var folders = await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery) ?? new List<Folder>();
        return folders is not null && folders.Count() > 0 ? folders.FirstOrDefault() : null;
    }

    public async Task<Folder?> GetFolderAsync(string folderId)
    {
        // Full folder row by id, or null when absent, unlike CheckFolderAvailableAsync, which
        // returns an empty Folder.
        var sqlQuery = @"SELECT *
                FROM Folder
                WHERE Id = '" + EscapeSqlValue(folderId) + "'";
        var folders = await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery) ?? new List<Folder>();
        return folders is not null && folders.Count() > 0 ? folders.FirstOrDefault() : null;
    }

    /// <summary>
    /// A missing image gives a new empty Image, never null.
    /// </summary>
    public async Task<Image> GetImageLocationByIdAsync(string imageId)
    {
        var sqlQuery = "SELECT * FROM Image WHERE Id = '" + EscapeSqlValue(imageId) + "'";
        var images = await _baseRepoAsync.GetQueryAsync<Image>(sqlQuery) ?? new List<Image>();
        return images.FirstOrDefault() ?? new Image();
    }

    public async Task<Image> GetImageLocationByIssueIdAsync(string issueId)
    {
        // Several images can share a ParentId; the first one returned is used, with only Location
        // and Caption filled in.
        var sqlQuery = "SELECT Location, Caption FROM Image WHERE ParentId = '" + EscapeSqlValue(issueId) + "'";
        var images = await _baseRepoAsync.GetQueryAsync<Image>(sqlQuery) ?? new List<Image>();
        return images.FirstOrDefault() ?? new Image();
    }

    /// <summary>
    /// Resolves the item's master folder (its issue), then looks for a theme linked to it through
    /// ThemeToIssue. If none is linked, or the master folder is null and the filter becomes '', it
    /// falls back to the first theme in the table. An empty Themes table gives string.Empty.
    /// </summary>
    public async Task<string?> GetParentTheme(string itemId)
    {
        var parentFolder = await GetParentMasterFolderForNodeIdAsync(itemId);
        var sqlQuery = @"SELECT t.Css
FROM Themes t
    INNER JOIN ThemeToIssue ti ON t.Id = ti.ThemeId
WHERE ti.IssueId = '" + EscapeSqlValue(parentFolder) + "'";
        var themes = await _baseRepoAsync.GetQueryAsync<Theme>(sqlQuery) ?? new List<Theme>();
        if (themes.Count < 1)
        {
            var sqlQuery1 = @"SELECT Css
FROM Themes ";
            var themes1 = await _baseRepoAsync.GetQueryAsync<Theme>(sqlQuery1) ?? new List<Theme>();
            if (themes1.Count > 0)
            {
                return themes1.FirstOrDefault()!.Css;
            }
            else
            {
                return string.Empty;
            }
        }
        else
        {
            return themes.First().Css;
        }
    }

    public async Task<List<Topic>?> GetAllSelectedTagTopicsAsync()
    {
        // Returns every topic in ascending Order.
        var sqlQuery = @"SELECT *
                FROM Topic
                ORDER BY [Order]";
        return await _baseRepoAsync.GetQueryAsync<Topic>(sqlQuery);
    }

    public async Task<int> GetTopicsBiggestOrderNumber()
    {
        // Reads the single highest Order. An empty Topic table gives 0.
        var sqlQuery = "SELECT [Order] FROM Topic ORDER BY [Order] DESC LIMIT 1";
        var ret = await _baseRepoAsync.GetQueryAsync<Topic>(sqlQuery) ?? new List<Topic>();
        return ret.Count < 1 ? 0 : ret.FirstOrDefault()?.Order ?? 0;
    }

    public async Task<Topic> GetTopicById(string id)
    {
        // A missing id yields a new empty Topic instead of null.
        var sqlQuery = @"SELECT *
                FROM Topic
                WHERE Id = '" + EscapeSqlValue(id) + "'";
        var topics = await _baseRepoAsync.GetQueryAsync<Topic>(sqlQuery) ?? new List<Topic>();
        return topics.Count < 1 ? new Topic() : topics.FirstOrDefault() ?? new Topic();
    }

    /// <summary>
    /// These three topic writers hand the object to the base repository and return true once the
    /// await completes. A failure surfaces as an exception, not as false.
    /// </summary>
    public async Task<bool> AddTopicAsync(Topic topic)
    {
        await _baseRepoAsync.InsertValueAsync(topic);
        return true;
    }

    public async Task<bool> UpdateTopicAsync(Topic topic)
    {
        await _baseRepoAsync.UpdateValueAsync(topic);
        return true;
    }

    public async Task<bool> RemoveTopicAsync(Topic topic)
    {
        await _baseRepoAsync.DeleteValueAsync(topic);
        return true;
    }

    public async Task<Layout?> GetLayout(string name)
    {
        // LOWER on both sides makes the name match case-insensitive, so "Home" finds a row named
        // "HOME". No match gives a new empty Layout despite the nullable return type.
        var sqlQuery = @"SELECT *
                FROM Layout
                WHERE LOWER([Name]) = LOWER('" + EscapeSqlValue(name) + "')";
        var layout = await _baseRepoAsync.GetQueryAsync<Layout>(sqlQuery);

        return layout.FirstOrDefault() ?? new Layout();
    }

    public async Task<IEnumerable<LayoutWidget>> GetLayoutWidgets(Guid id)
    {
        // A Guid formats as hex digits and hyphens only, so it is placed in the SQL without
        // escaping.
        var sqlQuery = $@"SELECT *
                FROM LayoutWidget
                WHERE LayoutId = '{id}'";
        return await _baseRepoAsync.GetQueryAsync<LayoutWidget>(sqlQuery);
    }

    /// <summary>
    /// An empty table gives null rather than an empty list, so callers must null-check before
    /// enumerating.
    /// </summary>
    public async Task<List<BookMark>?> GetAllBookmarks()
    {
        var sqlQuery = "SELECT * FROM BookMark";
        var ret = await _baseRepoAsync.GetQueryAsync<BookMark>(sqlQuery) ?? new List<BookMark>();
        return ret != null && ret.Count() > 0 ? ret : null;
    }

    /// <summary>
    /// No bookmark for the article gives a new empty BookMark; callers detect absence by its
    /// fields.
    /// </summary>
    public async Task<BookMark> GetBookmarksByArticleId(string articleId)
    {
        var sqlQuery = "SELECT * FROM BookMark Where ArticleId = '" + EscapeSqlValue(articleId) + "'";
        var ret = await _baseRepoAsync.GetQueryAsync<BookMark>(sqlQuery) ?? new List<BookMark>();
        return ret != null && ret.Count() > 0 ? ret.FirstOrDefault() ?? new BookMark() : new BookMark(); ;
    }

    /// <summary>
    /// Rewrites ArticleTitle and Note on every bookmark row for the article; ArticleId itself is
    /// only used as the match key.
    /// </summary>
    public async Task UpdateBookmarkByArticleId(BookMark bookMark)
    {
        await GetBookmarksByArticleId(bookMark.ArticleId);
        await ExecuteSQLCommandAsync($"UPDATE BookMark SET ArticleTitle = '{EscapeSqlValue(bookMark.ArticleTitle)}', Note = '{EscapeSqlValue(bookMark.Note)}' WHERE ArticleId = '{EscapeSqlValue(bookMark.ArticleId)}'");
    }

    public async Task InsertBookmarksByArticleId(BookMark bookMark)
    {
        await _baseRepoAsync.InsertValueAsync(bookMark);
    }

    /// <summary>
    /// Removes every bookmark row for the article, and does nothing when none exist.
    /// </summary>
    public async Task DeleteBookmarksByArticleId(string articleId)
    {
        await ExecuteSQLCommandAsync("DELETE FROM BookMark WHERE [ArticleId] = '" + EscapeSqlValue(articleId) + "'");
    }

    #endregion

    #region  BulkInsertUpdate

    /// <summary>
    /// Writes a full package. Progress indices 1 to 16 are reported against 17, so the last step
    /// shows 16/17 = 0.94 before the closing refresh sends 1. The opening refresh with 0 is sent
    /// even when raiseProgressChangedEvents is false. Any exception turns into false, and the steps
    /// already written stay in the store.
    /// </summary>
    public async Task<bool> BulkInsertUpdateMajorCache(CacheModel item, string rootParentId, bool raiseProgressChangedEvents = true, bool clearAllData = false)
    {
        try
        {
            int total = 17;
            _refreshInstallProgressService.CallRequestRefresh(0);
            // Index 1 is reported only when the store is cleared first; otherwise progress starts
            // at 2/17 = 0.12.
            if (clearAllData)
            {
                await ClearAllDataAsync(1, total, raiseProgressChangedEvents);
            }
            await InsertSettings(item.ApplicationSettings, 2, total, raiseProgressChangedEvents);
            await InsertThemes(item.Themes, 3, total, raiseProgressChangedEvents);
            await InsertWidgets(item.Widgets, 4, total, raiseProgressChangedEvents);
            await InsertSections(item.Sections, 5, total, raiseProgressChangedEvents);
            await InsertIssues(item.Issues, 6, total, raiseProgressChangedEvents);
            await InsertSectionImages(item.Sections, 7, total, raiseProgressChangedEvents);
            await InsertIssueImages(item.Issues.ToList(), 8, total, raiseProgressChangedEvents);
            await InsertArticles(item.Articles, 9, total, raiseProgressChangedEvents);
            await InsertArticleImages(item.Articles, 10, total, raiseProgressChangedEvents);
            await InsertTags(item.Tags, 11, total, raiseProgressChangedEvents);
            await InsertThemeToIssue(item.Issues, 12, total, raiseProgressChangedEvents);
            // The version row is keyed by the package's own RelatedEntityId setting, not by the
            // rootParentId argument. The null-forgiving FirstOrDefault passes null when the
            // package has no such setting.
            await InsertContentVersion(item.ContentVersion, item.ApplicationSettings.Where(x => x.Key == "RelatedEntityId").Select(x => x.Value).FirstOrDefault()!, 13, total, raiseProgressChangedEvents);
            await InsertArticleExceptionOrder(item, 14, total, raiseProgressChangedEvents);
            await InsertLayouts(item.Layouts, 15, total, raiseProgressChangedEvents);
            await InsertLayoutWidgets(item.Layouts, 16, total, raiseProgressChangedEvents);

            _refreshInstallProgressService.CallRequestRefresh(1);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// A partial update: articles, article images, tags, widgets and exception order run in Minor
    /// mode, so their existing rows are removed before writing, and the version row is keyed by the
    /// rootParentId argument. Indices 1 to 11 are reported against 12 before the final refresh with
    /// 1.
    /// </summary>
    public async Task<bool> BulkInsertUpdateMinorCache(CacheModel item, string rootParentId, bool raiseProgressChangedEvents = true)
    {
        try
        {
            int total = 12;
            _refreshInstallProgressService.CallRequestRefresh(0);
            await InsertArticles(item.Articles, 1, total, raiseProgressChangedEvents, Enums.CacheType.Minor);
            await InsertArticleImages(item.Articles, 2, total, raiseProgressChangedEvents, Enums.CacheType.Minor);
            await InsertTags(item.Tags, 3, total, raiseProgressChangedEvents, Enums.CacheType.Minor);
            await InsertWidgets(item.Widgets, 4, total, raiseProgressChangedEvents, Enums.CacheType.Minor);
            await InsertSections(item.Sections, 5, total, raiseProgressChangedEvents);
            await InsertSectionImages(item.Sections, 6, total, raiseProgressChangedEvents);
            await InsertThemeToIssue(item.Issues, 7, total, raiseProgressChangedEvents);
            await InsertIssues(item.Issues, 8, total, raiseProgressChangedEvents);
            await InsertIssueImages(item.Issues, 9, total, raiseProgressChangedEvents);
            await InsertContentVersion(item.ContentVersion, rootParentId, 10, total, raiseProgressChangedEvents);
            await InsertArticleExceptionOrder(item, 11, total, raiseProgressChangedEvents, Enums.CacheType.Minor);
            _refreshInstallProgressService.CallRequestRefresh(1);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Each part of the structure package is written only when it is present. Indices run 2 to 11
    /// of 11, so the last reported step is exactly 1.0, and the opening refresh starts at 0.25. The
    /// version row needs both StructureVersion and ApplicationSettings, because its EntityId is
    /// read from the settings.
    /// </summary>
    public async Task<bool> BulkInsertUpdateStructureCache(AppStructureModel item, string rootParentId, bool raiseProgressChangedEvents = true)
    {
        try
        {
            int total = 11;
            _refreshInstallProgressService.CallRequestRefresh(0.25);
            if (item.StructureVersion != null && item.ApplicationSettings != null)
            {
                await InsertContentVersion(item.StructureVersion, item.ApplicationSettings.Where(x => x.Key == "RelatedEntityId").Select(x => x.Value).FirstOrDefault()!, 2, total, raiseProgressChangedEvents);
            }
            if (item.ApplicationSettings != null)
            {
                await InsertSettings(item.ApplicationSettings, 3, total, raiseProgressChangedEvents);

            }
            if (item.Themes != null)
            {
                await InsertThemes(item.Themes, 4, total, raiseProgressChangedEvents);

            }
            if (item.Widgets != null)
            {
                await InsertWidgets(item.Widgets, 5, total, raiseProgressChangedEvents);
            }
            if (item.Issues != null)
            {
                await InsertIssues(item.Issues, 6, total, raiseProgressChangedEvents);

            }
            if (item.Issues != null)
            {
                await InsertIssueImages(item.Issues, 7, total, raiseProgressChangedEvents);
            }
            if (item.Issues != null)
            {
                await InsertThemeToIssue(item.Issues, 8, total, raiseProgressChangedEvents);

            }
            if (item.Layouts != null)
            {
                await InsertLayouts(item.Layouts, 9, total, raiseProgressChangedEvents);
            }
            if (item.Layouts != null)
            {
                await InsertLayoutWidgets(item.Layouts, 10, total, raiseProgressChangedEvents);
            }
            if (item.MergedPublications != null)
            {
                await InsertMergedPublications(item.MergedPublications, 11, total, raiseProgressChangedEvents);
            }

            _refreshInstallProgressService.CallRequestRefresh(1);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Writes one issue's content: sections, their images, articles, article images and tags, all
    /// in Major mode, so no prior rows are removed. Step 5 of 5 reports 1.0.
    /// </summary>
    public async Task<bool> BulkInsertUpdateContentCache(IssuePacketModel item, string rootParentId, bool raiseProgressChangedEvents = true)
    {
        try
        {
            int total = 5;
            _refreshInstallProgressService.CallRequestRefresh(0.25);
            await InsertSections(item.Sections, 1, total, raiseProgressChangedEvents);
            await InsertSectionImages(item.Sections, 2, total, raiseProgressChangedEvents);
            await InsertArticles(item.Articles, 3, total, raiseProgressChangedEvents);
            await InsertArticleImages(item.Articles, 4, total, raiseProgressChangedEvents);
            await InsertTags(item.Tags, 5, total, raiseProgressChangedEvents);
            _refreshInstallProgressService.CallRequestRefresh(1);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Only articles and their images are written, reported as steps 3 and 4 of 5 (0.6 and 0.8).
    /// The refresh message goes through WeakReferenceMessenger after progress reaches 1, and only
    /// when at least one article arrived.
    /// </summary>
    public async Task<bool> BulkInsertUpdateArticleCache(UpdateArticleModel item, string rootParentId, bool raiseProgressChangedEvents = true)
    {
        try
        {
            int total = 5;
            _refreshInstallProgressService.CallRequestRefresh(0.25);
            if (item.Articles != null)
            {
                await InsertArticles(item.Articles, 3, total, raiseProgressChangedEvents);
            }
            if (item.Articles != null)
            {
                await InsertArticleImages(item.Articles, 4, total, raiseProgressChangedEvents);
            }

            _refreshInstallProgressService.CallRequestRefresh(1);
            if (item.Articles != null && item.Articles.Count() > 0)
            {
                WeakReferenceMessenger.Default.Send("RefreshIssueContent");
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Doubles every single quote so values stay inside their SQL string literal: it's becomes
    /// it''s. A null value stays null, which string concatenation turns into empty text.
    /// </summary>
    private static string? EscapeSqlValue(string? value)
    {
        return value?.Replace("'", "''");
    }

    /// <summary>
    /// Converts the step into a fraction rounded to two places: index 4 of 17 is 0.2353, which is
    /// sent as 0.24. Nothing is sent when raiseProgressChangedEvents is false. All callers here
    /// pass a positive total.
    /// </summary>
    private void SetProgress(int index, int total, bool raiseProgressChangedEvents)
    {
        if (raiseProgressChangedEvents)
        {
            var percent = Math.Round((double)index / total, 2);
            _refreshInstallProgressService.CallRequestRefresh(percent);

        }
    }

    /// <summary>
    /// Deleting first means the table holds exactly one version row after every install, which the
    /// version readers rely on when they take the first row. ContentType is stored as the enum's
    /// name text.
    /// </summary>
    private async Task InsertContentVersion(ContentVersionModel item, string rootParentId, int index, int total, bool raiseProgressChangedEvents)
    {
        await ExecuteSQLCommandAsync("DELETE FROM ContentVersion");

        var structureVersion = new ContentVersion()
        {
            Id = item.Id,
            ContentRecieved = item.ContentRecieved,
            ContentType = item.ContentType.ToString(),
            EntityId = rootParentId
        };
        await _baseRepoAsync.InsertValueAsync(structureVersion);
        SetProgress(index, total, raiseProgressChangedEvents);
    }

    private async Task InsertSettings(IEnumerable<ApplicationSettingsModel> items, int index, int total, bool raiseProgressChangedEvents)
    {
        // Settings rows keep the package's ids and are written without a prior delete, unlike
        // widgets and themes, which clear matching ids first.
        var applicationinfos = items.Select(x => new Settings
        {
            Id = x.Id.ToString(),
            Key = x.Key,
            Value = x.Value
        });
        await _baseRepoAsync.InsertOrReplaceAllValuesAsync(applicationinfos);
        SetProgress(index, total, raiseProgressChangedEvents);
    }

    public async Task InsertMergedPublications(IEnumerable<MergedPublicationModel> items, int index, int total, bool raiseProgressChangedEvents)
    {
        // Without ToList the projection is deferred, so it runs twice: once to collect the ids to
        // delete and once for the insert. Both runs yield the same values.
        var allMergrdPublications = items.Select(x => new MergedPublications
        {
            Id = x.Id,
            ParentPublicationId = x.ParentPublicationId,
            PublicationId = x.PublicationId,
            Name = x.Name,
            HexColor = x.HexColor,
            Order = x.Order,
            ContentType = x.ContentType
        });

        await RemoveMergedPublications(allMergrdPublications.Select(x => x.Id.ToString()).ToList());
        await _baseRepoAsync.InsertOrReplaceAllValuesAsync(allMergrdPublications);
        SetProgress(index, total, raiseProgressChangedEvents);
    }

    private async Task InsertWidgets(IEnumerable<WidgetModel> items, int index, int total, bool raiseProgressChangedEvents, Enums.CacheType appContentInstallTypes = Enums.CacheType.Major)
    {
        var widgets = items.Select(x => new Widget
        {
            Id = x.Id.ToString(),
            ParentId = x.ParentId.ToString(),
            LinkedPublicationId = x.LinkedPublicationId,
            SkipIssues = x.SkipIssues,
            ComponentStyles = x.ComponentStyles,
            GeneralProperties = x.GeneralProperties,
            Filter = x.Filter,
            Skip = x.Skip,
            Take = x.Take,
            Order = x.Order,
            WidgetStyle = x.WidgetStyle,
            WidgetType = x.WidgetType
        });
        // Rows with the incoming ids are deleted before writing, so a widget is always stored as
        // the package describes it.
        await RemoveWidgets(widgets.Select(x => x.Id).ToList());
        await _baseRepoAsync.InsertOrReplaceAllValuesAsync(widgets);
        SetProgress(index, total, raiseProgressChangedEvents);
    }

    private async Task InsertThemes(IEnumerable<ThemeModel> items, int index, int total, bool raiseProgressChangedEvents)
    {
        var themes = items.Select(x => new Theme
        {
            Id = x.Id,
            Css = x.Css
        });

        // Matching ids are deleted first, so the plain insert that follows does not meet a stored
        // row with the same id.
        await RemoveThemes(themes.Select(x => x.Id).ToList());
        await _baseRepoAsync.InsertAllValuesAsync(themes);
        SetProgress(index, total, raiseProgressChangedEvents);
    }

    private async Task InsertLayouts(IEnumerable<LayoutModel> items, int index, int total, bool raiseProgressChangedEvents, Enums.CacheType appContentInstallTypes = Enums.CacheType.Major)
    {
        var layouts = items.Select(x => new Layout
        {
            Id = x.Id,
            Json = x.Json,
            Name = x.Name
        }).ToList();


        await _baseRepoAsync.InsertOrReplaceAllValuesAsync(layouts);
        SetProgress(index, total, raiseProgressChangedEvents);
    }

    private async Task InsertLayoutWidgets(IEnumerable<LayoutModel> items, int index, int total, bool raiseProgressChangedEvents, Enums.CacheType appContentInstallTypes = Enums.CacheType.Major)
    {
        var layoutWidgets = new List<LayoutWidget>();
        foreach (var layout in items)
        {
            // Layout widgets are flattened across all layouts, and each one takes its parent
            // layout's Id as LayoutId so GetLayoutWidgets can find it.
            layoutWidgets.AddRange(layout.Widgets.Select(x => new LayoutWidget
            {
                Id = x.Id,
                LayoutId = layout.Id,
                Name = x.Name,
                HTML = x.HTML,
                Json = x.Json
            }).ToList());
        }

        await _baseRepoAsync.InsertOrReplaceAllValuesAsync(layoutWidgets);
        SetProgress(index, total, raiseProgressChangedEvents);
    }

    private async Task InsertIssues(IEnumerable<IssueModel> items, int index, int total, bool raiseProgressChangedEvents)
    {
        // Existing folder rows are read first so that each issue's local IsDownloaded flag
        // survives a reinstall. An issue not yet stored gets false, the default bool from
        // FirstOrDefault.
        var folders = await GetIssues(items.Select(x => x.Folder.Id.ToString()).ToList());

        // IsSelected is always reset to false, and a missing PublishedDate becomes the local
        // DateTime.Now at install time.
        var issues = items.Select(x => new Folder
        {
            Id = x.Folder.Id.ToString(),
            ParentId = x.Folder.ParentId.ToString(),
            ContentPublishingType = x.Folder.ContentPublishingType,
            Group = x.Folder.Group,
            ImageId = x.Folder.ImageId.ToString() ?? string.Empty,
            IsDownloaded = folders.Where(o => o.Id == x.Folder.Id.ToString()).Select(folder => folder.IsDownloaded).FirstOrDefault(),
            IsDownloading = x.Folder.IsDownloading ?? false,
            IsMasterFolder = x.Folder.IsMasterFolder,
            IsSelected = false,
            Name = x.Folder.Name,
            PublishedDate = x.Folder.PublishedDate ?? DateTime.Now,
            Subtitle = x.Folder.Subtitle,
            UpdatedDate = x.Folder.UpdatedDate,
            WidgetLayoutId = x.Folder.WidgetLayoutId.ToString() ?? string.Empty,
            Level = x.Folder.Level,
            Order = x.Folder.Order
        });

        await _baseRepoAsync.InsertOrReplaceAllValuesAsync(issues);
        SetProgress(index, total, raiseProgressChangedEvents);
    }

    private async Task InsertIssueImages(IEnumerable<IssueModel> items, int index, int total, bool raiseProgressChangedEvents)
    {
        var issueImages = items.Select(x => new Image
        {
            Id = x.Image.Id.ToString(),
            ParentId = x.Image.ParentId.ToString(),
            Source = x.Image.Source,
            Caption = x.Image.Caption,
            Location = x.Image.Location,
            DeletedTimeStamp = x.Image.DeletedTimeStamp.ToString() ?? string.Empty,
            UpdatedTimeStamp = x.Image.UpdatedTimeStamp.ToString() ?? string.Empty
        }).ToList();
        // Existing images with the incoming ids are deleted before they are written again.
        await RemoveIssueImages(issueImages.Select(x => x.Id).ToList());
        await _baseRepoAsync.InsertOrReplaceAllValuesAsync(issueImages);
        SetProgress(index, total, raiseProgressChangedEvents);

    }

    private async Task InsertThemeToIssue(IEnumerable<IssueModel> items, int index, int total, bool raiseProgressChangedEvents)
    {
        // Each row links an issue id to a theme id. GetParentTheme joins this table to Themes by
        // ThemeId.
        var issues = items.Select(x => new ThemeToIssue
        {
            IssueId = x.ThemeToIssue.IssueId.ToString(),
            ThemeId = x.ThemeToIssue.ThemeId.ToString() ?? string.Empty,
        });

        await _baseRepoAsync.InsertOrReplaceAllValuesAsync(issues);
        SetProgress(index, total, raiseProgressChangedEvents);

    }

    private async Task InsertSections(IEnumerable<SectionModel> items, int index, int total, bool raiseProgressChangedEvents)
    {
        // Unlike InsertIssues, sections take IsDownloaded straight from the package rather than
        // keeping the stored value.
        var folders = items.Select(x => new Folder
        {
            Id = x.Folder.Id.ToString(),
            ParentId = x.Folder.ParentId.ToString(),
            ContentPublishingType = x.Folder.ContentPublishingType,
            Group = x.Folder.Group,
            ImageId = x.Folder.ImageId.ToString() ?? string.Empty,
            IsDownloaded = x.Folder.IsDownloaded,
            IsDownloading = x.Folder.IsDownloading ?? false,
            IsMasterFolder = x.Folder.IsMasterFolder,
            IsSelected = false,
            Name = x.Folder.Name,
            PublishedDate = x.Folder.PublishedDate ?? DateTime.Now,
            Subtitle = x.Folder.Subtitle,
            UpdatedDate = x.Folder.UpdatedDate,
            WidgetLayoutId = x.Folder.WidgetLayoutId.ToString() ?? string.Empty,
            Level = x.Folder.Level,
            Order = x.Folder.Order
        });

        await _baseRepoAsync.InsertOrReplaceAllValuesAsync(folders);
        SetProgress(index, total, raiseProgressChangedEvents);
    }

    private async Task InsertSectionImages(IEnumerable<SectionModel> items, int index, int total, bool raiseProgressChangedEvents)
    {
        var images = items.Select(x => new Image
        {
            Id = x.Image.Id.ToString(),
            ParentId = x.Image.ParentId.ToString(),
            Source = x.Image.Source,
            Caption = x.Image.Caption,
            Location = x.Image.Location,
            DeletedTimeStamp = x.Image.DeletedTimeStamp.ToString() ?? string.Empty,
            UpdatedTimeStamp = x.Image.UpdatedTimeStamp.ToString() ?? string.Empty
        }).ToList();

        await _baseRepoAsync.InsertOrReplaceAllValuesAsync(images);
        SetProgress(index, total, raiseProgressChangedEvents);
    }

    private async Task InsertArticles(IEnumerable<ArticleModel> items, int index, int total, bool raiseProgressChangedEvents, Enums.CacheType appContentInstallTypes = Enums.CacheType.Major)
    {
        // BaseUrl is always written as an empty string, whatever the package holds.
        var articles = items.Select(x => new Article
        {
            Id = x.Id.ToString(),
            BaseUrl = string.Empty,
            Content = x.Content,
            ExternalId = x.ExternalId,
            ImageId = x.ImageId,
            Name = x.Name,
            ParentId = x.ParentId.ToString(),
            PublishedDate = x.PublishedDate,
            Summary = x.Summary,
            WebLink = x.WebLink,
            Level = x.Level,
            Order = x.Order
        });

        // In Minor mode the incoming article ids are deleted first, so each article is stored
        // fresh from the package.
        if (Enums.CacheType.Minor == appContentInstallTypes)
        {
            await RemoveArticles(articles.Select(x => x.Id).ToList());
        }
        await _baseRepoAsync.InsertOrReplaceAllValuesAsync(articles);
        SetProgress(index, total, raiseProgressChangedEvents);
    }

    private async Task InsertArticleImages(IEnumerable<ArticleModel> items, int index, int total, bool raiseProgressChangedEvents, Enums.CacheType appContentInstallTypes = Enums.CacheType.Major)
    {
        var images = items.Select(x => new Image
        {
            Id = x.Image.Id.ToString(),
            ParentId = x.Image.ParentId.ToString(),
            Source = x.Image.Source,
            Caption = x.Image.Caption,
            Location = x.Image.Location,
            DeletedTimeStamp = x.Image.DeletedTimeStamp.ToString() ?? string.Empty,
            UpdatedTimeStamp = x.Image.UpdatedTimeStamp.ToString() ?? string.Empty
        }).ToList();
        // Minor mode deletes by parent, not by image id: an incoming image for article A first
        // removes every stored image under A, including ones the package no longer lists.
        if (Enums.CacheType.Minor == appContentInstallTypes)
        {
            await RemoveImages(images.Select(x => x.ParentId).ToList());
        }
        await _baseRepoAsync.InsertOrReplaceAllValuesAsync(images);
        SetProgress(index, total, raiseProgressChangedEvents);
    }

    private async Task InsertArticleExceptionOrder(CacheModel item, int index, int total, bool raiseProgressChangedEvents, Enums.CacheType appContentInstallTypes = Enums.CacheType.Major)
    {
        // Every exception-order row gets a new Guid id. In Minor mode the whole table is emptied
        // first, so it ends up holding only the new package's ordering.
        var exceptionOrders = item.ArticleOrder.Select(x => new ArticleExceptionOrder
        {
            Id = Guid.NewGuid().ToString(),
            ArticleId = x.ArticleId,
            ReferenceId = x.ReferenceId,
            Order = x.Order
        }).ToList();
        if (Enums.CacheType.Minor == appContentInstallTypes)
        {
            await _baseRepoAsync.ExecuteScalarCommand("DELETE FROM ArticleExceptionOrder");
        }

        await _baseRepoAsync.InsertAllValuesAsync(exceptionOrders);
        SetProgress(index, total, raiseProgressChangedEvents);
    }

    private async Task InsertTags(IEnumerable<TagModel> items, int index, int total, bool raiseProgressChangedEvents, Enums.CacheType appContentInstallTypes = Enums.CacheType.Major)
    {
        // Tags get a fresh Guid on every install. In Minor mode the old tags are removed by
        // ArticleId, so each article ends up with only the incoming tags.
        var tags = items.Select(x => new Tag
        {
            Id = Guid.NewGuid().ToString(),
            ArticleId = x.ArticleId.ToString(),
            Name = x.Name,
            Order = x.Order
        }).ToList();
        if (Enums.CacheType.Minor == appContentInstallTypes)
        {
            await RemoveTags(tags.Select(x => x.ArticleId).ToList());
        }
        await _baseRepoAsync.InsertOrReplaceAllValuesAsync(tags);
        SetProgress(index, total, raiseProgressChangedEvents);
    }

    /// <summary>
    /// The remove helpers all escape each id and build an IN list. An empty list becomes IN ( '' ),
    /// which matches only empty-string keys.
    /// </summary>
    private async Task<bool> RemoveTags(List<string> ids)
    {
        var query = @"
                DELETE
                FROM Tags
                WHERE ArticleId IN ( '" + string.Join("', '", ids.Select(EscapeSqlValue)) + "' )";

        return await _baseRepoAsync.ExecuteScalarCommand(query);
    }

    private async Task<bool> RemoveArticles(List<string> ids)
    {
        var query = @"
                DELETE
                FROM ArticleHtml
                WHERE Id IN ( '" + string.Join("', '", ids.Select(EscapeSqlValue)) + "' )";

        return await _baseRepoAsync.ExecuteScalarCommand(query);
    }

    private async Task<bool> RemoveImages(List<string> ids)
    {
        var query = @"
                DELETE
                FROM Image
                WHERE ParentId IN ( '" + string.Join("', '", ids.Select(EscapeSqlValue)) + "' )";

        return await _baseRepoAsync.ExecuteScalarCommand(query);
    }

    private async Task<bool> RemoveWidgets(List<string> ids)
    {
        var query = @"
                DELETE
                FROM Widget
                WHERE Id IN ( '" + string.Join("', '", ids.Select(EscapeSqlValue)) + "' )";

        return await _baseRepoAsync.ExecuteScalarCommand(query);
    }
    private async Task<bool> RemoveMergedPublications(List<string> ids)
    {
        var query = @"
                DELETE
                FROM MergedPublications
                WHERE Id IN ( '" + string.Join("', '", ids.Select(EscapeSqlValue)) + "' )";

        return await _baseRepoAsync.ExecuteScalarCommand(query);
    }

    private async Task<bool> RemoveThemes(List<string> ids)
    {
        var query = @"
                DELETE
                FROM Themes
                WHERE Id IN ( '" + string.Join("', '", ids.Select(EscapeSqlValue)) + "' )";

        return await _baseRepoAsync.ExecuteScalarCommand(query);
    }

    /// <summary>
    /// Reads the stored folder rows for the given ids; InsertIssues uses them to keep each folder's
    /// IsDownloaded flag.
    /// </summary>
    private async Task<IEnumerable<Folder>?> GetIssues(List<string> ids)
    {
        var query = @"
                SELECT *
                FROM Folder
                WHERE Id IN ( '" + string.Join("', '", ids.Select(EscapeSqlValue)) + "' )";

        return await _baseRepoAsync.GetQueryAsync<Folder>(query);
    }

    private async Task<bool> RemoveIssueImages(List<string> ids)
    {
        var query = @"
                DELETE
                FROM Image
                WHERE Id IN ( '" + string.Join("', '", ids.Select(EscapeSqlValue)) + "' )";
        return await _baseRepoAsync.ExecuteScalarCommand(query);
    }

    #endregion

    public async Task<bool> UpdateFolderDownloadedAsync(string id)
    {
        // Marking a folder downloaded also clears IsDownloading but leaves IsDownloadInQueue as it
        // was.
        var sqlQuery = "UPDATE Folder SET IsDownloaded = 1, IsDownloading = 0 WHERE Id = '" + EscapeSqlValue(id) + "'";
        return await ExecuteSQLCommandAsync(sqlQuery);
    }

    public async Task<bool> UpdateFolderIsDownloadingAsync(string id)
    {
        var sqlQuery = "UPDATE Folder SET IsDownloading = 1 WHERE Id = '" + EscapeSqlValue(id) + "'";
        return await ExecuteSQLCommandAsync(sqlQuery);
    }

    public async Task<bool> UpdateFolderIsDownloadingQueueAsync(string id)
    {
        // Sets only the queue flag. GetDownloads lists the folder as soon as any one of the three
        // flags is set.
        var sqlQuery = "UPDATE Folder SET IsDownloadInQueue = 1 WHERE Id = '" + EscapeSqlValue(id) + "'";
        return await ExecuteSQLCommandAsync(sqlQuery);
    }

    /// <summary>
    /// A missing folder gives a new empty Folder, so callers check its Id rather than null.
    /// </summary>
    public async Task<Folder?> CheckFolderAvailableAsync(string id)
    {
        var sqlQuery = "SELECT * FROM Folder WHERE Id = '" + EscapeSqlValue(id) + "'";
        var result = await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery);
        if (result.Count == 0)
        {
            return new Folder();
        }
        return result.FirstOrDefault() ?? new Folder();
    }

    public async Task<List<Folder>?> GetDownloads()
    {
        var settings = await GetBasicAppInfoAsync();
        // Lists the root's folders that are downloaded, downloading or queued. With no settings
        // the parent filter becomes '' and usually matches nothing.
        var sqlQuery = "SELECT * FROM Folder WHERE (IsDownloaded=1 OR IsDownloading=1 OR IsDownloadInQueue=1) AND ParentId = '" + EscapeSqlValue(settings?.RootParentId) + "'";
        return await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery);
    }

    /// <summary>
    /// The order matters. Articles and child folders of the download go first. The image sweep then
    /// removes any image whose parent no longer exists as a folder or article anywhere in the
    /// store, and the tag sweep drops tags whose article is gone. Finally the folder's own flags
    /// are reset, and the folder row itself is kept.
    /// </summary>
    public async Task DeleteDownload(string id)
    {
        var folderId = EscapeSqlValue(id);
        var sqlCommands = new List<string> { "DELETE FROM ArticleHTML WHERE ParentId='" + folderId + "'", "DELETE FROM Folder WHERE ParentId='" + folderId + "'", "DELETE FROM Image WHERE ParentId NOT IN (SELECT Id FROM Folder UNION SELECT Id FROM ArticleHTML)", "DELETE FROM Tags WHERE ArticleId NOT IN (SELECT Id FROM ArticleHTML)", "UPDATE Folder SET IsDownloading = 0,IsDownloaded=0,IsDownloadInQueue=0  WHERE Id = '" + folderId + "'" };
        foreach (var item in sqlCommands)
        {
            await ExecuteSQLCommandAsync(item);
        }
    }

    public async Task<string?> GetHelpText()
    {
        // Reads the HelpText setting; empty text when it is not stored.
        return await GetSettingsForKeyAsync("HelpText");
    }

    public async Task<string?> GetEmail()
    {
        // Returns the SupportDetails setting value; empty text when absent.
        return await GetSettingsForKeyAsync("SupportDetails");
    }

    public async Task<List<KeyValuePair<string, string>>?> GetFoldersWithTimeStampsByParent()
    {
        var settings = await GetBasicAppInfoAsync();
        var sqlQuery = @"SELECT f.Id, f.UpdatedDate, f.ContentPublishingType FROM Folder f 
                INNER JOIN Structure s 
                ON s.NodeId = f.Id
                WHERE s.ParentId = '" + settings?.RootParentId.ToLower() + @"' AND f.IsDownloaded = 1";
        // The result is built from GetDownloads, so folders still downloading or queued are
        // included as well as downloaded ones.
        var folders = await GetDownloads();

        // Returns null when the listed folders contain no downloaded one; otherwise one
        // Id/UpdatedDate pair is added per listed folder.
        if (folders?.Where(x => x.IsDownloaded == true)?.ToList()?.Count == 0)
        {
            return null;
        }
        else
        {
            var folderTimeStamps = new List<KeyValuePair<string, string>>();
            foreach (var item in folders!)
            {
                if (!string.IsNullOrWhiteSpace(item.ContentPublishingType))
                {
                    // Enum.Parse throws ArgumentException when ContentPublishingType is not a
                    // ContentTypes name, which aborts the whole list.
                    var contentType = (ContentTypes)Enum.Parse(typeof(ContentTypes), item.ContentPublishingType!);
                }

                folderTimeStamps.Add(new KeyValuePair<string, string>(item.Id, item.UpdatedDate));
            }
            return folderTimeStamps;
        }
    }

    public async Task<string> GetDateForLatestFolderByParent()
    {
        // Takes the newest PublishedDate among folders that have a Structure row and a non-null
        // date.
        var sqlQuery = @"SELECT f.PublishedDate FROM Folder f
            INNER JOIN Structure s
            ON s.NodeId = f.Id
            WHERE f.PublishedDate Not null
            ORDER BY f.PublishedDate DESC";

        var folders = await _baseRepoAsync.GetQueryAsync<Folder>(sqlQuery);

        // No matching folder gives null despite the non-nullable return type. Otherwise the date
        // is formatted with the current culture.
        if (folders == null || folders.Count == 0)
        {
            return null!;
        }
        else
        {
            return folders.FirstOrDefault()!.PublishedDate.ToString();
        }
    }

    /// <summary>
    /// With no DataBaseVersion row the method returns 14. When several rows exist, the smallest
    /// integer wins: values "15" and "16" give 15. Rows exist but none parse as integers gives 0.
    /// </summary>
    public async Task<int> GetCurrentDBVersion()
    {
        var sqlQuery = string.Format("SELECT Value FROM Settings WHERE Key = 'DataBaseVersion'");
        var items = await _baseRepoAsync.GetQueryAsync<Settings>(sqlQuery);
        if (items == null || items.Count == 0)
        {
            return 14;
        }
        else
        {
            var versionList = new List<int>();
            foreach (var item in items)
            {
                var version = 0;
                if (int.TryParse(item.Value, out version))
                {
                    versionList.Add(version);
                }
            }
            if (versionList.Count > 0)
            {
                return versionList.Min();
            }
            else
            {
                return 0;
            }
        }
    }

    public async Task SaveUserInfo(List<AppUser> result)
    {
        // Writes the whole user list in one call to the base repository.
        await _baseRepoAsync.InsertOrReplaceAllValuesAsync(result);
    }

    public async Task<AppUser?> GetCurrentUser()
    {
        // IsCurrentUser is compared with the text '1'. The first matching row is returned, or null
        // when none matches or the query yields null.
        var sqlQuery = "SELECT * FROM User a WHERE a.IsCurrentUser = '1'";
        return (await _baseRepoAsync.GetQueryAsync<AppUser>(sqlQuery))?.FirstOrDefault();
    }

    public async Task<string?> GetCurrentUserId()
    {
        // Reads only the current user's Id, giving null when no user row is flagged current.
        var sqlQuery = "SELECT Id FROM User a WHERE a.IsCurrentUser = '1'";
        return (await _baseRepoAsync.GetQueryAsync<AppUser>(sqlQuery))?.FirstOrDefault()?.Id;
    }

    public async Task<AppUser?> GetCurrentWebUser()
    {
        // The web user lives in browser local storage under LoggedInUser, not in the User table;
        // null when nothing is stored.
        var user = await _localStorageService.GetDataAsync<AppUser>("LoggedInUser");
        if (user != null)
        {
            return user;
        }
        else
        {
            return null;
        }
    }

    public async Task<AppUser?> GetInAppPurchaseUser(string inAppPurchaseToken)
    {
        // Finds a user by the escaped in-app purchase token; null when no row has that UserToken.
        var sqlQuery = "SELECT * FROM User u WHERE u.UserToken = '" + EscapeSqlValue(inAppPurchaseToken) + "'";
        return (await _baseRepoAsync.GetQueryAsync<AppUser>(sqlQuery))?.FirstOrDefault();
    }

}
