// The configuration blocks of a simulated transmitter's NFC memory (no library's): header, user and factory block
// laid out as the app's NfcTransmitterConfiguration reads them, built from a TransmitterState.
using System;
using System.Linq;
using System.Security.Cryptography;
using MineTra.Transmitters;
using MineTra.Utilities;

namespace MineTra.Host.Devices
{
    public static class NfcImage
    {
        public const int HeaderSize = 48;
        public const int UserSize = 256;
        public const int FactorySize = 192;
        private const string DefaultPassword = "0000";

        // A user block with no values: the base for the values the app's model does not hold.
        private static readonly NfcTransmitterConfiguration.ConfigurationUser s_BlankUser = BlankUser();

        // The read section: header (with the password hash), the current user block, the factory block.
        public static byte[] ReadSection(TransmitterState state)
        {
            return Header(state).Concat(UserBytes(User(state, state.Configuration))).Concat(Factory(state)).ToArray();
        }

        // The user block of a transmitter's configuration, with the state's counter.
        public static NfcTransmitterConfiguration.ConfigurationUser User(TransmitterState state, Transmitter transmitter)
        {
            var configuration = (NfcTransmitterConfiguration)transmitter.GetNfcConfigurationForWrite();
            configuration.User.UpdateFromTransmitter(s_BlankUser);
            configuration.User.ConfigCounter = state.ConfigCounter;
            configuration.User.ConfigurationDate = transmitter.ConfigurationDate;
            return configuration.User;
        }

        public static byte[] UserBytes(NfcTransmitterConfiguration.ConfigurationUser user)
        {
            var data = new NfcTransmitterConfiguration(new NfcTransmitterConfiguration.ConfigurationHeader(), user, null).ToArray(true);
            return data.Skip(HeaderSize).ToArray();
        }

        // The whole configuration of the state with this user block, as the app parses it.
        public static NfcTransmitterConfiguration Configuration(TransmitterState state, NfcTransmitterConfiguration.ConfigurationUser user)
        {
            var data = Header(state).Concat(UserBytes(user)).Concat(Factory(state)).ToArray();
            return new NfcTransmitterConfiguration(data) { Temperature = state.DeviceTemperature, LoopVoltage = state.LoopVoltage };
        }

        // SHA-1 over the password (8 bytes, "0000" when none), the user ConfigCounter and the serial number (16 bytes).
        public static byte[] PasswordHash(TransmitterState state)
        {
            using (var writer = new ByteWriter())
            {
                writer.WriteASCIIString(state.Password == "" ? DefaultPassword : state.Password, 8);
                writer.WriteUint32(state.ConfigCounter);
                writer.WriteASCIIString(state.SerialNumber, 16);
                return SHA1.HashData(writer.ToArray());
            }
        }

        public static byte[] Header(TransmitterState state)
        {
            using (var writer = new ByteWriter())
            {
                writer.BeginCrcSection();
                writer.WriteByte(2);
                writer.WriteASCIIString(state.Metadata.ManufactureId, 6);
                writer.WriteByte(0);
                writer.WriteBytes(PasswordHash(state));
                writer.WriteUint32(state.OperationalHours);
                writer.WriteUint16((ushort)Math.Round(state.AmbientTemperatureMax));
                writer.WriteUint16((ushort)Math.Round(state.AmbientTemperatureMin));
                writer.WriteByte((byte)Math.Round(state.LoopVoltageMax));
                writer.WriteByte(0); // write enabled
                writer.WriteUint16(0);
                writer.WriteBytes(0, 4);
                writer.EndCrcSection();
                return writer.ToArray();
            }
        }

        public static byte[] Factory(TransmitterState state)
        {
            using (var writer = new ByteWriter())
            {
                writer.BeginCrcSection();
                writer.WriteUint32(0);
                writer.WriteUint32(0);
                writer.WriteUint16(FactorySize);
                writer.WriteBytes(0, 1 + 4 + 11 * 4 + 12 * 2); // unit, reserved, filter constants
                writer.WriteASCIIString(state.ProductId, 11);
                writer.WriteASCIIString(state.HardwareVersion, 2);
                writer.WriteASCIIString(state.SerialNumber, 16);
                writer.WriteASCIIString(state.PoNumber, 10);
                writer.WriteBytes(0, 10 + 3 * 2); // issue, reserved, constants
                writer.WriteUint32(state.HartSerialNumber);
                writer.WriteASCIIString(state.FirmwareVersion, 11);
                writer.WriteBytes(0, 35);
                writer.EndCrcSection();
                return writer.ToArray();
            }
        }

        private static NfcTransmitterConfiguration.ConfigurationUser BlankUser()
        {
            using (var writer = new ByteWriter())
            {
                writer.BeginCrcSection();
                writer.WriteUint32(0);
                writer.WriteUint16(UserSize);
                writer.WriteBytes(0, UserSize - 10);
                writer.EndCrcSection();
                using (var reader = new ByteReader(writer.ToArray()))
                    return new NfcTransmitterConfiguration.ConfigurationUser(reader);
            }
        }
    }
}
