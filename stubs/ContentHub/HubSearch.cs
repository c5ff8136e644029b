// Stand-in for Azure AI Search and Azure OpenAI (the AI-Search settings point both endpoints here):
// the REST routes that Azure.Search.Documents and Azure.AI.OpenAI call, answered per query by ranking
// the sample articles' text (BM25-style term weights) and quoting the sentences that match best.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ContentHub;

public static partial class HubSearch
{
    public record Doc(string Id, string PublicationId, string PublicationName, string Name, string Summary, string Text);

    private static readonly HashSet<string> StopWords = ["the", "and", "for", "are", "was", "what", "how", "why", "who", "with", "about", "that", "this", "from", "does", "can", "you", "have", "has", "into", "its", "any", "there", "tell", "which", "when", "their", "say", "says", "said", "give", "some", "please"];

    [GeneratedRegex(@"[\p{L}\p{N}]+")]
    private static partial Regex WordPattern();

    [GeneratedRegex(@"(?<=[.!?])\s+")]
    private static partial Regex SentenceEnd();

    public static List<Doc> Documents(HubStore store) => [.. store.Publications().SelectMany(p => store.Articles(p).Select(a =>
        new Doc(a.Id, p.Id, p.Name, a.Name, a.Summary, PlainText(store.ArticleBody(p, a)))))];

    /// <summary>An article's text without markup; a paragraph, heading, list item or table row ends a sentence.</summary>
    private static string PlainText(string html)
    {
        var text = Regex.Replace(html, @"</(p|li|tr|h\d|figcaption)>", ". ", RegexOptions.IgnoreCase);
        text = Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", " ")), @"\s+", " ");
        return Regex.Replace(text, @"([.!?:])(\s*\.)+", "$1").Trim();
    }

    /// <summary>A plural's singular, roughly: "carries" to "carry", "islands" to "island".</summary>
    private static string Stem(string word) =>
        word.Length > 4 && word.EndsWith("ies") ? word[..^3] + "y" : word.Length > 3 && word.EndsWith('s') && !word.EndsWith("ss") ? word[..^1] : word;

    private static List<string> Words(string text) => [.. WordPattern().Matches(text.ToLowerInvariant()).Select(m => Stem(m.Value))];

    public static string[] Terms(string query) => [.. Words(query ?? string.Empty).Where(w => w.Length > 2 && !StopWords.Contains(w)).Distinct()];

    /// <summary>Documents that hold any term, best first: BM25 over title, summary and body, with title words counted thrice.</summary>
    public static List<(Doc Doc, double Score)> Rank(List<Doc> docs, string[] terms)
    {
        var words = docs.Select(d => Words(d.Name + " " + d.Name + " " + d.Name + " " + d.Summary + " " + d.Text)).ToList();
        var averageLength = words.Count == 0 ? 1 : words.Average(w => w.Count);
        var ranked = new List<(Doc, double)>();
        for (var i = 0; i < docs.Count; i++)
        {
            var score = 0.0;
            foreach (var term in terms)
            {
                var frequency = words[i].Count(w => w == term);
                if (frequency == 0)
                    continue;
                var holding = words.Count(w => w.Contains(term));
                var idf = Math.Log(1 + (docs.Count - holding + 0.5) / (holding + 0.5));
                score += idf * frequency * 2.2 / (frequency + 1.2 * (0.25 + 0.75 * words[i].Count / averageLength));
            }
            if (score > 0)
                ranked.Add((docs[i], score));
        }
        return [.. ranked.OrderByDescending(x => x.Item2)];
    }

