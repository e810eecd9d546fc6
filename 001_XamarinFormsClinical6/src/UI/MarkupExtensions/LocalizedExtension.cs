/*
 * XAML markup for a localized text: {ex:Localized Key} or {ex:Localized ResourceName=Key}.
 */
using System;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.MarkupExtensions
{
    [ContentProperty(nameof(ResourceName))]
    public class LocalizedExtension : IMarkupExtension<string>
    {
        public string ResourceName { get; set; }

        /// <summary>
        /// The text is looked up once, when the XAML loads, and is set as a constant value.
        /// </summary>
        public string ProvideValue(IServiceProvider serviceProvider) => AppHelpers.Localized(ResourceName);

        /// <summary>
        /// The non-generic interface member forwards to the typed method, so both give the same
        /// text.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
