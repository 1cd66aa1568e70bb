/*
 * Drives DeliveryOrderHandler.HandleDeliveryOrder directly with hand-built Delivery updates for
 * fixture deliveries of the in-memory front, and checks the rules the handler keeps. Await is
 * refused for delivered or cook-rejected orders. An update without a status still applies the
 * courier, the comment and printing, and then stops. Items are printed only when none of them is
 * printed yet. Sent needs a courier, and it pays once, with a preliminary credit payment for the
 * counterparty found by the client's phone. xUnit makes a new instance for each test, so each test
 * gets its own _front from TestFront.Load.
 */
using System;
using System.Collections.Generic;
using LormeDor.Front.Plugins.FoodServiceConnector;
using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.InMemory;
using Xunit;

namespace FoodServiceConnector.Tests
{
    /// <summary>
    /// The rules of applying a polled update to a delivery order.
    /// </summary>
    public class DeliveryOrderHandlerTests
    {
        private readonly InMemoryFront _front = TestFront.Load();

        /// <summary>
        /// Builds the update as the handler receives it: the order's Guid as a string, an optional
        /// status where null means no status change, and PrintOption.NeedPrintItems to ask for the
        /// items to be printed.
        /// </summary>
        private static void Handle(DeliveryOrder order, EDeliveryStatus? status, string courierId = null, string comment = null, bool printItems = false) =>
            DeliveryOrderHandler.HandleDeliveryOrder(new Delivery
            {
                Id = order.Id.ToString(),
                CourierId = courierId,
                Comment = comment,
                DeliveryStatus = status,
                PrintOption = new PrintOption { NeedPrintItems = printItems }
            });

        [Theory]
        [InlineData(DeliveryStatus.Delivered)]
        [InlineData(DeliveryStatus.RejectedByCook)]
        public void AwaitIsRefusedForDeliveredAndRejectedOrders(DeliveryStatus current)
        {
            var delivery = _front.Delivery(2);
            // The items are served first, so the test can show that the refused Await leaves them
            // served instead of sending them back to cooking.
            foreach (var item in delivery.Items)
                _front.ServeOrderCookingItem(item, delivery, null);
            delivery.DeliveryStatus = current;

            Handle(delivery, EDeliveryStatus.Await);

            // The delivery status, the order status and every item status stay as they were set,
            // so no part of the Await was applied.
            Assert.Equal(current, delivery.DeliveryStatus);
            Assert.Equal(OrderStatus.New, delivery.Status);
            Assert.All(delivery.Items, i => Assert.Equal(OrderItemStatus.Served, i.Status));
        }

        [Fact]
        public void UpdateWithoutStatusStopsAfterCourierCommentAndPrinting()
        {
            var delivery = _front.Delivery(2);

            // The courier goes in as a string, as the update carries it; the handler must resolve
            // it to the front user with that id.
            Handle(delivery, null, TestFront.CourierId.ToString(), "third floor", true);

            Assert.Equal(TestFront.CourierId, delivery.Courier.Id);
            Assert.Equal("third floor", delivery.Comment);
            Assert.All(delivery.Items, i => Assert.Equal(OrderItemStatus.PrintedNotCooking, i.Status));
            // The status stays Unconfirmed: with no status, the handler stops after the courier,
            // the comment and printing.
            Assert.Equal(DeliveryStatus.Unconfirmed, delivery.DeliveryStatus);
        }

        [Fact]
        public void MixedPrintedAndUnprintedItemsAreNotPrinted()
        {
            var delivery = _front.Delivery(2);
            // Printing only the first item leaves the order with a mix of printed and unprinted
            // items; the handler must then print nothing, so the second item keeps a null
            // PrintTime.
            _front.PrintOrderItems(null, delivery, new List<IOrderCookingItem> { delivery.Items[0] });

            Handle(delivery, null, printItems: true);

            Assert.Null(delivery.Items[1].PrintTime);
        }

        [Fact]
        public void StartCookingStartsThePrintedItems()
        {
            var delivery = _front.Delivery(2);

            // Printing is asked for together with StartCooking, and every item must end as
            // CookingStarted after this single update.
            Handle(delivery, EDeliveryStatus.StartCooking, printItems: true);

            Assert.All(delivery.Items, i => Assert.Equal(OrderItemStatus.CookingStarted, i.Status));
        }

        [Fact]
        public void SentWithoutCourierShowsTheErrorAndSendsNothing()
        {
            var delivery = _front.Delivery(2);
            var mark = TestFront.Mark();

            Handle(delivery, EDeliveryStatus.Sent);

            // The mark limits the search to lines logged after this call; the error must be shown
            // on the front, while the status and the print times stay untouched.
            Assert.True(TestFront.Seen(mark, 0, "[error message]", "курьер не назначен"));
            Assert.Equal(DeliveryStatus.Unconfirmed, delivery.DeliveryStatus);
            Assert.All(delivery.Items, i => Assert.Null(i.PrintTime));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SentPaysForTheCounterpartyOfTheClientsMainPhone(bool phoneIsKnown)
        {
            var delivery = _front.Delivery(4);
            // ContragentIds is keyed by the phone as bare digits; the empty dictionary covers a
            // phone for which no counterparty is known.
            RequestConstructorHelper.ContragentIds = phoneIsKnown
                ? new Dictionary<string, Guid?> { ["9991234567"] = TestFront.ContragentId }
                : new Dictionary<string, Guid?>();
            var mark = TestFront.Mark();

            Handle(delivery, EDeliveryStatus.Sent);

            // Sent is applied in both cases; only the payment depends on finding the phone.
            Assert.Equal(DeliveryStatus.Sent, delivery.DeliveryStatus);
            if (phoneIsKnown)
            {
                var payment = Assert.Single(delivery.Payments);
                Assert.True(payment.IsPreliminary);
                // The single preliminary payment covers the whole ResultSum and carries the
                // counterparty's id as CounteragentUserId.
                Assert.Equal(delivery.ResultSum, payment.Sum);
                Assert.Equal(TestFront.ContragentId, ((CreditPaymentItemAdditionalData)payment.AdditionalData).CounteragentUserId);
            }
            else
            {
                Assert.Empty(delivery.Payments);
                Assert.True(TestFront.Seen(mark, 0, "[warning message]", "не удалось найти номер телефона"));
            }
        }

        [Fact]
        public void SentAgainAfterAnEarlierAttemptPaidDoesNotPayTwice()
        {
            var delivery = _front.Delivery(4);
            RequestConstructorHelper.ContragentIds = new Dictionary<string, Guid?> { ["9991234567"] = TestFront.ContragentId };
            // A preliminary payment already on the order stands for an earlier Sent that paid; the
            // handler must still send the delivery without adding a second payment.
            _front.AddPreliminaryPaymentItem(delivery.ResultSum, new CreditPaymentItemAdditionalData(), _front.PaymentTypes[0], delivery, null);

            Handle(delivery, EDeliveryStatus.Sent);

            Assert.Equal(DeliveryStatus.Sent, delivery.DeliveryStatus);
            Assert.Single(delivery.Payments);
        }
    }
}