    /// <summary>
    /// Sentences of a document that together cover the most query terms: each next one is the one that
    /// adds the most terms not yet covered. They are given in their own order.
    /// </summary>
    public static List<string> BestSentences(Doc doc, string[] terms, int count)
    {
        var candidates = SentenceEnd().Split(doc.Summary + " " + doc.Text).Where(s => s.Length > 20)
            .Select((s, i) => (Text: s, Index: i, Terms: Words(s).Where(terms.Contains).ToHashSet())).ToList();
        var chosen = new List<(string Text, int Index, HashSet<string> Terms)>();
        var covered = new HashSet<string>();
        while (chosen.Count < count)
        {
            var next = candidates.Except(chosen).Select(c => (Sentence: c, Gain: c.Terms.Count(t => !covered.Contains(t))))
                .Where(x => x.Gain > 0).OrderByDescending(x => x.Gain).ThenByDescending(x => x.Sentence.Terms.Count).ThenBy(x => x.Sentence.Index).FirstOrDefault();
            if (next.Gain == 0)
                break;
            chosen.Add(next.Sentence);
            covered.UnionWith(next.Sentence.Terms);
        }
        return [.. chosen.OrderBy(c => c.Index).Select(c => c.Text)];
    }

    private static string Highlight(string text, string[] terms) =>
        terms.Length == 0 ? text : Regex.Replace(text, @"\b(" + string.Join("|", terms.Select(Regex.Escape)) + @")\w*", "<em>$0</em>", RegexOptions.IgnoreCase);

    /// <summary>The assistant's answer: what the best matching articles say, quoted with their titles.</summary>
    public static string Answer(List<Doc> docs, string question)
    {
        var terms = Terms(question);
        var all = Rank(docs, terms);
        var ranked = all.Take(2).Where(x => x.Score >= all[0].Score / 3).ToList();
        if (ranked.Count == 0)
            return $"None of the published articles mention \"{question}\".";
        var answer = new StringBuilder();
        for (var i = 0; i < ranked.Count; i++)
        {
            var doc = ranked[i].Doc;
            answer.Append(i == 0 ? $"According to \"{doc.Name}\" ({doc.PublicationName}): " : $"\n\nSee also \"{doc.Name}\": ");
            answer.Append(string.Join(" ", BestSentences(doc, terms, i == 0 ? 2 : 1))).Append($" [doc{i + 1}]");
        }
        return answer.ToString();
    }

    private static bool KeyMatches(HttpRequest request, string key) => request.Headers["api-key"] == key;

