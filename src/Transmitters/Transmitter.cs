/*
 * Abstract base model of a transmitter's configuration and status, built on a view-model base
 * whose SetProperty stores most property values. The constructors fill the settings with defaults.
 * Only subclasses can set the capability flags, SensorTypes and FilterLevels, and they supply the
 * abstract hooks that load device info, Bluetooth or NFC configuration and device status and that
 * build the NFC data to write back. Identity, status and capability members are marked JsonIgnore,
 * so JSON serialization keeps the editable settings. The SensorType setter ties the chosen sensor
 * to its filter table and keeps FilterLevel at the same table position across a change.
 */
using Minetra.Util.Shared;
using MineTra.Data;
using MineTra.ViewModels;
using System;
using System.Globalization;
using System.Linq;
using MineTra.Utilities;
using Newtonsoft.Json;

namespace MineTra.Transmitters
{
    public abstract class Transmitter : NotifyPropertyChangedViewModelBase
    {
        /// <summary>
        /// These caps are passed to Truncate in the Tag, UserSign, Message and Descriptor setters,
        /// and whatever Truncate keeps is what the property later returns.
        /// </summary>
        private const int MaxTagLength = 8;
        private const int MaxDescriptorLength = 16;
        private const int MaxMessageLength = 32;
        private const int MaxUserSignLength = 8;

        /// <summary>
        /// Digits only: four for the year and two each for month and day, with no separators.
        /// </summary>
        public const string DateFormat = "yyyyMMdd";

        /// <summary>
        /// Backing fields for the SetProperty-based properties. String fields the constructor does
        /// not set, such as Tag and Descriptor, start null.
        /// </summary>
        string m_ConfigurationDate;
        string m_UserSign;
        string m_Tag;
        string m_Message;
        string m_Descriptor;
        string m_ProductId;
        string m_Firmware;
        string m_PoNumber;
        string m_SerialNumber;
        string m_HardwareVersion;
        double m_AmbientTemperatureMax;
        double m_AmbientTemperatureMin;
        double m_AmbientTemperatureCurrent;
        double m_LoopVoltage;
        double m_LoopVoltageMax;
        long m_OperationalHours;
        long m_ConfigurationCounter;
        bool m_IsErrorCorrectionEnabled;
        double m_ErrorCorrectionUpper;
        double m_ErrorCorrectionLower;
        double m_ErrorCorrectionMeasuredUpper;
        double m_ErrorCorrectionMeasuredLower;
        ErrorIndication m_SensorShortCircuit;
        ErrorIndication m_SensorBreak;
        bool m_IsSensorShortCircuitEnabled;
        bool m_IsSensorShortCircuitSupported;
        bool m_IsSensorBreakEnabled;
        bool m_IsSensorBreakSupported;
        double m_RangeUpper;
        double m_RangeLower;
        double m_CvdA;
        double m_CvdB;
        double m_CvdC;
        double m_CvdR0;
        byte m_SensorType;
        double m_FilterLevel;
        uint m_HartFinalAssemblyNumber;
        bool m_IsHartFixedCurrentMode;
        uint m_HartSerialNumber;
        string m_HartLongTag;
        ushort m_HartPollingAddress;
        double m_SpanLowCurrentLoopValue;
        double m_SpanHighCurrentLoopValue;
        byte m_OutputInverted;

        /// <summary>
        /// Subclass hooks: device info and Bluetooth configuration arrive as strings, and NFC data
        /// as an INfcTransmitterConfiguration. Transmitter530 calls the Initialize hooks from its
        /// constructors after all defaults are set.
        /// </summary>
        public abstract void UpdateFromDeviceStatus(DeviceStatusData deviceStatus);

        public abstract void InitializeDeviceInfo(string deviceInfo);

        public abstract void InitializeBluetoothConfiguration(string configuration);

        public abstract void InitializeNfcConfiguration(INfcTransmitterConfiguration configuration);

        public abstract ConfigurationProtocol ConfigurationProtocol();

