using System;
using System.Linq;

namespace MineTra.Utilities
{
    public class TemperatureConverter
    {
        /// <summary>
        /// Convert from one unit of temperature into the another.
        /// </summary>
        /// <param name="value">Value in a current unit of temperature.</param>
        /// <param name="currentUnit">Unit of temperature to convert from.</param>
        /// <param name="newUnit">Unit of temperature to convert to.</param>
        /// <returns>Converted value in a new unit of temperature.</returns>
        public static double ConvertValue(double value, TemperatureUnit currentUnit, TemperatureUnit newUnit, bool round = false)
        {
            // Starts as the input so an unmatched target unit falls through unconverted instead of
            // failing.
            double newValue = value;

            // Same unit needs no arithmetic; only optional rounding applies, e.g. 21.6 with round
            // gives 22.
            if (currentUnit.Equals(newUnit))
            {
                if(round)
                {
                    return Math.Round(newValue);
                }

                return value;
            }
            else if (currentUnit == TemperatureUnit.Kelvin)
            {
                // Kelvin and Rankine share absolute zero, so Kelvin to Rankine only scales by 9/5,
                // e.g. 300 K is 540 R.
                if (newUnit == TemperatureUnit.Celcius)
                    newValue = value - 273.15;
                else if (newUnit == TemperatureUnit.Fahrenheit)
                    newValue = ((value * 9.0) / 5.0) - 459.67;
                else if (newUnit == TemperatureUnit.Rankine)
                    newValue = ((value * 9.0) / 5.0);
            }
            else if (currentUnit == TemperatureUnit.Celcius)
            {
                // Celsius adds 273.15 for Kelvin; for Fahrenheit 100 C becomes 212 F.
                if (newUnit == TemperatureUnit.Kelvin)
                    newValue = value + 273.15;
                else if (newUnit == TemperatureUnit.Fahrenheit)
                    newValue = ((value * 9.0) / 5.0) + 32;
                else if (newUnit == TemperatureUnit.Rankine)
                    newValue = ((value * 9.0) / 5.0) + 491.67;
            }
            else if (currentUnit == TemperatureUnit.Fahrenheit)
            {
                // Fahrenheit is shifted by 459.67 to reach absolute zero before scaling, e.g. 32 F
                // is 273.15 K.
                if (newUnit == TemperatureUnit.Kelvin)
                    newValue = ((value + 459.67) * 5.0) / 9.0;
                else if (newUnit == TemperatureUnit.Celcius)
                    newValue = ((value - 32) * 5.0) / 9.0;
                else if (newUnit == TemperatureUnit.Rankine)
                    newValue = value + 459.67;
            }
            else if (currentUnit == TemperatureUnit.Rankine)
            {
                // Rankine to Kelvin only scales by 5/9, e.g. 540 R is 300 K.
                if (newUnit == TemperatureUnit.Kelvin)
                    newValue = (value * 5.0) / 9.0;
                else if (newUnit == TemperatureUnit.Celcius)
                    newValue = ((value - 491.67) * 5.0) / 9.0;
                else if (newUnit == TemperatureUnit.Fahrenheit)
                    newValue = value - 459.67;
            }
            else
            {
                // Reached only for a source unit outside the four handled here.
                throw new Exception("Unknown temperature unit.");
            }

            // Math.Round uses banker's rounding by default, so 2.5 rounds to 2 and 3.5 to 4.
            if (round)
            {
                return Math.Round(newValue);
            }

            return newValue;
        }

        /// <summary>
        /// Convert difference of temperature from one unit of temperature into another.
        /// </summary>
        /// <param name="value">Value in a current unit of temperature.</param>
        /// <param name="currentUnit">Unit of temperature to convert from.</param>
        /// <param name="newUnit">Unit of temperature to convert to.</param>
        /// <returns>Converted value in a new unit of temperature.</returns>
        public static double ConvertDifference(double value, TemperatureUnit currentUnit, TemperatureUnit newUnit)
        {
            // A difference has no offset, only the degree size: Kelvin and Celsius degrees are
            // equal, as are Fahrenheit and Rankine, e.g. a 10 K rise is an 18 F rise.
            if (newUnit == currentUnit)
                return value;
            else if (currentUnit == TemperatureUnit.Kelvin || currentUnit == TemperatureUnit.Celcius)
            {
                if (newUnit == TemperatureUnit.Kelvin || newUnit == TemperatureUnit.Celcius)
                    return value;
                else if (newUnit == TemperatureUnit.Fahrenheit || newUnit == TemperatureUnit.Rankine)
                    return ((value * 9.0) / 5.0);
            }
            else if (currentUnit == TemperatureUnit.Fahrenheit || currentUnit == TemperatureUnit.Rankine)
            {
                if (newUnit == TemperatureUnit.Kelvin || newUnit == TemperatureUnit.Celcius)
                    return (value * 5.0) / 9.0;
                else if (newUnit == TemperatureUnit.Fahrenheit || newUnit == TemperatureUnit.Rankine)
                    return value;
            }
            else
            {
                throw new Exception("Unknown temperature unit.");
            }
            // Reached only when the source unit is handled but the target unit is not.
            return 0;
        }
    }
}
