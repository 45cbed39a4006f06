/*
 * Gives access to the Bluetooth and NFC connection services together.
 */
namespace MineTra.Services
{
    public interface IConnectionServiceProvider
    {
        IBluetoothConnectionService BluetoothConnectionService { get; }
        INfcConnectionService NfcConnectionService { get; }
    }
}
