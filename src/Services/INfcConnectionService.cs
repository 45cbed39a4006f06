/*
 * NFC form of the connection contract. Besides support and enabled flags and ConnectAsync, it has
 * a manual scan mode, which IsNfcManualScanRequired signals. The scan is started with
 * BeginManualScanAsync and ended with EndManualScan, which takes a message.
 */
using MineTra.Data;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace MineTra.Services
{
    public interface INfcConnectionService : IConnectionService, INotifyPropertyChanged
    {
        bool IsNfcSupported { get; }
        bool IsNfcEnabled { get; }
        Task<NfcDeviceBase> ConnectAsync(CancellationToken cancellationToken);

        bool IsNfcManualScanRequired { get; }
        bool IsNfcManualScanActive { get; }

        Task BeginManualScanAsync();

        void EndManualScan(string message);

        Task<bool> HasActiveDeviceAsync();

        event EventHandler TagReceived;
    }
}
