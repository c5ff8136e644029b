/*
 * Contact form contract that sends a ContactFormModel as email and reports the outcome as a bool.
 */
using TalsaFen.Core.Models.ContactForm;

namespace TalsaFen.Core.Services.Interfaces;

public interface IContactService
{
    public Task<bool> SendEmailAsync(ContactFormModel model);
}
