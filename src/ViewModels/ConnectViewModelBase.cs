/*
 * Holds the shared state and helpers for view models that connect to a transmitter device. It
 * provides bindable flags and commands that raise change notifications, lazy access to the current
 * navigator, and a password prompt loop. Derived classes supply enabling, disabling and showing
 * settings. Assigning a command, or null, also notifies its matching availability flag, so a view
 * can show or hide a button by setting the command.
 */
using Acr.UserDialogs;
using MineTra.Enums;
using MineTra.Services;
using MineTra.Utilities;
using Okra.Core;
using Okra.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MineTra.ViewModels
{
  public abstract class ConnectViewModelBase : NotifyPropertyChangedBase
  {
    private bool m_IsWorkInProgress;
    private bool m_IsSaving;
    private bool m_IsReadOrWriteWorkInProgress;
    private INavigationBase m_NavigationManager;
    private DelegateCommand m_ScanCommand;
    private ICommand m_CancelCommand;
    private ICommand m_RunCommand;
    private string m_Header;
    private bool m_IsAnimating;
    private string m_Title;
    private bool m_IsConnectionEnabled;

    public abstract Task EnableAsync();
    public abstract Task DisableAsync();
    public abstract void ShowSettings();

    public ConnectViewModelBase(ISettingsService settingsService, IDialogService dialogService)
    {
      SettingsService = settingsService;
      DialogService = dialogService;

      IsActive = false;
      IsAnimating = false;
      IsEnabled = false;
    }

    public bool IsEnabled { get; set; }
    public bool IsActive { get; set; }

    public DelegateCommand ScanCommand
    {
      get { return m_ScanCommand; }
      set { SetProperty(ref m_ScanCommand, value); }
    }

    public string Header
    {
      get { return m_Header; }
      set { SetProperty(ref m_Header, value); }
    }

    /// <summary>
    /// True once a cancel command is assigned. It is worked out on each read, so bindings only
    /// learn of a change through the notification raised in the CancelCommand setter.
    /// </summary>
    public bool IsCancelCommandAvailable
    {
      get { return CancelCommand != null; }
    }

    public ICommand CancelCommand
    {
      get { return m_CancelCommand; }
      set
      {
        // The availability flag is notified only when SetProperty reports a change, so assigning
        // the same command again raises nothing extra.
        if (SetProperty(ref m_CancelCommand, value))
        {
          OnPropertyChanged(() => IsCancelCommandAvailable);
        }
      }
    }

    public bool IsRunCommandAvailable
    {
      get { return m_RunCommand != null; }
    }

    public ICommand RunCommand
    {
      get { return m_RunCommand; }
      set
      {
        if (SetProperty(ref m_RunCommand, value))
        {
          OnPropertyChanged(() => IsRunCommandAvailable);
        }
      }
    }

    public bool IsAnimating
    {
      get { return m_IsAnimating; }
      set { SetProperty(ref m_IsAnimating, value); }
    }

    public INavigationContext NavigationContext { get; set; }

    public INavigationBase NavigationManager
    {
      // Resolved from NavigationContext on first access and then cached. NavigationContext must
      // therefore be set before the first read, and a later change to it is not picked up.
      get { return m_NavigationManager ?? (m_NavigationManager = NavigationContext.GetCurrent()); }
    }

    public TransmitterViewModel TransmitterViewModel { get; set; }
    public ConnectDeviceAction ConnectDeviceAction { get; set; }
    public ConnectDeviceArguments ConnectDeviceArguments { get; set; }

    public string Title
    {
      get { return m_Title; }
      set { SetProperty(ref m_Title, value); }
    }

    public virtual bool IsWorkInProgress
    {
      get { return m_IsWorkInProgress; }
      // OnIsWorkInProgressChanged runs only after SetProperty reports a change, giving derived
      // classes a hook for each real transition.
      protected set { if (SetProperty(ref m_IsWorkInProgress, value)) OnIsWorkInProgressChanged(); }
    }

    public bool IsConnectionEnabled
    {
      get { return m_IsConnectionEnabled; }
      // Also raises a notification named CanScan, so bindings that depend on the connection flag
      // re-evaluate.
      set { if (SetProperty(ref m_IsConnectionEnabled, value)) OnPropertyChanged("CanScan"); }
    }

    public bool IsSaving
    {
      get { return m_IsSaving; }
      set { SetProperty(ref m_IsSaving, value); }
    }

    protected virtual void OnIsWorkInProgressChanged()
    {
    }

    public bool IsReadOrWriteWorkInProgress
    {
      get { return m_IsReadOrWriteWorkInProgress; }
      set { SetProperty(ref m_IsReadOrWriteWorkInProgress, value); }
    }

    protected ISettingsService SettingsService { get; private set; }

    protected IDialogService DialogService { get; private set; }

    protected virtual Task RunOnUIThreadAsync(Action action)
    {
      return ThreadHelper.RunOnUIThreadAsync(action);
    }

    internal virtual void GoBack()
    {
      // Does nothing when there is no earlier page on the stack.
      if (!NavigationManager.NavigationStack.CanGoBack) return;
      NavigationManager.GoBack();
    }

    /// <summary>
    /// Prompts with the stored password filled in. Returns false if the user cancels; otherwise it
    /// stores the entered value, which may be empty, and returns true.
    /// </summary>
    protected async Task<bool> GetPasswordAsync(string title = "Transmitter is locked")
    {
      var password = await GetPasswordAsync(SettingsService.Password, title);
      if (password == null) return false;
      SettingsService.Password = password;
      return true;
    }

    protected async Task<string> GetNewPasswordAsync()
    {
      // Starts with an empty field. Returns null on cancel, string.Empty if an empty entry is
      // confirmed, and otherwise a validated password of 4 to 8 characters.
      return await GetPasswordAsync("", "New Password");
    }

    protected async Task<string> GetPasswordAsync(string currentPassword, string title)
    {
      PromptResult result;
      // Prompts again until the user cancels, confirms an empty entry or enters a valid password.
      // Each rejection shows an alert and then reopens the prompt filled with the original value,
      // not the rejected text.
      while (true)
      {
        var config = new PromptConfig()
        {
          Title = title,
          Message = "Enter Password. 4-8 characters ASCII or empty.",
          Text = currentPassword,
          InputType = InputType.Password
        };
        result = await DialogService.PromptAsync(config);
        if (!result.Ok) return null;
        if (result.Text == string.Empty) return string.Empty;
        // Example: "abc" (3 characters) and "abcdefghi" (9) are rejected here, while "abcd" goes
        // on to the character check.
        if (result.Text.Length < 4 || result.Text.Length > 8)
        {
          await DialogService.AlertAsync("Password must be empty or between 4 and 8 characters");
        }
        else if (!IsValidPassword(result.Text))
        {
          await DialogService.AlertAsync("Only ASCII characters supported");
        }
        else
        {
          break;
        }
      }
      return result.Text;
    }

    private bool IsValidPassword(string value)
    {
      // Accepts only characters from '!' to '~' (0x21 to 0x7E), so a space, a control character or
      // a non-ASCII letter makes the password invalid.
      return !value.Any(c => (c < '!' || c > '~'));
    }
  }
}
