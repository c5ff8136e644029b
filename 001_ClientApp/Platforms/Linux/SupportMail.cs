using Microsoft.Maui.ApplicationModel.Communication;
using TalsaFen.Core.Models.ContactForm;
using TalsaFen.Core.Services.Interfaces;

namespace ClientApp;

/// <summary>
/// Mail written on the Linux device is delivered to the content hub through the app's ContactService.
/// </summary>
public static class SupportMail
{
    public static async Task<bool> Send(IServiceProvider services, EmailMessage message, string from)
    {
        using var scope = services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<IContactService>()
            .SendEmailAsync(new ContactFormModel { Name = from, Email = from, Message = message.Body });
    }
}
