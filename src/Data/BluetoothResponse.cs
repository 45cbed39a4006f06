/*
 * Holds one Bluetooth reply: its command, payload text and checksum result, plus the response code
 * and device status that protocol code fills in through internal setters.
 */
using System;
using MineTra.Utilities;

namespace MineTra.Data
{
	public class BluetoothResponse
	{
		#region Properties

		public string Command { get; private set; }

		public string Data { get; private set; }

		public bool IsChecksumValid { get; private set; }

		public string ResponseCode { get; internal set; }

		public string DeviceStatus {get; internal set;}

        #endregion

		#region Constructor

		public BluetoothResponse(String data)
		{
			Data = data;
			IsChecksumValid = false;
		}

		public BluetoothResponse(string command, string data, bool isChecksumValid)
		{
			Command = command;
			Data = data;
			IsChecksumValid = isChecksumValid;
		}

		#endregion

		#region Methods

        /// <summary>
        /// Null or empty input gives null; otherwise HexConverter.Convert converts the text with
        /// argument 1, and the result is cast to ResponseCode.
        /// </summary>
        public static ResponseCode? MapResponseCode(String responseCodeValue)
        {
            if (String.IsNullOrEmpty(responseCodeValue))
                return null;
            return (ResponseCode)HexConverter.Convert(responseCodeValue, 1);
        }

		#endregion
	}
}
