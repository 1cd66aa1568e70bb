/*
 * Request body that sends a list of clients under the JSON key clients.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs;

public class GetClientRequest : IRequest
{
    [JsonProperty("clients")] public List<Client> Clients { get; set; }
}
