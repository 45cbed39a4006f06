/*
 * Implements one concrete framing. The constructor assigns two-character hex command codes and a
 * response regex. CreateCommand wraps a code and an optional payload between Stx and Etx, with Rx
 * between the fields. The parse methods split Rx-separated payloads and convert hex fields through
 * HexConverter into monitoring and status values.
 */
using MineTra.Data;
using MineTra.Services;
using MineTra.Utilities;
using System;
using System.Linq;
using System.Text;

namespace MineTra.Transmitters
{
    public class BluetoothCommandInterfaceGeneric : BluetoothCommandInterface
    {
        // Loop free memory area
        private const byte DynamicVariableLoopCurrent = 0;

        public BluetoothCommandInterfaceGeneric(string manufactureId) : base(manufactureId)
        {
            ReadApiVersionCommand = "FE";

            ReadIdentityCommand = "06";
            WriteIdentityCommand = "05";

            ReadConfigurationCommand = "41";
            WriteConfigurationCommand = "40";

            ReadLogCommand = "02";
            ResetToDefaultCommand = "0C";
            UnlockDeviceCommand = "08";
            ChangePasswordCommand = "07";

            SimulationCommand = "42";

            DeviceStatusCommand = "01";

            CommandRequestFormat = "{Stx}{0}{Etx}";
            CommandDataRequestFormat = "{Stx}{command}{Rx}{data}{Etx}";
            // A response must contain Stx, a two-character code starting with 0, the command, then
            // two-character device status and packet id fields, each followed by Rx. Next comes
            // the optional data up to Etx, then a hex checksum and a trailing carriage return; the
            // named groups expose each part.
            CommandResponseRegex = "^.*" + Stx + @"(?<ResponseCode>0[0-9|A-F])" + Rx + @"(?<Command>[0-9|A-F]+)" + Rx + @"(?<DeviceStatus>[0-9|A-F][0-9|A-F])" + Rx + @"(?<PacketId>[0-9|A-F][0-9|A-F])" + Rx + @"?(?<Data>.*)" + Etx + @"(?<Checksum>[0-9|A-F]+)\r$";
        }

        public override string CreateCommand(string command, string data = null)
        {
            // Every request carries the same packet id, for example CreateCommand("01") gives Stx,
            // "01", Rx, "9A", Etx.
            var packetId = "9A";

            if (string.IsNullOrEmpty(data))
            {
                return string.Format("{0}{1}{2}{3}{4}", Stx, command, Rx, packetId, Etx);
            }

            // With data, the payload follows the packet id after a second Rx: Stx, "40", Rx, "9A",
            // Rx, data, Etx.
            return string.Format("{0}{1}{2}{3}{4}{5}{6}", Stx, command, Rx, packetId, Rx, data, Etx);
        }

        public override string GetProductId(string deviceInfo)
        {
            if (string.IsNullOrEmpty(deviceInfo))
            {
                return string.Empty;
            }

            // The product id is the sixth Rx-separated field (index 5); with fewer fields the
            // result is an empty string rather than null.
            return deviceInfo.Split(Rx).Skip(5).Take(1).FirstOrDefault() ?? string.Empty;
        }

        public override void GetMonitoringDataFromLog(MonitoringData monitoringData, string apiVersion, string logData)
        {
            if(string.IsNullOrEmpty(logData))
            {
                return;
            }

            var values = logData.Split(Rx);
            // Logs with fewer than 11 fields leave monitoringData completely untouched, including
            // Current.
            if(values.Length < 11)
            {
                return;
            }

            // For API "1.0", field 4 is read with HexConverter.Convert and factor 1000.0; any
            // other version string reads it with ConvertSingle.
            if (apiVersion == "1.0")
            {
                monitoringData.Data = HexConverter.Convert(values[4], 1000.0);
            }
            else
            {
                monitoringData.Data = HexConverter.ConvertSingle(values[4]);
            }
            // Current is reset first, so it stays 0 when no triplet has the loop current code.
            monitoringData.Current = 0;

            // Triplets start at index 8, and i + 2 < Length ensures the value field exists. With
            // 11 or 13 fields only i = 8 is checked; with 14 fields, i = 11 is also checked.
            for (int i = 8; i + 2 < values.Length; i += 3)
            {
                if ((byte)HexConverter.Convert(values[i], 1.0) == DynamicVariableLoopCurrent)
                {
                    // Loop Current
                    monitoringData.Current = HexConverter.Convert(values[i + 2], 1000.0);

                    // No need to look for other values
                    break;
                }
            }
        }

        public override DeviceStatusData GetDataFromDeviceStatus(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            var values = data.Split(Rx);
            // At least two fields are needed. Field 0 is loop voltage (factor 1000.0) and field 1
            // is device temperature (factor 1.0); any extra fields are ignored.
            if(values.Length < 2)
            {
                return null;
            }

            return new DeviceStatusData()
            {
                LoopVoltage = HexConverter.Convert(values[0], 1000.0),
                DeviceTemperature = HexConverter.Convert(values[1], 1.0)
            };
        }
    }
}
