// Stands in for the phone's mail composer on Linux: the user writes the message (Write, the browser's
// prompt) and it is sent from the device's mail account (Send, set by the app's Linux start).
using Microsoft.Maui.ApplicationModel.Communication;

namespace MauiLinux;

public class LinuxEmail : IEmail
{
    /// <summary>Asks the user for the message text (null when cancelled).</summary>
    public static Func<string, Task<string>> Write { get; set; }

    /// <summary>Sends the message from Account; false when it could not be sent.</summary>
    public static Func<EmailMessage, string, Task<bool>> Send { get; set; }

    public string Account { get; set; } = Environment.UserName + "@" + Environment.MachineName;

    public bool IsComposeSupported => Write != null && Send != null;

    public Task ComposeAsync() => ComposeAsync(new EmailMessage());

    public Task ComposeAsync(string subject, string body, params string[] to) => ComposeAsync(new EmailMessage(subject, body, to));

    public async Task ComposeAsync(EmailMessage message)
    {
        var to = string.Join(", ", message.To ?? []);
        if (string.IsNullOrEmpty(message.Body))
            message.Body = await Write("Message to " + to + ":");
        if (string.IsNullOrWhiteSpace(message.Body))
            return;
        LinuxEssentials.RecordOpened("email: " + to);
        if (!await Send(message, Account))
            throw new InvalidOperationException("The message to " + to + " could not be sent.");
    }
}
