using System;
using System.Linq;
using System.Threading.Tasks;
using Clinical6SDK.Helpers;
using Clinical6SDK.Services;
using Xamarin.Forms.Clinical6.Core;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.ViewModels
{
	public class GenericHtmlViewModel : BaseViewModel<GenericHtmlInitParam>
	{
		public ActionTracker LoadDataAction { get; }

		private string _content;
		public override BusyTracker PageBusy => LoadDataAction;

		private readonly IContentService _contentService = new ContentService();

		public GenericHtmlViewModel(INavigationService navigationService) : base(navigationService)
		{
			LoadDataAction = new ActionTracker(LoadDataActionTask, onError: OnPop);
		}
		private async Task OnPop(Exception arg)
		{
			await Navigation.Pop();
		}
		protected override async Task InitImplementation()
		{
			await LoadDataAction.Run();
		}

		public string Content
		{
			get { return _content; }
			set
			{
				_content = value;
				OnPropertyChanged(nameof(Content));
				OnPropertyChanged(nameof(Html));
			}
		}

		public async Task LoadDataActionTask()
		{
			try
			{
				PageTitle = InitParam.PageTitle;
				if (InitParam.Content != null)
				{
					Content = InitParam.Content?.Attributes["html"]?.ToString();
				}
				else
				{
					((ContentService)_contentService).BaseUrl = EnvironmentConfig.ApiRoot;
					((ContentService)_contentService).AuthToken = await new CacheService().GetAuthToken();
					var contents = await _contentService.Get("generic_html_page");
					var content = contents?.FirstOrDefault(c => c.Title == InitParam?.PageTitle);
					Content = content?.Attributes["html"]?.ToString();
				}

				if (string.IsNullOrEmpty(Content))
				{
					await OnPop(null);
				}

			}
			catch (Exception ex)
			{
				Console.WriteLine($"LoadDataActionTask Exception: {ex}");
				await OnPop(null);
			}

		}


		public string Html
		{
			get
			{
				return $@"<meta name=""viewport"" content=""initial-scale=1.0"" /><!DOCTYPE html><html><head><link href='https://fonts.googleapis.com/css?family=Roboto:400,100,300,100italic,300italic,400italic,500italic,500,700,700italic,900,900italic' rel='stylesheet' type='text/css'></head> <style type=""text/css""> @font-face {{ font-family: 'Roboto2'; src: url('{"Fonts/Roboto-Regular.ttf"}'); }} @font-face {{ font-family: 'Roboto3'; src: url('{"Roboto-Regular.ttf"}'); }} .wrapper {{ font-family: 'Roboto', 'Roboto2', 'Roboto3'; font-size: {"16"}px; color: {"#000000"}; }} div {{ font-family: 'Roboto', 'Roboto2', 'Roboto3'; font-size: {"16"}px; color: {"#000000"}; }} </style> <body><div class='wrapper'>{Content}</div></body></html>";
			}
		}


	}

	public class GenericHtmlInitParam
	{
		public GenericHtmlInitParam(string pageTitle, Content content)
		{
			PageTitle = pageTitle;
			Content = content;
		}

		public string PageTitle { get; set; }
		public Content Content { get; set; }

	}
}
