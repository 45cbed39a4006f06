// A simulated transmitter's firmware state (no library's): what the simulated NFC tag (NfcTag) and the simulated
// Bluetooth LE peripheral (BlePeripheral) answer from. The user configuration is kept in the app's own model
// (a Transmitter of the catalogue's type); the identity, counters, password and live values are kept here.
using System;
using System.Threading;
using MineTra.Transmitters;

namespace MineTra.Host.Devices
{
    public enum SensorCondition { Ok, Open, Short }

    public class TransmitterState
    {
        private const double UpScaleCurrent = 22.0;
        private const double DownScaleCurrent = 3.6;

        private int m_Polls;

        // The factory state: a new configuration of the catalogue type, as the app creates one; productId: the
        // catalogue's by default, or one of its sub-categories'.
        public TransmitterState(TransmitterMetadata metadata, string serialNumber, string productId = null)
        {
            Metadata = metadata;
            SerialNumber = serialNumber;
            ProductId = productId ?? metadata.ProductId;
            Configuration = CreateTransmitter();
            Apply(NfcImage.User(this, Configuration), false);
        }

        public TransmitterMetadata Metadata { get; }

        public Transmitter Configuration { get; }

        public string SerialNumber { get; }

        public string ProductId { get; }

        public string HardwareVersion { get; } = "02";

        public string FirmwareVersion { get; } = "2.1.0";

        public string PoNumber { get; } = "PO-1001";

        public uint HartSerialNumber { get; } = 4711;

        public uint OperationalHours { get; set; } = 1200;

        public double AmbientTemperatureMax { get; set; } = 313.15;

        public double AmbientTemperatureMin { get; set; } = 283.15;

        public double LoopVoltageMax { get; set; } = 26;

        public uint ConfigCounter { get; set; }

        public string Password { get; set; } = "";

        public bool Unlocked { get; set; }

        public bool IsLocked => Password != "" && !Unlocked;

        public double MeasuredValue { get; set; } = 295.15;

        public SensorCondition Sensor { get; set; }

        public double? SimulatedCurrent { get; set; }

        public double LoopVoltage { get; set; } = 24;

        public double DeviceTemperature { get; set; } = 298.15;

        public int Polls => m_Polls;

        public void CountPoll()
        {
            Interlocked.Increment(ref m_Polls);
        }

        // mA on the loop: the simulated current; else the configured error current for an open or shorted sensor;
        // else the measured value over the range mapped onto the span, inverted when configured, clamped.
        public double LoopCurrent()
        {
            if (SimulatedCurrent.HasValue)
                return SimulatedCurrent.Value;
            var transmitter = Configuration;
            if (Sensor != SensorCondition.Ok)
            {
                var indication = Sensor == SensorCondition.Open ? transmitter.SensorBreak : transmitter.SensorShortCircuit;
                return indication == ErrorIndication.UpScale ? UpScaleCurrent : DownScaleCurrent;
            }
            var low = transmitter.SpanLowCurrentLoopValue;
            var high = transmitter.SpanHighCurrentLoopValue;
            var span = transmitter.RangeUpper - transmitter.RangeLower;
            var fraction = span == 0 ? 0 : (MeasuredValue - transmitter.RangeLower) / span;
            fraction = Math.Max(0, Math.Min(1, fraction));
            if (transmitter.OutputInverted != 0)
                fraction = 1 - fraction;
            return low + fraction * (high - low);
        }

        // Back to the factory configuration; serial number and password stay.
        public void ResetToDefaults()
        {
            Apply(NfcImage.User(this, CreateTransmitter()), true);
        }

        // Takes a user block (as the app writes it over NFC) into the configuration; with count, ConfigCounter is
        // raised. Throws, leaving the configuration as it was, when the transmitter type refuses the block.
        public void Apply(NfcTransmitterConfiguration.ConfigurationUser user, bool count)
        {
            user.ConfigCounter = count ? ConfigCounter + 1 : ConfigCounter;
            var configuration = NfcImage.Configuration(this, user);
            CreateTransmitter().InitializeNfcConfiguration(configuration);
            Configuration.InitializeNfcConfiguration(configuration);
            ConfigCounter = user.ConfigCounter;
        }

        // A new configuration of the catalogue type.
        public Transmitter CreateTransmitter()
        {
            var type = Type.GetType(Metadata.TransmitterType)
                ?? typeof(Transmitter).Assembly.GetType(Metadata.TransmitterType.Split(',')[0].Trim(), true);
            return (Transmitter)Activator.CreateInstance(type, Metadata);
        }
    }
}
