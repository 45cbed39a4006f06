/*
 * Wraps a sampling interval so that anything showing the object as text through ToString shows the
 * interval's description.
 */
using MineTra.Utilities;

namespace MineTra.ViewModels
{
    public class SamplingIntervalViewModel
    {
        public SamplingIntervalViewModel(SamplingInterval samplingInterval)
        {
            SamplingInterval = samplingInterval;
        }

        public SamplingInterval SamplingInterval { get; private set; }

        public override string ToString()
        {
            return SamplingInterval.Description;
        }
    }
}
