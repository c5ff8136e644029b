/*
 * Renders the home page and its widget components against installed content, then checks which
 * widgets appear, how they are styled and where their items navigate. Several test classes share
 * this setup, but each passes a different key and value to the AppTest base. That lets the same
 * pages run as a plain home, a tabbed home, a home with static widgets and a home chosen by
 * publication. Most tests first wait, up to Wait, until exactly one ButtonWidget has rendered, and
 * only then look at the other widgets. After a click, they read the route from NavigationManager.
 */
using Bunit;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using TalsaFen.Client.Pages;
using TalsaFen.Client.Pages.Components;
using TalsaFen.Client.Shared;
using TalsaFen.Core.Models;
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;
using TalsaFen.Core.States;

namespace TalsaFen.Tests.Client;

public class HomeTests(HubFixture hub) : AppTest(hub, ("HasAuthentication", "false"))
{
    /// <summary>
    /// Id of the publication whose widgets MoreContentPage is asked to show.
    /// </summary>
    private const string Publication = "0b5d6c1e-2f3a-4b4c-8d5e-6f7a8b9c0d01";
    /// <summary>
    /// Upper bound for the waits on widget rendering. Past it, WaitForAssertion fails the test.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task HomeShowsEveryStoredWidgetWithItsStyle()
    {
        await InstallContent();

        var home = Render<TemplateCarouselPage>();

        home.WaitForAssertion(() => Assert.Single(home.FindComponents<ButtonWidget>()), Wait);
        // Every listed type must have at least one rendered instance. Widgets of other types do
        // not fail the test.
        foreach (var type in new[] { typeof(LargeCarouselWidget), typeof(LargeCollectionWidget), typeof(SmallCarouselWidget), typeof(TopStoryWidget),
            typeof(TwoColumnWidget), typeof(SingleColumnWidget), typeof(ImageWidget), typeof(RichTextWidget) })
            Assert.Contains(home.FindComponents<IComponent>(), c => c.Instance.GetType() == type);
        // The rich text editor keeps its stored inline style. Trim drops surrounding whitespace so
        // only the declarations are compared.
        Assert.Equal("background-color: #fdf6e3; padding: 10px;", home.Find(".rt-text-editor").GetAttribute("style").Trim());
        Assert.Contains("Welcome to Coastal Medicine Review", home.Markup);
        // Stored image paths are relative and are shown joined to the hub domain, for example
        // Domain + "images/banner.png".
        Assert.Equal(hub.Domain + "images/banner.png", home.Find(".rt-image-widget img").GetAttribute("src"));
    }

    [Fact]
    public async Task ASmallCarouselOrSingleColumnItemOpensItsArticleInTheReader()
    {
        await InstallContent();
        var home = Render<TemplateCarouselPage>();
        home.WaitForAssertion(() => Assert.Single(home.FindComponents<ButtonWidget>()), Wait);
        var carousel = home.FindComponent<SmallCarouselWidget>();

        await carousel.InvokeAsync(() => carousel.Find(".widget-item-container a").Click());

        // Item links follow /content-carousel/StreamBased/{widget id}/{article id}, using the
        // first item of the clicked widget.
        await Eventually(() => Assert.EndsWith($"/content-carousel/StreamBased/{carousel.Instance.Widget.Id}/{carousel.Instance.Items[0].ArticleId}", Get<NavigationManager>().Uri));

        var column = home.FindComponent<SingleColumnWidget>();

        await column.InvokeAsync(() => column.Find(".widget-item-container-sc a").Click());

        await Eventually(() => Assert.EndsWith($"/content-carousel/StreamBased/{column.Instance.Widget.Id}/{column.Instance.Items[0].ArticleId}", Get<NavigationManager>().Uri));
    }

    [Fact]
    public async Task ALargeCollectionItemOpensInTheWidgetItCameFrom()
    {
        await InstallContent();
        var widgets = await Get<IContentRepository>().GetAllWidgetsList();
        // The item names widgets[1] as its widget, while the collection itself is rendered as
        // widgets[0].
        var item = new WidgetContentModel { WidgetId = widgets[1].Id, ArticleId = "3c000000-0000-4000-8000-000000000001", ArticleName = "Heart Rhythm Monitors at Home" };
        var collection = Render<LargeCollectionWidget>(p => p.Add(c => c.Widgets, widgets).Add(c => c.Widget, widgets[0]).Add(c => c.Items, [item]));

        await collection.InvokeAsync(() => collection.Find(".widget-item-container-lc a").Click());

        // The route carries widgets[1].Id, so the item's own WidgetId decides the route, not the
        // widget that shows it.
        await Eventually(() => Assert.EndsWith($"/content-carousel/StreamBased/{widgets[1].Id}/{item.ArticleId}", Get<NavigationManager>().Uri));
    }

