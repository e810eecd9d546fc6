/*
 * Wraps the list of site records returned under a data key.
 */
using System.Collections.Generic;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class UserSite
    {
        public List<SiteData> data { get; set; }
    }
}
