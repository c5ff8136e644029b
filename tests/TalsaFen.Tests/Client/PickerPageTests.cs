/*
 * Drives PickerPage from start to end. Topics are picked from the available list, reordered by
 * drag and drop in the chosen list, and removed again. After each step, Stored polls the
 * repository until the selected topics, sorted by Order, match the expected names. Each step
 * builds on the state the previous one left, so the whole flow runs as a single test.
 */
using Bunit;
using TalsaFen.Client.Pages;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Client;

public class PickerPageTests(HubFixture hub) : AppTest(hub)
{
    /// <summary>The selected topics, in their stored order, once the store holds these.</summary>
    Task Stored(params string[] names) => Eventually(async () =>
        Assert.Equal(names, (await Get<IContentRepository>().GetAllSelectedTagTopicsAsync()).OrderBy(t => t.Order).Select(t => t.Name)));

    [Fact]
    public async Task TopicsAreAddedReorderedAndRemovedInTheStore()
    {
        await InstallContent();
        var page = Render<PickerPage>();
        // The page's first eval call is awaited before the checkbox is touched.
        page.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "eval"));
        // Counted before the toggle so the wait below can tell the toggle's renders from earlier
        // ones.
        var renders = page.RenderCount;
        await page.InvokeAsync(() => page.Find(".picker-checkbox").Change(true));
        // The toggle's render, the one after the available topics are rebuilt, then the toggle
        // handler's own: a click before the rebuild ends finds no topic to add.
        page.WaitForState(() => page.RenderCount >= renders + 3);
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".topic-header-text").Count));
        var names = page.FindAll(".topic-name-container .topic-name-text").Select(e => e.TextContent).ToList();

        // Clicking a topic's icon adds it, and the next topic moves to the top of the available
        // list.
        await page.InvokeAsync(() => page.FindAll(".topic-name-container img")[0].Click());
        await Stored(names[0]);
        page.WaitForAssertion(() => Assert.Equal(names[1], page.Find(".topic-name-container .topic-name-text").TextContent));
        await page.InvokeAsync(() => page.FindAll(".topic-name-container img")[0].Click());
        await Stored(names[0], names[1]);
        await page.InvokeAsync(() => page.Find(".picker-checkbox").Change(false));
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".sortable-item").Count));

        // Dragging the second item onto the first swaps them, so [A, B] becomes [B, A] in the
        // store.
        await page.InvokeAsync(() => page.FindAll(".sortable-item")[1].DragStart());
        await page.InvokeAsync(() => page.FindAll(".sortable-item")[0].Drop());
        page.WaitForAssertion(() => Assert.Equal(names[1], page.Find(".topic-name-text").TextContent));
        await Stored(names[1], names[0]);

        // The first chosen topic is now names[1]. Its icon removes it, leaving only names[0].
        await page.InvokeAsync(() => page.FindAll(".my-topic-name-container img.add-topic")[0].Click());
        await Stored(names[0]);
    }
}
