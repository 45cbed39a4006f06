// Namespaces that files import but take nothing from; a namespace needs a type to be imported.
namespace MineTra.Resources
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace MineTra.Resources.Strings
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace MineTra.Globalization
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace MineTra.Common.Views
{
    internal static class NamespacePlaceholder
    {
    }
}
