/*
 * Wraps a consultation for display in the video consult list, building title, date and time
 * strings from it. It also carries the join details that another view model fills in through Join.
 * The date strings are in local time and upper case, with a special layout when the stored user
 * language is hu-HU.
 */
using System;


using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Resources;
using Clinical6SDK.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;

namespace Xamarin.Forms.Clinical6.Core.ViewModels.Cells
{
	public class VideoConsultListCellViewModel : ObservableObject
	{
		public Consultation VideoConsult { get; }

		public string Id
        {

            get { return VideoConsult?.Id?.ToString(); }
        }


        public VideoConsultationJoin Join
        {
            get;set;
        }

        public string Visit
        {
            get { return $"{VideoConsult?.Id} | {TimeShedule}"; }
        }

        public string Title
        {
            get { return VideoConsult?.Name; }
        }

        public string SubTitle
        {
            get
            {
                return $"{DateSchedule} | {TimeShedule}";
            }
        }

        public string DateSchedule
        {
            get 
            {
                string language = Settings.GetProperty("UserLanguage");

                if (language== "hu-HU")
                {
                    // The comma is quoted as a literal in the format and is then stripped by the
                    // Replace below, along with any other comma in the result.
                    string formatDate = "yyy.MMMdd.','dddd";
                    return $"{VideoConsult?.ScheduledAt.ToLocalTime().ToString(formatDate, new System.Globalization.CultureInfo(language)).ToUpper()}".Replace(",","");
                }
                else
                {
                    return $"{VideoConsult?.ScheduledAt.ToLocalTime().ToString("dd-MMM-yyyy", AppResources.Culture).ToUpper()}";
                }
            }
        }

        public string TimeShedule
        {
            // hh gives a two-digit 12-hour value, so 9:05 in the evening renders as 09:05 PM under
            // an English culture.
            get { return $"{VideoConsult?.ScheduledAt.ToLocalTime().ToString("hh:mm tt", AppResources.Culture).ToUpper()}"; }
        }

        public VideoConsultListCellViewModel(Consultation videoConsult)
        {
            VideoConsult = videoConsult;
        }

		public bool Selected
		{
			get
			{
				return VideoConsult?.VideoStatus == VideoStatus.started_uploading;
			}
		}

		public string Image
		{
			get
			{
				// Reads the consultation's own Selected flag, not this cell's Selected property,
				// and dereferences VideoConsult without a null check.
				if (!VideoConsult.Selected)
				{
					return "inactive_consult_icon";
				}
				return "active_consult_icon";
			}
		}
		public string HeightRequest
		{
			get
			{
				if (!VideoConsult.Selected)
				{
					return "50";
				}
				else
				{
					return "40";
				}

			}
		}
	}
}
