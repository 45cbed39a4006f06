/*
 * Hands a URI or a phone number to the platform to open or call.
 */
namespace MineTra.Services
{
    public interface IBrowserService
    {
        void OpenUri(string uri);
        void CallPhone(string phoneNumber);
    }
}
