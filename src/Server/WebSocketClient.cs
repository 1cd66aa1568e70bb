/*
 * Keeps one JSON-RPC connection over WebSocket to the delivery service and carries traffic both
 * ways on it. Incoming text that names a method goes to JsonRpcProcessor, and its answer is sent
 * back. Any other text is taken as a reply and completes the pending request with the same id.
 * Outgoing requests go through Send, which can register a TaskCompletionSource in _replies before
 * writing. A timer started by startWs re-checks the socket and reconnects, and SetConnected
 * reports each connect and loss.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugins.FoodServiceConnector.RPCMethods;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Net.WebSockets;
using Settings = LormeDor.Front.Plugins.FoodServiceConnector.Properties.Settings;

namespace LormeDor.Front.Plugins.FoodServiceConnector.Server
{
    /// <summary>
    /// Envelope for every outgoing message. jsonrpc is always "2.0", method and params are left out
    /// when null, and id is written even when null.
    /// </summary>
    public class JsonNotification
    {       
        [JsonProperty("jsonrpc")]
        public string Jsonrpc = "2.0";

        [JsonProperty("method", NullValueHandling = NullValueHandling.Ignore)]
        public string Method { get; set; }

        [JsonProperty("params", NullValueHandling = NullValueHandling.Ignore)]
        public Object Params { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }        
    }
    /// <summary>
    /// Клиент WebSocket для обмена сообщениями JSON-RPC с сервисом доставки
    /// </summary>
    class WebSocketClient : IDisposable
    {       
        private string _url = Settings.Default.Url;
        private string _key = Settings.Default.Key;
        /// <summary>
        /// Settings give seconds but the timer needs milliseconds, so 30 becomes 30000.
        /// </summary>
        private int _timerCallBackTimeOut = (Settings.Default.TimeWebSoketSecond * 1000);

        private static WebSocketClient _instance = null;
        /// <summary>
        /// Static, so each constructor replaces it. Notify and every instance then use the socket
        /// created last.
        /// </summary>
        private static WebSocket _ws;        
        private System.Threading.Timer _checkConnection;
        
        public static Dictionary<Guid, Tuple<HttpListenerWebSocketContext, Guid?>> Clients = new Dictionary<Guid, Tuple<HttpListenerWebSocketContext, Guid?>>();
        public bool IsConnected { get; set; }
        public static DeliveryMethods deliveryMethods = new DeliveryMethods();
        public object sendedRequest { get; set; }

        /// <summary>
        /// True only between a reported connect and the next reported loss. ConnectionCheck reads
        /// it so that a loss is logged and reported just once.
        /// </summary>
        private bool _changeConnectStatus = false;
        private readonly Action<bool> _connectionChanged;
        /// <summary>
        /// Requests waiting for their reply, by request id.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<JToken>> _replies = new ConcurrentDictionary<string, TaskCompletionSource<JToken>>();
        /// <summary>
        /// Reads the url, key and check interval from Settings and connects at once.
        /// _connectionChanged stays null here, so no one is told of a connect or loss.
        /// </summary>
        public WebSocketClient()
        {            
            _ws = new WebSocket(_url + "?key=" + _key);
            startWs();
            PluginContext.Log.Info("WebSocketClient instance constructed");
        }

        /// <summary>
        /// Takes the connection settings and who is told of each connect and loss; startWs connects
        /// once the caller holds the client.
        /// </summary>
        public WebSocketClient(string url, string key, TimeSpan checkConnectionTimeOut, Action<bool> connectionChanged)
        {
            _url = url;
            _key = key;
            // A TimeSpan of 30 seconds gives 30000 ms. Any fraction of a millisecond is cut off by
            // the int cast.
            _timerCallBackTimeOut = (int)checkConnectionTimeOut.TotalMilliseconds;
            _connectionChanged = connectionChanged;
            _ws = new WebSocket(_url + "?key=" + _key);
        }

        public static WebSocketClient GetInstance()
        {
            // The first call builds the client from Settings, which also connects. Later calls
            // return the same object.
            if (_instance == null)
            {
                _instance = new WebSocketClient();                
            }
            return _instance;
        }

        public static async Task Notify(string rpcMethod, Object rpcParams)
        {
            // Each notification gets a fresh id, but no reply is registered or awaited for it.
            string jsonResult = JsonConvert.SerializeObject(new JsonNotification { Method = rpcMethod, Params = rpcParams, Id = Guid.NewGuid().ToString()});           
            PluginContext.Log.Info($"NOTIFICATION: {jsonResult}");
            byte[] response = Encoding.UTF8.GetBytes(jsonResult);

            var socket = _ws;
            // Without an open socket nothing is sent and only a warning is logged. The method has
            // no await, so all of its work finishes before it returns its task.
            if (socket.ReadyState == WebSocketState.Open)
            {
                try
                {
                    socket.Send(response);
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error("Got Error while trying to notify client", ex);
                }
            }
            else
            {
                PluginContext.Log.Warn("Trying to notify client with unopened socket, check logic");
            }
        }

        public void startWs()
        {            
            try
            {
                // Connect runs first. The message and error handlers are attached after it, and
                // the check timer is created whatever the outcome.
                _ws.Connect();
                _ws.OnMessage += OnMessageHandler;
                _ws.OnError += OnErrorHandler;
                // The first check runs after 5000 ms, then every _timerCallBackTimeOut.
                _checkConnection = new System.Threading.Timer(ConnectionCheck, null, 5000, _timerCallBackTimeOut);
                if(_ws.IsAlive)
                {
                    PluginContext.Log.Info("Connection successed");
                    SetConnected(true);
                }
                else
                {
                    PluginContext.Log.Warn("Couldn't connect to socket "+ _url);                    
                    // While disconnected, checks run at half the interval, so 30000 becomes 15000
                    // ms.
                    _checkConnection.Change(_timerCallBackTimeOut / 2, _timerCallBackTimeOut / 2);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error in WebSocket logic {ex}");
            }
        }
        public void OnErrorHandler(object sender, ErrorEventArgs e)
        {
            PluginContext.Log.Error("WebSocket Error " + e.Message);
            PluginContext.Log.Error($"{e}");
        }
        public void OnMessageHandler(object sender, MessageEventArgs e)
        {
            try
            {
                Guid guid = Guid.NewGuid();
                // Any text containing "method" is treated as a call from the service, not as a
                // reply to one of ours.
                if (e.Data.Contains("method"))
                {
                    // GetCurrentTime traffic is kept out of the log in both directions.
                    if (!e.Data.Contains("GetCurrentTime"))
                    {
                        PluginContext.Log.Info("\n ************************************** \n FoodService=>IIKO : \n ************************************** \n " + e.Data + "\n ************************************** \n ");
                    }

                    // Result blocks the socket's message thread until the call is processed. The
                    // new guid is passed in as the processing context.
                    var result = JsonRpcProcessor.Process(e.Data, guid).Result;
                    // An answer that contains this marker text is not sent back at all.
                    if (!result.Contains("EntityAlreadyInUseException catched"))
                    {
                        byte[] response = Encoding.UTF8.GetBytes(result);
                        if (_ws.ReadyState == WebSocketState.Open)
                        {
                            _ws.Send(response); 
                        }
                        if (!e.Data.Contains("GetCurrentTime"))
                        {
                            PluginContext.Log.Info("\n ************************************** \n IIKO=>FoodService : \n ************************************** \n " + result + "\n ************************************** \n ");
                        }
                    }
                }
                else
                {
                    PluginContext.Log.Info("\n ************************************** \n FoodService=>IIKO : \n ************************************** \n " + e.Data + "\n ************************************** \n ");
                    // A reply completes the request that carries its id.
                    var reply = JObject.Parse(e.Data);
                    // A reply without an id looks up the empty key, which Send never registers, so
                    // the reply is dropped. TryRemove lets each request complete only once.
                    if (_replies.TryRemove((string)reply["id"] ?? "", out var callback))
                    {
                        // An error member fails the waiting task with the error's text. Otherwise
                        // the result token is handed over, even when it is null.
                        if (reply["error"] != null)
                            callback.TrySetException(new Exception(reply["error"].ToString()));
                        else
                            callback.TrySetResult(reply["result"]);
                    }
                }                
            }
            catch (Exception ex)
            {
                // Failures, including replies that cannot be parsed, are logged at Info level and
                // the message is dropped.
                PluginContext.Log.Info($"OnMessageHandler:::::::{ex}");
            }

        }
       
        /// <summary>
        /// Sends a JSON-RPC request and returns its id, or Guid.Empty when it was not sent. Params
        /// given as a string are sent as the JSON they hold; log says whether it is written to the log.
        /// </summary>
        public Guid Send(string method, object rpcParams, bool log, TaskCompletionSource<JToken> reply = null)
        {
            var id = Guid.NewGuid();
            // A string is wrapped in JRaw so its JSON is embedded as is, not quoted. For example,
            // the string {"a":1} goes out as an object.
            var request = JsonConvert.SerializeObject(new JsonNotification { Method = method, Params = rpcParams is string json ? new JRaw(json) : rpcParams, Id = id.ToString() });
            try
            {
                if (_ws.ReadyState == WebSocketState.Open)
                {
                    // The reply is registered before sending, so a reply that arrives at once
                    // still finds its entry.
                    if (reply != null)
                        _replies[id.ToString()] = reply;
                    if (log)
                        PluginContext.Log.Info($"Request to FoodService: {request}");
                    _ws.Send(request);
                    return id;
                }
            }
            catch (Exception ex)
            {
                // After a failed send the registration is undone, so no stale entry stays in
                // _replies.
                _replies.TryRemove(id.ToString(), out _);
                PluginContext.Log.Error($"Couldn't send {method}: {ex.Message}");
            }
            // Reached when the socket is not open, in which case nothing was registered, or when
            // the send threw.
            return Guid.Empty;
        }

        /// <summary>
        /// Sends a JSON-RPC request and completes with the result of its reply.
        /// </summary>
        public async Task<V> SendAndGetCallbackDataAsync<T, V>(string method, T rpcParams, bool log)
        {
            // Continuations run asynchronously, so TrySetResult in OnMessageHandler does not run
            // the caller's code on the socket thread.
            var reply = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (Send(method, rpcParams, log, reply).Equals(Guid.Empty))
                throw new InvalidOperationException($"{method} was not sent");
            // Waits with no timeout until a reply with this id arrives. An error reply is thrown
            // here; otherwise the result token is converted to V.
            return (await reply.Task).ToObject<V>();
        }

        public void SendAndLog(string methodName, string requestBody)
        {
            try
            {
                PluginContext.Log.Info("\n ************************************** \n IIKO=>FoodService " + methodName + ": \n " + requestBody + " \n ************************************** \n ");

                // Sends the body unchanged without checking the socket state. A failure is only
                // logged by its message.
                _ws.Send(requestBody);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message);
            }
        }        
        /// <summary>
        /// Периодически проверяет есть соединение или нет и если его нет пытаемся восстановить
        /// </summary>
        /// <param name="obj"></param>
        private void ConnectionCheck(Object obj)
        {
            try
            {
                // While the socket is alive, the full interval replaces any halved retry period.
                if (_ws.IsAlive)
                {
                    _checkConnection.Change(_timerCallBackTimeOut, _timerCallBackTimeOut);

                }                
                else
                {
                    // The flag is set by a connect, so a loss is written and reported once.
                    if (_changeConnectStatus == true)
                    {                        
                        PluginContext.Log.Info("Connection to websocket  " + _url + "  lost =(");                        
                        PluginContext.Log.Info("Trying to connect...");                        
                        SetConnected(false);
                    }
                    // A reconnect is tried on every check while the socket is down, not only on
                    // the first one after a loss.
                    _ws.Connect();
                    if (_ws.IsAlive)
                    {
                        PluginContext.Log.Info("Connection restored!");
                        SetConnected(true);
                        _checkConnection.Change(_timerCallBackTimeOut, _timerCallBackTimeOut);
                    }
                    else
                    {
                        _checkConnection.Change(_timerCallBackTimeOut / 2, _timerCallBackTimeOut / 2);
                    }

                }

            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error in connection recovery {ex}");
            }
        }
        /// <summary>
        /// Stops the check timer, closes the shared socket and returns null so the caller can drop
        /// its reference.
        /// </summary>
        public WebSocketClient Disconnect()
        {
            _checkConnection?.Dispose();
            _ws.Close();
            return null;
            
        }

        private void SetConnected(bool isConnected)
        {
            IsConnected = isConnected;
            _changeConnectStatus = isConnected;
            // Null for a client made by the parameterless constructor, so then only the two flags
            // change.
            _connectionChanged?.Invoke(isConnected);
        }

        public void Dispose()
        {
            // Does the same as Disconnect but also copes with a null socket.
            _checkConnection?.Dispose();
            _ws?.Close();
        }
    }

}
