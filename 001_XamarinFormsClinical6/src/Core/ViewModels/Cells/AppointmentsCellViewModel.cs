/*
 * Presents one appointment to a list cell as display strings, holding the appointment and its
 * image name and formatting the appointment date in several ways.
 */
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using System.Globalization;
using Clinical6SDK;
using Clinical6SDK.Models;

namespace Xamarin.Forms.Clinical6.Core.ViewModels.Cells
{
    public class AppointmentsCellViewModel : ObservableObject
    {

        private CultureInfo _cultureInfo;

        public AppointmentsCellViewModel(Appointment appointment, string imageAppointment)
        {
            Appointment = appointment;
            ImageAppointment = imageAppointment;

            // The culture is read once here and reused by every date getter below.
            _cultureInfo = AppHelpers.GetCultureInfoSafely();

        }

        public string ImageAppointment { get; private set; }

        public Appointment Appointment { get; }

        public string Date
        {
            get
            {
                // Each getter converts the stored date to device local time before formatting. For
                // example, an appointment stored as 14:30 UTC shows as 4:30 PM on a device at
                // UTC+2 under an English culture.
                var date = Appointment.Date.ToLocalTime();
                return date.ToString("dd MMM yyyy - h:mm tt", _cultureInfo);
            }
        }

        public string LocalDate
        {
            get
            {
                var date = Appointment.Date.ToLocalTime();
                return date.ToString("dd MMM yyyy", _cultureInfo);
            }
        }

        public string LocalTime
        {
            get
            {
                var date = Appointment.Date.ToLocalTime();
                return date.ToString("h:mm tt", _cultureInfo);
            }
        }

        public string LocalDay
        {
            get
            {
                var date = Appointment.Date.ToLocalTime();
                return date.ToString("dddd", _cultureInfo);

            }
        }
    }
}
