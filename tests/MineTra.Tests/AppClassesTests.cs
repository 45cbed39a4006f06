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
        private static TransmitterViewModel NewTransmitterViewModel()
        {
            var metadata = new TransmitterMetadata { Name = "TT 33", ManufactureId = "MTR033", ProductId = "TT33", SubCategories = new TransmitterMetadataSubCategory[0] };
            return new TransmitterViewModel(new Transmitter330(metadata), "tt33.png", null, null);
        }

        [Fact]
        public void TransmitterViewModelTakesValidTextAndRefusesInvalidText()
        {
            var viewModel = NewTransmitterViewModel();
            Assert.True(viewModel.IsConfigurationValid);

            viewModel.Tag = "TOO-LONG-TAG";
            Assert.False(viewModel.IsTagValid);
            Assert.False(viewModel.IsConfigurationValid);
            Assert.NotEqual("TOO-LONG-TAG", viewModel.Transmitter.Tag);

            viewModel.Tag = "TT-01";
            Assert.True(viewModel.IsTagValid);
            Assert.Equal("TT-01", viewModel.Transmitter.Tag);

            viewModel.WireResistance = "abc";
            Assert.False(viewModel.IsWireResistanceValid);
            viewModel.WireResistance = "2.5";
            Assert.Equal(2.5, viewModel.Transmitter.WireResistance, 6);

            var upper = viewModel.Transmitter.RangeUpper;
            viewModel.RangeUpper = "100000";
            Assert.False(viewModel.IsUpperRangeValid);
            Assert.False(viewModel.IsConfigurationValid);
            Assert.Equal(upper, viewModel.Transmitter.RangeUpper);
            viewModel.RangeUpper = "100";
            Assert.True(viewModel.IsConfigurationValid);
            Assert.Equal(100, viewModel.SensorType.ConvertToUnit(viewModel.Transmitter.RangeUpper, viewModel.Transmitter.Unit), 6);
        }

        [Fact]
        public void SensorTypeSetterChangesTheTransmittersSensorTypeAndMarksItDirty()
        {
            var viewModel = NewTransmitterViewModel();
            viewModel.IsDirty = false;
            var other = viewModel.Transmitter.SensorTypes.First(type => type.Type != viewModel.Transmitter.SensorType);

            viewModel.SensorType = other;

            Assert.Equal(other.Type, viewModel.Transmitter.SensorType);
            Assert.Equal(other.FilterLevels, viewModel.Transmitter.FilterLevels);
            Assert.True(viewModel.IsDirty);
        }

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
                return WaitForResponseAsync(command, TimeSpan.FromSeconds(1));
            }
        }

        [Fact]
        public void BluetoothProtocolGathersNotificationChunksIntoAResponseWithTheMappedStatus()
        {
            const string Rs = "\u001e";
            var reply = "\u000200" + Rs + "02" + Rs + "27" + Rs + "9A" + Rs + "41A0" + Rs + "4E20\u00037F\r";
            var protocol = new ChunkedProtocol("\u000200" + Rs + "01" + Rs + "00" + Rs + "9A\u000300\r", reply.Substring(0, 20), reply.Substring(20));

            var response = protocol.SendCommandAsync("02").Result;

            Assert.Equal("02", response.Command);
            Assert.Equal("41A0" + Rs + "4E20", response.Data);
            Assert.Contains("open", response.DeviceStatus);
            Assert.Null(new ChunkedProtocol(reply.Substring(0, 20)).SendCommandAsync("02").Result);
        }
    }
}
