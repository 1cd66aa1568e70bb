using System.Reflection;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    /// <summary>
    /// Класс, предназначенный для отправки информации о плагине (версия плагина, тип заказов и тип оплаты)
    /// </summary>
    public class PluginInformation : IRequest
    {
        /// <summary>
        /// Версия плагина
        /// </summary>
        [JsonProperty("pluginVersion")]
        public string PluginVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Guid нашего типа заказов, который мы используем для фильтрации
        /// </summary>
        [JsonProperty("orderTypeGuid")]
        public string OrderTypeGuid => Properties.Settings.Default.OrderTypeGuid.ToString();

        /// <summary>
        /// Id типа оплаты для курьеров
        /// </summary>
        [JsonProperty("paymentTypeId")]
        public string PaymentTypeId => Properties.Settings.Default.PaymentTypeId.ToString();
    }
}
