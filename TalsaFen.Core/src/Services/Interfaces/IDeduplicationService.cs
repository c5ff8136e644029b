/*
 * Tracks duplicate article strings: read DuplicateItems, add through UpdateDuplicationList and
 * clear with Reset.
 */
namespace TalsaFen.Core.Services.Interfaces;

public interface IDeduplicationService
{
    IEnumerable<string> DuplicateItems { get; }
    void Reset();
    void UpdateDuplicationList(IEnumerable<string> usedArticles);
}
