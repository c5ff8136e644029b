/*
 * Lets callers stream chat answers without passing a deployment each time. UseDeployment records a
 * deployment name per client, and GetChatCompletionsStreaming looks that name up and yields one
 * update per streamed message fragment.
 */
using System.Runtime.CompilerServices;
using Azure.AI.OpenAI;
using TalsaFen.Core.Models.AI_Search;

namespace TalsaFen.Core.Services.Interfaces;

/// <summary>
/// Streaming chat for callers that pass only the options: the client's deployment is the one
/// registered with UseDeployment.
/// </summary>
public static class OpenAIClientExtensions
{
    /// <summary>
    /// Keys are weak, so an entry goes away with its client and the table never keeps a client
    /// alive.
    /// </summary>
    private static readonly ConditionalWeakTable<OpenAIClient, string> Deployments = new();

    /// <summary>
    /// AddOrUpdate replaces any name registered earlier for the same client.
    /// </summary>
    public static void UseDeployment(this OpenAIClient client, string deploymentName) => Deployments.AddOrUpdate(client, deploymentName);

    public static async IAsyncEnumerable<StreamingChatCompletionsUpdate> GetChatCompletionsStreaming(this OpenAIClient client, ChatCompletionsOptions options, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // If UseDeployment was never called for this client, deployment stays null and is passed
        // on unchanged.
        Deployments.TryGetValue(client, out var deployment);
        // The using disposes the streaming response when enumeration ends or the caller stops
        // early.
        using var completions = (await client.GetChatCompletionsStreamingAsync(deployment, options, cancellationToken)).Value;
        await foreach (var choice in completions.GetChoicesStreaming(cancellationToken))
        {
            await foreach (var message in choice.GetMessageStreaming(cancellationToken))
            {
                yield return new StreamingChatCompletionsUpdate { ContentUpdate = message.Content };
            }
        }
    }
}
