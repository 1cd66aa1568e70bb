/*
 * JSON payloads for changing a delivery's status, with ids as strings and the status as an
 * integer; both classes use the same keys.
 */
namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    using Newtonsoft.Json;


    public class UpdateDeliveryStatusDto
    {
        [JsonProperty(PropertyName = "deliveryId")]
        public string DeliveryId { get; set; }

        [JsonProperty(PropertyName = "courierId")]
        public string CourierId { get; set; }

        /// <summary>
        /// Plain int, so deserialization accepts any integer, with no check against a range of enum
        /// values.
        /// </summary>
        [JsonProperty(PropertyName = "deliveryStatus")]
        public int DeliveryStatus { get; set; }
    }

    public class UpdateDeliveryStatusDTO
    {
        [JsonProperty("deliveryId")]
        public string DeliveryId { get; set; }
        [JsonProperty("courierId")]
        public string CourierId { get; set; }
        [JsonProperty("deliveryStatus")]
        public int DeliveryStatus { get; set; }
    }
}
