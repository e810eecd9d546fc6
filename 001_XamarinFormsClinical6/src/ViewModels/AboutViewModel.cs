/*
 * Shows the study's policy texts from the server: one policy, or all of them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Clinical6SDK.Models;
using Clinical6SDK.Services;
using Clinical6SDK.Services.Requests;
using Xamarin.Forms.Clinical6.Core;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.ViewModels
{
    /// <summary>
    /// Fetches every policy from /v3/policies through LoadAction. It keeps the ones matching the
    /// requested PolicyType and then sets the page title from the result.
    /// </summary>
    public class AboutViewModel : BaseViewModel<AboutViewModel.InitValues>
    {
        /// <summary>
        /// All has no entry in Kinds; LoadTask never looks it up because the comparison with All
        /// short-circuits first.
        /// </summary>
        public enum PolicyEnum
        {
            All,
            Terms,
            Policy,
            AntiSpam
        }

        public class InitValues
        {
            public PolicyEnum PolicyType { get; set; }
        }

        // The server's kind for each policy.
        static readonly Dictionary<PolicyEnum, string> Kinds = new Dictionary<PolicyEnum, string>
        {
            { PolicyEnum.Terms, "terms_of_use" },
            { PolicyEnum.Policy, "privacy_policy" },
            { PolicyEnum.AntiSpam, "anti_spam_policy" }
        };

        List<Policy> _policies = new List<Policy>();

        public AboutViewModel(INavigationService navigationService) : base(navigationService)
        {
            // PageBusy returns LoadAction, so the page's busy state follows the loading run.
            LoadAction = new ActionTracker(LoadTask);
        }

        public ActionTracker LoadAction { get; }

        public override BusyTracker PageBusy => LoadAction;

        public List<Policy> Policies { get => _policies; set => SetProperty(ref _policies, value); }

        protected override async Task InitImplementation()
        {
            await LoadAction.Run();
        }

        async Task LoadTask()
        {
            var policies = await new Clinical6BaseService { BaseUrl = EnvironmentConfig.ApiRoot }.Get<List<Policy>>(new Options { Url = "/v3/policies" });
            // Without InitParam, every policy is shown.
            var type = InitParam?.PolicyType ?? PolicyEnum.All;
            // Checking for All first keeps Kinds[All] from being read. Policies whose Kind matches
            // none of the requested kind are dropped.
            Policies = policies.Where(p => type == PolicyEnum.All || p.Kind == Kinds[type]).ToList();
            // For example, Terms matching exactly one policy titles the page with that policy's
            // Title; All, or zero or several matches, uses the generic localized title.
            PageTitle = type == PolicyEnum.All || Policies.Count != 1 ? AppHelpers.Localized("AboutTheStudyPageTitleText") : Policies[0].Title;
        }
    }
}
