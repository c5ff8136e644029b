/*
 * A search response: overall highlights and text, and a list of hits that starts empty rather than
 * null.
 */
namespace TalsaFen.Core.Models.AI_Search;

public class SearchResultModel
{
    public string Highlights { get; set; }
    public string Text { get; set; }
    public List<DataResultModel> Results { get; set; } = [];
}
