/*
 * Exception that also carries a status code and the returned content of a failed API call.
 */
using System;

namespace Weather.Data
{
    public class ApiException : Exception
    {
        public int StatusCode { get; set; }

        public string Content { get; set; }
    }
}
