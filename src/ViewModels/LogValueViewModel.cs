/*
 * Exposes one log sample for display, fixed at construction: its time, value and optional current,
 * with HasLogCurrent telling the view whether a current exists.
 */
using System;
using System.Globalization;

namespace MineTra.ViewModels
{
    public class LogValueViewModel
    {
        private DateTime m_LogTime;

        private double m_LogValue;

        private double? m_LogCurrent;

        public LogValueViewModel(DateTime logTime, double logValue, double? logCurrent)
        {
            m_LogTime = logTime;

            m_LogValue = logValue;

            m_LogCurrent = logCurrent;
        }

        public double LogValue
        {
            get { return m_LogValue; }
        }

        public string LogDateTime
        {
            // Invariant culture and a 24-hour pattern give the same text on every locale, for
            // example 14:05:09; the date part is dropped.
            get { return m_LogTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture); }
        }

        public double? LogCurrent
        {
            get { return m_LogCurrent; }
        }

        public bool HasLogCurrent
        {
            get { return m_LogCurrent != null; }
        }
    }
}
