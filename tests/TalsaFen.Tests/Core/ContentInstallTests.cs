/*
 * Checks what the content service and repository do around installing a publication from the hub.
 * A first install builds issues, sections, articles and widgets. A failing bulk step returns false
 * without blocking a later install. Template downloads report back through CompleteRequested, and
 * permission checks read the current user's permission list.
 */
using Microsoft.Extensions.Configuration;
using TalsaFen.Core.Models.AppStructure;
using TalsaFen.Core.Models.ContactForm;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Models.Enums;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Core;

public class ContentInstallTests(HubFixture hub) : AppTest(hub)
{
    /// <summary>
    /// Publication is the id given to the repository and to the permission check. Spring and Summer
    /// are the ids of its two issues, also passed as template ids.
    /// </summary>
    private const string Publication = "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d01";
    private const string Spring = "1a000000-0000-4000-8000-000000000001", Summer = "1a000000-0000-4000-8000-000000000002";

    [Fact]
    public async Task FirstRunInstallsThePublicationFromTheHub()
    {
        await InstallContent();

        var repository = Get<IContentRepository>();
        var issues = await repository.GetAllMasterFoldersAsync();
        // The install yields two master folders. Only the first issue's first section is opened
        // further, and each of its articles must carry markup in Content.
        Assert.Equal(2, issues.Count);
        var sections = await repository.GetFoldersByParentId(issues[0].Id);
        Assert.Equal(2, sections.Count);
        var articles = await repository.GetAllChildArticlesAsync(sections[0].Id);
        Assert.NotEmpty(articles);
        Assert.All(articles, a => Assert.Contains("<", a.Content));
        Assert.NotEmpty(await repository.GetAllWidgetsList());
    }

    [Fact]
    public async Task ContactServiceDeliversTheMessageToTheHub()
    {
        // A fresh Guid makes the message unique, so finding it in the shared sent-messages.jsonl
        // shows this send wrote it.
        var message = "Help needed " + Guid.NewGuid();

        Assert.True(await Get<IContactService>().SendEmailAsync(new ContactFormModel { Name = "Dana Reader", Email = "dana.reader@example.org", Message = message }));
        Assert.Contains(message, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ContentHubData", "sent-messages.jsonl")));
    }

    [Fact]
    public async Task AFailedInstallIsReportedAsFailed()
    {
        var repository = Get<IContentRepository>();

        // A packet without a content version, an article without an image: a step throws.
        Assert.False(await repository.BulkInsertUpdateMajorCache(new CacheModel { CacheType = CacheType.Major }, Publication));
        Assert.False(await repository.BulkInsertUpdateContentCache(new IssuePacketModel { Articles = [new ArticleModel { Id = Guid.NewGuid(), Name = "Note" }] }, Publication));
        // Both failed steps return false rather than throwing, and a full install afterwards still
        // succeeds.
        Assert.True(await Get<IContentService>().InstantiateContentAsync(true));
    }

    [Fact]
    public async Task TwoTemplateDownloadsReportTheirOwnIds()
    {
        await InstallContent();
        var content = Get<IContentService>();
        var reported = new List<string>();
        // The list is locked on every write and on the read, and ordering the ids makes the check
        // independent of which download reports first.
        content.CompleteRequested += (id, _) => { lock (reported) reported.Add(id); };

        await content.GetDownloadTemplate(Spring);
        await content.GetDownloadTemplate(Summer);

        await Eventually(() => { lock (reported) Assert.Equal([Spring, Summer], reported.Order()); });
    }

    [Fact]
    public async Task PermissionNeedsThePublicationsAbbreviationAsAnEntryOfTheList()
    {
        Get<IConfiguration>()["NeedPermissionValidation"] = "true";
        var repository = Get<IContentRepository>();
        var content = Get<IContentService>();
        // With NeedPermissionValidation on, a user whose list is the single entry CMRX is refused
        // both before and after install. The later list FND,CMR, with two comma-separated entries,
        // is accepted.
        await repository.SaveUserInfo([new AppUser { Id = "u-9", IsAuthorized = true, IsCurrentUser = true, PermissionList = "CMRX" }]);

        Assert.False(await content.ValidatePermission(Publication));
        await InstallContent();
        Assert.False(await content.ValidatePermission(Publication));
        await repository.SaveUserInfo([new AppUser { Id = "u-9", IsAuthorized = true, IsCurrentUser = true, PermissionList = "FND,CMR" }]);
        Assert.True(await content.ValidatePermission(Publication));
    }
}
