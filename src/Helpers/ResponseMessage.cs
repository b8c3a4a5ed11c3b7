/*
 * Carries an HTTP call's success flag, its status code and its deserialized body.
 */
using System.Net;

namespace Prepare_v2.Helpers
{
    public class ResponseMessage<T>
    {
        public bool IsSuccess { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public T Data { get; set; }
    }
}
