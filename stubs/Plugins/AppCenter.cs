/*
 * Stand-in for the Microsoft.AppCenter packages (analytics and crash reporting service): Start
 * only records which services the app asked for; nothing is sent anywhere.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }

        public static IReadOnlyList<Type> Services { get; private set; } = new Type[0];

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = !string.IsNullOrEmpty(appSecret);
            Services = services;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}
