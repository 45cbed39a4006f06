// The view model around one transmitter: the texts the configuration pages show,
// the editable values as text with their validity flags, and a dirty flag that includes the transmitter's own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Minetra.Util.Shared;
using MineTra.Services;
using MineTra.Transmitters;
using MineTra.Utilities;

namespace MineTra.ViewModels
{
    /// <summary>
    /// Wraps one Transmitter for the configuration pages. Editable fields are strings: a getter
    /// shows a held rejected entry if there is one, else the stored value formatted for display,
    /// and a setter parses and checks the text, then either writes the transmitter through SetText
    /// or SetRange or holds the text. Each Is...Valid flag is false while its field holds an entry,
    /// otherwise it checks the stored value. Temperatures are stored in Kelvin and converted only
    /// for display and entry.
    /// </summary>
    public class TransmitterViewModel : NotifyPropertyChangedViewModelBase
    {
        // The lengths Transmitter truncates to (its constants are private).
        private const int MaxTagLength = 8;
        /// <summary>
        /// A longer entry is held instead of written, so the stored text is not cut here.
        /// </summary>
        private const int MaxMessageLength = 32;
        private const int MaxDescriptorLength = 16;
        private const int MaxHartLongTagLength = 32;

        /// <summary>
        /// Inclusive bounds for the PtX resistance; 10 and 1000 are both accepted, 9.99 is held as
        /// an entry.
        /// </summary>
        private const double MinPtXResistance = 10.0;
        private const double MaxPtXResistance = 1000.0;
        /// <summary>
        /// Inclusive bounds for the wire resistance; IsSensorTypeValid only counts them when the
        /// sensor type makes it configurable.
        /// </summary>
        private const double MinWireResistance = 0.0;
        private const double MaxWireResistance = 25.0;

        // Fixed cold junction temperature limits in Kelvin (-40 to 85 °C).
        private const double MinFixedColdJunctionTemperature = 233.15;
        private const double MaxFixedColdJunctionTemperature = 358.15;

        // The Callendar-Van Dusen coefficients are edited scaled, as the "e-3", "e-7" and "e-12" labels show.
        private const double CvdAScale = 1e-3;
        /// <summary>
        /// Stored coefficient = entered number × scale and the getters divide back, so entering
        /// -5.775 for B stores -5.775e-7 and shows -5.775 again.
        /// </summary>
        private const double CvdBScale = 1e-7;
        private const double CvdCScale = 1e-12;

        // Raised after every edit. The edited texts themselves are not raised, so an entry keeps what is typed.
        private static readonly string[] s_DerivedProperties =
        {
            nameof(TransmitterTag), nameof(IsTagValid), nameof(IsMessageValid), nameof(IsDescriptorValid), nameof(IsTransmitterTagValid),
            nameof(IsPtXResistanceSettingValid), nameof(IsWireResistanceValid), nameof(IsFixedColdJunctionTemperatureValid),
            nameof(IsCvdR0Valid), nameof(IsCvdAValid), nameof(IsCvdBValid), nameof(IsCvdCValid), nameof(IsSensorTypeValid),
            nameof(Range), nameof(IsLowerRangeValid), nameof(IsUpperRangeValid), nameof(IsRangeValid),
            nameof(ErrorCorrection), nameof(IsErrorCorrectionMeasuredLowerValid), nameof(IsErrorCorrectionLowerValid),
            nameof(IsErrorCorrectionMeasuredUpperValid), nameof(IsErrorCorrectionUpperValid), nameof(IsErrorCorrectionValid),
            nameof(HartInfo), nameof(IsHartLongTagValid), nameof(IsHartFinalAssemblyNumberValid), nameof(IsHartValid),
            nameof(IsConfigurationValid)
        };

        /// <summary>
        /// Its decimal count only matters for fixed formatting; Format passes false, so values show
        /// in short form after rounding and 12.50 reads 12.5.
        /// </summary>
        private readonly FormattedDoubleValidator m_Validator = new FormattedDoubleValidator(2);

        // Entered texts that did not parse or validate, by property name. They are shown instead of the stored value
        // and make their flag false until a valid text replaces them.
        private readonly Dictionary<string, string> m_InvalidTexts = new Dictionary<string, string>();

        /// <summary>
        /// Changed only through the Transmitter property, which also picks the sensor row and
        /// clears held entries.
        /// </summary>
        private Transmitter m_Transmitter;
        /// <summary>
        /// The row of Transmitter.SensorTypes matching the transmitter's type, or a row picked by
        /// the user; null when nothing matches.
        /// </summary>
        private SensorType m_SensorType;
        /// <summary>
        /// Recomputed by Refresh from the sensor row and the cold junction type.
        /// </summary>
        private string m_WiringPicture;

