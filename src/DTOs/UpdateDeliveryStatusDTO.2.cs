namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    public class UpdateDeliveryStatusDTO
    {
        [Newtonsoft.Json.JsonProperty("deliveryId")]
        public string DeliveryId { get; set; }
        [Newtonsoft.Json.JsonProperty("courierId")]
        public string CourierId { get; set; }
        [Newtonsoft.Json.JsonProperty("deliveryStatus")]
        public int DeliveryStatus { get; set; }
    }
}
