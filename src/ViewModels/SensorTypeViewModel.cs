/*
 * Edits a transmitter's sensor settings: the sensor type, the wire count and the cold junction
 * mode, and decides which groups of settings the page shows. Sensor types come as a flat list in
 * which one name can appear several times, once for each wire count. The page picks a name first
 * and then a wire count, and each choice writes the matching entry to
 * TransmitterViewModel.SensorType. Activate sets TransmitterViewModel from the navigation
 * arguments, and the setters read it without a null check, so Activate must run before they are
 * used. After each change the setters raise events for the dependent flags and the picture,
 * because those getters compute their values from the transmitter and keep no state of their own.
 */
using System;
using System.Composition;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using MineTra.Services;
using MineTra.Transmitters;
using MineTra.Utilities;
using MineTra.Views;
using Okra.Core;
using Okra.Navigation;
using Xamarin.Forms;

namespace MineTra.ViewModels
{
  [ViewModelExport(typeof(SensorTypeViewModel))]
  public class SensorTypeViewModel : ViewModelBase
  {
    private int[] m_Wires;
    private readonly ISettingsService m_SettingsService;
    private string m_SelectedSensorTypeName;

    [ImportingConstructor]
    public SensorTypeViewModel(ISettingsService settingsService)
    {
      m_SettingsService = settingsService;
      // Every member of the enum is offered as a cold junction choice.
      ColdJunctionTemperatureTypes = Enum.GetValues(typeof(ColdJunctionTemperatureType))
          .OfType<ColdJunctionTemperatureType>()
          .ToArray();
      SelectSensorTypeCommand = new DelegateCommand(SelectSensorType);
      Title = "Sensor settings";
    }

    public TransmitterViewModel TransmitterViewModel
    {
      get => m_TransmitterViewModel;
      private set => SetProperty(ref m_TransmitterViewModel, value);
    }

    private TransmitterViewModel m_TransmitterViewModel;

    public ICommand SelectSensorTypeCommand { get; private set; }

    public string SelectedSensorTypeName
    {
      get => m_SelectedSensorTypeName;
      set
      {
        if (!SetProperty(ref m_SelectedSensorTypeName, value))
        {
          return;
        }

        // Collects every entry with the chosen name; these differ only by wire count, for example
        // one name listed with 2, 3 and 4 wires.
        var sensorTypes = TransmitterViewModel.Transmitter.SensorTypes
            .Where(type => type.Name == m_SelectedSensorTypeName);
        // The current sensor type is kept when it has this name, so opening the page changes nothing.
        var sensorType = sensorTypes.FirstOrDefault(type => type == TransmitterViewModel.SensorType) ?? sensorTypes.FirstOrDefault();
        TransmitterViewModel.SensorType = sensorType;
        // Writes the field directly so that the setter is not entered again, taking the name from
        // the chosen entry.
        m_SelectedSensorTypeName = sensorType.Name;

        // Wire counts come from the same entries, so a name listed with 2, 3 and 4 wires gives the
        // picker three values and makes IsWiresSettingsAvailable true; a name with a single entry
        // makes it false.
        Wires = sensorTypes
            .Select(type => type.Wires)
            .ToArray();
        SelectedWires = sensorType.Wires;

        // These getters read SensorType or TransmitterViewModel, which changed above, so every
        // binding must be told to read them again.
        OnPropertyChanged(() => IsColdJunctionTemperatureSettingsAvailable);
        OnPropertyChanged(() => IsPtXResistanceSettingAvailable);
        OnPropertyChanged(() => IsWiresSettingsAvailable);
        OnPropertyChanged(() => IsCallendarVanDusenSettingsAvailable);
        OnPropertyChanged(() => SelectedColdJunctionTemperatureType);
        OnPropertyChanged(() => WiringPicture);
        OnPropertyChanged(() => HasWiringPicture);
        OnPropertyChanged(() => TransmitterViewModel);
        OnPropertyChanged(() => IsFixedColdJunctionTemperatureSettingAvailable);
      }
    }

    public int[] Wires
    {
      get => m_Wires;
      private set => SetProperty(ref m_Wires, value);
    }

    public int? SelectedWires
    {
      get => m_SelectedWires;
      set
      {
        // A null from the picker falls back to the wire count of the current sensor type.
        if (value == null)
        {
          value = TransmitterViewModel.SensorType.Wires;
        }

        m_SelectedWires = value;
        var sensorType = TransmitterViewModel.Transmitter.SensorTypes.FirstOrDefault(
            type => type.Name == SelectedSensorTypeName && type.Wires == m_SelectedWires);

        // When no entry has this name and this wire count, the field keeps the new value, but
        // SensorType and the change events stay as they were.
        if (sensorType == null)
        {
          return;
        }

        TransmitterViewModel.SensorType = sensorType;
        OnPropertyChanged("SelectedWires");
        OnPropertyChanged(() => WiringPicture);
        OnPropertyChanged(() => HasWiringPicture);
      }
    }
    public bool IsWiresSettingsAvailable => Wires != null && Wires.Length > 1;

    private int? m_SelectedWires;
    public ColdJunctionTemperatureType[] ColdJunctionTemperatureTypes { get; private set; }

