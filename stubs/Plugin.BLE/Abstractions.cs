// Stand-in for Plugin.BLE's abstractions (Plugin.BLE library): the contracts IBluetoothLE, IAdapter, IDevice, IService
// and ICharacteristic, the event arguments, AdvertisementRecord, DeviceState, ConnectParameters and
// DeviceConnectionException, as far as the app uses them.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions
{
    /// <summary>
    /// Plugin.BLE's DeviceState also has a Limited state, for a device that is connected but not by
    /// this app. This stub has no such state, so its devices are only ever disconnected, connecting
    /// or connected.
    /// </summary>
    public enum DeviceState
    {
        Disconnected,
        Connecting,
        Connected
    }

    public class AdvertisementRecord
    {
        /// <summary>
        /// Only the raw bytes are kept here. Plugin.BLE's record also carries its
        /// AdvertisementRecordType, which this stub has no way to give.
        /// </summary>
        public AdvertisementRecord(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }

    public struct ConnectParameters
    {
        /// <summary>
        /// Both arguments are dropped in this stub. Plugin.BLE's ConnectParameters keeps them as
        /// its AutoConnect and ForceBleTransport properties.
        /// </summary>
        public ConnectParameters(bool autoConnect, bool forceBleTransport)
        {
        }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        bool IsOn { get; }
        bool IsAvailable { get; }
        IAdapter Adapter { get; }
        event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceEventArgs> DeviceConnected;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        // Completes when the scan ends: after the scan timeout, or when stopped.
        Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, CancellationToken cancellationToken = default);
        Task StopScanningForDevicesAsync();

        // Throws DeviceConnectionException when the device cannot be connected.
        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
        int Rssi { get; }
        DeviceState State { get; }
        IList<AdvertisementRecord> AdvertisementRecords { get; }
        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
    }

    public interface IService
    {
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        bool CanWrite { get; }
        bool CanUpdate { get; }
        byte[] Value { get; }
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default);
        Task StartUpdatesAsync();
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    using Plugin.BLE.Abstractions.Contracts;

    public class DeviceEventArgs : System.EventArgs
    {
        public DeviceEventArgs(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        /// <summary>
        /// Plugin.BLE's DeviceErrorEventArgs also carries an ErrorMessage, which this stub neither
        /// takes nor keeps.
        /// </summary>
        public DeviceErrorEventArgs(IDevice device)
            : base(device)
        {
        }
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic)
        {
            Characteristic = characteristic;
        }

        public ICharacteristic Characteristic { get; }
    }

    public class BluetoothStateChangedArgs : System.EventArgs
    {
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
