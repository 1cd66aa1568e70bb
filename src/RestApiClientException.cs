/*
 * Exception with a message-only constructor and a message-plus-inner constructor; the second keeps
 * the underlying failure as InnerException.
 */
using System;

namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    [Serializable]
    public class RestApiClientException : Exception
    {
        public RestApiClientException(string message) : base(message)
        {
        }

        public RestApiClientException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
