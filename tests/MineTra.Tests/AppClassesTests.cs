/*
 * Tests the Bluetooth command protocol's response assembly without a transmitter. A protocol
 * subclass pushes fixed text chunks into the protocol's read buffer and then waits for the answer
 * to the command sent. The one test puts a complete frame for another command ahead of the real
 * reply, which arrives split in two. It checks the command, data and status of the result, then
 * that half a reply gives null.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MineTra.Data;
using MineTra.Transmitters;
using MineTra.ViewModels;
using Xunit;

namespace MineTra.Tests
{
    public class AppClassesTests
    {
        // A protocol whose transmitter answers each command with the chunks given.
        private class ChunkedProtocol : BluetoothCommandProtocolBase
        {
            private readonly byte[][] m_Chunks;

            public ChunkedProtocol(params string[] chunks)
            {
                m_Chunks = chunks.Select(chunk => Encoding.UTF8.GetBytes(chunk)).ToArray();
                CommandInterface = BluetoothCommandInterfaceFactory.Create();
            }

            public override Task<bool> SendRawCommandAsync(string command)
            {
                return Task.FromResult(true);
            }

            protected override Task<BluetoothResponse> SendCommandOverrideAsync(string command, string data = null)
            {
                foreach (var chunk in m_Chunks)
                    ReadBuffer(chunk);
                // Every chunk is already buffered before the wait starts, so the wait must find
                // the reply among data read earlier and pass over the frame that answers another
                // command.
                return WaitForResponseAsync(command, TimeSpan.FromSeconds(1));
            }
        }

        [Fact]
        public void BluetoothProtocolGathersNotificationChunksIntoAResponseWithTheMappedStatus()
        {
            const string Rs = "\u001e";
            var reply = "\u000200" + Rs + "02" + Rs + "27" + Rs + "9A" + Rs + "41A0" + Rs + "4E20\u00037F\r";
            // The first frame has 01 where the reply has 02, so the wait for 02 must skip it. The
            // reply is cut after its twentieth character, mid-frame, and the two halves arrive one
            // after the other.
            var protocol = new ChunkedProtocol("\u000200" + Rs + "01" + Rs + "00" + Rs + "9A\u000300\r", reply.Substring(0, 20), reply.Substring(20));

            var response = protocol.SendCommandAsync("02").Result;

            Assert.Equal("02", response.Command);
            Assert.Equal("41A0" + Rs + "4E20", response.Data);
            Assert.Contains("open", response.DeviceStatus);
            Assert.Null(new ChunkedProtocol(reply.Substring(0, 20)).SendCommandAsync("02").Result);
        }
    }
}
