/*
 * Exposes the NfcService singleton through INfcConnectionService as a shared export. It relays
 * NfcService's IsNfcEnabled changes and tag arrivals as its own notifications, and reads the
 * supported and enabled state directly from it. Each data request connects to a tag through
 * NfcService.OpenAsync, creates a command processor for that device and runs one command. The tag
 * is closed afterwards if it is still connected. Manual scanning, disconnecting, closing and
 * immediate commands do nothing here, and the manual-scan flags report false.
 */
using MineTra.Data;
using MineTra.Services;
using MineTra.Transmitters;
using MineTra.Utilities;
using Okra.Core;
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace MineTra.Droid.Nfc
{
  [System.Composition.Shared]
  [System.Composition.Export(typeof(INfcConnectionService))]
  public class NfcConnectionService : NotifyPropertyChangedBase, INfcConnectionService
  {
    public NfcConnectionService()
    {
      // These handlers are attached to the process-wide singleton and are never removed here.
      NfcService.Instance.PropertyChanged += NfcService_OnPropertyChanged;
      NfcService.Instance.TagReceived += NfcService_OnTagReceived;
    }

    private void NfcService_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(NfcService.IsNfcEnabled))
      {
        // IsConnected mirrors IsNfcEnabled, so both change notifications are raised together.
        OnPropertyChanged(() => IsNfcEnabled);
        OnPropertyChanged(() => IsConnected);
      }
    }

    private void NfcService_OnTagReceived(object sender, EventArgs eventArgs)
    {
      TagReceived?.Invoke(this, eventArgs);
    }

    bool INfcConnectionService.IsNfcManualScanRequired => false;
    bool INfcConnectionService.IsNfcManualScanActive => false;
    Task INfcConnectionService.BeginManualScanAsync()
    {
      return Task.CompletedTask;
    }

    void INfcConnectionService.EndManualScan(string errorMessage)
    {
    }

    #region INfcConnectionService implementation

    public bool IsNfcSupported => NfcService.Instance.IsNfcSupported;

    public bool IsNfcEnabled => NfcService.Instance.IsNfcEnabled;

    public async Task<NfcDeviceBase> ConnectAsync(CancellationToken cancellationToken)
    {
      return await NfcService.Instance.OpenAsync(cancellationToken);
    }

    public async Task<MonitoringData> GetMonitoringDataAsync(string password, CancellationToken cancellationToken)
    {
      NfcDevice device = null;

      try
      {
        // This waits for a tag to be presented unless one is already in range. If the wait is
        // cancelled or fails, device stays null and the finally block does nothing.
        device = await ConnectAsync(cancellationToken) as NfcDevice;
        
        var commandProcessor = await NfcCommandProcessorFactory.CreateAsync(device);
        return await commandProcessor.GetMonitoringDataAsync(device, password);
      }
      finally
      {
        // The tag is closed whether the command succeeded or threw, so the next request must
        // reconnect through OpenAsync.
        if (device?.IsConnected ?? false)
          device.Close();
      }
    }

    public async Task<DeviceStatusData> GetDeviceStatusAsync(string password, CancellationToken cancellationToken)
    {
      NfcDevice device = null;

      try
      {
        device = await ConnectAsync(cancellationToken) as NfcDevice;

        var commandProcessor = await NfcCommandProcessorFactory.CreateAsync(device);
        return await commandProcessor.GetDeviceStatusAsync(device, password);
      }
      finally
      {
        if (device?.IsConnected ?? false)
          device.Close();
      }
    }

    public Task<bool> HasActiveDeviceAsync()
    {
      return NfcService.Instance.HasActiveDeviceAsync();
    }

    #endregion

    #region IConnectionService implementation
    public event EventHandler ConnectionChanged;

    public event EventHandler TagReceived;

    /// <summary>
    /// This reports true whenever NFC is enabled, even with no tag present.
    /// </summary>
    public bool IsConnected => IsNfcEnabled;

    public ConnectionType ConnectionType => ConnectionType.Nfc;

    public void Disconnect()
    {
    }

    public void CloseAll()
    {
    }

    #endregion

    #region ISendCommandImmediately implementation

    public bool CanSendCommandImmediately(ViewModels.ConnectDeviceArguments connectDeviceArguments)
    {
      return false;
    }

    public async Task<bool> SendCommandImmediately(ViewModels.ConnectDeviceArguments connectDeviceArguments)
    {
      return false;
    }

    #endregion
  }
}
