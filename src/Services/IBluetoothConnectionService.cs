/*
 * Bluetooth form of the connection contract. It adds adapter support and enabled checks, starting
 * and stopping a scan, an observable ScannedDevices list, a settable ConnectedDevice, closing that
 * device, and a simulation run. BluetoothStatusChanged and property change notifications let
 * callers follow the state.
 */
using MineTra.Data;
using MineTra.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

namespace MineTra.Services
{
    public interface IBluetoothConnectionService : IConnectionService, INotifyPropertyChanged
    {
        event EventHandler BluetoothStatusChanged;

        BleDeviceBase ConnectedDevice { get; set; }
        ObservableCollection<BleDeviceBase> ScannedDevices { get; }

        Task<bool> GetBluetoothEnabledAsync();
        Task<bool> GetBluetoothSupportedAsync();
        Task StartScanAsync();
        Task StopScanAsync();
        bool ShouldDisconnectOnSleep { get; set; }
        void CloseConnectedDevice();
        Task<BluetoothConnectViewModelResult> ConfigSimulationAsync(BleDeviceBase bleDevice, ConnectDeviceArguments connectDeviceArguments);
    }
}
