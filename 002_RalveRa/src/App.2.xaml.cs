using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalveRa
{
    public partial class App : Application
    {
        
    }
}
