/*
 * Exposes JSON-RPC methods that drive front-end delivery orders from outside: one moves a delivery
 * through cooking, sending and delivery steps to match a requested status and courier, and the
 * other returns the client list. UpdateDeliveryStatus shares two static stores with other code. It
 * overwrites the plugin's order cache with the requested status and courier before acting and
 * again on each failure path. SubHandler's last-status dictionary decides whether any work runs at
 * all. Some operations run at once with PIN credentials, while confirm-time clearing, delivered
 * marking and courier changes are queued in one edit session and submitted together at the end.
 */
using AustinHarris.JsonRpc;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;
using EDeliveryStatus = LormeDor.Front.Plugins.FoodServiceConnector.DTOs.EDeliveryStatus;
using Resto.Front.Api.UI;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using Client = LormeDor.Front.Plugins.FoodServiceConnector.DTOs.Client;
using Address = LormeDor.Front.Plugins.FoodServiceConnector.DTOs.Address;

namespace LormeDor.Front.Plugins.FoodServiceConnector.RPCMethods
{
    /// <summary>
    /// Lists the two RPC operations; the interface names the first parameter orderId, while
    /// DeliveryMethods names it deliveryId.
    /// </summary>
    internal interface IRPCMethods
    {
        string UpdateDeliveryStatus
        (
            Guid orderId,
            Guid? courierId,
            EDeliveryStatus deliveryStatus
        );

        GetClientResponseDTO GetClients();
    }

