/*
 * Fills in the home page's title and its log-out behaviour from the view model's patient.
 */
using FormsToolkit;

using Xamarin.Forms;

using RalveRa.Extensions;
using RalveRa.ViewModels;
using Xamarin.Forms.Clinical6.UI.Views;

namespace RalveRa
{
	public partial class HomePage : BaseContentPage<MyTasksRenderViewModel>
	{
		// Set the navigation UI values
		protected override void Initialize()
		{
			if(ViewModel != null)
			{
				// The machine name is used only when patient, inventory and machine are all
				// present and the name is not blank. For example, Title "Home" with machine "M1"
				// gives "Home: M1"; otherwise the title is "Patient Portal".
				Title = ViewModel.Patient.IsNotNull() && ViewModel.Patient.Inventory.IsNotNull() && ViewModel.Patient.Inventory.Machine.IsNotNull() && !string.IsNullOrWhiteSpace(ViewModel.Patient.Inventory.Machine.Name) ? $"{Title}: {ViewModel.Patient.Inventory.Machine.Name}" : "Patient Portal";

				// Caregivers get a log-out entry in the secondary toolbar. Everyone else,
				// including a null patient, is logged out automatically after
				// AppSettings.AutoLogoutTime seconds.
				if (ViewModel.Patient.IsNotNull() && ViewModel.Patient.Patient.IsCaregiver)
					ToolbarItems?.Add(new ToolbarItem(Languages.TextResources.Home_LogOut, "navbar_close.png", () => Logout(), ToolbarItemOrder.Secondary, 0));
				else
					SetAutoLogout(seconds:AppSettings.AutoLogoutTime);
			}
		}
	}
}
