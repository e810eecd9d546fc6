/*
 * Code-behind for a resource dictionary whose XAML is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppShared : ResourceDictionary
	{
		public AppShared()
		{
			// Loads the resources declared in the paired XAML markup.
			InitializeComponent();
		}
	}
}
