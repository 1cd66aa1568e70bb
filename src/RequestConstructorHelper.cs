using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    /// <summary>
    /// Класс-помощник для удобства конструирования запросов. Содержит методы отправки запросов
    /// </summary>
    public class RequestConstructorHelper
    {
        /// <summary>
        /// Словарь контрагентов - содержит список сервисов и их публичных идентификаторов
        /// </summary>
        public static Dictionary<string, Guid?> ContragentIds = new();

        /// <summary>
        /// Запрос на получение контрагентов, в случае успеха в поле <see cref="ContragentIds"/> будет сохранен список контрагентов
        /// </summary>
        public static void GetContragents()
        {
            // Blocks the calling thread until the request completes; an error from the request
            // surfaces wrapped in an AggregateException, since nothing here catches it.
            var res = RestApiClient.GetRequest<Dictionary<string, Guid?>>("api/v1/get-contragents").Result;
            // An empty or missing result keeps the previously loaded ContragentIds instead of clearing it.
            if (res != null && res.Any())
            {
                ContragentIds = res;
                PluginContext.Log.Info($"Contragents list successfully getting, count: {res.Count}!");
            }
            else
            {
                PluginContext.Log.Warn("Contragents list is empty:(");
            }
        }

        /// <summary>
        /// Запрос на получение активных доставок, которые будут отправлен на внешний сервер. Отправляются доставки
        /// не закрытые и сегодняшние
        /// </summary>
        /// <param name="state">Объект состояния методами таймера</param>
        public static async void GetActiveDeliveries(object state)
        {
            try
            {
                PluginContext.Log.Info("In GetActiveDeliveries method...");
                // Only deliveries created on today's local date, with a status up to Delivered,
                // and not of the configured order type are sent.
                var filteredOrders = PluginContext.Operations.GetDeliveryOrders(false)
                    .Where(d => d.CreateTime.Date.Equals(DateTime.Now.Date))
                    .Where(d => d.DeliveryStatus <= DeliveryStatus.Delivered)
                    .Where(d => !d.OrderType.Id.Equals(Properties.Settings.Default.OrderTypeGuid)).ToList();
                PluginContext.Log.Info($"Total active iiko deliveries, after filtering: {filteredOrders.Count}");
                var mappedDeliveries = new DeliveriesResponse(filteredOrders);
                PluginContext.Log.Info($"Total deliveries, after convert to server object: {mappedDeliveries.Deliveries.Count}");
                // A count mismatch means DeliveriesResponse dropped some orders while mapping;
                // their Id and Number are logged so they can be traced.
                if (!filteredOrders.Count.Equals(mappedDeliveries.Deliveries.Count))
                {
                    PluginContext.Log.Warn("Excepted deliveries id's");
                    var exceptedDeliveries = filteredOrders
                        .Where(d => !mappedDeliveries.Deliveries.Any(dr => dr.Id!.Value.Equals(d.Id))).ToList();

                    PluginContext.Log.Info(JsonConvert.SerializeObject(exceptedDeliveries.Select(d => new { d.Id, d.Number }).ToList()));
                }
                // The whole method body sits in try/catch because this is an async void timer
                // callback, and an escaping exception could not be observed by any caller.
                await RestApiClient.PostRequest("api/v1/create-or-update-delivery/", mappedDeliveries,
                    $"{nameof(GetActiveDeliveries)}");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got {e.GetType()} in {nameof(GetActiveDeliveries)}", e);
            }
        }

        /// <summary>
        /// Запрос на получения информации об заказах, которые нужно обновить на текущей кассе. В случае возникновения
        /// ошибки информация об ошибке записывается в лог-файл
        /// <see cref="DeliveriesToUpdate"/>
        /// </summary>
        /// <param name="state">Объект состояния методами таймера</param>
        public static async void GetDeliveriesForUpdate(object state)
        {
            try
            {
                var deliveries = await RestApiClient.GetRequest<DeliveriesToUpdate>("api/v1/get-deliveries-info");
                // A response with an empty list ends the call early; a null response or a null
                // list falls through and is skipped by the check below.
                if (deliveries?.Deliveries != null && !deliveries.Deliveries.Any())
                    return;
                if (deliveries is { Deliveries: not null })
                {
                    // Each delivery is handled in the server's order on this timer thread; an
                    // exception from one delivery ends the loop, so the rest wait for the next
                    // tick.
                    foreach (var deliveryDto in deliveries.Deliveries)
                    {
                        DeliveryOrderHandler.HandleDeliveryOrder(deliveryDto);
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in GetDeliveriesForUpdate", e);
            }
        }

        /// <summary>
        /// Запрос на отправку информации о плагине (версия плагина, тип заказов и тип оплаты)
        /// <see cref="PluginInformation"/>
        /// </summary>
        /// <param name="state">Объект состояния методами таймера</param>
        public static async void SendPluginInformation(object state)
        {
            try
            {
                await RestApiClient.PostRequest("api/v1/plugin-information/", new PluginInformation(),
                    $"{nameof(SendPluginInformation)}");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got {e.GetType()} in {nameof(SendPluginInformation)}", e);
            }
        }

        /// <summary>
        /// Получает список всех клиентов точки
        /// </summary>
        public static GetClientRequest GetClients()
        {
            // Clients are searched under a session authenticated by PIN, so the lookup depends on
            // that PIN being accepted.
            var session = PluginContext.Operations.AuthenticateByPin("YOUR_PIN");
            // An empty search string is passed to get the full client list.
            var clients = PluginContext.Operations.SearchClients(session, "");
            PluginContext.Log.Info($"Clients count: {clients.Count}");
            var mapped = new List<Client>();
            foreach (var client in clients)
            {
                // Only the first address and the phone marked IsMain are kept; missing values
                // become null.
                mapped.Add(new Client
                {
                    Address = new Address
                    {
                        City = client.Addresses.Count > 0 ? client.Addresses[0].Street?.City?.Name : null,
                        Street = client.Addresses.Count > 0 ? client.Addresses?[0]?.Street?.Name : null
                    },
                    Id = client.Id.ToString(),
                    Name = client.Name,
                    Phone = client.Phones?.FirstOrDefault(phone => phone.IsMain)?.Value
                });
            }

            return new GetClientRequest() {Clients = mapped};
        }
    }
}
