/*
 * Groups the connection services into one shared MEF object. Bluetooth is required. The NFC
 * service is optional (AllowDefault) and is kept only when it reports NFC support.
 */
using System.Composition;

namespace MineTra.Services
{
    [Export(typeof(IConnectionServiceProvider))]
    [Shared]
    public class ConnectionServiceProvider : IConnectionServiceProvider
    {
        [ImportingConstructor]
        public ConnectionServiceProvider(IBluetoothConnectionService bluetoothConnectionService, [Import(AllowDefault = true)]INfcConnectionService nfcConnectionService)
        {
            BluetoothConnectionService = bluetoothConnectionService;
            // NfcConnectionService stays null when no NFC service is exported or the device lacks
            // NFC, so callers must check for null.
            if (nfcConnectionService != null && nfcConnectionService.IsNfcSupported)
            {
                NfcConnectionService = nfcConnectionService;
            }
        }
        public IBluetoothConnectionService BluetoothConnectionService { get; private set; }

        public INfcConnectionService NfcConnectionService { get; private set; }
    }
}
