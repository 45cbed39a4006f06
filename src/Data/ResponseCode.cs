/*
 * Enumerates result codes from 0x00 to 0x0E. Success is zero, and each other value names a
 * distinct failure, such as a CRC, memory, password or protection error.
 */
namespace MineTra.Data
{
    public enum ResponseCode
    {
        Success = 0x00,
        CrcError = 0x01,
        UnsupportedCommand = 0x02,
        UnsupportedInCurrentState = 0x03,
        WriteErrorMemoryFault = 0x04,
        ReadErrorMemoryFault = 0x05,
        WriteErrorParameterError = 0x06,
        WriteErrorParameterChecksumError = 0x07,
        BufferOverflow = 0x08,
        PasswordProtected = 0x09,
        InvalidPassword = 0x0A,
        WriteProtected = 0x0B,
        ModeLocked = 0x0C,
        InvalidFormat = 0x0D,
        LocalTerminalDisabled = 0x0E,
    }
}
