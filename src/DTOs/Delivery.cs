/*
 * Deserialization shape for one delivery the server asks this till to update; JSON keys map by
 * name, and a missing key leaves its property null, or false for the print flags.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    public class Delivery
    {
        [JsonProperty("id")] public string? Id { get; set; }
        [JsonProperty("courierId")] public string? CourierId { get; set; }
        /// <summary>
        /// Nullable, so an absent status stays distinct from every enum value.
        /// </summary>
        [JsonProperty("deliveryStatus")] public EDeliveryStatus? DeliveryStatus { get; set; }
        [JsonProperty("comment")] public string? Comment { get; set; }
        [JsonProperty("printOption")] public PrintOption? PrintOption { get; set; }
    }

    public class PrintOption
    {
        [JsonProperty("needPrintItems")]
        public bool NeedPrintItems { get; set; }
        [JsonProperty("needPrintBill")]
        public bool NeedPrintBill { get; set; }
    }
}
