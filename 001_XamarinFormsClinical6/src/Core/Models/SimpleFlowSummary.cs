/*
 * Holds a permanent link and an id. The copying constructor reads both from any non-null
 * IHavePermanentLink.
 */
namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class SimpleFlowSummary : IHavePermanentLink
    {
        public string PermanentLink { get; set; }
        public int Id { get; set; }
        public SimpleFlowSummary() { }
        public SimpleFlowSummary(IHavePermanentLink other)
        {
            PermanentLink = other.PermanentLink;
            Id = other.Id;
        }
    }
}
