/*
 * Read-only app details as strings: identity, version, device info, web links, and contact and
 * support addresses.
 */
namespace MineTra.Services
{
    public interface IAppInfoService
    {
        string Id { get; }
        string AppName { get; }
        string AppVersion { get; }
        string DeviceInfo { get; }
        string ImprintUrl { get; }
        string PrivacyPolicyUrl { get; }
        string HomePageUrl { get; }
        string ContactEmail { get; }
        string ContactPhone { get; }
        string ContactPhoneShort { get; }
        string ContactUrl { get; }
        string SupportEmail { get; }
    }
}
