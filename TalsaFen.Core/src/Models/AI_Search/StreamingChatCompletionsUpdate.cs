namespace TalsaFen.Core.Models.AI_Search;

/// <summary>
/// One streamed piece of a chat answer.
/// </summary>
public class StreamingChatCompletionsUpdate
{
    public string ContentUpdate { get; set; }
}
