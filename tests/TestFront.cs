using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AustinHarris.JsonRpc;
using FoodService;
using LormeDor.Front.Plugins.FoodServiceConnector;
using LormeDor.Front.Plugins.FoodServiceConnector.Properties;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.InMemory;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// Tests share the plug-in's static state (PluginContext, caches, settings): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FoodServiceConnector.Tests
{
    /// <summary>
    /// The tests' front (tests/front.json), their food-service peer on 127.0.0.1 and the console
    /// text that the front, the plug-in and the peer write.
    /// </summary>
    public static class TestFront
    {
        public const int Port = 18085;
        public static readonly Guid PaymentTypeId = Guid.Parse("a0000000-0000-4000-8000-000000000001");
        public static readonly Guid CourierId = Guid.Parse("c0000000-0000-4000-8000-000000000001");
        public static readonly Guid ContragentId = Guid.Parse("c1000000-0000-4000-8000-000000000001");
        public static readonly string DataDirectory = Path.Combine(Path.GetTempPath(), "food-service-tests-" + Guid.NewGuid());
        public static readonly FoodServicePlatform Platform;

        private static readonly StringBuilder Text = new StringBuilder();
        private static readonly TextWriter Writer = TextWriter.Synchronized(new StringWriter(Text));

        static TestFront()
        {
            Console.SetOut(Writer);
            Settings.Default.Url = $"ws://127.0.0.1:{Port}{FoodServicePlatform.PluginPath}";
            Settings.Default.RestApiUrl = $"http://127.0.0.1:{Port}/";
            Settings.Default.PaymentTypeId = PaymentTypeId;
            Settings.Default.TimeWebSoketSecond = 1;
            Settings.Default.HttpClientRequestTimeout = 2;
            Settings.Default.TimeoutForUpdateDeliveries = 1;
            Platform = new FoodServicePlatform(Port, new Dictionary<string, Guid?> { ["9991234567"] = ContragentId });
            Platform.Start();
        }

        /// <summary>
        /// A fresh front, with the plug-in's status memory and cached updates of the last one cleared.
        /// </summary>
        public static InMemoryFront Load()
        {
            SubHandler.LastStatusDictionary.Clear();
            var front = InMemoryFront.Load("front.json", DataDirectory);
            FoodServiceConnectorPlugin.OrderCache.Clear();
            return front;
        }

        public static DeliveryOrder Delivery(this InMemoryFront front, int number) =>
            front.DeliveryOrders.Single(d => d.Number == number);

        public static JObject Rpc(string request) => JObject.Parse(JsonRpcProcessor.Process(request, null).Result);

        public static int Mark()
        {
            lock (Writer)
                return Text.Length;
        }

        /// <summary>
        /// Whether a line holding all the parts is written after the mark within the time.
        /// </summary>
        public static bool Seen(int mark, params string[] parts) => Seen(mark, 20, parts);

        public static bool Seen(int mark, int seconds, params string[] parts) => Seen(mark, seconds, line => parts.All(line.Contains));

        public static bool Seen(int mark, int seconds, Func<string, bool> fits) => Eventually(() =>
        {
            lock (Writer)
                return Text.ToString(mark, Text.Length - mark).Split('\n').Any(fits);
        }, seconds);

        public static bool Eventually(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }

    /// <summary>
    /// Runs the test named Last after the others of its class.
    /// </summary>
    public class LastOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
            testCases.OrderBy(t => t.TestMethod.Method.Name.EndsWith("Last"));
    }
}
