/*
 * JSON record holding a delivery's id, an optional courier id and the delivery status, each under
 * a camelCase key.
 */
namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    using System;

    using Newtonsoft.Json;


    public class CachItem
    {
        [JsonProperty(PropertyName = "deliveryId")]
        public Guid DeliveryId { get; set; }
        
        /// <summary>
        /// Nullable, so the JSON may carry null here.
        /// </summary>
        [JsonProperty(PropertyName = "courierId")]
        public Guid? CourierId { get; set; }

        [JsonProperty(PropertyName = "deliveryStatus")]
        public EDeliveryStatus DeliveryStatus { get; set; }
    }
}
