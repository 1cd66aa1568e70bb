/*
 * Calls the DeliveryService RPC methods on fixture deliveries and checks their "OK" answers, their
 * JsonRpcException errors, and the changes they make on the in-memory front. Changes counts the
 * DeliveryOrderChanged events raised during one call, which pins down how many separate edits a
 * status change makes. WebSocketClient.deliveryMethods is used where a failed or unpaid update has
 * to be kept, either in OrderCache or for a later retry. One test removes the delivery's entry
 * from SubHandler.LastStatusDictionary, so that a repeated status reaches the front as if nothing
 * had been sent before.
 */
using System;
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugins.FoodServiceConnector;
using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;
using LormeDor.Front.Plugins.FoodServiceConnector.RPCMethods;
using LormeDor.Front.Plugins.FoodServiceConnector.Server;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.InMemory;
using Xunit;

namespace FoodServiceConnector.Tests
{
    /// <summary>
    /// The rules of the RPC services' status updates and printing.
    /// </summary>
    public class DeliveryServiceTests
    {
        private readonly InMemoryFront _front = TestFront.Load();
        private readonly DeliveryService _service = new DeliveryService();

        /// <summary>
        /// How many changes the front reports while the action runs.
        /// </summary>
        private int Changes(Action action)
        {
            // The using block disposes the subscription right after the action, so events raised
            // later by other work are not counted.
            var changes = 0;
            using (_front.DeliveryOrderChanged.Subscribe(_ => changes++))
                action();
            return changes;
        }

        [Fact]
        public void SentWithoutCourierIsAnRpcError()
        {
            var delivery = _front.Delivery(2);

            // The test requires this exact error code, and the delivery must stay Unconfirmed.
            var error = Assert.Throws<JsonRpcException>(() => _service.UpdateDeliveryStatus(delivery.Id, null, EDeliveryStatus.Sent));

            Assert.Equal(-27000, error.Code);
            Assert.Equal(DeliveryStatus.Unconfirmed, delivery.DeliveryStatus);
        }

        [Fact]
        public void EmptyCourierKeepsTheCourierAndAnUnknownOneIsAnRpcError()
        {
            var delivery = _front.Delivery(3);
            // Guid.Empty counts as "no courier given": the status still changes to
            // WaitingForSending and the answer is OK, whereas an unknown non-empty id throws and
            // leaves the other delivery Unconfirmed.
            Assert.Equal("OK", _service.UpdateDeliveryStatus(delivery.Id, Guid.Empty, EDeliveryStatus.Ready));
            Assert.Equal(DeliveryStatus.WaitingForSending, delivery.DeliveryStatus);

            var other = _front.Delivery(2);
            Assert.Throws<JsonRpcException>(() => _service.UpdateDeliveryStatus(other.Id, Guid.NewGuid(), EDeliveryStatus.Ready));
            Assert.Equal(DeliveryStatus.Unconfirmed, other.DeliveryStatus);
        }

        [Fact]
        public void SentPrintsTheUnfinishedItemsOnce()
        {
            var delivery = _front.Delivery(2);
            // A courier and the status New are set so that Sent passes its checks; the count of
            // five leaves room for only one print event, so both items must be printed together.
            delivery.Courier = _front.Users[0];
            delivery.DeliveryStatus = DeliveryStatus.New;

            // Confirm time, one print of both items, payment, preparation and sending.
            Assert.Equal(5, Changes(() => _service.UpdateDeliveryStatus(delivery.Id, null, EDeliveryStatus.Sent)));
            Assert.Equal(DeliveryStatus.Sent, delivery.DeliveryStatus);
        }

        [Fact]
        public void SentAgainForADeliveryOnItsWayNeitherSendsNorPaysAgain()
        {
            var delivery = _front.Delivery(4);
            // The first Sent pays for the delivery and sends it; forgetting the last status lets
            // the second Sent through, and that call must find the delivery already Sent and
            // change nothing.
            _service.UpdateDeliveryStatus(delivery.Id, null, EDeliveryStatus.Sent);
            // The last status is forgotten, as after a restart.
            SubHandler.LastStatusDictionary.Remove(delivery.Id);

            Assert.Equal(0, Changes(() => _service.UpdateDeliveryStatus(delivery.Id, null, EDeliveryStatus.Sent)));
            Assert.Equal(DeliveryStatus.Sent, delivery.DeliveryStatus);
            Assert.Single(delivery.Payments);
        }

        [Fact]
        public void RepeatedStatusAnswersOkWithNoChange()
        {
            var delivery = _front.Delivery(3);
            _service.UpdateDeliveryStatus(delivery.Id, null, EDeliveryStatus.Ready);
            // The item is unserved after Ready; if the repeated Ready were applied it would serve
            // the item again, so CookingCompleted shows that the repeat was skipped.
            _front.UnserveOrderCookingItem(delivery.Items[0], delivery, null);

            Assert.Equal("OK", _service.UpdateDeliveryStatus(delivery.Id, null, EDeliveryStatus.Ready));

            Assert.Equal(OrderItemStatus.CookingCompleted, delivery.Items[0].Status);
        }

        [Fact]
        public void PrintingTheBillBeforeTheItemsIsAnRpcError()
        {
            var delivery = _front.Delivery(2);

            // The bill cannot be printed before the items: the call throws and BillPrintTime stays
            // null.
            Assert.Throws<JsonRpcException>(() => _service.PrintOrder(delivery.Id, EPrintType.Bill));

            Assert.Null(delivery.BillPrintTime);
        }

        [Fact]
        public void FailedUpdateWithDeliveryIdIsAppliedWhenItComesAgain()
        {
            var delivery = _front.Delivery(3);

            // The first call fails on an unknown courier; the second call, with a known courier,
            // must still be applied in full, courier included.
            Assert.NotEqual("OK", WebSocketClient.deliveryMethods.UpdateDeliveryStatus(delivery.Id, Guid.NewGuid(), EDeliveryStatus.Ready));
            Assert.Equal("OK", WebSocketClient.deliveryMethods.UpdateDeliveryStatus(delivery.Id, TestFront.CourierId, EDeliveryStatus.Ready));

            Assert.Equal(TestFront.CourierId, delivery.Courier?.Id);
        }

        [Fact]
        public void UnpaidSentIsCachedAndShowsItsError()
        {
            var delivery = _front.Delivery(4);
            var mark = TestFront.Mark();

            // An unpaid Sent is not applied: the error is shown, the delivery stays New, and the
            // requested Sent is kept in FoodServiceConnectorPlugin.OrderCache.
            WebSocketClient.deliveryMethods.UpdateDeliveryStatus(delivery.Id, TestFront.CourierId, EDeliveryStatus.Sent);

            Assert.True(TestFront.Seen(mark, 0, "[error message]", "Невозможно отправить неоплаченный заказ"));
            Assert.True(FoodServiceConnectorPlugin.OrderCache.TryGetById(delivery.Id, out var cached));
            Assert.Equal(EDeliveryStatus.Sent, cached.DeliveryStatus);
            Assert.Equal(DeliveryStatus.New, delivery.DeliveryStatus);
        }
    }
}
