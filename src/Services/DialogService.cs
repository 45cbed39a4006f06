/*
 * Passes dialog calls from the injectable IDialogService straight to the Acr.UserDialogs
 * singleton, which is taken once at construction. Each method forwards its arguments unchanged and
 * returns the library's result. The message-string AlertAsync alone swallows exceptions.
 */
using Acr.UserDialogs;
using System;
using System.Composition;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MineTra.Services
{
    [Export(typeof(IDialogService))]
    [Shared]
    public class DialogService : IDialogService
    {
        private IUserDialogs UserDialog { get; set; }

        public DialogService()
        {
            this.UserDialog = UserDialogs.Instance;
        }

        public async Task AlertAsync(AlertConfig config)
        {
            await UserDialog.AlertAsync(config);
        }

        /// <summary>
        /// Any exception while showing this alert is swallowed, so callers that await it, such as
        /// error handlers, don't fault. The AlertConfig overload above lets exceptions propagate.
        /// </summary>
        public async Task AlertAsync(string message, string title = null, string okText = null)
        {
            try
            {
                await UserDialog.AlertAsync(message, title, okText);
            }
            catch(Exception)
            {
            }
        }

        public async Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            return await UserDialog.ConfirmAsync(config);
        }

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            return await UserDialog.ConfirmAsync(message, title, okText, cancelText);
        }

        /// <summary>
        /// Doesn't wait. The user's choice reaches the caller only through the callback set on the
        /// config.
        /// </summary>
        public void Confirm(ConfirmConfig config)
        {
            UserDialog.Confirm(config);
        }

        public void HideLoading()
        {
            UserDialog.HideLoading();
        }

        /// <summary>
        /// The returned IProgressDialog lets the caller close this particular dialog. HideLoading
        /// instead hides the library's current loading indicator.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = default(MaskType?))
        {
            return UserDialog.Loading(title, onCancel, cancelText, show, maskType);
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            return UserDialog.Progress(config);
        }

        /// <summary>
        /// Takes the same parameters as Loading, but the returned dialog is a progress dialog the
        /// caller can update.
        /// </summary>
        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = default(MaskType?))
        {
            return UserDialog.Progress(title, onCancel, cancelText, show, maskType);
        }

        public async Task<PromptResult> PromptAsync(PromptConfig config)
        {
            return await UserDialog.PromptAsync(config);
        }

        public async Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default)
        {
            return await UserDialog.PromptAsync(message, title, okText, cancelText, placeholder, inputType);
        }
    }
}
