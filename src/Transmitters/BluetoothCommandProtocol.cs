/*
 * Carries commands to a device over one GATT characteristic. InitializeAsync must run first: it
 * looks up the characteristic, enables notifications, subscribes to value updates and then runs
 * the base initialisation. Outgoing bytes are written in chunks of at most 20 bytes. Every
 * notification is passed to ReadBuffer, while SendCommandOverrideAsync writes a framed request and
 * then awaits WaitForResponseAsync. One command may be in flight at a time, guarded by
 * m_IsSendingCommand.
 */
using MineTra.Data;
using MineTra.Utilities;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MineTra.Transmitters
{
    public class BluetoothCommandProtocol : BluetoothCommandProtocolBase
    {
        private readonly IService m_DeviceService;

        private ICharacteristic m_DeviceCharacteristic;
        /// <summary>
        /// The write timeout applies only to framed commands; SendRawCommandAsync has no timeout.
        /// </summary>
        private readonly TimeSpan m_WriteTimeout = TimeSpan.FromSeconds(10.0);

        /// <summary>
        /// While this is set, further command sends return null at once instead of waiting their
        /// turn.
        /// </summary>
        private bool m_IsSendingCommand;


        public BluetoothCommandProtocol(IService deviceService)
        {
            m_DeviceService = deviceService;
        }

        public override async Task InitializeAsync()
        {
            m_DeviceCharacteristic = await m_DeviceService.GetCharacteristicAsync(GattCharacteristicId);
            if (m_DeviceCharacteristic == null)
            {
                throw new NotSupportedException("Characteristic cannot be found in GATT service.");
            }

            // The CanUpdate check and the handler subscription both happen only after
            // notifications have been requested.
            await m_DeviceCharacteristic.StartUpdatesAsync();
            if (!m_DeviceCharacteristic.CanUpdate)
            {
                throw new NotSupportedException("Notifications could not be enabled.");
            }
            m_DeviceCharacteristic.ValueUpdated += OnValueUpdated;

            await base.InitializeAsync().ConfigureAwait(false);
        }

        public override async Task<bool> SendRawCommandAsync(string command)
        {
            // Raw sends skip framing, the busy flag, the CanWrite check and the timeout, and they
            // do not wait for a response.
            var buffer = Encoding.UTF8.GetBytes(command);

            return await WriteAsync(buffer).ConfigureAwait(false);
        }

        protected override Task<BluetoothResponse> SendCommandOverrideAsync(string command, string data = null)
        {
            if (m_IsSendingCommand)
            {
                return Task.FromResult<BluetoothResponse>(null);
            }

            if (!m_DeviceCharacteristic.CanWrite)
            {
                return Task.FromResult<BluetoothResponse>(null);
            }

            // The flag is set before the background task starts and cleared in finally, so
            // failures and exceptions also release it.
            m_IsSendingCommand = true;
            return Task.Run(async () =>
            {
                try
                {
                    var commandRequest = CreateCommand(command, data);
                    var buffer = Encoding.UTF8.GetBytes(commandRequest);
                    // If the write returns false within m_WriteTimeout, the method returns null;
                    // any exception, caught below, also gives null.
                    if (!await WriteAsync(buffer).WithTimeout(m_WriteTimeout).ConfigureAwait(false))
                    {
                        return null; 
                    }
                    // The response is awaited using the bare command code, not the framed request
                    // string.
                    return await WaitForResponseAsync(command, m_ResponseTimeout).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return null;
                }
                finally
                {
                    m_IsSendingCommand = false;
                }
            });
        }

        private async Task<bool> WriteAsync(byte[] buffer)
        {
            try
            {
                // Writes are split into chunks of at most 20 bytes; for example, 45 bytes go out
                // as 20, 20 and 5. The first failed chunk returns false, but chunks already
                // written stay sent.
                if (buffer.Length > 20)
                {
                    var index = 0;
                    var bytes = buffer.ToArray();
                    while (index < bytes.Length)
                    {
                        var noBytesToSend = Math.Min(20, bytes.Length - index);
                        var sendBytes = bytes.Skip(index).Take(noBytesToSend).ToArray();
                        if (await m_DeviceCharacteristic.WriteAsync(sendBytes).ConfigureAwait(false) == false)
                        {
                            return false;
                        }
                        index += noBytesToSend;
                    }
                }
                else
                {
                    if (await m_DeviceCharacteristic.WriteAsync(buffer).ConfigureAwait(false) == false)
                    {
                        return false;
                    }
                }
            }
            catch(Exception)
            {
                // Exceptions from the characteristic are reported as a failed write rather than
                // passed to the caller.
                return false;
            }

            return true;
        }


        /// <summary>
        /// Each notification value is forwarded unchanged to the base buffer for assembling
        /// responses.
        /// </summary>
        private void OnValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            ReadBuffer(e.Characteristic.Value);
        }
    }
}
