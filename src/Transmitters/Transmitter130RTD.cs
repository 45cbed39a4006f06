/*
 * Defines an RTD transmitter model whose constructor fills in a fixed table of six sensor entries,
 * a default entry and feature flags. The two loading constructors first chain to the metadata
 * constructor so these defaults exist. They then pass the device info and configuration strings,
 * or an NFC configuration, to base-class initializers. The default sensor entry's filter values
 * come from one of two static arrays, chosen per entry.
 */
namespace MineTra.Transmitters
{
	using MineTra.Utilities;
	using System;
	using System.Linq;

    ////////////////////////////////////////////////////////////////////////////////////////////////////

    public class Transmitter130RTD : TransmitterBase
    {
        public Transmitter130RTD() : this(null)
        {
        }

        public Transmitter130RTD(TransmitterMetadata transmitterMetadata) : base(transmitterMetadata)
        {
            // The CR330 RTD transmitters have different cal tables depending on wiring. Technically, they could
            // have the same values (for 2 and 3 wire configurations), but the filter levels are a problem.

            this.SensorTypes = new SensorType[] {
                new SensorType("RTD", "Pt 100 (a=0.003850)", 12, 2, 12, 102, SensorUnit.Kelvin, 1123.15, 73.15, 20.0, m_APQ130RtdTwoAndThreeWireFilterLevels, m_APQ130RtdTwoAndThreeWireDefaultFilterLevelIndex) { IsWireResistanceConfigurable = true, NormalWiringPicture = "CR130_RTD_2W" },
                new SensorType("RTD", "Pt 100 (a=0.003850)", 13, 3, 12, 102, SensorUnit.Kelvin, 1123.15, 73.15, 20.0, m_APQ130RtdTwoAndThreeWireFilterLevels, m_APQ130RtdTwoAndThreeWireDefaultFilterLevelIndex) { NormalWiringPicture = "CR330_RTD_3W" },
                new SensorType("RTD", "Pt 100 (a=0.003850)", 14, 4, 12, 102, SensorUnit.Kelvin, 1123.15, 73.15, 20.0, m_APQ130RtdFourWireFilterLevels, m_APQ130RtdFourWireDefaultFilterLevelIndex) { NormalWiringPicture = "CR330_RTD_4W" },
                new SensorType("RTD", "Pt 1000 (a=0.003850)", 62, 2, 240, 240, SensorUnit.Kelvin, 1123.15, 73.15, 20.0, m_APQ130RtdTwoAndThreeWireFilterLevels, m_APQ130RtdTwoAndThreeWireDefaultFilterLevelIndex) { IsWireResistanceConfigurable = true, NormalWiringPicture = "CR130_RTD_2W" },
                new SensorType("RTD", "Pt 1000 (a=0.003850)", 63, 3, 240, 240, SensorUnit.Kelvin, 1123.15, 73.15, 20.0, m_APQ130RtdTwoAndThreeWireFilterLevels, m_APQ130RtdTwoAndThreeWireDefaultFilterLevelIndex) { NormalWiringPicture = "CR330_RTD_3W" },
                new SensorType("RTD", "Pt 1000 (a=0.003850)", 64, 4, 240, 240, SensorUnit.Kelvin, 1123.15, 73.15, 20.0, m_APQ130RtdFourWireFilterLevels, m_APQ130RtdFourWireDefaultFilterLevelIndex) { NormalWiringPicture = "CR330_RTD_4W" }
            };

            // Selects the entry whose Type is 13 as the default. The two lookups below find it
            // with First, which throws InvalidOperationException when no entry matches, so this
            // value must stay in step with the table.
            this.SensorType = 13;
            // Level and level list both come from the chosen entry. Entries built with the
            // two/three-wire arrays get the thirteen-step list, and four-wire entries get the
            // ten-step list.
            this.FilterLevel = this.SensorTypes.First((sensorType) => sensorType.Type == this.SensorType).DefaultFilterLevel;
            this.FilterLevels = this.SensorTypes.First((sensorType) => sensorType.Type == this.SensorType).FilterLevels;

            this.PtXResistance = 1000.0;
            this.IsAmbientTemperatureSupported = false;
            this.IsOperationHoursSupported = false;
            this.IsErrorCorrectionSupported = false;
            this.IsLoopVoltageSupported = false;
            this.IsHartSupported = false;
            this.IsCurrentLoopValueConfigurable = false;
            this.SupportedConnectionTypes = new ConnectionType[] { Utilities.ConnectionType.Nfc };
        }

        /// <summary>
        /// Defaults are set first by the chained constructor. Device info is then applied before
        /// the configuration string, so either call may overwrite them.
        /// </summary>
        public Transmitter130RTD(string deviceInfo, string configuration, TransmitterMetadata transmitterMetadata) : this(transmitterMetadata)
        {
            this.InitializeDeviceInfo(deviceInfo);
            this.InitializeBluetoothConfiguration(configuration);
        }

        public Transmitter130RTD(INfcTransmitterConfiguration configuration, TransmitterMetadata transmitterMetadata) : this(transmitterMetadata)
        {
            this.InitializeNfcConfiguration(configuration);
            // Reassigned after InitializeNfcConfiguration, so the value in effect afterwards is
            // 1000.0 whatever that call set.
            this.PtXResistance = 1000.0;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////

        protected static readonly double[] m_APQ130RtdFourWireFilterLevels = new double[] { 0.68, 1.5, 1.9, 3.1, 4.0, 6.1, 8.0, 12.0, 16.0, 25.0 };

        /// <summary>
        /// Index into the ten-entry four-wire array above; it must stay below 10.
        /// </summary>
        protected static readonly int m_APQ130RtdFourWireDefaultFilterLevelIndex = 2;

        protected static readonly double[] m_APQ130RtdTwoAndThreeWireFilterLevels = new double[] { 0.17, 0.54, 0.7, 1.1, 1.4, 2.2, 2.8, 4.3, 5.6, 8.7, 11.0, 17.0, 23.0 };

        /// <summary>
        /// Index 4 into the thirteen-entry array above; it must stay below 13.
        /// </summary>
        protected static readonly int m_APQ130RtdTwoAndThreeWireDefaultFilterLevelIndex = 4;
    }
}
