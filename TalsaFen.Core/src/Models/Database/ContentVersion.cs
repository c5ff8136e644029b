/*
 * Stored time at which content of one type was received for an entity.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

public class ContentVersion
{
    [PrimaryKey]
    public Guid Id { get; set; }
    public string EntityId { get; set; }
    public string ContentType { get; set; }
    public DateTime ContentRecieved { get; set; }
}
