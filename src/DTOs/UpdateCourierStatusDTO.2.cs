using System;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    public class UpdateCourierStatusDTO
    {
        [JsonProperty("courierId")]
        public Guid? CourierId { get; set; }

        [JsonProperty("shiftIsOpen")]
        public bool ShiftIsOpen { get; set; }
    }
}
