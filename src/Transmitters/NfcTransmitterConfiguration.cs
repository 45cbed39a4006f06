/*
 * Holds a transmitter's configuration as three sections parsed in a fixed order from one byte
 * block. The first is a header with a version, a command and passwords, the second a user section
 * with measurement, alarm and HART settings, and the third a read-only factory section. Each
 * section's reader constructor consumes its fields by position inside its own CRC section and
 * throws InvalidOperationException on an unsupported version, an unexpected size or a failed CRC.
 * Callers edit User settings, may put a write or reset command into the header, and serialize with
 * ToArray, which emits the header and then the user section, without the factory block.
 * UpdateFromTransmitter merges device-owned values from a freshly read configuration, and
 * TransmitterDataEquals parses a header-and-user block and compares it with the current state.
 */
using System;
using System.Linq;
using System.Text;
using MineTra.Utilities;

namespace MineTra.Transmitters
{
    /// <summary>
    /// Owns one Header, User and Factory section; Temperature and LoopVoltage are stored alongside
    /// them but play no part in parsing or serialization here.
    /// </summary>
    public class NfcTransmitterConfiguration : INfcTransmitterConfiguration
    {
        /// <summary>
        /// Builds empty sections, with Command zero and CommandArgument null; the user strings,
        /// ConfigurationDate and the HART change bits stay null until set.
        /// </summary>
        public NfcTransmitterConfiguration()
        {
            Header = new ConfigurationHeader();
            User = new ConfigurationUser();
            Factory = new ConfigurationFactory();
        }

        /// <summary>
        /// The sections are read back to back from one reader, and the order matters because each
        /// constructor consumes its bytes by position and the next one starts where it stopped. A
        /// bad version, size or CRC in any section throws InvalidOperationException, so no object
        /// is produced.
        /// </summary>
        public NfcTransmitterConfiguration(byte[] configurationData)
        {
            using (var reader = new ByteReader(configurationData))
            {
                Header = new ConfigurationHeader(reader);
                User = new ConfigurationUser(reader);
                Factory = new ConfigurationFactory(reader);
            }
        }

        /// <summary>
        /// The sections are stored as given, so this object and the caller refer to the same
        /// instances.
        /// </summary>
        public NfcTransmitterConfiguration(ConfigurationHeader header, ConfigurationUser user, ConfigurationFactory factory)
        {
            Header = header;
            User = user;
            Factory = factory;
        }

        /// <summary>
        /// The header builds the 20-byte command argument; it reaches the output only through
        /// ToArray with blankHeader false, because the blank path writes zeros in place of Command
        /// and its argument.
        /// </summary>
        public void SetWriteCommand(string password, string newPassword = null)
        {
            Header.SetWriteCommand(password, newPassword);
        }

        /// <summary>
        /// Only Command changes; CommandArgument keeps whatever it held, such as the passwords from
        /// an earlier SetWriteCommand.
        /// </summary>
        public void SetResetToDefaultCommand()
        {
            Header.SetResetToDefaultCommand();
        }

        /// <summary>
        /// With blankHeader true the header becomes zeros while the user section is still written
        /// in full; the factory section is not part of the output in either case.
        /// </summary>
        public byte[] ToArray(bool blankHeader)
        {
            using (var writer = new ByteWriter())
            {
                Header.Write(writer, blankHeader);
                User.Write(writer);

                return writer.ToArray();
            }
        }

        /// <summary>
        /// other must be an instance of this class, since the as-cast gives null for any other
        /// type. Only Header and User are merged, and Factory is kept as it is.
        /// </summary>
        public void UpdateFromTransmitter(INfcTransmitterConfiguration other)
        {
            NfcTransmitterConfiguration newConfiguration;
            newConfiguration = other as NfcTransmitterConfiguration;

            Header.UpdateFromTransmitter(newConfiguration.Header);
            User.UpdateFromTransmitter(newConfiguration.User);
        }

