/*
 * JSON shapes for a client lookup response: a list of clients, each with a string id, name, phone
 * and a street-and-city address.
 */
namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    using System.Collections.Generic;

    using Newtonsoft.Json;


    public class Address
    {
        [JsonProperty(PropertyName = "street")]
        public string Street { get; set; }

        [JsonProperty(PropertyName = "city")]
        public string City { get; set; }
    }
    public class Client
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "address")]
        public Address Address { get; set; }

        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }
    }

    /// <summary>
    /// Wraps the list under the "clients" key; IClientService.GetClients returns this type.
    /// </summary>
    public class GetClientResponseDto
    {
        [JsonProperty(PropertyName = "clients")]
        public List<Client> Clients { get; set; }
    }

    /// <summary>
    /// Produces the same JSON as GetClientResponseDto, because JsonProperty("clients") sets the
    /// same name.
    /// </summary>
    public class GetClientResponseDTO
    {
        [JsonProperty("clients")]
        public List<Client> Clients { get; set; }
    }
}
