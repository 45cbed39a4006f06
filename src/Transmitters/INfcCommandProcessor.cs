/*
 * NFC operations on a transmitter, with the processor identified by ManufactureId. Reads, writes,
 * reset, password change, monitoring and status calls each take the current password.
 * IsOnlineAsync and the simulation calls take none, and StartSimulationAsync takes the current
 * value to simulate.
 */
using System.Threading.Tasks;
using MineTra.Data;
using MineTra.Services;

namespace MineTra.Transmitters
{
    public interface INfcCommandProcessor
    {
        string ManufactureId { get; }

        Task<bool> IsOnlineAsync(NfcDeviceBase device);
        Task<NfcReadConfigurationResult> ReadConfigurationAsync(NfcDeviceBase device, string password);
        Task WriteConfigurationAsync(NfcDeviceBase device, INfcTransmitterConfiguration configuration, string password);
        Task ResetToDefaultAsync(NfcDeviceBase device, string password);
        Task ChangePasswordAsync(NfcDeviceBase device, string password, string newPassword);

        Task StartSimulationAsync(NfcDeviceBase device, double current);
        Task StopSimulationAsync(NfcDeviceBase device);

        Task<MonitoringData> GetMonitoringDataAsync(NfcDeviceBase device, string password);
        Task<DeviceStatusData> GetDeviceStatusAsync(NfcDeviceBase device, string password);
    }
}
