/*
 * Shows the app's contact email, phone and web address, and offers commands to open the web page
 * and to compose an email. The three values are copied once from the app info service in the
 * constructor, while the commands read the service again each time they run.
 */
using MineTra.Services;
using Okra.Core;
using Okra.Navigation;
using Plugin.Messaging;
using System;
using System.Composition;
using System.Windows.Input;
using Xamarin.Essentials;

namespace MineTra.ViewModels
{
  [ViewModelExport(typeof(ContactInfoViewModel))]
  public class ContactInfoViewModel : ViewModelBase
  {
    private readonly IAppInfoService m_AppInfoService;
    private readonly IMessageService m_MessageService;
    private readonly IBrowserService m_BrowserService;

    private string m_Email;
    private string m_Phone;
    private string m_Url;

    [ImportingConstructor]
    public ContactInfoViewModel(IAppInfoService appInfoService, IMessageService messageService, IBrowserService browserService)
    {
      m_AppInfoService = appInfoService;
      m_MessageService = messageService;
      m_BrowserService = browserService;

      Title = "Contact Information";
      Email = m_AppInfoService.ContactEmail;
      Phone = m_AppInfoService.ContactPhone;
      Url = m_AppInfoService.ContactUrl;
      WebCommand = new DelegateCommand(GoToWeb);
      EmailCommand = new DelegateCommand(SendEmail);
    }

    public ICommand WebCommand { get; private set; }
    public ICommand EmailCommand { get; private set; }

    public string Email
    {
      get { return m_Email; }
      set { SetProperty(ref m_Email, value); }
    }

    public string Phone
    {
      get { return m_Phone; }
      set { SetProperty(ref m_Phone, value); }
    }

    public string Url
    {
      get { return m_Url; }
      set { SetProperty(ref m_Url, value); }
    }

    /// <summary>
    /// Passes through the message service's current answer on each read; no change notification is
    /// raised for it.
    /// </summary>
    public bool CanSendEmail => m_MessageService.CanSendEmail;

    private void GoToWeb()
    {
      // Opens the service's contact URL rather than the Url property, so assigning Url does not
      // change where the browser goes.
      m_BrowserService.OpenUri(m_AppInfoService.ContactUrl);
    }

    /// <summary>
    /// Does nothing when the message service reports that email can't be sent; the returned task is
    /// not awaited by the command.
    /// </summary>
    private async void SendEmail()
    {
      if (m_MessageService.CanSendEmail)
      {
        // Builds a message with the app name as its subject and the contact email as its only
        // recipient, and sets no body.
        var emailMessage = m_MessageService.NewEmailMessageBuilder()
                                                .Subject($"{m_AppInfoService.AppName}")
                                                .To(m_AppInfoService.ContactEmail)
                                                .Build();
        await m_MessageService.SendEmailAsync(emailMessage);
      }
    }
  }
}
