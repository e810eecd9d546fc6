/*
 * The survey's sliders, scales, dropdowns, text areas and times (the weekly questionnaire, task
 * 302, which resumes at its energy step): each takes an answer by its rule, goes into the draft,
 * comes back from it and is submitted.
 */
using System;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace RalveRa.Tests
{
    /// <summary>
    /// Every test works on the same account's questionnaire and reads the saved answers from its
    /// flow-process value with id 502.
    /// </summary>
    public class SurveyInputTests : StudyAppTest
    {
        const string Email = "active@study.example";

        public SurveyInputTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Next counts as enabled only when a line, once trimmed, is exactly '(Next)'. A button
        /// line with ' disabled' after it does not match.
        /// </summary>
        static bool NextEnabled(string screen) => screen.Split('\n').Any(line => line.Trim() == "(Next)");

        /// <summary>
        /// Looks up one answer by its input id in the single flow-process value 502 and returns it
        /// as text.
        /// </summary>
        string Answer(string input) => Study.User(Email).FlowProcessValues.Single(v => v.Id == 502).Answers[input].ToString();

        // Opens the questionnaire and goes on from its saved step through the steps named by their first command.
        string OpenAt(string step)
        {
            // Before each group of answers, OpenAt checks the current screen for the wanted title.
            // For "Temperature", the Ranges, Older and Vertical groups are replayed, and the
            // fourth check returns. A title never seen returns the screen after the fifth Next.
            Start();
            Do("type Email " + Email);
            Do("type Password Passw0rd!");
            Do("tap Sign in");
            Do("tap Start questionnaire");
            var screen = Do("tap Next");
            foreach (var answers in new[] { Ranges, Older, Vertical, Temperature, Week })
            {
                if (screen.Contains(step))
                    return screen;
                foreach (var command in answers)
                    Do(command);
                screen = Do("tap Next");
            }
            return screen;
        }

        /// <summary>
        /// Each array holds the commands that make one step's Next work, replayed in the order
        /// OpenAt lists them.
        /// </summary>
        static readonly string[] Ranges = { "slide How much pain 7", "slide How much did it 40" };
        static readonly string[] Older = { "slide How calm 4", "slide How worried 2" };
        static readonly string[] Vertical = { "slide x_skSlider 60" };
        static readonly string[] Temperature = { "tap Unit", "item °C", "pick °C 38.5" };
        static readonly string[] Week = { "tap Where did you", "item At work", "item No", "type Tell us Walked the dog." };

        [Fact]
        public void RangesAreSavedAndComeBackFromTheDraft()
        {
            var screen = OpenAt("Pain this week");
            // The horizontal step control starts at 0, and Next stays disabled until both sliders
            // on the step have a value.
            Assert.Contains("<x_stpHoriz: 0>", screen);
            Assert.False(NextEnabled(Do("slide How much pain 7")));
            Assert.True(NextEnabled(Do("slide How much did it 40")));
            Do("tap Next");
            Do("slide How calm 4");
            Do("slide How worried 2");
            Do("tap Next");
            Assert.Equal("7", Answer("2401"));
            Assert.Equal("40", Answer("2402"));
            Assert.Equal("4", Answer("2501"));
            Assert.Equal("2", Answer("2502"));

            // Five backs leave the questionnaire. Reopening it resumes at the calm and worried
            // step with values 4 and 2, and one back shows 7 and 40 from the draft.
            for (var i = 0; i < 5; i++)
                Do("back");
            screen = Do("tap Start questionnaire");
            Assert.Contains("<slider: 4>", screen);
            Assert.Contains("<slider: 2>", screen);
            screen = Do("back");
            Assert.Contains("<x_stpHoriz: 7>", screen);
            Assert.Contains("<x_stpHoriz: 40>", screen);
        }

        [Fact]
        public void TheVerticalScaleDrawsTheChosenValue()
        {
            Assert.False(NextEnabled(OpenAt("Your health today")));
            Assert.True(NextEnabled(Do("slide x_skSlider 60")));

            // The canvas is found and repainted on Phone.Loop, and the PaintSurface handler
            // snapshots what it drew. The snapshot must match the canvas width and hold at least
            // one visible pixel with every channel under 100.
            SKImage drawn = null;
            SKSize size = default;
            Phone.Loop.Invoke(() =>
            {
                var canvas = Find<SKCanvasView>(Phone.App.MainPage);
                canvas.PaintSurface += (s, e) => drawn = e.Surface.Snapshot();
                canvas.InvalidateSurface();
                size = canvas.CanvasSize;
            });
            Assert.True(size.Width > 0 && size.Height > 0);
            Assert.Equal((int)size.Width, drawn.Width);
            using (var pixels = SKBitmap.FromImage(drawn))
                Assert.Contains(pixels.Pixels, p => p.Alpha > 0 && p.Red < 100 && p.Green < 100 && p.Blue < 100);
            Do("tap Next");
            Assert.Equal("60", Answer("2601"));
        }

        [Fact]
        public void TheTemperatureScaleFollowsTheChosenUnit()
        {
            var screen = OpenAt("Temperature");
            // Before a unit is chosen the value picker is disabled. With °C selected, 100.4 is not
            // among the offered values, while 38.5 is and enables Next.
            Assert.Equal("? that field is disabled", Do("pick picker 38").Split('\n')[0]);
            Do("tap Unit");
            Do("item °C");
            Assert.StartsWith("? '100.4' is not one of", Do("pick °C 100.4"));
            Assert.True(NextEnabled(Do("pick °C 38.5")));

            // Switching to °F clears the value and disables Next until a °F value is picked. Input
            // 2701 then holds '272' and input 2702 holds '101.3'.
            Do("tap °C");
            screen = Do("item °F");
            Assert.Contains("{°F: }", screen);
            Assert.False(NextEnabled(screen));
            Do("pick °F 101.3");
            Do("tap Next");
            Assert.Equal("272", Answer("2701"));
            Assert.Equal("101.3", Answer("2702"));
        }

        [Fact]
        public void DropdownPickerAndTextAreaAreAllNeeded()
        {
            OpenAt("Your week");
            // The dropdown item alone leaves Next disabled. The picker and the text area both need
            // answers too.
            Do("tap Where did you");
            Assert.Contains("At work", Do("item At work"));
            Assert.False(NextEnabled(Do("item No")));
            Assert.True(NextEnabled(Do("type Tell us Walked the dog.")));
            Do("tap Next");
            Assert.Equal("282", Answer("2801"));
            Assert.Equal("285", Answer("2802"));
            Assert.Equal("Walked the dog.", Answer("2803"));
        }

        [Fact]
        public void TimesKeepTheirLimitsOrderAndCount()
        {
            OpenAt("Inhaler");
            // With a count of 2, a first and a last use are asked for. 05:30 fails the time limit,
            // and a last use of 07:00 before the first use at 07:30 fails the order check.
            Do("type How many 2");
            Do("tap Enter time");
            Assert.Contains(T("TimeEntryValidationError"), Do("pick First use 05:30"));
            Do("pick First use 07:30");
            Do("tap Enter time");
            var screen = Do("pick Last use 07:00");
            Assert.Contains(T("SprayValidationError"), screen);
            Assert.False(NextEnabled(screen));
            Assert.True(NextEnabled(Do("pick Last use 21:00")));

            // Lowering the count to 1 disables the last-use picker, and lowering it to 0 disables
            // the first one too. Saving with 0 stores '0' and no time under 2902.
            Assert.Contains("{_borderLessTimePicker: 21:00} disabled", Do("type How many 1"));
            Assert.Contains("{_borderLessTimePicker: 07:30} disabled", Do("type How many 0"));
            Do("tap Next");
            Assert.Equal("0", Answer("2901"));
            Assert.False(Study.User(Email).FlowProcessValues.Single(v => v.Id == 502).Answers.ContainsKey("2902"));
        }

        [Fact]
        public void TheWholeQuestionnaireIsSubmitted()
        {
            // OpenAt answered the earlier steps on its way to Inhaler. The submit therefore also
            // carries 7, 60 and 38.5 from those replayed commands.
            OpenAt("Inhaler");
            Do("type How many 1");
            Do("tap Enter time");
            Do("pick First use 08:15");
            Do("tap Next");
            Do("type Which Stairs");
            Assert.Contains("=== Home ===", Do("tap Finish"));

            // Finish must mark task 302 as completed on the server.
            Assert.Equal("completed", Study.User(Email).Tasks.Single(t => t.Id == 302).Status);
            Assert.Equal("7", Answer("2401"));
            Assert.Equal("60", Answer("2601"));
            Assert.Equal("38.5", Answer("2702"));
            Assert.Equal("08:15", Answer("2902"));
            Assert.Equal("Stairs", Answer("2301"));
        }

        /// <summary>
        /// Searches depth-first for the first visible element of type T. Navigation and flyout
        /// pages are searched only through their current page or detail, so pages lower on the
        /// stack are skipped. A VisualElement must be visible to match, while other elements match
        /// by type alone.
        /// </summary>
        static T Find<T>(Element element) where T : Element
        {
            if (element is T found && (!(element is VisualElement visual) || visual.IsVisible))
                return found;
            var children = element is NavigationPage navigation ? new Element[] { navigation.CurrentPage }
                : element is FlyoutPage flyout ? new Element[] { flyout.Detail } : element.LogicalChildren.ToArray();
            return children.Select(Find<T>).FirstOrDefault(c => c != null);
        }
    }
}
