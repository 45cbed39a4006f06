/*
 * Two error indication settings: DownScale or UpScale.
 */
namespace MineTra.Transmitters
{
    public enum ErrorIndication
    {
        DownScale,
        UpScale
    }
}
