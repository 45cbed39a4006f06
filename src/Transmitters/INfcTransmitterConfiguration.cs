namespace MineTra.Transmitters
{
    public interface INfcTransmitterConfiguration
    {
        /// <summary>
        /// Serializes the configuration to bytes, and blankHeader selects how the header is
        /// written.
        /// </summary>
        byte[] ToArray(bool blankHeader);
        void UpdateFromTransmitter(INfcTransmitterConfiguration other);
        void SetWriteCommand(string password, string newPassword = null);
        void SetResetToDefaultCommand();
        /// <summary>
        /// Compares against raw bytes read from the device.
        /// </summary>
        bool TransmitterDataEquals(byte[] configurationData);

        // Properties that may be decoded from the device independent of current user configuration
        bool IsWriteDisabled { get; }
    }
}
