/*
 * A stored layout: Guid key, name and JSON.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

public class Layout
{
    [PrimaryKey]
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Json { get; set; }
}
