/*
 * A request to the study API that builds its own body (e.g. a multipart upload), with the method
 * it is sent with; and a photo taken on the phone.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public enum Method
    {
        Get,
        Post,
        Put,
        Patch,
        Delete
    }

    public class Request<TResult, TError>
    {
        public Request(Uri uri, object body, Method method, string contentType, IDictionary<string, string> headers, IDictionary<string, string> query, bool requiresAuthentication)
        {
            Uri = uri;
            Body = body;
            Method = method;
            ContentType = contentType ?? "application/json";
            Headers = headers ?? new Dictionary<string, string>();
            Query = query ?? new Dictionary<string, string>();
            RequiresAuthentication = requiresAuthentication;
        }

        public Uri Uri { get; }
        public object Body { get; }
        public Method Method { get; }
        public string ContentType { get; }
        public IDictionary<string, string> Headers { get; }
        public IDictionary<string, string> Query { get; }
        public bool RequiresAuthentication { get; }

        // The body as JSON; a request with a body of another kind overrides this.
        public virtual HttpContent BuildContent()
        {
            return Body == null ? null : new StringContent(JsonConvert.SerializeObject(Body), Encoding.UTF8, ContentType);
        }
    }

    public class Photo
    {
        public byte[] Contents { get; set; }
        public string FileName { get; set; }
    }
}
