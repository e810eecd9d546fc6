/*
 * The participant's upcoming appointments, soonest first, each as a cell with its date, day and
 * time; the page shows its empty texts when there are none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Clinical6SDK;
using Clinical6SDK.Models;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels.Cells;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class AppointmentsViewModel : BaseViewModel
    {
        readonly IClinical6Instance _clinical6;
        List<AppointmentsCellViewModel> _appointments = new List<AppointmentsCellViewModel>();

        public AppointmentsViewModel(INavigationService navigationService, IClinical6Instance clinical6Instance) : base(navigationService)
        {
            _clinical6 = clinical6Instance;
        }

        public List<AppointmentsCellViewModel> Appointments
        {
            get => _appointments;
            set
            {
                SetProperty(ref _appointments, value);
                // HasNoAppointments is derived from the list, so its change is raised here after
                // every new list.
                OnPropertyChanged(nameof(HasNoAppointments));
            }
        }

        public bool HasNoAppointments => Appointments.Count == 0;

        protected override async Task InitImplementation()
        {
            // Reads all of the user's appointments with no query options; the filtering is done
            // below.
            var appointments = await _clinical6.GetChildren<List<Appointment>>(_clinical6.User, new Appointment().Type);
            // Dates are compared with UtcNow, so an appointment is dropped only once its Date is
            // past. For yesterday, next week and tomorrow, the list is tomorrow, then next week.
            Appointments = appointments.Where(a => a.Date >= DateTime.UtcNow).OrderBy(a => a.Date).Select(a => new AppointmentsCellViewModel(a, null)).ToList();
        }
    }
}
