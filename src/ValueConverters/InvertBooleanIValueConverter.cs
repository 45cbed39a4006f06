// The value converter that the pages declare as InvertBooleanIValueConverter: true when the value is not true.
namespace MineTra.ValueConverters
{
    public class InvertBooleanIValueConverter : MineTra.Converters.InvertBooleanConverter
    {
    }
}
