/*
 * Copies a front-end client (IClient) and its phones into plain JSON-serializable objects. The
 * ClientData constructor takes the id, name and surname, then builds one Phone per entry in
 * client.Phones, copying its value and main flag.
 */
namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Resto.Front.Api.Data.Brd;


    public class ClientData
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "surname")]
        public string Surname { get; set; }

        [JsonProperty(PropertyName = "phones")]
        public List<Phone> Phones { get; set; }

        public ClientData(IClient client)
        {
            Id = client.Id;
            Name = client.Name;
            Surname = client.Surname;
            // ToList runs the projection at once, so the DTO holds its own list instead of a lazy
            // query over the client.
            Phones = client.Phones.Select(p => new Phone(p)).ToList();
        }
    }

    public class Phone
    {
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        [JsonProperty(PropertyName = "isMain")]
        public bool IsMain { get; set; }

        public Phone(IPhone phone)
        {
            Value = phone.Value;
            IsMain = phone.IsMain;
        }
    }
}