        //------------------------------------------------------------
        // constructors
        //------------------------------------------------------------
        public TransmitterViewModel()
        {
            // One entry per distinct enum value, as Distinct drops names that share a value.
            ErrorIndications = Enum.GetValues(typeof(ErrorIndication))
                .Cast<ErrorIndication>()
                .Distinct()
                .Select(errorIndication => new ErrorIndicationViewModel(errorIndication))
                .ToList();
        }

        /// <summary>
        /// ImageName is set before Transmitter, whose setter raises every property, so bindings see
        /// the image on that refresh.
        /// </summary>
        public TransmitterViewModel(Transmitter transmitter, string image, ISettingsService settingsService, IDialogService dialogService) : this()
        {
            ImageName = image;
            Transmitter = transmitter;
        }

        //------------------------------------------------------------
        // core
        //------------------------------------------------------------
        public Transmitter Transmitter
        {
            get { return m_Transmitter; }
            set
            {
                m_Transmitter = value;
                // FirstOrDefault gives null for a type that is not in the table, which makes
                // IsSensorTypeValid false and HasRange false.
                m_SensorType = value?.SensorTypes?.FirstOrDefault(sensorType => sensorType.Type == value.SensorType);
                Refresh();
            }
        }

        public SensorType SensorType
        {
            get { return m_SensorType; }
            set
            {
                // Picking the same row again does nothing, so held entries survive.
                if (value == m_SensorType)
                {
                    return;
                }

                m_SensorType = value;
                // A null pick keeps the transmitter's type but still refreshes; IsSensorTypeValid
                // is then false.
                if (value != null)
                {
                    Transmitter.SensorType = value.Type;
                }
                // Limits, unit and wiring depend on the row, so entries held for the old row are
                // dropped.
                Refresh();
            }
        }

        public string WiringPicture
        {
            get { return m_WiringPicture; }
            set
            {
                // HasWiringPicture is raised only when the path really changed.
                if (SetProperty(ref m_WiringPicture, value))
                {
                    OnPropertyChanged(nameof(HasWiringPicture));
                }
            }
        }

        public bool HasWiringPicture => !string.IsNullOrEmpty(WiringPicture);

        public IList<ErrorIndicationViewModel> ErrorIndications { get; }

        // Many pages edit the transmitter directly, so its own flag counts too; clearing clears both.
        public override bool IsDirty
        {
            // Either flag makes the view model dirty, so an edit written straight to the
            // transmitter shows too.
            get { return base.IsDirty || (m_Transmitter != null && m_Transmitter.IsDirty); }
            set
            {
                base.IsDirty = value;
                // Setting true only marks this view model; the transmitter's own flag is left as
                // it is.
                if (!value && m_Transmitter != null)
                {
                    m_Transmitter.IsDirty = false;
                }
            }
        }

        /// <summary>
        /// Error correction and HART count as valid when switched off or unsupported, so only the
        /// active groups can block the configuration.
        /// </summary>
        public bool IsConfigurationValid => IsTransmitterTagValid && IsSensorTypeValid && IsRangeValid && IsErrorCorrectionValid && IsHartValid;

        //------------------------------------------------------------
        // display texts
        //------------------------------------------------------------
        public string ImageName { get; }

        /// <summary>
        /// A null Metadata leaves the name part empty, e.g. " / 1234".
        /// </summary>
        public string NameSerialNumber => $"{Transmitter.Metadata?.Name} / {Transmitter.SerialNumber}";

        public string TransmitterTag => $"{Transmitter.Tag} / {Transmitter.UserSign}";

        public string UserSign => Transmitter.UserSign;

        public string HardwareFirmwareVersion => $"{Transmitter.HardwareVersion} / {Transmitter.FirmwareVersion}";

        /// <summary>
        /// Shows the configuration date in the current culture's short form, then the counter.
        /// </summary>
        public string ConfigurationDateCounter => $"{FormatDate(Transmitter.ConfigurationDate)} / {Transmitter.ConfigurationCounter}";

        /// <summary>
        /// Each of minimum, maximum and current reads "-" at 0 K or below, else at most one decimal
        /// in the transmitter's unit.
        /// </summary>
        public string Temperature =>
            $"{FormatAmbientTemperature(Transmitter.AmbientTemperatureMin)} / {FormatAmbientTemperature(Transmitter.AmbientTemperatureMax)}"
            + $" / {FormatAmbientTemperature(Transmitter.AmbientTemperatureCurrent)} {CurrentTemperatureUnit}";

