/*
 * Owns the WebSocket connection to the food service, held in a static field so the static Notify
 * and Send methods can reach it from anywhere. Order-tied updates that fail to send are stored as
 * a method name plus JSON text in a file-backed NotificationCache. Each time the connection comes
 * up, ConnectionChanged reports the terminal group and plugin details, requests contragent ids and
 * replays the stored updates.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LormeDor.Front.Plugins.FoodServiceConnector.Properties;
using LormeDor.Front.Plugins.FoodServiceConnector.RPCMethods;
using Resto.Front.Api;
using System.Collections.Generic;

namespace LormeDor.Front.Plugins.FoodServiceConnector.Server
{
    internal class WebSocketFoodServiceClient : IDisposable
    {
        private static WebSocketFoodServiceClient _instance;
        private readonly string _url;
        private readonly string _key;
        private static WebSocketClient _ws;
        private readonly TimeSpan _checkConnectionTimeOut;
        /// <summary>
        /// Keyed by order id, so a later failed update for the same order overwrites the earlier
        /// one.
        /// </summary>
        private static readonly NotificationCache<ValueTuple<string, string>> NotificationCache = new NotificationCache<ValueTuple<string, string>>("notificationCash.json");

        private static readonly object[] Services =
        {
            new DeliveryService(),
            new ClientService()
        };

        public static Dictionary<string, Guid?> ContragentIds = new Dictionary<string, Guid?>();
        
        public WebSocketFoodServiceClient()
        {
            _url = Settings.Default.Url;
            _key = Settings.Default.Key;
            _checkConnectionTimeOut = TimeSpan.FromSeconds(Settings.Default.TimeWebSoketSecond);
            // Creating another instance replaces the shared socket client in this static field.
            _ws = new WebSocketClient(_url, _key, _checkConnectionTimeOut, ConnectionChanged);
            _ws.startWs();
        }

        public static WebSocketFoodServiceClient GetInstance()
        {
            return _instance ?? (_instance = new WebSocketFoodServiceClient());
        }

        /// <summary>
        ///  Отправка асинхронного запроса на обновление статуса, если не удачно, то сохраняем запрос в кэш,
        ///  чтобы потом обновить когда будет подключение к сокету и включении мобильного приложения.
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="rpcMethod"></param>
        /// <param name="rpcParams"></param>
        /// <typeparam name="T"></typeparam>
        public static void Notify<T>(Guid orderId, string rpcMethod, T rpcParams)
        {
            var requestId = _ws.Send(rpcMethod, rpcParams, false);
            // An empty request id from Send counts as a failed send; the parameters are serialized
            // now so they can be stored and replayed later.
            if (requestId.Equals(Guid.Empty))
            {
                NotificationCache.AddOrUpdate(orderId, (rpcMethod, JsonConvert.SerializeObject(rpcParams)));
            }
        }

        public static void Notify<T>(string rpcMethod, T rpcParams)
        {
            // The send result is ignored, so a failed send through this overload is not cached.
            _ws.Send(rpcMethod, rpcParams, true);
        }

        public static async Task<V> Send<T, V>(string rpcMethod, T rpcParams)
        {
            return await _ws.SendAndGetCallbackDataAsync<T, V>(rpcMethod, rpcParams, true);
        }
        
        private void ConnectionChanged(bool isConnected)
        {
            if (isConnected)
            {
                SendTerminalGroupId();
                SendPluginInformation();
                // Not awaited, so the callback does not wait for the service's reply before
                // replaying cached updates.
                _ = GetContragentId();
                ResendNotification();
            }
        }
        
        private static void SendTerminalGroupId()
        {
            Notify("TerminalGroupId", new { TerminalGroupId = PluginContext.Operations.GetHostTerminalsGroup().Id });
        }

        public static async Task GetContragentId()
        {
            // The reply replaces the whole dictionary rather than merging into it.
            ContragentIds = await Send<object, Dictionary<string, Guid?>>("GetContragentId", new { });
        }
        
        private static void SendPluginInformation()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            var pluginVersion = $"{version.Major}.{version.Minor}.{version.Build}";
            
            Notify("PluginInformation", new { PluginVersion = pluginVersion, Settings.Default.PaymentTypeId, Settings.Default.OrderTypeGuid });
        }

        private static void ResendNotification()
        {
            try
            {
                List<Guid> keys = new List<Guid>();
                foreach (var el in NotificationCache)
                {
                    // Replays the stored method with the stored JSON text as its parameter, since
                    // the original object is not kept.
                    var res = _ws.Send(el.Value.Item1, el.Value.Item2, false);
                    if (!res.Equals(Guid.Empty)) keys.Add(el.Key);
                }

                // Entries are deleted after the loop, and only those whose send returned a request
                // id; the rest stay cached for the next connection.
                foreach (var key in keys)
                {
                    NotificationCache.Delete(key);
                }
            }
            catch (Exception e)
            {
                // A failure stops the replay, and entries already sent but not yet deleted stay
                // cached and are sent again next time.
                PluginContext.Log.Error($"Error [{nameof(ResendNotification)}]: {e}");
            }
            
        }

        public void Dispose()
        {
            _ws?.Dispose();
        }
    }
}
