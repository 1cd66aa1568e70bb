/*
 * JSON records for one delivery line: a product with amount, price, size and a cooking flag, plus
 * the modifiers applied to it, each with its own amount.
 */
namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    using System.Collections.Generic;

    using Newtonsoft.Json;


    public class DeliveryProduct
    {
        [JsonProperty(PropertyName = "productId")]
        public string ProductId { get; set; }

        [JsonProperty(PropertyName = "amount")]
        public decimal Amount { get; set; }

        [JsonProperty(PropertyName = "price")]
        public decimal Price { get; set; }

        [JsonProperty(PropertyName = "sizeId")]
        public string SizeId { get; set; }

        [JsonProperty(PropertyName = "needCook")]
        public bool NeedCook { get; set; }

        /// <summary>
        /// Newtonsoft leaves this null when the JSON omits the key, so check for null before
        /// iterating.
        /// </summary>
        [JsonProperty(PropertyName = "modifiers")]
        public List<Modifier> Modifiers { get; set; }
    }

    public class Modifier
    {
        [JsonProperty(PropertyName = "modifierId")]
        public string ModifierId { get; set; }

        [JsonProperty(PropertyName = "amount")]
        public decimal Amount { get; set; }
    }
}
