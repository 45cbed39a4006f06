// Stand-in for Plugin.Messaging's IEmailMessage, EmailMessageBuilder and EmailAttachment (Xam.Plugins.Messaging
// library): an e-mail as the app builds it.
using System.Collections.Generic;
using System.IO;

namespace Plugin.Messaging
{
    /// <summary>
    /// Only recipients, subject and attachments are kept here. The plugin's message also carries
    /// Cc, Bcc and a body, which this stub has no way to set.
    /// </summary>
    public interface IEmailMessage
    {
        IList<string> Recipients { get; }
        string Subject { get; }
        IList<EmailAttachment> Attachments { get; }
    }

    public class EmailAttachment
    {
        public EmailAttachment(string filePath, string contentType)
        {
            FilePath = filePath;
            ContentType = contentType;
        }

        public string FilePath { get; }
        public string FileName => Path.GetFileName(FilePath);
        public string ContentType { get; }
    }

    public class EmailMessageBuilder
    {
        private readonly EmailMessage m_Email = new EmailMessage();

        public EmailMessageBuilder To(string to)
        {
            if (!string.IsNullOrWhiteSpace(to))
                m_Email.Recipients.Add(to);
            return this;
        }

        public EmailMessageBuilder Subject(string subject)
        {
            m_Email.Subject = subject;
            return this;
        }

        public EmailMessageBuilder WithAttachment(string filePath, string contentType)
        {
            m_Email.Attachments.Add(new EmailAttachment(filePath, contentType));
            return this;
        }

        public IEmailMessage Build()
        {
            return m_Email;
        }

        private sealed class EmailMessage : IEmailMessage
        {
            public IList<string> Recipients { get; } = new List<string>();
            public string Subject { get; set; } = string.Empty;
            public IList<EmailAttachment> Attachments { get; } = new List<EmailAttachment>();
        }
    }
}
