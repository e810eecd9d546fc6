/*
 * Flow processes over the study API: reads a flow process by its permanent link, saves the
 * answers of the steps the participant went through (keyed by input id; several choices as their
 * codes), and reads back completed flows and the completed activities of a site member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Clinical6SDK.Common.Exceptions;
using Clinical6SDK.Models;
using Clinical6SDK.Services;
using Clinical6SDK.Services.Requests;
using JsonApiSerializer;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public class FlowProcessService : IFlowProcessService
    {
        /// <summary>
        /// Base path of the saved answer records: a POST here creates one, a PATCH to
        /// ValuesUrl/{id} updates one, and filtered GETs list completed flows.
        /// </summary>
        const string ValuesUrl = "/v3/data_collection/flow_process_values";

        readonly ICacheService _cacheService;

        public FlowProcessService(ICacheService cacheService)
        {
            _cacheService = cacheService;
        }

        /// <summary>
        /// A new service is built for each call, so it carries whatever auth token is cached at
        /// that moment; a token saved after sign-in is used by the next call.
        /// </summary>
        async Task<Clinical6BaseService> Service()
        {
            return new Clinical6BaseService { BaseUrl = EnvironmentConfig.ApiRoot, AuthToken = await _cacheService.GetAuthToken() };
        }

        public async Task<ViewModels.FlowProcess> GetFlowProcess(IHavePermanentLink summary)
        {
            try
            {
                // The permanent link is escaped for the path; a null link becomes an empty string,
                // giving a URL that ends in a slash.
                var dto = await (await Service()).Get<FlowProcessDto>(new Options { Url = $"/v3/data_collection/flow_processes/{Uri.EscapeDataString(summary.PermanentLink ?? string.Empty)}" });
                return dto == null ? null : new ViewModels.FlowProcess(dto);
            }
            catch (Clinical6ServerException ex) when (ex.StatusCode == 404)
            {
                // Only a 404 becomes null, the same as an empty reply; any other status or
                // exception reaches the caller.
                return null;
            }
        }

        // Final answers: into the flow's draft when it has one, else as new answers.
        public Task<Result<CommonDataModel<FlowAnswerResponse>, ErrorsModel>> SaveAnswers(IHavePermanentLink summary, ViewModels.FlowProcess flow, int userId)
        {
            // When the flow has a FlowDataGroup, its Id makes Save PATCH that record; without one,
            // Save POSTs a new record.
            return Save(flow.FlowDataGroup?.Id, summary, flow, userId);
        }

        public Task<Result<CommonDataModel<FlowAnswerResponse>, ErrorsModel>> SaveAnswersAfDraft(IHavePermanentLink summary, ViewModels.FlowProcess flow, int userId, int draftId)
        {
            // draftId always has a value here, so Save always PATCHes ValuesUrl/{draftId}.
            return Save(draftId, summary, flow, userId);
        }

        async Task<Result<CommonDataModel<FlowAnswerResponse>, ErrorsModel>> Save(int? id, IHavePermanentLink summary, ViewModels.FlowProcess flow, int userId)
        {
            var resource = new JObject { ["type"] = "data_collection__flow_process_values" };
            // Only an existing record carries an id, and the same HasValue test later picks PATCH
            // over POST.
            if (id.HasValue)
                resource["id"] = id.Value.ToString();
            // Each answer becomes a top-level property keyed by its input id, next to type and id;
            // for example, input 12 answered "yes" adds "12": "yes".
            resource.Merge(AnswersOf(flow));
            // The flow's own id is used when it is positive, else the summary's; for example,
            // flow.Id 0 with summary.Id 7 links the answers to flow process 7.
            resource["flow_process"] = new JObject { ["id"] = (flow.Id > 0 ? flow.Id : summary.Id).ToString(), ["type"] = "data_collection__flow_processes" };
            // A userId of zero or less sends no owner relation.
            if (userId > 0)
                resource["owner"] = new JObject { ["id"] = userId.ToString(), ["type"] = "mobile_users" };

            var result = new Result<CommonDataModel<FlowAnswerResponse>, ErrorsModel>();
            try
            {
                var method = id.HasValue ? new HttpMethod("PATCH") : HttpMethod.Post;
                var url = id.HasValue ? $"{ValuesUrl}/{id}" : ValuesUrl;
                // On success the flag is set and the returned record is wrapped as Data; Error
                // stays unset.
                var saved = await (await Service()).Send<FlowAnswerResponse>(method, url, JsonApiConvert.Serialize(resource));
                result.IsResponseSuccessful = true;
                result.Response = new CommonDataModel<FlowAnswerResponse> { Data = saved };
            }
            catch (Clinical6ServerException ex)
            {
                // Each server error becomes an ErrorModel whose Title takes the Detail text when
                // there is one, else the error's own Title.
                result.Error = new ErrorsModel
                {
                    Errors = ex.Errors.Select(e => new ErrorModel { Status = e.Status, Title = e.Detail ?? e.Title, Detail = e.Detail }).ToList()
                };
                // When the exception carried no error entries, one is made from the HTTP status
                // and message, so a failed result here holds at least one error.
                if (result.Error.Errors.Count == 0)
                    result.Error.Errors.Add(new ErrorModel { Status = ex.StatusCode.ToString(), Title = ex.Message });
            }
            return result;
        }

        static JObject AnswersOf(ViewModels.FlowProcess flow)
        {
            // Only visited steps contribute, and inputs with a null or empty value are skipped, so
            // unanswered fields are not sent; a later input with the same id overwrites an earlier
            // one.
            var answers = new JObject();
            foreach (var step in flow.VisitedSteps)
            {
                foreach (var input in step.Inputs)
                {
                    var value = input.Value;
                    if (string.IsNullOrEmpty(value))
                        continue;
                    // For a multi-value choice, the comma-separated choice ids are mapped to their
                    // codes, keeping the trimmed text when no choice id matches; for example, "3,
                    // 5" with choice 3 coded "a" and no choice 5 gives ["a","5"].
                    if (input is ChoiceStepInput choice && choice.HasMultipleValues)
                        answers[input.Id.ToString()] = new JArray(value.Split(',').Select(v => input.Choices.FirstOrDefault(c => c.Id.ToString() == v.Trim())?.Code ?? v.Trim()));
                    else
                        answers[input.Id.ToString()] = value;
                }
            }
            return answers;
        }

        public async Task<IEnumerable<CompletedFlowSummary>> GetCompletedFlows(IHavePermanentLink summary, int patientId)
        {
            // Saved answer records are filtered by the flow's permanent link and the owner id; a
            // null reply becomes an empty list.
            var url = $"{ValuesUrl}?filters[flow_process]={Uri.EscapeDataString(summary.PermanentLink ?? string.Empty)}&filters[owner]={patientId}";
            return await (await Service()).Get<List<CompletedFlowSummary>>(new Options { Url = url }) ?? new List<CompletedFlowSummary>();
        }

        public async Task<IEnumerable<CompletedFlowStep>> GetCompletedFlow(IHavePermanentLink summary, int patientId, int completedFlowId)
        {
            // The flow definition is read first, so every step of the flow appears in the result
            // whether answered or not; a missing flow gives null.
            var flow = await GetFlowProcess(summary);
            if (flow == null)
                return null;
            var saved = await (await Service()).Get<DataCollectionFlowProcessValues>(new Options { Url = $"{ValuesUrl}/{completedFlowId}" });
            var values = new Dictionary<int, string>();
            foreach (var answer in saved?.Attributes ?? new Dictionary<string, JToken>())
            {
                // Attribute keys that parse as integers are taken as input ids, and other
                // attributes are skipped; values keep their JSON text, so an array answer becomes
                // its JSON form.
                if (int.TryParse(answer.Key, out var inputId))
                    values[inputId] = answer.Value?.ToString();
            }
            return flow.AllSteps.Select(step => new CompletedFlowStep(step, values)).ToList();
        }

        public async Task<FileUploadParams> GetUploadFlowProcess(IHavePermanentLink summary, int patientId)
        {
            // The upload flow is looked up by appending "_upload" to the permanent link, so
            // "diary" looks up "diary_upload"; a missing upload flow yields null.
            var upload = await GetFlowProcess(new SimpleFlowSummary { PermanentLink = summary.PermanentLink + "_upload" });
            // The first input across the steps, in order, is taken as the file field; when there
            // are no inputs the method returns null.
            var field = upload?.AllSteps.SelectMany(s => s.Inputs).FirstOrDefault();
            if (field == null)
                return null;
            return new FileUploadParams
            {
                FlowProcess = new SimpleFlowSummary { PermanentLink = upload.PermanentLink, Id = upload.Id },
                FieldId = field.Id,
                PatientId = patientId
            };
        }

        public async Task<IEnumerable<SubTaskSummary>> GetCompletedActivityHistory(int siteMemberId)
        {
            // Only completed sub-task occurrences of the site member are requested, and the raw
            // JSON is read so that the included relations can be walked as JObjects.
            var url = $"/v3/trials/site_members/{siteMemberId}/study/sub_task_occurrences?filters[status]=completed";
            var json = await (await Service()).SendRaw(HttpMethod.Get, url, null);
            var occurrences = JsonApiConvert.Read<List<JObject>>(json).Data ?? new List<JObject>();
            // Each occurrence's attributes become Task, its sub_task_definition relation becomes
            // IncludedData (empty attributes when missing), and each object in sub_task_results
            // becomes a SubTaskResult; a missing results array gives an empty list.
            return occurrences.Select(o => new SubTaskSummary
            {
                Task = new SubTaskData
                {
                    Id = (string)o["id"],
                    Type = (string)o["type"],
                    Attributes = o.ToObject<SubTaskAttributes>()
                },
                IncludedData = new SubTaskData
                {
                    Id = (string)o["sub_task_definition"]?["id"],
                    Type = (string)o["sub_task_definition"]?["type"],
                    Attributes = (o["sub_task_definition"] as JObject)?.ToObject<SubTaskAttributes>() ?? new SubTaskAttributes()
                },
                SubTasks = ((o["sub_task_results"] as JArray) ?? new JArray()).OfType<JObject>().Select(r => new SubTaskResult
                {
                    Id = (string)r["id"],
                    Type = (string)r["type"],
                    Attributes = r.ToObject<SubTaskResultsAttributes>()
                }).ToList()
            }).ToList();
        }
    }
}
