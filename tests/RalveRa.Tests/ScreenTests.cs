/*
 * The framework's screens RalveRa reaches only through options a caller sets: the verification
 * code, the endpoint change, no internet and the user load before start.
 */
using System.Collections.Generic;
using Xamarin.Forms.Clinical6;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.ViewModels;
using Xunit;

namespace RalveRa.Tests
{
    public class ScreenTests : StudyAppTest
    {
        public ScreenTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Works like Start, but the caller sets up the app itself, so a test can change
        /// MainService options or reachability around creating the main page. The folder and
        /// ApiRoot are set before Phone.Start so that the starting app reads them.
        /// </summary>
        string StartWith(System.Action<global::RalveRa.App> options)
        {
            Xamarin.Essentials.SecureStorage.Folder = Phone.DataFolder;
            Xamarin.Essentials.Preferences.Set("ApiRoot", Server.Root);
            Phone.Start(() => new global::RalveRa.App(), app => options((global::RalveRa.App)app));
            return Phone.Do("show");
        }

        [Fact]
        public void AVerificationCodeFindsTheStudy()
        {
            var screen = StartWith(app =>
            {
                // The first screen must show the verification-code page once this option is
                // enabled.
                app.CreateMainPage();
                MainService.Instance.IsVerificationCodeEnabled = true;
            });
            Assert.Contains(T("VerificationCodeTitle"), screen);

            // 'NOPE' is refused with the error text, while 'STUDY1' leads on to the sign-in page.
            Do("type " + T("VerificationCodePlaceHolder") + " NOPE");
            Assert.Contains(T("VerificationCodeError"), Do("tap " + T("VerificationCodeNext")));
            Do("type " + T("VerificationCodePlaceHolder") + " STUDY1");
            Assert.Contains(T("EmailPMAPageLabelSignInHeader"), Do("tap " + T("VerificationCodeNext")));
            var stored = new Xamarin.Forms.Clinical6.Core.Services.CacheService().GetAPIStudySettings().Result;
            Assert.Contains(stored, setting => setting.Id == "BaseUrl" && setting.SettingsAttributes.Value.ToString().TrimEnd('/') == Server.Root.TrimEnd('/'));
        }

        [Fact]
        public void AVerificationCodeThatCannotBeCheckedShowsTheError()
        {
            StartWith(app =>
            {
                // Reachable(false) runs before the main page is created, so the code check goes to
                // the closed port. The page must stay on the verification-code title and show the
                // error.
                Reachable(false);
                app.CreateMainPage();
                MainService.Instance.IsVerificationCodeEnabled = true;
            });
            Do("type " + T("VerificationCodePlaceHolder") + " STUDY1");
            var screen = Do("tap " + T("VerificationCodeNext"));
            Assert.Contains(T("VerificationCodeTitle"), screen);
            Assert.Contains(T("VerificationCodeError"), screen);
        }

        [Fact]
        public void TheEndpointChangeStoresTheChosenAddress()
        {
            Start();
            // Two address-and-key pairs are offered. Only the stored settings are checked, not a
            // connection to the second address.
            var pairs = new Dictionary<string, string> { [Server.Root] = "key-a", ["http://127.0.0.1:5999/"] = "key-b" };
            // The modal is pushed inside Phone.Loop.Invoke rather than directly from the test
            // thread.
            Phone.Loop.Invoke(() => MainService.CurrentNavigationService.PushModal<EndpointChangeViewModel, EndpointChangeViewModel.InitValues>(
                new EndpointChangeViewModel.InitValues { EndpointPairs = pairs }));
            Assert.Contains(Server.Root, Do("show"));

            Do("pick " + T("EndpointChangeTitle") + " http://127.0.0.1:5999/");
            // Picking the second address and tapping the button must store both it and its key,
            // under 'ApiRoot' and 'MobileApplicationKey'.
            Assert.Contains("Endpoint changed", Do("tap " + T("EndpointChangeButton")));
            Assert.Equal("http://127.0.0.1:5999/", Settings.GetProperty("ApiRoot"));
            Assert.Equal("key-b", Settings.GetProperty("MobileApplicationKey"));
        }

        [Fact]
        public void NoInternetAndUserLoadShowTheirPages()
        {
            var screen = StartWith(app =>
            {
                // With IsLoginPMA set, the page that SetMainPage returns here shows the user-load
                // text.
                MainService.Instance.IsLoginPMA = true;
                app.MainPage = MainService.Instance.SetMainPage(app.MainPage, null, true);
            });
            Assert.Contains(T("UserLoadText"), screen);

            // The no-internet page is pushed directly, not reached by cutting the network.
            Phone.Loop.Invoke(() => MainService.CurrentNavigationService.Push<NoInternetViewModel>());
            Assert.Contains(T("NoInternetErrorTitle"), Do("show"));
        }

        [Fact]
        public void TheFlowSplashListsCompletedEntriesAndCreatesANewOne()
        {
            Start();
            Do("type Email active@study.example");
            Do("type Password Passw0rd!");
            Do("tap Sign in");
            // The summary carries only the permanent link and is pushed with the title and the
            // number the splash is given.
            var summary = new Xamarin.Forms.Clinical6.Core.Models.SimpleFlowSummary { PermanentLink = "daily_symptom_diary" };
            Phone.Loop.Invoke(() => MainService.CurrentNavigationService.Push<Xamarin.Forms.Clinical6.Core.ViewModels.FlowProcessSplashViewModel, Xamarin.Forms.Clinical6.Core.ViewModels.FlowProcessInitValues>(
                new Xamarin.Forms.Clinical6.Core.ViewModels.FlowProcessInitValues(summary, "Daily symptom diary", 1)));

            var screen = Do("show");
            Assert.Contains("- Daily symptom diary", screen);
            screen = Do("item Daily symptom diary");
            Assert.Contains("Think about the whole day.", screen);
            // The expected line must match the screen text exactly, including the two spaces after
            // the comma.
            Assert.Contains("Which symptoms did you have? | headache,  fatigue", screen);
            Assert.Contains("2026-12-01", screen);
            Do("back");
            // After back, the create button must open the flow's first question.
            Assert.Contains("How do you feel today?", Do("tap " + T("FlowProcessSplashCreateText")));
        }

        [Fact]
        public void TheBarcodeServiceReadsWhatTheCameraSees()
        {
            Start();
            var scanner = Xamarin.Forms.Clinical6.Core.AppContainer.Current.Resolve<Xamarin.Forms.Clinical6.Core.Services.IBarcodeService>();
            // With no picture set, the scan returns null. PhoneCamera.Picture is static, so the
            // finally block clears it again for later tests.
            ZXing.Mobile.PhoneCamera.Picture = null;
            Assert.Null(scanner.Scan().Result);

            // A 200 by 200 QR code for 'KIT-4711' is written as raw pixels. They are copied into a
            // bitmap of the writer's width and height, and the bitmap is PNG-encoded as the
            // camera's picture.
            var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200 } }.Write("KIT-4711");
            using (var bitmap = new SkiaSharp.SKBitmap(pixels.Width, pixels.Height, SkiaSharp.SKColorType.Bgra8888, SkiaSharp.SKAlphaType.Premul))
            {
                System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                ZXing.Mobile.PhoneCamera.Picture = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray();
            }
            try
            {
                Assert.Equal("KIT-4711", scanner.Scan().Result);
            }
            finally
            {
                ZXing.Mobile.PhoneCamera.Picture = null;
            }
        }
    }
}
