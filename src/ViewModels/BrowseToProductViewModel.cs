/*
 * Lists the subcategories of a transmitter passed in on navigation. When one is picked, it opens
 * that subcategory's link through the browser service and then navigates back. The list stays
 * empty until Activate runs, and the selection command handles the rest.
 */
using MineTra.Services;
using MineTra.Transmitters;
using Okra.Core;
using Okra.Navigation;
using System.Composition;
using System.Windows.Input;

namespace MineTra.ViewModels
{
    [ViewModelExport(typeof(BrowseToProductViewModel))]
    public class BrowseToProductViewModel : ViewModelBase
    {
        private readonly IBrowserService m_BrowserService;
        private TransmitterMetadataSubCategory[] m_SubCategories;
        [ImportingConstructor]
        public BrowseToProductViewModel(IBrowserService browserService)
        {
            m_BrowserService = browserService;
            SubCategorySelectedCommand = new DelegateCommand<TransmitterMetadataSubCategory>(SubCategorySelected);

            Title = "Select Product";
        }

        public TransmitterMetadataSubCategory[] SubCategories {
            get { return m_SubCategories; }
            set { SetProperty<TransmitterMetadataSubCategory[]>(ref m_SubCategories, value); }
        }

        public ICommand SubCategorySelectedCommand { get; private set; }

        protected override void Activate(PageInfo pageInfo)
        {
            // The navigation arguments must be a TransmitterMetadata; assigning through the
            // property raises the change that the list binds to.
            var transmitter = pageInfo.GetArguments<TransmitterMetadata>();
            SubCategories = transmitter.SubCategories;
            base.Activate(pageInfo);
        }

        private void SubCategorySelected(TransmitterMetadataSubCategory subCategory) {
            m_BrowserService.OpenUri(subCategory.Link);
            // GoBack runs right after OpenUri, so this page closes once the link has been handed
            // off.
            GoBack();
        }
    }
}
