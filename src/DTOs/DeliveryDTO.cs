/*
 * Carries one delivery as JSON through Newtonsoft.Json, with each property bound to its camel-case
 * key by JsonProperty. The time and number fields are nullable, so they stay null when their key
 * is missing or null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    public class DeliveryDTO
    {
        [JsonProperty("deliveryId")]
        public string DeliveryId { get; set; }

        [JsonProperty("deliveryTime")]
        public DateTime? DeliveryTime { get; set; }

        [JsonProperty("cookingTime")]
        public DateTime? CookingTime { get; set; }

        [JsonProperty("deliveryAdress")]
        public string DeliveryAdress { get; set; }

        [JsonProperty("deliveryNumber")]
        public int? DeliveryNumber { get; set; }

        [JsonProperty("deliveryProducts")]
        public List<DeliveryProduct> DeliveryProducts { get; set; }

        [JsonProperty("deliveryComment")]
        public string DeliveryComment { get; set; }

        /// <summary>
        /// Bound to the deliveryClient key, although the property is named ClientDelivery.
        /// </summary>
        [JsonProperty("deliveryClient")]
        public DeliveryClient ClientDelivery { get; set; }

        /// <summary>
        /// Status and type are non-nullable, so a missing key deserializes as 0.
        /// </summary>
        [JsonProperty("deliveryStatus")]
        public int DeliveryStatus { get; set; }

        [JsonProperty("deliveryType")]
        public int DeliveryType { get; set; }
    }
}
