using System;
using System.Linq;
using System.Threading.Tasks;
using MineTra.Data;

namespace MineTra.Transmitters
{
    public static class NfcCommandProcessorFactory
    {
        private static readonly byte[] NT3H2211_VERSION = new byte[] { 0x00, 0x04, 0x04, 0x05, 0x02, 0x02, 0x15, 0x03 };
        private static readonly byte[] LPC8N04_VERSION = new byte[] { 0x00, 0x04, 0x04, 0x06, 0x00, 0x00, 0x13, 0x03 };

        public static async Task<INfcCommandProcessor> CreateAsync(NfcDeviceBase device)
        {
            // hardcoded with check of version of IC TAG - not the best soultion since we need to know which protocl version to use. 
            // GW-200 uses NT3H2211, GW-200L uses LPC8N04

            if (device.TagId.Length == 7 && device.TagId[0] == 0x04)
            {
                // Only 7-byte tag ids starting with 0x04 are checked further; any other tag is
                // rejected.
                var version = await device.GetVersionAsync();
                // The version must match one of the two known byte sequences exactly; anything
                // else is rejected.
                if(!NT3H2211_VERSION.SequenceEqual(version) && !LPC8N04_VERSION.SequenceEqual(version))
                {
                    throw new NfcUnknownTagException();
                }
            }
            else
            {
                // works only with nt 3 h 2211 based tags, which semes should be all

                throw new NfcUnknownTagException();
            }
            // The processor is built with the manufacturer id read from the device, so that read
            // must succeed first.
            return new NfcCommandProcessor(await NfcCommandProcessor.GetManufactureIdAsync(device));
        }
    }
}
