// Stand-in for Acr.UserDialogs' dialog configurations and results (Acr.UserDialogs library).
using System;

namespace Acr.UserDialogs
{
    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }

        public ConfirmConfig UseYesNo()
        {
            OkText = "Yes";
            CancelText = "No";
            return this;
        }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Text { get; set; }
        public string Placeholder { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public InputType InputType { get; set; } = InputType.Default;
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }

    public enum InputType
    {
        Default,
        Password
    }

    /// <summary>
    /// Empty here, while the library's MaskType names mask styles and its ProgressDialogConfig and
    /// IProgressDialog carry title, progress and show or hide members.
    /// </summary>
    public enum MaskType
    {
    }

    public class ProgressDialogConfig
    {
    }

    public interface IProgressDialog
    {
    }
}
