/*
 * Runs the whole plug-in against TestFront's peer. PluginFixture creates one
 * FoodServiceConnectorPlugin for the class and waits until counterparties have arrived over the
 * web socket. Every test then shares that plug-in and front, each working on its own order
 * numbers. The tests check what the plug-in sends: JSON-RPC answers through TestFront.Rpc, and
 * REST posts and web-socket messages as found by TestFront.Seen. They also check how it reacts to
 * the platform going down, to a cafe session opening, to screen changes and to closing orders.
 * StartsAndStopsLast disposes the shared plug-in, so it must run after every other test here, and
 * the class names LastOrderer as its orderer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LormeDor.Front.Plugins.FoodServiceConnector;
using LormeDor.Front.Plugins.FoodServiceConnector.Server;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.InMemory;
using Xunit;

namespace FoodServiceConnector.Tests
{
    /// <summary>
    /// The plug-in as the front creates it, once its licence check is passed, connected to the
    /// tests' food-service peer.
    /// </summary>
    public class PluginFixture : IDisposable
    {
        /// <summary>
        /// The constructor waits until WebSocketFoodServiceClient.ContragentIds has entries, so
        /// that the tests start only once the socket is connected and the counterparties are
        /// loaded.
        /// </summary>
        public PluginFixture()
        {
            Front = TestFront.Load();
            Plugin = new FoodServiceConnectorPlugin();
            TestFront.Eventually(() => WebSocketFoodServiceClient.ContragentIds.Count > 0);
        }

        public InMemoryFront Front { get; }

        public FoodServiceConnectorPlugin Plugin { get; }

        public void Dispose() => Plugin.Dispose();
    }

    /// <summary>
    /// The plug-in's jobs, each on its own orders of the shared front.
    /// </summary>
    [TestCaseOrderer("FoodServiceConnector.Tests.LastOrderer", "FoodServiceConnector.Tests")]
    public class PluginJobTests : IClassFixture<PluginFixture>
    {
        private readonly PluginFixture _plugin;
        private readonly InMemoryFront _front;

        public PluginJobTests(PluginFixture plugin)
        {
            _plugin = plugin;
            _front = plugin.Front;
        }

        /// <summary>
        /// Wraps already-serialised JSON params into a JSON-RPC 2.0 call with id 1; for example,
        /// Request("PrintOrder", "{\"printType\":0}") gives
        /// {"jsonrpc":"2.0","method":"PrintOrder","params":{"printType":0},"id":1}, where the
        /// doubled braces are literal braces in the interpolated string.
        /// </summary>
        private static string Request(string method, string parameters) =>
            $"{{\"jsonrpc\":\"2.0\",\"method\":\"{method}\",\"params\":{parameters},\"id\":1}}";

        [Fact]
        public void GetClientsAnswersWithTheClientsOfTheFront()
        {
            // The request has no params member, since GetClients is called without arguments.
            var response = TestFront.Rpc("{\"jsonrpc\":\"2.0\",\"method\":\"GetClients\",\"id\":1}");

            var client = Assert.Single(response["result"]["clients"]);
            Assert.Equal("Anna", (string)client["name"]);
            Assert.Equal("999-123-45-67", (string)client["phone"]);
            Assert.Equal("Moscow", (string)client["address"]["city"]);
            // The phone goes out formatted as 999-123-45-67, while ContragentIds elsewhere is
            // keyed by the bare digits; the street is checked on the typed result of
            // RequestConstructorHelper.GetClients.
            Assert.Equal("Lenina", RequestConstructorHelper.GetClients().Clients.Single().Address.Street);
        }

        [Fact]
        public void ClosedOrderIsKeptWhileTheSocketIsDownAndSentWhenItConnects()
        {
            var order = _front.Orders.Single(o => o.Number == 1);
            var untyped = _front.Orders.Single(o => o.Number == 7);
            var cacheFile = Path.Combine(TestFront.DataDirectory, "notificationCash.json");
            var mark = TestFront.Mark();
            // Stopping the platform closes the socket, and the test waits for "ws closed" so that
            // both orders close while the plug-in is disconnected.
            TestFront.Platform.Stop();
            Assert.True(TestFront.Seen(mark, "ws closed"));

            // An order without an order type is sent too, and the orders closed after it still are.
            _front.CloseOrder(7);
            // Order 1 closes after the untyped order 7 and must still reach notificationCash.json,
            // which is checked by its id appearing in the file.
            _front.CloseOrder(1);
            Assert.True(TestFront.Eventually(() => File.Exists(cacheFile) && File.ReadAllText(cacheFile).Contains(order.Id.ToString())));
            // After the restart, the CreateOrUpdateOrder messages of both orders must go out, and
            // the entry for order 1 must then leave the cache file.
            TestFront.Platform.Start();

            Assert.True(TestFront.Seen(mark, "ws <- ", "\"method\":\"CreateOrUpdateOrder\"", order.Id.ToString()));
            Assert.True(TestFront.Seen(mark, "ws <- ", "\"method\":\"CreateOrUpdateOrder\"", untyped.Id.ToString()));
            Assert.True(TestFront.Eventually(() => !File.ReadAllText(cacheFile).Contains(order.Id.ToString())));
        }

        [Fact]
        public void DeliveryChangedOnTheFrontIsPosted()
        {
            var mark = TestFront.Mark();

            // The comment is changed on the front itself, and the plug-in must notice the change
            // and queue the post on its own.
            _front.ChangeDeliveryComment("leave at the door", _front.Delivery(2), null);

            // The queue posts one request a second, behind the changes of the other tests; a post of
            // all active deliveries (with number 6) does not count.
            Assert.True(TestFront.Seen(mark, 90, line => line.StartsWith("POST /api/v1/create-or-update-delivery/") &&
                line.Contains("\"deliveryComment\":\"leave at the door\"") && !line.Contains("\"deliveryNumber\":6,")));
        }

        [Fact]
        public void CafeSessionOpeningLoadsTheCounterparties()
        {
            // The dictionary starts empty, so the assertion can pass only if the session opening
            // filled it again.
            RequestConstructorHelper.ContragentIds = new Dictionary<string, Guid?>();

            // Raises the front's cafe-session-opening event with an empty pair of arguments.
            _front.CafeSessionOpening.OnNext((null, null));

            Assert.Equal(TestFront.ContragentId, RequestConstructorHelper.ContragentIds["9991234567"]);
        }

        [Fact]
        public void CafeSessionOpeningWhileThePlatformIsDownKeepsTheCounterparties()
        {
            var loaded = new Dictionary<string, Guid?> { ["1"] = Guid.NewGuid() };
            // The same instance is checked later with Assert.Same: a load that fails must keep the
            // existing dictionary object instead of replacing it, and must log "Contragents list
            // is empty".
            RequestConstructorHelper.ContragentIds = loaded;
            var mark = TestFront.Mark();
            TestFront.Platform.Stop();
            try
            {
                // The finally block restarts the platform even if the handler throws.
                _front.CafeSessionOpening.OnNext((null, null));
            }
            finally
            {
                TestFront.Platform.Start();
            }

            Assert.Same(loaded, RequestConstructorHelper.ContragentIds);
            Assert.True(TestFront.Seen(mark, 0, "Contragents list is empty"));
        }

        [Fact]
        public void TodaysActiveDeliveriesArePosted()
        {
            var mark = TestFront.Mark();

            // One post must carry both delivery 2 and delivery 6 in its body.
            RequestConstructorHelper.GetActiveDeliveries(null);

            Assert.True(TestFront.Seen(mark, "POST /api/v1/create-or-update-delivery/", "\"deliveryNumber\":2,", "\"deliveryNumber\":6,"));
        }

        [Fact]
        public void PluginInformationIsPostedByTheTimer()
        {
            // The plug-in's timer makes this post on its own; the test only waits for it, checking
            // the version and the payment type id.
            Assert.True(TestFront.Seen(TestFront.Mark(), "POST /api/v1/plugin-information/", "\"pluginVersion\":\"1.0.0.0\"", TestFront.PaymentTypeId.ToString()));
        }

        [Fact]
        public void PolledUpdateIsAppliedToTheDelivery()
        {
            var delivery = _front.Delivery(3);

            // The queued update with status 2 must leave the delivery WaitingForSending with every
            // item Served, and must also apply the courier and the comment; Eventually is used
            // because the plug-in picks the update up without any call from the test.
            TestFront.Platform.QueueUpdate($"{{\"id\":\"{delivery.Id}\",\"courierId\":\"{TestFront.CourierId}\",\"comment\":\"ring twice\",\"deliveryStatus\":2,\"printOption\":{{\"needPrintItems\":true}}}}");

            Assert.True(TestFront.Eventually(() => delivery.DeliveryStatus == DeliveryStatus.WaitingForSending));
            Assert.Equal("ring twice", delivery.Comment);
            Assert.Equal(TestFront.CourierId, delivery.Courier.Id);
            Assert.All(delivery.Items, i => Assert.Equal(OrderItemStatus.Served, i.Status));
        }

        [Fact]
        public void WebSocketConnectsWithTheKeyAndIntroducesThePlugin()
        {
            // These lines were logged while the fixture was built, before this test could take a
            // mark, so the search starts from 0.
            Assert.True(TestFront.Seen(0, "ws open", "/plugin?key=2000"));
            Assert.True(TestFront.Seen(0, "ws <- ", "\"method\":\"TerminalGroupId\"", "e0000000-0000-4000-8000-000000000002"));
            Assert.True(TestFront.Seen(0, "ws <- ", "\"method\":\"PluginInformation\"", "\"PluginVersion\":\"1.0.0\""));
            Assert.Equal(TestFront.ContragentId, WebSocketFoodServiceClient.ContragentIds["9991234567"]);
        }

        [Fact]
        public void UpdateDeliveryStatusWithIdSendsAndPaysTheDelivery()
        {
            var delivery = _front.Delivery(4);

            // With "id" and status 3, one call both sends the delivery and pays for it in full for
            // the counterparty of the client's phone.
            var response = TestFront.Rpc(Request("UpdateDeliveryStatus", $"{{\"id\":\"{delivery.Id}\",\"courierId\":\"{TestFront.CourierId}\",\"deliveryStatus\":3}}"));

            Assert.Equal("OK", (string)response["result"]);
            Assert.Equal(DeliveryStatus.Sent, delivery.DeliveryStatus);
            var payment = Assert.Single(delivery.Payments);
            Assert.Equal(delivery.ResultSum, payment.Sum);
            Assert.Equal(TestFront.ContragentId, ((CreditPaymentItemAdditionalData)payment.AdditionalData).CounteragentUserId);
        }

        [Fact]
        public void UpdateDeliveryStatusWithDeliveryIdIsCachedAndReplayedUntilTheOrderCloses()
        {
            var delivery = _front.Delivery(5);
            // An open edit screen on delivery 5 blocks the update from being applied.
            _front.ScreenChanged.OnNext(new OrderEditScreen { Order = delivery });

            // The update arrives as "deliveryId" with status 4; it is answered OK and kept in
            // OrderCache instead of being applied.
            var response = TestFront.Rpc(Request("UpdateDeliveryStatus", $"{{\"deliveryId\":\"{delivery.Id}\",\"courierId\":\"{TestFront.CourierId}\",\"deliveryStatus\":4}}"));

            Assert.Equal("OK", (string)response["result"]);
            Assert.True(FoodServiceConnectorPlugin.OrderCache.Contains(delivery.Id));
            _front.AddPaymentItem(delivery.ResultSum, null, _front.PaymentTypes[0], delivery, null);
            // Even after a full payment, the delivery must still be New 2.5 seconds later, because
            // the screen is still open.
            Thread.Sleep(2500);
            Assert.Equal(DeliveryStatus.New, delivery.DeliveryStatus);

            // Closing the screen lets the cached update be replayed, which sets Delivered and
            // ActualDeliverTime.
            _front.ScreenChanged.OnNext(null);
            Assert.True(TestFront.Eventually(() => delivery.DeliveryStatus == DeliveryStatus.Delivered));
            Assert.NotNull(delivery.ActualDeliverTime);

            // Closing the order must remove its entry from OrderCache.
            _front.CloseOrder(5);
            Assert.True(TestFront.Eventually(() => !FoodServiceConnectorPlugin.OrderCache.Contains(delivery.Id)));
        }

        [Fact]
        public void PrintOrderPrintsItemsThenTheBill()
        {
            var delivery = _front.Delivery(6);

            // printType 0 prints the items; printType 1 then prints the bill, which is refused
            // until the items are printed.
            TestFront.Rpc(Request("PrintOrder", $"{{\"id\":\"{delivery.Id}\",\"printType\":0}}"));
            Assert.All(delivery.Items, i => Assert.NotNull(i.PrintTime));
            TestFront.Rpc(Request("PrintOrder", $"{{\"id\":\"{delivery.Id}\",\"printType\":1}}"));
            Assert.NotNull(delivery.BillPrintTime);
        }

        [Fact]
        public void GetActiveDeliveriesAnswersWithTheFrontsDeliveries()
        {
            var response = TestFront.Rpc(Request("GetActiveDeliveries", "{}"));

            // Only delivery 6 is looked for, with an address made of three commas.
            Assert.Contains(response["result"]["deliveries"], d => (int)d["deliveryNumber"] == 6 && (string)d["deliveryAdress"] == ",,,");
        }

        [Theory]
        [InlineData(false, "[notification message] FoodService: parcel ready")]
        [InlineData(true, "[error message] FoodService: parcel ready")]
        public void SendMessageShowsTheMessageOnTheFront(bool isError, string shown)
        {
            var mark = TestFront.Mark();

            // isError is lowercased to make a JSON true or false; the front shows the text
            // prefixed with "FoodService: ", as a notification or as an error.
            TestFront.Rpc(Request("SendMessage", $"{{\"isError\":{isError.ToString().ToLower()},\"message\":\"parcel ready\"}}"));

            Assert.True(TestFront.Seen(mark, 0, shown));
        }

        [Fact]
        public void AddCommentToOrderChangesTheComment()
        {
            var delivery = _front.Delivery(6);

            TestFront.Rpc(Request("AddCommentToOrder", $"{{\"orderId\":\"{delivery.Id}\",\"comment\":\"call first\"}}"));

            Assert.Equal("call first", delivery.Comment);
        }

        [Fact]
        public void StartsAndStopsLast()
        {
            // Polling and the socket started when the fixture was built, so both are searched for
            // from the start of the log.
            Assert.True(TestFront.Seen(0, "GET /api/v1/get-deliveries-info"));
            Assert.True(TestFront.Seen(0, "ws open"));
            var mark = TestFront.Mark();

            // Disposes the plug-in that every test of the class shares.
            _plugin.Plugin.Dispose();

            Assert.True(TestFront.Seen(mark, "ws closed"));
            // The 1.5-second wait lets a poll already under way finish; no GET in the following
            // 2.5 seconds then shows that polling has stopped.
            Thread.Sleep(1500);
            var stopped = TestFront.Mark();
            Thread.Sleep(2500);
            Assert.False(TestFront.Seen(stopped, 0, "GET /api/v1/get-deliveries-info"));
        }
    }
}