        public abstract INfcTransmitterConfiguration GetNfcConfigurationForWrite();

        // Separates the fields of the Bluetooth configuration and device info strings (RS, 0x1E).
        public const char ConfigurationStringComponentSeparator = (char)0x1E;

        //------------------------------------------------------------
        // constructor
        //------------------------------------------------------------
        public Transmitter()
        {
            // UtcNow formatted with the invariant culture gives the same digits whatever the
            // device's locale. The stamp is the UTC day, which can differ from the local day near
            // midnight.
            ConfigurationDate = DateTime.UtcNow.ToString(DateFormat, CultureInfo.InvariantCulture);

            // Range and error-correction values are plain numbers with no unit attached; changing
            // Unit later does not rescale them.
            RangeLower = 273.15;
            RangeUpper = 373.15;

            ErrorCorrectionMeasuredUpper = 373.0;
            ErrorCorrectionMeasuredLower = 273.0;

            // Both indications start as UpScale, so SensorBreakValue and SensorShortCircuitValue
            // give 22000 until changed.
            SensorBreak = ErrorIndication.UpScale;
            SensorShortCircuit = ErrorIndication.UpScale;

            // Detection starts enabled but flagged as unsupported. The Supported flags have public
            // setters, so any caller can change them.
            IsSensorBreakEnabled = true;
            IsSensorBreakSupported = false;

            IsSensorShortCircuitEnabled = true;
            IsSensorShortCircuitSupported = false;

            // Unit is a plain auto-property: setting it raises no change notification and converts
            // no stored value.
            Unit = TemperatureUnit.Celcius;

            // With both offsets at zero and IsErrorCorrectionEnabled left at its default false,
            // the measured points above start unused by any enabled correction.
            ErrorCorrectionLower = 0.0;
            ErrorCorrectionUpper = 0.0;

            // No setter in this class checks ErrorCorrectionLower or ErrorCorrectionUpper against
            // this limit.
            MaxErrorCorrection = 5.0;

            // Sets the coefficients through the four Cvd setters, the same path as any later edit.
            SetCvdDefaults();

            SpanLowCurrentLoopValue = 4.0;
            SpanHighCurrentLoopValue = 20.0;

            OutputInverted = 0x00; //Default - not inverted;

            // These four are plain auto-properties, so unlike the SetProperty-based settings they
            // raise no change notification when assigned.
            WireResistance = 0.0;
            ColdJunctionTemperatureType = ColdJunctionTemperatureType.Internal;
            FixedColdJunctionTemperature = 293.15;
            PtXResistance = 10.0;

            // Transmitter530 turns IsHartSupported on after this constructor finishes; the other
            // HART values keep these defaults until set.
            IsHartSupported = false;
            HartFinalAssemblyNumber = 0;
            IsHartFixedCurrentMode = false;
            HartSerialNumber = 0;
            HartLongTag = "Long Tag";
            HartPollingAddress = 0;

            // Optional features start off, and their protected setters leave it to subclasses to
            // turn them on.
            IsMessageAndDescriptorSupported = false;
            IsResetToDefaultSupported = false;
            IsPasswordSupported = false;
            IsSimulationSupported = false;

            // Creates one slot holding default(ConnectionType), the enum's zero value, rather than
            // an empty array. The two connection-support getters search whatever array is set
            // here.
            SupportedConnectionTypes = new ConnectionType[1];
        }
        //------------------------------------------------------------
        // constructor
        //------------------------------------------------------------
        public Transmitter(TransmitterMetadata transmitterMetadata) : this()
        {
            // this() runs first, so Metadata is assigned after all defaults. The value may be
            // null, because Transmitter530's parameterless constructor passes null.
            Metadata = transmitterMetadata;
        }

        //------------------------------------------------------------
        // properties
        //------------------------------------------------------------
        [JsonIgnore]
        public TransmitterMetadata Metadata { get; set; }

