namespace TalsaFen.Core.Models.Membership;

/// <summary>The membership card stored in the signed-in user's permission list.</summary>
public class MemberCardDetails
{
    public string Label { get; set; }
    public string MembershipNumber { get; set; }
    public string MembershipGradeName { get; set; }
    public string Honors { get; set; }
    public string ExpiryDate { get; set; }
}
