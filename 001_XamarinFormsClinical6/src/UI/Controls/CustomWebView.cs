/*
 * Wraps a Url bindable property whose changes are forwarded to UrlChangedEvent subscribers with
 * the new address, and carries a WebViewIsClosing flag that bindings can set.
 */
using System;
using Xamarin.Forms.Clinical6.Core.Helpers;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public class CustomWebView : View
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(propertyName: "Url", returnType: typeof(string), declaringType: typeof(CustomWebView), defaultValue: null, propertyChanged: OnUrlChanged);

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        /// <summary>
        /// The sender is the web view and the argument is the new Url, which may be null.
        /// </summary>
        public event EventHandler<string> UrlChangedEvent;

        static void OnUrlChanged(BindableObject bindable, Object oldValue, object newValue)
        {
            CustomWebView webView = bindable as CustomWebView;
			// Bindable properties only call this when the value actually differs; with no
			// subscribers the change is simply dropped, not queued for later listeners.
			if (webView.UrlChangedEvent == null) return;
            webView.UrlChangedEvent(webView, (string)newValue);
        }

        public static readonly BindableProperty WebViewIsClosingProperty = BindableProperty.Create(propertyName: "WebViewIsClosing", returnType: typeof(bool), declaringType: typeof(CustomWebView), defaultValue: null, propertyChanged: OnWebViewIsClosingChanged);

		public bool WebViewIsClosing
		{
			get { return (bool)GetValue(WebViewIsClosingProperty); }
			set { SetValue(WebViewIsClosingProperty, value); }
		}

		static void OnWebViewIsClosingChanged(BindableObject bindable, Object oldValue, object newValue)
		{
            CustomWebView webView = (CustomWebView)bindable;
            // Writing back the value just stored raises no further change, because a bindable
            // property skips notification when the new value equals the current one.
            webView.WebViewIsClosing = (bool)newValue;
		}
    }
}
