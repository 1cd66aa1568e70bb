using System.Collections.Generic;

namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    public class GetClientResponseDTO
    {
        [Newtonsoft.Json.JsonProperty("clients")]
        public List<Client> Clients { get; set; }
    }
}
