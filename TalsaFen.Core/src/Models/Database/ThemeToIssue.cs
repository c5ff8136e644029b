/*
 * Stored link from an issue to a theme; IssueId is the key, so each issue has at most one row.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

public class ThemeToIssue
{
    [PrimaryKey]
    public string IssueId { get; set; }
    public string ThemeId { get; set; }
}
