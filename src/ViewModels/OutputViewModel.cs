/*
 * Output page view model that offers two current-loop span choices and maps the chosen one onto
 * the transmitter's low span, high span and OutputInverted flag. Activate takes the
 * TransmitterViewModel from the navigation arguments and works out which choice fits the
 * transmitter's current settings. It then assigns that choice through CurrentLoopValue, whose
 * setter writes the settings back.
 */
using Okra.Navigation;
using System.Linq;

namespace MineTra.ViewModels
{
    [ViewModelExport(typeof(OutputViewModel))]
    public class OutputViewModel : ViewModelBase
    {
        private CurrentLoopViewModel m_CurrentLoopValue;
        private TransmitterViewModel m_TransmitterViewModel;

        public OutputViewModel()
        {
            Title = "Output";

            // The two choices have the same endpoints in opposite order; the order tells whether
            // the output runs normal or inverted.
            CurrentLoopValues = new CurrentLoopViewModel[]
            {
                new CurrentLoopViewModel(4, 20),
                new CurrentLoopViewModel(20, 4)
            };
        }

        public CurrentLoopViewModel[] CurrentLoopValues { get; private set; }

        public CurrentLoopViewModel CurrentLoopValue
        {
            get { return m_CurrentLoopValue; }
            set
            {
                // The transmitter is only written when the selection really changes.
                if (SetProperty(ref m_CurrentLoopValue, value))
                {
                    if (value == null)
                    {
                        return;
                    }

                    // Left below right is stored as is with OutputInverted 0. A choice with left
                    // 20 and right 4 instead gets low 4, high 20 and OutputInverted 1. Equal ends
                    // also take the inverted branch.
                    if (value.SpanLeftCurrentLoopValue < value.SpanRightCurrentLoopValue)
                    {
                        TransmitterViewModel.Transmitter.SpanLowCurrentLoopValue = value.SpanLeftCurrentLoopValue;
                        TransmitterViewModel.Transmitter.SpanHighCurrentLoopValue = value.SpanRightCurrentLoopValue;
                        TransmitterViewModel.Transmitter.OutputInverted = 0;
                    }
                    else
                    {
                        TransmitterViewModel.Transmitter.SpanLowCurrentLoopValue = value.SpanRightCurrentLoopValue;
                        TransmitterViewModel.Transmitter.SpanHighCurrentLoopValue = value.SpanLeftCurrentLoopValue;
                        TransmitterViewModel.Transmitter.OutputInverted = 1;
                    }
                }
            }
        }

        public TransmitterViewModel TransmitterViewModel
        {
            get { return m_TransmitterViewModel; }
            set { SetProperty(ref m_TransmitterViewModel, value); }
        }

        protected override void Activate(PageInfo pageInfo)
        {
            TransmitterViewModel = pageInfo.GetArguments<TransmitterViewModel>();

            // Reverses the setter's mapping. Because && binds tighter than ||, a choice matches
            // either with OutputInverted 0 and left = low, right = high, or with OutputInverted 1
            // and right = low, left = high.
            CurrentLoopViewModel currentLoopValue =
                CurrentLoopValues.FirstOrDefault(
                  current =>
                  {
                      return
                          TransmitterViewModel.Transmitter.OutputInverted == 0 &&
                          current.SpanLeftCurrentLoopValue == TransmitterViewModel.Transmitter.SpanLowCurrentLoopValue &&
                          current.SpanRightCurrentLoopValue == TransmitterViewModel.Transmitter.SpanHighCurrentLoopValue ||
                          TransmitterViewModel.Transmitter.OutputInverted == 1 &&
                          current.SpanRightCurrentLoopValue == TransmitterViewModel.Transmitter.SpanLowCurrentLoopValue &&
                          current.SpanLeftCurrentLoopValue == TransmitterViewModel.Transmitter.SpanHighCurrentLoopValue;
                  });

            // Settings that match neither choice, or an OutputInverted other than 0 or 1, fall
            // back to the first choice.
            if (currentLoopValue == null)
            {
                currentLoopValue = CurrentLoopValues.First();
            }

            // Going through the setter makes the transmitter's settings agree with the selected
            // choice, including after the fallback.
            CurrentLoopValue = currentLoopValue;

            base.Activate(pageInfo);
        }
    }
}
