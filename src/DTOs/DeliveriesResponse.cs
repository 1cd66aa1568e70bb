/*
 * Turns the front's delivery orders into the JSON body sent to the server. DeliveriesResponse maps
 * each IDeliveryOrder to a DeliveryDto, and Newtonsoft writes them under the keys given by the
 * JsonProperty attributes. Each DeliveryDto is filled in its constructor. The constructor reads
 * the order passed in, then fetches the same order again through PluginContext.Operations to
 * collect its product lines. It also writes into SubHandler.LastStatusDictionary, a static map
 * that other code shares, so building a DTO has a side effect.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.Plugins.FoodServiceConnector.DTOs
{
    public class DeliveriesResponse : IRequest
    {
        [JsonProperty("deliveries")]
        public List<DeliveryDto> Deliveries { get; set; }

        public DeliveriesResponse(List<IDeliveryOrder> deliveries)
        {
            // Keeps the input order and count. A delivery whose DTO constructor stops early or
            // fails still yields an entry, with its unset properties serialized as null or 0.
            Deliveries = deliveries.Select(delivery => new DeliveryDto(delivery)).ToList();
        }
    }
    public class DeliveryDto
    {
        [JsonProperty("id")]
        public Guid? Id { get; set; }

        [JsonProperty("deliveryId")]
        public Guid? DeliveryId { get; set; }

        [JsonProperty("depatrmentId")]
        public Guid? DepartmentId { get; set; }

        [JsonProperty("terminalGroupId")]
        public Guid? TerminalGroupId { get; set; }

        [JsonProperty("deliveryTime")]
        public DateTime? DeliveryTime { get; set; }

        [JsonProperty("cookingTime")]
        public DateTime? CookingTime { get; set; }

        [JsonProperty("deliveryAdress")]
        public string DeliveryAdress { get; set; }

        [JsonProperty("deliveryNumber")]
        public int? DeliveryNumber { get; set; }

        [JsonProperty("deliveryProducts")]
        public List<DeliveryProduct> DeliveryProducts { get; set; }

        [JsonProperty("deliveryComment")]
        public string DeliveryComment { get; set; }

        [JsonProperty("deliveryClient")]
        public DeliveryClient ClientDelivery { get; set; }

        [JsonProperty("deliveryStatus")]
        public int DeliveryStatus { get; set; }

        [JsonProperty("deliveryType")]
        public int DeliveryType { get; set; }

        [JsonProperty("clientData")]
        public ClientData Client { get; set; }

        [JsonProperty("courierId")]
        public Guid? CourierId { get; set; }

        [JsonProperty("deliveryTypeId")] public Guid? OrderTypeId { get; set; }

        public DeliveryDto(IDeliveryOrder delivery)
        {
            try
            {
                var status = (int)delivery.DeliveryStatus;

                // Removes and re-adds the entry instead of overwriting it. A delivery seen before
                // gets its current status cast to EDeliveryStatus. A delivery seen for the first
                // time gets EDeliveryStatus.Await, whatever its status is.
                if (SubHandler.LastStatusDictionary.ContainsKey(delivery.Id))
                {
                    SubHandler.LastStatusDictionary.Remove(delivery.Id);
                    SubHandler.LastStatusDictionary.Add(delivery.Id, (EDeliveryStatus)status);
                }
                else
                {
                    SubHandler.LastStatusDictionary.Add(delivery.Id, EDeliveryStatus.Await);
                }

                // A delivery with an empty id leaves every property at its default: nulls, and 0
                // for DeliveryStatus and DeliveryType. It is still handed back to
                // DeliveriesResponse.
                if (delivery.Id == Guid.Empty)
                {
                    PluginContext.Log.Info("Order with null guid was denied");
                    return;
                }

                var products = new List<DeliveryProduct>();
                // The product lines come from a fresh lookup by id. If the front finds no order,
                // DeliveryProducts is an empty list, not null. Deleted lines and items that are
                // not products are skipped.
                var order = PluginContext.Operations.TryGetOrderById(delivery.Id);
                if (order != null)
                    foreach (var dp in order.Items.OfType<
                                 IOrderProductItem>()
                                 .Where(i => !i.Deleted))
                    {
                        decimal modifiersPrice = 0;
                        List<Modifier> modifiers = new List<Modifier>();
                        foreach (var mod in dp.AssignedModifiers)
                        {
                            modifiers.Add(new Modifier()
                            {
                                Amount = mod.Amount,
                                ModifierId = mod.Product.Id.ToString()
                            });
                            modifiersPrice += mod.ResultSum;
                        }

                        // Price is the line's ResultSum plus the ResultSum of all its modifiers; a
                        // line of 300 with modifiers of 20 and 30 gives 350. NeedCook is false
                        // only for a line already served.
                        products.Add(new DeliveryProduct()
                        {
                            Amount = dp.Amount,
                            ProductId = dp.Product.Id.ToString(),
                            SizeId = dp.Size?.Id.ToString(),
                            NeedCook = dp.Status != OrderItemStatus.Served,
                            Price = dp.ResultSum + modifiersPrice,
                            Modifiers = modifiers
                        });

                    }
                Id = delivery.Id;
                DepartmentId = PluginContext.Operations.GetHostRestaurant().DepartmentId;
                TerminalGroupId = PluginContext.Operations.GetHostTerminalsGroup().Id;
                DeliveryId = delivery.DeliveryId;
                DeliveryTime = delivery.ExpectedDeliverTime;

                CookingTime = delivery.PredictedCookingCompleteTime;

                // Joins city, street, house and flat with commas, and each missing part gives an
                // empty piece; an order with no address gives ",,,".
                DeliveryAdress =

                    (delivery.Address?.Street?.City?.Name ?? "") + "," + (delivery.Address?.Street?.Name ??
                                                                                "") + "," + (delivery.Address
                        ?.House ?? "") + "," + (delivery.Address?.Flat ?? "");

                DeliveryComment = delivery.Comment;

                DeliveryNumber = delivery.Number;

                DeliveryProducts = products;

                DeliveryStatus = status;

                CourierId = delivery.Courier?.Id;

                OrderTypeId = delivery.OrderType.Id;

                // Gives 1 for courier delivery and 2 for every other service type, pickup
                // included.
                DeliveryType = delivery.OrderType.OrderServiceType ==
                               OrderServiceTypes.DeliveryByCourier
                    ? 1
                    : 2;

                // ClientDelivery is always created, with null Id and Name when the order has no
                // client; Client stays null in that case.
                ClientDelivery = new DeliveryClient
                {
                    Id = delivery.Client?.Id.ToString(),
                    Name = delivery.Client?.Name
                };

                Client = delivery.Client != null ? new ClientData(delivery.Client) : null;

            }
            catch (Exception e)
            {
                // An exception at any step, such as a null OrderType, is only logged. Properties
                // set before it keep their values, and the rest keep their defaults.
                PluginContext.Log.Error($"{e}");
            }
        }
    }
}
