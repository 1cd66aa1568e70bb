/*
 * Exposes JSON-RPC methods through which an external food service drives delivery orders: printing
 * an order, moving it through delivery statuses, and listing active deliveries. Every method works
 * through PluginContext.Operations and uses the same credentials, obtained from the configured PIN
 * when the service instance is built. UpdateDeliveryStatus keeps the last applied status for each
 * order in SubHandler.LastStatusDictionary, which is shared with other code, and skips a request
 * that repeats that status. Failures are logged and returned to the caller as JsonRpcException
 * with code -27000, carrying the original message.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;
using LormeDor.Front.Plugins.FoodServiceConnector.Properties;
using LormeDor.Front.Plugins.FoodServiceConnector.Server;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using System;
using System.Linq;

namespace LormeDor.Front.Plugins.FoodServiceConnector.RPCMethods
{
    /// <summary>
    /// The credentials field is initialised as each instance is created, so PIN authentication runs
    /// once per instance, and a failure there surfaces at construction rather than inside an RPC
    /// call.
    /// </summary>
    public class DeliveryService : JsonRpcService, IDeliveryService
    {
        // Только одна учетная запись, а не массив, на первое время
        private readonly ICredentials _credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.Pin);
        [JsonRpcMethod("")]
        public void PrintOrder(Guid id, EPrintType printType)
        {
            try
            {
                // A missing order gives null here and falls through to the not-found exception
                // below. The catch block also logs that exception and rethrows it with the same
                // code and message.
                var order = PluginContext.Operations.TryGetDeliveryOrderById(id);
                if (order != null)
                {
                   

                    // Only Items and Bill print anything; any other print type leaves the switch,
                    // and the method returns without error.
                    switch (printType)
                    {
                        case EPrintType.Items:
                            {
                                // Only cooking items are passed, so items of other kinds in the
                                // order are not printed.
                                PluginContext.Operations.PrintOrderItems(_credentials, order, order.Items.OfType<IOrderCookingItem>().ToList());
                                break;
                            }
                        case EPrintType.Bill:
                            {
                                PluginContext.Operations.PrintDeliveryBill(_credentials, order);
                                break;
                            }
                    }
                    return;
                }
                throw new JsonRpcException(-27000, "Order for printing items not found!", "");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Exception on RPC method PrintOrderItems " + e.Message);
                throw new JsonRpcException(-27000, e.Message, "");
            }
        }


        /// <summary>
        /// Returns "OK" on success; on any failure the caller receives a JsonRpcException.
        /// </summary>
        [JsonRpcMethod("")]
        public string UpdateDeliveryStatus(Guid id, Guid? courierId, EDeliveryStatus deliveryStatus)
        {

            try
            {
                var order = PluginContext.Operations.GetDeliveryOrderById(id);
              
                // An order seen for the first time is assumed to be at Await, so a first request
                // for Await does nothing beyond a possible courier change.
                if (!SubHandler.LastStatusDictionary.ContainsKey(id))
                {
                    SubHandler.LastStatusDictionary.Add(id, EDeliveryStatus.Await);
                }

                // order.Courier?.Id is null when no courier is assigned, so any supplied courierId
                // then counts as different and triggers the change. The refreshed order comes back
                // through the out parameter.
                if (courierId != null)
                    if (!courierId.Equals(order.Courier?.Id))
                        TryChangeDeliveryCourier(id, courierId.Value, out order);

                // The courier change above runs before this check, so a request that repeats the
                // current status can still reassign the courier.
                if (SubHandler.LastStatusDictionary[id] == deliveryStatus)
                    return "OK";

                switch (deliveryStatus)
                {
                    case EDeliveryStatus.Await:
                        {
                            // Delivered and Closed orders cannot be moved back; the same guard
                            // appears in StartCooking and Ready.
                            if (order.DeliveryStatus == DeliveryStatus.Delivered || order.DeliveryStatus == DeliveryStatus.Closed)
                                throw new JsonRpcException(-27000, "Unable to change delivery status.", null);
                            // Bill cancellation is skipped for orders whose service type is
                            // OutTable.
                            if (order.OrderType.OrderServiceType != OrderServiceTypes.OutTable)
                                PluginContext.Operations.CancelBill(_credentials, order);
                            order = PluginContext.Operations.GetDeliveryOrderById(id);

                            // Each served item is unserved, and the order is re-read after every
                            // item so the next call acts on its current state.
                            foreach (var i in order.Items.OfType<IOrderCookingItem>())
                            {

                                if (i.ServeTime != null)
                                    PluginContext.Operations.UnserveOrderCookingItem(i, order, _credentials);

                                order = PluginContext.Operations.GetDeliveryOrderById(id);
                            }

                            break;
                        }
                    case EDeliveryStatus.StartCooking:
                        {
                            if (order.DeliveryStatus == DeliveryStatus.Delivered || order.DeliveryStatus == DeliveryStatus.Closed)
                                throw new JsonRpcException(-27000, "Unable to change delivery status.", null);

                            // Nothing happens when every cooking item has reached at least
                            // CookingStarted. Otherwise all cooking items are printed, the order
                            // is re-read, and only items now at PrintedNotCooking are started, so
                            // items already cooking are not started a second time.
                            if (order.Items.OfType<IOrderCookingItem>().Any(i => i.Status < OrderItemStatus.CookingStarted))
                            {
                                PluginContext.Operations.PrintOrderItems(_credentials, order,
                                     order.Items.OfType<IOrderCookingItem>().ToList());
                                order = PluginContext.Operations.GetDeliveryOrderById(id);

                                PluginContext.Operations.StartProductsCooking(_credentials, order,
                                    order.Items.OfType<IOrderCookingItem>().Where(i => i.Status == OrderItemStatus.PrintedNotCooking).ToList());
                            }

                            break;
                        }
                    case EDeliveryStatus.Ready:
                        {
                            if (order.DeliveryStatus == DeliveryStatus.Delivered || order.DeliveryStatus == DeliveryStatus.Closed)
                                throw new JsonRpcException(-27000, "Unable to change delivery status.", null);

                            // The confirm time is set only while the delivery is still New.
                            if (order.DeliveryStatus == DeliveryStatus.New)
                                PluginContext.Operations.ChangeDeliveryConfirmTime(DateTime.Now, order, _credentials);

                            order = PluginContext.Operations.GetDeliveryOrderById(id);
                            // Items are served only while the delivery is below OnWay. Items with
                            // no ServeTime are served one by one, with a re-read after each.
                            if (order.DeliveryStatus < DeliveryStatus.OnWay)
                            {
                                order = PluginContext.Operations.GetDeliveryOrderById(id);
                                foreach (var i in order.Items.OfType<IOrderCookingItem>())
                                {
                                    if (i.ServeTime == null)
                                        PluginContext.Operations.ServeOrderCookingItem(i, order, _credentials);
                                    order = PluginContext.Operations.GetDeliveryOrderById(id);
                                }
                            }
                            // Preparation for sending is skipped for OutTable orders, as bill
                            // cancellation is in the Await case.
                            if (order.OrderType.OrderServiceType != OrderServiceTypes.OutTable)
                                PluginContext.Operations.PrepareDeliveryForSending(_credentials, order, false);
                            break;
                        }
                    case EDeliveryStatus.Sent:
                        {
                            // Sending requires a courier. Without one, an error message is shown
                            // in the front for one minute and the call fails.
                            if (order.Courier == null)
                            {
                                PluginContext.Operations.AddErrorMessage(
                                   $"Заказ - {order.Number}. Невозможно отправить заказ: курьер не назначен.",
                                    "FoodServiceConnector", TimeSpan.FromMinutes(1));
                                throw new JsonRpcException(-27000, "Unable to send delivery without a courier", null);
                            }

                            // Orders in any other delivery status skip every stage below, yet Sent
                            // is still recorded as the last status at the end.
                            if (order.DeliveryStatus == DeliveryStatus.New || order.DeliveryStatus == DeliveryStatus.Waiting || order.DeliveryStatus == DeliveryStatus.OnWay)
                            {
                                try
                                {
                                    if (order.ConfirmTime == null)
                                        PluginContext.Operations.ChangeDeliveryConfirmTime(DateTime.Now, order, _credentials);
                                    order = PluginContext.Operations.GetDeliveryOrderById(id);
                                    // Cooking items that are neither completed nor served trigger
                                    // printing only when the order is not in Bill status; the
                                    // printed list keeps the items below CookingCompleted.
                                    if (order.Status != OrderStatus.Bill)
                                    {
                                        if (order.Items.OfType<IOrderCookingItem>().Any(i => i.Status != OrderItemStatus.CookingCompleted && i.Status != OrderItemStatus.Served))
                                        {
                                            PluginContext.Operations.PrintOrderItems(_credentials, order, order.Items.OfType<IOrderCookingItem>().Where(i => i.Status < OrderItemStatus.CookingCompleted).ToList());
                                        }
                                    }
                                    order = PluginContext.Operations.GetDeliveryOrderById(id);
                                }
                                catch (Exception e)
                                {
                                    PluginContext.Log.Error("Exception on first stage " + e.Message);
                                    throw new JsonRpcException(-27000, e.Message, "");
                                }

                                // Проводим оплату заказа в РК, если она ещё не проведена
                                if (FoodServiceConnectorPlugin.ActivePaymentType && !order.Payments.Any(p => p.PaymentType.Id == Settings.Default.PaymentTypeId))
                                {
                                    // Runs only when the plugin's payment flag is on and no
                                    // payment of the configured type exists yet, so repeating Sent
                                    // does not add a second payment.
                                    try
                                    {
                                        // The main phone number with dashes removed is the lookup
                                        // key: 123-45-67 becomes 1234567. First throws when the
                                        // client has no main phone, and the catch below turns that
                                        // into a JsonRpcException.
                                        var phone = order.Client.Phones.First(p => p.IsMain).Value.Replace("-", "");
                                        // A missing phone only logs a warning and shows one in the
                                        // front for 15 seconds. The payment still goes ahead, with
                                        // Guid.Empty as the counteragent.
                                        if (!WebSocketFoodServiceClient.ContragentIds.TryGetValue(phone, out var counteragentUserId))
                                        {
                                            PluginContext.Log.Warn("Could not find the phone number in the list of counterparties!");
                                            PluginContext.Operations
                                                .AddWarningMessage(
                                                    $"Для доставки {order.Number}, не удалось найти номер телефона клиента в списке контрагентов!",
                                                    "FoodService", TimeSpan.FromSeconds(15));
                                        }

                                        PluginContext.Log.Info($"counteragentUserId result = {counteragentUserId}");

                                        var paymentType = PluginContext.Operations.TryGetPaymentTypeById(Settings.Default.PaymentTypeId);
                                        PluginContext.Log.Info($"GetPaymentTypeById result = {paymentType.Id}");
                                        var writeoffPaymentItemAdditionalData = new CreditPaymentItemAdditionalData
                                        {
                                            CounteragentUserId = counteragentUserId ?? Guid.Empty
                                        };
                                        PluginContext.Log.Info($"writeoffPaymentItemAdditionalData OK");

                                        // The whole ResultSum is paid in a single item of the
                                        // configured payment type.
                                        PluginContext.Operations.AddPaymentItem(order.ResultSum,
                                            writeoffPaymentItemAdditionalData, paymentType, order, _credentials);
                                        order = PluginContext.Operations.GetDeliveryOrderById(id);
                                    }
                                    catch (Exception e)
                                    {
                                        PluginContext.Log.Error("Exception on ADD Payment " + e.Message);
                                        throw new JsonRpcException(-27000, e.Message, "");
                                    }
                                }

                                try
                                {
                                    // Preparation runs only below OnWay. The order is then re-read
                                    // and sent only if it is Waiting, so an order already OnWay is
                                    // not sent again.
                                    if (order.DeliveryStatus < DeliveryStatus.OnWay)
                                        PluginContext.Operations.PrepareDeliveryForSending(_credentials, order, false);
                                    
                                    order = PluginContext.Operations.GetDeliveryOrderById(id);
                                    if (order.DeliveryStatus == DeliveryStatus.Waiting)
                                        PluginContext.Operations.SendDelivery(_credentials, order);
                                }
                                catch (Exception e)
                                {
                                    PluginContext.Log.Error("Exception on prepare sending " + e.Message);
                                    throw new JsonRpcException(-27000, e.Message, "");
                                }
                            }
                            break;
                        }
                }

                // The status is recorded only after every step succeeds. If a step throws, the
                // previous status stays, so a retry with the same status runs the steps again.
                SubHandler.LastStatusDictionary[id] = deliveryStatus;

                return "OK";
            }
            catch (Exception e)
            {
                // Exceptions already logged and wrapped by the inner handlers are logged again
                // here and rethrown with the same message and code.
                PluginContext.Log.Error("Exception on RPC method UpdateDeliveryStatus " + e.Message);
                throw new JsonRpcException(-27000, e.Message, "");
            }
        }

        [JsonRpcMethod("")]
        public DeliveriesResponse GetActiveDeliveries()
        {
            try
            {
                // Every order whose type matches the configured OrderTypeGuid is excluded from the
                // list.
                return
                    new DeliveriesResponse(PluginContext.Operations
                        .GetDeliveryOrders(false)
                        .Where(d => !d.OrderType.Id.Equals(Settings.Default.OrderTypeGuid))
                        .ToList());
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Exception on RPC method GetActiveDeliveries " + e.Message);
                throw new JsonRpcException(-27000, e.Message, "");
            }
        }

        /// <summary>
        /// The out parameter is assigned from the first read, so the caller has an order even when
        /// either id is Guid.Empty and nothing is changed.
        /// </summary>
        private void TryChangeDeliveryCourier(Guid deliveryId, Guid courierId, out IDeliveryOrder deliveryOrder)
        {
            deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
            try
            {
                if (deliveryId.Equals(Guid.Empty))
                    return;

                if (courierId.Equals(Guid.Empty))
                    return;

                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
                IUser courier = PluginContext.Operations.GetUserById(courierId);
                PluginContext.Operations.ChangeDeliveryCourier(false, deliveryOrder, courier, _credentials);
                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Exception on courier change method: " + e.Message);
                // throw; keeps the original exception and stack trace, and UpdateDeliveryStatus
                // does the wrapping into JsonRpcException.
                throw;
            }
        }
    }
}
