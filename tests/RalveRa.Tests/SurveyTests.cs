/*
 * A task's survey: opening it, answering and branching, drafts and resuming, submitting, and the
 * rules of its inputs (numbers, check lists, text patterns, dates, agreements).
 */
using System;
using System.Linq;
using Xunit;

namespace RalveRa.Tests
{
    public class SurveyTests : StudyAppTest
    {
        /// <summary>
        /// The account every helper signs in with and reads back; Task and Answers look up its
        /// tasks and drafts, so all tests share this one user's server state.
        /// </summary>
        const string Email = "active@study.example";

        public SurveyTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Each test starts a new session here: it signs in, then taps the given button and returns
        /// that screen. The default button opens task 301's first step.
        /// </summary>
        string Open(string button = "Start diary")
        {
            Start();
            Do("type Email " + Email);
            Do("type Password Passw0rd!");
            Do("tap Sign in");
            return Do("tap " + button);
        }

        /// <summary>
        /// Single throws unless exactly one of the user's tasks has this id.
        /// </summary>
        Clinical6Server.TaskOccurrence Task(int id) => Study.User(Email).Tasks.Single(t => t.Id == id);

        /// <summary>
        /// Reads the saved answers of the task's draft by matching the flow process value Id to the
        /// task's DraftId. Single throws if no saved value matches, so call it only after a draft
        /// exists.
        /// </summary>
        System.Collections.Generic.Dictionary<string, System.Text.Json.Nodes.JsonNode> Answers(int taskId) =>
            Study.User(Email).FlowProcessValues.Single(v => v.Id == Task(taskId).DraftId).Answers;

        /// <summary>
        /// Only an exact "(Next)" line counts as enabled. A disabled button renders as "(Next)
        /// disabled", and a plain Contains check for "(Next)" would match that too.
        /// </summary>
        static bool NextEnabled(string screen) => screen.Split('\n').Any(line => line.Trim() == "(Next)");

        // From the first step, "Well" leads straight to "About your day".
        string ToAboutYourDay()
        {
            Open();
            Do("item Well");
            return Do("tap Next");
        }

        string ToLastStep()
        {
            ToAboutYourDay();
            Do("type Letters Fine day");
            Do("tap About your day");
            Do("pick dt " + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
            Do("check These answers are about today.");
            return Do("tap Next");
        }

        [Fact]
        public void StartingATaskOpensItsFirstStepAndADraft()
        {
            var screen = Open();

            Assert.Contains("=== Daily symptom diary ===", screen);
            Assert.Contains("How do you feel today?", screen);
            Assert.Contains("Your answers help the study team follow how you are.", screen);
            Assert.Contains("- [ ] | Well", screen);
            Assert.Contains("(" + T("NavActionBack") + ")", screen);
            Assert.Contains("(Next) disabled", screen);
            // Opening the task is enough to create its draft and set the status to in_progress,
            // before any answer is given.
            Assert.NotNull(Task(301).DraftId);
            Assert.Equal("in_progress", Task(301).Status);
        }

        [Fact]
        public void AnswersChooseTheNextStepAndBackReturns()
        {
            Open();
            // Choosing Unwell enables Next and takes the symptom branch. Headache rated 10 then
            // leads to the call-your-site step.
            Assert.True(NextEnabled(Do("item Unwell")));
            Assert.Contains("Which symptoms did you have?", Do("tap Next"));
            Do("item Headache");
            Do("type 0 (none) 10");

            Assert.Contains("Please call your study site today", Do("tap Next"));
            // Back walks the path in reverse: the symptom step, then the first step with Unwell
            // still ticked, then Home.
            Assert.Contains("Which symptoms did you have?", Do("tap " + T("NavActionBack")));
            Assert.Contains("- [x] | Unwell", Do("tap " + T("NavActionBack")));
            Assert.Contains("=== Home ===", Do("tap " + T("NavActionBack")));
        }

        [Fact]
        public void LeavingKeepsTheDraftAndStartingAgainResumes()
        {
            ToAboutYourDay();
            // The first step's choice is already in the draft by the time "About your day" shows,
            // stored as "1" under "1101".
            Assert.Equal("1", Answers(301)["1101"].ToString());
            Do("tap " + T("NavActionBack"));
            Do("tap " + T("NavActionBack"));

            // Starting again resumes at the draft's step, not at the first one. The second task
            // likewise reopens with its earlier value, shown as ": 3]".
            Assert.Contains("Anything else to tell us?", Do("tap Start diary"));
            Do("back");
            Do("back");
            var resumed = Do("tap Start questionnaire");
            Assert.Contains("Your energy this week", resumed);
            Assert.Contains(": 3]", resumed);
        }

        [Fact]
        public void ADraftSaveThatFailsDoesNotStopTheLaterOnes()
        {
            Open();
            Do("item Unwell");
            // Only the first draft save is made under Reachable(false). The later save made after
            // Reachable(true) must still store 3 under "1202".
            Reachable(false);
            Do("tap Next");
            Do("wait 1");
            Reachable(true);
            Do("item Headache");
            Do("type 0 (none) 3");
            Do("tap Next");
            Do("wait 1");
            Assert.Equal("3", Answers(301)["1202"].ToString());
        }

        [Fact]
        public void ATaskThatCannotBeOpenedStaysOnHome()
        {
            Start();
            Do("type Email " + Email);
            Do("type Password Passw0rd!");
            Do("tap Sign in");
            // With Reachable(false) the tap does not show the diary title. The same tap after
            // Reachable(true) opens the first step.
            Reachable(false);
            Assert.DoesNotContain("Daily symptom diary ===", Do("tap Start diary"));
            Reachable(true);
            Assert.Contains("How do you feel today?", Do("tap Start diary"));
        }

        [Fact]
        public void SubmittingSendsTheAnswersAndCompletesTheTask()
        {
            var screen = ToLastStep();
            Assert.Contains("Thank you for your answers", screen);
            Assert.Contains("The study site may share today's answers", screen);
            // Submitting before the last step's required tick shows the validation dialog, and OK
            // dismisses it.
            Assert.Contains(T("FlowValidationDialogMessage"), Do("tap Submit"));
            Do("tap " + T("DialogOk"));
            Do("check My answers are true and complete.");

            screen = Do("tap Submit");

            Assert.Contains("=== Home ===", screen);
            // After submitting, the task drops off Home: the count formatted with 1 appears and
            // the "Start diary" button is gone.
            Assert.Contains(string.Format(T("HomeYouHaveActivity"), 1), screen);
            Assert.DoesNotContain("Start diary", screen);
            Assert.Equal("completed", Task(301).Status);
            var answers = Answers(301);
            Assert.Equal("1", answers["1101"].ToString());
            Assert.Equal("Fine day", answers["1301"].ToString());
            Assert.Equal(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), answers["1302"].ToString());
            // Only presence is checked for "1401", since its value is not fixed by the test's
            // input.
            Assert.False(string.IsNullOrEmpty(answers["1401"].ToString()));
        }

