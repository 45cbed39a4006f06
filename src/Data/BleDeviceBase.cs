/*
 * Base class for Bluetooth devices that holds name, address and signal strength. Each command of
 * the device's command set becomes a call on m_CommandProtocol, which a subclass creates when it
 * connects. String reads return the response Data, or an empty string when no response came.
 * Writes and control commands return the response code mapped through
 * BluetoothResponse.MapResponseCode, which is null when there was no response or no code.
 * Connection members are virtual defaults that return false or do nothing, and subclasses report
 * changes through FireConnectionChanged.
 */
using System;
using System.Threading.Tasks;
using Okra.Core;
using MineTra.Transmitters;
using MineTra.Utilities;

namespace MineTra.Data
{
	public abstract class BleDeviceBase : NotifyPropertyChangedBase, IDisposable
	{
		#region Fields

		private string m_Name;
		/// <summary>
		/// Null until a subclass connects; CommandInterface and ManufactureId read through it and
		/// stay null while it is null.
		/// </summary>
		protected BluetoothCommandProtocolBase m_CommandProtocol;

		#endregion

		#region Events

		public event EventHandler
			ConnectionChanged;

		#endregion

		public BleDeviceBase(string name, string presentationName, string address, short signalStrength)
		{
            Name = name;
			Address = address;
            PresentationName = presentationName;
			SignalStrength = signalStrength;
		}

        #region Properties

        public BluetoothCommandInterface CommandInterface => m_CommandProtocol?.CommandInterface;

        public string Address { get; private set; }

		public short SignalStrength { get; private set; }

		public string Name
		{
			get => m_Name;
            // Only Name raises a change notification; the other identity values are fixed at
            // construction.
            set => SetProperty(ref m_Name, value);
		}

		public string PresentationName { get; private set; }

		public string ManufactureId => CommandInterface?.ManufactureId;

        public virtual Boolean IsConnected => false;

        #endregion

		#region Bluetooth Commands

		/// <summary>
		/// A connection must exist first: with m_CommandProtocol null, ?. skips the call, including
		/// the evaluation of CommandInterface, and yields a null task, which cannot be awaited.
		/// </summary>
		public async Task<string> ReadIdentityAsync()
        {
            BluetoothResponse response = await m_CommandProtocol?.SendCommandAsync(CommandInterface.ReadIdentityCommand, retries: 2);
            return response != null ? response.Data : string.Empty;
        }

        /// <summary>
        /// Returns the protocol's task directly, or null when there is no command protocol; the
        /// caller chooses the retry count, 2 by default.
        /// </summary>
        public Task<BluetoothResponse> ReadApiVersionAsync(int retries = 2)
		{
            return m_CommandProtocol?.SendCommandAsync(CommandInterface.ReadApiVersionCommand, retries: retries);
		}

        public Task<BluetoothResponse> ReadDeviceStatusAsync()
		{
			return m_CommandProtocol?.SendCommandAsync(CommandInterface.DeviceStatusCommand, retries: 2);
		}

        public Task<BluetoothResponse> ReadLogAsync(int retries = 2)
		{
            return m_CommandProtocol?.SendCommandAsync(CommandInterface.ReadLogCommand, retries: retries);
		}

        public async Task<string> ReadConfigurationAsync()
        {
            BluetoothResponse response = await m_CommandProtocol?.SendCommandAsync(CommandInterface.ReadConfigurationCommand, retries: 2);
            return response != null ? response.Data : string.Empty;
        }

        /// <summary>
        /// The configuration text is sent unchanged as the command parameter with two retries.
        /// </summary>
        public async Task<ResponseCode?> WriteConfigurationAsync(string configuration)
        {
            BluetoothResponse response = await m_CommandProtocol?.SendCommandAsync(CommandInterface.WriteConfigurationCommand, configuration, 2);
            return BluetoothResponse.MapResponseCode( response?.ResponseCode);
        }

        public async Task<ResponseCode?> WriteIdentityAsync(string configuration)
        {
            BluetoothResponse response = await m_CommandProtocol?.SendCommandAsync(CommandInterface.WriteIdentityCommand, configuration, 2);
            return BluetoothResponse.MapResponseCode(response?.ResponseCode);
        }

        public async Task<ResponseCode?> ResetToDefaultAsync()
        {
            BluetoothResponse response = await m_CommandProtocol?.SendCommandAsync(CommandInterface.ResetToDefaultCommand, retries: 2);
            return BluetoothResponse.MapResponseCode(response?.ResponseCode);
        }

        /// <summary>
        /// GetActualPassword sends an empty or null password as "0000".
        /// </summary>
        public async Task<ResponseCode?> UnlockDevice(string password)
        {
            BluetoothResponse response = await m_CommandProtocol?.SendCommandAsync(CommandInterface.UnlockDeviceCommand, GetActualPassword(password), 2);
            return BluetoothResponse.MapResponseCode(response?.ResponseCode);
        }

        public async Task<ResponseCode?> ChangePasswordAsync(string password, string newPassword)
        {
            // The old and new passwords are joined by the ASCII record separator U+001E, and each
            // is replaced by "0000" when empty.
            string parameter = $"{GetActualPassword(password)}\u001E{GetActualPassword(newPassword)}";
            BluetoothResponse response = await m_CommandProtocol?.SendCommandAsync(CommandInterface.ChangePasswordCommand, parameter, 2);
            return BluetoothResponse.MapResponseCode(response?.ResponseCode);
        }

        public async Task<ResponseCode?> StartSimulationAsync(double currentInUA)
        {
            // HexConverter formats the current with the X4 format (four uppercase hex digits) and
            // 1000 as argument; the parameter is "01", a record separator, then that value.
            string current = HexConverter.Convert(currentInUA, "X4", 1000);
            string data = $"01\u001E{current}";
            BluetoothResponse response = await m_CommandProtocol?.SendCommandAsync(CommandInterface.SimulationCommand, data, retries: 2);
            return BluetoothResponse.MapResponseCode(response?.ResponseCode);
        }

        public async Task<ResponseCode?> StopSimulationAsync()
        {
            // Same simulation command, with "00" and a zero value in place of the start
            // parameters.
            string data = "00\u001E0000";
            BluetoothResponse response = await m_CommandProtocol?.SendCommandAsync(CommandInterface.SimulationCommand, data, retries: 2);
            return BluetoothResponse.MapResponseCode(response?.ResponseCode);
        }

        #endregion

        public virtual Task<bool> PairAsync()
		{
			return Task.FromResult(false);
		}

		public virtual Task<bool> UnpairAsync()
		{
			return Task.FromResult(false);
		}

		public virtual Task<bool> ConnectAsync(ulong address = 0)
		{
			return Task.FromResult(false);
		}

		public virtual void Disconnect()
		{

		}

        public virtual void Dispose()
		{
			
		}

        /// <summary>
        /// Protected so that subclasses can raise ConnectionChanged, which C# otherwise allows only
        /// inside the declaring class.
        /// </summary>
        protected virtual void FireConnectionChanged()
		{
			ConnectionChanged?.Invoke(this, EventArgs.Empty);
		}

        #region Private Methods

        private String GetActualPassword(String password)
        {
            if (String.IsNullOrEmpty(password))
                return "0000";
            return password;
        } 

        #endregion
	}
}
