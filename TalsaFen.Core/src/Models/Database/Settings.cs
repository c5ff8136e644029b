/*
 * One stored setting: a key and a value under a text id.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

public class Settings
{
    [PrimaryKey]
    public string Id { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
}
