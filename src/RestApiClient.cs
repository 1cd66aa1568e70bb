/*
 * Sends GET and POST calls to a REST service through one static HttpClient shared by all callers,
 * and logs each URI, body, status and response. The static constructor builds that client from the
 * RestApiUrl and timeout settings. It also adds a terminalGroupId header holding the host terminal
 * group id, so every request carries it. Both request methods catch every exception, log its type
 * and message, and return default or null instead of throwing, so callers must check the result.
 * Dispose releases the shared static client rather than anything per instance.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    public class RestApiClient : IDisposable
    {
        /// <summary>
        /// Created once per type by the static constructor and used by every request. Once it is
        /// disposed, later requests throw inside the request methods, and their catch blocks turn
        /// that into a default or null result.
        /// </summary>
        private static HttpClient _httpClient;
        private static readonly string TerminalGroupId;
        static RestApiClient()
        {
            TerminalGroupId = PluginContext.Operations.GetHostTerminalsGroup().Id.ToString();
            // The timeout setting is read as seconds. A request that runs longer throws, and the
            // request methods' catch blocks turn that into a default result.
            _httpClient = new HttpClient { BaseAddress = new Uri(Properties.Settings.Default.RestApiUrl), Timeout = TimeSpan.FromSeconds(Properties.Settings.Default.HttpClientRequestTimeout) };
            _httpClient.DefaultRequestHeaders.Add("terminalGroupId", TerminalGroupId);
        }
        /// <summary>
        /// Returns the JSON body deserialized as TResponse when the status is a success. A
        /// non-success status throws inside the method's own try block, so the caller gets
        /// default(TResponse), for example null for a class or 0 for int. The result is the same as
        /// for a network or parse failure.
        /// </summary>
        public static async Task<TResponse> GetRequest<TResponse>(string requestUri)
        {
            try
            {
                PluginContext.Log.Info("================== GET REQUEST ==================");
                PluginContext.Log.Info("=====================  URI =======================");
                // The logged URI is plain string concatenation. The actual request resolves
                // requestUri against BaseAddress.
                PluginContext.Log.Info(_httpClient.BaseAddress + requestUri);
                var getResponse = await _httpClient.GetAsync(requestUri);
                PluginContext.Log.Info("================= RESPONSE ======================");
                PluginContext.Log.Info(
                    $"====== STATUS CODE: {getResponse.StatusCode} ===== REASON: {getResponse.ReasonPhrase} =====");
                if (getResponse.IsSuccessStatusCode)
                {
                    var responseContentAsString = await getResponse.Content.ReadAsStringAsync();
                    PluginContext.Log.Info("================== CONTENT ===================");
                    PluginContext.Log.Info(responseContentAsString);
                    PluginContext.Log.Info("==================================================");
                    return JsonConvert.DeserializeObject<TResponse>(responseContentAsString);
                }

                throw new RestApiClientException(
                    $"Status code = {getResponse.StatusCode},reason = {getResponse.ReasonPhrase}, responseContent = {getResponse.Content}");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"GOT {e.GetType()} EXCEPTION IN GET REQUEST\nEXCEPTION MESSAGE: {e.Message}");
                return default(TResponse);
            }
        }
        /// <summary>
        /// callFromMethodName is used only in the log lines.
        /// </summary>
        public static async Task<BaseResponse> PostRequest(string requestUri, IRequest requestBody, string callFromMethodName)
        {
            try
            {
                var requestBodyAsString = JsonConvert.SerializeObject(requestBody);
                PluginContext.Log.Info(
                    $"================== POST REQUEST FROM METHOD: {callFromMethodName} ==================");
                PluginContext.Log.Info("=====================  URI =======================");
                PluginContext.Log.Info(_httpClient.BaseAddress + requestUri);
                PluginContext.Log.Info("==================================================");
                PluginContext.Log.Info("====================== BODY =====================");
                PluginContext.Log.Info(requestBodyAsString);
                PluginContext.Log.Info("==================================================");
                var response = await _httpClient.PostAsync(requestUri,
                    new StringContent(requestBodyAsString, Encoding.UTF8, "application/json"));
                PluginContext.Log.Info(
                    $"================= RESPONSE FROM METHOD: {callFromMethodName} ======================");
                PluginContext.Log.Info(
                    $"====== STATUS CODE: {response.StatusCode} ===== REASON: {response.ReasonPhrase} =====");

                // The body is read before the status check so that a failing response can still be
                // parsed below.
                var responseBodyAsString = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    PluginContext.Log.Info("================== CONTENT ===================");
                    PluginContext.Log.Info(responseBodyAsString);
                    PluginContext.Log.Info("==================================================");
                    return JsonConvert.DeserializeObject<BaseResponse>(responseBodyAsString);
                }

                // A failing status whose body parses to a BaseResponse with Result set to Error is
                // returned to the caller as is. An empty body parses to null and reaches the
                // throw. A body that is not valid JSON makes the deserializer throw. Both of these
                // end as null from the catch.
                var deserializeResponse = JsonConvert.DeserializeObject<BaseResponse>(responseBodyAsString);
                if (deserializeResponse != null &&
                    deserializeResponse.Result == RestApiLogic.Models.ServesStatusCode.Error)
                {
                    PluginContext.Log.Error(
                        $"Request returned error from server, | result: {deserializeResponse.Result} | | message: {deserializeResponse.Message} |");
                    return deserializeResponse;
                }

                throw new RestApiClientException(
                    $"Status code = {response.StatusCode}, responseContent = {responseBodyAsString}, reason = {response.ReasonPhrase}");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"GOT {e.GetType()} EXCEPTION IN POST REQUEST\nEXCEPTION MESSAGE {e.Message}");
                return null;
            }
        }
        /// <summary>
        /// Disposes the client shared by every caller, so any later request from anywhere ends in
        /// the request methods' catch blocks and returns default or null.
        /// </summary>
        public void Dispose()
        {
            _httpClient?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
