namespace MineTra.ViewModels
{
    /// <summary>
    /// Represents a <see cref="ViewModelBase"/> which has the ability to show on going work/background progress.
    /// </summary>
    public class ProgressViewModelBase : ViewModelBase
    {
        private bool m_IsWorkInProgress;

        /// <summary>
        /// Gets a flag indicating whether work is currently in progress.
        /// </summary>
        public virtual bool IsWorkInProgress
        {
            get { return m_IsWorkInProgress; }
            protected set
            {
                // The change hook runs only when the value actually differs.
                if (!SetProperty(ref m_IsWorkInProgress, value, nameof(IsWorkInProgress)))
                    return;

                OnIsWorkInProgressChanged();
            }
        }

        /// <summary>
        /// Override this method to get changes to <see cref="IsWorkInProgress"/> property.
        /// </summary>
        protected virtual void OnIsWorkInProgressChanged()
        {
        }
    }
}
