/*
 * The fields inherited from IndexDataModel, plus one search hit's highlights and text.
 */
namespace TalsaFen.Core.Models.AI_Search;

public class DataResultModel : IndexDataModel
{
    public string Highlights { get; set; }
    public string Text { get; set; }
}
