/*
 * Parses AppShared.xaml at run time through LoadFromXaml and fills this shared resource dictionary
 * with the resources it declares, even though the class is marked for compiled XAML.
 */
#pragma warning disable 1591

namespace Xamarin.Forms.Clinical6 {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("AppShared.xaml")]
    public partial class AppShared : global::Xamarin.Forms.ResourceDictionary {
        
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Xamarin.Forms.Clinical6.AppShared));
        }
    }
}
#pragma warning restore 1591
