/*
 * Lets the user pick a sampling interval from those the settings service supports, and writes each
 * pick straight back to the service. Each supported interval is wrapped in a
 * SamplingIntervalViewModel, and the current setting is preselected by matching its value.
 */
using MineTra.Services;
using Okra.Navigation;
using System.Collections.Generic;
using System.Composition;
using System.Linq;

namespace MineTra.ViewModels
{
  [ViewModelExport(typeof(MonitoringSettingsViewModel))]
  public class MonitoringSettingsViewModel : ViewModelBase
  {
    private SamplingIntervalViewModel m_SelectedSamplingInterval;
    private readonly ISettingsService m_SettingsService;

    [ImportingConstructor]
    public MonitoringSettingsViewModel(ISettingsService settingsService)
    {
      Title = "Settings";

      m_SettingsService = settingsService;
      SamplingIntervals = m_SettingsService.SupportedSamplingIntervals.ToList().Select(samplingInterval => new SamplingIntervalViewModel(samplingInterval)).ToList();
      // If no item matches the stored interval, FirstOrDefault yields null, the setter ignores it,
      // and nothing is preselected.
      SelectedSamplingInterval = SamplingIntervals.Where(x => x.SamplingInterval == m_SettingsService.SamplingInterval).FirstOrDefault();
    }

    public List<SamplingIntervalViewModel> SamplingIntervals { get; private set; }

    /// <summary>
    /// Typed as object. A null value is ignored, so clearing the selection never overwrites the
    /// stored setting.
    /// </summary>
    public object SelectedSamplingInterval
    {
      get { return m_SelectedSamplingInterval; }
      set
      {
        if (value == null) return;
        SetProperty(ref m_SelectedSamplingInterval, value as SamplingIntervalViewModel);
        m_SettingsService.SamplingInterval = m_SelectedSamplingInterval.SamplingInterval;
      }
    }
  }
}
