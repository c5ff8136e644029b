/*
 * Records when content of one cache type was received, under a Guid id.
 */
using TalsaFen.Core.Models.Enums;

namespace TalsaFen.Core.Models.AppStructure;

public class ContentVersionModel
{
    public Guid Id { get; set; }
    public DateTime ContentRecieved { get; set; }
    public CacheType ContentType { get; set; }
}