    /// <summary>
    /// Both public methods are exposed through the JsonRpcMethod attribute, authenticate with the
    /// same PIN, and act through PluginContext.Operations.
    /// </summary>
    public class DeliveryMethods : JsonRpcService, IRPCMethods
    {
        /// <summary>
        /// Returns "OK" on completion, including when nothing was done, and the exception message
        /// otherwise, so callers must inspect the string rather than expect a JSON-RPC error. Most
        /// steps are guarded by the order's current front-end status, so work the order has already
        /// passed is skipped.
        /// </summary>
        [JsonRpcMethod]
        public string UpdateDeliveryStatus(
                Guid deliveryId,
                Guid? courierId,
                EDeliveryStatus deliveryStatus)
        {
            var cache = FoodServiceConnectorPlugin.OrderCache;
            // Re-fetched after each operation that changes the order, so that later checks of
            // DeliveryStatus, items and courier read the order as it stands after that operation.
            IDeliveryOrder delivery;
            // Last status submitted per delivery id, shared with SubHandler.
            var lastStatusDictionary = SubHandler.LastStatusDictionary;
            try
            {
                delivery = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
                var credentials = PluginContext.Operations.AuthenticateByPin("<AUTH_PIN>");
                // Collects queued changes; they are applied only by SubmitChanges at the end, and
                // only when sessionChanged is set.
                var session = PluginContext.Operations.CreateEditSession();
                // Set by every queued session change. It also decides whether the requested status
                // is recorded as the last one, so StartCooking, Ready and Sent, which act only
                // through direct operations, leave the last status unchanged and run again on the
                // next identical request unless a courier change was queued.
                var sessionChanged = false;

                //update cache before operations
                if (courierId.HasValue)
                    cache.AddOrUpdate(
                        delivery.Id,
                        new CachItem
                        {
                            DeliveryId = deliveryId,
                            CourierId = courierId,
                            DeliveryStatus = deliveryStatus
                        });
                else
                    cache.AddOrUpdate(
                        delivery.Id,
                        new CachItem
                        {
                            DeliveryId = deliveryId,
                            CourierId = null,
                            DeliveryStatus = deliveryStatus
                        });

                // A delivery seen for the first time is seeded as Await, so a first request for
                // Await does nothing and returns OK, while any other first status runs its case.
                if (!lastStatusDictionary.ContainsKey(deliveryId))
                {
                    lastStatusDictionary.Add(deliveryId, EDeliveryStatus.Await);
                }

                // Work runs only when the requested status differs from the last one submitted.
                // The courier check below also sits inside this block, so a courier change sent
                // with a status that was already recorded is not applied.
                if (lastStatusDictionary[deliveryId] != deliveryStatus)
                {
                    switch (deliveryStatus)
                    {
                        #region untile cooked
                        case EDeliveryStatus.Await:
                            // Unserves every cooking item that has a serve time. The loop
                            // enumerates the items of the order fetched before the loop, while the
                            // re-fetch keeps the order passed to each call current.
                            foreach (var cookingItem in delivery.Items.OfType<IOrderCookingItem>())
                            {
                                if (cookingItem.ServeTime != null)
                                {
                                    PluginContext.Operations.UnserveOrderCookingItem(cookingItem, delivery, credentials);
                                }
                                delivery = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
                            }
                            // Clearing the confirm time is queued in the session, so Await always
                            // sets sessionChanged and is recorded as the last status once
                            // submitted.
                            session.ChangeDeliveryConfirmTime(null, delivery);
                            sessionChanged = true;
                            break;
                        #endregion
                        #region cooking
                        case EDeliveryStatus.StartCooking:
                            // Prints all cooking items, already cooked ones included, when at
                            // least one is not yet Cooked; if every item is Cooked, nothing is
                            // printed.
                            if (delivery.Items.OfType<IOrderCookingItem>().Any(i => i.Status != OrderItemStatus.Cooked))
                                PluginContext.Operations.PrintOrderItems(credentials, delivery,
                                    delivery.Items.OfType<IOrderCookingItem>().ToList());
                            break;
                        #endregion
                        #region deliverd-ready
                        case EDeliveryStatus.Ready:
                            // An unconfirmed delivery is confirmed with the current time directly,
                            // not through the session, before the Waiting comparison below.
                            if (delivery.DeliveryStatus == Resto.Front.Api.Data.Brd.DeliveryStatus.Unconfirmed)
                            {
                                PluginContext.Operations.ChangeDeliveryConfirmTime(
                                    DateTime.Now,
                                    delivery,
                                    credentials);
                                delivery = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
                            }

                            // Relies on the order of the DeliveryStatus enum: only deliveries
                            // whose status sorts before Waiting are printed, served and prepared,
                            // and one already Waiting or further along is left as it is.
                            if (delivery.DeliveryStatus < Resto.Front.Api.Data.Brd.DeliveryStatus.Waiting)
                            {
                                PluginContext.Operations.PrintOrderItems(credentials, delivery,
                                    delivery.Items.OfType<IOrderCookingItem>().ToList());
                                delivery = PluginContext.Operations.GetDeliveryOrderById(deliveryId);

                                // Serves every cooking item that has no serve time yet,
                                // re-fetching after each item as in the Await case.
                                foreach (var cookingItem in delivery.Items.OfType<IOrderCookingItem>())
                                {
                                    if (cookingItem.ServeTime == null)
                                    {
                                        PluginContext.Operations.ServeOrderCookingItem(cookingItem, delivery,
                                            credentials);
                                    }
                                    delivery = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
                                }

                                // Pick-up orders are served but not prepared for sending, so they
                                // do not reach Waiting through this path.
                                if(delivery.OrderType.OrderServiceType != Resto.Front.Api.Data.Organization.OrderServiceTypes.DeliveryPickUp)
                                {
                                    PluginContext.Operations.PrepareDeliveryForSending(credentials, delivery, false);
                                }
                                delivery = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
                            }
                            break;
                        #endregion
                        #region delivering async
                        case EDeliveryStatus.Sent:
                            // Sending requires the processed payments to equal the result sum
                            // exactly. For example, 500 paid of 600 takes the else branch, shows a
                            // one-minute error and leaves the order untouched.
                            if (delivery.ProcessedPaymentsSum == delivery.ResultSum)
                            {
                                if (delivery.DeliveryStatus == Resto.Front.Api.Data.Brd.DeliveryStatus.Unconfirmed)
                                {
                                    PluginContext.Operations.ChangeDeliveryConfirmTime(
                                        DateTime.Now,
                                        delivery,
                                        credentials);
                                    delivery = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
                                }
    
                                // Unlike Ready, this path prints without serving the items before
                                // preparing the order for sending.
                                if (delivery.DeliveryStatus < Resto.Front.Api.Data.Brd.DeliveryStatus.Waiting)
                                {
                                    if (delivery.Items.OfType<IOrderCookingItem>().Any(i => i.Status != OrderItemStatus.Cooked))
                                        PluginContext.Operations.PrintOrderItems(credentials, delivery,
                                            delivery.Items.OfType<IOrderCookingItem>().ToList());
    
                                    PluginContext.Operations.PrepareDeliveryForSending(credentials, delivery, false);
                                    delivery = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
                                }
    
                                if (delivery.DeliveryStatus == Resto.Front.Api.Data.Brd.DeliveryStatus.Waiting)
                                {
                                    // The courier is read from the front-end order. A courierId
                                    // passed in this same call is only queued in the session
                                    // further down, so a call that first assigns the courier and
                                    // also requests Sent reports a missing courier and does not
                                    // send.
                                    if(delivery.Courier != null) {
                                        PluginContext.Operations.SendDelivery(credentials, delivery);
                                    }
                                    else {
                                        // Shown for one minute; the cache entry is then rewritten
                                        // with the requested status and courier.
                                        PluginContext.Operations.AddErrorMessage(
                                            $"Заказ - {delivery.Number}. Невозможно отправить заказ: курьер не назначен.", 
                                            "FoodServiceConnector", new TimeSpan(0, 1, 0));
    
                                        if (courierId.HasValue)
                                            cache.AddOrUpdate(
                                                delivery.Id,
                                                new CachItem
                                                {
                                                    DeliveryId = deliveryId,
                                                    CourierId = courierId,
                                                    DeliveryStatus = deliveryStatus
                                                });
                                        else
                                            cache.AddOrUpdate(
                                                delivery.Id,
                                                new CachItem
                                                {
                                                    DeliveryId = deliveryId,
                                                    CourierId = null,
                                                    DeliveryStatus = deliveryStatus
                                                });
                                    }
                                    delivery = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
                                }
                            }
                            else {
                                // An unpaid order only gets a one-minute message and a rewritten
                                // cache entry; its front-end state is not changed.
                                PluginContext.Operations.AddErrorMessage(
                                    $"Заказ - {delivery.Number}. Невозможно отправить неоплаченный заказ.", 
                                    "FoodServiceConnector", new TimeSpan(0, 1, 0));
    
                               if (courierId.HasValue)
                                    cache.AddOrUpdate(
                                        delivery.Id,
                                        new CachItem
                                        {
                                            DeliveryId = deliveryId,
                                            CourierId = courierId,
                                            DeliveryStatus = deliveryStatus
                                        });
                               else
                                    cache.AddOrUpdate(
                                        delivery.Id,
                                        new CachItem
                                        {
                                            DeliveryId = deliveryId,
                                            CourierId = null,
                                            DeliveryStatus = deliveryStatus
                                        });
                            }
                            
    
                            break;
                        #endregion
                        #region sent synd
                       // Walks the same prepare and send steps as Sent, but does not confirm an
                       // unconfirmed order first, and then marks the order delivered once it is on
                       // the way.
                       case EDeliveryStatus.Delivered:
                            if(delivery.ProcessedPaymentsSum == delivery.ResultSum){
                                if (delivery.DeliveryStatus < Resto.Front.Api.Data.Brd.DeliveryStatus.Waiting)
                                {
                                    if (delivery.Items.OfType<IOrderCookingItem>().Any(i => i.Status != OrderItemStatus.Cooked))
                                        PluginContext.Operations.PrintOrderItems(credentials, delivery,
                                            delivery.Items.OfType<IOrderCookingItem>().ToList());

                                    PluginContext.Operations.PrepareDeliveryForSending(credentials, delivery, false);
                                    delivery = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
                                }
    
                                if (delivery.DeliveryStatus == Resto.Front.Api.Data.Brd.DeliveryStatus.Waiting)
                                {
                                    if(delivery.Courier != null) {
                                        PluginContext.Operations.SendDelivery(credentials, delivery);
                                    }
                                    else {
                                        PluginContext.Operations.AddErrorMessage(
                                            $"Заказ - {delivery.Number}. Невозможно отправить заказ: курьер не назначен.",
                                            "FoodServiceConnector", new TimeSpan(0, 1, 0));
                                    }
                                    delivery = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
                                }
    
                                // Only an order that is OnWay, either already or after
                                // SendDelivery above, is marked delivered. The delivered flag and
                                // the actual delivery time are queued in the session and applied
                                // on submit.
                                if (delivery.DeliveryStatus == Resto.Front.Api.Data.Brd.DeliveryStatus.OnWay)
                                {
                                    session.SetDeliveryDelivered(delivery);
    
                                    session.ChangeDeliveryActualDeliverTime(DateTime.Now, delivery);
                                    sessionChanged = true;
                                    delivery = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
                                }
                            }
                            else {
                               // Same unpaid handling as in Sent, except that the message is shown
                               // for ten seconds.
                               PluginContext.Operations.AddErrorMessage(
                                   $"Заказ - {delivery.Number}. Невозможно отправить неоплаченный заказ.", 
                                   "FoodServiceConnector", new TimeSpan(0, 0, 10));

                               if (courierId.HasValue)
                                    cache.AddOrUpdate(
                                        delivery.Id,
                                        new CachItem
                                        {
                                            DeliveryId = deliveryId,
                                            CourierId = courierId,
                                            DeliveryStatus = deliveryStatus
                                        });
                               else
                                    cache.AddOrUpdate(
                                        delivery.Id,
                                        new CachItem
                                        {
                                            DeliveryId = deliveryId,
                                            CourierId = null,
                                            DeliveryStatus = deliveryStatus
                                        });
                            }

                           break;
                        #endregion


                    }
                    if (courierId.HasValue)
                    {
                        // Compares the requested id with the current courier's id, which is null
                        // when no courier is assigned; a matching courier queues nothing.
                        if (!courierId.Equals(delivery.Courier?.Id))
                        {
                            delivery = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
                            var user = PluginContext.Operations.GetUserById(courierId.Value);
                            // Queued in the same session as any status change, so both are
                            // submitted together.
                            session.ChangeDeliveryCourier(
                                false,
                                delivery,
                                user
                            );
                            sessionChanged = true;
                        }
                    }

                    if(sessionChanged){
                        // Applies all queued changes at once. The last status is recorded only
                        // after SubmitChanges returns, so a failed submit keeps the old status and
                        // the next identical request runs again.
                        PluginContext.Operations.SubmitChanges(credentials, session);
                        lastStatusDictionary[deliveryId] = deliveryStatus;
                    }
                }
                
                return "OK";
            }
            catch (Exception e)
            {
                // On any failure the order is fetched again to rewrite the cache entry with the
                // requested status and courier. The exception is then logged, and its message is
                // returned as the result string.
                delivery = PluginContext.Operations.GetDeliveryOrderById(deliveryId);
                if (courierId.HasValue)
                    cache.AddOrUpdate(
                        delivery.Id,
                        new CachItem
                        {
                            DeliveryId = deliveryId,
                            CourierId = courierId,
                            DeliveryStatus = deliveryStatus
                        });
                else
                    cache.AddOrUpdate(
                        delivery.Id,
                        new CachItem
                        {
                            DeliveryId = deliveryId,
                            CourierId = null,
                            DeliveryStatus = deliveryStatus
                        });
                PluginContext.Log.Info($"{e}");
                return e.Message;
            }
        }

