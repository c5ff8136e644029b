/*
 * A row of the Themes table: a theme id and its CSS.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

[Table("Themes")]
public class Theme
{
    [PrimaryKey]
    public string Id { get; set; }
    public string Css { get; set; }
}
