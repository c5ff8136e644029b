/*
 * Runs the search service against the hub's articles. One query goes through both the semantic
 * path and the chat path. A second class repeats both calls with refused keys to check the error
 * callers see.
 */
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Tests.Core;

public class AzureSearchServiceTests(HubFixture hub) : AppTest(hub)
{
    [Fact]
    public async Task SemanticQueryAndChatQueryAnswerFromTheHubArticles()
    {
        var search = Get<IAzureSearchService>();

        var semantic = await search.SemanticQuery("vitamin D supplement in winter");
        var chat = await search.ChatQuery("vitamin D supplement in winter");

        // The top semantic hit is checked by both name and id. Highlights on the response and on
        // the result wrap matched query words in em tags.
        Assert.Equal("New Guidance on Vitamin D", semantic.Results[0].Name);
        Assert.Equal("3c000000-0000-4000-8000-000000000006", semantic.Results[0].Id);
        Assert.Contains("<em>winter</em>", semantic.Highlights);
        Assert.Contains("<em>supplement</em>", semantic.Results[0].Highlights);
        Assert.StartsWith("According to \"New Guidance on Vitamin D\"", chat.Text);
    }
}

public class AzureSearchServiceWrongKeyTests(HubFixture hub) : AppTest(hub, ("AI-Search:Azure_Search_Admin_Key", "wrong"), ("AI-Search:Azure_OpenAI_API_Key", "wrong"))
{
    [Fact]
    public async Task ARefusedKeyGivesTheGenericMessage()
    {
        var search = Get<IAzureSearchService>();

        // ThrowsAsync requires exactly Exception, not a subclass, and the semantic and chat paths
        // must give the same generic message.
        Assert.Equal("Whoops, something went wrong! Please try again later.", (await Assert.ThrowsAsync<Exception>(() => search.SemanticQuery("sleep"))).Message);
        Assert.Equal("Whoops, something went wrong! Please try again later.", (await Assert.ThrowsAsync<Exception>(() => search.ChatQuery("sleep"))).Message);
    }
}