        /// <summary>
        /// Both voltages show at most one decimal; the unit is always volts.
        /// </summary>
        public string LoopVoltage => $"{Format(Transmitter.LoopVoltageMax, 1)} / {Format(Transmitter.LoopVoltage, 1)} V";

        public string Output
        {
            get
            {
                // A nonzero OutputInverted passes the high span current first, so the text shows
                // the currents in inverted order.
                var currentLoop = Transmitter.OutputInverted == 0
                    ? new CurrentLoopViewModel(Transmitter.SpanLowCurrentLoopValue, Transmitter.SpanHighCurrentLoopValue)
                    : new CurrentLoopViewModel(Transmitter.SpanHighCurrentLoopValue, Transmitter.SpanLowCurrentLoopValue);
                return currentLoop.ToString();
            }
        }

        /// <summary>
        /// Each half is the short name of the configured indication, or "Off" when that check is
        /// disabled.
        /// </summary>
        public string ErrorMonitoringValue =>
            $"{ErrorMonitoringText(Transmitter.IsSensorBreakEnabled, Transmitter.SensorBreak)}"
            + $" / {ErrorMonitoringText(Transmitter.IsSensorShortCircuitEnabled, Transmitter.SensorShortCircuit)}";

        /// <summary>
        /// The corrections are shown converted as differences, not as temperatures, and the whole
        /// text is "Off" when correction is disabled.
        /// </summary>
        public string ErrorCorrection => Transmitter.IsErrorCorrectionEnabled
            ? $"{Format(ToDisplayDifference(Transmitter.ErrorCorrectionLower))} / {Format(ToDisplayDifference(Transmitter.ErrorCorrectionUpper))} {CurrentTemperatureUnit}"
            : "Off";

        public string HartInfo => $"{Transmitter.HartLongTag}, polling address {Transmitter.HartPollingAddress}";

        public bool IsHartSupported => Transmitter.IsHartSupported;

        // Nothing makes the sensor type read-only.
        public bool IsSensorTypeReadOnly => false;

        public string CurrentTemperatureUnit => TemperatureUnitViewModel.GetDisplayName(Transmitter.Unit);

        /// <summary>
        /// Empty without a sensor row.
        /// </summary>
        public string CurrentUnit => SensorType?.UnitDisplayName(Transmitter.Unit) ?? string.Empty;

        // The "None" and "Special" rows have no limits, so no range.
        public bool HasRange => SensorType != null && SensorType.UpperLimit > SensorType.LowerLimit;

        /// <summary>
        /// Range ends are stored in the sensor's base unit and converted by the row to the
        /// transmitter's unit for display.
        /// </summary>
        public string Range => HasRange
            ? $"{FormatRangeValue(Transmitter.RangeLower)} - {FormatRangeValue(Transmitter.RangeUpper)} {CurrentUnit}"
            : string.Empty;

        public string SensorLowerLimit => HasRange ? $"{SensorType.FormatValue(SensorType.LowerLimit, Transmitter.Unit)} {CurrentUnit}" : string.Empty;

        /// <summary>
        /// Limits and minimum span are formatted by the sensor row in the transmitter's unit; all
        /// read empty without a range.
        /// </summary>
        public string SensorUpperLimit => HasRange ? $"{SensorType.FormatValue(SensorType.UpperLimit, Transmitter.Unit)} {CurrentUnit}" : string.Empty;

        public string SensorMinSpan => HasRange ? $"{SensorType.FormatMinSpan(Transmitter.Unit)} {CurrentUnit}" : string.Empty;

        /// <summary>
        /// Shown from the fixed Kelvin bounds, converted to the transmitter's unit.
        /// </summary>
        public string FixedColdJunctionTemperatureMin => $"{Format(ToDisplayTemperature(MinFixedColdJunctionTemperature))} {CurrentTemperatureUnit}";

        public string FixedColdJunctionTemperatureMax => $"{Format(ToDisplayTemperature(MaxFixedColdJunctionTemperature))} {CurrentTemperatureUnit}";

        public bool IsWireResistanceConfigurable => SensorType?.IsWireResistanceConfigurable ?? false;

