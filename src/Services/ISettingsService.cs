/*
 * User settings with change notification. Connection type and sampling interval each come with a
 * list of supported values. The settings also hold the temperature unit, password, connected
 * device, user sign, launch and info flags, and license acceptance recorded per key.
 */
using MineTra.Utilities;
using MineTra.ViewModels;
using System.ComponentModel;

namespace MineTra.Services
{
    public interface ISettingsService : INotifyPropertyChanged
    {
        bool IsFirstAppLaunch { get; set; }
        string ConnectedDevice { get; set; }
        string UserSign { get; set; }
        ConnectionType ConnectionType { get; set; }
        ConnectionType[] SupportedConnectionTypes { get; }
        SamplingInterval SamplingInterval { get; set; }
        SamplingInterval[] SupportedSamplingIntervals { get; }
        TemperatureUnitViewModel CurrentTemperatureUnit { get; set; }

        bool HasShownMonitoringInfo { get; set; }
        string Password { get; set; }

        bool IsLicenseAccepted(string key);
        void LicenseAccept(string key);
    }
}