        /// <summary>
        /// Maps each client returned by SearchClients to a Client DTO and wraps the list in a
        /// GetClientResponseDTO.
        /// </summary>
        [JsonRpcMethod]
        public GetClientResponseDTO GetClients()
        {
            try
            {
                var credentials = PluginContext.Operations.AuthenticateByPin("<AUTH_PIN>");
                var result = PluginContext.Operations.SearchClients(credentials, "");

                var clients = new List<Client>();

                foreach (var client in result)
                {
                    // Only the first address is used. City and Street are null when the client has
                    // no addresses or the street or city is missing, and Phone is the value of the
                    // first phone marked IsMain, or null if there is none.
                    clients.Add(
                        new Client
                        {
                            Address = new Address
                            {
                                City = (client.Addresses.Count > 0) ? client.Addresses[0].Street?.City?.Name : null,
                                Street = (client.Addresses.Count > 0) ? client.Addresses?[0].Street?.Name : null
                            },
                            Id = client.Id.ToString(),
                            Name = client.Name,
                            Phone = client.Phones?.FirstOrDefault(phone => phone.IsMain)?.Value,
                            
                        });
                }
                return new GetClientResponseDTO
                {
                    Clients = clients
                };
            }
            catch (Exception e)
            {
                PluginContext.Log.Info($"{e}");
                // Unlike UpdateDeliveryStatus, this method reports failures to the caller as a
                // JSON-RPC error with code -32500 that carries the original exception.
                throw new JsonRpcException(-32500, "GetClients Exception.", e);
            }
        }
    }
}
