// A simulated transmitter's NFC tag (no library's): the NT3H2211 memory that the Android NfcA stand-in reaches
// through MineTra.Stubs.ITagDevice, and, while the transmitter has power, its firmware answering the mailbox from a
// TransmitterState. Sector 0: UID, system register (page 0xEC, bit 0x40 = powered), mailbox (pages 0xF0-0xFF).
// Sector 1: write section (pages 0-127, requests) and read section (pages 128-255, the current configuration).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MineTra.Stubs;
using MineTra.Transmitters;
using MineTra.Utilities;

namespace MineTra.Host.Devices
{
    public class NfcTag : ITagDevice
    {
        private const int PageSize = 4;
        private const int SectorSize = 256 * PageSize;
        private const byte Ack = 0x0A;
        private const byte Nak = 0x00;
        private const byte SystemRegisterPage = 0xEC;
        private const byte MailboxPage = 0xF0;
        private const int MailboxSize = 64;
        private const int ReadSectionOffset = 128 * PageSize;
        private const byte OnlineBit = 0x40;
        private const string DefaultPassword = "0000";

        private static readonly byte[] s_Version = { 0x00, 0x04, 0x04, 0x05, 0x02, 0x02, 0x15, 0x03 };

        private readonly byte[][] m_Sectors = { new byte[SectorSize], new byte[SectorSize] };
        private int m_Sector;
        private bool m_SectorSelect;
        private bool m_Powered;

        // A tag at the phone; id: 7 bytes starting 0x04, by default made from the serial number.
        public NfcTag(TransmitterState state, bool powered, byte[] id = null)
        {
            State = state;
            Id = id ?? new byte[] { 0x04 }.Concat(MD5.HashData(Encoding.ASCII.GetBytes(state.SerialNumber)).Take(6)).ToArray();
            Array.Copy(Id, m_Sectors[0], Id.Length);
            IsPresent = true;
            Powered = powered;
            Refresh();
        }

        public TransmitterState State { get; }

        public byte[] Id { get; }

        public bool IsPresent { get; private set; }

        // The transmitter has power: its firmware serves the mailbox, and on power-up takes a pending request.
        public bool Powered
        {
            get { return m_Powered; }
            set
            {
                lock (State)
                {
                    m_Powered = value;
                    m_Sectors[0][SystemRegisterPage * PageSize] = value ? OnlineBit : (byte)0;
                    if (value)
                        TakeRequest();
                }
            }
        }

        public void PowerUp()
        {
            Powered = true;
        }

        public void PowerDown()
        {
            Powered = false;
        }

        // The tag comes (back) to the phone: the read section shows the state as it is now.
        public void Arrive()
        {
            lock (State)
            {
                IsPresent = true;
                Refresh();
            }
        }

        // The tag leaves the phone: the link is lost and the unlock ends.
        public void Away()
        {
            lock (State)
            {
                IsPresent = false;
                State.Unlocked = false;
                m_Sector = 0;
            }
        }

        // Puts the current configuration into the read section.
        public void Refresh()
        {
            lock (State)
            {
                var data = NfcImage.ReadSection(State);
                Array.Clear(m_Sectors[1], ReadSectionOffset, SectorSize - ReadSectionOffset);
                Array.Copy(data, 0, m_Sectors[1], ReadSectionOffset, data.Length);
            }
        }

        public byte[] Transceive(byte[] frame)
        {
            lock (State)
            {
                if (!IsPresent)
                    throw new Java.IO.IOException("Tag was lost.");
                if (m_SectorSelect)
                {
                    m_SectorSelect = false;
                    if (frame[0] <= 1)
                        m_Sector = frame[0];
                    return new byte[0]; // passive ACK
                }
                var memory = m_Sectors[m_Sector];
                switch (frame[0])
                {
                    case 0x60:
                        return (byte[])s_Version.Clone();
                    case 0xC2:
                        m_SectorSelect = frame.Length > 1 && frame[1] == 0xFF;
                        return new[] { Ack };
                    case 0x30:
                        return Enumerable.Range(0, 16).Select(i => memory[(frame[1] * PageSize + i) % SectorSize]).ToArray();
                    case 0x3A:
                        if (frame[2] < frame[1])
                            return new[] { Nak };
                        return memory.Skip(frame[1] * PageSize).Take((frame[2] - frame[1] + 1) * PageSize).ToArray();
                    case 0xA2:
                        Write(frame[1], frame.Skip(2).Take(PageSize).ToArray());
                        return new[] { Ack };
                    default:
                        return new[] { Nak };
                }
            }
        }

        private void Write(byte page, byte[] data)
        {
            // The UID pages and the system register are not writable.
            if (m_Sector == 0 && (page < 3 || page == SystemRegisterPage))
                return;
            Array.Copy(data, 0, m_Sectors[m_Sector], page * PageSize, PageSize);
            if (m_Sector == 0 && page == 0xFF && m_Powered)
                Answer();
        }

        // The firmware takes the command in the mailbox and puts its reply there: code, command, device status, data.
        private void Answer()
        {
            var mailbox = m_Sectors[0];
            var offset = MailboxPage * PageSize;
            var command = mailbox[offset];
            var parameters = mailbox.Skip(offset + 1).Take(MailboxSize - 1).ToArray();
            var data = new byte[MailboxSize - 3];
            var code = Run(command, parameters, data);
            Array.Clear(mailbox, offset, MailboxSize);
            mailbox[offset] = code;
            mailbox[offset + 1] = command;
            mailbox[offset + 2] = DeviceStatus();
            Array.Copy(data, 0, mailbox, offset + 3, data.Length);
        }

