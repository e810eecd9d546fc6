/*
 * Reads flow processes from the study API and saves their answers: as a draft while the
 * participant goes, and at the end; reads back completed flows and the activity history.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface IFlowProcessService
    {
        // The flow process of a permanent link; null when the server has none.
        Task<ViewModels.FlowProcess> GetFlowProcess(IHavePermanentLink summary);

        Task<Result<CommonDataModel<FlowAnswerResponse>, ErrorsModel>> SaveAnswers(IHavePermanentLink summary, ViewModels.FlowProcess flow, int userId);

        Task<Result<CommonDataModel<FlowAnswerResponse>, ErrorsModel>> SaveAnswersAfDraft(IHavePermanentLink summary, ViewModels.FlowProcess flow, int userId, int draftId);

        Task<IEnumerable<CompletedFlowSummary>> GetCompletedFlows(IHavePermanentLink summary, int patientId);

        Task<IEnumerable<CompletedFlowStep>> GetCompletedFlow(IHavePermanentLink summary, int patientId, int completedFlowId);

        // Where the photos of a flow process are uploaded; null when it has no upload flow.
        Task<FileUploadParams> GetUploadFlowProcess(IHavePermanentLink summary, int patientId);

        Task<IEnumerable<SubTaskSummary>> GetCompletedActivityHistory(int siteMemberId);
    }
}
