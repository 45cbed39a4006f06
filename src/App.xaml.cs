/*
 * Starts the Xamarin.Forms app through an Okra bootstrapper and, on sleep, closes every Bluetooth
 * connection if the shared connection service asks for it.
 */
using Okra.MEF;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MineTra.Services;

namespace MineTra
{
    public partial class App : OkraApplication
    {
        public App() : base(new AppBootstrapper())
        {
            this.InitializeComponent();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnSleep()
        {
            // A missing service instance counts as false, so connections stay open.
            if (BluetoothConnectionServiceBase.Instance?.ShouldDisconnectOnSleep ?? false)
            {
                BluetoothConnectionServiceBase.Instance.CloseAll();
            }

            base.OnSleep();
        }
    }
}
