/*
 * Adapts a site contact for a list cell, exposing its site, a space-joined full name, its creation
 * time and its contact type straight from the wrapped contact.
 */
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Clinical6SDK.Services;
using Clinical6SDK.ViewModels;
using Clinical6SDK.Models;

namespace Xamarin.Forms.Clinical6.Core.ViewModels.Cells
{
	public class SiteContactListCellViewModel : ObservableObject
	{

		private SiteContactModel contact;

		public SiteContactListCellViewModel(SiteContactModel contact)
		{
			this.contact = contact;
		}

		public Site Site
		{
			get { return contact.Site; }
		}

		public string FullName
		{
			// A missing first or last name leaves a leading or trailing space, since string.Format
			// renders null as empty.
			get { return string.Format("{0} {1}", contact.FirstName, contact.LastName); }
		}

		public string DateSchedule
		{
			get { return contact.CreatedAt.ToString(); }

		}
		public string ContactType
		{
			get { return contact.ContactType; }
		}
	}
}
