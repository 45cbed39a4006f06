/*
 * Keeps a running minimum, maximum, sum and count, so no sample is stored.
 */
using System;

namespace MineTra.Utilities
{
    /// <summary>
    /// Minimum, maximum and mean of the samples added so far.
    /// </summary>
    public class StatsCollector
    {
        private double m_Sum;
        private int m_Count;

        public bool HasSamples => m_Count > 0;

        public double Min { get; private set; }

        public double Max { get; private set; }

        public double Mean => m_Count == 0 ? 0 : m_Sum / m_Count;

        public void AddSample(double value)
        {
            // The first sample sets both Min and Max; before any sample they and Mean read 0.
            Min = m_Count == 0 ? value : Math.Min(Min, value);
            Max = m_Count == 0 ? value : Math.Max(Max, value);
            m_Sum += value;
            m_Count++;
        }
    }
}
