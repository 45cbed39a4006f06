/*
 * Measurement units a sensor value can have, with None first.
 */
namespace MineTra.Transmitters
{
    public enum SensorUnit
    {
        None,
        Kelvin,
        Celsius,
        Ohm,
        Volt,
        MilliVolt,
        Percent,
    }
}
