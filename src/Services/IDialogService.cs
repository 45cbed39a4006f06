/*
 * Wraps Acr.UserDialogs dialogs: alerts, confirmations, loading and progress indicators, and text
 * prompts. Most kinds have one overload that takes a config object and one that takes plain
 * arguments. Loading and Progress return an IProgressDialog that the caller keeps in order to
 * update or close the indicator, and HideLoading closes the loading indicator.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;

namespace MineTra.Services
{
    public interface IDialogService
    {
        Task AlertAsync(AlertConfig config);
        Task AlertAsync(string message, string title = null, string okText = null);

        void Confirm(ConfirmConfig config);
        Task<bool> ConfirmAsync(ConfirmConfig config);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        void HideLoading();

        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);

        IProgressDialog Progress(ProgressDialogConfig config);
        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = default(MaskType?));

        Task<PromptResult> PromptAsync(PromptConfig config);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default);
    }
}
