/*
 * Turns device status codes into display text: a byte is looked up in a table built on first use,
 * and a hex string is first parsed to a byte. DeviceStatusData is a separate plain holder for loop
 * voltage, device temperature and hour count. NfcResponse.Parse uses the byte overload for the
 * status byte of each reply.
 */
using System;
using System.Collections.Generic;
using MineTra.Utilities;

namespace MineTra.Data
{
	public class DeviceStatusData
	{
		public double? LoopVoltage { get; set; }
	
		public double? DeviceTemperature { get; set; }
		 
		public long HourCount { get; set; }
	}

	public static class DeviceStatusMapping
	{
		/// <summary>
		/// Null until the first MapToString call; InitializeMappings fills it once and later calls
		/// reuse it.
		/// </summary>
		private static Dictionary<Byte, String> m_Mappings;

		/// <summary>
		/// A code missing from the table, for example 0x30, gives "Unknown DeviceStatus 48", with
		/// the byte written in decimal.
		/// </summary>
		public static String MapToString(Byte deviceStatus)
		{
			InitializeMappings();

            if (!m_Mappings.TryGetValue(deviceStatus, out String result))
				result = String.Format("Unknown DeviceStatus {0}", deviceStatus);

			return result;
		}

        /// <summary>
        /// For example, "a2" parses to 0xA2, "Loop Voltage too Low". Text that does not parse, or
        /// exceeds FF, throws inside and becomes "Unknown Error", while a null string converts to 0
        /// and so maps to "OK".
        /// </summary>
        public static String MapToString(String deviceStatus)
        {
            // The byte value is transmitted as HEX in a string, so we need to convert it before mapping it.
            try
            {
                return MapToString(Convert.ToByte(deviceStatus, 16));
            }
            catch
            {
                return "Unknown Error";
            }            
        }

		private static void InitializeMappings()
		{
			if (m_Mappings != null)
				return;

			// Codes 0x21-0x2b and 0x41-0x4b carry the same texts, and some texts appear under two
			// codes, so the text alone does not identify the code.
			m_Mappings = new Dictionary<byte, string>
				 {
					 // Common status messages
					 { 0x00, "OK" },
					 { 0x01, "Analog output saturated" },
					 { 0x21, "Sensor Low Isolation" },
					 { 0x22, "RTD lead resistance out of range" },
					 { 0x23, "T/C loop resistance out of range" },
					 { 0x24, "Under range" },
					 { 0x25, "Over range" },
					 { 0x26, "Sensor short" },
					 { 0x27, "Sensor open" },
					 { 0x28, "Sensor short" },
					 { 0x29, "Sensor open" },
					 { 0x2a, "Sensor Invalid" },
					 { 0x2b, "Lin table invalid" },

					 // Common status messages
					 { 0x41, "Sensor Low Isolation" },
					 { 0x42, "RTD lead resistance out of range" },
					 { 0x43, "T/C loop resistance out of range" },
					 { 0x44, "Under range" },
					 { 0x45, "Over range" },
					 { 0x46, "Sensor short" },
					 { 0x47, "Sensor open" },
					 { 0x48, "Sensor short" },
					 { 0x49, "Sensor open" },
					 { 0x4a, "Sensor Invalid" },
					 { 0x4b, "Lin table invalid" },

					 // "Hardware errors 0xa2-0xa7
					 { 0xa2, "Loop Voltage too Low" },
					 { 0xa3, "Loop Voltage too High" },
					 { 0xa4, "Dac out of range" },
					 { 0xa5, "Dac feedback error" },
					 { 0xa6, "Loop resistance out of range" },
					 { 0xa7, "Dac acknowledge error" },

					 // Transmitter Errors
					 { 0xe2, "Ambient temperature below spec" },
					 { 0xe3, "Ambient temperature above spec" },
					 { 0xe4, "Cold Junction Hardware error" },
					 { 0xe5, "ADC Hardware error" },
					 { 0xe9, "RAM Hardware error" },
					 { 0xec, "CRC Error Parameter Area" },
					 { 0xed, "CRC Error Code Area" },
					 { 0xee, "Flash Hardware error" },
					 { 0xef, "Microcontroller Hardware error" },
			 };
		}
        
    }
}
