/*
 * Page built from its compiled XAML, typed by its base page to a NoInternetViewModel.
 */
using Xamarin.Forms.Clinical6.ViewModels;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NoInternetPage : BaseContentPage<NoInternetViewModel>
	{
		public NoInternetPage()
		{
			InitializeComponent();
		}
	}
}
