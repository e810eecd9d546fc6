/*
 * Top-level JSON wrapper that holds a list of kit records under data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class KitDtoV3
    {
        public List<KitDtoV3Data> data { get; set; }
    }
}
