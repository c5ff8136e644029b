using System.Collections.ObjectModel;
using TalsaFen.Core.Models.Database;

namespace TalsaFen.Core.ViewModels;

/// <summary>The topics of one issue in the topic picker.</summary>
public class TopicGroup(string name, ObservableCollection<Topic> topics) : ObservableCollection<Topic>(topics)
{
    public string Name { get; } = name;

    public IList<Topic> Topics => this;
}
