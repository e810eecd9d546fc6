/*
 * The rules the jobs rest on: where texts come from, which API address wins, how an action
 * reports its failure, and when a session has expired.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6;
using Xamarin.Forms.Clinical6.Core;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xunit;

namespace RalveRa.Tests
{
    /// <summary>
    /// This class is in the 'app' collection, and test parallelization is off for the assembly. Its
    /// changes to static translations, settings and the secure-storage folder therefore never
    /// overlap another test.
    /// </summary>
    [Collection("app")]
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets a unique temp folder, so secure-storage values written by one
        /// test don't reach another.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "rules-" + Guid.NewGuid().ToString("N"));

        public RuleTests()
        {
            Xamarin.Essentials.SecureStorage.Folder = folder;
        }

        public void Dispose()
        {
            // Clears any server translations a test set, so later calls to T see the resource
            // texts again. The folder is then removed with its contents.
            AppHelpers.Translations = new Dictionary<string, string>();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void TextsComeFromTheServerThenTheResourcesThenTheKey()
        {
            // With no server translation, 'OkTitle' resolves from the resources to 'OK'. Once a
            // translation is set it wins, and an unknown key comes back unchanged.
            Assert.Equal("OK", AppHelpers.Localized("OkTitle"));
            AppHelpers.Translations = new Dictionary<string, string> { { "OkTitle", "Vale" } };
            Assert.Equal("Vale", AppHelpers.Localized("OkTitle"));
            Assert.Equal("NoSuchKey", AppHelpers.Localized("NoSuchKey"));
        }

        [Fact]
        public void StoredApiRootWinsOverTheAppsDefault()
        {
            // CreateInstance sets the default root. A value saved afterwards under the 'ApiRoot'
            // setting replaces it when EnvironmentConfig.ApiRoot is read.
            MainService.CreateInstance("https://default.example/", "KEY");
            Assert.Equal("https://default.example/", EnvironmentConfig.ApiRoot);

            Settings.SetProperty("ApiRoot", "http://127.0.0.1:5080/");
            Assert.Equal("http://127.0.0.1:5080/", EnvironmentConfig.ApiRoot);
        }

        [Fact]
        public async Task AFailingActionGoesToItsHandlerOrShowsTheError()
        {
            Exception handled = null;
            // With onError set, the exception goes to the handler and IsBusy is false after Run.
            // Without a handler, the tracker keeps the message in ErrorMessage and sets HasError.
            var tracker = new ActionTracker(() => throw new InvalidOperationException("boom"), onError: ex => { handled = ex; return Task.CompletedTask; });
            await tracker.Run();
            Assert.Equal("boom", handled.Message);
            Assert.False(tracker.IsBusy);

            var plain = new ActionTracker(() => throw new InvalidOperationException("boom"));
            await plain.Run();
            Assert.Equal("boom", plain.ErrorMessage);
            Assert.True(plain.HasError);
        }

        [Fact]
        public void OnlyASignedInSessionExpires()
        {
            var service = MainService.CreateInstance("https://default.example/", "KEY");
            service.SessionTimeout = TimeSpan.FromMinutes(15);
            // SleepTime is stored as UTC ticks 20 minutes back, which is past the 15-minute
            // timeout. That counts as expired only while IsLoginIn is true, and a SleepTime of now
            // is not expired.
            Settings.SetProperty("SleepTime", DateTime.UtcNow.AddMinutes(-20).Ticks.ToString());

            Settings.SetBoleanProperty("IsLoginIn", false);
            Assert.False(service.CheckExpirtionToken());

            Settings.SetBoleanProperty("IsLoginIn", true);
            Assert.True(service.CheckExpirtionToken());

            Settings.SetProperty("SleepTime", DateTime.UtcNow.Ticks.ToString());
            Assert.False(service.CheckExpirtionToken());
        }
    }
}
