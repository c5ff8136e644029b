namespace TalsaFen.Core.Models.Onboarding;

/// <summary>One slide of the onboarding tour (the "Onboarding" setting).</summary>
public class OnBoardingModel
{
    public string Header { get; set; }
    public string Text { get; set; }
    public string URL { get; set; }
}
