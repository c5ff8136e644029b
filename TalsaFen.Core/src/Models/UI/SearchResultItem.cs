/*
 * A search result shown in the UI: ids, a title and a summary.
 */
namespace TalsaFen.Core.Models.UI;

public class SearchResultItem
{
    public string Id { get; set; }
    public string ParentId { get; set; }
    public string Title { get; set; }
    public string Summary { get; set; }
}
