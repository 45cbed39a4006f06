/*
 * Checks the transmitter model without a phone. Transmitter330 values are turned into NFC memory
 * images and Bluetooth configuration strings, then parsed back. Further tests cover the CRC and
 * product checks on NFC images, a monitoring log, the filter level after a sensor type change, and
 * temperature conversions. ConfiguredTransmitter sets each field that AssertSameConfiguration
 * compares. DeviceImage builds a factory-state memory image, so WrittenImage can join the app's
 * write request to it the way a transmitter's memory would hold them.
 */
using System;
using System.Linq;
using MineTra.Services;
using MineTra.Transmitters;
using MineTra.Utilities;
using Xunit;

namespace MineTra.Tests
{
    public class TransmitterModelTests
    {
        /// <summary>
        /// The product id TT33-1 matches what WrittenImage usually stamps into the factory block.
        /// NfcConfigurationOfAnotherProductIsRefused stamps TT53-1 to break that match.
        /// </summary>
        private static TransmitterMetadata Metadata()
        {
            return new TransmitterMetadata
            {
                Name = "TT33",
                ManufactureId = "MTRA01",
                ProductId = "TT33-1",
                SubCategories = new TransmitterMetadataSubCategory[0]
            };
        }

        private static Transmitter330 ConfiguredTransmitter()
        {
            var transmitter = new Transmitter330(Metadata());
            // FilterLevel is set from this type's own FilterLevels list after SensorType. A sensor
            // type change can move the filter level, as the Transmitter130RTD test below shows.
            transmitter.SensorType = transmitter.SensorTypes[1].Type;
            transmitter.Unit = TemperatureUnit.Fahrenheit;
            transmitter.Tag = "TT-01";
            transmitter.Message = "boiler inlet";
            transmitter.Descriptor = "loop 7";
            transmitter.UserSign = "JD";
            // Range values are kelvin, as RangeConvertsBetweenKelvinAndTheChosenUnit shows: 273.15
            // to 423.15 K is 0 to 150 °C.
            transmitter.RangeLower = 273.15;
            transmitter.RangeUpper = 423.15;
            transmitter.WireResistance = 1.25;
            transmitter.SpanLowCurrentLoopValue = 4;
            transmitter.SpanHighCurrentLoopValue = 20;
            transmitter.OutputInverted = 1;
            transmitter.SensorBreak = ErrorIndication.UpScale;
            transmitter.SensorShortCircuit = ErrorIndication.DownScale;
            transmitter.FilterLevel = transmitter.FilterLevels.Last();
            transmitter.IsErrorCorrectionEnabled = true;
            // Error correction pairs measured points 280 and 400 with corrections 0.5 and -0.25.
            transmitter.ErrorCorrectionMeasuredLower = 280;
            transmitter.ErrorCorrectionLower = 0.5;
            transmitter.ErrorCorrectionMeasuredUpper = 400;
            transmitter.ErrorCorrectionUpper = -0.25;
            return transmitter;
        }

        // A transmitter's memory as it leaves the factory: header, an empty user block, factory block.
        private static byte[] DeviceImage(string productId, string serialNumber)
        {
            // Three CRC sections: header, user block and factory block. The header holds 44 bytes
            // and the user block 252 before their CRCs. WrittenImage's Skip(48 + 256) reaches the
            // factory block only if each EndCrcSection adds four bytes.
            using (var writer = new ByteWriter())
            {
                writer.BeginCrcSection();
                writer.WriteByte(2);
                writer.WriteASCIIString("MTRA01", 6);
                writer.WriteBytes(0, 37);
                writer.EndCrcSection();
                writer.BeginCrcSection();
                // Apart from the values 3 and 256, the user block is all zeros, so it holds no
                // settings yet.
                writer.WriteUint32(3);
                writer.WriteUint16(256);
                writer.WriteBytes(0, 246);
                writer.EndCrcSection();
                writer.BeginCrcSection();
                writer.WriteUint32(0);
                writer.WriteUint32(0);
                writer.WriteUint16(192);
                writer.WriteBytes(0, 5 + 11 * 4 + 12 * 2);
                // The product id, "02", the serial number, "PO1" and the firmware version sit at
                // fixed widths of 11, 2, 16, 10 and 11 characters. The NFC read-back test expects
                // SN-4711 and 1.2.3 from them.
                writer.WriteASCIIString(productId, 11);
                writer.WriteASCIIString("02", 2);
                writer.WriteASCIIString(serialNumber, 16);
                writer.WriteASCIIString("PO1", 10);
                writer.WriteBytes(0, 10 + 3 * 2 + 4);
                writer.WriteASCIIString("1.2.3", 11);
                writer.WriteBytes(0, 35);
                writer.EndCrcSection();
                return writer.ToArray();
            }
        }

