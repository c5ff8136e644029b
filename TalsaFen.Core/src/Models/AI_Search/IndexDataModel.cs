namespace TalsaFen.Core.Models.AI_Search;

/// <summary>
/// One document of the search index.
/// </summary>
public class IndexDataModel
{
    public string Id { get; set; }
    public string PublicatiionId { get; set; }
    public string Name { get; set; }
    public string A { get; set; }
    public string B { get; set; }
}
