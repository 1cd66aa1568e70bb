// Stand-in of the food-service platform, a server these machines lack: REST and a WebSocket on
// 127.0.0.1 for the plug-in. It prints every request and response, answers the plug-in's
// GetContragentId with its counterparty map, and sends what it is given to the plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace FoodService
{
    public class FoodServicePlatform
    {
        public const string PluginPath = "/plugin";

        private readonly HttpServer _server;
        private readonly Dictionary<string, Guid?> _contragents;
        private readonly List<JToken> _updates = new List<JToken>();

        public FoodServicePlatform(int port, Dictionary<string, Guid?> contragents)
        {
            _contragents = contragents;
            _server = new HttpServer(IPAddress.Loopback, port);
            _server.OnGet += OnGet;
            _server.OnPost += OnPost;
            _server.AddWebSocketService<PluginSession>(PluginPath, session => session.Platform = this);
        }

        public void Start() => _server.Start();

        public void Stop() => _server.Stop();

        /// <summary>
        /// Queues a delivery update for the plug-in's next get-deliveries-info.
        /// </summary>
        public void QueueUpdate(string deliveryJson)
        {
            lock (_updates)
                _updates.Add(JToken.Parse(deliveryJson));
        }

        /// <summary>
        /// Sends a JSON-RPC request to the connected plug-in; its reply is printed when it comes.
        /// </summary>
        public void SendRpc(string requestJson)
        {
            Console.WriteLine($"ws -> {requestJson}");
            _server.WebSocketServices[PluginPath].Sessions.Broadcast(requestJson);
        }

        private void OnGet(object sender, HttpRequestEventArgs e)
        {
            Console.WriteLine($"GET {e.Request.Url.AbsolutePath}");
            switch (e.Request.Url.AbsolutePath)
            {
                case "/api/v1/get-contragents":
                    Answer(e, JsonConvert.SerializeObject(_contragents));
                    break;
                case "/api/v1/get-deliveries-info":
                    lock (_updates)
                    {
                        Answer(e, JsonConvert.SerializeObject(new { deliveries = _updates }));
                        _updates.Clear();
                    }
                    break;
                default:
                    Answer(e, "{}", 404);
                    break;
            }
        }

        private void OnPost(object sender, HttpRequestEventArgs e)
        {
            var body = new StreamReader(e.Request.InputStream).ReadToEnd();
            Console.WriteLine($"POST {e.Request.Url.AbsolutePath} {body}");
            if (e.Request.Url.AbsolutePath == "/api/v1/create-or-update-delivery/" ||
                e.Request.Url.AbsolutePath == "/api/v1/plugin-information/")
                Answer(e, "{\"result\":\"OK\"}");
            else
                Answer(e, "{}", 404);
        }

        private static void Answer(HttpRequestEventArgs e, string json, int status = 200)
        {
            Console.WriteLine($"  <- {status} {json}");
            var bytes = Encoding.UTF8.GetBytes(json);
            e.Response.StatusCode = status;
            e.Response.ContentType = "application/json";
            e.Response.ContentLength64 = bytes.Length;
            e.Response.OutputStream.Write(bytes, 0, bytes.Length);
            e.Response.Close();
        }

        private class PluginSession : WebSocketBehavior
        {
            public FoodServicePlatform Platform { get; set; }

            protected override void OnOpen() => Console.WriteLine($"ws open {Context.RequestUri}");

            protected override void OnClose(CloseEventArgs e) => Console.WriteLine("ws closed");

            protected override void OnMessage(MessageEventArgs e)
            {
                var data = e.IsBinary ? Encoding.UTF8.GetString(e.RawData) : e.Data;
                Console.WriteLine($"ws <- {data}");
                var message = JObject.Parse(data);
                if ((string)message["method"] == "GetContragentId")
                {
                    var reply = JsonConvert.SerializeObject(new { jsonrpc = "2.0", result = Platform._contragents, id = message["id"] });
                    Console.WriteLine($"ws -> {reply}");
                    Send(reply);
                }
            }
        }
    }
}
