// Stand-in for Xamarin.Essentials.Email and EmailMessage: the phone's mail app. Each composed
// message is written as a text file into an "outbox" folder under LocalApplicationData.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Email
    {
        private static int sent;

        public static Task ComposeAsync(EmailMessage message)
        {
            var text = new StringBuilder();
            text.AppendLine("To: " + string.Join(", ", message.To ?? new List<string>()));
            text.AppendLine("Subject: " + message.Subject);
            text.AppendLine();
            text.Append(message.Body);
            string name = DateTime.UtcNow.ToString("yyyyMMddHHmmssfffffff") + "-" + Interlocked.Increment(ref sent) + ".txt";
            File.WriteAllText(Path.Combine(AppData.Folder("outbox"), name), text.ToString());
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Only Subject, Body and To exist here; Xamarin.Essentials' EmailMessage also has Cc, Bcc,
    /// BodyFormat and Attachments.
    /// </summary>
    public class EmailMessage
    {
        public EmailMessage()
        {
        }

        public EmailMessage(string subject, string body, params string[] to)
        {
            Subject = subject;
            Body = body;
            To = new List<string>(to);
        }

        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; } = new List<string>();
    }
}
