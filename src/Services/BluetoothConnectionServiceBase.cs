/*
 * Holds the Bluetooth LE connection logic shared by platform subclasses, which supply only the
 * enabled and supported checks and scanning. Scan results come in through AddDevice, which drops
 * duplicates by address and keeps ScannedDevices ordered by signal strength. The device chosen as
 * ConnectedDevice has its ConnectionChanged events passed on as this service's own. Status,
 * monitoring and simulation calls all go through ConnectedDevice. A simulation command that finds
 * the connection lost removes and disposes that device. Each constructed instance replaces the
 * static Instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MineTra.Enums;
using MineTra.Data;
using MineTra.Utilities;
using MineTra.ViewModels;

namespace MineTra.Services
{
    public abstract class BluetoothConnectionServiceBase : Okra.Core.NotifyPropertyChangedBase, IBluetoothConnectionService
    {
        public static readonly Guid GattServiceId = Guid.Parse("4E434E94-0E2C-4C86-BD7A-8DC4C9B1E1D4");
        /// <summary>
        /// Static, so every instance and subclass shares one lock. AddDevice takes it around the
        /// ordered insert.
        /// </summary>
        protected static readonly object m_SyncLock = new object();

        private BleDeviceBase m_ConnectedDevice;

        public event EventHandler BluetoothStatusChanged;

        public ObservableCollection<BleDeviceBase> ScannedDevices { get; private set; }

        public BluetoothConnectionServiceBase()
        {
            ScannedDevices = new ObservableCollection<BleDeviceBase>();

            // Disconnecting on sleep is on unless a caller turns it off.
            ShouldDisconnectOnSleep = true;

            // The most recently constructed service wins, because each construction overwrites
            // Instance.
            Instance = this;
        }

        public static IBluetoothConnectionService Instance { get; private set; }

        /// <summary>
        /// Disconnects first, so the connected device is released before the scan list is disposed
        /// and emptied.
        /// </summary>
        public void CloseAll()
        {
            Disconnect();

            foreach (var device in ScannedDevices)
            {
                device.Dispose();
            }
            ScannedDevices.Clear();
        }

        /// <summary>
        /// Takes the device out of ScannedDevices before disposing it, so the list never keeps a
        /// disposed entry. Setting ConnectedDevice to null also unhooks its event handler.
        /// </summary>
        public void CloseConnectedDevice()
        {
            var device = this.ConnectedDevice;
            if (device == null)
                return;

            ScannedDevices.Remove(device);
            device.Disconnect();
            device.Dispose();
            ConnectedDevice = null;
        }

        public BleDeviceBase ConnectedDevice
        {
            get { return m_ConnectedDevice; }
            // Returns early on the same reference, so the handler is never attached twice. The old
            // device is unhooked before the switch, so its events stop being passed on.
            set
            {
                if (m_ConnectedDevice == value)
                    return;

                if (m_ConnectedDevice != null)
                {
                    m_ConnectedDevice.ConnectionChanged -= FireConnectionChanged;
                }

                m_ConnectedDevice = value;

                if (m_ConnectedDevice != null)
                {
                    m_ConnectedDevice.ConnectionChanged += FireConnectionChanged;
                }
            }
        }

        /// <summary>
        /// Keeps the first device seen for each address and disposes any later duplicate. The loop
        /// inserts before the first entry with a weaker signal, keeping descending order. With
        /// [-40, -60, -80] and a new -70, index stops at 2, giving [-40, -60, -70, -80]. Equal
        /// strengths go after existing entries.
        /// </summary>
        protected void AddDevice(BleDeviceBase device)
        {
            if (ScannedDevices.Any(scannedDevice => scannedDevice.Address == device.Address))
            {
                device.Dispose();
                return;
            }

            lock (m_SyncLock)
            {
                int index = 0;
                foreach (var scannedDevice in ScannedDevices)
                {
                    if (device.SignalStrength > scannedDevice.SignalStrength)
                        break;
                    index++;
                }
                ScannedDevices.Insert(index, device);
            }
        }

        public bool ShouldDisconnectOnSleep
        {
            get;
            set;
        }

        public abstract Task<bool> GetBluetoothEnabledAsync();

        public abstract Task<bool> GetBluetoothSupportedAsync();

        public abstract Task StartScanAsync();

        public abstract Task StopScanAsync();

        protected virtual void FireBluetoothStatusChanged()
        {
            if (BluetoothStatusChanged != null)
                BluetoothStatusChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Passes on the device's event with this service as sender, so subscribers never see the
        /// device object.
        /// </summary>
        protected void FireConnectionChanged(object sender, EventArgs eventArgs)
        {
            ConnectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ConnectionChanged;

        public bool IsConnected
        {
            // False when no device is selected.
            get { return ConnectedDevice?.IsConnected ?? false; }
        }

        public ConnectionType ConnectionType
        {
            get { return ConnectionType.Bluetooth; }
        }

        /// <summary>
        /// Returns ConnectionLost when the service isn't connected, when the device has no
        /// ManufactureId, or when the start or stop call yields no response. Returns
        /// SimulationFailed when the device answers with a code other than Success.
        /// </summary>
        public async Task<BluetoothConnectViewModelResult> ConfigSimulationAsync(BleDeviceBase bleDevice, ConnectDeviceArguments connectDeviceArguments)
        {
            if (!this.IsConnected)
            {
                return BluetoothConnectViewModelResult.ConnectionLost;
            }

            if (string.IsNullOrEmpty(bleDevice.ManufactureId))
            {
                return BluetoothConnectViewModelResult.ConnectionLost;
            }


            ResponseCode? simulationResult = null;
            // Starting passes the requested simulation current; stopping needs no argument.
            if (connectDeviceArguments.SimulationDoStart)
            {
                simulationResult = await bleDevice.StartSimulationAsync(connectDeviceArguments.SimulationCurrent);
            }
            else
            {
                simulationResult = await bleDevice.StopSimulationAsync();
            }
            // A null result also passes this check, because null differs from Success. HasValue
            // then separates "no answer" from "answered with an error".
            if (simulationResult != ResponseCode.Success)
            {
                return simulationResult.HasValue ? BluetoothConnectViewModelResult.SimulationFailed : BluetoothConnectViewModelResult.ConnectionLost;
            }

            return BluetoothConnectViewModelResult.Success;
        }

        /// <summary>
        /// Only acts while connected. The device is disconnected before the reference is cleared,
        /// so any ConnectionChanged it raises during that call is still passed on.
        /// </summary>
        public void Disconnect()
        {
            if (IsConnected)
            {
                ConnectedDevice?.Disconnect();
                ConnectedDevice = null;
            }
        }

        /// <summary>
        /// Requires a ConnectedDevice. A missing status response gives null; otherwise the raw data
        /// is decoded by the device's CommandInterface. ConfigureAwait(false) lets the continuation
        /// run off the calling context.
        /// </summary>
        public async Task<DeviceStatusData> GetDeviceStatusAsync(string password, CancellationToken cancellationToken)
        {
            var statusResponse = await ConnectedDevice.ReadDeviceStatusAsync().ConfigureAwait(false);
            if (statusResponse == null)
                return null;

            return ConnectedDevice.CommandInterface.GetDataFromDeviceStatus(statusResponse.Data);
        }

        /// <summary>
        /// Makes two reads in order: the API version, then the log at index 0. Either returning
        /// null aborts with null. The status from the log response replaces the one taken from the
        /// version response.
        /// </summary>
        public async Task<MonitoringData> GetMonitoringDataAsync(string password, CancellationToken cancellationToken)
        {
            var apiVersionResponse = await ConnectedDevice.ReadApiVersionAsync(0).ConfigureAwait(false);
            if (apiVersionResponse == null)
                return null;

            var apiVersion = GetApiVersion(apiVersionResponse.Data);
            var monitoringData = new MonitoringData { Status = apiVersionResponse.DeviceStatus };

            var logResponse = await ConnectedDevice.ReadLogAsync(0).ConfigureAwait(false);
            if (logResponse == null)
                return null;

            monitoringData.Status = logResponse.DeviceStatus;
            ConnectedDevice.CommandInterface.GetMonitoringDataFromLog(monitoringData, apiVersion, logResponse.Data);

            return monitoringData;
        }

        /// <summary>
        /// Needs at least three dot-separated parts and keeps major.minor as integers. "02.10.3"
        /// becomes "2.10". "1.2" (too few parts), empty input or non-numeric parts fall back to
        /// "1.0".
        /// </summary>
        private string GetApiVersion(string data)
        {
            if (string.IsNullOrEmpty(data))
                return "1.0";

            var versions = data.Split('.');
            if (versions.Length < 3)
                return "1.0";

            try
            {
                return $"{int.Parse(versions[0])}.{int.Parse(versions[1])}";
            }
            catch
            {
                return "1.0";
            }
        }

        /// <summary>
        /// Only a simulation configuration on an existing connection can skip the connect flow.
        /// </summary>
        public bool CanSendCommandImmediately(ConnectDeviceArguments connectDeviceArguments)
        {
            return (IsConnected && connectDeviceArguments.ConnectDeviceAction == ConnectDeviceAction.ConfigSimulation);
        }

        /// <summary>
        /// ConnectionLost closes the device, so the next attempt has to reconnect. SimulationFailed
        /// keeps the connection. The result is true only for Success.
        /// </summary>
        public async Task<bool> SendCommandImmediately(ConnectDeviceArguments connectDeviceArguments)
        {
            if (!CanSendCommandImmediately(connectDeviceArguments))
                return false;

            if (connectDeviceArguments.ConnectDeviceAction == ConnectDeviceAction.ConfigSimulation)
            {
                var configSimulationResult = await ConfigSimulationAsync(this.ConnectedDevice, connectDeviceArguments);
                if (configSimulationResult == BluetoothConnectViewModelResult.ConnectionLost)
                {
                    this.CloseConnectedDevice();
                }
                return (configSimulationResult == BluetoothConnectViewModelResult.Success);
            }

            return false;
        }
    }
}
