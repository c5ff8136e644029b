/*
 * One application setting, stored as a key and value under a Guid id.
 */
namespace TalsaFen.Core.Models.AppStructure;

public class ApplicationSettingsModel
{
    public Guid Id { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
}
