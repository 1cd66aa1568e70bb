using LormeDor.Front.Plugins.FoodServiceConnector.RestApiLogic.Models;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    /// <summary>
    /// Базовый класс для ответа от сервера
    /// </summary>
    public class BaseResponse : IResponse
    {
        /// <summary>
        /// Результат запроса
        /// </summary>
        [JsonProperty("result")] public ServesStatusCode Result { get; set; }

        /// <summary>
        /// Дополнительное сообщение
        /// </summary>
        [JsonProperty("message")] public string? Message { get; set; }
    }
}