        [Fact]
        public void ARefusalShowsTheServersErrorWithContinueOrQuit()
        {
            ToLastStep();
            Do("check My answers are true and complete.");
            // The task's status is changed while holding Study.Sync. Other code that takes the
            // same lock is therefore serialized with this change.
            lock (Study.Sync)
            {
                Task(301).Status = "expired";
            }

            // The server's refusal text is shown with Continue and Quit. Continue returns to the
            // last step, and Quit after a second refusal returns to Home.
            var screen = Do("tap Submit");
            Assert.Contains("This task is expired and takes no more answers", screen);
            Assert.Contains("Thank you for your answers", Do("tap " + T("DialogContinue")));
            Do("tap Submit");
            Assert.Contains("=== Home ===", Do("tap " + T("DialogQuit")));
        }

        [Fact]
        public void ANumberOutsideItsLimitsShowsItsError()
        {
            Open();
            Do("item Unwell");
            Do("tap Next");
            Do("item Fatigue");

            // 12 is above the 0–10 limits, so the message is formatted with 0 and 10 and Next is
            // disabled. 7 lies within them and enables Next.
            var screen = Do("type 0 (none) 12");
            Assert.Contains(string.Format(T("ValueMaxMessageError"), 0, 10), screen);
            Assert.Contains("(Next) disabled", screen);
            Assert.True(NextEnabled(Do("type 0 (none) 7")));
        }

        [Fact]
        public void TheLastChoiceOfACheckListExcludesTheOthers()
        {
            Open();
            Do("item Unwell");
            Do("tap Next");

            // With Headache ticked, "None of these" stays unticked. Once Headache is cleared,
            // "None of these" ticks, and then Nausea stays unticked.
            Do("item Headache");
            Assert.Contains("- [ ] | None of these", Do("item None of these"));
            Do("item Headache");
            Do("item None of these");
            Assert.Contains("- [ ] | Nausea", Do("item Nausea"));
        }

        [Fact]
        public void TextFollowsItsPatternAndMayStayEmpty()
        {
            ToAboutYourDay();
            Do("tap About your day");
            Do("check These answers are about today.");
            // The empty text passes. "5 cups" fails the pattern while "Five cups" passes.
            Assert.True(NextEnabled(Do("show")));

            Assert.Contains("(Next) disabled", Do("type Letters 5 cups"));
            Assert.True(NextEnabled(Do("type Letters Five cups")));
        }

        [Fact]
        public void ADateStaysWithinItsLimits()
        {
            ToAboutYourDay();
            Do("tap About your day");
            // The enrollment day in local time is the earliest date allowed. A date before it is
            // moved up to that day, and a future date is moved back to today, both shown as
            // dd/MMM/yyyy.
            var enrolled = Study.User(Email).Profile.EnrolledAt.Value.ToLocalTime().Date;

            Assert.Contains("{dt: " + enrolled.ToString("dd/MMM/yyyy") + "}", Do("pick dt 2020-01-01"));
            Assert.Contains("{dt: " + DateTime.Today.ToString("dd/MMM/yyyy") + "}", Do("pick dt 2099-01-01"));
        }

        [Fact]
        public void TickingAnAgreementValidatesIt()
        {
            ToAboutYourDay();
            Do("tap About your day");
            // The untouched agreement blocks Next. A first tick enables it, and a second tick
            // clears it and disables Next again.
            Assert.Contains("(Next) disabled", Do("show"));

            Assert.True(NextEnabled(Do("check These answers are about today.")));
            Assert.Contains("(Next) disabled", Do("check These answers are about today."));
        }
    }
}
