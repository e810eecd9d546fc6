/*
 * Holds the page title given to the generic HTML list view model at start.
 */
namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class GenericHtmlListInitParam
    {
        public GenericHtmlListInitParam(string pageTitle)
        {
            PageTitle = pageTitle;
        }

        public string PageTitle { get; set; }
    }
}
