// Stand-in for Plugin.Messaging's CrossMessaging and its e-mail task (Xam.Plugins.Messaging library): "sending"
// an e-mail puts it into the phone's outbox, a folder outbox/<n> under the phone's data folder holding message.txt
// (recipients, subject, attachments) and a copy of each attachment, and the phone records it (MineTra.Stubs.Phone.Record).
using System.IO;
using System.Linq;
using System.Text;
using MineTra.Stubs;
using Plugin.Messaging.Abstractions;

namespace Plugin.Messaging.Abstractions
{
    /// <summary>
    /// Only the e-mail task is offered here. The plugin's IMessaging also has a phone dialer and an
    /// SMS messenger.
    /// </summary>
    public interface IMessaging
    {
        IEmailTask EmailMessenger { get; }
    }

    public interface IEmailTask
    {
        bool CanSendEmail { get; }
        void SendEmail(IEmailMessage email);
    }
}

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new PhoneMessaging();

        private sealed class PhoneMessaging : IMessaging
        {
            public IEmailTask EmailMessenger { get; } = new OutboxEmailTask();
        }

        private sealed class OutboxEmailTask : IEmailTask
        {
            private static readonly object m_Lock = new object();

            /// <summary>
            /// This is fixed to true in this stub. The plugin on Android instead answers by whether
            /// the phone has an app that can send the e-mail.
            /// </summary>
            public bool CanSendEmail => true;

            public void SendEmail(IEmailMessage email)
            {
                lock (m_Lock)
                {
                    var outbox = Path.Combine(Phone.DataFolder, "outbox");
                    Directory.CreateDirectory(outbox);
                    var number = 1;
                    while (Directory.Exists(Path.Combine(outbox, number.ToString())))
                        number++;
                    var folder = Path.Combine(outbox, number.ToString());
                    Directory.CreateDirectory(folder);

                    var text = new StringBuilder();
                    text.AppendLine("To: " + string.Join(", ", email.Recipients));
                    text.AppendLine("Subject: " + email.Subject);
                    foreach (var attachment in email.Attachments)
                    {
                        text.AppendLine("Attachment: " + attachment.FileName + " (" + attachment.ContentType + ")");
                        File.Copy(attachment.FilePath, Path.Combine(folder, attachment.FileName), true);
                    }
                    File.WriteAllText(Path.Combine(folder, "message.txt"), text.ToString());

                    var names = email.Attachments.Select(a => a.FileName).ToList();
                    Phone.Record("E-mail to " + string.Join(", ", email.Recipients) + ": \"" + email.Subject + "\""
                        + (names.Count > 0 ? " with " + string.Join(", ", names) : string.Empty)
                        + " (outbox/" + number + ")");
                }
            }
        }
    }
}
