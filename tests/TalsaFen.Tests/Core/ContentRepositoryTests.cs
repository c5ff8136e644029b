/*
 * Exercises the repository's master-folder paging, download bookkeeping, delete and reset cleanup,
 * and reference lookup on an installed publication. Image and Tags rows are read directly through
 * the base repository to see what each call left behind.
 */
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Core;

public class ContentRepositoryTests(HubFixture hub) : AppTest(hub)
{
    private const string Publication = "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d01", Merged = "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d02";
    private const string Spring = "1a000000-0000-4000-8000-000000000001", Summer = "1a000000-0000-4000-8000-000000000002";

    private IContentRepository Repository => Get<IContentRepository>();

    /// <summary>
    /// Reads every Image row with raw SQL, so checks see all rows left in the table.
    /// </summary>
    private Task<List<Image>> Images() => Get<IBaseRepositoryAsync>().GetQueryAsync<Image>("SELECT * FROM Image");

    [Fact]
    public async Task APageOfMasterFoldersHoldsTakeFoldersAfterSkip()
    {
        await InstallContent();

        // Summer comes first in the listing: skip 0, take 1 returns Summer, and with the
        // publication given, skip 1, take 1 returns Spring.
        Assert.Equal([Summer], (await Repository.GetAllMasterFoldersAsync(0, 1)).Select(f => f.Id));
        Assert.Equal([Spring], (await Repository.GetAllMasterFoldersAsync(Publication, 1, 1)).Select(f => f.Id));
    }

    [Fact]
    public async Task DownloadsAreThePublicationsOwnAndADeletedOneLeavesNoImagesOrTags()
    {
        await InstallContent();
        await Get<IContentService>().UpdateMajorCacheBasedOnPublication(Merged);
        // A folder of the merged publication is marked downloaded alongside Spring, yet
        // GetDownloads returns only Spring.
        var merged = (await Repository.GetAllMasterFoldersAsync(Merged)).First().Id;
        await Repository.UpdateFolderDownloadedAsync(merged);
        await Repository.UpdateFolderDownloadedAsync(Spring);
        Assert.Equal([Spring], (await Repository.GetDownloads()).Select(f => f.Id));

        var sections = (await Repository.GetFoldersByParentId(Spring)).Select(f => f.Id).ToList();
        // An article placed directly under the issue, with its own tag, checks that the delete
        // reaches the issue's direct articles and their tags, not only the sections' content.
        await Get<IBaseRepositoryAsync>().InsertValueAsync(new Article { Id = "issue-note", ParentId = Spring, Name = "Editor's note" });
        await Get<IBaseRepositoryAsync>().InsertValueAsync(new Tag { Id = "issue-note-tag", ArticleId = "issue-note", Name = "Editorial" });
        await Repository.DeleteDownload(Spring);

        Assert.DoesNotContain(await Images(), i => sections.Contains(i.ParentId));
        Assert.Empty(await Get<IBaseRepositoryAsync>().GetQueryAsync<Tag>("SELECT * FROM Tags WHERE Id = 'issue-note-tag'"));
    }

    [Fact]
    public async Task AResetKeepsOnlyTheIssueImages()
    {
        await InstallContent();

        await Repository.CleaDataAsyncForReset();

        // After the reset, the only images left are the ones whose ParentId is Spring or Summer.
        Assert.Equal([Spring, Summer], (await Images()).Select(i => i.ParentId).Order());
    }

    [Fact]
    public async Task AnArticleWithoutStoredReferencesHasNone()
    {
        await InstallContent();

        Assert.Empty(await Repository.GetReferenceContentByArticleIdAndReferenceId("3c000000-0000-4000-8000-000000000001", "ref1"));
    }
}
