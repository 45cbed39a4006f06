/*
 * Lists the licence texts embedded under the Licenses folder and opens one on request. Activate
 * fills Licenses with the file names without their extension. ShowLicense turns a name back into a
 * path under Licenses ending in .txt, reads the text and navigates to ShowLicenceViewModel with a
 * (title, text) tuple.
 */
using MineTra.Utilities;
using Okra.Core;
using Okra.Navigation;
using System.Collections.ObjectModel;
using System.Composition;
using System.IO;

namespace MineTra.ViewModels
{
  [ViewModelExport(typeof(LicencesViewModel))]
  public class LicencesViewModel : ViewModelBase
  {
    private ObservableCollection<string> m_Licenses;

    public DelegateCommand<string> ShowLicenseCommand { get; private set; }

    [ImportingConstructor]
    public LicencesViewModel()
    {
      Title = "Licenses";
      m_Licenses = new ObservableCollection<string>();
      ShowLicenseCommand = new DelegateCommand<string>(ShowLicense);
    }

    private void ShowLicense(string title)
    {
      var licenseText = EmbeddedFileHelper.ReadAllText(Path.Combine("Licenses", $"{title}.txt"));
      NavigationManager.NavigateTo(typeof(ShowLicenceViewModel), (title, licenseText));
    }

    protected override void Activate(PageInfo pageInfo)
    {
      base.Activate(pageInfo);
      // Example: an embedded file named Foo.txt is listed as Foo, which ShowLicense maps back to
      // Licenses/Foo.txt.
      foreach (var licenseFile in EmbeddedFileHelper.GetFilesByExtension("Licenses", "txt"))
      {
        Licenses.Add(Path.GetFileNameWithoutExtension(licenseFile));
      }
    }

    public ObservableCollection<string> Licenses
    {
      get { return m_Licenses; }
      private set { SetProperty(ref m_Licenses, value); }
    }
  }
}