        private byte Run(byte command, byte[] parameters, byte[] data)
        {
            switch (command)
            {
                case NfcCommandProcessor.ManufactureIdCommand:
                    Encoding.ASCII.GetBytes(State.Metadata.ManufactureId).CopyTo(data, 0);
                    return 0x00;
                case NfcCommandProcessor.ApiVersionCommand:
                    Encoding.ASCII.GetBytes("2.0.0").CopyTo(data, 0);
                    return 0x00;
                case NfcCommandProcessor.ReadConfigurationCommand:
                    Refresh();
                    return 0x00;
                case NfcCommandProcessor.WriteConfigurationCommand:
                    if (State.IsLocked)
                        return 0x09;
                    return WriteConfiguration();
                case NfcCommandProcessor.ResetToDefaultCommand:
                    if (State.IsLocked)
                        return 0x09;
                    State.ResetToDefaults();
                    Refresh();
                    return 0x00;
                case NfcCommandProcessor.UnlockDeviceCommand:
                    if (!IsPassword(PasswordAt(parameters, 0)))
                        return 0x0A;
                    State.Unlocked = true;
                    return 0x00;
                case NfcCommandProcessor.ChangePasswordCommand:
                    if (!IsPassword(PasswordAt(parameters, 0)))
                        return 0x0A;
                    SetPassword(PasswordAt(parameters, 8));
                    Refresh();
                    return 0x00;
                case NfcCommandProcessor.SimulateCommand:
                    if (parameters[0] == 0x00)
                        State.SimulatedCurrent = null;
                    else if (parameters[0] == 0x01)
                        State.SimulatedCurrent = (parameters[1] | parameters[2] << 8) / 1000.0;
                    else
                        return 0x06;
                    return 0x00;
                case NfcCommandProcessor.DeviceStatusCommand:
                    State.CountPoll();
                    using (var writer = new ByteWriter())
                    {
                        writer.WriteUint16((ushort)Math.Round(State.LoopVoltage * 1000));
                        writer.WriteUint16((ushort)Math.Round(State.DeviceTemperature));
                        writer.ToArray().CopyTo(data, 0);
                    }
                    return 0x00;
                case NfcCommandProcessor.LogCommand:
                    State.CountPoll();
                    Log().CopyTo(data, 0);
                    return 0x00;
                default:
                    return 0x02;
            }
        }

        // The online write: the user block after the (blank) header of the write section.
        private byte WriteConfiguration()
        {
            NfcTransmitterConfiguration.ConfigurationUser user;
            try
            {
                using (var reader = new ByteReader(m_Sectors[1].Skip(NfcImage.HeaderSize).Take(NfcImage.UserSize).ToArray()))
                    user = new NfcTransmitterConfiguration.ConfigurationUser(reader);
            }
            catch (Exception)
            {
                return 0x07;
            }
            try
            {
                State.Apply(user, true);
            }
            catch (Exception)
            {
                return 0x06;
            }
            Array.Clear(m_Sectors[1], 0, NfcImage.HeaderSize);
            Refresh();
            return 0x00;
        }

        // On power-up: a write (with the current password as old password; a new one changes it) or a reset left in
        // the write section while the transmitter had no power.
        private void TakeRequest()
        {
            var section = m_Sectors[1];
            try
            {
                using (var reader = new ByteReader(section.Take(NfcImage.HeaderSize + NfcImage.UserSize).ToArray()))
                {
                    var header = new NfcTransmitterConfiguration.ConfigurationHeader(reader);
                    if (header.Command == NfcTransmitterConfiguration.ConfigurationHeader.ResetToDefaultCommand)
                    {
                        State.ResetToDefaults();
                    }
                    else if (header.Command == NfcTransmitterConfiguration.ConfigurationHeader.WriteCommand && IsPassword(header.OldPassword))
                    {
                        var user = new NfcTransmitterConfiguration.ConfigurationUser(reader);
                        if (header.NewPassword != null)
                            SetPassword(header.NewPassword);
                        State.Apply(user, true);
                    }
                }
            }
            catch (Exception)
            {
                // no request, or one the firmware refuses
            }
            Array.Clear(section, 0, NfcImage.HeaderSize);
            Refresh();
        }

        // Log record: two u32, two u8, the measured value (f32), two u8, an i32, then the loop current as the entry
        // (variable 0, units 39 = µA, i32).
        private byte[] Log()
        {
            using (var writer = new ByteWriter())
            {
                writer.WriteUint32(0);
                writer.WriteUint32(0);
                writer.WriteBytes(0, 2);
                writer.WriteFloat((float)State.MeasuredValue);
                writer.WriteBytes(0, 2);
                writer.WriteInt32(0);
                writer.WriteByte(0);
                writer.WriteByte(39);
                writer.WriteInt32((int)Math.Round(State.LoopCurrent() * 1000));
                return writer.ToArray();
            }
        }

        private byte DeviceStatus()
        {
            switch (State.Sensor)
            {
                case SensorCondition.Open:
                    return 0x27;
                case SensorCondition.Short:
                    return 0x26;
                default:
                    return 0x00;
            }
        }

        private static string PasswordAt(byte[] parameters, int offset)
        {
            return Encoding.ASCII.GetString(parameters, offset, 8).TrimEnd('\0');
        }

        // Empty (or none) means the default password "0000".
        private bool IsPassword(string password)
        {
            var actual = State.Password == "" ? DefaultPassword : State.Password;
            return (string.IsNullOrEmpty(password) ? DefaultPassword : password) == actual;
        }

        private void SetPassword(string password)
        {
            State.Password = string.IsNullOrEmpty(password) || password == DefaultPassword ? "" : password;
        }
    }
}
