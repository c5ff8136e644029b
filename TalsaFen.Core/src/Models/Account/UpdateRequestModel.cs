/*
 * An update request naming an entity, when its content was received, its cache type and a list of
 * issue ids.
 */
using TalsaFen.Core.Models.Enums;

namespace TalsaFen.Core.Models.Account;

public class UpdateRequestModel
{
    public string Id { get; set; }
    public DateTime ContentRecieved { get; set; }
    public CacheType ContentType { get; set; }
    public string IssueIdList { get; set; }
}
