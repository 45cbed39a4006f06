/*
 * Keeps one app-wide orientation value and raises AppOrientationChanged when that value changes.
 * The shared Instance is built lazily on first read and starts in Portrait. Handlers receive the
 * service as sender and empty event args.
 */
using System;

namespace MineTra.Services
{
    public class AppControlService
    {
        /// <summary>
        /// In its default mode, Lazy&lt;T&gt; runs this factory at most once, even when several
        /// threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<AppControlService> m_LazyInstance = new Lazy<AppControlService>(
            () =>
            {
                return new AppControlService();
            }
        );

        AppOrientation m_AppOrientation;

        public static AppControlService Instance
        {
            get { return m_LazyInstance.Value; }
        }

        public AppControlService()
        {
            m_AppOrientation = AppOrientation.Portrait;
        }

        public AppOrientation AppOrientation
        {
            get => m_AppOrientation;
            set
            {
                // Assigning the current value returns here, so handlers fire only on real changes.
                if (m_AppOrientation == value) {
                    return;
                }
                m_AppOrientation = value;
                AppOrientationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        //Events
        public event EventHandler<EventArgs> AppOrientationChanged;
    }
}
