/*
 * Cold junction source, stored as a byte with values one to three.
 */
namespace MineTra.Transmitters
{
    public enum ColdJunctionTemperatureType : byte
    {
        Internal = 0x01,
        External = 0x02,
        Fixed = 0x03
    }
}
