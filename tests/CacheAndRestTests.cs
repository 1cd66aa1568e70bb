/*
 * Checks that the JSON-file-backed order and notification caches keep their entries, so that a
 * fresh instance built over the same file name sees what an earlier instance added and what it
 * deleted. It also checks how the REST side copes with failure. RequestQueue must post a request
 * again after a post made while the platform was stopped has failed. RestApiClient.PostRequest
 * must give null for an unknown path, and the parsed error body for a 400 answer. The REST tests
 * stop TestFront.Platform and start it again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using LormeDor.Front.Plugins.FoodServiceConnector;
using LormeDor.Front.Plugins.FoodServiceConnector.DTOs;
using LormeDor.Front.Plugins.FoodServiceConnector.RestApiLogic.Models;
using Resto.Front.Api.Data.Orders;
using Xunit;

namespace FoodServiceConnector.Tests
{
    /// <summary>
    /// The file caches and the REST client's failures.
    /// </summary>
    public class CacheAndRestTests
    {
        [Fact]
        public void CachesKeepTheirEntriesInANewInstanceOverTheSameFile()
        {
            TestFront.Load();
            var id = Guid.NewGuid();

            // Each write goes through a throwaway instance, so the later reads pass only if
            // AddOrUpdate reached the file rather than only that instance's memory.
            new OrderCache<CachItem>("orders-test.json").AddOrUpdate(id, new CachItem { DeliveryId = id, DeliveryStatus = EDeliveryStatus.Ready });
            new NotificationCache<ValueTuple<string, string>>("notifications-test.json").AddOrUpdate(id, ("CreateOrUpdateOrder", "{}"));

            Assert.True(new OrderCache<CachItem>("orders-test.json").TryGetById(id, out var item));
            Assert.Equal(EDeliveryStatus.Ready, item.DeliveryStatus);
            var notifications = new NotificationCache<ValueTuple<string, string>>("notifications-test.json");
            Assert.True(notifications.Contains(id));
            // The deletion is checked through yet another new instance, which shows that the
            // removal is written to the file as well.
            notifications.Delete(id);
            Assert.False(new NotificationCache<ValueTuple<string, string>>("notifications-test.json").Contains(id));
        }

        [Fact]
        public void RequestQueuePostsAgainAfterAFailedPost()
        {
            var delivery = TestFront.Load().Delivery(2);
            delivery.Comment = "queued while down";
            var mark = TestFront.Mark();
            // While the platform is stopped the first post fails and must log a False send result;
            // after the restart the same delivery must be posted again, recognised by its comment.
            TestFront.Platform.Stop();

            RequestQueue.Add(new RequestModel("api/v1/create-or-update-delivery/", new DeliveriesResponse(new List<IDeliveryOrder> { delivery })));

            Assert.True(TestFront.Seen(mark, 90, "Send result is False"));
            TestFront.Platform.Start();
            Assert.True(TestFront.Seen(mark, 90, "POST /api/v1/create-or-update-delivery/", "queued while down"));
        }

        [Fact]
        public async Task PostRequestGivesNullOrTheServersErrorResponse()
        {
            TestFront.Load();
            // An unknown path must give null here rather than an exception.
            Assert.Null(await RestApiClient.PostRequest("api/v1/unknown/", new PluginInformation(), "test"));

            // The platform is stopped so that a bare HttpListener can take its port and answer the
            // next post by hand.
            TestFront.Platform.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{TestFront.Port}/");
            listener.Start();
            try
            {
                // The post is started before GetContextAsync and awaited only after the response
                // is closed; awaiting it first would hang, because nothing would answer it.
                var posted = RestApiClient.PostRequest("api/v1/plugin-information/", new PluginInformation(), "test");
                var context = await listener.GetContextAsync();
                context.Response.StatusCode = 400;
                var body = Encoding.UTF8.GetBytes("{\"result\":\"ERROR\",\"message\":\"unknown terminal group\"}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();

                var response = await posted;
                // A 400 status still yields a parsed response: "ERROR" becomes
                // ServesStatusCode.Error and the message is passed through unchanged.
                Assert.Equal(ServesStatusCode.Error, response.Result);
                Assert.Equal("unknown terminal group", response.Message);
            }
            finally
            {
                // Stopping the listener first releases the port before the platform is started
                // again, and the finally block restarts the platform even if an assertion above
                // failed.
                listener.Stop();
                TestFront.Platform.Start();
            }
        }
    }
}
