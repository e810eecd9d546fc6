/*
 * The side menu's other screens: video consultations and their access room, videos, the user
 * guide, site contacts and information pages.
 */
using System.Linq;
using Clinical6SDK.Helpers;
using Xamarin.Forms.Clinical6.Core.ViewModels.Cells;
using Xamarin.Forms.Clinical6.Core.ViewModels.VideoConsult;
using Xunit;

namespace RalveRa.Tests
{
    /// <summary>
    /// Signs in as the active seed participant, opens one side-menu entry and checks what that
    /// screen lists and what its taps trigger on the server or phone. Several tests change the
    /// shared study data under Study.Sync before the screen opens, to reach empty lists or restore
    /// them later. The access-room test skips the list and pushes the detail view model itself on
    /// the phone's loop.
    /// </summary>
    public class ContentTests : StudyAppTest
    {
        const string Email = "active@study.example";

        public ContentTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Every test starts a fresh app and signs in, then returns the text of the chosen entry;
        /// for example, Open("Videos") returns the video list.
        /// </summary>
        string Open(string entry)
        {
            Start();
            Do("type Email " + Email);
            Do("type Password Passw0rd!");
            Do("tap Sign in");
            Do("menu");
            return Do("item " + entry);
        }

        [Fact]
        public void AVideoConsultationIsJoinedAndEnded()
        {
            var screen = Open("Video consultations");
            Assert.Contains("- Week 6 video visit", screen);
            Assert.Contains("- Week 4 video visit", screen);
            // Only two of the seed consultations are listed; the Week 8 one must not appear.
            Assert.DoesNotContain("Week 8 video visit", screen);

            Assert.Contains("[video call: session session-801]", Do("item Week 6 video visit"));
            // Joining from the list must record exactly one start_event on consultation 801 on the
            // server.
            Assert.Equal(new[] { "start_event" }, Study.User(Email).Consultations.Single(c => c.Id == 801).Events);
            Assert.Contains(T("VideoConsultEnd"), Do("tap End call"));
            Do("tap " + T("GoVideoConsults"));
            // Closing the room after the call ends returns to the consultation list.
            Assert.Contains("- Week 6 video visit", Do("tap " + T("VideoConsultRoomPageCloseBtnText")));
        }

        [Fact]
        public void ConsultationsAppearAfterARefreshThatFoundNone()
        {
            // Remembers each consultation's status so it can be put back once the empty list has
            // been shown.
            var statuses = Study.User(Email).Consultations.ToDictionary(c => c, c => c.VideoStatus);
            lock (Study.Sync)
            {
                // ToList copies the keys first; every status becomes not_started, which empties
                // the list.
                statuses.Keys.ToList().ForEach(c => c.VideoStatus = "not_started");
            }
            Assert.Contains(T("NoVideoConsultsText"), Open("Video consultations"));
            lock (Study.Sync)
            {
                statuses.ToList().ForEach(s => s.Key.VideoStatus = s.Value);
            }
            // The restored statuses are only on the server; the screen must pick them up on its
            // own within 21 seconds, with no tap.
            var screen = Do("wait 21");
            Assert.Contains("- Week 6 video visit", screen);
            Assert.DoesNotContain(T("NoVideoConsultsText"), screen);
        }

        [Fact]
        public void TheAccessRoomJoinsAndEntersTheWaitingRoom()
        {
            Open("Video consultations");
            // Built by hand with the seed consultation's id 801 and one participant, so the detail
            // page joins a consultation the server knows.
            var consultation = new Consultation { Id = 801, Name = "Week 6 video visit", Participants = { new ConsultationParticipant { Id = 901 } } };
            // The push runs through Phone.Loop.Invoke, the same loop the other page changes in
            // these tests use.
            Phone.Loop.Invoke(() => Xamarin.Forms.Clinical6.MainService.CurrentNavigationService.Push<VideoConsultDetailViewModel, VideoConsultDetailViewModel.InitValues>(
                new VideoConsultDetailViewModel.InitValues(new VideoConsultListCellViewModel(consultation))));

            var screen = Do("show");
            Assert.Contains(T("VideoConsultAccessRoomPageHeaderText"), screen);
            // This path records only a join event, unlike the list path above, which records
            // start_event.
            Assert.Equal(new[] { "join" }, Study.User(Email).Consultations.Single(c => c.Id == 801).Events);
            Assert.Contains("[video call: session session-801]", Do("tap " + T("VideoConsultAccessRoomPageEnterWaitingRmText")));
        }

        [Fact]
        public void AVideoPlaysItsAddress()
        {
            var screen = Open("Videos");
            Assert.Contains("- Filling in your diary | Two minutes on the daily diary.", screen);
            Assert.Contains("[video: " + Server.Root.TrimEnd('/') + "/videos/visit.mp4]", Do("item Your site visit"));
        }

        [Fact]
        public void NoVideosShowTheHelpText()
        {
            lock (Study.Sync)
            {
                // ToList snapshots the video entries, so removing them from Study.Contents does
                // not change the sequence being enumerated.
                foreach (var video in Study.Contents.Where(c => c["content_type"].ToString() == "video").ToList())
                    Study.Contents.Remove(video);
            }
            Assert.Contains(T("VideoListHelpText"), Open("Videos"));
        }

        [Fact]
        public void TheUserGuideOpensItsPdf()
        {
            var pdf = Server.Root.TrimEnd('/') + "/files/user-guide.pdf";
            Assert.Contains(pdf, Open("User guide"));
            // Tapping the file name must open the PDF address rather than only list it.
            Assert.Contains("* opened " + pdf, Do("tap user-guide.pdf"));
        }

        [Fact]
        public void SiteContactsAreListed()
        {
            Assert.Contains("- Sam Ortega | Study coordinator |", Open("Site contacts"));
        }

        [Fact]
        public void AnInformationPageShowsItsHtml()
        {
            Assert.Contains("- In an emergency", Open("Information"));
            Assert.Contains("[web: About the study RalveRa is a twelve-week study", Do("item About the study"));
        }
    }
}
