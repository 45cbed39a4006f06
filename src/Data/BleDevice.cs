/*
 * Wraps one Plugin.BLE device as a BleDeviceBase. The constructor builds a display name from the
 * advertisement, and ConnectAsync connects through the shared adapter, fetches the GATT service
 * once and builds the command protocol over it. Adapter events are global, so each handler first
 * checks that the event's device is this one, then raises IsConnected notifications and
 * ConnectionChanged; connect and disconnect are marshalled to the UI thread.
 * m_IsConnectionInitialized makes sure the protocol is built only once, while Disconnect detaches
 * the handlers, drops the service and protocol, and clears the flag.
 */
using System;
using System.Threading.Tasks;
using MineTra.Extensions;
using MineTra.Services;
using MineTra.Transmitters;
using MineTra.Utilities;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Android;

namespace MineTra.Data
{
	public class BleDevice : BleDeviceBase
	{
		#region Fields

		private IDevice m_Device;
		private IService m_DeviceService;

		private bool m_IsConnectionInitialized;

		#endregion

		public BleDevice(IDevice device, short signalStrength) 
            : base(device.Name, GetPresentationName(device), device.GetAddress(), signalStrength)
		{
			m_Device = device;
		}

        #region Properties

        /// <summary>
        /// Any state other than Disconnected, including a connection still in progress, counts as
        /// connected; with no device it is false.
        /// </summary>
        public override Boolean IsConnected
		{
			get
			{
				if (m_Device == null)
					return false;
				return m_Device.State != DeviceState.Disconnected;
			}
		}

        #endregion

		#region Bluetooth Management

		/// <summary>
		/// Pairing is just a connection; ConnectAsync does not use the address argument.
		/// </summary>
		public override Task<bool> PairAsync()
		{
			return ConnectAsync(0);
		}

		private Task<IService> FindDeviceService(ulong bluetoothAddress)
		{
			return m_Device?.GetServiceAsync(BluetoothConnectionServiceBase.GattServiceId);
		}

		/// <summary>
		/// Reports success without calling the adapter.
		/// </summary>
		public override Task<bool> UnpairAsync()
		{
			return Task.FromResult(true);
		}

		public override async Task<bool> ConnectAsync(ulong address = 0)
		{
			try
			{
				// Plugin.BLE parameters: auto-connect off, BLE transport forced.
				var connectParameters = new ConnectParameters(false, true);
				await CrossBluetoothLE.Current.Adapter.ConnectToDeviceAsync(m_Device, connectParameters);
			}
			catch (DeviceConnectionException)
			{
				// Only connection failures become false; other exceptions from the adapter
				// propagate to the caller.
				return false;
			}

			// The service is looked up once and kept until Disconnect clears it, so connecting
			// again after a connection loss reuses it.
			if (m_DeviceService == null)
				m_DeviceService = await m_Device.GetServiceAsync(BluetoothConnectionServiceBase.GattServiceId);
			
			// Handlers are removed first, so connecting twice without disconnecting attaches them once.
			CrossBluetoothLE.Current.Adapter.DeviceConnected -= OnDeviceConnected;
			CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= OnDeviceDisconnected;
			CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= OnDeviceConnectionLost;
			CrossBluetoothLE.Current.Adapter.DeviceConnected += OnDeviceConnected;
			CrossBluetoothLE.Current.Adapter.DeviceDisconnected += OnDeviceDisconnected;
			CrossBluetoothLE.Current.Adapter.DeviceConnectionLost += OnDeviceConnectionLost;

			// Returns at once when the protocol is already built, for example when the connected
			// event handler got there first.
			await InitializeConnectionAsync().ConfigureAwait(false);
			return true;
		}

		/// <summary>
		/// Runs for every device the shared adapter connects; other devices are filtered out by
		/// reference comparison.
		/// </summary>
		private async void OnDeviceConnected(object sender, DeviceEventArgs e)
		{
			if (e.Device != m_Device)
				return;			

			await ThreadHelper.RunOnUIThreadAsync(() => { OnDeviceConnected(e.Device); }).ConfigureAwait(false);
		}

		private async void OnDeviceDisconnected(object sender, DeviceEventArgs e)
		{
			if (e.Device != m_Device)
				return;

			await ThreadHelper.RunOnUIThreadAsync(() => { OnDeviceDisconnected(e.Device); }).ConfigureAwait(false);
		}

