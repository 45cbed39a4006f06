/*
 * Describes one transmitter model: the sensor types it accepts with their filter-level lists, the
 * features it supports, and how its settings move to and from the device. Two transports are
 * handled: Bluetooth, where settings travel as one string of fields joined by
 * ConfigurationStringComponentSeparator and are parsed back by position, and NFC, where they are
 * copied into and out of the header, factory and user blocks of an NfcTransmitterConfiguration.
 * The Bluetooth writer and reader must agree on field order, and NFC keeps several values as
 * integer thousandths. Both formats carry the filter level as an index into FilterLevels, and
 * store error correction as reference and measured values rather than as the correction itself.
 */
using System;
using System.Linq;
using System.Globalization;
using MineTra.Data;
using MineTra.Utilities;

namespace MineTra.Transmitters
{
	/// <summary>
	/// Holds the sensor table and the conversion between its own properties and the Bluetooth and
	/// NFC configuration formats; the settings themselves are properties inherited from
	/// Transmitter, apart from the few declared below.
	/// </summary>
	public class TransmitterBase : Transmitter
	{
		/// <summary>
		/// Chains to the metadata constructor with null, so the sensor table, default sensor type
		/// and feature flags are set up exactly as when metadata is given.
		/// </summary>
		public TransmitterBase() : this(null)
		{
		}

