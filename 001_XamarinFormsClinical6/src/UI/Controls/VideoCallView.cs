/*
 * The view of a running video consultation: the session and token it joins with (the platform
 * draws the call); Ended is raised when the call ends.
 */
using System;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public class VideoCallView : View
    {
        public static readonly BindableProperty ApiKeyProperty = BindableProperty.Create(nameof(ApiKey), typeof(string), typeof(VideoCallView), null);
        public static readonly BindableProperty SessionProperty = BindableProperty.Create(nameof(Session), typeof(string), typeof(VideoCallView), null);
        public static readonly BindableProperty TokenProperty = BindableProperty.Create(nameof(Token), typeof(string), typeof(VideoCallView), null);

        public string ApiKey { get => (string)GetValue(ApiKeyProperty); set => SetValue(ApiKeyProperty, value); }

        public string Session { get => (string)GetValue(SessionProperty); set => SetValue(SessionProperty, value); }

        public string Token { get => (string)GetValue(TokenProperty); set => SetValue(TokenProperty, value); }

        public event EventHandler Ended;

        // Called by the platform when the call ends.
        public void SendEnded() => Ended?.Invoke(this, EventArgs.Empty);
    }
}