        //------------------------------------------------------------
        // tag, message, descriptor
        //------------------------------------------------------------
        public string Tag
        {
            get { return GetText(nameof(Tag), Transmitter.Tag); }
            // Null passes; nine characters or any non-ASCII character is held as an entry and
            // nothing is written.
            set { SetText(nameof(Tag), value, IsAsciiText(value, MaxTagLength), () => Transmitter.Tag = value); }
        }

        /// <summary>
        /// False while an entry is held, even if the stored tag is fine.
        /// </summary>
        public bool IsTagValid => IsValid(nameof(Tag), IsAsciiText(Transmitter.Tag, MaxTagLength));

        public string Message
        {
            get { return GetText(nameof(Message), Transmitter.Message); }
            set { SetText(nameof(Message), value, IsAsciiText(value, MaxMessageLength), () => Transmitter.Message = value); }
        }

        public bool IsMessageValid => IsValid(nameof(Message), IsAsciiText(Transmitter.Message, MaxMessageLength));

        public string Descriptor
        {
            get { return GetText(nameof(Descriptor), Transmitter.Descriptor); }
            set { SetText(nameof(Descriptor), value, IsAsciiText(value, MaxDescriptorLength), () => Transmitter.Descriptor = value); }
        }

        public bool IsDescriptorValid => IsValid(nameof(Descriptor), IsAsciiText(Transmitter.Descriptor, MaxDescriptorLength));

        /// <summary>
        /// All three texts must pass; IsConfigurationValid builds on this.
        /// </summary>
        public bool IsTransmitterTagValid => IsTagValid && IsMessageValid && IsDescriptorValid;

        //------------------------------------------------------------
        // sensor settings
        //------------------------------------------------------------
        public string PtXResistance
        {
            // Shown rounded to at most two decimals.
            get { return GetText(nameof(PtXResistance), Format(Transmitter.PtXResistance)); }
            set
            {
                // Unparsable, non-finite or out-of-range text is held; e.g. "1000" is written,
                // "1000.5" is held.
                var isValid = TryParse(value, out var resistance) && IsPtXResistanceInRange(resistance);
                SetText(nameof(PtXResistance), value, isValid, () => Transmitter.PtXResistance = resistance);
            }
        }

        public bool IsPtXResistanceSettingValid => IsValid(nameof(PtXResistance), IsPtXResistanceInRange(Transmitter.PtXResistance));

        public string WireResistance
        {
            get { return GetText(nameof(WireResistance), Format(Transmitter.WireResistance)); }
            set
            {
                // 0 and 25 are both accepted; a negative value is held.
                var isValid = TryParse(value, out var resistance) && IsWireResistanceInRange(resistance);
                SetText(nameof(WireResistance), value, isValid, () => Transmitter.WireResistance = resistance);
            }
        }

        public bool IsWireResistanceValid => IsValid(nameof(WireResistance), IsWireResistanceInRange(Transmitter.WireResistance));

        public string FixedColdJunctionTemperature
        {
            // Shown converted from Kelvin, at most two decimals.
            get { return GetText(nameof(FixedColdJunctionTemperature), Format(ToDisplayTemperature(Transmitter.FixedColdJunctionTemperature))); }
            set
            {
                // If parsing fails, temperature is 0 and the converted value is computed but never
                // written, as isParsed gates it.
                var isParsed = TryParse(value, out var temperature);
                var kelvin = ToKelvin(temperature);
                // The check is made in Kelvin after conversion, so with a Celsius unit -40 gives
                // 233.15 K and passes while -41 is held.
                SetText(nameof(FixedColdJunctionTemperature), value, isParsed && IsFixedColdJunctionTemperatureInRange(kelvin),
                    () => Transmitter.FixedColdJunctionTemperature = kelvin);
            }
        }

        public bool IsFixedColdJunctionTemperatureValid =>
            IsValid(nameof(FixedColdJunctionTemperature), IsFixedColdJunctionTemperatureInRange(Transmitter.FixedColdJunctionTemperature));

        public string CvdR0
        {
            // Shown with up to six decimals rather than two.
            get { return GetText(nameof(CvdR0), Format(Transmitter.CvdR0, 6)); }
            set
            {
                // R0 must be positive; zero or a negative value is held.
                var isValid = TryParse(value, out var r0) && r0 > 0.0;
                SetText(nameof(CvdR0), value, isValid, () => Transmitter.CvdR0 = r0);
            }
        }

        public bool IsCvdR0Valid => IsValid(nameof(CvdR0), Transmitter.CvdR0 > 0.0 && double.IsFinite(Transmitter.CvdR0));