		/// <summary>
		/// Builds the sensor table, then picks a default sensor type and filter level, then sets
		/// the feature flags and the two supported connection types.
		/// </summary>
		public TransmitterBase(TransmitterMetadata transmitterMetadata) : base(transmitterMetadata)
		{
			// IsWireResistanceConfigurable is set exactly on the entries whose NormalWiringPicture
			// ends in _2W. Those entries and the _3W ones use the two/three-wire filter list, and
			// the _4W entries use the four-wire list. Thermocouple entries and Lin_table use the
			// thermocouple list and are the only ones with a cold-junction option and an
			// alternative wiring picture. The PtX and Callendar Van Dusen entries come in three
			// variants each, all carrying their extra configurable flag.
			SensorTypes = new[]
			{
				new SensorType("RTD", "Pt 100 (a=0.003850)", 12, 2, 12, 102, SensorUnit.Kelvin, 1123.15, 73.15, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){IsWireResistanceConfigurable = true, NormalWiringPicture = "CR330_RTD_2W"},
				new SensorType("RTD", "Pt 100 (a=0.003850)", 13, 3, 12, 102, SensorUnit.Kelvin, 1123.15, 73.15, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RTD_3W"},
				new SensorType("RTD", "Pt 100 (a=0.003850)", 14, 4, 12, 102, SensorUnit.Kelvin, 1123.15, 73.15, 10, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RTD_4W"},
				new SensorType("RTD", "Pt 100 (a=0.003916)", 22, 2, 22, 108, SensorUnit.Kelvin, 1123.15, 73.15, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){IsWireResistanceConfigurable = true, NormalWiringPicture = "CR330_RTD_2W"},
				new SensorType("RTD", "Pt 100 (a=0.003916)", 23, 3, 22, 108, SensorUnit.Kelvin, 1123.15, 73.15, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RTD_3W"},
				new SensorType("RTD", "Pt 100 (a=0.003916)", 24, 4, 22, 108, SensorUnit.Kelvin, 1123.15, 73.15, 10, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RTD_4W"},
				new SensorType("RTD", "Ni 120 (a=0.006720)", 32, 2, 63, 120, SensorUnit.Kelvin, 523.15, 213.15, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){IsWireResistanceConfigurable = true, NormalWiringPicture = "CR330_RTD_2W"},
				new SensorType("RTD", "Ni 120 (a=0.006720)", 33, 3, 63, 120, SensorUnit.Kelvin, 523.15, 213.15, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RTD_3W"},
				new SensorType("RTD", "Ni 120 (a=0.006720)", 34, 4, 63, 120, SensorUnit.Kelvin, 523.15, 213.15, 10, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RTD_4W"},
				new SensorType("RTD", "Ni 100 (a=0.006180)", 42, 2, 72, 123, SensorUnit.Kelvin, 523.15, 213.15, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){IsWireResistanceConfigurable = true, NormalWiringPicture = "CR330_RTD_2W"},
				new SensorType("RTD", "Ni 100 (a=0.006180)", 43, 3, 72, 123, SensorUnit.Kelvin, 523.15, 213.15, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RTD_3W"},
				new SensorType("RTD", "Ni 100 (a=0.006180)", 44, 4, 72, 123, SensorUnit.Kelvin, 523.15, 213.15, 10, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RTD_4W"},
				new SensorType("RTD", "Ni 1000 (a=0.006180)", 52, 2, 74, 125, SensorUnit.Kelvin, 453.15, 223.15, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){IsWireResistanceConfigurable = true, NormalWiringPicture = "CR330_RTD_2W"},
				new SensorType("RTD", "Ni 1000 (a=0.006180)", 53, 3, 74, 125, SensorUnit.Kelvin, 453.15, 223.15, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RTD_3W"},
				new SensorType("RTD", "Ni 1000 (a=0.006180)", 54, 4, 74, 125, SensorUnit.Kelvin, 453.15, 223.15, 10, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RTD_4W"},
				new SensorType("RTD", "Pt X (a=0.003850)", 62, 2, 240, 240, SensorUnit.Kelvin, 1123.15, 73.15, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){IsWireResistanceConfigurable = true, IsPtXResistanceConfigurable = true, NormalWiringPicture = "CR330_RTD_2W"},
				new SensorType("RTD", "Pt X (a=0.003850)", 63, 3, 240, 240, SensorUnit.Kelvin, 1123.15, 73.15, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){IsPtXResistanceConfigurable = true, NormalWiringPicture = "CR330_RTD_3W"},
				new SensorType("RTD", "Pt X (a=0.003850)", 64, 4, 240, 240, SensorUnit.Kelvin, 1123.15, 73.15, 10, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex){IsPtXResistanceConfigurable = true, NormalWiringPicture = "CR330_RTD_4W"},
				new SensorType("RTD", "Cu 10 (a=0.004274)", 72, 2, 242, 242, SensorUnit.Kelvin, 473.15, 223.15, 83, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){IsWireResistanceConfigurable = true, NormalWiringPicture = "CR330_RTD_2W"},
				new SensorType("RTD", "Cu 10 (a=0.004274)", 73, 3, 242, 242, SensorUnit.Kelvin, 473.15, 223.15, 83, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RTD_3W"},
				new SensorType("RTD", "Cu 10 (a=0.004274)", 74, 4, 242, 242, SensorUnit.Kelvin, 473.15, 223.15, 83, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RTD_4W"},

				new SensorType("Other", "Resistance, 0-2kΩ", 2, 2, 1, 245, SensorUnit.Ohm, 2000, 0, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex) {IsWireResistanceConfigurable = true, NormalWiringPicture = "CR330_RES_2W"},
				new SensorType("Other", "Resistance, 0-4kΩ", 3, 3, 1, 245, SensorUnit.Ohm, 4000, 0, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RES_3W"},
				new SensorType("Other", "Resistance, 0-4kΩ", 4, 4, 1, 245, SensorUnit.Ohm, 4000, 0, 10, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RES_4W"},
				new SensorType("Other", "Resistance, 0-10kΩ", 202, 2, 244, 245, SensorUnit.Ohm, 10000, 0, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex) {IsWireResistanceConfigurable = true, NormalWiringPicture = "CR330_RES_2W"},
				new SensorType("Other", "Resistance, 0-10kΩ", 203, 3, 244, 245, SensorUnit.Ohm, 10000, 0, 10, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RES_3W"},
				new SensorType("Other", "Resistance, 0-10kΩ", 204, 4, 244, 245, SensorUnit.Ohm, 10000, 0, 10, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex){NormalWiringPicture = "CR330_RES_4W"},

				new SensorType("Other", "Potentiometer", 83, 3, 241, 241, SensorUnit.Percent, 100, 0, 10, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex) {NormalWiringPicture = "CR330_POT"},
				new SensorType("Other", "Millivolt, <= 100 mV", 129, 2, 129, 243, SensorUnit.MilliVolt, 100, -10, 2, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex) {NormalWiringPicture = "CR330_mV"},
				new SensorType("Other", "Volt, <= 1000 mV", 130, 2, 130, 244, SensorUnit.Volt, 1, -0.010, 0.020, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex) {NormalWiringPicture = "CR330_mV"},
				new SensorType("Other", "Callendar Van Dusen", 205, 2, 3, 241, SensorUnit.Kelvin, 1053.15, 73.15, 0, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){IsWireResistanceConfigurable = true, IsCallendarVanDusenConfigurable = true, NormalWiringPicture = "CR330_RTD_2W"},
				new SensorType("Other", "Callendar Van Dusen", 206, 3, 3, 241, SensorUnit.Kelvin, 1053.15, 73.15, 0, m_RtdTwoAndThreeWireFilterLevels, m_RtdTwoAndThreeWireDefaultFilterLevelIndex){IsCallendarVanDusenConfigurable = true, NormalWiringPicture = "CR330_RTD_3W"},
				new SensorType("Other", "Callendar Van Dusen", 207, 4, 3, 241, SensorUnit.Kelvin, 1053.15, 73.15, 0, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex){IsCallendarVanDusenConfigurable = true, NormalWiringPicture = "CR330_RTD_4W"},
				new SensorType("Other", "Lin_table, TC", 208, 2, 245, 1, SensorUnit.Kelvin, 3000, 0, 50, m_TcFilterLevels, m_TcDefaultFilterLevelIndex){IsColdJunctionTemperatureConfigurable = true, NormalWiringPicture = "CR330_TC", AlternativeWiringPicture = "CR330_TC_Ext_CJC"},
				new SensorType("Other", "Internal Temperature Sensor", 209, 2, 246, 0, SensorUnit.Kelvin, 358.15, 233.15, 1, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex),

				new SensorType("Other", "None", 251, 0, 251, 0, SensorUnit.None, 0, 0, 0, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex),
				new SensorType("Other", "Special", 200, 0, 253, 0, SensorUnit.None, 0, 0, 0, m_RtdFourWireFilterLevels, m_RtdFourWireDefaultFilterLevelIndex),

				new SensorType("Thermocouple", "T/C type B", 131, 2, 131, 128, SensorUnit.Kelvin, 2073.15, 673.15, 700, m_TcFilterLevels, m_TcDefaultFilterLevelIndex) {IsColdJunctionTemperatureConfigurable = true, NormalWiringPicture = "CR330_TC", AlternativeWiringPicture = "CR330_TC_Ext_CJC"},
				new SensorType("Thermocouple", "T/C type C", 132, 2, 132, -1, SensorUnit.Kelvin, 2588.15, 273.15, 200, m_TcFilterLevels, m_TcDefaultFilterLevelIndex){IsColdJunctionTemperatureConfigurable = true, NormalWiringPicture = "CR330_TC", AlternativeWiringPicture = "CR330_TC_Ext_CJC"},
				new SensorType("Thermocouple", "T/C type D", 133, 2, 133, -1, SensorUnit.Kelvin, 2588.15, 273.15, 200, m_TcFilterLevels, m_TcDefaultFilterLevelIndex){IsColdJunctionTemperatureConfigurable = true, NormalWiringPicture = "CR330_TC", AlternativeWiringPicture = "CR330_TC_Ext_CJC"},
				new SensorType("Thermocouple", "T/C type E", 134, 2, 134, 131, SensorUnit.Kelvin, 1273.15, 3.15, 50, m_TcFilterLevels, m_TcDefaultFilterLevelIndex){IsColdJunctionTemperatureConfigurable = true, NormalWiringPicture = "CR330_TC", AlternativeWiringPicture = "CR330_TC_Ext_CJC"},
				new SensorType("Thermocouple", "T/C type J", 136, 2, 136, 133, SensorUnit.Kelvin, 1473.15, 63.15, 50, m_TcFilterLevels, m_TcDefaultFilterLevelIndex){IsColdJunctionTemperatureConfigurable = true, NormalWiringPicture = "CR330_TC", AlternativeWiringPicture = "CR330_TC_Ext_CJC"},
				new SensorType("Thermocouple", "T/C type K", 137, 2, 137, 134, SensorUnit.Kelvin, 1573.15, 3.15, 50, m_TcFilterLevels, m_TcDefaultFilterLevelIndex){IsColdJunctionTemperatureConfigurable = true, NormalWiringPicture = "CR330_TC", AlternativeWiringPicture = "CR330_TC_Ext_CJC"},
				new SensorType("Thermocouple", "T/C type N", 138, 2, 138, 135, SensorUnit.Kelvin, 1573.15, 3.15, 100, m_TcFilterLevels, m_TcDefaultFilterLevelIndex){IsColdJunctionTemperatureConfigurable = true, NormalWiringPicture = "CR330_TC", AlternativeWiringPicture = "CR330_TC_Ext_CJC"},
				new SensorType("Thermocouple", "T/C type R", 139, 2, 139, 136, SensorUnit.Kelvin, 2023.15, 223.15, 300, m_TcFilterLevels, m_TcDefaultFilterLevelIndex){IsColdJunctionTemperatureConfigurable = true, NormalWiringPicture = "CR330_TC", AlternativeWiringPicture = "CR330_TC_Ext_CJC"},
				new SensorType("Thermocouple", "T/C type S", 140, 2, 140, 137, SensorUnit.Kelvin, 2023.15, 223.15, 200, m_TcFilterLevels, m_TcDefaultFilterLevelIndex){IsColdJunctionTemperatureConfigurable = true, NormalWiringPicture = "CR330_TC", AlternativeWiringPicture = "CR330_TC_Ext_CJC"},
				new SensorType("Thermocouple", "T/C type T", 141, 2, 141, 138, SensorUnit.Kelvin, 673.15, 3.15, 50, m_TcFilterLevels, m_TcDefaultFilterLevelIndex){IsColdJunctionTemperatureConfigurable = true, NormalWiringPicture = "CR330_TC", AlternativeWiringPicture = "CR330_TC_Ext_CJC"},
			};

			// First throws InvalidOperationException if no table entry has Type 13, so this
			// default must stay a value that the table above contains.
			SensorType = 13;
			// Taking the default filter level from the chosen entry keeps FilterLevel a member of
			// that entry's list, which the index lookups in the writers depend on.
			FilterLevel = SensorTypes.First(sensorType => sensorType.Type == SensorType).DefaultFilterLevel;

			// These flags only advertise capabilities to the rest of the program; HART fields are
			// still carried in both configuration formats regardless of IsHartSupported.
			IsMessageAndDescriptorSupported = true;
			IsCurrentLoopValueConfigurable = true;
			IsHartSupported = false;
			IsResetToDefaultSupported = true;
			IsPasswordSupported = true;
			IsSimulationSupported = true;
			IsLoopVoltageSupported = true;
			IsErrorCorrectionSupported = true;
			IsOperationHoursSupported = true;
			IsAmbientTemperatureSupported = true;

			// NFC and Bluetooth are the two transports whose read and write methods this class
			// implements.
			SupportedConnectionTypes = new[] { ConnectionType.Nfc, ConnectionType.Bluetooth };
		}

		/// <summary>
		/// Set only by the Bluetooth reader and the NFC user-block reader in this class, and
		/// written out again by GetBluetoothConfiguration.
		/// </summary>
		public bool IsTransmitterErrorEnabled { get; private set; }
		/// <summary>
		/// Whole number: the Bluetooth reader casts its parsed value to int, dropping any fraction.
		/// </summary>
		public int TransmitterError { get; private set; }

		/// <summary>
		/// Like the other private-set properties here, filled from Bluetooth field 40 or the NFC
		/// user block.
		/// </summary>
		public bool IsSpikeFilterEnabled { get; private set; }
		public int SpikeFilter { get; private set; }

		/// <summary>
		/// Sent as two hex digits over Bluetooth and cast to byte for NFC, so only values 0 to 255
		/// survive a round trip.
		/// </summary>
		public int ColdJunctionTemperatureOffset { get; private set; }

		public double TcLoopResistance { get; private set; }
		/// <summary>
		/// Always assigned together with WireResistance and given the same value by both readers.
		/// </summary>
		public double RtdLeadResistance { get; private set; }

		/// <summary>
		/// A null status is ignored and leaves the previous readings in place.
		/// </summary>
		public override void UpdateFromDeviceStatus(DeviceStatusData deviceStatus)
		{
			if (deviceStatus != null)
			{
				// A missing device temperature falls back to 273.15, which is 0 °C in Kelvin, and
				// a missing loop voltage falls back to 0.
				AmbientTemperatureCurrent = deviceStatus.DeviceTemperature ?? 273.15;
				LoopVoltage = deviceStatus.LoopVoltage ?? 0;
			}
		}

		/// <summary>
		/// Produces 46 fields in a fixed order. Field n of this string lines up with index n + 15
		/// of the string parsed by InitializeBluetoothConfiguration, which starts its settings at
		/// ConfigurationDate (index 16). Adding, removing or moving a field here shifts every later
		/// field for the reader.
		/// </summary>
		public override string GetBluetoothConfiguration()
		{
			// The first slot carries ConfigurationDate, matching the reader's index 16.
			var userConfigurationCounter = ConfigurationDate;
			var unit = HexConverter.Convert((byte)Unit, "X2");
			var sensorType = HexConverter.Convert(SensorType, "X2");
			// Sent as a constant, independent of the transmitter's properties, so that this slot
			// is still present and later fields keep their positions.
			var oldRtdLeadResistance = HexConverter.Convert(13, "X2");
			var cjcType = HexConverter.Convert((byte)ColdJunctionTemperatureType, "X2");
			// Factor 1000 is passed here and again when index 23 is parsed, so the two sides use
			// the same scale for this field.
			var fixedColdJunctionTemperature = HexConverter.Convert(FixedColdJunctionTemperature, "X8", 1000);
			var coldJunctionTemperatureOffset = HexConverter.Convert(ColdJunctionTemperatureOffset, "X2");
			// WireResistance is sent with factor 1000, matching the factor the reader uses at
			// index 21.
			var rtdLeadResistance = HexConverter.Convert(WireResistance, "X8", 1000);
			// Narrowing to float loses precision: 273.15 becomes the nearest float, about
			// 273.149994, and that is the value read back.
			var rangeUpper = HexConverter.ConvertSingle((float)RangeUpper);
			var rangeLower = HexConverter.ConvertSingle((float)RangeLower);
			var outputInverted = HexConverter.Convert(OutputInverted, "X2");
			// This constant is reused for every slot labelled normalOperation in the array below,
			// four in all.
			var normalOperation = HexConverter.Convert(0, "X2");
			// Four hex digits with factor 1000, mirrored by the factor 1000 on read indexes 27 and
			// 28.
			var spanHighCurrentLoopValue = HexConverter.Convert(SpanHighCurrentLoopValue, "X4", 1000);
			var spanLowCurrentLoopValue = HexConverter.Convert(SpanLowCurrentLoopValue, "X4", 1000);
			var isErrorCorrectionEnabled = HexConverter.Convert(IsErrorCorrectionEnabled ? 1 : 0, "X2");
			// The device stores reference values, so reference = measured + correction. Example:
			// measured upper 100 and correction 0.5 send 100.5, and the reader recovers 100.5 −
			// 100 = 0.5.
			var errorCorrectionReferenceUpper = HexConverter.ConvertSingle((float)(ErrorCorrectionMeasuredUpper + ErrorCorrectionUpper));
			var errorCorrectionReferenceLower = HexConverter.ConvertSingle((float)(ErrorCorrectionMeasuredLower + ErrorCorrectionLower));
			var errorCorrectionMeasuredUpper = HexConverter.ConvertSingle((float)ErrorCorrectionMeasuredUpper);
			var errorCorrectionMeasuredLower = HexConverter.ConvertSingle((float)ErrorCorrectionMeasuredLower);
			// UpScale is sent as code 1, any other setting as code 2. On read, code 1 becomes
			// UpScale, so the two directions must stay matched.
			var sensorShortCircuit = HexConverter.Convert(SensorShortCircuit == ErrorIndication.UpScale ? 1 : 2, "X2");
			var sensorShortCircuitValue = HexConverter.Convert(0, "X4");
			// Uses the same 1/2 coding as the short-circuit field above, and the reader decodes it
			// the same way.
			var sensorBreak = HexConverter.Convert(SensorBreak == ErrorIndication.UpScale ? 1 : 2, "X2");
			var sensorBreakValue = HexConverter.Convert(0, "X4");
			var isTransmitterErrorEnabled = HexConverter.Convert(IsTransmitterErrorEnabled ? 1 : 0, "X2");
			// Factor 1000 matches read index 35, whose result the reader then casts to int.
			var transmitterError = HexConverter.Convert(TransmitterError, "X4", 1000);
			// These three slots are sent as zero constants only to keep the positions of the
			// fields after them.
			var tcLoopResistance = HexConverter.Convert(0, "X2", 1000);
			var rtdLeadResistanceOld = HexConverter.Convert(0, "X4", 1000);
			var rtdExcitationCurrent = HexConverter.Convert(0, "X4", 1000);
			// Sent as the index into FilterLevels, in two decimal digits rather than hex, because
			// the reader uses int.Parse on it. Index 11 goes out as "11", not "0B". FilterLevel
			// must be one of the exact values in FilterLevels; the readers guarantee this by
			// assigning array elements.
			var filterLevel = Array.IndexOf(FilterLevels, FilterLevel).ToString("d2");
			var isSpikeFilterEnabled = HexConverter.Convert(IsSpikeFilterEnabled ? 1 : 0, "X2");
			var spikeFilter = HexConverter.Convert(SpikeFilter, "X4");
			// Factor 1000 matches the factor used on read index 50.
			var ptXResistance = HexConverter.Convert(PtXResistance, "X8", 1000);
			var ptXMeasuredResistance = HexConverter.Convert(0, "X2", 1000);
			var cvdA = HexConverter.ConvertSingle((float)CvdA);
			var cvdB = HexConverter.ConvertSingle((float)CvdB);
			var cvdC = HexConverter.ConvertSingle((float)CvdC);
			var cvdR0 = HexConverter.ConvertSingle((float)CvdR0);
			var hartFinalAssemblyNumber = HexConverter.Convert(HartFinalAssemblyNumber, "X8");
			// Sent as is, without padding; the reader also stores index 57 without trimming. It
			// must not contain the separator character, or every later field shifts.
			var hartLongTag = HartLongTag;

			const string productionDate = "19000101";

			var mainFirmwareVersion = HexConverter.Convert(32, "X2");
			// Fixed-current mode is coded 0 and anything else 1; the reader treats 0 as
			// fixed-current mode, so both directions agree.
			var hartSettings = HexConverter.Convert(IsHartFixedCurrentMode ? 0 : 1, "X2");
			var hartPollingAddress = HexConverter.Convert(HartPollingAddress, "X4");

			var configurationParameters = new[]
			{
				userConfigurationCounter,
				unit,
				normalOperation,
				sensorType,
				oldRtdLeadResistance,
				rtdLeadResistance,
				cjcType,
				fixedColdJunctionTemperature,
				coldJunctionTemperatureOffset,
				rangeUpper,
				rangeLower,
				spanHighCurrentLoopValue,
				spanLowCurrentLoopValue,
				outputInverted,
				sensorShortCircuit,
				sensorShortCircuitValue,
				sensorBreak,
				sensorBreakValue,
				isTransmitterErrorEnabled,
				transmitterError,
				tcLoopResistance,
				rtdLeadResistanceOld,
				rtdExcitationCurrent,
				filterLevel,
				isSpikeFilterEnabled,
				spikeFilter,
				normalOperation,
				isErrorCorrectionEnabled,
				errorCorrectionReferenceUpper,
				errorCorrectionMeasuredUpper,
				errorCorrectionReferenceLower,
				errorCorrectionMeasuredLower,
				normalOperation,
				normalOperation,
				ptXResistance,
				ptXMeasuredResistance,
				cvdA,
				cvdB,
				cvdC,
				cvdR0,
				hartFinalAssemblyNumber,
				hartLongTag,
				productionDate,
				mainFirmwareVersion,
				hartSettings,
				hartPollingAddress
			};

			// The reader splits on this same separator, so no field value may contain it.
			return String.Join(ConfigurationStringComponentSeparator.ToString(), configurationParameters);
		}

		/// <summary>
		/// Builds the identity string of tag, message, descriptor, user sign and date, each passed
		/// through AddPaddingIfNeeded with its own width. The Bluetooth reader trims tag, message,
		/// descriptor and user sign, so padding does not come back into the properties.
		/// </summary>
		public override string GetBluetoothIdentityConfiguration()
		{
			var tag = AddPaddingIfNeeded(Tag, 8);
			var message = AddPaddingIfNeeded(Message, 32);
			var descriptor = AddPaddingIfNeeded(Descriptor, 16);
			var userSign = AddPaddingIfNeeded(UserSign, 8);
			// The date is the current UTC time formatted with DateFormat, not the stored
			// ConfigurationDate. InvariantCulture keeps the digits and calendar the same whatever
			// the phone's locale.
			var configurationDate = AddPaddingIfNeeded(DateTime.UtcNow.ToString(DateFormat, CultureInfo.InvariantCulture), 8);

			var configurationParameters = new[]
			{
				tag,
				message,
				descriptor,
				userSign,
				configurationDate
			};

			return String.Join(ConfigurationStringComponentSeparator.ToString(), configurationParameters);
		}

		/// <summary>
		/// Fills the header's manufacturer id and the user block from this object; no factory
		/// fields are set here.
		/// </summary>
		public override INfcTransmitterConfiguration GetNfcConfigurationForWrite()
		{
			var configuration = new NfcTransmitterConfiguration();

			WriteNfcConfigurationHeader(configuration);
			WriteNfcConfigurationUser(configuration);

			return configuration;
		}

		/// <summary>
		/// Uses only indexes 5 to 9 of the split string, so fewer than ten parts throws
		/// IndexOutOfRangeException. A null deviceInfo throws NullReferenceException.
		/// </summary>
		public override void InitializeDeviceInfo(string deviceInfo)
		{
			var deviceInfoParameters = deviceInfo.Split(ConfigurationStringComponentSeparator);

			Metadata.ProductId = deviceInfoParameters[5].Trim();
			HardwareVersion = deviceInfoParameters[6].Trim();
			SerialNumber = deviceInfoParameters[7].Trim();
			PoNumber = deviceInfoParameters[8].Trim();
			FirmwareVersion = deviceInfoParameters[9].Trim();
		}

		public override void InitializeBluetoothConfiguration(string configuration)
		{
			// Layout by index: 0 to 5 product data, 6 to 11 counters and limits, 12 to 16 identity
			// strings, and 17 to 61 settings in the order GetBluetoothConfiguration writes them.
			var configurationParameters = configuration.Split(ConfigurationStringComponentSeparator);

			// A string with fewer than 62 parts is ignored silently and leaves every property
			// unchanged. Longer strings are accepted, and the extra parts are not read.
			if (configurationParameters.Length < 62)return;

			// The product id is taken untrimmed, unlike the other product fields, and copied to
			// both Metadata.ProductId and ProductId.
			Metadata.ProductId = configurationParameters[0];
			ProductId = Metadata.ProductId;
			HardwareVersion = configurationParameters[1].Trim();
			SerialNumber = configurationParameters[2].Trim();
			PoNumber = configurationParameters[3].Trim();
			FirmwareVersion = configurationParameters[4].Trim();

			var dateOfManufacture = configurationParameters[5].Trim();
			// These casts keep only the low bits of the parsed value; a value too large for uint,
			// long or byte is not rejected.
			HartSerialNumber = (uint)HexConverter.Convert(configurationParameters[6]);
			OperationalHours = (long)HexConverter.Convert(configurationParameters[7]);
			AmbientTemperatureMin = (long)HexConverter.Convert(configurationParameters[8]);
			AmbientTemperatureMax = (long)HexConverter.Convert(configurationParameters[9]);
			LoopVoltageMax = (byte)HexConverter.Convert(configurationParameters[10]);
			ConfigurationCounter = (long)HexConverter.Convert(configurationParameters[11]);

			// Trimming strips the padding that GetBluetoothIdentityConfiguration added.
			Tag = configurationParameters[12].Trim();
			Message = configurationParameters[13].Trim();
			Descriptor = configurationParameters[14].Trim();
			UserSign = configurationParameters[15].Trim();
			ConfigurationDate = configurationParameters[16];
			// The unit is one hex byte cast directly to TemperatureUnit, so the device's codes
			// must match that enum's values.
			Unit = (TemperatureUnit)(byte)HexConverter.Convert(configurationParameters[17]);
			var normalOperation = HexConverter.Convert(configurationParameters[18], 1000);
			SensorType = (byte)HexConverter.Convert(configurationParameters[19]);
			var oldRtdLeadResistance = HexConverter.Convert(configurationParameters[20]);
			// RtdLeadResistance is kept equal to WireResistance here and in the NFC reader.
			WireResistance = HexConverter.Convert(configurationParameters[21], 1000);
			RtdLeadResistance = WireResistance;
			ColdJunctionTemperatureType = (ColdJunctionTemperatureType)(byte)HexConverter.Convert(configurationParameters[22]);
			FixedColdJunctionTemperature = HexConverter.Convert(configurationParameters[23], 1000);
			ColdJunctionTemperatureOffset = (int)HexConverter.Convert(configurationParameters[24]);
			RangeUpper = HexConverter.ConvertSingle(configurationParameters[25]);
			RangeLower = HexConverter.ConvertSingle(configurationParameters[26]);
			SpanHighCurrentLoopValue = HexConverter.Convert(configurationParameters[27], 1000);
			SpanLowCurrentLoopValue = HexConverter.Convert(configurationParameters[28], 1000);
			OutputInverted = (byte)HexConverter.Convert(configurationParameters[29]);
			var sensorShortCircuitMode = (byte)HexConverter.Convert(configurationParameters[30]);
			// Any code other than 1 becomes DownScale, including codes the writer never sends.
			SensorShortCircuit = sensorShortCircuitMode == 1 ? ErrorIndication.UpScale : ErrorIndication.DownScale;
			var sensorShortCircuitValue = HexConverter.Convert(configurationParameters[31]);
			var sensorBreakMode = (byte)HexConverter.Convert(configurationParameters[32]);
			SensorBreak = sensorBreakMode == 1 ? ErrorIndication.UpScale : ErrorIndication.DownScale;
			var sensorBreakValue = HexConverter.Convert(configurationParameters[33]);
			// Only exactly 1 counts as enabled; 0 or any other value disables it. The same applies
			// to the spike-filter and error-correction flags below.
			IsTransmitterErrorEnabled = HexConverter.Convert(configurationParameters[34]) == 1;
			TransmitterError = (int)HexConverter.Convert(configurationParameters[35], 1000);
			var tcLoopResistance = HexConverter.Convert(configurationParameters[36], 1000);
			var oldRtdLeadResistance2 = HexConverter.Convert(configurationParameters[37], 1000);
			var oldRtdExcitationCurrent = HexConverter.Convert(configurationParameters[38], 1000);
			// Parsed as decimal to match the "d2" formatting on write. A non-numeric field throws
			// FormatException, and an index outside FilterLevels throws IndexOutOfRangeException.
			// In either case every property set above this line keeps its new value.
			FilterLevel = FilterLevels[int.Parse(configurationParameters[39])];
			IsSpikeFilterEnabled = HexConverter.Convert(configurationParameters[40]) == 1;
			SpikeFilter = (int)HexConverter.Convert(configurationParameters[41]);
			var normalOperation2 = HexConverter.Convert(configurationParameters[42], 1000);
			IsErrorCorrectionEnabled = HexConverter.Convert(configurationParameters[43]) == 1;
			var errorCorrectionReferenceUpper = HexConverter.ConvertSingle(configurationParameters[44]);
			ErrorCorrectionMeasuredUpper = HexConverter.ConvertSingle(configurationParameters[45]);
			// Recovers the correction from the stored pair; for example, reference 100.5 and
			// measured 100 give 0.5.
			ErrorCorrectionUpper = errorCorrectionReferenceUpper - ErrorCorrectionMeasuredUpper;
			var errorCorrectionReferenceLower = HexConverter.ConvertSingle(configurationParameters[46]);
			ErrorCorrectionMeasuredLower = HexConverter.ConvertSingle(configurationParameters[47]);
			ErrorCorrectionLower = errorCorrectionReferenceLower - ErrorCorrectionMeasuredLower;
			var normalOperation3 = HexConverter.Convert(configurationParameters[48]);
			var normalOperation4 = HexConverter.Convert(configurationParameters[49]);
			PtXResistance = HexConverter.Convert(configurationParameters[50], 1000);
			var ptxMeasuredResistance = HexConverter.Convert(configurationParameters[51]);
			CvdA = HexConverter.ConvertSingle(configurationParameters[52]);
			CvdB = HexConverter.ConvertSingle(configurationParameters[53]);
			CvdC = HexConverter.ConvertSingle(configurationParameters[54]);
			CvdR0 = HexConverter.ConvertSingle(configurationParameters[55]);
			HartFinalAssemblyNumber = (uint)HexConverter.Convert(configurationParameters[56]);
			HartLongTag = configurationParameters[57];

			var mainFirmware = configurationParameters[58];
			var overflowCounterAndOperationalHours = HexConverter.Convert(configurationParameters[59], 1000);
			// 0 means fixed-current mode, the inverse of the coding used when writing.
			IsHartFixedCurrentMode = HexConverter.Convert(configurationParameters[60]) == 0;
			HartPollingAddress = (byte)HexConverter.Convert(configurationParameters[61]);
		}

		public override void InitializeNfcConfiguration(INfcTransmitterConfiguration configuration)
		{
			// A configuration of any other type gives null here, and the header read then throws
			// NullReferenceException.
			var transmitterConfiguration = configuration as NfcTransmitterConfiguration;

			// The header is checked first, so a tag from another manufacturer is rejected before
			// any property changes, and the factory check before the user fields are read.
			ReadNfcConfigurationHeader(transmitterConfiguration);
			ReadNfcConfigurationFactory(transmitterConfiguration);
			ReadNfcConfigurationUser(transmitterConfiguration);

			// Same fallbacks as UpdateFromDeviceStatus: 273.15 K for a missing temperature and 0
			// for a missing loop voltage.
			AmbientTemperatureCurrent = transmitterConfiguration.Temperature ?? 273.15;
			LoopVoltage = transmitterConfiguration.LoopVoltage ?? 0;
		}

		/// <summary>
		/// Collects label and value pairs that describe the current settings for a printed or
		/// displayed protocol, stamped with today's local date.
		/// </summary>
		public override ConfigurationProtocol ConfigurationProtocol()
		{
			var fields = new System.Collections.Generic.List<ConfigurationProtocolField>();
			fields.Add(new ConfigurationProtocolField("Transmitter", Metadata.Name));
			fields.Add(new ConfigurationProtocolField("Tag", Tag));
			fields.Add(new ConfigurationProtocolField("Descriptor", Descriptor));
			fields.Add(new ConfigurationProtocolField("Message", Message));

			// FirstOrDefault returns null when SensorType is not in the table, and the next line
			// then throws NullReferenceException.
			var sensorType = SensorTypes.FirstOrDefault(candidate => candidate.Type == SensorType);
			fields.Add(new ConfigurationProtocolField("Sensors", sensorType.Name));
			// Range values are converted to the selected Unit and shown with one decimal, using
			// the current culture's decimal separator.
			fields.Add(new ConfigurationProtocolField("Lower range value", $"{sensorType.ConvertToUnit(RangeLower, Unit):N1} {sensorType.UnitDisplayName(Unit)}"));
			fields.Add(new ConfigurationProtocolField("Upper range value", $"{sensorType.ConvertToUnit(RangeUpper, Unit):N1} {sensorType.UnitDisplayName(Unit)}"));
			fields.Add(new ConfigurationProtocolField("Connection", $"{sensorType.Wires} wire"));
			// The mA wording depends only on UpScale versus everything else, matching how both
			// configuration formats code these settings.
			fields.Add(new ConfigurationProtocolField("Sensor break", SensorBreak == ErrorIndication.UpScale ? "Up scale (>= 21 mA)" : "Down scale (<= 3,6 mA)"));
			fields.Add(new ConfigurationProtocolField("Sensor short", SensorShortCircuit == ErrorIndication.UpScale ? "Up scale (>= 21 mA)" : "Down scale (<= 3,6 mA)"));
			fields.Add(new ConfigurationProtocolField("Serial number", SerialNumber));
			fields.Add(new ConfigurationProtocolField("Configuration Counter", $"{ConfigurationCounter}"));
			fields.Add(new ConfigurationProtocolField("Operational Hours", $"{OperationalHours}"));
			fields.Add(new ConfigurationProtocolField("Signature", UserSign));
			fields.Add(new ConfigurationProtocolField("Configuration Date", ConfigurationDate));

			return new ConfigurationProtocol("Protocol", DateTime.Now.ToString("yyyy-MM-dd"), fields.ToArray());
		}

		private void ReadNfcConfigurationHeader(NfcTransmitterConfiguration configuration)
		{
			// The manufacturer check runs before any assignment, so a rejected tag leaves this
			// object unchanged.
			if (configuration.Header.ManufactureId != Metadata.ManufactureId)
				throw new InvalidOperationException("Wrong transmitter");

			OperationalHours = configuration.Header.OperationalHours;
			AmbientTemperatureMax = configuration.Header.AmbientTemperatureMax;
			AmbientTemperatureMin = configuration.Header.AmbientTemperatureMin;
			LoopVoltageMax = configuration.Header.LoopVoltageMax;
		}

		private void ReadNfcConfigurationUser(NfcTransmitterConfiguration configuration)
		{
			Tag = configuration.User.Tag;
			Message = configuration.User.Message;
			Descriptor = configuration.User.Descriptor;
			UserSign = configuration.User.UserSign;
			ConfigurationDate = configuration.User.ConfigurationDate;
			// Unlike the Bluetooth path, NFC takes the configuration counter from the user block
			// rather than from the device counters.
			ConfigurationCounter = configuration.User.ConfigCounter;

			Unit = configuration.User.Unit;

			SensorType = configuration.User.SensorType;

			// The user block stores thousandths, so 1500 becomes 1.5; dividing by 1000.0 rather
			// than 1000 keeps the fraction.
			WireResistance = configuration.User.WireResistance / 1000.0;
			RtdLeadResistance = WireResistance;
			ColdJunctionTemperatureType = configuration.User.ColdJunctionTemperatureType;
			FixedColdJunctionTemperature = configuration.User.FixedColdJunctionTemperature / 1000.0;
			ColdJunctionTemperatureOffset = configuration.User.ColdJunctionTemperatureOffset;
			RangeUpper = configuration.User.RangeUpper;
			RangeLower = configuration.User.RangeLower;
			SpanHighCurrentLoopValue = configuration.User.SpanHighCurrentLoopValue / 1000.0;
			SpanLowCurrentLoopValue = configuration.User.SpanLowCurrentLoopValue / 1000.0;
			OutputInverted = configuration.User.OutputInverted;

			// NFC carries no enable flags for these indications, so reading always switches both
			// on.
			IsSensorShortCircuitEnabled = true;
			SensorShortCircuit = configuration.User.SensorShortCircuit;
			IsSensorBreakEnabled = true;
			SensorBreak = configuration.User.SensorBreak;
			IsTransmitterErrorEnabled = configuration.User.IsTransmitterErrorEnabled;
			TransmitterError = configuration.User.TransmitterError / 1000;

			CvdA = configuration.User.CvdA;
			CvdB = configuration.User.CvdB;
			CvdC = configuration.User.CvdC;
			CvdR0 = configuration.User.CvdR0;

			// Throws IndexOutOfRangeException if the stored index lies beyond FilterLevels.
			// Storing the array element keeps FilterLevel an exact member, which the writers rely
			// on.
			FilterLevel = FilterLevels[configuration.User.FilterLevelIndex];
			IsSpikeFilterEnabled = configuration.User.IsSpikeFilterEnabled;
			SpikeFilter = configuration.User.SpikeFilter;

			IsErrorCorrectionEnabled = configuration.User.IsErrorCorrectionEnabled;
			// Corrections are derived as reference − measured, the inverse of the sums that
			// WriteNfcConfigurationUser stores.
			ErrorCorrectionUpper = configuration.User.ErrorCorrectionReferenceUpper - configuration.User.ErrorCorrectionMeasuredUpper;
			ErrorCorrectionLower = configuration.User.ErrorCorrectionReferenceLower - configuration.User.ErrorCorrectionMeasuredLower;
			ErrorCorrectionMeasuredLower = configuration.User.ErrorCorrectionMeasuredLower;
			ErrorCorrectionMeasuredUpper = configuration.User.ErrorCorrectionMeasuredUpper;

			PtXResistance = configuration.User.PtXResistance / 1000.0;

			HartFinalAssemblyNumber = configuration.User.HartFinalAssemblyNumber;
			HartLongTag = configuration.User.HartLongTag;
			IsHartFixedCurrentMode = configuration.User.IsHartFixedCurrentMode;
			HartPollingAddress = configuration.User.HartPollingAddress;
		}

		/// <summary>
		/// Copies product, order, hardware, serial and firmware identifiers only after Metadata
		/// accepts the product id.
		/// </summary>
		private void ReadNfcConfigurationFactory(NfcTransmitterConfiguration configuration)
		{
			// Throws when the product id is not compatible. The header fields have already been
			// applied by then.
			if (!Metadata.IsCompatibleProductId(configuration.Factory.ProductId))
				throw new InvalidOperationException("Incompatible Product!");

			ProductId = configuration.Factory.ProductId;
			PoNumber = configuration.Factory.PoNumber;
			HardwareVersion = configuration.Factory.HardwareVersion;
			SerialNumber = configuration.Factory.SerialNumber;
			HartSerialNumber = configuration.Factory.HartSerialNumber;
			FirmwareVersion = configuration.Factory.FirmwareVersion;
		}

		private void WriteNfcConfigurationHeader(NfcTransmitterConfiguration configuration)
		{
			// Writing the manufacturer id lets ReadNfcConfigurationHeader accept this data when it
			// is read back.
			configuration.Header.ManufactureId = Metadata.ManufactureId;
		}

		private void WriteNfcConfigurationUser(NfcTransmitterConfiguration configuration)
		{
			configuration.User.Tag = Tag;
			configuration.User.Message = Message;
			configuration.User.Descriptor = Descriptor;
			configuration.User.UserSign = UserSign;
			// As in the Bluetooth identity string, the date written is the current UTC time and
			// not the stored ConfigurationDate.
			configuration.User.ConfigurationDate = DateTime.UtcNow.ToString(DateFormat, CultureInfo.InvariantCulture);

			configuration.User.Unit = Unit;

			configuration.User.SensorType = SensorType;

			// Scaling by 1000 and casting truncates toward zero: 1.2345 Ω becomes 1234, which
			// reads back as 1.234. Negative values do not fit the unsigned field.
			configuration.User.WireResistance = (uint)(WireResistance * 1000);
			configuration.User.ColdJunctionTemperatureType = ColdJunctionTemperatureType;
			configuration.User.FixedColdJunctionTemperature = (int)(FixedColdJunctionTemperature * 1000);
			configuration.User.ColdJunctionTemperatureOffset = (byte)ColdJunctionTemperatureOffset;
			configuration.User.RangeUpper = (float)RangeUpper;
			configuration.User.RangeLower = (float)RangeLower;
			// The value times 1000 must fit a ushort, so spans must stay below 65.536; for
			// example, 20.5 is stored as 20500.
			configuration.User.SpanHighCurrentLoopValue = (ushort)(SpanHighCurrentLoopValue * 1000);
			configuration.User.SpanLowCurrentLoopValue = (ushort)(SpanLowCurrentLoopValue * 1000);
			configuration.User.OutputInverted = OutputInverted;

			configuration.User.SensorShortCircuit = SensorShortCircuit;
			configuration.User.SensorBreak = SensorBreak;

			configuration.User.CvdA = (float)CvdA;
			configuration.User.CvdB = (float)CvdB;
			configuration.User.CvdC = (float)CvdC;
			configuration.User.CvdR0 = (float)CvdR0;

			// Stored as a byte index into FilterLevels, which the reader maps back to the array
			// element.
			configuration.User.FilterLevelIndex = (byte)Array.IndexOf(FilterLevels, FilterLevel);
			configuration.User.IsErrorCorrectionEnabled = IsErrorCorrectionEnabled;
			configuration.User.ErrorCorrectionMeasuredLower = (float)ErrorCorrectionMeasuredLower;
			configuration.User.ErrorCorrectionMeasuredUpper = (float)ErrorCorrectionMeasuredUpper;
			// The device keeps reference = measured + correction; for example, measured 100 and
			// correction 0.5 store 100.5.
			configuration.User.ErrorCorrectionReferenceUpper = (float)(ErrorCorrectionMeasuredUpper + ErrorCorrectionUpper);
			configuration.User.ErrorCorrectionReferenceLower = (float)(ErrorCorrectionMeasuredLower + ErrorCorrectionLower);

			// Truncated to whole thousandths, as with WireResistance.
			configuration.User.PtXResistance = (uint)(PtXResistance * 1000);

			configuration.User.HartFinalAssemblyNumber = HartFinalAssemblyNumber;
			configuration.User.HartLongTag = HartLongTag;
			configuration.User.IsHartFixedCurrentMode = IsHartFixedCurrentMode;
			configuration.User.HartPollingAddress = HartPollingAddress;
		}

		/// <summary>
		/// Seventeen ascending filter levels used by four-wire and most non-RTD entries. Static
		/// initializers run before any instance constructor, so the constructor can reference these
		/// arrays although they are declared later.
		/// </summary>
		protected static readonly double[] m_RtdFourWireFilterLevels = { 0.68, 1.5, 1.9, 3.1, 4, 6.1, 8, 12, 16, 25, 33, 50, 65, 100, 130, 201, 261 };
		/// <summary>
		/// Index 2 selects 1.9 as the default level for entries that use the four-wire list.
		/// </summary>
		protected static readonly int m_RtdFourWireDefaultFilterLevelIndex = 2;

		/// <summary>
		/// Seventeen levels shared by the two-wire and three-wire entries; default index 4 selects
		/// 1.4.
		/// </summary>
		protected static readonly double[] m_RtdTwoAndThreeWireFilterLevels = { 0.17, 0.54, 0.7, 1.1, 1.4, 2.2, 2.8, 4.3, 5.6, 8.7, 11, 17, 23, 35, 45, 70, 90 };
		protected static readonly int m_RtdTwoAndThreeWireDefaultFilterLevelIndex = 4;

		/// <summary>
		/// Seventeen levels for thermocouple entries and Lin_table; default index 2 selects 1.6.
		/// </summary>
		protected static readonly double[] m_TcFilterLevels = { 0.24, 1.3, 1.6, 2.6, 3.3, 5.2, 6.8, 10, 14, 21, 27, 42, 54, 83, 109, 166, 217 };
		protected static readonly int m_TcDefaultFilterLevelIndex = 2;
	}
}