        // What the app writes to a transmitter read before, followed by the transmitter's factory block.
        private static byte[] WrittenImage(Transmitter transmitter, string productId)
        {
            var device = DeviceImage(productId, "SN-4711");
            // The write request is filled from the device image, as from a transmitter read before
            // the write. ToArray(false) gives its header and user block. The device's bytes from
            // offset 304 (48 + 256) on, its factory block, are appended so the image is whole.
            var written = transmitter.GetNfcConfigurationForWrite();
            written.UpdateFromTransmitter(new NfcTransmitterConfiguration(device));
            return written.ToArray(false).Concat(device.Skip(48 + 256)).ToArray();
        }

        private static void AssertSameConfiguration(Transmitter expected, Transmitter actual)
        {
            Assert.Equal(expected.SensorType, actual.SensorType);
            Assert.Equal(expected.Unit, actual.Unit);
            Assert.Equal(expected.Tag, actual.Tag);
            Assert.Equal(expected.Message, actual.Message);
            Assert.Equal(expected.Descriptor, actual.Descriptor);
            Assert.Equal(expected.UserSign, actual.UserSign);
            // Doubles are compared to three decimal places; the other fields must match exactly.
            Assert.Equal(expected.RangeLower, actual.RangeLower, 3);
            Assert.Equal(expected.RangeUpper, actual.RangeUpper, 3);
            Assert.Equal(expected.WireResistance, actual.WireResistance, 3);
            Assert.Equal(expected.SpanLowCurrentLoopValue, actual.SpanLowCurrentLoopValue, 3);
            Assert.Equal(expected.SpanHighCurrentLoopValue, actual.SpanHighCurrentLoopValue, 3);
            Assert.Equal(expected.OutputInverted, actual.OutputInverted);
            Assert.Equal(expected.SensorBreak, actual.SensorBreak);
            Assert.Equal(expected.SensorShortCircuit, actual.SensorShortCircuit);
            Assert.Equal(expected.FilterLevel, actual.FilterLevel);
            Assert.Equal(expected.IsErrorCorrectionEnabled, actual.IsErrorCorrectionEnabled);
            Assert.Equal(expected.ErrorCorrectionLower, actual.ErrorCorrectionLower, 3);
            Assert.Equal(expected.ErrorCorrectionUpper, actual.ErrorCorrectionUpper, 3);
            Assert.Equal(expected.ErrorCorrectionMeasuredLower, actual.ErrorCorrectionMeasuredLower, 3);
        }

        [Fact]
        public void NfcConfigurationForWriteReadsBackWithTheSameValues()
        {
            var transmitter = ConfiguredTransmitter();
            var data = WrittenImage(transmitter, "TT33-1");

            // The image is parsed as a transmitter would be read. Serial number and firmware
            // version can only come from the factory block that DeviceImage wrote.
            var read = new Transmitter330(new NfcTransmitterConfiguration(data), Metadata());

            AssertSameConfiguration(transmitter, read);
            Assert.Equal("SN-4711", read.SerialNumber);
            Assert.Equal("1.2.3", read.FirmwareVersion);
        }

        [Fact]
        public void NfcConfigurationWithDamagedCrcIsRefused()
        {
            var transmitter = ConfiguredTransmitter();
            var data = WrittenImage(transmitter, "TT33-1");
            var written = new NfcTransmitterConfiguration(data);
            Assert.True(written.TransmitterDataEquals(data));
            // Byte 100 lies past the 48-byte header, in the user block. Flipping one bit there
            // makes TransmitterDataEquals false, and parsing the damaged bytes throws.
            data[100] ^= 0x01;

            Assert.False(written.TransmitterDataEquals(data));
            Assert.ThrowsAny<Exception>(() => new NfcTransmitterConfiguration(data));
        }

        [Fact]
        public void NfcResetRequestEqualsItsReadBackAndALongNewPasswordIsRefused()
        {
            var written = ConfiguredTransmitter().GetNfcConfigurationForWrite();
            written.UpdateFromTransmitter(new NfcTransmitterConfiguration(DeviceImage("TT33-1", "SN-4711")));
            // With the reset command set, the request still equals its own serialized form. A
            // 9-character new password makes SetWriteCommand throw InvalidOperationException.
            written.SetResetToDefaultCommand();

            Assert.True(written.TransmitterDataEquals(written.ToArray(false)));
            Assert.Throws<InvalidOperationException>(() => written.SetWriteCommand("", "123456789"));
        }