        public string CvdA
        {
            get { return GetText(nameof(CvdA), Format(Transmitter.CvdA / CvdAScale, 6)); }
            set
            {
                var isValid = TryParse(value, out var a);
                SetText(nameof(CvdA), value, isValid, () => Transmitter.CvdA = a * CvdAScale);
            }
        }

        /// <summary>
        /// Any finite A, B or C is valid; only a held entry or a non-finite stored value makes
        /// these false.
        /// </summary>
        public bool IsCvdAValid => IsValid(nameof(CvdA), double.IsFinite(Transmitter.CvdA));

        public string CvdB
        {
            get { return GetText(nameof(CvdB), Format(Transmitter.CvdB / CvdBScale, 6)); }
            set
            {
                var isValid = TryParse(value, out var b);
                SetText(nameof(CvdB), value, isValid, () => Transmitter.CvdB = b * CvdBScale);
            }
        }

        public bool IsCvdBValid => IsValid(nameof(CvdB), double.IsFinite(Transmitter.CvdB));

        public string CvdC
        {
            get { return GetText(nameof(CvdC), Format(Transmitter.CvdC / CvdCScale, 6)); }
            set
            {
                var isValid = TryParse(value, out var c);
                SetText(nameof(CvdC), value, isValid, () => Transmitter.CvdC = c * CvdCScale);
            }
        }

        public bool IsCvdCValid => IsValid(nameof(CvdC), double.IsFinite(Transmitter.CvdC));

        // The sensor type is in the table and every setting the sensor uses is valid.
        public bool IsSensorTypeValid =>
            SensorType != null && Transmitter.SensorTypes.Contains(SensorType) && SensorType.Type == Transmitter.SensorType
            && (!SensorType.IsPtXResistanceConfigurable || IsPtXResistanceSettingValid)
            && (!SensorType.IsWireResistanceConfigurable || IsWireResistanceValid)
            && (!SensorType.IsColdJunctionTemperatureConfigurable || Transmitter.ColdJunctionTemperatureType != ColdJunctionTemperatureType.Fixed
                || IsFixedColdJunctionTemperatureValid)
            && (!SensorType.IsCallendarVanDusenConfigurable || (IsCvdR0Valid && IsCvdAValid && IsCvdBValid && IsCvdCValid));

        //------------------------------------------------------------
        // range (stored in the sensor's base unit, shown in the transmitter's unit)
        //------------------------------------------------------------
        public string RangeLower
        {
            // Held text is shown as typed, not converted.
            get { return GetText(nameof(RangeLower), FormatRangeValue(Transmitter.RangeLower)); }
            // SetRange checks both ends together rather than SetText.
            set { SetRange(nameof(RangeLower), value); }
        }

        public string RangeUpper
        {
            get { return GetText(nameof(RangeUpper), FormatRangeValue(Transmitter.RangeUpper)); }
            set { SetRange(nameof(RangeUpper), value); }
        }

        public bool IsLowerRangeValid
        {
            get
            {
                // Both end flags come from one CheckRange call, as each end is judged against the
                // other.
                CheckRange(out var isLowerValid, out _, out _, out _);
                return isLowerValid;
            }
        }

        public bool IsUpperRangeValid
        {
            get
            {
                CheckRange(out _, out var isUpperValid, out _, out _);
                return isUpperValid;
            }
        }

        /// <summary>
        /// Both ends pass only when each is parsed and accepted by the sensor row against the
        /// other.
        /// </summary>
        public bool IsRangeValid => IsLowerRangeValid && IsUpperRangeValid;

        //------------------------------------------------------------
        // error correction (stored in Kelvin)
        //------------------------------------------------------------
        public bool IsErrorCorrectionEnabled
        {
            get { return Transmitter.IsErrorCorrectionEnabled; }
            set
            {
                // An unchanged value raises nothing.
                if (Transmitter.IsErrorCorrectionEnabled == value)
                {
                    return;
                }

                Transmitter.IsErrorCorrectionEnabled = value;
                OnPropertyChanged(nameof(IsErrorCorrectionEnabled));
                // The summary and IsErrorCorrectionValid depend on the switch, so the derived
                // names are raised.
                RaiseDerivedProperties();
            }
        }

