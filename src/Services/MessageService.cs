using System;
using System.Composition;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Plugin.Messaging;

namespace MineTra.Services
{
    /// <summary>
    /// Defines a simple email sender
    /// </summary>
    [Shared]
    [Export(typeof(IMessageService))]
    public class MessageService : IMessageService
    {
        /// <summary>
        /// Gets a value indicating whether this instance can send email.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can send email; otherwise, <c>false</c>.
        /// </value>
        public bool CanSendEmail => CrossMessaging.Current?.EmailMessenger?.CanSendEmail ?? false;

        /// <summary>
        /// Gets the path for attachments.
        /// </summary>
        /// <value>
        /// The path for attachments.
        /// </value>
        public string PathForAttachments
        {
            get
            {
                // Attachments are kept in app-specific external storage, which needs no extra
                // storage permission.
                return Application.Context.GetExternalFilesDir(null).AbsolutePath;
            }
        }

        /// <summary>
        /// Creates a new email message builder
        /// </summary>
        /// <returns>An email message builder</returns>
        public EmailMessageBuilder NewEmailMessageBuilder()
        {
            return new EmailMessageBuilder();
        }

        /// <summary>
        /// Sends a new email message
        /// </summary>
        /// <param name="email">The email message to send</param>
        /// <returns>A task to wait on</returns>
        public Task<bool> SendEmailAsync(IEmailMessage email)
        {
            CrossMessaging.Current.EmailMessenger.SendEmail(email);

            //Remove old attachments
            RemoveOldFiles();

            return Task.FromResult(true);
        }

        /// <summary>
        /// Removes the old files.
        /// </summary>
        private void RemoveOldFiles()
        {
            var files = Directory.GetFiles(this.PathForAttachments);
            foreach (var file in files)
            {
                var fi = new FileInfo(file);
                // Files last accessed more than 7 days ago are deleted; a file that cannot be
                // deleted is left in place.
                if (fi.LastAccessTime < DateTime.Now.AddDays(-7))
                {
                    try
                    {
                        fi.Delete();
                    }
                    catch (System.Exception)
                    {
                        //Just ignore
                    }
                }
            }
        }
    }
}
