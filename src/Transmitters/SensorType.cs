/*
 * Describes one kind of sensor: its limits, minimum span, filter levels, wiring pictures and which
 * extra settings apply. ConvertToUnit and FormatValue translate a value from the sensor's own unit
 * into the unit shown to the user, ConvertFromUnit turns an entered value back, and
 * UnitDisplayName gives the matching label. IsRangeLowerValid and IsRangeUpperValid test a
 * proposed range against the limits and MinSpan with no unit conversion.
 */
using System;
using MineTra.Utilities;

namespace MineTra.Transmitters
{
    public class SensorType
    {
        /// <summary>
        /// Slack allowed beyond LowerLimit and UpperLimit, so a value that lands just outside a
        /// limit still passes. With LowerLimit 73.15, a lower value of 73.06 passes and 73.04
        /// fails. MinSpan gets no slack.
        /// </summary>
        private const double ValidationEpsilon = 0.1;

        public SensorType
        (
            string group,
            string name,
            byte   type,
            int    wires,
            int    hart,
            int    profibus,
            SensorUnit unit,
            double upperLimit,
            double lowerLimit,
            double minSpan,
            double[] filterLevels,
            int    defaultFilterLevelIndex
        )
        {
            // The parameter list puts upperLimit before lowerLimit, so a call site that swaps them
            // makes both range checks wrong.
            Group = group;
            Name = name;
            Type = type;
            Wires = wires;
            Hart = hart;
            Profibus = profibus;
            Unit = unit;
            LowerLimit = lowerLimit;
            UpperLimit = upperLimit;
            MinSpan = minSpan;
            FilterLevels = filterLevels;
            DefaultFilterLevelIndex = defaultFilterLevelIndex;
        }
        //----------------------------------------------------------------------------
        public string Group {
            get;
            set;
        }
        //----------------------------------------------------------------------------
        public string Name {
            get;
            set;
        }
        //----------------------------------------------------------------------------
        public byte Type {
            get;
            set;
        }
        //----------------------------------------------------------------------------
        public int Wires {
            get;
            set;
        }
        //----------------------------------------------------------------------------
        int Hart {
            // Hart, Profibus and Unit have no access modifier and so are private. Code outside
            // this class reaches the unit only through the methods below, and each of them
            // switches on it.
            get;
            set;
        }
        //----------------------------------------------------------------------------
        int Profibus {
            get;
            set;
        }
        //----------------------------------------------------------------------------
        SensorUnit Unit {
            get;
            set;
        }
        //----------------------------------------------------------------------------
        public double UpperLimit {
            get;
            set;
        }
        //----------------------------------------------------------------------------
        public double LowerLimit {
            get;
            set;
        }
        //----------------------------------------------------------------------------
        public double MinSpan {
            get;
            set;
        }
        //----------------------------------------------------------------------------
        public double[] FilterLevels {
            get;
            set;
        }
        //----------------------------------------------------------------------------
        public int DefaultFilterLevelIndex {
            get;
            set;
        }
        //----------------------------------------------------------------------------
        public double DefaultFilterLevel {
            get
            {
                // Throws if FilterLevels is null or DefaultFilterLevelIndex falls outside it, such
                // as index 2 on a two-entry table.
                return FilterLevels[DefaultFilterLevelIndex];
            }
        }
        //----------------------------------------------------------------------------
        public string NormalWiringPicture { 
            get;
            set;
        }
        //----------------------------------------------------------------------------
        public string AlternativeWiringPicture {
            get;
            set;
        }
        //----------------------------------------------------------------------------
        public bool IsColdJunctionTemperatureConfigurable {
            // The four capability flags have internal setters and stay false unless code in the
            // same assembly sets them. GetWiringPicture reads the cold-junction flag.
            get;
            internal set;
        }
        //----------------------------------------------------------------------------
        public bool IsPtXResistanceConfigurable {
            get;
            internal set;
        }
        //----------------------------------------------------------------------------
        public bool IsWireResistanceConfigurable {
            get;
            internal set;
        }
        //----------------------------------------------------------------------------
        public bool IsCallendarVanDusenConfigurable {
            get;
            internal set;
        }
        //----------------------------------------------------------------------------
        public string GetWiringPicture(ColdJunctionTemperatureType coldJunctionTemperatureType)
        {
            // The alternative picture is used only when both conditions hold; External on a sensor
            // without the flag still gets the normal picture.
            if (IsColdJunctionTemperatureConfigurable && coldJunctionTemperatureType == ColdJunctionTemperatureType.External) {
                return AlternativeWiringPicture;
            }
            return NormalWiringPicture;
        }
        //----------------------------------------------------------------------------
        public string FormatMinSpan(TemperatureUnit currentTemperatureUnit)
        {
            // A span is a difference, so Fahrenheit needs only the 9/5 factor with no offset: a
            // span of 10 shows as 18. Kelvin and Celsius spans are equal and pass through
            // unchanged. Volt spans show in millivolts, so 0.5 becomes 500. N0 rounds to a whole
            // number with the current culture's group separator, so 1234.6 shows as 1,235 in
            // en-US.
            switch (Unit) {
                case SensorUnit.Kelvin:
                case SensorUnit.Celsius:
                    if (currentTemperatureUnit == TemperatureUnit.Fahrenheit) {
                        return string.Format("{0:N0}", MinSpan * 9.0 / 5.0);
                    } else {
                        return string.Format("{0:N0}", MinSpan);
                    }
                case SensorUnit.Ohm:
                case SensorUnit.Percent: 
                    return string.Format("{0:N0}", MinSpan);
                case SensorUnit.Volt:
                    return string.Format("{0:N0}", MinSpan * 1000.0);
                case SensorUnit.MilliVolt: 
                    return string.Format("{0:N0}", MinSpan);
            }
            // Any SensorUnit value not listed above yields the text "0".
            return "0";
        }
        //----------------------------------------------------------------------------
        public string FormatValue(double value, TemperatureUnit currentTemperatureUnit)
        {
            // Unlike spans, absolute values go through TemperatureConverter.ConvertValue from the
            // sensor's own temperature unit to the shown one and are then rounded by N0. A volt
            // value of 0.25 shows as 250.
            switch (Unit) {
                case SensorUnit.Kelvin: 
                    return string.Format("{0:N0}", TemperatureConverter.ConvertValue(value, TemperatureUnit.Kelvin, currentTemperatureUnit));
                case SensorUnit.Celsius: 
                    return string.Format("{0:N0}", TemperatureConverter.ConvertValue(value, TemperatureUnit.Celcius, currentTemperatureUnit));
                case SensorUnit.Ohm:
                case SensorUnit.Percent: 
                    return string.Format("{0:N0}", value);
                case SensorUnit.Volt:
                    return string.Format("{0:N0}", value * 1000.0);
                case SensorUnit.MilliVolt: 
                    return string.Format("{0:N0}", value);
            }
            return "0";
        }
        //----------------------------------------------------------------------------
        public double ConvertToUnit(double value, TemperatureUnit newTemperatureUnit)
        {
            // Applies the same conversions as FormatValue but returns a number without rounding,
            // so 0.25 V returns 250.0. An unlisted unit returns 0.
            switch (Unit) {
                case SensorUnit.Kelvin: 
                    return TemperatureConverter.ConvertValue(value, TemperatureUnit.Kelvin, newTemperatureUnit);
                case SensorUnit.Celsius: 
                    return TemperatureConverter.ConvertValue(value, TemperatureUnit.Celcius, newTemperatureUnit);
                case SensorUnit.Ohm:
                case SensorUnit.MilliVolt:
                case SensorUnit.Percent:
                    return value;
                case SensorUnit.Volt:
                    return value * 1000.0;
            }
            return 0;
        }
        //----------------------------------------------------------------------------
        public double ConvertFromUnit(double value, TemperatureUnit currentTemperatureUnit)
        {
            // Inverse of ConvertToUnit: temperatures convert from the shown unit back to the
            // sensor's unit, and millivolts divide back to volts (250 gives 0.25). Every other
            // unit, listed or not, comes back unchanged.
            switch (Unit) {
                case SensorUnit.Kelvin: 
                    return TemperatureConverter.ConvertValue(value, currentTemperatureUnit, TemperatureUnit.Kelvin);
                case SensorUnit.Celsius: 
                    return TemperatureConverter.ConvertValue(value, currentTemperatureUnit, TemperatureUnit.Celcius);
                case SensorUnit.Volt:
                    return value / 1000.0;
            }
            return value;
        }
        //----------------------------------------------------------------------------
        public string UnitDisplayName(TemperatureUnit currentTemperatureUnit)
        {
            switch (Unit) {
                case SensorUnit.Kelvin: 
                case SensorUnit.Celsius: 
                    // Temperature sensors are labelled with the user's chosen unit, not with their
                    // own.
                    switch (currentTemperatureUnit) {
                        case TemperatureUnit.Celcius:
                            return "°C";
                        case TemperatureUnit.Kelvin:
                            return "K";
                        case TemperatureUnit.Fahrenheit:
                            return "°F";
                        default: 
                            return string.Empty;
                    }
                case SensorUnit.Ohm: 
                    return "Ω";
                case SensorUnit.Percent:
                    return "%";
                // Volt shares the mV label because ConvertToUnit and FormatValue scale volt values
                // by 1000.
                case SensorUnit.Volt:
                case SensorUnit.MilliVolt: 
                    return "mV";
            }
            return string.Empty;
        }
        //----------------------------------------------------------------------------
        public bool IsRangeLowerValid(double rangeLower, double rangeUpper)
        {
            // Checks only LowerLimit and the span; the upper limit is left to IsRangeUpperValid,
            // so a full check needs both methods. The span test has no slack: lower 0, upper 9.99
            // and MinSpan 10 fails.
            if (rangeLower < LowerLimit - ValidationEpsilon) {
                return false;
            }

            if (rangeUpper - rangeLower < MinSpan) {
                return false;
            }

            return true;
        }
        //----------------------------------------------------------------------------
        public bool IsRangeUpperValid(double rangeLower, double rangeUpper)
        {
            // Mirror of IsRangeLowerValid for the upper side: with UpperLimit 100, an upper value
            // of 100.05 passes and 100.2 fails.
            if (rangeUpper > UpperLimit + ValidationEpsilon) {
                return false;
            }

            if (rangeUpper - rangeLower < MinSpan) {
                return false;
            }

            return true;
        }
    }
}
