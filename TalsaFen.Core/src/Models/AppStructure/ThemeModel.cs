/*
 * A theme: its id and its CSS text.
 */
namespace TalsaFen.Core.Models.AppStructure;

public class ThemeModel
{
    public string Id { get; set; }
    public string Css { get; set; }
}
