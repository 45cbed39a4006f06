/*
 * Device connection contract that both the Bluetooth and NFC service interfaces extend. Monitoring
 * and status reads take a password and a cancellation token. CanSendCommandImmediately lets a
 * caller check whether SendCommandImmediately applies to the given arguments before calling it.
 */
using MineTra.Data;
using MineTra.Utilities;
using MineTra.ViewModels;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace MineTra.Services
{
    public interface IConnectionService : INotifyPropertyChanged
    {
        event EventHandler ConnectionChanged;

        bool IsConnected { get; }
        ConnectionType ConnectionType { get; }
        void Disconnect();
        void CloseAll();
        Task<MonitoringData> GetMonitoringDataAsync(string password, CancellationToken cancellationToken);
        Task<DeviceStatusData> GetDeviceStatusAsync(string password, CancellationToken cancellationToken);
        bool CanSendCommandImmediately(ConnectDeviceArguments connectDeviceArguments);
        Task<bool> SendCommandImmediately(ConnectDeviceArguments connectDeviceArguments);
    }
}
