// A simulated transmitter on Bluetooth LE (no library's): the peripheral that the Plugin.BLE stand-in finds in
// MineTra.Stubs.Phone.Peripherals. It advertises the app's GATT service with the serial number in its manufacturer
// data, gathers the request frames written to its characteristic and answers each one in a reply frame, notified in
// chunks of at most 20 bytes, from its TransmitterState.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using MineTra.Data;
using MineTra.Services;
using MineTra.Stubs;
using MineTra.Transmitters;
using MineTra.Utilities;

namespace MineTra.Host.Devices
{
    public class BlePeripheral : IPeripheral
    {
        private const char Stx = BluetoothCommandInterface.Stx;
        private const char Etx = BluetoothCommandInterface.Etx;
        private const char Rs = BluetoothCommandInterface.Rx;
        private const int ChunkSize = 20;
        private const string DateOfManufacture = "20240101";
        private const string NoPassword = "0000";

        private readonly object m_Lock = new object();
        private readonly List<byte> m_Request = new List<byte>();
        private Task m_Sending = Task.CompletedTask;
        private bool m_InRange = true;
        private bool m_IsConnected;
        private int m_Session;

        public BlePeripheral(TransmitterState state)
        {
            State = state;
            Name = state.Metadata.Name;
            Id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes("BlePeripheral " + state.SerialNumber)));
            AdvertisementRecord = Advertisement(state.SerialNumber);
        }

        public TransmitterState State { get; }

        public Guid Id { get; }

        public string Name { get; set; }

        public int Rssi { get; set; } = -60;

        // Manufacturer data: 95 05, a version byte, the serial's letter, the serial's digits as a big-endian uint32.
        public byte[] AdvertisementRecord { get; }

        public Guid ServiceId => BluetoothConnectionServiceBase.GattServiceId;

        public Guid CharacteristicId => BluetoothCommandProtocolBase.GattCharacteristicId;

        // What FE answers; "1.00.0" makes the log carry the measured value in thousandths instead of a float.
        public string ApiVersion { get; set; } = "2.00.0";

        public bool InRange
        {
            get => m_InRange;
            set
            {
                if (value)
                    m_InRange = true;
                else
                    Away();
            }
        }

        public bool IsConnected => m_IsConnected;

        public event Action<byte[]> Notified;

        public event Action LinkLost;

        // Out of range: a connection there is lost.
        public void Away()
        {
            bool wasConnected;
            lock (m_Lock)
            {
                m_InRange = false;
                wasConnected = m_IsConnected;
                EndSession();
            }
            if (wasConnected)
                LinkLost?.Invoke();
        }

        public void Near()
        {
            m_InRange = true;
        }

        public void Connect()
        {
            lock (m_Lock)
            {
                if (!m_InRange)
                    throw new InvalidOperationException($"{Name} is out of range.");
                EndSession();
                m_IsConnected = true;
                State.Unlocked = false;
            }
        }

        public void Disconnect()
        {
            lock (m_Lock)
            {
                EndSession();
            }
        }

        public void Write(byte[] data)
        {
            lock (m_Lock)
            {
                if (!m_IsConnected)
                    return;
                foreach (var value in data)
                {
                    if (value != Etx)
                    {
                        m_Request.Add(value);
                        continue;
                    }

                    var request = Encoding.UTF8.GetString(m_Request.ToArray());
                    m_Request.Clear();
                    var reply = Answer(request);
                    if (reply != null)
                        Send(reply);
                }
            }
        }

        // Ends the connection, if any, and with it the unlocking; replies still going out are dropped.
        private void EndSession()
        {
            if (m_IsConnected)
                State.Unlocked = false;
            m_IsConnected = false;
            m_Session++;
            m_Request.Clear();
        }

        // Notifies the reply chunk by chunk, after any reply still going out, as long as the connection lasts.
        private void Send(string reply)
        {
            var bytes = Encoding.UTF8.GetBytes(reply);
            var session = m_Session;
            m_Sending = m_Sending.ContinueWith(_ =>
            {
                for (int index = 0; index < bytes.Length; index += ChunkSize)
                {
                    lock (m_Lock)
                    {
                        if (session != m_Session)
                            return;
                    }
                    Notified?.Invoke(bytes.Skip(index).Take(ChunkSize).ToArray());
                }
            }, TaskScheduler.Default);
        }

        // The request STX command RS packet-id [RS data] (ETX already taken off); the reply
        // STX code RS command RS status RS packet-id [RS data] ETX checksum CR.
        private string Answer(string request)
        {
            var start = request.LastIndexOf(Stx);
            if (start < 0)
                return null;
            var parts = request.Substring(start + 1).Split(new[] { Rs }, 3);
            var command = parts[0];
            var packetId = parts.Length > 1 ? parts[1] : "9A";
            var data = parts.Length > 2 ? parts[2] : string.Empty;

            ResponseCode code;
            string replyData;
            string status;
            lock (State)
            {
                try
                {
                    code = Handle(command, data, out replyData);
                }
                catch (Exception)
                {
                    code = ResponseCode.InvalidFormat;
                    replyData = null;
                }
                status = StatusCode();
            }

            var frame = new StringBuilder();
            frame.Append(Stx).Append(((int)code).ToString("X2")).Append(Rs).Append(command).Append(Rs).Append(status).Append(Rs).Append(packetId);
            if (!string.IsNullOrEmpty(replyData))
                frame.Append(Rs).Append(replyData);
            frame.Append(Etx);
            var checksum = Encoding.UTF8.GetBytes(frame.ToString()).Sum(value => value) & 0xFF;
            return frame.Append(checksum.ToString("X2")).Append('\r').ToString();
        }

        private ResponseCode Handle(string command, string data, out string replyData)
        {
            replyData = null;
            switch (command)
            {
                case "FF":
                    replyData = State.Metadata.ManufactureId;
                    return ResponseCode.Success;
                case "FE":
                    replyData = ApiVersion;
                    return ResponseCode.Success;
                case "06":
                    replyData = Identity();
                    return ResponseCode.Success;
                case "41":
                    replyData = Configuration(State.ConfigCounter, Settings());
                    return ResponseCode.Success;
                case "01":
                    replyData = Join(HexConverter.Convert(State.LoopVoltage, "X4", 1000), HexConverter.Convert(State.DeviceTemperature, "X4"));
                    return ResponseCode.Success;
                case "02":
                    State.CountPoll();
                    replyData = Log();
                    return ResponseCode.Success;
                case "08":
                    if (data != ActualPassword())
                        return ResponseCode.InvalidPassword;
                    State.Unlocked = true;
                    return ResponseCode.Success;
                case "07":
                    return ChangePassword(data.Split(Rs));
                case "40":
                case "05":
                case "0C":
                case "42":
                    if (State.IsLocked)
                        return ResponseCode.PasswordProtected;
                    return Change(command, data.Split(Rs));
                default:
                    return ResponseCode.UnsupportedCommand;
            }
        }

        private ResponseCode Change(string command, string[] fields)
        {
            switch (command)
            {
                case "40":
                    return WriteConfiguration(fields);
                case "05":
                    if (fields.Length != 5)
                        return ResponseCode.InvalidFormat;
                    State.Configuration.Tag = fields[0].Trim();
                    State.Configuration.Message = fields[1].Trim();
                    State.Configuration.Descriptor = fields[2].Trim();
                    State.Configuration.UserSign = fields[3].Trim();
                    State.Configuration.ConfigurationDate = fields[4].Trim();
                    return ResponseCode.Success;
                case "0C":
                    State.ResetToDefaults();
                    return ResponseCode.Success;
                default:
                    if (fields.Length != 2)
                        return ResponseCode.InvalidFormat;
                    if (fields[0] == "01")
                        State.SimulatedCurrent = HexConverter.Convert(fields[1], 1000);
                    else if (fields[0] == "00")
                        State.SimulatedCurrent = null;
                    else
                        return ResponseCode.InvalidFormat;
                    return ResponseCode.Success;
            }
        }

        // The 46 fields of 40 go behind the factory and identity fields, and the app's own reader takes the 62, first
        // on a scratch transmitter so that a field it refuses leaves the configuration as it was.
        private ResponseCode WriteConfiguration(string[] fields)
        {
            if (fields.Length != 46)
                return ResponseCode.InvalidFormat;
            var counter = State.ConfigCounter + 1;
            var configuration = Configuration(counter, fields);
            try
            {
                State.CreateTransmitter().InitializeBluetoothConfiguration(configuration);
            }
            catch (Exception)
            {
                return ResponseCode.WriteErrorParameterError;
            }
            State.Configuration.InitializeBluetoothConfiguration(configuration);
            State.ConfigCounter = counter;
            return ResponseCode.Success;
        }

        private ResponseCode ChangePassword(string[] fields)
        {
            if (fields.Length != 2)
                return ResponseCode.InvalidFormat;
            if (fields[0] != ActualPassword())
                return ResponseCode.InvalidPassword;
            State.Password = fields[1] == NoPassword ? string.Empty : fields[1];
            return ResponseCode.Success;
        }

        private string ActualPassword()
        {
            return string.IsNullOrEmpty(State.Password) ? NoPassword : State.Password;
        }

        // Tag, message, descriptor, user sign, configuration date, product id, hardware version, serial number,
        // PO number, firmware version.
        private string Identity()
        {
            var transmitter = State.Configuration;
            return Join(transmitter.Tag, transmitter.Message, transmitter.Descriptor, transmitter.UserSign, transmitter.ConfigurationDate,
                State.Metadata.ProductId, State.HardwareVersion, State.SerialNumber, State.PoNumber, State.FirmwareVersion);
        }

        // The settings as the app writes them with 40, starting with the configuration date.
        private string[] Settings()
        {
            return State.Configuration.GetBluetoothConfiguration().Split(Rs);
        }

        // The 62 fields of 41: factory fields (0-11), identity (12-15), then the 46 settings (16-61).
        private string Configuration(uint counter, string[] settings)
        {
            var transmitter = State.Configuration;
            var factory = new[]
            {
                State.Metadata.ProductId,
                State.HardwareVersion,
                State.SerialNumber,
                State.PoNumber,
                State.FirmwareVersion,
                DateOfManufacture,
                HexConverter.Convert(State.HartSerialNumber, "X8"),
                HexConverter.Convert(State.OperationalHours, "X8"),
                HexConverter.Convert(State.AmbientTemperatureMin, "X4"),
                HexConverter.Convert(State.AmbientTemperatureMax, "X4"),
                HexConverter.Convert(State.LoopVoltageMax, "X2"),
                HexConverter.Convert(counter, "X8"),
                transmitter.Tag,
                transmitter.Message,
                transmitter.Descriptor,
                transmitter.UserSign
            };
            return Join(factory.Concat(settings).ToArray());
        }

        // The log: eight fields with the measured value in the sensor's unit at [4], then the loop current in µA as
        // dynamic variable 00.
        private string Log()
        {
            var value = IsApiVersion1()
                ? HexConverter.Convert(State.MeasuredValue, "X8", 1000)
                : HexConverter.ConvertSingle((float)State.MeasuredValue);
            var current = State.SimulatedCurrent ?? State.LoopCurrent();
            return Join("00000000", "00000000", "00", "00", value, "00", "00", "00000000", "00", "27", HexConverter.Convert(current, "X8", 1000));
        }

        // The app reads the API version as major.minor of at least three dotted numbers, else as 1.0.
        private bool IsApiVersion1()
        {
            var parts = (ApiVersion ?? string.Empty).Split('.');
            return parts.Length < 3
                || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var major)
                || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var minor)
                || (major == 1 && minor == 0);
        }

        private string StatusCode()
        {
            switch (State.Sensor)
            {
                case SensorCondition.Open:
                    return "27";
                case SensorCondition.Short:
                    return "26";
                default:
                    return "00";
            }
        }

        private static string Join(params string[] fields)
        {
            return string.Join(Rs.ToString(), fields.Select(field => field ?? string.Empty));
        }

        // The serial's letter (A unless the serial starts with one) and its digits; none when it has no number.
        private static byte[] Advertisement(string serialNumber)
        {
            serialNumber = serialNumber ?? string.Empty;
            var letter = serialNumber.Length > 0 && char.IsAsciiLetter(serialNumber[0]) ? serialNumber[0] : 'A';
            if (!uint.TryParse(new string(serialNumber.Where(char.IsAsciiDigit).ToArray()), NumberStyles.None, CultureInfo.InvariantCulture, out var number))
                return null;
            return new byte[] { 0x95, 0x05, 0x01, (byte)letter, (byte)(number >> 24), (byte)(number >> 16), (byte)(number >> 8), (byte)number };
        }
    }
}
