using TalsaFen.Core.Models.ContactForm;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Core;

public class ContentInstallTests(HubFixture hub) : AppTest(hub)
{
    [Fact]
    public async Task FirstRunInstallsThePublicationFromTheHub()
    {
        await InstallContent();

        var repository = Get<IContentRepository>();
        var issues = await repository.GetAllMasterFoldersAsync();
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
        var message = "Help needed " + Guid.NewGuid();

        Assert.True(await Get<IContactService>().SendEmailAsync(new ContactFormModel { Name = "Dana Reader", Email = "dana.reader@example.org", Message = message }));
        Assert.Contains(message, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ContentHubData", "sent-messages.jsonl")));
    }
}