    [Fact]
    public async Task AContainerWithNoWidgetsLoadsWithoutFailing()
    {
        await InstallContent();

        Render<WidgetContainer>(p => p.Add(c => c.Widgets, new List<Widget>()));

        // UnhandledException is a task that completes if rendering throws.
        var failure = Renderer.UnhandledException;
        // If the five-second delay wins the race, no exception surfaced in that time and the test
        // passes.
        Assert.NotSame(failure, await Task.WhenAny(failure, Task.Delay(TimeSpan.FromSeconds(5))));
    }

    [Fact]
    public async Task MoreContentShowsThePublicationsWidgetsAsColumns()
    {
        await InstallContent();

        var page = Render<MoreContentPage>(p => p.Add(c => c.Id, Publication));

        page.WaitForAssertion(() => Assert.Single(page.FindComponents<ButtonWidget>()), Wait);
        // The publication's widgets appear as single columns: no small carousel renders, and
        // exactly two columns do.
        Assert.Empty(page.FindComponents<SmallCarouselWidget>());
        Assert.Equal(2, page.FindComponents<SingleColumnWidget>().Count);
    }

    [Fact]
    public async Task PageShowsItsLayoutsWidgets()
    {
        await InstallContent();

        var page = Render<TalsaFen.Client.Pages.Page>(p => p.Add(c => c.Name, "Main Layout"));

        // The named layout yields two dynamic containers once its widgets load.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".dynamic-container").Count), Wait);
        Assert.Contains("Coastal Medicine Review", page.Find(".header-title").TextContent);
        // Navigation links are emitted as script calls that name the route and the link element
        // id.
        Assert.Contains("NavigationHelper.navigate('/settings', 'nav-link2'", page.Markup);
    }

    [Fact]
    public async Task MenuButtonsOpenTheFlyout()
    {
        await InstallContent();
        var header = Render<HeaderStatic>();
        // The menu icon is served from the hub's DataStore path.
        Assert.StartsWith(hub.Domain + "DataStore/", header.Find(".toggle-button img").GetAttribute("src"));

        // ClickAsync with empty mouse arguments runs the toggle button's handler.
        await header.Find(".toggle-button").ClickAsync(new());

        header.WaitForAssertion(() => Assert.Contains("active", header.Find(".flyout-container").ClassName));
        var layoutHeader = Render<Header>();
        var widget = layoutHeader.WaitForComponent<DynamicWidget>(Wait);
        layoutHeader.WaitForAssertion(() => Assert.Contains("FlyoutMenuHelper.toggleFlyoutMenu()", widget.Markup), Wait);
        // The layout header's markup carries only the script call, so the test invokes
        // ToggleFlyoutMenu itself. Either path must add active to the flyout.
        await layoutHeader.InvokeAsync(widget.Instance.ToggleFlyoutMenu);
        layoutHeader.WaitForAssertion(() => Assert.Contains("active", layoutHeader.Find(".flyout-container").ClassName));
    }

    [Fact]
    public async Task ThumbNavLinksGoToTheirPages()
    {
        await InstallContent();
        var navigation = Get<NavigationManager>();
        // IsFlyout is false here, and the markup must still hold the settings link as a static
        // navigation call.
        var fixedNav = Render<ThumbNavStatic>(p => p.Add(c => c.IsFlyout, false));
        Assert.Contains("navigateStatic('/settings'", fixedNav.Markup);

        // Navigate is called directly because the rendered link holds only a script call. The
        // address must then end in the route.
        await fixedNav.InvokeAsync(() => fixedNav.Instance.Navigate("/settings", "False"));

        await Eventually(() => Assert.EndsWith("/settings", navigation.Uri));
        // ThumbNavV2 takes its links from the named widget of the named layout, so they appear
        // only after that layout loads.
        var layoutNav = Render<ThumbNavV2>(p => p.Add(c => c.LayoutName, "Main Layout").Add(c => c.WidgetName, "Thumb Nav"));
        layoutNav.WaitForAssertion(() => Assert.Contains("navigate('/home', 'nav-link1'", layoutNav.Markup), Wait);
        await layoutNav.InvokeAsync(() => layoutNav.Instance.Navigate("/help", "False"));
        await Eventually(() => Assert.EndsWith("/help", navigation.Uri));
        // ThumbNav gets no parameters yet must still render the search link, with nav-link4 as its
        // element id.
        var dynamicNav = Render<ThumbNav>();
        dynamicNav.WaitForAssertion(() => Assert.Contains("navigate('/search2', 'nav-link4'", dynamicNav.Markup), Wait);
    }
}