        public string ErrorCorrectionMeasuredLower
        {
            // The stored Kelvin value is shown in the transmitter's unit.
            get { return GetText(nameof(ErrorCorrectionMeasuredLower), Format(ToDisplayTemperature(Transmitter.ErrorCorrectionMeasuredLower))); }
            set
            {
                var isParsed = TryParse(value, out var temperature);
                var kelvin = ToKelvin(temperature);
                // A measured value below 0 K is held; 0 K itself is accepted.
                SetText(nameof(ErrorCorrectionMeasuredLower), value, isParsed && IsMeasuredTemperatureValid(kelvin),
                    () => Transmitter.ErrorCorrectionMeasuredLower = kelvin);
            }
        }

        public bool IsErrorCorrectionMeasuredLowerValid =>
            IsValid(nameof(ErrorCorrectionMeasuredLower), IsMeasuredTemperatureValid(Transmitter.ErrorCorrectionMeasuredLower));

        public string ErrorCorrectionMeasuredUpper
        {
            get { return GetText(nameof(ErrorCorrectionMeasuredUpper), Format(ToDisplayTemperature(Transmitter.ErrorCorrectionMeasuredUpper))); }
            set
            {
                var isParsed = TryParse(value, out var temperature);
                var kelvin = ToKelvin(temperature);
                SetText(nameof(ErrorCorrectionMeasuredUpper), value, isParsed && IsMeasuredTemperatureValid(kelvin),
                    () => Transmitter.ErrorCorrectionMeasuredUpper = kelvin);
            }
        }

        public bool IsErrorCorrectionMeasuredUpperValid =>
            IsValid(nameof(ErrorCorrectionMeasuredUpper), IsMeasuredTemperatureValid(Transmitter.ErrorCorrectionMeasuredUpper));

        public string ErrorCorrectionLower
        {
            get { return GetText(nameof(ErrorCorrectionLower), Format(ToDisplayDifference(Transmitter.ErrorCorrectionLower))); }
            set
            {
                var isParsed = TryParse(value, out var difference);
                // Converted as a difference and rounded to millikelvin.
                var kelvin = ToKelvinDifference(difference);
                // Accepted while its size is at most Transmitter.MaxErrorCorrection, in either
                // sign.
                SetText(nameof(ErrorCorrectionLower), value, isParsed && IsCorrectionInRange(kelvin),
                    () => Transmitter.ErrorCorrectionLower = kelvin);
            }
        }

        public bool IsErrorCorrectionLowerValid => IsValid(nameof(ErrorCorrectionLower), IsCorrectionInRange(Transmitter.ErrorCorrectionLower));

        public string ErrorCorrectionUpper
        {
            get { return GetText(nameof(ErrorCorrectionUpper), Format(ToDisplayDifference(Transmitter.ErrorCorrectionUpper))); }
            set
            {
                var isParsed = TryParse(value, out var difference);
                var kelvin = ToKelvinDifference(difference);
                SetText(nameof(ErrorCorrectionUpper), value, isParsed && IsCorrectionInRange(kelvin),
                    () => Transmitter.ErrorCorrectionUpper = kelvin);
            }
        }

        public bool IsErrorCorrectionUpperValid => IsValid(nameof(ErrorCorrectionUpper), IsCorrectionInRange(Transmitter.ErrorCorrectionUpper));

        // The values only count while the correction is on.
        public bool IsErrorCorrectionValid => !Transmitter.IsErrorCorrectionEnabled
            || (IsErrorCorrectionMeasuredLowerValid && IsErrorCorrectionLowerValid && IsErrorCorrectionMeasuredUpperValid && IsErrorCorrectionUpperValid);

        //------------------------------------------------------------
        // HART
        //------------------------------------------------------------
        public string HartLongTag
        {
            get { return GetText(nameof(HartLongTag), Transmitter.HartLongTag); }
            // Null passes; characters up to U+00FF and at most 32 of them are accepted.
            set { SetText(nameof(HartLongTag), value, IsLatin1Text(value, MaxHartLongTagLength), () => Transmitter.HartLongTag = value); }
        }

        public bool IsHartLongTagValid => IsValid(nameof(HartLongTag), IsLatin1Text(Transmitter.HartLongTag, MaxHartLongTagLength));

        public string HartFinalAssemblyNumber
        {
            // Shown as plain integer text in the current culture, without digit grouping.
            get { return GetText(nameof(HartFinalAssemblyNumber), Transmitter.HartFinalAssemblyNumber.ToString(CultureInfo.CurrentCulture)); }
            set
            {
                // Only a whole number from 0 to 4294967295 passes; "-1" or "12.5" is held.
                var isValid = uint.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out var number);
                SetText(nameof(HartFinalAssemblyNumber), value, isValid, () => Transmitter.HartFinalAssemblyNumber = number);
            }
        }

