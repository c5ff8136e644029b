namespace TalsaFen.Core.Models.Help;

/// <summary>One entry of the help page (the "HelpText" setting).</summary>
public class HelpText
{
    public string Title { get; set; }
    public string Text { get; set; }
}

/// <summary>The "Policys" setting: privacy policy and terms addresses.</summary>
public class Policy
{
    public string PrivacyPolicyUrl { get; set; }
    public string TsCsUrl { get; set; }
}
