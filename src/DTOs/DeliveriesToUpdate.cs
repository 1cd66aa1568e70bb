using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    /// <summary>
    /// Класс ответа от сервера который содержит заказы, которые нужно обновить на текущей кассе
    /// </summary>
    public class DeliveriesToUpdate
    {
        /// <summary>
        /// May be null when the server omits the field; GetDeliveriesForUpdate checks for that
        /// before looping.
        /// </summary>
        [JsonProperty("deliveries")] public List<Delivery>? Deliveries { get; set; }
    }
}
