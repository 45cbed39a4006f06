/*
 * Describes a device's Bluetooth command set and leaves the framing details to subclasses. It
 * defines the control characters used to frame packets and holds the command code strings, which
 * derived classes assign in their constructors through protected setters. It also declares
 * abstract methods that build a request frame and turn response payloads into data objects.
 * Callers read a code property, pass it to CreateCommand to get the frame, and use
 * IsResponseCommand to check whether a response belongs to that request.
 */
using MineTra.Data;
using MineTra.Services;
using MineTra.Utilities;

namespace MineTra.Transmitters
{
    public abstract class BluetoothCommandInterface
    {
        /// <summary>
        /// Stx and Etx mark the start and end of a frame, and Rx separates the fields inside it;
        /// the parse methods in derived classes split payloads on Rx.
        /// </summary>
        public const char Stx = (char)0x02;
        public const char Etx = (char)0x03;
        public const char Ack = (char)0x06;
        public const char Nak = (char)0x15;
        public const char Rx = (char)0x1E;

        public const string ReadManufactureIdCommand = "FF";

        public BluetoothCommandInterface(string manufactureId)
        {
            ManufactureId = manufactureId;
        }

        public string ManufactureId { get; protected set; }

        public string ReadApiVersionCommand { get; protected set; }

        public string ReadIdentityCommand { get; protected set; }
        public string WriteIdentityCommand { get; protected set; }

        public string ReadConfigurationCommand { get; protected set; }
        public string WriteConfigurationCommand { get; protected set; }

        public string ResetToDefaultCommand { get; protected set; }
        public string ChangePasswordCommand { get; protected set; }

        public string SimulationCommand { get; protected set; }
        public string UnlockDeviceCommand { get; protected set; }

        public string ReadLogCommand { get; protected set; } 

        public string DeviceStatusCommand { get; protected set; }

        public string CommandResponseRegex { get; protected set; }
        public string CommandRequestFormat { get; protected set; }
        public string CommandDataRequestFormat { get; protected set; }

        /// <summary>
        /// Data is optional, and an implementation decides how a non-empty data string is placed in
        /// the frame.
        /// </summary>
        public abstract string CreateCommand(string command, string data = null);
        public abstract string GetProductId(string deviceInfo);
        
        public abstract void GetMonitoringDataFromLog(MonitoringData monitoringData, string apiVersion, string logData);

        public abstract DeviceStatusData GetDataFromDeviceStatus(string data);

        /// <summary>
        /// By default a response matches only when its command string equals the request exactly;
        /// subclasses can override this to relax the test.
        /// </summary>
        public virtual bool IsResponseCommand(string commandRequest, string commandResponse)
        {
            return commandRequest == commandResponse;
        }
    }
}