        /// <summary>
        /// Rebuilds only the header and user sections, which is the layout ToArray produces, and
        /// compares them with the overridden Equals methods. Any exception while parsing or
        /// comparing, such as an unsupported version, a wrong size or a CRC failure, yields false
        /// instead of propagating.
        /// </summary>
        public bool TransmitterDataEquals(byte[] configurationData)
        {
            try
            {
                var newLoopConfiguration = new NfcTransmitterConfiguration();

                using (var reader = new ByteReader(configurationData))
                {
                    newLoopConfiguration.Header = new ConfigurationHeader(reader);
                    newLoopConfiguration.User = new ConfigurationUser(reader);
                }

                Header.Equals(newLoopConfiguration.Header);
                User.Equals(newLoopConfiguration.User);

                // Header equality covers only Command and CommandArgument, and user equality skips
                // the fields listed in ConfigurationUser.Equals, so data that matches here can
                // still differ in those fields.
                return (Header.Equals(newLoopConfiguration.Header) &&
                        User.Equals(newLoopConfiguration.User));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Stays false for version 1 headers, whose layout has no write-disable byte.
        /// </summary>
        public bool IsWriteDisabled
        {
            get
            {
                return Header.IsWriteDisabled;
            }
        }

        public double? Temperature { get; set; }

        public double? LoopVoltage { get; set; }

        /// <summary>
        /// The private setters let TransmitterDataEquals place freshly parsed sections into a
        /// temporary instance.
        /// </summary>
        public ConfigurationHeader Header { get; private set; }

        public ConfigurationUser User { get; private set; }

        public ConfigurationFactory Factory { get; private set; }
        /// <summary>
        /// The fixed-size leading block: version, manufacture id, a command byte with a 20-byte
        /// argument that carries up to two 8-byte passwords, and device counters.
        /// </summary>
        public class ConfigurationHeader
        {
            /// <summary>
            /// A version byte above this is rejected; versions 0 and 2 share one layout branch, and
            /// only version 1 differs.
            /// </summary>
            private const byte MaxVersion = 2;
            /// <summary>
            /// The argument layout is: bytes 0 to 7 hold the current password, 8 to 15 the new one,
            /// and 16 to 19 are set to 0x30 by SetWriteCommand.
            /// </summary>
            private const int CommandArgumentLength = 20;
            private const int PasswordLength = 8;
            public const byte WriteCommand = 0x40;
            public const byte ResetToDefaultCommand = 0x0C;

            public ConfigurationHeader()
            {
                Command = 0x00;
            }

            /// <summary>
            /// Reads 44 bytes of fields inside one CRC section. The version check throws before the
            /// CRC is verified, so a corrupt version byte is reported as unsupported rather than as
            /// a CRC error.
            /// </summary>
            public ConfigurationHeader(ByteReader reader)
            {
                reader.BeginCrcSection();
                Version = reader.ReadByte();
                if (Version > MaxVersion)
                {
                    throw new InvalidOperationException("Version not supported");
                }
                ManufactureId = reader.ReadASCIIString(6);
                Command = reader.ReadByte();
                CommandArgument = reader.ReadBytes(CommandArgumentLength);
                // Both passwords are decoded from the argument just read; a slot whose first byte
                // is zero yields null.
                OldPassword = GetPasswordString(CommandArgument, 0, PasswordLength);
                NewPassword = GetPasswordString(CommandArgument, PasswordLength, PasswordLength);

                OperationalHours = reader.ReadUint32();
                AmbientTemperatureMax = reader.ReadUint16();
                AmbientTemperatureMin = reader.ReadUint16();
                LoopVoltageMax = reader.ReadByte();
                // Both branches consume seven bytes, which keeps the user section aligned. Version
                // 1 skips them, and the other versions read one write-disable byte, a discarded
                // 16-bit value and four reserved bytes (1 + 2 + 4).
                if (Version == 1)
                {
                    reader.ReadBytes(7);
                }
                else
                {
                    var writeCommand = reader.ReadByte();
                    // Any non-zero byte disables writes, not only 0x01.
                    IsWriteDisabled = (writeCommand != 0x00);
                    reader.ReadUint16();

                    // reserved
                    reader.ReadBytes(4);
                }

                if (!reader.EndCrcSection())
                {
                    throw new InvalidOperationException("Header CRC incorrect");
                }
            }

            /// <summary>
            /// Clears the pending command so that a refreshed header carries none, then takes the
            /// device's version, flag and counters; ManufactureId and the decoded passwords are
            /// left unchanged.
            /// </summary>
            public void UpdateFromTransmitter(ConfigurationHeader transmitterHeader)
            {
                Command = 0x00;
                CommandArgument = null;
                Version = transmitterHeader.Version;
                IsWriteDisabled = transmitterHeader.IsWriteDisabled;
                OperationalHours = transmitterHeader.OperationalHours;
                AmbientTemperatureMax = transmitterHeader.AmbientTemperatureMax;
                AmbientTemperatureMin = transmitterHeader.AmbientTemperatureMin;
                LoopVoltageMax = transmitterHeader.LoopVoltageMax;
            }

            /// <summary>
            /// Only Command and CommandArgument are compared; version, id and counters are ignored.
            /// </summary>
            public override bool Equals(object obj)
            {
                if ((obj == null) || (this.GetType() != obj.GetType()))
                {
                    return false;
                }

                var header = obj as ConfigurationHeader;

                var newCommand = header.Command;
                var newCommandArgs = header.CommandArgument;

                // A header without an argument is written as zeros.
                if ((Command == newCommand) && ((CommandArgument ?? new byte[CommandArgumentLength]).SequenceEqual(newCommandArgs)))
                    return true;

                return false;
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            // writes the header
            internal void Write(ByteWriter writer, bool blankHeader)
            {
                // The non-blank path writes the same 44 bytes the reader consumes, inside a CRC
                // section; the seven bytes after LoopVoltageMax are written as zeros in every
                // version.
                if (!blankHeader)
                {
                    writer.BeginCrcSection();
                    writer.WriteByte(Version);
                    writer.WriteASCIIString(ManufactureId, 6);
                    writer.WriteByte(Command);
                    writer.WriteWithPadding(CommandArgument, CommandArgumentLength, 0x00);

                    writer.WriteUint32(OperationalHours);
                    writer.WriteUint16(AmbientTemperatureMax);
                    writer.WriteUint16(AmbientTemperatureMin);
                    writer.WriteByte(LoopVoltageMax);
                    writer.WriteBytes(0x00, 7);
                    writer.EndCrcSection();
                }
                else
                {
                    // Write a header indicating a blank transmitter
                    // this makes us write over the old header
                    writer.WriteByte(0x00);
                    writer.WriteASCIIString("", 6);
                    writer.WriteByte(0x00);
                    writer.WriteWithPadding(null, CommandArgumentLength, 0x00);

                    writer.WriteUint32(0x00);
                    writer.WriteUint16(0);
                    writer.WriteUint16(0);
                    writer.WriteByte(0);
                    writer.WriteBytes(0x00, 7);
                    // No CRC section is opened in this branch; this four-byte zero follows the 44
                    // zero bytes of fields.
                    writer.WriteUint32(0x00);
                }
            }

            public bool IsWriteDisabled { get; private set; }

            public byte Version { get; private set; }

            public string OldPassword { get; private set; }

            public string NewPassword { get; private set; }

            /// <summary>
            /// The only header property with a public setter; it is written into a six-byte ASCII
            /// field.
            /// </summary>
            public string ManufactureId { get; set; }

            public UInt32 OperationalHours { get; private set; }

            public byte Command { get; private set; }

            public byte[] CommandArgument { get; private set; }

            public UInt16 AmbientTemperatureMax { get; private set; }

            public UInt16 AmbientTemperatureMin { get; private set; }

            public byte LoopVoltageMax { get; private set; }

            /// <summary>
            /// password must not be null, since its Length is read first. A fresh 20-byte argument
            /// is built each time. For example, password "abc" with no new password puts the three
            /// ASCII codes in bytes 0 to 2, zeros in bytes 3 to 15, and 0x30 in bytes 16 to 19.
            /// </summary>
            internal void SetWriteCommand(string password, string newPassword)
            {
                // Length is checked in characters before ASCII encoding, which gives one byte per
                // character.
                if (password.Length > PasswordLength || (newPassword != null && newPassword.Length > PasswordLength))
                {
                    throw new InvalidOperationException("Passwords can only be 8 characters");
                }

                Command = WriteCommand;
                CommandArgument = new byte[CommandArgumentLength];

                // Encoding.ASCII replaces characters outside ASCII with '?', still one byte each,
                // so the length check above bounds the byte count.
                var passwordBytes = Encoding.ASCII.GetBytes(password);
                var cmdIndex = 0;
                for (var i = 0; i < passwordBytes.Length; i++)
                {
                    CommandArgument[cmdIndex] = passwordBytes[i];
                    cmdIndex++;
                }

                // pad the rest with zeros
                for (; cmdIndex < PasswordLength; cmdIndex++)
                {
                    CommandArgument[cmdIndex] = 0x00;
                }

                // The new password starts at byte 8, because the padding loop above always leaves
                // cmdIndex at PasswordLength.
                if (newPassword != null)
                {
                    passwordBytes = Encoding.ASCII.GetBytes(newPassword);
                    for (var i = 0; i < passwordBytes.Length; i++)
                    {
                        CommandArgument[cmdIndex] = passwordBytes[i];
                        cmdIndex++;
                    }
                }

                // clear rest
                while (cmdIndex < PasswordLength * 2)
                {
                    CommandArgument[cmdIndex] = 0x00;
                    cmdIndex++;
                }

                // Bytes 16 to 19 get 0x30 on every write command, whatever the passwords are.
                for (var i = PasswordLength * 2; i < CommandArgumentLength; i++)
                {
                    CommandArgument[i] = 0x30;
                }
            }

            public void SetResetToDefaultCommand()
            {
                Command = ResetToDefaultCommand;
            }

            /// <summary>
            /// Returns null when the first byte is zero. Otherwise all length bytes are decoded and
            /// NUL characters are trimmed from both ends, so "ab" followed by six zero bytes gives
            /// "ab".
            /// </summary>
            private string GetPasswordString(byte[] data, int offset, int length)
            {
                var passwordBytes = new byte[length];
                Buffer.BlockCopy(data, offset, passwordBytes, 0, length);
                if (passwordBytes[0] == 0x00)
                {
                    return null;
                }
                else
                {
                    return Encoding.ASCII.GetString(passwordBytes).Trim('\0');
                }
            }

        }

        /// <summary>
        /// The user block of measurement, alarm, filter, correction and HART settings. Its private
        /// fields and private-set properties are filled only by the reader constructor and
        /// UpdateFromTransmitter and are written back unchanged.
        /// </summary>
        public class ConfigurationUser
        {
            /// <summary>
            /// The size read from the block must equal this, and Write emits it.
            /// </summary>
            private const UInt16 Size = 256;

            private byte m_LedMode;
            private byte m_SensorTypeCh2;
            private UInt16 m_SensorScValue;
            private UInt16 m_SensorBreakValue;
            private byte m_CustomAlarmSwitch;
            private UInt16 m_CustomAlarmHigh;
            private UInt16 m_CustomAlarmLow;
            private byte m_HighNoiseEnvironment;
            private byte m_CustomTableSwitch;
            private byte m_PtxSwitch;
            private byte m_CvdType;
            private byte m_HartUserDateYear;
            private byte m_HartUserDateMonth;
            private byte m_HartUserDateDay;
            private byte m_HartNumberOfPreambleSlaveToMaster;
            private byte m_HartOutputUnitCodePv;
            private byte m_HartWriteAccessLevel;
            private byte[] m_HartConfigChangeBit;

            /// <summary>
            /// Leaves the strings, ConfigurationDate and m_HartConfigChangeBit null;
            /// ConfigurationDate must be set before Write, which parses it.
            /// </summary>
            public ConfigurationUser()
            {

            }

            /// <summary>
            /// Reads fields in strict positional order inside one CRC section, and Write must emit
            /// exactly the same sequence. The size check throws before the CRC is checked, and
            /// reserved bytes are read and discarded.
            /// </summary>
            public ConfigurationUser(ByteReader reader)
            {
                reader.BeginCrcSection();

                ConfigCounter = reader.ReadUint32();
                if (reader.ReadUint16() != Size)
                {
                    throw new InvalidOperationException("Unexpected size of user configuration");
                }
                var reserved0 = reader.ReadBytes(8);

                Tag = reader.ReadPackedASCIIString(8);
                Message = reader.ReadPackedASCIIString(32);
                Descriptor = reader.ReadPackedASCIIString(16);
                UserSign = reader.ReadLatin1String(8);

                var year = reader.ReadByte();
                var month = reader.ReadByte();
                var day = reader.ReadByte();

                // Builds a yyyyMMdd-style string from three bytes. The year byte is an offset from
                // 1900 and is padded to four digits; month and day are padded to at least two.
                ConfigurationDate = string.Format("{0:0000}{1:00}{2:00}", year + 1900, month, day);

                // The cast does no range check, so an undefined byte becomes an unnamed enum value
                // and round-trips unchanged.
                Unit = (TemperatureUnit)reader.ReadByte();
                m_LedMode = reader.ReadByte();
                SensorType = reader.ReadByte();
                m_SensorTypeCh2 = reader.ReadByte();
                WireResistance = reader.ReadUint32();
                ColdJunctionTemperatureType = (ColdJunctionTemperatureType)reader.ReadByte();
                FixedColdJunctionTemperature = reader.ReadInt32();
                ColdJunctionTemperatureOffset = reader.ReadByte();

                RangeUpper = reader.ReadFloat();
                RangeLower = reader.ReadFloat();

                SpanHighCurrentLoopValue = reader.ReadUint16();
                SpanLowCurrentLoopValue = reader.ReadUint16();
                OutputInverted = reader.ReadByte();

                var sensorShortCircuitType = reader.ReadByte();
                // Only 0x01 maps to UpScale; every other byte maps to DownScale. Write stores DownScale as
                // 0x02, so an unknown stored byte comes back as 0x02 after a round trip.
                SensorShortCircuit = sensorShortCircuitType == 0x01 ? ErrorIndication.UpScale : ErrorIndication.DownScale;
                m_SensorScValue = reader.ReadUint16();

                var sensorBreakType = reader.ReadByte();
                SensorBreak = sensorBreakType == 0x01 ? ErrorIndication.UpScale : ErrorIndication.DownScale;
                m_SensorBreakValue = reader.ReadUint16();

                // Only 0x01 reads as true. Write stores true as 0x01 and false as 0x00, so any
                // other stored byte comes back as 0x00; the spike filter and error correction
                // flags follow the same rule.
                IsTransmitterErrorEnabled = reader.ReadByte() == 0x01;
                TransmitterError = reader.ReadUint16();

                m_CustomAlarmSwitch = reader.ReadByte();
                m_CustomAlarmHigh = reader.ReadUint16();
                m_CustomAlarmLow = reader.ReadUint16();

                FilterLevelIndex = reader.ReadByte();
                IsSpikeFilterEnabled = reader.ReadByte() == 0x01;
                SpikeFilter = reader.ReadUint16();

                m_HighNoiseEnvironment = reader.ReadByte();

                IsErrorCorrectionEnabled = reader.ReadByte() == 0x01;
                ErrorCorrectionReferenceUpper = reader.ReadFloat();
                ErrorCorrectionMeasuredUpper = reader.ReadFloat();
                ErrorCorrectionReferenceLower = reader.ReadFloat();
                ErrorCorrectionMeasuredLower = reader.ReadFloat();

                m_CustomTableSwitch = reader.ReadByte();
                m_PtxSwitch = reader.ReadByte();
                PtXResistance = reader.ReadUint32();

                m_CvdType = reader.ReadByte();
                CvdA = reader.ReadFloat();
                CvdB = reader.ReadFloat();
                CvdC = reader.ReadFloat();
                CvdR0 = reader.ReadFloat();

                HartFinalAssemblyNumber = reader.ReadUint32();
                HartLongTag = reader.ReadLatin1String(32);
                m_HartUserDateYear = reader.ReadByte();
                m_HartUserDateMonth = reader.ReadByte();
                m_HartUserDateDay = reader.ReadByte();
                m_HartNumberOfPreambleSlaveToMaster = reader.ReadByte();
                m_HartOutputUnitCodePv = reader.ReadByte();
                m_HartWriteAccessLevel = reader.ReadByte();
                // This flag is inverted: a zero byte means fixed current mode. Write stores true
                // as 0x00 and false as 0x01, so any non-zero byte reads as false and is written
                // back as 0x01.
                IsHartFixedCurrentMode = reader.ReadByte() == 0x00;
                HartPollingAddress = reader.ReadUint16();
                m_HartConfigChangeBit = reader.ReadBytes(2);

                // reserved
                var reserved2 = reader.ReadBytes(38);

                if (!reader.EndCrcSection())
                {
                    throw new InvalidOperationException("User CRC incorrect");
                }
            }

            /// <summary>
            /// Copies ConfigCounter and every private field and private-set property from the
            /// device copy, and leaves the publicly settable settings as the caller has them. The
            /// HART change-bit array is assigned by reference, so both objects then share it.
            /// </summary>
            public void UpdateFromTransmitter(ConfigurationUser transmitterUser)
            {
                ConfigCounter = transmitterUser.ConfigCounter;
                m_LedMode = transmitterUser.m_LedMode;
                m_SensorTypeCh2 = transmitterUser.m_SensorTypeCh2;
                m_SensorScValue = transmitterUser.m_SensorScValue;
                m_SensorBreakValue = transmitterUser.m_SensorBreakValue;
                m_CustomAlarmSwitch = transmitterUser.m_CustomAlarmSwitch;
                m_CustomAlarmHigh = transmitterUser.m_CustomAlarmHigh;
                m_CustomAlarmLow = transmitterUser.m_CustomAlarmLow;
                m_HighNoiseEnvironment = transmitterUser.m_HighNoiseEnvironment;
                m_CustomTableSwitch = transmitterUser.m_CustomTableSwitch;
                m_PtxSwitch = transmitterUser.m_PtxSwitch;
                m_CvdType = transmitterUser.m_CvdType;
                m_HartUserDateYear = transmitterUser.m_HartUserDateYear;
                m_HartUserDateMonth = transmitterUser.m_HartUserDateMonth;
                m_HartUserDateDay = transmitterUser.m_HartUserDateDay;
                m_HartNumberOfPreambleSlaveToMaster = transmitterUser.m_HartNumberOfPreambleSlaveToMaster;
                m_HartOutputUnitCodePv = transmitterUser.m_HartOutputUnitCodePv;
                m_HartWriteAccessLevel = transmitterUser.m_HartWriteAccessLevel;
                m_HartConfigChangeBit = transmitterUser.m_HartConfigChangeBit;
                IsTransmitterErrorEnabled = transmitterUser.IsTransmitterErrorEnabled;
                TransmitterError = transmitterUser.TransmitterError;
                IsSpikeFilterEnabled = transmitterUser.IsSpikeFilterEnabled;
                SpikeFilter = transmitterUser.SpikeFilter;
            }

            /// <summary>
            /// IEEE comparison treats NaN as unequal to itself, so the extra check makes two NaN
            /// values compare equal.
            /// </summary>
            public bool FloatEqualIncludingNan(float a, float b)
            {
                if (a == b)
                {
                    return true;
                }
                else if (Single.IsNaN(a) && Single.IsNaN(b))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Only the Cvd coefficients go through the NaN-tolerant comparison; the other floats
            /// use ==, so a NaN in any of them makes the objects unequal. HartLongTag uses ordinal
            /// string equality.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || this.GetType() != obj.GetType())
                {
                    return false;
                }

                var user = obj as ConfigurationUser;

                // skip ConfigCounter, ConfigutationDate, UserSign (nice to have, but not true anymore)
                if (Minetra.Util.Shared.StringUtils.EqualsNoCase(Tag, user.Tag) &&
                    Minetra.Util.Shared.StringUtils.EqualsNoCase(Message, user.Message) &&
                    Minetra.Util.Shared.StringUtils.EqualsNoCase(Descriptor, user.Descriptor) &&
                    Unit == user.Unit && SensorType == user.SensorType &&
                    WireResistance == user.WireResistance &&
                    ColdJunctionTemperatureType == user.ColdJunctionTemperatureType &&
                    FixedColdJunctionTemperature == user.FixedColdJunctionTemperature &&
                    ColdJunctionTemperatureOffset == user.ColdJunctionTemperatureOffset &&
                    RangeUpper == user.RangeUpper &&
                    RangeLower == user.RangeLower &&
                    SpanHighCurrentLoopValue == user.SpanHighCurrentLoopValue &&
                    SpanLowCurrentLoopValue == user.SpanLowCurrentLoopValue && OutputInverted == user.OutputInverted &&
                    SensorShortCircuit == user.SensorShortCircuit && SensorBreak == user.SensorBreak &&
                    // skip m_SensorScValue;
                    // skip m_SensorBreakValue;
                    IsTransmitterErrorEnabled == user.IsTransmitterErrorEnabled &&
                    TransmitterError == user.TransmitterError &&
                    // skip m_CustomAlarmSwitch;
                    // skip m_CustomAlarmHigh;
                    // skip m_CustomAlarmLow;
                    FilterLevelIndex == user.FilterLevelIndex &&
                    IsSpikeFilterEnabled == user.IsSpikeFilterEnabled &&
                    SpikeFilter == user.SpikeFilter &&
                    // skip m_HighNoiseEnvironment;
                    IsErrorCorrectionEnabled == user.IsErrorCorrectionEnabled &&
                    ErrorCorrectionReferenceUpper == user.ErrorCorrectionReferenceUpper &&
                    ErrorCorrectionReferenceLower == user.ErrorCorrectionReferenceLower &&
                    ErrorCorrectionMeasuredUpper == user.ErrorCorrectionMeasuredUpper &&
                    ErrorCorrectionMeasuredLower == user.ErrorCorrectionMeasuredLower &&
                    // skip m_CustomTableSwitch;
                    // skip m_PtxSwitch;
                    // skip m_CvdType;
                    FloatEqualIncludingNan(CvdA, user.CvdA) && FloatEqualIncludingNan(CvdB, user.CvdB) &&
                    FloatEqualIncludingNan(CvdC, user.CvdC) && FloatEqualIncludingNan(CvdR0, user.CvdR0) &&
                    PtXResistance == user.PtXResistance &&
                    HartFinalAssemblyNumber == user.HartFinalAssemblyNumber &&
                    // skip m_HartUserDateYear;
                    // skip m_HartUserDateMonth;
                    // skip m_HartUserDateDay;
                    HartLongTag == user.HartLongTag &&
                    // skip	m_HartNumberOfPreambleSlaveToMaster;
                    // skip m_HartOutputUnitCodePv;
                    // skip m_HartWriteAccessLevel;
                    IsHartFixedCurrentMode == user.IsHartFixedCurrentMode &&
                    HartPollingAddress == user.HartPollingAddress
                    // skip m_HartConfigChangeBit;
                    )
                {
                    return true;
                }

                return false;
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            // Writes the user configuration
            internal void Write(ByteWriter writer)
            {
                writer.BeginCrcSection();

                writer.WriteUint32(ConfigCounter);
                writer.WriteUint16(Size);
                // skip reserved
                writer.WriteBytes(0, 8);
                writer.WritePackedASCIIString(Tag, 8);
                writer.WritePackedASCIIString(Message, 32);
                writer.WritePackedASCIIString(Descriptor, 16);
                writer.WriteLatin1String(UserSign, 8);

                // ConfigurationDate is cut into two-character pieces, and the first two are joined
                // back into the four-digit year, from which 1900 is subtracted. The string must
                // therefore hold eight digits, with a year from 1900 to 2155 so that it fits the
                // byte.
                var splitted = SplitParts(ConfigurationDate, 2);
                byte year = (byte)(int.Parse(splitted[0] + splitted[1]) - 1900);
                byte month = byte.Parse(splitted[2]);
                byte day = byte.Parse(splitted[3]);
                writer.WriteByte(year);
                writer.WriteByte(month);
                writer.WriteByte(day);

                writer.WriteByte((byte)Unit);
                writer.WriteByte(m_LedMode);
                writer.WriteByte(SensorType);
                writer.WriteByte(m_SensorTypeCh2);
                writer.WriteUint32(WireResistance);
                writer.WriteByte((byte)ColdJunctionTemperatureType);
                writer.WriteInt32(FixedColdJunctionTemperature);
                writer.WriteByte(ColdJunctionTemperatureOffset);
                writer.WriteFloat(RangeUpper);
                writer.WriteFloat(RangeLower);
                writer.WriteUint16(SpanHighCurrentLoopValue);
                writer.WriteUint16(SpanLowCurrentLoopValue);
                writer.WriteByte(OutputInverted);

                // Anything that is not UpScale is written as 0x02.
                var sensorShortCircuitType = SensorShortCircuit == ErrorIndication.UpScale ? (byte)0x01 : (byte)0x02;
                writer.WriteByte(sensorShortCircuitType);
                writer.WriteUint16(m_SensorScValue);

                var sensorBreakType = SensorBreak == ErrorIndication.UpScale ? (byte)0x01 : (byte)0x02;
                writer.WriteByte(sensorBreakType);
                writer.WriteUint16(m_SensorBreakValue);

                writer.WriteByte(((byte)(IsTransmitterErrorEnabled ? 0x01 : 0x00)));
                writer.WriteUint16(TransmitterError);

                // custom alarm
                writer.WriteByte(m_CustomAlarmSwitch);
                writer.WriteUint16(m_CustomAlarmHigh);
                writer.WriteUint16(m_CustomAlarmLow);

                writer.WriteByte(FilterLevelIndex);
                writer.WriteByte((byte)(IsSpikeFilterEnabled ? 0x01 : 0x00));
                writer.WriteUint16(SpikeFilter);

                writer.WriteByte(m_HighNoiseEnvironment);

                writer.WriteByte((byte)(IsErrorCorrectionEnabled ? 0x01 : 0x00));
                writer.WriteFloat(ErrorCorrectionReferenceUpper);
                writer.WriteFloat(ErrorCorrectionMeasuredUpper);
                writer.WriteFloat(ErrorCorrectionReferenceLower);
                writer.WriteFloat(ErrorCorrectionMeasuredLower);
                writer.WriteByte(m_CustomTableSwitch);
                writer.WriteByte(m_PtxSwitch);
                writer.WriteUint32(PtXResistance);
                writer.WriteByte(m_CvdType);
                writer.WriteFloat(CvdA);
                writer.WriteFloat(CvdB);
                writer.WriteFloat(CvdC);
                writer.WriteFloat(CvdR0);

                // hart
                writer.WriteUint32(HartFinalAssemblyNumber);
                writer.WriteLatin1String(HartLongTag, 32);
                writer.WriteByte(m_HartUserDateYear);
                writer.WriteByte(m_HartUserDateMonth);
                writer.WriteByte(m_HartUserDateDay);
                writer.WriteByte(m_HartNumberOfPreambleSlaveToMaster);
                writer.WriteByte(m_HartOutputUnitCodePv);
                writer.WriteByte(m_HartWriteAccessLevel);
                writer.WriteByte(IsHartFixedCurrentMode ? (byte)0x00 : (byte)0x01);
                writer.WriteUint16(HartPollingAddress);
                writer.WriteBytes(m_HartConfigChangeBit);

                // reserved
                writer.WriteBytes(0, 38);

                writer.EndCrcSection();
            }


            /// <summary>
            /// Read and written with the block, but not compared in Equals.
            /// </summary>
            public uint ConfigCounter { get; set; }

            public string Tag { get; set; }
            public string Message { get; set; }
            public string Descriptor { get; set; }
            public string UserSign { get; set; }
            public string ConfigurationDate { get; set; }

            public TemperatureUnit Unit { get; set; }     // °C or °F

            public byte SensorType { get; set; }

            public uint WireResistance { get; set; }  // (W)  (LC, 0..25 ohm)

            public ColdJunctionTemperatureType ColdJunctionTemperatureType { get; set; }
            public int FixedColdJunctionTemperature { get; set; }
            public byte ColdJunctionTemperatureOffset { get; set; }

            public float RangeUpper { get; set; }    // at 20 mA current loop 
            public float RangeLower { get; set; }     // at 4 mA current loop

            public UInt16 SpanHighCurrentLoopValue { get; set; }
            public UInt16 SpanLowCurrentLoopValue { get; set; }
            public byte OutputInverted { get; set; }

            public ErrorIndication SensorShortCircuit { get; set; }
            public ErrorIndication SensorBreak { get; set; }

            public bool IsTransmitterErrorEnabled { get; private set; }
            public UInt16 TransmitterError { get; private set; }

            public Byte FilterLevelIndex { get; set; }

            public bool IsSpikeFilterEnabled { get; private set; }
            public UInt16 SpikeFilter { get; private set; }

            public bool IsErrorCorrectionEnabled { get; set; }
            public float ErrorCorrectionReferenceLower { get; set; }
            public float ErrorCorrectionReferenceUpper { get; set; }
            public float ErrorCorrectionMeasuredUpper { get; set; }
            public float ErrorCorrectionMeasuredLower { get; set; }

            public float CvdA { get; set; }
            public float CvdB { get; set; }
            public float CvdC { get; set; }
            public float CvdR0 { get; set; }

            public UInt32 PtXResistance { get; set; }

            public UInt32 HartFinalAssemblyNumber { get; set; }
            public string HartLongTag { get; set; }
            public bool IsHartFixedCurrentMode { get; set; }
            public UInt16 HartPollingAddress { get; set; }

            /// <summary>
            /// Splits input into consecutive chunks of partLength characters, the last one possibly
            /// shorter; for example "12345678" with 2 gives "12", "34", "56", "78". input must not
            /// be null.
            /// </summary>
            private string[] SplitParts(string input, int partLength)
            {
                double parts = partLength;
                int k = 0;
                // ToLookup calls the key lambda once per character in order, and each call
                // increments k, so k / 2.0 floors to 0, 0, 1, 1, 2, … and neighbouring characters
                // share a key. The lookup keeps groups in first-seen order.
                return input.ToLookup(c => Math.Floor(k++ / parts)).Select(entry => new string(entry.ToArray())).ToArray();
            }
        }

        /// <summary>
        /// The factory block is parsed for identification only. There is no Write, so this class
        /// never serializes it, and most of its values are read into locals and dropped.
        /// </summary>
        public class ConfigurationFactory
        {
            private const UInt16 Size = 192;

            public ConfigurationFactory()
            {

            }

            /// <summary>
            /// The fields read here total 188 bytes. As in the user section, the size check throws
            /// before the CRC is checked.
            /// </summary>
            public ConfigurationFactory(ByteReader reader)
            {
                reader.BeginCrcSection();

                var configCounter = reader.ReadUint32();
                var reserved0 = reader.ReadUint32();
                if (reader.ReadUint16() != Size)
                {
                    throw new InvalidOperationException("Unexpected size of factory configuration");
                }
                var tagConvert = (TemperatureUnit)reader.ReadByte();
                var factoryReserved1 = reader.ReadByte();
                var factoryReserved2 = reader.ReadByte();
                var factoryReserved3 = reader.ReadByte();
                var factoryReserved4 = reader.ReadByte();
                var vADEAM1000Filter1 = reader.ReadInt32();
                var vADEAM1000Filter2 = reader.ReadInt32();
                var vADEAM1000Filter3 = reader.ReadInt32();
                var vADEAM1000Filter4 = reader.ReadInt32();
                var vADEAM1000Filter5 = reader.ReadInt32();
                var vADEAM1000Filter6 = reader.ReadInt32();
                var vADEAM10001Filter1 = reader.ReadInt32();
                var vADEAM10001Filter2 = reader.ReadInt32();
                var vADEAM10001Filter3 = reader.ReadInt32();
                var vADEAM10001Filter4 = reader.ReadInt32();
                var vADEAM10001Filter5 = reader.ReadInt32();
                var factoryReserved5 = reader.ReadUint16();
                var factoryReserved6 = reader.ReadUint16();
                var factoryReserved7 = reader.ReadUint16();
                var factoryReserved8 = reader.ReadUint16();
                var factoryReserved9 = reader.ReadUint16();
                var factoryReserved10 = reader.ReadUint16();
                var factoryReserved11 = reader.ReadUint16();
                var factoryReserved12 = reader.ReadUint16();
                var factoryReserved13 = reader.ReadUint16();
                var factoryReserved14 = reader.ReadUint16();
                var factoryReserved15 = reader.ReadUint16();
                var factoryReserved16 = reader.ReadInt16();
                // Of all the values in this block, only these identifiers and the HART serial are
                // kept.
                ProductId = reader.ReadASCIIString(11);
                HardwareVersion = reader.ReadASCIIString(2);
                SerialNumber = reader.ReadASCIIString(16);
                PoNumber = reader.ReadASCIIString(10);
                var issue = reader.ReadASCIIString(10);
                var factoryReserved17 = reader.ReadUint16();
                var tConvertFactory = reader.ReadUint16();
                var errorConstantLow = reader.ReadUint16();
                HartSerialNumber = reader.ReadUint32();
                FirmwareVersion = reader.ReadASCIIString(11);
                // Consuming the trailing padding makes the CRC section end at the right offset.
                var padding = reader.ReadBytes(35);

                if (!reader.EndCrcSection())
                {
                    throw new InvalidOperationException("Factory CRC incorrect");
                }
            }


            public string ProductId { get; private set; }
            public string HardwareVersion { get; private set; }
            public string PoNumber { get; private set; }
            public string SerialNumber { get; private set; }
            public uint HartSerialNumber { get; private set; }
            public string FirmwareVersion { get; private set; }
        }
    }
}
