/*
 * Wraps the Plugin.BLE adapter as the app's Bluetooth connection service. The enabled and
 * supported checks read the adapter's state directly, and adapter state changes are passed on
 * through the base class's status notification. StartScanAsync subscribes the discovery handler
 * and then asks the adapter to scan for devices advertising GattServiceId. StopScanAsync
 * unsubscribes the handler before stopping the scan. Each discovered device is wrapped with its
 * signal strength and added through the base class on the UI thread, while m_IsScanning keeps
 * overlapping starts from subscribing twice.
 */
using MineTra.Data;
using MineTra.Services;
using MineTra.Utilities;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Composition;
using System.Threading.Tasks;

namespace MineTra.Services
{
    [Shared]
    [Export(typeof(IBluetoothConnectionService))]
    public class BluetoothConnectionService : BluetoothConnectionServiceBase
    {
        /// <summary>
        /// Taken from CrossBluetoothLE.Current in the constructor and kept for the life of this
        /// shared instance.
        /// </summary>
        private IBluetoothLE m_BluetoothLe;
        /// <summary>
        /// True from the start of StartScanAsync until StopScanAsync's finally block runs.
        /// </summary>
        private bool m_IsScanning;

        public BluetoothConnectionService()
        {
            m_BluetoothLe = CrossBluetoothLE.Current;
            m_BluetoothLe.StateChanged += OnStateChanged;
        }            

        public override Task<bool> GetBluetoothEnabledAsync()
        {
            return Task.FromResult(m_BluetoothLe.IsOn);
        }

        public override Task<bool> GetBluetoothSupportedAsync()
        {
            return Task.FromResult(m_BluetoothLe.IsAvailable);
        }

        public override async Task StartScanAsync()
        {
            if (m_IsScanning)
            {
                return;
            }

            // Set before the await, so a second StartScanAsync made while the scan is running
            // returns early instead of adding the handler again.
            m_IsScanning = true;

            // Scans for devices
            m_BluetoothLe.Adapter.DeviceDiscovered += OnDeviceDiscovered;
            await m_BluetoothLe.Adapter.StartScanningForDevicesAsync(new[] { GattServiceId }).ConfigureAwait(false);
        }

        public override async Task StopScanAsync()
        {
            // Remove the handlers
            m_BluetoothLe.Adapter.DeviceDiscovered -= OnDeviceDiscovered;
            

            try
            {
                // The handler is already removed at this point, so calling stop when no scan is
                // running only unsubscribes, which does nothing for a handler that was never
                // added.
                if (!m_IsScanning)
                {
                    return;
                }

                await m_BluetoothLe.Adapter.StopScanningForDevicesAsync().ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                //Ignore
            }
            finally
            {
                // Cleared even if stopping throws, so a later StartScanAsync is not blocked.
                m_IsScanning = false;
            }
        }

        private async void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            // The adapter's RSSI is narrowed to short for BleDevice.
            var device = new BleDevice(e.Device, (short)e.Device.Rssi);            
            // AddDevice is handed to ThreadHelper to run on the UI thread, whichever thread raised
            // DeviceDiscovered.
            await ThreadHelper.RunOnUIThreadAsync(()=>
            {
                AddDevice( device);
            }).ConfigureAwait(false);
            
        }

        private void OnStateChanged(object sender, BluetoothStateChangedArgs e)
        {
            FireBluetoothStatusChanged();
        }

    }
}
