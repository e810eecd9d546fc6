/*
 * Starts the study API stand-in in-process on a free loopback port (one per test run, its state
 * reset for each test) and the app on the phone stand-in with a fresh phone folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Clinical6Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using PhoneHost;
using Xunit;
using Xamarin.Forms.Clinical6.Core.Helpers;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalveRa.Tests
{
    public class ServerFixture : IAsyncLifetime
    {
        public WebApplication App { get; private set; }

        public string Root { get; private set; }

        public Study Study => App.Services.GetRequiredService<Study>();

        public async Task InitializeAsync()
        {
            App = StudyServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
            await App.StartAsync();
            Root = StudyServer.Address(App);
            Study.Verbose = false;
            Study.OutboxPath = null;
        }

        public async Task DisposeAsync() => await App.DisposeAsync();
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<ServerFixture>
    {
    }

    [Collection("app")]
    public abstract class StudyAppTest : IDisposable
    {
        protected readonly ServerFixture Server;
        protected Phone Phone;

        protected StudyAppTest(ServerFixture server)
        {
            Server = server;
            Server.Study.Reset();
            Phone = new Phone(Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N")));
        }

        protected Study Study => Server.Study;

        // Starts the app as the phone does, with the study API's address as the "ApiRoot" setting.
        protected string Start()
        {
            Xamarin.Essentials.SecureStorage.Folder = Phone.DataFolder;
            Xamarin.Essentials.Preferences.Set("ApiRoot", Server.Root);
            Phone.Start(() => new global::RalveRa.App(), app => ((global::RalveRa.App)app).CreateMainPage());
            return Phone.Do("show");
        }

        // Closes the app as "quit" does and starts it again on the same phone.
        protected string Restart()
        {
            Do("quit");
            Phone.Dispose();
            Phone = new Phone(Phone.DataFolder);
            return Start();
        }

        protected string Do(string command) => Phone.Do(command);

        // Points the app at a closed port, as when the study API can't be reached, or back at the stand-in.
        protected void Reachable(bool reachable)
        {
            var root = reachable ? Server.Root : "http://127.0.0.1:1/";
            Xamarin.Essentials.Preferences.Set("ApiRoot", root);
            ClientSingleton.Instance.BaseUrl = root;
        }

        protected static string T(string key) => AppHelpers.Localized(key);

        public void Dispose()
        {
            Phone.Dispose();
            try
            {
                Directory.Delete(Phone.DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
