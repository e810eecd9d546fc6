/*
 * Keeps the logging configuration the app gives.
 */
using System;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public class LoggingService : ILoggingService
    {
        string _config;

        public void SetConfig(string config)
        {
            _config = config;
            Console.WriteLine($"Logging configuration: {config}");
        }
    }
}
