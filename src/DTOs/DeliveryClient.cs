/*
 * JSON record for a delivery client, holding a string id and a name.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    public class DeliveryClient
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }
}
