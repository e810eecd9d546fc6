/*
 * Offers biometric sign-in after the first sign-in: enabling it asks the phone's sensor once and
 * then signs in by biometrics at the next starts; "not now" goes on without it.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    /// <summary>
    /// The callbacks the caller passes for the two outcomes; both are optional and are skipped when
    /// null.
    /// </summary>
    public class BiometricsSettingsInitValues
    {
        public Action CallBackOnNotNow { get; set; }

        public Action<bool> CallBackBiometrisSucess { get; set; }
    }

    public class BiometricsSettingsViewModel : BaseViewModel<BiometricsSettingsInitValues>
    {
        public BiometricsSettingsViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        /// <summary>
        /// The sensor's answer is handled inside BeginInvokeOnMainThread, so the settings writes,
        /// the modal pop and the callback run on the main thread.
        /// </summary>
        public ICommand EnableCommand => new Command(() => MainService.BiometricsServiceInstance.AuthenticateUser((success, error) =>
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A failed check changes no setting and leaves the modal open, so the user can try
                // again or choose not now.
                if (!success)
                    return;
                Settings.SetBoleanProperty("isBiometricsActive", true);
                // This flag is set by both commands, so either answer records that the offer was
                // made.
                Settings.SetBoleanProperty("isBiometricsAlreadySetup", true);
                await Navigation.PopModal();
                // The callback runs after the modal is popped, so any navigation it does acts on
                // the page underneath.
                InitParam?.CallBackBiometrisSucess?.Invoke(true);
            })));

        public ICommand NotNowCommand => new Command(async () =>
        {
            // Unlike EnableCommand, this leaves isBiometricsActive untouched.
            Settings.SetBoleanProperty("isBiometricsAlreadySetup", true);
            await Navigation.PopModal();
            InitParam?.CallBackOnNotNow?.Invoke();
        });

        protected override Task InitImplementation() => Task.CompletedTask;
    }
}
