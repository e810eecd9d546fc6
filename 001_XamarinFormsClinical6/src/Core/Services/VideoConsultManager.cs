/*
 * Builds an in-memory list of nine video consults, each selected, carrying the same literal
 * Opentok key and session id, and scheduled one day ahead. GetVideoConsults wraps that list in a
 * VideoConsults object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Models;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public class VideoConsultManager
    {
        public static async Task<List<VideoConsult>> GetList()
        {
            List<VideoConsult> list = new List<VideoConsult>();
            // The loop runs on a thread-pool thread, and the list is returned only after this
            // await completes.
            await Task.Run(() =>
            {
                // i runs from 1 to 9, so ids 1 through 9 are assigned.
                for (int i = 1; i < 10; i++)
                {
                    var item = new VideoConsult();
                    item.Id = i;
                    item.Selected = true;
                    item.Api = new Opentok
                    {
                        OpentokAPI = "YOUR_OPENTOK_API_KEY",
                        SessionId = "YOUR_OPENTOK_SESSION_ID"
                    };
                    // DateTime.Now is read once per item, so the scheduled times can differ
                    // slightly.
                    item.ScheduledAt = DateTime.Now.AddDays(1);
                    list.Add(item);
                }
            });
            return list;
        }

        public static async Task<VideoConsults> GetVideoConsults()
        {
            var videos =new VideoConsults();
            videos.VideosConsults= await GetList();
            return videos;
        }
    }
}
