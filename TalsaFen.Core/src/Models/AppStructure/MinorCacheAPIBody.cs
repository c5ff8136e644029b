/*
 * Request body carrying a cache date and the IsPinApp flag.
 */
namespace TalsaFen.Core.Models.AppStructure;

public class MinorCacheAPIBody
{
    public DateTime cacheDate { get; set; }
    public bool IsPinApp { get; set; }
}
