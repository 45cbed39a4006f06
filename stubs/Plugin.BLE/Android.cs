// Stand-in for Plugin.BLE's Android implementation (Plugin.BLE library): a simulated radio over the peripherals in
// MineTra.Stubs.Phone.Peripherals. A scan reports each peripheral in range as a new Device; connecting, writing and
// notifications go to the IPeripheral; its LinkLost ends the connection as a lost link.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MineTra.Stubs;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE.Android
{
    // The radio, always on.
    public class BluetoothLE : IBluetoothLE
    {
        private readonly Adapter m_Adapter;

        public BluetoothLE()
        {
            m_Adapter = new Adapter(this);
        }

        /// <summary>
        /// IsAvailable and IsOn are fixed to true in this stub, unlike Plugin.BLE, which reads them
        /// from the phone's adapter. This means the IsOn checks in Adapter never stop a scan or a
        /// connection.
        /// </summary>
        public bool IsAvailable { get; } = true;

        public bool IsOn { get; } = true;

        public IAdapter Adapter => m_Adapter;

        /// <summary>
        /// This event is never raised in this stub, because the simulated radio cannot be switched
        /// off. Plugin.BLE raises it when the phone's Bluetooth state changes.
        /// </summary>
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    public class Adapter : IAdapter
    {
        private readonly BluetoothLE m_BluetoothLE;
        private CancellationTokenSource m_Scan;

        internal Adapter(BluetoothLE bluetoothLE)
        {
            m_BluetoothLE = bluetoothLE;
        }

        // How long a scan runs unless stopped, in milliseconds.
        private const int ScanTimeout = 10000;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, CancellationToken cancellationToken = default)
        {
            await StopScanningForDevicesAsync();
            if (!m_BluetoothLE.IsOn)
                return;

            var scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            m_Scan = scan;
            var found = new HashSet<IPeripheral>();
            var end = DateTime.UtcNow.AddMilliseconds(ScanTimeout);
            try
            {
                // Peripherals are looked at on the main thread, where the Host changes them; each one in range
                // (offering one of the services asked for) is reported once per scan.
                while (DateTime.UtcNow < end)
                {
                    Phone.Post(() =>
                    {
                        foreach (var peripheral in Phone.Peripherals.ToArray())
                        {
                            if (scan.IsCancellationRequested)
                                return;
                            if (peripheral.InRange && (serviceUuids == null || serviceUuids.Length == 0 || serviceUuids.Contains(peripheral.ServiceId))
                                && found.Add(peripheral))
                            {
                                DeviceDiscovered?.Invoke(this, new DeviceEventArgs(new Device(this, peripheral)));
                            }
                        }
                    });
                    await Task.Delay(500, scan.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                if (m_Scan == scan)
                    m_Scan = null;
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            m_Scan?.Cancel();
            m_Scan = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// connectParameters and cancellationToken are both ignored here. The connection opens at
        /// once on the calling thread, whereas Plugin.BLE can cancel a connection attempt that is
        /// still pending through the token.
        /// </summary>
        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            var bleDevice = (Device)device;
            if (bleDevice.State == DeviceState.Disconnected)
            {
                if (!m_BluetoothLE.IsOn || !bleDevice.Peripheral.InRange)
                    throw new DeviceConnectionException($"Could not connect to {device.Name}.");
                try
                {
                    bleDevice.Open();
                }
                catch (Exception ex)
                {
                    throw new DeviceConnectionException($"Could not connect to {device.Name}.", ex);
                }
            }
            DeviceConnected?.Invoke(this, new DeviceEventArgs(device));
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            var bleDevice = (Device)device;
            if (bleDevice.State != DeviceState.Disconnected)
            {
                bleDevice.CloseGatt();
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs(device));
            }
            return Task.CompletedTask;
        }

        internal void OnConnectionLost(Device device)
        {
            Phone.Post(() => DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs(device)));
        }
    }

    // One peripheral as one scan found it; its connection (GATT) is its own, so closing it leaves other Devices of
    // the same peripheral alone.
    public class Device : IDevice
    {
        private readonly Adapter m_Adapter;
        private Characteristic m_Characteristic;

        internal Device(Adapter adapter, IPeripheral peripheral)
        {
            m_Adapter = adapter;
            Peripheral = peripheral;
            Rssi = peripheral.Rssi;
            AdvertisementRecords = new List<AdvertisementRecord>();
            if (peripheral.AdvertisementRecord != null)
                AdvertisementRecords.Add(new AdvertisementRecord(peripheral.AdvertisementRecord));
        }

        internal IPeripheral Peripheral { get; }

        public Guid Id => Peripheral.Id;

        public string Name => Peripheral.Name;

        public int Rssi { get; }

        public DeviceState State { get; private set; }

        public IList<AdvertisementRecord> AdvertisementRecords { get; }

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            var characteristic = m_Characteristic;
            IService service = (characteristic != null && id == Peripheral.ServiceId) ? new Service(characteristic) : null;
            return Task.FromResult(service);
        }

        // Ends this Device's connection, if any, without an event.
        public void CloseGatt()
        {
            if (Close())
                Peripheral.Disconnect();
        }

        internal void Open()
        {
            Peripheral.Connect();
            m_Characteristic = new Characteristic(Peripheral);
            Peripheral.LinkLost += OnLinkLost;
            State = DeviceState.Connected;
        }

        private bool Close()
        {
            var characteristic = Interlocked.Exchange(ref m_Characteristic, null);
            if (characteristic == null)
                return false;
            State = DeviceState.Disconnected;
            Peripheral.LinkLost -= OnLinkLost;
            characteristic.Close();
            return true;
        }

        private void OnLinkLost()
        {
            if (Close())
                m_Adapter.OnConnectionLost(this);
        }
    }

    internal class Service : IService
    {
        private readonly Characteristic m_Characteristic;

        public Service(Characteristic characteristic)
        {
            m_Characteristic = characteristic;
        }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            ICharacteristic characteristic = id == m_Characteristic.Id ? m_Characteristic : null;
            return Task.FromResult(characteristic);
        }
    }

    // The peripheral's one characteristic during one connection: writes go to the peripheral, its notifications come
    // back as ValueUpdated once updates are started.
    internal class Characteristic : ICharacteristic
    {
        private readonly IPeripheral m_Peripheral;
        private bool m_IsOpen = true;
        private bool m_IsUpdating;

        public Characteristic(IPeripheral peripheral)
        {
            m_Peripheral = peripheral;
            Id = peripheral.CharacteristicId;
        }

        public Guid Id { get; }

        /// <summary>
        /// CanWrite and CanUpdate are fixed to true in this stub. In Plugin.BLE they follow the
        /// GATT properties that the characteristic declares.
        /// </summary>
        public bool CanWrite => true;

        public bool CanUpdate => true;

        public byte[] Value { get; private set; }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            if (!m_IsOpen)
                return Task.FromResult(false);
            m_Peripheral.Write(data);
            return Task.FromResult(true);
        }

        public Task StartUpdatesAsync()
        {
            if (m_IsOpen && !m_IsUpdating)
            {
                m_IsUpdating = true;
                m_Peripheral.Notified += OnNotified;
            }
            return Task.CompletedTask;
        }

        public Task StopUpdatesAsync()
        {
            if (m_IsUpdating)
            {
                m_IsUpdating = false;
                m_Peripheral.Notified -= OnNotified;
            }
            return Task.CompletedTask;
        }

        internal void Close()
        {
            StopUpdatesAsync();
            m_IsOpen = false;
        }

        private void OnNotified(byte[] data)
        {
            Value = data;
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
        }
    }
}
