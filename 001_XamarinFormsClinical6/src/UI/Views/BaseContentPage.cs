/*
 * Base of the app's pages: resolves its view model when it is made and binds to it. A page can
 * take over the back button and set the colours of its navigation bar.
 */
using System;
using Autofac;
using Xamarin.Forms.Clinical6.Core;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    public class BaseContentPage<TViewModel> : ContentPage where TViewModel : BaseViewModel
    {
        public static readonly BindableProperty NavBarColorProperty =
            BindableProperty.Create(nameof(NavBarColor), typeof(Color), typeof(BaseContentPage<TViewModel>), Color.Default);

        public static readonly BindableProperty NavBarTextColorProperty =
            BindableProperty.Create(nameof(NavBarTextColor), typeof(Color), typeof(BaseContentPage<TViewModel>), Color.Default);

        public BaseContentPage()
        {
            ViewModel = AppContainer.Current.Resolve<TViewModel>();
            BindingContext = ViewModel;
            SetBinding(TitleProperty, new Binding(nameof(BaseViewModel.PageTitle)));
        }

        public TViewModel ViewModel { get; }

        public Action CustomBackButtonAction { get; set; }

        public Color NavBarColor { get => (Color)GetValue(NavBarColorProperty); set => SetValue(NavBarColorProperty, value); }

        public Color NavBarTextColor { get => (Color)GetValue(NavBarTextColorProperty); set => SetValue(NavBarTextColorProperty, value); }

        protected override bool OnBackButtonPressed()
        {
            if (CustomBackButtonAction == null)
                return base.OnBackButtonPressed();
            CustomBackButtonAction();
            return true;
        }
    }
}
