// Replacement of the AustinHarris.JsonRpc library, which the package registry does not serve.
// Written from the plug-in's calls only: services register their [JsonRpcMethod] methods when they
// are created, and JsonRpcProcessor answers JSON-RPC 2.0 request text with response text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AustinHarris.JsonRpc
{
    /// <summary>
    /// Base of a class whose [JsonRpcMethod] methods can be called; creating an instance registers them.
    /// </summary>
    public abstract class JsonRpcService
    {
        protected JsonRpcService()
        {
            JsonRpcProcessor.Register(this);
        }
    }

    /// <summary>
    /// Marks a method as callable; with no name or an empty name it is called by its own name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class JsonRpcMethodAttribute : Attribute
    {
        public JsonRpcMethodAttribute(string name = "")
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Thrown by a method to answer with this error object.
    /// </summary>
    public class JsonRpcException : Exception
    {
        public JsonRpcException(int code, string message, object data) : base(message)
        {
            Code = code;
            ErrorData = data;
        }

        public int Code { get; }

        public object ErrorData { get; }
    }

    public static class JsonRpcProcessor
    {
        private static readonly List<(string Name, MethodInfo Method, object Service)> Methods =
            new List<(string, MethodInfo, object)>();

        internal static void Register(object service)
        {
            lock (Methods)
            {
                foreach (var method in service.GetType().GetMethods())
                {
                    var attribute = method.GetCustomAttribute<JsonRpcMethodAttribute>();
                    if (attribute != null)
                        Methods.Add((string.IsNullOrEmpty(attribute.Name) ? method.Name : attribute.Name, method, service));
                }
            }
        }

        /// <summary>
        /// Calls the first registered method of the request's name whose parameter names fit the
        /// request's named params, and returns the response text.
        /// </summary>
        public static Task<string> Process(string json, object context = null)
        {
            JObject request;
            try
            {
                request = JObject.Parse(json);
            }
            catch (JsonException)
            {
                return Task.FromResult(Error(null, -32700, "Parse error", null));
            }

            var id = request["id"];
            var name = (string)request["method"];
            var args = request["params"];
            (string Name, MethodInfo Method, object Service) target;
            lock (Methods)
            {
                target = Methods.FirstOrDefault(m => m.Name == name && (!(args is JObject named) ||
                    named.Properties().All(p => m.Method.GetParameters().Any(x => x.Name == p.Name))));
            }
            if (target.Method == null)
                return Task.FromResult(Error(id, -32601, "Method not found", null));

            try
            {
                var values = target.Method.GetParameters().Select((p, i) =>
                {
                    var token = args is JObject named ? named[p.Name] : args is JArray list && i < list.Count ? list[i] : null;
                    if (token == null)
                        return p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;
                    return token.ToObject(p.ParameterType);
                }).ToArray();
                var result = target.Method.Invoke(target.Service, values);
                return Task.FromResult(JsonConvert.SerializeObject(new { jsonrpc = "2.0", result, id }));
            }
            catch (Exception e)
            {
                var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                return Task.FromResult(error is JsonRpcException rpc
                    ? Error(id, rpc.Code, rpc.Message, rpc.ErrorData)
                    : Error(id, -32603, error.Message, null));
            }
        }

        private static string Error(JToken id, int code, string message, object data)
        {
            return JsonConvert.SerializeObject(new { jsonrpc = "2.0", error = new { code, message, data }, id });
        }
    }
}
