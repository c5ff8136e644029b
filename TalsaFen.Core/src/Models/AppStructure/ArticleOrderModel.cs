/*
 * Sets the order of an article for one reference id.
 */
namespace TalsaFen.Core.Models.AppStructure;

public class ArticleOrderModel
{
    public string ArticleId { get; set; }
    public string ReferenceId { get; set; }
    public int Order { get; set; }
}
