/*
 * Builds a TransmitterViewModel for monitor tests that holds a new Transmitter530 with its first
 * sensor type selected.
 */
using MineTra.Data;
using MineTra.Transmitters;
using MineTra.ViewModels;

namespace MineTra.TestHelpers
{
    public class MonitorTransmitterVmTestWrapper : TransmitterViewModel
    {
        public MonitorTransmitterVmTestWrapper() : base()
        {
        }

        public static MonitorTransmitterVmTestWrapper GetTransmitterVMForMonitorTesting()
        {
            var monitorVm = new MonitorTransmitterVmTestWrapper
            {
                Transmitter = new Transmitter530(),               
            };

            // Indexing [0] throws unless the transmitter's SensorTypes holds at least one entry.
            monitorVm.SensorType = monitorVm.Transmitter.SensorTypes[0];

            return monitorVm;
        }

    }
}