        [Fact]
        public void NfcConfigurationOfAnotherProductIsRefused()
        {
            var data = WrittenImage(ConfiguredTransmitter(), "TT53-1");

            // The factory block says TT53-1 while Metadata says TT33-1, so the constructor throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new Transmitter330(new NfcTransmitterConfiguration(data), Metadata()));
        }

        [Fact]
        public void BluetoothConfigurationReadsBackWithTheSameValues()
        {
            var transmitter = ConfiguredTransmitter();
            var separator = Transmitter.ConfigurationStringComponentSeparator.ToString();
            // The transmitter answers its factory and identity fields (0-16) before the settings
            // that the app wrote, which start with the configuration date.
            var identity = transmitter.GetBluetoothIdentityConfiguration().Split(separator[0]);
            // Twelve factory fields. The last one, 7, comes back as ConfigurationCounter.
            var factory = new[] { "TT33-1", "02", "SN-4711", "PO1", "1.2.3", "20240101", "0", "0", "0", "0", "0", "7" };
            // Skip(1) drops the first settings field, which the reply replaces with
            // transmitter.ConfigurationDate.
            var settings = transmitter.GetBluetoothConfiguration().Split(separator[0]).Skip(1);
            // Reply order: 12 factory fields, the first 4 identity fields, the date, then the
            // remaining settings, so the date sits at index 16.
            var reply = string.Join(separator, factory.Concat(identity.Take(4)).Concat(new[] { transmitter.ConfigurationDate }).Concat(settings));

            var read = new Transmitter330(Metadata());
            read.InitializeBluetoothConfiguration(reply);

            AssertSameConfiguration(transmitter, read);
            Assert.Equal("SN-4711", read.SerialNumber);
            Assert.Equal(7, read.ConfigurationCounter);
        }

        [Fact]
        public void BluetoothLogWithAnIncompleteLastGroupLeavesTheCurrentAtZero()
        {
            var monitoringData = new MonitoringData();
            // Twelve fields joined by Rx. The fifth carries the value the test expects as Data 25.
            var fields = new[] { "0", "0", "0", "0", "41C80000", "0", "0", "0", "01", "0", "0", "00" };

            new BluetoothCommandInterfaceGeneric("MTRA01").GetMonitoringDataFromLog(monitoringData, "2.0", string.Join(BluetoothCommandInterface.Rx, fields));

            Assert.Equal(25, monitoringData.Data);
            Assert.Equal(0, monitoringData.Current);
        }

        [Fact]
        public void SensorTypeWithAShorterFilterTableTakesItsLastFilterLevel()
        {
            var transmitter = new Transmitter130RTD();
            transmitter.FilterLevel = transmitter.FilterLevels.Last();

            // Sensor type 14 has a shorter filter table, so the level chosen from the longer table
            // moves to the new table's last entry.
            transmitter.SensorType = 14;

            Assert.Equal(transmitter.FilterLevels.Last(), transmitter.FilterLevel);
        }

        [Fact]
        public void RangeConvertsBetweenKelvinAndTheChosenUnit()
        {
            var sensorType = new Transmitter330().SensorTypes.First(type => type.UnitDisplayName(TemperatureUnit.Celcius) == "°C");

            // 373.15 K is 212 °F, and 100 °C is 373.15 K. A difference of 10 K is 18 °F, because
            // only the factor 1.8 applies without an offset. 212 °F is 671.67 °R, Fahrenheit
            // shifted by 459.67.
            Assert.Equal(212, sensorType.ConvertToUnit(373.15, TemperatureUnit.Fahrenheit), 6);
            Assert.Equal(373.15, sensorType.ConvertFromUnit(100, TemperatureUnit.Celcius), 6);
            Assert.Equal(18, TemperatureConverter.ConvertDifference(10, TemperatureUnit.Kelvin, TemperatureUnit.Fahrenheit), 6);
            Assert.Equal(671.67, TemperatureConverter.ConvertValue(212, TemperatureUnit.Fahrenheit, TemperatureUnit.Rankine), 6);
            Assert.Equal(212, TemperatureConverter.ConvertValue(671.67, TemperatureUnit.Rankine, TemperatureUnit.Fahrenheit), 6);
            // A span of exactly MinSpan above the lower limit is valid; half of MinSpan is not.
            Assert.True(sensorType.IsRangeLowerValid(sensorType.LowerLimit, sensorType.LowerLimit + sensorType.MinSpan));
            Assert.False(sensorType.IsRangeUpperValid(sensorType.LowerLimit, sensorType.LowerLimit + sensorType.MinSpan / 2));
        }
    }
}
