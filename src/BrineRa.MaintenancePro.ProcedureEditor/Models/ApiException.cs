/*
 * Exception for a failed API call that carries the HTTP status code next to the message.
 */
using System;
using System.Net;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    public class ApiException : Exception
    {
        public ApiException(string message, HttpStatusCode statusCode) : base(message)
        {
            StatusCode = statusCode;
        }
        
        public HttpStatusCode StatusCode { get; private set; }
    }
}
