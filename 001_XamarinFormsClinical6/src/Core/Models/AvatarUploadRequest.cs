/*
 * Sends a profile photo as a multipart PUT to the profile endpoint. The photo is kept from
 * construction and read only when BuildContent runs, so its Contents and FileName must still be
 * usable at that point.
 */
using System.Net.Http;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class AvatarUploadRequest : Request<UpdateResponse, ApiCommonError>
    {
        private readonly Photo _photo;
        public AvatarUploadRequest(Photo photo)
            : base(new System.Uri($"{EnvironmentConfig.ApiRoot}/api/profile"), null, Method.Put, null, null, null, true)
        {
            _photo = photo;
        }
        public override HttpContent BuildContent()
        {
            var multiPartContent = new MultipartFormDataContent("----MyGreatBoundary");
            var multiPartPhotoContent = new ByteArrayContent(_photo.Contents);
            multiPartPhotoContent.Headers.Add("Content-Type", "application/octet-stream");
            // This is the only part: it is named avatar and carries the raw bytes under the
            // photo's file name.
            multiPartContent.Add(multiPartPhotoContent, "avatar", _photo.FileName);
            return multiPartContent;
        }
    }
}