    public ColdJunctionTemperatureType? SelectedColdJunctionTemperatureType
    {
      get => TransmitterViewModel?.Transmitter?.ColdJunctionTemperatureType ?? ColdJunctionTemperatureType.Fixed;
      set
      {
        if (TransmitterViewModel?.Transmitter == null)
        {
          return;
        }

        // Writing the mode that is already set changes nothing and raises no events.
        if (TransmitterViewModel?.Transmitter?.ColdJunctionTemperatureType == value)
        {
          return;
        }

        if (!value.HasValue)
        {
          return;
        }

        TransmitterViewModel.Transmitter.ColdJunctionTemperatureType = value.Value;
        // The wiring picture depends on the cold junction mode, so it is fetched again for the new
        // mode.
        TransmitterViewModel.WiringPicture = TransmitterViewModel.SensorType.GetWiringPicture(value.Value);
        OnPropertyChanged(() => IsColdJunctionTemperatureSettingsAvailable);
        OnPropertyChanged(() => IsFixedColdJunctionTemperatureSettingAvailable);
        OnPropertyChanged(() => WiringPicture);
        OnPropertyChanged(() => HasWiringPicture);
      }
    }

    public bool IsColdJunctionTemperatureSettingsAvailable
    {
      get
      {
        if (TransmitterViewModel == null)
        {
          return false;
        }

        return TransmitterViewModel.SensorType.IsColdJunctionTemperatureConfigurable;
      }
    }

    public bool IsFixedColdJunctionTemperatureSettingAvailable
    {
      get
      {
        if (TransmitterViewModel == null)
        {
          return false;
        }

        if (TransmitterViewModel.SensorType.IsColdJunctionTemperatureConfigurable)
        {
          // The fixed temperature setting is shown only when the sensor allows cold junction
          // settings and Fixed is the chosen mode.
          return SelectedColdJunctionTemperatureType == ColdJunctionTemperatureType.Fixed;
        }

        return false;
      }
    }

    public bool IsCallendarVanDusenSettingsAvailable
    {
      get
      {
        if (TransmitterViewModel == null)
        {
          return false;
        }

        return TransmitterViewModel.SensorType.IsCallendarVanDusenConfigurable;
      }
    }

    public bool IsPtXResistanceSettingAvailable
    {
      get
      {
        if (TransmitterViewModel == null)
        {
          return false;
        }

        return TransmitterViewModel.SensorType.IsPtXResistanceConfigurable;
      }
    }

    public string WiringPicture
    {
      get
      {
        if (TransmitterViewModel == null)
        {
          return "";
        }

        return TransmitterViewModel.WiringPicture;
      }
    }

    public bool HasWiringPicture
    {
      get
      {
        if (TransmitterViewModel == null)
        {
          return false;
        }

        return TransmitterViewModel.HasWiringPicture;
      }
    }

    public string PtXResistanceTitle
    {
      get
      {
        // 273.15 K is shown in the transmitter's unit, or in the app setting before a transmitter
        // is attached; the label uses the display name of that same unit.
        var unit = TransmitterViewModel != null ? TransmitterViewModel.Transmitter.Unit : m_SettingsService.CurrentTemperatureUnit.Unit;
        // 273.15 K is 0 °C; in Fahrenheit it becomes 32, shown without decimals by the N0 format.
        var sensorTemp = TemperatureConverter.ConvertValue(273.15, TemperatureUnit.Kelvin, unit, false);
        return $"Pt X resistance at {sensorTemp:N0} {TemperatureUnitViewModel.GetDisplayName(unit)} (10 - 1000 Ω)";
      }
    }

    protected override void Activate(PageInfo pageInfo)
    {
      TransmitterViewModel = pageInfo.GetArguments<TransmitterViewModel>();
      // Starts from the entry whose Type matches the transmitter's stored sensor type. Setting the
      // name first fills Wires, and the wire count then picks the exact entry.
      var sensorType = TransmitterViewModel.Transmitter.SensorTypes.First(current => current.Type == TransmitterViewModel.Transmitter.SensorType);
      SelectedSensorTypeName = sensorType.Name;
      SelectedWires = sensorType.Wires;
      base.Activate(pageInfo);
    }

    protected override void NavigatedTo(PageNavigationMode navigationMode)
    {
      base.NavigatedTo(navigationMode);

      // On Back the title, which depends on the transmitter's unit, and the transmitter itself are
      // raised again so that bindings re-read them.
      if (navigationMode == PageNavigationMode.Back)
      {
        OnPropertyChanged(() => PtXResistanceTitle);
        OnPropertyChanged(() => TransmitterViewModel);
      }
    }

    private async void SelectSensorType()
    {
      var viewModel = new SelectSensorTypeViewModel();
      viewModel.SensorTypes = TransmitterViewModel.Transmitter.SensorTypes;
      viewModel.SelectedSensorTypeName = SelectedSensorTypeName;
      // Awaiting this source's task after pushing the modal page holds the rest of the method
      // until the task completes.
      viewModel.TaskCompletionSource = new System.Threading.Tasks.TaskCompletionSource<bool>();
      var view = new SelectSensorTypeView();
      view.BindingContext = viewModel;
      await Application.Current.MainPage.Navigation.PushModalAsync(view);
      await viewModel.TaskCompletionSource.Task;
      // The first entry with the chosen name is used, and the name and wire count setters then
      // refresh the wire list, the flags and the picture.
      var sensorType = TransmitterViewModel.Transmitter.SensorTypes
          .Where(type => type.Name == viewModel.SelectedSensorTypeName).FirstOrDefault();
      TransmitterViewModel.SensorType = sensorType;
      SelectedSensorTypeName = sensorType.Name;
      SelectedWires = sensorType.Wires;
    }
  }
}
