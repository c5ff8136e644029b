// Stands in for the phone's mail composer on Linux: the composed message (recipients, subject, body) is
// recorded on the console, as the mail app would be handed it; the user writes a body the app gives none of
// (Write, the browser's prompt, set by the app's Linux start).
using Microsoft.Maui.ApplicationModel.Communication;

namespace MauiLinux;

public class LinuxEmail : IEmail
{
    /// <summary>Asks the user for the message text (null when cancelled).</summary>
    public static Func<string, Task<string>> Write { get; set; }

    public bool IsComposeSupported => Write != null;

    public Task ComposeAsync() => ComposeAsync(new EmailMessage());

    public Task ComposeAsync(string subject, string body, params string[] to) => ComposeAsync(new EmailMessage(subject, body, to));

    public async Task ComposeAsync(EmailMessage message)
    {
        var to = string.Join(", ", message.To ?? []);
        if (string.IsNullOrEmpty(message.Body))
            message.Body = await Write("Message to " + to + ":");
        if (string.IsNullOrWhiteSpace(message.Body))
            return;
        LinuxEssentials.RecordOpened("email: to " + to + " | subject " + message.Subject + " | " + message.Body);
    }
}
