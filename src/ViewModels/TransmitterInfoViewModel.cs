/*
 * Shows information about one transmitter and offers actions on it: reset to defaults, change
 * password, open its product page, and export its configuration as a file or as PDF. The
 * transmitter view model arrives as the navigation argument in Activate, and every action reads it
 * from there, so the commands depend on activation having run. Reset and password change both
 * navigate to the connect page with an action argument and differ only in the completeNavigation
 * flag.
 */
using MineTra.Enums;
using MineTra.Services;
using MineTra.Transmitters;
using Okra;
using Okra.Core;
using Okra.Navigation;
using System.Composition;
using System.Windows.Input;

namespace MineTra.ViewModels {
    [ViewModelExport(typeof(TransmitterInfoViewModel))]
    public class TransmitterInfoViewModel : ViewModelBase {

        [ImportingConstructor]
        public TransmitterInfoViewModel(IDialogService dialogService, IBrowserService browserService, IExportService exportService) {
            DialogService = dialogService;
            BrowserService = browserService;
            ExportService = exportService;
            Title = "Transmitter information";
            ResetToDefaultCommand = new DelegateCommand(() => { ResetToDefault(); });
            ChangePasswordCommand = new DelegateCommand(() => { ChangePassword(); });
            BrowseToProductPageCommand = new DelegateCommand(() => { BrowseToProductPage(); });
            ExportConfigCommand = new DelegateCommand(() => { ExportConfig(); });
            ExportPdfConfigCommand = new DelegateCommand(() => { ExportPdfConfig(); });
        }

        private TransmitterViewModel m_TransmitterViewModel;
        public TransmitterViewModel TransmitterViewModel {
            get {
                return m_TransmitterViewModel;
            }
            set {
                SetProperty(ref m_TransmitterViewModel, value);
            }
        }

        public ICommand ResetToDefaultCommand { get; private set; }
        public ICommand ChangePasswordCommand { get; private set; }
        public ICommand ExportConfigCommand { get; private set; }
        public ICommand ExportPdfConfigCommand { get; private set; }
        public ICommand BrowseToProductPageCommand { get; private set; }

        /// <summary>
        /// Raises the change notification for TransmitterViewModel again once navigation arrives,
        /// so bindings refresh even if Activate assigned the same instance as before.
        /// </summary>
        protected override void NavigatedTo(PageNavigationMode navigationMode) {
            base.NavigatedTo(navigationMode);
            OnPropertyChanged<TransmitterViewModel>(() => TransmitterViewModel);
        }

        /// <summary>
        /// The argument is stored before the base activation runs, so TransmitterViewModel is
        /// already in place during that call.
        /// </summary>
        protected override void Activate(PageInfo pageInfo) {
            this.TransmitterViewModel = pageInfo.GetArguments<TransmitterViewModel>();
            base.Activate(pageInfo);
        }

        private IDialogService DialogService { get; set; }
        private IBrowserService BrowserService { get; set; }
        private IExportService ExportService { get; set; }

        private void ResetToDefault() {
            NavigationManager.NavigateTo(typeof(ConnectViewModel),
                new ConnectDeviceArguments(ConnectDeviceAction.ResetToDefault),
                completeNavigation: true);
        }

        private void ChangePassword() {
            NavigationManager.NavigateTo(typeof(ConnectViewModel), 
                new ConnectDeviceArguments(ConnectDeviceAction.ChangePassword),
                completeNavigation: false);
        }

        /// <summary>
        /// Looks up the transmitter's product id in its metadata; a match opens that subcategory's
        /// link in the browser, otherwise the app navigates to the product browsing page and passes
        /// it the whole metadata.
        /// </summary>
        private void BrowseToProductPage() {
            var metadata = this.TransmitterViewModel.Transmitter.Metadata;
            var subCategory = metadata.GetSubCategoryByProductId(TransmitterViewModel.Transmitter.ProductId);
            if (subCategory != null) {
                this.BrowserService.OpenUri(subCategory.Link);
            }
            else {
                NavigationManager.NavigateTo(typeof(BrowseToProductViewModel), metadata, completeNavigation: false);
            }
        }

        /// <summary>
        /// Hands the transmitter to the export service; because the method is async void, the
        /// command returns to its caller before the export finishes.
        /// </summary>
        private async void ExportConfig() {
            await ExportService.ExportAsync(TransmitterViewModel.Transmitter);
        }

        private async void ExportPdfConfig() {
            await ExportService.ExportAsPdfAsync(TransmitterViewModel.Transmitter);
        }


    }
}
