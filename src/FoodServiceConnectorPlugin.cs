/*
 * Wires the plugin into the front's event streams and background work when the front creates it.
 * Changed delivery orders, closed ordinary orders and cafe session openings go to SubHandler, and
 * screen changes go to a CashTimer that a thread timer also drives periodically. A
 * WebSocketFoodServiceClient opens the service connection, and Timers is activated. Every
 * subscription, both timer objects and the client are gathered in one static CompositeDisposable,
 * so Dispose tears all of them down together.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;
using LormeDor.Front.Plugins.FoodServiceConnector.Server;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Microsoft.Win32;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.Plugins.FoodServiceConnector
{
    [PluginLicenseModuleId(21016318)]
    public class FoodServiceConnectorPlugin : IFrontPlugin
    {
        private static readonly CompositeDisposable Subscriptions = new CompositeDisposable();
        /// <summary>
        /// Evaluated once, when the class is first used; it is true only if the configured payment
        /// type id resolves to an existing payment type.
        /// </summary>
        public static readonly bool ActivePaymentType =
            PluginContext.Operations.TryGetPaymentTypeById(Properties.Settings.Default.PaymentTypeId) != null;
        /// <summary>
        /// Обновления статусов доставок из СДС, которые CashTimer повторяет, пока заказ не закрыт
        /// </summary>
        public static readonly OrderCache<CachItem> OrderCache = new OrderCache<CachItem>("orderCache.json");

        public FoodServiceConnectorPlugin()
        {
            // A missing payment type is only logged, and all subscriptions below are still
            // created.
            if(!ActivePaymentType)
                PluginContext.Log.Warn($"Active payment type {{{Properties.Settings.Default.PaymentTypeId}}} not found!!!");
            
            // Подписка на изменение статуса Доставочной заказа
            var notificationDisposable = PluginContext.Notifications.DeliveryOrderChanged
                .Where(o => !o.Entity.OrderType.Id.Equals(Properties.Settings.Default.OrderTypeGuid))
                .Subscribe(SubHandler.HandlerDeliveryOrderUpdate);

            // Подписка на оплату, закрытие заказа
            var orderNotificationDisposable = PluginContext.Notifications.OrderChanged
                .Where(o => !(o.Entity is IDeliveryOrder))
                .Where(o => o.Entity.Status == OrderStatus.Closed)
                .Where(o =>!SubHandler.HandledOrders.Contains(o.Entity.Id))
                .Where(o => o.Entity.OrderType?.Id != Properties.Settings.Default.OrderTypeGuid)
                .Subscribe(SubHandler.HandlerOrderClosedState);
            
            // The closed-order stream above admits an order with no type, because its null id
            // never equals the configured guid; session openings are passed on unfiltered.
            var onCafeSessionOpening = PluginContext.Notifications.CafeSessionOpening
                .Subscribe(SubHandler.CafeSessionOpening);

            // Its constructor starts the shared socket connection; the instance is kept here only
            // so that it is disposed with the rest.
            var wsFsClient = new WebSocketFoodServiceClient();

            // Таймеры отправки активных доставок, получения обновлений и информации о плагине
            var timers = new Timers();
            timers.ActivateTimers();

            // Повтор закешированных обновлений статусов, кроме заказа, открытого на экране
            var cashTimer = new CashTimer();
            var onScreenChanged = PluginContext.Notifications.ScreenChanged
                .Subscribe(cashTimer.OnScreenChanged);
            // The callback runs on a thread-pool thread on each tick, apart from the front's UI
            // thread.
            var processOrdersTimer = new System.Threading.Timer(state => cashTimer.ProcessAllOrders());
            Timer.SetTimer(processOrdersTimer);
            // The second argument is the socket check interval in milliseconds; for example, a
            // setting of 30 gives 30000, the same interval the socket client uses for its
            // connection checks.
            Timer.StartTimer(0, Properties.Settings.Default.TimeWebSoketSecond * 1000);
            
            Subscriptions.Add(notificationDisposable);
            Subscriptions.Add(orderNotificationDisposable);
            Subscriptions.Add(onCafeSessionOpening);
            Subscriptions.Add(wsFsClient);
            Subscriptions.Add(timers);
            Subscriptions.Add(onScreenChanged);
            Subscriptions.Add(processOrdersTimer);
        }

        public void Dispose()
        {
            Subscriptions.Dispose();
        }
    }
}
