/*
 * Stand-in for the client SDK: a request the study API answered with an error status; Errors
 * holds the JSON:API errors it sent.
 */
using System;
using System.Collections.Generic;
using JsonApiSerializer.JsonApi;
using Newtonsoft.Json.Linq;

namespace Clinical6SDK.Common.Exceptions
{
    public class Clinical6ServerException : Exception
    {
        public Clinical6ServerException(int statusCode, string body) : base($"The server answered {statusCode}")
        {
            StatusCode = statusCode;
            ErrorResponse = body;
            try
            {
                Errors = JObject.Parse(body)["errors"]?.ToObject<List<Error>>() ?? new List<Error>();
            }
            catch (Exception)
            {
                Errors = new List<Error>();
            }
        }

        public int StatusCode { get; }

        public string ErrorResponse { get; }

        public List<Error> Errors { get; }
    }
}
