/*
 * Links an issue id to a theme id.
 */
namespace TalsaFen.Core.Models.AppStructure;

public class ThemeToIssueModel
{
    public Guid IssueId { get; set; }
    public Guid ThemeId { get; set; }
}
