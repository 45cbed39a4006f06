/*
 * Wraps an Android NfcA tag and implements the NfcDeviceBase page operations with raw commands.
 * ReadPageCommand reads from one page offset, ReadPagesFastCommand reads a page range in chunks
 * sized to the transceive buffer, and WritePageCommand writes one 4-byte page. The caller must
 * call ConnectAsync before any transfer and Close afterwards.
 */
using MineTra.Data;
using MineTra.Utilities;
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MineTra.Services;

namespace MineTra.Droid.Nfc
{
  public class NfcDevice : NfcDeviceBase
  {
    private NfcA m_NfcA;
    /// <summary>
    /// NfcA timeouts are in milliseconds, so ordinary commands wait 60 ms.
    /// </summary>
    private readonly int Timeout = 60;

    private readonly byte WritePageCommand = 0xA2;
    private readonly byte ReadPagesFastCommand = 0x3A;
    private readonly byte ReadPageCommand = 0x30;

    public NfcDevice(Tag tag)
    {
      m_NfcA = NfcA.Get(tag);

      TagId = tag.GetId();
    }

    public override bool IsConnected => m_NfcA.IsConnected;

    public override void Close()
    {
      if (m_NfcA.IsConnected)
        m_NfcA.Close();
    }

    public override async Task ConnectAsync()
    {
      await m_NfcA.ConnectAsync();
      m_NfcA.Timeout = Timeout;
    }

    public override Task<byte[]> ReadPagesAsync(int pageOffset)
    {
      byte[] readPageCommand =
          {
                        ReadPageCommand, // Command
                        (byte)pageOffset,
          };

      return m_NfcA.TransceiveAsync(readPageCommand);
    }

    public override async Task<byte[]> ReadPagesFastAsync(int startPage, int endPage)
    {
      int size = endPage - startPage + 1;
      int bufferSize = m_NfcA.MaxTransceiveLength;
      // Each fast-read command is limited to as many 4-byte pages as fit the transceive buffer
      // after two bytes are reserved. For example, a buffer of 253 gives (253 - 2) / 4 = 62 pages,
      // so pages 0 to 99 are read as 0–61 and then 62–99.
      int maxFastRead = (bufferSize - 2 /*ack*/) / 4;
      int readStart = startPage;
      int fetchEnd = 0;
      byte[] result = null;

      try
      {
        // Bulk reads get a 500 ms timeout, and the finally block restores the normal one even when
        // a chunk fails.
        m_NfcA.Timeout = 500;

        while (readStart <= endPage)
        {
          fetchEnd = readStart + maxFastRead - 1;
          if (fetchEnd > endPage)
            fetchEnd = endPage;

          // Page numbers are sent as single bytes, so they must lie between 0 and 255.
          byte[] readPagesCommand =
          { ReadPagesFastCommand, // Command
                        (byte)readStart,
                        (byte)fetchEnd, };

          byte[] pageBytes = await m_NfcA.TransceiveAsync(readPagesCommand);
          // Chunk responses are appended in page order to form one buffer.
          result = BufferUtil.Concat(result, pageBytes);

          readStart = fetchEnd + 1;
        }
      }
      finally
      {
        m_NfcA.Timeout = Timeout;
      }

      return result;
    }

    protected override Task<byte[]> TransceiveAsync(byte[] data)
    {
      return m_NfcA.TransceiveAsync(data);
    }

    /// <summary>
    /// The data must hold at least four bytes; only the first four are written.
    /// </summary>
    protected override Task WritePageAsync(int pageOffset, byte[] data)
    {
      byte[] writePageCommand =
          {
                        WritePageCommand, // Command
                        (byte)pageOffset,
                        data[0],    // Data;
                        data[1],    // Data
                        data[2],    // Data
                        data[3],    // Data
          };
      return m_NfcA.TransceiveAsync(writePageCommand);
    }
  }
}
