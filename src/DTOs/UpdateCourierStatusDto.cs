/*
 * JSON payloads saying whether a courier's shift is open; both classes map to the same keys.
 */
namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    using System;

    using Newtonsoft.Json;


    public class UpdateCourierStatusDto
    {
        /// <summary>
        /// Nullable, so the payload may carry a null courier id.
        /// </summary>
        [JsonProperty(PropertyName = "courierId")]
        public Guid? CourierId { get; set; }

        [JsonProperty(PropertyName = "shiftIsOpen")]
        public bool ShiftIsOpen { get; set; }
    }

    public class UpdateCourierStatusDTO
    {
        [JsonProperty("courierId")]
        public Guid? CourierId { get; set; }

        [JsonProperty("shiftIsOpen")]
        public bool ShiftIsOpen { get; set; }
    }
}
