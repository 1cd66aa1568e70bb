/*
 * Handles the front notifications the plugin subscribes to. Closed orders go to the service over
 * the socket, changed delivery orders are added to RequestQueue as create-or-update requests, and
 * a cafe session opening triggers a contragent request. Its static collections are shared by every
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;
using LormeDor.Front.Plugins.FoodServiceConnector.Server;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    public abstract class SubHandler : IDisposable
    {
        public static Dictionary<Guid, EDeliveryStatus> LastStatusDictionary = new Dictionary<Guid, EDeliveryStatus>();
        public static List<Guid> HandledOrders = new List<Guid>();

        internal static void HandlerOrderClosedState(EntityChangedEventArgs<IOrder> obj)
        {
            try
            {
                // Checked again here even though the subscription filters on it. The id is
                // recorded before the DTO is built, so an order whose conversion throws is logged
                // and not retried.
                if (HandledOrders.Contains(obj.Entity.Id)) return; 
                HandledOrders.Add(obj.Entity.Id);
                var serviceOrder = new OrderDto(obj.Entity);
                // Runs on a task so the notification thread does not wait on the socket; a failed
                // send is cached under the DTO's id.
                Task.Factory.StartNew(() => WebSocketFoodServiceClient.Notify(serviceOrder.Id, @"CreateOrUpdateOrder", serviceOrder));
            }
            catch (Exception e)
            {
                    PluginContext.Log.Error(e.Message ?? "", e);
            }
        }

        internal static void HandlerDeliveryOrderUpdate(EntityChangedEventArgs<IDeliveryOrder> obj)
        {
            try
            {
                // Each changed delivery is wrapped alone in a one-item list.
                RequestQueue.Add(new RequestModel("api/v1/create-or-update-delivery/",
                    new DeliveriesResponse(new List<IDeliveryOrder> { obj.Entity })));
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message ?? "", e);
            }
        }

        public static void CafeSessionOpening(
            (IReceiptPrinter receiptPrinter, IViewManager viewManager) obj)
        {
            try
            {
                RequestConstructorHelper.GetContragents();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message ?? "", e);
            }
        }

        public void Dispose()
        {
            // Clears the static dictionary, which affects every user of it and not just this
            // instance.
            LastStatusDictionary.Clear();
        }
    }
}
