// Stand-in for Okra.Navigation's PageExportAttribute and ViewModelExportAttribute (Okra framework): System.Composition
// exports of a page and of its view model under a contract named after the page: "Home", or the view model's type.
using System;
using System.Composition;

namespace Okra.Navigation
{
    public sealed class PageExportAttribute : ExportAttribute
    {
        public PageExportAttribute(string pageName)
            : base(PageContracts.Page(pageName), typeof(object))
        {
        }

        public PageExportAttribute(Type viewModelType)
            : this(PageContracts.NameOf(viewModelType))
        {
        }
    }

    public sealed class ViewModelExportAttribute : ExportAttribute
    {
        public ViewModelExportAttribute(string pageName)
            : base(PageContracts.ViewModel(pageName), typeof(object))
        {
        }

        public ViewModelExportAttribute(Type viewModelType)
            : this(PageContracts.NameOf(viewModelType))
        {
        }
    }

    internal static class PageContracts
    {
        public static string NameOf(Type viewModelType) => viewModelType.FullName;

        public static string Page(string pageName) => "Page:" + pageName;

        public static string ViewModel(string pageName) => "ViewModel:" + pageName;
    }
}
