/*
 * Sends the delivery status of each cached order to the delivery service, but leaves alone the
 * order a cashier has open. OnScreenChanged stores the order shown on an edit or payment screen in
 * a static field. ProcessAllOrders reads that field to skip the order, and drops closed orders
 * from the shared cache.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Exceptions;
using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;
using LormeDor.Front.Plugins.FoodServiceConnector.Server;

namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    public class CashTimer
    {
        /// <summary>
        /// Static, so every instance shares it. It is null when no edit or payment screen is shown.
        /// </summary>
        private static IOrder currentOrder = null;

        public void ProcessAllOrders()
        {
            var cache = FoodServiceConnectorPlugin.OrderCache;

            var orderFromCache = cache.GetOrders();

            foreach (var item in orderFromCache)
            {
                var order = PluginContext.Operations.TryGetOrderById(item.DeliveryId);
                if (order != null)
                {
                    // Statuses from Closed upward count as finished. The entry is removed here,
                    // but the order can still be processed below in the same pass.
                    if (order.Status >= OrderStatus.Closed)
                    {
                        cache.Delete(item.DeliveryId);
                    }
                    // Only the order open on screen is skipped. An order the front no longer finds
                    // is neither sent nor removed.
                    if (currentOrder == null || currentOrder.Id != order.Id)
                        ProcessOrder(item.DeliveryId, item.CourierId, item.DeliveryStatus, cache);
                }
            }
        }

        private void ProcessOrder(Guid orderId, Guid? courierId, EDeliveryStatus deliveryStatus, OrderCache<CachItem> cache)
        {
            try
            {
                // Отправить статус заказа в СДС
                WebSocketClient.deliveryMethods.UpdateDeliveryStatus(orderId, courierId, deliveryStatus);

                // Убрать заказ из кэша, если заказ закрыт или удалён
                if (PluginContext.Operations.TryGetOrderById(orderId).Status >= OrderStatus.Closed)
                    cache.Delete(orderId);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        public void OnScreenChanged(IScreen value)
        {
            try
            {
                if (value is IOrderEditScreen || value is IOrderPayScreen)
                {
                    // Edit and payment screens are read through IScreenWithOrder to get the order
                    // they show.
                    currentOrder = (value as IScreenWithOrder).Order;
                }
                else
                {
                    currentOrder = null;
                }
            }
            catch (Exception ex)
            {
                // An entity already in use is logged as a warning, and any other failure as an
                // error.
                if(ex is EntityAlreadyInUseException)
                    PluginContext.Log.WarnFormat("Got Error in ScreenChanged Subscriber {0}", ex);
                else
                    PluginContext.Log.Error("Got Error in ScreenChanged Subscriber", ex);
            }
        }
    }
}
