/*
 * Shows one licence: Activate unpacks the (name, text) tuple passed by navigation, and uses the
 * name as the page title and the text as the body.
 */
using Okra.Navigation;
using System.Composition;

namespace MineTra.ViewModels
{
  [ViewModelExport(typeof(ShowLicenceViewModel))]
  public class ShowLicenceViewModel : ViewModelBase
  {
    string m_LicenceText = "";

    [ImportingConstructor]
    public ShowLicenceViewModel()
    {
      Title = "Licenses";
    }

    protected override void Activate(PageInfo pageInfo)
    {
      // The tuple is matched by position, because element names are not kept at runtime, so the
      // sender's (title, licenseText) fills these fields in order.
      var result = pageInfo.GetArguments<(string LicenseName, string LicenseText)>();
      Title = result.LicenseName;
      LicenseText = result.LicenseText;
      base.Activate(pageInfo);
    }

    public string LicenseText
    {
      get { return m_LicenceText; }
      private set { SetProperty(ref m_LicenceText, value); }
    }
  }
}