        /// <summary>
        /// Any stored uint is valid, so only a held entry makes this false.
        /// </summary>
        public bool IsHartFinalAssemblyNumberValid => IsValid(nameof(HartFinalAssemblyNumber), true);

        // The values only count on a transmitter with HART.
        public bool IsHartValid => !Transmitter.IsHartSupported || (IsHartLongTagValid && IsHartFinalAssemblyNumberValid);

        //------------------------------------------------------------
        // helpers
        //------------------------------------------------------------

        // A new transmitter or sensor type: entered texts are dropped and every property is raised.
        private void Refresh()
        {
            // Entries belong to the old transmitter or row, so none carry over.
            m_InvalidTexts.Clear();
            // Reads the cold junction type, so a sensor row must come with a transmitter.
            m_WiringPicture = m_SensorType?.GetWiringPicture(m_Transmitter.ColdJunctionTemperatureType);
            // An empty name tells bindings that every property changed.
            OnPropertyChanged(string.Empty);
        }

        private void RaiseDerivedProperties()
        {
            foreach (var propertyName in s_DerivedProperties)
            {
                OnPropertyChanged(propertyName);
            }
        }

        private string GetText(string propertyName, string storedText)
        {
            // A held entry wins over the stored text, so the user sees what was typed.
            return m_InvalidTexts.TryGetValue(propertyName, out var text) ? text : storedText;
        }

        // A valid text is written through; an invalid one is kept for display and leaves the transmitter as it is.
        private void SetText(string propertyName, string text, bool isValid, Action write)
        {
            // Nothing happens when the text is what the field already shows.
            if (IsShown(propertyName, text))
            {
                return;
            }

            if (isValid)
            {
                // The entry is dropped before writing, so the flags raised below read the new
                // stored value.
                m_InvalidTexts.Remove(propertyName);
                write();
            }
            else
            {
                // The transmitter keeps its previous value; the rejected text is not written.
                m_InvalidTexts[propertyName] = text;
            }
            // Raised on a rejected entry too, so its flag turns false.
            RaiseDerivedProperties();
        }

        // A two-way binding writes back the text it has just been given; that is no edit (and must not make the
        // configuration dirty).
        private bool IsShown(string propertyName, string text)
        {
            // Reads the public property of that name by reflection and compares with the getter's
            // current text; the property must be a string.
            return (string)GetType().GetProperty(propertyName).GetValue(this) == text;
        }

        private bool IsValid(string propertyName, bool isStoredValueValid)
        {
            return !m_InvalidTexts.ContainsKey(propertyName) && isStoredValueValid;
        }

        // Lower and upper are checked as a pair (limits and minimum span), using the entered text of either, else the
        // stored value; so a range can move past its old span in either order.
        private void SetRange(string propertyName, string text)
        {
            if (IsShown(propertyName, text))
            {
                return;
            }

            // The new text is held first so CheckRange reads it together with any text held for
            // the other end.
            m_InvalidTexts[propertyName] = text;
            CheckRange(out var isLowerValid, out var isUpperValid, out var lower, out var upper);
            // E.g. stored 0–100 and wanted 200–300: lower 200 fails against upper 100 and stays
            // held; upper 300 then checks 200–300 and, if the row accepts it, both ends are
            // written.
            if (isLowerValid && isUpperValid)
            {
                m_InvalidTexts.Remove(nameof(RangeLower));
                m_InvalidTexts.Remove(nameof(RangeUpper));
                Transmitter.RangeLower = lower;
                Transmitter.RangeUpper = upper;
            }
            RaiseDerivedProperties();
        }

        private void CheckRange(out bool isLowerValid, out bool isUpperValid, out double lower, out double upper)
        {
            // The stored values are the starting point; held entries replace them below.
            lower = Transmitter.RangeLower;
            upper = Transmitter.RangeUpper;
            if (!HasRange)
            {
                // Without a range every check passes, so SetRange drops the entries and writes
                // back the stored values unchanged.
                isLowerValid = true;
                isUpperValid = true;
                return;
            }

            var isLowerParsed = TryGetEnteredRangeValue(nameof(RangeLower), ref lower);
            var isUpperParsed = TryGetEnteredRangeValue(nameof(RangeUpper), ref upper);
            isLowerValid = isLowerParsed && SensorType.IsRangeLowerValid(lower, upper);
            // Each end is judged with both values, so a held entry on one side can change the
            // other side's flag.
            isUpperValid = isUpperParsed && SensorType.IsRangeUpperValid(lower, upper);
        }

