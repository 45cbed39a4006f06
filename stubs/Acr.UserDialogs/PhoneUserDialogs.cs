// Stand-in for Acr.UserDialogs' platform implementation of IUserDialogs (Acr.UserDialogs library): each dialog
// becomes a MineTra.Stubs.PhoneDialog on the phone's screen; its task completes when the Host answers it.
using System;
using System.Threading.Tasks;
using MineTra.Stubs;

namespace Acr.UserDialogs
{
    internal sealed class PhoneUserDialogs : IUserDialogs
    {
        public async Task AlertAsync(AlertConfig config)
        {
            await Show(config.Title, config.Message, new[] { config.OkText ?? "Ok" });
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            return AlertAsync(new AlertConfig { Message = message, Title = title, OkText = okText ?? "Ok" });
        }

        public void Confirm(ConfirmConfig config)
        {
            ConfirmAsync(config).ContinueWith(t => config.OnAction?.Invoke(t.Result), TaskContinuationOptions.ExecuteSynchronously);
        }

        public async Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            var okText = config.OkText ?? "Ok";
            var answer = await Show(config.Title, config.Message, new[] { okText, config.CancelText ?? "Cancel" });
            return answer.Item1 == okText;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            return ConfirmAsync(new ConfirmConfig
            {
                Message = message,
                Title = title,
                OkText = okText ?? "Ok",
                CancelText = cancelText ?? "Cancel"
            });
        }

        // Nothing is shown: no job of the app shows a progress dialog.
        public void HideLoading()
        {
        }

        // No job of the app shows a progress dialog.
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            // Throws here, while the library shows a loading or progress dialog and returns a
            // handle to it, so every Loading or Progress call fails in this stub.
            throw new NotSupportedException("No job of the app shows a progress dialog.");
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            throw new NotSupportedException("No job of the app shows a progress dialog.");
        }

        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            throw new NotSupportedException("No job of the app shows a progress dialog.");
        }

        public async Task<PromptResult> PromptAsync(PromptConfig config)
        {
            var okText = config.OkText ?? "Ok";
            // InputType is not passed on, so a Password prompt shows its text unmasked, unlike the
            // library, which hides the typed characters.
            var answer = await Show(config.Title, config.Message, new[] { okText, config.CancelText ?? "Cancel" }, true, config.Text, config.Placeholder);
            return new PromptResult(answer.Item1 == okText, answer.Item2 ?? config.Text ?? string.Empty);
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default)
        {
            return PromptAsync(new PromptConfig
            {
                Message = message,
                Title = title,
                OkText = okText ?? "Ok",
                CancelText = cancelText ?? "Cancel",
                Placeholder = placeholder,
                InputType = inputType
            });
        }

        // Shows a dialog on the phone's main thread; the answer is the caption chosen and the text typed.
        private static Task<Tuple<string, string>> Show(string title, string message, string[] buttons, bool isPrompt = false, string text = null, string placeholder = null)
        {
            var answer = new TaskCompletionSource<Tuple<string, string>>();
            var dialog = new PhoneDialog
            {
                Title = title,
                Message = message,
                Buttons = buttons,
                IsPrompt = isPrompt,
                Text = text,
                Placeholder = placeholder
            };
            dialog.Complete = (button, typed) => answer.TrySetResult(Tuple.Create(button, typed));
            Phone.Post(() => Phone.ShowDialog(dialog));
            return answer.Task;
        }
    }
}
