/*
 * Defines a transmitter model that keeps the base-class defaults except that HART support is
 * turned off. Like the RTD model, it can be built from Bluetooth strings or an NFC configuration,
 * each path chaining through the metadata constructor first.
 */
namespace MineTra.Transmitters
{
	using MineTra.Utilities;

    ////////////////////////////////////////////////////////////////////////////////////////////////////

    public class Transmitter330 : TransmitterBase
    {
        public Transmitter330() : this(null)
        {
        }

        public Transmitter330(TransmitterMetadata transmitterMetadata) : base(transmitterMetadata)
        {
            this.IsHartSupported = false;
        }

        /// <summary>
        /// The HART flag is cleared before the device info and then the configuration string are
        /// applied.
        /// </summary>
        public Transmitter330(string deviceInfo, string configuration, TransmitterMetadata transmitterMetadata) : this(transmitterMetadata)
        {
            this.InitializeDeviceInfo(deviceInfo);
            this.InitializeBluetoothConfiguration(configuration);
        }

        public Transmitter330(INfcTransmitterConfiguration configuration, TransmitterMetadata transmitterMetadata) : this(transmitterMetadata)
        {
            this.InitializeNfcConfiguration(configuration);
        }
    }
}
