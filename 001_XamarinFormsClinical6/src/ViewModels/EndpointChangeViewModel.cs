/*
 * Lets the user switch the app to another API root chosen from a dictionary passed in at
 * navigation. The dictionary's keys fill the picker, and the value for the chosen key becomes the
 * new mobile application key. Loading runs through an action tracker whose error handler closes
 * the modal. Switching clears the cache and the auth token before it writes the new settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.ViewModels
{
    public class EndpointChangeViewModel : BaseViewModel<EndpointChangeViewModel.InitValues>
    {
		private readonly ICacheService _cacheService;
		public ActionTracker LoadDataAction { get; }

		public string CurrentEndpoint => Core.EnvironmentConfig.ApiRoot;

		public string CurrentMobileAppKey => Core.EnvironmentConfig.MobileApplicationKey;

		public ICommand CloseCommand
		{
			get { return new Command(async () => await Navigation.PopModal()); }
		}

		public ICommand ChangeEndpointCommand
		{
			get { return new Command(ChangeEndpoint); }
		}


		public EndpointChangeViewModel(INavigationService navigationService, ICacheService cacheService) : base(navigationService)
		{
			_cacheService = cacheService;
			LoadDataAction = new ActionTracker(LoadDataActionTask, onError: OnPop);
		}


		public ObservableCollection<string> _endpoints;
		public ObservableCollection<string> Endpoints
		{
			get { return _endpoints; }
			set
			{
				_endpoints = value;
				OnPropertyChanged(nameof(Endpoints));
			}
		}

		public string _selectedEndpoint;
		public string SelectedEndpoint
		{
			get { return _selectedEndpoint; }
			set
			{
				_selectedEndpoint = value;
				OnPropertyChanged(nameof(SelectedEndpoint));
			}
		}


		private async Task OnPop(Exception arg)
		{
			await Navigation.PopModal();
		}

		protected override async Task InitImplementation()
		{
			await LoadDataAction.Run();
		}

		public Task LoadDataActionTask()
		{
			// If EndpointPairs is null, the null-conditional chain yields null, the collection
			// constructor throws on it, and the load fails.
			Endpoints =
				new ObservableCollection<string>(InitParam.EndpointPairs?.Keys?.ToList());
			// Preselects the endpoint in use. ChangeEndpoint can only look it up if the dictionary
			// has it as a key.
			SelectedEndpoint = CurrentEndpoint;

			return Task.CompletedTask;
		}

		public class InitValues
		{
			public Dictionary<string, string> EndpointPairs;

		}

		/// <summary>
		/// The lookup throws KeyNotFoundException when SelectedEndpoint is not a key, and that
		/// happens after the cache is already cleared. The consent values are reset to empty. The
		/// method always ends by throwing once the settings are written.
		/// </summary>
		public virtual async void ChangeEndpoint()
		{
			await _cacheService.ClearAll();
			await _cacheService.ClearAuthToken();
			Settings.SetProperty(nameof(Core.EnvironmentConfig.ApiRoot), SelectedEndpoint);
			Settings.SetProperty(nameof(Core.EnvironmentConfig.MobileApplicationKey), InitParam.EndpointPairs[SelectedEndpoint]);
			Settings.SetProperty("ConsetStatus", string.Empty);
			Settings.SetProperty(nameof(Core.Helpers.Settings.LastConsentedAt), string.Empty);
			throw new Exception("Endpoint changed");
		}
	}
}
