/*
 * Flow layout for intro_screens steps, built entirely from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Views
{
	public partial class WelcomeFlowLayout : FlowLayout
	{
		public WelcomeFlowLayout()
		{
			InitializeComponent();
		}
	}
}
