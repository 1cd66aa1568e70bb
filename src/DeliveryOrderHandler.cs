/*
 * Applies a delivery update received from a server to the matching local delivery order through
 * PluginContext.Operations. HandleDeliveryOrder is the public entry point. It looks the order up,
 * skips orders already sent or delivered, syncs courier and comment, runs PrintOrder, and then
 * drives the order toward the requested status. After most changes it fetches the order again by
 * id, so each later check reads the state returned after the previous step. The private helpers
 * share one static credentials object and repeat an operation for as long as it throws
 * EntityAlreadyInUseException. HandleDeliveryOrder logs every exception instead of passing it to
 * its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;

namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    /// <summary>
    /// All members are static, so the class holds no per-instance state.
    /// </summary>
    public class DeliveryOrderHandler
    {
        /// <summary>
        /// Obtained once, when the class is first initialized, by signing in with a PIN. Every
        /// edit, print, serve and payment call in this class passes this same object.
        /// </summary>
        private static readonly ICredentials _credentials = PluginContext.Operations.AuthenticateByPin("PIN_PLACEHOLDER");

        /// <summary>
        /// The server's Id and CourierId must be Guid strings. A malformed one makes Guid.Parse
        /// throw, and the outer catch logs it, so handling stops at that step.
        /// </summary>
        public static void HandleDeliveryOrder(Delivery deliveryFromServer)
        {
            try
            {
                var deliveryOrder = PluginContext.Operations.TryGetDeliveryOrderById(Guid.Parse(deliveryFromServer.Id));
                // An id with no local order ends handling with a warning, and nothing is printed
                // or changed.
                if (deliveryOrder == null)
                {
                    PluginContext.Log.Warn($"Can't find delivery order with id {deliveryFromServer.Id}");
                    return;
                }
                // Orders that are already Sent or Delivered are left fully alone, printing
                // included. Only earlier statuses go on.
                if (deliveryOrder.DeliveryStatus == DeliveryStatus.Sent ||
                    deliveryOrder.DeliveryStatus == DeliveryStatus.Delivered)
                {
                    PluginContext.Log.Warn(
                        $"Can't handle delivery order, number: {deliveryOrder.Number} id: {deliveryOrder.Id} ,because current delivery status: {Enum.GetName(typeof(DeliveryStatus), deliveryOrder.DeliveryStatus)}");
                    return;
                }
                PluginContext.Log.Info($"Starting handle delivery order, number: {deliveryOrder.Number} id: {deliveryOrder.Id}");
                
                // When the order has no courier, the server's courier is assigned first. If that
                // works, the refetched order holds that courier, so the replacement check below
                // finds equal ids and does nothing. If the user lookup failed, Courier stays null
                // and the check below is skipped as well.
                if (!string.IsNullOrEmpty(deliveryFromServer.CourierId) && deliveryOrder.Courier == null)
                {
                    ChangeDeliveryCourier(deliveryOrder, Guid.Parse(deliveryFromServer.CourierId));
                    deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                }
                if (!string.IsNullOrEmpty(deliveryFromServer.CourierId) && deliveryOrder.Courier != null)
                {
                    var currentCourierId = deliveryOrder.Courier.Id;
                    // Replaces the courier only when the ids differ. For example, local courier A
                    // and server courier B means the order is switched to B, while an equal id
                    // leaves it as is.
                    if (!currentCourierId.Equals(Guid.Parse(deliveryFromServer.CourierId)))
                    {
                        ChangeDeliveryCourier(deliveryOrder, Guid.Parse(deliveryFromServer.CourierId));
                        deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                    }
                }
                // An empty server comment never clears the local one. A comment that differs only
                // in letter case is not written, so "Ring twice" does not replace "ring twice".
                if (!string.IsNullOrEmpty(deliveryFromServer.Comment) && !string.Equals(deliveryOrder.Comment,deliveryFromServer.Comment,StringComparison.OrdinalIgnoreCase))
                {
                    ChangeDeliveryComment(deliveryOrder, deliveryFromServer.Comment);
                    deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                }

                // Printing runs whatever status is requested, and before the status work, so the
                // Ready and Sent branches may find items already printed.
                PrintOrder(deliveryOrder, deliveryFromServer.PrintOption);
                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                // A null status from the server skips all status handling, leaving only the
                // courier, comment and print steps done.
                if (deliveryFromServer.DeliveryStatus != null)
                    switch (deliveryFromServer.DeliveryStatus)
                    {
                        // A Delivered request makes no change here.
                        case EDeliveryStatus.Delivered:
                            break;
                        case EDeliveryStatus.Await:
                            // Rejected orders cannot be moved back to waiting. The attempt is only
                            // logged.
                            if (deliveryOrder.DeliveryStatus == DeliveryStatus.RejectedByOperator ||
                                deliveryOrder.DeliveryStatus == DeliveryStatus.RejectedByCook)
                            {
                                PluginContext.Log.Error($"Unable to change delivery status to await, because current delivery status: {Enum.GetName(typeof(DeliveryStatus), deliveryOrder.DeliveryStatus)}");
                                break;
                            }
                            // For order types other than DeliveryVaultPayment the bill is
                            // cancelled before any item is unserved.
                            if (deliveryOrder.OrderType.OrderServiceType != OrderServiceTypes.DeliveryVaultPayment)
                            {
                                PluginContext.Operations.CancelBill(_credentials, deliveryOrder);
                                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                            }
                            // Every cooking item that has a ServeTime is unserved. The order is
                            // fetched again after each item so the next call works on the updated
                            // order.
                            foreach (var dish in deliveryOrder.Items.OfType<IOrderCookingItem>())
                            {
                                if (dish.ServeTime != null)
                                {
                                    PluginContext.Operations.UnserveOrderCookingItem(dish, deliveryOrder, _credentials);
                                }
                                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                            }

                            break;
                        case EDeliveryStatus.StartCooking:
                            if (deliveryOrder.DeliveryStatus == DeliveryStatus.RejectedByOperator ||
                                deliveryOrder.DeliveryStatus == DeliveryStatus.RejectedByCook)
                            {
                                PluginContext.Log.Error($"Unable to change delivery status to start cooking, because current delivery status: {Enum.GetName(typeof(DeliveryStatus), deliveryOrder.DeliveryStatus)}");
                                break;
                            }
                           
                            // Only printed items that have not started cooking are passed.
                            PluginContext.Operations.StartProductsCooking(_credentials, deliveryOrder,
                                deliveryOrder.Items.OfType<IOrderCookingItem>()
                                    .Where(i => i.Status == OrderItemStatus.PrintedNotCooking).ToList());
                            break;
                       case EDeliveryStatus.Ready:
                            if (deliveryOrder.DeliveryStatus == DeliveryStatus.RejectedByOperator ||
                                deliveryOrder.DeliveryStatus == DeliveryStatus.RejectedByCook)
                            {
                                PluginContext.Log.Error($"Unable to change delivery status to ready, because current delivery status: {Enum.GetName(typeof(DeliveryStatus), deliveryOrder.DeliveryStatus)}");
                                break;
                            }
                            // A New order first gets its confirm time set to now. Orders in other
                            // statuses keep the confirm time they have.
                            if (deliveryOrder.DeliveryStatus == DeliveryStatus.New)
                            {
                                PluginContext.Operations.ChangeDeliveryConfirmTime(DateTime.Now,deliveryOrder,_credentials);
                            }
                            deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                            // Items are served only while the order is before WaitingForSending.
                            // This relies on the numeric order of the DeliveryStatus values.
                            if (deliveryOrder.DeliveryStatus < DeliveryStatus.WaitingForSending)
                            {
                                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                            foreach (var dish in deliveryOrder.Items.OfType<IOrderCookingItem>())
                            {
                                        // Items that already have a ServeTime are skipped. An
                                        // unserved item whose status is below CookingStarted is
                                        // first printed on its own, and then it is served.
                                        if (dish.ServeTime == null)
                                        {
                                            if (dish.Status < OrderItemStatus.CookingStarted)
                                            {
                                                PluginContext.Operations.PrintOrderItems(_credentials, deliveryOrder,
                                                    new List<IOrderCookingItem> { dish });
                                                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                                            }
                                            PluginContext.Operations.ServeOrderCookingItem(dish, deliveryOrder,
                                                _credentials);
                                        }

                                        deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                                    }
                            }
                            // The status here comes from the order fetched after the last item. An
                            // order that serving already moved to WaitingForSending or beyond is
                            // therefore not prepared again, and DeliveryVaultPayment orders are
                            // never prepared in this branch.
                            if (deliveryOrder.OrderType.OrderServiceType != OrderServiceTypes.DeliveryVaultPayment && deliveryOrder.DeliveryStatus < DeliveryStatus.WaitingForSending)
                            {
                         
                                    PluginContext.Operations.PrepareDeliveryForSending(_credentials, deliveryOrder, false);
                               
                            }

                            break;
                        case EDeliveryStatus.Sent:
                            // Sending needs a courier. Without one, the cashier sees an on-screen
                            // error for one minute, and the order is left unchanged.
                            if (deliveryOrder.Courier == null)
                            {
                                PluginContext.Operations.AddErrorMessage(
                                    $"Заказ - {deliveryOrder.Number}. Невозможно отправить заказ: курьер не назначен.",
                                    "FoodServiceConnector",
                                    new TimeSpan(0, 1, 0));
                                PluginContext.Log.Error($"Unable to change delivery status to send, because courier is null");
                                break;
                            }
                            // Only New, Cooking and WaitingForSending orders are sent. Any other
                            // status, such as the rejected ones, falls through to break without a
                            // log entry.
                            if (deliveryOrder.DeliveryStatus == DeliveryStatus.New ||
                                deliveryOrder.DeliveryStatus == DeliveryStatus.Cooking ||
                                deliveryOrder.DeliveryStatus == DeliveryStatus.WaitingForSending)
                            {
                                try
                                {
                                    // An existing confirm time is kept. Only a missing one is set
                                    // to now.
                                    if (deliveryOrder.ConfirmTime == null)
                                    {
                                        PluginContext.Operations.ChangeDeliveryConfirmTime(DateTime.Now, deliveryOrder,
                                            _credentials);
                                    }

                                    deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                                    // Items are printed and served only when the order is not in
                                    // Bill status and at least one cooking item is below Served.
                                    // All cooking items are then passed to PrintOrderItems, and
                                    // each one still without a ServeTime is served.
                                    if (deliveryOrder.Status != OrderStatus.Bill)
                                    {
                                        if (deliveryOrder.Items.OfType<IOrderCookingItem>().Any(i => i.Status < OrderItemStatus.Served))
                                        {
                                            PluginContext.Operations.PrintOrderItems(_credentials, deliveryOrder,
                                                deliveryOrder.Items.OfType<IOrderCookingItem>().ToList());
                                            deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                                            foreach (var dish in deliveryOrder.Items.OfType<IOrderCookingItem>())
                                            {
                                                if (dish.ServeTime == null)
                                                {
                                                    PluginContext.Operations.ServeOrderCookingItem(dish, deliveryOrder,
                                                        _credentials);
                                                }

                                                deliveryOrder =
                                                    PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A print or serve failure is only logged, and the payment and
                                    // sending steps below still run.
                                    PluginContext.Log.Error($"Got exception while trying printed order items", e);
                                }

                                // An order already holding a payment of this type, from an earlier
                                // attempt, is not paid again.
                                if (FoodServiceConnectorPlugin.ActivePaymentType && !deliveryOrder.Payments.Any(p => p.PaymentType.Id == Properties.Settings.Default.PaymentTypeId))
                                {
                                    try
                                    {
                                        // The main phone number, with hyphens removed, is the key
                                        // into RequestConstructorHelper.ContragentIds. For
                                        // example, 123-45-67 becomes 1234567. If the client has no
                                        // main phone, First throws and the catch below logs it, so
                                        // no payment is added, but sending still runs.
                                        var phone = deliveryOrder.Client.Phones
                                            .First(p => p.IsMain).Value
                                            .Replace("-", "");
                                        if (RequestConstructorHelper.ContragentIds.TryGetValue(phone,
                                            out Guid? contragentUserId))
                                        {
                                            PluginContext.Log.Info($"CounteragentUserId equals: {contragentUserId}");

                                            var paymentType = PluginContext.Operations.TryGetPaymentTypeById(Properties.Settings.Default.PaymentTypeId);
                                            PluginContext.Log.Info(
                                                $"GetPaymentTypeById equals: {paymentType.Id}");
                                            // A null id stored in the map becomes Guid.Empty in
                                            // the payment data.
                                            var writeOffPaymentItemAdditionalData =
                                                new CreditPaymentItemAdditionalData
                                                {
                                                    CounteragentUserId = contragentUserId ?? Guid.Empty,
                                                };
                                            PluginContext.Log.Info(
                                                "writeOffPaymentItemAdditionalData OK");
                                            // The payment covers the order's full ResultSum as a
                                            // preliminary payment item of the configured payment
                                            // type.
                                            PluginContext.Operations.AddPreliminaryPaymentItem(
                                                deliveryOrder.ResultSum,
                                                writeOffPaymentItemAdditionalData,
                                                paymentType,
                                                deliveryOrder,
                                                _credentials);
                                            deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                                        }
                                        else
                                        {
                                            PluginContext.Log.Warn(
                                                @"Could not find the phone number in the list of counterparties, delivery can't be paid!");
                                            // A client whose phone is not in the map gets no
                                            // payment. The cashier sees a warning for 15 seconds,
                                            // and sending still goes ahead.
                                            PluginContext.Operations.AddWarningMessage(
                                                $"Для доставки {deliveryOrder.Number}, не удалось найти номер телефона клиента в списке контрагентов!",
                                                "FoodService",
                                                TimeSpan.FromSeconds(15));
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        PluginContext.Log.Error($"Got exception while trying to add payment item", e);
                                    }

                                }
                                try
                                {
                                    // Preparation runs only for orders before WaitingForSending.
                                    // After fetching again, SendDelivery is called only if the
                                    // order is now WaitingForSending. Otherwise the status is
                                    // logged and the order stays unsent.
                                    if (deliveryOrder.DeliveryStatus < DeliveryStatus.WaitingForSending)
                                    {

                                        PluginContext.Operations.PrepareDeliveryForSending(_credentials,
                                            deliveryOrder, false);
                                    }
                                    deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);

                                    if (deliveryOrder.DeliveryStatus == DeliveryStatus.WaitingForSending)
                                    {
                                        PluginContext.Operations.SendDelivery(_credentials, deliveryOrder);
                                    }
                                    else
                                    {
                                        PluginContext.Log.Warn($"Can't sent delivery order, because only in status WAITING can be sent, current status: "+ Enum.GetName(typeof(DeliveryStatus), deliveryOrder.DeliveryStatus));
                                    }
                                              
                                }
                                catch (Exception e)
                                {
                                    PluginContext.Log.Error(
                                        $"Got exception while trying to send delivery", e);
                                }
                            }
                            break;
                    }

            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got exception in HandleDeliveryOrder",e);
            }
        }
        /// <summary>
        /// Prints service items and the delivery bill as the PrintOption asks. Items are printed
        /// only when all of the order's items are unprinted or all are printed; an order with no
        /// items passes both checks. A mix of the two is logged and not printed. Each print call
        /// repeats for as long as it throws EntityAlreadyInUseException. Any other exception ends
        /// the method, so a failure in item printing also skips the bill. HandleDeliveryOrder still
        /// continues either way.
        /// </summary>
        private static void PrintOrder(IDeliveryOrder deliveryOrder, PrintOption deliveryPrintOption)
        {
            try
            {
                if (deliveryPrintOption.NeedPrintItems)
                {
                    bool allDeliveryItemsPrinted;
                    // The printed-state check covers every item, but only cooking items are passed
                    // to PrintOrderItems.
                    if (deliveryOrder.Items.All(i => i.PrintTime == null) || deliveryOrder.Items.All(i => i.PrintTime != null))
                    {
                        do
                        {
                            try
                            {
                                PluginContext.Operations.PrintOrderItems(_credentials, deliveryOrder,
                                    deliveryOrder.Items.OfType<IOrderCookingItem>().ToList());
                                PluginContext.Log.Info($"Delivery order items was successfully printed");
                                allDeliveryItemsPrinted = true;
                            }
                            catch (EntityAlreadyInUseException)
                            {
                                allDeliveryItemsPrinted = false;
                            }
                        } while (!allDeliveryItemsPrinted);
                    }
                    else
                    {
                        PluginContext.Log.Warn(
                            "Can't print order items, because all order items must be either not printed (so they will be printed) or printed (so they will be reprinted), but not mixed!");
                    }
                }
                // The bill is printed for the same order object read before item printing. The
                // order is not fetched again in between.
                if (deliveryPrintOption.NeedPrintBill)
                {
                    bool billPrinted;
                    do
                    {
                        try
                        {
                            PluginContext.Operations.PrintDeliveryBill(_credentials, deliveryOrder);
                            PluginContext.Log.Info($"Delivery bill cheque was successfully printed");
                            billPrinted = true;
                        }
                        catch (EntityAlreadyInUseException)
                        {
                            billPrinted = false;
                        }
                    } while (!billPrinted);
                }
            }
            catch (InvalidOperationException ex)
            {
                // Only this specific message shows the cashier an error; every
                // InvalidOperationException is logged.
                if (ex.Message.ToLower().Contains("print items using printorderitems before printing delivery bill"))
                {
                    PluginContext.Operations.AddErrorMessage($"Для заказа № {deliveryOrder.Number} не может быть распечатана накладная доставки, так как не для всех позиций в заказе отпечатан сервисный чек!", "FoodServiceConnector");
                }
                PluginContext.Log.Error($"Got invalidOperationException in PrintOrder",ex);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got exception in PrintOrder",e);
            }
        }
        /// <summary>
        /// Repeats the comment change for as long as it throws EntityAlreadyInUseException. Unlike
        /// the other helpers it catches nothing else. Any other exception reaches
        /// HandleDeliveryOrder's outer catch, and the rest of the handling, printing and status
        /// work included, is skipped.
        /// </summary>
        private static void ChangeDeliveryComment(IDeliveryOrder deliveryOrder, string newDeliveryComment)
        {
            bool deliveryCommentChanged;
            do
            {
                try
                {
                    PluginContext.Operations.ChangeDeliveryComment(newDeliveryComment, deliveryOrder, _credentials);
                    PluginContext.Log.Info($"Delivery comment was successfully changed to: {newDeliveryComment}");
                    deliveryCommentChanged = true;
                }
                catch (EntityAlreadyInUseException)
                {
                    deliveryCommentChanged = false;
                }
            } while (!deliveryCommentChanged);
        }
        /// <summary>
        /// Sets the order's courier to the user with the given id. Exceptions other than
        /// EntityAlreadyInUseException are logged here, so HandleDeliveryOrder goes on even when
        /// the change fails.
        /// </summary>
        private static void ChangeDeliveryCourier(IDeliveryOrder deliveryOrder, Guid newCourierId)
        {
            try
            {
                if (deliveryOrder.Courier != null)
                {
                    // A current courier whose id is Guid.Empty is kept, and no change is made.
                    if (deliveryOrder.Courier.Id.Equals(Guid.Empty))
                    {
                        return;
                    }
                }
                var courier = PluginContext.Operations.GetUserById(newCourierId);
                // An unknown user id leaves the order's courier as it was, with only a warning.
                if (courier == null)
                {
                    PluginContext.Log.Warn($"Can't find user with id {newCourierId}");
                    return;
                }
                bool courierChanged;
                do
                {
                    try
                    {
                        PluginContext.Operations.ChangeDeliveryCourier(false, deliveryOrder, courier, _credentials);
                        PluginContext.Log.Info($"The courier was successfully changed to name: {courier.Name} id: {courier.Id}");
                        courierChanged = true;
                    }
                    catch (EntityAlreadyInUseException)
                    {
                        courierChanged = false;
                    }
                } while (!courierChanged);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got exception in ChangeDeliveryCourier",e);
            }
        }
    }
}
