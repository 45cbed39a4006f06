/*
 * Bundles what a monitoring view model receives: the transmitter view model, the connection
 * service to use, and a fake-data flag that defaults to false. Values are set only in the
 * constructor.
 */
using MineTra.Services;

namespace MineTra.ViewModels
{
    public class MonitoringViewModelArguments
    {
        public MonitoringViewModelArguments(TransmitterViewModel transmitterViewModel, IConnectionService connectionService, bool useFakeData = false)
        {
            TransmitterViewModel = transmitterViewModel;

            ConnectionService = connectionService;

            UseFakeData = useFakeData;
        }

        public TransmitterViewModel TransmitterViewModel
        {
            get; 
            private set;
        }

        public IConnectionService ConnectionService
        {
            get;
            private set;
        }

        public bool UseFakeData
        {
            get; 
            private set;
        }
    }
}
