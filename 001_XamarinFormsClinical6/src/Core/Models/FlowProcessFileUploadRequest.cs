/*
 * Builds a multipart POST that uploads one photo as the value of a data-collection field in a flow
 * process, owned by a patient. The constructor stores the ids and file data from the upload
 * parameters and photo in fields. BuildContent later turns them into form parts whose bracketed
 * names follow a JSON:API-style data, attributes and relationships layout.
 */
using System.Net.Http;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class FlowProcessFileUploadRequest : Request<CommonDataModel<TypeAndId>, ApiCommonError>
    {
        private readonly byte[] _fileContents;
        private readonly int _fieldId;
        private readonly int _patientId;
        private readonly string _fileName;
        private string flowProcessId { get; }
        /// <summary>
        /// Reads fileupload.FlowProcess.Id right away, so FlowProcess must already be set when the
        /// request is constructed, not only when content is built.
        /// </summary>
        public FlowProcessFileUploadRequest(FileUploadParams fileupload, Services.Photo photo)
            : base(new System.Uri($"{EnvironmentConfig.ApiRoot}/v3/data_collection/flow_process_values"), null, Method.Post, null, null, null, true)
        {
            _fileContents = photo.Contents;
            _fieldId = fileupload.FieldId;
            _patientId = fileupload.PatientId;
            _fileName = photo.FileName;
            flowProcessId = fileupload.FlowProcess.Id.ToString();
        }
        public override HttpContent BuildContent()
        {
            var multiPartContent = new MultipartFormDataContent("----MyGreatBoundary");
            var multiPartPhotoContent = new ByteArrayContent(_fileContents);
            multiPartPhotoContent.Headers.Add("Content-Type", "application/octet-stream");
            // The part name holds the field id, so field 42 gives data[attributes][42] and the
            // file becomes that field's value.
            multiPartContent.Add(multiPartPhotoContent, $"data[attributes][{_fieldId}]", _fileName);
            AddFieldToMultiPart(multiPartContent, "data[type]", "flow_process_values");
            AddFieldToMultiPart(multiPartContent, "data[relationships][flow_process][data][id]", flowProcessId);
            AddFieldToMultiPart(multiPartContent, "data[relationships][flow_process][data][type]", "data_collection__flow_processes");
            AddFieldToMultiPart(multiPartContent, "data[relationships][owner][data][id]", _patientId.ToString());
            AddFieldToMultiPart(multiPartContent, "data[relationships][owner][data][type]", "mobile_users");
            return multiPartContent;
        }
        private static void AddFieldToMultiPart(MultipartFormDataContent multiPartContent, string key, string value)
        {
            multiPartContent.Add(new StringContent(value), key);
        }
    }
}
