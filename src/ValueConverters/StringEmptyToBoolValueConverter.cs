// The value converter that NavigationButton declares as StringEmptyToBoolValueConverter: true when the text is not
// empty, so an empty second line is hidden.
namespace MineTra.ValueConverters
{
    public class StringEmptyToBoolValueConverter : MineTra.Converters.StringNullOrEmptyBoolConverter
    {
    }
}
