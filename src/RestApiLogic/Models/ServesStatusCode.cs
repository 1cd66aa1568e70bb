using System.Runtime.Serialization;

namespace LormeDor.Front.Plugins.FoodServiceConnector.RestApiLogic.Models
{
    /// <summary>
    /// Enum расшифровки значений поля result ответа от сервера 
    /// </summary>
    public enum ServesStatusCode
    {
        /// <summary>
        /// The string after EnumMember is the value used for this member on the wire.
        /// </summary>
        [EnumMember(Value = "OK")] Ok,

        [EnumMember(Value = "ERROR")] Error
    }
}
