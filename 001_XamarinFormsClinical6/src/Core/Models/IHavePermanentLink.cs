/*
 * A flow process named by its permanent link (and its id once known), and the summary of one
 * the app lists by name.
 */
namespace Xamarin.Forms.Clinical6.Core.Models
{
    public interface IHavePermanentLink
    {
        string PermanentLink { get; set; }
        int Id { get; set; }
    }

    public class FlowProcessSummary : IHavePermanentLink
    {
        public string PermanentLink { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
