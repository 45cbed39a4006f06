// Stand-in for Acr.UserDialogs' UserDialogs and IUserDialogs (Acr.UserDialogs library): the dialogs the app shows,
// handed to the phone's screen (MineTra.Stubs.Phone.ShowDialog) and completed with the answer given there.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        private static IUserDialogs m_Instance;

        public static IUserDialogs Instance
        {
            // Built on first use even without Init, unlike the library on Android, which throws
            // when Init was never called.
            get { return m_Instance ?? (m_Instance = new PhoneUserDialogs()); }
        }

        public static void Init(Android.App.Activity activity)
        {
            // The activity is ignored, unlike in the library, which shows dialogs through it.
            m_Instance = new PhoneUserDialogs();
        }
    }

    public interface IUserDialogs
    {
        Task AlertAsync(AlertConfig config);
        Task AlertAsync(string message, string title = null, string okText = null);
        void Confirm(ConfirmConfig config);
        Task<bool> ConfirmAsync(ConfirmConfig config);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        void HideLoading();
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IProgressDialog Progress(ProgressDialogConfig config);
        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        Task<PromptResult> PromptAsync(PromptConfig config);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default);
    }
}
