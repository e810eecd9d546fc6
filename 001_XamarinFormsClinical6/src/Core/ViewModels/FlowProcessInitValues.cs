/*
 * Carries the inputs for starting a flow: the summary whose permanent link identifies it, the
 * title, the user, callbacks for submit and exit, and options for drafts and previous answers.
 */
using System;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
	public class FlowProcessInitValues
	{
		public FlowProcessInitValues(IHavePermanentLink summary, string flowTitle, int patientId)
		{
			Summary = summary;
			FlowTitle = flowTitle;
			// The patient id is stored as UserId.
			UserId = patientId;
		}

        public Action<FlowProcess> CallBackOnFlowSubmited { get; set;}
		public Action CallBackOnExitFlow { get; set;}
        public IHavePermanentLink Summary { get; set;}
		public int UserId { get; set;}
		public string FlowTitle { get; set;}
		public bool LoadPreviousAnswers { get; set;}
        public string IdDraft { get; set; }
		public Clinical6SDK.Models.FlowDataGroup FlowDataGroup { get; set; }
	}
}
