/*
 * Whether monitoring data is shown as a plot or as numbers.
 */
namespace MineTra.ViewModels
{
    public enum MonitoringType
    {
        Plot,
        Numeric
    }
}
