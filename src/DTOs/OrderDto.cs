/*
 * Snapshots a front-end order (IOrder) into a JSON-serializable object. The constructor copies the
 * order's id, total and status, then turns each product line into an OrderItem. OrderItem takes
 * the name, id and price from the line's product, and the amount and line total from the line
 * itself.
 */
namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Resto.Front.Api.Data.Orders;


    public class OrderDto
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "items")]
        public List<OrderItem> Items { get; set; }

        [JsonProperty(PropertyName = "resultSum")]
        public decimal ResultSum { get; set; }

        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; }

        public OrderDto(IOrder iikoOrder)
        {
            // The status is sent as its underlying integer, so the JSON depends on the enum's
            // numeric values.
            Status = (int)iikoOrder.Status;
            Id = iikoOrder.Id;
            ResultSum = iikoOrder.ResultSum;
            // OfType keeps only product lines, so other kinds of order items never reach Items.
            Items = iikoOrder.Items.OfType<IOrderProductItem>().Select(i => new OrderItem(i)).ToList();
        }

        public class OrderItem
        {
            [JsonProperty(PropertyName = "name")]
            public string Name { get; set; }

            [JsonProperty(PropertyName = "id")]
            public Guid Id { get; set; }

            [JsonProperty(PropertyName = "resultSum")]
            public decimal ResultSum { get; set; }

            [JsonProperty(PropertyName = "price")]
            public decimal Price { get; set; }

            [JsonProperty(PropertyName = "amount")]
            public decimal Amount { get; set; }

            public OrderItem(IOrderProductItem item)
            {
                Name = item.Product.Name;
                Id = item.Product.Id;
                ResultSum = item.ResultSum;
                Price = item.Product.Price;
                Amount = item.Amount;
            }
        }
    }
}