        //------------------------------------------------------------
        [JsonIgnore]
        public string ProductId
        {
            // Identity values like this one are JsonIgnore, so they are left out of the JSON form
            // of the configuration.
            get { return m_ProductId; }
            set { SetProperty(ref m_ProductId, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public string FirmwareVersion
        {
            get { return m_Firmware; }
            set { SetProperty(ref m_Firmware, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public string HardwareVersion
        {
            get { return m_HardwareVersion; }
            set { SetProperty(ref m_HardwareVersion, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public string SerialNumber
        {
            get { return m_SerialNumber; }
            set { SetProperty(ref m_SerialNumber, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public string PoNumber
        {
            get { return m_PoNumber; }
            set { SetProperty(ref m_PoNumber, value); }
        }

        //------------------------------------------------------------
        public string Tag
        {
            get { return m_Tag; }
            set
            {
                // The truncated text is what gets stored, so reading Tag back can return less than
                // was assigned. The same holds for UserSign, Message and Descriptor.
                SetProperty(ref m_Tag, value.Truncate(MaxTagLength));
            }
        }

        //------------------------------------------------------------
        public string UserSign
        {
            get { return m_UserSign; }
            set
            {
                SetProperty(ref m_UserSign, value.Truncate(MaxUserSignLength));
            }
        }

        //------------------------------------------------------------
        public string Message
        {
            get { return m_Message; }
            set
            {
                SetProperty(ref m_Message, value.Truncate(MaxMessageLength));
            }
        }

        //------------------------------------------------------------
        public string Descriptor
        {
            get { return m_Descriptor; }
            set
            {
                SetProperty(ref m_Descriptor, value.Truncate(MaxDescriptorLength));
            }
        }

        //------------------------------------------------------------
        public string ConfigurationDate
        {
            get { return m_ConfigurationDate; }
            set { SetProperty(ref m_ConfigurationDate, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public long OperationalHours
        {
            get { return m_OperationalHours; }
            // Status values have protected setters, so only subclass code can update them.
            protected set { SetProperty(ref m_OperationalHours, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public long ConfigurationCounter
        {
            get { return m_ConfigurationCounter; }
            protected set { SetProperty(ref m_ConfigurationCounter, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public double AmbientTemperatureMax
        {
            get { return m_AmbientTemperatureMax; }
            protected set { SetProperty(ref m_AmbientTemperatureMax, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public double AmbientTemperatureMin
        {
            get { return m_AmbientTemperatureMin; }
            protected set { SetProperty(ref m_AmbientTemperatureMin, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public double AmbientTemperatureCurrent
        {
            get { return m_AmbientTemperatureCurrent; }
            protected set { SetProperty(ref m_AmbientTemperatureCurrent, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public double LoopVoltage
        {
            get { return m_LoopVoltage; }
            protected set { SetProperty(ref m_LoopVoltage, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public double LoopVoltageMax
        {
            get { return m_LoopVoltageMax; }
            protected set { SetProperty(ref m_LoopVoltageMax, value); }
        }

        //------------------------------------------------------------
        public TemperatureUnit Unit { get; set; }

        //------------------------------------------------------------
        public byte SensorType
        {
            get
            {
                return m_SensorType;
            }
            set
            {
                // An unchanged value returns here and leaves FilterLevel alone. This setter writes
                // the field directly instead of going through SetProperty.
                if (m_SensorType == value) {
                    return;
                }

                // Records where the current FilterLevel sits in the old table before switching.
                // IndexOf uses exact equality and returns -1 for a missing level, which Math.Max
                // turns into 0. Example: an old table {1, 2, 5} with level 5 gives index 2, and a
                // new table {0.5, 1} then picks index 1, which is level 1.
                int filterLevelIndex = 0;
                if (FilterLevels != null) {
                    filterLevelIndex = Math.Max(Array.IndexOf(FilterLevels, FilterLevel), 0);
                }

                // The new code is stored before the lookup, so it stays set even when no entry
                // matches; in that case FilterLevels and FilterLevel keep their old values.
                // SensorTypes must not be null here, because FirstOrDefault throws on a null
                // source.
                m_SensorType = value;
                var matchingSensorType = SensorTypes.FirstOrDefault(sensorType => sensorType.Type == m_SensorType);
                if (matchingSensorType != null) {
                    // The entry's array is shared, not copied, so a change to one shows in the
                    // other. An empty table would make the index below -1 and throw.
                    FilterLevels = matchingSensorType.FilterLevels;
                    // A position past the end of a shorter table takes its last level.
                    FilterLevel = FilterLevels[Math.Min(filterLevelIndex, FilterLevels.Length - 1)];
                }
            }
        }

        //------------------------------------------------------------
        public bool IsErrorCorrectionEnabled
        {
            get { return m_IsErrorCorrectionEnabled; }
            set { SetProperty(ref m_IsErrorCorrectionEnabled, value); }
        }

        //------------------------------------------------------------
        public double ErrorCorrectionLower
        {
            get { return m_ErrorCorrectionLower; }
            set { SetProperty(ref m_ErrorCorrectionLower, value); }
        }

        //------------------------------------------------------------
        public double ErrorCorrectionUpper
        {
            get { return m_ErrorCorrectionUpper; }
            set { SetProperty(ref m_ErrorCorrectionUpper, value); }
        }

        //------------------------------------------------------------
        public double ErrorCorrectionMeasuredLower
        {
            get { return m_ErrorCorrectionMeasuredLower; }
            set { SetProperty(ref m_ErrorCorrectionMeasuredLower, value); }
        }

        //------------------------------------------------------------
        public double ErrorCorrectionMeasuredUpper
        {
            get { return m_ErrorCorrectionMeasuredUpper; }
            set { SetProperty(ref m_ErrorCorrectionMeasuredUpper, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsSensorShortCircuitEnabled
        {
            // The enable and support flags are JsonIgnore, while the chosen SensorBreak and
            // SensorShortCircuit indications are serialized.
            get { return m_IsSensorShortCircuitEnabled; }
            set { SetProperty(ref m_IsSensorShortCircuitEnabled, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsSensorShortCircuitSupported
        {
            get { return m_IsSensorShortCircuitSupported; }
            set { SetProperty(ref m_IsSensorShortCircuitSupported, value); }
        }

        //------------------------------------------------------------
        public ErrorIndication SensorBreak
        {
            get { return m_SensorBreak; }
            set { SetProperty(ref m_SensorBreak, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsSensorBreakEnabled
        {
            get { return m_IsSensorBreakEnabled; }
            set { SetProperty(ref m_IsSensorBreakEnabled, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsSensorBreakSupported
        {
            get { return m_IsSensorBreakSupported; }
            set { SetProperty(ref m_IsSensorBreakSupported, value); }
        }

        //------------------------------------------------------------
        public ErrorIndication SensorShortCircuit
        {
            get { return m_SensorShortCircuit; }
            set { SetProperty(ref m_SensorShortCircuit, value); }
        }

        //------------------------------------------------------------
        public double RangeLower
        {
            get { return m_RangeLower; }
            // Stored as given: nothing here keeps RangeLower below RangeUpper or inside the
            // sensor's limits. SensorType.IsRangeLowerValid and IsRangeUpperValid test those
            // conditions.
            set { SetProperty(ref m_RangeLower, value); }
        }

        //------------------------------------------------------------
        public double RangeUpper
        {
            get { return m_RangeUpper; }
            set { SetProperty(ref m_RangeUpper, value); }
        }

        //------------------------------------------------------------
        public double WireResistance
        {
            get;
            set;
        }

        //------------------------------------------------------------
        public ColdJunctionTemperatureType ColdJunctionTemperatureType
        {
            get;
            set;
        }

        //------------------------------------------------------------
        public double FixedColdJunctionTemperature
        {
            get;
            set;
        }

        //------------------------------------------------------------
        public double PtXResistance
        {
            get;
            set;
        }

        //------------------------------------------------------------
        public double SpanLowCurrentLoopValue
        {
            get { return m_SpanLowCurrentLoopValue; }
            set { SetProperty(ref m_SpanLowCurrentLoopValue, value); }
        }

        //------------------------------------------------------------
        public double SpanHighCurrentLoopValue
        {
            get { return m_SpanHighCurrentLoopValue; }
            set { SetProperty(ref m_SpanHighCurrentLoopValue, value); }
        }

        //------------------------------------------------------------
        public byte OutputInverted
        {
            get { return m_OutputInverted; }
            set { SetProperty(ref m_OutputInverted, value); }
        }

        //------------------------------------------------------------
        public double CvdADefault
        {
            // Getter-only constants that SetCvdDefaults copies into CvdA, CvdB, CvdC and CvdR0;
            // they stay fixed whatever the current coefficients are.
            get { return 0.0039083; }
        }

        //------------------------------------------------------------
        public double CvdBDefault
        {
            get { return -0.000000577500; }
        }

        //------------------------------------------------------------
        public double CvdCDefault
        {
            get { return -0.0000000000041835; }
        }

        //------------------------------------------------------------
        public double CvdR0Default
        {
            get { return 100.0; }
        }

        //------------------------------------------------------------
        public void SetCvdDefaults()
        {
            // Public, so callers can restore all four coefficients at once; the constructor calls
            // it too.
            CvdA = CvdADefault;
            CvdB = CvdBDefault;
            CvdC = CvdCDefault;
            CvdR0 = CvdR0Default;
        }

        //------------------------------------------------------------
        public double CvdA
        {
            get
            {
                return m_CvdA;
            }
            set
            {
                SetProperty(ref m_CvdA, value);
            }
        }

        //------------------------------------------------------------
        public double CvdB
        {
            get
            {
                return m_CvdB;
            }
            set
            {
                SetProperty(ref m_CvdB, value);
            }
        }

        //------------------------------------------------------------
        public double CvdC
        {
            get
            {
                return m_CvdC;
            }
            set
            {
                SetProperty(ref m_CvdC, value);
            }
        }

        //------------------------------------------------------------
        public double CvdR0
        {
            get
            {
                return m_CvdR0;
            }
            set
            {
                SetProperty(ref m_CvdR0, value);
            }
        }

        //------------------------------------------------------------
        // Hart Settings
        //------------------------------------------------------------
        public string HartLongTag
        {
            get { return m_HartLongTag; }
            set
            {
                // Unlike Tag, the long tag is stored with no length cap.
                SetProperty(ref m_HartLongTag, value);
            }
        }

        //------------------------------------------------------------
        public uint HartFinalAssemblyNumber
        {
            get
            {
                return m_HartFinalAssemblyNumber;
            }
            set
            {
                SetProperty(ref m_HartFinalAssemblyNumber, value);
            }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public uint HartSerialNumber
        {
            get { return m_HartSerialNumber; }
            set { SetProperty(ref m_HartSerialNumber, value); }
        }

        //------------------------------------------------------------
        public bool IsHartFixedCurrentMode
        {
            get { return m_IsHartFixedCurrentMode; }
            set { SetProperty(ref m_IsHartFixedCurrentMode, value); }
        }

        //------------------------------------------------------------
        public ushort HartPollingAddress
        {
            get { return m_HartPollingAddress; }
            set { SetProperty(ref m_HartPollingAddress, value); }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public double MaxErrorCorrection
        {
            get;
            set;
        }

        //------------------------------------------------------------
        public double FilterLevel
        {
            get
            {
                return m_FilterLevel;
            }
            set
            {
                // Accepts any value, even one missing from FilterLevels; the next sensor change
                // then treats it as table position 0.
                SetProperty(ref m_FilterLevel, value);
            }
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsAmbientTemperatureSupported
        {
            get;
            protected set;
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsOperationHoursSupported
        {
            get;
            protected set;
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsErrorCorrectionSupported
        {
            get;
            protected set;
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsLoopVoltageSupported
        {
            get;
            protected set;
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public double[] FilterLevels
        {
            // After a sensor change this is the matching SensorType's own array. It stays null
            // until a subclass or that setter assigns it.
            get;
            protected set;
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public SensorType[] SensorTypes
        {
            // The SensorType setter searches this array, so it must be assigned before SensorType
            // is set to a new value.
            get;
            protected set;
        }
        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsCurrentLoopValueConfigurable
        {
            get;
            protected set;
        }
        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsHartSupported
        {
            get;
            protected set;
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsMessageAndDescriptorSupported
        {
            get;
            protected set;
        }

        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsResetToDefaultSupported
        {
            get;
            protected set;
        }
        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsPasswordSupported
        {
            get;
            protected set;
        }
        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsSimulationSupported
        {
            get;
            protected set;
        }
        //------------------------------------------------------------
        [JsonIgnore]
        public ConnectionType[] SupportedConnectionTypes
        {
            get;
            protected set;
        }
        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsBluetoothConnectionSupported
        {
            // True when any entry equals Bluetooth; Where throws if SupportedConnectionTypes has
            // been set to null. The NFC getter below works the same way.
            get { return SupportedConnectionTypes.Where(type => type == ConnectionType.Bluetooth).Any(); }
        }
        //------------------------------------------------------------
        [JsonIgnore]
        public bool IsNfcConnectionSupported
        {
            get { return SupportedConnectionTypes.Where(type => type == ConnectionType.Nfc).Any(); }
        }

        //--------------------------------------------------------------------
        // get Bluetooth configuration to write to the device
        //--------------------------------------------------------------------
        public virtual string GetBluetoothConfiguration()
        {
            // Returns an empty string unless a subclass overrides it; the identity variant below
            // does the same.
            return string.Empty;
        }

        //--------------------------------------------------------------------
        // get Bluetooth configuration reguarding device identity to write to the device
        //--------------------------------------------------------------------
        public virtual string GetBluetoothIdentityConfiguration()
        {
            return string.Empty;
        }

        //------------------------------------------------------------
        // Helper methods
        //------------------------------------------------------------
        protected string AddPaddingIfNeeded(string value, int numberOfCharacters)
        {
            // Produces a field of exactly numberOfCharacters: null or empty input becomes that
            // many spaces, longer text is cut, and shorter text is padded with spaces on the
            // right. With width 8, "TT01" gives "TT01    " and "ABCDEFGHIJ" gives "ABCDEFGH". A
            // negative width throws.
            if (string.IsNullOrEmpty(value)) {
                    value = string.Empty;
            }

            if (value.Length == numberOfCharacters) {
                    return value;
            }

            if (value.Length > numberOfCharacters) {
                    return value.Substring(0, numberOfCharacters);
            } else {
                    return value.PadRight(numberOfCharacters);
            }
        }
        //------------------------------------------------------------
        protected int SensorBreakValue
        {
            get
            {
                // DownScale maps to 3550 and UpScale to 22000, and any other ErrorIndication value
                // also falls to 3550. SensorShortCircuitValue below uses the same pair.
                int sensorBreakValue = 3550;
                if (SensorBreak == ErrorIndication.UpScale) {
                    sensorBreakValue = 22000;
                }
                return sensorBreakValue;
            }
        }
        //------------------------------------------------------------
        protected int SensorShortCircuitValue
        {
            get
            {
                int sensorShortCircuitValue = 3550;
                if (SensorShortCircuit == ErrorIndication.UpScale) {
                    sensorShortCircuitValue = 22000;
                }
                return sensorShortCircuitValue;
            }
        }
        //------------------------------------------------------------
        protected ErrorIndication MapErrorIndication(double value)
        {
            // Inverse of SensorBreakValue and SensorShortCircuitValue, splitting at the down
            // value: 3550 or less gives DownScale and anything above gives UpScale. So 3550 and
            // 22000 map back to the indications that produced them, and 3550.5 counts as UpScale.
            if (value <= 3550.0) {
                return ErrorIndication.DownScale;
            } else {
                return ErrorIndication.UpScale;
            }
        }
    }
}
