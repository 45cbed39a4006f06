// The base of BluetoothCommandProtocol: frames commands through the
// BluetoothCommandInterface, gathers the notification chunks into reply frames and matches them to the command sent.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MineTra.Data;

namespace MineTra.Transmitters
{
    public abstract class BluetoothCommandProtocolBase
    {
        // The characteristic in the GATT service that takes the commands and notifies the replies.
        public static readonly Guid GattCharacteristicId = Guid.Parse("ECF795F1-ABDB-4DE6-A94A-31324771099C");

        private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(200);

        protected TimeSpan m_ResponseTimeout = TimeSpan.FromSeconds(5.0);

        private readonly object m_BufferLock = new object();
        private readonly List<byte> m_Buffer = new List<byte>();
        private readonly List<string> m_Frames = new List<string>();
        private readonly SemaphoreSlim m_FrameArrived = new SemaphoreSlim(0);

        public BluetoothCommandInterface CommandInterface { get; protected set; }

        /// <summary>
        /// Asks the device for its manufacture id with the generic framing, then takes the interface for that id.
        /// </summary>
        public virtual async Task InitializeAsync()
        {
            CommandInterface = BluetoothCommandInterfaceFactory.Create();
            var response = await SendCommandAsync(BluetoothCommandInterface.ReadManufactureIdCommand, retries: 2).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(response?.Data))
            {
                CommandInterface = BluetoothCommandInterfaceFactory.Create(response.Data);
            }
        }

        public abstract Task<bool> SendRawCommandAsync(string command);

        protected abstract Task<BluetoothResponse> SendCommandOverrideAsync(string command, string data = null);

        /// <summary>
        /// Tries 1 + retries times, with a short pause before each retry, as the derived class answers null at once
        /// while another command is in flight. Null when no try got a reply.
        /// </summary>
        public async Task<BluetoothResponse> SendCommandAsync(string command, string data = null, int retries = 0)
        {
            for (int attempt = 0; attempt <= retries; attempt++)
            {
                if (attempt > 0)
                {
                    await Task.Delay(RetryDelay).ConfigureAwait(false);
                }

                var response = await SendCommandOverrideAsync(command, data).ConfigureAwait(false);
                if (response != null)
                {
                    return response;
                }
            }
            return null;
        }

        protected string CreateCommand(string command, string data)
        {
            return CommandInterface.CreateCommand(command, data);
        }

        /// <summary>
        /// Waits for the reply to command; frames that do not answer it are dropped. Null on timeout.
        /// </summary>
        protected async Task<BluetoothResponse> WaitForResponseAsync(string command, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                var response = TakeResponse(command);
                if (response != null)
                {
                    return response;
                }

                var remaining = end - DateTime.UtcNow;
                if (remaining <= TimeSpan.Zero || !await m_FrameArrived.WaitAsync(remaining).ConfigureAwait(false))
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Takes one notification chunk. A frame ends with the carriage return after Etx and its checksum.
        /// </summary>
        protected void ReadBuffer(byte[] data)
        {
            if (data == null)
            {
                return;
            }

            lock (m_BufferLock)
            {
                foreach (var value in data)
                {
                    m_Buffer.Add(value);
                    if (value == '\r' && m_Buffer.Contains((byte)BluetoothCommandInterface.Etx))
                    {
                        m_Frames.Add(Encoding.UTF8.GetString(m_Buffer.ToArray()).TrimStart('\r', '\n'));
                        m_Buffer.Clear();
                        m_FrameArrived.Release();
                    }
                }
            }
        }

        private BluetoothResponse TakeResponse(string command)
        {
            lock (m_BufferLock)
            {
                while (m_Frames.Count > 0)
                {
                    var frame = m_Frames[0];
                    m_Frames.RemoveAt(0);

                    var match = Regex.Match(frame, CommandInterface.CommandResponseRegex);
                    if (match.Success && CommandInterface.IsResponseCommand(command, match.Groups["Command"].Value))
                    {
                        // The checksum algorithm is not known here, so every frame is passed as valid.
                        return new BluetoothResponse(match.Groups["Command"].Value, match.Groups["Data"].Value, true)
                        {
                            ResponseCode = match.Groups["ResponseCode"].Value,
                            DeviceStatus = DeviceStatusMapping.MapToString(match.Groups["DeviceStatus"].Value)
                        };
                    }
                }
                return null;
            }
        }
    }
}
