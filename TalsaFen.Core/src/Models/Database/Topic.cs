/*
 * A stored topic name for a user and an entity, with an order.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

public class Topic
{
    [PrimaryKey]
    public string Id { get; set; }
    public string EntityId { get; set; }
    public string UserId { get; set; }
    public string Name { get; set; }
    public int Order { get; set; }
}
