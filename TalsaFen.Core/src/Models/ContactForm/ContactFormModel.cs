/*
 * The name, email and message entered in a contact form.
 */
namespace TalsaFen.Core.Models.ContactForm;

public class ContactFormModel
{
    public string Name { get; set; }
    public string Email { get; set; }
    public string Message { get; set; }
}
