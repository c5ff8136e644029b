namespace TalsaFen.Core.Models.Enums;

/// <summary>
/// Articles (0) is a publication of loose articles, read as a stream.
/// </summary>
public enum ContentTypes
{
    Articles,
    StreamBased,
    StructureBased,
    IssueBased,
    URLBased,
    Stream,
    Article,
    Issue,
    Issues,
    Non,
    Non_Issue_Based_Content = StreamBased,
    /// <summary>
    /// Shares 0 with Articles: callers compare a merged publication's ContentType with it.
    /// </summary>
    Issue_Based_Content = Articles
}
