/*
 * Holds one REST call as its request URI, its request body and, when known, its response body. The
 * two-argument constructor leaves ResponseBody null, and the parameterless one leaves all three
 * properties null for later assignment.
 */
using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;

namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    public class RequestModel
    {
        public RequestModel()
        {
        }
        public RequestModel(string requestUri, IRequest requestBody, IResponse responseBody)
        {
            RequestUri = requestUri;
            RequestBody = requestBody;
            ResponseBody = responseBody;
        }

        public RequestModel(string requestUri, IRequest requestBody)
        {
            RequestUri = requestUri;
            RequestBody = requestBody;
        }
        public IRequest RequestBody { get; set; }
        public IResponse ResponseBody { get; set; }
        public string RequestUri { get; set; }
    }
}