    public static void Map(WebApplication app, HubStore store, IConfiguration config)
    {
        var searchKey = config["SearchKey"] ?? "contenthub-search-key";
        var openAIKey = config["OpenAIKey"] ?? "contenthub-openai-key";
        var indexName = config["SearchIndexName"] ?? "articles";

        // Azure AI Search: POST {endpoint}/indexes('{index}')/docs/search.post.search (SearchOptions as JSON).
        app.MapPost("/indexes('{index}')/docs/search.post.search", async (string index, HttpRequest request) =>
        {
            if (!KeyMatches(request, searchKey))
                return Results.StatusCode(403);
            if (index != indexName)
                return Results.NotFound();
            var body = await ContentHubServer.ReadJson(request);
            var terms = Terms(body?["search"]?.ToString());
            var ranked = Rank(Documents(store), terms);
            // Only search, skip, top, count and answers are read from the body; filter, select,
            // orderby and query type are ignored here, whereas Azure AI Search applies them.
            var top = ranked.Skip((int?)body?["skip"] ?? 0).Take((int?)body?["top"] ?? 50).ToList();
            var best = ranked.Count == 0 ? 0 : ranked[0].Score;
            var result = new JsonObject();
            if (body?["count"]?.GetValue<bool>() == true)
                result["@odata.count"] = ranked.Count;
            if (body?["answers"] != null)
                result["@search.answers"] = new JsonArray([.. top.Take(1).SelectMany(x => BestSentences(x.Doc, terms, 1).Select(s => new JsonObject
                {
                    ["key"] = x.Doc.Id, ["text"] = s, ["highlights"] = Highlight(s, terms), ["score"] = Math.Round(x.Score / best, 3),
                }))]);
            // The reranker score is scaled so the best hit always gets 4, whereas Azure's semantic
            // ranker scores each result on its own 0 to 4 scale.
            result["value"] = new JsonArray([.. top.Select(x => new JsonObject
            {
                ["@search.score"] = Math.Round(x.Score, 4),
                ["@search.rerankerScore"] = Math.Round(4 * x.Score / best, 4),
                ["@search.captions"] = new JsonArray([.. BestSentences(x.Doc, terms, 1).Select(s => new JsonObject { ["text"] = s, ["highlights"] = Highlight(s, terms) })]),
                ["Id"] = x.Doc.Id,
                ["PublicatiionId"] = x.Doc.PublicationId,
                ["Name"] = x.Doc.Name,
                ["A"] = x.Doc.Summary,
                ["B"] = x.Doc.Text,
            })]);
            return Results.Content(result.ToJsonString(), "application/json");
        });

        // Azure OpenAI chat completions (the "extensions" path is the one used with a search data source).
        async Task Chat(string deployment, HttpContext context)
        {
            if (!KeyMatches(context.Request, openAIKey))
            {
                context.Response.StatusCode = 401;
                return;
            }
            // Data sources sent on the extensions path are ignored; the answer always comes from
            // ranking the store's articles, not from a model as in Azure OpenAI.
            var body = await ContentHubServer.ReadJson(context.Request);
            var question = body?["messages"]?.AsArray().LastOrDefault(m => m?["role"]?.ToString() == "user")?["content"] switch
            {
                JsonArray parts => string.Join(" ", parts.Select(p => p?["text"]?.ToString())),
                JsonNode text => text.ToString(),
                null => string.Empty,
            };
            var words = Answer(Documents(store), question).Split(' ');
            // max_tokens limits words here, not model tokens as in Azure OpenAI.
            var limit = (int?)body?["max_tokens"] ?? int.MaxValue;
            var finish = words.Length > limit ? "length" : "stop";
            var answer = string.Join(' ', words.Take(limit));
            var id = "chatcmpl-" + Guid.NewGuid().ToString("N")[..12];
            var created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonObject Completion(string kind, JsonObject choice) => new()
            {
                ["id"] = id, ["object"] = kind, ["created"] = created, ["model"] = deployment, ["choices"] = new JsonArray(choice),
            };

            if (body?["stream"]?.GetValue<bool>() == true)
            {
                context.Response.ContentType = "text/event-stream";
                var pieces = Regex.Split(answer, @"(?<=\s)");
                for (var i = 0; i <= pieces.Length; i++)
                {
                    var delta = i == pieces.Length ? new JsonObject() : new JsonObject { ["content"] = pieces[i] };
                    if (i == 0)
                        delta["role"] = "assistant";
                    var chunk = Completion("chat.completion.chunk", new JsonObject { ["index"] = 0, ["delta"] = delta, ["finish_reason"] = i == pieces.Length ? finish : null });
                    await context.Response.WriteAsync("data: " + chunk.ToJsonString() + "\n\n");
                    await context.Response.Body.FlushAsync();
                }
                await context.Response.WriteAsync("data: [DONE]\n\n");
                return;
            }

            var completion = Completion("chat.completion", new JsonObject
            {
                ["index"] = 0,
                ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = answer },
                ["finish_reason"] = finish,
            });
            // Usage counts here are word counts, whereas Azure OpenAI reports tokenizer tokens.
            var promptTokens = Words(question).Count;
            var answerTokens = Math.Min(words.Length, limit);
            completion["usage"] = new JsonObject { ["prompt_tokens"] = promptTokens, ["completion_tokens"] = answerTokens, ["total_tokens"] = promptTokens + answerTokens };
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(completion.ToJsonString());
        }

        app.MapPost("/openai/deployments/{deployment}/chat/completions", Chat);
        app.MapPost("/openai/deployments/{deployment}/extensions/chat/completions", Chat);
    }
}
