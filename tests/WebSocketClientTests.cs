using System;
using LormeDor.Front.Plugins.FoodServiceConnector.Properties;
using LormeDor.Front.Plugins.FoodServiceConnector.Server;
using Xunit;

namespace FoodServiceConnector.Tests
{
    /// <summary>
    /// The WebSocket client on its own, outside the plug-in.
    /// </summary>
    public class WebSocketClientTests
    {
        [Fact]
        public void DisconnectedClientDoesNotConnectAgain()
        {
            TestFront.Load();
            var mark = TestFront.Mark();
            var client = new WebSocketClient(Settings.Default.Url, Settings.Default.Key, TimeSpan.FromSeconds(1), null);
            client.startWs();
            Assert.True(TestFront.Seen(mark, "ws open"));

            client.Disconnect();
            Assert.True(TestFront.Seen(mark, "ws closed"));

            // The first connection check comes 5 s after the start.
            Assert.False(TestFront.Seen(TestFront.Mark(), 7, "ws open"));
            client.Dispose();
        }
    }
}
