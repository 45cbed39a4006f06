/*
 * Email contract over Plugin.Messaging: a capability flag, an attachment folder path, a message
 * builder and a send call.
 */
using System.Threading.Tasks;
using Plugin.Messaging;

namespace MineTra.Services
{
    public interface IMessageService
    {
        bool CanSendEmail { get; }

        string PathForAttachments { get; }

        EmailMessageBuilder NewEmailMessageBuilder();
        Task<bool> SendEmailAsync(IEmailMessage email);
    }
}