        private bool TryGetEnteredRangeValue(string propertyName, ref double value)
        {
            if (!m_InvalidTexts.TryGetValue(propertyName, out var text))
            {
                // Nothing held, so the stored value stands and counts as parsed.
                return true;
            }

            if (!TryParse(text, out var entered))
            {
                // Unparsable text makes that end invalid and leaves value as stored.
                return false;
            }

            // Entries are typed in the transmitter's unit and converted to the sensor's base unit
            // before the check.
            value = SensorType.ConvertFromUnit(entered, Transmitter.Unit);
            return true;
        }

        private string FormatRangeValue(double value)
        {
            // Empty without a sensor row, as only the row can convert.
            return SensorType == null ? string.Empty : Format(SensorType.ConvertToUnit(value, Transmitter.Unit));
        }

        private string ErrorMonitoringText(bool isEnabled, ErrorIndication errorIndication)
        {
            // The short display name of the matching entry; First throws when no entry matches.
            return isEnabled ? ErrorIndications.First(indication => indication.ErrorIndication == errorIndication).DisplayNameShort : "Off";
        }

        private bool TryParse(string text, out double value)
        {
            // NaN and infinities parse but are refused, so typing them holds an entry.
            return m_Validator.TryUpdate(text, out value) && double.IsFinite(value);
        }

        // Rounded, in the current culture; adding 0.0 turns a rounded -0 into 0.
        private string Format(double value, int decimals = 2)
        {
            // E.g. 3.14159 with two decimals reads 3.14, and -0.004 rounds to -0 and reads 0.
            return m_Validator.ToString(Math.Round(value, decimals) + 0.0, false);
        }

        // 0 K means not read from a device.
        private string FormatAmbientTemperature(double kelvin)
        {
            // Current and extremes use one decimal where other temperatures use two.
            return kelvin <= 0.0 ? "-" : Format(ToDisplayTemperature(kelvin), 1);
        }

        private static string FormatDate(string date)
        {
            // A date in any other format is shown as stored; a parsed one uses the current
            // culture's short date.
            return DateTime.TryParseExact(date, Transmitter.DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
                ? parsed.ToString("d", CultureInfo.CurrentCulture)
                : date;
        }

        private double ToDisplayTemperature(double kelvin)
        {
            return TemperatureConverter.ConvertValue(kelvin, TemperatureUnit.Kelvin, Transmitter.Unit);
        }

        // Rounded to mK, which is what the device stores, so a limit entered in another unit is not missed by a hair.
        private double ToKelvin(double value)
        {
            return Math.Round(TemperatureConverter.ConvertValue(value, Transmitter.Unit, TemperatureUnit.Kelvin), 3);
        }

        private double ToDisplayDifference(double kelvin)
        {
            return TemperatureConverter.ConvertDifference(kelvin, TemperatureUnit.Kelvin, Transmitter.Unit);
        }

        private double ToKelvinDifference(double value)
        {
            // Rounded to millikelvin like ToKelvin.
            return Math.Round(TemperatureConverter.ConvertDifference(value, Transmitter.Unit, TemperatureUnit.Kelvin), 3);
        }

        private static bool IsAsciiText(string text, int maxLength)
        {
            // Null counts as valid; the length is in characters.
            return text == null || (text.Length <= maxLength && StringUtils.IsAscii(text));
        }

        private static bool IsLatin1Text(string text, int maxLength)
        {
            // E.g. 'é' (U+00E9) passes and '€' fails.
            return text == null || (text.Length <= maxLength && text.All(character => character <= '\u00FF'));
        }

        private static bool IsPtXResistanceInRange(double resistance)
        {
            return resistance >= MinPtXResistance && resistance <= MaxPtXResistance;
        }

        private static bool IsWireResistanceInRange(double resistance)
        {
            return resistance >= MinWireResistance && resistance <= MaxWireResistance;
        }

        private static bool IsFixedColdJunctionTemperatureInRange(double kelvin)
        {
            return kelvin >= MinFixedColdJunctionTemperature && kelvin <= MaxFixedColdJunctionTemperature;
        }

        // Any temperature above absolute zero.
        private static bool IsMeasuredTemperatureValid(double kelvin)
        {
            return kelvin >= 0.0;
        }

        private bool IsCorrectionInRange(double kelvin)
        {
            // Both ends are included, and the bound is taken from the transmitter.
            return Math.Abs(kelvin) <= Transmitter.MaxErrorCorrection;
        }
    }
}