/// <summary>
/// Passes TabbedHomePage "true" to the base. The home then renders in MudTabPanel tabs, and the
/// installed content gives exactly one tab, titled Home.
/// </summary>
public class TabbedHomeTests(HubFixture hub) : AppTest(hub, ("TabbedHomePage", "true"))
{
    [Fact]
    public async Task TabbedHomeShowsTheHomeTab()
    {
        await InstallContent();

        var home = Render<TemplateCarouselPage>();

        home.WaitForAssertion(() => Assert.Single(home.FindComponents<ButtonWidget>()), TimeSpan.FromSeconds(10));
        Assert.Equal("Home", Assert.Single(home.FindComponents<MudTabPanel>()).Instance.Text);
    }

    [Fact]
    public async Task TheRefreshMessageBringsTheAlternateHomesTabs()
    {
        // The page is rendered before content is installed, so any tab seen at the end comes after
        // the refresh message.
        var home = Render<TALRARENTemplateCarouselPage>();
        // The message is sent only after the page has registered for string messages. Sent
        // earlier, it would reach no recipient.
        await Eventually(() => Assert.True(WeakReferenceMessenger.Default.IsRegistered<string>(home.Instance)));
        await InstallContent();

        await home.InvokeAsync(() => WeakReferenceMessenger.Default.Send("RefreshHomeContent"));

        home.WaitForAssertion(() => Assert.Equal("Home", Assert.Single(home.FindComponents<MudTabPanel>()).Instance.Text));
    }
}

/// <summary>
/// Passes UseStaticHomeWidget "true" to the base and pulls to refresh on both home pages in turn.
/// </summary>
public class StaticHomeWidgetTests(HubFixture hub) : AppTest(hub, ("UseStaticHomeWidget", "true"))
{
    [Fact]
    public async Task PullToRefreshKeepsTheWidgetsTheHomeShows()
    {
        await InstallContent();
        // isTopOfPage answers true, so the drag counts as starting at the top of the page.
        JSInterop.Setup<bool>("isTopOfPage").SetResult(true);

        await PullToRefresh(Render<TemplateCarouselPage>());
        // The first page is disposed before the second renders, so only one home reacts to the
        // shared refresh state.
        await DisposeComponentsAsync();
        await PullToRefresh(Render<TALRARENTemplateCarouselPage>());
    }

    private async Task PullToRefresh(IRenderedComponent<IComponent> home)
    {
        // Keeps the widget list instance shown before the pull so it can be compared afterwards.
        var shown = home.WaitForComponent<WidgetContainer>().Instance.Widgets;

        await home.Find(".drag-section").TouchStartAsync(new());
        // Setting the shared refresh state to refreshing, after the touch, is what starts the
        // reload.
        Get<RefreshViewState>().SetIsRefreshing(true);

        // A new list instance shows that the widgets were reloaded. The next line requires the
        // same ids in the same order.
        home.WaitForAssertion(() => Assert.NotSame(shown, home.FindComponent<WidgetContainer>().Instance.Widgets));
        Assert.Equal(shown.Select(w => w.Id), home.FindComponent<WidgetContainer>().Instance.Widgets.Select(w => w.Id));
    }
}

/// <summary>
/// Passes a publication id to the base. ClientApp's TemplateCarouselPage must then render
/// TALRARENTemplateCarouselPage instead of the TalsaFen.Client one.
/// </summary>
public class AlternateHomeTests(HubFixture hub) : AppTest(hub, ("PublicationId", "366d49e4-e8db-476a-b739-9168578bd452"))
{
    [Fact]
    public void ItsPublicationGetsTheAlternateHome()
    {
        var home = Render<ClientApp.Pages.TemplateCarouselPage>();

        Assert.True(home.HasComponent<TALRARENTemplateCarouselPage>());
        Assert.False(home.HasComponent<TemplateCarouselPage>());
    }
}
