/*
 * Lists the transmitter types the user may create and starts a new project from the one picked.
 * Each time the page is shown, the list is rebuilt from the transmitter service, keeping only
 * creatable entries ordered by priority and then by name. The list is dropped again when the page
 * is left. A tap on the command and a write to SelectedTransmitter both follow the same path:
 * build a transmitter from the metadata, make it the current project, and navigate to the
 * configuration page with that project.
 */
using System.Composition;
using System.Linq;
using System.Windows.Input;
using MineTra.Data;
using MineTra.Services;
using MineTra.Transmitters;
using Okra.Core;
using Okra.Navigation;

namespace MineTra.ViewModels
{
  [ViewModelExport(typeof(SelectTransmitterViewModel))]
  public class SelectTransmitterViewModel : ViewModelBase
  {
    private readonly ITransmitterService m_TransmitterService;
    private readonly TransmitterFactory m_TransmitterFactory;
    private readonly IProjectService m_ProjectService;
    private readonly ISettingsService m_SettingsService;
    public ICommand TransmitterSelectedCommand { get; set; }

    [ImportingConstructor]
    public SelectTransmitterViewModel(ITransmitterService transmitterService, TransmitterFactory transmitterFactory, IProjectService projectService, ISettingsService settingsService)
    {
      m_TransmitterService = transmitterService;
      m_TransmitterFactory = transmitterFactory;
      m_ProjectService = projectService;
      m_SettingsService = settingsService;
      Title = "Select transmitter";
      // The command only writes SelectedTransmitter, so the setter is the single place where a
      // project is created.
      TransmitterSelectedCommand = new DelegateCommand<TransmitterMetadataViewModel>(OnTransmitterSelected);
    }

    private void OnTransmitterSelected(TransmitterMetadataViewModel transmitterViewModel)
    {
      SelectedTransmitter = transmitterViewModel;
    }

    public TransmitterMetadataViewModel[] Transmitters
    {
      get => m_Transmitters;
      private set => SetProperty(ref m_Transmitters, value);
    }

    protected override void NavigatedTo(PageNavigationMode navigationMode)
    {
      Transmitters = m_TransmitterService.Transmitters
          .Where(metadata => metadata.IsCreatable)
          .OrderBy(metadata => metadata.Priority)
          .ThenBy(metadata => metadata.Name)
          .Select(metadata => new TransmitterMetadataViewModel(metadata))
          .ToArray();
      base.NavigatedTo(navigationMode);
    }

    protected override void NavigatingFrom(PageNavigationMode navigationMode)
    {
      // Cleared while the page is away; NavigatedTo builds a fresh list the next time the page is
      // shown.
      Transmitters = null;
      base.NavigatingFrom(navigationMode);
    }

    private TransmitterMetadataViewModel[] m_Transmitters;
    private TransmitterMetadataViewModel m_SelectedTransmitter;

    public object SelectedTransmitter
    {
      get => m_SelectedTransmitter;

      set
      {
        var transmitterViewModel = (TransmitterMetadataViewModel)value;
        // Selecting the item that is already selected changes nothing and starts no new project.
        if (!SetProperty(ref m_SelectedTransmitter, transmitterViewModel))
        {
          return;
        }

        var projectViewModel = new ProjectViewModel(m_TransmitterFactory.Create(transmitterViewModel.TransmitterMetadata));
        m_ProjectService.CurrentProject = projectViewModel;
        // The project is stored on the service before navigating, and the same instance is also
        // passed as the page argument.
        NavigationManager.NavigateTo(typeof(ConfigurationViewModel), projectViewModel, true);
      }
    }
  }
}
