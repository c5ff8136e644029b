/*
 * Sends a contact form through the content service to a SendEmail endpoint built from two
 * configuration values, and reports the outcome as a bool.
 */
using System.Threading.Tasks;
using TalsaFen.Core.Models.ContactForm;
using TalsaFen.Core.Services.Interfaces;

namespace TalsaFen.Core.Services.Logic;

public class ContactService : IContactService
{
    private readonly IContentService _contentService;
    private readonly IAppConfig _appConfig;

    public ContactService(IContentService contentService, IAppConfig appConfig)
    {
        _contentService = contentService;
        _appConfig = appConfig;
    }

    public async Task<bool> SendEmailAsync(ContactFormModel model)
    {
        try
        {
            // The URL is plain concatenation, so the Domain value must end with a slash, and
            // PublicationId becomes the last path segment.
            return await _contentService.SendEmail(
                _appConfig.GetConfigurationValue<string>("Domain") + "api/App/SendEmail/" + _appConfig.GetConfigurationValue<string>("PublicationId"), model);
        }
        catch (System.Exception ex)
        {
            // Any exception from configuration lookup or sending is written to the console and
            // reported as false.
            System.Console.WriteLine("Email sending failed: " + ex.Message);
            return false;
        }
    }
}
