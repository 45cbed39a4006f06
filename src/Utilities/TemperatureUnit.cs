/*
 * Temperature units as byte codes; the values are 32, 33, 35 and 36.
 */
namespace MineTra.Utilities
{
    public enum TemperatureUnit : byte
    {
        Celcius = 32,
        Fahrenheit = 33,
        Kelvin = 35,
        Rankine = 36
    }
}
