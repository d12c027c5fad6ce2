/*
 * Holds the HTTP status of a failed call and, when an error body came with it, the server's error
 * code and message.
 */
using System;
using System.Net;

namespace Seldania
{
        public class ApiException : Exception
        {
                public HttpStatusCode HttpStatusCode { get; private set; }

                public ErrorCode? ErrorCode { get; private set; }

                public string ErrorDetail { get; private set; }

                public ApiException(HttpStatusCode httpStatusCode, ApiReponseError error = null)
                {
                        HttpStatusCode = httpStatusCode;
                        // Without an error body, ErrorCode and ErrorDetail both stay null.
                        if (error != null)
                        {
                                ErrorCode = error.ErrorCode;
                                ErrorDetail = error.ErrorMessage;
                        }
                }

                public override string ToString()
                {
                        // Gives the status as number and name, e.g. "404 NotFound"; the error
                        // detail is left out.
                        return String.Format("{0} {1}", (int)HttpStatusCode, HttpStatusCode);
                }
        }
}
