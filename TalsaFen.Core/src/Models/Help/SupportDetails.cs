/*
 * Support contact details: an email address and a contact-us URL.
 */
namespace TalsaFen.Core.Models.Help;

public class SupportDetails
{
    public string Email { get; set; }
    public string ContactUsURL { get; set; }
}
