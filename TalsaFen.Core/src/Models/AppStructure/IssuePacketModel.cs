namespace TalsaFen.Core.Models.AppStructure;

/// <summary>
/// One downloaded issue: its sections, articles and tags.
/// </summary>
public class IssuePacketModel
{
    public List<SectionModel> Sections { get; set; } = [];
    public List<ArticleModel> Articles { get; set; } = [];
    public List<TagModel> Tags { get; set; } = [];
}
