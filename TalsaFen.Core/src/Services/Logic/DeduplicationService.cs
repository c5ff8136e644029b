/*
 * Keeps one list of strings across calls. Each update appends only the input items the list does
 * not already hold, and Reset empties it.
 */
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Core.Services.Logic
{
	public class DeduplicationService : IDeduplicationService
	{
		private readonly List<string> _duplicateItems = [];

		public IEnumerable<string> DuplicateItems => _duplicateItems;

		public void Reset()
		{
			_duplicateItems.Clear();
		}

		public void UpdateDuplicationList(IEnumerable<string> usedArticles)
		{
			// The check is against the stored list only, so a value repeated within one input is
			// appended once per occurrence.
			var newDuplicates = usedArticles.Where(x => !DuplicateItems.Contains(x)).ToList();

			if (newDuplicates.Count != 0)
			{
				_duplicateItems.AddRange(newDuplicates);
			}
		}
	}
}
