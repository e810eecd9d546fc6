/*
 * Phone stand-in (a device stand-in): starts RalveRa on the phone like the Android head and reads commands,
 * one a line, from standard input. CLINICAL6_API_ROOT becomes the app's "ApiRoot" setting; PHONEHOST_DATA
 * (default .phone) is the phone's storage folder.
 */
using System;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main()
        {
            var folder = Environment.GetEnvironmentVariable("PHONEHOST_DATA");
            using (var phone = new Phone(string.IsNullOrEmpty(folder) ? ".phone" : folder))
            {
                Xamarin.Essentials.SecureStorage.Folder = phone.DataFolder;
                var apiRoot = Environment.GetEnvironmentVariable("CLINICAL6_API_ROOT");
                if (!string.IsNullOrEmpty(apiRoot))
                    Xamarin.Essentials.Preferences.Set("ApiRoot", apiRoot);
                phone.Start(() => new RalveRa.App(), app => ((RalveRa.App)app).CreateMainPage());
                // The app's own console output is the phone's log (standard error); the screen goes to standard output.
                var screen = Console.Out;
                Console.SetOut(Console.Error);
                phone.Run(Console.In, screen);
            }
        }
    }
}
