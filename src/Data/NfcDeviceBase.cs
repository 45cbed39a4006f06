/*
 * Provides abstract NFC tag access in 4-byte pages. Subclasses supply the transport
 * (TransceiveAsync, a four-page ReadPagesAsync, single-page WritePageAsync, connect and close),
 * and this class builds sector selection, ranged reads and padded ranged writes on top of it.
 * Sector selection sends two raw packets and checks the result by reading page 0 and comparing it
 * with TagId, so TagId must be set before a sector is selected. The file also declares the NFC
 * exception types and NfcResponse, which parses a 64-byte reply into response code, command id,
 * device status text and data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MineTra.Data
{
	public abstract class NfcDeviceBase
	{
		#region Fields
        
        protected const int PagesPerRead = 4;
        protected const int BytesPerPage = 4;
        /// <summary>
        /// 16 bytes, since one ReadPagesAsync(pageOffset) call covers four pages.
        /// </summary>
        protected const int BytesPerRead = PagesPerRead * BytesPerPage;

		#endregion

	    private const byte SectorSelectCommand = 0xC2;

	    /// <summary>
	    /// Last sector confirmed by SelectSectorAsync; it starts at 0 and is only a hint, because
	    /// it is checked against the tag again.
	    /// </summary>
	    private Byte m_CurrentSector;

        #region Properties

        public Byte[] TagId { get; protected set; }

		#endregion

		#region Methods

        /// <summary>
        /// If page 0 starts with the tag id, the tag is in sector 0; anything else, including a
        /// shorter read, counts as sector 1.
        /// </summary>
        private async Task<int> ActiveSector()
        {
            return (await ReadPagesAsync(0)).Take(TagId.Length).SequenceEqual(TagId) ? 0 : 1;
        }

	    /// <summary>
	    /// Nothing is sent only when both the cached sector and the sector read back match. If
	    /// either differs, the select loop runs; for example, requesting 1 with the cache at 0
	    /// skips the read-back and starts sending.
	    /// </summary>
	    public async Task<bool> SelectSectorAsync(Byte sector)
	    {
            Boolean selectSector = m_CurrentSector == sector;
            if (selectSector)
                selectSector = await ActiveSector() == sector;
            
	        if (selectSector)
	            return true;

            byte[] commandPacket1 = {SectorSelectCommand, 0xFF};
            byte[] commandPacket2 = {sector, 0x00, 0x00, 0x00};

            // Each transfer error is swallowed, because the tag may not answer the select packets.
            // Success is judged only by reading the active sector back. After 25 failed tries the
            // sector is not recorded and the method throws, because callers go on in the sector.
            for (int i = 0; i < 25; i++)
	        {
                try
                {
                    await TransceiveAsync(commandPacket1);
                }
                catch { }
                try
	            {
	                await TransceiveAsync(commandPacket2);
	            }
                catch { }

                selectSector = await ActiveSector() == sector;
                if (selectSector)
                    break;
            }

            if (!selectSector)
                throw new Java.IO.IOException("Sector not selected");

	        m_CurrentSector = sector;

	        return true;
	    }

        /// <summary>
        /// Sends the single byte 0x60 and returns the tag's reply unparsed.
        /// </summary>
        public async Task<byte[]> GetVersionAsync()
        {
            byte[] command = { 0x60 };
            return await TransceiveAsync(command);
        }
	    
		protected abstract Task WritePageAsync(int pageOffset, byte[] data);

		protected abstract Task<byte[]> TransceiveAsync(byte[] data);

        /// <summary>
        /// The range is inclusive. Example: pages 4 to 13 are 10 pages, 40 bytes; full reads at 4
        /// and 8 fill bytes 0-31, then a read at 12 copies at most 8 bytes to offset 32. Full reads
        /// copy the whole returned array, so each read must return no more than 16 bytes. An
        /// endPage below startPage - 1 makes the length negative, and the allocation throws.
        /// </summary>
        public async Task<byte[]> ReadPagesAsync(int startPage, int endPage)
        {
            int numberOfPagesToRead = endPage - startPage + 1;
            int numberOfBytesToRead = numberOfPagesToRead * BytesPerPage;
            int numberOfFullReads = numberOfPagesToRead / PagesPerRead;
            int numberOfPagesInLastRead = numberOfPagesToRead % PagesPerRead;

            byte[] result = new byte[numberOfBytesToRead];
            for (int index = 0; index < numberOfFullReads; index++)
            {
                byte[] data = await ReadPagesAsync(startPage + PagesPerRead * index);
                Buffer.BlockCopy(data, 0, result, index * BytesPerRead, data.Length);
            }

            if (numberOfPagesInLastRead > 0)
            {
                byte[] data = await ReadPagesAsync(startPage + PagesPerRead * numberOfFullReads);
                Buffer.BlockCopy(data, 0, result, numberOfFullReads * BytesPerRead, Math.Min(data.Length, numberOfPagesInLastRead * BytesPerPage));
            }

            return result;
        }

        public abstract Task<byte[]> ReadPagesAsync(int pageOffset);

        public abstract Task<byte[]> ReadPagesFastAsync(int startPage, int endPage);

        /// <summary>
        /// Writes min(pages in range, pages needed for the data), so data past endPage is dropped
        /// and empty data writes nothing. Example: pages 10 to 12 with 5 bytes need 2 pages; bytes
        /// 5-7 are filled with pad, and pages 10 and 11 are written.
        /// </summary>
        public async Task WritePagesAsync(int startPage, int endPage, byte[] data, byte pad = 0x00)
        {
            int numberOfPagesInTag = endPage - startPage + 1;
            int numberOfPagesInData = data.Length / BytesPerPage;
            if (data.Length % BytesPerPage != 0)
                numberOfPagesInData++;
            int numberOfPagesToWrite = Math.Min(numberOfPagesInTag, numberOfPagesInData);
            int numberOfBytesToWrite = numberOfPagesToWrite * BytesPerPage;

            byte[] dataBuffer = data;
            if (data.Length < numberOfBytesToWrite)
            {
                dataBuffer = new byte[numberOfBytesToWrite];
                Buffer.BlockCopy(data, 0, dataBuffer, 0, data.Length);
                for (int index = data.Length; index < numberOfBytesToWrite; index++)
                    dataBuffer[index] = pad;
            }

            // One 4-byte array is refilled for each page after the previous write completes, so
            // WritePageAsync must not keep it once its task finishes.
            byte[] dataToWrite = new byte[BytesPerPage];
            for (int index = 0; index < numberOfPagesToWrite; index++)
            {
                Buffer.BlockCopy(dataBuffer, index * BytesPerPage, dataToWrite, 0, BytesPerPage);
                await WritePageAsync(startPage + index, dataToWrite);
            }
        }

		#endregion

		public abstract Task ConnectAsync();

		public abstract void Close();

		public abstract Boolean IsConnected { get; }
	}

    /// <summary>
    /// Carries the parsed reply that caused the failure.
    /// </summary>
    public class NfcException : Exception
    {
        public NfcException(NfcResponse response)
        {
            Response = response;
        }

        public NfcResponse Response { get; private set; }
    }

    public class NfcUserCancelException : Exception
    {

    }

    public class NfcTimeoutException : Exception
    {

    }

    public class NfcAbortException : Exception
    {

    }

    public class NfcUnknownTagException : Exception
    {

    }

    public class NfcResponse
    {
        /// <summary>
        /// Only Success and LocalTerminalDisabled are used, as the bounds of the accepted code
        /// range 0x00-0x0E.
        /// </summary>
        private const byte Success = 0x00;
        private const byte CrcError = 0x01;
        private const byte UnsupportedCommand = 0x02;
        private const byte UnsupportedInCurrentState = 0x03;
        private const byte WriteErrorMemoryFault = 0x04;
        private const byte ReadErrorMemoryFault = 0x05;
        private const byte WriteErrorParameterError = 0x06;
        private const byte WriteErrorParameterChecksumError = 0x07;
        private const byte BufferOverflow = 0x08;
        private const byte PasswordProtected = 0x09;
        private const byte InvalidPassword = 0x0A;
        private const byte WriteProtected = 0x0B;
        private const byte ModeLocked = 0x0C;
        private const byte InvalidFormat = 0x0D;
        private const byte LocalTerminalDisabled = 0x0E;

        public NfcResponse(ResponseCode responseCode, Byte commandId, Byte[] data)
        {
            ResponseCode = responseCode;
            CommandId = commandId;
            Data = data;
        }

        #region Properties

        public Byte[] Data { get; private set; }

        public ResponseCode ResponseCode { get; private set; }

        public Byte CommandId { get; private set; }

        public String DeviceStatus { get; internal set; }

        #endregion

        /// <summary>
        /// Values 0 to 14 are cast directly to ResponseCode; anything larger gives null.
        /// </summary>
        public static ResponseCode? MapResponseCode(Byte responseCodeValue)
        {
            if (responseCodeValue < Success || responseCodeValue > LocalTerminalDisabled)
                return null;
            return (ResponseCode)responseCodeValue;
        }

        /// <summary>
        /// Layout: byte 0 is the response code, byte 1 the command id and byte 2 the device status,
        /// and bytes 3-63 are copied as the 61-byte Data; bytes past 64 are ignored. Shorter input
        /// or an out-of-range code yields null rather than an exception.
        /// </summary>
        public static NfcResponse Parse(Byte[] data)
        {
            if (data == null || data.Length < 64)
                return null;

            ResponseCode? responseCode = MapResponseCode(data[0]);
            if (responseCode == null)
                return null;

            Byte commandId = data[1];
            Byte deviceStatusByte = data[2];
            Byte[] rfu = new Byte[61];
            Buffer.BlockCopy(data, 3, rfu, 0, 61);

            return new NfcResponse(responseCode.Value, commandId, rfu) { DeviceStatus = DeviceStatusMapping.MapToString(deviceStatusByte) };
        }
    }

    public class NfcTagLostException : Exception
    {

    }
}
