/*
 * An issue: its folder, its image and the link to its theme.
 */
namespace TalsaFen.Core.Models.AppStructure;

public class IssueModel
{
    public FolderModel Folder { get; set; }
    public ImageModel Image { get; set; }
    public ThemeToIssueModel ThemeToIssue { get; set; }
}
