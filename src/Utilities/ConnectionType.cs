/*
 * The two transports a device connection can use: Bluetooth or NFC.
 */
namespace MineTra.Utilities
{
    public enum ConnectionType
    {
        Bluetooth,
        Nfc
    }
}
