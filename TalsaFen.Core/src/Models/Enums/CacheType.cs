/*
 * Cache kinds with implicit values from 0 (Major) to 4 (Article), so reordering them changes the
 * numbers.
 */
namespace TalsaFen.Core.Models.Enums;

public enum CacheType
{
    Major,
    Minor,
    Structure,
    Content,
    Article
}
