namespace TalsaFen.Core.ViewModel;

/// <summary>Analytics event names the screens send.</summary>
public enum AnalyticClientEvent
{
    completed_user_content
}

/// <summary>Kinds of content named in routes and analytics.</summary>
public enum ContentType
{
    Issue,
    bookmark
}
