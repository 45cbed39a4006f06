// Stand-in for Acr.UserDialogs' progress/loading dialog (Acr.UserDialogs library): a PhoneDialog with IsProgress,
// shown until it is hidden or disposed; its cancel button, if any, calls OnCancel.
using System;
using MineTra.Stubs;

namespace Acr.UserDialogs
{
    internal sealed class ProgressDialog : IProgressDialog
    {
        private readonly PhoneDialog m_Dialog;
        private readonly bool m_IsDeterministic;
        private int m_PercentComplete;

        public ProgressDialog(ProgressDialogConfig config)
        {
            m_IsDeterministic = config.IsDeterministic;
            m_Dialog = new PhoneDialog
            {
                Title = config.Title,
                IsProgress = true,
                Buttons = config.OnCancel != null ? new[] { config.CancelText ?? "Cancel" } : new string[0]
            };
            m_Dialog.Complete = (button, text) =>
            {
                if (config.OnCancel != null && button != null)
                {
                    Hide();
                    config.OnCancel();
                }
            };
            if (m_IsDeterministic)
                m_Dialog.Message = "0%";
            if (config.AutoShow)
                Show();
        }

        public string Title
        {
            get { return m_Dialog.Title; }
            set
            {
                m_Dialog.Title = value;
                Phone.Post(() => Phone.Changed());
            }
        }

        public int PercentComplete
        {
            get { return m_PercentComplete; }
            set
            {
                m_PercentComplete = Math.Max(0, Math.Min(100, value));
                if (m_IsDeterministic)
                {
                    m_Dialog.Message = m_PercentComplete + "%";
                    Phone.Post(() => Phone.Changed());
                }
            }
        }

        public bool IsShowing { get; private set; }

        public void Show()
        {
            if (IsShowing)
                return;
            IsShowing = true;
            Phone.Post(() => Phone.ShowDialog(m_Dialog));
        }

        public void Hide()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Phone.Post(() => m_Dialog.Dismissed());
        }

        public void Dispose()
        {
            Hide();
        }
    }
}