		/// <summary>
		/// Unlike the other two handlers, this one raises its notifications on the adapter's thread
		/// and leaves the protocol and the initialized flag in place.
		/// </summary>
		private void OnDeviceConnectionLost(object sender, DeviceErrorEventArgs e)
		{
			if (e.Device != m_Device)
				return;

			OnPropertyChanged(() => IsConnected);

			FireConnectionChanged();
		}

		/// <summary>
		/// IsConnected is notified before initialization, but ConnectionChanged fires only after
		/// the protocol is ready, or at once if it already was.
		/// </summary>
		private async void OnDeviceConnected(IDevice device)
		{
			OnPropertyChanged(() => IsConnected);

			await InitializeConnectionAsync();

			FireConnectionChanged();
		}

		private void OnDeviceDisconnected(IDevice device)
		{
			OnPropertyChanged(() => IsConnected);

			FireConnectionChanged();
		}

		/// <summary>
		/// Closes GATT only when the device is the Android Plugin.BLE Device; event handlers stay
		/// attached, since detaching them is done in Disconnect.
		/// </summary>
		public override void Dispose()
		{
            if (m_Device is Device device)
                device.CloseGatt();
        }

		public override async void Disconnect()
		{
			// Detaching first means the adapter's disconnect event for this call no longer reaches
			// OnDeviceDisconnected, so an explicit Disconnect raises no ConnectionChanged.
			CrossBluetoothLE.Current.Adapter.DeviceConnected -= OnDeviceConnected;
			CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= OnDeviceDisconnected;
			CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= OnDeviceConnectionLost;

			if (m_DeviceService != null)
				m_DeviceService = null;

			if (m_Device != null)
			{
				// This will cause problems if the Device is already disconnected by the OS or other foreground activity
				// So a try catch is safer approach
				try
				{
					await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(m_Device);
				}
				catch (Exception)
				{
				}
			}

			if (m_CommandProtocol != null)
				m_CommandProtocol = null;

			// Cleared last, so the next ConnectAsync builds a new protocol over a freshly fetched
			// service.
			m_IsConnectionInitialized = false;
		}

		/// <summary>
		/// The flag is set before the first await, so a second call that arrives while
		/// InitializeAsync is still running returns at once instead of building a second protocol.
		/// </summary>
		private async Task InitializeConnectionAsync()
		{
			if (m_IsConnectionInitialized)
				return;

			m_IsConnectionInitialized = true;
			m_CommandProtocol = new BluetoothCommandProtocol(m_DeviceService);
			await m_CommandProtocol.InitializeAsync();
            await ThreadHelper.RunOnUIThreadAsync(OnConnected);
		}

        /// <summary>
        /// Example: byte 3 of 0x41 and bytes 4 to 7 of 00 00 30 39 give serial 12345, which needs
        /// no padding and becomes "1234.5", so the name is "A1234.5"; serial 7 gives "0007.".
        /// Without at least 8 bytes of matching data, the name is the device name plus the address
        /// passed to TruncateWithDots with a limit of 20.
        /// </summary>
        private static String GetPresentationName(IDevice device)
        {
            byte[] data = GetManufactureSpecificData(device.AdvertisementRecords);
            if (data != null && data.Length >= 8)
            {
                // Bytes 4 to 7 hold a big-endian serial number, and byte 3 holds a prefix
                // character. A period goes after the fourth digit; a shorter serial is padded
                // with leading zeros to 4 digits.
                UInt32 serial = (UInt32)((data[4] << 24) | (data[5] << 16) | (data[6] << 8) | data[7]);
                return $"{Convert.ToChar(data[3])}{serial.ToString().PadLeft(4, '0').Insert(4, ".")}";
            }
            
            return $"{device.Name} ({Minetra.Util.Shared.StringUtils.TruncateWithDots(device.GetAddress(), 20)})";
        }

        /// <summary>
        /// Returns the first record whose data is longer than two bytes and begins 0x95, 0x05, or
        /// null if none does; the caller still requires eight bytes.
        /// </summary>
        private static Byte[] GetManufactureSpecificData(System.Collections.Generic.IList<AdvertisementRecord> advertisementRecords)
        {
            foreach (var record in advertisementRecords)
            {
                Byte[] data = record.Data;
                if (data != null && data.Length > 2 && data[1] == 0x05 && data[0] == 0x95)
                    return data;
            }

            return null;
        }

        #region Private Methods
        
		/// <summary>
		/// InitializeConnectionAsync runs this on the UI thread so that the IsConnected
		/// notification reaches bindings there.
		/// </summary>
		private void OnConnected()
		{
			OnPropertyChanged(() => IsConnected);
		}

		#endregion

		#endregion
	}
}
