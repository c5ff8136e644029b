using Bunit;
using TalsaFen.Client.Pages;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Client;

public class PickerPageTests(HubFixture hub) : AppTest(hub)
{
    async Task<List<string>> StoredOnceCountIs(int count)
    {
        var repository = Get<IContentRepository>();
        for (var i = 0; i < 100 && (await repository.GetAllSelectedTagTopicsAsync()).Count != count; i++)
            await Task.Delay(100);
        return (await repository.GetAllSelectedTagTopicsAsync()).OrderBy(t => t.Order).Select(t => t.Name).ToList();
    }

    [Fact]
    public async Task TopicsAreAddedReorderedAndRemovedInTheStore()
    {
        await InstallContent();
        var page = Render<PickerPage>();
        page.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "eval"));
        var renders = page.RenderCount;
        await page.InvokeAsync(() => page.Find(".picker-checkbox").Change(true));
        // The toggle's render, then the one after the available topics are rebuilt.
        page.WaitForState(() => page.RenderCount >= renders + 2);
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".topic-header-text").Count));
        var names = page.FindAll(".topic-name-container .topic-name-text").Select(e => e.TextContent).ToList();

        await page.InvokeAsync(() => page.FindAll(".topic-name-container img")[0].Click());
        Assert.Equal([names[0]], await StoredOnceCountIs(1));
        await page.InvokeAsync(() => page.FindAll(".topic-name-container img")[0].Click());
        Assert.Equal([names[0], names[1]], await StoredOnceCountIs(2));
        await page.InvokeAsync(() => page.Find(".picker-checkbox").Change(false));
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".sortable-item").Count));

        await page.InvokeAsync(() => page.FindAll(".sortable-item")[1].DragStart());
        await page.InvokeAsync(() => page.FindAll(".sortable-item")[0].Drop());
        page.WaitForAssertion(() => Assert.Equal(names[1], page.Find(".topic-name-text").TextContent));
        await Task.Delay(300);
        Assert.Equal([names[1], names[0]], await StoredOnceCountIs(2));

        await page.InvokeAsync(() => page.FindAll(".my-topic-name-container img.add-topic")[0].Click());
        Assert.Equal([names[0]], await StoredOnceCountIs(1));
    }
}
