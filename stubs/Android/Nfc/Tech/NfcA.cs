// Stand-in for Mono.Android's Android.Nfc.Tech.NfcA (Android platform): the NfcA link to a tag; frames go to the
// simulated device, and a device gone from the phone gives TagLostException. Like Xamarin's async wrappers, the I/O runs
// off the calling thread.
using System;
using System.Threading.Tasks;

namespace Android.Nfc.Tech
{
    public sealed class NfcA : Java.Lang.Object
    {
        private readonly Tag m_Tag;
        private bool m_Connected;

        private NfcA(Tag tag)
        {
            m_Tag = tag;
        }

        public static NfcA Get(Tag tag)
        {
            return new NfcA(tag);
        }

        // As on Android, a link to a tag that left the phone no longer counts as connected.
        public bool IsConnected => m_Connected && m_Tag.Device.IsPresent;

        public int Timeout { get; set; } = 618;

        public int MaxTransceiveLength => 253;

        public Task ConnectAsync()
        {
            return Task.Run(() =>
            {
                if (!m_Tag.Device.IsPresent)
                    throw new TagLostException("Tag was lost.");
                m_Connected = true;
            });
        }

        public void Close()
        {
            m_Connected = false;
        }

        public Task<byte[]> TransceiveAsync(byte[] data)
        {
            return Task.Run(() =>
            {
                if (!m_Connected)
                    throw new InvalidOperationException("Call connect() first!");

                try
                {
                    if (!m_Tag.Device.IsPresent)
                        throw new TagLostException("Tag was lost.");
                    return m_Tag.Device.Transceive(data);
                }
                catch (Exception e)
                {
                    throw e as TagLostException ?? new TagLostException(e.Message);
                }
            });
        }
    }
}
