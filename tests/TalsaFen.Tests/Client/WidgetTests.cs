using Bunit;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Client;

public class WidgetTests(HubFixture hub) : AppTest(hub)
{
    [Fact]
    public async Task TopStoryShowsAStoredArticle()
    {
        await InstallContent();
        var widget = (await Get<IContentRepository>().GetAllWidgetsList()).Single(w => w.WidgetType == "TopStoryViewModel");

        var container = Render<WidgetContainer>(p => p.Add(c => c.Widgets, [widget]));

        var story = container.WaitForComponent<TopStoryWidget>(TimeSpan.FromSeconds(10));
        var article = await Get<IContentRepository>().GetArticleByIdAsync(story.Instance.Item.ArticleId);
        Assert.Contains(article.Name, story.Markup);
    }
}
