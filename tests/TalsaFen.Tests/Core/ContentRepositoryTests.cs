using MauiLinux;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.RefreshServices.Logic;
using TalsaFen.Core.Services.Logic;

namespace TalsaFen.Tests.Core;

public class ContentRepositoryTests : IDisposable
{
    private readonly string _dataDirectory = Path.Combine(Path.GetTempPath(), "talsafen-tests-" + Guid.NewGuid());
    private readonly BaseRepositoryAsync _baseRepository;
    private readonly ContentRepository _repository;

    public ContentRepositoryTests()
    {
        LinuxEssentials.Install(_dataDirectory);
        _baseRepository = new BaseRepositoryAsync();
        _repository = new ContentRepository(_baseRepository, new RefreshInstallProgressService(), null, null);
    }

    public void Dispose()
    {
        _baseRepository.Conn.CloseAsync().Wait();
        Directory.Delete(_dataDirectory, true);
    }

    private static ImageModel ImageOf(Guid parentId) => new() { Id = Guid.NewGuid(), ParentId = parentId, Location = "cover.png" };

    private static FolderModel FolderOf(Guid id, Guid parentId, string name, bool isMaster) =>
        new() { Id = id, ParentId = parentId, Name = name, IsMasterFolder = isMaster, PublishedDate = new DateTime(2024, 5, 1) };

    [Fact]
    public async Task MajorCacheInstallsFoldersAndArticles()
    {
        Guid publicationId = Guid.NewGuid(), issueId = Guid.NewGuid(), sectionId = Guid.NewGuid();
        ArticleModel ArticleOf(string name, int day) => new()
        {
            Id = Guid.NewGuid(), ParentId = sectionId, Name = name, Content = "<p>" + name + "</p>",
            PublishedDate = new DateTime(2024, 5, day), Image = ImageOf(sectionId)
        };
        var cache = new CacheModel
        {
            CacheType = CacheType.Major,
            ContentVersion = new ContentVersionModel { Id = Guid.NewGuid(), ContentRecieved = DateTime.UtcNow, ContentType = CacheType.Major },
            ApplicationSettings = [new() { Id = Guid.NewGuid(), Key = "RelatedEntityId", Value = publicationId.ToString() }],
            Issues = [new() { Folder = FolderOf(issueId, publicationId, "May issue", true), Image = ImageOf(issueId), ThemeToIssue = new() { IssueId = issueId, ThemeId = Guid.NewGuid() } }],
            Sections = [new() { Folder = FolderOf(sectionId, issueId, "News", false), Image = ImageOf(sectionId) }],
            Articles = [ArticleOf("Older story", 2), ArticleOf("Newer story", 3)],
        };

        await _repository.BulkInsertUpdateMajorCache(cache, publicationId.ToString());

        var issues = await _repository.GetAllMasterFoldersAsync();
        Assert.Equal("May issue", Assert.Single(issues).Name);
        var sections = await _repository.GetFoldersByParentId(issueId.ToString());
        Assert.Equal("News", Assert.Single(sections).Name);
        var articles = await _repository.GetAllChildArticlesAsync(sectionId.ToString());
        Assert.Equal(["Newer story", "Older story"], articles.Select(a => a.Name));
        Assert.Equal(issueId.ToString(), await _repository.GetParentMasterFolderForNodeIdAsync(articles[0].Id));
    }

    [Fact]
    public async Task BookmarkReadsBackAndDeletes()
    {
        await _repository.InsertBookmarksByArticleId(new BookMark { ArticleId = "a1", ArticleTitle = "Title", Note = "note" });

        var bookmark = await _repository.GetBookmarksByArticleId("a1");
        Assert.Equal(("Title", "note"), (bookmark.ArticleTitle, bookmark.Note));

        await _repository.DeleteBookmarksByArticleId("a1");
        Assert.Null(await _repository.GetAllBookmarks());
    }
}
