/*
 * Concrete transmitter that turns on HART support. Each constructor chains to the metadata
 * constructor, so base defaults are set before any device data is applied. That data is either a
 * device-info string followed by a Bluetooth configuration string, or an NFC configuration object.
 */
namespace MineTra.Transmitters
{
    public class Transmitter530 : TransmitterBase
    {
        public Transmitter530() : this(null) 
        {
        }

        public Transmitter530(TransmitterMetadata transmitterMetadata) : base(transmitterMetadata)
        {
            IsHartSupported = true;
        }
        public Transmitter530(string deviceInfo, string configuration, TransmitterMetadata transmitterMetadata) : this(transmitterMetadata)
        {
            InitializeDeviceInfo(deviceInfo);
            InitializeBluetoothConfiguration(configuration);
        }

        public Transmitter530(INfcTransmitterConfiguration configuration, TransmitterMetadata transmitterMetadata) : this(transmitterMetadata)
        {
            InitializeNfcConfiguration(configuration);
        }

    }
}
