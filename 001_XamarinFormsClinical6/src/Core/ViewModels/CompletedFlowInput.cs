/*
 * Holds one answered input's title and value for display; HasValue is false when the value is null
 * or empty.
 */
namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class CompletedFlowInput
    {
        public string Title { get; }
        public string Value { get; }
        public bool HasValue => !string.IsNullOrEmpty(Value);

        public CompletedFlowInput(string title, string value)
        {
            Title = title;
            Value = value;
        }
    }
}
